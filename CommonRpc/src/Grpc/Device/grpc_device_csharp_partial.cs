using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf.Collections;

namespace Common.Rpc.Grpc.Device
{
    using pb = global::Google.Protobuf;
    using pbc = global::Google.Protobuf.Collections;
    using pbr = global::Google.Protobuf.Reflection;

    #region TcpServer2VsPortChannelRequest
    /// <summary>
    /// gRPC 消息 TCP监听请求
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
    public sealed class TcpServer2VsPortChannelRequest : pb::IMessage<TcpServer2VsPortChannelRequest>
        , pb::IBufferMessage
    {
        private static readonly pb::MessageParser<TcpServer2VsPortChannelRequest> _parser = new pb::MessageParser<TcpServer2VsPortChannelRequest>(() => new TcpServer2VsPortChannelRequest());
        private pb::UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static pb::MessageParser<TcpServer2VsPortChannelRequest> Parser { get { return _parser; } }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor
        {
            get { return DeviceReflection.Descriptor.MessageTypes[5]; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public TcpServer2VsPortChannelRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public TcpServer2VsPortChannelRequest(TcpServer2VsPortChannelRequest other) : this()
        {
            bindPort_ = other.bindPort_;
            keepAlive_ = other.keepAlive_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public TcpServer2VsPortChannelRequest Clone()
        {
            return new TcpServer2VsPortChannelRequest(this);
        }

        /// <summary>
        /// 服务端口
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int BindPort
        {
            get { return bindPort_; }
            set
            {
                bindPort_ = value;
            }
        }

        /// <summary>
        /// 数据接收监听超时配置(长连接, 短连接)
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public KeepAliveType KeepAlive
        {
            get { return keepAlive_; }
            set
            {
                keepAlive_ = value;
            }
        }

        /// <summary>Field number for the "BindPort" field.</summary>
        public const int BindPortFieldNumber = 1;
        private int bindPort_;

        /// <summary>Field number for the "KeepAlive" field.</summary>
        public const int KeepAliveFieldNumber = 2;
        private KeepAliveType keepAlive_;



        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as TcpServer2VsPortChannelRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(TcpServer2VsPortChannelRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (BindPort != other.BindPort) return false;
            if (KeepAlive != other.KeepAlive) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (BindPort != 0) hash ^= BindPort.GetHashCode();
            if (KeepAlive != 0) hash ^= KeepAlive.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            output.WriteRawMessage(this);

        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            if (BindPort != 0)
            {
                output.WriteRawTag(8);
                output.WriteInt32(BindPort);
            }
            if (KeepAlive != 0)
            {
                output.WriteRawTag(16);
                output.WriteEnum((int)KeepAlive);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (BindPort != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(BindPort);
            }
            if (KeepAlive != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)KeepAlive);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(TcpServer2VsPortChannelRequest other)
        {
            if (other == null)
            {
                return;
            }
            if (other.BindPort != 0)
            {
                BindPort = other.BindPort;
            }
            if (other.KeepAlive != 0)
            {
                KeepAlive = other.KeepAlive;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {

            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    // Abort on any end group tag.
                    return;
                }
                switch (tag)
                {
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        {
                            BindPort = input.ReadInt32();
                            break;
                        }
                    case 16:
                        {
                            KeepAlive = (global::Common.Rpc.Grpc.Device.KeepAliveType)input.ReadEnum();
                            break;
                        }
                }
            }
        }
    }
    #endregion TcpServer2VsPortChannelRequest

    #region TcpClient2VsPortChannelRequest
    /// <summary>
    /// gRPC 消息 TCP连接请求
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
    public sealed class TcpClient2VsPortChannelRequest : pb::IMessage<TcpClient2VsPortChannelRequest>
        , pb::IBufferMessage
    {
        private static readonly pb::MessageParser<TcpClient2VsPortChannelRequest> _parser = new pb::MessageParser<TcpClient2VsPortChannelRequest>(() => new TcpClient2VsPortChannelRequest());
        private pb::UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static pb::MessageParser<TcpClient2VsPortChannelRequest> Parser { get { return _parser; } }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor
        {
            get { return DeviceReflection.Descriptor.MessageTypes[6]; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public TcpClient2VsPortChannelRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public TcpClient2VsPortChannelRequest(TcpClient2VsPortChannelRequest other) : this()
        {
            remoteHost_ = other.remoteHost_;
            remotePort_ = other.remotePort_;
            keepAlive_ = other.keepAlive_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public TcpClient2VsPortChannelRequest Clone()
        {
            return new TcpClient2VsPortChannelRequest(this);
        }

        /// <summary>
        /// 远端Host
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string RemoteHost
        {
            get { return remoteHost_; }
            set
            {
                remoteHost_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>
        /// 远端Port
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int RemotePort
        {
            get { return remotePort_; }
            set
            {
                remotePort_ = value;
            }
        }

        /// <summary>
        /// 数据接收监听超时配置(长连接, 短连接)
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public KeepAliveType KeepAlive
        {
            get { return keepAlive_; }
            set
            {
                keepAlive_ = value;
            }
        }

        /// <summary>Field number for the "RemoteHost" field.</summary>
        public const int RemoteHostFieldNumber = 1;
        private string remoteHost_ = "";

        /// <summary>Field number for the "RemotePort" field.</summary>
        public const int RemotePortFieldNumber = 2;
        private int remotePort_;

        /// <summary>Field number for the "KeepAlive" field.</summary>
        public const int KeepAliveFieldNumber = 3;
        private KeepAliveType keepAlive_;



        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as TcpClient2VsPortChannelRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(TcpClient2VsPortChannelRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (RemoteHost != other.RemoteHost) return false;
            if (RemotePort != other.RemotePort) return false;
            if (KeepAlive != other.KeepAlive) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (RemoteHost.Length != 0) hash ^= RemoteHost.GetHashCode();
            if (RemotePort != 0) hash ^= RemotePort.GetHashCode();
            if (KeepAlive != 0) hash ^= KeepAlive.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            output.WriteRawMessage(this);

        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            if (RemoteHost.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(RemoteHost);
            }
            if (RemotePort != 0)
            {
                output.WriteRawTag(16);
                output.WriteInt32(RemotePort);
            }
            if (KeepAlive != 0)
            {
                output.WriteRawTag(24);
                output.WriteEnum((int)KeepAlive);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (RemoteHost.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(RemoteHost);
            }
            if (RemotePort != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(RemotePort);
            }
            if (KeepAlive != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)KeepAlive);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(TcpClient2VsPortChannelRequest other)
        {
            if (other == null)
            {
                return;
            }
            if (other.RemoteHost.Length != 0)
            {
                RemoteHost = other.RemoteHost;
            }
            if (other.RemotePort != 0)
            {
                RemotePort = other.RemotePort;
            }
            if (other.KeepAlive != 0)
            {
                KeepAlive = other.KeepAlive;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {

            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    // Abort on any end group tag.
                    return;
                }
                switch (tag)
                {
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                        {
                            RemoteHost = input.ReadString();
                            break;
                        }
                    case 16:
                        {
                            RemotePort = input.ReadInt32();
                            break;
                        }
                    case 24:
                        {
                            KeepAlive = (global::Common.Rpc.Grpc.Device.KeepAliveType)input.ReadEnum();
                            break;
                        }
                }
            }
        }
    }
    #endregion TcpClient2VsPortChannelRequest

    #region UdpServer2VsPortChannelRequest
    /// <summary>
    /// gRPC 消息 UDP监听请求
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
    public sealed class UdpServer2VsPortChannelRequest : pb::IMessage<UdpServer2VsPortChannelRequest>
        , pb::IBufferMessage
    {
        private static readonly pb::MessageParser<UdpServer2VsPortChannelRequest> _parser = new pb::MessageParser<UdpServer2VsPortChannelRequest>(() => new UdpServer2VsPortChannelRequest());
        private pb::UnknownFieldSet _unknownFields;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static pb::MessageParser<UdpServer2VsPortChannelRequest> Parser { get { return _parser; } }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor
        {
            get { return DeviceReflection.Descriptor.MessageTypes[7]; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public UdpServer2VsPortChannelRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public UdpServer2VsPortChannelRequest(UdpServer2VsPortChannelRequest other) : this()
        {
            bindPort_ = other.bindPort_;
            remoteHost_ = other.remoteHost_;
            remotePort_ = other.remotePort_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public UdpServer2VsPortChannelRequest Clone()
        {
            return new UdpServer2VsPortChannelRequest(this);
        }

        /// <summary>
        /// 服务端口
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int BindPort
        {
            get { return bindPort_; }
            set
            {
                bindPort_ = value;
            }
        }

        /// <summary>
        /// 远端Host
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string RemoteHost
        {
            get { return remoteHost_; }
            set
            {
                remoteHost_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        /// <summary>
        /// 远端Port
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int RemotePort
        {
            get { return remotePort_; }
            set
            {
                remotePort_ = value;
            }
        }

        /// <summary>Field number for the "BindPort" field.</summary>
        public const int BindPortFieldNumber = 1;
        private int bindPort_;

        /// <summary>Field number for the "RemoteHost" field.</summary>
        public const int RemoteHostFieldNumber = 2;
        private string remoteHost_ = "";

        /// <summary>Field number for the "RemotePort" field.</summary>
        public const int RemotePortFieldNumber = 3;
        private int remotePort_;



        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as UdpServer2VsPortChannelRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(UdpServer2VsPortChannelRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (BindPort != other.BindPort) return false;
            if (RemoteHost != other.RemoteHost) return false;
            if (RemotePort != other.RemotePort) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (BindPort != 0) hash ^= BindPort.GetHashCode();
            if (RemoteHost.Length != 0) hash ^= RemoteHost.GetHashCode();
            if (RemotePort != 0) hash ^= RemotePort.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            output.WriteRawMessage(this);

        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            if (BindPort != 0)
            {
                output.WriteRawTag(8);
                output.WriteInt32(BindPort);
            }
            if (RemoteHost.Length != 0)
            {
                output.WriteRawTag(18);
                output.WriteString(RemoteHost);
            }
            if (RemotePort != 0)
            {
                output.WriteRawTag(24);
                output.WriteInt32(RemotePort);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (BindPort != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(BindPort);
            }
            if (RemoteHost.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(RemoteHost);
            }
            if (RemotePort != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(RemotePort);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(UdpServer2VsPortChannelRequest other)
        {
            if (other == null)
            {
                return;
            }
            if (other.BindPort != 0)
            {
                BindPort = other.BindPort;
            }
            if (other.RemoteHost.Length != 0)
            {
                RemoteHost = other.RemoteHost;
            }
            if (other.RemotePort != 0)
            {
                RemotePort = other.RemotePort;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {

            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    // Abort on any end group tag.
                    return;
                }
                switch (tag)
                {
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        {
                            BindPort = input.ReadInt32();
                            break;
                        }
                    case 18:
                        {
                            RemoteHost = input.ReadString();
                            break;
                        }
                    case 24:
                        {
                            RemotePort = input.ReadInt32();
                            break;
                        }
                }
            }
        }
    }
    #endregion UdpServer2VsPortChannelRequest
}

/*
 * Holds a device handler's connection settings (terminal type, remote host and port, local port,
 * remote type, device id and keep-alive mode) and converts them to and from the protobuf wire
 * format. Writing runs WriteTo → InternalWriteTo, and reading runs MergeFrom(CodedInputStream) →
 * InternalMergeFrom. Both paths skip any field left at zero or empty, so such a field reads back
 * as its default. Tags the parser does not handle are kept in _unknownFields and written back out.
 * They also take part in Equals, GetHashCode, merging and cloning.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;
using System;
using System.Diagnostics;

namespace Common.Rpc.Grpc.Device
{
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class HandlerParamsModel : IMessage<HandlerParamsModel>, IMessage, IEquatable<HandlerParamsModel>, IDeepCloneable<HandlerParamsModel>, IBufferMessage
    {
        /// <summary>
        /// The factory makes a fresh empty instance, which parsing then fills through
        /// InternalMergeFrom; the one parser is shared by all callers.
        /// </summary>
        private static readonly MessageParser<HandlerParamsModel> _parser = new MessageParser<HandlerParamsModel>(() => new HandlerParamsModel());

        /// <summary>
        /// Stays null until the first unrecognised tag is read, so every method checks for null
        /// before using it.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>
        /// Each wire tag below is the field number shifted left three bits plus the wire type. For
        /// example, RemoteHost is 2&lt;&lt;3 | 2 (length-delimited) = 18, and RemotePort is
        /// 3&lt;&lt;3 | 0 (varint) = 24.
        /// </summary>
        public const int TypeFieldNumber = 1;
        public const int RemoteHostFieldNumber = 2;
        public const int RemotePortFieldNumber = 3;
        public const int LocalPortFieldNumber = 4;
        public const int RemoteTypeFieldNumber = 5;
        public const int DeviceIdFieldNumber = 6;
        public const int KeepAliveFieldNumber = 30;

        private TerminalType type_;
        private string remoteHost_ = "";
        private int remotePort_;
        private int localPort_;
        private KeepAliveType keepAlive_;
        private string deviceId_ = "";
        private RemoteType remoteType_;

        public static MessageParser<HandlerParamsModel> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            // The descriptor is looked up by its position in the DeviceReflection file descriptor,
            // not by name.
            get { return DeviceReflection.Descriptor.MessageTypes[17]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public HandlerParamsModel()
        {
        }

        /// <summary>
        /// Strings are immutable, so sharing them is enough. The unknown-field set is cloned so
        /// that later merges into the copy do not reach the source.
        /// </summary>
        public HandlerParamsModel(HandlerParamsModel other) : this()
        {
            type_ = other.type_;
            remoteHost_ = other.remoteHost_;
            remotePort_ = other.remotePort_;
            localPort_ = other.localPort_;
            keepAlive_ = other.keepAlive_;
            deviceId_ = other.deviceId_;
            remoteType_ = other.remoteType_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public HandlerParamsModel Clone()
        {
            return new HandlerParamsModel(this);
        }

        /// <summary>
        /// 参数要返回的类型
        /// </summary>
        public TerminalType Type
        {
            get { return type_; }
            set { type_ = value; }
        }

        /// <summary>
        /// c/s的ip
        /// </summary>
        public string RemoteHost
        {
            get { return remoteHost_; }
            // Assigning null throws ArgumentNullException; an unset host is the empty string,
            // never null.
            set { remoteHost_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// 远程端口
        /// </summary>
        public int RemotePort
        {
            get { return remotePort_; }
            set { remotePort_ = value; }
        }

        /// <summary>
        /// 本机端口
        /// </summary>
        public int LocalPort
        {
            get { return localPort_; }
            set { localPort_ = value; }
        }

        /// <summary>
        /// 保活方式
        /// </summary>
        public KeepAliveType KeepAlive
        {
            get { return keepAlive_; }
            set { keepAlive_ = value; }
        }

        /// <summary>
        /// 设备Id
        /// </summary>
        public string DeviceId
        {
            get { return deviceId_; }
            // Same rule as RemoteHost: null is rejected and "no id" is the empty string.
            set { deviceId_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// 远程设备类型
        /// </summary>
        public RemoteType RemoteType
        {
            get { return remoteType_; }
            set { remoteType_ = value; }
        }

        public override bool Equals(object other)
        {
            return Equals(other as HandlerParamsModel);
        }

        /// <summary>
        /// Compares field by field and stops at the first difference. Unknown fields must match
        /// too, so two messages with equal known fields but different extra tags are unequal.
        /// </summary>
        public bool Equals(HandlerParamsModel other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (Type != other.Type) return false;
            if (RemoteHost != other.RemoteHost) return false;
            if (RemotePort != other.RemotePort) return false;
            if (LocalPort != other.LocalPort) return false;
            if (KeepAlive != other.KeepAlive) return false;
            if (DeviceId != other.DeviceId) return false;
            if (RemoteType != other.RemoteType) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            // Starts at 1 and XORs in each field that is not at its default. With no unknown
            // fields, an all-default message therefore hashes to 1, matching Equals for default
            // instances.
            int hash = 1;
            if (Type != 0) hash ^= Type.GetHashCode();
            if (RemoteHost.Length != 0) hash ^= RemoteHost.GetHashCode();
            if (RemotePort != 0) hash ^= RemotePort.GetHashCode();
            if (LocalPort != 0) hash ^= LocalPort.GetHashCode();
            if (KeepAlive != 0) hash ^= KeepAlive.GetHashCode();
            if (DeviceId.Length != 0) hash ^= DeviceId.GetHashCode();
            if (RemoteType != 0) hash ^= RemoteType.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            // JSON text for diagnostics; the DebuggerDisplay attribute on the class shows the same
            // string.
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Writes fields in field-number order, each only when it is not zero or empty. KeepAlive
        /// is field 30, so its tag 30&lt;&lt;3 = 240 needs two varint bytes and goes out as 240, 1.
        /// </summary>
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Type != 0)
            {
                output.WriteRawTag(8);
                output.WriteEnum((int)Type);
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
            if (LocalPort != 0)
            {
                output.WriteRawTag(32);
                output.WriteInt32(LocalPort);
            }
            if (RemoteType != 0)
            {
                output.WriteRawTag(40);
                output.WriteEnum((int)RemoteType);
            }
            if (DeviceId.Length != 0)
            {
                output.WriteRawTag(50);
                output.WriteString(DeviceId);
            }
            if (KeepAlive != 0)
            {
                output.WriteRawTag(240, 1);
                output.WriteEnum((int)KeepAlive);
            }
            // Unknown fields are re-emitted after the known ones, so data this class cannot
            // interpret passes through unchanged.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Must agree with InternalWriteTo byte for byte. Each present field costs its tag bytes
        /// (1, or 2 for KeepAlive) plus its encoded value, so the order of the additions here does
        /// not matter.
        /// </summary>
        public int CalculateSize()
        {
            int size = 0;
            if (Type != 0)
            {
                size += 1 + CodedOutputStream.ComputeEnumSize((int)Type);
            }
            if (RemoteHost.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(RemoteHost);
            }
            if (RemotePort != 0)
            {
                size += 1 + CodedOutputStream.ComputeInt32Size(RemotePort);
            }
            if (LocalPort != 0)
            {
                size += 1 + CodedOutputStream.ComputeInt32Size(LocalPort);
            }
            if (KeepAlive != 0)
            {
                size += 2 + CodedOutputStream.ComputeEnumSize((int)KeepAlive);
            }
            if (DeviceId.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(DeviceId);
            }
            if (RemoteType != 0)
            {
                size += 1 + CodedOutputStream.ComputeEnumSize((int)RemoteType);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Copies only the fields of other that are not zero or empty, so a merge can never reset a
        /// field. With other.RemotePort = 0, this.RemotePort keeps its value. A null other changes
        /// nothing.
        /// </summary>
        public void MergeFrom(HandlerParamsModel other)
        {
            if (other == null)
            {
                return;
            }
            if (other.Type != 0)
            {
                Type = other.Type;
            }
            if (other.RemoteHost.Length != 0)
            {
                RemoteHost = other.RemoteHost;
            }
            if (other.RemotePort != 0)
            {
                RemotePort = other.RemotePort;
            }
            if (other.LocalPort != 0)
            {
                LocalPort = other.LocalPort;
            }
            if (other.KeepAlive != 0)
            {
                KeepAlive = other.KeepAlive;
            }
            if (other.DeviceId.Length != 0)
            {
                DeviceId = other.DeviceId;
            }
            if (other.RemoteType != 0)
            {
                RemoteType = other.RemoteType;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads tags until ReadTag returns 0 at the end of input. A field that appears twice ends
        /// up with its later value.
        /// </summary>
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 ends a group, meaning this message was embedded as a group; reading
                // stops so the enclosing message resumes from here.
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    // Any tag not listed below is stored rather than dropped, which lets
                    // InternalWriteTo reproduce it.
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        // ReadEnum yields an int, and the cast keeps values outside TerminalType's
                        // declared members instead of rejecting them.
                        Type = (TerminalType)input.ReadEnum();
                        break;
                    case 18:
                        RemoteHost = input.ReadString();
                        break;
                    case 24:
                        RemotePort = input.ReadInt32();
                        break;
                    case 32:
                        LocalPort = input.ReadInt32();
                        break;
                    case 40:
                        RemoteType = (RemoteType)input.ReadEnum();
                        break;
                    case 50:
                        DeviceId = input.ReadString();
                        break;
                    // ReadTag returns the decoded varint, so KeepAlive's two-byte tag arrives here
                    // as the single value 240.
                    case 240:
                        KeepAlive = (KeepAliveType)input.ReadEnum();
                        break;
                }
            }
        }
    }
}

/*
 * Carries a request to change global channel parameters and encodes it to and decodes it from the
 * protobuf wire format. It holds a scope enum, two integers (PackageTime and PackageLength) and
 * three on/off flags. Serialization runs WriteTo → InternalWriteTo and parsing runs
 * MergeFrom(CodedInputStream) → InternalMergeFrom, with CalculateSize matching the writer. Zero
 * integers, the zero enum value and false flags are left out of the encoding and read back as
 * defaults. Unrecognised tags are kept in _unknownFields and written back out.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;
using System;
using System.Diagnostics;

namespace Common.Rpc.Grpc.Device
{
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class SetGlobalChannelParamsRequest : IMessage<SetGlobalChannelParamsRequest>, IMessage, IEquatable<SetGlobalChannelParamsRequest>, IDeepCloneable<SetGlobalChannelParamsRequest>, IBufferMessage
    {
        /// <summary>
        /// One shared parser whose factory creates an empty request for InternalMergeFrom to fill.
        /// </summary>
        private static readonly MessageParser<SetGlobalChannelParamsRequest> _parser = new MessageParser<SetGlobalChannelParamsRequest>(() => new SetGlobalChannelParamsRequest());

        /// <summary>
        /// Null until the parser meets a tag it does not handle; every use is guarded by a null
        /// check.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>
        /// Every field here is a varint (wire type 0), so each tag is the field number shifted left
        /// three bits: 8, 16, 24, 32, 40 and 48, all fitting in one byte.
        /// </summary>
        public const int TypeFieldNumber = 1;
        public const int PackageTimeFieldNumber = 2;
        public const int PackageLengthFieldNumber = 3;
        public const int SimBaudRateFieldNumber = 4;
        public const int SyncBaudRateFieldNumber = 5;
        public const int KeepAliveFieldNumber = 6;

        private GlobalChannelParamsType type_;
        private int packageTime_;
        private int packageLength_;
        private bool simBaudRate_;
        private bool syncBaudRate_;
        private bool keepAlive_;

        public static MessageParser<SetGlobalChannelParamsRequest> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            // Looked up by position in the DeviceReflection file descriptor, not by name.
            get { return DeviceReflection.Descriptor.MessageTypes[19]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public SetGlobalChannelParamsRequest()
        {
        }

        /// <summary>
        /// Every member is a value type and is copied directly; only the unknown-field set needs a
        /// deep clone to keep the copy independent.
        /// </summary>
        public SetGlobalChannelParamsRequest(SetGlobalChannelParamsRequest other) : this()
        {
            type_ = other.type_;
            packageTime_ = other.packageTime_;
            packageLength_ = other.packageLength_;
            simBaudRate_ = other.simBaudRate_;
            syncBaudRate_ = other.syncBaudRate_;
            keepAlive_ = other.keepAlive_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// The returned copy shares nothing mutable with this instance.
        /// </summary>
        public SetGlobalChannelParamsRequest Clone()
        {
            return new SetGlobalChannelParamsRequest(this);
        }

        /// <summary>
        /// 适用范围
        /// </summary>
        public GlobalChannelParamsType Type
        {
            get { return type_; }
            set { type_ = value; }
        }

        /// <summary>
        /// 改为多少动态平均值
        /// </summary>
        public int PackageTime
        {
            get { return packageTime_; }
            set { packageTime_ = value; }
        }

        /// <summary>
        /// 动态平均值分包大小
        /// </summary>
        public int PackageLength
        {
            get { return packageLength_; }
            set { packageLength_ = value; }
        }

        /// <summary>
        /// 是否仿真波特率
        /// </summary>
        public bool SimBaudRate
        {
            get { return simBaudRate_; }
            set { simBaudRate_ = value; }
        }

        /// <summary>
        /// 是否同步波特率
        /// </summary>
        public bool SyncBaudRate
        {
            get { return syncBaudRate_; }
            set { syncBaudRate_ = value; }
        }

        /// <summary>
        /// 是否保持连接
        /// </summary>
        public bool KeepAlive
        {
            get { return keepAlive_; }
            set { keepAlive_ = value; }
        }

        public override bool Equals(object other)
        {
            return Equals(other as SetGlobalChannelParamsRequest);
        }

        /// <summary>
        /// Checks null and identity first, then compares each field and finally the unknown fields.
        /// Two requests differing only in unrecognised tags compare unequal.
        /// </summary>
        public bool Equals(SetGlobalChannelParamsRequest other)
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
            if (PackageTime != other.PackageTime) return false;
            if (PackageLength != other.PackageLength) return false;
            if (SimBaudRate != other.SimBaudRate) return false;
            if (SyncBaudRate != other.SyncBaudRate) return false;
            if (KeepAlive != other.KeepAlive) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            // A flag contributes only when true and a number only when nonzero. A request with all
            // defaults and no unknown fields therefore hashes to 1.
            int hash = 1;
            if (Type != 0) hash ^= Type.GetHashCode();
            if (PackageTime != 0) hash ^= PackageTime.GetHashCode();
            if (PackageLength != 0) hash ^= PackageLength.GetHashCode();
            if (SimBaudRate) hash ^= SimBaudRate.GetHashCode();
            if (SyncBaudRate) hash ^= SyncBaudRate.GetHashCode();
            if (KeepAlive) hash ^= KeepAlive.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            // Diagnostic JSON, also used by the DebuggerDisplay attribute.
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Fields go out in field-number order. A false flag is not written at all, which the
        /// reader treats exactly like an explicit false.
        /// </summary>
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Type != 0)
            {
                output.WriteRawTag(8);
                output.WriteEnum((int)Type);
            }
            if (PackageTime != 0)
            {
                output.WriteRawTag(16);
                output.WriteInt32(PackageTime);
            }
            if (PackageLength != 0)
            {
                output.WriteRawTag(24);
                output.WriteInt32(PackageLength);
            }
            if (SimBaudRate)
            {
                output.WriteRawTag(32);
                output.WriteBool(SimBaudRate);
            }
            if (SyncBaudRate)
            {
                output.WriteRawTag(40);
                output.WriteBool(SyncBaudRate);
            }
            if (KeepAlive)
            {
                output.WriteRawTag(48);
                output.WriteBool(KeepAlive);
            }
            // Unknown fields follow the known ones, so unrecognised data survives a
            // parse-and-write round trip.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Must equal the byte count InternalWriteTo produces. Each enum or integer costs one tag
        /// byte plus its varint length.
        /// </summary>
        public int CalculateSize()
        {
            int size = 0;
            if (Type != 0)
            {
                size += 1 + CodedOutputStream.ComputeEnumSize((int)Type);
            }
            if (PackageTime != 0)
            {
                size += 1 + CodedOutputStream.ComputeInt32Size(PackageTime);
            }
            if (PackageLength != 0)
            {
                size += 1 + CodedOutputStream.ComputeInt32Size(PackageLength);
            }
            // A true bool takes one tag byte plus one value byte, so each set flag adds exactly 2.
            if (SimBaudRate)
            {
                size += 1 + 1;
            }
            if (SyncBaudRate)
            {
                size += 1 + 1;
            }
            if (KeepAlive)
            {
                size += 1 + 1;
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// A zero number or false flag in other counts as unset. A merge can switch a flag on but
        /// never off: this.KeepAlive true merged with other.KeepAlive false stays true. A null
        /// other changes nothing.
        /// </summary>
        public void MergeFrom(SetGlobalChannelParamsRequest other)
        {
            if (other == null)
            {
                return;
            }
            if (other.Type != 0)
            {
                Type = other.Type;
            }
            if (other.PackageTime != 0)
            {
                PackageTime = other.PackageTime;
            }
            if (other.PackageLength != 0)
            {
                PackageLength = other.PackageLength;
            }
            if (other.SimBaudRate)
            {
                SimBaudRate = other.SimBaudRate;
            }
            if (other.SyncBaudRate)
            {
                SyncBaudRate = other.SyncBaudRate;
            }
            if (other.KeepAlive)
            {
                KeepAlive = other.KeepAlive;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Loops until ReadTag returns 0 at the end of input; a repeated field keeps its last
        /// value.
        /// </summary>
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 is an end-group marker. Returning here hands control back to the
                // message that opened the group.
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    // Unlisted tags are preserved in _unknownFields instead of being discarded.
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        // The int from ReadEnum is cast without validation, so values outside
                        // GlobalChannelParamsType's members are kept as they are.
                        Type = (GlobalChannelParamsType)input.ReadEnum();
                        break;
                    case 16:
                        PackageTime = input.ReadInt32();
                        break;
                    case 24:
                        PackageLength = input.ReadInt32();
                        break;
                    case 32:
                        // ReadBool reads a varint and treats any nonzero value as true.
                        SimBaudRate = input.ReadBool();
                        break;
                    case 40:
                        SyncBaudRate = input.ReadBool();
                        break;
                    case 48:
                        KeepAlive = input.ReadBool();
                        break;
                }
            }
        }
    }
}

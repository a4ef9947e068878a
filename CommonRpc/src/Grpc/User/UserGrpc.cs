/*
 * Defines two protobuf message types: one with an int64 Uid, three optional strings (Tel, Email,
 * WechatUnionid) and two plain strings (Account, Utoken), and one with a single Result string.
 * Each type serializes through InternalWriteTo, sizes itself with CalculateSize, and parses
 * through InternalMergeFrom; WriteTo and MergeFrom(CodedInputStream) only hand off to those
 * buffer-based paths. Descriptors are looked up by position in UserReflection, and the static
 * Parser builds fresh instances for decoding. Fields at their default (zero, empty, or null for
 * the optional strings) are not written, and fields with unrecognized tags are kept and written
 * back out.
 */
#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Common.Rpc.Grpc.User {
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class LoginByVercodeToMpResult : pb::IMessage<LoginByVercodeToMpResult>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory gives each parse a new empty instance, so decoded data never
    /// lands in an existing object.
    /// </summary>
    private static readonly pb::MessageParser<LoginByVercodeToMpResult> _parser = new pb::MessageParser<LoginByVercodeToMpResult>(() => new LoginByVercodeToMpResult());
    /// <summary>
    /// Holds fields whose tags the parse loop doesn't match; it stays null until one arrives, which
    /// is why every use checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<LoginByVercodeToMpResult> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Resolves by position: this type is entry 3 in the message list of the UserReflection
      // descriptor, so that list and this index must stay in step.
      get { return global::Common.Rpc.Grpc.User.UserReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LoginByVercodeToMpResult() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LoginByVercodeToMpResult(LoginByVercodeToMpResult other) : this() {
      // Strings are immutable, so copying the references gives an independent copy; only the
      // unknown-field set needs its own clone.
      uid_ = other.uid_;
      // The optional strings go through setters that accept null, so a value absent in the source
      // stays absent in the copy.
      Tel = other.Tel;
      Email = other.Email;
      WechatUnionid = other.WechatUnionid;
      account_ = other.account_;
      utoken_ = other.utoken_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public LoginByVercodeToMpResult Clone() {
      return new LoginByVercodeToMpResult(this);
    }

    /// <summary>Field number for the "uid" field.</summary>
    public const int UidFieldNumber = 1;
    /// <summary>
    /// Zero is the default and is never written, so a receiver can't tell a Uid of 0 from one that
    /// was never set.
    /// </summary>
    private long uid_;
    /// <summary>
    /// -1：没绑定手机注册
    /// -3: 手机号错误
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public long Uid {
      get { return uid_; }
      set {
        uid_ = value;
      }
    }

    /// <summary>Field number for the "tel" field.</summary>
    public const int TelFieldNumber = 2;
    /// <summary>
    /// Null means the field is absent and "" is a distinct, present value, unlike Account and
    /// Utoken, where empty and unset are the same thing.
    /// </summary>
    private string tel_;
    /// <summary>
    /// 提交过来的
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Tel {
      get { return tel_; }
      set {
        tel_ = value;
      }
    }

    /// <summary>Field number for the "email" field.</summary>
    public const int EmailFieldNumber = 3;
    private string email_;
    /// <summary>
    /// 提交过来的
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Email {
      get { return email_; }
      set {
        email_ = value;
      }
    }

    /// <summary>Field number for the "wechat_unionid" field.</summary>
    public const int WechatUnionidFieldNumber = 4;
    private string wechatUnionid_;
    /// <summary>
    /// 提交过来的
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string WechatUnionid {
      get { return wechatUnionid_; }
      set {
        wechatUnionid_ = value;
      }
    }

    /// <summary>Field number for the "account" field.</summary>
    public const int AccountFieldNumber = 5;
    /// <summary>
    /// Never null: it starts empty and the setter rejects null with ArgumentNullException, so code
    /// that reads Account.Length needs no null check.
    /// </summary>
    private string account_ = "";
    /// <summary>
    /// 内部识别的电话或邮箱
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Account {
      get { return account_; }
      set {
        account_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "utoken" field.</summary>
    public const int UtokenFieldNumber = 6;
    private string utoken_ = "";
    /// <summary>
    /// 用户登陆的Token，mpu会生成的
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Utoken {
      get { return utoken_; }
      set {
        utoken_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as LoginByVercodeToMpResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(LoginByVercodeToMpResult other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The optional strings compare by value with null distinct from "", so a message with Tel
      // null is not equal to one with Tel "".
      if (Uid != other.Uid) return false;
      if (Tel != other.Tel) return false;
      if (Email != other.Email) return false;
      if (WechatUnionid != other.WechatUnionid) return false;
      if (Account != other.Account) return false;
      if (Utoken != other.Utoken) return false;
      // Two null unknown-field sets count as equal; otherwise the comparison is left to
      // UnknownFieldSet.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Mixes each non-default field in by XOR from a seed of 1, skipping defaults the same way
      // the writer does, so messages that compare equal hash alike.
      int hash = 1;
      if (Uid != 0L) hash ^= Uid.GetHashCode();
      if (tel_ != null) hash ^= Tel.GetHashCode();
      if (email_ != null) hash ^= Email.GetHashCode();
      if (wechatUnionid_ != null) hash ^= WechatUnionid.GetHashCode();
      if (Account.Length != 0) hash ^= Account.GetHashCode();
      if (Utoken.Length != 0) hash ^= Utoken.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 8 is (1 << 3) | 0: field 1 with wire type 0, a varint.
      if (Uid != 0L) {
        output.WriteRawTag(8);
        output.WriteInt64(Uid);
      }
      if (tel_ != null) {
        // The codec writes tag 18 and then the value wrapped as a nested message, so even "" is
        // sent and the receiver reads it as present.
        _single_tel_codec.WriteTagAndValue(ref output, Tel);
      }
      if (email_ != null) {
        _single_email_codec.WriteTagAndValue(ref output, Email);
      }
      if (wechatUnionid_ != null) {
        _single_wechatUnionid_codec.WriteTagAndValue(ref output, WechatUnionid);
      }
      if (Account.Length != 0) {
        // 42 is (5 << 3) | 2, field 5 as a length-delimited string; Utoken below uses 50 for field
        // 6.
        output.WriteRawTag(42);
        output.WriteString(Account);
      }
      if (Utoken.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Utoken);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Must mirror InternalWriteTo condition for condition, so the size it reports matches the
      // bytes actually written.
      int size = 0;
      if (Uid != 0L) {
        // The 1 is the tag byte; every field number here is below 16, so each tag fits in one
        // byte. For Uid = -1 the varint takes 10 bytes, giving 11.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(Uid);
      }
      if (tel_ != null) {
        // Counts the tag plus the wrapper's length and contents, so an empty string still adds
        // bytes.
        size += _single_tel_codec.CalculateSizeWithTag(Tel);
      }
      if (email_ != null) {
        size += _single_email_codec.CalculateSizeWithTag(Email);
      }
      if (wechatUnionid_ != null) {
        size += _single_wechatUnionid_codec.CalculateSizeWithTag(WechatUnionid);
      }
      if (Account.Length != 0) {
        // For Account "ab": 1 tag byte + 1 length byte + 2 bytes of text = 4.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Account);
      }
      if (Utoken.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Utoken);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(LoginByVercodeToMpResult other) {
      // A null source is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Zero and empty values in the source count as unset and never overwrite values already held
      // here.
      if (other.Uid != 0L) {
        Uid = other.Uid;
      }
      if (other.tel_ != null) {
        // A present source value replaces ours unless it is "" and ours is already set. Example:
        // ours "123" with source "" keeps "123"; ours null with source "" becomes "".
        if (tel_ == null || other.Tel != "") {
          Tel = other.Tel;
        }
      }
      if (other.email_ != null) {
        if (email_ == null || other.Email != "") {
          Email = other.Email;
        }
      }
      if (other.wechatUnionid_ != null) {
        if (wechatUnionid_ == null || other.WechatUnionid != "") {
          WechatUnionid = other.WechatUnionid;
        }
      }
      if (other.Account.Length != 0) {
        Account = other.Account;
      }
      if (other.Utoken.Length != 0) {
        Utoken = other.Utoken;
      }
      // Unknown fields from both messages are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads into this instance, so fields already set change only where the stream carries that
      // field.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here stops parsing this message at that
        // point.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        // Splits tags into two ranges before matching: above 26 covers fields 4 to 6, the rest
        // fields 1 to 3. A tag that matches none falls through to the unknown-field set.
        if (tag > 26) {
          if (tag > 34) {
            if (tag == 42) {
              // If field 5 or 6 appears more than once in the stream, each read replaces the last,
              // so the final occurrence wins.
              Account = input.ReadString();
              continue;
            }
            if (tag == 50) {
              Utoken = input.ReadString();
              continue;
            }
          } else {
            if (tag == 34) {
              string value = _single_wechatUnionid_codec.Read(ref input);
              // Same rule as MergeFrom: a later "" does not erase a value already held, but does
              // set a field that is still null.
              if (wechatUnionid_ != null && value == "") continue;
              WechatUnionid = value;
              continue;
            }
          }
        } else {
          if (tag == 8) {
            // A tag with field number 1 but another wire type, such as 9, won't match here and is
            // kept as unknown.
            Uid = input.ReadInt64();
            continue;
          }
          if (tag == 18) {
            string value = _single_tel_codec.Read(ref input);
            if (tel_ != null && value == "") continue;
            Tel = value;
            continue;
          }
          if (tag == 26) {
            string value = _single_email_codec.Read(ref input);
            if (email_ != null && value == "") continue;
            Email = value;
            continue;
          }
        }
        // Stores the whole field with its tag so a later WriteTo emits it again unchanged.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }

    /// <summary>
    /// Wrapper codecs for the three optional strings; their tags must equal the ones matched in
    /// InternalMergeFrom.
    /// </summary>
    private static readonly pb::FieldCodec<string> _single_tel_codec = pb::FieldCodec.ForClassWrapper<string>(18);
    private static readonly pb::FieldCodec<string> _single_email_codec = pb::FieldCodec.ForClassWrapper<string>(26);
    private static readonly pb::FieldCodec<string> _single_wechatUnionid_codec = pb::FieldCodec.ForClassWrapper<string>(34);
  }

  /// <summary>
  /// 获取验证码的消息
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class SendVerificationCodeResult : pb::IMessage<SendVerificationCodeResult>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<SendVerificationCodeResult> _parser = new pb::MessageParser<SendVerificationCodeResult>(() => new SendVerificationCodeResult());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SendVerificationCodeResult> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Entry 5 in the UserReflection message list, looked up by position like the first type.
      get { return global::Common.Rpc.Grpc.User.UserReflection.Descriptor.MessageTypes[5]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SendVerificationCodeResult() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SendVerificationCodeResult(SendVerificationCodeResult other) : this() {
      // Only the single string and the unknown fields need copying.
      result_ = other.result_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SendVerificationCodeResult Clone() {
      return new SendVerificationCodeResult(this);
    }

    /// <summary>Field number for the "result" field.</summary>
    public const int ResultFieldNumber = 1;
    /// <summary>
    /// Never null and empty by default; empty is not sent, so a receiver can't tell it from an
    /// unset Result.
    /// </summary>
    private string result_ = "";
    /// <summary>
    /// Success
    /// TelNotFound
    /// EmailNotFound
    /// TelHasRegister
    /// TelUnknownError
    /// EmailHasRegister
    /// EmailUnknownError
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Result {
      get { return result_; }
      set {
        result_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SendVerificationCodeResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SendVerificationCodeResult other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Result != other.Result) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // With an empty Result and no unknown fields the hash stays at its seed of 1.
      if (Result.Length != 0) hash ^= Result.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Result.Length != 0) {
        // 10 is (1 << 3) | 2: field 1, length-delimited.
        output.WriteRawTag(10);
        output.WriteString(Result);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Result.Length != 0) {
        // For Result "Success": 1 tag byte + 1 length byte + 7 bytes of text = 9.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Result);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(SendVerificationCodeResult other) {
      if (other == null) {
        return;
      }
      // An empty source Result leaves ours unchanged.
      if (other.Result.Length != 0) {
        Result = other.Result;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        // Only tag 10 is recognized; anything else, including field 1 with another wire type, goes
        // to the unknown-field set.
        if (tag == 10) {
          Result = input.ReadString();
          continue;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }
}

#endregion

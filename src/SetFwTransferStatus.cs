/*
 * Carries a transfer status update as a protobuf message with three fields: the FwType WhichFw,
 * the TransferType Type, and a nested FwTransferStatus message, Status. Each enum field is skipped
 * on write, merge and hash when it holds its default, Controller or Fbuff, while Status counts as
 * present only when non-null. Nested data is handled recursively: the copy constructor clones
 * Status, MergeFrom merges into it, and parsing field 3 merges into an existing Status rather than
 * replacing it. Unknown tags are preserved in _unknownFields throughout.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
///* @name SetFwTransferStatus 
///*   
///*   
///* @desc 
///*	Host -> to Target 
///*   update the target's case 
///*   to be the status as specified, This allows the target to continue to work, 
///*   only had status been changed to "transfer mode "
///* */
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class SetFwTransferStatus : pb::IMessage<SetFwTransferStatus> {
  private static readonly pb::MessageParser<SetFwTransferStatus> _parser = new pb::MessageParser<SetFwTransferStatus>(() => new SetFwTransferStatus());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pb::MessageParser<SetFwTransferStatus> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pbr::MessageDescriptor Descriptor {
    // Index 11 is this message's entry in the shared descriptor's message list.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[11]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public SetFwTransferStatus() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public SetFwTransferStatus(SetFwTransferStatus other) : this() {
    whichFw_ = other.whichFw_;
    type_ = other.type_;
    // Status is copied through its own Clone rather than by reference; a null Status stays null.
    status_ = other.status_ != null ? other.status_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public SetFwTransferStatus Clone() {
    return new SetFwTransferStatus(this);
  }

  /// <summary>Field number for the "whichFw" field.</summary>
  public const int WhichFwFieldNumber = 1;
  private global::FwType whichFw_ = global::FwType.Controller;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public global::FwType WhichFw {
    get { return whichFw_; }
    set {
      whichFw_ = value;
    }
  }

  /// <summary>Field number for the "type" field.</summary>
  public const int TypeFieldNumber = 2;
  private global::TransferType type_ = global::TransferType.Fbuff;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public global::TransferType Type {
    get { return type_; }
    set {
      type_ = value;
    }
  }

  /// <summary>Field number for the "status" field.</summary>
  public const int StatusFieldNumber = 3;
  /// <summary>
  /// Null means field 3 is absent; the setter stores the given reference as is, so a caller that
  /// keeps it can still change this message's Status.
  /// </summary>
  private global::FwTransferStatus status_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public global::FwTransferStatus Status {
    get { return status_; }
    set {
      status_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override bool Equals(object other) {
    return Equals(other as SetFwTransferStatus);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Equals(SetFwTransferStatus other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (WhichFw != other.WhichFw) return false;
    if (Type != other.Type) return false;
    // object.Equals handles null on either side and otherwise calls the nested message's Equals.
    if (!object.Equals(Status, other.Status)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override int GetHashCode() {
    int hash = 1;
    if (WhichFw != global::FwType.Controller) hash ^= WhichFw.GetHashCode();
    if (Type != global::TransferType.Fbuff) hash ^= Type.GetHashCode();
    // Status contributes only when present; each non-default field XORs its hash into the running
    // value that starts at 1.
    if (status_ != null) hash ^= Status.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void WriteTo(pb::CodedOutputStream output) {
    if (WhichFw != global::FwType.Controller) {
      output.WriteRawTag(8);
      output.WriteEnum((int) WhichFw);
    }
    if (Type != global::TransferType.Fbuff) {
      // Tag 16 is field 2 with the varint wire type: (2 << 3) | 0.
      output.WriteRawTag(16);
      output.WriteEnum((int) Type);
    }
    if (status_ != null) {
      // Tag 26 is field 3 with the length-delimited wire type: (3 << 3) | 2; WriteMessage writes
      // the nested size before its bytes.
      output.WriteRawTag(26);
      output.WriteMessage(Status);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public int CalculateSize() {
    int size = 0;
    if (WhichFw != global::FwType.Controller) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) WhichFw);
    }
    if (Type != global::TransferType.Fbuff) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
    }
    if (status_ != null) {
      // ComputeMessageSize covers the length prefix and the nested body; for a 5-byte Status that
      // is 1 + 5, plus the 1 tag byte here, 7 in all.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(Status);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(SetFwTransferStatus other) {
    if (other == null) {
      return;
    }
    // As with Type below, a default WhichFw in other leaves this value untouched.
    if (other.WhichFw != global::FwType.Controller) {
      WhichFw = other.WhichFw;
    }
    if (other.Type != global::TransferType.Fbuff) {
      Type = other.Type;
    }
    if (other.status_ != null) {
      // A missing local Status is created first so the nested merge has a target; an existing one
      // is merged into, not replaced.
      if (status_ == null) {
        Status = new global::FwTransferStatus();
      }
      Status.MergeFrom(other.Status);
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 8: {
          whichFw_ = (global::FwType) input.ReadEnum();
          break;
        }
        case 16: {
          // Field 2 is cast straight to TransferType, keeping numbers the enum does not name.
          type_ = (global::TransferType) input.ReadEnum();
          break;
        }
        case 26: {
          // If field 3 appears more than once, each occurrence is merged into the same Status
          // instead of the last one winning.
          if (status_ == null) {
            Status = new global::FwTransferStatus();
          }
          input.ReadMessage(Status);
          break;
        }
      }
    }
  }

}

#endregion

#endregion Designer generated code

/*
 * Packs the host's request to switch the target's update mode into a protobuf message with a
 * single FwType enum field, WhichFw. Parsing runs through Parser into MergeFrom(CodedInputStream),
 * and WriteTo emits exactly the bytes CalculateSize counts. Controller is the default enum value,
 * so it is omitted on the wire, ignored by merge and excluded from the hash. Unknown fields are
 * retained and written back after WhichFw.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
/// *@name SetDfuTarget
///* 
///*  
///* @desc Host -> Target 
///* Ask target to "switch" mode for the update, 
///* When Aprogram, Bprogram. 
///*
///* @required 
///*  msg 
///*  
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class SetDfuTarget : pb::IMessage<SetDfuTarget> {
  private static readonly pb::MessageParser<SetDfuTarget> _parser = new pb::MessageParser<SetDfuTarget>(() => new SetDfuTarget());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pb::MessageParser<SetDfuTarget> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pbr::MessageDescriptor Descriptor {
    // Index 13 refers to this message's place in the shared descriptor's message list.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[13]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public SetDfuTarget() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public SetDfuTarget(SetDfuTarget other) : this() {
    // The enum is a value type, so assignment copies it; only the unknown fields need a clone.
    whichFw_ = other.whichFw_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public SetDfuTarget Clone() {
    return new SetDfuTarget(this);
  }

  /// <summary>Field number for the "whichFw" field.</summary>
  public const int WhichFwFieldNumber = 1;
  /// <summary>
  /// Defaults to Controller, which WriteTo, CalculateSize, MergeFrom and GetHashCode all treat as
  /// unset.
  /// </summary>
  private global::FwType whichFw_ = global::FwType.Controller;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public global::FwType WhichFw {
    get { return whichFw_; }
    set {
      whichFw_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override bool Equals(object other) {
    return Equals(other as SetDfuTarget);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Equals(SetDfuTarget other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (WhichFw != other.WhichFw) return false;
    // Equality also compares unknown fields, not just WhichFw.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override int GetHashCode() {
    int hash = 1;
    if (WhichFw != global::FwType.Controller) hash ^= WhichFw.GetHashCode();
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
      // Written under tag 8, field 1 with the varint wire type, as the enum's int value.
      output.WriteEnum((int) WhichFw);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public int CalculateSize() {
    int size = 0;
    if (WhichFw != global::FwType.Controller) {
      // For a small non-negative enum value this is 1 tag byte plus 1 value byte.
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) WhichFw);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(SetDfuTarget other) {
    if (other == null) {
      return;
    }
    // Merging in a Controller selection cannot override another target already set here.
    if (other.WhichFw != global::FwType.Controller) {
      WhichFw = other.WhichFw;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // The loop ends when ReadTag returns 0 at end of input; empty input leaves WhichFw at
    // Controller.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Unrecognized tags are added to _unknownFields instead of being lost.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 8: {
          // Values outside the names FwType declares still pass through the cast unchanged.
          whichFw_ = (global::FwType) input.ReadEnum();
          break;
        }
      }
    }
  }

}

#endregion

#endregion Designer generated code

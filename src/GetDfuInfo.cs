/*
 * Wraps the host's request for target information as a protobuf message whose only field, Nop, is
 * a bool with no effect inside this class. Reading goes through Parser and
 * MergeFrom(CodedInputStream), and writing goes through WriteTo, with CalculateSize giving the
 * same byte count in advance. Because false is the default, a message with Nop false serializes to
 * nothing beyond any preserved unknown fields, so an empty byte array is a valid GetDfuInfo.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
///* @name GetDfuInfo
///* 
///* 
///* @desc Host -> Target 
///*  Asks target to report the information about itself
///* 
///* @required 
///*   msg 
///* 
///* @arg[Nop] Ignored...
///* 
///*/
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class GetDfuInfo : pb::IMessage<GetDfuInfo> {
  /// <summary>
  /// The factory lambda hands the parser a fresh GetDfuInfo for each parse.
  /// </summary>
  private static readonly pb::MessageParser<GetDfuInfo> _parser = new pb::MessageParser<GetDfuInfo>(() => new GetDfuInfo());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pb::MessageParser<GetDfuInfo> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pbr::MessageDescriptor Descriptor {
    // Index 12 locates this type in the shared descriptor's message list; it has to match that
    // list's order.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[12]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public GetDfuInfo() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public GetDfuInfo(GetDfuInfo other) : this() {
    nop_ = other.nop_;
    // Copies unknown fields through UnknownFieldSet.Clone, so the copy gets its own set to merge
    // into.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public GetDfuInfo Clone() {
    return new GetDfuInfo(this);
  }

  /// <summary>Field number for the "nop" field.</summary>
  public const int NopFieldNumber = 1;
  private bool nop_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Nop {
    get { return nop_; }
    set {
      nop_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override bool Equals(object other) {
    return Equals(other as GetDfuInfo);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Equals(GetDfuInfo other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Nop != other.Nop) return false;
    // Unknown data is part of equality: two messages with Nop false differ if one carried an
    // unrecognized field.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override int GetHashCode() {
    int hash = 1;
    // A false Nop adds nothing, so the hash of a default message is 1 unless unknown fields exist.
    if (Nop != false) hash ^= Nop.GetHashCode();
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
    if (Nop != false) {
      // Tag 8 marks field 1 with the varint wire type, computed as (1 << 3) | 0.
      output.WriteRawTag(8);
      output.WriteBool(Nop);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public int CalculateSize() {
    int size = 0;
    if (Nop != false) {
      // Two bytes when set: one for tag 8 and one for the bool value.
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(GetDfuInfo other) {
    if (other == null) {
      return;
    }
    // Merging never resets Nop to false; a set value here survives merging in a default message.
    if (other.Nop != false) {
      Nop = other.Nop;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Unrecognized tags are stored instead of skipped, so writing the message back
          // reproduces them.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 8: {
          Nop = input.ReadBool();
          break;
        }
      }
    }
  }

}

#endregion

#endregion Designer generated code

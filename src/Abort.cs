/*
 * Carries the host's abort request as one protobuf bool field and moves it to and from the wire.
 * Parser creates empty instances that MergeFrom(CodedInputStream) fills, and WriteTo and
 * CalculateSize must agree on the exact bytes emitted. False is the default, so it is never
 * written, never merged over an existing value and left out of the hash. Unrecognized fields are
 * kept in _unknownFields and written back after field 1.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
///* @name Abort 
///* 
///*   
///* @desc 
///*  Host -> Target 
///*   Requests that an ongoing Transfer is abandoned, and "reset" to 
///*   must be called to return to normal mode before transfers may continue. 
///* 
///* @required 
///*  msg 
///* 
///* @arg[Abort] Set to any nonzero value
///* 
///*/
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class Abort : pb::IMessage<Abort> {
  private static readonly pb::MessageParser<Abort> _parser = new pb::MessageParser<Abort>(() => new Abort());
  /// <summary>
  /// Stays null until an unrecognized field arrives; each method below treats null as no unknown
  /// data.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pb::MessageParser<Abort> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pbr::MessageDescriptor Descriptor {
    // Index 16 is this message's position in the shared descriptor's message list and must stay in
    // step with that list.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[16]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public Abort() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public Abort(Abort other) : this() {
    abort_ = other.abort_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public Abort Clone() {
    return new Abort(this);
  }

  /// <summary>Field number for the "Abort" field.</summary>
  public const int Abort_FieldNumber = 1;
  private bool abort_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Abort_ {
    get { return abort_; }
    set {
      abort_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override bool Equals(object other) {
    return Equals(other as Abort);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Equals(Abort other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Abort_ != other.Abort_) return false;
    // Unknown fields count toward equality, so equal Abort_ values still differ if only one side
    // kept extra data.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override int GetHashCode() {
    int hash = 1;
    // Skipping false makes an unset message and a false message hash alike, both to 1.
    if (Abort_ != false) hash ^= Abort_.GetHashCode();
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
    if (Abort_ != false) {
      // Tag 8 is (field 1 << 3) | wire type 0, the varint form a bool uses.
      output.WriteRawTag(8);
      output.WriteBool(Abort_);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public int CalculateSize() {
    int size = 0;
    if (Abort_ != false) {
      // One byte of tag plus one byte of bool, so a true Abort_ costs exactly 2 bytes.
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(Abort other) {
    if (other == null) {
      return;
    }
    // Only true is copied, so merging in a false flag never clears one already set here.
    if (other.Abort_ != false) {
      Abort_ = other.Abort_;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // ReadTag yields 0 at end of input, which ends the loop; empty input leaves Abort_ false.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 8: {
          // A repeated field 1 overwrites, so the last value in the input wins.
          Abort_ = input.ReadBool();
          break;
        }
      }
    }
  }

}

#endregion

#endregion Designer generated code

/*
 * Encodes the host's load-to-flash request as a protobuf message holding one enum field, WhichFw,
 * of type FwType. Parser and MergeFrom(CodedInputStream) read it, WriteTo and CalculateSize emit
 * it, and the copy constructor backs Clone. FwType.Controller is the field's default, so that
 * value is never written, never merged over another value and not hashed. A message selecting
 * Controller therefore serializes to zero bytes and reads back the same.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
///* @name LoadToTarget
///* 
///*  
///* @desc Host -> Target 
///*  Instruct the target to load the update to 
///*  in flash, this will likely be the message needed 
///*  to validate and transfer the software in to the Flash
///*  for processing by the target. 
///*
///* @required 
///*  msg
///* 
///* 
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class LoadToTarget : pb::IMessage<LoadToTarget> {
  private static readonly pb::MessageParser<LoadToTarget> _parser = new pb::MessageParser<LoadToTarget>(() => new LoadToTarget());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pb::MessageParser<LoadToTarget> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pbr::MessageDescriptor Descriptor {
    // Index 14 is this message's slot in the shared descriptor's message list and must follow its
    // order.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[14]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public LoadToTarget() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public LoadToTarget(LoadToTarget other) : this() {
    whichFw_ = other.whichFw_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public LoadToTarget Clone() {
    return new LoadToTarget(this);
  }

  /// <summary>Field number for the "whichFw" field.</summary>
  public const int WhichFwFieldNumber = 1;
  /// <summary>
  /// Starts at Controller, the value every default check below compares against.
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
    return Equals(other as LoadToTarget);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Equals(LoadToTarget other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (WhichFw != other.WhichFw) return false;
    // Unknown fields count toward equality along with WhichFw.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override int GetHashCode() {
    int hash = 1;
    // Only non-default enum values touch the hash, keeping unset and Controller messages
    // hash-equal.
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
      // The enum goes out as its int value in varint form under tag 8, which is field 1 with wire
      // type 0.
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
      // ComputeEnumSize gives the varint length of the int; a value under 128 takes one byte,
      // making 2 in total, while a negative value takes 10.
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) WhichFw);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(LoadToTarget other) {
    if (other == null) {
      return;
    }
    // A Controller value in other cannot be told apart from unset, so merging it leaves this
    // WhichFw unchanged.
    if (other.WhichFw != global::FwType.Controller) {
      WhichFw = other.WhichFw;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Tags other than 8 are kept as unknown fields for later output.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 8: {
          // The cast keeps any number read, even one FwType does not name, and WriteTo sends it
          // back unchanged.
          whichFw_ = (global::FwType) input.ReadEnum();
          break;
        }
      }
    }
  }

}

#endregion

#endregion Designer generated code

/*
 * Represents the host's communication test as a protobuf message with one uint32 field, Echo.
 * MergeFrom(CodedInputStream) fills instances made by Parser, while WriteTo and CalculateSize
 * produce and measure the same bytes. Zero is the default for Echo, so a zero value is not
 * written, does not overwrite a nonzero value on merge and adds nothing to the hash. Unknown tags
 * are stored in _unknownFields and re-emitted on write.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
///* @name Ping
///* 
///* 
///* @desc Host -> Target 
///*  Is a message to the target, as a way of testing communication.
///* 
///* @required 
///*   msg 
///* 
///* @arg[Echo] (uint32)Echo, is a value to be sent
///*            echoed back in a response
///* 
///*/
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class Ping : pb::IMessage<Ping> {
  private static readonly pb::MessageParser<Ping> _parser = new pb::MessageParser<Ping>(() => new Ping());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pb::MessageParser<Ping> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static pbr::MessageDescriptor Descriptor {
    // Index 15 picks this type out of the shared descriptor's message list and must track that
    // list's order.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[15]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public Ping() {
    OnConstruction();
  }

  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public Ping(Ping other) : this() {
    echo_ = other.echo_;
    // Unknown fields go through UnknownFieldSet.Clone, so the copy holds its own set.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public Ping Clone() {
    return new Ping(this);
  }

  /// <summary>Field number for the "Echo" field.</summary>
  public const int EchoFieldNumber = 1;
  private uint echo_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public uint Echo {
    get { return echo_; }
    set {
      echo_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override bool Equals(object other) {
    return Equals(other as Ping);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public bool Equals(Ping other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Echo != other.Echo) return false;
    // Two pings with the same Echo are unequal if their unknown fields differ.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public override int GetHashCode() {
    int hash = 1;
    // Zero is skipped, so an unset Echo and an Echo of 0 hash the same, to 1.
    if (Echo != 0) hash ^= Echo.GetHashCode();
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
    if (Echo != 0) {
      output.WriteRawTag(8);
      // Tag 8 is field 1 with the varint wire type, and the uint32 then follows as a varint.
      output.WriteUInt32(Echo);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public int CalculateSize() {
    int size = 0;
    if (Echo != 0) {
      // Varint length grows with the value: an Echo of 1 needs one byte, 300 needs two and
      // uint.MaxValue needs five, plus one tag byte.
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Echo);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public void MergeFrom(Ping other) {
    if (other == null) {
      return;
    }
    // Merging copies Echo only when nonzero, so a zero in other keeps the current value.
    if (other.Echo != 0) {
      Echo = other.Echo;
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
          // If field 1 appears twice, the later value replaces the earlier one.
          Echo = input.ReadUInt32();
          break;
        }
      }
    }
  }

}

#endregion

#endregion Designer generated code

/*
 * Defines three Google.Protobuf message classes that nest into one status tree: DfuStatus holds
 * eight FwStatus slots and one DfuInfo, and each FwStatus holds two FwInfo and two
 * FwTransferStatus sub-messages. All three classes work the same way. A static Parser creates an
 * empty instance and fills it through MergeFrom(CodedInputStream). WriteTo emits only fields that
 * are set or differ from their default, and CalculateSize applies exactly the same presence checks
 * so length prefixes agree with the bytes written. Nested fields stay null until assigned or read;
 * Clone copies them deeply, and MergeFrom recurses into them instead of replacing them. Tags a
 * class does not recognise are kept in _unknownFields and written back after the known fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages
/// <summary>
/// FwStatus carries four optional sub-messages and no scalars. The debugger display shows the JSON
/// text from ToString rather than the type name.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class FwStatus : pb::IMessage<FwStatus> {
  /// <summary>
  /// One parser instance is shared by all callers. Its factory lambda supplies a new empty FwStatus
  /// for each parse, and MergeFrom(CodedInputStream) then fills it.
  /// </summary>
  private static readonly pb::MessageParser<FwStatus> _parser = new pb::MessageParser<FwStatus>(() => new FwStatus());
  /// <summary>
  /// Stays null until an unrecognised tag is read or merged in. Unrecognised fields therefore
  /// survive a read-then-write round trip instead of being dropped.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<FwStatus> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // The index must match this message's position in the file descriptor's message list.
    // Reflection and JSON formatting both reach this class's field layout through it.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[2]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus(FwStatus other) : this() {
    currFwInfo_ = other.currFwInfo_ != null ? other.currFwInfo_.Clone() : null;
    pendFwInfo_ = other.pendFwInfo_ != null ? other.pendFwInfo_.Clone() : null;
    fbuffStatus_ = other.fbuffStatus_ != null ? other.fbuffStatus_.Clone() : null;
    targetStatus_ = other.targetStatus_ != null ? other.targetStatus_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus Clone() {
    return new FwStatus(this);
  }

  /// <summary>Field number for the "CurrFwInfo" field.</summary>
  public const int CurrFwInfoFieldNumber = 1;
  /// <summary>
  /// Null means the field is absent. The setter accepts null to clear it, and WriteTo,
  /// CalculateSize and GetHashCode all skip a null field.
  /// </summary>
  private FwInfo currFwInfo_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwInfo CurrFwInfo {
    get { return currFwInfo_; }
    set {
      currFwInfo_ = value;
    }
  }

  /// <summary>Field number for the "PendFwInfo" field.</summary>
  public const int PendFwInfoFieldNumber = 2;
  private FwInfo pendFwInfo_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwInfo PendFwInfo {
    get { return pendFwInfo_; }
    set {
      pendFwInfo_ = value;
    }
  }

  /// <summary>Field number for the "FbuffStatus" field.</summary>
  public const int FbuffStatusFieldNumber = 3;
  private FwTransferStatus fbuffStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwTransferStatus FbuffStatus {
    get { return fbuffStatus_; }
    set {
      fbuffStatus_ = value;
    }
  }

  /// <summary>Field number for the "TargetStatus" field.</summary>
  public const int TargetStatusFieldNumber = 4;
  private FwTransferStatus targetStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwTransferStatus TargetStatus {
    get { return targetStatus_; }
    set {
      targetStatus_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    // The as-cast turns any non-FwStatus argument into null, which the typed overload reports as
    // unequal.
    return Equals(other as FwStatus);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(FwStatus other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // object.Equals counts two nulls as equal and one null as unequal, and otherwise defers to the
    // sub-message's own Equals. An unset field therefore differs from a set-but-empty one:
    // CurrFwInfo null versus new FwInfo() is unequal, and on the wire the first writes nothing
    // while the second writes two bytes (tag 10, length 0).
    if (!object.Equals(CurrFwInfo, other.CurrFwInfo)) return false;
    if (!object.Equals(PendFwInfo, other.PendFwInfo)) return false;
    if (!object.Equals(FbuffStatus, other.FbuffStatus)) return false;
    if (!object.Equals(TargetStatus, other.TargetStatus)) return false;
    // Unrecognised fields take part in equality. Two messages with identical known fields but
    // different leftover tags compare unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Starts at 1 and XORs in only present sub-messages. An absent field leaves the hash
    // unchanged, so messages that Equals accepts as equal produce the same hash.
    int hash = 1;
    if (currFwInfo_ != null) hash ^= CurrFwInfo.GetHashCode();
    if (pendFwInfo_ != null) hash ^= PendFwInfo.GetHashCode();
    if (fbuffStatus_ != null) hash ^= FbuffStatus.GetHashCode();
    if (targetStatus_ != null) hash ^= TargetStatus.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    // Produces the JSON diagnostic form, which the DebuggerDisplay attribute above the class
    // relies on.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    if (currFwInfo_ != null) {
      // Tag 10 is (field 1 << 3) | 2, wire type 2 meaning length-delimited. Fields 2 to 4 likewise
      // get 18, 26 and 34. WriteMessage then writes a length varint followed by the nested bytes.
      output.WriteRawTag(10);
      output.WriteMessage(CurrFwInfo);
    }
    if (pendFwInfo_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(PendFwInfo);
    }
    if (fbuffStatus_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(FbuffStatus);
    }
    if (targetStatus_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(TargetStatus);
    }
    // Leftover fields are appended after all known fields. Their original position relative to
    // known fields is not preserved, though their content is.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (currFwInfo_ != null) {
      // One byte covers the tag, because field numbers 1 to 15 encode in a single byte.
      // ComputeMessageSize adds the length prefix to the nested body. For example, a 5-byte FwInfo
      // costs 1 + 1 + 5 = 7 bytes, and a 200-byte one needs a 2-byte length varint, giving 1 + 2 +
      // 200 = 203.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(CurrFwInfo);
    }
    if (pendFwInfo_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(PendFwInfo);
    }
    if (fbuffStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(FbuffStatus);
    }
    if (targetStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(TargetStatus);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(FwStatus other) {
    // Merging from null is a no-op rather than an error.
    if (other == null) {
      return;
    }
    if (other.currFwInfo_ != null) {
      // If this side is empty, an empty instance is created first and the other's content is
      // merged into it. This message never takes a reference to the other's sub-message, and when
      // both sides are set the result is a field-by-field merge decided by FwInfo.MergeFrom.
      if (currFwInfo_ == null) {
        CurrFwInfo = new FwInfo();
      }
      CurrFwInfo.MergeFrom(other.CurrFwInfo);
    }
    if (other.pendFwInfo_ != null) {
      if (pendFwInfo_ == null) {
        PendFwInfo = new FwInfo();
      }
      PendFwInfo.MergeFrom(other.PendFwInfo);
    }
    if (other.fbuffStatus_ != null) {
      if (fbuffStatus_ == null) {
        FbuffStatus = new FwTransferStatus();
      }
      FbuffStatus.MergeFrom(other.FbuffStatus);
    }
    if (other.targetStatus_ != null) {
      if (targetStatus_ == null) {
        TargetStatus = new FwTransferStatus();
      }
      TargetStatus.MergeFrom(other.TargetStatus);
    }
    // Combines both sets of leftover fields, keeping this message's entries and adding the
    // other's.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // ReadTag returns 0 at the end of input, or at the end of the current length limit when this
    // runs inside a parent's ReadMessage. That ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        // Any tag not matched below lands here. This includes a known field number arriving with
        // another wire type, such as field 1 sent as varint tag 8. Such tags are stored rather
        // than rejected.
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          // If the same field appears twice in the input, the second occurrence merges into the
          // instance created by the first instead of replacing it.
          if (currFwInfo_ == null) {
            CurrFwInfo = new FwInfo();
          }
          // ReadMessage reads the length prefix and confines the nested FwInfo parse to exactly
          // that many bytes.
          input.ReadMessage(CurrFwInfo);
          break;
        }
        case 18: {
          if (pendFwInfo_ == null) {
            PendFwInfo = new FwInfo();
          }
          input.ReadMessage(PendFwInfo);
          break;
        }
        case 26: {
          if (fbuffStatus_ == null) {
            FbuffStatus = new FwTransferStatus();
          }
          input.ReadMessage(FbuffStatus);
          break;
        }
        case 34: {
          if (targetStatus_ == null) {
            TargetStatus = new FwTransferStatus();
          }
          input.ReadMessage(TargetStatus);
          break;
        }
      }
    }
  }

}

/// <summary>
/// DfuInfo holds three scalar fields and no sub-messages, so copying and merging only assign
/// values.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class DfuInfo : pb::IMessage<DfuInfo> {
  private static readonly pb::MessageParser<DfuInfo> _parser = new pb::MessageParser<DfuInfo>(() => new DfuInfo());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<DfuInfo> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // The index must match DfuInfo's position in the same descriptor list that FwStatus and
    // DfuStatus index into.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuInfo() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuInfo(DfuInfo other) : this() {
    // All fields are value types, so plain assignment already gives an independent copy. Only the
    // leftover-field set needs an explicit Clone.
    dfuState_ = other.dfuState_;
    flashBuffSize_ = other.flashBuffSize_;
    fwType_ = other.fwType_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuInfo Clone() {
    return new DfuInfo(this);
  }

  /// <summary>Field number for the "DfuState" field.</summary>
  public const int DfuStateFieldNumber = 1;
  /// <summary>
  /// DfuInit is both the initial value and the "not set" marker. A field holding it is not written,
  /// not hashed and not merged, so an explicitly assigned DfuInit cannot be told apart from an
  /// unset field.
  /// </summary>
  private DfuState dfuState_ = global::DfuState.DfuInit;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuState DfuState {
    get { return dfuState_; }
    set {
      dfuState_ = value;
    }
  }

  /// <summary>Field number for the "FlashBuffSize" field.</summary>
  public const int FlashBuffSizeFieldNumber = 2;
  /// <summary>
  /// Zero means absent. Serialising a value of 0 writes nothing, and reading such bytes yields 0
  /// again.
  /// </summary>
  private uint flashBuffSize_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public uint FlashBuffSize {
    get { return flashBuffSize_; }
    set {
      flashBuffSize_ = value;
    }
  }

  /// <summary>Field number for the "FwType" field.</summary>
  public const int FwTypeFieldNumber = 3;
  /// <summary>
  /// Controller acts as the default and absence marker in the same way DfuInit does for DfuState.
  /// </summary>
  private FwType fwType_ = global::FwType.Controller;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwType FwType {
    get { return fwType_; }
    set {
      fwType_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as DfuInfo);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(DfuInfo other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Comparison is by value. A fresh DfuInfo equals one whose FwType was explicitly set to
    // Controller.
    if (DfuState != other.DfuState) return false;
    if (FlashBuffSize != other.FlashBuffSize) return false;
    if (FwType != other.FwType) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    int hash = 1;
    // Only non-default fields contribute. An instance with every field at its default and no
    // leftover fields hashes to 1.
    if (DfuState != global::DfuState.DfuInit) hash ^= DfuState.GetHashCode();
    if (FlashBuffSize != 0) hash ^= FlashBuffSize.GetHashCode();
    if (FwType != global::FwType.Controller) hash ^= FwType.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    if (DfuState != global::DfuState.DfuInit) {
      // Tag 8 is field 1 with wire type 0 (varint); 16 and 24 are fields 2 and 3. The enum goes
      // out as its integer value encoded as a varint.
      output.WriteRawTag(8);
      output.WriteEnum((int) DfuState);
    }
    if (FlashBuffSize != 0) {
      output.WriteRawTag(16);
      output.WriteUInt32(FlashBuffSize);
    }
    if (FwType != global::FwType.Controller) {
      output.WriteRawTag(24);
      output.WriteEnum((int) FwType);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (DfuState != global::DfuState.DfuInit) {
      // Tag byte plus the varint size of the enum's integer value. For example, a value of 3 takes
      // 1 + 1 = 2 bytes.
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) DfuState);
    }
    if (FlashBuffSize != 0) {
      // Varint size grows with magnitude. FlashBuffSize 4096 needs 13 bits, which is two varint
      // bytes, giving 1 + 2 = 3; 65536 needs 17 bits, which is three bytes, giving 4.
      size += 1 + pb::CodedOutputStream.ComputeUInt32Size(FlashBuffSize);
    }
    if (FwType != global::FwType.Controller) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) FwType);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(DfuInfo other) {
    if (other == null) {
      return;
    }
    // Only non-default values from other overwrite this side, so a default can never reset a
    // value. If this side has FlashBuffSize 512 and other has 0, the result stays 512.
    if (other.DfuState != global::DfuState.DfuInit) {
      DfuState = other.DfuState;
    }
    if (other.FlashBuffSize != 0) {
      FlashBuffSize = other.FlashBuffSize;
    }
    if (other.FwType != global::FwType.Controller) {
      FwType = other.FwType;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 8: {
          // For scalar fields the last occurrence in the input wins. The cast keeps integer values
          // that have no named member in the enum instead of rejecting them.
          DfuState = (global::DfuState) input.ReadEnum();
          break;
        }
        case 16: {
          // Reads a varint into the uint, so FlashBuffSize accepts anything up to uint.MaxValue.
          FlashBuffSize = input.ReadUInt32();
          break;
        }
        case 24: {
          FwType = (global::FwType) input.ReadEnum();
          break;
        }
      }
    }
  }

}

/// <summary>
/// DfuStatus sits at the top of the tree. It groups eight independent FwStatus slots with one
/// DfuInfo, and each slot is null until set or read.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class DfuStatus : pb::IMessage<DfuStatus> {
  private static readonly pb::MessageParser<DfuStatus> _parser = new pb::MessageParser<DfuStatus>(() => new DfuStatus());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<DfuStatus> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // The index must match DfuStatus's position in the shared descriptor list.
    get { return global::VelveRixReflection.Descriptor.MessageTypes[4]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuStatus() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuStatus(DfuStatus other) : this() {
    // Each of the nine sub-messages is cloned separately, and the clones recurse through FwStatus
    // and DfuInfo. The copy therefore shares no nested objects with the original at any level
    // these classes manage.
    controllerStatus_ = other.controllerStatus_ != null ? other.controllerStatus_.Clone() : null;
    monitorStatus_ = other.monitorStatus_ != null ? other.monitorStatus_.Clone() : null;
    uiLoaderStatus_ = other.uiLoaderStatus_ != null ? other.uiLoaderStatus_.Clone() : null;
    uiAppStatus_ = other.uiAppStatus_ != null ? other.uiAppStatus_.Clone() : null;
    rbleStatus_ = other.rbleStatus_ != null ? other.rbleStatus_.Clone() : null;
    mbleStatus_ = other.mbleStatus_ != null ? other.mbleStatus_.Clone() : null;
    gsmStatus_ = other.gsmStatus_ != null ? other.gsmStatus_.Clone() : null;
    dockStatus_ = other.dockStatus_ != null ? other.dockStatus_.Clone() : null;
    dfuInfo_ = other.dfuInfo_ != null ? other.dfuInfo_.Clone() : null;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuStatus Clone() {
    return new DfuStatus(this);
  }

  /// <summary>Field number for the "ControllerStatus" field.</summary>
  public const int ControllerStatusFieldNumber = 1;
  /// <summary>
  /// Like the seven slots after it, null means absent. The setter stores the given reference as is,
  /// so the caller and this message then share that FwStatus.
  /// </summary>
  private FwStatus controllerStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus ControllerStatus {
    get { return controllerStatus_; }
    set {
      controllerStatus_ = value;
    }
  }

  /// <summary>Field number for the "MonitorStatus" field.</summary>
  public const int MonitorStatusFieldNumber = 2;
  private FwStatus monitorStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus MonitorStatus {
    get { return monitorStatus_; }
    set {
      monitorStatus_ = value;
    }
  }

  /// <summary>Field number for the "UiLoaderStatus" field.</summary>
  public const int UiLoaderStatusFieldNumber = 3;
  private FwStatus uiLoaderStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus UiLoaderStatus {
    get { return uiLoaderStatus_; }
    set {
      uiLoaderStatus_ = value;
    }
  }

  /// <summary>Field number for the "UiAppStatus" field.</summary>
  public const int UiAppStatusFieldNumber = 4;
  private FwStatus uiAppStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus UiAppStatus {
    get { return uiAppStatus_; }
    set {
      uiAppStatus_ = value;
    }
  }

  /// <summary>Field number for the "RbleStatus" field.</summary>
  public const int RbleStatusFieldNumber = 5;
  private FwStatus rbleStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus RbleStatus {
    get { return rbleStatus_; }
    set {
      rbleStatus_ = value;
    }
  }

  /// <summary>Field number for the "MbleStatus" field.</summary>
  public const int MbleStatusFieldNumber = 6;
  private FwStatus mbleStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus MbleStatus {
    get { return mbleStatus_; }
    set {
      mbleStatus_ = value;
    }
  }

  /// <summary>Field number for the "GsmStatus" field.</summary>
  public const int GsmStatusFieldNumber = 7;
  private FwStatus gsmStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus GsmStatus {
    get { return gsmStatus_; }
    set {
      gsmStatus_ = value;
    }
  }

  /// <summary>Field number for the "DockStatus" field.</summary>
  public const int DockStatusFieldNumber = 8;
  private FwStatus dockStatus_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public FwStatus DockStatus {
    get { return dockStatus_; }
    set {
      dockStatus_ = value;
    }
  }

  /// <summary>Field number for the "DfuInfo" field.</summary>
  public const int DfuInfoFieldNumber = 9;
  /// <summary>
  /// Field 9 carries a DfuInfo rather than an FwStatus. It follows the same presence, merge and
  /// copy rules as the other slots.
  /// </summary>
  private DfuInfo dfuInfo_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DfuInfo DfuInfo {
    get { return dfuInfo_; }
    set {
      dfuInfo_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as DfuStatus);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(DfuStatus other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Each comparison recurses into FwStatus.Equals and from there into its sub-messages. A
    // difference anywhere in the tree makes the whole status unequal.
    if (!object.Equals(ControllerStatus, other.ControllerStatus)) return false;
    if (!object.Equals(MonitorStatus, other.MonitorStatus)) return false;
    if (!object.Equals(UiLoaderStatus, other.UiLoaderStatus)) return false;
    if (!object.Equals(UiAppStatus, other.UiAppStatus)) return false;
    if (!object.Equals(RbleStatus, other.RbleStatus)) return false;
    if (!object.Equals(MbleStatus, other.MbleStatus)) return false;
    if (!object.Equals(GsmStatus, other.GsmStatus)) return false;
    if (!object.Equals(DockStatus, other.DockStatus)) return false;
    if (!object.Equals(DfuInfo, other.DfuInfo)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // XORs the recursive hash of each present slot into the starting value of 1. Slots that are
    // absent leave it unchanged.
    int hash = 1;
    if (controllerStatus_ != null) hash ^= ControllerStatus.GetHashCode();
    if (monitorStatus_ != null) hash ^= MonitorStatus.GetHashCode();
    if (uiLoaderStatus_ != null) hash ^= UiLoaderStatus.GetHashCode();
    if (uiAppStatus_ != null) hash ^= UiAppStatus.GetHashCode();
    if (rbleStatus_ != null) hash ^= RbleStatus.GetHashCode();
    if (mbleStatus_ != null) hash ^= MbleStatus.GetHashCode();
    if (gsmStatus_ != null) hash ^= GsmStatus.GetHashCode();
    if (dockStatus_ != null) hash ^= DockStatus.GetHashCode();
    if (dfuInfo_ != null) hash ^= DfuInfo.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    if (controllerStatus_ != null) {
      // Tags run 10, 18, 26 and so on up to 66 for fields 1 to 8, and 74 for field 9, each being
      // (field << 3) | 2. All are below 128, so every tag fits in one byte.
      output.WriteRawTag(10);
      output.WriteMessage(ControllerStatus);
    }
    if (monitorStatus_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(MonitorStatus);
    }
    if (uiLoaderStatus_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(UiLoaderStatus);
    }
    if (uiAppStatus_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(UiAppStatus);
    }
    if (rbleStatus_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(RbleStatus);
    }
    if (mbleStatus_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(MbleStatus);
    }
    if (gsmStatus_ != null) {
      output.WriteRawTag(58);
      output.WriteMessage(GsmStatus);
    }
    if (dockStatus_ != null) {
      output.WriteRawTag(66);
      output.WriteMessage(DockStatus);
    }
    if (dfuInfo_ != null) {
      output.WriteRawTag(74);
      output.WriteMessage(DfuInfo);
    }
    // Leftover fields are written last, after field 9.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (controllerStatus_ != null) {
      // Each nested size is computed recursively through the child's CalculateSize. For example, a
      // status holding only a DfuInfo whose FlashBuffSize is 4096 has an inner size of 3, so the
      // outer size is 1 + 1 + 3 = 5.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ControllerStatus);
    }
    if (monitorStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(MonitorStatus);
    }
    if (uiLoaderStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(UiLoaderStatus);
    }
    if (uiAppStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(UiAppStatus);
    }
    if (rbleStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(RbleStatus);
    }
    if (mbleStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(MbleStatus);
    }
    if (gsmStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(GsmStatus);
    }
    if (dockStatus_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DockStatus);
    }
    if (dfuInfo_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DfuInfo);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(DfuStatus other) {
    // Null input leaves this status untouched.
    if (other == null) {
      return;
    }
    if (other.controllerStatus_ != null) {
      // An empty slot is filled with a new FwStatus before merging. Each present slot in other is
      // merged through FwStatus.MergeFrom, which recurses further down.
      if (controllerStatus_ == null) {
        ControllerStatus = new FwStatus();
      }
      ControllerStatus.MergeFrom(other.ControllerStatus);
    }
    if (other.monitorStatus_ != null) {
      if (monitorStatus_ == null) {
        MonitorStatus = new FwStatus();
      }
      MonitorStatus.MergeFrom(other.MonitorStatus);
    }
    if (other.uiLoaderStatus_ != null) {
      if (uiLoaderStatus_ == null) {
        UiLoaderStatus = new FwStatus();
      }
      UiLoaderStatus.MergeFrom(other.UiLoaderStatus);
    }
    if (other.uiAppStatus_ != null) {
      if (uiAppStatus_ == null) {
        UiAppStatus = new FwStatus();
      }
      UiAppStatus.MergeFrom(other.UiAppStatus);
    }
    if (other.rbleStatus_ != null) {
      if (rbleStatus_ == null) {
        RbleStatus = new FwStatus();
      }
      RbleStatus.MergeFrom(other.RbleStatus);
    }
    if (other.mbleStatus_ != null) {
      if (mbleStatus_ == null) {
        MbleStatus = new FwStatus();
      }
      MbleStatus.MergeFrom(other.MbleStatus);
    }
    if (other.gsmStatus_ != null) {
      if (gsmStatus_ == null) {
        GsmStatus = new FwStatus();
      }
      GsmStatus.MergeFrom(other.GsmStatus);
    }
    if (other.dockStatus_ != null) {
      if (dockStatus_ == null) {
        DockStatus = new FwStatus();
      }
      DockStatus.MergeFrom(other.DockStatus);
    }
    if (other.dfuInfo_ != null) {
      if (dfuInfo_ == null) {
        DfuInfo = new DfuInfo();
      }
      DfuInfo.MergeFrom(other.DfuInfo);
    }
    // Leftover fields from both statuses are combined here, after all nine slots have been merged.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // Reads tags until ReadTag returns 0. Each matched case hands the nested bytes to the child's
    // own MergeFrom through ReadMessage.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Tags outside the nine known fields, or known field numbers arriving with a different
          // wire type, are kept rather than rejected.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          // A repeated occurrence of a slot merges into the instance created by its first
          // occurrence, so later fragments add to earlier ones.
          if (controllerStatus_ == null) {
            ControllerStatus = new FwStatus();
          }
          input.ReadMessage(ControllerStatus);
          break;
        }
        case 18: {
          if (monitorStatus_ == null) {
            MonitorStatus = new FwStatus();
          }
          input.ReadMessage(MonitorStatus);
          break;
        }
        case 26: {
          if (uiLoaderStatus_ == null) {
            UiLoaderStatus = new FwStatus();
          }
          input.ReadMessage(UiLoaderStatus);
          break;
        }
        case 34: {
          if (uiAppStatus_ == null) {
            UiAppStatus = new FwStatus();
          }
          input.ReadMessage(UiAppStatus);
          break;
        }
        case 42: {
          if (rbleStatus_ == null) {
            RbleStatus = new FwStatus();
          }
          input.ReadMessage(RbleStatus);
          break;
        }
        case 50: {
          if (mbleStatus_ == null) {
            MbleStatus = new FwStatus();
          }
          input.ReadMessage(MbleStatus);
          break;
        }
        case 58: {
          if (gsmStatus_ == null) {
            GsmStatus = new FwStatus();
          }
          input.ReadMessage(GsmStatus);
          break;
        }
        case 66: {
          if (dockStatus_ == null) {
            DockStatus = new FwStatus();
          }
          input.ReadMessage(DockStatus);
          break;
        }
        case 74: {
          // Same lazy creation as the FwStatus slots. DfuInfo's scalar rules then apply inside it,
          // so later non-default values overwrite earlier ones.
          if (dfuInfo_ == null) {
            DfuInfo = new DfuInfo();
          }
          input.ReadMessage(DfuInfo);
          break;
        }
      }
    }
  }

}

#endregion


#endregion Designer generated code

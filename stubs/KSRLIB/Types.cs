// Stand-in for the native library that RTLSLib wraps: its data types, in the global namespace as
// RTLSLib uses them (global::tRelay and the others). Layouts follow what RTLSLib reads; the
// enums keep the values of their managed twins in namespace RTLSLib.
using System.Runtime.InteropServices;

public struct CPort { }
public struct CSearchNode { }
public struct CBlinkNode { }

public unsafe struct tMAC64
{
    public fixed byte rgubMAC64[8];
}

// Source at +0, relay at +8, destination at +16.
public struct tRelay
{
    public tMAC64 stSourceAddress;
    public tMAC64 stRelayAddress;
    public tMAC64 stDestinationAddress;
}

public unsafe struct tFoundNode
{
    public fixed byte rgubIPAddress[4];
    public fixed byte rgubSubnetMask[4];
    public fixed byte rgubGateway[4];
    public fixed byte rgubMACAddress[6];
    public sbyte* pcHostname;
    public byte bDHCP;
    public uint udwFirmwareVersionHighLowSub;
    public uint udwFirmwareVersionBuild;
    public int enConnectable;
}

// One entry of the backbone node list; the MAC sits at offset 0.
public unsafe struct stBackboneNodes
{
    public tMAC64 stMAC64;
    public int enBackboneNodeState;
    public stBackboneNodes* pNext;
}

// Read by RTLSLib at fixed offsets only (0 to 68); the fields sit at those offsets.
[StructLayout(LayoutKind.Explicit, Size = 72)]
public unsafe struct tRangingData
{
    [FieldOffset(0)] public uint udwMessageFormat;
    [FieldOffset(4)] public fixed byte rgubAnchorID[8];
    [FieldOffset(12)] public fixed byte rgubTagID[8];
    [FieldOffset(20)] public uint udwTimeOfFlight;
    [FieldOffset(24)] public uint udwRangingID;
    [FieldOffset(28)] public uint udwDateTime;
    [FieldOffset(32)] public ushort uwBatteryVoltage;
    [FieldOffset(36)] public uint udwFirmwareVersion;
    [FieldOffset(40)] public fixed byte rgubSynchronisedAnchorID[8];
    [FieldOffset(48)] public ulong ulwTimeOfArrival;
    [FieldOffset(56)] public short swReceiveSignalPower;
    [FieldOffset(58)] public short swDW1000ADirectPathQIRatio;
    [FieldOffset(60)] public sbyte sbDW1000ASHRPhase;
    [FieldOffset(62)] public short swDW1000BDirectPathQIRatio;
    [FieldOffset(64)] public sbyte sbDW1000BSHRPhase;
    [FieldOffset(66)] public ushort uwDW1000ADW1000BDistance;
    [FieldOffset(68)] public byte ubAntennaType;
}

public unsafe struct tSnifferDataUWB
{
    public ushort uwIEEEFrameLength;
    public byte* pubIEEEFrame;
    public int enFrameId;
    public byte ubSequenceNumber;
    public ushort uwSourcePanID;
    public ushort uwDestinationPanID;
    public ulong ulwDateTime;
    public short swReceiveSignalPower;
    public ulong ulwDestinationAddress;
    public ulong ulwSourceAddress;
    public int enDataFunction;
    public tRangeInit stRangeInit;
    public tPoll stPoll;
    public tResponse stResponse;
    public tFinal stFinal;
    public tBlink stBlink;
    public ushort uwAdditionalDataLength;
    public byte* pubAdditionalData;

    public struct tRangeInit { public tSimpleRangingInitiation stBRILAVEL_SimpleRangingInitiation; }
    public struct tSimpleRangingInitiation { public ushort uwPollDelay; public byte ubBlinkRepetitions; public byte ubRangeRepetitions; }
    public struct tPoll { public tChannelModeIndex stBRILAVEL_PollWithDataChannelMode; }
    public struct tChannelModeIndex { public byte ubChannelModeIndex; }
    public struct tResponse { public tSimpleResponse stBRILAVEL_SimpleResponse; public tChannelModeIndex stBRILAVEL_StartDataLink; }
    public struct tSimpleResponse { public byte ubActivityID; public ushort uwActivityParameter; }
    public struct tFinal { public tSimpleFinal stBRILAVEL_SimpleFinalUpdateChannel; public tSimpleFinal stBRILAVEL_SimpleFinal; }
    public struct tSimpleFinal
    {
        public uint udwLocalisationCounter;
        public uint udwPollTxTimestamp;
        public uint udwFinalTxTimestamp;
        public byte ubAnchorCount;
        public fixed uint rgudwResponseRxAnchorTimestamp[16];
        public byte ubChannelModeIndex;
    }
    public struct tBlink
    {
        public byte ubRepetitionCounter;
        public ushort uwBatteryIdleVoltageTag;
        public ushort uwBatteryLoadVoltageTag;
        public byte ubBatteryCapacityTag;
        public uint udwFirmwareVersionTag;
        public byte ubBuildnumberLOW;
        public uint udwLocalisationCounter;
        public short swAccelerationSensorX;
        public short swAccelerationSensorY;
        public short swAccelerationSensorZ;
    }
}

public enum tKSRResultFlag
{
    NoError = 0,
    ReceiverOff,
    ERRR_UNKNOWN_DCMD,
    KSR_REJECTED,
    ResponseTimeout,
    KSR_R_NOT_AVAILABLE,
    KR_TC_FLASH_VERSION,
    RES_OK_WITHOUT_DATA,
}

public enum tDW1000Number { DW1000A = 0, DW1000B = 1 }

public enum tChannelMode { ChannelMode0 = 0, ChannelMode1, ChannelMode2, ChannelMode3, ChannelMode4, ChannelMode5, ChannelMode6, ChannelMode7, undefined }

public enum tVoltageLevel { KSR_VOLTAGE_LEVEL_EMPTY = 0, KSR_VOLTAGE_LEVEL_WARNING = 1, KSR_VOLTAGE_LEVEL_FULL = 2 }

public enum tRangingRole { Anchor = 0, Tag = 1, Listener = 2, Direct = 3 }

public enum tTemperatureSensor { TEMPERATURE_DW1000_A = 0, TEMPERATURE_DW1000_B = 1 }

public enum tBackboneRole { CAP = 0 }

public enum tLEDOutputFunction { }

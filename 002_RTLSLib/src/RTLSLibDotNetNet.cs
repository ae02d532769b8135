/*
 * Defines the data types of the library's .NET side. tMAC64 holds an 8-byte node address, copies
 * whatever it is built from, and prints it as hex. tRelay keeps three tMAC64 values, each copied
 * from its argument or defaulted when the argument is null. The other classes and structs (found
 * nodes, connection settings, ranging results, sniffed UWB frames, backbone node entries) are
 * plain field holders with no checks. The enums give the codes that requests and results use.
 */
using System;
using System.Runtime.CompilerServices;

namespace RTLSLib
{
    public class tMAC64
    {
        /// <summary>
        /// Byte count of an address. The constructors check their input against it, and ToString
        /// loops over it, so it sets the size of every array that tMAC64 creates.
        /// </summary>
        public static byte MAC64LENGTH = 8;

        #region --- Members
        /// <summary>
        /// Only the reference is readonly, so the bytes in the array can still change through the
        /// rgubMAC64 accessor.
        /// </summary>
        private readonly byte[] _rgubMAC64;             // MAC address of a node
        #endregion
        #region --- Accessors
        /// <summary>
        /// Returns the internal array itself, not a copy, so writing into the returned array
        /// changes this address in place.
        /// </summary>
        public byte[] rgubMAC64 { get { return _rgubMAC64; } }
        #endregion

        #region --- Constructors
        /// <summary>
        /// Throws ArgumentException if other is null, if its array is null, or if the array length
        /// differs from MAC64LENGTH. Otherwise it copies the bytes into a new array, so the two
        /// instances never share storage.
        /// </summary>
        public tMAC64(tMAC64 other)  // copy constructor
        {
            if (other != null && other._rgubMAC64 != null && MAC64LENGTH == other._rgubMAC64.Length)
            {
                _rgubMAC64 = new byte[MAC64LENGTH];
                Array.Copy(other._rgubMAC64, _rgubMAC64, MAC64LENGTH);
            }
            else
            {
                throw new ArgumentException("rgubMAC64 must be 8 bytes");
            }
        }

        /// <summary>
        /// Takes a copy of the caller's array, so later changes to rgubMAC64 do not reach this
        /// instance. A null array or a 6-byte array, for example, throws ArgumentException before
        /// any field is set.
        /// </summary>
        public tMAC64(byte[] rgubMAC64)
        {
            if (rgubMAC64 != null && MAC64LENGTH == rgubMAC64.Length)
            {
                _rgubMAC64 = new byte[MAC64LENGTH];
                Array.Copy(rgubMAC64, _rgubMAC64, MAC64LENGTH);
            }
            else
            {
                throw new ArgumentException("rgubMAC64 must be 8 bytes");
            }
        }
        /// <summary>
        /// The new array keeps the runtime's default byte values. tRelay uses this form in place of
        /// any null address it receives.
        /// </summary>
        public tMAC64() // without parameters initialise to default
        {
            _rgubMAC64 = new byte[MAC64LENGTH];
        }

        #endregion
        #region --- Methods
        /// <summary>
        /// Builds the text one byte at a time, and X2 pads each byte to two uppercase hex digits.
        /// Example: with bytes 0A,1B,2C,3D,4E,5F,60,71 and ":" the result is
        /// "0A:1B:2C:3D:4E:5F:60:71", which has 7 delimiters for 8 bytes. A null delimiter appends
        /// nothing, the same as an empty one.
        /// </summary>
        public string ToString(string sDelimiter)  // Convert MAC address into string
        {
            byte ubCounter;
            string sMAC64 = String.Empty;

            for (ubCounter = 0; ubCounter < MAC64LENGTH; ubCounter++)
            {
                // Puts the delimiter only before the second and later bytes, so the text neither
                // starts nor ends with one.
                if (0 != ubCounter) { sMAC64 += sDelimiter; }
                sMAC64 += $"{_rgubMAC64[ubCounter]:X2}";
            }
            return sMAC64;
        }
        /// <summary>
        /// With no delimiter, the result is always 16 hex characters.
        /// </summary>
        public override string ToString()
        {
            return ToString(string.Empty);
        }
        #endregion
    }

    public class tRelay
    {
        #region --- Members
        public tMAC64 stSourceAddress;      // address of the source node of the original message
        public tMAC64 stRelayAddress;       // address of the relaying node
        public tMAC64 stDestinationAddress; // address of the target node
        #endregion

        #region --- Constructors
        /// <summary>
        /// Each non-null argument passes through the tMAC64 copy constructor, so the relay never
        /// aliases the caller's address objects. A null argument becomes a fresh default address,
        /// so none of the three fields is ever null after construction.
        /// </summary>
        public tRelay(tMAC64 stSourceAddress, tMAC64 stRelayAddress, tMAC64 stDestinationAddress)
        {
            if (stSourceAddress != null) { this.stSourceAddress = new tMAC64(stSourceAddress); }
            else { this.stSourceAddress = new tMAC64(); }
            if (stRelayAddress != null) { this.stRelayAddress = new tMAC64(stRelayAddress); }
            else { this.stRelayAddress = new tMAC64(); }
            if (stDestinationAddress != null) { this.stDestinationAddress = new tMAC64(stDestinationAddress); }
            else { this.stDestinationAddress = new tMAC64(); }
        }

        /// <summary>
        /// Gives each field its own instance, so changing one address's bytes does not affect the
        /// other two.
        /// </summary>
        public tRelay()                                         // without parameters initialise to default
        {
            stSourceAddress = new tMAC64();
            stRelayAddress = new tMAC64();
            stDestinationAddress = new tMAC64();
        }

        #endregion
    }
    /// <summary>
    /// Plain holder. Nothing here sets or checks the lengths of the byte arrays, and they stay null
    /// until a caller assigns them.
    /// </summary>
    public class tFoundNode
    {
        #region --- Members
        public byte[] rgubIPAddress;
        public byte[] rgubSubnetMask;
        public byte[] rgubGateway;
        public byte[] rgubMACAddress;
        public string pcHostname;
        public byte bDHCP;
        public uint udwFirmwareVersionHighLowSub;
        public uint udwFirmwareVersionBuild;
        public tConnectable enConnectable;
        #endregion
    }
    /// <summary>
    /// stEthernet and stSerial are struct fields, so both are always present even when only one
    /// connection type is in use.
    /// </summary>
    public class tCommunicationConfig
    {
        #region --- Members
        public tConnectionType enConnectionType;
        public tEthernet stEthernet;
        public tSerial stSerial;

        #endregion
    }
    /// <summary>
    /// Plain holder for one ranging result. The three ID arrays start null, and nothing here checks
    /// their lengths.
    /// </summary>
    public class tRangingData
    {
        #region --- Members
        public uint udwMessageFormat;
        public byte[] rgubAnchorID;
        public byte[] rgubTagID;
        public uint udwTimeOfFlight;
        public uint udwRangingID;
        public uint udwDateTime;
        public ushort uwBatteryVoltage;
        public uint udwFirmwareVersion;
        public byte[] rgubSynchronisedAnchorID;
        public ulong ulwTimeOfArrival;
        public short swReceiveSignalPower;
        public short swDW1000ADirectPathQIRatio;
        public sbyte sbDW1000ASHRPhase;
        public short swDW1000BDirectPathQIRatio;
        public sbyte sbDW1000BSHRPhase;
        public ushort uwDW1000ADW1000BDistance;
        public byte ubAntennaType;
        #endregion
    }
    /// <summary>
    /// The nested message structs are value fields, so every one of them exists on each instance
    /// with zeroed numbers. Only the array fields inside them start null.
    /// </summary>
    public class tSnifferDataUWB
    {
        #region --- Structs
        public struct tRangeInit
        {
            public tBRILAVEL_SimpleRangingInitiation stBRILAVEL_SimpleRangingInitiation;
            public struct tBRILAVEL_SimpleRangingInitiation
            {
                public ushort uwPollDelay;
                public byte ubBlinkRepetitions;
                public byte ubRangeRepetitions;
            }
        }
        public struct tPoll
        {
            public tBRILAVEL_PollWithDataChannelMode stBRILAVEL_PollWithDataChannelMode;
            public struct tBRILAVEL_PollWithDataChannelMode
            {
                public byte ubChannelModeIndex;
            }
        }
        public struct tResponse
        {
            public tBRILAVEL_SimpleResponse stBRILAVEL_SimpleResponse;
            public tBRILAVEL_StartDataLink stBRILAVEL_StartDataLink;
            public struct tBRILAVEL_SimpleResponse
            {
                public byte ubActivityID;
                public ushort uwActivityParameter;
            }
            public struct tBRILAVEL_StartDataLink
            {
                public byte ubChannelModeIndex;
            }
        }
        public struct tFinal
        {
            public tFinalMessageEmbeddedNodesChannelModeIndex stBRILAVEL_SimpleFinalUpdateChannel;
            public tFinalMessageEmbeddedNodes stBRILAVEL_SimpleFinal;
            public tISOTagCapabilitiesResponse stISOTagCapabilitiesResponse;
            public tISORangingTagFinalResponseWithEmbeddedTxTime stISORangingTagFinalResponseWithEmbeddedTxTime;
            public struct tFinalMessageEmbeddedNodes
            {
                public uint udwLocalisationCounter;
                public uint udwPollTxTimestamp;
                public uint udwFinalTxTimestamp;
                public byte ubAnchorCount;
                /// <summary>
                /// Nothing in this type ties ubAnchorCount to this array's length, so code that
                /// reads both must check them against each other.
                /// </summary>
                public uint[] rgudwResponseRxAnchorTimestamp;
            }
            public struct tFinalMessageEmbeddedNodesChannelModeIndex
            {
                public uint udwLocalisationCounter;
                public uint udwPollTxTimestamp;
                public uint udwFinalTxTimestamp;
                public byte ubAnchorCount;
                public uint[] rgudwResponseRxAnchorTimestamp;
                /// <summary>
                /// Same layout as tFinalMessageEmbeddedNodes plus a channel mode index at the end.
                /// </summary>
                public byte ubChannelModeIndex;
            }
            // This is used by the ISO version of the tag node to ask for the capabilities of the master node
            public struct tISOTagCapabilitiesResponse
            {
                public uint udwTagCapabilities;

            }
            public struct tISORangingTagFinalResponseWithEmbeddedTxTime
            {
                public uint udwPollTxTimestamp;
                public uint udwResponseRxTimestamp;
                public uint udwFinalTxTimestamp;
            }
        }
        public struct tSoftwareUpdate
        {
            public tISOSetTagConfigurationResponse stISOSetTagConfigurationResponse;
            public tISORangingTagTxTimestampReportOfFinalResponseMessage stISORangingTagTxTimestampReportOfFinalResponseMessage;
            public struct tISORangingTagTxTimestampReportOfFinalResponseMessage
            {
                public uint udwFinalTxTime;
            }
            // This message is used by the tag to set the configuration in the master node
            public struct tISOSetTagConfigurationResponse
            {
                public byte[] rgubTagConfiguration;
            }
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
        public struct tConfig
        {
            public tSetRangeConfiguration stSetRangeConfiguration;
            public struct tSetRangeConfiguration
            {
                public byte[] rgubRangeConfiguration;
            }
        }
        #endregion


        #region --- Members
        /// <summary>
        /// Holds the frame's bytes. The typed fields and message structs below are separate fields,
        /// not views into this array.
        /// </summary>
        public byte[] rgubIEEEFrame;
        public tFrameId enFrameId;
        public byte ubSequenceNumber;
        public ushort uwSourcePanID;
        public ushort uwDestinationPanID;
        public ulong ulwDateTime;
        public short swReceiveSignalPower;
        public ulong ulwDestinationAddress;
        public ulong ulwSourceAddress;
        public tDataFunction enDataFunction;
        /// <summary>
        /// Starts null. Nothing here fixes its length.
        /// </summary>
        public byte[] rgubAdditionalData;
        public tRangeInit stRangeInit;
        public tPoll stPoll;
        public tResponse stResponse;
        public tFinal stFinal;
        public tConfig stConfig;
        public tSoftwareUpdate stSoftwareUpdate;
        public tBlink stBlink;
        #endregion
    }

    /// <summary>
    /// What a request method returns: whether the request could be sent. The node's own answer
    /// comes later, as a tKSRResultFlag, through the result handler.
    /// </summary>
    public enum tKSRErrorCode
    {
        /// <summary>
        /// The later codes count up from here, so KSREC_CommandError is 1 and KSREC_NoMemory is 4.
        /// </summary>
        KSREC_NoError = 0,
        KSREC_CommandError,
        KSREC_NotInitialized,
        KSREC_WrongParameters,
        KSREC_NoMemory,
    }
    /// <summary>
    /// The node's answer to a request. The values equal those of the native enum of the same name,
    /// because the result handlers cast between the two.
    /// </summary>
    public enum tKSRResultFlag
    {
        /// <summary>
        /// Implicit numbering gives ReceiverOff 1 through RES_OK_WITHOUT_DATA 7. Inserting or
        /// reordering members here shifts these values.
        /// </summary>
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
    /// <summary>
    /// undefined follows ChannelMode7, so it takes the value 8.
    /// </summary>
    public enum tChannelMode { ChannelMode0 = 0, ChannelMode1, ChannelMode2, ChannelMode3, ChannelMode4, ChannelMode5, ChannelMode6, ChannelMode7, undefined }
    public enum tVoltageLevel { KSR_VOLTAGE_LEVEL_EMPTY = 0, KSR_VOLTAGE_LEVEL_WARNING = 1, KSR_VOLTAGE_LEVEL_FULL = 2 }
    public enum tRangingRole { Anchor = 0, Tag = 1, Listener = 2, Direct = 3 }
    public enum tTemperatureSensor { TEMPERATURE_DW1000_A = 0, TEMPERATURE_DW1000_B = 1 }
    public enum tBackboneRole { CAP = 0 }
    public enum tLEDOutputFunction { }
    public enum tConnectable { }
    public enum tFrameId { }
    public enum tDataFunction { }
    public enum tConnectionType { ENC_Ethernet = 0, ENC_Serial = 1 }
    public enum tBackboneNodeState { Inactive = 0, Active = 1 }
    /// <summary>
    /// A struct, so that the address can be written straight into a new tCommunicationConfig.
    /// </summary>
    public struct tEthernet
    {
        /// <summary>
        /// Holds the address as text. Nothing in this type parses or checks it.
        /// </summary>
        public string sIPAddress;
    }
    public struct tSerial
    {
        /// <summary>
        /// A single byte, so port numbers run from 0 to 255.
        /// </summary>
        public byte ubCOMPort;
    }
    /// <summary>
    /// A struct: the array that GetBackboneNodeStates hands out is filled in place.
    /// </summary>
    public struct tBackboneNodes
    {
        public tBackboneNodeState enBackboneNodeState;
        /// <summary>
        /// A class reference inside a struct. Copying a tBackboneNodes copies the reference, so
        /// both copies share one tMAC64 and its bytes.
        /// </summary>
        public tMAC64 stMAC64;
    }
}

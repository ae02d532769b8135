/*
 * Defines one value-type result record per device operation, plus handlers that fill a shared
 * static record and then signal its paired SemaphoreSlim. Each handler copies its arguments into
 * the static struct field for its operation and only afterwards calls Release, so a thread woken
 * by that semaphore reads a complete reply. Every operation has a single static struct and a
 * single semaphore. A second reply arriving before the first is read therefore overwrites the
 * fields while the permit count grows. ClearSemaphore removes such leftover permits,
 * ResultClass<T> packages a reply with timeout and error-code status, and ConnectNodeExAsync runs
 * the blocking connect call off the calling thread.
 */
using RTLSLib;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RTLSStart.Globals
{
    internal static partial class RTLSFunctions
    {
        #region Struct

        /// <summary>
        /// Every struct in this region starts with Relay and KSRResultFlag, both written by its
        /// handler; types that stop there report only which relay answered and the outcome flag.
        /// </summary>
        public struct StructDW1000StartTx
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Identifies which DW1000 unit the reply concerns, as passed to the handler; the other
            /// DW1000 result structs carry the same field.
            /// </summary>
            public tDW1000Number DW1000Number;
        }

        public struct StructDW1000GetCalibrationFrequency
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
            /// <summary>
            /// A single byte, so the calibration value as received is limited to 0 through 255.
            /// </summary>
            public byte Frequency;
        }

        public struct StructDW1000GetCalibrationTxPower
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
            /// <summary>
            /// Returned alongside TxPower, so the power value can be tied to the channel mode it
            /// was read for.
            /// </summary>
            public tChannelMode ChannelMode;
            public uint TxPower;
        }

        public struct StructACCStartAutoTest
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Signed 16-bit axis values, range -32768 to 32767; StructGetAccelerationMaxHold uses
            /// the same three-field layout.
            /// </summary>
            public short X;
            public short Y;
            public short Z;
        }

        public struct StructACCGetSensitivityLevel
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte SensitivityLevel;
        }

        public struct StructACCSetSensitivityLevel
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructAT86GetRole
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tBackboneRole BackboneRole;
        }

        public struct StructAT86SetRole
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructAT86GetBeacon
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Holds the array reference given to ResultHandlerAT86GetBeacon; the type fixes no
            /// length, so the array's Length is the only size information.
            /// </summary>
            public byte[] Beacon;
        }

        public struct StructAT86StartContinuousFrame
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructDW1000StartContinuousFrame
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
        }

        public struct StructDW1000StartContinuousWave
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
        }

        public struct StructDW1000ReadRegister
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
            public byte[] RegisterValues;
        }

        public struct StructDW1000SetCalibrationFrequency
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
        }

        public struct StructDW1000SetCalibrationTxPower
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
            public tChannelMode ChannelMode;
        }

        public struct StructDW1000StartRx
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
            /// <summary>
            /// Received payload as a byte array; like the other array fields here, its size comes
            /// only from the array itself.
            /// </summary>
            public byte[] Data;
        }

        public struct StructFirmwareUpdateFlash
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructFirmwareUpdatePrepare
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint MaxDataSize;
            public uint Offset;
            public uint Length;
        }

        public struct StructFirmwareUpdateTransmitData
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructGetAccelerationMaxHold
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public short X;
            public short Y;
            public short Z;
        }

        public struct StructGetAT86MAC
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte[] MAC;
        }

        public struct StructGetBackboneConfiguration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public bool Enabled;
            public ushort ChannelNumber;
            public ushort TimeoutToPoll;
        }

        public struct StructGetBackboneNodeStates
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// One element per reported node; there is no separate count field, so the array length
            /// gives the number of entries.
            /// </summary>
            public tBackboneNodes[] BackboneNodes;
        }

        public struct StructGetBackboneNodeTable
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Same convention as BackboneNodes: the number of table entries is the array length.
            /// </summary>
            public tMAC64[] MAC64;
        }

        public struct StructGetBackboneTxPower
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte TxPower;
        }

        public struct StructGetColor
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte ColorIndex;
            public byte ColorR;
            public byte ColorG;
            public byte ColorB;
        }

        public struct StructGetDW1000AMAC
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte[] MAC;
        }

        public struct StructGetDW1000BMAC
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte[] MAC;
        }

        public struct StructGetDW1000Configuration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tChannelMode ChannelMode;
            public byte ChannelNumber;
            public byte PulseRepetitionFrequency;
            public byte TxPreambleLength;
            public byte PreambleAcquisitionChunkSize;
            public byte TxPreambleCode;
            public byte RxPreambleCode;
            public byte SFD;
            public byte DataRate;
            public byte PHRMode;
            public ushort SFDTimeout;
        }

        public struct StructGetHardwareID
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint HardwareID;
        }

        public struct StructGetInfo
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint FirmwareVersionHighLowSub;
            public uint FirmwareVersionBuild;
        }

        public struct StructGetLEDOutputFunction
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tLEDOutputFunction LEDOutputFunction;
            public byte LEDOutputFunctionColorIndex;
            public byte LEDOutputFunctionPatternIndex;
        }

        public struct StructGetLocalisationCounter
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint LocalisationCounter;
        }

        public struct StructGetNetworkInformation
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte[] IPAddress;
            public byte[] SubnetMask;
            public byte[] Gateway;
            /// <summary>
            /// The addresses stay raw byte arrays rather than parsed objects; ToHexString can
            /// render them, e.g. {0x00, 0x1A} with separator ":" gives "00:1A".
            /// </summary>
            public byte[] MACAddress;
            public string Hostname;
            public bool DHCP;
            public uint KeepAliveTime;
        }

        public struct StructGetPattern
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte PatternIndex;
            public byte RiseDuration;
            public byte OnHoldDuration;
            public byte FallDuration;
            public byte OffDuration;
            public byte Luminosity;
            public byte Iterations;
        }

        public struct StructGetRangeConfiguration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tChannelMode ChannelMode;
            public ushort DiscoveryTimeout;
            public uint RangeInitToPollDelay;
            public uint FinalToPollDelay;
            public byte RangeRepetitions;
            public byte BlinkRepetitions;
            public uint PollTxToRxDelay;
            public uint BlinkTxToRxDelay;
            public uint ResponseRxToTxDelay;
            public ushort AntennaDelay;
            public byte ActivityCode;
            public ushort ActivityParameter;
            public byte AnchorCount;
        }

        public struct StructGetRangingCounter
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint RangingCounter;
        }

        public struct StructGetRangingRole
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tRangingRole RangingRole;
        }

        public struct StructGetResponderNumber
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint ResponderNumber;
        }

        public struct StructGetSNTPServer
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte[] SNTPServer;
        }

        public struct StructGetSerialNumber
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public string SerialNumber;
        }

        public struct StructGetTemperature
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tTemperatureSensor TemperatureSensor;
            /// <summary>
            /// Signed, so readings below zero fit; TemperatureSensor tells which sensor the value
            /// belongs to.
            /// </summary>
            public short Temperature;
        }

        public struct StructGetTime
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public uint Time;
        }

        public struct StructGetTransponderConfiguration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte ZoneNumber;
            public byte RangingTrigger;
            public byte Sensitivity;
            public byte AccelerationMinimumMovementEvents;
            public ushort AccelerationMinimumNoMovementDuration;
            public uint TimerValue;
            public bool HeartbeatEnabled;
        }

        public struct StructGetTypeNumber
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public string TypeNumber;
        }

        public struct StructGetVoltage
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public ushort Voltage;
        }

        public struct StructGetVoltageLevel
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tVoltageLevel VoltageLevel;
            public ushort VoltageLevelValue;
        }

        public struct StructOpenTransponderDataChannelASync
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Uses the same tRelay type as Relay, so a transponder value can be compared with or
            /// passed wherever a relay value is expected.
            /// </summary>
            public tRelay Transponder;
        }

        public struct StructOpenTransponderDataChannelSync
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tDW1000Number DW1000Number;
        }

        public struct StructReboot
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructResetAccelerationMaxHold
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetAT86MAC
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetBackboneConfiguration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetBackboneNodeTable
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetBackboneTxPower
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetColor
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Unlike most Set results, this keeps ColorIndex next to the flag, so a reply
            /// identifies which color slot it refers to.
            /// </summary>
            public byte ColorIndex;
        }

        public struct StructSetDW1000AMAC
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetDW1000BMAC
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetDW1000Configuration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public tChannelMode ChannelMode;
        }

        public struct StructSetFactoryDefault
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetHardwareID
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetLEDOutputFunction
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetLocalisationCounter
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetMACEthernet
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetNetworkInformation
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetPattern
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Echoes the pattern slot the reply concerns, the same way StructSetColor keeps
            /// ColorIndex.
            /// </summary>
            public byte PatternIndex;
        }

        public struct StructSetRangeConfiguration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetRangingCounter
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetRangingEvent
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetRangingRole
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetResponderNumber
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetSNTPServer
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetSerialNumber
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetTime
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetTransponderConfiguration
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetTypeNumber
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        public struct StructSetVoltageLevel
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Returns the level the reply applies to, matching the VoltageLevel field of
            /// StructGetVoltageLevel.
            /// </summary>
            public tVoltageLevel VoltageLevel;
        }

        public struct StructRFIDReadMemory
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Holds 16-bit words, unlike StructNFCReadMemory whose Data is a byte array.
            /// </summary>
            public ushort[] Data;
        }

        public struct StructNFCReadMemory
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            public byte[] Data;
        }

        public struct StructUWBGetPhaseCorrection
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
            /// <summary>
            /// Signed byte, so the correction ranges from -128 to 127.
            /// </summary>
            public sbyte PhaseCorrection;
        }

        public struct StructUWBSetPhaseCorrection
        {
            public tRelay Relay;
            public tKSRResultFlag KSRResultFlag;
        }

        #endregion

        #region ResultHandler

        /// <summary>
        /// Wraps one reply with its status. When T is one of the structs above, assigning a struct
        /// to Result copies its fields, so a later handler overwriting the shared static struct
        /// leaves an already built ResultClass unchanged; array fields inside it still point at the
        /// same arrays.
        /// </summary>
        public class ResultClass<T>
        {
            /// <summary>
            /// When true, Result keeps whatever was assigned, or default(T) if nothing was: for the
            /// structs above that means default enum values, zero numbers and null arrays and
            /// strings.
            /// </summary>
            public bool Timeout { get; set; }
            /// <summary>
            /// For struct types this is a value copy held by this object, not a view of the static
            /// field it came from.
            /// </summary>
            public T Result { get; set; }
            /// <summary>
            /// This defaults to KSREC_NoError. Callers that only set Timeout still return an OK error
            /// code.
            /// </summary>
            public tKSRErrorCode KSRErrorCode { get; set; } = tKSRErrorCode.KSREC_NoError;
        }

        #region TDOA

        /// <summary>
        /// Records which relay and DW1000 unit answered the start-transmit request, together with
        /// the flag, before signalling the waiter.
        /// </summary>
        private static void ResultHandlerDW1000StartTx(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number)
        {
            _structDW1000StartTx.Relay = relay;
            _structDW1000StartTx.KSRResultFlag = ksrResultFlag;
            _structDW1000StartTx.DW1000Number = dw1000Number;
            // Release comes after the three writes; if it came first, a thread woken by this
            // semaphore could read the previous reply's Relay and flag.
            _semaphoreSlimDW1000StartTx.Release();
        }

        /// <summary>
        /// Stores the calibration frequency byte with relay, flag and DW1000 number; all four
        /// writes precede Release so they are observed together.
        /// </summary>
        private static void ResultHandlerDW1000GetCalibrationFrequency(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number, byte frequency)
        {
            _structDW1000GetCalibrationFrequency.Relay = relay;
            _structDW1000GetCalibrationFrequency.KSRResultFlag = ksrResultFlag;
            _structDW1000GetCalibrationFrequency.DW1000Number = dw1000Number;
            _structDW1000GetCalibrationFrequency.Frequency = frequency;
            _semaphoreSlimDW1000GetCalibrationFrequency.Release();
        }

        /// <summary>
        /// Copies five values, including ChannelMode and the uint TxPower, into the shared struct;
        /// a second reply before the first is read replaces all five and leaves two permits on the
        /// semaphore.
        /// </summary>
        private static void ResultHandlerDW1000GetCalibrationTxPower(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number, tChannelMode channelMode, uint txPower)
        {
            _structDW1000GetCalibrationTxPower.Relay = relay;
            _structDW1000GetCalibrationTxPower.KSRResultFlag = ksrResultFlag;
            _structDW1000GetCalibrationTxPower.DW1000Number = dw1000Number;
            _structDW1000GetCalibrationTxPower.ChannelMode = channelMode;
            _structDW1000GetCalibrationTxPower.TxPower = txPower;
            _semaphoreSlimDW1000GetCalibrationTxPower.Release();
        }

        #endregion

        #region AOA

        /// <summary>
        /// Stores the three signed axis readings of the auto-test reply; all three are written
        /// before the single Release.
        /// </summary>
        private static void ResultHandlerACCStartAutoTest(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, short x, short y, short z)
        {
            _structACCStartAutoTest.Relay = relay;
            _structACCStartAutoTest.KSRResultFlag = ksrResultFlag;
            _structACCStartAutoTest.X = x;
            _structACCStartAutoTest.Y = y;
            _structACCStartAutoTest.Z = z;
            _semaphoreSlimACCStartAutoTest.Release();
        }

        /// <summary>
        /// Stores the sensitivity byte returned by the read request, then signals its semaphore.
        /// </summary>
        private static void ResultHandlerACCGetSensitivityLevel(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, byte sensitivityLevel)
        {
            _structACCGetSensitivityLevel.Relay = relay;
            _structACCGetSensitivityLevel.KSRResultFlag = ksrResultFlag;
            _structACCGetSensitivityLevel.SensitivityLevel = sensitivityLevel;
            _semaphoreSlimACCGetSensitivityLevel.Release();
        }

        /// <summary>
        /// Set replies here carry only relay and flag, so the flag is what reports whether the new
        /// sensitivity level was accepted.
        /// </summary>
        private static void ResultHandlerACCSetSensitivityLevel(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structACCSetSensitivityLevel.Relay = relay;
            _structACCSetSensitivityLevel.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimACCSetSensitivityLevel.Release();
        }

        #endregion

        #region AT86

        /// <summary>
        /// Stores the backbone role the AT86 side reports, then releases its own semaphore,
        /// separate from the one used by AT86SetRole.
        /// </summary>
        private static void ResultHandlerAT86GetRole(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tBackboneRole backboneRole)
        {
            _structAT86GetRole.Relay = relay;
            _structAT86GetRole.KSRResultFlag = ksrResultFlag;
            _structAT86GetRole.BackboneRole = backboneRole;
            _semaphoreSlimAT86GetRole.Release();
        }

        /// <summary>
        /// Outcome-only reply: relay and flag are written, then the matching semaphore is released.
        /// </summary>
        private static void ResultHandlerAT86SetRole(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structAT86SetRole.Relay = relay;
            _structAT86SetRole.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimAT86SetRole.Release();
        }

        /// <summary>
        /// Keeps the beacon array as passed; no copy is made here, so the struct and the caller of
        /// this handler refer to the same array.
        /// </summary>
        private static void ResultHandlerAT86GetBeacon(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] beacon)
        {
            _structAT86GetBeacon.Relay = relay;
            _structAT86GetBeacon.KSRResultFlag = ksrResultFlag;
            _structAT86GetBeacon.Beacon = beacon;
            _semaphoreSlimAT86GetBeacon.Release();
        }

        /// <summary>
        /// Start-continuous-frame reply with no payload; only relay and flag are stored before
        /// Release.
        /// </summary>
        private static void ResultHandlerAT86StartContinuousFrame(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structAT86StartContinuousFrame.Relay = relay;
            _structAT86StartContinuousFrame.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimAT86StartContinuousFrame.Release();
        }

        #endregion

        #region RFID

        /// <summary>
        /// Stores the ushort word array from an RFID memory read; a later read reply replaces the
        /// reference, not the contents of the earlier array.
        /// </summary>
        private static void ResultHandlerRFIDReadMemory(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, ushort[] data)
        {
            _structRFIDReadMemory.Relay = relay;
            _structRFIDReadMemory.KSRResultFlag = ksrResultFlag;
            _structRFIDReadMemory.Data = data;
            _semaphoreSlimRFIDReadMemory.Release();
        }

        #endregion

        #region NFC

        /// <summary>
        /// Same pattern as the RFID handler but with a byte array, feeding StructNFCReadMemory.
        /// </summary>
        private static void ResultHandlerNFCReadMemory(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] data)
        {
            _structNFCReadMemory.Relay = relay;
            _structNFCReadMemory.KSRResultFlag = ksrResultFlag;
            _structNFCReadMemory.Data = data;
            _semaphoreSlimNFCReadMemory.Release();
        }

        #endregion

        #region UWB

        /// <summary>
        /// Stores the signed phase-correction value, then signals; readers see the value written by
        /// the most recent reply.
        /// </summary>
        private static void ResultHandlerUWBGetPhaseCorrection(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, sbyte phaseCorrection)
        {
            _structUWBGetPhaseCorrection.Relay = relay;
            _structUWBGetPhaseCorrection.KSRResultFlag = ksrResultFlag;
            _structUWBGetPhaseCorrection.PhaseCorrection = phaseCorrection;
            _semaphoreSlimUWBGetPhaseCorrection.Release();
        }

        /// <summary>
        /// Outcome-only reply to setting the phase correction: relay and flag, then Release.
        /// </summary>
        private static void ResultHandlerUWBSetPhaseCorrection(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structUWBSetPhaseCorrection.Relay = relay;
            _structUWBSetPhaseCorrection.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimUWBSetPhaseCorrection.Release();
        }

        #endregion

        #endregion

        /// <summary>
        /// Drains every permit the semaphore holds, so that a reply arriving late, after its waiter
        /// has given up, cannot satisfy the next wait on the same semaphore. Each Wait here takes
        /// one permit, so a count of 3 needs three passes to reach 0. CurrentCount is only checked
        /// before each pass. If another thread takes the last permit between the check and the
        /// Wait, that Wait returns at once without taking a permit.
        /// </summary>
        private static void ClearSemaphore(SemaphoreSlim semaphoreSlim)
        {
            while (semaphoreSlim.CurrentCount > 0)
            {
                // The bool returned by Wait(0) is ignored; the loop condition alone decides when
                // draining stops.
                semaphoreSlim.Wait(0);
            }
        }

        #region Communication

        /// <summary>
        /// Returns the library's error code together with the integer the connect call writes
        /// through its ref parameter. If ConnectNodeEx throws, the exception surfaces at the await
        /// in the caller.
        /// </summary>
        public static async Task<(tKSRErrorCode KSRErrorCode, int Error)> ConnectNodeExAsync(tCommunicationConfig communicationConfig)
        {
            // Starts at 0, so the tuple reports 0 if the call leaves the value unwritten.
            int error = 0;
            // Task.Run moves the blocking connect onto a thread-pool thread. The lambda captures
            // error, so the ref write lands in the same variable this method returns after the
            // await.
            tKSRErrorCode ksrErrorCode = await Task.Run(() => _rtls.ConnectNodeEx(communicationConfig, ref error));

            // Target-typed new builds the named tuple; e.g. a call returning KSREC_NoError and
            // writing 0 yields (KSREC_NoError, 0).
            return new (ksrErrorCode, error);
        }
        #endregion
    }
}

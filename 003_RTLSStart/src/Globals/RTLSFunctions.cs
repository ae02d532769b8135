/*
 * Holds the shared state behind a static helper for a native RTLS library: one library wrapper
 * object, a 5000 timeout constant, one single-entry SemaphoreSlim per device operation, one static
 * struct per operation, and a public queue of asynchronous transponder data-channel results.
 * Because the class is static partial, every field here is process-wide and reachable from every
 * other part of the same class. The semaphores and the structs come in matching pairs with the
 * same name suffix, so an operation's semaphore can keep callers of that operation from using its
 * struct at the same time. Several operations have separate DW1000A and DW1000B copies of both
 * fields, so each chip's copy can be guarded on its own.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Concurrent;
using static RTLSStart.Globals.RTLSDefines;
using static RTLSStart.Globals.RTLSInformation;

namespace RTLSStart.Globals
{
    static partial class RTLSFunctions
    {
        #region - Pinvoke -
        /// <summary>
        /// Compile-time constant, so the value 5000 is inlined at each use inside the class; being
        /// private, nothing outside this class can depend on it, and changing it means recompiling
        /// the class.
        /// </summary>
        private const int _timeout = 5000;
        /// <summary>
        /// The single wrapper instance over the native library, created when the class is first
        /// initialized and never replaced because the field is readonly. Every part of this class
        /// shares it, so any separation of concurrent operations has to come from the semaphores
        /// below rather than from separate wrapper instances.
        /// </summary>
        static readonly RTLSLib.RTLSLibDotNet _rtls = new RTLSLib.RTLSLibDotNet();
        /// <summary>
        /// Each semaphore starts with count 1, so one Wait or WaitAsync passes at once and the next
        /// waits until a Release. Example: two threads enter the prepare step; the first takes the
        /// count from 1 to 0, the second blocks until the first releases it back to 1. No maximum
        /// count is given, so a Release without a matching Wait raises the count to 2 and admits
        /// two holders at once; keep each Wait paired with exactly one Release, typically in
        /// try/finally.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimFirmwareUpdatePrepare = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Transmit and flash each have their own semaphore, so holding the prepare semaphore does
        /// not block them; these fields on their own impose no order between the prepare, transmit
        /// and flash steps.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimFirmwareUpdateTransmitData = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimFirmwareUpdateFlash = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Guards only the synchronous data-channel struct; structs of the asynchronous type are
        /// instead held in the concurrent queue at the end of the class, which needs no semaphore.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimOpenTransponderDataChannelSync = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Get and Set for the same setting use different semaphores, so a read and a write of
        /// network information can be in progress together; only two reads, or two writes, exclude
        /// each other.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetNetworkInformation = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetNetworkInformation = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetSNTPServer = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetSNTPServer = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetTime = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetTime = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// The DW1000A and DW1000B variants of an operation each get their own semaphore, so an
        /// operation on one chip does not wait for the same operation on the other chip.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetRangingRoleDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangingRoleDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetRangingRoleDW1000B = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangingRoleDW1000B = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Ranging event has set semaphores for both chips but no matching get semaphore.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangingEventDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangingEventDW1000B = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimReboot = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetResponderNumberDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetResponderNumberDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetResponderNumberDW1000B = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetResponderNumberDW1000B = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetDW1000AMAC = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetDW1000BMAC = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetAT86MAC = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetInfo = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetFactoryDefault = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// A single DW1000 configuration semaphore covers both chips, while range configuration
        /// below is split into A and B semaphores.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetDW1000Configuration = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetRangeConfigurationDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetRangeConfigurationDW1000B = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Color and pattern reads are guarded separately, so reading one does not block reading
        /// the other.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetColor = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetPattern = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetDW1000Configuration = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangeConfigurationDW1000A = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangeConfigurationDW1000B = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetColor = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetPattern = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetLEDOutputFunction = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetLEDOutputFunction = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetBackboneConfiguration = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetBackboneConfiguration = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetBackboneNodeTable = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetBackboneNodeTable = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Backbone node states have only a get semaphore, unlike the node table, which has both
        /// get and set.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetBackboneNodeStates = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetBackboneTxPower = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetBackboneTxPower = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetTemperature = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetTransponderConfiguration = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetTransponderConfiguration = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetHardwareID = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetHardwareID = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetVoltage = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetLocalisationCounter = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetLocalisationCounter = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetRangingCounter = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetRangingCounter = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetAccelerationMaxHold = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// The acceleration max-hold value is paired with a reset semaphore rather than a set
        /// semaphore; reset and get still exclude only themselves, not each other.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimResetAccelerationMaxHold = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetVoltageLevel = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetVoltageLevel = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetSerialNumber = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimGetTypeNumber = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// The MAC, serial-number and type-number setters each have their own semaphore,
        /// independent of the corresponding getters listed above, so a set and a get of the same
        /// value are not kept apart by these fields.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetMACEthernet = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetDW1000AMAC = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetDW1000BMAC = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetAT86MAC = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetSerialNumber = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimSetTypeNumber = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Calibration, register and radio test operations for the DW1000 each hold their own
        /// semaphore, so starting a continuous wave does not exclude starting a continuous frame or
        /// Rx/Tx through these fields.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000SetCalibrationFrequency = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000SetCalibrationTxPower = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000ReadRegister = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000StartContinuousWave = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000StartContinuousFrame = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000StartRx = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000StartTx = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000GetCalibrationFrequency = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimDW1000GetCalibrationTxPower = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimACCStartAutoTest = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimACCGetSensitivityLevel = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimACCSetSensitivityLevel = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// AT86 role has get and set semaphores; the beacon and continuous-frame operations have
        /// one each.
        /// </summary>
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimAT86GetRole = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimAT86SetRole = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimAT86GetBeacon = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimAT86StartContinuousFrame = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimRFIDReadMemory = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimNFCReadMemory = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimUWBGetPhaseCorrection = new System.Threading.SemaphoreSlim(1);
        static readonly System.Threading.SemaphoreSlim _semaphoreSlimUWBSetPhaseCorrection = new System.Threading.SemaphoreSlim(1);

        /// <summary>
        /// Per-operation structs shared by all threads. Since each is a single static field, a
        /// second caller writing it before the first caller has read its result would replace the
        /// first caller's values; holding the semaphore with the same suffix across the whole
        /// write-call-read sequence is what keeps callers apart.
        /// </summary>
        static StructFirmwareUpdatePrepare _structFirmwareUpdatePrepare;
        static StructFirmwareUpdateTransmitData _structFirmwareUpdateTransmitData;
        static StructFirmwareUpdateFlash _structFirmwareUpdateFlash;
        static StructOpenTransponderDataChannelSync _structOpenTransponderDataChannelSync;
        static StructGetNetworkInformation _structGetNetworkInformation;
        static StructSetNetworkInformation _structSetNetworkInformation;
        static StructGetSNTPServer _structGetSNTPServer;
        static StructSetSNTPServer _structSetSNTPServer;
        static StructGetTime _structGetTime;
        static StructSetTime _structSetTime;
        /// <summary>
        /// The A and B variants share one struct type but are distinct fields, so results for the
        /// two chips do not overwrite each other.
        /// </summary>
        static StructGetRangingRole _structGetRangingRoleDW1000A;
        static StructSetRangingRole _structSetRangingRoleDW1000A;
        static StructGetRangingRole _structGetRangingRoleDW1000B;
        static StructSetRangingRole _structSetRangingRoleDW1000B;
        static StructSetRangingEvent _structSetRangingEventDW1000A;
        static StructSetRangingEvent _structSetRangingEventDW1000B;
        static StructReboot _structReboot;
        /// <summary>
        /// Responder numbers follow the same pattern: one struct type, separate A and B fields for
        /// get and for set.
        /// </summary>
        static StructGetResponderNumber _structGetResponderNumberDW1000A;
        static StructSetResponderNumber _structSetResponderNumberDW1000A;
        static StructGetResponderNumber _structGetResponderNumberDW1000B;
        static StructSetResponderNumber _structSetResponderNumberDW1000B;
        static StructGetDW1000AMAC _structGetDW1000AMAC;
        static StructGetDW1000BMAC _structGetDW1000BMAC;
        static StructGetAT86MAC _structGetAT86MAC;
        static StructGetInfo _structGetInfo;
        static StructSetFactoryDefault _structSetFactoryDefault;
        /// <summary>
        /// One DW1000 configuration field for both chips, matching its single semaphore, whereas
        /// range configuration has one field per chip.
        /// </summary>
        static StructGetDW1000Configuration _structGetDW1000Configuration;
        static StructGetRangeConfiguration _structGetRangeConfigurationDW1000A;
        static StructGetRangeConfiguration _structGetRangeConfigurationDW1000B;
        static StructGetColor _structGetColor;
        static StructGetPattern _structGetPattern;
        static StructSetDW1000Configuration _structSetDW1000Configuration;
        static StructSetRangeConfiguration _structSetRangeConfigurationDW1000A;
        static StructSetRangeConfiguration _structSetRangeConfigurationDW1000B;
        static StructSetColor _structSetColor;
        static StructSetPattern _structSetPattern;
        static StructGetLEDOutputFunction _structGetLEDOutputFunction;
        static StructSetLEDOutputFunction _structSetLEDOutputFunction;
        static StructGetBackboneConfiguration _structGetBackboneConfiguration;
        static StructSetBackboneConfiguration _structSetBackboneConfiguration;
        static StructGetBackboneNodeTable _structGetBackboneNodeTable;
        static StructSetBackboneNodeTable _structSetBackboneNodeTable;
        static StructGetBackboneNodeStates _structGetBackboneNodeStates;
        static StructGetBackboneTxPower _structGetBackboneTxPower;
        static StructSetBackboneTxPower _structSetBackboneTxPower;
        static StructGetTemperature _structGetTemperature;
        static StructGetTransponderConfiguration _structGetTransponderConfiguration;
        static StructSetTransponderConfiguration _structSetTransponderConfiguration;
        static StructGetHardwareID _structGetHardwareID;
        static StructSetHardwareID _structSetHardwareID;
        static StructGetVoltage _structGetVoltage;
        static StructGetLocalisationCounter _structGetLocalisationCounter;
        static StructSetLocalisationCounter _structSetLocalisationCounter;
        static StructGetRangingCounter _structGetRangingCounter;
        static StructSetRangingCounter _structSetRangingCounter;
        static StructGetAccelerationMaxHold _structGetAccelerationMaxHold;
        static StructResetAccelerationMaxHold _structResetAccelerationMaxHold;
        static StructGetVoltageLevel _structGetVoltageLevel;
        static StructSetVoltageLevel _structSetVoltageLevel;
        static StructGetSerialNumber _structGetSerialNumber;
        static StructGetTypeNumber _structGetTypeNumber;
        /// <summary>
        /// Each MAC setter has its own struct type and field, distinct from the getter structs
        /// above, so a set and a get do not share storage.
        /// </summary>
        static StructSetMACEthernet _structSetMACEthernet;
        static StructSetDW1000AMAC _structSetDW1000AMAC;
        static StructSetDW1000BMAC _structSetDW1000BMAC;
        static StructSetAT86MAC _structSetAT86MAC;
        static StructSetSerialNumber _structSetSerialNumber;
        static StructSetTypeNumber _structSetTypeNumber;
        /// <summary>
        /// Get and set calibration values use different struct types and fields, so a set does not
        /// overwrite the last value read by a get.
        /// </summary>
        static StructDW1000SetCalibrationFrequency _structDW1000SetCalibrationFrequency;
        static StructDW1000SetCalibrationTxPower _structDW1000SetCalibrationTxPower;
        static StructDW1000ReadRegister _structDW1000ReadRegister;
        static StructDW1000StartContinuousWave _structDW1000StartContinuousWave;
        static StructDW1000StartContinuousFrame _structDW1000StartContinuousFrame;
        static StructDW1000StartRx _structDW1000StartRx;
        static StructDW1000StartTx _structDW1000StartTx;
        static StructDW1000GetCalibrationFrequency _structDW1000GetCalibrationFrequency;
        static StructDW1000GetCalibrationTxPower _structDW1000GetCalibrationTxPower;
        static StructACCStartAutoTest _structACCStartAutoTest;
        static StructACCGetSensitivityLevel _structACCGetSensitivityLevel;
        static StructACCSetSensitivityLevel _structACCSetSensitivityLevel;
        static StructAT86GetRole _structAT86GetRole;
        static StructAT86SetRole _structAT86SetRole;
        static StructAT86GetBeacon _structAT86GetBeacon;
        static StructAT86StartContinuousFrame _structAT86StartContinuousFrame;
        /// <summary>
        /// RFID and NFC memory reads each have their own struct and semaphore, so the two reads do
        /// not share storage.
        /// </summary>
        static StructRFIDReadMemory _structRFIDReadMemory;
        static StructNFCReadMemory _structNFCReadMemory;
        static StructUWBGetPhaseCorrection _structUWBGetPhaseCorrection;
        /// <summary>
        /// Last of the per-operation structs; a new operation added to this class needs both a
        /// struct field here and a semaphore above with the same suffix.
        /// </summary>
        static StructUWBSetPhaseCorrection _structUWBSetPhaseCorrection;
        #endregion
        #region - Global Variable -
        /// <summary>
        /// Public, static and not readonly: any code can enqueue, dequeue, or even replace the
        /// queue, and a reader still holding the old reference would miss items added to the new
        /// one. ConcurrentQueue lets many producers and consumers work without external locks and
        /// hands items out in insertion order; TryDequeue on an empty queue returns false instead
        /// of throwing. Items stay until dequeued, so whoever drains it decides how large it grows.
        /// </summary>
        public static ConcurrentQueue<StructOpenTransponderDataChannelASync> ResultsOpenTransponderDataChannelASync = new ConcurrentQueue<StructOpenTransponderDataChannelASync>();
        #endregion
    }
}

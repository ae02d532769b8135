/*
 * Holds the private state of the RTLSLibDotNet partial class: a raw pointer to a native port
 * object with a semaphore for opening and closing, two static native node pointers each paired
 * with a static lock object, and a long run of delegate fields for result handlers and event
 * handlers, kept in managed and Native pairs. Every handler field starts out null except the
 * static native found-node delegate, which is bound to ResultHandlerFoundNodeNative when the type
 * is initialised. Two static helpers convert a relay record between its native layout, three
 * 8-byte MAC addresses at byte offsets 0, 8 and 16, and the managed tRelay class. Both helpers map
 * null to null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace RTLSLib
{
    public partial class RTLSLibDotNet : IDisposable
    {
        #region private members

        /// <summary>
        /// A raw pointer to a native port object. The garbage collector neither tracks nor frees
        /// the memory it points to, so the object's lifetime lies outside the managed heap. It is
        /// per instance, so each RTLSLibDotNet can refer to its own port.
        /// </summary>
        private unsafe CPort* _pPort;
        /// <summary>
        /// Unlike a lock statement or Monitor, a Semaphore has no thread ownership, so a release
        /// may come from a thread other than the one that waited. It starts unassigned here.
        /// </summary>
        private Semaphore _semOpenAndClose;

        /// <summary>
        /// Static, so a single search node pointer is shared by every RTLSLibDotNet instance and
        /// every thread, rather than one per port.
        /// </summary>
        private static unsafe CSearchNode* _pSearchNode;
        /// <summary>
        /// An object whose only content is its identity, which is the form used as a lock target.
        /// Being static readonly, it is one fixed object for all instances, so every instance that
        /// locks it excludes the others.
        /// </summary>
        private static readonly object _csSearchNode = new object();
        /// <summary>
        /// Static like the search node pointer, so one blink node is shared across all instances
        /// and threads.
        /// </summary>
        private static unsafe CBlinkNode* _pBlinkNode;
        /// <summary>
        /// The lock object paired with the blink node pointer, kept apart from the search node's
        /// lock so the two shared pointers never block each other.
        /// </summary>
        private static readonly object _csBlinkNode = new object();

        #endregion

        #region Result Handler

        /*
         * Delegaten für die verschiedenen Result Handler,
         * damit mehrere Threads auf Ergebnis der Funktionen warten können
         *
         * Die Delegaten werden in der Regel als Klassenmember mit anonymen Funktionen belegt,
         * damit sie nichts im Window Message Stack zum warten belegen. (Ist manchmal etwas problematisch).
         * 
         * Nachrichten über die Anzahl der Results von Funktionen sind der TagInterface.h zu finden.
         */
        private tDelegateResultHandlerGetNetworkInformation _pResultHandlerGetNetworkInformation = null;
        /// <summary>
        /// The Native counterpart of the managed field above. From here on each operation has a
        /// field typed with its managed delegate and a field typed with the matching Native
        /// delegate, in that order. When adding an operation, keep both names in step, since they
        /// differ only in the Native suffix.
        /// </summary>
        private tDelegateResultHandlerGetNetworkInformationNative _pResultHandlerGetNetworkInformationNative = null;
        private tDelegateResultHandlerSetNetworkInformation _pResultHandlerSetNetworkInformation = null;
        /// <summary>
        /// Get and Set variants of one setting are separate pairs, so a pending read and a pending
        /// write of the same setting each have their own handler slot.
        /// </summary>
        private tDelegateResultHandlerSetNetworkInformationNative _pResultHandlerSetNetworkInformationNative = null;
        private tDelegateResultHandlerGetSNTPServer _pResultHandlerGetSNTPServer = null;
        private tDelegateResultHandlerGetSNTPServerNative _pResultHandlerGetSNTPServerNative = null;
        private tDelegateResultHandlerSetSNTPServer _pResultHandlerSetSNTPServer = null;
        private tDelegateResultHandlerSetSNTPServerNative _pResultHandlerSetSNTPServerNative = null;
        private tDelegateResultHandlerGetTime _pResultHandlerGetTime = null;
        private tDelegateResultHandlerGetTimeNative _pResultHandlerGetTimeNative = null;
        private tDelegateResultHandlerSetTime _pResultHandlerSetTime = null;
        private tDelegateResultHandlerSetTimeNative _pResultHandlerSetTimeNative = null;
        /// <summary>
        /// Both variants of ranging role, event, responder number and range configuration come as
        /// separate A and B pairs. Each one has its own slot, so a handler set for the A variant
        /// leaves the B variant's handler alone.
        /// </summary>
        private tDelegateResultHandlerGetRangingRoleDW1000A _pResultHandlerGetRangingRoleDW1000A = null;
        private tDelegateResultHandlerGetRangingRoleDW1000ANative _pResultHandlerGetRangingRoleDW1000ANative = null;
        private tDelegateResultHandlerSetRangingRoleDW1000A _pResultHandlerSetRangingRoleDW1000A = null;
        private tDelegateResultHandlerSetRangingRoleDW1000ANative _pResultHandlerSetRangingRoleDW1000ANative = null;
        private tDelegateResultHandlerGetRangingRoleDW1000B _pResultHandlerGetRangingRoleDW1000B = null;
        private tDelegateResultHandlerGetRangingRoleDW1000BNative _pResultHandlerGetRangingRoleDW1000BNative = null;
        private tDelegateResultHandlerSetRangingRoleDW1000B _pResultHandlerSetRangingRoleDW1000B = null;
        private tDelegateResultHandlerSetRangingRoleDW1000BNative _pResultHandlerSetRangingRoleDW1000BNative = null;
        private tDelegateResultHandlerSetRangingEventDW1000A _pResultHandlerSetRangingEventDW1000A = null;
        private tDelegateResultHandlerSetRangingEventDW1000ANative _pResultHandlerSetRangingEventDW1000ANative = null;
        private tDelegateResultHandlerSetRangingEventDW1000B _pResultHandlerSetRangingEventDW1000B = null;
        private tDelegateResultHandlerSetRangingEventDW1000BNative _pResultHandlerSetRangingEventDW1000BNative = null;
        private tDelegateResultHandlerGetResponderNumberDW1000A _pResultHandlerGetResponderNumberDW1000A = null;
        private tDelegateResultHandlerGetResponderNumberDW1000ANative _pResultHandlerGetResponderNumberDW1000ANative = null;
        private tDelegateResultHandlerSetResponderNumberDW1000A _pResultHandlerSetResponderNumberDW1000A = null;
        private tDelegateResultHandlerSetResponderNumberDW1000ANative _pResultHandlerSetResponderNumberDW1000ANative = null;
        private tDelegateResultHandlerGetResponderNumberDW1000B _pResultHandlerGetResponderNumberDW1000B = null;
        private tDelegateResultHandlerGetResponderNumberDW1000BNative _pResultHandlerGetResponderNumberDW1000BNative = null;
        private tDelegateResultHandlerSetResponderNumberDW1000B _pResultHandlerSetResponderNumberDW1000B = null;
        private tDelegateResultHandlerSetResponderNumberDW1000BNative _pResultHandlerSetResponderNumberDW1000BNative = null;
        /// <summary>
        /// Like every handler field in this region, it is explicitly set to null, which is also the
        /// default for a reference field. A null field means no handler is held for that operation.
        /// </summary>
        private tDelegateResultHandlerSetFactoryDefault _pResultHandlerSetFactoryDefault = null;
        private tDelegateResultHandlerSetFactoryDefaultNative _pResultHandlerSetFactoryDefaultNative = null;
        /// <summary>
        /// The Reboot pair is a result slot of its own, independent of the SetFactoryDefault pair
        /// above it.
        /// </summary>
        private tDelegateResultHandlerReboot _pResultHandlerReboot = null;
        private tDelegateResultHandlerRebootNative _pResultHandlerRebootNative = null;
        /// <summary>
        /// Three separate MAC readers, one each for DW1000A, DW1000B and AT86, each with its own
        /// managed and Native pair.
        /// </summary>
        private tDelegateResultHandlerGetDW1000AMAC _pResultHandlerGetDW1000AMAC = null;
        private tDelegateResultHandlerGetDW1000AMACNative _pResultHandlerGetDW1000AMACNative = null;
        private tDelegateResultHandlerGetDW1000BMAC _pResultHandlerGetDW1000BMAC = null;
        private tDelegateResultHandlerGetDW1000BMACNative _pResultHandlerGetDW1000BMACNative = null;
        private tDelegateResultHandlerGetAT86MAC _pResultHandlerGetAT86MAC = null;
        private tDelegateResultHandlerGetAT86MACNative _pResultHandlerGetAT86MACNative = null;
        private tDelegateResultHandlerGetInfo _pResultHandlerGetInfo = null;
        private tDelegateResultHandlerGetInfoNative _pResultHandlerGetInfoNative = null;
        private tDelegateResultHandlerGetDW1000Configuration _pResultHandlerGetDW1000Configuration = null;
        private tDelegateResultHandlerGetDW1000ConfigurationNative _pResultHandlerGetDW1000ConfigurationNative = null;
        private tDelegateResultHandlerSetDW1000Configuration _pResultHandlerSetDW1000Configuration = null;
        private tDelegateResultHandlerSetDW1000ConfigurationNative _pResultHandlerSetDW1000ConfigurationNative = null;
        /// <summary>
        /// The range configuration handlers are split by A and B variant, while the single
        /// DW1000Configuration pair above is not.
        /// </summary>
        private tDelegateResultHandlerGetRangeConfigurationDW1000A _pResultHandlerGetRangeConfigurationDW1000A = null;
        private tDelegateResultHandlerGetRangeConfigurationDW1000ANative _pResultHandlerGetRangeConfigurationDW1000ANative = null;
        private tDelegateResultHandlerSetRangeConfigurationDW1000A _pResultHandlerSetRangeConfigurationDW1000A = null;
        private tDelegateResultHandlerSetRangeConfigurationDW1000ANative _pResultHandlerSetRangeConfigurationDW1000ANative = null;
        private tDelegateResultHandlerGetRangeConfigurationDW1000B _pResultHandlerGetRangeConfigurationDW1000B = null;
        private tDelegateResultHandlerGetRangeConfigurationDW1000BNative _pResultHandlerGetRangeConfigurationDW1000BNative = null;
        private tDelegateResultHandlerSetRangeConfigurationDW1000B _pResultHandlerSetRangeConfigurationDW1000B = null;
        private tDelegateResultHandlerSetRangeConfigurationDW1000BNative _pResultHandlerSetRangeConfigurationDW1000BNative = null;
        private tDelegateResultHandlerGetColor _pResultHandlerGetColor = null;
        private tDelegateResultHandlerGetColorNative _pResultHandlerGetColorNative = null;
        private tDelegateResultHandlerSetColor _pResultHandlerSetColor = null;
        private tDelegateResultHandlerSetColorNative _pResultHandlerSetColorNative = null;
        private tDelegateResultHandlerGetPattern _pResultHandlerGetPattern = null;
        private tDelegateResultHandlerGetPatternNative _pResultHandlerGetPatternNative = null;
        private tDelegateResultHandlerSetPattern _pResultHandlerSetPattern = null;
        private tDelegateResultHandlerSetPatternNative _pResultHandlerSetPatternNative = null;
        private tDelegateResultHandlerGetLEDOutputFunction _pResultHandlerGetLEDOutputFunction = null;
        private tDelegateResultHandlerGetLEDOutputFunctionNative _pResultHandlerGetLEDOutputFunctionNative = null;
        private tDelegateResultHandlerSetLEDOutputFunction _pResultHandlerSetLEDOutputFunction = null;
        private tDelegateResultHandlerSetLEDOutputFunctionNative _pResultHandlerSetLEDOutputFunctionNative = null;
        private tDelegateResultHandlerGetBackboneConfiguration _pResultHandlerGetBackboneConfiguration = null;
        private tDelegateResultHandlerGetBackboneConfigurationNative _pResultHandlerGetBackboneConfigurationNative = null;
        private tDelegateResultHandlerSetBackboneConfiguration _pResultHandlerSetBackboneConfiguration = null;
        private tDelegateResultHandlerSetBackboneConfigurationNative _pResultHandlerSetBackboneConfigurationNative = null;
        /// <summary>
        /// The node table has Get and Set pairs, and the node states further down have a Get pair
        /// only.
        /// </summary>
        private tDelegateResultHandlerGetBackboneNodeTable _pResultHandlerGetBackboneNodeTable = null;
        private tDelegateResultHandlerGetBackboneNodeTableNative _pResultHandlerGetBackboneNodeTableNative = null;
        private tDelegateResultHandlerSetBackboneNodeTable _pResultHandlerSetBackboneNodeTable = null;
        private tDelegateResultHandlerSetBackboneNodeTableNative _pResultHandlerSetBackboneNodeTableNative = null;
        private tDelegateResultHandlerGetHardwareID _pResultHandlerGetHardwareID = null;
        private tDelegateResultHandlerGetHardwareIDNative _pResultHandlerGetHardwareIDNative = null;
        private tDelegateResultHandlerGetVoltage _pResultHandlerGetVoltage = null;
        private tDelegateResultHandlerGetVoltageNative _pResultHandlerGetVoltageNative = null;
        private tDelegateResultHandlerGetLocalisationCounter _pResultHandlerGetLocalisationCounter = null;
        private tDelegateResultHandlerGetLocalisationCounterNative _pResultHandlerGetLocalisationCounterNative = null;
        private tDelegateResultHandlerSetLocalisationCounter _pResultHandlerSetLocalisationCounter = null;
        private tDelegateResultHandlerSetLocalisationCounterNative _pResultHandlerSetLocalisationCounterNative = null;
        private tDelegateResultHandlerGetRangingCounter _pResultHandlerGetRangingCounter = null;
        private tDelegateResultHandlerGetRangingCounterNative _pResultHandlerGetRangingCounterNative = null;
        private tDelegateResultHandlerSetRangingCounter _pResultHandlerSetRangingCounter = null;
        private tDelegateResultHandlerSetRangingCounterNative _pResultHandlerSetRangingCounterNative = null;
        private tDelegateResultHandlerGetAccelerationMaxHold _pResultHandlerGetAccelerationMaxHold = null;
        private tDelegateResultHandlerGetAccelerationMaxHoldNative _pResultHandlerGetAccelerationMaxHoldNative = null;
        /// <summary>
        /// A Reset pair rather than a Set pair, so the max-hold value has no handler for writing an
        /// arbitrary value.
        /// </summary>
        private tDelegateResultHandlerResetAccelerationMaxHold _pResultHandlerResetAccelerationMaxHold = null;
        private tDelegateResultHandlerResetAccelerationMaxHoldNative _pResultHandlerResetAccelerationMaxHoldNative = null;
        private tDelegateResultHandlerGetVoltageLevel _pResultHandlerGetVoltageLevel = null;
        private tDelegateResultHandlerGetVoltageLevelNative _pResultHandlerGetVoltageLevelNative = null;
        private tDelegateResultHandlerSetVoltageLevel _pResultHandlerSetVoltageLevel = null;
        private tDelegateResultHandlerSetVoltageLevelNative _pResultHandlerSetVoltageLevelNative = null;
        /// <summary>
        /// One handler pair for each firmware update stage: prepare, transmit data and flash. Each
        /// stage has its own slot, so assigning one leaves the others untouched.
        /// </summary>
        private tDelegateResultHandlerFirmwareUpdatePrepare _pResultHandlerFirmwareUpdatePrepare = null;
        private tDelegateResultHandlerFirmwareUpdatePrepareNative _pResultHandlerFirmwareUpdatePrepareNative = null;
        private tDelegateResultHandlerFirmwareUpdateTransmitData _pResultHandlerFirmwareUpdateTransmitData = null;
        private tDelegateResultHandlerFirmwareUpdateTransmitDataNative _pResultHandlerFirmwareUpdateTransmitDataNative = null;
        private tDelegateResultHandlerFirmwareUpdateFlash _pResultHandlerFirmwareUpdateFlash = null;
        private tDelegateResultHandlerFirmwareUpdateFlashNative _pResultHandlerFirmwareUpdateFlashNative = null;
        /// <summary>
        /// This block breaks the usual order: both managed Sync and ASync fields come first and
        /// both Native fields after them. Match fields by name, not by position.
        /// </summary>
        private tDelegateResultHandlerOpenTransponderDataChannelSync _pResultHandlerOpenTransponderDataChannelSync = null;
        private tDelegateResultHandlerOpenTransponderDataChannelASync _pResultHandlerOpenTransponderDataChannelASync = null;
        /// <summary>
        /// The Native fields for the Sync and ASync data channel variants, in the same order as the
        /// two managed fields above.
        /// </summary>
        private tDelegateResultHandlerOpenTransponderDataChannelSyncNative _pResultHandlerOpenTransponderDataChannelSyncNative = null;
        private tDelegateResultHandlerOpenTransponderDataChannelASyncNative _pResultHandlerOpenTransponderDataChannelASyncNative = null;
        private tDelegateResultHandlerGetTransponderConfiguration _pResultHandlerGetTransponderConfiguration = null;
        private tDelegateResultHandlerGetTransponderConfigurationNative _pResultHandlerGetTransponderConfigurationNative = null;
        private tDelegateResultHandlerSetTransponderConfiguration _pResultHandlerSetTransponderConfiguration = null;
        private tDelegateResultHandlerSetTransponderConfigurationNative _pResultHandlerSetTransponderConfigurationNative = null;
        private tDelegateResultHandlerGetSerialNumber _pResultHandlerGetSerialNumber = null;
        private tDelegateResultHandlerGetSerialNumberNative _pResultHandlerGetSerialNumberNative = null;
        private tDelegateResultHandlerGetTypeNumber _pResultHandlerGetTypeNumber = null;
        private tDelegateResultHandlerGetTypeNumberNative _pResultHandlerGetTypeNumberNative = null;
        /// <summary>
        /// A handler pair for free-form commands, separate from every named operation's slot.
        /// </summary>
        private tDelegateResultHandlerCustomCommand _pResultHandlerCustomCommand = null;
        private tDelegateResultHandlerCustomCommandNative _pResultHandlerCustomCommandNative = null;
        /// <summary>
        /// Setting a MAC has four pairs, one each for Ethernet, DW1000A, DW1000B and AT86, while
        /// only three of these have Get handlers above.
        /// </summary>
        private tDelegateResultHandlerSetMACEthernet _pResultHandlerSetMACEthernet = null;
        private tDelegateResultHandlerSetMACEthernetNative _pResultHandlerSetMACEthernetNative = null;
        private tDelegateResultHandlerSetMACDW1000A _pResultHandlerSetMACDW1000A = null;
        private tDelegateResultHandlerSetMACDW1000ANative _pResultHandlerSetMACDW1000ANative = null;
        private tDelegateResultHandlerSetMACDW1000B _pResultHandlerSetMACDW1000B = null;
        private tDelegateResultHandlerSetMACDW1000BNative _pResultHandlerSetMACDW1000BNative = null;
        private tDelegateResultHandlerSetMACAT86 _pResultHandlerSetMACAT86 = null;
        private tDelegateResultHandlerSetMACAT86Native _pResultHandlerSetMACAT86Native = null;
        private tDelegateResultHandlerSetSerialNumber _pResultHandlerSetSerialNumber = null;
        private tDelegateResultHandlerSetSerialNumberNative _pResultHandlerSetSerialNumberNative = null;
        /// <summary>
        /// The calibration setters for frequency and transmit power each have a pair here, and the
        /// matching getters appear further down.
        /// </summary>
        private tDelegateResultHandlerDW1000SetCalibrationFrequency _pResultHandlerDW1000SetCalibrationFrequency = null;
        private tDelegateResultHandlerDW1000SetCalibrationFrequencyNative _pResultHandlerDW1000SetCalibrationFrequencyNative = null;
        private tDelegateResultHandlerDW1000SetCalibrationTxPower _pResultHandlerDW1000SetCalibrationTxPower = null;
        private tDelegateResultHandlerDW1000SetCalibrationTxPowerNative _pResultHandlerDW1000SetCalibrationTxPowerNative = null;
        private tDelegateResultHandlerSleepControl _pResultHandlerSleepControl = null;
        private tDelegateResultHandlerSleepControlNative _pResultHandlerSleepControlNative = null;
        private tDelegateResultHandlerSetHardwareID _pResultHandlerSetHardwareID = null;
        private tDelegateResultHandlerSetHardwareIDNative _pResultHandlerSetHardwareIDNative = null;
        private tDelegateResultHandlerSetBackboneTxPower _pResultHandlerSetBackboneTxPower = null;
        private tDelegateResultHandlerSetBackboneTxPowerNative _pResultHandlerSetBackboneTxPowerNative = null;
        private tDelegateResultHandlerSetTypeNumber _pResultHandlerSetTypeNumber = null;
        private tDelegateResultHandlerSetTypeNumberNative _pResultHandlerSetTypeNumberNative = null;
        /// <summary>
        /// The DW1000 test and diagnostic operations (register read, continuous wave or frame, Rx
        /// and Tx start, diagnostics) each keep a separate pair.
        /// </summary>
        private tDelegateResultHandlerDW1000ReadRegister _pResultHandlerDW1000ReadRegister = null;
        private tDelegateResultHandlerDW1000ReadRegisterNative _pResultHandlerDW1000ReadRegisterNative = null;
        private tDelegateResultHandlerDW1000StartContinuousWave _pResultHandlerDW1000StartContinuousWave = null;
        private tDelegateResultHandlerDW1000StartContinuousWaveNative _pResultHandlerDW1000StartContinuousWaveNative = null;
        private tDelegateResultHandlerDW1000StartContinuousFrame _pResultHandlerDW1000StartContinuousFrame = null;
        private tDelegateResultHandlerDW1000StartContinuousFrameNative _pResultHandlerDW1000StartContinuousFrameNative = null;
        private tDelegateResultHandlerDW1000StartRx _pResultHandlerDW1000StartRx = null;
        private tDelegateResultHandlerDW1000StartRxNative _pResultHandlerDW1000StartRxNative = null;
        private tDelegateResultHandlerDW1000StartTx _pResultHandlerDW1000StartTx = null;
        private tDelegateResultHandlerDW1000StartTxNative _pResultHandlerDW1000StartTxNative = null;
        private tDelegateResultHandlerDW1000GetCalibrationFrequency _pResultHandlerDW1000GetCalibrationFrequency = null;
        private tDelegateResultHandlerDW1000GetCalibrationFrequencyNative _pResultHandlerDW1000GetCalibrationFrequencyNative = null;
        private tDelegateResultHandlerDW1000GetCalibrationTxPower _pResultHandlerDW1000GetCalibrationTxPower = null;
        private tDelegateResultHandlerDW1000GetCalibrationTxPowerNative _pResultHandlerDW1000GetCalibrationTxPowerNative = null;
        private tDelegateResultHandlerDW1000EnableDiagnostics _pResultHandlerDW1000EnableDiagnostics = null;
        private tDelegateResultHandlerDW1000EnableDiagnosticsNative _pResultHandlerDW1000EnableDiagnosticsNative = null;
        private tDelegateResultHandlerDW1000GetDiagnostics _pResultHandlerDW1000GetDiagnostics = null;
        private tDelegateResultHandlerDW1000GetDiagnosticsNative _pResultHandlerDW1000GetDiagnosticsNative = null;
        /// <summary>
        /// Accelerometer handlers: the auto test and the get and set of the sensitivity level, each
        /// as a managed and Native pair.
        /// </summary>
        private tDelegateResultHandlerACCStartAutoTest _pResultHandlerACCStartAutoTest = null;
        private tDelegateResultHandlerACCStartAutoTestNative _pResultHandlerACCStartAutoTestNative = null;
        private tDelegateResultHandlerACCGetSensitivityLevel _pResultHandlerACCGetSensitivityLevel = null;
        private tDelegateResultHandlerACCGetSensitivityLevelNative _pResultHandlerACCGetSensitivityLevelNative = null;
        private tDelegateResultHandlerACCSetSensitivityLevel _pResultHandlerACCSetSensitivityLevel = null;
        private tDelegateResultHandlerACCSetSensitivityLevelNative _pResultHandlerACCSetSensitivityLevelNative = null;
        /// <summary>
        /// AT86 handlers for role get and set, beacon read and continuous frame, following the same
        /// pairing.
        /// </summary>
        private tDelegateResultHandlerAT86GetRole _pResultHandlerAT86GetRole = null;
        private tDelegateResultHandlerAT86GetRoleNative _pResultHandlerAT86GetRoleNative = null;
        private tDelegateResultHandlerAT86SetRole _pResultHandlerAT86SetRole = null;
        private tDelegateResultHandlerAT86SetRoleNative _pResultHandlerAT86SetRoleNative = null;
        private tDelegateResultHandlerAT86GetBeacon _pResultHandlerAT86GetBeacon = null;
        private tDelegateResultHandlerAT86GetBeaconNative _pResultHandlerAT86GetBeaconNative = null;
        private tDelegateResultHandlerAT86StartContinuousFrame _pResultHandlerAT86StartContinuousFrame = null;
        private tDelegateResultHandlerAT86StartContinuousFrameNative _pResultHandlerAT86StartContinuousFrameNative = null;
        private tDelegateResultHandlerGetBackboneNodeStates _pResultHandlerGetBackboneNodeStates = null;
        private tDelegateResultHandlerGetBackboneNodeStatesNative _pResultHandlerGetBackboneNodeStatesNative = null;
        private tDelegateResultHandlerGetBackboneTxPower _pResultHandlerGetBackboneTxPower = null;
        private tDelegateResultHandlerGetBackboneTxPowerNative _pResultHandlerGetBackboneTxPowerNative = null;
        private tDelegateResultHandlerGetTemperature _pResultHandlerGetTemperature = null;
        private tDelegateResultHandlerGetTemperatureNative _pResultHandlerGetTemperatureNative = null;
        /// <summary>
        /// Memory reads for RFID and NFC are separate pairs, so the two can be handled
        /// independently.
        /// </summary>
        private tDelegateResultHandlerRFIDReadMemory _pResultHandlerRFIDReadMemory = null;
        private tDelegateResultHandlerRFIDReadMemoryNative _pResultHandlerRFIDReadMemoryNative = null;
        private tDelegateResultHandlerNFCReadMemory _pResultHandlerNFCReadMemory = null;
        private tDelegateResultHandlerNFCReadMemoryNative _pResultHandlerNFCReadMemoryNative = null;
        /// <summary>
        /// The last pair in this region. Phase correction has Get and Set slots like the other
        /// settings.
        /// </summary>
        private tDelegateResultHandlerUWBGetPhaseCorrection _pResultHandlerUWBGetPhaseCorrection = null;
        private tDelegateResultHandlerUWBGetPhaseCorrectionNative _pResultHandlerUWBGetPhaseCorrectionNative = null;
        private tDelegateResultHandlerUWBSetPhaseCorrection _pResultHandlerUWBSetPhaseCorrection = null;
        private tDelegateResultHandlerUWBSetPhaseCorrectionNative _pResultHandlerUWBSetPhaseCorrectionNative = null;

        #endregion

        #region Event Handler

        /*
         * Delegaten für die verschiedenen Event Handler,
         * damit mehrere Parteien auf diese Events zugreifen können.
         * 
         * Die Delegaten werden in der Regel als Klassenmember mit anonymen Funktionen belegt,
         * damit sie nichts im Window Message Stack zum warten belegen. (Ist manchmal etwas problematisch).
         * 
         * Nachrichten zu den Events sind der TagInterface.h zu finden.
         */
        private tDelegateEventHandlerPortClosed _pEventHandlerPortClosed = null;
        /// <summary>
        /// The Native counterpart of the port-closed event field. The event handlers keep the same
        /// managed-then-Native pairing as the result handlers, and each pair can hold one delegate.
        /// </summary>
        private tDelegateEventHandlerPortClosedNative _pEventHandlerPortClosedNative = null;
        /// <summary>
        /// Ranging data events have their own pair, apart from the sniffer pairs below.
        /// </summary>
        private tDelegateEventHandlerRangingData _pEventHandlerRangingData = null;
        private tDelegateEventHandlerRangingDataNative _pEventHandlerRangingDataNative = null;
        /// <summary>
        /// Sniffer data is split into UWB and BB events, each with its own managed and Native
        /// field.
        /// </summary>
        private tDelegateEventHandlerSnifferDataUWB _pEventHandlerSnifferDataUWB = null;
        private tDelegateEventHandlerSnifferDataUWBNative _pEventHandlerSnifferDataUWBNative = null;
        private tDelegateEventHandlerSnifferDataBB _pEventHandlerSnifferDataBB = null;
        private tDelegateEventHandlerSnifferDataBBNative _pEventHandlerSnifferDataBBNative = null;

        #endregion

        #region private statics members for found node(s) event

        /// <summary>
        /// This handler is static, unlike every other handler field in the class. One managed
        /// found-node handler is therefore shared by all instances, and assigning it through any
        /// instance replaces it for all of them.
        /// </summary>
        private static tDelegateResultHandlerFoundNode _pResultHandlerFoundNode = null;
        /// <summary>
        /// Created once, when the type is initialised, from the static method
        /// ResultHandlerFoundNodeNative, so no instance is needed to build it. Because the field is
        /// static, the delegate stays reachable for as long as the type is loaded. A function
        /// pointer derived from a delegate remains valid only while that delegate is alive.
        /// </summary>
        private static unsafe tDelegateResultHandlerFoundNodeNative _pResultHandlerFoundNodeNative = new tDelegateResultHandlerFoundNodeNative(ResultHandlerFoundNodeNative);

        #endregion

        #region helpers

        /// <summary>
        /// Copies the three addresses out of native memory into a fresh managed tRelay. The result
        /// keeps no reference to the native record, so that record can be released afterwards
        /// without affecting the returned object.
        /// </summary>
        private static unsafe tRelay NativeRelayToManagedRelay(global::tRelay* pstRelay)
        {
            // Stays null when no native record is given, so a null pointer in gives null back.
            // This mirrors ManagedRelayToNativeRelay below.
            tRelay stManagedRelay = null;

            // A null pointer means no relay record. Skipping the copies here keeps Marshal.Copy
            // from reading address zero.
            if (pstRelay != null)
            {
                // The copies below write into the rgubMAC64 arrays of the new object. Those arrays
                // must already exist and hold at least MAC64LENGTH bytes, or Marshal.Copy throws.
                stManagedRelay = new tRelay();
                // The source address sits at offset 0, so the record's own address is the start of
                // the copy.
                Marshal.Copy((IntPtr)pstRelay, stManagedRelay.stSourceAddress.rgubMAC64, 0, (int)tMAC64.MAC64LENGTH);
                // The pointer is cast to byte* before adding 8, so the step is 8 bytes. Adding 8
                // to a global::tRelay* would skip 8 whole records. The relay address therefore
                // starts at byte 8.
                Marshal.Copy((IntPtr)(((byte*)pstRelay) + 8), stManagedRelay.stRelayAddress.rgubMAC64, 0, (int)tMAC64.MAC64LENGTH);
                // The destination address starts at byte 16, right after the source and relay
                // addresses. The three copies cover bytes 0 to 23 of the record.
                Marshal.Copy((IntPtr)(((byte*)pstRelay) + 16), stManagedRelay.stDestinationAddress.rgubMAC64, 0, (int)tMAC64.MAC64LENGTH);
            }

            // Either null or a fully filled managed relay; the method never returns a partly
            // filled one.
            return stManagedRelay;
        }

        /// <summary>
        /// Converts a managed tRelay into a native relay record (source, relay and destination
        /// address back to back, 8 bytes each) in memory from RTLS.malloc, which the caller
        /// releases with RTLS.free once the request has returned. A null relay gives a null
        /// pointer, and the request then goes to the directly connected node.
        /// </summary>
        private static unsafe global::tRelay* ManagedRelayToNativeRelay(tRelay stManagedRelay)
        {
            // The global:: qualifier selects the native struct declared outside the namespace.
            // Inside RTLSLib, a bare tRelay resolves to the managed class. Starting at null gives
            // a null result for a null input.
            global::tRelay* pstRelay = null;

            // A null managed relay skips both the allocation and the copies, so nothing needs to
            // be freed for it.
            if (stManagedRelay != null)
            {
                // The size is that of the native struct, and the cast turns the int from sizeof
                // into the native size type. The memory is unmanaged, so the garbage collector
                // never moves or frees it.
                pstRelay = (global::tRelay*)RTLS.malloc((nuint)sizeof(global::tRelay));
                // The byte layout matches NativeRelayToManagedRelay: the source address goes to
                // offset 0, written straight through the pointer.
                Marshal.Copy(stManagedRelay.stSourceAddress.rgubMAC64, 0, (IntPtr)pstRelay, (int)tMAC64.MAC64LENGTH);
                // The relay address goes to byte 8. The cast to byte* makes the offset count bytes
                // rather than records.
                Marshal.Copy(stManagedRelay.stRelayAddress.rgubMAC64, 0, (IntPtr)(((byte*)pstRelay) + 8), (int)tMAC64.MAC64LENGTH);
                // The destination address goes to byte 16, completing the three 8-byte fields in
                // the same order that NativeRelayToManagedRelay reads them.
                Marshal.Copy(stManagedRelay.stDestinationAddress.rgubMAC64, 0, (IntPtr)(((byte*)pstRelay) + 16), (int)tMAC64.MAC64LENGTH);
            }

            // The returned pointer is owned by the caller from here on. Passing it through
            // NativeRelayToManagedRelay yields a managed relay with equal address bytes.
            return pstRelay;
        }

        #endregion
    }
}

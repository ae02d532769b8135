/*
 * Wraps a native RTLS port, reached over Ethernet or a serial line, in a managed class. The
 * constructor creates the open/close semaphore and binds each private *Native callback method into
 * a delegate field. ConnectNodeEx creates the native port, registers every such delegate under its
 * field name with prefix and suffix stripped, and opens the connection. Request methods such as
 * GetTime check _pPort, convert the optional relay, issue the native request and map its status to
 * a tKSRErrorCode; the reply data arrive later in the matching *Native callback, which copies
 * native memory into managed values and forwards them to the handler stored by the
 * SetResultHandler method. ClosePort clears the shared _pPort before releasing the port, so later
 * requests return KSREC_NotInitialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;

namespace RTLSLib
{
    // wrapper class for the native functions of RTLS
    public partial class RTLSLibDotNet : IDisposable
    {
        // construktor
        public unsafe RTLSLibDotNet()
        {
            // A binary semaphore with count 1, so only one ConnectNodeEx or DisconnectNode runs at
            // a time; it is not reentrant, so code already holding it must not call either method
            // again.
            _semOpenAndClose = new Semaphore(1, 1);
            // A null _pPort means no open connection; every request method checks it first and
            // returns KSREC_NotInitialized without calling native code.
            _pPort = null;

            // clear private members
            _pResultHandlerGetNetworkInformation = null;
            _pResultHandlerSetNetworkInformation = null;
            _pResultHandlerGetSNTPServer = null;
            _pResultHandlerSetSNTPServer = null;
            _pResultHandlerGetTime = null;
            _pResultHandlerSetTime = null;
            _pResultHandlerGetRangingRoleDW1000A = null;
            _pResultHandlerSetRangingRoleDW1000A = null;
            _pResultHandlerGetRangingRoleDW1000B = null;
            _pResultHandlerSetRangingRoleDW1000B = null;
            _pResultHandlerSetRangingEventDW1000A = null;
            _pResultHandlerSetRangingEventDW1000B = null;
            _pResultHandlerGetResponderNumberDW1000A = null;
            _pResultHandlerSetResponderNumberDW1000A = null;
            _pResultHandlerGetResponderNumberDW1000B = null;
            _pResultHandlerSetResponderNumberDW1000B = null;
            _pResultHandlerSetFactoryDefault = null;
            _pResultHandlerReboot = null;
            _pResultHandlerGetDW1000AMAC = null;
            _pResultHandlerGetDW1000BMAC = null;
            _pResultHandlerGetAT86MAC = null;
            _pResultHandlerGetInfo = null;
            _pResultHandlerGetDW1000Configuration = null;
            _pResultHandlerSetDW1000Configuration = null;
            _pResultHandlerGetRangeConfigurationDW1000A = null;
            _pResultHandlerSetRangeConfigurationDW1000A = null;
            _pResultHandlerGetRangeConfigurationDW1000B = null;
            _pResultHandlerSetRangeConfigurationDW1000B = null;
            _pResultHandlerGetColor = null;
            _pResultHandlerSetColor = null;
            _pResultHandlerGetPattern = null;
            _pResultHandlerSetPattern = null;
            _pResultHandlerGetLEDOutputFunction = null;
            _pResultHandlerSetLEDOutputFunction = null;
            _pResultHandlerGetBackboneConfiguration = null;
            _pResultHandlerSetBackboneConfiguration = null;
            _pResultHandlerGetBackboneNodeTable = null;
            _pResultHandlerSetBackboneNodeTable = null;
            _pResultHandlerGetHardwareID = null;
            _pResultHandlerGetVoltage = null;
            _pResultHandlerGetLocalisationCounter = null;
            _pResultHandlerSetLocalisationCounter = null;
            _pResultHandlerGetRangingCounter = null;
            _pResultHandlerSetRangingCounter = null;
            _pResultHandlerGetAccelerationMaxHold = null;
            _pResultHandlerResetAccelerationMaxHold = null;
            _pResultHandlerGetVoltageLevel = null;
            _pResultHandlerSetVoltageLevel = null;
            _pResultHandlerFirmwareUpdatePrepare = null;
            _pResultHandlerFirmwareUpdateTransmitData = null;
            _pResultHandlerFirmwareUpdateFlash = null;
            _pResultHandlerOpenTransponderDataChannelSync = null;
            _pResultHandlerOpenTransponderDataChannelASync = null;
            _pResultHandlerGetTransponderConfiguration = null;
            _pResultHandlerSetTransponderConfiguration = null;
            _pResultHandlerGetSerialNumber = null;
            _pResultHandlerGetTypeNumber = null;
            _pResultHandlerCustomCommand = null;
            _pResultHandlerSetMACEthernet = null;
            _pResultHandlerSetMACDW1000A = null;
            _pResultHandlerSetMACDW1000B = null;
            _pResultHandlerSetMACAT86 = null;
            _pResultHandlerSetSerialNumber = null;
            _pResultHandlerSetTypeNumber = null;
            _pResultHandlerDW1000SetCalibrationFrequency = null;
            _pResultHandlerDW1000SetCalibrationTxPower = null;
            _pResultHandlerSleepControl = null;
            _pResultHandlerSetHardwareID = null;
            _pResultHandlerSetBackboneTxPower = null;
            _pResultHandlerDW1000ReadRegister = null;
            _pResultHandlerDW1000StartContinuousWave = null;
            _pResultHandlerDW1000StartContinuousFrame = null;
            _pResultHandlerDW1000StartRx = null;
            _pResultHandlerDW1000StartTx = null;
            _pResultHandlerDW1000GetCalibrationFrequency = null;
            _pResultHandlerDW1000GetCalibrationTxPower = null;
            _pResultHandlerDW1000EnableDiagnostics = null;
            _pResultHandlerDW1000GetDiagnostics = null;
            _pResultHandlerACCStartAutoTest = null;
            _pResultHandlerACCGetSensitivityLevel = null;
            _pResultHandlerACCSetSensitivityLevel = null;
            _pResultHandlerAT86GetRole = null;
            _pResultHandlerAT86SetRole = null;
            _pResultHandlerAT86GetBeacon = null;
            _pResultHandlerAT86StartContinuousFrame = null;
            _pResultHandlerGetBackboneNodeStates = null;
            _pResultHandlerGetBackboneTxPower = null;
            _pResultHandlerGetTemperature = null;
            _pResultHandlerRFIDReadMemory = null;
            _pResultHandlerNFCReadMemory = null;
            _pResultHandlerUWBGetPhaseCorrection = null;
            _pResultHandlerUWBSetPhaseCorrection = null;

            // The managed event handlers also start unset; the port itself only ever calls the
            // *Native event delegates bound below.
            _pEventHandlerPortClosed = null;
            _pEventHandlerRangingData = null;
            _pEventHandlerSnifferDataUWB = null;
            _pEventHandlerSnifferDataBB = null;

            // sets native callbacks for all events and results
            _pResultHandlerGetNetworkInformationNative = ResultHandlerGetNetworkInformationNative;
            // Each method group becomes a delegate kept in an instance field, so the garbage
            // collector keeps it alive while the port holds its function pointer; ConnectNodeEx
            // finds these fields by their "Native" suffix, so a new callback must follow the same
            // naming to be registered.
            _pResultHandlerSetNetworkInformationNative = ResultHandlerSetNetworkInformationNative;
            _pResultHandlerGetSNTPServerNative = ResultHandlerGetSNTPServerNative;
            _pResultHandlerSetSNTPServerNative = ResultHandlerSetSNTPServerNative;
            _pResultHandlerGetTimeNative = ResultHandlerGetTimeNative;
            _pResultHandlerSetTimeNative = ResultHandlerSetTimeNative;
            _pResultHandlerGetRangingRoleDW1000ANative = ResultHandlerGetRangingRoleDW1000ANative;
            _pResultHandlerSetRangingRoleDW1000ANative = ResultHandlerSetRangingRoleDW1000ANative;
            _pResultHandlerGetRangingRoleDW1000BNative = ResultHandlerGetRangingRoleDW1000BNative;
            _pResultHandlerSetRangingRoleDW1000BNative = ResultHandlerSetRangingRoleDW1000BNative;
            _pResultHandlerSetRangingEventDW1000ANative = ResultHandlerSetRangingEventDW1000ANative;
            _pResultHandlerSetRangingEventDW1000BNative = ResultHandlerSetRangingEventDW1000BNative;
            _pResultHandlerGetResponderNumberDW1000ANative = ResultHandlerGetResponderNumberDW1000ANative;
            _pResultHandlerSetResponderNumberDW1000ANative = ResultHandlerSetResponderNumberDW1000ANative;
            _pResultHandlerGetResponderNumberDW1000BNative = ResultHandlerGetResponderNumberDW1000BNative;
            _pResultHandlerSetResponderNumberDW1000BNative = ResultHandlerSetResponderNumberDW1000BNative;
            _pResultHandlerSetFactoryDefaultNative = ResultHandlerSetFactoryDefaultNative;
            _pResultHandlerRebootNative = ResultHandlerRebootNative;
            _pResultHandlerGetDW1000AMACNative = ResultHandlerGetDW1000AMACNative;
            _pResultHandlerGetDW1000BMACNative = ResultHandlerGetDW1000BMACNative;
            _pResultHandlerGetAT86MACNative = ResultHandlerGetAT86MACNative;
            _pResultHandlerGetInfoNative = ResultHandlerGetInfoNative;
            _pResultHandlerGetDW1000ConfigurationNative = ResultHandlerGetDW1000ConfigurationNative;
            _pResultHandlerSetDW1000ConfigurationNative = ResultHandlerSetDW1000ConfigurationNative;
            _pResultHandlerGetRangeConfigurationDW1000ANative = ResultHandlerGetRangeConfigurationDW1000ANative;
            _pResultHandlerSetRangeConfigurationDW1000ANative = ResultHandlerSetRangeConfigurationDW1000ANative;
            _pResultHandlerGetRangeConfigurationDW1000BNative = ResultHandlerGetRangeConfigurationDW1000BNative;
            _pResultHandlerSetRangeConfigurationDW1000BNative = ResultHandlerSetRangeConfigurationDW1000BNative;
            _pResultHandlerGetColorNative = ResultHandlerGetColorNative;
            _pResultHandlerSetColorNative = ResultHandlerSetColorNative;
            _pResultHandlerGetPatternNative = ResultHandlerGetPatternNative;
            _pResultHandlerSetPatternNative = ResultHandlerSetPatternNative;
            _pResultHandlerGetLEDOutputFunctionNative = ResultHandlerGetLEDOutputFunctionNative;
            _pResultHandlerSetLEDOutputFunctionNative = ResultHandlerSetLEDOutputFunctionNative;
            _pResultHandlerGetBackboneConfigurationNative = ResultHandlerGetBackboneConfigurationNative;
            _pResultHandlerSetBackboneConfigurationNative = ResultHandlerSetBackboneConfigurationNative;
            _pResultHandlerGetBackboneNodeTableNative = ResultHandlerGetBackboneNodeTableNative;
            _pResultHandlerSetBackboneNodeTableNative = ResultHandlerSetBackboneNodeTableNative;
            _pResultHandlerGetHardwareIDNative = ResultHandlerGetHardwareIDNative;
            _pResultHandlerGetVoltageNative = ResultHandlerGetVoltageNative;
            _pResultHandlerGetLocalisationCounterNative = ResultHandlerGetLocalisationCounterNative;
            _pResultHandlerSetLocalisationCounterNative = ResultHandlerSetLocalisationCounterNative;
            _pResultHandlerGetRangingCounterNative = ResultHandlerGetRangingCounterNative;
            _pResultHandlerSetRangingCounterNative = ResultHandlerSetRangingCounterNative;
            _pResultHandlerGetAccelerationMaxHoldNative = ResultHandlerGetAccelerationMaxHoldNative;
            _pResultHandlerResetAccelerationMaxHoldNative = ResultHandlerResetAccelerationMaxHoldNative;
            _pResultHandlerGetVoltageLevelNative = ResultHandlerGetVoltageLevelNative;
            _pResultHandlerSetVoltageLevelNative = ResultHandlerSetVoltageLevelNative;
            _pResultHandlerFirmwareUpdatePrepareNative = ResultHandlerFirmwareUpdatePrepareNative;
            _pResultHandlerFirmwareUpdateTransmitDataNative = ResultHandlerFirmwareUpdateTransmitDataNative;
            _pResultHandlerFirmwareUpdateFlashNative = ResultHandlerFirmwareUpdateFlashNative;
            _pResultHandlerOpenTransponderDataChannelSyncNative = ResultHandlerOpenTransponderDataChannelSyncNative;
            _pResultHandlerOpenTransponderDataChannelASyncNative = ResultHandlerOpenTransponderDataChannelASyncNative;
            _pResultHandlerGetTransponderConfigurationNative = ResultHandlerGetTransponderConfigurationNative;
            _pResultHandlerSetTransponderConfigurationNative = ResultHandlerSetTransponderConfigurationNative;
            _pResultHandlerGetSerialNumberNative = ResultHandlerGetSerialNumberNative;
            _pResultHandlerGetTypeNumberNative = ResultHandlerGetTypeNumberNative;
            _pResultHandlerCustomCommandNative = ResultHandlerCustomCommandNative;
            _pResultHandlerSetMACEthernetNative = ResultHandlerSetMACEthernetNative;
            _pResultHandlerSetMACDW1000ANative = ResultHandlerSetMACDW1000ANative;
            _pResultHandlerSetMACDW1000BNative = ResultHandlerSetMACDW1000BNative;
            _pResultHandlerSetMACAT86Native = ResultHandlerSetMACAT86Native;
            _pResultHandlerSetSerialNumberNative = ResultHandlerSetSerialNumberNative;
            _pResultHandlerSetTypeNumberNative = ResultHandlerSetTypeNumberNative;
            _pResultHandlerDW1000SetCalibrationFrequencyNative = ResultHandlerDW1000SetCalibrationFrequencyNative;
            _pResultHandlerDW1000SetCalibrationTxPowerNative = ResultHandlerDW1000SetCalibrationTxPowerNative;
            _pResultHandlerSleepControlNative = ResultHandlerSleepControlNative;
            _pResultHandlerSetHardwareIDNative = ResultHandlerSetHardwareIDNative;
            _pResultHandlerSetBackboneTxPowerNative = ResultHandlerSetBackboneTxPowerNative;
            _pResultHandlerDW1000ReadRegisterNative = ResultHandlerDW1000ReadRegisterNative;
            _pResultHandlerDW1000StartContinuousWaveNative = ResultHandlerDW1000StartContinuousWaveNative;
            _pResultHandlerDW1000StartContinuousFrameNative = ResultHandlerDW1000StartContinuousFrameNative;
            _pResultHandlerDW1000StartRxNative = ResultHandlerDW1000StartRxNative;
            _pResultHandlerDW1000StartTxNative = ResultHandlerDW1000StartTxNative;
            _pResultHandlerDW1000GetCalibrationFrequencyNative = ResultHandlerDW1000GetCalibrationFrequencyNative;
            _pResultHandlerDW1000GetCalibrationTxPowerNative = ResultHandlerDW1000GetCalibrationTxPowerNative;
            _pResultHandlerDW1000EnableDiagnosticsNative = ResultHandlerDW1000EnableDiagnosticsNative;
            _pResultHandlerDW1000GetDiagnosticsNative = ResultHandlerDW1000GetDiagnosticsNative;
            _pResultHandlerACCStartAutoTestNative = ResultHandlerACCStartAutoTestNative;
            _pResultHandlerACCGetSensitivityLevelNative = ResultHandlerACCGetSensitivityLevelNative;
            _pResultHandlerACCSetSensitivityLevelNative = ResultHandlerACCSetSensitivityLevelNative;
            _pResultHandlerAT86GetRoleNative = ResultHandlerAT86GetRoleNative;
            _pResultHandlerAT86SetRoleNative = ResultHandlerAT86SetRoleNative;
            _pResultHandlerAT86GetBeaconNative = ResultHandlerAT86GetBeaconNative;
            _pResultHandlerAT86StartContinuousFrameNative = ResultHandlerAT86StartContinuousFrameNative;
            _pResultHandlerGetBackboneNodeStatesNative = ResultHandlerGetBackboneNodeStatesNative;
            _pResultHandlerGetBackboneTxPowerNative = ResultHandlerGetBackboneTxPowerNative;
            _pResultHandlerGetTemperatureNative = ResultHandlerGetTemperatureNative;
            _pResultHandlerRFIDReadMemoryNative = ResultHandlerRFIDReadMemoryNative;
            _pResultHandlerNFCReadMemoryNative = ResultHandlerNFCReadMemoryNative;
            _pResultHandlerUWBGetPhaseCorrectionNative = ResultHandlerUWBGetPhaseCorrectionNative;
            _pResultHandlerUWBSetPhaseCorrectionNative = ResultHandlerUWBSetPhaseCorrectionNative;

            // Event delegates follow the same naming, with the prefix _pEventHandler in place of
            // _pResultHandler, so they are registered under names such as "PortClosed".
            _pEventHandlerPortClosedNative = EventHandlerPortClosedNative;
            _pEventHandlerRangingDataNative = EventHandlerRangingDataNative;
            _pEventHandlerSnifferDataUWBNative = EventHandlerSnifferDataUWBNative;
            _pEventHandlerSnifferDataBBNative = EventHandlerSnifferDataBBNative;
        }

        // destructor
        private void Destroy()
        {
            // Release runs only through Free; Destroy adds nothing to it.
            Free();
        }

        // finalizer
        private unsafe void Free()
        {
            // Closes the port through the semaphore; because the semaphore is not reentrant, Free
            // must not run on a thread that already holds _semOpenAndClose, or this wait blocks.
            DisconnectNode();

            // The search node pointer is read, released and cleared under its own lock, so a
            // concurrent user of _csSearchNode never sees a pointer that is half released.
            lock (_csSearchNode)
            {
                if (_pSearchNode != null)
                {
                    CSearchNode* pSearchNode = _pSearchNode;
                    if (pSearchNode != null)
                    {
                        // The same two-step release as for CPort: the deleteC... call first, then
                        // delete on the same pointer.
                        RTLS.deleteCSearchNode(pSearchNode);
                        RTLS.delete(pSearchNode);
                    }
                    // Cleared inside the lock, so a second call to Free finds null and skips the
                    // release.
                    _pSearchNode = null;
                }
            }

            // The blink node is handled exactly like the search node, under its own lock.
            lock (_csBlinkNode)
            {
                if (_pBlinkNode != null)
                {
                    CBlinkNode* pBlinkNode = _pBlinkNode;
                    if (pBlinkNode != null)
                    {
                        RTLS.deleteCBlinkNode(pBlinkNode);
                        RTLS.delete(pBlinkNode);
                    }
                    _pBlinkNode = null;
                }
            }

            // Keeps this instance reachable until the native releases above have returned.
            GC.KeepAlive(this);
        }

        // establish a connection between the host pc and a localisation node
        public tKSRErrorCode ConnectNode(tCommunicationConfig pstCommunicationConfig)
        {
            // The extended error code is discarded here; callers that need the socket or serial
            // error use ConnectNodeEx directly.
            Int32 piSYRATOErrorCode = 0;
            return ConnectNodeEx(pstCommunicationConfig, ref piSYRATOErrorCode);
        }

        // establish a connection and report the extended (socket or serial port) error of a failed connect
        public unsafe tKSRErrorCode ConnectNodeEx(tCommunicationConfig pstCommunicationConfig, ref Int32 piErrorCode)
        {
            // Stays KSREC_WrongParameters when the config is null, or Ethernet without an IP
            // address, or of another connection type; the previous port has already been closed by
            // then, so a rejected call still disconnects.
            tKSRErrorCode enSYRATOErrorCode = tKSRErrorCode.KSREC_WrongParameters;

            // Blocks until no other connect or disconnect is running; every path below reaches the
            // Release call.
            _semOpenAndClose.WaitOne();
            // One instance has one port: a port still open is closed first.
            ClosePort();
            // A serial config is accepted without checking the address string, which is only
            // needed for Ethernet.
            if (pstCommunicationConfig != null && (pstCommunicationConfig.enConnectionType == tConnectionType.ENC_Ethernet && pstCommunicationConfig.stEthernet.sIPAddress != null || pstCommunicationConfig.enConnectionType == tConnectionType.ENC_Serial))
            {
                // A fresh native port for each connect; it is either stored in _pPort or released
                // on failure, never kept in both states.
                CPort* pPort = RTLS.newCPort();

                // Every *Native result and event delegate is handed to the port under its name
                // ("GetTime", "PortClosed", ...), so that replies and events reach this instance.
                // The delegates stay referenced by their fields while the port is open.
                foreach (FieldInfo fieldInfo in typeof(RTLSLibDotNet).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    // Only private instance fields are scanned; managed handler fields such as
                    // _pResultHandlerGetTime lack the suffix and are skipped, and a Native field
                    // that is null fails the Delegate test and is skipped as well.
                    if (fieldInfo.Name.EndsWith("Native") && fieldInfo.GetValue(this) is Delegate pNative)
                    {
                        // Worked example: "_pResultHandlerGetTimeNative" loses "_pResultHandler"
                        // to give "GetTimeNative", then loses "Native" to give "GetTime";
                        // "_pEventHandlerPortClosedNative" becomes "PortClosed" the same way.
                        IntPtr pcName = Marshal.StringToHGlobalAnsi(fieldInfo.Name.Replace("_pResultHandler", "").Replace("_pEventHandler", "").Replace("Native", ""));
                        // The delegate's unmanaged entry point is passed as a raw pointer; it
                        // stays valid only as long as the delegate in the field stays alive.
                        RTLS.setCallback(pPort, (sbyte*)pcName, (void*)Marshal.GetFunctionPointerForDelegate(pNative));
                        // The ANSI name buffer is released after each registration call, one
                        // allocation per field.
                        Marshal.FreeHGlobal(pcName);
                    }
                }

                // Converted for both connection types so that the single FreeHGlobal below covers
                // either branch; a null address, possible for serial, gives IntPtr.Zero, which
                // FreeHGlobal accepts.
                IntPtr pcIPAddress = Marshal.StringToHGlobalAnsi(pstCommunicationConfig.stEthernet.sIPAddress);
                // Receives the extended error from the open call; it is copied to the caller only
                // on failure, so on success piErrorCode keeps the value the caller passed in.
                Int32 iErrorCode = 0;
                // The serial port is handed over by its number, as the IP address is for Ethernet.
                if ((pstCommunicationConfig.enConnectionType == tConnectionType.ENC_Serial ? RTLS.openSerial(pPort, pstCommunicationConfig.stSerial.ubCOMPort, &iErrorCode) : RTLS.openEthernet(pPort, (sbyte*)pcIPAddress, &iErrorCode)) == 0)
                {
                    // The port is published only after the open call returns 0, so requests never
                    // see a port that failed to open.
                    _pPort = pPort;
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
                }
                else
                {
                    // On failure the port is released with the same two calls ClosePort uses;
                    // _pPort stays null from the ClosePort above.
                    RTLS.deleteCPort(pPort);
                    RTLS.delete(pPort);
                    piErrorCode = iErrorCode;
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError;
                }
                // Freed after the open call in both outcomes.
                Marshal.FreeHGlobal(pcIPAddress);
            }
            // Lets the next connect or disconnect proceed.
            _semOpenAndClose.Release();

            // Keeps this instance, and so its callback delegates, reachable until the connect has
            // finished.
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        // close the connection; the port then raises the port closed event
        public unsafe tKSRErrorCode DisconnectNode()
        {
            _semOpenAndClose.WaitOne();
            // Computed before closing: KSREC_NoError means a port was open and is now closed,
            // KSREC_NotInitialized means there was none; in both cases _pPort is null afterwards.
            tKSRErrorCode enSYRATOErrorCode = _pPort != null ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_NotInitialized;
            ClosePort();
            _semOpenAndClose.Release();

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        // Requests see the port gone before it is released; replies still queued are delivered
        // first, then port closed.
        private unsafe void ClosePort()
        {
            // Taken into a local so that _pPort can be cleared before the native release begins.
            CPort* pPort = _pPort;
            if (pPort != null)
            {
                // From here on, request methods take the KSREC_NotInitialized path instead of
                // using the port being released.
                _pPort = null;
                // Same pairing as in ConnectNodeEx: the deleteCPort call, then delete on the same
                // pointer.
                RTLS.deleteCPort(pPort);
                RTLS.delete(pPort);
            }
        }


        #region request server

        // sets the result handler for the query Ethernet-Settings
        // private delegate to store the native result handler
        // public delegate to store the managed result handler
        // private method for the result handler
        // if there is an unmanaged data structure in there, it has to be converted to a managed data structure

        // query ethernet-Settings
        public unsafe tKSRErrorCode GetNetworkInformation([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            // Every request follows this shape: port check, native relay copy, native call,
            // release of the relay copy, status mapping.
            if (_pPort != null)
            {
                // The relay is optional; its native form is released with RTLS.free after the
                // call, whatever the outcome.
                global::tRelay* pstNativeRelay = ManagedRelayToNativeRelay(pstRelay);

                // A nonzero return means the request could not be issued; zero only means it was
                // issued, and the network data arrive later in
                // ResultHandlerGetNetworkInformationNative.
                if (RTLS.getNetworkInformation(_pPort, pstNativeRelay) != 0)
                {
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError;
                }
                else
                {
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
                }

                RTLS.free(pstNativeRelay);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);

            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Replaces the handler at any time; the native callback reads the field when the reply
        /// arrives, and null stops forwarding, so replies are then dropped.
        /// </summary>
        public void SetResultHandlerGetNetworkInformation(tDelegateResultHandlerGetNetworkInformation pResultHandlerGetNetworkInformation)
        {
            _pResultHandlerGetNetworkInformation = pResultHandlerGetNetworkInformation;
        }

        /// <summary>
        /// Called by the port for replies registered as "GetNetworkInformation"; the pRTLS and pTag
        /// arguments are not used here.
        /// </summary>
        unsafe private void ResultHandlerGetNetworkInformationNative(global::tKSRResultFlag enSYRATOResultFlag, Byte* rgubIPAddress, Byte* rgubSubnetMask, Byte* rgubGateway, Byte* rgubMAC, SByte* pcHostname, Byte bDHCP, UInt32 udwKeepAliveTime, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerGetNetworkInformation != null)
            {
                Byte[] _rgubIPAddress = new Byte[4];
                Byte[] _rgubSubnetMask = new Byte[4];
                Byte[] _rgubGateway = new Byte[4];
                Byte[] _rgubMAC = new Byte[6];

                // Each copy reads exactly the array length from native memory, so the managed
                // arrays stay valid after the native buffers are gone.
                if (rgubIPAddress != null)
                {
                    Marshal.Copy((IntPtr)rgubIPAddress, _rgubIPAddress, 0, _rgubIPAddress.Length);
                }
                if (rgubSubnetMask != null)
                {
                    Marshal.Copy((IntPtr)rgubSubnetMask, _rgubSubnetMask, 0, _rgubSubnetMask.Length);
                }
                if (rgubGateway != null)
                {
                    Marshal.Copy((IntPtr)rgubGateway, _rgubGateway, 0, _rgubGateway.Length);
                }
                if (rgubMAC != null)
                {
                    Marshal.Copy((IntPtr)rgubMAC, _rgubMAC, 0, _rgubMAC.Length);
                }

                // Reads a null-terminated 8-bit string from the native pointer into a managed
                // string.
                String pHostname = new String(pcHostname);

                // The sender is this instance and the relay is converted back to its managed form;
                // bDHCP and the keep-alive time are passed through unchanged.
                _pResultHandlerGetNetworkInformation(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, _rgubIPAddress, _rgubSubnetMask, _rgubGateway, _rgubMAC, pHostname, bDHCP, udwKeepAliveTime);
            }

            // Keeps this instance reachable until the managed handler has returned.
            GC.KeepAlive(this);
        }

        // set Ethernet-Settings
        public unsafe tKSRErrorCode SetNetworkInformation(byte[] rgubIPAddress, byte[] rgubSubnetMask, byte[] rgubGateway, string pcHostname, byte bDHCP, uint udwKeepAliveTime, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            // The port check comes before the parameter check, so without a port even invalid
            // arrays give KSREC_NotInitialized.
            if (_pPort != null)
            {
                // The addresses are 4 bytes each, as the reply of GetNetworkInformation gives them.
                if (rgubIPAddress == null || rgubIPAddress.Length != 4 || rgubSubnetMask == null || rgubSubnetMask.Length != 4 || rgubGateway == null || rgubGateway.Length != 4 || pcHostname == null)
                {
                    // Returns before any native allocation, so there is nothing to free on this
                    // path.
                    return tKSRErrorCode.KSREC_WrongParameters;
                }

                global::tRelay* pstNativeRelay = ManagedRelayToNativeRelay(pstRelay);
                // The hostname is copied into an unmanaged ANSI buffer and freed after the native
                // call.
                IntPtr pcNativeHostname = Marshal.StringToHGlobalAnsi(pcHostname);

                // Pins the three arrays only for the duration of the native call; the native side
                // gets their addresses, not copies.
                fixed (byte* pubIPAddress = rgubIPAddress, pubSubnetMask = rgubSubnetMask, pubGateway = rgubGateway)
                {
                    // As with the query, zero only means the request was issued; the outcome
                    // arrives through ResultHandlerSetNetworkInformationNative.
                    if (RTLS.setNetworkInformation(_pPort, pubIPAddress, pubSubnetMask, pubGateway, (sbyte*)pcNativeHostname, bDHCP, udwKeepAliveTime, pstNativeRelay) != 0)
                    {
                        enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError;
                    }
                    else
                    {
                        enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
                    }
                }

                // Both unmanaged buffers are released whatever the native call returned.
                Marshal.FreeHGlobal(pcNativeHostname);
                RTLS.free(pstNativeRelay);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);

            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Stores the handler that ResultHandlerSetNetworkInformationNative forwards to; null stops
        /// forwarding.
        /// </summary>
        public void SetResultHandlerSetNetworkInformation(tDelegateResultHandlerSetNetworkInformation pResultHandlerSetNetworkInformation)
        {
            _pResultHandlerSetNetworkInformation = pResultHandlerSetNetworkInformation;
        }

        /// <summary>
        /// A set reply carries only the result flag and the relay, so nothing needs copying.
        /// </summary>
        unsafe private void ResultHandlerSetNetworkInformationNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerSetNetworkInformation != null)
            {
                _pResultHandlerSetNetworkInformation(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            }

            GC.KeepAlive(this);
        }


        // query SNTP-Server

        public unsafe tKSRErrorCode GetSNTPServer([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            // Same request shape as GetNetworkInformation, with only the relay as argument.
            if (_pPort != null)
            {
                global::tRelay* pstNativeRelay = ManagedRelayToNativeRelay(pstRelay);

                // The SNTP address itself arrives later in ResultHandlerGetSNTPServerNative.
                if (RTLS.getSNTPServer(_pPort, pstNativeRelay) != 0)
                {
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError;
                }
                else
                {
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
                }

                RTLS.free(pstNativeRelay);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);

            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the handler called for "GetSNTPServer" replies; null stops forwarding.
        /// </summary>
        public void SetResultHandlerGetSNTPServer(tDelegateResultHandlerGetSNTPServer pResultHandlerGetSNTPServer)
        {
            _pResultHandlerGetSNTPServer = pResultHandlerGetSNTPServer;
        }

        /// <summary>
        /// Called by the port for replies registered as "GetSNTPServer".
        /// </summary>
        unsafe private void ResultHandlerGetSNTPServerNative(global::tKSRResultFlag enSYRATOResultFlag, Byte* rgubSNTPServer, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerGetSNTPServer != null)
            {
                // Always 4 bytes; a null native pointer leaves the array all zero instead of
                // failing.
                Byte[] _rgubSNTPServer = new Byte[4];

                if (rgubSNTPServer != null)
                {
                    Marshal.Copy((IntPtr)rgubSNTPServer, _rgubSNTPServer, 0, 4);
                }

                // Forwards the copied bytes, so the handler may keep the array after returning.
                _pResultHandlerGetSNTPServer(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, _rgubSNTPServer);
            }

            GC.KeepAlive(this);
        }


        // set SNTP-Server
        public unsafe tKSRErrorCode SetSNTPServer(byte[] rgubSNTPServer, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            // The port check comes first, as in SetNetworkInformation.
            if (_pPort != null)
            {
                // An IPv4 address of 4 bytes, as GetSNTPServer reports it.
                if (rgubSNTPServer == null || rgubSNTPServer.Length != 4)
                {
                    // Returns before the relay is converted, so nothing is allocated on this path.
                    return tKSRErrorCode.KSREC_WrongParameters;
                }

                global::tRelay* pstNativeRelay = ManagedRelayToNativeRelay(pstRelay);

                // Pins the 4-byte array while the native call reads it.
                fixed (byte* pubSNTPServer = rgubSNTPServer)
                {
                    if (RTLS.setSNTPServer(_pPort, pubSNTPServer, pstNativeRelay) != 0)
                    {
                        enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError;
                    }
                    else
                    {
                        enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
                    }
                }

                // The native relay copy is released after the call in both outcomes.
                RTLS.free(pstNativeRelay);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);

            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Stores the handler called for "SetSNTPServer" replies; null stops forwarding.
        /// </summary>
        public void SetResultHandlerSetSNTPServer(tDelegateResultHandlerSetSNTPServer pResultHandlerSetSNTPServer)
        {
            _pResultHandlerSetSNTPServer = pResultHandlerSetSNTPServer;
        }

        /// <summary>
        /// Forwards only the result flag and the converted relay.
        /// </summary>
        unsafe private void ResultHandlerSetSNTPServerNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerSetSNTPServer != null)
            {
                _pResultHandlerSetSNTPServer(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            }

            GC.KeepAlive(this);
        }




        // query Systemtime

        public unsafe tKSRErrorCode GetTime([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            // Same request shape as the other queries, with only the relay as argument.
            if (_pPort != null)
            {
                global::tRelay* pstNativeRelay = ManagedRelayToNativeRelay(pstRelay);

                // The time value arrives later in ResultHandlerGetTimeNative, not in this return
                // code.
                if (RTLS.getTime(_pPort, pstNativeRelay) != 0)
                {
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError;
                }
                else
                {
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
                }

                RTLS.free(pstNativeRelay);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);

            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Stores the handler called for "GetTime" replies; null stops forwarding.
        /// </summary>
        public void SetResultHandlerGetTime(tDelegateResultHandlerGetTime pResultHandlerGetTime)
        {
            _pResultHandlerGetTime = pResultHandlerGetTime;
        }

        /// <summary>
        /// Called by the port for replies registered as "GetTime"; udwTime is a plain 32-bit value,
        /// passed on without conversion or checking.
        /// </summary>
        unsafe private void ResultHandlerGetTimeNative(global::tKSRResultFlag enSYRATOResultFlag, uint udwTime, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerGetTime != null)
            {
                // No native memory is involved apart from the relay, so the value goes to the
                // managed handler as is.
                _pResultHandlerGetTime(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, udwTime);
            }

            GC.KeepAlive(this);
        }
        #endregion
    }
}

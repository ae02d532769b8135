/*
 * Wraps one shared RTLSLibDotNet instance behind static members: a static constructor creates it
 * and registers a result handler for each device command, and the public methods either forward
 * event handlers or run library calls off the calling thread. The firmware-update tasks follow a
 * request-then-wait pattern: they clear a per-command SemaphoreSlim, send the command, and, if the
 * library accepts it, wait up to _timeout for that semaphore before reading the matching static
 * result field. Each task returns a ResultClass that keeps the library error code, a timeout flag
 * and the received result apart.
 */
using RTLSLib;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using TDOALib;
using TOFLib;

namespace RTLSStart.Globals
{
    static partial class RTLSFunctions
    {
        /// <summary>
        /// Runs once, before the first access to any static member of RTLSFunctions, so _rtls
        /// exists and every handler below is registered before any command can be sent through it.
        /// If it throws, C# marks the type as failed and every later access raises
        /// TypeInitializationException.
        /// </summary>
        static RTLSFunctions()
        {
            _rtls = new RTLSLibDotNet();

            // Each registration ties one library reply to one handler method, so a new command
            // added to this wrapper needs its handler registered in this list as well.
            _rtls.SetResultHandlerGetNetworkInformation(ResultHandlerGetNetworkInformation);
            _rtls.SetResultHandlerSetNetworkInformation(ResultHandlerSetNetworkInformation);
            _rtls.SetResultHandlerGetSNTPServer(ResultHandlerGetSNTPServer);
            _rtls.SetResultHandlerSetSNTPServer(ResultHandlerSetSNTPServer);
            _rtls.SetResultHandlerGetTime(ResultHandlerGetTime);
            _rtls.SetResultHandlerSetTime(ResultHandlerSetTime);
            _rtls.SetResultHandlerGetRangingRoleDW1000A(ResultHandlerGetRangingRoleDW1000A);
            _rtls.SetResultHandlerSetRangingRoleDW1000A(ResultHandlerSetRangingRoleDW1000A);
            _rtls.SetResultHandlerGetRangingRoleDW1000B(ResultHandlerGetRangingRoleDW1000B);
            _rtls.SetResultHandlerSetRangingRoleDW1000B(ResultHandlerSetRangingRoleDW1000B);
            _rtls.SetResultHandlerSetRangingEventDW1000A(ResultHandlerSetRangingEventDW1000A);
            _rtls.SetResultHandlerSetRangingEventDW1000B(ResultHandlerSetRangingEventDW1000B);
            _rtls.SetResultHandlerReboot(ResultHandlerReboot);
            _rtls.SetResultHandlerGetResponderNumberDW1000A(ResultHandlerGetResponderNumberDW1000A);
            _rtls.SetResultHandlerSetResponderNumberDW1000A(ResultHandlerSetResponderNumberDW1000A);
            _rtls.SetResultHandlerGetResponderNumberDW1000B(ResultHandlerGetResponderNumberDW1000B);
            _rtls.SetResultHandlerSetResponderNumberDW1000B(ResultHandlerSetResponderNumberDW1000B);
            _rtls.SetResultHandlerGetDW1000AMAC(ResultHandlerGetDW1000AMAC);
            _rtls.SetResultHandlerGetDW1000BMAC(ResultHandlerGetDW1000BMAC);
            _rtls.SetResultHandlerGetAT86MAC(ResultHandlerGetAT86MAC);
            _rtls.SetResultHandlerGetInfo(ResultHandlerGetInfo);
            _rtls.SetResultHandlerSetFactoryDefault(ResultHandlerSetFactoryDefault);
            _rtls.SetResultHandlerGetDW1000Configuration(ResultHandlerGetDW1000Configuration);
            _rtls.SetResultHandlerGetRangeConfigurationDW1000A(ResultHandlerGetRangeConfigurationDW1000A);
            _rtls.SetResultHandlerGetRangeConfigurationDW1000B(ResultHandlerGetRangeConfigurationDW1000B);
            _rtls.SetResultHandlerGetColor(ResultHandlerGetColor);
            _rtls.SetResultHandlerGetPattern(ResultHandlerGetPattern);
            _rtls.SetResultHandlerSetDW1000Configuration(ResultHandlerSetDW1000Configuration);
            _rtls.SetResultHandlerSetRangeConfigurationDW1000A(ResultHandlerSetRangeConfigurationDW1000A);
            _rtls.SetResultHandlerSetRangeConfigurationDW1000B(ResultHandlerSetRangeConfigurationDW1000B);
            _rtls.SetResultHandlerSetColor(ResultHandlerSetColor);
            _rtls.SetResultHandlerSetPattern(ResultHandlerSetPattern);
            _rtls.SetResultHandlerGetLEDOutputFunction(ResultHandlerGetLEDOutputFunction);
            _rtls.SetResultHandlerSetLEDOutputFunction(ResultHandlerSetLEDOutputFunction);
            _rtls.SetResultHandlerGetBackboneConfiguration(ResultHandlerGetBackboneConfiguration);
            _rtls.SetResultHandlerSetBackboneConfiguration(ResultHandlerSetBackboneConfiguration);
            _rtls.SetResultHandlerGetBackboneNodeTable(ResultHandlerGetBackboneNodeTable);
            _rtls.SetResultHandlerSetBackboneNodeTable(ResultHandlerSetBackboneNodeTable);
            _rtls.SetResultHandlerGetBackboneNodeStates(ResultHandlerGetBackboneNodeStates);
            _rtls.SetResultHandlerGetBackboneTxPower(ResultHandlerGetBackboneTxPower);
            _rtls.SetResultHandlerSetBackboneTxPower(ResultHandlerSetBackboneTxPower);
            _rtls.SetResultHandlerGetTemperature(ResultHandlerGetTemperature);
            _rtls.SetResultHandlerFirmwareUpdatePrepare(ResultHandlerFirmwareUpdatePrepare);
            _rtls.SetResultHandlerFirmwareUpdateTransmitData(ResultHandlerFirmwareUpdateTransmitData);
            _rtls.SetResultHandlerFirmwareUpdateFlash(ResultHandlerFirmwareUpdateFlash);
            // Unlike the single-handler registrations around it, this one takes two handlers, a
            // Sync and an ASync variant.
            _rtls.SetResultHandlerOpenTransponderDataChannel(ResultHandlerOpenTransponderDataChannelSync, ResultHandlerOpenTransponderDataChannelASync);
            _rtls.SetResultHandlerGetTransponderConfiguration(ResultHandlerGetTransponderConfiguration);
            _rtls.SetResultHandlerSetTransponderConfiguration(ResultHandlerSetTransponderConfiguration);
            _rtls.SetResultHandlerGetHardwareID(ResultHandlerGetHardwareID);
            _rtls.SetResultHandlerSetHardwareID(ResultHandlerSetHardwareID);
            _rtls.SetResultHandlerGetVoltage(ResultHandlerGetVoltage);
            _rtls.SetResultHandlerGetLocalisationCounter(ResultHandlerGetLocalisationCounter);
            _rtls.SetResultHandlerSetLocalisationCounter(ResultHandlerSetLocalisationCounter);
            _rtls.SetResultHandlerGetRangingCounter(ResultHandlerGetRangingCounter);
            _rtls.SetResultHandlerSetRangingCounter(ResultHandlerSetRangingCounter);
            _rtls.SetResultHandlerGetAccelerationMaxHold(ResultHandlerGetAccelerationMaxHold);
            _rtls.SetResultHandlerResetAccelerationMaxHold(ResultHandlerResetAccelerationMaxHold);
            _rtls.SetResultHandlerGetVoltageLevel(ResultHandlerGetVoltageLevel);
            _rtls.SetResultHandlerSetVoltageLevel(ResultHandlerSetVoltageLevel);
            _rtls.SetResultHandlerGetSerialNumber(ResultHandlerGetSerialNumber);
            _rtls.SetResultHandlerGetTypeNumber(ResultHandlerGetTypeNumber);
            _rtls.SetResultHandlerSetMACEthernet(ResultHandlerSetMACEthernet);
            _rtls.SetResultHandlerSetMACDW1000A(ResultHandlerSetDW1000AMAC);
            _rtls.SetResultHandlerSetMACDW1000B(ResultHandlerSetDW1000BMAC);
            _rtls.SetResultHandlerSetMACAT86(ResultHandlerSetAT86MAC);
            _rtls.SetResultHandlerSetSerialNumber(ResultHandlerSetSerialNumber);
            _rtls.SetResultHandlerSetTypeNumber(ResultHandlerSetTypeNumber);
            _rtls.SetResultHandlerDW1000SetCalibrationFrequency(ResultHandlerDW1000SetCalibrationFrequency);
            _rtls.SetResultHandlerDW1000SetCalibrationTxPower(ResultHandlerDW1000SetCalibrationTxPower);
            _rtls.SetResultHandlerDW1000ReadRegister(ResultHandlerDW1000ReadRegister);
            _rtls.SetResultHandlerDW1000StartContinuousWave(ResultHandlerDW1000StartContinuousWave);
            _rtls.SetResultHandlerDW1000StartContinuousFrame(ResultHandlerDW1000StartContinuousFrame);
            _rtls.SetResultHandlerDW1000StartRx(ResultHandlerDW1000StartRx);
            _rtls.SetResultHandlerDW1000StartTx(ResultHandlerDW1000StartTx);
            _rtls.SetResultHandlerDW1000GetCalibrationFrequency(ResultHandlerDW1000GetCalibrationFrequency);
            _rtls.SetResultHandlerDW1000GetCalibrationTxPower(ResultHandlerDW1000GetCalibrationTxPower);
            _rtls.SetResultHandlerACCStartAutoTest(ResultHandlerACCStartAutoTest);
            _rtls.SetResultHandlerACCGetSensitivityLevel(ResultHandlerACCGetSensitivityLevel);
            _rtls.SetResultHandlerACCSetSensitivityLevel(ResultHandlerACCSetSensitivityLevel);
            _rtls.SetResultHandlerAT86GetRole(ResultHandlerAT86GetRole);
            _rtls.SetResultHandlerAT86SetRole(ResultHandlerAT86SetRole);
            _rtls.SetResultHandlerAT86GetBeacon(ResultHandlerAT86GetBeacon);
            _rtls.SetResultHandlerAT86StartContinuousFrame(ResultHandlerAT86StartContinuousFrame);
            _rtls.SetResultHandlerRFIDReadMemory(ResultHandlerRFIDReadMemory);
            _rtls.SetResultHandlerNFCReadMemory(ResultHandlerNFCReadMemory);
            _rtls.SetResultHandlerUWBGetPhaseCorrection(ResultHandlerUWBGetPhaseCorrection);
            _rtls.SetResultHandlerUWBSetPhaseCorrection(ResultHandlerUWBSetPhaseCorrection);
        }

        /// <summary>
        /// Forwards the caller's delegate straight to the library instance; event handlers are
        /// supplied by callers at run time, while result handlers are fixed in the static
        /// constructor.
        /// </summary>
        public static void SetEventHandlerPortClosed(RTLSLibDotNet.tDelegateEventHandlerPortClosed eventHandlerPortClosed)
        {
            _rtls.SetEventHandlerPortClosed(eventHandlerPortClosed);
        }

        public static void SetEventHandlerRangingData(RTLSLibDotNet.tDelegateEventHandlerRangingData eventHandlerRangingData)
        {
            _rtls.SetEventHandlerRangingData(eventHandlerRangingData);
        }

        public static void SetEventHandlerSnifferDataUWB(RTLSLibDotNet.tDelegateEventHandlerSnifferDataUWB eventHandlerSnifferDataUWB)
        {
            _rtls.SetEventHandlerSnifferDataUWB(eventHandlerSnifferDataUWB);
        }

        public static void SetEventHandlerSnifferDataBB(RTLSLibDotNet.tDelegateEventHandlerSnifferDataBB eventHandlerSnifferDataBB)
        {
            _rtls.SetEventHandlerSnifferDataBB(eventHandlerSnifferDataBB);
        }

        /// <summary>
        /// Runs the blocking library disconnect on a thread-pool thread and returns its error code
        /// unchanged; there is no semaphore wait, because the return value is the whole result.
        /// </summary>
        public static async Task<tKSRErrorCode> DisconnectNode()
        {
            return await Task.Run(() => { return _rtls.DisconnectNode(); });
        }

        /// <summary>
        /// Sends firmware-update preparation data and waits for the reply. There are three
        /// outcomes: a code other than NoError returns at once with Result unset and Timeout false;
        /// NoError plus a release within _timeout copies _structFirmwareUpdatePrepare into Result;
        /// NoError with no release sets Timeout and leaves Result unset. relay defaults to null and
        /// is passed to the library as given.
        /// </summary>
        public static async Task<ResultClass<StructFirmwareUpdatePrepare>> FirmwareUpdatePrepareTask(byte[] data, tRelay relay = null)
        {
            // Cleared before the command is sent, not after, so a reply that arrives while the
            // library call is still running cannot be wiped out before the wait below.
            ClearSemaphore(_semaphoreSlimFirmwareUpdatePrepare);

            ResultClass<StructFirmwareUpdatePrepare> result;

            // The synchronous library call runs on a thread-pool thread so the caller can await
            // it; its return code is checked before any wait begins.
            tKSRErrorCode kSRErrorCode = await Task.Run(() => { return _rtls.FirmwareUpdatePrepare(data, relay); });

            result = new ResultClass<StructFirmwareUpdatePrepare>
            {
                KSRErrorCode = kSRErrorCode
            };

            // Waiting only makes sense for an accepted command; on any other code both the wait
            // and its _timeout delay are skipped.
            if(result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // WaitAsync returns true as soon as the semaphore is released and false once
                // _timeout passes without a release. For example, with a one-second _timeout and a
                // release after 200 ms, this returns true at 200 ms; with no release it returns
                // false after one second.
                if(await _semaphoreSlimFirmwareUpdatePrepare.WaitAsync(_timeout))
                {
                    // The shared field is read only after a successful wait, so Result holds
                    // whatever the field contains at the moment the semaphore was released and
                    // this line runs.
                    result.Result = _structFirmwareUpdatePrepare;
                }
                else
                {
                    // Timeout set while KSRErrorCode is still NoError tells the caller that the
                    // library accepted the command but no release came within _timeout.
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same request-then-wait sequence as FirmwareUpdatePrepareTask, but with its
        /// own semaphore and result field, so a release meant for one command is never taken by the
        /// other. The three outcomes match: error code only, result copied, or timeout flag set.
        /// </summary>
        public static async Task<ResultClass<StructFirmwareUpdateTransmitData>> FirmwareUpdateTransmitDataTask(byte[] data, tRelay relay = null)
        {
            // Cleared before sending for the same reason as in FirmwareUpdatePrepareTask: a
            // release that follows this command must survive until the wait below.
            ClearSemaphore(_semaphoreSlimFirmwareUpdateTransmitData);

            ResultClass<StructFirmwareUpdateTransmitData> result;

            // The data array and relay are handed to the library unchanged; the library call
            // blocks a thread-pool thread, not the caller.
            tKSRErrorCode kSRErrorCode = await Task.Run(() => { return _rtls.FirmwareUpdateTransmitData(data, relay); });

            result = new ResultClass<StructFirmwareUpdateTransmitData>
            {
                KSRErrorCode = kSRErrorCode
            };

            // A rejected transmit returns immediately with its error code and no wait, so callers
            // must check KSRErrorCode before looking at Result.
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // Succeeds only if the semaphore is released within _timeout; otherwise it returns
                // false after the full _timeout has passed.
                if (await _semaphoreSlimFirmwareUpdateTransmitData.WaitAsync(_timeout))
                {
                    // Copies the shared transmit result into this call's ResultClass once the wait
                    // has succeeded.
                    result.Result = _structFirmwareUpdateTransmitData;
                }
                else
                {
                    // Marks the accepted-but-unanswered case; Result keeps its default value here.
                    result.Timeout = true;
                }
            }

            return result;
        }

    }
}

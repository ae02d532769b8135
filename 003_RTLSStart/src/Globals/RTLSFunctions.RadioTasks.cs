/*
 * Wraps radio, accelerometer, RFID/NFC and UWB commands of the RTLS library in awaitable tasks and
 * holds the result handlers that fill in the command replies. Each task method runs the library
 * call on the thread pool and reads back its error code. When the code is KSREC_NoError, the
 * method waits on a per-command SemaphoreSlim that a result handler releases once the device reply
 * has arrived. Each handler writes the reply into a shared static struct before it releases the
 * semaphore, so the waiting task reads filled-in data. The open-transponder-data-channel
 * asynchronous handler differs: it queues every reply instead of releasing a semaphore.
 */
using RTLSLib;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RTLSStart.Globals
{
    internal static partial class RTLSFunctions
    {
        #region Public

        #region DW1000

        /// <summary>
        /// Starts a DW1000 receive and waits for its reply. The wait is _timeout + timeout rather
        /// than _timeout alone, so the receive window requested by the caller is added to the
        /// normal reply allowance. For example, with _timeout at 1000 and timeout at 500, WaitAsync
        /// gets 1500 milliseconds, because the int overload counts milliseconds.
        /// </summary>
        public static async Task<ResultClass<StructDW1000StartRx>> DW1000StartRxTask(tDW1000Number dw1000Number, tChannelMode channelMode, ushort timeout, tRelay relay = null)
        {
            // Runs before the command is sent, so it acts on the semaphore before any handler for
            // this request can release it.
            ClearSemaphore(_semaphoreSlimDW1000StartRx);

            ResultClass<StructDW1000StartRx> result = new ResultClass<StructDW1000StartRx>();

            // Task.Run keeps the library call off the calling thread, such as a WPF UI thread,
            // while the command is issued. Only the immediate send status comes back here; the
            // reply data comes later through the handler.
            result.KSRErrorCode = await Task.Run(() => _rtls.DW1000StartRx(dw1000Number, channelMode, timeout, relay));

            // If the send fails, the wait is skipped. Result stays at its default and Timeout
            // stays false, so callers must check KSRErrorCode first.
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // A true return means the handler released the semaphore, so _structDW1000StartRx
                // already holds the reply fields. A false return means no reply came within the
                // window, and only Timeout is set.
                if (await _semaphoreSlimDW1000StartRx.WaitAsync(_timeout + timeout))
                    result.Result = _structDW1000StartRx;
                else
                    result.Timeout = true;
            }

            // Three outcomes are possible: a send error (KSRErrorCode set), a timeout (Timeout
            // true), or success (Result filled).
            return result;
        }

        /// <summary>
        /// Sends a data frame over a DW1000 and waits only the base _timeout for the reply. It
        /// shares _semaphoreSlimDW1000StartTx and _structDW1000StartTx with DW1000StartTxBlinkTask.
        /// </summary>
        public static async Task<ResultClass<StructDW1000StartTx>> DW1000StartTxTask(tDW1000Number dw1000Number, tChannelMode channelMode, byte[] data, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000StartTx);

            ResultClass<StructDW1000StartTx> result = new ResultClass<StructDW1000StartTx>();

            result.KSRErrorCode = await Task.Run(() => _rtls.DW1000StartTx(dw1000Number, channelMode, data, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // Unlike the receive task, no extra time is added here, because this method has no
                // duration parameter.
                if (await _semaphoreSlimDW1000StartTx.WaitAsync(_timeout))
                    result.Result = _structDW1000StartTx;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Uses the same semaphore and result struct as DW1000StartTxTask, so both transmit
        /// variants produce StructDW1000StartTx. The library call is DW1000StartTxBlink and takes
        /// no payload.
        /// </summary>
        public static async Task<ResultClass<StructDW1000StartTx>> DW1000StartTxBlinkTask(tDW1000Number dw1000Number, tChannelMode channelMode, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000StartTx);

            ResultClass<StructDW1000StartTx> result = new ResultClass<StructDW1000StartTx>();

            result.KSRErrorCode = await Task.Run(() => _rtls.DW1000StartTxBlink(dw1000Number, channelMode, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimDW1000StartTx.WaitAsync(_timeout))
                    result.Result = _structDW1000StartTx;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Requests the calibration frequency of the chosen DW1000. It follows the same send,
        /// check, wait and read pattern, with the base _timeout.
        /// </summary>
        public static async Task<ResultClass<StructDW1000GetCalibrationFrequency>> DW1000GetCalibrationFrequencyTask(tDW1000Number dw1000Number, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000GetCalibrationFrequency);

            ResultClass<StructDW1000GetCalibrationFrequency> result = new ResultClass<StructDW1000GetCalibrationFrequency>();

            result.KSRErrorCode = await Task.Run(() => _rtls.DW1000GetCalibrationFrequency(dw1000Number, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimDW1000GetCalibrationFrequency.WaitAsync(_timeout))
                    result.Result = _structDW1000GetCalibrationFrequency;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Requests the calibration transmit power for a DW1000 and channel mode. Both values are
        /// passed unchanged to the library call.
        /// </summary>
        public static async Task<ResultClass<StructDW1000GetCalibrationTxPower>> DW1000GetCalibrationTxPowerTask(tDW1000Number dw1000Number, tChannelMode channelMode, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000GetCalibrationTxPower);

            ResultClass<StructDW1000GetCalibrationTxPower> result = new ResultClass<StructDW1000GetCalibrationTxPower>();

            result.KSRErrorCode = await Task.Run(() => _rtls.DW1000GetCalibrationTxPower(dw1000Number, channelMode, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimDW1000GetCalibrationTxPower.WaitAsync(_timeout))
                    result.Result = _structDW1000GetCalibrationTxPower;
                else
                    result.Timeout = true;
            }

            return result;
        }

        #endregion

        #region ACC

        /// <summary>
        /// Starts the accelerometer self-test and waits for the reply that reports it. The result
        /// comes from _structACCStartAutoTest once the semaphore is released.
        /// </summary>
        public static async Task<ResultClass<StructACCStartAutoTest>> ACCStartAutoTestTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimACCStartAutoTest);

            ResultClass<StructACCStartAutoTest> result = new ResultClass<StructACCStartAutoTest>();

            result.KSRErrorCode = await Task.Run(() => _rtls.ACCStartAutoTest(relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimACCStartAutoTest.WaitAsync(_timeout))
                    result.Result = _structACCStartAutoTest;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Reads the accelerometer sensitivity level. Only the relay argument is passed, so the
        /// reply struct carries the level back.
        /// </summary>
        public static async Task<ResultClass<StructACCGetSensitivityLevel>> ACCGetSensitivityLevelTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimACCGetSensitivityLevel);

            ResultClass<StructACCGetSensitivityLevel> result = new ResultClass<StructACCGetSensitivityLevel>();

            result.KSRErrorCode = await Task.Run(() => _rtls.ACCGetSensitivityLevel(relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimACCGetSensitivityLevel.WaitAsync(_timeout))
                    result.Result = _structACCGetSensitivityLevel;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Writes a sensitivity level and waits for the reply. The byte is passed unchanged; any
        /// range checking is left to the library or the device.
        /// </summary>
        public static async Task<ResultClass<StructACCSetSensitivityLevel>> ACCSetSensitivityLevelTask(byte sensitivityLevel, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimACCSetSensitivityLevel);

            ResultClass<StructACCSetSensitivityLevel> result = new ResultClass<StructACCSetSensitivityLevel>();

            result.KSRErrorCode = await Task.Run(() => _rtls.ACCSetSensitivityLevel(sensitivityLevel, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimACCSetSensitivityLevel.WaitAsync(_timeout))
                    result.Result = _structACCSetSensitivityLevel;
                else
                    result.Timeout = true;
            }

            return result;
        }

        #endregion

        #region AT86

        /// <summary>
        /// Reads the AT86 role. The returned StructAT86GetRole is the value the handler stored
        /// before it released _semaphoreSlimAT86GetRole.
        /// </summary>
        public static async Task<ResultClass<StructAT86GetRole>> AT86GetRoleTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimAT86GetRole);

            ResultClass<StructAT86GetRole> result = new ResultClass<StructAT86GetRole>();

            result.KSRErrorCode = await Task.Run(() => _rtls.AT86GetRole(relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimAT86GetRole.WaitAsync(_timeout))
                    result.Result = _structAT86GetRole;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Sets the AT86 backbone role and waits for the reply. A timeout here only says that no
        /// reply arrived in time.
        /// </summary>
        public static async Task<ResultClass<StructAT86SetRole>> AT86SetRoleTask(tBackboneRole backboneRole, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimAT86SetRole);

            ResultClass<StructAT86SetRole> result = new ResultClass<StructAT86SetRole>();

            result.KSRErrorCode = await Task.Run(() => _rtls.AT86SetRole(backboneRole, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimAT86SetRole.WaitAsync(_timeout))
                    result.Result = _structAT86SetRole;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Reads the AT86 beacon data with the standard _timeout wait.
        /// </summary>
        public static async Task<ResultClass<StructAT86GetBeacon>> AT86GetBeaconTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimAT86GetBeacon);

            ResultClass<StructAT86GetBeacon> result = new ResultClass<StructAT86GetBeacon>();

            result.KSRErrorCode = await Task.Run(() => _rtls.AT86GetBeacon(relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimAT86GetBeacon.WaitAsync(_timeout))
                    result.Result = _structAT86GetBeacon;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Starts a continuous AT86 frame for the given duration. Unlike DW1000StartRxTask, the
        /// wait does not add the duration, so the reply must arrive within _timeout.
        /// </summary>
        public static async Task<ResultClass<StructAT86StartContinuousFrame>> AT86StartContinuousFrameTask(ushort duration, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimAT86StartContinuousFrame);

            ResultClass<StructAT86StartContinuousFrame> result = new ResultClass<StructAT86StartContinuousFrame>();

            result.KSRErrorCode = await Task.Run(() => _rtls.AT86StartContinuousFrame(duration, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimAT86StartContinuousFrame.WaitAsync(_timeout))
                    result.Result = _structAT86StartContinuousFrame;
                else
                    result.Timeout = true;
            }

            return result;
        }

        #endregion

        #region RFID/NFC

        /// <summary>
        /// Reads an RFID memory range. Bank, address and length are passed unchanged, and the data
        /// arrives in _structRFIDReadMemory.
        /// </summary>
        public static async Task<ResultClass<StructRFIDReadMemory>> RFIDReadMemoryTask(byte memoryBank, ushort memoryAddress, ushort memoryLength, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimRFIDReadMemory);

            ResultClass<StructRFIDReadMemory> result = new ResultClass<StructRFIDReadMemory>();

            result.KSRErrorCode = await Task.Run(() => _rtls.RFIDReadMemory(memoryBank, memoryAddress, memoryLength, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimRFIDReadMemory.WaitAsync(_timeout))
                    result.Result = _structRFIDReadMemory;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Reads NFC memory blocks starting at blockAddress for blockLength blocks, and waits for
        /// the reply struct.
        /// </summary>
        public static async Task<ResultClass<StructNFCReadMemory>> NFCReadMemoryTask(ushort blockAddress, ushort blockLength, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimNFCReadMemory);

            ResultClass<StructNFCReadMemory> result = new ResultClass<StructNFCReadMemory>();

            result.KSRErrorCode = await Task.Run(() => _rtls.NFCReadMemory(blockAddress, blockLength, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimNFCReadMemory.WaitAsync(_timeout))
                    result.Result = _structNFCReadMemory;
                else
                    result.Timeout = true;
            }

            return result;
        }

        #endregion

        #region UWB

        /// <summary>
        /// Reads the UWB phase correction value.
        /// </summary>
        public static async Task<ResultClass<StructUWBGetPhaseCorrection>> UWBGetPhaseCorrectionTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimUWBGetPhaseCorrection);

            ResultClass<StructUWBGetPhaseCorrection> result = new ResultClass<StructUWBGetPhaseCorrection>();

            result.KSRErrorCode = await Task.Run(() => _rtls.UWBGetPhaseCorrection(relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimUWBGetPhaseCorrection.WaitAsync(_timeout))
                    result.Result = _structUWBGetPhaseCorrection;
                else
                    result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Writes a signed phase correction, so negative values are passed through as they are, and
        /// waits for the reply.
        /// </summary>
        public static async Task<ResultClass<StructUWBSetPhaseCorrection>> UWBSetPhaseCorrectionTask(sbyte phaseCorrection, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimUWBSetPhaseCorrection);

            ResultClass<StructUWBSetPhaseCorrection> result = new ResultClass<StructUWBSetPhaseCorrection>();

            result.KSRErrorCode = await Task.Run(() => _rtls.UWBSetPhaseCorrection(phaseCorrection, relay));

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimUWBSetPhaseCorrection.WaitAsync(_timeout))
                    result.Result = _structUWBSetPhaseCorrection;
                else
                    result.Timeout = true;
            }

            return result;
        }

        #endregion

        #endregion

        #region Private

        #region rtls.ResultHandler

        /// <summary>
        /// Stores the firmware-update-prepare reply: the result flag, the maximum data size, and
        /// the offset and length values from the device. All fields are set before the release.
        /// </summary>
        private static void ResultHandlerFirmwareUpdatePrepare(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, uint maxDataSize, uint offset, uint length)
        {
            _structFirmwareUpdatePrepare.Relay = relay;
            _structFirmwareUpdatePrepare.KSRResultFlag = ksrResultFlag;
            _structFirmwareUpdatePrepare.MaxDataSize = maxDataSize;
            _structFirmwareUpdatePrepare.Offset = offset;
            _structFirmwareUpdatePrepare.Length = length;

            // Release wakes the task that waits on this semaphore. Because it comes after the
            // writes, the waiter never reads a half-filled struct.
            _semaphoreSlimFirmwareUpdatePrepare.Release();
        }

        /// <summary>
        /// Stores only the relay and result flag for a firmware data transfer reply, then signals
        /// the waiting task.
        /// </summary>
        private static void ResultHandlerFirmwareUpdateTransmitData(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structFirmwareUpdateTransmitData.Relay = relay;
            _structFirmwareUpdateTransmitData.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimFirmwareUpdateTransmitData.Release();
        }

        /// <summary>
        /// Same pattern for the flash step: the flag first, then the release.
        /// </summary>
        private static void ResultHandlerFirmwareUpdateFlash(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structFirmwareUpdateFlash.Relay = relay;
            _structFirmwareUpdateFlash.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimFirmwareUpdateFlash.Release();
        }

        /// <summary>
        /// Records which DW1000 the synchronous data channel reply refers to, alongside the relay
        /// and flag, before it signals the waiting task.
        /// </summary>
        private static void ResultHandlerOpenTransponderDataChannelSync(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number)
        {
            _structOpenTransponderDataChannelSync.Relay = relay;
            _structOpenTransponderDataChannelSync.KSRResultFlag = ksrResultFlag;
            _structOpenTransponderDataChannelSync.DW1000Number = dw1000Number;

            _semaphoreSlimOpenTransponderDataChannelSync.Release();
        }

        /// <summary>
        /// Creates a new object for each reply instead of overwriting a shared struct. Several
        /// asynchronous channel replies therefore build up side by side, each with its own
        /// transponder.
        /// </summary>
        private static void ResultHandlerOpenTransponderDataChannelASync(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tRelay transponder)
        {
            StructOpenTransponderDataChannelASync result = new StructOpenTransponderDataChannelASync()
            {
                Relay = relay,
                KSRResultFlag = ksrResultFlag,
                Transponder = transponder
            };

            // No semaphore is released here, so consumers must read these results from
            // ResultsOpenTransponderDataChannelASync rather than wait on a signal.
            ResultsOpenTransponderDataChannelASync.Enqueue(result);
        }

        /// <summary>
        /// Copies the network settings from the reply into _structGetNetworkInformation. The byte
        /// arrays are stored as references, not copied here.
        /// </summary>
        private static void ResultHandlerGetNetworkInformation(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] ipAddress, byte[] subnetMask, byte[] gateway, byte[] macAddress, string hostname, byte dhcp, uint keepAliveTime)
        {
            _structGetNetworkInformation.Relay = relay;
            _structGetNetworkInformation.KSRResultFlag = ksrResultFlag;
            _structGetNetworkInformation.IPAddress = ipAddress;
            _structGetNetworkInformation.SubnetMask = subnetMask;
            _structGetNetworkInformation.Gateway = gateway;
            _structGetNetworkInformation.MACAddress = macAddress;
            _structGetNetworkInformation.Hostname = hostname;
            // Any nonzero byte counts as DHCP enabled. For example, 1 or 255 give true and 0 gives
            // false.
            _structGetNetworkInformation.DHCP = dhcp > 0;
            _structGetNetworkInformation.KeepAliveTime = keepAliveTime;

            // Signals only after every field, including KeepAliveTime, has been written.
            _semaphoreSlimGetNetworkInformation.Release();
        }

        /// <summary>
        /// The set reply carries no data beyond the relay and flag, so only those two fields
        /// change.
        /// </summary>
        private static void ResultHandlerSetNetworkInformation(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetNetworkInformation.Relay = relay;
            _structSetNetworkInformation.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetNetworkInformation.Release();
        }

        /// <summary>
        /// Stores the SNTP server as the byte array received, then signals.
        /// </summary>
        private static void ResultHandlerGetSNTPServer(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, byte[] sntpServer)
        {
            _structGetSNTPServer.Relay = relay;
            _structGetSNTPServer.KSRResultFlag = ksrResultFlag;
            _structGetSNTPServer.SNTPServer = sntpServer;

            _semaphoreSlimGetSNTPServer.Release();
        }

        private static void ResultHandlerSetSNTPServer(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetSNTPServer.Relay = relay;
            _structSetSNTPServer.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetSNTPServer.Release();
        }

        /// <summary>
        /// Stores the device time value unchanged, with no unit conversion, before it releases the
        /// waiter.
        /// </summary>
        private static void ResultHandlerGetTime(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, uint time)
        {
            _structGetTime.Relay = relay;
            _structGetTime.KSRResultFlag = ksrResultFlag;
            _structGetTime.Time = time;

            _semaphoreSlimGetTime.Release();
        }

        /// <summary>
        /// Acknowledgement for the time-set command: the relay and flag, then the release.
        /// </summary>
        private static void ResultHandlerSetTime(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetTime.Relay = relay;
            _structSetTime.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetTime.Release();
        }

        /// <summary>
        /// The DW1000A and DW1000B ranging handlers keep separate structs and semaphores. Replies
        /// for the two chips never share state, so waits on A and B do not signal each other.
        /// </summary>
        private static void ResultHandlerGetRangingRoleDW1000A(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tRangingRole rangingRole)
        {
            _structGetRangingRoleDW1000A.Relay = relay;
            _structGetRangingRoleDW1000A.KSRResultFlag = ksrResultFlag;
            _structGetRangingRoleDW1000A.RangingRole = rangingRole;

            _semaphoreSlimGetRangingRoleDW1000A.Release();
        }

        private static void ResultHandlerSetRangingRoleDW1000A(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetRangingRoleDW1000A.Relay = relay;
            _structSetRangingRoleDW1000A.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetRangingRoleDW1000A.Release();
        }

        /// <summary>
        /// Mirrors the DW1000A get handler but writes the B struct and releases the B semaphore.
        /// </summary>
        private static void ResultHandlerGetRangingRoleDW1000B(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, tRangingRole rangingRole)
        {
            _structGetRangingRoleDW1000B.Relay = relay;
            _structGetRangingRoleDW1000B.KSRResultFlag = ksrResultFlag;
            _structGetRangingRoleDW1000B.RangingRole = rangingRole;

            _semaphoreSlimGetRangingRoleDW1000B.Release();
        }

        private static void ResultHandlerSetRangingRoleDW1000B(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetRangingRoleDW1000B.Relay = relay;
            _structSetRangingRoleDW1000B.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetRangingRoleDW1000B.Release();
        }

        /// <summary>
        /// Event-set acknowledgements for DW1000A and DW1000B follow the same flag-then-release
        /// order, each on its own semaphore.
        /// </summary>
        private static void ResultHandlerSetRangingEventDW1000A(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetRangingEventDW1000A.Relay = relay;
            _structSetRangingEventDW1000A.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetRangingEventDW1000A.Release();
        }

        private static void ResultHandlerSetRangingEventDW1000B(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetRangingEventDW1000B.Relay = relay;
            _structSetRangingEventDW1000B.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetRangingEventDW1000B.Release();
        }

        /// <summary>
        /// Records the reboot reply and signals the waiting task.
        /// </summary>
        private static void ResultHandlerReboot(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structReboot.Relay = relay;
            _structReboot.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimReboot.Release();
        }

        /// <summary>
        /// Stores the DW1000A responder number from the reply before it signals.
        /// </summary>
        private static void ResultHandlerGetResponderNumberDW1000A(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag, uint responderNumber)
        {
            _structGetResponderNumberDW1000A.Relay = relay;
            _structGetResponderNumberDW1000A.KSRResultFlag = ksrResultFlag;
            _structGetResponderNumberDW1000A.ResponderNumber = responderNumber;

            _semaphoreSlimGetResponderNumberDW1000A.Release();
        }

        /// <summary>
        /// Acknowledges the responder number set for DW1000A. As in every handler here, the struct
        /// fields are written before Release.
        /// </summary>
        private static void ResultHandlerSetResponderNumberDW1000A(RTLSLibDotNet rtls, tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            _structSetResponderNumberDW1000A.Relay = relay;
            _structSetResponderNumberDW1000A.KSRResultFlag = ksrResultFlag;

            _semaphoreSlimSetResponderNumberDW1000A.Release();
        }

        #endregion

        #endregion
    }
}

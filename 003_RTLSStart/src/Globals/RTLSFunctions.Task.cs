/*
 * Wraps blocking calls on the shared _rtls object in awaitable methods that also wait for a
 * matching signal and collect the data stored for it. Every method follows the same sequence: pass
 * its own static SemaphoreSlim to ClearSemaphore, run the library call on the thread pool through
 * Task.Run, and, only if that call returns KSREC_NoError, wait up to _timeout for the semaphore
 * before copying the matching static struct field into a ResultClass. The semaphores, struct
 * fields, _rtls and _timeout are declared in other parts of this partial class, so each method
 * depends on code elsewhere releasing its semaphore. The returned ResultClass separates three
 * outcomes: an error code, a Timeout flag, or a filled Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RTLSLib;

namespace RTLSStart.Globals
{
    internal static partial class RTLSFunctions
    {
        /// <summary>
        /// Requests the DW1000 configuration for the given channel mode and returns the stored
        /// reply. If the library call returns any code other than KSREC_NoError, that code is
        /// returned with no wait at all, and Result and Timeout stay as the object initializer left
        /// them.
        /// </summary>
        public static async Task<ResultClass<StructGetDW1000Configuration>> GetDW1000ConfigurationTask(tChannelMode channelMode, tRelay relay = null)
        {
            // ClearSemaphore receives the semaphore before the request is sent. Whatever it does
            // to the semaphore's count therefore finishes before any release tied to this request
            // can arrive.
            ClearSemaphore(_semaphoreSlimGetDW1000Configuration);
            // Task.Run keeps the blocking library call off the caller's thread, and only the error
            // code it returns is kept. An exception thrown inside the call is rethrown by the
            // await. relay is passed through unchanged, so the default null reaches the library as
            // null.
            var result = new ResultClass<StructGetDW1000Configuration> { KSRErrorCode = await Task.Run(() => _rtls.GetDW1000Configuration(channelMode, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // WaitAsync returns false when _timeout elapses without a release, and that case
                // is reported through Timeout rather than as an exception. The shared field is
                // read only after a successful wait, so the value returned is whatever the field
                // holds at that moment. Two overlapping calls of this method share one semaphore
                // and one field.
                if (await _semaphoreSlimGetDW1000Configuration.WaitAsync(_timeout))
                    result.Result = _structGetDW1000Configuration;
                else
                    result.Timeout = true;
            }
            // Worked cases: an error code other than KSREC_NoError gives that code with Result
            // unset. NoError plus a release within _timeout gives Result set to the field. NoError
            // with no release gives Timeout true and Result unset.
            return result;
        }

        /// <summary>
        /// The A and B range methods return the same struct type, but each uses its own semaphore
        /// and its own stored field. A release meant for one therefore cannot satisfy a wait on the
        /// other.
        /// </summary>
        public static async Task<ResultClass<StructGetRangeConfiguration>> GetRangeConfigurationDW1000ATask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetRangeConfigurationDW1000A);
            var result = new ResultClass<StructGetRangeConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.GetRangeConfigurationDW1000A(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetRangeConfigurationDW1000A.WaitAsync(_timeout))
                    result.Result = _structGetRangeConfigurationDW1000A;
                else
                    result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Mirror of the A variant. It calls GetRangeConfigurationDW1000B and pairs
        /// _semaphoreSlimGetRangeConfigurationDW1000B with _structGetRangeConfigurationDW1000B.
        /// </summary>
        public static async Task<ResultClass<StructGetRangeConfiguration>> GetRangeConfigurationDW1000BTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetRangeConfigurationDW1000B);
            var result = new ResultClass<StructGetRangeConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.GetRangeConfigurationDW1000B(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetRangeConfigurationDW1000B.WaitAsync(_timeout))
                    result.Result = _structGetRangeConfigurationDW1000B;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// colorIndex is forwarded as is, with no range check here. Any rejection of the index can
        /// only come back through the returned error code.
        /// </summary>
        public static async Task<ResultClass<StructGetColor>> GetColorTask(byte colorIndex, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetColor);
            var result = new ResultClass<StructGetColor> { KSRErrorCode = await Task.Run(() => _rtls.GetColor(colorIndex, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetColor.WaitAsync(_timeout))
                    result.Result = _structGetColor;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same flow as GetColorTask. patternIndex is forwarded unchecked, and the reply is read
        /// from _structGetPattern.
        /// </summary>
        public static async Task<ResultClass<StructGetPattern>> GetPatternTask(byte patternIndex, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetPattern);
            var result = new ResultClass<StructGetPattern> { KSRErrorCode = await Task.Run(() => _rtls.GetPattern(patternIndex, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetPattern.WaitAsync(_timeout))
                    result.Result = _structGetPattern;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// All eleven radio parameters reach the library unchanged and in their declared order,
        /// followed by relay. The result comes from _structSetDW1000Configuration, a field kept
        /// separate from the one GetDW1000ConfigurationTask reads.
        /// </summary>
        public static async Task<ResultClass<StructSetDW1000Configuration>> SetDW1000ConfigurationTask(tChannelMode channelMode, byte channelNumber, byte pulseRepetitionFrequency, byte txPreambleLength, byte preambleAcquisitionChunkSize, byte txPreambleCode, byte rxPreambleCode, byte sfd, byte dataRate, byte phrMode, ushort sfdTimeout, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetDW1000Configuration);
            // The lambda captures the parameters, so the library sees exactly the values passed
            // in. Nothing here validates them against each other, such as matching tx and rx
            // preamble codes.
            var result = new ResultClass<StructSetDW1000Configuration> { KSRErrorCode = await Task.Run(() => _rtls.SetDW1000Configuration(channelMode, channelNumber, pulseRepetitionFrequency, txPreambleLength, preambleAcquisitionChunkSize, txPreambleCode, rxPreambleCode, sfd, dataRate, phrMode, sfdTimeout, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetDW1000Configuration.WaitAsync(_timeout))
                    result.Result = _structSetDW1000Configuration;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// The thirteen range parameters are forwarded unchanged and in order, with relay last. The
        /// widths differ between them: delays are uint, timeouts and antennaDelay are ushort, and
        /// counts are byte.
        /// </summary>
        public static async Task<ResultClass<StructSetRangeConfiguration>> SetRangeConfigurationDW1000ATask(tChannelMode channelMode, ushort discoveryTimeout, uint rangeInitToPollDelay, uint finalToPollDelay, byte rangeRepetitions, byte blinkRepetitions, uint pollTxToRxDelay, uint blinkTxToRxDelay, uint responseRxToTxDelay, ushort antennaDelay, byte activityCode, ushort activityParameter, byte anchorCount, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangeConfigurationDW1000A);
            var result = new ResultClass<StructSetRangeConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.SetRangeConfigurationDW1000A(channelMode, discoveryTimeout, rangeInitToPollDelay, finalToPollDelay, rangeRepetitions, blinkRepetitions, pollTxToRxDelay, blinkTxToRxDelay, responseRxToTxDelay, antennaDelay, activityCode, activityParameter, anchorCount, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangeConfigurationDW1000A.WaitAsync(_timeout))
                    result.Result = _structSetRangeConfigurationDW1000A;
                else
                    result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Identical to the A variant except for the library method, semaphore and field it uses. A
        /// caller setting both sides must call each method separately and check each result.
        /// </summary>
        public static async Task<ResultClass<StructSetRangeConfiguration>> SetRangeConfigurationDW1000BTask(tChannelMode channelMode, ushort discoveryTimeout, uint rangeInitToPollDelay, uint finalToPollDelay, byte rangeRepetitions, byte blinkRepetitions, uint pollTxToRxDelay, uint blinkTxToRxDelay, uint responseRxToTxDelay, ushort antennaDelay, byte activityCode, ushort activityParameter, byte anchorCount, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangeConfigurationDW1000B);
            var result = new ResultClass<StructSetRangeConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.SetRangeConfigurationDW1000B(channelMode, discoveryTimeout, rangeInitToPollDelay, finalToPollDelay, rangeRepetitions, blinkRepetitions, pollTxToRxDelay, blinkTxToRxDelay, responseRxToTxDelay, antennaDelay, activityCode, activityParameter, anchorCount, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangeConfigurationDW1000B.WaitAsync(_timeout))
                    result.Result = _structSetRangeConfigurationDW1000B;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// The three colour bytes are sent with colorIndex, each limited by its byte type to 0 to
        /// 255. For example, SetColorTask(2, 255, 0, 0) sends index 2 with red 255 and green and
        /// blue 0.
        /// </summary>
        public static async Task<ResultClass<StructSetColor>> SetColorTask(byte colorIndex, byte colorR, byte colorG, byte colorB, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetColor);
            var result = new ResultClass<StructSetColor> { KSRErrorCode = await Task.Run(() => _rtls.SetColor(colorIndex, colorR, colorG, colorB, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetColor.WaitAsync(_timeout))
                    result.Result = _structSetColor;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// The four duration bytes, luminosity and iterations are forwarded unchanged after
        /// patternIndex. Their units and limits are left to the library and device.
        /// </summary>
        public static async Task<ResultClass<StructSetPattern>> SetPatternTask(byte patternIndex, byte riseDuration, byte onHoldDuration, byte fallDuration, byte offDuration, byte luminosity, byte iterations, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetPattern);
            var result = new ResultClass<StructSetPattern> { KSRErrorCode = await Task.Run(() => _rtls.SetPattern(patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetPattern.WaitAsync(_timeout))
                    result.Result = _structSetPattern;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the current LED output function. This takes no selector other than relay.
        /// </summary>
        public static async Task<ResultClass<StructGetLEDOutputFunction>> GetLEDOutputFunctionTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetLEDOutputFunction);
            var result = new ResultClass<StructGetLEDOutputFunction> { KSRErrorCode = await Task.Run(() => _rtls.GetLEDOutputFunction(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetLEDOutputFunction.WaitAsync(_timeout))
                    result.Result = _structGetLEDOutputFunction;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Sets the LED output function together with the colour and pattern indices it refers to.
        /// Those indices are passed unchecked, so whether they match stored colours or patterns is
        /// not checked here.
        /// </summary>
        public static async Task<ResultClass<StructSetLEDOutputFunction>> SetLEDOutputFunctionTask(tLEDOutputFunction ledOutputFunction, byte ledOutputFunctionColorIndex, byte ledOutputFunctionPatternIndex, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetLEDOutputFunction);
            var result = new ResultClass<StructSetLEDOutputFunction> { KSRErrorCode = await Task.Run(() => _rtls.SetLEDOutputFunction(ledOutputFunction, ledOutputFunctionColorIndex, ledOutputFunctionPatternIndex, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetLEDOutputFunction.WaitAsync(_timeout))
                    result.Result = _structSetLEDOutputFunction;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the backbone configuration. The reply struct is separate from the one the set
        /// method below returns.
        /// </summary>
        public static async Task<ResultClass<StructGetBackboneConfiguration>> GetBackboneConfigurationTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetBackboneConfiguration);
            var result = new ResultClass<StructGetBackboneConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.GetBackboneConfiguration(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetBackboneConfiguration.WaitAsync(_timeout))
                    result.Result = _structGetBackboneConfiguration;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// enabled is a bool here but is converted to a byte before it reaches the library.
        /// channelNumber and timeoutToPoll are passed as ushort unchanged.
        /// </summary>
        public static async Task<ResultClass<StructSetBackboneConfiguration>> SetBackboneConfigurationTask(bool enabled, ushort channelNumber, ushort timeoutToPoll, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetBackboneConfiguration);
            // true is sent as 0xFF and false as 0x00. For example, enabled = true, channelNumber =
            // 5 and timeoutToPoll = 100 reach the library as (0xFF, 5, 100, relay).
            var result = new ResultClass<StructSetBackboneConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.SetBackboneConfiguration((byte)(enabled ? 0xFF : 0x00), channelNumber, timeoutToPoll, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetBackboneConfiguration.WaitAsync(_timeout))
                    result.Result = _structSetBackboneConfiguration;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the backbone node table. The reply is copied from _structGetBackboneNodeTable
        /// after a successful wait.
        /// </summary>
        public static async Task<ResultClass<StructGetBackboneNodeTable>> GetBackboneNodeTableTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetBackboneNodeTable);
            var result = new ResultClass<StructGetBackboneNodeTable> { KSRErrorCode = await Task.Run(() => _rtls.GetBackboneNodeTable(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetBackboneNodeTable.WaitAsync(_timeout))
                    result.Result = _structGetBackboneNodeTable;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// The mac64 array reference is handed over as is, so a null or empty array reaches the
        /// library unchanged. Changes the caller makes to the array before the Task.Run body
        /// executes are also visible to the library call.
        /// </summary>
        public static async Task<ResultClass<StructSetBackboneNodeTable>> SetBackboneNodeTableTask(tMAC64[] mac64, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetBackboneNodeTable);
            var result = new ResultClass<StructSetBackboneNodeTable> { KSRErrorCode = await Task.Run(() => _rtls.SetBackboneNodeTable(mac64, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetBackboneNodeTable.WaitAsync(_timeout))
                    result.Result = _structSetBackboneNodeTable;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the backbone node states. This is kept apart from the node table: a different
        /// library call, semaphore and field.
        /// </summary>
        public static async Task<ResultClass<StructGetBackboneNodeStates>> GetBackboneNodeStatesTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetBackboneNodeStates);
            var result = new ResultClass<StructGetBackboneNodeStates> { KSRErrorCode = await Task.Run(() => _rtls.GetBackboneNodeStates(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetBackboneNodeStates.WaitAsync(_timeout))
                    result.Result = _structGetBackboneNodeStates;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the backbone transmit power. The reply comes from _structGetBackboneTxPower.
        /// </summary>
        public static async Task<ResultClass<StructGetBackboneTxPower>> GetBackboneTxPowerTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetBackboneTxPower);
            var result = new ResultClass<StructGetBackboneTxPower> { KSRErrorCode = await Task.Run(() => _rtls.GetBackboneTxPower(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetBackboneTxPower.WaitAsync(_timeout))
                    result.Result = _structGetBackboneTxPower;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// txPower is a single byte passed through without scaling or range checks.
        /// </summary>
        public static async Task<ResultClass<StructSetBackboneTxPower>> SetBackboneTxPowerTask(byte txPower, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetBackboneTxPower);
            var result = new ResultClass<StructSetBackboneTxPower> { KSRErrorCode = await Task.Run(() => _rtls.SetBackboneTxPower(txPower, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetBackboneTxPower.WaitAsync(_timeout))
                    result.Result = _structSetBackboneTxPower;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// temperatureSensor selects which sensor to read and is forwarded unchanged. One semaphore
        /// and one field serve every sensor, so overlapping calls for different sensors share them.
        /// </summary>
        public static async Task<ResultClass<StructGetTemperature>> GetTemperatureTask(tTemperatureSensor temperatureSensor, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetTemperature);
            var result = new ResultClass<StructGetTemperature> { KSRErrorCode = await Task.Run(() => _rtls.GetTemperature(temperatureSensor, relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetTemperature.WaitAsync(_timeout))
                    result.Result = _structGetTemperature;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Reads the transponder configuration. The reply is copied from
        /// _structGetTransponderConfiguration.
        /// </summary>
        public static async Task<ResultClass<StructGetTransponderConfiguration>> GetTransponderConfigurationTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetTransponderConfiguration);
            var result = new ResultClass<StructGetTransponderConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.GetTransponderConfiguration(relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetTransponderConfiguration.WaitAsync(_timeout))
                    result.Result = _structGetTransponderConfiguration;
                else
                    result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// heartbeatEnabled is converted to a byte just as the backbone enabled flag is. The other
        /// six values pass through unchanged with their own widths: timerValue is uint,
        /// accelerationMinimumNoMovementDuration is ushort, and the rest are byte.
        /// </summary>
        public static async Task<ResultClass<StructSetTransponderConfiguration>> SetTransponderConfigurationTask(byte zoneNumber, byte rangingTrigger, byte sensitivity, byte accelerationMinimumMovementEvents, ushort accelerationMinimumNoMovementDuration, uint timerValue, bool heartbeatEnabled, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetTransponderConfiguration);
            // heartbeatEnabled = false is sent as 0x00 and true as 0xFF, placed after timerValue
            // and before relay in the argument list.
            var result = new ResultClass<StructSetTransponderConfiguration> { KSRErrorCode = await Task.Run(() => _rtls.SetTransponderConfiguration(zoneNumber, rangingTrigger, sensitivity, accelerationMinimumMovementEvents, accelerationMinimumNoMovementDuration, timerValue, (byte)(heartbeatEnabled ? 0xFF : 0x00), relay)) };
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetTransponderConfiguration.WaitAsync(_timeout))
                    result.Result = _structSetTransponderConfiguration;
                else
                    result.Timeout = true;
            }
            // As in every method here, a non-success error code, a timed-out wait, and a
            // successful reply each return through this single exit.
            return result;
        }
    }
}

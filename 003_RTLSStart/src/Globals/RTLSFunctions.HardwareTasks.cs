/*
 * Wraps each hardware request of the _rtls object in an awaitable method that returns a
 * ResultClass holding the library error code, a timeout flag and the reply. Every method follows
 * the same steps: clear its own semaphore, run the blocking _rtls call on the thread pool to get a
 * tKSRErrorCode, and only when that code is KSREC_NoError wait on the semaphore for up to _timeout
 * before assigning the matching static _struct field to Result. Each request has its own semaphore
 * and result field, shared by every call of that method. The two continuous transmission methods
 * lengthen the wait by the duration they send to the device.
 */
using System;
using System.Threading.Tasks;

namespace RTLSStart.Globals
{
    static partial class RTLSFunctions
    {
        /// <summary>
        /// Reads the hardware ID, optionally through a relay; relay is passed to _rtls unchanged,
        /// so the default null reaches the library as null. The result reports three outcomes: a
        /// non-zero library error with no wait, a timeout with Result unset, or success with Result
        /// taken from _structGetHardwareID.
        /// </summary>
        public static async Task<ResultClass<StructGetHardwareID>> GetHardwareIDTask(RTLSLib.tRelay relay = null)
        {
            // Runs before the request is sent because WaitAsync succeeds whenever the semaphore
            // count is above zero, so a count left from an earlier call would otherwise end the
            // wait at once and return an old value.
            ClearSemaphore(_semaphoreSlimGetHardwareID);
            // Task.Run moves the blocking library call off the caller's thread; the awaited value
            // is only the error code of sending the request, not the reply data, which arrives
            // through the shared field checked below.
            var res = new ResultClass<StructGetHardwareID>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetHardwareID(relay)) };
            // Any code other than KSREC_NoError returns immediately with Timeout false and Result
            // at its default, so callers must check KSRErrorCode before Timeout or Result.
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                // _timeout is a millisecond count shared by all methods here; WaitAsync returns
                // false once it expires without a signal, and the method then reports a timeout
                // instead of throwing.
                if (await _semaphoreSlimGetHardwareID.WaitAsync(_timeout))
                {
                    {
                        // The field is static and shared, so the value read is whatever it holds
                        // when the wait succeeds; two overlapping calls of this same method would
                        // share both the semaphore and this field.
                        res.Result = _structGetHardwareID;
                    }
                }
                else
                {
                    // Result stays unset on timeout, so callers should treat Result as meaningful
                    // only when KSRErrorCode is KSREC_NoError and Timeout is false.
                    res.Timeout = true;
                }
            }
            // The returned ResultClass is a fresh object per call, so the caller can keep it after
            // later calls change the shared field.
            return res;
        }
        /// <summary>
        /// Writes hardwareID to the device; it uses its own semaphore and field, separate from
        /// GetHardwareIDTask, so a pending read is not completed by a write reply or the other way
        /// round.
        /// </summary>
        public static async Task<ResultClass<StructSetHardwareID>> SetHardwareIDTask(uint hardwareID, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetHardwareID);
            var res = new ResultClass<StructSetHardwareID>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetHardwareID(hardwareID, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetHardwareID.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetHardwareID;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the device voltage with the same clear, send, wait and read sequence; its
        /// semaphore is not shared with GetVoltageLevelTask, so both kinds of request can be told
        /// apart.
        /// </summary>
        public static async Task<ResultClass<StructGetVoltage>> GetVoltageTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetVoltage);
            var res = new ResultClass<StructGetVoltage>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetVoltage(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetVoltage.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetVoltage;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the localisation counter; the reply is returned from _structGetLocalisationCounter
        /// only after the matching semaphore is signalled within _timeout.
        /// </summary>
        public static async Task<ResultClass<StructGetLocalisationCounter>> GetLocalisationCounterTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetLocalisationCounter);
            var res = new ResultClass<StructGetLocalisationCounter>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetLocalisationCounter(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetLocalisationCounter.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetLocalisationCounter;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Sends localisationCounter as given; no range check is done here, so any uint value
        /// reaches the library, which decides through its error code whether the request was
        /// accepted.
        /// </summary>
        public static async Task<ResultClass<StructSetLocalisationCounter>> SetLocalisationCounterTask(uint localisationCounter, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetLocalisationCounter);
            var res = new ResultClass<StructSetLocalisationCounter>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetLocalisationCounter(localisationCounter, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetLocalisationCounter.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetLocalisationCounter;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the ranging counter, following the same three-outcome pattern of library error,
        /// timeout or result.
        /// </summary>
        public static async Task<ResultClass<StructGetRangingCounter>> GetRangingCounterTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetRangingCounter);
            var res = new ResultClass<StructGetRangingCounter>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetRangingCounter(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetRangingCounter.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetRangingCounter;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Writes rangingCounter without checking it; a failed send skips the wait entirely, so
        /// only a successful send can yield Timeout true.
        /// </summary>
        public static async Task<ResultClass<StructSetRangingCounter>> SetRangingCounterTask(uint rangingCounter, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangingCounter);
            var res = new ResultClass<StructSetRangingCounter>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetRangingCounter(rangingCounter, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangingCounter.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetRangingCounter;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the stored maximum acceleration value; like the other getters it takes no
        /// arguments besides the optional relay.
        /// </summary>
        public static async Task<ResultClass<StructGetAccelerationMaxHold>> GetAccelerationMaxHoldTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetAccelerationMaxHold);
            var res = new ResultClass<StructGetAccelerationMaxHold>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetAccelerationMaxHold(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetAccelerationMaxHold.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetAccelerationMaxHold;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Sends the reset request for the acceleration maximum; even though it only triggers an
        /// action, it still waits for a reply and returns _structResetAccelerationMaxHold as its
        /// result.
        /// </summary>
        public static async Task<ResultClass<StructResetAccelerationMaxHold>> ResetAccelerationMaxHoldTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimResetAccelerationMaxHold);
            var res = new ResultClass<StructResetAccelerationMaxHold>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.ResetAccelerationMaxHold(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimResetAccelerationMaxHold.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structResetAccelerationMaxHold;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// voltageLevel selects which level to read and is passed straight to the library; the
        /// reply for every selector lands in the single _structGetVoltageLevel field, so results
        /// for different selectors cannot be told apart if their calls overlap.
        /// </summary>
        public static async Task<ResultClass<StructGetVoltageLevel>> GetVoltageLevelTask(RTLSLib.tVoltageLevel voltageLevel, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetVoltageLevel);
            var res = new ResultClass<StructGetVoltageLevel>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetVoltageLevel(voltageLevel, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetVoltageLevel.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetVoltageLevel;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Sets the level chosen by voltageLevel to voltageLevelValue; the ushort type limits the
        /// value to 0 through 65535 before it reaches the library, and no further check is made
        /// here.
        /// </summary>
        public static async Task<ResultClass<StructSetVoltageLevel>> SetVoltageLevelTask(RTLSLib.tVoltageLevel voltageLevel, ushort voltageLevelValue, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetVoltageLevel);
            var res = new ResultClass<StructSetVoltageLevel>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetVoltageLevel(voltageLevel, voltageLevelValue, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetVoltageLevel.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetVoltageLevel;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the serial number; the returned struct is the one held in _structGetSerialNumber
        /// when the wait ends.
        /// </summary>
        public static async Task<ResultClass<StructGetSerialNumber>> GetSerialNumberTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetSerialNumber);
            var res = new ResultClass<StructGetSerialNumber>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetSerialNumber(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetSerialNumber.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetSerialNumber;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the type number with its own semaphore and result field, apart from
        /// SetTypeNumberTask.
        /// </summary>
        public static async Task<ResultClass<StructGetTypeNumber>> GetTypeNumberTask(RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetTypeNumber);
            var res = new ResultClass<StructGetTypeNumber>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.GetTypeNumber(relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetTypeNumber.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structGetTypeNumber;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Sends mac as given; its length and content are not checked here, and the array reference
        /// reaches the library inside the Task.Run delegate, so the caller should not change the
        /// array until the task finishes.
        /// </summary>
        public static async Task<ResultClass<StructSetMACEthernet>> SetMACEthernetTask(byte[] mac, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetMACEthernet);
            var res = new ResultClass<StructSetMACEthernet>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetMACEthernet(mac, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetMACEthernet.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetMACEthernet;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Sets the MAC of the first DW1000 chip by calling _rtls.SetMACDW1000A; the reply is taken
        /// from _structSetDW1000AMAC, separate from the B chip and the other MAC setters.
        /// </summary>
        public static async Task<ResultClass<StructSetDW1000AMAC>> SetDW1000AMACTask(byte[] mac, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetDW1000AMAC);
            var res = new ResultClass<StructSetDW1000AMAC>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetMACDW1000A(mac, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetDW1000AMAC.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetDW1000AMAC;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Same as SetDW1000AMACTask but calls _rtls.SetMACDW1000B and uses the B semaphore and
        /// field, so requests for the two chips do not complete each other's waits.
        /// </summary>
        public static async Task<ResultClass<StructSetDW1000BMAC>> SetDW1000BMACTask(byte[] mac, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetDW1000BMAC);
            var res = new ResultClass<StructSetDW1000BMAC>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetMACDW1000B(mac, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetDW1000BMAC.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetDW1000BMAC;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Sets the AT86 MAC through _rtls.SetMACAT86, with its own semaphore and result field.
        /// </summary>
        public static async Task<ResultClass<StructSetAT86MAC>> SetAT86MACTask(byte[] mac, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetAT86MAC);
            var res = new ResultClass<StructSetAT86MAC>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetMACAT86(mac, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetAT86MAC.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetAT86MAC;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Passes serialNumber to the library unchanged; whether null or a long string is accepted
        /// is decided by _rtls and shows up only in KSRErrorCode.
        /// </summary>
        public static async Task<ResultClass<StructSetSerialNumber>> SetSerialNumberTask(string serialNumber, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetSerialNumber);
            var res = new ResultClass<StructSetSerialNumber>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetSerialNumber(serialNumber, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetSerialNumber.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetSerialNumber;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Passes typeNumber to the library unchanged and waits for the reply on its own semaphore.
        /// </summary>
        public static async Task<ResultClass<StructSetTypeNumber>> SetTypeNumberTask(string typeNumber, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetTypeNumber);
            var res = new ResultClass<StructSetTypeNumber>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.SetTypeNumber(typeNumber, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetTypeNumber.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structSetTypeNumber;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// dw1000Number chooses the chip and frequency is a byte, so values from 0 to 255 are
        /// passed with no range check here.
        /// </summary>
        public static async Task<ResultClass<StructDW1000SetCalibrationFrequency>> DW1000SetCalibrationFrequencyTask(RTLSLib.tDW1000Number dw1000Number, byte frequency, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000SetCalibrationFrequency);
            var res = new ResultClass<StructDW1000SetCalibrationFrequency>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.DW1000SetCalibrationFrequency(dw1000Number, frequency, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimDW1000SetCalibrationFrequency.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structDW1000SetCalibrationFrequency;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Sends a calibration transmit power for the chosen chip and channel mode; txPower is
        /// passed as a uint without a check, and the reply is read from
        /// _structDW1000SetCalibrationTxPower.
        /// </summary>
        public static async Task<ResultClass<StructDW1000SetCalibrationTxPower>> DW1000SetCalibrationTxPowerTask(RTLSLib.tDW1000Number dw1000Number, RTLSLib.tChannelMode channelMode, uint txPower, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000SetCalibrationTxPower);
            var res = new ResultClass<StructDW1000SetCalibrationTxPower>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.DW1000SetCalibrationTxPower(dw1000Number, channelMode, txPower, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimDW1000SetCalibrationTxPower.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structDW1000SetCalibrationTxPower;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads length bytes starting at offset within register address of the chosen chip; the
        /// three values are forwarded as given, so bounds are enforced only by the library, and the
        /// data arrives in _structDW1000ReadRegister.
        /// </summary>
        public static async Task<ResultClass<StructDW1000ReadRegister>> DW1000ReadRegisterTask(RTLSLib.tDW1000Number dw1000Number, byte address, ushort offset, ushort length, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000ReadRegister);
            var res = new ResultClass<StructDW1000ReadRegister>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.DW1000ReadRegister(dw1000Number, address, offset, length, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimDW1000ReadRegister.WaitAsync(_timeout))
                {
                    {
                        res.Result = _structDW1000ReadRegister;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// timeout here is the duration sent to the device along with the chip and channel mode,
        /// separate from the shared _timeout used for the wait.
        /// </summary>
        public static async Task<ResultClass<StructDW1000StartContinuousWave>> DW1000StartContinuousWaveTask(RTLSLib.tDW1000Number dw1000Number, RTLSLib.tChannelMode channelMode, ushort timeout, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000StartContinuousWave);
            var res = new ResultClass<StructDW1000StartContinuousWave>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.DW1000StartContinuousWave(dw1000Number, channelMode, timeout, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                // The wait is lengthened by the requested duration, so the reply can arrive after
                // the transmission ends; for example, with _timeout at 1000 and timeout at 5000
                // the wait allows 6000 ms. The ushort is widened to int, so the sum cannot
                // overflow for any _timeout below int.MaxValue minus 65535.
                if (await _semaphoreSlimDW1000StartContinuousWave.WaitAsync(_timeout + timeout))
                {
                    {
                        res.Result = _structDW1000StartContinuousWave;
                    }
                }
                else
                {
                    // A timeout here means no reply came within the lengthened window, not that
                    // the library call failed, which is reported through KSRErrorCode instead.
                    res.Timeout = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Starts continuous frame transmission with the same arguments and the same lengthened
        /// wait as DW1000StartContinuousWaveTask, but with its own semaphore and result field.
        /// </summary>
        public static async Task<ResultClass<StructDW1000StartContinuousFrame>> DW1000StartContinuousFrameTask(RTLSLib.tDW1000Number dw1000Number, RTLSLib.tChannelMode channelMode, ushort timeout, RTLSLib.tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimDW1000StartContinuousFrame);
            var res = new ResultClass<StructDW1000StartContinuousFrame>() { KSRErrorCode = await Task<RTLSLib.tKSRErrorCode>.Run(() => _rtls.DW1000StartContinuousFrame(dw1000Number, channelMode, timeout, relay)) };
            if (res.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                // As in the continuous wave method, the requested duration is added to _timeout,
                // so a duration of 0 gives the same wait as every other request here.
                if (await _semaphoreSlimDW1000StartContinuousFrame.WaitAsync(_timeout + timeout))
                {
                    {
                        res.Result = _structDW1000StartContinuousFrame;
                    }
                }
                else
                {
                    res.Timeout = true;
                }
            }
            return res;
        }
    }
}

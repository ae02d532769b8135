/*
 * Wraps each request of the _rtls object in an awaitable call that returns a ResultClass holding
 * the library's error code, a timeout flag and a reply struct. Every method follows the same
 * order: clear its own static semaphore, run the blocking _rtls call on the thread pool, and, only
 * when that call returns KSREC_NoError, wait for the semaphore and then copy the matching static
 * struct field into Result. The semaphores and struct fields are shared static state of the
 * partial class, so the reply is whatever that field holds when the wait ends. Each of the 24
 * methods uses its own semaphore and field, and only FirmwareUpdateFlashTask lengthens the wait,
 * by its additionalTimeout argument.
 */
using RTLSLib;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RTLSStart.Globals
{
    static partial class RTLSFunctions
    {
        /// <summary>
        /// Awaits the flash request and its completion signal; additionalTimeout is added to the
        /// shared _timeout because this is the one wait here that is not fixed at _timeout. relay
        /// is passed through unchanged, so null keeps the library's default routing.
        /// </summary>
        public static async Task<ResultClass<StructFirmwareUpdateFlash>> FirmwareUpdateFlashTask(int additionalTimeout, tRelay relay = null)
        {
            // Runs before the request is sent, so whatever it does to the semaphore is finished
            // before any reply to this request can release it; moving it after the Task.Run would
            // let it act on a release that belongs to this call.
            ClearSemaphore(_semaphoreSlimFirmwareUpdateFlash);

            // A fresh ResultClass per call, so an earlier call's Result or Timeout cannot carry
            // over into this one.
            ResultClass<StructFirmwareUpdateFlash> result = new ResultClass<StructFirmwareUpdateFlash>();

            // The library call is synchronous, so Task.Run moves it to a thread-pool thread and
            // the caller's thread stays free while it blocks; its return value is only the send
            // status, not the reply.
            result.KSRErrorCode = await Task.Run(() => _rtls.FirmwareUpdateFlash(relay));
            // On any error other than KSREC_NoError nothing is awaited: Result stays unset and Timeout
            // stays false, so callers must check KSRErrorCode before Timeout or Result.
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // The sum is passed to the int overload of WaitAsync, so it is in milliseconds:
                // with _timeout 2000 and additionalTimeout 30000 the wait lasts up to 32000 ms. A
                // sum of exactly -1 waits without limit, and a sum below -1 makes WaitAsync throw
                // ArgumentOutOfRangeException.
                if (await _semaphoreSlimFirmwareUpdateFlash.WaitAsync(_timeout + additionalTimeout))
                {
                    // Read only after a successful wait, so the field holds what was stored before
                    // the semaphore was released; the read is not synchronized beyond that, and
                    // two overlapping calls would both read the same static field.
                    result.Result = _structFirmwareUpdateFlash;
                }
                else
                {
                    // Result is left unassigned on a timeout, so a caller that sees Timeout true
                    // must not use Result.
                    result.Timeout = true;
                }
            }

            // Three outcomes reach here: an error code with nothing else set, NoError with Timeout
            // true, or NoError with Result set.
            return result;
        }

        /// <summary>
        /// Same pattern as the flash method but with a fixed wait of _timeout; dw1000Number and
        /// mac64 go to the library as given, with no check here.
        /// </summary>
        public static async Task<ResultClass<StructOpenTransponderDataChannelSync>> OpenTransponderDataChannelTask(tDW1000Number dw1000Number, tMAC64 mac64, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimOpenTransponderDataChannelSync);

            ResultClass<StructOpenTransponderDataChannelSync> result = new ResultClass<StructOpenTransponderDataChannelSync>();

            // Captured variables dw1000Number, mac64 and relay are read inside the lambda on the
            // pool thread; they are not changed afterwards, so the values sent are the ones passed
            // in.
            result.KSRErrorCode = await Task.Run(() => _rtls.OpenTransponderDataChannel(dw1000Number, mac64, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // This semaphore is the one cleared at the top of this method; a release of any
                // other semaphore in this class does not end this wait.
                if (await _semaphoreSlimOpenTransponderDataChannelSync.WaitAsync(_timeout))
                {
                    // Copies the reply from _structOpenTransponderDataChannelSync, the field
                    // paired with this semaphore.
                    result.Result = _structOpenTransponderDataChannelSync;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads network settings; takes no arguments besides relay, and the reply comes back only
        /// through _structGetNetworkInformation.
        /// </summary>
        public static async Task<ResultClass<StructGetNetworkInformation>> GetNetworkInformationTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetNetworkInformation);

            ResultClass<StructGetNetworkInformation> result = new ResultClass<StructGetNetworkInformation>();

            // A non-NoError status here skips the wait entirely and returns at once, so a failed
            // send costs no timeout.
            result.KSRErrorCode = await Task.Run(() => _rtls.GetNetworkInformation(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetNetworkInformation.WaitAsync(_timeout))
                {
                    result.Result = _structGetNetworkInformation;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// The byte arrays and hostname are handed to the library as given; this method checks
        /// neither their length nor null.
        /// </summary>
        public static async Task<ResultClass<StructSetNetworkInformation>> SetNetworkInformationTask(byte[] ipAddress, byte[] subnetMask, byte[] gateway, string hostname, bool dhcp, uint keepAliveTime, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetNetworkInformation);

            ResultClass<StructSetNetworkInformation> result = new ResultClass<StructSetNetworkInformation>();

            // The bool is turned into a byte flag: true becomes 0xFF (255) and false becomes 0x00,
            // so dhcp = true sends 255 and dhcp = false sends 0.
            result.KSRErrorCode = await Task.Run(() => _rtls.SetNetworkInformation(ipAddress, subnetMask, gateway, hostname, (byte)(dhcp ? 0xFF : 0x00), keepAliveTime, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // Waits only for the acknowledgement of the set request; Result then holds
                // _structSetNetworkInformation, not a re-read of the settings.
                if (await _semaphoreSlimSetNetworkInformation.WaitAsync(_timeout))
                {
                    result.Result = _structSetNetworkInformation;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the SNTP server setting and returns the struct paired with
        /// _semaphoreSlimGetSNTPServer.
        /// </summary>
        public static async Task<ResultClass<StructGetSNTPServer>> GetSNTPServerTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetSNTPServer);

            ResultClass<StructGetSNTPServer> result = new ResultClass<StructGetSNTPServer>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetSNTPServer(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetSNTPServer.WaitAsync(_timeout))
                {
                    result.Result = _structGetSNTPServer;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// sntpServer is passed through without a length or null check; any rejection shows up only
        /// as the library's returned error code.
        /// </summary>
        public static async Task<ResultClass<StructSetSNTPServer>> SetSNTPServerTask(byte[] sntpServer, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetSNTPServer);

            ResultClass<StructSetSNTPServer> result = new ResultClass<StructSetSNTPServer>();

            // The error code from SetSNTPServer decides whether the wait below happens at all.
            result.KSRErrorCode = await Task.Run(() => _rtls.SetSNTPServer(sntpServer, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetSNTPServer.WaitAsync(_timeout))
                {
                    result.Result = _structSetSNTPServer;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Requests the device time; the value arrives through _structGetTime once its semaphore is
        /// released.
        /// </summary>
        public static async Task<ResultClass<StructGetTime>> GetTimeTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetTime);

            ResultClass<StructGetTime> result = new ResultClass<StructGetTime>();

            // Only the send status is returned here; the time itself is not in this return value.
            result.KSRErrorCode = await Task.Run(() => _rtls.GetTime(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetTime.WaitAsync(_timeout))
                {
                    result.Result = _structGetTime;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// time is sent as the uint given, with no conversion or range check in this method.
        /// </summary>
        public static async Task<ResultClass<StructSetTime>> SetTimeTask(uint time, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetTime);

            ResultClass<StructSetTime> result = new ResultClass<StructSetTime>();

            // SetTime and GetTime use separate semaphores, so a reply to one does not complete a
            // wait in the other.
            result.KSRErrorCode = await Task.Run(() => _rtls.SetTime(time, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetTime.WaitAsync(_timeout))
                {
                    result.Result = _structSetTime;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Shares the StructGetRangingRole type with the B variant but reads its own field and
        /// semaphore, so waits for A and B are independent.
        /// </summary>
        public static async Task<ResultClass<StructGetRangingRole>> GetRangingRoleDW1000ATask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetRangingRoleDW1000A);

            ResultClass<StructGetRangingRole> result = new ResultClass<StructGetRangingRole>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetRangingRoleDW1000A(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetRangingRoleDW1000A.WaitAsync(_timeout))
                {
                    // Reads the A-specific field; using _structGetRangingRoleDW1000B here would
                    // return the other chip's reply.
                    result.Result = _structGetRangingRoleDW1000A;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// rangingRole is forwarded unchanged; the acknowledgement struct shares its type with the
        /// B variant.
        /// </summary>
        public static async Task<ResultClass<StructSetRangingRole>> SetRangingRoleDW1000ATask(tRangingRole rangingRole, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangingRoleDW1000A);

            ResultClass<StructSetRangingRole> result = new ResultClass<StructSetRangingRole>();

            result.KSRErrorCode = await Task.Run(() => _rtls.SetRangingRoleDW1000A(rangingRole, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangingRoleDW1000A.WaitAsync(_timeout))
                {
                    result.Result = _structSetRangingRoleDW1000A;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of the A getter, kept apart by _semaphoreSlimGetRangingRoleDW1000B and
        /// _structGetRangingRoleDW1000B.
        /// </summary>
        public static async Task<ResultClass<StructGetRangingRole>> GetRangingRoleDW1000BTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetRangingRoleDW1000B);

            ResultClass<StructGetRangingRole> result = new ResultClass<StructGetRangingRole>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetRangingRoleDW1000B(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetRangingRoleDW1000B.WaitAsync(_timeout))
                {
                    // If the A and B getters run at the same time, each still reads only the field
                    // paired with its own semaphore.
                    result.Result = _structGetRangingRoleDW1000B;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of SetRangingRoleDW1000ATask for the B side, with its own semaphore and field.
        /// </summary>
        public static async Task<ResultClass<StructSetRangingRole>> SetRangingRoleDW1000BTask(tRangingRole rangingRole, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangingRoleDW1000B);

            ResultClass<StructSetRangingRole> result = new ResultClass<StructSetRangingRole>();

            result.KSRErrorCode = await Task.Run(() => _rtls.SetRangingRoleDW1000B(rangingRole, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangingRoleDW1000B.WaitAsync(_timeout))
                {
                    result.Result = _structSetRangingRoleDW1000B;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes no settings, only relay; the reply type StructSetRangingEvent is shared with the B
        /// variant, but the field is not.
        /// </summary>
        public static async Task<ResultClass<StructSetRangingEvent>> SetRangingEventDW1000ATask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangingEventDW1000A);

            ResultClass<StructSetRangingEvent> result = new ResultClass<StructSetRangingEvent>();

            result.KSRErrorCode = await Task.Run(() => _rtls.SetRangingEventDW1000A(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangingEventDW1000A.WaitAsync(_timeout))
                {
                    result.Result = _structSetRangingEventDW1000A;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as the A variant, kept apart by _semaphoreSlimSetRangingEventDW1000B.
        /// </summary>
        public static async Task<ResultClass<StructSetRangingEvent>> SetRangingEventDW1000BTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetRangingEventDW1000B);

            ResultClass<StructSetRangingEvent> result = new ResultClass<StructSetRangingEvent>();

            result.KSRErrorCode = await Task.Run(() => _rtls.SetRangingEventDW1000B(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetRangingEventDW1000B.WaitAsync(_timeout))
                {
                    result.Result = _structSetRangingEventDW1000B;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the reboot request and waits up to _timeout for its semaphore; Result then holds
        /// _structReboot.
        /// </summary>
        public static async Task<ResultClass<StructReboot>> RebootTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimReboot);

            ResultClass<StructReboot> result = new ResultClass<StructReboot>();

            // If the request itself fails, no wait happens and Timeout stays false even though no
            // reply came.
            result.KSRErrorCode = await Task.Run(() => _rtls.Reboot(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimReboot.WaitAsync(_timeout))
                {
                    result.Result = _structReboot;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the responder number of the A side; the B side uses the same struct type with its
        /// own field and semaphore.
        /// </summary>
        public static async Task<ResultClass<StructGetResponderNumber>> GetResponderNumberDW1000ATask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetResponderNumberDW1000A);

            ResultClass<StructGetResponderNumber> result = new ResultClass<StructGetResponderNumber>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetResponderNumberDW1000A(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetResponderNumberDW1000A.WaitAsync(_timeout))
                {
                    result.Result = _structGetResponderNumberDW1000A;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// responderNumber is forwarded as the uint given; this method does not check its range.
        /// </summary>
        public static async Task<ResultClass<StructSetResponderNumber>> SetResponderNumberDW1000ATask(uint responderNumber, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetResponderNumberDW1000A);

            ResultClass<StructSetResponderNumber> result = new ResultClass<StructSetResponderNumber>();

            result.KSRErrorCode = await Task.Run(() => _rtls.SetResponderNumberDW1000A(responderNumber, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetResponderNumberDW1000A.WaitAsync(_timeout))
                {
                    result.Result = _structSetResponderNumberDW1000A;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of the A getter; _structGetResponderNumberDW1000B is read only after its own
        /// semaphore is released.
        /// </summary>
        public static async Task<ResultClass<StructGetResponderNumber>> GetResponderNumberDW1000BTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetResponderNumberDW1000B);

            ResultClass<StructGetResponderNumber> result = new ResultClass<StructGetResponderNumber>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetResponderNumberDW1000B(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetResponderNumberDW1000B.WaitAsync(_timeout))
                {
                    result.Result = _structGetResponderNumberDW1000B;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of SetResponderNumberDW1000ATask for the B side.
        /// </summary>
        public static async Task<ResultClass<StructSetResponderNumber>> SetResponderNumberDW1000BTask(uint responderNumber, tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetResponderNumberDW1000B);

            ResultClass<StructSetResponderNumber> result = new ResultClass<StructSetResponderNumber>();

            result.KSRErrorCode = await Task.Run(() => _rtls.SetResponderNumberDW1000B(responderNumber, relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetResponderNumberDW1000B.WaitAsync(_timeout))
                {
                    result.Result = _structSetResponderNumberDW1000B;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the paired A/B methods above, each MAC getter has its own struct type as well as
        /// its own field and semaphore.
        /// </summary>
        public static async Task<ResultClass<StructGetDW1000AMAC>> GetDW1000AMACTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetDW1000AMAC);

            ResultClass<StructGetDW1000AMAC> result = new ResultClass<StructGetDW1000AMAC>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetDW1000AMAC(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetDW1000AMAC.WaitAsync(_timeout))
                {
                    result.Result = _structGetDW1000AMAC;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetDW1000AMACTask, returning StructGetDW1000BMAC.
        /// </summary>
        public static async Task<ResultClass<StructGetDW1000BMAC>> GetDW1000BMACTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetDW1000BMAC);

            ResultClass<StructGetDW1000BMAC> result = new ResultClass<StructGetDW1000BMAC>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetDW1000BMAC(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetDW1000BMAC.WaitAsync(_timeout))
                {
                    result.Result = _structGetDW1000BMAC;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Same flow again for the AT86 MAC, with its own struct type, field and semaphore.
        /// </summary>
        public static async Task<ResultClass<StructGetAT86MAC>> GetAT86MACTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetAT86MAC);

            ResultClass<StructGetAT86MAC> result = new ResultClass<StructGetAT86MAC>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetAT86MAC(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetAT86MAC.WaitAsync(_timeout))
                {
                    result.Result = _structGetAT86MAC;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the struct in _structGetInfo once _semaphoreSlimGetInfo is released within
        /// _timeout.
        /// </summary>
        public static async Task<ResultClass<StructGetInfo>> GetInfoTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimGetInfo);

            ResultClass<StructGetInfo> result = new ResultClass<StructGetInfo>();

            result.KSRErrorCode = await Task.Run(() => _rtls.GetInfo(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimGetInfo.WaitAsync(_timeout))
                {
                    result.Result = _structGetInfo;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the factory-default request and waits up to the fixed _timeout for its
        /// acknowledgement; as in every method here, Result is set only when the semaphore is
        /// released in time.
        /// </summary>
        public static async Task<ResultClass<StructSetFactoryDefault>> SetFactoryDefaultTask(tRelay relay = null)
        {
            ClearSemaphore(_semaphoreSlimSetFactoryDefault);

            ResultClass<StructSetFactoryDefault> result = new ResultClass<StructSetFactoryDefault>();

            // The library's error code is stored before anything else, so it is present in every
            // outcome, including a timeout.
            result.KSRErrorCode = await Task.Run(() => _rtls.SetFactoryDefault(relay));
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (await _semaphoreSlimSetFactoryDefault.WaitAsync(_timeout))
                {
                    result.Result = _structSetFactoryDefault;
                }
                else
                {
                    result.Timeout = true;
                }
            }

            return result;
        }
    }
}

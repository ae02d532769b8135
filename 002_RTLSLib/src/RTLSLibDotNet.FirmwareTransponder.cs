/*
 * Wraps a set of device commands for the native RTLS library: ranging counter, acceleration max
 * hold, voltage levels, firmware update, transponder data channel and configuration, identity
 * strings, MAC addresses, custom commands and DW1000 calibration. Each public command method first
 * checks that a port is open and returns KSREC_NotInitialized if not. It then converts the
 * optional relay to a native copy, calls the matching RTLS function and frees every native copy it
 * made. A native return of 0 becomes KSREC_NoError and any other value KSREC_CommandError. The
 * command's answer does not come back through this return value: a private ...Native method takes
 * the native reply arguments, converts the relay and enums back to managed types and passes them
 * to the delegate stored by the matching SetResultHandler method. That field is read only when the
 * reply arrives, so a reply that comes in while no handler is stored is dropped.
 */
using System;

namespace RTLSLib
{
    public partial class RTLSLibDotNet : IDisposable
    {
        /// <summary>
        /// Sends the request only. The counter value arrives later through
        /// ResultHandlerGetRangingCounterNative, so KSREC_NoError here only means the native call
        /// returned 0.
        /// </summary>
        public unsafe tKSRErrorCode GetRangingCounter(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            // A null _pPort means no port is open. Nothing has been allocated on that path, so the
            // else branch has nothing to free.
            if (_pPort != null)
            {
                // The default tRelay goes through the same conversion as an explicit one; with no
                // relay given, the request goes to the directly connected node.
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // Every nonzero native status collapses into KSREC_CommandError, and the exact
                // native code is not kept.
                result = RTLS.getRangingCounter(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                // The native relay copy lives only for this one call and is released as soon as
                // the native function returns.
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            // Keeps this instance reachable up to this point, so the garbage collector cannot
            // treat it as dead while the native call is still using its port.
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Overwrites any earlier handler. Passing null turns the callback off, because the Native
        /// method calls it through ?.Invoke.
        /// </summary>
        public void SetResultHandlerGetRangingCounter(tDelegateResultHandlerGetRangingCounter pResultHandlerGetRangingCounter)
        {
            _pResultHandlerGetRangingCounter = pResultHandlerGetRangingCounter;
        }

        /// <summary>
        /// Reads the handler field when the reply arrives, so it uses whatever delegate is stored
        /// at that moment, not the one stored when the request was sent. pRTLS and pTag are not
        /// passed on.
        /// </summary>
        private unsafe void ResultHandlerGetRangingCounterNative(global::tKSRResultFlag enKSRResultFlag, uint udwRangingCounter, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // The relay is converted back first so the handler can tell which node answered. The
            // native result flag is cast to the managed enum by its numeric value.
            _pResultHandlerGetRangingCounter?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, udwRangingCounter);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The new value goes out as a plain uint. The reply carries only a result flag and not the
        /// value that was written.
        /// </summary>
        public unsafe tKSRErrorCode SetRangingCounter(uint udwRangingCounter, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.setRangingCounter(_pPort, udwRangingCounter, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetRangingCounter(tDelegateResultHandlerSetRangingCounter pResultHandlerSetRangingCounter)
        {
            _pResultHandlerSetRangingCounter = pResultHandlerSetRangingCounter;
        }

        /// <summary>
        /// Forwards only the relay and the flag, the same shape used by every reply that has no
        /// data of its own.
        /// </summary>
        private unsafe void ResultHandlerSetRangingCounterNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetRangingCounter?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests the held acceleration values. The three axes come back later through
        /// ResultHandlerGetAccelerationMaxHoldNative.
        /// </summary>
        public unsafe tKSRErrorCode GetAccelerationMaxHold(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.getAccelerationMaxHold(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerGetAccelerationMaxHold(tDelegateResultHandlerGetAccelerationMaxHold pResultHandlerGetAccelerationMaxHold)
        {
            _pResultHandlerGetAccelerationMaxHold = pResultHandlerGetAccelerationMaxHold;
        }

        /// <summary>
        /// swX, swY and swZ are signed 16-bit values and are passed to the handler unchanged, with
        /// no scaling or unit conversion.
        /// </summary>
        private unsafe void ResultHandlerGetAccelerationMaxHoldNative(global::tKSRResultFlag enKSRResultFlag, short swX, short swY, short swZ, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerGetAccelerationMaxHold?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, swX, swY, swZ);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same pattern as the getter, with no payload. Its reply holds only the result flag.
        /// </summary>
        public unsafe tKSRErrorCode ResetAccelerationMaxHold(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.resetAccelerationMaxHold(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerResetAccelerationMaxHold(tDelegateResultHandlerResetAccelerationMaxHold pResultHandlerResetAccelerationMaxHold)
        {
            _pResultHandlerResetAccelerationMaxHold = pResultHandlerResetAccelerationMaxHold;
        }

        private unsafe void ResultHandlerResetAccelerationMaxHoldNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerResetAccelerationMaxHold?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// enVoltageLevel selects which level to read. It is cast to the native enum by numeric
        /// value, so the managed and native enums must keep the same numbering.
        /// </summary>
        public unsafe tKSRErrorCode GetVoltageLevel(tVoltageLevel enVoltageLevel, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.getVoltageLevel(_pPort, (global::tVoltageLevel)enVoltageLevel, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerGetVoltageLevel(tDelegateResultHandlerGetVoltageLevel pResultHandlerGetVoltageLevel)
        {
            _pResultHandlerGetVoltageLevel = pResultHandlerGetVoltageLevel;
        }

        /// <summary>
        /// The reply echoes enVoltageLevel, so a single handler can tell apart the answers to
        /// GetVoltageLevel calls made for different levels.
        /// </summary>
        private unsafe void ResultHandlerGetVoltageLevelNative(global::tKSRResultFlag enKSRResultFlag, global::tVoltageLevel enVoltageLevel, ushort uwVoltageLevelValue, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerGetVoltageLevel?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, (tVoltageLevel)enVoltageLevel, uwVoltageLevelValue);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes uwVoltageLevelValue, a value from 0 to 65535, for the chosen level. The reply
        /// echoes the level but not the value.
        /// </summary>
        public unsafe tKSRErrorCode SetVoltageLevel(tVoltageLevel enVoltageLevel, ushort uwVoltageLevelValue, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.setVoltageLevel(_pPort, (global::tVoltageLevel)enVoltageLevel, uwVoltageLevelValue, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetVoltageLevel(tDelegateResultHandlerSetVoltageLevel pResultHandlerSetVoltageLevel)
        {
            _pResultHandlerSetVoltageLevel = pResultHandlerSetVoltageLevel;
        }

        private unsafe void ResultHandlerSetVoltageLevelNative(global::tKSRResultFlag enKSRResultFlag, global::tVoltageLevel enVoltageLevel, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetVoltageLevel?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, (tVoltageLevel)enVoltageLevel);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies pubData into a native buffer for the duration of the call. A null array and an
        /// empty array are treated alike: the length is 0, the pointer stays null and nothing is
        /// allocated.
        /// </summary>
        public unsafe tKSRErrorCode FirmwareUpdatePrepare(byte[] pubData, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                byte* pubDataNative = null;
                int pubDataNativeLength;
                // Example: a 1024-byte array gives pubDataNativeLength 1024, while null gives 0.
                if (pubData != null)
                    pubDataNativeLength = pubData.Length;
                else
                    pubDataNativeLength = 0;

                // malloc is skipped for length 0, so no zero-size allocation is requested and
                // pubDataNative stays null.
                if (pubDataNativeLength != 0)
                {
                    pubDataNative = (byte*)RTLS.malloc((uint)pubDataNativeLength);
                    // If the allocation fails, the method returns KSREC_NoMemory at once. The
                    // relay has not been converted yet, so no native memory is held at that point.
                    if (pubDataNative != null)
                    {
                        // Copies all pubDataNativeLength bytes starting at index 0, so the native
                        // side sees the whole array.
                        System.Runtime.InteropServices.Marshal.Copy(pubData, 0, (IntPtr)pubDataNative, pubDataNativeLength);
                    }
                    else
                        return tKSRErrorCode.KSREC_NoMemory;
                }

                // The relay is converted only after the data buffer exists. This keeps the early
                // NoMemory return free of anything that would need releasing.
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.firmwareUpdatePrepare(_pPort, pubDataNative, (uint)pubDataNativeLength, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
                // The data buffer is freed right after the call, so the pointer handed to the
                // native function is no longer valid once this method returns.
                RTLS.free(pubDataNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerFirmwareUpdatePrepare(tDelegateResultHandlerFirmwareUpdatePrepare pResultHandlerFirmwareUpdatePrepare)
        {
            _pResultHandlerFirmwareUpdatePrepare = pResultHandlerFirmwareUpdatePrepare;
        }

        /// <summary>
        /// Passes udwMaxDataSize, udwOffset and udwLength to the handler unchanged as unsigned
        /// 32-bit values.
        /// </summary>
        private unsafe void ResultHandlerFirmwareUpdatePrepareNative(global::tKSRResultFlag enKSRResultFlag, uint udwMaxDataSize, uint udwOffset, uint udwLength, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerFirmwareUpdatePrepare?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, udwMaxDataSize, udwOffset, udwLength);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Uses the same buffer handling as FirmwareUpdatePrepare. Null or empty data sends a null
        /// pointer with length 0; otherwise a native copy of the full array is sent and freed after
        /// the call.
        /// </summary>
        public unsafe tKSRErrorCode FirmwareUpdateTransmitData(byte[] pubData, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                byte* pubDataNative = null;
                int pubDataNativeLength;
                if (pubData != null)
                    pubDataNativeLength = pubData.Length;
                else
                    pubDataNativeLength = 0;

                if (pubDataNativeLength != 0)
                {
                    pubDataNative = (byte*)RTLS.malloc((uint)pubDataNativeLength);
                    if (pubDataNative != null)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(pubData, 0, (IntPtr)pubDataNative, pubDataNativeLength);
                    }
                    else
                        return tKSRErrorCode.KSREC_NoMemory;
                }

                // As in FirmwareUpdatePrepare, the relay conversion waits until the data copy has
                // succeeded.
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.firmwareUpdateTransmitData(_pPort, pubDataNative, (uint)pubDataNativeLength, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
                RTLS.free(pubDataNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerFirmwareUpdateTransmitData(tDelegateResultHandlerFirmwareUpdateTransmitData pResultHandlerFirmwareUpdateTransmitData)
        {
            _pResultHandlerFirmwareUpdateTransmitData = pResultHandlerFirmwareUpdateTransmitData;
        }

        private unsafe void ResultHandlerFirmwareUpdateTransmitDataNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerFirmwareUpdateTransmitData?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Carries no payload; only the relay is marshalled.
        /// </summary>
        public unsafe tKSRErrorCode FirmwareUpdateFlash(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.firmwareUpdateFlash(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerFirmwareUpdateFlash(tDelegateResultHandlerFirmwareUpdateFlash pResultHandlerFirmwareUpdateFlash)
        {
            _pResultHandlerFirmwareUpdateFlash = pResultHandlerFirmwareUpdateFlash;
        }

        private unsafe void ResultHandlerFirmwareUpdateFlashNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerFirmwareUpdateFlash?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Opens the data channel of one DW1000 to the transponder with this MAC; an all-zero MAC
        /// closes it. The Sync handler gets the answer of the node, the ASync handler one answer
        /// per transponder, with the relay that reaches it.
        /// </summary>
        public unsafe tKSRErrorCode OpenTransponderDataChannel(tDW1000Number enDW1000Number, tMAC64 stMAC64, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                // A null MAC object is rejected before any native allocation, so this early return
                // needs no cleanup.
                if (stMAC64 == null)
                    return tKSRErrorCode.KSREC_WrongParameters;
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // fixed pins the byte array so the garbage collector cannot move it while native
                // code reads it, and the pointer is reinterpreted as a native tMAC64*. The pin
                // ends with this statement, before the relay is freed. If rgubMAC64 is null or
                // empty, C# produces a null pointer.
                fixed (byte* pubMAC64 = stMAC64.rgubMAC64)
                    result = RTLS.openTransponderDataChannel(_pPort, (global::tDW1000Number)enDW1000Number, (global::tMAC64*)pubMAC64, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Sets both delegates in one call. Passing null for one of them silences only that kind of
        /// reply.
        /// </summary>
        public void SetResultHandlerOpenTransponderDataChannel(tDelegateResultHandlerOpenTransponderDataChannelSync pResultHandlerOpenTransponderDataChannelSync, tDelegateResultHandlerOpenTransponderDataChannelASync pResultHandlerOpenTransponderDataChannelASync)
        {
            _pResultHandlerOpenTransponderDataChannelSync = pResultHandlerOpenTransponderDataChannelSync;
            _pResultHandlerOpenTransponderDataChannelASync = pResultHandlerOpenTransponderDataChannelASync;
        }

        /// <summary>
        /// Echoes the DW1000 number from the request, so the handler knows which chip the result
        /// flag refers to.
        /// </summary>
        private unsafe void ResultHandlerOpenTransponderDataChannelSyncNative(global::tKSRResultFlag enKSRResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerOpenTransponderDataChannelSync?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, (tDW1000Number)enDW1000Number);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// pstTransponder goes through the same relay conversion as pstRelay. The handler therefore
        /// gets two managed relays: the node that answered and the transponder that is reported.
        /// </summary>
        private unsafe void ResultHandlerOpenTransponderDataChannelASyncNative(global::tKSRResultFlag enKSRResultFlag, global::tRelay* pstTransponder, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerOpenTransponderDataChannelASync?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, NativeRelayToManagedRelay(pstTransponder));
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The settings come back as separate values in
        /// ResultHandlerGetTransponderConfigurationNative, in the same order that
        /// SetTransponderConfiguration takes them.
        /// </summary>
        public unsafe tKSRErrorCode GetTransponderConfiguration(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.getTransponderConfiguration(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerGetTransponderConfiguration(tDelegateResultHandlerGetTransponderConfiguration pResultHandlerGetTransponderConfiguration)
        {
            _pResultHandlerGetTransponderConfiguration = pResultHandlerGetTransponderConfiguration;
        }

        private unsafe void ResultHandlerGetTransponderConfigurationNative(global::tKSRResultFlag enKSRResultFlag, byte ubZoneNumber, byte ubRangingTrigger, byte ubSensitivity, byte ubAccelerationMinimumMovementEvents, ushort uwAccelerationMinimumNoMovementDuration, uint udwTimerValue, byte bHeartbeatEnabled, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // bHeartbeatEnabled stays a byte and is not turned into a bool, so the handler
            // receives whatever byte the device reported.
            _pResultHandlerGetTransponderConfiguration?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, ubZoneNumber, ubRangingTrigger, ubSensitivity, ubAccelerationMinimumMovementEvents, uwAccelerationMinimumNoMovementDuration, udwTimerValue, bHeartbeatEnabled);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes all seven settings in one command; one setting cannot be changed alone here. A
        /// caller that wants to keep the others must send their current values, for example those
        /// from a GetTransponderConfiguration reply.
        /// </summary>
        public unsafe tKSRErrorCode SetTransponderConfiguration(byte ubZoneNumber, byte ubRangingTrigger, byte ubSensitivity, byte ubAccelerationMinimumMovementEvents, ushort uwAccelerationMinimumNoMovementDuration, uint udwTimerValue, byte bHeartbeatEnabled, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The settings are passed to the native call unchanged and in parameter order; no
                // range check is made on any of them here.
                result = RTLS.setTransponderConfiguration(_pPort, ubZoneNumber, ubRangingTrigger, ubSensitivity, ubAccelerationMinimumMovementEvents, uwAccelerationMinimumNoMovementDuration, udwTimerValue, bHeartbeatEnabled, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetTransponderConfiguration(tDelegateResultHandlerSetTransponderConfiguration pResultHandlerSetTransponderConfiguration)
        {
            _pResultHandlerSetTransponderConfiguration = pResultHandlerSetTransponderConfiguration;
        }

        private unsafe void ResultHandlerSetTransponderConfigurationNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetTransponderConfiguration?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests the serial number. The string arrives later through
        /// ResultHandlerGetSerialNumberNative.
        /// </summary>
        public unsafe tKSRErrorCode GetSerialNumber(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.getSerialNumber(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerGetSerialNumber(tDelegateResultHandlerGetSerialNumber pResultHandlerGetSerialNumber)
        {
            _pResultHandlerGetSerialNumber = pResultHandlerGetSerialNumber;
        }

        private unsafe void ResultHandlerGetSerialNumberNative(global::tKSRResultFlag enKSRResultFlag, sbyte* pcSerialNumber, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // The native string is converted only when a handler is set, so no managed string is
            // built for a reply that nobody will receive.
            if (_pResultHandlerGetSerialNumber != null)
            {
                // new string(sbyte*) reads bytes up to the first zero byte, so pcSerialNumber must
                // point at a zero-terminated buffer. A null pointer yields an empty string.
                var pcSerialNumberManaged = new string(pcSerialNumber);
                _pResultHandlerGetSerialNumber(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, pcSerialNumberManaged);
            }

            GC.KeepAlive(this);
        }

        public unsafe tKSRErrorCode GetTypeNumber(tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.getTypeNumber(_pPort, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerGetTypeNumber(tDelegateResultHandlerGetTypeNumber pResultHandlerGetTypeNumber)
        {
            _pResultHandlerGetTypeNumber = pResultHandlerGetTypeNumber;
        }

        private unsafe void ResultHandlerGetTypeNumberNative(global::tKSRResultFlag enKSRResultFlag, sbyte* pcTypeNumber, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // Like the serial number reply, this converts the string only when a handler is
            // stored.
            if (_pResultHandlerGetTypeNumber != null)
            {
                // Reads the type number up to its terminating zero byte. The result is a managed
                // copy, so the handler may keep it after the native buffer is gone.
                var pcTypeNumberManaged = new string(pcTypeNumber);
                _pResultHandlerGetTypeNumber(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag, pcTypeNumberManaged);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// ubCommandId and rgubData are passed through uninterpreted. Unlike the firmware calls,
        /// the length here is 16-bit, so the array size is checked before anything is allocated.
        /// </summary>
        public unsafe tKSRErrorCode CustomCommand(byte ubCommandId, byte[] rgubData, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                byte* rgubDataNative = null;
                ushort rgubDataNativeLength;
                if (rgubData != null)
                {
                    var rgubDataNativeLengthStore = rgubData.Length;
                    // Example: 65535 bytes pass and are sent with length 65535. 65536 bytes would
                    // not fit in a ushort, so the call returns KSREC_WrongParameters without
                    // allocating.
                    if (ushort.MaxValue >= rgubDataNativeLengthStore)
                        rgubDataNativeLength = (ushort)rgubDataNativeLengthStore;
                    else
                        return tKSRErrorCode.KSREC_WrongParameters;
                }
                else
                    rgubDataNativeLength = 0;

                // Null data and empty data both leave the length at 0 and skip allocation, so a
                // command id can be sent with no payload at all.
                if (rgubDataNativeLength != 0)
                {
                    rgubDataNative = (byte*)RTLS.malloc(rgubDataNativeLength);
                    // On allocation failure the method returns KSREC_NoMemory before the relay is
                    // converted, so nothing is left to free.
                    if (rgubDataNative != null)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(rgubData, 0, (IntPtr)rgubDataNative, rgubDataNativeLength);
                    }
                    else
                        return tKSRErrorCode.KSREC_NoMemory;
                }

                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.customCommand(_pPort, ubCommandId, rgubDataNative, rgubDataNativeLength, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
                // The payload copy is freed after the call, just like the relay.
                RTLS.free(rgubDataNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerCustomCommand(tDelegateResultHandlerCustomCommand pResultHandlerCustomCommand)
        {
            _pResultHandlerCustomCommand = pResultHandlerCustomCommand;
        }

        /// <summary>
        /// This reply has no result flag. The handler gets the command id the device answered with
        /// and the payload bytes.
        /// </summary>
        private unsafe void ResultHandlerCustomCommandNative(byte ubResultCommandId, byte* pubData, ushort uwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // The array is allocated before the handler is checked and holds exactly uwDataLength
            // bytes. With length 0 the handler gets an empty array, never null.
            var pubDataManaged = new byte[uwDataLength];
            // If pubData is null while uwDataLength is nonzero, nothing is copied and the handler
            // receives a zero-filled array of that length.
            if (pubData != null && uwDataLength != 0)
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)pubData, pubDataManaged, 0, uwDataLength);
            _pResultHandlerCustomCommand?.Invoke(this, NativeRelayToManagedRelay(pstRelay), ubResultCommandId, pubDataManaged);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes a new Ethernet MAC into the node; the node checks its length (6 bytes).
        /// </summary>
        public unsafe tKSRErrorCode SetMACEthernet(byte[] rgubMAC, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                // Rejects null and anything over 255 bytes, because the length reaches native code
                // as a byte. A 256-byte array would otherwise be sent with length 0 after the
                // cast.
                if (rgubMAC == null || rgubMAC.Length > byte.MaxValue)
                    return tKSRErrorCode.KSREC_WrongParameters;
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // Pins the array only for the native call. An empty array gives a null pointer
                // together with length 0.
                fixed (byte* pubMAC = rgubMAC)
                    result = RTLS.setMACEthernet(_pPort, pubMAC, (byte)rgubMAC.Length, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetMACEthernet(tDelegateResultHandlerSetMACEthernet pResultHandlerSetMACEthernet)
        {
            _pResultHandlerSetMACEthernet = pResultHandlerSetMACEthernet;
        }

        private unsafe void ResultHandlerSetMACEthernetNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetMACEthernet?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes a new DW1000A MAC into the node; the node checks its length (8 bytes).
        /// </summary>
        public unsafe tKSRErrorCode SetMACDW1000A(byte[] rgubMAC, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                // Same checks as SetMACEthernet: null or longer than 255 bytes is refused before
                // the relay is converted.
                if (rgubMAC == null || rgubMAC.Length > byte.MaxValue)
                    return tKSRErrorCode.KSREC_WrongParameters;
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The pinned array is read in place, with no native copy, so there is no buffer to
                // free afterwards.
                fixed (byte* pubMAC = rgubMAC)
                    result = RTLS.setMACDW1000A(_pPort, pubMAC, (byte)rgubMAC.Length, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetMACDW1000A(tDelegateResultHandlerSetMACDW1000A pResultHandlerSetMACDW1000A)
        {
            _pResultHandlerSetMACDW1000A = pResultHandlerSetMACDW1000A;
        }

        private unsafe void ResultHandlerSetMACDW1000ANative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetMACDW1000A?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes a new DW1000B MAC into the node; the node checks its length (8 bytes).
        /// </summary>
        public unsafe tKSRErrorCode SetMACDW1000B(byte[] rgubMAC, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                // Same length rule as the other MAC setters, because the length is cast to a byte.
                if (rgubMAC == null || rgubMAC.Length > byte.MaxValue)
                    return tKSRErrorCode.KSREC_WrongParameters;
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                fixed (byte* pubMAC = rgubMAC)
                    result = RTLS.setMACDW1000B(_pPort, pubMAC, (byte)rgubMAC.Length, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetMACDW1000B(tDelegateResultHandlerSetMACDW1000B pResultHandlerSetMACDW1000B)
        {
            _pResultHandlerSetMACDW1000B = pResultHandlerSetMACDW1000B;
        }

        private unsafe void ResultHandlerSetMACDW1000BNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetMACDW1000B?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Writes a new AT86 MAC into the node; the node checks its length (8 bytes).
        /// </summary>
        public unsafe tKSRErrorCode SetMACAT86(byte[] rgubMAC, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                // Same null and 255-byte checks as the other MAC setters; any array within that
                // range is sent as it is.
                if (rgubMAC == null || rgubMAC.Length > byte.MaxValue)
                    return tKSRErrorCode.KSREC_WrongParameters;
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                fixed (byte* pubMAC = rgubMAC)
                    result = RTLS.setMACAT86(_pPort, pubMAC, (byte)rgubMAC.Length, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetMACAT86(tDelegateResultHandlerSetMACAT86 pResultHandlerSetMACAT86)
        {
            _pResultHandlerSetMACAT86 = pResultHandlerSetMACAT86;
        }

        private unsafe void ResultHandlerSetMACAT86Native(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetMACAT86?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// null is rejected with KSREC_WrongParameters. An empty string is still sent, as a single
        /// terminating zero byte.
        /// </summary>
        public unsafe tKSRErrorCode SetSerialNumber(string sSerialNumber, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                if (sSerialNumber != null)
                {
                    sbyte* sSerialNumberNativeSbyte;
                    // Allocates a zero-terminated ANSI copy of the string on the unmanaged heap
                    // for the duration of the call.
                    var sSerialNumberNativeIntPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(sSerialNumber);
                    sSerialNumberNativeSbyte = (sbyte*)sSerialNumberNativeIntPtr.ToPointer();
                    // The relay is converted after the string copy. Both are released only after
                    // the native call has returned.
                    var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                    result = RTLS.setSerialNumber(_pPort, sSerialNumberNativeSbyte, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                    // This memory came from StringToHGlobalAnsi, so it must be released with
                    // FreeHGlobal and not with RTLS.free.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(new IntPtr(sSerialNumberNativeSbyte));
                    RTLS.free(pstRelayNative);
                }
                else
                    result = tKSRErrorCode.KSREC_WrongParameters;
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }

        public void SetResultHandlerSetSerialNumber(tDelegateResultHandlerSetSerialNumber pResultHandlerSetSerialNumber)
        {
            _pResultHandlerSetSerialNumber = pResultHandlerSetSerialNumber;
        }

        private unsafe void ResultHandlerSetSerialNumberNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            _pResultHandlerSetSerialNumber?.Invoke(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enKSRResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// ubFrequency is passed as a raw byte for the chosen DW1000, and enDW1000Number is cast to
        /// the native enum by its numeric value. No range check is made here.
        /// </summary>
        public unsafe tKSRErrorCode DW1000SetCalibrationFrequency(tDW1000Number enDW1000Number, byte ubFrequency, tRelay pstRelay = default(tRelay))
        {
            tKSRErrorCode result;
            if (_pPort != null)
            {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                result = RTLS.dw1000SetCalibrationFrequency(_pPort, (global::tDW1000Number)enDW1000Number, ubFrequency, pstRelayNative) == 0 ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pstRelayNative);
            }
            else
                result = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return result;
        }
    }
}

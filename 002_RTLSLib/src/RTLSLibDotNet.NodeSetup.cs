/*
 * Wraps node-setup commands of a native RTLS library so managed callers can issue them over an
 * open port and get the outcomes back through delegates. Each command method checks _pPort,
 * converts the optional managed relay to a native one, calls the matching RTLS function, frees the
 * native relay and maps the integer result to a tKSRErrorCode. That code only says whether the
 * native call returned zero. Values read back, such as roles, responder numbers, MACs, firmware
 * words or radio settings, reach the caller only through the private ...Native methods. Each of
 * those reads a delegate stored earlier by the matching SetResultHandler method and converts
 * native arguments to managed types. Those stored delegates are the state shared between the
 * setters and the result methods, so a handler must be set before its result comes in, or that
 * result is dropped.
 */
namespace RTLSLib
{
    using System;
    using System.Runtime.InteropServices;

    public partial class RTLSLibDotNet : IDisposable
    {
        /// <summary>
        /// Returns KSREC_NotInitialized without touching native code when _pPort is null. Otherwise
        /// a zero result from RTLS.setTime gives KSREC_NoError, and any nonzero value, for example
        /// 1 or -1, gives KSREC_CommandError. udwTime is passed unchanged, so its units and range
        /// are whatever the native call accepts. pstRelay may be omitted, and the parameter's
        /// default value then goes to ManagedRelayToNativeRelay.
        /// </summary>
        public unsafe tKSRErrorCode SetTime(UInt32 udwTime, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            // _pPort is the only readiness check. It guards both the relay conversion and the
            // native call, so with no port the relay is not converted at all.
            if (this._pPort != null)
            {
                // The native relay exists only for this call: it is created here and released
                // right after the command, so native code must not hold on to the pointer once
                // setTime returns.
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setTime(this._pPort, udwTime, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                // Runs on both the success and the error path, because the result of setTime only
                // chooses the error code and never skips the release.
                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            // Keeps this instance reachable until the native call and the release have finished,
            // so the garbage collector cannot reclaim it while native code is still using _pPort.
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that ResultHandlerSetTimeNative forwards to. Passing null stops
        /// those results from reaching managed code, and a later call replaces the earlier handler
        /// instead of adding to it.
        /// </summary>
        public void SetResultHandlerSetTime(tDelegateResultHandlerSetTime pResultHandlerSetTime)
        {
            this._pResultHandlerSetTime = pResultHandlerSetTime;
        }
        /// <summary>
        /// Forwards a native set-time result to the stored handler after converting the native
        /// relay and result flag to their managed forms. pRTLS and pTag are not passed on.
        /// </summary>
        private unsafe void ResultHandlerSetTimeNative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            // The field is read once into a local so that a handler cleared on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            tDelegateResultHandlerSetTime pResultHandlerSetTime = this._pResultHandlerSetTime;

            // The enum cast keeps the numeric value, so each native flag becomes the managed flag
            // with the same number. A value with no managed member still passes through as an
            // unnamed enum value.
            if (pResultHandlerSetTime != null) pResultHandlerSetTime(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            // Keeps this instance reachable until the handler has returned, since native code is
            // calling into it.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests the role but does not return it. With KSREC_NoError, the role is only available
        /// once ResultHandlerGetRangingRoleDW1000ANative receives it and passes it to the handler
        /// stored by SetResultHandlerGetRangingRoleDW1000A.
        /// </summary>
        public unsafe tKSRErrorCode GetRangingRoleDW1000A([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getRangingRoleDW1000A(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Replaces any earlier handler for role results of this variant. Null turns those results
        /// into no-ops.
        /// </summary>
        public void SetResultHandlerGetRangingRoleDW1000A(tDelegateResultHandlerGetRangingRoleDW1000A pResultHandlerGetRangingRoleDW1000A)
        {
            this._pResultHandlerGetRangingRoleDW1000A = pResultHandlerGetRangingRoleDW1000A;
        }
        /// <summary>
        /// The role arrives as the native tRangingRole and is cast by numeric value to the managed
        /// tRangingRole, so the handler sees the same number the native side reported.
        /// </summary>
        private unsafe void ResultHandlerGetRangingRoleDW1000ANative(global::tKSRResultFlag enSYRATOResultFlag, global::tRangingRole enRangingRole, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetRangingRoleDW1000A pResultHandlerGetRangingRoleDW1000A = this._pResultHandlerGetRangingRoleDW1000A;

            if (pResultHandlerGetRangingRoleDW1000A != null) pResultHandlerGetRangingRoleDW1000A(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, (tRangingRole) enRangingRole);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The managed role is cast to the native enum by numeric value. No managed check rejects a
        /// number outside the defined roles, so the native call receives whatever value was passed.
        /// </summary>
        public unsafe tKSRErrorCode SetRangingRoleDW1000A(tRangingRole enRangingRole, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setRangingRoleDW1000A(this._pPort, (global::tRangingRole) enRangingRole, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerSetRangingRoleDW1000A(tDelegateResultHandlerSetRangingRoleDW1000A pResultHandlerSetRangingRoleDW1000A)
        {
            this._pResultHandlerSetRangingRoleDW1000A = pResultHandlerSetRangingRoleDW1000A;
        }
        /// <summary>
        /// Reports only the flag and relay. The role that was written is not echoed back, so a
        /// caller that needs it must keep its own copy.
        /// </summary>
        private unsafe void ResultHandlerSetRangingRoleDW1000ANative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetRangingRoleDW1000A pResultHandlerSetRangingRoleDW1000A = this._pResultHandlerSetRangingRoleDW1000A;

            if (pResultHandlerSetRangingRoleDW1000A != null) pResultHandlerSetRangingRoleDW1000A(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same pattern as GetRangingRoleDW1000A but calls RTLS.getRangingRoleDW1000B. Its results
        /// use a separate handler field, so setting the A handler does not cover B results.
        /// </summary>
        public unsafe tKSRErrorCode GetRangingRoleDW1000B([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getRangingRoleDW1000B(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the handler for B role results only, independent of the A handler.
        /// </summary>
        public void SetResultHandlerGetRangingRoleDW1000B(tDelegateResultHandlerGetRangingRoleDW1000B pResultHandlerGetRangingRoleDW1000B)
        {
            this._pResultHandlerGetRangingRoleDW1000B = pResultHandlerGetRangingRoleDW1000B;
        }
        /// <summary>
        /// Same conversion as the A variant: relay, flag and role are converted, and pRTLS and pTag
        /// are dropped.
        /// </summary>
        private unsafe void ResultHandlerGetRangingRoleDW1000BNative(global::tKSRResultFlag enSYRATOResultFlag, global::tRangingRole enRangingRole, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetRangingRoleDW1000B pResultHandlerGetRangingRoleDW1000B = this._pResultHandlerGetRangingRoleDW1000B;

            if (pResultHandlerGetRangingRoleDW1000B != null) pResultHandlerGetRangingRoleDW1000B(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, (tRangingRole) enRangingRole);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Casts the role by numeric value for RTLS.setRangingRoleDW1000B, with no managed range
        /// check.
        /// </summary>
        public unsafe tKSRErrorCode SetRangingRoleDW1000B(tRangingRole enRangingRole, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setRangingRoleDW1000B(this._pPort, (global::tRangingRole) enRangingRole, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerSetRangingRoleDW1000B(tDelegateResultHandlerSetRangingRoleDW1000B pResultHandlerSetRangingRoleDW1000B)
        {
            this._pResultHandlerSetRangingRoleDW1000B = pResultHandlerSetRangingRoleDW1000B;
        }
        /// <summary>
        /// Delivers only the flag and relay, so the written role is not confirmed here.
        /// </summary>
        private unsafe void ResultHandlerSetRangingRoleDW1000BNative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetRangingRoleDW1000B pResultHandlerSetRangingRoleDW1000B = this._pResultHandlerSetRangingRoleDW1000B;

            if (pResultHandlerSetRangingRoleDW1000B != null) pResultHandlerSetRangingRoleDW1000B(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sends a command whose only argument besides the port is the optional relay.
        /// KSREC_NoError means only that RTLS.setRangingEventDW1000A returned zero.
        /// </summary>
        public unsafe tKSRErrorCode SetRangingEventDW1000A([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setRangingEventDW1000A(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Handler for results of SetRangingEventDW1000A. A later call overwrites it.
        /// </summary>
        public void SetResultHandlerSetRangingEventDW1000A(tDelegateResultHandlerSetRangingEventDW1000A pResultHandlerSetRangingEventDW1000A)
        {
            this._pResultHandlerSetRangingEventDW1000A = pResultHandlerSetRangingEventDW1000A;
        }
        /// <summary>
        /// Forwards the converted relay and flag. The null check on the local copy makes an unset
        /// handler a silent no-op.
        /// </summary>
        private unsafe void ResultHandlerSetRangingEventDW1000ANative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetRangingEventDW1000A pResultHandlerSetRangingEventDW1000A = this._pResultHandlerSetRangingEventDW1000A;

            if (pResultHandlerSetRangingEventDW1000A != null) pResultHandlerSetRangingEventDW1000A(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same no-payload command as the A variant, sent through RTLS.setRangingEventDW1000B.
        /// </summary>
        public unsafe tKSRErrorCode SetRangingEventDW1000B([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setRangingEventDW1000B(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerSetRangingEventDW1000B(tDelegateResultHandlerSetRangingEventDW1000B pResultHandlerSetRangingEventDW1000B)
        {
            this._pResultHandlerSetRangingEventDW1000B = pResultHandlerSetRangingEventDW1000B;
        }
        /// <summary>
        /// Forwards the B event result the same way as the A variant, using its own handler field.
        /// </summary>
        private unsafe void ResultHandlerSetRangingEventDW1000BNative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetRangingEventDW1000B pResultHandlerSetRangingEventDW1000B = this._pResultHandlerSetRangingEventDW1000B;

            if (pResultHandlerSetRangingEventDW1000B != null) pResultHandlerSetRangingEventDW1000B(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests the responder number. The number itself is not returned here and reaches
        /// managed code only through ResultHandlerGetResponderNumberDW1000ANative.
        /// </summary>
        public unsafe tKSRErrorCode GetResponderNumberDW1000A([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getResponderNumberDW1000A(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerGetResponderNumberDW1000A(tDelegateResultHandlerGetResponderNumberDW1000A pResultHandlerGetResponderNumberDW1000A)
        {
            this._pResultHandlerGetResponderNumberDW1000A = pResultHandlerGetResponderNumberDW1000A;
        }
        /// <summary>
        /// udwResponderNumber is forwarded unchanged as a UInt32, so the full range from 0 to
        /// 4294967295 reaches the handler without conversion.
        /// </summary>
        private unsafe void ResultHandlerGetResponderNumberDW1000ANative(global::tKSRResultFlag enSYRATOResultFlag, UInt32 udwResponderNumber, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetResponderNumberDW1000A pResultHandlerGetResponderNumberDW1000A = this._pResultHandlerGetResponderNumberDW1000A;

            if (pResultHandlerGetResponderNumberDW1000A != null) pResultHandlerGetResponderNumberDW1000A(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, udwResponderNumber);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// udwResponderNumber goes to the native call unchanged. No managed range check applies, so
        /// any UInt32 value is sent.
        /// </summary>
        public unsafe tKSRErrorCode SetResponderNumberDW1000A(UInt32 udwResponderNumber, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setResponderNumberDW1000A(this._pPort, udwResponderNumber, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerSetResponderNumberDW1000A(tDelegateResultHandlerSetResponderNumberDW1000A pResultHandlerSetResponderNumberDW1000A)
        {
            this._pResultHandlerSetResponderNumberDW1000A = pResultHandlerSetResponderNumberDW1000A;
        }
        /// <summary>
        /// Reports only the flag and relay, not the number that was written.
        /// </summary>
        private unsafe void ResultHandlerSetResponderNumberDW1000ANative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetResponderNumberDW1000A pResultHandlerSetResponderNumberDW1000A = this._pResultHandlerSetResponderNumberDW1000A;

            if (pResultHandlerSetResponderNumberDW1000A != null) pResultHandlerSetResponderNumberDW1000A(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same request as GetResponderNumberDW1000A, sent through RTLS.getResponderNumberDW1000B,
        /// with its own result handler.
        /// </summary>
        public unsafe tKSRErrorCode GetResponderNumberDW1000B([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getResponderNumberDW1000B(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerGetResponderNumberDW1000B(tDelegateResultHandlerGetResponderNumberDW1000B pResultHandlerGetResponderNumberDW1000B)
        {
            this._pResultHandlerGetResponderNumberDW1000B = pResultHandlerGetResponderNumberDW1000B;
        }
        /// <summary>
        /// Forwards the B responder number unchanged alongside the converted relay and flag.
        /// </summary>
        private unsafe void ResultHandlerGetResponderNumberDW1000BNative(global::tKSRResultFlag enSYRATOResultFlag, UInt32 udwResponderNumber, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetResponderNumberDW1000B pResultHandlerGetResponderNumberDW1000B = this._pResultHandlerGetResponderNumberDW1000B;

            if (pResultHandlerGetResponderNumberDW1000B != null) pResultHandlerGetResponderNumberDW1000B(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, udwResponderNumber);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Passes udwResponderNumber unchanged to RTLS.setResponderNumberDW1000B.
        /// </summary>
        public unsafe tKSRErrorCode SetResponderNumberDW1000B(UInt32 udwResponderNumber, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setResponderNumberDW1000B(this._pPort, udwResponderNumber, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerSetResponderNumberDW1000B(tDelegateResultHandlerSetResponderNumberDW1000B pResultHandlerSetResponderNumberDW1000B)
        {
            this._pResultHandlerSetResponderNumberDW1000B = pResultHandlerSetResponderNumberDW1000B;
        }
        /// <summary>
        /// Delivers only the flag and relay for the B write.
        /// </summary>
        private unsafe void ResultHandlerSetResponderNumberDW1000BNative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetResponderNumberDW1000B pResultHandlerSetResponderNumberDW1000B = this._pResultHandlerSetResponderNumberDW1000B;

            if (pResultHandlerSetResponderNumberDW1000B != null) pResultHandlerSetResponderNumberDW1000B(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Follows the same call-and-release pattern. The return value does not confirm the reset
        /// took place, only that the native call returned zero; the outcome comes later through
        /// ResultHandlerSetFactoryDefaultNative.
        /// </summary>
        public unsafe tKSRErrorCode SetFactoryDefault([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setFactoryDefault(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerSetFactoryDefault(tDelegateResultHandlerSetFactoryDefault pResultHandlerSetFactoryDefault)
        {
            this._pResultHandlerSetFactoryDefault = pResultHandlerSetFactoryDefault;
        }
        /// <summary>
        /// Forwards the reset result. Nothing else is carried, so the flag is the only sign of
        /// success.
        /// </summary>
        private unsafe void ResultHandlerSetFactoryDefaultNative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetFactoryDefault pResultHandlerSetFactoryDefault = this._pResultHandlerSetFactoryDefault;

            if (pResultHandlerSetFactoryDefault != null) pResultHandlerSetFactoryDefault(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same pattern as the other commands. KSREC_NoError reports only that RTLS.reboot accepted
        /// the request.
        /// </summary>
        public unsafe tKSRErrorCode Reboot([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.reboot(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerReboot(tDelegateResultHandlerReboot pResultHandlerReboot)
        {
            this._pResultHandlerReboot = pResultHandlerReboot;
        }
        /// <summary>
        /// Forwards the reboot result with the converted relay and flag.
        /// </summary>
        private unsafe void ResultHandlerRebootNative(global::tKSRResultFlag enSYRATOResultFlag, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerReboot pResultHandlerReboot = this._pResultHandlerReboot;

            if (pResultHandlerReboot != null) pResultHandlerReboot(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests the MAC without returning it. The bytes arrive through
        /// ResultHandlerGetDW1000AMACNative as a managed array.
        /// </summary>
        public unsafe tKSRErrorCode GetDW1000AMAC([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getDW1000AMAC(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerGetDW1000AMAC(tDelegateResultHandlerGetDW1000AMAC pResultHandlerGetDW1000AMAC)
        {
            this._pResultHandlerGetDW1000AMAC = pResultHandlerGetDW1000AMAC;
        }
        /// <summary>
        /// rgubMAC points to native memory from which exactly eight bytes are read, so the native
        /// buffer must hold at least eight bytes.
        /// </summary>
        private unsafe void ResultHandlerGetDW1000AMACNative(global::tKSRResultFlag enSYRATOResultFlag, byte *rgubMAC, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetDW1000AMAC pResultHandlerGetDW1000AMAC = this._pResultHandlerGetDW1000AMAC;

            if (pResultHandlerGetDW1000AMAC != null)
            {
                // A fresh array is made for each result, so a handler may keep it after returning
                // without a later result overwriting it. The array is only created when a handler
                // is set.
                byte[] rgubMACLocal = new byte[8];
                // When rgubMAC is null the copy is skipped and the handler still gets an
                // eight-byte array left at its default values rather than null. Handlers should
                // rely on the result flag, not on a null array, to detect failure.
                if (rgubMAC != null) Marshal.Copy((IntPtr) rgubMAC, rgubMACLocal, 0, rgubMACLocal.Length);
                pResultHandlerGetDW1000AMAC(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, rgubMACLocal);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same request as GetDW1000AMAC, sent through RTLS.getDW1000BMAC, with a separate handler.
        /// </summary>
        public unsafe tKSRErrorCode GetDW1000BMAC([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getDW1000BMAC(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerGetDW1000BMAC(tDelegateResultHandlerGetDW1000BMAC pResultHandlerGetDW1000BMAC)
        {
            this._pResultHandlerGetDW1000BMAC = pResultHandlerGetDW1000BMAC;
        }
        /// <summary>
        /// Same eight-byte copy as the A variant, read from the pointer passed in for this result.
        /// </summary>
        private unsafe void ResultHandlerGetDW1000BMACNative(global::tKSRResultFlag enSYRATOResultFlag, byte *rgubMAC, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetDW1000BMAC pResultHandlerGetDW1000BMAC = this._pResultHandlerGetDW1000BMAC;

            if (pResultHandlerGetDW1000BMAC != null)
            {
                // Allocated only when a handler is present, and a new array for each result.
                byte[] rgubMACLocal = new byte[8];
                // A null pointer leaves the array at its default values instead of failing.
                if (rgubMAC != null) Marshal.Copy((IntPtr) rgubMAC, rgubMACLocal, 0, rgubMACLocal.Length);
                pResultHandlerGetDW1000BMAC(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, rgubMACLocal);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests the MAC through RTLS.getAT86MAC. The bytes come back only through
        /// ResultHandlerGetAT86MACNative.
        /// </summary>
        public unsafe tKSRErrorCode GetAT86MAC([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getAT86MAC(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        public void SetResultHandlerGetAT86MAC(tDelegateResultHandlerGetAT86MAC pResultHandlerGetAT86MAC)
        {
            this._pResultHandlerGetAT86MAC = pResultHandlerGetAT86MAC;
        }

        /// <summary>
        /// Copies eight bytes from rgubMAC into a new managed array before calling the handler, so
        /// native memory is not touched after this method returns.
        /// </summary>
        private unsafe void ResultHandlerGetAT86MACNative(global::tKSRResultFlag enSYRATOResultFlag, byte *rgubMAC, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetAT86MAC pResultHandlerGetAT86MAC = this._pResultHandlerGetAT86MAC;

            if (pResultHandlerGetAT86MAC != null)
            {
                byte[] rgubMACLocal = new byte[8];
                // Skipped for a null pointer. The handler then receives the eight-byte array
                // unfilled.
                if (rgubMAC != null) Marshal.Copy((IntPtr) rgubMAC, rgubMACLocal, 0, rgubMACLocal.Length);
                pResultHandlerGetAT86MAC(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, rgubMACLocal);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Requests device information. The two firmware words are not returned here but are passed
        /// to the handler stored by SetResultHandlerGetInfo.
        /// </summary>
        public unsafe tKSRErrorCode GetInfo([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getInfo(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        public void SetResultHandlerGetInfo(tDelegateResultHandlerGetInfo pResultHandlerGetInfo)
        {
            this._pResultHandlerGetInfo = pResultHandlerGetInfo;
        }
        /// <summary>
        /// Both version words are forwarded unchanged. udwFirmwareVersionHighLowSub is not split
        /// into parts here, so handlers receive the raw UInt32 and must unpack it themselves.
        /// </summary>
        private unsafe void ResultHandlerGetInfoNative(global::tKSRResultFlag enSYRATOResultFlag, UInt32 udwFirmwareVersionHighLowSub, UInt32 udwFirmwareVersionBuild, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetInfo pResultHandlerGetInfo = this._pResultHandlerGetInfo;

            if (pResultHandlerGetInfo != null) pResultHandlerGetInfo(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, udwFirmwareVersionHighLowSub, udwFirmwareVersionBuild);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// enChannelMode is cast by numeric value to the native enum and picks which configuration
        /// the native call reads. The settings themselves arrive only through
        /// ResultHandlerGetDW1000ConfigurationNative.
        /// </summary>
        public unsafe tKSRErrorCode GetDW1000Configuration(tChannelMode enChannelMode, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getDW1000Configuration(this._pPort, (global::tChannelMode) enChannelMode, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        public void SetResultHandlerGetDW1000Configuration(tDelegateResultHandlerGetDW1000Configuration pResultHandlerGetDW1000Configuration)
        {
            this._pResultHandlerGetDW1000Configuration = pResultHandlerGetDW1000Configuration;
        }

        /// <summary>
        /// Passes ten radio settings through without conversion, plus the channel mode cast back to
        /// the managed enum. The mode is included so a handler can tell which channel mode the
        /// values describe.
        /// </summary>
        private unsafe void ResultHandlerGetDW1000ConfigurationNative(global::tKSRResultFlag enSYRATOResultFlag, global::tChannelMode enChannelMode, Byte ubChannelNumber, Byte ubPulseRepetitionFrequency, Byte ubTxPreambleLength, Byte ubPreambleAcquisitionChunkSize, Byte ubTxPreambleCode, Byte ubRxPreambleCode, Byte ubSFD, Byte ubDataRate, Byte ubPHRMode, UInt16 uwSFDTimeout, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerGetDW1000Configuration pResultHandlerGetDW1000Configuration = this._pResultHandlerGetDW1000Configuration;

            if (pResultHandlerGetDW1000Configuration != null) pResultHandlerGetDW1000Configuration(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, (tChannelMode) enChannelMode, ubChannelNumber, ubPulseRepetitionFrequency, ubTxPreambleLength, ubPreambleAcquisitionChunkSize, ubTxPreambleCode, ubRxPreambleCode, ubSFD, ubDataRate, ubPHRMode, uwSFDTimeout);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The ten settings go to RTLS.setDW1000Configuration in the same order in which the
        /// GetDW1000Configuration handler receives them, so values read back can be written again
        /// unchanged. No managed check limits any byte or the UInt16 timeout.
        /// </summary>
        public unsafe tKSRErrorCode SetDW1000Configuration(tChannelMode enChannelMode, Byte ubChannelNumber, Byte ubPulseRepetitionFrequency, Byte ubTxPreambleLength, Byte ubPreambleAcquisitionChunkSize, Byte ubTxPreambleCode, Byte ubRxPreambleCode, Byte ubSFD, Byte ubDataRate, Byte ubPHRMode, UInt16 uwSFDTimeout, [Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;

            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.setDW1000Configuration(this._pPort, (global::tChannelMode) enChannelMode, ubChannelNumber, ubPulseRepetitionFrequency, ubTxPreambleLength, ubPreambleAcquisitionChunkSize, ubTxPreambleCode, ubRxPreambleCode, ubSFD, ubDataRate, ubPHRMode, uwSFDTimeout, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        public void SetResultHandlerSetDW1000Configuration(tDelegateResultHandlerSetDW1000Configuration pResultHandlerSetDW1000Configuration)
        {
            this._pResultHandlerSetDW1000Configuration = pResultHandlerSetDW1000Configuration;
        }

        /// <summary>
        /// Only the channel mode is echoed back, not the values written. To see the stored
        /// settings, GetDW1000Configuration must be called for that mode.
        /// </summary>
        private unsafe void ResultHandlerSetDW1000ConfigurationNative(global::tKSRResultFlag enSYRATOResultFlag, global::tChannelMode enChannelMode, void *pRTLS, global::tRelay *pstRelay, void *pTag)
        {
            tDelegateResultHandlerSetDW1000Configuration pResultHandlerSetDW1000Configuration = this._pResultHandlerSetDW1000Configuration;

            if (pResultHandlerSetDW1000Configuration != null) pResultHandlerSetDW1000Configuration(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag) enSYRATOResultFlag, (tChannelMode) enChannelMode);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same pattern: KSREC_NotInitialized without a port, otherwise the native result of
        /// RTLS.getRangeConfigurationDW1000A mapped to NoError or CommandError, with the relay
        /// released afterwards.
        /// </summary>
        public unsafe tKSRErrorCode GetRangeConfigurationDW1000A([Optional] tRelay pstRelay)
        {
            tKSRErrorCode enSYRATOErrorCode;
            if (this._pPort != null)
            {
                global::tRelay *pstRelayNative = ManagedRelayToNativeRelay(pstRelay);

                if (RTLS.getRangeConfigurationDW1000A(this._pPort, pstRelayNative) != 0) enSYRATOErrorCode = tKSRErrorCode.KSREC_CommandError; else enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;

                RTLS.free(pstRelayNative);
            }
            else
            {
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            }

            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the handler for range-configuration results of this variant, replacing any
        /// earlier one.
        /// </summary>
        public void SetResultHandlerGetRangeConfigurationDW1000A(tDelegateResultHandlerGetRangeConfigurationDW1000A pResultHandlerGetRangeConfigurationDW1000A)
        {
            this._pResultHandlerGetRangeConfigurationDW1000A = pResultHandlerGetRangeConfigurationDW1000A;
        }
    }
}

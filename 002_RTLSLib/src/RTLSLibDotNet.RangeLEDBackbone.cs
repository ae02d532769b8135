/*
 * Exposes device commands for two range configuration sets (A and B), LED colors, patterns and
 * output function, backbone settings and node table, hardware ID, voltage and a localisation
 * counter, each as a two-step asynchronous exchange. Each public Get or Set method first checks
 * that the port handle _pPort exists. It then turns the optional managed relay into a native one,
 * issues the command through the matching native RTLS function and frees the native relay again.
 * Its return value only says whether the command could be issued. The device's answer later
 * reaches the matching private ...Native handler, which converts native enums and the relay back
 * to managed form and forwards everything to the delegate stored by the corresponding
 * SetResultHandler method, so answers are only seen if that delegate is set when they arrive.
 */
using System;
using System.Runtime.InteropServices;

namespace RTLSLib
{
    public unsafe partial class RTLSLibDotNet : IDisposable
    {
        /// <summary>GetRangeConfigurationDW1000A() result message handler
        /// </summary>
        void ResultHandlerGetRangeConfigurationDW1000ANative(global::tKSRResultFlag enKSRResultFlag, global::tChannelMode enChannelMode, UInt16 uwDiscoveryTimeout, UInt32 udwRangeInitToPollDelay, UInt32 udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, UInt32 udwPollTxToRxDelay, UInt32 udwBlinkTxToRxDelay, UInt32 udwResponseRxToTxDelay, UInt16 uwAntennaDelay, byte ubActivityCode, UInt16 uwActivityParameter, byte ubAnchorCount,
                                                        void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            // Runs when the answer to a GetRangeConfigurationDW1000A request arrives. If the
            // delegate field is null, the answer is dropped and nothing else happens apart from
            // the KeepAlive below.
            if (_pResultHandlerGetRangeConfigurationDW1000A != null)
            {
                // The native channel mode and result flag are cast to the managed enums by numeric
                // value, so each native and managed enum pair must keep the same numbering. All
                // timing, repetition and count values pass through unchanged. This instance goes
                // first so one delegate can serve several instances.
                _pResultHandlerGetRangeConfigurationDW1000A(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, (tChannelMode)enChannelMode, uwDiscoveryTimeout, udwRangeInitToPollDelay, udwFinalToPollDelay, ubRangeRepetitions, ubBlinkRepetitions, udwPollTxToRxDelay, udwBlinkTxToRxDelay, udwResponseRxToTxDelay, uwAntennaDelay, ubActivityCode, uwActivityParameter, ubAnchorCount);
            }
            // Keeps this instance reachable until the delegate has returned, so the garbage
            // collector cannot treat it as unreachable while the callback is still running.
            GC.KeepAlive(this);
        }

        /// <summary>SetRangeConfigurationDW1000A()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetRangeConfigurationDW1000A(tChannelMode enChannelMode, UInt16 uwDiscoveryTimeout, UInt32 udwRangeInitToPollDelay, UInt32 udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, UInt32 udwPollTxToRxDelay, UInt32 udwBlinkTxToRxDelay, UInt32 udwResponseRxToTxDelay, UInt16 uwAntennaDelay, byte ubActivityCode, UInt16 uwActivityParameter, byte ubAnchorCount,
                                                        tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            // Without a port handle nothing is sent, no relay is converted and
            // KSREC_NotInitialized is returned.
            if (_pPort != null)
            {
                // pstRelay defaults to null. Whatever ManagedRelayToNativeRelay returns is handed
                // to the native call and must be released with RTLS.free afterwards.
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // The channel mode goes to the native call as the native enum of the same value.
                if (0 == RTLS.setRangeConfigurationDW1000A(_pPort, (global::tChannelMode)enChannelMode, uwDiscoveryTimeout, udwRangeInitToPollDelay, udwFinalToPollDelay, ubRangeRepetitions, ubBlinkRepetitions, udwPollTxToRxDelay, udwBlinkTxToRxDelay, udwResponseRxToTxDelay, uwAntennaDelay, ubActivityCode, uwActivityParameter, ubAnchorCount, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Released right after the native call returns, on both the success and the
                // failure branch, so the native relay only has to exist for the duration of the
                // call.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            // Keeps the instance, and with it the _pPort handle it holds, reachable until the
            // native call has returned.
            GC.KeepAlive(this);
            // KSREC_NoError only means the native call returned 0 when issuing the command. The
            // outcome of the write arrives later as the result flag in
            // ResultHandlerSetRangeConfigurationDW1000ANative.
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerSetRangeConfigurationDW1000A functionality
        /// </summary>
        public void SetResultHandlerSetRangeConfigurationDW1000A(tDelegateResultHandlerSetRangeConfigurationDW1000A pResultHandlerSetRangeConfigurationDW1000A)
        {
            // Replaces any earlier delegate, and passing null makes the native handler ignore
            // later answers. The field is read when an answer arrives, not when the command is
            // sent, so the delegate stored at that moment is the one that gets called.
            _pResultHandlerSetRangeConfigurationDW1000A = pResultHandlerSetRangeConfigurationDW1000A;
        }

        /// <summary>SetRangeConfigurationDW1000A() result message handler
        /// </summary>
        void ResultHandlerSetRangeConfigurationDW1000ANative(global::tKSRResultFlag enKSRResultFlag,
                                                        void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            // Set answers carry only the result flag, with no echo of the values that were
            // written.
            if (_pResultHandlerSetRangeConfigurationDW1000A != null)
            {
                // The result flag is cast from the native to the managed enum by value, the same
                // conversion every handler in this class uses.
                _pResultHandlerSetRangeConfigurationDW1000A(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetRangeConfigurationDW1000B()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetRangeConfigurationDW1000B(tRelay pstRelay = null)
        {
            // Same issue-and-return pattern as the Set methods, but this command carries no data
            // besides the optional relay.
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Only sends the request. The configuration values come back as parameters of
                // ResultHandlerGetRangeConfigurationDW1000BNative, not through this return value.
                if (0 == RTLS.getRangeConfigurationDW1000B(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Freed on both branches after the native call, as in every command method here.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetRangeConfigurationDW1000B functionality
        /// </summary>
        public void SetResultHandlerGetRangeConfigurationDW1000B(tDelegateResultHandlerGetRangeConfigurationDW1000B pResultHandlerGetRangeConfigurationDW1000B)
        {
            // The B answer has its own delegate field, separate from the A field, so A and B
            // configurations can be routed to different delegates.
            _pResultHandlerGetRangeConfigurationDW1000B = pResultHandlerGetRangeConfigurationDW1000B;
        }

        /// <summary>GetRangeConfigurationDW1000B() result message handler
        /// </summary>
        void ResultHandlerGetRangeConfigurationDW1000BNative(global::tKSRResultFlag enKSRResultFlag, global::tChannelMode enChannelMode, UInt16 uwDiscoveryTimeout, UInt32 udwRangeInitToPollDelay, UInt32 udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, UInt32 udwPollTxToRxDelay, UInt32 udwBlinkTxToRxDelay, UInt32 udwResponseRxToTxDelay, UInt16 uwAntennaDelay, byte ubActivityCode, UInt16 uwActivityParameter, byte ubAnchorCount,
                                                        void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            // Same shape as the A handler: null delegate means the answer is dropped.
            if (_pResultHandlerGetRangeConfigurationDW1000B != null)
            {
                // The delegate's parameter order follows the native order, with the converted
                // relay inserted after this instance and before the result flag.
                _pResultHandlerGetRangeConfigurationDW1000B(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, (tChannelMode)enChannelMode, uwDiscoveryTimeout, udwRangeInitToPollDelay, udwFinalToPollDelay, ubRangeRepetitions, ubBlinkRepetitions, udwPollTxToRxDelay, udwBlinkTxToRxDelay, udwResponseRxToTxDelay, uwAntennaDelay, ubActivityCode, uwActivityParameter, ubAnchorCount);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetRangeConfigurationDW1000B()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetRangeConfigurationDW1000B(tChannelMode enChannelMode, UInt16 uwDiscoveryTimeout, UInt32 udwRangeInitToPollDelay, UInt32 udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, UInt32 udwPollTxToRxDelay, UInt32 udwBlinkTxToRxDelay, UInt32 udwResponseRxToTxDelay, UInt16 uwAntennaDelay, byte ubActivityCode, UInt16 uwActivityParameter, byte ubAnchorCount,
                                                        tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // The B variant sends the same parameter list as SetRangeConfigurationDW1000A but
                // through its own native function. The channel mode is cast to the native enum by
                // value.
                if (0 == RTLS.setRangeConfigurationDW1000B(_pPort, (global::tChannelMode)enChannelMode, uwDiscoveryTimeout, udwRangeInitToPollDelay, udwFinalToPollDelay, ubRangeRepetitions, ubBlinkRepetitions, udwPollTxToRxDelay, udwBlinkTxToRxDelay, udwResponseRxToTxDelay, uwAntennaDelay, ubActivityCode, uwActivityParameter, ubAnchorCount, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // The native relay is released whether the call returned 0 or not.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerSetRangeConfigurationDW1000B functionality
        /// </summary>
        public void SetResultHandlerSetRangeConfigurationDW1000B(tDelegateResultHandlerSetRangeConfigurationDW1000B pResultHandlerSetRangeConfigurationDW1000B)
        {
            // Storing a new delegate here affects only answers that arrive afterwards.
            _pResultHandlerSetRangeConfigurationDW1000B = pResultHandlerSetRangeConfigurationDW1000B;
        }

        /// <summary>SetRangeConfigurationDW1000B() result message handler
        /// </summary>
        void ResultHandlerSetRangeConfigurationDW1000BNative(global::tKSRResultFlag enKSRResultFlag,
                                                        void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            // Like the A variant, only the result flag comes back.
            if (_pResultHandlerSetRangeConfigurationDW1000B != null)
            {
                _pResultHandlerSetRangeConfigurationDW1000B(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetColor()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetColor(byte ubColorIndex,
                                      tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // ubColorIndex selects which color entry is read. No range check is done here, so
                // any byte from 0 to 255 is passed on unchanged.
                if (0 == RTLS.getColor(_pPort, ubColorIndex, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Released after the request has been issued, before the answer arrives, so the
                // handler receives its relay separately from the native side.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetColor functionality
        /// </summary>
        public void SetResultHandlerGetColor(tDelegateResultHandlerGetColor pResultHandlerGetColor)
        {
            // A null delegate disables delivery of GetColor answers.
            _pResultHandlerGetColor = pResultHandlerGetColor;
        }

        /// <summary>GetColor() result message handler
        /// </summary>
        void ResultHandlerGetColorNative(global::tKSRResultFlag enKSRResultFlag, byte ubColorIndex, byte ubColorR, byte ubColorG, byte ubColorB,
                                         void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            // The answer is converted only when a delegate is present, so with none set the relay
            // is never turned back into a managed object.
            if (_pResultHandlerGetColor != null)
            {
                // The answer echoes the color index together with its red, green and blue bytes,
                // so a delegate serving several outstanding GetColor requests can tell them apart
                // by ubColorIndex.
                _pResultHandlerGetColor(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, ubColorIndex, ubColorR, ubColorG, ubColorB);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetColor()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetColor(byte ubColorIndex, byte ubColorR, byte ubColorG, byte ubColorB,
                                      tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // The color components are raw bytes from 0 to 255, sent unchanged. For example,
                // index 2 with R 255, G 0 and B 0 is passed as those four bytes plus the relay.
                if (0 == RTLS.setColor(_pPort, ubColorIndex, ubColorR, ubColorG, ubColorB, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // The native relay is freed on both outcomes of the call.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerSetColor functionality
        /// </summary>
        public void SetResultHandlerSetColor(tDelegateResultHandlerSetColor pResultHandlerSetColor)
        {
            // Replaces any earlier SetColor delegate; null turns delivery off.
            _pResultHandlerSetColor = pResultHandlerSetColor;
        }

        /// <summary>SetColor() result message handler
        /// </summary>
        void ResultHandlerSetColorNative(global::tKSRResultFlag enKSRResultFlag, byte ubColorIndex,
                                         void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerSetColor != null)
            {
                // Only the result flag and the color index come back, so the delegate learns which
                // entry the result refers to but not the values written.
                _pResultHandlerSetColor(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, ubColorIndex);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetPattern()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetPattern(byte ubPatternIndex,
                                        tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // ubPatternIndex is passed on without a range check. The pattern values arrive
                // later in ResultHandlerGetPatternNative.
                if (0 == RTLS.getPattern(_pPort, ubPatternIndex, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Released after the native call, whatever it returned.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetPattern functionality
        /// </summary>
        public void SetResultHandlerGetPattern(tDelegateResultHandlerGetPattern pResultHandlerGetPattern)
        {
            // Takes effect for the next GetPattern answer that arrives.
            _pResultHandlerGetPattern = pResultHandlerGetPattern;
        }

        /// <summary>GetPattern() result message handler
        /// </summary>
        void ResultHandlerGetPatternNative(global::tKSRResultFlag enKSRResultFlag, byte ubPatternIndex, byte ubRiseDuration, byte ubOnHoldDuration, byte ubFallDuration, byte ubOffDuration, byte ubLuminosity, byte ubIterations,
                                           void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerGetPattern != null)
            {
                // Delivers the pattern index, four phase durations, luminosity and iteration count
                // as raw bytes. No units or scaling are applied to the durations here.
                _pResultHandlerGetPattern(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, ubPatternIndex, ubRiseDuration, ubOnHoldDuration, ubFallDuration, ubOffDuration, ubLuminosity, ubIterations);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetPattern()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetPattern(byte ubPatternIndex, byte ubRiseDuration, byte ubOnHoldDuration, byte ubFallDuration, byte ubOffDuration, byte ubLuminosity, byte ubIterations,
                                        tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // All seven pattern values are bytes passed through without range checks or
                // scaling, in the same order the GetPattern answer reports them.
                if (0 == RTLS.setPattern(_pPort, ubPatternIndex, ubRiseDuration, ubOnHoldDuration, ubFallDuration, ubOffDuration, ubLuminosity, ubIterations, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // The native relay is freed after the call on both branches.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerSetPattern functionality
        /// </summary>
        public void SetResultHandlerSetPattern(tDelegateResultHandlerSetPattern pResultHandlerSetPattern)
        {
            // Replaces any earlier SetPattern delegate.
            _pResultHandlerSetPattern = pResultHandlerSetPattern;
        }

        /// <summary>SetPattern() result message handler
        /// </summary>
        void ResultHandlerSetPatternNative(global::tKSRResultFlag enKSRResultFlag, byte ubPatternIndex,
                                           void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerSetPattern != null)
            {
                // The echoed pattern index lets the delegate match the answer to the entry it
                // wrote.
                _pResultHandlerSetPattern(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, ubPatternIndex);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetLEDOutputFunction()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetLEDOutputFunction(tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Only sends the request. The output function and its color and pattern indexes
                // come back through ResultHandlerGetLEDOutputFunctionNative.
                if (0 == RTLS.getLEDOutputFunction(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Released on both outcomes of the native call.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetLEDOutputFunction functionality
        /// </summary>
        public void SetResultHandlerGetLEDOutputFunction(tDelegateResultHandlerGetLEDOutputFunction pResultHandlerGetLEDOutputFunction)
        {
            // A null delegate makes the handler drop GetLEDOutputFunction answers.
            _pResultHandlerGetLEDOutputFunction = pResultHandlerGetLEDOutputFunction;
        }

        /// <summary>GetLEDOutputFunction() result message handler
        /// </summary>
        void ResultHandlerGetLEDOutputFunctionNative(global::tKSRResultFlag enKSRResultFlag, global::tLEDOutputFunction enLEDOutputFunction, byte ubColorIndex, byte ubPatternIndex,
                                                     void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerGetLEDOutputFunction != null)
            {
                // The output function is cast from the native to the managed enum by value. It
                // arrives together with the color and pattern indexes, the same three values that
                // SetLEDOutputFunction writes.
                _pResultHandlerGetLEDOutputFunction(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, (tLEDOutputFunction)enLEDOutputFunction, ubColorIndex, ubPatternIndex);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetLEDOutputFunction()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetLEDOutputFunction(tLEDOutputFunction enLEDOutputFunction, byte ubColorIndex, byte ubPatternIndex,
                                                  tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // The LED output function goes to the native call as the native enum, in the
                // same way as the channel mode.
                if (0 == RTLS.setLEDOutputFunction(_pPort, (global::tLEDOutputFunction)enLEDOutputFunction, ubColorIndex, ubPatternIndex, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Freed once the native call returns, whether or not it reported success.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerSetLEDOutputFunction functionality
        /// </summary>
        public void SetResultHandlerSetLEDOutputFunction(tDelegateResultHandlerSetLEDOutputFunction pResultHandlerSetLEDOutputFunction)
        {
            // Replaces any earlier SetLEDOutputFunction delegate.
            _pResultHandlerSetLEDOutputFunction = pResultHandlerSetLEDOutputFunction;
        }

        /// <summary>SetLEDOutputFunction() result message handler
        /// </summary>
        void ResultHandlerSetLEDOutputFunctionNative(global::tKSRResultFlag enKSRResultFlag,
                                                     void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerSetLEDOutputFunction != null)
            {
                // Only the result flag is reported; the written function and indexes are not
                // echoed.
                _pResultHandlerSetLEDOutputFunction(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetBackboneConfiguration()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetBackboneConfiguration(tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // The backbone settings are not returned here but later through
                // ResultHandlerGetBackboneConfigurationNative.
                if (0 == RTLS.getBackboneConfiguration(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Freed after the request is issued, on both branches.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetBackboneConfiguration functionality
        /// </summary>
        public void SetResultHandlerGetBackboneConfiguration(tDelegateResultHandlerGetBackboneConfiguration pResultHandlerGetBackboneConfiguration)
        {
            // Replaces any earlier GetBackboneConfiguration delegate.
            _pResultHandlerGetBackboneConfiguration = pResultHandlerGetBackboneConfiguration;
        }

        /// <summary>GetBackboneConfiguration() result message handler
        /// </summary>
        void ResultHandlerGetBackboneConfigurationNative(global::tKSRResultFlag enKSRResultFlag, byte bEnabled, UInt16 uwChannelNumber, UInt16 uwTimeoutToPoll,
                                                         void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerGetBackboneConfiguration != null)
            {
                // bEnabled is forwarded as a byte rather than a bool, so the delegate sees the raw
                // value the native side reported, next to the channel number and poll timeout.
                _pResultHandlerGetBackboneConfiguration(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, bEnabled, uwChannelNumber, uwTimeoutToPoll);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetBackboneConfiguration()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetBackboneConfiguration(byte bEnabled, UInt16 uwChannelNumber, UInt16 uwTimeoutToPoll,
                                                      tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // bEnabled is a byte passed unchanged, so any value, not only 0 or 1, reaches the
                // native call as given.
                if (0 == RTLS.setBackboneConfiguration(_pPort, bEnabled, uwChannelNumber, uwTimeoutToPoll, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // The native relay is released after the call on both outcomes.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerSetBackboneConfiguration functionality
        /// </summary>
        public void SetResultHandlerSetBackboneConfiguration(tDelegateResultHandlerSetBackboneConfiguration pResultHandlerSetBackboneConfiguration)
        {
            // Replaces any earlier SetBackboneConfiguration delegate; null disables delivery.
            _pResultHandlerSetBackboneConfiguration = pResultHandlerSetBackboneConfiguration;
        }

        /// <summary>SetBackboneConfiguration() result message handler
        /// </summary>
        void ResultHandlerSetBackboneConfigurationNative(global::tKSRResultFlag enKSRResultFlag,
                                                         void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerSetBackboneConfiguration != null)
            {
                // Only the result flag comes back for this command.
                _pResultHandlerSetBackboneConfiguration(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetBackboneNodeTable()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetBackboneNodeTable(tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Only sends the request. The node addresses arrive as a native array in
                // ResultHandlerGetBackboneNodeTableNative.
                if (0 == RTLS.getBackboneNodeTable(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetBackboneNodeTable functionality
        /// </summary>
        public void SetResultHandlerGetBackboneNodeTable(tDelegateResultHandlerGetBackboneNodeTable pResultHandlerGetBackboneNodeTable)
        {
            // The node table is only copied into managed memory when this delegate is set.
            _pResultHandlerGetBackboneNodeTable = pResultHandlerGetBackboneNodeTable;
        }

        /// <summary>GetBackboneNodeTable() result message handler
        /// </summary>
        unsafe void ResultHandlerGetBackboneNodeTableNative(global::tKSRResultFlag enKSRResultFlag, global::tMAC64* rgstMAC64, byte ubCount,
                                                     void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            // With no delegate set, the native memory behind rgstMAC64 is never read.
            if (_pResultHandlerGetBackboneNodeTable != null)
            {
                // One managed entry per reported node. With ubCount 0 the delegate receives an
                // empty array, not null.
                tMAC64[] rgstMAC64Managed = new tMAC64[ubCount];
                // The byte index cannot overflow because it stops before ubCount, which is at most
                // 255.
                for (byte ubIndex = 0; ubIndex < ubCount; ++ubIndex)
                {
                    // Each entry is a fresh tMAC64, and Marshal.Copy copies bytes into its managed
                    // array, so the array handed to the delegate does not point into native
                    // memory.
                    rgstMAC64Managed[ubIndex] = new tMAC64();
                    // Entries are read at a fixed 8-byte stride: entry 2 starts at byte offset 16
                    // from rgstMAC64. MAC64LENGTH bytes are copied from there into rgubMAC64,
                    // which must already have room for that many bytes.
                    Marshal.Copy((IntPtr)((ubIndex * 8) + (byte*)rgstMAC64), rgstMAC64Managed[ubIndex].rgubMAC64, 0, (int)tMAC64.MAC64LENGTH);
                }
                // The delegate gets the whole table in one call, after all entries have been
                // copied.
                _pResultHandlerGetBackboneNodeTable(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, rgstMAC64Managed);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetBackboneNodeTable()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public unsafe tKSRErrorCode SetBackboneNodeTable(tMAC64[] rgstMAC64,
                                                  tRelay pstRelay = null)
        {
            tKSRErrorCode enReturnValue;
            byte ubIndex, ubCount;
            UInt64* rgMAC;
            if (_pPort != null)
            {
                // These defaults describe an empty table: a null pointer with count 0 is what gets
                // sent when rgstMAC64 is null or empty.
                rgMAC = null;
                enReturnValue = tKSRErrorCode.KSREC_NoError;
                ubCount = 0;
                // A null array is accepted and treated like an empty one rather than rejected.
                if (rgstMAC64 != null)
                {
                    Int32 idwSize = rgstMAC64.Length;
                    // The count travels to the native call as a byte, so at most 255 entries fit.
                    // For example, 256 entries give KSREC_WrongParameters and nothing is sent.
                    if (byte.MaxValue >= idwSize)
                    {
                        ubCount = (byte)idwSize;
                    }
                    else
                    {
                        enReturnValue = tKSRErrorCode.KSREC_WrongParameters;
                    }
                }
                // Memory is only needed when there is at least one entry. An empty table skips
                // allocation and keeps rgMAC null.
                if ((tKSRErrorCode.KSREC_NoError == enReturnValue) && (0 != ubCount))
                {
                    try
                    {
                        // Reserves 8 bytes per entry in unmanaged memory, so 3 entries need 24
                        // bytes. AllocHGlobal reports failure by throwing OutOfMemoryException,
                        // which is turned into a null pointer below.
                        rgMAC = (UInt64*)Marshal.AllocHGlobal(8 * ubCount);
                    }
                    catch (OutOfMemoryException)
                    {
                        rgMAC = null;
                    }
                    if (null != rgMAC)
                    {
                        // Each element of rgstMAC64 and its rgubMAC64 must be non-null and hold at
                        // least 8 bytes, otherwise the copy throws.
                        for (ubIndex = 0; ubIndex < ubCount; )
                        {
                            // rgMAC is a UInt64 pointer, so adding ubIndex advances 8 bytes per
                            // entry: entry 1 starts at byte 8 and entry 2 at byte 16.
                            IntPtr pMAC64 = (IntPtr)(rgMAC + ubIndex); /* start address */
                            // Copies the first 8 bytes of each managed address; any further bytes
                            // in rgubMAC64 are ignored.
                            Marshal.Copy(rgstMAC64[ubIndex].rgubMAC64, 0, pMAC64, 8);
                            ++ubIndex;
                        }
                    }
                    else
                    {
                        // An allocation failure skips the native call entirely and returns
                        // KSREC_NoMemory.
                        enReturnValue = tKSRErrorCode.KSREC_NoMemory;
                    }
                }
                // Only reached without an earlier error, so with KSREC_WrongParameters or
                // KSREC_NoMemory no command is issued.
                if (tKSRErrorCode.KSREC_NoError == enReturnValue)
                {
                    global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                    // The unmanaged UInt64 buffer is passed as the native tMAC64 array. This
                    // relies on each native entry taking 8 bytes in the same order as the copied
                    // bytes.
                    if (0 == RTLS.setBackboneNodeTable(_pPort, (global::tMAC64*)rgMAC, ubCount, pRelay))
                     enReturnValue = tKSRErrorCode.KSREC_NoError;
                    else
                     enReturnValue = tKSRErrorCode.KSREC_CommandError;
                    // The native relay is released before the address buffer; both are freed only
                    // after the native call has returned.
                    RTLS.free(pRelay);
                }
                // Freed after the native call, whether it succeeded or failed. The null check
                // covers the empty-table and failed-allocation cases, where nothing was allocated.
                if (rgMAC != null)
                    Marshal.FreeHGlobal((IntPtr)rgMAC);
            }
            else
             enReturnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return enReturnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerSetBackboneNodeTable functionality
        /// </summary>
        public void SetResultHandlerSetBackboneNodeTable(tDelegateResultHandlerSetBackboneNodeTable pResultHandlerSetBackboneNodeTable)
        {
            // Replaces any earlier SetBackboneNodeTable delegate.
            _pResultHandlerSetBackboneNodeTable = pResultHandlerSetBackboneNodeTable;
        }

        /// <summary>SetBackboneNodeTable() result message handler
        /// </summary>
        void ResultHandlerSetBackboneNodeTableNative(global::tKSRResultFlag enKSRResultFlag,
                                                     void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerSetBackboneNodeTable != null)
            {
                // Only the result flag is reported; the written addresses are not echoed.
                _pResultHandlerSetBackboneNodeTable(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetHardwareID()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetHardwareID(tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Only sends the request; the ID arrives later in
                // ResultHandlerGetHardwareIDNative.
                if (0 == RTLS.getHardwareID(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resulHandlerGetHardwareID functionality
        /// </summary>
        public void SetResultHandlerGetHardwareID(tDelegateResultHandlerGetHardwareID pResultHandlerGetHardwareID)
        {
            // A null delegate makes the handler drop hardware ID answers.
            _pResultHandlerGetHardwareID = pResultHandlerGetHardwareID;
        }

        /// <summary>GetHardwareID() Result Message handler
        /// </summary>
        void ResultHandlerGetHardwareIDNative(global::tKSRResultFlag enKSRResultFlag, UInt32 udwHardwareID,
                                              void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerGetHardwareID != null)
            {
                // The hardware ID arrives as a raw 32-bit value and is forwarded unchanged.
                _pResultHandlerGetHardwareID(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, udwHardwareID);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetVoltage()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetVoltage(tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Only sends the request; the reading arrives later in
                // ResultHandlerGetVoltageNative.
                if (0 == RTLS.getVoltage(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerGetVoltage functionality
        /// </summary>
        public void SetResultHandlerGetVoltage(tDelegateResultHandlerGetVoltage pResultHandlerGetVoltage)
        {
            // Replaces any earlier GetVoltage delegate.
            _pResultHandlerGetVoltage = pResultHandlerGetVoltage;
        }

        /// <summary>GetVoltage() result message handler
        /// </summary>
        void ResultHandlerGetVoltageNative(global::tKSRResultFlag enKSRResultFlag, UInt16 uwVoltage,
                                           void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerGetVoltage != null)
            {
                // uwVoltage is forwarded as the raw 16-bit value; no conversion to volts happens
                // here.
                _pResultHandlerGetVoltage(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, uwVoltage);
            }
            GC.KeepAlive(this);
        }

        /// <summary>GetLocalisationCounter()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode GetLocalisationCounter(tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Only sends the request; the counter arrives later in
                // ResultHandlerGetLocalisationCounterNative.
                if (0 == RTLS.getLocalisationCounter(_pPort, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerGetLocalisationCounter functionality
        /// </summary>
        public void SetResultHandlerGetLocalisationCounter(tDelegateResultHandlerGetLocalisationCounter pResultHandlerGetLocalisationCounter)
        {
            // Replaces any earlier GetLocalisationCounter delegate.
            _pResultHandlerGetLocalisationCounter = pResultHandlerGetLocalisationCounter;
        }

        /// <summary>GetLocalisationCounter() result message handler
        /// </summary>
        void ResultHandlerGetLocalisationCounterNative(global::tKSRResultFlag enKSRResultFlag, UInt32 udwLocalisationCounter,
                                                       void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerGetLocalisationCounter != null)
            {
                // The counter is forwarded as the raw 32-bit value reported by the native side.
                _pResultHandlerGetLocalisationCounter(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag, udwLocalisationCounter);
            }
            GC.KeepAlive(this);
        }

        /// <summary>SetLocalisationCounter()
        /// </summary>
        /// <returns>KSR Error Code</returns>
        public tKSRErrorCode SetLocalisationCounter(UInt32 udwLocalisationCounter,
                                                    tRelay pstRelay = null)
        {
            tKSRErrorCode returnValue;
            if (_pPort != null)
            {
                global::tRelay* pRelay = ManagedRelayToNativeRelay(pstRelay);
                // Writes the counter value as given; any 32-bit value, including 0, is passed on
                // without checks.
                if (0 == RTLS.setLocalisationCounter(_pPort, udwLocalisationCounter, pRelay))
                 returnValue = tKSRErrorCode.KSREC_NoError;
                else
                 returnValue = tKSRErrorCode.KSREC_CommandError;
                // Released on both outcomes, as in every command method here.
                RTLS.free(pRelay);
            }
            else
             returnValue = tKSRErrorCode.KSREC_NotInitialized;
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>Set a functions that implements the resultHandlerSetLocalisationCounter functionality
        /// </summary>
        public void SetResultHandlerSetLocalisationCounter(tDelegateResultHandlerSetLocalisationCounter pResultHandlerSetLocalisationCounter)
        {
            // Replaces any earlier SetLocalisationCounter delegate; null disables delivery.
            _pResultHandlerSetLocalisationCounter = pResultHandlerSetLocalisationCounter;
        }

        /// <summary>SetLocalisationCounter() result message handler
        /// </summary>
        void ResultHandlerSetLocalisationCounterNative(global::tKSRResultFlag enKSRResultFlag,
                                                       void* pRTLS, /* Optional */ global::tRelay* pRelay, /* Optional */ void* pTag)
        {
            if (_pResultHandlerSetLocalisationCounter != null)
            {
                // Only the result flag comes back, so reading the new value needs a separate
                // GetLocalisationCounter request.
                _pResultHandlerSetLocalisationCounter(this, NativeRelayToManagedRelay(pRelay), (tKSRResultFlag)enKSRResultFlag);
            }
            GC.KeepAlive(this);
        }
    }
}

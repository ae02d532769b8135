/*
 * Wraps the native device commands for DW1000 radio calibration, continuous wave and frame modes,
 * receive and transmit, register reads and diagnostics, plus sleep control, hardware ID, backbone
 * transmit power, type number and accelerometer settings, all as instance methods of the partial
 * RTLSLibDotNet class. Each command method checks that the native port handle _pPort exists, turns
 * the optional relay into a native structure, calls the matching RTLS native function and frees
 * the native buffers it allocated before returning. The returned tKSRErrorCode only says whether
 * the command could be issued. The device's answer arrives later through a private ...Native
 * callback, which converts native enums, the relay and any data buffer into managed values and
 * passes them to the delegate stored by the matching SetResultHandler method. If no delegate is
 * stored when a callback runs, the result is dropped, so handlers should be registered before the
 * command is sent.
 */
using System;
using System.Runtime.InteropServices;

namespace RTLSLib {
    public partial class RTLSLibDotNet : IDisposable {
        /// <summary>
        /// Register Delegate to Result Handler for DW1000 Set Calibration Frequency
        /// </summary>
        public void SetResultHandlerDW1000SetCalibrationFrequency(tDelegateResultHandlerDW1000SetCalibrationFrequency pResultHandlerDW1000SetCalibrationFrequency) {
            // Stores the delegate that ResultHandlerDW1000SetCalibrationFrequencyNative invokes.
            // This is a plain field assignment, so a second call replaces the first delegate
            // rather than adding to it, and passing null switches delivery off.
            _pResultHandlerDW1000SetCalibrationFrequency = pResultHandlerDW1000SetCalibrationFrequency;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000SetCalibrationFrequency Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000SetCalibrationFrequencyNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The delegate runs only if one is registered; otherwise the device's answer is
            // discarded. The native result flag and radio number are cast by numeric value onto
            // the managed enums of the same names, and the relay pointer is turned into a managed
            // relay before the call.
            if (_pResultHandlerDW1000SetCalibrationFrequency != null)
                _pResultHandlerDW1000SetCalibrationFrequency(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number);
            
            // Marks this instance as reachable up to this point, so the garbage collector cannot
            // treat it as dead while the callback is still running on it.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// DW1000 Set Calibration TX Power
        /// </summary>
        public unsafe tKSRErrorCode DW1000SetCalibrationTxPower(tDW1000Number enDW1000Number, tChannelMode enChannelMode, uint udwTxPower, [Optional] tRelay pstRelay) {
            // Each path below assigns this exactly once before the common return, so the KeepAlive
            // call and the return run whatever the outcome.
            tKSRErrorCode enSYRATOErrorCode;
            // _pPort is the native connection handle. Without it no native call is made, no relay
            // conversion or allocation happens, and the caller gets KSREC_NotInitialized.
            if (_pPort != null) {
                // The native relay copy exists only for this call. It is handed to RTLS.free right
                // after the command returns, so no pointer to it may be kept anywhere.
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // A nonzero native return maps to KSREC_CommandError. This code only reports
                // whether the command was issued; the device's result comes later through the
                // registered result handler. The channel mode goes to native code as the native enum.
                enSYRATOErrorCode = RTLS.dw1000SetCalibrationTxPower(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, udwTxPower, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                // Runs whether the native call succeeded or failed, so neither outcome leaves the
                // relay copy behind.
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            // Placed after the native call and the free, so this instance, whose _pPort the native
            // call used, stays reachable until native code has returned.
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for DW1000 Set Calibration TX Power
        /// </summary>
        public void SetResultHandlerDW1000SetCalibrationTxPower(tDelegateResultHandlerDW1000SetCalibrationTxPower pResultHandlerDW1000SetCalibrationTxPower) {
            // Follows the same pattern as the calibration-frequency registration: the delegate set
            // last wins, and null turns delivery off.
            _pResultHandlerDW1000SetCalibrationTxPower = pResultHandlerDW1000SetCalibrationTxPower;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000SetCalibrationTxPower Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000SetCalibrationTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, global::tChannelMode enChannelMode, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // Besides the flag and radio number, this callback carries the channel mode that the
            // power setting applied to. A handler can use it to match each answer to its request
            // when several channel modes are set one after another.
            if (_pResultHandlerDW1000SetCalibrationTxPower != null)
                _pResultHandlerDW1000SetCalibrationTxPower(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number, (tChannelMode)enChannelMode);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Enable/Disable Firmware power saving routines
        /// </summary>
        public unsafe tKSRErrorCode SleepControl(byte ubControl, [Optional] tRelay pstRelay) {
            // SleepControl has the same shape as the other command methods: a port check, relay
            // conversion, native call and free, with the outcome mapped to a tKSRErrorCode.
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // ubControl is not range-checked here. Any byte value from 0 to 255 is forwarded
                // unchanged to RTLS.sleepControl, and a nonzero native return becomes
                // KSREC_CommandError.
                enSYRATOErrorCode = RTLS.sleepControl(_pPort, ubControl, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Sleep Control
        /// </summary>
        public void SetResultHandlerSleepControl(tDelegateResultHandlerSleepControl pResultHandlerSleepControl) {
            // Only one sleep-control handler is held at a time; registering another overwrites it.
            _pResultHandlerSleepControl = pResultHandlerSleepControl;
        }

        /// <summary>
        /// Native to Managed pResultHandlerSleepControl Callback function.
        /// </summary>
        private unsafe void ResultHandlerSleepControlNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The sleep-control answer carries nothing but the result flag and the relay, so the
            // handler receives just those two values after this instance.
            if (_pResultHandlerSleepControl != null)
                _pResultHandlerSleepControl(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Set HardwareID
        /// </summary>
        public unsafe tKSRErrorCode SetHardwareID(uint udwHardwareID, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The hardware ID is forwarded as the full 32-bit unsigned value with no
                // validation, so the accepted range is 0 to 4294967295 as far as this method is
                // concerned.
                enSYRATOErrorCode = RTLS.setHardwareID(_pPort, udwHardwareID, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for SetHardwareID
        /// </summary>
        public void SetResultHandlerSetHardwareID(tDelegateResultHandlerSetHardwareID pResultHandlerSetHardwareID) {
            // Setting a new delegate here affects only SetHardwareID answers that arrive after the
            // assignment.
            _pResultHandlerSetHardwareID = pResultHandlerSetHardwareID;
        }

        /// <summary>
        /// Native to Managed pResultHandlerSetHardwareID Callback function.
        /// </summary>
        private unsafe void ResultHandlerSetHardwareIDNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The handler learns only whether the ID was set, not the ID itself. A caller that
            // needs the value must keep the one it passed to SetHardwareID.
            if (_pResultHandlerSetHardwareID != null)
                _pResultHandlerSetHardwareID(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Set Backbone TxPower
        /// </summary>
        public unsafe tKSRErrorCode SetBackboneTxPower(byte ubTxPower, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // ubTxPower is sent as a raw byte from 0 to 255. No unit or scale is applied here,
                // and any interpretation is left to the device.
                enSYRATOErrorCode = RTLS.setBackboneTxPower(_pPort, ubTxPower, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for SetBackboneTxPower
        /// </summary>
        public void SetResultHandlerSetBackboneTxPower(tDelegateResultHandlerSetBackboneTxPower pResultHandlerSetBackboneTxPower) {
            // A later call overwrites the stored backbone transmit-power handler.
            _pResultHandlerSetBackboneTxPower = pResultHandlerSetBackboneTxPower;
        }

        /// <summary>
        /// Native to Managed pResultHandlerSetBackboneTxPower Callback function.
        /// </summary>
        private unsafe void ResultHandlerSetBackboneTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // Like the other set commands, this forwards only the relay and the result flag.
            if (_pResultHandlerSetBackboneTxPower != null)
                _pResultHandlerSetBackboneTxPower(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Set Type Number
        /// </summary>
        public unsafe tKSRErrorCode SetTypeNumber(string sTypeNumber, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                // A null string is refused with KSREC_WrongParameters before any native memory is
                // allocated or the relay is converted.
                if (sTypeNumber != null) {
                    // StringToHGlobalAnsi copies the text into unmanaged memory as a
                    // zero-terminated ANSI string, which the native function receives as an sbyte
                    // pointer. Characters that the current ANSI code page cannot represent may not
                    // survive the conversion.
                    var pTypeNumberNative = Marshal.StringToHGlobalAnsi(sTypeNumber);
                    var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                    enSYRATOErrorCode = RTLS.setTypeNumber(_pPort, (sbyte*)pTypeNumberNative.ToPointer(), pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                    // This buffer comes from the HGlobal allocator, so it is released with
                    // Marshal.FreeHGlobal. The relay copy on the next line goes through RTLS.free,
                    // as every relay copy in this file does, and mixing the two allocators would
                    // be wrong.
                    Marshal.FreeHGlobal(pTypeNumberNative);
                    RTLS.free(pstRelayNative);
                } else
                    enSYRATOErrorCode = tKSRErrorCode.KSREC_WrongParameters;
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Set Type Number
        /// </summary>
        public void SetResultHandlerSetTypeNumber(tDelegateResultHandlerSetTypeNumber pResultHandlerSetTypeNumber) {
            // The handler stored here receives the answer to SetTypeNumber.
            _pResultHandlerSetTypeNumber = pResultHandlerSetTypeNumber;
        }

        /// <summary>
        /// Native to Managed pResultHandlerSetTypeNumber Callback function.
        /// </summary>
        private unsafe void ResultHandlerSetTypeNumberNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The type number string is not echoed back; the handler sees only the outcome flag
            // and the relay.
            if (_pResultHandlerSetTypeNumber != null)
                _pResultHandlerSetTypeNumber(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Read DW1000 Register
        /// </summary>
        public unsafe tKSRErrorCode DW1000ReadRegister(tDW1000Number enDW1000Number, byte ubAddress, ushort uwOffset, ushort uwLength, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The address, offset and length are forwarded as given, with no checks against
                // each other. The bytes read are not returned here but arrive later through
                // ResultHandlerDW1000ReadRegisterNative.
                enSYRATOErrorCode = RTLS.dw1000ReadRegister(_pPort, (global::tDW1000Number)enDW1000Number, ubAddress, uwOffset, uwLength, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Read DW1000 Register
        /// </summary>
        public void SetResultHandlerDW1000ReadRegister(tDelegateResultHandlerDW1000ReadRegister pResultHandlerDW1000ReadRegister) {
            // The delegate set here receives the register bytes as a managed byte array.
            _pResultHandlerDW1000ReadRegister = pResultHandlerDW1000ReadRegister;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000ReadRegister Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000ReadRegisterNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, byte* pubData, uint udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // Native data is copied only when a handler is registered. Without one, no array is
            // allocated and the bytes are dropped.
            if (_pResultHandlerDW1000ReadRegister != null) {
                    // The managed array always has udwDataLength elements. For example, a length
                    // of 4 with a valid pointer gives a 4-byte array filled from native memory, a
                    // null pointer with length 4 gives four zero bytes, and a length of 0 gives an
                    // empty array, never null.
                    var pubDataManaged = new byte[udwDataLength];
                    // The handler gets a managed copy, so it can keep the array after this
                    // callback returns without holding on to the native pointer.
                    if (pubData != null && udwDataLength != 0)
                        Marshal.Copy(new IntPtr((void*)pubData), pubDataManaged, 0, (int)udwDataLength);

                _pResultHandlerDW1000ReadRegister(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number, pubDataManaged);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Start Continuous Wave mode for DW1000
        /// </summary>
        public unsafe tKSRErrorCode DW1000StartContinuousWave(tDW1000Number enDW1000Number, tChannelMode enChannelMode, ushort uwTimeoutMilliseconds, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The timeout is a 16-bit value, so the largest that can be passed is 65535, which
                // in milliseconds is about 65.5 seconds. The channel mode is cast to the native
                // enum by numeric value.
                enSYRATOErrorCode = RTLS.dw1000StartContinuousWave(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, uwTimeoutMilliseconds, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Start Continuous Wave mode for DW1000
        /// </summary>
        public void SetResultHandlerDW1000StartContinuousWave(tDelegateResultHandlerDW1000StartContinuousWave pResultHandlerDW1000StartContinuousWave) {
            // Holds the handler for the continuous-wave answer, replacing any earlier one.
            _pResultHandlerDW1000StartContinuousWave = pResultHandlerDW1000StartContinuousWave;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000StartContinuousWave Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000StartContinuousWaveNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The handler receives the radio number so that answers for different DW1000 units can
            // be told apart.
            if (_pResultHandlerDW1000StartContinuousWave != null)
                _pResultHandlerDW1000StartContinuousWave(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Start Continuous Frame mode for DW1000
        /// </summary>
        public unsafe tKSRErrorCode DW1000StartContinuousFrame(tDW1000Number enDW1000Number, tChannelMode enChannelMode, ushort uwTimeoutMilliseconds, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The only difference from DW1000StartContinuousWave is the native function
                // called; the arguments, the timeout limit and the error mapping are the same.
                enSYRATOErrorCode = RTLS.dw1000StartContinuousFrame(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, uwTimeoutMilliseconds, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Start Continuous Frame mode for DW1000
        /// </summary>
        public void SetResultHandlerDW1000StartContinuousFrame(tDelegateResultHandlerDW1000StartContinuousFrame pResultHandlerDW1000StartContinuousFrame) {
            // The continuous-frame answer gets its own delegate field, separate from the
            // continuous-wave one.
            _pResultHandlerDW1000StartContinuousFrame = pResultHandlerDW1000StartContinuousFrame;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000StartContinuousFrame Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000StartContinuousFrameNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // Forwards the flag and radio number in the same order as the continuous-wave callback
            // does.
            if (_pResultHandlerDW1000StartContinuousFrame != null)
                _pResultHandlerDW1000StartContinuousFrame(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Start RX mode for DW1000  Frame Data is Not Sent Back to the ECARD After Reception!
        /// </summary>
        public unsafe tKSRErrorCode DW1000StartRx(tDW1000Number enDW1000Number, tChannelMode enChannelMode, ushort uwTimeoutMilliseconds, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The timeout again tops out at 65535. The call only starts receive mode, and any
                // result comes back through ResultHandlerDW1000StartRxNative.
                enSYRATOErrorCode = RTLS.dw1000StartRx(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, uwTimeoutMilliseconds, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Start RX mode for DW1000  Frame Data is Not Sent Back to the ECARD After Reception!
        /// </summary>
        public void SetResultHandlerDW1000StartRx(tDelegateResultHandlerDW1000StartRx pResultHandlerDW1000StartRx) {
            // Holds the handler for receive-mode answers.
            _pResultHandlerDW1000StartRx = pResultHandlerDW1000StartRx;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000StartRx Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000StartRxNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, byte* pubData, uint udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            if (_pResultHandlerDW1000StartRx != null) {
                    // The buffer is handled the same way as in the register-read callback: an
                    // array of exactly udwDataLength bytes, copied only when the pointer is
                    // non-null and the length nonzero.
                    var pubDataManaged = new byte[udwDataLength];
                    if (pubData != null && udwDataLength != 0)
                        Marshal.Copy(new IntPtr((void*)pubData), pubDataManaged, 0, (int)udwDataLength);

                // The handler gets the flag, the radio number and the copied bytes, in that order
                // after the relay.
                _pResultHandlerDW1000StartRx(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number, pubDataManaged);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sends given frame with DW1000. 
        /// </summary>
        public unsafe tKSRErrorCode DW1000StartTx(tDW1000Number enDW1000Number, tChannelMode enChannelMode, byte[] rgubData, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                // These defaults describe an empty frame. If rgubData is null or has no elements,
                // the native call gets a null data pointer and a length of 0.
                ushort uwDataLength = 0;
                byte* pubData = null;
                // Starts as NoError so that each later step can test it and run only if nothing
                // before it failed.
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NoError;
        
                if (rgubData != null) {
                    int dwDataLength = rgubData.Length;
                    // The native length is 16-bit. For example, 127 bytes gives uwDataLength 127
                    // and 65535 bytes is still accepted, but 65536 bytes yields
                    // KSREC_WrongParameters and the command is not sent.
                    if (ushort.MaxValue >= dwDataLength)
                        uwDataLength = (ushort)dwDataLength;
                    else
                        enSYRATOErrorCode = tKSRErrorCode.KSREC_WrongParameters;
                }
                if (enSYRATOErrorCode == tKSRErrorCode.KSREC_NoError && uwDataLength != 0) {
                    // The frame buffer comes from RTLS.malloc so that it pairs with the RTLS.free
                    // at the end. Marshal.Copy then copies all uwDataLength bytes of the array
                    // into it.
                    pubData = (byte*)RTLS.malloc(uwDataLength);
                    if (pubData != null)
                        Marshal.Copy(rgubData, 0, new IntPtr((void*)pubData), uwDataLength);
                    else
                        enSYRATOErrorCode = tKSRErrorCode.KSREC_NoMemory;
                }
                
                if (enSYRATOErrorCode == tKSRErrorCode.KSREC_NoError) {
                    // The relay is converted only after validation and allocation have succeeded,
                    // so the error paths above never create a relay copy that would need
                    // releasing.
                    var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                    enSYRATOErrorCode = RTLS.dw1000StartTx(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, pubData, uwDataLength, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                    RTLS.free(pstRelayNative);
                }
                // This line is reached on every path through the initialized branch, after the
                // native call has returned. At this point pubData holds either null or the
                // RTLS.malloc result.
                RTLS.free(pubData);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Sends Blink Frame with DW1000
        /// </summary>
        public unsafe tKSRErrorCode DW1000StartTxBlink(tDW1000Number enDW1000Number, tChannelMode enChannelMode, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // A blink takes no payload and no timeout; only the radio number, channel mode and
                // relay reach the native call.
                enSYRATOErrorCode = RTLS.dw1000StartTxBlink(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Sends given frame with DW1000. 
        /// </summary>
        public void SetResultHandlerDW1000StartTx(tDelegateResultHandlerDW1000StartTx pResultHandlerDW1000StartTx) {
            // Registers the handler for the answer to DW1000StartTx.
            _pResultHandlerDW1000StartTx = pResultHandlerDW1000StartTx;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000StartTx Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000StartTxNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The transmit answer carries only the flag and radio number, not the bytes that were
            // sent.
            if (_pResultHandlerDW1000StartTx != null)
                _pResultHandlerDW1000StartTx(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// DW1000 Get Calibration Frequency
        /// </summary>
        public unsafe tKSRErrorCode DW1000GetCalibrationFrequency(tDW1000Number enDW1000Number, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // Only the radio number and relay are sent. The frequency value comes back later
                // as a byte in ResultHandlerDW1000GetCalibrationFrequencyNative.
                enSYRATOErrorCode = RTLS.dw1000GetCalibrationFrequency(_pPort, (global::tDW1000Number)enDW1000Number, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for DW1000 Get Calibration Frequency
        /// </summary>
        public void SetResultHandlerDW1000GetCalibrationFrequency(tDelegateResultHandlerDW1000GetCalibrationFrequency pResultHandlerDW1000GetCalibrationFrequency) {
            // Holds the handler that receives the calibration frequency read back from the device.
            _pResultHandlerDW1000GetCalibrationFrequency = pResultHandlerDW1000GetCalibrationFrequency;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000GetCalibrationFrequency Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000GetCalibrationFrequencyNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, byte ubFrequency, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // ubFrequency is passed through as a raw byte without conversion.
            if (_pResultHandlerDW1000GetCalibrationFrequency != null)
                _pResultHandlerDW1000GetCalibrationFrequency(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number, ubFrequency);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// DW1000 Get Calibration TX Power
        /// </summary>
        public unsafe tKSRErrorCode DW1000GetCalibrationTxPower(tDW1000Number enDW1000Number, tChannelMode enChannelMode, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // Requests the stored power for one radio and channel mode. The channel mode comes
                // back in the callback, so answers for different modes can be matched to their
                // requests.
                enSYRATOErrorCode = RTLS.dw1000GetCalibrationTxPower(_pPort, (global::tDW1000Number)enDW1000Number, (global::tChannelMode)enChannelMode, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for DW1000 Get Calibration TX Power
        /// </summary>
        public void SetResultHandlerDW1000GetCalibrationTxPower(tDelegateResultHandlerDW1000GetCalibrationTxPower pResultHandlerDW1000GetCalibrationTxPower) {
            // Holds the handler that receives the calibration transmit power read back from the
            // device.
            _pResultHandlerDW1000GetCalibrationTxPower = pResultHandlerDW1000GetCalibrationTxPower;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000GetCalibrationTxPower Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000GetCalibrationTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, global::tChannelMode enChannelMode, uint udwTxPower, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // udwTxPower is the same 32-bit unsigned type that DW1000SetCalibrationTxPower sends,
            // so a value read here can be written back unchanged.
            if (_pResultHandlerDW1000GetCalibrationTxPower != null)
                _pResultHandlerDW1000GetCalibrationTxPower(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number, (tChannelMode)enChannelMode, udwTxPower);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Enables DW1000 Diagnostics (Aoa and Frame Rate)
        /// </summary>
        public unsafe tKSRErrorCode DW1000EnableDiagnostics(tDW1000Number enDW1000Number, byte ubEnable, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // ubEnable is a byte, not a bool, and is forwarded unchanged; this method does not
                // limit it to 0 or 1.
                enSYRATOErrorCode = RTLS.dw1000EnableDiagnostics(_pPort, (global::tDW1000Number)enDW1000Number, ubEnable, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for DW1000 Enables Diagnostics (Aoa and Frame Rate)
        /// </summary>
        public void SetResultHandlerDW1000EnableDiagnostics(tDelegateResultHandlerDW1000EnableDiagnostics pResultHandlerDW1000EnableDiagnostics) {
            // Holds the handler for the enable-diagnostics answer.
            _pResultHandlerDW1000EnableDiagnostics = pResultHandlerDW1000EnableDiagnostics;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000EnableDiagnostics Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000EnableDiagnosticsNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The handler learns only whether the setting was applied, not which value was sent.
            if (_pResultHandlerDW1000EnableDiagnostics != null)
                _pResultHandlerDW1000EnableDiagnostics(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Retrieves DW1000 Diagnostics (Aoa and Frame Rate)
        /// </summary>
        public unsafe tKSRErrorCode DW1000GetDiagnostics(tDW1000Number enDW1000Number, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // Only requests the diagnostics; the eight values come back through
                // ResultHandlerDW1000GetDiagnosticsNative.
                enSYRATOErrorCode = RTLS.dw1000GetDiagnostics(_pPort, (global::tDW1000Number)enDW1000Number, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for DW1000  Retrieves DW1000 Diagnostics (Aoa and Frame Rate)
        /// </summary>
        public void SetResultHandlerDW1000GetDiagnostics(tDelegateResultHandlerDW1000GetDiagnostics pResultHandlerDW1000GetDiagnostics) {
            // Holds the handler that receives the eight diagnostic values.
            _pResultHandlerDW1000GetDiagnostics = pResultHandlerDW1000GetDiagnostics;
        }

        /// <summary>
        /// Native to Managed pResultHandlerDW1000GetDiagnostics Callback function.
        /// </summary>
        private unsafe void ResultHandlerDW1000GetDiagnosticsNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, ushort uwMaxNoise, ushort uwFirstPath, ushort uwFirstPathAmp1, ushort uwStdNoise, ushort uwFirstPathAmp2, ushort uwFirstPathAmp3, ushort uwMaxGrowthCIR, ushort uwRxPreamCount, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The eight ushort values are forwarded raw and in the order they arrive. Because they
            // share one type, a handler that takes them in the wrong order would still compile, so
            // parameter order must match this call exactly.
            if (_pResultHandlerDW1000GetDiagnostics != null)
                _pResultHandlerDW1000GetDiagnostics(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tDW1000Number)enDW1000Number, uwMaxNoise, uwFirstPath, uwFirstPathAmp1, uwStdNoise, uwFirstPathAmp2, uwFirstPathAmp3, uwMaxGrowthCIR, uwRxPreamCount);
            
            // Like every callback here, this keeps the instance reachable until the handler has
            // returned.
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Starts internal self-test for the built-in accelerometer
        /// </summary>
        public unsafe tKSRErrorCode ACCStartAutoTest([Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // The self-test command takes no arguments besides the optional relay.
                enSYRATOErrorCode = RTLS.accStartAutoTest(_pPort, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Starts internal self-test for the built-in accelerometer
        /// </summary>
        public void SetResultHandlerACCStartAutoTest(tDelegateResultHandlerACCStartAutoTest pResultHandlerACCStartAutoTest) {
            // Holds the handler that receives the self-test readings.
            _pResultHandlerACCStartAutoTest = pResultHandlerACCStartAutoTest;
        }

        /// <summary>
        /// Native to Managed pResultHandlerACCStartAutoTest Callback function.
        /// </summary>
        private unsafe void ResultHandlerACCStartAutoTestNative(global::tKSRResultFlag enSYRATOResultFlag, short swX, short swY, short swZ, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // swX, swY and swZ are signed 16-bit readings from -32768 to 32767. They are forwarded
            // without scaling, so any unit conversion is left to the handler.
            if (_pResultHandlerACCStartAutoTest != null)
                _pResultHandlerACCStartAutoTest(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, swX, swY, swZ);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Retrieves the current sensitivity setting for the built-in accelerometer
        /// </summary>
        public unsafe tKSRErrorCode ACCGetSensitivityLevel([Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // Reading the sensitivity level needs only the relay; the level comes back through
                // ResultHandlerACCGetSensitivityLevelNative.
                enSYRATOErrorCode = RTLS.accGetSensitivityLevel(_pPort, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Retrieves the current sensitivity setting for the built-in accelerometer
        /// </summary>
        public void SetResultHandlerACCGetSensitivityLevel(tDelegateResultHandlerACCGetSensitivityLevel pResultHandlerACCGetSensitivityLevel) {
            // Holds the handler for the sensitivity-level answer.
            _pResultHandlerACCGetSensitivityLevel = pResultHandlerACCGetSensitivityLevel;
        }

        /// <summary>
        /// Native to Managed pResultHandlerACCGetSensitivityLevel Callback function.
        /// </summary>
        private unsafe void ResultHandlerACCGetSensitivityLevelNative(global::tKSRResultFlag enSYRATOResultFlag, byte ubSensitivityLevel, void* pRTLS, global::tRelay* pstRelay, void* pTag) {
        
            // The level arrives as a raw byte and is forwarded unchanged, in the same form
            // ACCSetSensitivityLevel accepts.
            if (_pResultHandlerACCGetSensitivityLevel != null)
                _pResultHandlerACCGetSensitivityLevel(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, ubSensitivityLevel);
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sets the sensitivity level for the built-in accelerometer
        /// </summary>
        public unsafe tKSRErrorCode ACCSetSensitivityLevel(byte ubSensitivityLevel, [Optional] tRelay pstRelay) {
            tKSRErrorCode enSYRATOErrorCode;
            if (_pPort != null) {
                var pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
                // ubSensitivityLevel is sent as given, without a range check, so any byte value
                // from 0 to 255 reaches the native call.
                enSYRATOErrorCode = RTLS.accSetSensitivityLevel(_pPort, ubSensitivityLevel, pstRelayNative)!=0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
                RTLS.free(pstRelayNative);
            } else
                enSYRATOErrorCode = tKSRErrorCode.KSREC_NotInitialized;
            
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }

        /// <summary>
        /// Register Delegate to Result Handler for Sets the sensitivity level for the built-in accelerometer
        /// </summary>
        public void SetResultHandlerACCSetSensitivityLevel(tDelegateResultHandlerACCSetSensitivityLevel pResultHandlerACCSetSensitivityLevel) {
            // Stores the delegate for the set-sensitivity answer; a later call replaces it and
            // null clears it.
            _pResultHandlerACCSetSensitivityLevel = pResultHandlerACCSetSensitivityLevel;
        }
    }
}

/*
 * Wraps native RTLS commands for backbone role, beacon, continuous frames, node states, transmit
 * power, temperature, RFID and NFC memory reads and UWB phase correction, and turns native result
 * and event callbacks into calls on managed delegates. Each command method checks _pPort, converts
 * the optional relay to native memory, calls into RTLS, frees that memory and maps the native
 * return value to a tKSRErrorCode. The actual data arrives later through the matching ...Native
 * method, which copies native buffers and structs into managed arrays and structs and calls the
 * delegate stored by the matching Set... method. A delegate that is still null when its result or
 * event arrives means the data is dropped, so handlers should be set before commands are sent.
 */
using System;
using System.Runtime.InteropServices;

namespace RTLSLib
{
    public partial class RTLSLibDotNet : IDisposable
    {
        private unsafe void ResultHandlerACCSetSensitivityLevelNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)   //Native Method for Result of "SYRATOLib_Acceleration_SetSensitivityLevel":
                                                                                                                                                        //Wird von nativer C++-Welt aufgerufen und soll in dieser Function integrierte C#-Methode des C#-Clients auslösen
        {
            // The result flag and relay are converted to managed types only when a handler is set,
            // so an unset handler makes this a no-op.
            if (_pResultHandlerACCSetSensitivityLevel != null) _pResultHandlerACCSetSensitivityLevel(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);        //Call delegate
            GC.KeepAlive(this);                                                                                                                     //Avoid premature finalization (may be Bug in Microsoft .net framework)
        }



        /// <summary>
        /// The return value only says whether the command was accepted by the native layer; the
        /// role itself is delivered later to ResultHandlerAT86GetRoleNative.
        /// </summary>
        public unsafe tKSRErrorCode AT86GetRole(tRelay pstRelay = null)
        {
            // Without an open port no native call is made and no result callback will follow.
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            // A null pstRelay is passed through ManagedRelayToNativeRelay as well; the native
            // pointer it returns is released right after the call.
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            // Any nonzero native return is collapsed into KSREC_CommandError, so the specific
            // native error value is not passed on; zero maps to KSREC_NoError.
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.at86GetRole(this._pPort, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            // The native relay copy is only needed for the duration of the call, so it is released
            // before returning in both the success and the error case.
            RTLS.free(pstRelayNative);
            // Keeps this instance reachable until the native call that uses _pPort has returned.
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Replaces any earlier handler; passing null disables delivery of this result.
        /// </summary>
        public void SetResultHandlerAT86GetRole(tDelegateResultHandlerAT86GetRole pResultHandlerAT86GetRole)
        {
            _pResultHandlerAT86GetRole = pResultHandlerAT86GetRole;
        }
        /// <summary>
        /// The native role value is cast to the managed tBackboneRole, which relies on both enums
        /// sharing the same numeric values.
        /// </summary>
        private unsafe void ResultHandlerAT86GetRoleNative(global::tKSRResultFlag enSYRATOResultFlag, global::tBackboneRole enBackboneRole, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerAT86GetRole != null) _pResultHandlerAT86GetRole(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tBackboneRole)enBackboneRole);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The managed role is cast to the native enum by numeric value before the call.
        /// </summary>
        public unsafe tKSRErrorCode AT86SetRole(tBackboneRole enBackboneRole, tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.at86SetRole(this._pPort, (global::tBackboneRole)enBackboneRole, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Only the most recently set delegate is called; there is no multicast list kept here.
        /// </summary>
        public void SetResultHandlerAT86SetRole(tDelegateResultHandlerAT86SetRole pResultHandlerAT86SetRole)
        {
            _pResultHandlerAT86SetRole = pResultHandlerAT86SetRole;
        }
        /// <summary>
        /// This result carries no payload beyond the result flag and the relay it came through.
        /// </summary>
        private unsafe void ResultHandlerAT86SetRoleNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerAT86SetRole != null) _pResultHandlerAT86SetRole(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The beacon bytes arrive asynchronously in ResultHandlerAT86GetBeaconNative.
        /// </summary>
        public unsafe tKSRErrorCode AT86GetBeacon(tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.at86GetBeacon(this._pPort, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives the beacon byte array.
        /// </summary>
        public void SetResultHandlerAT86GetBeacon(tDelegateResultHandlerAT86GetBeacon pResultHandlerAT86GetBeacon)
        {
            _pResultHandlerAT86GetBeacon = pResultHandlerAT86GetBeacon;
        }
        /// <summary>
        /// The managed array is allocated before the handler check, so the copy work happens even
        /// when no handler is set.
        /// </summary>
        private unsafe void ResultHandlerAT86GetBeaconNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubBeacon, uint udwBeaconLength, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // The array length always equals udwBeaconLength, so a null pubBeacon with length 5
            // still yields five zero bytes; length 0 yields an empty array rather than null.
            byte[] rgubBeacon = new byte[udwBeaconLength];
            // Marshal.Copy takes a byte count here; the guard skips the copy for a null pointer or
            // zero length so the array keeps its zero contents.
            if (pubBeacon != null && udwBeaconLength != 0) Marshal.Copy((IntPtr)(void*)pubBeacon, rgubBeacon, 0, (int)udwBeaconLength);
            if (_pResultHandlerAT86GetBeacon != null) _pResultHandlerAT86GetBeacon(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, rgubBeacon);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// uwDuration is passed unchanged to the native call; its unit is not defined by the code
        /// shown.
        /// </summary>
        public unsafe tKSRErrorCode AT86StartContinuousFrame(ushort uwDuration, tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.at86StartContinuousFrame(this._pPort, uwDuration, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that is told whether the continuous frame command succeeded.
        /// </summary>
        public void SetResultHandlerAT86StartContinuousFrame(tDelegateResultHandlerAT86StartContinuousFrame pResultHandlerAT86StartContinuousFrame)
        {
            _pResultHandlerAT86StartContinuousFrame = pResultHandlerAT86StartContinuousFrame;
        }
        /// <summary>
        /// Forwards only the result flag and relay; the frame itself produces no data here.
        /// </summary>
        private unsafe void ResultHandlerAT86StartContinuousFrameNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerAT86StartContinuousFrame != null) _pResultHandlerAT86StartContinuousFrame(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The list of nodes is delivered later to ResultHandlerGetBackboneNodeStatesNative.
        /// </summary>
        public unsafe tKSRErrorCode GetBackboneNodeStates(tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.getBackboneNodeStates(this._pPort, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives the tBackboneNodes array.
        /// </summary>
        public void SetResultHandlerGetBackboneNodeStates(tDelegateResultHandlerGetBackboneNodeStates pResultHandlerGetBackboneNodeStates)
        {
            _pResultHandlerGetBackboneNodeStates = pResultHandlerGetBackboneNodeStates;
        }
        /// <summary>
        /// The nodes come as a native singly linked list through pNext; the list is walked twice,
        /// first to count, then to copy, so the managed array can be sized exactly.
        /// </summary>
        private unsafe void ResultHandlerGetBackboneNodeStatesNative(global::tKSRResultFlag enSYRATOResultFlag, stBackboneNodes* pstBackboneNodes, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // ubNodeCount is a byte, so the count is kept modulo 256; a list of 3 nodes gives 3,
            // an empty list (null head) gives 0.
            byte ubNodeCount = 0;
            // A separate cursor is used for counting so that pstBackboneNodes still points at the
            // head for the copy loop below.
            stBackboneNodes* pstNode = pstBackboneNodes;
            // A null head means an empty array is passed to the handler, not null.
            if (pstBackboneNodes != null)
            {
                do
                {
                    // Increments once per visited node; the do-while is safe because the head was
                    // checked for null above.
                    ubNodeCount = (byte)(ubNodeCount + 1);
                    pstNode = pstNode->pNext;
                }
                while (pstNode != null);
            }
            // tBackboneNodes is used as a value-type array, so each element is written in place
            // through rgstBackboneNodes[ubIndex].
            tBackboneNodes[] rgstBackboneNodes = new tBackboneNodes[ubNodeCount];
            // Walks the list again, advancing the pstBackboneNodes parameter itself, so it points
            // past the last copied node afterwards.
            for (byte ubIndex = 0; ubIndex < ubNodeCount; ubIndex++)
            {
                // The native state is cast to the managed enum by numeric value.
                rgstBackboneNodes[ubIndex].enBackboneNodeState = (tBackboneNodeState)pstBackboneNodes->enBackboneNodeState;
                // A fresh tMAC64 is created per element, so every element owns its own MAC byte
                // array.
                rgstBackboneNodes[ubIndex].stMAC64 = new tMAC64();
                // Copies tMAC64.MAC64LENGTH bytes starting at the address of the native node
                // record itself into the new MAC array.
                Marshal.Copy((IntPtr)(void*)pstBackboneNodes, rgstBackboneNodes[ubIndex].stMAC64.rgubMAC64, 0, (int)tMAC64.MAC64LENGTH);
                pstBackboneNodes = pstBackboneNodes->pNext;
            }
            // Unlike the RFID and NFC handlers, the list is converted even when no handler is set.
            if (_pResultHandlerGetBackboneNodeStates != null) _pResultHandlerGetBackboneNodeStates(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, rgstBackboneNodes);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The power value arrives in ResultHandlerGetBackboneTxPowerNative as a single byte.
        /// </summary>
        public unsafe tKSRErrorCode GetBackboneTxPower(tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.getBackboneTxPower(this._pPort, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives the transmit power byte.
        /// </summary>
        public void SetResultHandlerGetBackboneTxPower(tDelegateResultHandlerGetBackboneTxPower pResultHandlerGetBackboneTxPower)
        {
            _pResultHandlerGetBackboneTxPower = pResultHandlerGetBackboneTxPower;
        }
        /// <summary>
        /// ubTxPower is passed through unchanged, with no scaling or range check.
        /// </summary>
        private unsafe void ResultHandlerGetBackboneTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, byte ubTxPower, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerGetBackboneTxPower != null) _pResultHandlerGetBackboneTxPower(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, ubTxPower);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The chosen sensor is cast to the native enum and is echoed back with the reading in the
        /// result callback.
        /// </summary>
        public unsafe tKSRErrorCode GetTemperature(tTemperatureSensor enTemperatureSensor, tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.getTemperature(this._pPort, (global::tTemperatureSensor)enTemperatureSensor, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives sensor and temperature.
        /// </summary>
        public void SetResultHandlerGetTemperature(tDelegateResultHandlerGetTemperature pResultHandlerGetTemperature)
        {
            _pResultHandlerGetTemperature = pResultHandlerGetTemperature;
        }
        /// <summary>
        /// swTemperature is a signed 16-bit raw value forwarded unchanged; the callback also
        /// returns which sensor it belongs to, so several requests can be told apart.
        /// </summary>
        private unsafe void ResultHandlerGetTemperatureNative(global::tKSRResultFlag enSYRATOResultFlag, global::tTemperatureSensor enTemperatureSensor, short swTemperature, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerGetTemperature != null) _pResultHandlerGetTemperature(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, (tTemperatureSensor)enTemperatureSensor, swTemperature);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Bank, address and length are forwarded as given; the words read are delivered to
        /// ResultHandlerRFIDReadMemoryNative.
        /// </summary>
        public unsafe tKSRErrorCode RFIDReadMemory(byte ubMemoryBank, ushort uwMemoryAddress, ushort uwMemoryLength, tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.rfidReadMemory(this._pPort, ubMemoryBank, uwMemoryAddress, uwMemoryLength, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives the memory words as ushort[].
        /// </summary>
        public void SetResultHandlerRFIDReadMemory(tDelegateResultHandlerRFIDReadMemory pResultHandlerRFIDReadMemory)
        {
            _pResultHandlerRFIDReadMemory = pResultHandlerRFIDReadMemory;
        }
        /// <summary>
        /// udwDataLength counts 16-bit words, not bytes: a length of 4 copies 8 bytes into a
        /// four-element ushort array.
        /// </summary>
        private unsafe void ResultHandlerRFIDReadMemoryNative(global::tKSRResultFlag enSYRATOResultFlag, ushort* puwData, uint udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            // Conversion only happens when a handler is set; otherwise the native data is ignored.
            if (_pResultHandlerRFIDReadMemory != null)
            {
                // A null puwData with a nonzero length still gives an array of that many zero
                // words.
                ushort[] rguwData = new ushort[udwDataLength];
                // Marshal.Copy has no ushort[] overload; casting through object to short[] is
                // accepted by the CLR because both arrays have the same element size, so the words
                // are copied bit for bit.
                if (puwData != null && udwDataLength != 0) Marshal.Copy((IntPtr)(void*)puwData, (short[])(object)rguwData, 0, (int)udwDataLength);
                _pResultHandlerRFIDReadMemory(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, rguwData);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The block range is forwarded unchanged; the bytes read arrive in
        /// ResultHandlerNFCReadMemoryNative.
        /// </summary>
        public unsafe tKSRErrorCode NFCReadMemory(ushort uwBlockAddress, ushort uwBlockLength, tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.nfcReadMemory(this._pPort, uwBlockAddress, uwBlockLength, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives the NFC data bytes.
        /// </summary>
        public void SetResultHandlerNFCReadMemory(tDelegateResultHandlerNFCReadMemory pResultHandlerNFCReadMemory)
        {
            _pResultHandlerNFCReadMemory = pResultHandlerNFCReadMemory;
        }
        /// <summary>
        /// Same pattern as the RFID handler, but udwDataLength is a byte count.
        /// </summary>
        private unsafe void ResultHandlerNFCReadMemoryNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubData, uint udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerNFCReadMemory != null)
            {
                // Zero length yields an empty array, never null.
                byte[] rgubData = new byte[udwDataLength];
                if (pubData != null && udwDataLength != 0) Marshal.Copy((IntPtr)(void*)pubData, rgubData, 0, (int)udwDataLength);
                _pResultHandlerNFCReadMemory(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, rgubData);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The phase correction value arrives as a signed byte in
        /// ResultHandlerUWBGetPhaseCorrectionNative.
        /// </summary>
        public unsafe tKSRErrorCode UWBGetPhaseCorrection(tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.uwbGetPhaseCorrection(this._pPort, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that receives the phase correction value.
        /// </summary>
        public void SetResultHandlerUWBGetPhaseCorrection(tDelegateResultHandlerUWBGetPhaseCorrection pResultHandlerUWBGetPhaseCorrection)
        {
            _pResultHandlerUWBGetPhaseCorrection = pResultHandlerUWBGetPhaseCorrection;
        }
        /// <summary>
        /// sbPhaseCorrection is signed, so negative corrections reach the handler unchanged.
        /// </summary>
        private unsafe void ResultHandlerUWBGetPhaseCorrectionNative(global::tKSRResultFlag enSYRATOResultFlag, sbyte sbPhaseCorrection, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerUWBGetPhaseCorrection != null) _pResultHandlerUWBGetPhaseCorrection(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag, sbPhaseCorrection);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The signed value is passed to the native call without a range check.
        /// </summary>
        public unsafe tKSRErrorCode UWBSetPhaseCorrection(sbyte sbPhaseCorrection, tRelay pstRelay = null)
        {
            if (_pPort == null) return tKSRErrorCode.KSREC_NotInitialized;
            global::tRelay* pstRelayNative = ManagedRelayToNativeRelay(pstRelay);
            tKSRErrorCode enSYRATOErrorCode = ((RTLS.uwbSetPhaseCorrection(this._pPort, sbPhaseCorrection, pstRelayNative) != 0) ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError);
            RTLS.free(pstRelayNative);
            GC.KeepAlive(this);
            return enSYRATOErrorCode;
        }
        /// <summary>
        /// Stores the delegate that is told whether the new phase correction was accepted.
        /// </summary>
        public void SetResultHandlerUWBSetPhaseCorrection(tDelegateResultHandlerUWBSetPhaseCorrection pResultHandlerUWBSetPhaseCorrection)
        {
            _pResultHandlerUWBSetPhaseCorrection = pResultHandlerUWBSetPhaseCorrection;
        }
        /// <summary>
        /// Forwards only the result flag and relay of the set command.
        /// </summary>
        private unsafe void ResultHandlerUWBSetPhaseCorrectionNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag)
        {
            if (_pResultHandlerUWBSetPhaseCorrection != null) _pResultHandlerUWBSetPhaseCorrection(this, NativeRelayToManagedRelay(pstRelay), (tKSRResultFlag)enSYRATOResultFlag);
            GC.KeepAlive(this);
        }

        //EventHandlerPortClosed:
        public void SetEventHandlerPortClosed(tDelegateEventHandlerPortClosed pEventHandlerPortClosed)
        {
            // Stores the delegate that is told when the port is closed.
            _pEventHandlerPortClosed = pEventHandlerPortClosed;
        }
        private unsafe void EventHandlerPortClosedNative(void* pRTLS, void* pTag)
        {
            // The delegate is read into a local first so that a concurrent call to
            // SetEventHandlerPortClosed between the null check and the invoke cannot make the call
            // hit null.
            tDelegateEventHandlerPortClosed pEventHandlerPortClosed = _pEventHandlerPortClosed;
            if (pEventHandlerPortClosed != null) pEventHandlerPortClosed(this);
        }

        //EventHandlerRangingData:
        public void SetEventHandlerRangingData(tDelegateEventHandlerRangingData pEventHandlerRangingData)
        {
            // Stores the delegate that receives each ranging record.
            _pEventHandlerRangingData = pEventHandlerRangingData;
        }
        /// <summary>
        /// Reads the native ranging record by fixed byte offsets instead of a marshalled struct, so
        /// these offsets must match the native layout exactly.
        /// </summary>
        private unsafe void EventHandlerRangingDataNative(global::tRangingData* pstRangingData, void* pRTLS, void* pTag)
        {
            if (_pEventHandlerRangingData != null)
            {
                // A null record produces no handler call; with a debugger attached it stops
                // execution in the debugger instead.
                if (pstRangingData != null)
                {
                    tRangingData stRangingData = new tRangingData();
                    // The message format is the first four bytes of the record, offset 0.
                    stRangingData.udwMessageFormat = *(uint*)pstRangingData;
                    stRangingData.rgubAnchorID = new byte[8];
                    stRangingData.rgubTagID = new byte[8];
                    // The anchor ID is 8 bytes at offset 4 and the tag ID 8 bytes at offset 12, so
                    // the tag ID ends at offset 20, where the time of flight starts.
                    Marshal.Copy((IntPtr)(void*)((byte*)pstRangingData + 4), stRangingData.rgubAnchorID, 0, stRangingData.rgubAnchorID.Length);
                    Marshal.Copy((IntPtr)(void*)((byte*)pstRangingData + 12), stRangingData.rgubTagID, 0, stRangingData.rgubTagID.Length);
                    stRangingData.udwTimeOfFlight = *(uint*)((byte*)pstRangingData + 20);
                    stRangingData.udwRangingID = *(uint*)((byte*)pstRangingData + 24);
                    // Date time is the uint at offset 28, directly after the ranging ID at 24.
                    stRangingData.udwDateTime = *(uint*)((byte*)pstRangingData + 28);
                    // Battery voltage is a 2-byte value at offset 32; bytes 34 and 35 are skipped
                    // and the firmware version is read at offset 36.
                    stRangingData.uwBatteryVoltage = *(ushort*)((byte*)pstRangingData + 32);
                    stRangingData.udwFirmwareVersion = *(uint*)((byte*)pstRangingData + 36);
                    stRangingData.rgubSynchronisedAnchorID = new byte[8];
                    // The synchronised anchor ID is another 8-byte block, at offsets 40 to 47.
                    Marshal.Copy((IntPtr)(void*)((byte*)pstRangingData + 40), stRangingData.rgubSynchronisedAnchorID, 0, stRangingData.rgubSynchronisedAnchorID.Length);
                    // The 64-bit time of arrival starts at offset 48, directly after the
                    // synchronised anchor ID.
                    stRangingData.ulwTimeOfArrival = *(ulong*)((byte*)pstRangingData + 48);
                    stRangingData.swReceiveSignalPower = *(short*)((byte*)pstRangingData + 56);
                    stRangingData.swDW1000ADirectPathQIRatio = *(short*)((byte*)pstRangingData + 58);
                    // The A-side phase is a single signed byte at offset 60, and byte 61 is
                    // skipped before the B-side ratio at 62.
                    stRangingData.sbDW1000ASHRPhase = *((sbyte*)pstRangingData + 60);
                    stRangingData.swDW1000BDirectPathQIRatio = *(short*)((byte*)pstRangingData + 62);
                    // The B-side phase is a single signed byte at 64, followed by skipping byte 65
                    // before the 2-byte distance at 66.
                    stRangingData.sbDW1000BSHRPhase = *((sbyte*)pstRangingData + 64);
                    stRangingData.uwDW1000ADW1000BDistance = *(ushort*)((byte*)pstRangingData + 66);
                    // The antenna type is the last byte read, at offset 68.
                    stRangingData.ubAntennaType = *((byte*)pstRangingData + 68);
                    // The handler receives a fully filled managed copy, so nothing it holds points
                    // into native memory.
                    _pEventHandlerRangingData(this, stRangingData);
                }
                else if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
            }
            GC.KeepAlive(this);
        }

        //EventHandlerSnifferDataUWB:
        public void SetEventHandlerSnifferDataUWB(tDelegateEventHandlerSnifferDataUWB pEventHandlerSnifferDataUWB)
        {
            _pEventHandlerSnifferDataUWB = pEventHandlerSnifferDataUWB;
        }

        /// <summary>
        /// Produces two views of one sniffed UWB frame: the raw bytes as a byte array and the
        /// parsed fields copied from the native tSnifferDataUWB.
        /// </summary>
        private unsafe void EventHandlerSnifferDataUWBNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubSnifferDataUWB, uint udwDataLength, global::tSnifferDataUWB* pstSnifferDataUWB, void* pRTLS, void* pTag)
        {
            // Nothing is converted when no handler is set.
            if (_pEventHandlerSnifferDataUWB != null)
            {
                tSnifferDataUWB stSnifferDataUWB = new tSnifferDataUWB();
                // The raw array always has udwDataLength elements; if the pointer is null, it
                // holds zeros.
                byte[] rgubSnifferDataUWB = new byte[udwDataLength];
                // The IEEE frame is copied only inside this block, so it needs non-empty raw data
                // as well as a parsed record with a nonzero frame length.
                if (pubSnifferDataUWB != null && udwDataLength != 0)
                {
                    Marshal.Copy((IntPtr)(void*)pubSnifferDataUWB, rgubSnifferDataUWB, 0, (int)udwDataLength);
                    // A null parsed record is treated as a frame length of 0, which skips the IEEE
                    // frame copy.
                    ushort uwIEEEFrameLength = pstSnifferDataUWB != null ? pstSnifferDataUWB->uwIEEEFrameLength : (ushort)0;
                    if (uwIEEEFrameLength != 0)
                    {
                        stSnifferDataUWB.rgubIEEEFrame = new byte[uwIEEEFrameLength];
                        // Copies uwIEEEFrameLength bytes from pubIEEEFrame, e.g. 12 bytes for a
                        // frame length of 12.
                        Marshal.Copy((IntPtr)pstSnifferDataUWB->pubIEEEFrame, stSnifferDataUWB.rgubIEEEFrame, 0, pstSnifferDataUWB->uwIEEEFrameLength);
                    }
                }

                // Without a parsed record the handler still gets a default tSnifferDataUWB next to
                // the raw bytes.
                if (pstSnifferDataUWB != null)
                {
                    // Every sub-record below (range init, poll, response, final, blink) is copied
                    // whatever enFrameId holds; the code does not select by frame type.
                    stSnifferDataUWB.enFrameId = (tFrameId)pstSnifferDataUWB->enFrameId;
                    stSnifferDataUWB.ubSequenceNumber = pstSnifferDataUWB->ubSequenceNumber;
                    stSnifferDataUWB.uwSourcePanID = pstSnifferDataUWB->uwSourcePanID;
                    stSnifferDataUWB.uwDestinationPanID = pstSnifferDataUWB->uwDestinationPanID;
                    stSnifferDataUWB.ulwDateTime = pstSnifferDataUWB->ulwDateTime;
                    stSnifferDataUWB.swReceiveSignalPower = pstSnifferDataUWB->swReceiveSignalPower;
                    stSnifferDataUWB.ulwDestinationAddress = pstSnifferDataUWB->ulwDestinationAddress;
                    stSnifferDataUWB.ulwSourceAddress = pstSnifferDataUWB->ulwSourceAddress;
                    stSnifferDataUWB.enDataFunction = (tDataFunction)pstSnifferDataUWB->enDataFunction;
                    stSnifferDataUWB.stRangeInit.stBRILAVEL_SimpleRangingInitiation.uwPollDelay = pstSnifferDataUWB->stRangeInit.stBRILAVEL_SimpleRangingInitiation.uwPollDelay;
                    stSnifferDataUWB.stRangeInit.stBRILAVEL_SimpleRangingInitiation.ubBlinkRepetitions = pstSnifferDataUWB->stRangeInit.stBRILAVEL_SimpleRangingInitiation.ubBlinkRepetitions;
                    stSnifferDataUWB.stRangeInit.stBRILAVEL_SimpleRangingInitiation.ubRangeRepetitions = pstSnifferDataUWB->stRangeInit.stBRILAVEL_SimpleRangingInitiation.ubRangeRepetitions;
                    stSnifferDataUWB.stPoll.stBRILAVEL_PollWithDataChannelMode.ubChannelModeIndex = pstSnifferDataUWB->stPoll.stBRILAVEL_PollWithDataChannelMode.ubChannelModeIndex;
                    stSnifferDataUWB.stResponse.stBRILAVEL_SimpleResponse.ubActivityID = pstSnifferDataUWB->stResponse.stBRILAVEL_SimpleResponse.ubActivityID;
                    stSnifferDataUWB.stResponse.stBRILAVEL_SimpleResponse.uwActivityParameter = pstSnifferDataUWB->stResponse.stBRILAVEL_SimpleResponse.uwActivityParameter;
                    stSnifferDataUWB.stResponse.stBRILAVEL_StartDataLink.ubChannelModeIndex = pstSnifferDataUWB->stResponse.stBRILAVEL_StartDataLink.ubChannelModeIndex;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.udwLocalisationCounter = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.udwLocalisationCounter;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.udwPollTxTimestamp = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.udwPollTxTimestamp;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.udwFinalTxTimestamp = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.udwFinalTxTimestamp;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.ubAnchorCount = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.ubAnchorCount;
                    // The managed timestamp array is sized by ubAnchorCount, so a count of 3
                    // copies native entries 0 to 2 and a count of 0 yields an empty array.
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.rgudwResponseRxAnchorTimestamp = new uint[pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.ubAnchorCount];
                    for (byte ubIndex = 0; ubIndex < stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.ubAnchorCount; ubIndex++)
                    {
                        stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.rgudwResponseRxAnchorTimestamp[ubIndex] = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.rgudwResponseRxAnchorTimestamp[ubIndex];
                    }
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinalUpdateChannel.ubChannelModeIndex = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinalUpdateChannel.ubChannelModeIndex;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.udwLocalisationCounter = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinal.udwLocalisationCounter;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.udwPollTxTimestamp = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinal.udwPollTxTimestamp;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.udwFinalTxTimestamp = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinal.udwFinalTxTimestamp;
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.ubAnchorCount = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinal.ubAnchorCount;
                    // Same copy rule as for the update-channel variant, using this record's own
                    // anchor count.
                    stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.rgudwResponseRxAnchorTimestamp = new uint[pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinal.ubAnchorCount];
                    for (byte ubIndex = 0; ubIndex < stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.ubAnchorCount; ubIndex++)
                    {
                        stSnifferDataUWB.stFinal.stBRILAVEL_SimpleFinal.rgudwResponseRxAnchorTimestamp[ubIndex] = pstSnifferDataUWB->stFinal.stBRILAVEL_SimpleFinal.rgudwResponseRxAnchorTimestamp[ubIndex];
                    }
                    stSnifferDataUWB.stBlink.uwBatteryIdleVoltageTag = pstSnifferDataUWB->stBlink.uwBatteryIdleVoltageTag;
                    stSnifferDataUWB.stBlink.uwBatteryLoadVoltageTag = pstSnifferDataUWB->stBlink.uwBatteryLoadVoltageTag;
                    stSnifferDataUWB.stBlink.ubBatteryCapacityTag = pstSnifferDataUWB->stBlink.ubBatteryCapacityTag;
                    stSnifferDataUWB.stBlink.udwFirmwareVersionTag = pstSnifferDataUWB->stBlink.udwFirmwareVersionTag;
                    stSnifferDataUWB.stBlink.ubBuildnumberLOW = pstSnifferDataUWB->stBlink.ubBuildnumberLOW;
                    stSnifferDataUWB.stBlink.udwLocalisationCounter = pstSnifferDataUWB->stBlink.udwLocalisationCounter;
                    stSnifferDataUWB.stBlink.ubRepetitionCounter = pstSnifferDataUWB->stBlink.ubRepetitionCounter;
                    stSnifferDataUWB.stBlink.swAccelerationSensorX = pstSnifferDataUWB->stBlink.swAccelerationSensorX;
                    stSnifferDataUWB.stBlink.swAccelerationSensorY = pstSnifferDataUWB->stBlink.swAccelerationSensorY;
                    stSnifferDataUWB.stBlink.swAccelerationSensorZ = pstSnifferDataUWB->stBlink.swAccelerationSensorZ;
                    // The additional data length is read into a uint, and the extra block is only
                    // allocated and copied when it is nonzero.
                    uint uwAdditionalDataLength = (uint)pstSnifferDataUWB->uwAdditionalDataLength;
                    if (uwAdditionalDataLength != 0)
                    {
                        stSnifferDataUWB.rgubAdditionalData = new byte[uwAdditionalDataLength];
                        // Copies uwAdditionalDataLength bytes from pubAdditionalData into the new
                        // managed array.
                        Marshal.Copy((IntPtr)pstSnifferDataUWB->pubAdditionalData, stSnifferDataUWB.rgubAdditionalData, 0, (int)pstSnifferDataUWB->uwAdditionalDataLength);
                    }
                }
                // The handler is called whenever it is set, even with an empty raw array and a
                // default parsed record.
                _pEventHandlerSnifferDataUWB(this, (tKSRResultFlag)enSYRATOResultFlag, rgubSnifferDataUWB, stSnifferDataUWB);
            }
        }

        //EventHandlerSnifferDataBB:
        public void SetEventHandlerSnifferDataBB(tDelegateEventHandlerSnifferDataBB pEventHandlerSnifferDataBB)
        {
            // Replaces any earlier backbone sniffer handler; passing null disables it.
            _pEventHandlerSnifferDataBB = pEventHandlerSnifferDataBB;
        }
    }
}

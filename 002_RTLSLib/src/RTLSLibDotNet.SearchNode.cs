/*
 * Connects the native library's node search, node blink and sniffer-data callbacks to managed
 * code. StartSearchNode and StopSearchNode share the _csSearchNode lock and the _pSearchNode
 * handle: starting stops and deletes any running search before creating a new one, and stopping
 * deletes it and clears the field. Each found node reaches ResultHandlerFoundNodeNative through a
 * function pointer given to the native search object. That method copies the native record into a
 * managed tFoundNode and passes it to the handler stored by SetResultHandlerFoundNode, which is
 * read at each callback rather than when the search starts. Sniffer data reaches the instance
 * through EventHandlerSnifferDataBBNative, and Dispose runs Release, which calls Destroy.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace RTLSLib
{
    public partial class RTLSLibDotNet : IDisposable
    {
        #region SearchNode

        /// <summary>
        /// Native callback for sniffer data, matching tDelegateEventHandlerSnifferDataBBNative. It
        /// copies the native bytes into a new managed array so the handler gets data that no longer
        /// depends on the native buffer. It then calls the instance's sniffer handler with this
        /// instance as sender. The pRTLS and pTag arguments are not used, because the instance is
        /// already known from this.
        /// </summary>
        private unsafe void EventHandlerSnifferDataBBNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubSnifferDataBB, uint udwDataLength, void* pRTLS, void* pTag)
        {
            // With no handler set, the callback returns at once: nothing is allocated and the
            // native data is dropped.
            if (_pEventHandlerSnifferDataBB != null)
            {
                // The array takes the reported length even when the pointer is null. With length 0
                // the handler gets an empty array, never null. With a null pointer and length 8 it
                // gets eight zero bytes.
                byte[] bufferSnifferDataBB = new byte[udwDataLength];

                // The copy runs only with a real source and a positive length, so a null pointer
                // is never read.
                if (pubSnifferDataBB != null && udwDataLength != 0)
                {
                    // The native uint length is cast to int for Marshal.Copy, and exactly
                    // udwDataLength bytes are copied from the start of the native buffer.
                    Marshal.Copy((IntPtr)pubSnifferDataBB, bufferSnifferDataBB, 0, (int)udwDataLength);
                }

                // The native result flag is converted to the managed tKSRResultFlag by its numeric
                // value, so both enums must keep the same numbering.
                _pEventHandlerSnifferDataBB(this, (tKSRResultFlag)enSYRATOResultFlag, bufferSnifferDataBB);
            }
        }

        #region Functions

        /// <summary>
        /// Starts the node search; each node found is reported to the handler set with
        /// SetResultHandlerFoundNode. A search still running is stopped first.
        /// </summary>
        public static unsafe tKSRErrorCode StartSearchNode()
        {
            // Uses the same lock as StopSearchNode, so a start and a stop never work on
            // _pSearchNode at the same time.
            lock (_csSearchNode)
            {
                // Stops the earlier native search before deleting it, so only one search object is
                // live at a time and the old one is not leaked.
                if (_pSearchNode != null)
                {
                    RTLS.stopSearch(_pSearchNode);
                    RTLS.delete((void*)_pSearchNode);
                }
                // Passes the native-signature wrapper, not the managed handler, to the search
                // object. The wrapper delegate lives in a field, so it stays reachable while
                // native code holds its pointer. The managed handler can then be swapped freely,
                // because the wrapper reads it on every call.
                _pSearchNode = RTLS.newCSearchNode((void*)Marshal.GetFunctionPointerForDelegate(_pResultHandlerFoundNodeNative));

                // A null result from newCSearchNode leaves _pSearchNode null and is reported as
                // KSREC_CommandError. A later StopSearchNode then has nothing to delete.
                return _pSearchNode != null ? tKSRErrorCode.KSREC_NoError : tKSRErrorCode.KSREC_CommandError;
            }
        }

        /// <summary>
        /// Lets the node with this Ethernet MAC (6 bytes) blink ubCount times, so that it can be
        /// found on site.
        /// </summary>
        public static unsafe tKSRErrorCode BlinkNode(byte[] rgubMACAddress, byte ubCount)
        {
            // The MAC is checked before any native work. Null, or a length such as 8, returns
            // KSREC_WrongParameters without locking or creating the blink object.
            if (rgubMACAddress == null || rgubMACAddress.Length != 6) return tKSRErrorCode.KSREC_WrongParameters;

            lock (_csBlinkNode)
            {
                // The blink object is created on first use and then kept. Every later call under
                // _csBlinkNode reuses the same native instance.
                if (_pBlinkNode == null) _pBlinkNode = RTLS.newCBlinkNode();

                // fixed pins the managed MAC array for the native call, so the pointer stays valid
                // while blinkNode reads the six bytes. The native return value counts as success
                // only when it is 0. Any nonzero value becomes KSREC_CommandError.
                fixed (byte* pubMACAddress = rgubMACAddress)
                    return RTLS.blinkNode(_pBlinkNode, pubMACAddress, ubCount) != 0 ? tKSRErrorCode.KSREC_CommandError : tKSRErrorCode.KSREC_NoError;
            }
        }

        /// <summary>
        /// The version of the native library.
        /// </summary>
        public static unsafe void GetLibraryVersion(ref ushort uwMajor, ref ushort uwMinor, ref ushort uwSub, ref uint udwBuild)
        {
            // The native call writes through pointers, so it gets the addresses of stack locals.
            // The values are then copied into the ref parameters, and whatever the caller passed
            // in is overwritten.
            ushort uwNativeMajor, uwNativeMinor, uwNativeSub;
            uint udwNativeBuild;
            RTLS.getLibraryVersion(&uwNativeMajor, &uwNativeMinor, &uwNativeSub, &udwNativeBuild);
            uwMajor = uwNativeMajor;
            uwMinor = uwNativeMinor;
            uwSub = uwNativeSub;
            udwBuild = udwNativeBuild;
        }

        /// <summary>
        /// Stops and deletes the current native search, if one exists, under the same lock as
        /// StartSearchNode. It always returns KSREC_NoError, including when no search was running
        /// or creation had failed. Calling it twice is harmless: the second call finds a null
        /// handle and only clears the field again.
        /// </summary>
        public static unsafe tKSRErrorCode StopSearchNode()
        {
            Monitor.Enter(_csSearchNode);

            // Works on a local copy of the handle, so the stop and delete steps use one pointer
            // value.
            CSearchNode* pSearchNode = _pSearchNode;

            if (pSearchNode != null)
            {
                RTLS.stopSearch(pSearchNode);
                RTLS.delete((void*)pSearchNode);
            }

            // Clearing the field after the delete keeps a later StartSearchNode or StopSearchNode
            // from stopping or deleting the freed object again.
            _pSearchNode = null;
            Monitor.Exit(_csSearchNode);

            return tKSRErrorCode.KSREC_NoError;
        }

        #endregion

        #region SetResultHandler delegates

        /// <summary>
        /// Managed form of the found-node callback. It takes the copied tFoundNode by value, with
        /// no sender, because the node search is static and not tied to an instance.
        /// </summary>
        public delegate void tDelegateResultHandlerFoundNode(tFoundNode pstFoundNode);
        /// <summary>
        /// Cdecl makes the function pointer built from this delegate use the C calling convention
        /// the native callback expects, not the platform default for delegates. The native side
        /// passes only a pointer to its node record.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerFoundNodeNative([In] global::tFoundNode* pstFoundNode);

        #endregion

        #region SetResultHandler

        /// <summary>
        /// Replaces any earlier handler, and passing null stops results from being forwarded. The
        /// field is read by ResultHandlerFoundNodeNative on every found node, so a change takes
        /// effect on the next callback, even during a running search.
        /// </summary>
        public static void SetResultHandlerFoundNode(tDelegateResultHandlerFoundNode pResultHandlerFoundNode)
        {
            _pResultHandlerFoundNode = pResultHandlerFoundNode;
        }

        /// <summary>
        /// Static receiver for found nodes. It turns the native record into a managed tFoundNode
        /// that holds its own arrays and string, then hands that to the stored handler.
        /// </summary>
        private static unsafe void ResultHandlerFoundNodeNative(global::tFoundNode* pstFoundNode)
        {
            // A missing handler or a null record ends the callback before any native memory is
            // read.
            if (_pResultHandlerFoundNode != null && pstFoundNode != null)
            {

                tFoundNode stFoundNode = new tFoundNode();

                // The arrays get fixed sizes: 4 bytes for each IPv4 address, mask and gateway, and
                // 6 for the Ethernet MAC. Each copy below reads exactly that many bytes from the
                // native record.
                stFoundNode.rgubIPAddress = new byte[4];
                stFoundNode.rgubSubnetMask = new byte[4];
                stFoundNode.rgubGateway = new byte[4];
                stFoundNode.rgubMACAddress = new byte[6];

                Marshal.Copy((IntPtr)pstFoundNode->rgubIPAddress, stFoundNode.rgubIPAddress, 0, 4);
                Marshal.Copy((IntPtr)pstFoundNode->rgubSubnetMask, stFoundNode.rgubSubnetMask, 0, 4);
                Marshal.Copy((IntPtr)pstFoundNode->rgubGateway, stFoundNode.rgubGateway, 0, 4);
                Marshal.Copy((IntPtr)pstFoundNode->rgubMACAddress, stFoundNode.rgubMACAddress, 0, 6);

                // The hostname becomes a new managed string, read from the native pointer up to
                // its terminating null character.
                stFoundNode.pcHostname = new string(pstFoundNode->pcHostname);
                stFoundNode.bDHCP = pstFoundNode->bDHCP;
                // Both firmware version words are passed through unchanged as raw uint values.
                stFoundNode.udwFirmwareVersionHighLowSub = pstFoundNode->udwFirmwareVersionHighLowSub;
                stFoundNode.udwFirmwareVersionBuild = pstFoundNode->udwFirmwareVersionBuild;
                // The connectable state is converted by its numeric value, so both enum
                // definitions must stay in step.
                stFoundNode.enConnectable = (tConnectable)pstFoundNode->enConnectable;

                // The handler runs on whatever thread the native library uses for the callback,
                // while the native record is still valid. The copy it receives stays valid after
                // the callback returns.
                _pResultHandlerFoundNode(stFoundNode);
            }
        }

        #endregion

        #endregion

        #region Delegates

        /// <summary>
        /// Each public delegate is the managed form of a callback, and the Cdecl delegate after it
        /// matches the native signature. The managed forms take the instance and relay first and
        /// use arrays and strings. The native forms take raw pointers and lengths, and put pRTLS,
        /// the relay pointer and pTag last. Any wrapper that converts between a pair must remap the
        /// arguments in that order.
        /// </summary>
        public delegate void tDelegateEventHandlerPortClosed(RTLSLibDotNet pRTLS);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateEventHandlerPortClosedNative(void* pRTLS, void* pTag);

        public delegate void tDelegateEventHandlerRangingData(RTLSLibDotNet pRTLS, tRangingData pstRangingData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateEventHandlerRangingDataNative(global::tRangingData* pstRangingData, void* pRTLS, void* pTag);

        /// <summary>
        /// EventHandlerSnifferDataBBNative above matches this native pair. Its byte pointer and
        /// uint length become the managed byte array.
        /// </summary>
        public delegate void tDelegateEventHandlerSnifferDataBB(RTLSLibDotNet pRTLS, tKSRResultFlag enSYRATOResultFlag, byte[] rgubSnifferDataBB);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateEventHandlerSnifferDataBBNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubSnifferDataBB, uint udwSnifferDataBBLength, void* pRTLS, void* pTag);

        /// <summary>
        /// Beside the raw bytes, the native form passes a pointer to a tSnifferDataUWB record,
        /// which the managed form receives as a tSnifferDataUWB value.
        /// </summary>
        public delegate void tDelegateEventHandlerSnifferDataUWB(RTLSLibDotNet pRTLS, tKSRResultFlag enSYRATOResultFlag, byte[] rgubSnifferDataUWB, tSnifferDataUWB pstSnifferDataUWB);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateEventHandlerSnifferDataUWBNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubSnifferDataUWB, uint udwSnifferDataUWBLength, global::tSnifferDataUWB* pstSnifferDataUWB, void* pRTLS, void* pTag);

        public delegate void tDelegateResultHandlerACCGetSensitivityLevel(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte ubSensitivityLevel);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerACCGetSensitivityLevelNative(global::tKSRResultFlag enSYRATOResultFlag, byte ubSensitivityLevel, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerACCSetSensitivityLevel(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerACCSetSensitivityLevelNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerACCStartAutoTest(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, short swX, short swY, short swZ);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerACCStartAutoTestNative(global::tKSRResultFlag enSYRATOResultFlag, short swX, short swY, short swZ, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerAT86GetBeacon(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte[] rgubBeacon);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerAT86GetBeaconNative(global::tKSRResultFlag enSYRATOResultFlag, byte* pubBeacon, uint udwBeaconLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerAT86GetRole(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tBackboneRole enBackboneRole);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerAT86GetRoleNative(global::tKSRResultFlag enSYRATOResultFlag, global::tBackboneRole enBackboneRole, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerAT86SetRole(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerAT86SetRoleNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerAT86StartContinuousFrame(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerAT86StartContinuousFrameNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Custom command results carry a command id and a data length typed as ushort, unlike the
        /// uint lengths of the other byte-pointer callbacks.
        /// </summary>
        public delegate void tDelegateResultHandlerCustomCommand(RTLSLibDotNet pRTLS, tRelay pstRelay, byte ubResultCommandId, byte[] rgubData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerCustomCommandNative(byte ubResultCommandId, byte* pubData, ushort uwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000EnableDiagnostics(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000EnableDiagnosticsNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000GetCalibrationFrequency(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number, byte ubFrequency);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000GetCalibrationFrequencyNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, byte ubFrequency, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000GetCalibrationTxPower(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number, tChannelMode enChannelMode, uint udwTxPower);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000GetCalibrationTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, global::tChannelMode enChannelMode, uint udwTxPower, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000GetDiagnostics(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number, ushort uwMaxNoise, ushort uwFirstPath, ushort uwFirstPathAmp1, ushort uwStdNoise, ushort uwFirstPathAmp2, ushort uwFirstPathAmp3, ushort uwMaxGrowthCIR, ushort uwRxPreamCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000GetDiagnosticsNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, ushort uwMaxNoise, ushort uwFirstPath, ushort uwFirstPathAmp1, ushort uwStdNoise, ushort uwFirstPathAmp2, ushort uwFirstPathAmp3, ushort uwMaxGrowthCIR, ushort uwRxPreamCount, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000ReadRegister(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number, byte[] rgubData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000ReadRegisterNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, byte* pubData, uint udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000SetCalibrationFrequency(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000SetCalibrationFrequencyNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000SetCalibrationTxPower(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number, tChannelMode enChannelMode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000SetCalibrationTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, global::tChannelMode enChannelMode, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000StartContinuousFrame(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000StartContinuousFrameNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000StartContinuousWave(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000StartContinuousWaveNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000StartRx(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number, byte[] pubRxData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000StartRxNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, byte* pubData, uint udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerDW1000StartTx(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tDW1000Number enDW1000Number);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerDW1000StartTxNative(global::tKSRResultFlag enSYRATOResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerFirmwareUpdateFlash(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerFirmwareUpdateFlashNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerFirmwareUpdatePrepare(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, uint udwMaxDataSize, uint udwOffset, uint udwLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerFirmwareUpdatePrepareNative(global::tKSRResultFlag enSYRATOResultFlag, uint udwMaxDataSize, uint udwOffset, uint udwLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerFirmwareUpdateTransmitData(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerFirmwareUpdateTransmitDataNative(global::tKSRResultFlag enSYRATOResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The native MAC callbacks pass a byte pointer with no length, so the size of the managed
        /// array must come from a fixed MAC size, not from the callback arguments.
        /// </summary>
        public delegate void tDelegateResultHandlerGetAT86MAC(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte[] rgubMAC);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetAT86MACNative(global::tKSRResultFlag enSYRATOResultFlag, byte* rgubMAC, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetAccelerationMaxHold(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, short swX, short swY, short swZ);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetAccelerationMaxHoldNative(global::tKSRResultFlag enSYRATOResultFlag, short swX, short swY, short swZ, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetBackboneConfiguration(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte bEnabled, ushort uwChannelNumber, ushort uwTimeoutToPoll);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetBackboneConfigurationNative(global::tKSRResultFlag enSYRATOResultFlag, byte bEnabled, ushort uwChannelNumber, ushort uwTimeoutToPoll, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The native node-state callback passes one stBackboneNodes pointer with no count, while
        /// the managed form expects a tBackboneNodes array. The element count has to come from that
        /// native record.
        /// </summary>
        public delegate void tDelegateResultHandlerGetBackboneNodeStates(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tBackboneNodes[] rgubBackboneNodes);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetBackboneNodeStatesNative(global::tKSRResultFlag enSYRATOResultFlag, stBackboneNodes* pstBackboneNodes, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Here the native side gives ubCount with the tMAC64 pointer, and that count sets the
        /// length of the managed rgstMAC64 array.
        /// </summary>
        public delegate void tDelegateResultHandlerGetBackboneNodeTable(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tMAC64[] rgstMAC64);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetBackboneNodeTableNative(global::tKSRResultFlag enSYRATOResultFlag, global::tMAC64* rgstMAC64, byte ubCount, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetBackboneTxPower(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte ubTxPower);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetBackboneTxPowerNative(global::tKSRResultFlag enSYRATOResultFlag, byte ubTxPower, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetColor(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte ubColorIndex, byte ubColorR, byte ubColorG, byte ubColorB);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetColorNative(global::tKSRResultFlag enSYRATOResultFlag, byte ubColorIndex, byte ubColorR, byte ubColorG, byte ubColorB, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetDW1000AMAC(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte[] rgubMAC);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetDW1000AMACNative(global::tKSRResultFlag enSYRATOResultFlag, byte* rgubMAC, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetDW1000BMAC(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte[] rgubMAC);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetDW1000BMACNative(global::tKSRResultFlag enSYRATOResultFlag, byte* rgubMAC, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetDW1000Configuration(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tChannelMode enChannelMode, byte ubChannelNumber, byte ubPulseRepetitionFrequency, byte ubTxPreambleLength, byte ubPreambleAcquisitionChunkSize, byte ubTxPreambleCode, byte ubRxPreambleCode, byte ubSFD, byte ubDataRate, byte ubPHRMode, ushort uwSFDTimeout);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetDW1000ConfigurationNative(global::tKSRResultFlag enSYRATOResultFlag, global::tChannelMode enChannelMode, byte ubChannelNumber, byte ubPulseRepetitionFrequency, byte ubTxPreambleLength, byte ubPreambleAcquisitionChunkSize, byte ubTxPreambleCode, byte ubRxPreambleCode, byte ubSFD, byte ubDataRate, byte ubPHRMode, ushort uwSFDTimeout, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetHardwareID(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, uint udwHardwareID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetHardwareIDNative(global::tKSRResultFlag enSYRATOResultFlag, uint udwHardwareID, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetInfo(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, uint udwFirmwareVersionHighLowSub, uint udwFirmwareVersionBuild);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetInfoNative(global::tKSRResultFlag enSYRATOResultFlag, uint udwFirmwareVersionHighLowSub, uint udwFirmwareVersionBuild, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetLEDOutputFunction(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tLEDOutputFunction enLEDOutputFunction, byte ubColorIndex, byte ubPatternIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetLEDOutputFunctionNative(global::tKSRResultFlag enSYRATOResultFlag, global::tLEDOutputFunction enLEDOutputFunction, byte ubColorIndex, byte ubPatternIndex, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetLocalisationCounter(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, uint udwLocalisationCounter);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetLocalisationCounterNative(global::tKSRResultFlag enSYRATOResultFlag, uint udwLocalisationCounter, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Network information arrives as four native byte pointers and a hostname sbyte pointer.
        /// The managed form takes byte arrays and a string, like the conversion done in
        /// ResultHandlerFoundNodeNative.
        /// </summary>
        public delegate void tDelegateResultHandlerGetNetworkInformation(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte[] rgubIPAddress, byte[] rgubSubnetMask, byte[] rgubGateway, byte[] rgubMAC, string pcHostname, byte bDHCP, uint udwKeepAliveTime);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetNetworkInformationNative(global::tKSRResultFlag enSYRATOResultFlag, byte* rgubIPAddress, byte* rgubSubnetMask, byte* rgubGateway, byte* rgubMAC, sbyte* pcHostname, byte bDHCP, uint udwKeepAliveTime, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerGetPattern(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, byte ubPatternIndex, byte ubRiseDuration, byte ubOnHoldDuration, byte ubFallDuration, byte ubOffDuration, byte ubLuminosity, byte ubIterations);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetPatternNative(global::tKSRResultFlag enSYRATOResultFlag, byte ubPatternIndex, byte ubRiseDuration, byte ubOnHoldDuration, byte ubFallDuration, byte ubOffDuration, byte ubLuminosity, byte ubIterations, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The managed and native range-configuration forms list the same values in the same order.
        /// Only the instance and relay arguments move, from the front in the managed form to near
        /// the end in the native one.
        /// </summary>
        public delegate void tDelegateResultHandlerGetRangeConfigurationDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enSYRATOResultFlag, tChannelMode enChannelMode, ushort uwDiscoveryTimeout, uint udwRangeInitToPollDelay, uint udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, uint udwPollTxToRxDelay, uint udwBlinkTxToRxDelay, uint udwResponseRxToTxDelay, ushort uwAntennaDelay, byte ubActivityCode, ushort uwActivityParameter, byte ubAnchorCount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetRangeConfigurationDW1000ANative(global::tKSRResultFlag enSYRATOResultFlag, global::tChannelMode enChannelMode, ushort uwDiscoveryTimeout, uint udwRangeInitToPollDelay, uint udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, uint udwPollTxToRxDelay, uint udwBlinkTxToRxDelay, uint udwResponseRxToTxDelay, ushort uwAntennaDelay, byte ubActivityCode, ushort uwActivityParameter, byte ubAnchorCount, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        #endregion

        #region IDisposable Members

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // disposing is true when the call comes from Dispose(). Both values lead to the same
            // Release call, so the native cleanup runs the same way on either path.
            if (disposing)
            {
                Release();
            }
            else
            {
                Release();
            }
        }

        // Release of the instance: closes its port and frees the search and blink objects.
        private void Release()
        {
            Destroy();
        }

        /// <summary>
        /// Frees the instance's native resources through Dispose(true). It then stops the
        /// finalizer, since cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            // Keeps this instance reachable until this point, so a finalizer cannot start on it
            // while Dispose is still running.
            GC.KeepAlive(this);
        }

        #endregion
    }
}

/*
 * Declares callback signatures for results that come back from the native RTLS library, in pairs:
 * a public delegate that takes managed types, followed by a private Cdecl delegate with the raw
 * pointer layout the native side calls. Both members of a pair carry the same result flag and
 * payload in the same order. The native form puts the library handle, the relay pointer and an
 * opaque tag pointer last, while the public form puts the library object and relay first and has
 * no tag. Any code that bridges the two has to convert pointers, strings and buffers between these
 * layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace RTLSLib
{
    public partial class RTLSLibDotNet : IDisposable
    {
        /// <summary>
        /// Public form of the longest result. After the flag it repeats the native payload field
        /// for field, in the same order. A field added or removed on the native side must be
        /// mirrored here and in the bridging code, or every later argument lines up wrong.
        /// </summary>
        public delegate void tDelegateResultHandlerGetRangeConfigurationDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tChannelMode enChannelMode, UInt16 uwDiscoveryTimeout, UInt32 udwRangeInitToPollDelay, UInt32 udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, UInt32 udwPollTxToRxDelay, UInt32 udwBlinkTxToRxDelay, UInt32 udwResponseRxToTxDelay, UInt16 uwAntennaDelay, byte ubActivityCode, UInt16 uwActivityParameter, byte ubAnchorCount);
        /// <summary>
        /// Cdecl has to match the calling convention the native library declares for this callback;
        /// a mismatch corrupts the stack on 32-bit x86. The integer widths (UInt16, UInt32, byte)
        /// must equal the C parameter types exactly, since a wrong width shifts every argument
        /// after it. Any instance handed to native code as a function pointer has to stay reachable
        /// for as long as the native side may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetRangeConfigurationDW1000BNative(global::tKSRResultFlag enKSRResultFlag, global::tChannelMode enChannelMode, UInt16 uwDiscoveryTimeout, UInt32 udwRangeInitToPollDelay, UInt32 udwFinalToPollDelay, byte ubRangeRepetitions, byte ubBlinkRepetitions, UInt32 udwPollTxToRxDelay, UInt32 udwBlinkTxToRxDelay, UInt32 udwResponseRxToTxDelay, UInt16 uwAntennaDelay, byte ubActivityCode, UInt16 uwActivityParameter, byte ubAnchorCount, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Getters deliver their value as a payload argument after the flag. Most setters further
        /// down deliver only the flag, so for them the flag is the whole result.
        /// </summary>
        public delegate void tDelegateResultHandlerGetRangingCounter(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, UInt32 udwRangingCounter);
        /// <summary>
        /// The delegate is unsafe only because of its pointer parameters. pRTLS and pTag are
        /// untyped, so whatever they point to has to be recovered by the code that receives them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetRangingCounterNative(global::tKSRResultFlag enKSRResultFlag, UInt32 udwRangingCounter, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The DW1000A and DW1000B variants have identical shapes but stay separate delegate types.
        /// A handler of one type cannot be passed where the other is expected without wrapping it
        /// in a new delegate.
        /// </summary>
        public delegate void tDelegateResultHandlerGetRangingRoleDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tRangingRole enRangingRole);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetRangingRoleDW1000ANative(global::tKSRResultFlag enKSRResultFlag, global::tRangingRole enRangingRole, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Same shape as the DW1000A role result above; only the type name distinguishes them.
        /// </summary>
        public delegate void tDelegateResultHandlerGetRangingRoleDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tRangingRole enRangingRole);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetRangingRoleDW1000BNative(global::tKSRResultFlag enKSRResultFlag, global::tRangingRole enRangingRole, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The UInt32 payload is passed by value and needs no conversion. It only moves from the
        /// second native argument to the fourth managed argument.
        /// </summary>
        public delegate void tDelegateResultHandlerGetResponderNumberDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, UInt32 udwResponderNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetResponderNumberDW1000ANative(global::tKSRResultFlag enKSRResultFlag, UInt32 udwResponderNumber, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Paired with the DW1000A responder result; both deliver a UInt32 responder number.
        /// </summary>
        public delegate void tDelegateResultHandlerGetResponderNumberDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, UInt32 udwResponderNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetResponderNumberDW1000BNative(global::tKSRResultFlag enKSRResultFlag, UInt32 udwResponderNumber, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The managed form hands over a byte array, while the native form below passes only a
        /// pointer. Whoever builds the array has to know its length from somewhere other than this
        /// callback.
        /// </summary>
        public delegate void tDelegateResultHandlerGetSNTPServer(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, byte[] rgubSNTPServer);
        /// <summary>
        /// No length parameter accompanies rgubSNTPServer here, unlike the NFC and RFID read
        /// results further down.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetSNTPServerNative(global::tKSRResultFlag enKSRResultFlag, byte* rgubSNTPServer, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Text arrives here as a String but natively as a pointer to signed 8-bit characters, so a
        /// conversion into a managed string sits between the two forms.
        /// </summary>
        public delegate void tDelegateResultHandlerGetSerialNumber(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, String sSerialNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetSerialNumberNative(global::tKSRResultFlag enKSRResultFlag, SByte* pcSerialNumber, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The temperature is signed 16-bit in both forms, so values below zero survive the
        /// handoff. The unit is not expressed in the signature.
        /// </summary>
        public delegate void tDelegateResultHandlerGetTemperature(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tTemperatureSensor enTemperatureSensor, Int16 swTemperature);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetTemperatureNative(global::tKSRResultFlag enKSRResultFlag, global::tTemperatureSensor enTemperatureSensor, Int16 swTemperature, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// udwTime is an unsigned 32-bit value carried unchanged between the two forms.
        /// </summary>
        public delegate void tDelegateResultHandlerGetTime(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, UInt32 udwTime);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetTimeNative(global::tKSRResultFlag enKSRResultFlag, UInt32 udwTime, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Seven configuration fields follow the flag. uwAccelerationMinimumNoMovementDuration
        /// (16-bit) and udwTimerValue (32-bit) are the only ones wider than a byte.
        /// </summary>
        public delegate void tDelegateResultHandlerGetTransponderConfiguration(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, byte ubZoneNumber, byte ubRangingTrigger, byte ubSensitivity, byte ubAccelerationMinimumMovementEvents, UInt16 uwAccelerationMinimumNoMovementDuration, UInt32 udwTimerValue, byte bHeartbeatEnabled);
		/// <summary>
		/// bHeartbeatEnabled is a byte in both forms rather than a bool, so no boolean marshaling
		/// applies to it and the raw value reaches the handler as it was passed.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private unsafe delegate void tDelegateResultHandlerGetTransponderConfigurationNative(global::tKSRResultFlag enKSRResultFlag, byte ubZoneNumber, byte ubRangingTrigger, byte ubSensitivity, byte ubAccelerationMinimumMovementEvents, UInt16 uwAccelerationMinimumNoMovementDuration, UInt32 udwTimerValue, byte bHeartbeatEnabled, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Same string situation as the serial number: a managed String here, a native SByte
        /// pointer below.
        /// </summary>
        public delegate void tDelegateResultHandlerGetTypeNumber(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, String sTypeNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetTypeNumberNative(global::tKSRResultFlag enKSRResultFlag, SByte* pcTypeNumber, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// uwVoltage is unsigned 16-bit, so a reading cannot be negative in this form. The unit is
        /// not expressed in the signature.
        /// </summary>
        public delegate void tDelegateResultHandlerGetVoltage(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, UInt16 uwVoltage);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetVoltageNative(global::tKSRResultFlag enKSRResultFlag, UInt16 uwVoltage, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Carries both the level that was read and its value, so one handler can tell apart
        /// results for different tVoltageLevel requests.
        /// </summary>
        public delegate void tDelegateResultHandlerGetVoltageLevel(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tVoltageLevel enVoltageLevel, UInt16 uwVoltageLevelValue);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerGetVoltageLevelNative(global::tKSRResultFlag enKSRResultFlag, global::tVoltageLevel enVoltageLevel, UInt16 uwVoltageLevelValue, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Buffer result. In the managed form, the array's own length replaces the native pointer
        /// and udwDataLength pair.
        /// </summary>
        public delegate void tDelegateResultHandlerNFCReadMemory(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, byte[] rgubData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerNFCReadMemoryNative(global::tKSRResultFlag enKSRResultFlag, byte* pubData, UInt32 udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The asynchronous data-channel result carries a second tRelay for the transponder, in
        /// addition to the relay that answered.
        /// </summary>
        public delegate void tDelegateResultHandlerOpenTransponderDataChannelASync(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tRelay pstTransponder);
        /// <summary>
        /// pstTransponder is a pointer natively, so the managed tRelay handed to the handler has to
        /// be built from what it points to.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerOpenTransponderDataChannelASyncNative(global::tKSRResultFlag enKSRResultFlag, global::tRelay* pstTransponder, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The synchronous variant reports a tDW1000Number instead of a transponder, so the two
        /// open results are not interchangeable.
        /// </summary>
        public delegate void tDelegateResultHandlerOpenTransponderDataChannelSync(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tDW1000Number enDW1000Number);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerOpenTransponderDataChannelSyncNative(global::tKSRResultFlag enKSRResultFlag, global::tDW1000Number enDW1000Number, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Public RFID read result: a UInt16 array rather than bytes, built from the native pointer
        /// and udwDataLength below.
        /// </summary>
        public delegate void tDelegateResultHandlerRFIDReadMemory(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, UInt16[] rguwData);
        /// <summary>
        /// For this UInt16 buffer the signature does not state whether udwDataLength counts
        /// elements or bytes. Converting with the wrong reading copies half or twice the data.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerRFIDReadMemoryNative(global::tKSRResultFlag enKSRResultFlag, UInt16* puwData, UInt32 udwDataLength, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// From here on most results carry only the flag: the native form has no payload between
        /// the flag and the three trailing pointers.
        /// </summary>
        public delegate void tDelegateResultHandlerReboot(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerRebootNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerResetAccelerationMaxHold(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerResetAccelerationMaxHoldNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Flag-only results look alike but are separate delegate types, so the compiler keeps a
        /// handler for one operation from being used for another.
        /// </summary>
        public delegate void tDelegateResultHandlerSetBackboneConfiguration(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetBackboneConfigurationNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetBackboneNodeTable(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetBackboneNodeTableNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetBackboneTxPower(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetBackboneTxPowerNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Carries a ubColorIndex alongside the flag, unlike most set results.
        /// </summary>
        public delegate void tDelegateResultHandlerSetColor(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, byte ubColorIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetColorNative(global::tKSRResultFlag enKSRResultFlag, byte ubColorIndex, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Carries a tChannelMode with the flag. It is the same enum that the range-configuration
        /// getter at the top reports.
        /// </summary>
        public delegate void tDelegateResultHandlerSetDW1000Configuration(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tChannelMode enChannelMode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetDW1000ConfigurationNative(global::tKSRResultFlag enKSRResultFlag, global::tChannelMode enChannelMode, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetFactoryDefault(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetFactoryDefaultNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Like the serial-number and type-number setters below, this result does not carry the
        /// written value.
        /// </summary>
        public delegate void tDelegateResultHandlerSetHardwareID(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetHardwareIDNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetLEDOutputFunction(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetLEDOutputFunctionNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetLocalisationCounter(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetLocalisationCounterNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The four MAC setters (AT86, DW1000A, DW1000B, Ethernet) share one shape, and none of
        /// them returns an address.
        /// </summary>
        public delegate void tDelegateResultHandlerSetMACAT86(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetMACAT86Native(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetMACDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetMACDW1000ANative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetMACDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetMACDW1000BNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetMACEthernet(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetMACEthernetNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetNetworkInformation(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetNetworkInformationNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Like SetColor, this reports a single byte index with the flag.
        /// </summary>
        public delegate void tDelegateResultHandlerSetPattern(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, byte ubPatternIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetPatternNative(global::tKSRResultFlag enKSRResultFlag, byte ubPatternIndex, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The setter reports only the flag, whereas the DW1000B getter at the top returns the full
        /// parameter set.
        /// </summary>
        public delegate void tDelegateResultHandlerSetRangeConfigurationDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangeConfigurationDW1000ANative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetRangeConfigurationDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangeConfigurationDW1000BNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The getter above carries udwRangingCounter; this setter carries only the flag.
        /// </summary>
        public delegate void tDelegateResultHandlerSetRangingCounter(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangingCounterNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Ranging-event setters exist per DW1000 as well, and each returns only the flag.
        /// </summary>
        public delegate void tDelegateResultHandlerSetRangingEventDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangingEventDW1000ANative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetRangingEventDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangingEventDW1000BNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetRangingRoleDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangingRoleDW1000ANative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetRangingRoleDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetRangingRoleDW1000BNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetResponderNumberDW1000A(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetResponderNumberDW1000ANative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetResponderNumberDW1000B(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetResponderNumberDW1000BNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// The SNTP setter reports only the flag, whereas its getter above hands back a byte array.
        /// </summary>
        public delegate void tDelegateResultHandlerSetSNTPServer(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetSNTPServerNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetSerialNumber(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetSerialNumberNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// SetTime returns only the flag; the GetTime result is the one that carries udwTime.
        /// </summary>
        public delegate void tDelegateResultHandlerSetTime(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetTimeNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetTransponderConfiguration(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetTransponderConfigurationNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        public delegate void tDelegateResultHandlerSetTypeNumber(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetTypeNumberNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Carries the tVoltageLevel with the flag, matching the level enum in the GetVoltageLevel
        /// result but without its value.
        /// </summary>
        public delegate void tDelegateResultHandlerSetVoltageLevel(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, tVoltageLevel enVoltageLevel);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSetVoltageLevelNative(global::tKSRResultFlag enKSRResultFlag, global::tVoltageLevel enVoltageLevel, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// SleepControl reports only the flag; the device's resulting state is not part of the
        /// result.
        /// </summary>
        public delegate void tDelegateResultHandlerSleepControl(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerSleepControlNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// sbPhaseCorrection is signed 8-bit in both forms, so negative corrections pass through
        /// unchanged. Its scale is not given here.
        /// </summary>
        public delegate void tDelegateResultHandlerUWBGetPhaseCorrection(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag, SByte sbPhaseCorrection);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerUWBGetPhaseCorrectionNative(global::tKSRResultFlag enKSRResultFlag, SByte sbPhaseCorrection, void* pRTLS, global::tRelay* pstRelay, void* pTag);

        /// <summary>
        /// Setter counterpart of the phase-correction getter; like most setters, it returns nothing
        /// but the flag.
        /// </summary>
        public delegate void tDelegateResultHandlerUWBSetPhaseCorrection(RTLSLibDotNet pRTLS, tRelay pstRelay, tKSRResultFlag enKSRResultFlag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void tDelegateResultHandlerUWBSetPhaseCorrectionNative(global::tKSRResultFlag enKSRResultFlag, void* pRTLS, global::tRelay* pstRelay, void* pTag);
    }
}

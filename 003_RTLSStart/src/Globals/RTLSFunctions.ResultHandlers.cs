/*
 * Each handler takes the reply to one device command (the relay it came through, a result flag and
 * any returned values) and copies it into a static holder kept for that command alone, then
 * releases a SemaphoreSlim that is also kept for that command alone. Each holder and its semaphore
 * act as a one-slot mailbox: the Release is the only signal, and whoever waits on that semaphore
 * reads the holder afterwards. Every handler writes all its fields before calling Release, so a
 * signalled reader sees a complete reply. Because the holders are shared static state, a second
 * reply for the same command overwrites the first if it has not been read yet, while the semaphore
 * count rises by one for each Release.
 */
using System;
using RTLSLib;
using System.Windows;
using TOFLib;

namespace RTLSStart.Globals
{
    static partial class RTLSFunctions
    {
        //Same function for all targets
        private static void ResultHandlerGetResponderNumberDW1000B(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, UInt32 responderNumber)
        {
            // The relay and result flag are stored first and the responder number after them.
            // Release must stay last, because a thread blocked on this semaphore may read the
            // holder as soon as it is signalled and would otherwise see a mix of this reply and
            // the previous one.
            _structGetResponderNumberDW1000B.Relay = relay;
            _structGetResponderNumberDW1000B.KSRResultFlag = ksrResultFlag;
            _structGetResponderNumberDW1000B.ResponderNumber = responderNumber;
            // Release adds one to the semaphore count even when nothing is waiting, so a reply
            // that arrives unclaimed lets the next wait on this semaphore return at once with
            // whatever the holder then contains.
            _semaphoreSlimGetResponderNumberDW1000B.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetResponderNumberDW1000B(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // A set reply carries nothing beyond relay and flag, so the flag written here is the
            // only outcome a reader of this holder can check.
            _structSetResponderNumberDW1000B.Relay = relay;
            _structSetResponderNumberDW1000B.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetResponderNumberDW1000B.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetDW1000AMAC(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte[] mac)
        {
            // The mac array is stored by reference, not copied, so the holder and the code that
            // passed the array share one array object.
            _structGetDW1000AMAC.Relay = relay;
            _structGetDW1000AMAC.KSRResultFlag = ksrResultFlag;
            _structGetDW1000AMAC.MAC = mac;
            _semaphoreSlimGetDW1000AMAC.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetDW1000BMAC(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte[] mac)
        {
            // This is the same pattern as the DW1000A MAC handler, but with its own holder and
            // semaphore, so a DW1000A reply can never signal a thread waiting for the DW1000B MAC.
            _structGetDW1000BMAC.Relay = relay;
            _structGetDW1000BMAC.KSRResultFlag = ksrResultFlag;
            _structGetDW1000BMAC.MAC = mac;
            _semaphoreSlimGetDW1000BMAC.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetAT86MAC(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte[] mac)
        {
            // The AT86 MAC array reference is kept as passed, and a null array is stored as null
            // with no check before the semaphore is released.
            _structGetAT86MAC.Relay = relay;
            _structGetAT86MAC.KSRResultFlag = ksrResultFlag;
            _structGetAT86MAC.MAC = mac;
            _semaphoreSlimGetAT86MAC.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetInfo(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, UInt32 firmwareVersionHighLowSub, UInt32 firmwareVersionBuild)
        {
            // Both firmware version words are stored exactly as received. Nothing here splits
            // FirmwareVersionHighLowSub into its parts, so any decoding happens where the holder
            // is read.
            _structGetInfo.Relay = relay;
            _structGetInfo.KSRResultFlag = ksrResultFlag;
            _structGetInfo.FirmwareVersionHighLowSub = firmwareVersionHighLowSub;
            _structGetInfo.FirmwareVersionBuild = firmwareVersionBuild;
            _semaphoreSlimGetInfo.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetFactoryDefault(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // Only the outcome of the factory-default command is recorded. No other holder in this
            // class is cleared or changed here.
            _structSetFactoryDefault.Relay = relay;
            _structSetFactoryDefault.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetFactoryDefault.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetDW1000Configuration(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tChannelMode channelMode, byte channelNumber,
            byte pulseRepetitionFrequency, byte txPreambleLength, byte preambleAcquisitionChunkSize,
            byte txPreambleCode, byte rxPreambleCode, byte sfd, byte dataRate, byte phrMode,
            UInt16 sfdTimeout)
        {
            // All eleven configuration values after the result flag are copied one to one into
            // fields of matching names, raw and without range checks; for example, sfd goes to SFD
            // and phrMode goes to PHRMode.
            _structGetDW1000Configuration.Relay = relay;
            _structGetDW1000Configuration.KSRResultFlag = ksrResultFlag;
            _structGetDW1000Configuration.ChannelMode = channelMode;
            _structGetDW1000Configuration.ChannelNumber = channelNumber;
            _structGetDW1000Configuration.PulseRepetitionFrequency = pulseRepetitionFrequency;
            _structGetDW1000Configuration.TxPreambleLength = txPreambleLength;
            _structGetDW1000Configuration.PreambleAcquisitionChunkSize = preambleAcquisitionChunkSize;
            _structGetDW1000Configuration.TxPreambleCode = txPreambleCode;
            _structGetDW1000Configuration.RxPreambleCode = rxPreambleCode;
            _structGetDW1000Configuration.SFD = sfd;
            _structGetDW1000Configuration.DataRate = dataRate;
            _structGetDW1000Configuration.PHRMode = phrMode;
            _structGetDW1000Configuration.SFDTimeout = sfdTimeout;
            // Release comes only after SFDTimeout, the last of the thirteen field writes, so a
            // reader never sees a half-updated radio configuration.
            _semaphoreSlimGetDW1000Configuration.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetRangeConfigurationDW1000A(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tChannelMode channelMode,
            UInt16 discoveryTimeout, UInt32 rangeInitToPollDelay, UInt32 finalToPollDelay,
            byte rangeRepetitions, byte blinkRepetitions, UInt32 pollTxToRxDelay,
            UInt32 blinkTxToRxDelay, UInt32 responseRxToTxDelay, UInt16 antennaDelay,
            byte activityCode, UInt16 activityParameter, byte anchorCount)
        {
            // The thirteen range values are copied unchanged, with the 32-bit delays kept at full
            // width. Whatever unit the delays and the discovery timeout are in is carried through
            // without conversion.
            _structGetRangeConfigurationDW1000A.Relay = relay;
            _structGetRangeConfigurationDW1000A.KSRResultFlag = ksrResultFlag;
            _structGetRangeConfigurationDW1000A.ChannelMode = channelMode;
            _structGetRangeConfigurationDW1000A.DiscoveryTimeout = discoveryTimeout;
            _structGetRangeConfigurationDW1000A.RangeInitToPollDelay = rangeInitToPollDelay;
            _structGetRangeConfigurationDW1000A.FinalToPollDelay = finalToPollDelay;
            _structGetRangeConfigurationDW1000A.RangeRepetitions = rangeRepetitions;
            _structGetRangeConfigurationDW1000A.BlinkRepetitions = blinkRepetitions;
            _structGetRangeConfigurationDW1000A.PollTxToRxDelay = pollTxToRxDelay;
            _structGetRangeConfigurationDW1000A.BlinkTxToRxDelay = blinkTxToRxDelay;
            _structGetRangeConfigurationDW1000A.ResponseRxToTxDelay = responseRxToTxDelay;
            _structGetRangeConfigurationDW1000A.AntennaDelay = antennaDelay;
            _structGetRangeConfigurationDW1000A.ActivityCode = activityCode;
            _structGetRangeConfigurationDW1000A.ActivityParameter = activityParameter;
            _structGetRangeConfigurationDW1000A.AnchorCount = anchorCount;
            _semaphoreSlimGetRangeConfigurationDW1000A.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetRangeConfigurationDW1000B(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tChannelMode channelMode,
            UInt16 discoveryTimeout, UInt32 rangeInitToPollDelay, UInt32 finalToPollDelay,
            byte rangeRepetitions, byte blinkRepetitions, UInt32 pollTxToRxDelay,
            UInt32 blinkTxToRxDelay, UInt32 responseRxToTxDelay, UInt16 antennaDelay,
            byte activityCode, UInt16 activityParameter, byte anchorCount)
        {
            // The parameter list and field order match the DW1000A range handler exactly; only the
            // holder and semaphore differ. A change to one range field therefore belongs in both
            // handlers and both holders, or the two radios report different sets.
            _structGetRangeConfigurationDW1000B.Relay = relay;
            _structGetRangeConfigurationDW1000B.KSRResultFlag = ksrResultFlag;
            _structGetRangeConfigurationDW1000B.ChannelMode = channelMode;
            _structGetRangeConfigurationDW1000B.DiscoveryTimeout = discoveryTimeout;
            _structGetRangeConfigurationDW1000B.RangeInitToPollDelay = rangeInitToPollDelay;
            _structGetRangeConfigurationDW1000B.FinalToPollDelay = finalToPollDelay;
            _structGetRangeConfigurationDW1000B.RangeRepetitions = rangeRepetitions;
            _structGetRangeConfigurationDW1000B.BlinkRepetitions = blinkRepetitions;
            _structGetRangeConfigurationDW1000B.PollTxToRxDelay = pollTxToRxDelay;
            _structGetRangeConfigurationDW1000B.BlinkTxToRxDelay = blinkTxToRxDelay;
            _structGetRangeConfigurationDW1000B.ResponseRxToTxDelay = responseRxToTxDelay;
            _structGetRangeConfigurationDW1000B.AntennaDelay = antennaDelay;
            _structGetRangeConfigurationDW1000B.ActivityCode = activityCode;
            _structGetRangeConfigurationDW1000B.ActivityParameter = activityParameter;
            _structGetRangeConfigurationDW1000B.AnchorCount = anchorCount;
            // This semaphore is separate from the DW1000A one, so waiting for one radio's range
            // configuration is not satisfied by the other radio's reply.
            _semaphoreSlimGetRangeConfigurationDW1000B.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetColor(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte colorIndex, byte colorR, byte colorG, byte colorB)
        {
            // The colour index is stored with its R, G and B bytes, each in the byte range 0 to
            // 255, with no scaling.
            _structGetColor.Relay = relay;
            _structGetColor.KSRResultFlag = ksrResultFlag;
            _structGetColor.ColorIndex = colorIndex;
            _structGetColor.ColorR = colorR;
            _structGetColor.ColorG = colorG;
            _structGetColor.ColorB = colorB;
            // Release comes after the blue component, the last write, so the index and all three
            // components belong to the same reply.
            _semaphoreSlimGetColor.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetPattern(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte patternIndex, byte riseDuration,
            byte onHoldDuration, byte fallDuration, byte offDuration, byte luminosity,
            byte iterations)
        {
            // The pattern index and its six timing and brightness bytes are stored raw; luminosity
            // and iterations are not scaled or limited here.
            _structGetPattern.Relay = relay;
            _structGetPattern.KSRResultFlag = ksrResultFlag;
            _structGetPattern.PatternIndex = patternIndex;
            _structGetPattern.RiseDuration = riseDuration;
            _structGetPattern.OnHoldDuration = onHoldDuration;
            _structGetPattern.FallDuration = fallDuration;
            _structGetPattern.OffDuration = offDuration;
            _structGetPattern.Luminosity = luminosity;
            _structGetPattern.Iterations = iterations;
            // Release comes only once all seven pattern values are written.
            _semaphoreSlimGetPattern.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetDW1000Configuration(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tChannelMode channelMode)
        {
            // The set reply echoes the channel mode, and storing it lets the holder record which
            // mode the acknowledgement refers to, beside the flag.
            _structSetDW1000Configuration.Relay = relay;
            _structSetDW1000Configuration.KSRResultFlag = ksrResultFlag;
            _structSetDW1000Configuration.ChannelMode = channelMode;
            _semaphoreSlimSetDW1000Configuration.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetRangeConfigurationDW1000A(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The acknowledgement for the DW1000A range configuration is stored in its own holder,
            // separate from the DW1000B one below.
            _structSetRangeConfigurationDW1000A.Relay = relay;
            _structSetRangeConfigurationDW1000A.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetRangeConfigurationDW1000A.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetRangeConfigurationDW1000B(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // This is the DW1000B counterpart of the handler above. Its semaphore is released
            // independently, so the two radios can be acknowledged in either order.
            _structSetRangeConfigurationDW1000B.Relay = relay;
            _structSetRangeConfigurationDW1000B.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetRangeConfigurationDW1000B.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetColor(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte colorIndex)
        {
            // The echoed colour index is stored with the flag, so the holder shows which colour
            // slot this acknowledgement concerns.
            _structSetColor.Relay = relay;
            _structSetColor.KSRResultFlag = ksrResultFlag;
            _structSetColor.ColorIndex = colorIndex;
            _semaphoreSlimSetColor.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetPattern(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte patternIndex)
        {
            // The echoed pattern index is stored the same way, so the acknowledgement can be
            // matched to the slot that was written.
            _structSetPattern.Relay = relay;
            _structSetPattern.KSRResultFlag = ksrResultFlag;
            _structSetPattern.PatternIndex = patternIndex;
            _semaphoreSlimSetPattern.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetLEDOutputFunction(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tLEDOutputFunction ledOutputFunction, byte colorIndex,
            byte patternIndex)
        {
            // The colorIndex and patternIndex parameters go into the LEDOutputFunctionColorIndex
            // and LEDOutputFunctionPatternIndex fields. These are fields of this holder, apart
            // from the index fields of the colour and pattern holders.
            _structGetLEDOutputFunction.Relay = relay;
            _structGetLEDOutputFunction.KSRResultFlag = ksrResultFlag;
            _structGetLEDOutputFunction.LEDOutputFunction = ledOutputFunction;
            _structGetLEDOutputFunction.LEDOutputFunctionColorIndex = colorIndex;
            _structGetLEDOutputFunction.LEDOutputFunctionPatternIndex = patternIndex;
            _semaphoreSlimGetLEDOutputFunction.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetLEDOutputFunction(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // Only relay and flag are recorded for the LED output function set reply.
            _structSetLEDOutputFunction.Relay = relay;
            _structSetLEDOutputFunction.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetLEDOutputFunction.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetBackboneConfiguration(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte enabled, UInt16 channelNumber, UInt16 timeoutToPoll)
        {
            // Here channelNumber and timeoutToPoll arrive as 16-bit values, unlike the byte-wide
            // channel number of the DW1000 configuration, and they are stored at that width.
            _structGetBackboneConfiguration.Relay = relay;
            _structGetBackboneConfiguration.KSRResultFlag = ksrResultFlag;
            // Any nonzero byte counts as enabled: 1 gives true and 255 gives true, and only 0
            // gives false.
            _structGetBackboneConfiguration.Enabled = enabled > 0 ? true : false;
            _structGetBackboneConfiguration.ChannelNumber = channelNumber;
            _structGetBackboneConfiguration.TimeoutToPoll = timeoutToPoll;
            _semaphoreSlimGetBackboneConfiguration.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetBackboneConfiguration(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The backbone configuration set reply records the outcome only.
            _structSetBackboneConfiguration.Relay = relay;
            _structSetBackboneConfiguration.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetBackboneConfiguration.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetBackboneNodeTable(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tMAC64[] mac64)
        {
            _structGetBackboneNodeTable.Relay = relay;
            _structGetBackboneNodeTable.KSRResultFlag = ksrResultFlag;
            // The MAC64 array reference is stored directly. The node-state handler below builds an
            // array of its own instead, so only this holder shares its array with the caller.
            _structGetBackboneNodeTable.MAC64 = mac64;
            _semaphoreSlimGetBackboneNodeTable.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetBackboneNodeTable(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The backbone node table set reply records relay and flag only.
            _structSetBackboneNodeTable.Relay = relay;
            _structSetBackboneNodeTable.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetBackboneNodeTable.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetBackboneNodeStates(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tBackboneNodes[] backboneNodes)
        {
            _structGetBackboneNodeStates.Relay = relay;
            _structGetBackboneNodeStates.KSRResultFlag = ksrResultFlag;
            // A fresh array sized to the reply replaces the previous one, so an empty reply yields
            // a zero-length array rather than stale entries. A null reply throws at Length before
            // Release, and the semaphore is then not released.
            _structGetBackboneNodeStates.BackboneNodes = new tBackboneNodes[backboneNodes.Length];
            // For example, a reply of three nodes runs i through 0, 1 and 2 and fills the new
            // array in the same order as the input.
            for (int i = 0; i < backboneNodes.Length; i++)
            {
                // Each MAC is rebuilt through the tMAC64 constructor from the incoming entry,
                // while the node state is copied as a plain enum value.
                _structGetBackboneNodeStates.BackboneNodes[i].stMAC64 = new tMAC64(backboneNodes[i].stMAC64);
                _structGetBackboneNodeStates.BackboneNodes[i].enBackboneNodeState = backboneNodes[i].enBackboneNodeState;
            }
            // Release comes only after the loop has filled every entry, so a reader never sees a
            // partly filled node list.
            _semaphoreSlimGetBackboneNodeStates.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetBackboneTxPower(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, byte txPower)
        {
            // The backbone transmit power byte is stored raw, with no conversion or limit check.
            _structGetBackboneTxPower.Relay = relay;
            _structGetBackboneTxPower.KSRResultFlag = ksrResultFlag;
            _structGetBackboneTxPower.TxPower = txPower;
            _semaphoreSlimGetBackboneTxPower.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetBackboneTxPower(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The transmit power set reply records the outcome only.
            _structSetBackboneTxPower.Relay = relay;
            _structSetBackboneTxPower.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetBackboneTxPower.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetTemperature(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tTemperatureSensor temperatureSensor, short temperature)
        {
            // The temperature is a signed short, so readings below zero pass through unchanged.
            // The sensor enum is stored beside it in the same holder.
            _structGetTemperature.Relay = relay;
            _structGetTemperature.KSRResultFlag = ksrResultFlag;
            _structGetTemperature.TemperatureSensor = temperatureSensor;
            _structGetTemperature.Temperature = temperature;
            _semaphoreSlimGetTemperature.Release();
        }

        //Only for tags
        private static void ResultHandlerGetTransponderConfiguration(RTLSLibDotNet rtls,
            tRelay relay, tKSRResultFlag ksrResultFlag, byte zoneNumber, byte rangingTrigger,
            byte sensitivity, byte accelerationMinimumMovementEvents,
            UInt16 accelerationMinimumNoMovementDuration, UInt32 timerValue, byte heartbeatEnabled)
        {
            // The zone, trigger and sensitivity bytes and the 16-bit and 32-bit acceleration and
            // timer values are copied unchanged; only the heartbeat byte is converted below.
            _structGetTransponderConfiguration.Relay = relay;
            _structGetTransponderConfiguration.KSRResultFlag = ksrResultFlag;
            _structGetTransponderConfiguration.ZoneNumber = zoneNumber;
            _structGetTransponderConfiguration.RangingTrigger = rangingTrigger;
            _structGetTransponderConfiguration.Sensitivity = sensitivity;
            _structGetTransponderConfiguration.AccelerationMinimumMovementEvents = accelerationMinimumMovementEvents;
            _structGetTransponderConfiguration.AccelerationMinimumNoMovementDuration = accelerationMinimumNoMovementDuration;
            _structGetTransponderConfiguration.TimerValue = timerValue;
            // As with the backbone Enabled flag, any nonzero heartbeat byte becomes true and only
            // 0 becomes false.
            _structGetTransponderConfiguration.HeartbeatEnabled = heartbeatEnabled > 0 ? true : false;
            _semaphoreSlimGetTransponderConfiguration.Release();
        }

        //Only for tags
        private static void ResultHandlerSetTransponderConfiguration(RTLSLibDotNet rtls,
            tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            // The transponder configuration set reply records the outcome only.
            _structSetTransponderConfiguration.Relay = relay;
            _structSetTransponderConfiguration.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetTransponderConfiguration.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetHardwareID(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, UInt32 hardwareID)
        {
            // The 32-bit hardware ID is stored exactly as received.
            _structGetHardwareID.Relay = relay;
            _structGetHardwareID.KSRResultFlag = ksrResultFlag;
            _structGetHardwareID.HardwareID = hardwareID;
            _semaphoreSlimGetHardwareID.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerSetHardwareID(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The hardware ID set reply records relay and flag only.
            _structSetHardwareID.Relay = relay;
            _structSetHardwareID.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetHardwareID.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerGetVoltage(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, UInt16 voltage)
        {
            // The voltage is kept as the raw 16-bit value, and nothing here converts it to a
            // physical unit.
            _structGetVoltage.Relay = relay;
            _structGetVoltage.KSRResultFlag = ksrResultFlag;
            _structGetVoltage.Voltage = voltage;
            _semaphoreSlimGetVoltage.Release();
        }

        //Only for tags
        private static void ResultHandlerGetLocalisationCounter(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, UInt32 localisationCounter)
        {
            // The 32-bit localisation counter is stored unchanged; a counter value of 0 is stored
            // like any other.
            _structGetLocalisationCounter.Relay = relay;
            _structGetLocalisationCounter.KSRResultFlag = ksrResultFlag;
            _structGetLocalisationCounter.LocalisationCounter = localisationCounter;
            _semaphoreSlimGetLocalisationCounter.Release();
        }

        //Only for tags
        private static void ResultHandlerSetLocalisationCounter(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The localisation counter set reply records the outcome only.
            _structSetLocalisationCounter.Relay = relay;
            _structSetLocalisationCounter.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetLocalisationCounter.Release();
        }

        //Only for tags
        private static void ResultHandlerGetRangingCounter(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, UInt32 rangingCounter)
        {
            // The 32-bit ranging counter is stored unchanged, in its own holder apart from the
            // localisation counter.
            _structGetRangingCounter.Relay = relay;
            _structGetRangingCounter.KSRResultFlag = ksrResultFlag;
            _structGetRangingCounter.RangingCounter = rangingCounter;
            _semaphoreSlimGetRangingCounter.Release();
        }

        //Only for tags
        private static void ResultHandlerSetRangingCounter(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The ranging counter set reply records relay and flag only.
            _structSetRangingCounter.Relay = relay;
            _structSetRangingCounter.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetRangingCounter.Release();
        }

        //Only for tags
        private static void ResultHandlerGetAccelerationMaxHold(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, short x, short y, short z)
        {
            // X, Y and Z are signed shorts, so each axis keeps its sign and range of -32768 to
            // 32767 without scaling.
            _structGetAccelerationMaxHold.Relay = relay;
            _structGetAccelerationMaxHold.KSRResultFlag = ksrResultFlag;
            _structGetAccelerationMaxHold.X = x;
            _structGetAccelerationMaxHold.Y = y;
            _structGetAccelerationMaxHold.Z = z;
            // Release comes after Z, so all three axes come from the same reply.
            _semaphoreSlimGetAccelerationMaxHold.Release();
        }

        //Only for tags
        private static void ResultHandlerResetAccelerationMaxHold(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The reset of the held maximum reports only its outcome here; the acceleration holder
            // above is left as it was.
            _structResetAccelerationMaxHold.Relay = relay;
            _structResetAccelerationMaxHold.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimResetAccelerationMaxHold.Release();
        }

        //Only for tags
        private static void ResultHandlerGetVoltageLevel(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tVoltageLevel voltageLevel, UInt16 voltageLevelValue)
        {
            // The level selector and its 16-bit value are stored together, so the value read from
            // the holder is tied to the level it was reported for.
            _structGetVoltageLevel.Relay = relay;
            _structGetVoltageLevel.KSRResultFlag = ksrResultFlag;
            _structGetVoltageLevel.VoltageLevel = voltageLevel;
            _structGetVoltageLevel.VoltageLevelValue = voltageLevelValue;
            _semaphoreSlimGetVoltageLevel.Release();
        }

        //Only for tags
        private static void ResultHandlerSetVoltageLevel(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tVoltageLevel voltageLevel)
        {
            // The set reply echoes the level selector, which is stored so the acknowledgement
            // shows which level was written.
            _structSetVoltageLevel.Relay = relay;
            _structSetVoltageLevel.KSRResultFlag = ksrResultFlag;
            _structSetVoltageLevel.VoltageLevel = voltageLevel;
            _semaphoreSlimSetVoltageLevel.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetSerialNumber(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, string serialNumber)
        {
            // The serial number string is stored as passed; a null or empty string is kept
            // unchanged.
            _structGetSerialNumber.Relay = relay;
            _structGetSerialNumber.KSRResultFlag = ksrResultFlag;
            _structGetSerialNumber.SerialNumber = serialNumber;
            _semaphoreSlimGetSerialNumber.Release();
        }

        //Same function for all targets
        private static void ResultHandlerGetTypeNumber(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, string typeNumber)
        {
            // The type number string is likewise stored without trimming or checks.
            _structGetTypeNumber.Relay = relay;
            _structGetTypeNumber.KSRResultFlag = ksrResultFlag;
            _structGetTypeNumber.TypeNumber = typeNumber;
            _semaphoreSlimGetTypeNumber.Release();
        }

        //Only for Ethernet Gateway
        private static void ResultHandlerSetMACEthernet(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The Ethernet MAC set reply records the outcome only.
            _structSetMACEthernet.Relay = relay;
            _structSetMACEthernet.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetMACEthernet.Release();
        }

        //Only for Ethernet Gateway including USB non-volatile memory programming
        private static void ResultHandlerSetDW1000AMAC(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The DW1000A MAC set acknowledgement has its own holder, separate from the holder
            // that stores the DW1000A MAC read.
            _structSetDW1000AMAC.Relay = relay;
            _structSetDW1000AMAC.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetDW1000AMAC.Release();
        }

        //Only for Ethernet Gateway including USB non-volatile memory programming
        private static void ResultHandlerSetDW1000BMAC(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The DW1000B MAC set acknowledgement is likewise kept apart from the DW1000B MAC read
            // holder.
            _structSetDW1000BMAC.Relay = relay;
            _structSetDW1000BMAC.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetDW1000BMAC.Release();
        }

        //Only for Ethernet Gateway
        private static void ResultHandlerSetAT86MAC(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The AT86 MAC set reply records relay and flag only.
            _structSetAT86MAC.Relay = relay;
            _structSetAT86MAC.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetAT86MAC.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetSerialNumber(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag)
        {
            // The serial number set reply records the outcome only, apart from the holder that
            // stores the serial number read.
            _structSetSerialNumber.Relay = relay;
            _structSetSerialNumber.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetSerialNumber.Release();
        }

        //Same function for all targets
        private static void ResultHandlerSetTypeNumber(RTLSLibDotNet rtls,
            tRelay relay, tKSRResultFlag ksrResultFlag)
        {
            // The type number set reply records the outcome only.
            _structSetTypeNumber.Relay = relay;
            _structSetTypeNumber.KSRResultFlag = ksrResultFlag;
            _semaphoreSlimSetTypeNumber.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerDW1000SetCalibrationFrequency(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number)
        {
            // The echoed DW1000 number shows which radio the frequency calibration acknowledgement
            // refers to.
            _structDW1000SetCalibrationFrequency.Relay = relay;
            _structDW1000SetCalibrationFrequency.KSRResultFlag = ksrResultFlag;
            _structDW1000SetCalibrationFrequency.DW1000Number = dw1000Number;
            _semaphoreSlimDW1000SetCalibrationFrequency.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerDW1000SetCalibrationTxPower(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number, tChannelMode channel)
        {
            // The channel parameter is stored in the ChannelMode field, beside the echoed DW1000
            // number.
            _structDW1000SetCalibrationTxPower.Relay = relay;
            _structDW1000SetCalibrationTxPower.KSRResultFlag = ksrResultFlag;
            _structDW1000SetCalibrationTxPower.DW1000Number = dw1000Number;
            _structDW1000SetCalibrationTxPower.ChannelMode = channel;
            _semaphoreSlimDW1000SetCalibrationTxPower.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerDW1000ReadRegister(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number,
            byte[] registerValues)
        {
            // The register bytes are stored by reference, and their length is not checked, so the
            // holder carries as many bytes as the reply had.
            _structDW1000ReadRegister.Relay = relay;
            _structDW1000ReadRegister.KSRResultFlag = ksrResultFlag;
            _structDW1000ReadRegister.DW1000Number = dw1000Number;
            _structDW1000ReadRegister.RegisterValues = registerValues;
            _semaphoreSlimDW1000ReadRegister.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerDW1000StartContinuousWave(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number)
        {
            // The continuous-wave acknowledgement records which DW1000 answered, along with relay
            // and flag.
            _structDW1000StartContinuousWave.Relay = relay;
            _structDW1000StartContinuousWave.KSRResultFlag = ksrResultFlag;
            _structDW1000StartContinuousWave.DW1000Number = dw1000Number;
            _semaphoreSlimDW1000StartContinuousWave.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerDW1000StartContinuousFrame(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number)
        {
            // The continuous-frame acknowledgement is stored the same way, in its own holder and
            // semaphore.
            _structDW1000StartContinuousFrame.Relay = relay;
            _structDW1000StartContinuousFrame.KSRResultFlag = ksrResultFlag;
            _structDW1000StartContinuousFrame.DW1000Number = dw1000Number;
            _semaphoreSlimDW1000StartContinuousFrame.Release();
        }

        //Same function for anchors and tags
        private static void ResultHandlerDW1000StartRx(RTLSLibDotNet rtls, tRelay relay,
            tKSRResultFlag ksrResultFlag, tDW1000Number dw1000Number, byte[] data)
        {
            // The received data array is kept by reference together with the DW1000 number, and a
            // null or empty array is stored unchanged.
            _structDW1000StartRx.Relay = relay;
            _structDW1000StartRx.KSRResultFlag = ksrResultFlag;
            _structDW1000StartRx.DW1000Number = dw1000Number;
            _structDW1000StartRx.Data = data;
            _semaphoreSlimDW1000StartRx.Release();
        }


    }
}

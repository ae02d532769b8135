/*
 * Runs a transponder firmware update session. It first moves the chosen files to the front of
 * their recently-used lists and parses the optional before and after configuration files. It then
 * opens a data channel on DW1000A for _transponderMAC and polls the asynchronous answer queue. For
 * each answering transponder it sends the before configuration over a relay, compares the file
 * header version with the device version, sends the firmware in device-sized blocks, flashes it,
 * sends the after configuration and reboots. A per-transponder error flag and
 * _firmwareUpdateIsCanceled gate the steps, and each outcome is published through the event
 * aggregator.
 */
using Caliburn.Micro;
using Effects;
using Microsoft.Win32;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RTLSStart.ViewModels
{
    partial class TabTransponderViewModel :
        TabViewModelClass,
        IHandle<MessageClass>,
        IDeactivateViewModel
    {
        /// <summary>
        /// Every device command is awaited in sequence, so at most one command from this method is
        /// outstanding at a time. The inputs are view-model state: the selected file paths with
        /// their IsValid flags, _transponderMAC, _forceFirmwareUpdate and
        /// _firmwareUpdateIsCanceled. The cancel flag is read again before each step, so a cancel
        /// raised elsewhere takes effect at the next check rather than interrupting a command
        /// already in flight.
        /// </summary>
        protected async Task LoadConfigurationFromFileTask()
        {
            // Carries failure from step to step. Before the transponder loop it blocks the later
            // setup steps once a configuration file fails to parse. Inside the loop it is reset
            // for each transponder and set by timeouts, transport errors, header problems and
            // version skips. A device result flag other than NoError on a configuration command is
            // only reported and does not set it.
            bool error = false;
            // Holds the DW1000A ranging role read before the session starts. It stays null when
            // that read fails in any way, and then nothing is restored after each transponder.
            tRangingRole? rangingRoleValue = null;

            // Each stays null when its configuration file is not marked valid, and later steps
            // test for null to skip that configuration phase entirely. When parsing fails the
            // object still exists, but the session then never reaches the device.
            TransponderInfoClass transponderInfoBefore = null;
            TransponderInfoClass transponderInfoAfter = null;

            // Puts the progress bar into its idle state of 0 out of 1. The same pair is set again
            // after the block transfer and once more on exit, so the bar shows a fraction only
            // while firmware data is being transmitted.
            FirmwareUpdateProgressValue = 0;
            FirmwareUpdateProgressMaximum = 1;

            // InfoBeforeConfiguration
            if (_firmwareUpdateConfigurationFileBeforeIsValid == true)
            {
                // Moves the chosen file to the head of the recently-used list. Index -1 means it
                // is not in the list and it is inserted at 0, index 0 leaves the list alone, and
                // any other index moves it to 0. For example, with the list [a, b, c] and b
                // selected, IndexOf gives 1, Move(1, 0) runs and the list becomes [b, a, c].
                int index = ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesBefore.IndexOf(_firmwareUpdateConfigurationFileBefore);
                if (index <= 0)
                {
                    // Inside the index <= 0 branch only -1 needs work; an index of 0 means the
                    // file is already first, and the list is not touched.
                    if (index == -1)
                    {
                        // Execute.OnUIThread marshals the insert to the UI thread, where WPF
                        // expects collections shown through bindings to be changed. The path is
                        // inserted, not copied from elsewhere, so the list grows by one entry.
                        Execute.OnUIThread(() => { ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesBefore.Insert(0, _firmwareUpdateConfigurationFileBefore); });
                    }
                }
                else
                {
                    // Move keeps the list length unchanged and only reorders entries, so repeated
                    // runs with the same file never create duplicates.
                    Execute.OnUIThread(() => { ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesBefore.Move(index, 0); });
                }
                // A fresh object receives the parsed content each run, so nothing from a previous
                // session can leak into this one.
                transponderInfoBefore = new TransponderInfoClass();
                // ParseConfigurationFile fills the object passed to it and returns a pair whose
                // first item true signals failure and whose second item carries the message for
                // the user. On failure, every later setup step is skipped and the device session
                // is never started.
                var result = ParseConfigurationFile(_firmwareUpdateConfigurationFileBefore, transponderInfoBefore);
                if (result.Item1 == true)
                {
                    // The parse message becomes the visible status and is then published as an
                    // Error status entry.
                    FirmwareUpdateStatus = result.Item2;
                    // PublishOnUIThreadAsync hands the StatusClass to aggregator subscribers on
                    // the UI thread. The same pattern, set FirmwareUpdateStatus and then publish
                    // its backing field, follows every status change in this method.
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                    error = true;
                }
            }

            // FirmwareUpdateFile
            if (error == false)
            {
                // The firmware file is only promoted in its recently-used list here. It is not
                // opened until a transponder has answered, so a missing or unreadable file
                // surfaces later as an exception message for each transponder.
                int index = ApplicationSettings.TransponderFirmwareUpdateFiles.IndexOf(_firmwareUpdateFile);
                if (index <= 0)
                {
                    if (index == -1)
                    {
                        // Same insertion rule as for the before file: a path not yet listed is
                        // placed at the head.
                        Execute.OnUIThread(() => { ApplicationSettings.TransponderFirmwareUpdateFiles.Insert(0, _firmwareUpdateFile); });
                    }
                }
                else
                {
                    // A listed path further down is moved to the head; at index 0 the list is left
                    // as it is.
                    Execute.OnUIThread(() => { ApplicationSettings.TransponderFirmwareUpdateFiles.Move(index, 0); });
                }
            }

            // InfoAfterConfiguration
            if (error == false && _firmwareUpdateConfigurationFileAfterIsValid == true)
            {
                // Same recently-used promotion as for the before file, written with the -1 and
                // greater-than-0 cases as separate branches. Index 0 again leaves the list
                // untouched.
                int index = ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesAfter.IndexOf(_firmwareUpdateConfigurationFileAfter);
                if (index == -1)
                {
                    Execute.OnUIThread(() => { ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesAfter.Insert(0, _firmwareUpdateConfigurationFileAfter); });
                }
                else if (index > 0)
                {
                    Execute.OnUIThread(() => { ApplicationSettings.TransponderFirmwareUpdateConfigurationFilesAfter.Move(index, 0); });
                }
                // Like the before file, the after file gets a fresh object that is filled only by
                // the parse below.
                transponderInfoAfter = new TransponderInfoClass();
                // The after file is parsed up front, before any device traffic. A broken after
                // file therefore stops the session before any transponder is touched, rather than
                // after a firmware has already been flashed.
                var result = ParseConfigurationFile(_firmwareUpdateConfigurationFileAfter, transponderInfoAfter);
                if (result.Item1 == true)
                {
                    FirmwareUpdateStatus = result.Item2;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                    // Setting error here skips the ranging role read and the channel open, so the
                    // method falls straight through to the final progress reset.
                    error = true;
                }
            }

            // Check RangingRole
            if (error == false)
            {
                // Reads the current DW1000A ranging role so it can be put back after each
                // transponder. Any failure here, whether a transport error, a timeout or a device
                // flag, is tolerated and rangingRoleValue simply stays null.
                RTLSFunctions.ResultClass<RTLSFunctions.StructGetRangingRole> result = await RTLSFunctions.GetRangingRoleDW1000ATask();
                // Most device results are checked at three levels in this order: KSRErrorCode for
                // the host-side call, Timeout for a missing reply, and Result.KSRResultFlag for
                // the device's own verdict. Result is read only once the first two have passed,
                // because a failed or timed-out call carries no useful reply.
                if ((result.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && (result.Timeout == false) && (result.Result.KSRResultFlag == tKSRResultFlag.NoError))
                {
                    rangingRoleValue = result.Result.RangingRole;
                }
            }

            // OpenTransponderDataChannelASync, GetInfo and FirmwareUpdatePrepare
            if (error == false)
            {
                // Drains answers left in the asynchronous queue from earlier sessions, so that the
                // loop below handles only transponders answering the open that follows. Each item
                // is dequeued into tmp and discarded.
                while (RTLSFunctions.ResultsOpenTransponderDataChannelASync.IsEmpty == false)
                {
                    RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync tmp);
                }
                // Opens the transponder data channel on DW1000A for _transponderMAC without a
                // relay. This reply is checked for acceptance only; transponders that answer are
                // read later from ResultsOpenTransponderDataChannelASync.
                RTLSFunctions.ResultClass<RTLSFunctions.StructOpenTransponderDataChannelSync> resultSync = await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, _transponderMAC);
                if (resultSync.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                {
                    if (resultSync.Timeout == false)
                    {
                        if (resultSync.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            // The Started status and the active glow on the Start control are
                            // shown only once the channel open has been accepted on all three
                            // levels.
                            FirmwareUpdateStatus = "Started";
                            StartFirmwareUpdateGlowState = GlowBehavior.GlowState.Active;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));

                            // Polling loop. Each pass takes at most one queued answer, runs the
                            // whole update sequence for that transponder and then waits 100 ms. It
                            // ends only when _firmwareUpdateIsCanceled becomes true, either set
                            // from outside or after a single-MAC update below.
                            while (_firmwareUpdateIsCanceled == false)
                            {
                                // Reset for each transponder so that a failure on one answer does
                                // not block the next one when a broadcast MAC lets several
                                // transponders respond.
                                error = false;
                                // TryDequeue returns false on an empty queue, in which case the
                                // pass does nothing but the 100 ms delay.
                                if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync openTransponderDataChannelResult))
                                {
                                    // Answers with a result flag other than NoError are dropped;
                                    // for them only the ranging role restore and the delay run.
                                    if (openTransponderDataChannelResult.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // Every later command for this transponder carries this
                                        // relay, built from the relay and destination addresses in
                                        // the answer with a null first argument, so each command
                                        // is addressed to the transponder that answered.
                                        tRelay relay = new tRelay(null, openTransponderDataChannelResult.Transponder.stRelayAddress, openTransponderDataChannelResult.Transponder.stDestinationAddress);

                                        // Before configuration phase, skipped when no valid before
                                        // file was chosen. Inside it each step tests only the
                                        // cancel flag, not error, so a timeout in one step is
                                        // reported and the remaining steps still run. The error
                                        // then suppresses the done message and, later, the block
                                        // transfer, flash, after configuration and reboot.
                                        if (transponderInfoBefore != null)
                                        {
                                            try
                                            {
                                                // Cancel is tested before each group of commands, so
                                                // a cancel stops the phase at the next group
                                                // boundary.
                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    // Each entry is a thirteen-value tuple deconstructed
                                                    // by position. TakeWhile evaluates the cancel flag
                                                    // before yielding each entry, so a cancel takes
                                                    // effect before the next channel mode is sent, not
                                                    // in the middle of one entry.
                                                    foreach (var (channelMode, txPower1, txPower2, channelNumber, pulseRepetitionFrequency, txPreambleLength, preambleAcquisitionChunkSize, txPreambleCode, rxPreambleCode, sfd, dataRate, phrMode, sfdTimeout) in transponderInfoBefore.DW1000Configurations.TakeWhile(x => _firmwareUpdateIsCanceled == false))
                                                    {
                                                        // Tx power is optional per entry. txPower1 goes to
                                                        // DW1000A and txPower2 goes to DW1000B.
                                                        if (txPower1.HasValue)
                                                        {
                                                            // Result handling is the same for every
                                                            // configuration command below: success publishes
                                                            // Info, a device result flag other than NoError
                                                            // publishes Error but leaves error unchanged, and a
                                                            // timeout or a KSRErrorCode failure publishes Error
                                                            // and sets error. The status text names the chip and
                                                            // the channel mode.
                                                            RTLSFunctions.ResultClass<RTLSFunctions.StructDW1000SetCalibrationTxPower> resultDW1000SetCalibrationTxPower = await RTLSFunctions.DW1000SetCalibrationTxPowerTask(tDW1000Number.DW1000A, (tChannelMode)channelMode, txPower1.Value, relay);
                                                            if (resultDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                            {
                                                                if (resultDW1000SetCalibrationTxPower.Timeout == false)
                                                                {
                                                                    if (resultDW1000SetCalibrationTxPower.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                    {
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... successful";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The device's result flag is included in the text;
                                                                        // error stays as it was, so a rejected tx power does
                                                                        // not stop later steps.
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.Result.KSRResultFlag})";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // A timeout sets error, but the loop continues
                                                                    // because its TakeWhile tests only the cancel flag,
                                                                    // so later entries are still sent.
                                                                    error = true;
                                                                    FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... timeout";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A host-side failure is reported with its
                                                                // KSRErrorCode and, like a timeout, sets error.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.KSRErrorCode})";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }

                                                        // Same sequence as for DW1000A, addressed to
                                                        // DW1000B; both chips use the channel mode of the
                                                        // same entry.
                                                        if (txPower2.HasValue)
                                                        {
                                                            RTLSFunctions.ResultClass<RTLSFunctions.StructDW1000SetCalibrationTxPower> resultDW1000SetCalibrationTxPower = await RTLSFunctions.DW1000SetCalibrationTxPowerTask(tDW1000Number.DW1000B, (tChannelMode)channelMode, txPower2.Value, relay);
                                                            if (resultDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                            {
                                                                if (resultDW1000SetCalibrationTxPower.Timeout == false)
                                                                {
                                                                    if (resultDW1000SetCalibrationTxPower.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                    {
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... successful";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                    }
                                                                    else
                                                                    {
                                                                        // The message names DW1000B, so the two chips'
                                                                        // outcomes can be told apart in the status log.
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.Result.KSRResultFlag})";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    error = true;
                                                                    FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... timeout";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.KSRErrorCode})";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }

                                                        // Sent for every entry whatever the tx power
                                                        // outcomes were. channelMode is cast to tChannelMode
                                                        // and the tuple's other values, all but the two tx
                                                        // powers, are passed in tuple order followed by the
                                                        // relay.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetDW1000Configuration> resultSetDW1000Configuration = await RTLSFunctions.SetDW1000ConfigurationTask
                                                        (
                                                            (tChannelMode)channelMode,
                                                            channelNumber,
                                                            pulseRepetitionFrequency,
                                                            txPreambleLength,
                                                            preambleAcquisitionChunkSize,
                                                            txPreambleCode,
                                                            rxPreambleCode,
                                                            sfd,
                                                            dataRate,
                                                            phrMode,
                                                            sfdTimeout,
                                                            relay
                                                        );
                                                        if (resultSetDW1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetDW1000Configuration.Timeout == false)
                                                            {
                                                                if (resultSetDW1000Configuration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    // Device rejection of the radio settings is reported
                                                                    // without setting error, the same rule as for tx
                                                                    // power.
                                                                    FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... error ({resultSetDW1000Configuration.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A timeout sets error and is reported with the
                                                                // channel mode; the next entry still follows.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... error ({resultSetDW1000Configuration.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Range configuration is a single optional command,
                                                // skipped when the file gave none or a cancel has
                                                // arrived.
                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    // RangeConfiguration is a nullable thirteen-value
                                                    // tuple. ValueTuple keeps the first seven values in
                                                    // Item1 to Item7 and the rest in Rest, so Rest.Item1
                                                    // is the eighth value and Rest.Item6, passed inline
                                                    // below, is the thirteenth.
                                                    if (transponderInfoBefore.RangeConfiguration.HasValue)
                                                    {
                                                        // The named locals only make the long argument list
                                                        // readable; each is a direct copy of one tuple field
                                                        // with the same type as the tuple slot.
                                                        byte channelMode = transponderInfoBefore.RangeConfiguration.Value.Item1;
                                                        ushort discoveryTimeout = transponderInfoBefore.RangeConfiguration.Value.Item2;
                                                        uint rangeInitToPollDelay = transponderInfoBefore.RangeConfiguration.Value.Item3;
                                                        uint finalToPollDelay = transponderInfoBefore.RangeConfiguration.Value.Item4;
                                                        byte rangeRepetitions = transponderInfoBefore.RangeConfiguration.Value.Item5;
                                                        byte blinkRepetitions = transponderInfoBefore.RangeConfiguration.Value.Item6;
                                                        uint pollTxToRxDelay = transponderInfoBefore.RangeConfiguration.Value.Item7;
                                                        uint blinkTxToRxDelay = transponderInfoBefore.RangeConfiguration.Value.Rest.Item1;
                                                        uint responseRxToTxDelay = transponderInfoBefore.RangeConfiguration.Value.Rest.Item2;
                                                        ushort antennaDelay = transponderInfoBefore.RangeConfiguration.Value.Rest.Item3;
                                                        byte activityCode = transponderInfoBefore.RangeConfiguration.Value.Rest.Item4;
                                                        ushort activityParameter = transponderInfoBefore.RangeConfiguration.Value.Rest.Item5;
                                                        // Always sent as the DW1000A range configuration,
                                                        // with the channel mode taken from the tuple and
                                                        // cast to tChannelMode; the relay comes last like
                                                        // every other command.
                                                        var resultSetRangeConfiguration = await RTLSFunctions.SetRangeConfigurationDW1000ATask((tChannelMode)channelMode, discoveryTimeout, rangeInitToPollDelay, finalToPollDelay, rangeRepetitions, blinkRepetitions, pollTxToRxDelay, blinkTxToRxDelay, responseRxToTxDelay, antennaDelay, activityCode, activityParameter, transponderInfoBefore.RangeConfiguration.Value.Rest.Item6, relay);
                                                        if (resultSetRangeConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetRangeConfiguration.Timeout == false)
                                                            {
                                                                if (resultSetRangeConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetRangeConfiguration ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    // Rejection is reported with the device flag and
                                                                    // does not set error.
                                                                    FirmwareUpdateStatus = $"SetRangeConfiguration ... error ({resultSetRangeConfiguration.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Timeout sets error; the colour, pattern,
                                                                // transponder and voltage groups below still run
                                                                // because they test only cancel.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetRangeConfiguration ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetRangeConfiguration ... error ({resultSetRangeConfiguration.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    // Each colour entry is sent as a separate command,
                                                    // and only the colour index appears in the status text.
                                                    foreach (var (colorIndex, colorR, colorG, colorB) in transponderInfoBefore.Colors.TakeWhile(x => _firmwareUpdateIsCanceled == false))
                                                    {
                                                        // Colour entries are sent in list order, one call
                                                        // per entry. A timeout sets error, yet since the
                                                        // TakeWhile tests only cancel, the remaining colours
                                                        // are still sent.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetColor> resultSetColor = await RTLSFunctions.SetColorTask(colorIndex, colorR, colorG, colorB, relay);
                                                        if (resultSetColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetColor.Timeout == false)
                                                            {
                                                                if (resultSetColor.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetColor({colorIndex}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetColor({colorIndex}) ... error ({resultSetColor.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A timeout on one colour index is reported with
                                                                // that index so a partial run can be traced.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetColor({colorIndex}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetColor({colorIndex}) ... error ({resultSetColor.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Pattern group, run after colours; cancel again is
                                                // the only gate.
                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    // Pattern entries are seven-value tuples sent in
                                                    // list order, behind the same cancel-only TakeWhile
                                                    // as the colours.
                                                    foreach (var (patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations) in transponderInfoBefore.Patterns.TakeWhile(x => _firmwareUpdateIsCanceled == false))
                                                    {
                                                        // All seven tuple values are passed in tuple order,
                                                        // with the relay last.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetPattern> resultSetPattern = await RTLSFunctions.SetPatternTask(patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations, relay);
                                                        if (resultSetPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetPattern.Timeout == false)
                                                            {
                                                                if (resultSetPattern.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... error ({resultSetPattern.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A timeout sets error and the next pattern is still
                                                                // sent.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... error ({resultSetPattern.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Transponder configuration is a single optional
                                                // command.
                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    // TransponderConfiguration is a seven-value nullable
                                                    // tuple; Item1 to Item6 are copied into named locals
                                                    // and Item7 is passed inline.
                                                    if (transponderInfoBefore.TransponderConfiguration.HasValue)
                                                    {
                                                        byte zoneNumber = transponderInfoBefore.TransponderConfiguration.Value.Item1;
                                                        byte rangingTrigger = transponderInfoBefore.TransponderConfiguration.Value.Item2;
                                                        byte sensitivity = transponderInfoBefore.TransponderConfiguration.Value.Item3;
                                                        byte accelerationMinimumMovementEvents = transponderInfoBefore.TransponderConfiguration.Value.Item4;
                                                        ushort accelerationMinimumNoMovementDuration = transponderInfoBefore.TransponderConfiguration.Value.Item5;
                                                        uint timerValue = transponderInfoBefore.TransponderConfiguration.Value.Item6;
                                                        // The arguments follow tuple order, with the relay
                                                        // appended as the last parameter.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetTransponderConfiguration> resultSetTransponderConfiguration = await RTLSFunctions.SetTransponderConfigurationTask
                                                        (
                                                            zoneNumber,
                                                            rangingTrigger,
                                                            sensitivity,
                                                            accelerationMinimumMovementEvents,
                                                            accelerationMinimumNoMovementDuration,
                                                            timerValue,
                                                            transponderInfoBefore.TransponderConfiguration.Value.Item7,
                                                            relay
                                                        );
                                                        if (resultSetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetTransponderConfiguration.Timeout == false)
                                                            {
                                                                if (resultSetTransponderConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetTransponderConfiguration ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    // Rejection is reported with the device flag; error
                                                                    // is left unchanged.
                                                                    FirmwareUpdateStatus = $"SetTransponderConfiguration ... error ({resultSetTransponderConfiguration.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Timeout sets error and the voltage steps below
                                                                // still run.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetTransponderConfiguration ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetTransponderConfiguration ... error ({resultSetTransponderConfiguration.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // The three voltage thresholds are independent
                                                // optional values, each sent with its own
                                                // SetVoltageLevel call in the order empty, warning,
                                                // full. A missing value skips only that one call.
                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    if (transponderInfoBefore.VoltageLevelValueEmpty.HasValue)
                                                    {
                                                        RTLSLib.tVoltageLevel voltageLevel = tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY;
                                                        // The level enum chooses which threshold the value
                                                        // sets; the value comes straight from the parsed
                                                        // file.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetVoltageLevel> result = await RTLSFunctions.SetVoltageLevelTask(voltageLevel, transponderInfoBefore.VoltageLevelValueEmpty.Value, relay);
                                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (result.Timeout == false)
                                                            {
                                                                if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    // A device rejection names the level in the text and
                                                                    // leaves error unchanged.
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Timeout sets error; the status text names the same
                                                                // level as the call.
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetVoltageLevel({tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    if (transponderInfoBefore.VoltageLevelValueWarning.HasValue)
                                                    {
                                                        RTLSLib.tVoltageLevel voltageLevel = tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING;
                                                        // Warning threshold, sent only when the file
                                                        // provided it and no cancel has arrived.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetVoltageLevel> result = await RTLSFunctions.SetVoltageLevelTask(voltageLevel, transponderInfoBefore.VoltageLevelValueWarning.Value, relay);
                                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (result.Timeout == false)
                                                            {
                                                                if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetVoltageLevel({tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                if (_firmwareUpdateIsCanceled == false)
                                                {
                                                    if (transponderInfoBefore.VoltageLevelValueFull.HasValue)
                                                    {
                                                        RTLSLib.tVoltageLevel voltageLevel = tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL;
                                                        // Full threshold, the last command of the before
                                                        // phase.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetVoltageLevel> result = await RTLSFunctions.SetVoltageLevelTask(voltageLevel, transponderInfoBefore.VoltageLevelValueFull.Value, relay);
                                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (result.Timeout == false)
                                                            {
                                                                if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetVoltageLevel({tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Reached without error only when no step in this
                                                // phase timed out or failed at transport level;
                                                // device result-flag errors alone still allow the
                                                // done message.
                                                if (error == false)
                                                {
                                                    // The message names the destination and relay
                                                    // addresses from the answer, each formatted by its
                                                    // ToString(" ").
                                                    FirmwareUpdateStatus = $"LoadConfigurationFromFile ... for {openTransponderDataChannelResult.Transponder.stDestinationAddress.ToString(" ")} via {openTransponderDataChannelResult.Transponder.stRelayAddress.ToString(" ")} ... done";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any exception in the before phase is reported as
                                                // its message. error keeps its current value, so the
                                                // firmware phase below still starts.
                                                FirmwareUpdateStatus = ex.Message;
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // The firmware phase starts for every answering
                                        // transponder, even if the before phase reported errors;
                                        // error from that phase still gates the transfer loop and
                                        // the flash.
                                        FirmwareUpdateStatus = $"FirmwareUpdate ... for {openTransponderDataChannelResult.Transponder.stDestinationAddress.ToString(" ")} via {openTransponderDataChannelResult.Transponder.stRelayAddress.ToString(" ")}";
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));

                                        try
                                        {
                                            // The file is opened anew for each transponder, so
                                            // with a broadcast MAC it is reread from disk for each
                                            // answer. FileInfo.Length throws for a missing file,
                                            // which lands in the catch below. The length is cast
                                            // to uint for the comparisons that follow.
                                            FileInfo fileInfo = new FileInfo(_firmwareUpdateFile);
                                            uint fileLength = (uint)fileInfo.Length;
                                            // The using block disposes the stream before the after
                                            // configuration phase, also when an exception leaves
                                            // the try.
                                            using (FileStream fileStream = fileInfo.OpenRead())
                                            {
                                                // A 4-byte buffer first receives only the length
                                                // prefix; it is replaced once the full header length
                                                // is known.
                                                byte[] hdrData = new byte[4];
                                                // The file must be longer than the 4-byte length
                                                // prefix; a file of 4 bytes or less sets error in
                                                // the outermost else and nothing is sent.
                                                if (fileLength > hdrData.Length)
                                                {
                                                    fileStream.Position = 0;
                                                    int headerLength = hdrData.Length;
                                                    // ReadAsync may return fewer bytes than asked, so
                                                    // the count is compared; any short read is treated
                                                    // as a bad header and sets error.
                                                    if (headerLength == await fileStream.ReadAsync(hdrData, 0, hdrData.Length))
                                                    {
                                                        // The little-endian length is assembled. For
                                                        // example, bytes 40 00 00 00 give headerLength = 64.
                                                        headerLength = hdrData[0];
                                                        headerLength |= hdrData[1] << 8;
                                                        headerLength |= hdrData[2] << 16;
                                                        headerLength |= hdrData[3] << 24;
                                                        // The header length counts from the start of the
                                                        // file and includes the four length bytes, so the
                                                        // file must be at least that long. Example: a
                                                        // 1,000-byte file with a prefix of 64 passes, while
                                                        // a prefix of 2,000 fails and sets error.
                                                        if (fileLength >= headerLength)
                                                        {
                                                            // The whole header, length prefix included, is
                                                            // reread from position 0 into a buffer of exactly
                                                            // headerLength bytes; this buffer is what
                                                            // FirmwareUpdatePrepare receives.
                                                            hdrData = new byte[headerLength];
                                                            fileStream.Position = 0;
                                                            if (headerLength == await fileStream.ReadAsync(hdrData, 0, headerLength))
                                                            {
                                                                // Both versions start at 0. A header too short to
                                                                // hold a version leaves the file version at 0, which
                                                                // can never be greater than the device version, so
                                                                // without force such a file is always skipped.
                                                                uint firmwareVersionFile = 0;
                                                                uint firmwareVersionInfo = 0;

                                                                // Bytes 8 and 9 hold major and minor, and bytes 10
                                                                // to 11 a little-endian sub version, so the header
                                                                // needs at least 12 bytes, hence headerLength > 11.
                                                                if (headerLength > 11)
                                                                {
                                                                    byte majorVersion = hdrData[8];
                                                                    byte minorVersion = hdrData[9];
                                                                    // Little-endian: byte 10 is the low half and byte 11
                                                                    // the high half, so bytes 0x0A, 0x01 give 0x010A,
                                                                    // that is 266.
                                                                    ushort subVersion = (ushort)((hdrData[10]) | (hdrData[11] << 8));

                                                                    // Packs major into bits 24 to 31, minor into 16 to
                                                                    // 23 and sub into 0 to 15, so a plain integer
                                                                    // compare orders versions. Example: bytes 2, 3,
                                                                    // 0x0A, 0x00 give major 2, minor 3, sub 10 and the
                                                                    // value 0x0203000A.
                                                                    firmwareVersionFile = ((uint)majorVersion << 24) | ((uint)minorVersion << 16) | ((uint)subVersion << 0);
                                                                }

                                                                // With _forceFirmwareUpdate set, GetInfo is skipped
                                                                // and the file is sent whatever version the device
                                                                // reports.
                                                                if (_forceFirmwareUpdate == false)
                                                                {
                                                                    // GetInfo goes through the relay, so it reads the
                                                                    // answering transponder's firmware version.
                                                                    RTLSFunctions.ResultClass<RTLSFunctions.StructGetInfo> resultGetInfo = await RTLSFunctions.GetInfoTask(relay);
                                                                    if (resultGetInfo.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                                    {
                                                                        if (resultGetInfo.Timeout == false)
                                                                        {
                                                                            if (resultGetInfo.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                            {
                                                                                // FirmwareVersionHighLowSub is compared directly
                                                                                // with the packed file version, and the skip message
                                                                                // decodes both with the same layout.
                                                                                firmwareVersionInfo = resultGetInfo.Result.FirmwareVersionHighLowSub;
                                                                                FirmwareUpdateStatus = $"GetInfo ... successful";
                                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                            }
                                                                            else
                                                                            {
                                                                                FirmwareUpdateStatus = $"GetInfo ... error ({resultGetInfo.Result.KSRResultFlag})";
                                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                                // Unlike the configuration commands, a GetInfo
                                                                                // result flag error sets error, so the transfer loop
                                                                                // and flash will not run for this transponder.
                                                                                error = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            FirmwareUpdateStatus = $"GetInfo ... timeout";
                                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                            // On a GetInfo timeout the device version stays 0
                                                                            // and error is set; even if the comparison below
                                                                            // sends the prepare, the block loop and flash test
                                                                            // error and do not run.
                                                                            error = true;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        FirmwareUpdateStatus = $"GetInfo ... error ({resultGetInfo.KSRErrorCode})";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                        error = true;
                                                                    }
                                                                }

                                                                // The update proceeds only when forced or when the
                                                                // file version is strictly newer; equal versions are
                                                                // skipped. Example: device 0x02030009 (2.3.9)
                                                                // against file 0x0203000A (2.3.10) proceeds, while
                                                                // both at 2.3.10 skips.
                                                                if (_forceFirmwareUpdate == true || firmwareVersionFile > firmwareVersionInfo)
                                                                {
                                                                    // Sends the full header through the relay. The reply
                                                                    // supplies the firmware Length to send, the
                                                                    // MaxDataSize allowed per block and the file Offset
                                                                    // at which reading starts.
                                                                    RTLSFunctions.ResultClass<RTLSFunctions.StructFirmwareUpdatePrepare> resultFirmwareUpdatePrepare = await RTLSFunctions.FirmwareUpdatePrepareTask(hdrData, relay);
                                                                    if (resultFirmwareUpdatePrepare.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                                    {
                                                                        if (resultFirmwareUpdatePrepare.Timeout == false)
                                                                        {
                                                                            if (resultFirmwareUpdatePrepare.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                            {
                                                                                FirmwareUpdateStatus = $"FirmwareUpdatePrepare ... successful";
                                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                                // Cancel is tested again after prepare, so no data
                                                                                // is sent once a cancel has arrived.
                                                                                if (_firmwareUpdateIsCanceled == false)
                                                                                {
                                                                                    // length counts bytes sent so far and is the
                                                                                    // numerator for progress; firmwareLength counts down
                                                                                    // what is still left.
                                                                                    uint length = 0;
                                                                                    uint firmwareLength = resultFirmwareUpdatePrepare.Result.Length;
                                                                                    uint maxDataSize = resultFirmwareUpdatePrepare.Result.MaxDataSize;

                                                                                    // fileLength is reused as the total shown in
                                                                                    // progress and status text, now the device-reported
                                                                                    // length rather than the file size.
                                                                                    fileLength = firmwareLength;

                                                                                    FirmwareUpdateProgressValue = 0;
                                                                                    // The progress bar now spans the whole firmware
                                                                                    // length, so each successful block moves it by its
                                                                                    // own size.
                                                                                    FirmwareUpdateProgressMaximum = fileLength;

                                                                                    FirmwareUpdateStatus = $"FirmwareUpdateTransmitData ...";
                                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));

                                                                                    // Reading starts at the offset the device reported,
                                                                                    // counted from the start of the file.
                                                                                    fileStream.Position = resultFirmwareUpdatePrepare.Result.Offset;

                                                                                    // Sends the firmware in blocks until the remaining
                                                                                    // length reaches 0, an error occurs or cancel is
                                                                                    // set. Example: firmwareLength 1000 with MaxDataSize
                                                                                    // 256 gives blocks of 256, 256, 256 and 232, with
                                                                                    // length ending at 1000.
                                                                                    while (firmwareLength > 0 && error == false && _firmwareUpdateIsCanceled == false)
                                                                                    {
                                                                                        // Each block is the smaller of MaxDataSize and what
                                                                                        // remains, so only the last block can be shorter.
                                                                                        uint blockSize = (firmwareLength > maxDataSize) ? maxDataSize : firmwareLength;

                                                                                        // A fresh buffer per block, sized exactly to the
                                                                                        // block, so the last, shorter block is sent at its
                                                                                        // own length.
                                                                                        byte[] writeData = new byte[blockSize];

                                                                                        // A short read, for example when the file ends
                                                                                        // before offset plus length, sets error and ends the
                                                                                        // loop.
                                                                                        if (blockSize == await fileStream.ReadAsync(writeData, 0, (int)blockSize))
                                                                                        {
                                                                                            // Counters advance before the send, so after a
                                                                                            // failed send length already includes that block; it
                                                                                            // is shown only on success.
                                                                                            length += blockSize;
                                                                                            firmwareLength -= blockSize;

                                                                                            // Each block goes through the same relay as the rest
                                                                                            // of the session for this transponder.
                                                                                            RTLSFunctions.ResultClass<RTLSFunctions.StructFirmwareUpdateTransmitData> resultFirmwareUpdateTransmitData = await RTLSFunctions.FirmwareUpdateTransmitDataTask(writeData, relay);
                                                                                            if (resultFirmwareUpdateTransmitData.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                                                            {
                                                                                                if (resultFirmwareUpdateTransmitData.Timeout == false)
                                                                                                {
                                                                                                    if (resultFirmwareUpdateTransmitData.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                                                    {
                                                                                                        // Per-block success updates only the progress value
                                                                                                        // and the status property; nothing is published, so
                                                                                                        // the status log gets one entry for the transfer
                                                                                                        // rather than one per block.
                                                                                                        FirmwareUpdateProgressValue = length;
                                                                                                        FirmwareUpdateStatus = $"FirmwareUpdateTransmitData ... {length} of {fileLength} bytes";
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // KR_TC_FLASH_VERSION is published as an error but
                                                                                                        // leaves error false, so the loop goes on with the
                                                                                                        // next block; any other device flag stops the
                                                                                                        // transfer.
                                                                                                        error = (resultFirmwareUpdateTransmitData.Result.KSRResultFlag == tKSRResultFlag.KR_TC_FLASH_VERSION) ? false : true;
                                                                                                        FirmwareUpdateStatus = $"FirmwareUpdateTransmitData ... error ({resultFirmwareUpdateTransmitData.Result.KSRResultFlag})";
                                                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // A timeout on a block stops the transfer, and error
                                                                                                    // then also blocks flash, after configuration and
                                                                                                    // reboot.
                                                                                                    error = true;
                                                                                                    FirmwareUpdateStatus = $"FirmwareUpdateTransmitData ... timeout";
                                                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                error = true;
                                                                                                FirmwareUpdateStatus = $"FirmwareUpdateTransmitData ... error ({resultFirmwareUpdateTransmitData.KSRErrorCode})";
                                                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // A short file read is reported without an exception
                                                                                            // message and ends the loop through error.
                                                                                            error = true;
                                                                                            FirmwareUpdateStatus = $"FileStream.Read ... error";
                                                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                                        }
                                                                                    }

                                                                                    // Progress returns to idle after the loop, however
                                                                                    // it ended.
                                                                                    FirmwareUpdateProgressValue = 0;
                                                                                    FirmwareUpdateProgressMaximum = 1;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // A prepare failure of any kind sets error, which
                                                                                // skips flash, after configuration and reboot.
                                                                                FirmwareUpdateStatus = $"FirmwareUpdatePrepare ... error ({resultFirmwareUpdatePrepare.Result.KSRResultFlag})";
                                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                                error = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            FirmwareUpdateStatus = $"FirmwareUpdatePrepare ... timeout";
                                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                            error = true;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        FirmwareUpdateStatus = $"FirmwareUpdatePrepare ... error ({resultFirmwareUpdatePrepare.KSRErrorCode})";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                        error = true;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Unpacks the packed versions for display; for
                                                                    // example 0x0203000A prints as 2.3.10.
                                                                    string firmwareTransponderString = $"{(firmwareVersionInfo >> 24)}.{((firmwareVersionInfo >> 16) & 0xff)}.{((firmwareVersionInfo >> 0) & 0xffff)}";
                                                                    string firmwareFileString = $"{(firmwareVersionFile >> 24)}.{((firmwareVersionFile >> 16) & 0xff)}.{((firmwareVersionFile >> 0) & 0xffff)}";

                                                                    FirmwareUpdateStatus = $"Skipping transponder ... (firmware transponder {firmwareTransponderString}, firmware file {firmwareFileString})";
                                                                    // A skip is published as a Warning, not an Error, so
                                                                    // it stands apart from failures in the status log.
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Warning));

                                                                    // A skipped transponder counts as an error, so
                                                                    // flash, after configuration and reboot are not run
                                                                    // for it; the data channel is still disabled below.
                                                                    error = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Reached when the full header read returned fewer
                                                                // bytes than headerLength.
                                                                error = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Reached when the length prefix claims more bytes
                                                            // than the file holds.
                                                            error = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Reached when the 4-byte prefix read came back
                                                        // short.
                                                        error = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Reached when the file is no longer than its 4-byte
                                                    // prefix.
                                                    error = true;
                                                }
                                            }

                                            // Flash runs only when every earlier step for this
                                            // transponder, before phase included, left error false
                                            // and no cancel has arrived.
                                            if (error == false && _firmwareUpdateIsCanceled == false)
                                            {
                                                FirmwareUpdateStatus = $"FirmwareUpdateFlash ...";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                TimeSpan timeout = TimeSpan.FromSeconds(5 * 1000);
                                                // The timeout is passed as whole milliseconds, cast
                                                // to int, together with the relay.
                                                RTLSFunctions.ResultClass<RTLSFunctions.StructFirmwareUpdateFlash> resultFirmwareUpdateFlash = await RTLSFunctions.FirmwareUpdateFlashTask((int)timeout.TotalMilliseconds, relay);
                                                if (resultFirmwareUpdateFlash.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                {
                                                    if (resultFirmwareUpdateFlash.Timeout == false)
                                                    {
                                                        if (resultFirmwareUpdateFlash.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                        {
                                                            FirmwareUpdateStatus = $"FirmwareUpdateFlash ... successful";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                        }
                                                        else
                                                        {
                                                            FirmwareUpdateStatus = $"FirmwareUpdateFlash ... error ({resultFirmwareUpdateFlash.Result.KSRResultFlag})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            // A flash result flag error sets error, which blocks
                                                            // the after configuration and reboot.
                                                            error = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FirmwareUpdateStatus = $"FirmwareUpdateFlash ... timeout";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    FirmwareUpdateStatus = $"FirmwareUpdateFlash ... error ({resultFirmwareUpdateFlash.KSRErrorCode})";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // File-system exceptions such as a missing or locked
                                            // firmware file end up here with their message; the
                                            // stream has been disposed by then. error is not
                                            // changed here.
                                            FirmwareUpdateStatus = ex.Message;
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                        }

                                        // InfoAfterConfiguration
                                        if (transponderInfoAfter != null)
                                        {
                                            try
                                            {
                                                if (error == false)
                                                {
                                                    // TakeWhile re-reads the captured error local before
                                                    // each entry, so a timeout or transport failure on
                                                    // one entry stops the remaining entries.
                                                    foreach (var (channelMode, txPower1, txPower2, channelNumber, pulseRepetitionFrequency, txPreambleLength, preambleAcquisitionChunkSize, txPreambleCode, rxPreambleCode, sfd, dataRate, phrMode, sfdTimeout) in transponderInfoAfter.DW1000Configurations.TakeWhile(x => error == false))
                                                    {
                                                        if (txPower1.HasValue)
                                                        {
                                                            // Same three-level handling as in the before phase;
                                                            // a device result flag error still does not set
                                                            // error.
                                                            RTLSFunctions.ResultClass<RTLSFunctions.StructDW1000SetCalibrationTxPower> resultDW1000SetCalibrationTxPower = await RTLSFunctions.DW1000SetCalibrationTxPowerTask(tDW1000Number.DW1000A, (tChannelMode)channelMode, txPower1.Value, relay);
                                                            if (resultDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                            {
                                                                if (resultDW1000SetCalibrationTxPower.Timeout == false)
                                                                {
                                                                    if (resultDW1000SetCalibrationTxPower.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                    {
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... successful";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                    }
                                                                    else
                                                                    {
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.Result.KSRResultFlag})";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    error = true;
                                                                    FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... timeout";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000A}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.KSRErrorCode})";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }

                                                        if (txPower2.HasValue)
                                                        {
                                                            // DW1000B receives its own tx power from the same
                                                            // entry, after DW1000A.
                                                            RTLSFunctions.ResultClass<RTLSFunctions.StructDW1000SetCalibrationTxPower> resultDW1000SetCalibrationTxPower = await RTLSFunctions.DW1000SetCalibrationTxPowerTask(tDW1000Number.DW1000B, (tChannelMode)channelMode, txPower2.Value, relay);
                                                            if (resultDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                            {
                                                                if (resultDW1000SetCalibrationTxPower.Timeout == false)
                                                                {
                                                                    if (resultDW1000SetCalibrationTxPower.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                    {
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... successful";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                    }
                                                                    else
                                                                    {
                                                                        FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.Result.KSRResultFlag})";
                                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    error = true;
                                                                    FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... timeout";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"DW1000SetCalibrationTxPower({tDW1000Number.DW1000B}, {(tChannelMode)channelMode}) ... error ({resultDW1000SetCalibrationTxPower.KSRErrorCode})";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }

                                                        // Sent for each entry even if a tx power step of
                                                        // that entry set error; the TakeWhile only stops the
                                                        // next entry.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetDW1000Configuration> resultSetDW1000Configuration = await RTLSFunctions.SetDW1000ConfigurationTask
                                                        (
                                                            (tChannelMode)channelMode,
                                                            channelNumber,
                                                            pulseRepetitionFrequency,
                                                            txPreambleLength,
                                                            preambleAcquisitionChunkSize,
                                                            txPreambleCode,
                                                            rxPreambleCode,
                                                            sfd,
                                                            dataRate,
                                                            phrMode,
                                                            sfdTimeout,
                                                            relay
                                                        );
                                                        if (resultSetDW1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetDW1000Configuration.Timeout == false)
                                                            {
                                                                if (resultSetDW1000Configuration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... error ({resultSetDW1000Configuration.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetDW1000Configuration({(tChannelMode)channelMode}) ... error ({resultSetDW1000Configuration.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Range configuration is sent only when every DW1000
                                                // entry succeeded at transport level.
                                                if (error == false)
                                                {
                                                    if (transponderInfoAfter.RangeConfiguration.HasValue)
                                                    {
                                                        byte channelMode = transponderInfoAfter.RangeConfiguration.Value.Item1;
                                                        ushort discoveryTimeout = transponderInfoAfter.RangeConfiguration.Value.Item2;
                                                        uint rangeInitToPollDelay = transponderInfoAfter.RangeConfiguration.Value.Item3;
                                                        uint finalToPollDelay = transponderInfoAfter.RangeConfiguration.Value.Item4;
                                                        byte rangeRepetitions = transponderInfoAfter.RangeConfiguration.Value.Item5;
                                                        byte blinkRepetitions = transponderInfoAfter.RangeConfiguration.Value.Item6;
                                                        uint pollTxToRxDelay = transponderInfoAfter.RangeConfiguration.Value.Item7;
                                                        uint blinkTxToRxDelay = transponderInfoAfter.RangeConfiguration.Value.Rest.Item1;
                                                        uint responseRxToTxDelay = transponderInfoAfter.RangeConfiguration.Value.Rest.Item2;
                                                        ushort antennaDelay = transponderInfoAfter.RangeConfiguration.Value.Rest.Item3;
                                                        byte activityCode = transponderInfoAfter.RangeConfiguration.Value.Rest.Item4;
                                                        ushort activityParameter = transponderInfoAfter.RangeConfiguration.Value.Rest.Item5;
                                                        // Same thirteen-value unpacking as the before phase;
                                                        // Rest.Item6 is passed inline as the last value
                                                        // before the relay.
                                                        var resultSetRangeConfiguration = await RTLSFunctions.SetRangeConfigurationDW1000ATask((tChannelMode)channelMode, discoveryTimeout, rangeInitToPollDelay, finalToPollDelay, rangeRepetitions, blinkRepetitions, pollTxToRxDelay, blinkTxToRxDelay, responseRxToTxDelay, antennaDelay, activityCode, activityParameter, transponderInfoAfter.RangeConfiguration.Value.Rest.Item6, relay);
                                                        if (resultSetRangeConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetRangeConfiguration.Timeout == false)
                                                            {
                                                                if (resultSetRangeConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetRangeConfiguration ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetRangeConfiguration ... error ({resultSetRangeConfiguration.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetRangeConfiguration ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetRangeConfiguration ... error ({resultSetRangeConfiguration.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Colours are sent only if error is still false
                                                // here.
                                                if (error == false)
                                                {
                                                    // Within the colour list, TakeWhile tests cancel, so
                                                    // a timeout on one colour does not stop the others;
                                                    // the error then stops the later groups.
                                                    foreach (var (colorIndex, colorR, colorG, colorB) in transponderInfoAfter.Colors.TakeWhile(x => _firmwareUpdateIsCanceled == false))
                                                    {
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetColor> resultSetColor = await RTLSFunctions.SetColorTask(colorIndex, colorR, colorG, colorB, relay);
                                                        if (resultSetColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetColor.Timeout == false)
                                                            {
                                                                if (resultSetColor.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetColor({colorIndex}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetColor({colorIndex}) ... error ({resultSetColor.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetColor({colorIndex}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetColor({colorIndex}) ... error ({resultSetColor.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Patterns follow only if colours left error false.
                                                if (error == false)
                                                {
                                                    // As with colours, the pattern list itself stops
                                                    // only on cancel.
                                                    foreach (var (patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations) in transponderInfoAfter.Patterns.TakeWhile(x => _firmwareUpdateIsCanceled == false))
                                                    {
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetPattern> resultSetPattern = await RTLSFunctions.SetPatternTask(patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations, relay);
                                                        if (resultSetPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetPattern.Timeout == false)
                                                            {
                                                                if (resultSetPattern.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... error ({resultSetPattern.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetPattern({patternIndex}) ... error ({resultSetPattern.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Transponder configuration is sent only when no
                                                // earlier after-phase step failed at transport
                                                // level.
                                                if (error == false)
                                                {
                                                    if (transponderInfoAfter.TransponderConfiguration.HasValue)
                                                    {
                                                        byte zoneNumber = transponderInfoAfter.TransponderConfiguration.Value.Item1;
                                                        byte rangingTrigger = transponderInfoAfter.TransponderConfiguration.Value.Item2;
                                                        byte sensitivity = transponderInfoAfter.TransponderConfiguration.Value.Item3;
                                                        byte accelerationMinimumMovementEvents = transponderInfoAfter.TransponderConfiguration.Value.Item4;
                                                        ushort accelerationMinimumNoMovementDuration = transponderInfoAfter.TransponderConfiguration.Value.Item5;
                                                        uint timerValue = transponderInfoAfter.TransponderConfiguration.Value.Item6;
                                                        // Item7 is passed inline after the six named values,
                                                        // with the relay last.
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetTransponderConfiguration> resultSetTransponderConfiguration = await RTLSFunctions.SetTransponderConfigurationTask
                                                        (
                                                            zoneNumber,
                                                            rangingTrigger,
                                                            sensitivity,
                                                            accelerationMinimumMovementEvents,
                                                            accelerationMinimumNoMovementDuration,
                                                            timerValue,
                                                            transponderInfoAfter.TransponderConfiguration.Value.Item7,
                                                            relay
                                                        );
                                                        if (resultSetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (resultSetTransponderConfiguration.Timeout == false)
                                                            {
                                                                if (resultSetTransponderConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetTransponderConfiguration ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetTransponderConfiguration ... error ({resultSetTransponderConfiguration.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetTransponderConfiguration ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetTransponderConfiguration ... error ({resultSetTransponderConfiguration.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // The voltage thresholds follow in the order empty,
                                                // warning, full, each gated on error.
                                                if (error == false)
                                                {
                                                    if (transponderInfoAfter.VoltageLevelValueEmpty.HasValue)
                                                    {
                                                        RTLSLib.tVoltageLevel voltageLevel = tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY;
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetVoltageLevel> result = await RTLSFunctions.SetVoltageLevelTask(voltageLevel, transponderInfoAfter.VoltageLevelValueEmpty.Value, relay);
                                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (result.Timeout == false)
                                                            {
                                                                if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetVoltageLevel({tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Warning threshold, skipped if the empty threshold
                                                // step set error.
                                                if (error == false)
                                                {
                                                    if (transponderInfoAfter.VoltageLevelValueWarning.HasValue)
                                                    {
                                                        RTLSLib.tVoltageLevel voltageLevel = tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING;
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetVoltageLevel> result = await RTLSFunctions.SetVoltageLevelTask(voltageLevel, transponderInfoAfter.VoltageLevelValueWarning.Value, relay);
                                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (result.Timeout == false)
                                                            {
                                                                if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetVoltageLevel({tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // Full threshold, the last command of the after
                                                // phase.
                                                if (error == false)
                                                {
                                                    if (transponderInfoAfter.VoltageLevelValueFull.HasValue)
                                                    {
                                                        RTLSLib.tVoltageLevel voltageLevel = tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL;
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetVoltageLevel> result = await RTLSFunctions.SetVoltageLevelTask(voltageLevel, transponderInfoAfter.VoltageLevelValueFull.Value, relay);
                                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (result.Timeout == false)
                                                            {
                                                                if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... successful";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                                }
                                                                else
                                                                {
                                                                    FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.Result.KSRResultFlag})";
                                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                FirmwareUpdateStatus = $"SetVoltageLevel({tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL}) ... timeout";
                                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            FirmwareUpdateStatus = $"SetVoltageLevel({voltageLevel}) ... error ({result.KSRErrorCode})";
                                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                        }
                                                    }
                                                }

                                                // The done message is shared with the before phase,
                                                // so a successful run with both files set publishes
                                                // it twice for the same transponder.
                                                if (error == false)
                                                {
                                                    FirmwareUpdateStatus = $"LoadConfigurationFromFile ... for {openTransponderDataChannelResult.Transponder.stDestinationAddress.ToString(" ")} via {openTransponderDataChannelResult.Transponder.stRelayAddress.ToString(" ")} ... done";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // An exception in the after phase is reported by its
                                                // message; error keeps its value, so the reboot
                                                // check below uses whatever the earlier steps left.
                                                FirmwareUpdateStatus = ex.Message;
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // Reboot is sent only after a run with no error and no
                                        // cancel; otherwise the transponder gets no reboot
                                        // command.
                                        if (error == false && _firmwareUpdateIsCanceled == false)
                                        {
                                            // The reboot goes through the relay; its outcome is
                                            // reported but does not change error.
                                            RTLSFunctions.ResultClass<RTLSFunctions.StructReboot> resultReboot = await RTLSFunctions.RebootTask(relay);

                                            if (resultReboot.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (resultReboot.Timeout == false)
                                                {
                                                    if (resultReboot.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        FirmwareUpdateStatus = $"Reboot ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        FirmwareUpdateStatus = $"Reboot ... error ({resultReboot.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    FirmwareUpdateStatus = $"Reboot ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                FirmwareUpdateStatus = $"Reboot ... error ({resultReboot.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // Sent for each answer that passed the flag check, whether
                                        // the update succeeded or not, through the same relay with
                                        // DisableMAC; its result is not checked.
                                        await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, relay);

                                        // A cancel is reported as a Warning here; the loop
                                        // condition then ends the session.
                                        if (_firmwareUpdateIsCanceled == true)
                                        {
                                            FirmwareUpdateStatus = "Canceled";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Warning));
                                        }
                                        else if (Enumerable.SequenceEqual(_transponderMAC.rgubMAC64, BroadcastMAC.rgubMAC64) == false)
                                        {
                                            FirmwareUpdateIsCanceled = true;
                                            // Done is published for a unicast target whatever
                                            // error holds; the earlier per-step messages carry the
                                            // actual outcome.
                                            FirmwareUpdateStatus = "Done";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                                        }
                                    }

                                    // restore original ranging role
                                    if (rangingRoleValue.HasValue)
                                    {
                                        // Runs for every dequeued answer, including ones dropped
                                        // by the flag check, putting the DW1000A ranging role back
                                        // to the value read before the session; its result is not
                                        // checked.
                                        await RTLSFunctions.SetRangingRoleDW1000ATask(rangingRoleValue.Value);
                                    }
                                }

                                // Poll interval: 100 ms between queue checks, and also after each
                                // handled transponder.
                                await Task.Delay(100);
                            }

                            // After the loop, DisableMAC is sent on the local DW1000A without a
                            // relay, mirroring the open issued before the loop.
                            await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC);

                            // Stopped is published on every exit from the polling loop, after any
                            // Canceled or Done message.
                            FirmwareUpdateStatus = $"Stopped";
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_firmwareUpdateStatus, StatusClass.EnumType.Info));
                        }
                        else
                        {
                            // Open failures set the Start glow to Error and publish the cause; the
                            // loop never runs, so no transponder is touched.
                            StartFirmwareUpdateGlowState = GlowBehavior.GlowState.Error;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({resultSync.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                        }
                    }
                    else
                    {
                        // Same handling when the open request got no reply in time.
                        StartFirmwareUpdateGlowState = GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    // Same handling when the host-side call itself failed.
                    StartFirmwareUpdateGlowState = GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({resultSync.KSRErrorCode})", StatusClass.EnumType.Error));
                }
            }

            // Progress is reset on every exit path, including parse failures and open failures.
            FirmwareUpdateProgressValue = 0;
            FirmwareUpdateProgressMaximum = 1;
        }
    }
}

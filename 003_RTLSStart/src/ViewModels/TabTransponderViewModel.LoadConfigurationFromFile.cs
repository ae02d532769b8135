/*
 * Reads a transponder configuration file and writes its settings, over DW1000A, to each
 * transponder that answers an opened data channel. Every step is reported through
 * LoadConfigurationFromFileStatus and through StatusClass messages on the event aggregator. The
 * file is first moved to the front of the application's file list and parsed, and only then are
 * device calls made. The method saves the current ranging role, empties the queue of earlier
 * channel results and opens the channel, then polls that queue with a 100 ms pause per pass until
 * LoadConfigurationFromFileIsCanceled is true. A transponder whose result carries no error flag
 * gets, in order, DW1000 calibration and configuration, range configuration, colours, patterns,
 * transponder configuration and voltage levels, each sent through a relay built from its
 * addresses; afterwards the channel call is repeated with DisableMAC and the saved ranging role is
 * written back.
 */
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static RTLSStart.Globals.RTLSFunctions;

namespace RTLSStart.ViewModels
{
    internal partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
    {

        /// <summary>
        /// The caller gets no result value; outcomes show only through
        /// LoadConfigurationFromFileStatus, the glow state and published StatusClass messages. Once
        /// the channel opens, the returned task completes only after
        /// LoadConfigurationFromFileIsCanceled becomes true, either set from outside or set by this
        /// method after one transponder addressed by a non-broadcast MAC has been handled.
        /// </summary>
        private async Task LoadConfigurationFromFile()
        {
            // Stays null unless the ranging role read below passes all its checks; while it is
            // null, no role is written back after a transponder result is handled.
            tRangingRole? rangingRole = null;

            // Position of the chosen file in the settings list, or -1 when it is absent. The
            // switch below brings the file to index 0 in every case. For a list [a, b, c],
            // choosing c gives index 2, and Move(2, 0) yields [c, a, b]. Choosing d gives -1, and
            // Insert(0, d) yields [d, a, b, c]. Choosing a gives 0 and leaves the list unchanged.
            int index = this.ApplicationSettings.TransponderConfigurationFiles.IndexOf(this._configurationFile);
            switch (index)
            {
                // Covers both -1 and 0; the nested switch acts only on -1, so a file that is
                // already first is left where it is.
                case var @case when @case <= 0:
                    {
                        switch (index)
                        {
                            case var case1 when case1 == -1:
                                {
                                    // The insert goes through Execute.OnUIThread, so the settings
                                    // list is changed on the UI thread rather than on whatever
                                    // thread this async method is running on.
                                    Execute.OnUIThread(() =>
                                    {
                                        this.ApplicationSettings.TransponderConfigurationFiles.Insert(0, this._configurationFile);
                                    });
                                    break;
                                }
                        }

                        break;
                    }

                // Any index above 0: the existing entry is moved rather than inserted again, so
                // this code adds no second copy of the file.
                default:
                    {
                        Execute.OnUIThread(() =>
                        {
                            this.ApplicationSettings.TransponderConfigurationFiles.Move(index, 0);
                        });
                        break;
                    }
            }

            // Parsing fills this new object. Its DW1000Configurations, RangeConfiguration, Colors,
            // Patterns, TransponderConfiguration and voltage values drive every write below, and
            // an optional value that is absent skips its write.
            TransponderInfoClass transponderInfo = new(null);
            // A failed parse ends the method before the ranging role is read or any channel is
            // opened, so no device call is made. The returned message becomes the status and is
            // published as an error, and the glow state is not touched on this path.
            var (parseFailed, errorMessage) = ParseConfigurationFile(this._configurationFile, transponderInfo);
            if (parseFailed)
            {
                this.LoadConfigurationFromFileStatus = errorMessage;
                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                return;
            }

            // Reads the current ranging role of DW1000A before the channel is opened. The role is
            // kept only when the read has no error code, no timeout and no result flag; otherwise
            // rangingRole stays null and the restore after each transponder is skipped.
            ResultClass<RTLSFunctions.StructGetRangingRole> statusGetRangingRole = await RTLSFunctions.GetRangingRoleDW1000ATask();
            if (statusGetRangingRole.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusGetRangingRole.Timeout == false && statusGetRangingRole.Result.KSRResultFlag == tKSRResultFlag.NoError)
                rangingRole = statusGetRangingRole.Result.RangingRole;

            // Empties the shared queue of asynchronous channel results before a new channel is
            // opened, so the polling loop below sees only results that arrive after this point.
            // The dequeued values are discarded.
            while (!RTLSFunctions.ResultsOpenTransponderDataChannelASync.IsEmpty)
                RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync resultOpenTransponderDataChannelASync);

            // Opens the data channel on DW1000A for _transponderMAC with no relay. Individual
            // transponders do not appear in this result; the loop below reads them from
            // ResultsOpenTransponderDataChannelASync.
            ResultClass<RTLSFunctions.StructOpenTransponderDataChannelSync> resultOpenTransponderDataChannelSync = await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, this._transponderMAC, null);
            // Every call in this method is checked the same way, in four outcomes. Success needs
            // KSREC_NoError, no timeout and a zero result flag. A non-zero result flag is reported
            // but does not set error, so later steps still run. A timeout or a failed error code
            // sets error (where it is tracked) and stops further DW1000 or colour and pattern
            // entries.
            if (resultOpenTransponderDataChannelSync.KSRErrorCode == tKSRErrorCode.KSREC_NoError && resultOpenTransponderDataChannelSync.Timeout == false && resultOpenTransponderDataChannelSync.Result.KSRResultFlag == tKSRResultFlag.NoError)
            {
                // Status and glow state show an active run for as long as the loop below keeps
                // polling.
                this.LoadConfigurationFromFileStatus = "Started";
                this.StartLoadConfigurationFromFileGlowState = GlowBehavior.GlowState.Active;
                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));

                // Cancellation is read at the top of each pass and between configuration steps. A
                // device call that is already being awaited therefore finishes before a cancel
                // takes effect, and a cancel only stops the steps after it.
                while (!this.LoadConfigurationFromFileIsCanceled)
                {
                    // At most one transponder result is handled per pass. When the queue is empty,
                    // the pass only waits 100 ms and checks the cancel flag again.
                    if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync resultOpenTransponderDataChannelASync))
                    {
                        // Each dequeued result is announced with its destination and relay
                        // addresses before its result flag is checked, so skipped transponders are
                        // still listed.
                        this.LoadConfigurationFromFileStatus = "LoadConfigurationFromFile ... for " + resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress.ToString(" ") + " via " + resultOpenTransponderDataChannelASync.Transponder.stRelayAddress.ToString(" ");
                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));

                        // Only a result without an error flag leads to configuration. Otherwise
                        // the transponder is skipped, but the ranging role is still written back
                        // below. For a specific MAC the loop also keeps polling in that case,
                        // because the flag that ends the run is set only inside this block.
                        if (resultOpenTransponderDataChannelASync.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            // Set by a timeout or a failed error code in any step. It stops the
                            // remaining DW1000 entries and suppresses the per-transponder done
                            // message. The range, colour, pattern, transponder and voltage steps
                            // do not test it, so they still run after a DW1000 failure.
                            var error = false;

                            // Every write for this transponder is passed this relay, built from
                            // the relay and destination addresses that the transponder reported in
                            // its channel result.
                            tRelay transponderRelay = new(null, resultOpenTransponderDataChannelASync.Transponder.stRelayAddress, resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress);

                            try
                            {
                                // The TakeWhile predicate is evaluated lazily before each entry,
                                // so setting error or cancelling inside one entry prevents the
                                // next entry from being taken, while the rest of the current entry
                                // still runs. Example with three entries: a timeout in the first
                                // entry's DW1000A calibration still sends that entry's DW1000B
                                // calibration and SetDW1000Configuration, and then the loop ends
                                // before the second entry.
                                if (!this.LoadConfigurationFromFileIsCanceled)
                                {
                                    // SetDW1000Configuration
                                    foreach (var (channelMode, calibrationTxPowerKSR1, calibrationTxPowerKSR2, channelNumber, pulseRepetitionFrequency, txPreambleLength, preambleAcquisitionChunkSize, txPreambleCode, rxPreambleCode, sfd, dataRate, pHRMode, sfdTimeout) in transponderInfo.DW1000Configurations.TakeWhile(item => !this.LoadConfigurationFromFileIsCanceled && !error))
                                    {
                                        // The first calibration value goes to DW1000A and is sent
                                        // only when the file gives one for this channel mode.
                                        // channelMode is cast to tChannelMode for each call and
                                        // for each status text.
                                        if (calibrationTxPowerKSR1.HasValue)
                                        {
                                            ResultClass<RTLSFunctions.StructDW1000SetCalibrationTxPower> statusDW1000SetCalibrationTxPower = await RTLSFunctions.DW1000SetCalibrationTxPowerTask(tDW1000Number.DW1000A, (tChannelMode)channelMode, calibrationTxPowerKSR1.Value, transponderRelay);
                                            if (statusDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusDW1000SetCalibrationTxPower.Timeout == false && statusDW1000SetCalibrationTxPower.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                            {
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000A + ", " + (tChannelMode)channelMode + ") ... successful";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                            }
                                            else if (statusDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusDW1000SetCalibrationTxPower.Timeout == false)
                                            {
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000A + ", " + (tChannelMode)channelMode + ") ... error (" + statusDW1000SetCalibrationTxPower.Result.KSRResultFlag + ")";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                            }
                                            else if (statusDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                // A timeout only marks error here; control continues
                                                // into the DW1000B calibration and the configuration
                                                // call of this same entry.
                                                error = true;
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000A + ", " + (tChannelMode)channelMode + ") ... timeout";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                            }
                                            else
                                            {
                                                error = true;
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000A + ", " + (tChannelMode)channelMode + ") ... error (" + statusDW1000SetCalibrationTxPower.KSRErrorCode + ")";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // The calibration power for DW2 is written only when the
                                        // file gives one for this channel mode.
                                        if (calibrationTxPowerKSR2.HasValue)
                                        {
                                            ResultClass<RTLSFunctions.StructDW1000SetCalibrationTxPower> statusDW1000SetCalibrationTxPower = await RTLSFunctions.DW1000SetCalibrationTxPowerTask(tDW1000Number.DW1000B, (tChannelMode)channelMode, calibrationTxPowerKSR2.Value, transponderRelay);
                                            if (statusDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusDW1000SetCalibrationTxPower.Timeout == false && statusDW1000SetCalibrationTxPower.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                            {
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000B + ", " + (tChannelMode)channelMode + ") ... successful";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                            }
                                            else if (statusDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusDW1000SetCalibrationTxPower.Timeout == false)
                                            {
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000B + ", " + (tChannelMode)channelMode + ") ... error (" + statusDW1000SetCalibrationTxPower.Result.KSRResultFlag + ")";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                            }
                                            else if (statusDW1000SetCalibrationTxPower.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                error = true;
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000B + ", " + (tChannelMode)channelMode + ") ... timeout";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                            }
                                            else
                                            {
                                                error = true;
                                                this.LoadConfigurationFromFileStatus = "DW1000SetCalibrationTxPower(" + tDW1000Number.DW1000B + ", " + (tChannelMode)channelMode + ") ... error (" + statusDW1000SetCalibrationTxPower.KSRErrorCode + ")";
                                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // Sent for every entry that is taken, with or without
                                        // calibration values and even when a calibration of this
                                        // entry has just failed. Each entry carries one channel
                                        // mode together with its radio parameters.
                                        ResultClass<RTLSFunctions.StructSetDW1000Configuration> statusSetDW1000Configuration = await RTLSFunctions.SetDW1000ConfigurationTask((tChannelMode)channelMode, channelNumber, pulseRepetitionFrequency, txPreambleLength, preambleAcquisitionChunkSize, txPreambleCode, rxPreambleCode, sfd, dataRate, pHRMode, sfdTimeout, transponderRelay);
                                        if (statusSetDW1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetDW1000Configuration.Timeout == false && statusSetDW1000Configuration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetDW1000Configuration(" + (tChannelMode)channelMode + ") ... successful";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                        }
                                        else if (statusSetDW1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetDW1000Configuration.Timeout == false)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetDW1000Configuration(" + (tChannelMode)channelMode + ") ... error (" + statusSetDW1000Configuration.Result.KSRResultFlag + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else if (statusSetDW1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetDW1000Configuration(" + (tChannelMode)channelMode + ") ... timeout";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetDW1000Configuration(" + (tChannelMode)channelMode + ") ... error (" + statusSetDW1000Configuration.KSRErrorCode + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }

                                    }
                                }

                                // Range configuration is a single optional value. It is written
                                // when the file has one and the run is not cancelled, whatever
                                // error the DW1000 entries left behind.
                                if (!this.LoadConfigurationFromFileIsCanceled && transponderInfo.RangeConfiguration.HasValue)
                                {
                                    // SetRangeConfiguration
                                    var (rangeChannelMode, discoveryTimeout, rangeInitToPollDelay, finalToPollDelay, rangeRepetitions, blinkRepetitions, pollTxToRxDelay, blinkTxToRxDelay, responseRxToTxDelay, antennaDelay, activityCode, activityParameter, anchorCount) = transponderInfo.RangeConfiguration.Value;
                                    // Uses the channel mode from the range tuple itself, not one
                                    // of the DW1000 entries, and goes through the DW1000A variant
                                    // of the call with the transponder's relay.
                                    ResultClass<RTLSFunctions.StructSetRangeConfiguration> statusSetRangeConfiguration = await RTLSFunctions.SetRangeConfigurationDW1000ATask((tChannelMode)rangeChannelMode, discoveryTimeout, rangeInitToPollDelay, finalToPollDelay, rangeRepetitions, blinkRepetitions, pollTxToRxDelay, blinkTxToRxDelay, responseRxToTxDelay, antennaDelay, activityCode, activityParameter, anchorCount, transponderRelay);

                                    if (statusSetRangeConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetRangeConfiguration.Timeout == false && statusSetRangeConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        this.LoadConfigurationFromFileStatus = "SetRangeConfiguration ... successful";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                    }
                                    else if (statusSetRangeConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetRangeConfiguration.Timeout == false)
                                    {
                                        this.LoadConfigurationFromFileStatus = "SetRangeConfiguration ... error (" + statusSetRangeConfiguration.Result.KSRResultFlag + ")";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                    }
                                    else if (statusSetRangeConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                    {
                                        error = true;
                                        this.LoadConfigurationFromFileStatus = "SetRangeConfiguration ... timeout";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                    }
                                    else
                                    {
                                        error = true;
                                        this.LoadConfigurationFromFileStatus = "SetRangeConfiguration ... error (" + statusSetRangeConfiguration.KSRErrorCode + ")";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                    }
                                }

                                // This skipThis is local to the colour section and is set only by
                                // a timeout or a failed error code, so it ends the colour list
                                // without consulting error. Example: for colours 0, 1 and 2, where
                                // colour 1 times out, colour 0 is written, colour 1 is reported,
                                // colour 2 is not sent, and the pattern section still starts with
                                // its own flag.
                                if (!this.LoadConfigurationFromFileIsCanceled)
                                {
                                    // SetColor
                                    var skipThis = false;
                                    foreach (var (colorIndex, colorRed, colorGreen, colorBlue) in transponderInfo.Colors.TakeWhile(item => !skipThis && !this.LoadConfigurationFromFileIsCanceled))
                                    {
                                        ResultClass<RTLSFunctions.StructSetColor> statusSetColor = await RTLSFunctions.SetColorTask(colorIndex, colorRed, colorGreen, colorBlue, transponderRelay);
                                        if (statusSetColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetColor.Timeout == false && statusSetColor.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetColor(" + colorIndex + ") ... successful";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                        }
                                        else if (statusSetColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetColor.Timeout == false)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetColor(" + colorIndex + ") ... error (" + statusSetColor.Result.KSRResultFlag + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else if (statusSetColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            // Setting skipThis makes the next TakeWhile check
                                            // fail. Error is set as well, so the per-transponder
                                            // done message is suppressed.
                                            skipThis = true;
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetColor(" + colorIndex + ") ... timeout";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else
                                        {
                                            skipThis = true;
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetColor(" + colorIndex + ") ... error (" + statusSetColor.KSRErrorCode + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                }

                                if (!this.LoadConfigurationFromFileIsCanceled)
                                {
                                    // SetPattern
                                    var skipThis = false;
                                    // Follows the same scheme as the colours with a new skipThis.
                                    // Patterns therefore run even when the colours stopped early,
                                    // and a failing pattern stops only the patterns that follow
                                    // it.
                                    foreach (var (patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations) in transponderInfo.Patterns.TakeWhile(item => !skipThis && !this.LoadConfigurationFromFileIsCanceled))
                                    {
                                        ResultClass<RTLSFunctions.StructSetPattern> statusSetPattern = await RTLSFunctions.SetPatternTask(patternIndex, riseDuration, onHoldDuration, fallDuration, offDuration, luminosity, iterations, transponderRelay);
                                        if (statusSetPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetPattern.Timeout == false && statusSetPattern.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetPattern(" + patternIndex + ") ... successful";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                        }
                                        else if (statusSetPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetPattern.Timeout == false)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetPattern(" + patternIndex + ") ... error (" + statusSetPattern.Result.KSRResultFlag + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else if (statusSetPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            skipThis = true;
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetPattern(" + patternIndex + ") ... timeout";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else
                                        {
                                            skipThis = true;
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetPattern(" + patternIndex + ") ... error (" + statusSetPattern.KSRErrorCode + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                }

                                // Written once when the file gives a transponder configuration.
                                // Like the range step, it tests only cancellation, not error.
                                if (!this.LoadConfigurationFromFileIsCanceled && transponderInfo.TransponderConfiguration.HasValue)
                                {
                                    // SetTransponderConfiguration
                                    var (zoneNumber, rangingTrigger, sensitivity, accelerationMinimumMovementEvents, accelerationMinimumNoMovementDuration, timerValue, heartbeatEnabled) = transponderInfo.TransponderConfiguration.Value;
                                    ResultClass<RTLSFunctions.StructSetTransponderConfiguration> statusSetTransponderConfiguration = await RTLSFunctions.SetTransponderConfigurationTask(zoneNumber, rangingTrigger, sensitivity, accelerationMinimumMovementEvents, accelerationMinimumNoMovementDuration, timerValue, heartbeatEnabled, transponderRelay);
                                    if (statusSetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetTransponderConfiguration.Timeout == false && statusSetTransponderConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        this.LoadConfigurationFromFileStatus = "SetTransponderConfiguration ... successful";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                    }
                                    else if (statusSetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetTransponderConfiguration.Timeout == false)
                                    {
                                        this.LoadConfigurationFromFileStatus = "SetTransponderConfiguration ... error (" + statusSetTransponderConfiguration.Result.KSRResultFlag + ")";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                    }
                                    else if (statusSetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                    {
                                        error = true;
                                        this.LoadConfigurationFromFileStatus = "SetTransponderConfiguration ... timeout";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                    }
                                    else
                                    {
                                        error = true;
                                        this.LoadConfigurationFromFileStatus = "SetTransponderConfiguration ... error (" + statusSetTransponderConfiguration.KSRErrorCode + ")";
                                        await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                    }
                                }

                                // Three thresholds, empty, warning and full, are each optional and
                                // each written on its own. The cancel flag is checked again before
                                // warning and before full, so a cancel between them stops the
                                // remaining thresholds.
                                if (!this.LoadConfigurationFromFileIsCanceled)
                                {
                                    // SetVoltageLevel
                                    if (transponderInfo.VoltageLevelValueEmpty.HasValue)
                                    {
                                        ResultClass<RTLSFunctions.StructSetVoltageLevel> statusSetVoltageLevel = await RTLSFunctions.SetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY, transponderInfo.VoltageLevelValueEmpty.Value, transponderRelay);
                                        if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetVoltageLevel.Timeout == false && statusSetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY + ") ... successful";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                        }
                                        else if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetVoltageLevel.Timeout == false)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY + ") ... error (" + statusSetVoltageLevel.Result.KSRResultFlag + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY + ") ... timeout";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY + ") ... error (" + statusSetVoltageLevel.KSRErrorCode + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                    if (this.LoadConfigurationFromFileIsCanceled == false && transponderInfo.VoltageLevelValueWarning.HasValue)
                                    {
                                        ResultClass<RTLSFunctions.StructSetVoltageLevel> statusSetVoltageLevel = await RTLSFunctions.SetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING, transponderInfo.VoltageLevelValueWarning.Value, transponderRelay);
                                        if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetVoltageLevel.Timeout == false && statusSetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING + ") ... successful";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                        }
                                        else if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetVoltageLevel.Timeout == false)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING + ") ... error (" + statusSetVoltageLevel.Result.KSRResultFlag + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING + ") ... timeout";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING + ") ... error (" + statusSetVoltageLevel.KSRErrorCode + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                    if (this.LoadConfigurationFromFileIsCanceled == false && transponderInfo.VoltageLevelValueFull.HasValue)
                                    {
                                        ResultClass<RTLSFunctions.StructSetVoltageLevel> statusSetVoltageLevel = await RTLSFunctions.SetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL, transponderInfo.VoltageLevelValueFull.Value, transponderRelay);
                                        if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetVoltageLevel.Timeout == false && statusSetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL + ") ... successful";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                        }
                                        else if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError && statusSetVoltageLevel.Timeout == false)
                                        {
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL + ") ... error (" + statusSetVoltageLevel.Result.KSRResultFlag + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else if (statusSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL + ") ... timeout";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                        else
                                        {
                                            error = true;
                                            this.LoadConfigurationFromFileStatus = "SetVoltageLevel(" + tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL + ") ... error (" + statusSetVoltageLevel.KSRErrorCode + ")";
                                            await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                }

                                // After the steps, the channel call is repeated with DisableMAC
                                // through the relay. This also happens after a cancel or an error,
                                // and its result is not checked. An exception thrown by an earlier
                                // step jumps to the catch and does not reach this call.
                                await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, transponderRelay);
                                // Result-flag errors do not set error, so done can be published
                                // after steps that were reported as errors. Only timeouts and
                                // failed error codes suppress it.
                                if (error == false)
                                {
                                    this.LoadConfigurationFromFileStatus = "LoadConfigurationFromFile ... for " + resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress.ToString(" ") + " via " + resultOpenTransponderDataChannelASync.Transponder.stRelayAddress.ToString(" ") + " ... done";
                                    await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from any step ends this transponder's sequence and
                                // is published with its message. The cancel check, the MAC check
                                // and the ranging-role restore below still run, and the loop keeps
                                // polling.
                                this.LoadConfigurationFromFileStatus = ex.Message;
                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Error));
                            }

                            // Reached after both normal completion and an exception. A cancel that
                            // came in during the steps is reported here as a warning instead of a
                            // done message.
                            if (this.LoadConfigurationFromFileIsCanceled)
                            {
                                this.LoadConfigurationFromFileStatus = "Canceled";
                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Warning));
                            }
                            else if (this._transponderMAC.rgubMAC64.SequenceEqual(BroadcastMAC.rgubMAC64) == false)
                            {
                                // For a specific transponder MAC the run ends after the first
                                // configured transponder, because setting the cancel flag makes
                                // the while condition fail on the next pass. With the broadcast
                                // MAC the flag stays false, and the loop keeps configuring each
                                // further transponder that reports until it is cancelled from
                                // outside. Done is published here even when error was set.
                                this.LoadConfigurationFromFileIsCanceled = true;
                                this.LoadConfigurationFromFileStatus = "Done";
                                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
                            }
                        }

                        // Writes back the ranging role read before the channel was opened, after
                        // every dequeued result whether or not it was configured. Skipped when
                        // that read failed.
                        if (rangingRole.HasValue)
                            await RTLSFunctions.SetRangingRoleDW1000ATask(rangingRole.Value);
                    }

                    // Runs on every pass, so an empty queue is polled at most about ten times a
                    // second. After a handled transponder, the pause also separates it from the
                    // next one.
                    await Task.Delay(100);
                }

                // After the loop, the channel call is repeated with DisableMAC and no relay, which
                // matches the opening call except for the MAC. Its result is not checked before
                // Stopped is published.
                await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, null);
                this.LoadConfigurationFromFileStatus = "Stopped";
                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass(this._loadConfigurationFromFileStatus, StatusClass.EnumType.Info));
            }
            else if (resultOpenTransponderDataChannelSync.KSRErrorCode == tKSRErrorCode.KSREC_NoError && resultOpenTransponderDataChannelSync.Timeout == false)
            {
                // The three failure branches of the opening call set the glow to Stop and publish
                // an error naming the result flag, the timeout or the error code. They leave
                // LoadConfigurationFromFileStatus unchanged and start no loop, and the queue stays
                // empty after the earlier drain.
                this.StartLoadConfigurationFromFileGlowState = GlowBehavior.GlowState.Stop;
                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... error (" + resultOpenTransponderDataChannelSync.Result.KSRResultFlag + ")", StatusClass.EnumType.Error));
            }
            else if (resultOpenTransponderDataChannelSync.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                this.StartLoadConfigurationFromFileGlowState = GlowBehavior.GlowState.Stop;
                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
            }
            else
            {
                this.StartLoadConfigurationFromFileGlowState = GlowBehavior.GlowState.Stop;
                await this._eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... error (" + resultOpenTransponderDataChannelSync.KSRErrorCode + ")", StatusClass.EnumType.Error));
            }
        }


    }
}

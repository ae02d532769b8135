/*
 * Reads or writes a transponder's three voltage thresholds (Empty, Warning, Full) over a
 * transponder data channel on the DW1000A radio, and provides the start and stop entry points for
 * the acceleration session. The voltage task opens the channel, then polls a shared queue of
 * asynchronous channel results. Each dequeued result names a destination and a relay, which become
 * the route for three requests sent in a fixed order. The _getSetVoltageLevel flag chooses between
 * reading the thresholds and writing the _voltageLevelValue fields. The
 * _getSetVoltageLevelIsCanceled flag, set by the task itself or from outside, ends the polling,
 * and every step publishes a status message on the UI thread.
 */
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using static RTLSStart.Globals.RTLSFunctions;

namespace RTLSStart.ViewModels
{
    internal partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
    {
        /// <summary>
        /// Runs one voltage-level session until the cancel flag is set. If opening the channel
        /// fails, the method stops the start control's glow, reports the failure and returns
        /// without polling. If it succeeds, the method loops and handles one transponder per
        /// dequeued item.
        /// </summary>
        private async Task StartGetSetVoltageLevelTask()
        {
            // Stays null when the role read fails in any way. The restore step after each handled
            // item is then skipped, so no unknown role is ever written back.
            tRangingRole? rangingRole = null;
            // The ranging role is read before the channel is opened, because it is written back
            // after each transponder item is handled.
            ResultClass<StructGetRangingRole> resultGetRangingRole = await GetRangingRoleDW1000ATask();
            // All three checks must pass before Result is trusted: no transport error code, no
            // timeout, and a NoError flag from the device.
            if ((resultGetRangingRole.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && (!resultGetRangingRole.Timeout) && (resultGetRangingRole.Result.KSRResultFlag == tKSRResultFlag.NoError))
            {
                rangingRole = resultGetRangingRole.Result.RangingRole;
            }

            while (!ResultsOpenTransponderDataChannelASync.IsEmpty) ResultsOpenTransponderDataChannelASync.TryDequeue(out StructOpenTransponderDataChannelASync _);
            // The queue of asynchronous channel results is drained just before this call, so
            // results left over from an earlier session are not taken as answers to this open
            // request. The channel is then opened for _transponderMAC.
            ResultClass<StructOpenTransponderDataChannelSync> resultOpenTransponderDataChannel = await OpenTransponderDataChannelTask(tDW1000Number.DW1000A, _transponderMAC);
            // Each of these three nested checks has an else branch near the end of the method.
            // That branch stops the glow and reports the error code, the timeout or the result
            // flag, in that order of checking.
            if (resultOpenTransponderDataChannel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!resultOpenTransponderDataChannel.Timeout)
                {
                    if (resultOpenTransponderDataChannel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // From here the session counts as running, and the glow marks the start
                        // control as active while the loop polls.
                        GetSetVoltageLevelStatus = "Started";
                        StartGetSetVoltageLevelGlowState = GlowBehavior.GlowState.Active;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));
                        // The loop polls until the cancel flag is set, either from outside or by
                        // this loop after a finished transponder. When the queue is empty each
                        // pass waits 100 ms, so a cancel is noticed within about that delay plus
                        // the time of any request already in progress.
                        while (!_getSetVoltageLevelIsCanceled)
                        {
                            // Each dequeued item reports one transponder that answered on the
                            // channel. Its Transponder addresses give the route for the requests
                            // that follow.
                            if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out StructOpenTransponderDataChannelASync resultOpenTransponderDataChannelASync))
                            {
                                // The mode flag is read once per dequeued item, so changing it in
                                // the middle of a transponder only takes effect at the next item.
                                if (!_getSetVoltageLevel)
                                {
                                    // The status names the destination and the relay it is reached
                                    // through, each formatted with a space separator.
                                    GetSetVoltageLevelStatus = "GetVoltageLevel ... for " + resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress.ToString(" ") + " via " + resultOpenTransponderDataChannelASync.Transponder.stRelayAddress.ToString(" ");
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                    // If the item carries an error flag, only the status above is
                                    // shown. No requests are sent and no channel is closed for it,
                                    // and the loop goes on to the ranging-role restore and then
                                    // the next item.
                                    if (resultOpenTransponderDataChannelASync.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // The error flag gates each following step: once it is
                                        // true, the remaining levels are skipped.
                                        bool error = false;
                                        // This route is used for every request to this
                                        // transponder. Its first argument is null, followed by the
                                        // relay and destination addresses from the dequeued item.
                                        tRelay relay = new tRelay(null, resultOpenTransponderDataChannelASync.Transponder.stRelayAddress, resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress);

                                        // The reads run in the order Empty, Warning, Full, and
                                        // each uses the same three checks as the channel open.
                                        ResultClass<StructGetVoltageLevel> resultGetVoltageLevel = await GetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY, relay);
                                        if (resultGetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (!resultGetVoltageLevel.Timeout)
                                            {
                                                if (resultGetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    // Keeps the Empty threshold as read from the device.
                                                    VoltageLevelValueEmpty = resultGetVoltageLevel.Result.VoltageLevelValue;
                                                    GetSetVoltageLevelStatus = "GetVoltageLevel(Empty) ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    // A KSR_REJECTED flag is reported as an error but
                                                    // leaves error false, so the Warning and Full reads
                                                    // still run; any other flag stops the sequence.
                                                    // Example: Empty is rejected, then Warning and Full
                                                    // succeed. Two values are stored and the session
                                                    // still ends as Done.
                                                    error = resultGetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.KSR_REJECTED;
                                                    GetSetVoltageLevelStatus = string.Format("GetVoltageLevel(Empty) ... error ({0})", resultGetVoltageLevel.Result.KSRResultFlag);
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                // A timeout always stops the sequence.
                                                error = true;
                                                GetSetVoltageLevelStatus = "GetVoltageLevel(Empty) ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            // A transport error code always stops the sequence,
                                            // the same way a timeout does.
                                            error = true;
                                            GetSetVoltageLevelStatus = string.Format("GetVoltageLevel(Empty) ... error ({0})", resultGetVoltageLevel.KSRErrorCode);
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                        }
                                        // This read runs only if the Empty read succeeded or was
                                        // rejected.
                                        if (!error)
                                        {
                                            // The same result variable is reused for the Warning
                                            // level and gets the same handling.
                                            resultGetVoltageLevel = await GetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING, relay);
                                            if (resultGetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (!resultGetVoltageLevel.Timeout)
                                                {
                                                    if (resultGetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        // Keeps the Warning threshold as read from the
                                                        // device.
                                                        VoltageLevelValueWarning = resultGetVoltageLevel.Result.VoltageLevelValue;
                                                        GetSetVoltageLevelStatus = "GetVoltageLevel(Warning) ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // The same rejection rule applies here: a rejected
                                                        // Warning read still lets the Full read run.
                                                        error = resultGetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.KSR_REJECTED;
                                                        GetSetVoltageLevelStatus = string.Format("GetVoltageLevel(Warning) ... error ({0})", resultGetVoltageLevel.Result.KSRResultFlag);
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    error = true;
                                                    GetSetVoltageLevelStatus = "GetVoltageLevel(Warning) ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                error = true;
                                                GetSetVoltageLevelStatus = string.Format("GetVoltageLevel(Warning) ... error ({0})", resultGetVoltageLevel.KSRErrorCode);
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        // The same gate applies to Full: any hard failure on Empty
                                        // or Warning skips this read.
                                        if (!error)
                                        {
                                            resultGetVoltageLevel = await GetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL, relay);
                                            if (resultGetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (!resultGetVoltageLevel.Timeout)
                                                {
                                                    if (resultGetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        // Keeps the Full threshold as read from the device.
                                                        VoltageLevelValueFull = resultGetVoltageLevel.Result.VoltageLevelValue;
                                                        GetSetVoltageLevelStatus = "GetVoltageLevel(Full) ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        error = resultGetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.KSR_REJECTED;
                                                        GetSetVoltageLevelStatus = string.Format("GetVoltageLevel(Full) ... error ({0})", resultGetVoltageLevel.Result.KSRResultFlag);
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    error = true;
                                                    GetSetVoltageLevelStatus = "GetVoltageLevel(Full) ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                error = true;
                                                GetSetVoltageLevelStatus = string.Format("GetVoltageLevel(Full) ... error ({0})", resultGetVoltageLevel.KSRErrorCode);
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // The channel to this transponder is closed through its
                                        // relay by opening it for DisableMAC. This happens
                                        // whatever the outcome of the reads and before the session
                                        // result is judged.
                                        await OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, relay);

                                        // Only a clean run, where rejections are allowed, ends the
                                        // session. After a hard failure the cancel flag stays
                                        // clear, so the loop waits for the next transponder item
                                        // and tries again.
                                        if (!error)
                                        {
                                            // Setting the cancel flag here ends the while loop, so
                                            // a read session finishes after the first transponder
                                            // read without a hard failure.
                                            GetSetVoltageLevelIsCanceled = true;
                                            GetSetVoltageLevelStatus = "Done";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                        };
                                    }
                                }
                                else
                                {
                                    // The write branch handles the route the same way as the read
                                    // branch. The values it sends come from the
                                    // _voltageLevelValueEmpty, _voltageLevelValueWarning and
                                    // _voltageLevelValueFull fields.
                                    GetSetVoltageLevelStatus = "SetVoltageLevel ... for " + resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress.ToString(" ") + " via " + resultOpenTransponderDataChannelASync.Transponder.stRelayAddress.ToString(" ");
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                    // If the item carries an error flag, nothing is written to
                                    // this transponder.
                                    if (resultOpenTransponderDataChannelASync.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        bool error = false;
                                        tRelay relay = new tRelay(null, resultOpenTransponderDataChannelASync.Transponder.stRelayAddress, resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress);

                                        // Writes the values held in the fields.
                                        ResultClass<StructSetVoltageLevel> resultSetVoltageLevel = await SetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_EMPTY, _voltageLevelValueEmpty, relay);
                                        // Writes use the same three checks and the same rule as
                                        // the reads: KSR_REJECTED is reported but does not stop
                                        // the next level.
                                        if (resultSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (!resultSetVoltageLevel.Timeout)
                                            {
                                                if (resultSetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    GetSetVoltageLevelStatus = "SetVoltageLevel(Empty) ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    // Example: if the Empty write is rejected, error
                                                    // stays false, so Warning and Full are still
                                                    // written.
                                                    error = resultSetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.KSR_REJECTED;
                                                    GetSetVoltageLevelStatus = string.Format("SetVoltageLevel(Empty) ... error ({0})", resultSetVoltageLevel.Result.KSRResultFlag);
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                // A timeout on a write stops the remaining writes.
                                                error = true;
                                                GetSetVoltageLevelStatus = "SetVoltageLevel(Empty) ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            // A transport error code on a write stops the
                                            // remaining writes.
                                            error = true;
                                            GetSetVoltageLevelStatus = string.Format("SetVoltageLevel(Empty) ... error ({0})", resultSetVoltageLevel.KSRErrorCode);
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                        }
                                        // This write runs only if the Empty write succeeded or was
                                        // rejected.
                                        if (!error)
                                        {
                                            resultSetVoltageLevel = await SetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_WARNING, _voltageLevelValueWarning, relay);
                                            if (resultSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (!resultSetVoltageLevel.Timeout)
                                                {
                                                    if (resultSetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        GetSetVoltageLevelStatus = "SetVoltageLevel(Warning) ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        error = resultSetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.KSR_REJECTED;
                                                        GetSetVoltageLevelStatus = string.Format("SetVoltageLevel(Warning) ... error ({0})", resultSetVoltageLevel.Result.KSRResultFlag);
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    error = true;
                                                    GetSetVoltageLevelStatus = "SetVoltageLevel(Warning) ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                error = true;
                                                GetSetVoltageLevelStatus = string.Format("SetVoltageLevel(Warning) ... error ({0})", resultSetVoltageLevel.KSRErrorCode);
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        // This write runs only if neither earlier write had a hard
                                        // failure.
                                        if (!error)
                                        {
                                            resultSetVoltageLevel = await SetVoltageLevelTask(tVoltageLevel.KSR_VOLTAGE_LEVEL_FULL, _voltageLevelValueFull, relay);
                                            if (resultSetVoltageLevel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (!resultSetVoltageLevel.Timeout)
                                                {
                                                    if (resultSetVoltageLevel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        GetSetVoltageLevelStatus = "SetVoltageLevel(Full) ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // A rejected Full write is reported, but the session
                                                        // can still end as Done.
                                                        error = resultSetVoltageLevel.Result.KSRResultFlag != tKSRResultFlag.KSR_REJECTED;
                                                        GetSetVoltageLevelStatus = string.Format("SetVoltageLevel(Full) ... error ({0})", resultSetVoltageLevel.Result.KSRResultFlag);
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    error = true;
                                                    GetSetVoltageLevelStatus = "SetVoltageLevel(Full) ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                error = true;
                                                GetSetVoltageLevelStatus = string.Format("SetVoltageLevel(Full) ... error ({0})", resultSetVoltageLevel.KSRErrorCode);
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // The channel to this transponder is closed through its
                                        // relay, as in the read branch, whatever the outcome of
                                        // the writes.
                                        await OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, relay);

                                        // Unlike the read branch, any hard failure here cancels
                                        // the whole session.
                                        if (error) { GetSetVoltageLevelIsCanceled = true; }
                                        // This check also catches a cancel requested from outside
                                        // while the writes were running. That case is reported as
                                        // Canceled even if all three writes succeeded.
                                        if (_getSetVoltageLevelIsCanceled)
                                        {
                                            GetSetVoltageLevelStatus = "Canceled";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Warning));
                                        }
                                        else if (!_transponderMAC.rgubMAC64.SequenceEqual(BroadcastMAC.rgubMAC64))
                                        {
                                            // This is reached only when _transponderMAC is not the
                                            // broadcast address, so a single addressed transponder
                                            // ends the session once written. With the broadcast
                                            // address the loop keeps running, and every
                                            // transponder that reports on the channel receives the
                                            // same three values until the session is stopped.
                                            GetSetVoltageLevelIsCanceled = true;
                                            GetSetVoltageLevelStatus = "Done";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                                        }
                                    }
                                }
                                // This runs after every dequeued item, in both modes and whatever
                                // the item's outcome, but only if the role was read successfully
                                // at the start.
                                if (rangingRole != null) await SetRangingRoleDW1000ATask((tRangingRole)rangingRole);
                            }
                            else await Task.Delay(100);
                            resultOpenTransponderDataChannelASync = new StructOpenTransponderDataChannelASync();
                        }

                        // After the loop, the channel opened at the start is closed with
                        // DisableMAC, this time without a relay route.
                        await OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC);

                        // The Stopped status follows whatever status the last step set, such as
                        // Done or Canceled.
                        GetSetVoltageLevelStatus = "Stopped";
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetVoltageLevelStatus, StatusClass.EnumType.Info));
                    }
                    else
                    {
                        // The open request returned a device result flag other than NoError, so
                        // the loop never starts and the glow is stopped.
                        StartGetSetVoltageLevelGlowState = GlowBehavior.GlowState.Stop;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(string.Format("OpenTransponderDataChannel ... error ({0})", resultOpenTransponderDataChannel.Result.KSRResultFlag), StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    // The open request timed out, so polling never begins.
                    StartGetSetVoltageLevelGlowState = GlowBehavior.GlowState.Stop;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                // The open request returned a transport error code, so polling never begins.
                StartGetSetVoltageLevelGlowState = GlowBehavior.GlowState.Stop;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(string.Format("OpenTransponderDataChannel ... error ({0})", resultOpenTransponderDataChannel.KSRErrorCode), StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// The running flags are set and the cancel flag is cleared before the task starts, so a
        /// stop request made during the run is not lost. The flags are cleared only after the
        /// awaited task returns. Because the method is async void, the caller gets control back at
        /// the first incomplete await and cannot wait for it to finish.
        /// </summary>
        public async void StartGetSetAcceleration()
        {
            AnyIsRunning = true;
            GetSetAccelerationIsCanceled = false;
            GetSetAccelerationIsRunning = true;
            await StartGetSetAccelerationTask();
            GetSetAccelerationIsRunning = false;
            AnyIsRunning = false;
        }
        /// <summary>
        /// Only raises the cancel flag and lights the stop control. It does not wait for the
        /// running task or reset the running flags; StartGetSetAcceleration resets those after its
        /// task returns.
        /// </summary>
        public void StopGetSetAcceleration()
        {
            GetSetAccelerationIsCanceled = true;
            StopGetSetAccelerationGlowState = GlowBehavior.GlowState.Active;
        }


        public async void GetAcceleration()
        {
        }
    }
}

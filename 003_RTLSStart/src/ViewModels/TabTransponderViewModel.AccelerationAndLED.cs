/*
 * Runs the acceleration and LED-output jobs of the transponder tab, and stops all background jobs
 * when the view deactivates or the link drops. Both jobs follow one pattern: remember the DW1000A
 * ranging role, empty the shared queue of asynchronous data-channel answers, open a data channel
 * toward _transponderMAC, then poll that queue every 100 ms until the job's cancel flag is set.
 * Each answer is handled through a relay built from its addresses, and the channel is closed
 * afterwards. Status texts go to a bound property and, through the Caliburn.Micro event
 * aggregator, to the UI as StatusClass messages. KillAndWaitTask and the Disconnected message act
 * on the running and cancel flags of eight jobs: the first waits for each running job to end, the
 * second only raises the flags.
 */
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RTLSStart.ViewModels
{
    internal partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
    {
        #region Get/Set

        /// <summary>
        /// Handles the first transponder that answers on the data channel, running up to three
        /// steps in order, each only when its option flag is set: read the maximum-hold values,
        /// read the last values through an auto test, then reset the maximum hold. A step runs only
        /// if no earlier step failed. A run with an error leaves the loop waiting for a further
        /// answer, while a run without error ends the job with Done. Glow Active marks a channel
        /// that opened; Stop marks one that failed to open.
        /// </summary>
        private async Task StartGetSetAccelerationTask()
        {
            // Get ranging role
            RTLSFunctions.ResultClass<RTLSFunctions.StructGetRangingRole> resultGetRangingRoleTask = await RTLSFunctions.GetRangingRoleDW1000ATask();
            // Stays null when the role cannot be read, and SetRangingRoleDW1000ATask is then
            // skipped after each answer.
            tRangingRole? rangingRole = null;
            if ((resultGetRangingRoleTask.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && !resultGetRangingRoleTask.Timeout)
            {
                if (resultGetRangingRoleTask.Result.KSRResultFlag == tKSRResultFlag.NoError)
                {
                    rangingRole = resultGetRangingRoleTask.Result.RangingRole;
                }
            }

            // Clear result queue
            while (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync _)) { };

            // Open transponder data channel
            RTLSFunctions.ResultClass<RTLSFunctions.StructOpenTransponderDataChannelSync> resultOpenTransponderDataChannelTask = await RTLSFunctions.OpenTransponderDataChannelTask(0, _transponderMAC);
            // A transport error code or a call timeout counts as a failure to open; the else
            // branch tells them apart for the status text.
            if ((resultOpenTransponderDataChannelTask.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && !resultOpenTransponderDataChannelTask.Timeout)
            {
                // The device answered but refused; its result flag goes into the error status and
                // no loop runs.
                if (resultOpenTransponderDataChannelTask.Result.KSRResultFlag == tKSRResultFlag.NoError)
                {
                    GetSetAccelerationStatus = "Started";
                    StartGetSetAccelerationGlowState = GlowBehavior.GlowState.Active;

                    // Information
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));

                    // Each pass takes at most one answer; with an empty queue it waits 100 ms
                    // before checking the flag again, so a cancel takes effect after the current
                    // delay or step.
                    while (!_getSetAccelerationIsCanceled)
                    {
                        // Several answers may be queued; each pass handles one, and every dequeued
                        // answer ends with the ranging role being written back.
                        if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync structOpenTransponderDataChannelASync))
                        {
                            // Names the answering transponder and the relay its answer came
                            // through, before any request is sent.
                            GetSetAccelerationStatus = "GetAcceleration ... for " + structOpenTransponderDataChannelASync.Transponder.stDestinationAddress.ToString(" ") + " via " + structOpenTransponderDataChannelASync.Transponder.stRelayAddress.ToString(" ");

                            // Information
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Info));

                            // An answer with an error flag runs no steps and does not end the
                            // loop; only the ranging role is written back.
                            if (structOpenTransponderDataChannelASync.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                // Set by a transport error, a timeout, or any result flag other
                                // than ResponseTimeout; it skips the later steps and prevents the
                                // run from ending as Done.
                                bool error = false;

                                // Every following request, including the closing one, goes to this
                                // answer's destination address through its relay address.
                                tRelay relay = new tRelay(null, structOpenTransponderDataChannelASync.Transponder.stRelayAddress, structOpenTransponderDataChannelASync.Transponder.stDestinationAddress);

                                // Step one; skipped when the max-values option is off.
                                if (_accelerationGetMaxValues)
                                {
                                    RTLSFunctions.ResultClass<RTLSFunctions.StructGetAccelerationMaxHold> resultGetAccelerationMaxHoldTask = await RTLSFunctions.GetAccelerationMaxHoldTask(relay);
                                    // Each step checks in the same order: transport error code and
                                    // call timeout first, then the device result flag.
                                    if ((resultGetAccelerationMaxHoldTask.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && !resultGetAccelerationMaxHoldTask.Timeout)
                                    {
                                        if (resultGetAccelerationMaxHoldTask.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            // Values are shown as strings; on any failure the
                                            // previously shown values stay.
                                            AccelerationMaximumX = resultGetAccelerationMaxHoldTask.Result.X.ToString();
                                            AccelerationMaximumY = resultGetAccelerationMaxHoldTask.Result.Y.ToString();
                                            AccelerationMaximumZ = resultGetAccelerationMaxHoldTask.Result.Z.ToString();
                                            GetSetAccelerationStatus = "GetAccelerationMaxHold ... successful";

                                            // Information
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Info));
                                        }
                                        else
                                        {
                                            // A ResponseTimeout flag is reported as an error yet
                                            // leaves error false, so the next steps still run and
                                            // the run can still end as Done.
                                            if (resultGetAccelerationMaxHoldTask.Result.KSRResultFlag != tKSRResultFlag.ResponseTimeout)
                                            {
                                                error = true;
                                            }
                                            GetSetAccelerationStatus = $"GetAccelerationMaxHold ... error ({resultGetAccelerationMaxHoldTask.Result.KSRResultFlag})";

                                            // Error
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                    else
                                    {
                                        // A transport error or a call timeout always fails the
                                        // run.
                                        error = true;
                                        // The error code takes priority over the timeout in the
                                        // text; a timeout with no error code gives
                                        // "GetAccelerationMaxHold ... timeout".
                                        if (resultGetAccelerationMaxHoldTask.KSRErrorCode != tKSRErrorCode.KSREC_NoError)
                                        {
                                            GetSetAccelerationStatus = $"GetAccelerationMaxHold ... error ({resultGetAccelerationMaxHoldTask.KSRErrorCode})";
                                        }
                                        else
                                        {
                                            GetSetAccelerationStatus = "GetAccelerationMaxHold ... timeout";
                                        }

                                        // Error
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Error));
                                    }
                                }

                                // Step two runs only when the last-values option is set and step
                                // one, if it ran, did not fail.
                                if (!error && _accelerationGetLastValues)
                                {
                                    RTLSFunctions.ResultClass<RTLSFunctions.StructACCStartAutoTest> resultACCStartAutoTestTask = await RTLSFunctions.ACCStartAutoTestTask(relay);
                                    if ((resultACCStartAutoTestTask.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && !resultACCStartAutoTestTask.Timeout)
                                    {
                                        if (resultACCStartAutoTestTask.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            // The last values are the X, Y and Z returned by the
                                            // auto test.
                                            AccelerationLastX = resultACCStartAutoTestTask.Result.X.ToString();
                                            AccelerationLastY = resultACCStartAutoTestTask.Result.Y.ToString();
                                            AccelerationLastZ = resultACCStartAutoTestTask.Result.Z.ToString();
                                            GetSetAccelerationStatus = "ACCStartAutoTest ... successful";

                                            // Information
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Info));
                                        }
                                        else
                                        {
                                            // As in step one, ResponseTimeout is reported but does
                                            // not stop the following steps.
                                            if (resultACCStartAutoTestTask.Result.KSRResultFlag != tKSRResultFlag.ResponseTimeout)
                                            {
                                                error = true;
                                            }
                                            GetSetAccelerationStatus = $"ACCStartAutoTest ... error ({resultACCStartAutoTestTask.Result.KSRResultFlag})";

                                            // Error
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                    else
                                    {
                                        // A transport error or call timeout fails the run and
                                        // skips the reset step.
                                        error = true;
                                        if (resultACCStartAutoTestTask.KSRErrorCode != tKSRErrorCode.KSREC_NoError)
                                        {
                                            GetSetAccelerationStatus = $"ACCStartAutoTest ... error ({resultACCStartAutoTestTask.KSRErrorCode})";
                                        }
                                        else
                                        {
                                            GetSetAccelerationStatus = "ACCStartAutoTest ... timeout";
                                        }

                                        // Error
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Error));
                                    }
                                }

                                // Step three runs last, after the maximum values were read in step
                                // one, and only when nothing before it failed.
                                if (!error && _accelerationResetMaxValues)
                                {
                                    RTLSFunctions.ResultClass<RTLSFunctions.StructResetAccelerationMaxHold> resultResetAccelerationMaxHoldTask = await RTLSFunctions.ResetAccelerationMaxHoldTask(relay);
                                    if ((resultResetAccelerationMaxHoldTask.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && !resultResetAccelerationMaxHoldTask.Timeout)
                                    {
                                        if (resultResetAccelerationMaxHoldTask.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                        {
                                            GetSetAccelerationStatus = "ResetAccelerationMaxHold ... successful";

                                            // Information
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Info));
                                        }
                                        else
                                        {
                                            // Here too, ResponseTimeout is reported but does not
                                            // prevent Done.
                                            if (resultResetAccelerationMaxHoldTask.Result.KSRResultFlag != tKSRResultFlag.ResponseTimeout)
                                            {
                                                error = true;
                                            }
                                            GetSetAccelerationStatus = $"ResetAccelerationMaxHold ... error ({resultResetAccelerationMaxHoldTask.Result.KSRResultFlag})";

                                            // Error
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Error));
                                        }
                                    }
                                    else
                                    {
                                        // A transport error or call timeout fails the run.
                                        error = true;
                                        if (resultResetAccelerationMaxHoldTask.KSRErrorCode != tKSRErrorCode.KSREC_NoError)
                                        {
                                            GetSetAccelerationStatus = $"ResetAccelerationMaxHold ... error ({resultResetAccelerationMaxHoldTask.KSRErrorCode})";
                                        }
                                        else
                                        {
                                            GetSetAccelerationStatus = "ResetAccelerationMaxHold ... timeout";
                                        }

                                        // Error
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Error));
                                    }
                                }

                                // Disable
                                await RTLSFunctions.OpenTransponderDataChannelTask(0, DisableMAC, relay);

                                // Only a run without error ends the job; after an error the
                                // channel to this transponder is already closed, but the loop
                                // keeps waiting for another answer until canceled.
                                if (!error)
                                {
                                    // Stop
                                    GetSetAccelerationIsCanceled = true;

                                    // Followed by Stopped once the loop sees the cancel flag.
                                    GetSetAccelerationStatus = "Done";

                                    // Information
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Info));
                                }
                            }

                            // Runs after every dequeued answer, including one with an error flag,
                            // to restore the role read at the start.
                            if (rangingRole != null)
                            {
                                // Set ranging role
                                await RTLSFunctions.SetRangingRoleDW1000ATask((tRangingRole)rangingRole!);
                            }
                        }
                        else
                        {
                            // Polling interval while no answer is queued.
                            await Task.Delay(100);
                        }
                    }

                    // Stop
                    await RTLSFunctions.OpenTransponderDataChannelTask(0, DisableMAC);

                    // Reached whenever the cancel flag ends the loop, whether it was set above, by
                    // KillAndWaitTask or by the Disconnected message.
                    GetSetAccelerationStatus = "Stopped";

                    // Information
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetAccelerationStatus, StatusClass.EnumType.Info));
                }
                else
                {
                    // No loop ran, so there is no channel to close and the ranging role read above
                    // is not written back.
                    StartGetSetAccelerationGlowState = GlowBehavior.GlowState.Stop;

                    // Error
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({resultOpenTransponderDataChannelTask.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                }
            }
            else
            {
                // Opening failed before any device answer, so no loop runs.
                StartGetSetAccelerationGlowState = GlowBehavior.GlowState.Stop;

                // The error code is reported ahead of the timeout.
                if (resultOpenTransponderDataChannelTask.KSRErrorCode != tKSRErrorCode.KSREC_NoError)
                {
                    // Error
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({resultOpenTransponderDataChannelTask.KSRErrorCode})", StatusClass.EnumType.Error));
                }
                else
                {
                    // Error
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
                }
            }
        }

        /// <summary>
        /// Reads or writes the LED output function, colour index and pattern index of every
        /// transponder that answers on the data channel, depending on _getSetLEDOutputFunction, as
        /// the voltage levels are. A read ends the run after the first transponder read without
        /// error; a write ends it after one transponder for a single MAC, on an error, or on Stop.
        /// </summary>
        private async Task StartGetSetLEDOutputFunctionTask()
        {
            // Stays null when the ranging role cannot be read; the role is then not written back.
            tRangingRole? rangingRole = null;
            RTLSFunctions.ResultClass<RTLSFunctions.StructGetRangingRole> resultGetRangingRole = await RTLSFunctions.GetRangingRoleDW1000ATask();
            // The role is kept only when all three hold: no transport error, no call timeout, and
            // a NoError result flag.
            if ((resultGetRangingRole.KSRErrorCode == tKSRErrorCode.KSREC_NoError) && !resultGetRangingRole.Timeout && (resultGetRangingRole.Result.KSRResultFlag == tKSRResultFlag.NoError))
            {
                rangingRole = resultGetRangingRole.Result.RangingRole;
            }

            // Clear result queue
            while (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync _)) { };

            // Each failure level below sets glow Stop and reports its own text, and no loop runs.
            RTLSFunctions.ResultClass<RTLSFunctions.StructOpenTransponderDataChannelSync> resultOpenTransponderDataChannel = await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, _transponderMAC);
            if (resultOpenTransponderDataChannel.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // A call timeout is reported apart from a transport error code.
                if (!resultOpenTransponderDataChannel.Timeout)
                {
                    if (resultOpenTransponderDataChannel.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        GetSetLEDOutputFunctionStatus = "Started";
                        StartGetSetLEDOutputFunctionGlowState = GlowBehavior.GlowState.Active;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));
                        // Same polling as the acceleration job: one answer per pass, 100 ms wait
                        // when the queue is empty.
                        while (!_getSetLEDOutputFunctionIsCanceled)
                        {
                            if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync resultOpenTransponderDataChannelASync))
                            {
                                // The request named in the status texts, by the Write flag.
                                string request = _getSetLEDOutputFunction ? "SetLEDOutputFunction" : "GetLEDOutputFunction";
                                // Names the answering transponder and its relay, prefixed by the
                                // read or write request.
                                GetSetLEDOutputFunctionStatus = request + " ... for " + resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress.ToString(" ") + " via " + resultOpenTransponderDataChannelASync.Transponder.stRelayAddress.ToString(" ");
                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetLEDOutputFunctionStatus, StatusClass.EnumType.Info));
                                // An answer with an error flag sends no request and does not end
                                // the run, whether reading or writing.
                                if (resultOpenTransponderDataChannelASync.KSRResultFlag == tKSRResultFlag.NoError)
                                {
                                    // The request goes to the answering transponder through its relay.
                                    tRelay relay = new tRelay(null, resultOpenTransponderDataChannelASync.Transponder.stRelayAddress, resultOpenTransponderDataChannelASync.Transponder.stDestinationAddress);

                                    // Filled by either branch, so the error test, status text and
                                    // ending logic below are shared by read and write.
                                    tKSRErrorCode ksrErrorCode;
                                    bool timeout;
                                    tKSRResultFlag ksrResultFlag;
                                    // False selects the read branch; true selects the write
                                    // branch.
                                    if (!_getSetLEDOutputFunction)
                                    {
                                        // Reads through the relay of this answer.
                                        RTLSFunctions.ResultClass<RTLSFunctions.StructGetLEDOutputFunction> resultGetLEDOutputFunction = await RTLSFunctions.GetLEDOutputFunctionTask(relay);
                                        (ksrErrorCode, timeout, ksrResultFlag) = (resultGetLEDOutputFunction.KSRErrorCode, resultGetLEDOutputFunction.Timeout, resultGetLEDOutputFunction.Result.KSRResultFlag);
                                        // The shown properties change only on full success; a
                                        // failed read leaves the previous values.
                                        if ((ksrErrorCode == tKSRErrorCode.KSREC_NoError) && !timeout && (ksrResultFlag == tKSRResultFlag.NoError))
                                        {
                                            // A function missing from LEDOutputFunctions gives null, which disables Start.
                                            LEDOutputFunction = LEDOutputFunctionClass.LEDOutputFunctions.FirstOrDefault(c => c.Value == (LEDOutputFunctionClass.EnumLEDOutputFunctions)resultGetLEDOutputFunction.Result.LEDOutputFunction);
                                            // Colour and pattern index are copied as received.
                                            LEDOutputFunctionColorIndex = resultGetLEDOutputFunction.Result.LEDOutputFunctionColorIndex;
                                            LEDOutputFunctionPatternIndex = resultGetLEDOutputFunction.Result.LEDOutputFunctionPatternIndex;
                                        }
                                    }
                                    else
                                    {
                                        // Sends the selection, colour index and pattern index as
                                        // they stand when this answer is handled, so a change made
                                        // in the UI during a run affects later transponders.
                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetLEDOutputFunction> resultSetLEDOutputFunction = await RTLSFunctions.SetLEDOutputFunctionTask((tLEDOutputFunction)_ledOutputFunction.Value, _ledOutputFunctionColorIndex, _ledOutputFunctionPatternIndex, relay);
                                        (ksrErrorCode, timeout, ksrResultFlag) = (resultSetLEDOutputFunction.KSRErrorCode, resultSetLEDOutputFunction.Timeout, resultSetLEDOutputFunction.Result.KSRResultFlag);
                                    }

                                    // Any one of the three failures makes this an error.
                                    bool error = (ksrErrorCode != tKSRErrorCode.KSREC_NoError) || timeout || (ksrResultFlag != tKSRResultFlag.NoError);
                                    // Reports the first failure in the order error code, timeout,
                                    // result flag; for example, a write with no error code, no
                                    // timeout and flag NoError gives "SetLEDOutputFunction ...
                                    // successful".
                                    GetSetLEDOutputFunctionStatus = request + (ksrErrorCode != tKSRErrorCode.KSREC_NoError ? $" ... error ({ksrErrorCode})" : timeout ? " ... timeout" : ksrResultFlag != tKSRResultFlag.NoError ? $" ... error ({ksrResultFlag})" : " ... successful");
                                    // The status level follows the same error test.
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetLEDOutputFunctionStatus, error ? StatusClass.EnumType.Error : StatusClass.EnumType.Info));

                                    // Closes the data channel to this transponder through its relay.
                                    await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, relay);

                                    // A write error ends the run, so later transponders do not get the values.
                                    if (_getSetLEDOutputFunction && error) { GetSetLEDOutputFunctionIsCanceled = true; }
                                    // In write mode this also holds when the cancel flag was
                                    // raised elsewhere while this transponder was handled, so a
                                    // write ended by cancel reports Canceled as a warning instead
                                    // of Done.
                                    if (_getSetLEDOutputFunction && _getSetLEDOutputFunctionIsCanceled)
                                    {
                                        // A read never takes this branch, even when canceled.
                                        GetSetLEDOutputFunctionStatus = "Canceled";
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetLEDOutputFunctionStatus, StatusClass.EnumType.Warning));
                                    }
                                    else if (!error && (!_getSetLEDOutputFunction || !_transponderMAC.rgubMAC64.SequenceEqual(BroadcastMAC.rgubMAC64)))
                                    {
                                        // Reached after a successful read, or a successful write
                                        // to a MAC that differs byte by byte from BroadcastMAC. A
                                        // successful write to BroadcastMAC keeps the loop running,
                                        // so each further transponder that answers gets the same
                                        // values. A failed read takes neither branch and waits for
                                        // the next answer.
                                        GetSetLEDOutputFunctionIsCanceled = true;
                                        GetSetLEDOutputFunctionStatus = "Done";
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetLEDOutputFunctionStatus, StatusClass.EnumType.Info));
                                    }
                                }
                                // Puts back the ranging role read at the start after each handled answer.
                                if (rangingRole != null) await RTLSFunctions.SetRangingRoleDW1000ATask((tRangingRole)rangingRole);
                            }
                            else await Task.Delay(100);
                        }

                        // Closes the data channel for all transponders once the loop has ended.
                        await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC);

                        // Set after the loop in every mode, so it follows Done or Canceled.
                        GetSetLEDOutputFunctionStatus = "Stopped";
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(GetSetLEDOutputFunctionStatus, StatusClass.EnumType.Info));
                    }
                    else
                    {
                        // The device refused the channel, so no loop runs and the role is not
                        // written back.
                        StartGetSetLEDOutputFunctionGlowState = GlowBehavior.GlowState.Stop;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({resultOpenTransponderDataChannel.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    // A call timeout while opening the channel; no loop runs.
                    StartGetSetLEDOutputFunctionGlowState = GlowBehavior.GlowState.Stop;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                // A transport error while opening the channel; no loop runs.
                StartGetSetLEDOutputFunctionGlowState = GlowBehavior.GlowState.Stop;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({resultOpenTransponderDataChannel.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        #endregion

        /// <summary>
        /// Awaits KillAndWaitTask, so the returned task completes only after every running job of
        /// this view model has ended and its status has been cleared.
        /// </summary>
        public async Task OnDeactivateTask()
        {
            await KillAndWaitTask();
        }

        /// <summary>
        /// Stops the jobs one after another: for each running job it raises the cancel flag, then
        /// polls every 100 ms until the running flag drops. Jobs that are not running are left
        /// alone. There is no time limit, so the method returns only once every running flag it
        /// waited on has been cleared.
        /// </summary>
        private async Task KillAndWaitTask()
        {
            if (_saveConfigurationToFileIsRunning)
            {
                SaveConfigurationToFileIsCanceled = true;
                while (_saveConfigurationToFileIsRunning)
                {
                    await Task.Delay(100);
                }
            }

            if (_loadConfigurationFromFileIsRunning)
            {
                LoadConfigurationFromFileIsCanceled = true;
                while (_loadConfigurationFromFileIsRunning)
                {
                    await Task.Delay(100);
                }
            }
            if (_firmwareUpdateIsRunning)
            {
                FirmwareUpdateIsCanceled = true;
                while (_firmwareUpdateIsRunning)
                {
                    await Task.Delay(100);
                }
            }
            // The LED job's loop leaves on the flag, closes the data channel for all transponders
            // and writes Stopped before this wait can end.
            if (_getSetLEDOutputFunctionIsRunning)
            {
                GetSetLEDOutputFunctionIsCanceled = true;
                while (_getSetLEDOutputFunctionIsRunning)
                {
                    await Task.Delay(100);
                }
            }

            if (_getSetConfigurationIsRunning)
            {
                GetSetConfigurationIsCanceled = true;
                while (_getSetConfigurationIsRunning)
                {
                    await Task.Delay(100);
                }
            }

            if (_getSetStatusIsRunning)
            {
                GetSetStatusIsCanceled = true;
                while (_getSetStatusIsRunning)
                {
                    await Task.Delay(100);
                }
            }

            if (_getSetVoltageLevelIsRunning)
            {
                GetSetVoltageLevelIsCanceled = true;
                while (_getSetVoltageLevelIsRunning)
                {
                    await Task.Delay(100);
                }
            }

            // The acceleration job is waited for in the same way, after all others.
            if (_getSetAccelerationIsRunning)
            {
                GetSetAccelerationIsCanceled = true;
                while (_getSetAccelerationIsRunning)
                {
                    await Task.Delay(100);
                }
            }

            // Cleared only after all waits, so the Stopped texts written by ending loops are
            // removed too.
            SaveConfigurationToFileStatus = null;
            LoadConfigurationFromFileStatus = null;
            FirmwareUpdateStatus = null;
            GetSetLEDOutputFunctionStatus = null;
            GetSetConfigurationStatus = null;
            GetSetStatusStatus = null;
            GetSetVoltageLevelStatus = null;
            GetSetAccelerationStatus = null;
        }

        /// <summary>
        /// A null message matches no case and changes nothing. Nothing is awaited, so a completed
        /// task is returned.
        /// </summary>
        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            switch (message?.MessageType)
            {
                case MessageClass.EnumMessageType.Connected:
                    // Only the connection state changes; no job is started.
                    IsConnected = true;
                    break;

                case MessageClass.EnumMessageType.Disconnected:
                    // Unlike KillAndWaitTask, this only raises the flags and does not wait, so a
                    // job's loop can still write Stopped after its status has been cleared here.
                    IsConnected = false;

                    // Stop
                    SaveConfigurationToFileIsCanceled = true;
                    SaveConfigurationToFileStatus = null;
                    LoadConfigurationFromFileIsCanceled = true;
                    LoadConfigurationFromFileStatus = null;
                    FirmwareUpdateIsCanceled = true;
                    FirmwareUpdateStatus = null;
                    // The LED loop notices this on its next pass, after any request in progress
                    // has returned.
                    GetSetLEDOutputFunctionIsCanceled = true;
                    GetSetLEDOutputFunctionStatus = null;
                    GetSetConfigurationIsCanceled = true;
                    GetSetConfigurationStatus = null;
                    GetSetStatusIsCanceled = true;
                    GetSetStatusStatus = null;
                    GetSetVoltageLevelIsCanceled = true;
                    GetSetVoltageLevelStatus = null;
                    // The acceleration loop likewise stops on its next check and then closes the
                    // data channel for all transponders.
                    GetSetAccelerationIsCanceled = true;
                    GetSetAccelerationStatus = null;
                    break;
            }
            return Task.CompletedTask;
        }
    }
}

/*
 * Runs a transponder configuration session in this partial view model. It saves the current
 * ranging role and discards any queued channel results. It then opens a direct data channel to
 * _transponderMAC and polls a shared queue of asynchronous channel results until a cancel flag is
 * set. For each dequeued result it either reads the transponder's configuration into bound
 * properties or writes those properties to it, as chosen by _getSetConfiguration, then closes that
 * relayed channel and restores the saved role. Every step reports progress through
 * GetSetConfigurationStatus and status messages published on the UI thread; the status start and
 * stop methods only toggle running and cancel flags around StartGetSetStatusTask.
 */
using Caliburn.Micro;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using RTLSStart.Classes;
using RTLSStart.Globals;
using System.Threading;
using RTLSLib;

namespace RTLSStart.ViewModels
{
    partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, Interfaces.IDeactivateViewModel
    {
        #region Properties

        #region GetSet Configuration

        /// <summary>
        /// The loop below exits only when _getSetConfigurationIsCanceled becomes true. This method
        /// sets it after a successful read, and after a successful or failed write to a
        /// non-broadcast target. In every other case, including failed reads and any write to the
        /// broadcast MAC, it keeps waiting until the flag is set from elsewhere. If opening the
        /// channel fails, it sets the error glow state and returns without entering the loop.
        /// </summary>
        private async Task StartGetSetConfigurationTask()
        {
            // This stays null unless the query passes all three checks (error code, timeout,
            // result flag). In that case the ranging role is never restored after an item.
            tRangingRole? keepRangingRole = null;
            RTLSFunctions.ResultClass<RTLSFunctions.StructGetRangingRole> resultGetRangingRoleDW1000A = await RTLSFunctions.GetRangingRoleDW1000ATask(null); 
            if (resultGetRangingRoleDW1000A.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !resultGetRangingRoleDW1000A.Timeout && resultGetRangingRoleDW1000A.Result.KSRResultFlag == tKSRResultFlag.NoError)
            {
                keepRangingRole = resultGetRangingRoleDW1000A.Result.RangingRole;
            }

            // Emptying the queue before the open means the loop handles only results queued after
            // this call. Each TryDequeue result is ignored because IsEmpty ends the loop.
            while (!RTLSFunctions.ResultsOpenTransponderDataChannelASync.IsEmpty)
            {
                RTLSFunctions.StructOpenTransponderDataChannelASync structOpenTransponderDataChannelASync;
                RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out structOpenTransponderDataChannelASync);
            }
            // A null relay addresses the channel directly. Results for individual transponders
            // arrive later through ResultsOpenTransponderDataChannelASync, not in this return
            // value.
            RTLSFunctions.ResultClass<RTLSFunctions.StructOpenTransponderDataChannelSync> resultOpenTransponderDataChannelDW1000A = await RTLSFunctions.OpenTransponderDataChannelTask(0, _transponderMAC, null);
            // Three nested checks, each with its own error message further down: the library error
            // code, then the timeout flag, then the device result flag. Only when all three pass
            // does the session start.
            if (resultOpenTransponderDataChannelDW1000A.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!resultOpenTransponderDataChannelDW1000A.Timeout)
                {
                    if (resultOpenTransponderDataChannelDW1000A.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        GetSetConfigurationStatus = "Started";
                        StartGetSetConfigurationGlowState = Effects.GlowBehavior.GlowState.Active;
                        await _eventAggregator.PublishOnUIThreadAsync(new RTLSStart.Classes.StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));
                        // Cancellation is checked only between items, so an item that is being
                        // processed always runs to its end, including closing its channel. When
                        // the queue is empty the loop sleeps 100 ms before polling again.
                        while (!_getSetConfigurationIsCanceled)
                        {
                            RTLSFunctions.StructOpenTransponderDataChannelASync item;
                            if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out item))
                            {
                                // false selects reading the configuration from the transponder;
                                // true selects writing the current property values to it.
                                if (!_getSetConfiguration)
                                {
                                    GetSetConfigurationStatus = "GetConfiguration ... for " + item.Transponder.stDestinationAddress.ToString(" ") + " via " + item.Transponder.stRelayAddress.ToString(" ");
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                                    // An item whose own result flag is an error is reported but
                                    // not processed: no relay is built and no channel is closed.
                                    // The saved ranging role is still restored below.
                                    if (item.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // The relay combines the item's relay address and
                                        // destination address, so the request reaches the
                                        // transponder that reported in, which may differ from
                                        // _transponderMAC when that is the broadcast address.
                                        tRelay relay = new tRelay(null, item.Transponder.stRelayAddress, item.Transponder.stDestinationAddress);
                                        RTLSFunctions.ResultClass<RTLSFunctions.StructGetTransponderConfiguration> resultGetTransponderConfiguration = await RTLSFunctions.GetTransponderConfigurationTask(relay); 
                                        if (resultGetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (!resultGetTransponderConfiguration.Timeout)
                                            {
                                                if (resultGetTransponderConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    TransponderMACAsString = item.Transponder.stDestinationAddress.ToString();
                                                    // RangingTrigger is a bit field: bit 0 is Timer and
                                                    // bit 1 is Accelerometer. For example, 0x03 sets
                                                    // both to true and 0x02 sets only Accelerometer.
                                                    Timer = (resultGetTransponderConfiguration.Result.RangingTrigger & 0x01) > 0;
                                                    Accelerometer = (resultGetTransponderConfiguration.Result.RangingTrigger & 0x02) > 0;
                                                    // The low seven bits hold the sensitivity and bit 7
                                                    // holds the factor flag. For example, 0x85 gives
                                                    // Sensitivity 5 with SensitivityFactor16 true, and
                                                    // 0x05 gives 5 with the flag false.
                                                    Sensitivity = (byte)(resultGetTransponderConfiguration.Result.Sensitivity & 0x7F);
                                                    SensitivityFactor16 = (resultGetTransponderConfiguration.Result.Sensitivity & 0x80) > 0;
                                                    ZoneNumber = resultGetTransponderConfiguration.Result.ZoneNumber;
                                                    AccelerationMinimumMovementEvents = resultGetTransponderConfiguration.Result.AccelerationMinimumMovementEvents;
                                                    AccelerationMinimumNoMovementDuration = resultGetTransponderConfiguration.Result.AccelerationMinimumNoMovementDuration;
                                                    TimerValue = resultGetTransponderConfiguration.Result.TimerValue;
                                                    HeartbeatEnabled = resultGetTransponderConfiguration.Result.HeartbeatEnabled;
                                                    GetSetConfigurationStatus = "GetConfiguration ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                                                    // A successful read ends the session after this
                                                    // item. A failed read leaves the flag unchanged, so
                                                    // the loop waits for another transponder to report
                                                    // in.
                                                    GetSetConfigurationIsCanceled = true;
                                                    GetSetConfigurationStatus = "Done";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    GetSetConfigurationStatus = string.Format("GetConfiguration ... error ({0})", resultGetTransponderConfiguration.Result.KSRResultFlag);
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                GetSetConfigurationStatus = "GetConfiguration ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            GetSetConfigurationStatus = string.Format("GetConfiguration ... error ({0})", resultGetTransponderConfiguration.KSRErrorCode);
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Error));
                                        }
                                        // The relayed channel is closed by opening it to
                                        // DisableMAC through the same relay, whether or not the
                                        // read succeeded. The result of this call is not checked.
                                        await RTLSFunctions.OpenTransponderDataChannelTask(0, DisableMAC, relay); 
                                    }
                                }
                                else
                                {
                                    GetSetConfigurationStatus = "SetConfiguration ... for " + item.Transponder.stDestinationAddress.ToString(" ") + " via " + item.Transponder.stRelayAddress.ToString(" ");
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                                    if (item.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // This encodes the same way the read path decodes. With
                                        // Timer and Accelerometer both on, rangingTrigger becomes
                                        // 0x03.
                                        Byte rangingTrigger = 0x00;
                                        if (_timer)
                                        {
                                            rangingTrigger |= 0x01;
                                        }
                                        if (_accelerometer)
                                        {
                                            rangingTrigger |= 0x02;
                                        }
                                        // Bit 7 is ORed in only when the flag is set. For example,
                                        // sensitivity 5 with the factor becomes 0x85, the inverse
                                        // of the decoding in the read path.
                                        Byte sensitivity = _sensitivity;
                                        if (_sensitivityFactor16)
                                        {
                                            sensitivity |= 0x80;
                                        }
                                        tRelay relay = new tRelay(null, item.Transponder.stRelayAddress, item.Transponder.stDestinationAddress);
                                        // The zone, acceleration, timer and heartbeat values are
                                        // taken straight from the backing fields, so they are
                                        // whatever the user last set or the last read loaded.
                                        RTLSFunctions.ResultClass<RTLSFunctions.StructSetTransponderConfiguration> resultSetTransponderConfiguration = await RTLSFunctions.SetTransponderConfigurationTask(_zoneNumber, rangingTrigger, sensitivity, _accelerationMinimumMovementEvents, _accelerationMinimumNoMovementDuration, _timerValue, _heartbeatEnabled, relay);
                                        if (resultSetTransponderConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (!resultSetTransponderConfiguration.Timeout)
                                            {
                                                if (resultSetTransponderConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    GetSetConfigurationStatus = "SetConfiguration ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    GetSetConfigurationStatus = string.Format("SetConfiguration ... error ({0})", resultSetTransponderConfiguration.Result.KSRResultFlag);
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                GetSetConfigurationStatus = "SetConfiguration ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            GetSetConfigurationStatus = string.Format("SetConfiguration ... error ({0})", resultSetTransponderConfiguration.KSRErrorCode);
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Error));
                                        }
                                        // This closes the relayed channel the same way as the read
                                        // path, whatever the outcome of the write.
                                        await RTLSFunctions.OpenTransponderDataChannelTask(0, DisableMAC, relay); 
                                        // Checking the flag here lets a cancel that arrived during
                                        // the write be reported as "Canceled". The read path has
                                        // no such message.
                                        if (_getSetConfigurationIsCanceled)
                                        {
                                            GetSetConfigurationStatus = "Canceled";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Warning));
                                        }
                                        else if (!(_transponderMAC.rgubMAC64.SequenceEqual(BroadcastMAC.rgubMAC64)))
                                        {
                                            GetSetConfigurationIsCanceled = true;
                                            GetSetConfigurationStatus = "Done";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                                        }
                                    }
                                }
                                // The saved role is restored after every dequeued item in both
                                // modes, whatever the outcome, because the relayed exchange may
                                // change it.
                                if (keepRangingRole.HasValue)
                                {
                                    await RTLSFunctions.SetRangingRoleDW1000ATask(keepRangingRole.Value, null); 
                                }
                            }
                            else
                            {
                                await Task.Delay(100);
                            }
                        }
                        // After the loop, the direct channel opened at the start is closed by
                        // opening it to DisableMAC without a relay. A session that finished with
                        // "Done" therefore always reports "Stopped" afterwards.
                        await RTLSFunctions.OpenTransponderDataChannelTask(0, DisableMAC, null);
                        GetSetConfigurationStatus = "Stopped";
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetConfigurationStatus, StatusClass.EnumType.Info));
                    }
                    else
                    {
                        // A device-level error from the open call is shown with the result flag.
                        // The timeout and library error branches below use their own messages, and
                        // all three set the start button's glow to Error.
                        StartGetSetConfigurationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new RTLSStart.Classes.StatusClass(string.Format("OpenTransponderDataChannel ... error ({0})", resultOpenTransponderDataChannelDW1000A.Result.KSRResultFlag), StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    StartGetSetConfigurationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new RTLSStart.Classes.StatusClass("OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                StartGetSetConfigurationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new RTLSStart.Classes.StatusClass(string.Format("OpenTransponderDataChannel ... error ({0})", resultOpenTransponderDataChannelDW1000A.KSRErrorCode), StatusClass.EnumType.Error));
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Because this method is async void, the caller cannot await it. The flags are set before
        /// the task starts and cleared only after it completes. Clearing the cancel flag first
        /// stops a cancel left over from the previous run from ending this run at once.
        /// </summary>
        public async void StartGetSetStatus()
        {
            AnyIsRunning = true;
            GetSetStatusIsCanceled = false;
            GetSetStatusIsRunning = true;
            await StartGetSetStatusTask();
            GetSetStatusIsRunning = false;
            AnyIsRunning = false;
        }

        /// <summary>
        /// Signal command that the process shall cancel.
        /// </summary>
        public void StopGetSetStatus()
        {
            // This only raises the flag and does not wait for the running task to finish.
            // StartGetSetStatus clears the running flags once that task returns.
            GetSetStatusIsCanceled = true;
            // The stop button glows while the cancel request is pending.
            StopGetSetStatusGlowState = Effects.GlowBehavior.GlowState.Active;
        }

        public async void GetStatus()
        {
        }

        public async void SetStatus()
        {
        }
    }
}

/*
 * Reads or writes the status of one transponder reached through a relay, driven by notifications
 * from a transponder data channel opened on the DW1000A radio, and adds start and stop handlers
 * for a voltage-level task. StartGetSetStatusTask first saves the current ranging role, empties
 * the notification queue and opens the data channel for _transponderMAC. It then polls
 * ResultsOpenTransponderDataChannelASync until its cancel flag is set. For each notification it
 * either reads info, hardware ID, voltage, both counters and temperature into view-model
 * properties, or writes the hardware ID and both counters back, depending on _getSetStatus. Each
 * step updates GetSetStatusStatus and publishes the outcome through the event aggregator, and the
 * channel is closed with DisableMAC after each notification and again when polling ends.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using RTLSLib;
using System.Windows;
using NLog;

using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;

using static RTLSStart.Globals.RTLSFunctions;


namespace RTLSStart.ViewModels
{
    partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
    {
        // ---------------------------------------------------------

        private async Task StartGetSetStatusTask()
        {
            // Stays null when the role cannot be read. In that case no role is written back after
            // a notification has been handled.
            tRangingRole? RangingRole = null;

            // The DW1000A ranging role is captured before the data channel is opened, so it can be
            // restored after each transponder has been served.
            RTLSFunctions.ResultClass<RTLSFunctions.StructGetRangingRole> GetRangingRoleResult = await RTLSFunctions.GetRangingRoleDW1000ATask();
            // All three checks must pass: the transport error code, the timeout flag and the
            // device result flag. Any other outcome leaves RangingRole null and reports nothing.
            if (GetRangingRoleResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError & !GetRangingRoleResult.Timeout & GetRangingRoleResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
            {
                // This saved value is handed back to SetRangingRoleDW1000ATask at the end of every
                // handled notification.
                RangingRole = GetRangingRoleResult.Result.RangingRole;
            }

            while (RTLSFunctions.ResultsOpenTransponderDataChannelASync.IsEmpty == false) RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out _);

            // Opens the data channel filtered on _transponderMAC. Its notifications arrive in
            // ResultsOpenTransponderDataChannelASync, which the loop below consumes. The queue was
            // emptied just above, so an entry left from an earlier run is not handled as a new
            // transponder.
            var OpenDataChannelResult = await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, _transponderMAC);
            // The same three levels are checked here as for every command below: transport error,
            // then timeout, then device result flag. Each failure lands in one of the three else
            // branches at the end, which set the glow to Error and never enter the polling loop.
            if (OpenDataChannelResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (OpenDataChannelResult.Timeout == false)
                {
                    if (OpenDataChannelResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // Reached only when the channel opened cleanly. The start glow turns
                        // Active before polling begins.
                        GetSetStatusStatus = $"Started";
                        StartGetSetStatusGlowState = Effects.GlowBehavior.GlowState.Active;
                        // The local status text says Started, while the event log gets the more
                        // specific channel success message.
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("OpenTransponderDataChannel ... successful", StatusClass.EnumType.Info));

                        // Starte asynchrones Process zum Empfang des DECARRX-Inhalts
                        while (_getSetStatusIsCanceled == false)
                        {
                            // TryDequeue never blocks. When the queue is empty, the else branch
                            // waits 100 ms, so an idle loop checks the cancel flag about ten times
                            // per second. Each dequeued entry describes a transponder that
                            // answered, together with the relay it answered through.
                            if (RTLSFunctions.ResultsOpenTransponderDataChannelASync.TryDequeue(out RTLSFunctions.StructOpenTransponderDataChannelASync OpenTDCHASync))
                            {
                                // _getSetStatus picks the direction for this notification. False
                                // reads the transponder's values into the view model, and true
                                // writes the view model's hardware ID and counters to it.
                                if (_getSetStatus == false)
                                {
                                    // The addresses come from the notification, not from
                                    // _transponderMAC, so the text names the transponder and relay
                                    // that actually answered.
                                    GetSetStatusStatus = $"GetStatus ... for {OpenTDCHASync.Transponder.stDestinationAddress.ToString(" ")} via {OpenTDCHASync.Transponder.stRelayAddress.ToString(" ")}";
                                    // The status is published before any command is sent, so the
                                    // log shows which transponder a following error belongs to.
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));

                                    // A notification with a failed result flag sends no commands.
                                    // The loop keeps polling, and the ranging role is still
                                    // restored below.
                                    if (OpenTDCHASync.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // Error gates the later reads. Once it is true, every
                                        // block guarded by Error == false is skipped, but the
                                        // channel is still closed for this relay.
                                        bool Error = false;
                                        // Every command in this pass is routed with the relay and
                                        // destination addresses taken from the notification. The
                                        // first constructor argument is passed as null.
                                        var Relay = new tRelay(null, OpenTDCHASync.Transponder.stRelayAddress, OpenTDCHASync.Transponder.stDestinationAddress);

                                        // DCMD_GET_INFO             (0xDF26)
                                        var GetInfoResult = await RTLSFunctions.GetInfoTask(Relay);
                                        // Each command result is checked in three levels. A
                                        // transport error code or a timeout always sets Error. A
                                        // device result flag other than NoError sets Error too,
                                        // except ERRR_UNKNOWN_DCMD, which is logged as an error
                                        // but lets the sequence continue.
                                        if (GetInfoResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (GetInfoResult.Timeout == false)
                                            {
                                                // Only here is the device payload used; on the other
                                                // paths the result fields are ignored.
                                                if (GetInfoResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    // The firmware version is built from the packed
                                                    // high/low/sub field and the build number, and
                                                    // VersionClass does the splitting.
                                                    FirmwareVersion = new VersionClass(GetInfoResult.Result.FirmwareVersionHighLowSub, GetInfoResult.Result.FirmwareVersionBuild);
                                                    GetSetStatusStatus = $"GetInfo ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    // Example: ERRR_UNKNOWN_DCMD gives Error = false, so
                                                    // the next command still runs; any other flag, such
                                                    // as a rejected parameter, gives Error = true.
                                                    Error = GetInfoResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                    GetSetStatusStatus = $"GetInfo ... error ({GetInfoResult.Result.KSRResultFlag})";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                // A timeout leaves no device answer to inspect, so
                                                // it always counts as a hard failure.
                                                Error = true;
                                                GetSetStatusStatus = $"GetInfo ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            // On a transport failure the device result flag is not
                                            // evaluated, and the message shows the KSRErrorCode
                                            // instead.
                                            Error = true;
                                            GetSetStatusStatus = $"GetInfo ... error ({GetInfoResult.KSRErrorCode})";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                        }

                                        // DCMD_GET_HARDWARE_ID      'H'
                                        var GetHardwareIDResult = await RTLSFunctions.GetHardwareIDTask(Relay);
                                        // GetHardwareID is not wrapped in an Error check, so it is
                                        // sent even after GetInfo failed. The four reads after it
                                        // are wrapped. Example: if GetInfo times out and Error is
                                        // still true after this step, voltage, both counters and
                                        // temperature are all skipped.
                                        if (GetHardwareIDResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (GetHardwareIDResult.Timeout == false)
                                            {
                                                if (GetHardwareIDResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    HardwareID = GetHardwareIDResult.Result.HardwareID;
                                                    GetSetStatusStatus = $"GetHardwareID ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    // Same rule as for GetInfo: only ERRR_UNKNOWN_DCMD
                                                    // leaves Error false.
                                                    Error = GetHardwareIDResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                    GetSetStatusStatus = $"GetHardwareID ... error ({GetHardwareIDResult.Result.KSRResultFlag})";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                // A timeout on this step blocks every read that
                                                // follows.
                                                Error = true;
                                                GetSetStatusStatus = $"GetHardwareID ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            // A transport failure here is reported with the link
                                            // error code, the same as for GetInfo.
                                            Error = true;
                                            GetSetStatusStatus = $"GetHardwareID ... error ({GetHardwareIDResult.KSRErrorCode})";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                        }

                                        // DCMD_GET_VOLTAGE          (0xDF28)
                                        if (Error == false)
                                        {
                                            // Runs only when neither of the two unconditional
                                            // reads ended in a hard failure.
                                            var GetVoltageResult = await RTLSFunctions.GetVoltageTask(Relay);
                                            if (GetVoltageResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (GetVoltageResult.Timeout == false)
                                                {
                                                    if (GetVoltageResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        // The device value is cast to uint without any
                                                        // scaling before it is stored in Voltage.
                                                        Voltage = (uint)GetVoltageResult.Result.Voltage;
                                                        GetSetStatusStatus = $"GetVoltage ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // A rejection other than ERRR_UNKNOWN_DCMD stops the
                                                        // counter and temperature reads that follow.
                                                        Error = GetVoltageResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                        GetSetStatusStatus = $"GetVoltage ... error ({GetVoltageResult.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    // A timeout here also skips the counter and
                                                    // temperature reads.
                                                    Error = true;
                                                    GetSetStatusStatus = $"GetVoltage ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                // A link failure here likewise ends the read
                                                // sequence for this notification.
                                                Error = true;
                                                GetSetStatusStatus = $"GetVoltage ... error ({GetVoltageResult.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // DCMD_GET_LOCALISATION_COUNTER  0xDF2B
                                        if (Error == false)
                                        {
                                            // Same three-level check as the other reads. The
                                            // counter is stored unchanged in LocalisationCounter.
                                            var GetLocalisationCounterResult = await RTLSFunctions.GetLocalisationCounterTask(Relay);
                                            if (GetLocalisationCounterResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (GetLocalisationCounterResult.Timeout == false)
                                                {
                                                    if (GetLocalisationCounterResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        LocalisationCounter = GetLocalisationCounterResult.Result.LocalisationCounter;
                                                        GetSetStatusStatus = $"GetLocalisationCounter ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // ERRR_UNKNOWN_DCMD still lets the ranging counter
                                                        // and temperature reads run.
                                                        Error = GetLocalisationCounterResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                        GetSetStatusStatus = $"GetLocalisationCounter ... error ({GetLocalisationCounterResult.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    // A timeout here skips the ranging counter and
                                                    // temperature reads.
                                                    Error = true;
                                                    GetSetStatusStatus = $"GetLocalisationCounter ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                Error = true;
                                                GetSetStatusStatus = $"GetLocalisationCounter ... error ({GetLocalisationCounterResult.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // 0xDF2D DCMD_GET_RANGING_COUNTER
                                        if (Error == false)
                                        {
                                            // Runs only while no earlier step has hard-failed. The
                                            // value is stored unchanged in RangingCounter.
                                            var GetRangingCounterResult = await RTLSFunctions.GetRangingCounterTask(Relay);
                                            if (GetRangingCounterResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (GetRangingCounterResult.Timeout == false)
                                                {
                                                    if (GetRangingCounterResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        RangingCounter = GetRangingCounterResult.Result.RangingCounter;
                                                        GetSetStatusStatus = $"GetRangingCounter ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // The flag assigned here decides whether the
                                                        // temperature read is attempted.
                                                        Error = GetRangingCounterResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                        GetSetStatusStatus = $"GetRangingCounter ... error ({GetRangingCounterResult.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    Error = true;
                                                    GetSetStatusStatus = $"GetRangingCounter ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                Error = true;
                                                GetSetStatusStatus = $"GetRangingCounter ... error ({GetRangingCounterResult.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // 0xDF31 DCMD_GET_TEMPERATURE
                                        if (Error == false)
                                        {
                                            // This call reads the temperature of the UWB module.
                                            var GetTemperatureResult = await RTLSFunctions.GetTemperatureTask(tTemperatureSensor.TEMPERATURE_DW1000_A, Relay);
                                            if (GetTemperatureResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (GetTemperatureResult.Timeout == false)
                                                {
                                                    if (GetTemperatureResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        // The device reports an integer in tenths. Casting
                                                        // to double before dividing keeps the fraction: a
                                                        // raw 235 becomes 23.5, whereas integer division
                                                        // would give 23.
                                                        Temperature = (double)GetTemperatureResult.Result.Temperature / 10;
                                                        GetSetStatusStatus = $"GetTemperature ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // This is the last read, so the Error value set here
                                                        // only decides whether the run finishes below.
                                                        Error = GetTemperatureResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                        GetSetStatusStatus = $"GetTemperature ... error ({GetTemperatureResult.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    // A timeout on the last read still counts as a hard
                                                    // failure, so the loop goes on polling instead of
                                                    // finishing.
                                                    Error = true;
                                                    GetSetStatusStatus = $"GetTemperature ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                Error = true;
                                                GetSetStatusStatus = $"GetTemperature ... error ({GetTemperatureResult.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // Stoppe OpenTransponderDataChannelASync
                                        await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, Relay);

                                        // Beende
                                        if (Error == false)
                                        {
                                            // Only a pass with no hard failure raises the cancel
                                            // flag and ends polling. After an error the flag stays
                                            // clear, so the loop waits for the next notification
                                            // and repeats the whole read sequence.
                                            GetSetStatusIsCanceled = true;
                                            GetSetStatusStatus = $"Done";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                        }
                                    }
                                }
                                else
                                {
                                    // Write direction. The notification picks the target, and the
                                    // values sent come from the view model's fields.
                                    GetSetStatusStatus = $"SetStatus ... for {OpenTDCHASync.Transponder.stDestinationAddress.ToString(" ")} via {OpenTDCHASync.Transponder.stRelayAddress.ToString(" ")}";
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));

                                    // As in the read path, a failed notification sends nothing and
                                    // polling goes on.
                                    if (OpenTDCHASync.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        // Here Error gates both counter writes. SetHardwareID
                                        // always runs, and a hard failure there skips both
                                        // counters.
                                        bool Error = false;
                                        var Relay = new tRelay(null, OpenTDCHASync.Transponder.stRelayAddress, OpenTDCHASync.Transponder.stDestinationAddress);

                                        // DCMD_SET_HARDWARE_ID      
                                        var SetHardwareIDResult = await RTLSFunctions.SetHardwareIDTask(_hardwareID, Relay);
                                        // Sends _hardwareID. A success only changes the status
                                        // text; nothing is read back to confirm it.
                                        if (SetHardwareIDResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (SetHardwareIDResult.Timeout == false)
                                            {
                                                if (SetHardwareIDResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                {
                                                    GetSetStatusStatus = $"SetHardwareID ... successful";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                }
                                                else
                                                {
                                                    // ERRR_UNKNOWN_DCMD leaves Error false, so the
                                                    // counter writes still go out.
                                                    Error = SetHardwareIDResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                    GetSetStatusStatus = $"SetHardwareID ... error ({SetHardwareIDResult.Result.KSRResultFlag})";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                // A timeout on the hardware ID write skips both
                                                // counter writes and, further down, cancels the run.
                                                Error = true;
                                                GetSetStatusStatus = $"SetHardwareID ... timeout";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }
                                        else
                                        {
                                            Error = true;
                                            GetSetStatusStatus = $"SetHardwareID ... error ({SetHardwareIDResult.KSRErrorCode})";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                        }

                                        // DCMD_SET_LOCALISATION_COUNTER  
                                        if (Error == false)
                                        {
                                            // Sends _localisationCounter, and runs only when the
                                            // hardware ID write did not hard-fail.
                                            var SetLocalisationCounterResult = await RTLSFunctions.SetLocalisationCounterTask(_localisationCounter, Relay);
                                            if (SetLocalisationCounterResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (SetLocalisationCounterResult.Timeout == false)
                                                {
                                                    if (SetLocalisationCounterResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        GetSetStatusStatus = $"SetLocalisationCounter ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // A rejection other than ERRR_UNKNOWN_DCMD skips the
                                                        // ranging counter write.
                                                        Error = SetLocalisationCounterResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                        GetSetStatusStatus = $"SetLocalisationCounter ... error ({SetLocalisationCounterResult.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    // A timeout here skips the last write and ends the
                                                    // run as Canceled.
                                                    Error = true;
                                                    GetSetStatusStatus = $"SetLocalisationCounter ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                Error = true;
                                                GetSetStatusStatus = $"SetLocalisationCounter ... error ({SetLocalisationCounterResult.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // DCMD_SET_RANGING_COUNTER    0xDF2F
                                        if (Error == false)
                                        {
                                            // Sends _rangingCounter, the last write of the
                                            // sequence.
                                            var SetRangingCounterResult = await RTLSFunctions.SetRangingCounterTask(_rangingCounter, Relay);
                                            if (SetRangingCounterResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (SetRangingCounterResult.Timeout == false)
                                                {
                                                    if (SetRangingCounterResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                    {
                                                        GetSetStatusStatus = $"SetRangingCounter ... successful";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                                    }
                                                    else
                                                    {
                                                        // Only ERRR_UNKNOWN_DCMD on this last write still
                                                        // lets the run end as Done.
                                                        Error = SetRangingCounterResult.Result.KSRResultFlag == tKSRResultFlag.ERRR_UNKNOWN_DCMD ? false : true;
                                                        GetSetStatusStatus = $"SetRangingCounter ... error ({SetRangingCounterResult.Result.KSRResultFlag})";
                                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    Error = true;
                                                    GetSetStatusStatus = $"SetRangingCounter ... timeout";
                                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                                }
                                            }
                                            else
                                            {
                                                Error = true;
                                                GetSetStatusStatus = $"SetRangingCounter ... error ({SetRangingCounterResult.KSRErrorCode})";
                                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Error));
                                            }
                                        }

                                        // Stoppe OpenTransponderDataChannelASync
                                        await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC, Relay);

                                        // Beende
                                        if (Error == true)
                                        {
                                            // A failed write ends the whole loop, unlike the read
                                            // path, which waits for another notification.
                                            GetSetStatusIsCanceled = true;
                                        }

                                        // Beende
                                        if (_getSetStatusIsCanceled == true)
                                        {
                                            // Taken whenever the cancel flag is set at this point,
                                            // either by the error check just above or by any other
                                            // code that sets the flag. A write error is therefore
                                            // shown as a Canceled warning.
                                            GetSetStatusStatus = $"Canceled";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Warning));
                                        }
                                        else if (Enumerable.SequenceEqual(_transponderMAC.rgubMAC64, BroadcastMAC.rgubMAC64) == false)
                                        {
                                            // SequenceEqual compares the 64-bit MAC bytes. For a
                                            // specific MAC, a clean write finishes the run. When
                                            // the target equals BroadcastMAC, the flag stays clear
                                            // and the same values are written to every further
                                            // transponder whose notification arrives.
                                            GetSetStatusIsCanceled = true;
                                            GetSetStatusStatus = $"Done";
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));
                                        }
                                    }
                                }

                                // Setze RangingRole zurück
                                if (RangingRole != null)
                                {
                                    // Runs after every dequeued notification in either direction,
                                    // including ones that sent no commands, but only when the
                                    // initial role read succeeded. The cast unwraps the nullable
                                    // saved at the start.
                                    await RTLSFunctions.SetRangingRoleDW1000ATask((tRangingRole)RangingRole);
                                }
                            }
                            else
                            {
                                // Idle wait while the queue is empty. During a command sequence
                                // the cancel flag is not checked, so a stop takes effect only
                                // after the current notification has been fully handled.
                                await Task.Delay(100);
                            }

                            // Free memory
                            OpenTDCHASync = default;
                        }
                        // Stoppe OpenTransponderDataChannelASync
                        await RTLSFunctions.OpenTransponderDataChannelTask(tDW1000Number.DW1000A, DisableMAC);
                        // Beende
                        GetSetStatusStatus = $"Stopped";
                        // Reached only after the loop ends. Just before this, the channel was
                        // closed once more with DisableMAC and no relay, whatever the last
                        // per-relay close did.
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_getSetStatusStatus, StatusClass.EnumType.Info));

                    }
                    else
                    {
                        // The device refused the channel. The glow turns to Error and the method
                        // returns without polling, so neither Started nor Stopped is published.
                        StartGetSetStatusGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({OpenDataChannelResult.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    // A channel-open timeout ends the method the same way, with no polling.
                    StartGetSetStatusGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                // A transport failure while opening the channel is reported with its KSRErrorCode,
                // and no polling follows.
                StartGetSetStatusGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"OpenTransponderDataChannel ... error ({OpenDataChannelResult.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        // --------------------------------------
        
        public async void StartGetSetVoltageLevel()
        {
            // Because the method is async void, the caller gets no task to await; AnyIsRunning and
            // GetSetVoltageLevelIsRunning are the only signs that the run is active.
            AnyIsRunning = true;

            // The cancel flag is cleared before the task starts, so a Stop from an earlier run
            // does not end this one at once.
            GetSetVoltageLevelIsCanceled = false;
            GetSetVoltageLevelIsRunning = true;

            // Both running flags stay set for as long as this await lasts.
            await StartGetSetVoltageLevelTask();
            // Cleared only after StartGetSetVoltageLevelTask returns.
            GetSetVoltageLevelIsRunning = false;
            // AnyIsRunning is cleared unconditionally, whichever operation set it.
            AnyIsRunning = false;
        }
        // ---------------------------------------------------------

        public void StopGetSetVoltageLevel()
        {
            // Only raises the flag. StartGetSetVoltageLevelTask has to check it itself, and
            // StartGetSetVoltageLevel clears the running flags once that task returns.
            GetSetVoltageLevelIsCanceled = true;           
            // The stop glow shows Active until the task has actually wound down.
            StopGetSetVoltageLevelGlowState = Effects.GlowBehavior.GlowState.Active;
        }
        // ---------------------------------------------------------

        public async void GetVoltageLevel()
        {
        

            return;
        }
        // ---------------------------------------------------------

        public async void SetVoltageLevel()
        {

            return ;
        }
        // ---------------------------------------------------------
    }
}

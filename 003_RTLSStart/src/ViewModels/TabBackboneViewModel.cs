/*
 * A Caliburn.Micro view model for a "Backbone" tab that reads and writes a device's backbone
 * settings through RTLSFunctions: configuration (enabled flag, channel, poll timeout), radio role,
 * beacon, continuous-frame start, TX power and a table of node MAC addresses. Each public command
 * raises one of three busy flags, awaits a private task that calls RTLSFunctions, sets a glow
 * state and publishes a StatusClass message on the event aggregator; set commands follow with the
 * matching get so the view shows what the device reports. Replies carrying data are used only when
 * their relay header fits the relay mode and destination MAC held in the shared GlobalRelay.
 * Connection messages toggle IsConnected, and activation refreshes configuration, role and node
 * table when connected. The Can properties gate the commands and are re-evaluated whenever a busy
 * flag, IsConnected or the selection changes.
 */
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static Effects.GlowBehavior;
using static RTLSStart.Classes.StatusClass;
using static RTLSStart.Globals.RTLSFunctions;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// Exported through MEF under the TabViewModelClass contract, so it is found among the tab view
    /// models rather than by its own type; it also handles MessageClass events and the activate and
    /// deactivate hooks.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabBackboneViewModel : TabViewModelClass, IHandle<MessageClass>, IActivateViewModel, IDeactivateViewModel
    {
        #region Constructors

        /// <summary>
        /// Built by MEF from the exported event aggregator, GlobalRelay and dialog manager.
        /// </summary>
        [ImportingConstructor]
        public TabBackboneViewModel(IEventAggregator eventAggregator,
                                    GlobalRelay globalRelay,
                                    IDialogManager dialogManager)
        {
            _eventAggregator = eventAggregator;
            // Subscribing here, rather than on activation, means HandleAsync receives connection
            // messages for the whole life of the instance, on the UI thread, even while the tab is
            // not shown.
            _eventAggregator.SubscribeOnUIThread(this);
            _globalRelay = globalRelay;
            _dialogManager = dialogManager;
        }

        #endregion Constructors

        #region Command Implementations

        /// <summary>
        /// Bound by Caliburn's naming convention, so it pairs with CanGetBackboneConfiguration;
        /// async void so the view can fire it. The busy flag disables both configuration buttons
        /// until the read finishes and is cleared after the await whatever the outcome.
        /// </summary>
        public async void GetBackboneConfiguration()
        {
            GetSetBackboneConfigurationIsBusy = true;
            await GetBackboneConfigurationTask();
            GetSetBackboneConfigurationIsBusy = false;
        }

        /// <summary>
        /// Reads the backbone configuration into Enabled, ChannelNumber and TimeoutToPoll. Checks
        /// run in order: transport error code, then timeout, then the device's result flag, each
        /// failure setting the Error glow and a status naming that stage. A good reply must still
        /// pass the relay match; if it does not, no property, glow or status changes.
        /// </summary>
        private async Task GetBackboneConfigurationTask()
        {
            // Qualified with RTLSFunctions because this class has a private method of the same
            // name, which member lookup would find first.
            var result = await RTLSFunctions.GetBackboneConfigurationTask(_globalRelay.Relay);

            // Transport-level error code, checked before anything else; its enum name is placed in
            // the status text.
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                // After a timeout there is no usable reply, so Result is read only past this
                // check.
                if (!result.Timeout)
                {
                    // The device's own result flag; any value other than NoError is reported with
                    // its name.
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // Since && binds tighter than ||, this reads as (relay mode, reply has a
                        // relay header, and its source MAC equals DestinationMAC) or (direct mode
                        // and reply has no relay header). Example: IsRelay true with a reply whose
                        // Relay is null makes both halves false, and the reply is ignored.
                        if (_globalRelay.IsRelay && result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64) ||
                           !_globalRelay.IsRelay && result.Result.Relay == null)
                        {
                            // Writing through the properties raises change notifications; their
                            // setters turn a null channel into 11 and a null timeout into 0.
                            Enabled = result.Result.Enabled;
                            ChannelNumber = result.Result.ChannelNumber;
                            TimeoutToPoll = result.Result.TimeoutToPoll;

                            GetBackboneConfigurationGlowState = GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneConfiguration: Successful", EnumType.Info));
                        }
                    }
                    else
                    {
                        GetBackboneConfigurationGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneConfiguration: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    GetBackboneConfigurationGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneConfiguration: Timeout", EnumType.Error));
                }
            }
            else
            {
                GetBackboneConfigurationGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneConfiguration: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Writes the configuration, then reads it back under the same busy flag so the displayed
        /// values are the device's. The read-back runs even when the write failed, so its own glow
        /// and status then describe only the read.
        /// </summary>
        public async void SetBackboneConfiguration()
        {
            GetSetBackboneConfigurationIsBusy = true;
            await SetBackboneConfigurationTask();
            await GetBackboneConfigurationTask();
            GetSetBackboneConfigurationIsBusy = false;
        }

        /// <summary>
        /// Sends the fields _enabled, _channelNumber and _timeoutToPoll, so whatever was last
        /// entered through the bound properties goes out. No relay match is applied to write
        /// replies; error code, timeout and result flag alone decide the outcome.
        /// </summary>
        private async Task SetBackboneConfigurationTask()
        {
            var result = await RTLSFunctions.SetBackboneConfigurationTask(_enabled, _channelNumber, _timeoutToPoll, _globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        SetBackboneConfigurationGlowState = GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetBackboneConfiguration: Successful", EnumType.Info));
                    }
                    else
                    {
                        SetBackboneConfigurationGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneConfiguration: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    SetBackboneConfigurationGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneConfiguration: Timeout", EnumType.Error));
                }
            }
            else
            {
                SetBackboneConfigurationGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneConfiguration: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Reads the radio role under the AT86 busy flag, which meanwhile also disables the beacon,
        /// continuous-frame and TX-power commands.
        /// </summary>
        public async void AT86GetRole()
        {
            GetSetAT86IsBusy = true;
            await AT86GetRoleTask();
            GetSetAT86IsBusy = false;
        }

        /// <summary>
        /// Same staged checks and relay match as the configuration read; the reply's role value is
        /// looked up among BackboneRoleClass.BackboneRoles.
        /// </summary>
        private async Task AT86GetRoleTask()
        {
            var taskResult = await RTLSFunctions.AT86GetRoleTask(_globalRelay.Relay);

            if (taskResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && taskResult.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(taskResult.Result.Relay.stSourceAddress.rgubMAC64) ||
                           !_globalRelay.IsRelay && taskResult.Result.Relay == null)
                        {
                            // FirstOrDefault yields null when no listed role has that value;
                            // BackboneRole then becomes null, which makes CanAT86SetRole false
                            // until a role is picked again.
                            BackboneRole = BackboneRoleClass.BackboneRoles.FirstOrDefault(c => c.Value == taskResult.Result.BackboneRole);

                            AT86GetRoleGlowState = GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("AT86GetRole: Successful", EnumType.Info));
                        }
                    }
                    else
                    {
                        AT86GetRoleGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86GetRole: Error ({taskResult.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    AT86GetRoleGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86GetRole: Timeout", EnumType.Error));
                }
            }
            else
            {
                AT86GetRoleGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86GetRole: Error ({taskResult.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Sets the role, then reads it back so the selection shows the role the device reports.
        /// </summary>
        public async void AT86SetRole()
        {
            GetSetAT86IsBusy = true;
            await AT86SetRoleTask();
            await AT86GetRoleTask();
            GetSetAT86IsBusy = false;
        }

        private async Task AT86SetRoleTask()
        {
            // _backboneRole.Value is read without a null check; CanAT86SetRole lets this command
            // run only while a role is selected.
            var result = await RTLSFunctions.AT86SetRoleTask(_backboneRole.Value, _globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        AT86SetRoleGlowState = GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("AT86SetRole: Successful", EnumType.Info));
                    }
                    else
                    {
                        AT86SetRoleGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86SetRole: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    AT86SetRoleGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86SetRole: Timeout", EnumType.Error));
                }
            }
            else
            {
                AT86SetRoleGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86SetRole: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Reads the beacon bytes under the AT86 busy flag.
        /// </summary>
        public async void AT86GetBeacon()
        {
            GetSetAT86IsBusy = true;
            await AT86GetBeaconTask();
            GetSetAT86IsBusy = false;
        }

        /// <summary>
        /// Same staged checks and relay match; on success the raw byte array goes into AT86Beacon,
        /// whose setter also refreshes the hex text.
        /// </summary>
        private async Task AT86GetBeaconTask()
        {
            var result = await RTLSFunctions.AT86GetBeaconTask(_globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64) ||
                           !_globalRelay.IsRelay && result.Result.Relay == null)
                        {
                            AT86Beacon = result.Result.Beacon;

                            AT86GetBeaconGlowState = GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("AT86GetBeacon: Successful", EnumType.Info));
                        }
                    }
                    else
                    {
                        AT86GetBeaconGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86GetBeacon: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    AT86GetBeaconGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86GetBeacon: Timeout", EnumType.Error));
                }
            }
            else
            {
                AT86GetBeaconGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86GetBeacon: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Starts continuous frame transmission with the duration held in ContinuousFrameDuration;
        /// nothing is read back afterwards.
        /// </summary>
        public async void AT86StartContinuousFrame()
        {
            GetSetAT86IsBusy = true;
            await AT86StartContinuousFrameTask();
            GetSetAT86IsBusy = false;
        }

        /// <summary>
        /// Passes _continuousFrameDuration, which is 0 after the field was cleared. Success here
        /// also requires the relay match, even though no data is taken from the reply.
        /// </summary>
        private async Task AT86StartContinuousFrameTask()
        {
            var result = await RTLSFunctions.AT86StartContinuousFrameTask(_continuousFrameDuration, _globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64) ||
                           !_globalRelay.IsRelay && result.Result.Relay == null)
                        {
                            AT86StartContinuousFrameGlowState = GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("AT86StartContinuousFrame: Successful", EnumType.Info));
                        }
                    }
                    else
                    {
                        AT86StartContinuousFrameGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86StartContinuousFrame: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    AT86StartContinuousFrameGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86StartContinuousFrame: Timeout", EnumType.Error));
                }
            }
            else
            {
                AT86StartContinuousFrameGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"AT86StartContinuousFrame: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Reads the TX power under the AT86 busy flag.
        /// </summary>
        public async void GetBackboneTxPower()
        {
            GetSetAT86IsBusy = true;
            await GetBackboneTxPowerTask();
            GetSetAT86IsBusy = false;
        }

        /// <summary>
        /// Same staged checks and relay match; on success the value is written through
        /// BackboneTxPower.
        /// </summary>
        private async Task GetBackboneTxPowerTask()
        {
            var result = await RTLSFunctions.GetBackboneTxPowerTask(_globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64) ||
                           !_globalRelay.IsRelay && result.Result.Relay == null)
                        {
                            BackboneTxPower = result.Result.TxPower;

                            GetBackboneTxPowerGlowState = GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneTxPower: Successful", EnumType.Info));
                        }
                    }
                    else
                    {
                        GetBackboneTxPowerGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneTxPower: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    GetBackboneTxPowerGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneTxPower: Timeout", EnumType.Error));
                }
            }
            else
            {
                GetBackboneTxPowerGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneTxPower: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Write and read-back share one raised AT86 busy flag, so no other AT86 command can start
        /// between them.
        /// </summary>
        public async void SetBackboneTxPower()
        {
            GetSetAT86IsBusy = true;
            await SetBackboneTxPowerTask();
            // The TX power is read back after setting it, as the role is.
            await GetBackboneTxPowerTask();
            GetSetAT86IsBusy = false;
        }

        /// <summary>
        /// Sends _backboneTxPower; like the other writes, only error code, timeout and result flag
        /// decide the outcome.
        /// </summary>
        private async Task SetBackboneTxPowerTask()
        {
            var result = await RTLSFunctions.SetBackboneTxPowerTask(_backboneTxPower, _globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        SetBackboneTxPowerGlowState = GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetBackboneTxPower: Successful", EnumType.Info));
                    }
                    else
                    {
                        SetBackboneTxPowerGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneTxPower: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    SetBackboneTxPowerGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneTxPower: Timeout", EnumType.Error));
                }
            }
            else
            {
                SetBackboneTxPowerGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneTxPower: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Reads the node table under the node-table busy flag, which also disables set, add, edit
        /// and delete meanwhile.
        /// </summary>
        public async void GetBackboneNodeTable()
        {
            GetSetBackboneNodeTableIsBusy = true;
            await GetBackboneNodeTableTask();
            GetSetBackboneNodeTableIsBusy = false;
        }

        /// <summary>
        /// Two-stage read. The node-states call goes first and accepts NoError or
        /// RES_OK_WITHOUT_DATA; a non-empty array rebuilds BackboneNodes with each node's state. An
        /// empty array falls back to the plain table call, whose MAC list is rebuilt with null
        /// states. Status texts name GetBackboneNodeStates or GetBackboneNodeTable according to the
        /// stage that decided the outcome.
        /// </summary>
        private async Task GetBackboneNodeTableTask()
        {
            // Called unqualified: the static using of RTLSFunctions brings it into scope, and this
            // class has no member of that name.
            var taskResultSTM2 = await GetBackboneNodeStatesTask(_globalRelay.Relay);

            if (taskResultSTM2.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!taskResultSTM2.Timeout)
                {
                    if (taskResultSTM2.Result.KSRResultFlag == tKSRResultFlag.NoError ||
                        taskResultSTM2.Result.KSRResultFlag == tKSRResultFlag.RES_OK_WITHOUT_DATA)
                    {
                        // Example: a reply flagged RES_OK_WITHOUT_DATA with zero entries takes the
                        // else branch and triggers the second call.
                        if (taskResultSTM2.Result.BackboneNodes.Length != 0)
                        {
                            if (_globalRelay.IsRelay && taskResultSTM2.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(taskResultSTM2.Result.Relay.stSourceAddress.rgubMAC64) ||
                               !_globalRelay.IsRelay && taskResultSTM2.Result.Relay == null)
                            {
                                // The list is cleared only once a matching reply is in hand, so a
                                // rejected reply leaves the earlier rows in place.
                                BackboneNodes.Clear();
                                foreach (tBackboneNodes backboneNodes in taskResultSTM2.Result.BackboneNodes)
                                {
                                    BackboneNodeClass backboneNode = new BackboneNodeClass(backboneNodes.enBackboneNodeState);
                                    // Only nodes for which SetValue returns true are added, so
                                    // entries it refuses are dropped from the view without a
                                    // status.
                                    if (backboneNode.SetValue(backboneNodes.stMAC64))
                                    {
                                        BackboneNodes.Add(backboneNode);
                                    }
                                }

                                GetBackboneNodeTableGlowState = GlowState.Success;
                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneNodeStates: Successful", EnumType.Info));
                            }
                        }
                        else
                        {
                            // Qualified to reach RTLSFunctions rather than this private method of
                            // the same name. Unlike the first stage, this result flag must be
                            // exactly NoError.
                            var taskResultSTM1 = await RTLSFunctions.GetBackboneNodeTableTask(_globalRelay.Relay);

                            if (taskResultSTM1.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                            {
                                if (!taskResultSTM1.Timeout)
                                {
                                    if (taskResultSTM1.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                    {
                                        if (_globalRelay.IsRelay && taskResultSTM1.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(taskResultSTM1.Result.Relay.stSourceAddress.rgubMAC64) ||
                                           !_globalRelay.IsRelay && taskResultSTM1.Result.Relay == null)
                                        {
                                            BackboneNodes.Clear();
                                            foreach (tMAC64 mac64 in taskResultSTM1.Result.MAC64)
                                            {
                                                // This call carries no node state, so each row is
                                                // built with a null state.
                                                BackboneNodeClass backboneNode = new BackboneNodeClass(null);
                                                if (backboneNode.SetValue(mac64))
                                                {
                                                    BackboneNodes.Add(backboneNode);
                                                }
                                            }

                                            GetBackboneNodeTableGlowState = GlowState.Success;
                                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneNodeTable: Successful", EnumType.Info));
                                        }
                                    }
                                    else
                                    {
                                        GetBackboneNodeTableGlowState = GlowState.Error;
                                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneNodeTable: Error ({taskResultSTM1.Result.KSRResultFlag})", EnumType.Error));
                                    }
                                }
                                else
                                {
                                    GetBackboneNodeTableGlowState = GlowState.Error;
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneNodeTable: Timeout", EnumType.Error));
                                }
                            }
                            else
                            {
                                GetBackboneNodeTableGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneNodeTable: Error ({taskResultSTM1.KSRErrorCode})", EnumType.Error));
                            }
                        }
                    }
                    else
                    {
                        GetBackboneNodeTableGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneNodeStates: Error ({taskResultSTM2.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    GetBackboneNodeTableGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneNodeStates: Timeout", EnumType.Error));
                }
            }
            else
            {
                GetBackboneNodeTableGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneNodeStates: Error ({taskResultSTM2.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Uploads the locally edited list, then re-reads the table so the rows show what the
        /// device reports.
        /// </summary>
        public async void SetBackboneNodeTable()
        {
            GetSetBackboneNodeTableIsBusy = true;
            await SetBackboneNodeTableTask();
            await GetBackboneNodeTableTask();
            GetSetBackboneNodeTableIsBusy = false;
        }

        /// <summary>
        /// Copies each row's MAC bytes into a new tMAC64 array in list order; an empty list sends
        /// an empty array.
        /// </summary>
        private async Task SetBackboneNodeTableTask()
        {
            tMAC64[] backboneNodesMAC64s = new tMAC64[BackboneNodes.Count];
            for (int i = 0; i < BackboneNodes.Count; i++)
            {
                backboneNodesMAC64s[i] = new tMAC64(BackboneNodes[i].Value.rgubMAC64);
            }

            var result = await RTLSFunctions.SetBackboneNodeTableTask(backboneNodesMAC64s, _globalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        SetBackboneNodeTableGlowState = GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetBackboneNodeTable: Successful", EnumType.Info));
                    }
                    else
                    {
                        SetBackboneNodeTableGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneNodeTable: Error ({result.Result.KSRResultFlag})", EnumType.Error));
                    }
                }
                else
                {
                    SetBackboneNodeTableGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneNodeTable: Timeout", EnumType.Error));
                }
            }
            else
            {
                SetBackboneNodeTableGlowState = GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetBackboneNodeTable: Error ({result.KSRErrorCode})", EnumType.Error));
            }
        }

        /// <summary>
        /// Adds a row only locally: the dialog fills a blank node, and on confirm it is appended
        /// and selected. The set-table glow is switched to Anim after the change; nothing reaches
        /// the device until SetBackboneNodeTable runs.
        /// </summary>
        public async void AddBackboneNode()
        {
            BackboneNodeClass backboneNode = new BackboneNodeClass(null);
            DialogAddEditDeleteBackboneNodeViewModel dialog = new DialogAddEditDeleteBackboneNodeViewModel(backboneNode, DialogAddEditDeleteBackboneNodeViewModel.EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
            {
                BackboneNodes.Add(backboneNode);
                BackboneNode = backboneNode;
                SetBackboneNodeTableGlowState = GlowState.Anim;
            }
        }

        /// <summary>
        /// The dialog edits a copy carrying the selected node's state and value, so cancelling
        /// leaves the row untouched. On confirm only the value is copied back; the row keeps its
        /// state.
        /// </summary>
        public async void EditBackboneNode()
        {
            BackboneNodeClass backboneNode = new BackboneNodeClass(BackboneNode.BackboneNodeState);
            backboneNode.SetValue(BackboneNode.Value);
            DialogAddEditDeleteBackboneNodeViewModel dialog = new DialogAddEditDeleteBackboneNodeViewModel(backboneNode, DialogAddEditDeleteBackboneNodeViewModel.EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
            {
                BackboneNode.SetValue(backboneNode.Value);
                SetBackboneNodeTableGlowState = GlowState.Anim;
            }
        }

        /// <summary>
        /// The dialog receives the selected node itself, not a copy; on confirm it is removed and
        /// the selection cleared, which disables edit, delete, copy and apply.
        /// </summary>
        public async void DeleteBackboneNode()
        {
            DialogAddEditDeleteBackboneNodeViewModel dialog = new DialogAddEditDeleteBackboneNodeViewModel(BackboneNode, DialogAddEditDeleteBackboneNodeViewModel.EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
            {
                BackboneNodes.Remove(BackboneNode);
                BackboneNode = null;
                SetBackboneNodeTableGlowState = GlowState.Anim;
            }
        }

        /// <summary>
        /// Clipboard.SetText can throw while the clipboard is in use, so it is tried up to 10 times
        /// with a 10 ms pause after each failure. Example: fail, fail, success costs two pauses and
        /// reports nothing. Only when all 10 attempts fail is the last exception message published
        /// as an error. Thread.Sleep blocks the calling thread during each pause.
        /// </summary>
        public async void CopyBackboneNode()
        {
            bool copied = false;
            string copyMessage = null;
            for (int i = 0; i < 10 && !copied; ++i)
            {
                try
                {
                    Clipboard.SetText(BackboneNode.Key);
                    copied = true;
                }
                catch (Exception ex)
                {
                    copyMessage = ex.Message;
                    Thread.Sleep(10);
                }
            }
            if (copyMessage != null && !copied)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(copyMessage, EnumType.Error));
            }
        }

        /// <summary>
        /// Hands the selected node's Key to GlobalRelay as the destination MAC text;
        /// GlobalRelay_PropertyChanged refreshes only on an IsRelay change.
        /// </summary>
        public void ApplyBackboneNodeAsRelay()
        {
            _globalRelay.DestinationMACAsString = BackboneNode.Key;
        }

        #endregion Command Implementations

        #region Handler Implementations

        /// <summary>
        /// Only Connected and Disconnected are acted on; a null message gives a null switch value
        /// and matches no case. Both cases go through IsConnected so every command guard is
        /// re-evaluated.
        /// </summary>
        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            switch (message?.MessageType)
            {
                case MessageClass.EnumMessageType.Connected:
                    {
                        IsConnected = true;
                        break;
                    }

                case MessageClass.EnumMessageType.Disconnected:
                    {
                        // The node list is emptied on disconnect so rows from the old connection
                        // are not shown afterwards.
                        BackboneNodes.Clear();
                        IsConnected = false;
                        break;
                    }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises all three busy flags so every device command is disabled, then reads
        /// configuration, role and node table one after another, each reporting its own status;
        /// beacon and TX power are not refreshed here.
        /// </summary>
        private async Task RefreshTask()
        {
            GetSetBackboneConfigurationIsBusy = true;
            GetSetAT86IsBusy = true;
            GetSetBackboneNodeTableIsBusy = true;
            await GetBackboneConfigurationTask();
            await AT86GetRoleTask();
            await GetBackboneNodeTableTask();
            GetSetBackboneConfigurationIsBusy = false;
            GetSetAT86IsBusy = false;
            GetSetBackboneNodeTableIsBusy = false;
        }

        /// <summary>
        /// Listens to GlobalRelay while the tab is active and refreshes at once when a connection
        /// exists.
        /// </summary>
        public async Task OnActivateTask()
        {
            // Each += adds another handler, so this must stay paired with the -= in
            // OnDeactivateTask, or one relay change would start several refreshes.
            _globalRelay.PropertyChanged += GlobalRelay_PropertyChanged;
            if (_isConnected)
            {
                await RefreshTask();
            }
        }

        public Task OnDeactivateTask()
        {
            _globalRelay.PropertyChanged -= GlobalRelay_PropertyChanged;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Refreshes only when IsRelay changes and a connection exists; other GlobalRelay property
        /// changes are ignored. async void because it is an event handler.
        /// </summary>
        private async void GlobalRelay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GlobalRelay.IsRelay))
            {
                if (_isConnected)
                {
                    await RefreshTask();
                }
            }
        }

        /// <summary>
        /// Same flow as EditBackboneNode: the dialog edits a copy of the selected row and, on
        /// confirm, the value is written back and the set-table glow animates. It reads
        /// BackboneNode.BackboneNodeState directly, so a row must be selected when it runs.
        /// </summary>
        public async void RowSelect()
        {
            BackboneNodeClass backboneNode = new BackboneNodeClass(BackboneNode.BackboneNodeState);
            backboneNode.SetValue(BackboneNode.Value);
            DialogAddEditDeleteBackboneNodeViewModel dialog = new DialogAddEditDeleteBackboneNodeViewModel(backboneNode, DialogAddEditDeleteBackboneNodeViewModel.EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
            {
                BackboneNode.SetValue(backboneNode.Value);
                SetBackboneNodeTableGlowState = GlowState.Anim;
            }
        }
        #endregion Handler Implementations

        #region Can Methods

        /// <summary>
        /// Caliburn pairs each Can property with the same-named method to enable its button; the
        /// guards here need a connection and no running get or set in their group.
        /// </summary>
        public bool CanGetBackboneConfiguration
        {
            get => _isConnected && !_getSetBackboneConfigurationIsBusy;
        }

        public bool CanSetBackboneConfiguration
        {
            get => _isConnected && !_getSetBackboneConfigurationIsBusy;
        }

        public bool CanAT86GetRole
        {
            get => _isConnected && !_getSetAT86IsBusy;
        }

        /// <summary>
        /// Also needs a selected role, because AT86SetRoleTask reads _backboneRole.Value.
        /// </summary>
        public bool CanAT86SetRole
        {
            get => _isConnected && !_getSetAT86IsBusy && _backboneRole != null;
        }

        public bool CanAT86GetBeacon
        {
            get => _isConnected && !_getSetAT86IsBusy;
        }

        public bool CanAT86StartContinuousFrame
        {
            get => _isConnected && !_getSetAT86IsBusy;
        }

        public bool CanGetBackboneTxPower
        {
            get => _isConnected && !_getSetAT86IsBusy;
        }

        public bool CanSetBackboneTxPower
        {
            get => _isConnected && !_getSetAT86IsBusy;
        }

        public bool CanGetBackboneNodeTable
        {
            get => _isConnected && !_getSetBackboneNodeTableIsBusy;
        }

        public bool CanSetBackboneNodeTable
        {
            get => _isConnected && !_getSetBackboneNodeTableIsBusy;
        }

        public bool CanAddBackboneNode
        {
            get => _isConnected && !_getSetBackboneNodeTableIsBusy;
        }

        /// <summary>
        /// Edit and delete also need a selected row.
        /// </summary>
        public bool CanEditBackboneNode
        {
            get => _isConnected && !_getSetBackboneNodeTableIsBusy && _backboneNode != null;
        }

        public bool CanDeleteBackboneNode
        {
            get => _isConnected && !_getSetBackboneNodeTableIsBusy && _backboneNode != null;
        }

        /// <summary>
        /// Copy and apply need only a selected row and stay available while disconnected; they are
        /// re-evaluated only from the BackboneNode setter.
        /// </summary>
        public bool CanCopyBackboneNode
        {
            get => _backboneNode != null;
        }

        public bool CanApplyBackboneNodeAsRelay
        {
            get => _backboneNode != null;
        }

        #endregion Can Methods

        #region Privates
        /// <summary>
        /// Injected services, the connection flag and one busy flag per command group:
        /// configuration, AT86 and node table.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly GlobalRelay _globalRelay;
        private readonly IDialogManager _dialogManager;
        private bool _isConnected;
        private bool _getSetBackboneConfigurationIsBusy;
        private bool _getSetAT86IsBusy;
        private bool _getSetBackboneNodeTableIsBusy;
        #endregion Privates

        #region Publics

        public override bool IsBusy { get; set; }

        /// <summary>
        /// Notifies only on an actual change, for itself and for the thirteen guards that read
        /// _isConnected.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyOfPropertyChange(nameof(IsConnected));
                    NotifyOfPropertyChange(() => CanGetBackboneConfiguration);
                    NotifyOfPropertyChange(() => CanSetBackboneConfiguration);
                    NotifyOfPropertyChange(() => CanAT86GetRole);
                    NotifyOfPropertyChange(() => CanAT86SetRole);
                    NotifyOfPropertyChange(() => CanAT86GetBeacon);
                    NotifyOfPropertyChange(() => CanAT86StartContinuousFrame);
                    NotifyOfPropertyChange(() => CanGetBackboneTxPower);
                    NotifyOfPropertyChange(() => CanSetBackboneTxPower);
                    NotifyOfPropertyChange(() => CanGetBackboneNodeTable);
                    NotifyOfPropertyChange(() => CanSetBackboneNodeTable);
                    NotifyOfPropertyChange(() => CanAddBackboneNode);
                    NotifyOfPropertyChange(() => CanEditBackboneNode);
                    NotifyOfPropertyChange(() => CanDeleteBackboneNode);
                }
            }
        }

        /// <summary>
        /// Busy flag for the configuration commands; changing it re-evaluates only their two
        /// guards.
        /// </summary>
        public bool GetSetBackboneConfigurationIsBusy
        {
            get => _getSetBackboneConfigurationIsBusy;
            set
            {
                if (_getSetBackboneConfigurationIsBusy != value)
                {
                    _getSetBackboneConfigurationIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetBackboneConfigurationIsBusy));
                    NotifyOfPropertyChange(() => CanGetBackboneConfiguration);
                    NotifyOfPropertyChange(() => CanSetBackboneConfiguration);
                }
            }
        }

        /// <summary>
        /// Busy flag shared by the role, beacon, continuous-frame and TX-power commands; changing
        /// it re-evaluates those six guards.
        /// </summary>
        public bool GetSetAT86IsBusy
        {
            get => _getSetAT86IsBusy;
            set
            {
                if (_getSetAT86IsBusy != value)
                {
                    _getSetAT86IsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetAT86IsBusy));
                    NotifyOfPropertyChange(() => CanAT86GetRole);
                    NotifyOfPropertyChange(() => CanAT86SetRole);
                    NotifyOfPropertyChange(() => CanAT86GetBeacon);
                    NotifyOfPropertyChange(() => CanAT86StartContinuousFrame);
                    NotifyOfPropertyChange(() => CanGetBackboneTxPower);
                    NotifyOfPropertyChange(() => CanSetBackboneTxPower);
                }
            }
        }

        /// <summary>
        /// Busy flag for the node-table commands, including add, edit and delete.
        /// </summary>
        public bool GetSetBackboneNodeTableIsBusy
        {
            get => _getSetBackboneNodeTableIsBusy;
            set
            {
                if (_getSetBackboneNodeTableIsBusy != value)
                {
                    _getSetBackboneNodeTableIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetBackboneNodeTableIsBusy));
                    NotifyOfPropertyChange(() => CanGetBackboneNodeTable);
                    NotifyOfPropertyChange(() => CanSetBackboneNodeTable);
                    NotifyOfPropertyChange(() => CanAddBackboneNode);
                    NotifyOfPropertyChange(() => CanEditBackboneNode);
                    NotifyOfPropertyChange(() => CanDeleteBackboneNode);
                }
            }
        }

        /// <summary>
        /// Short and long tab titles, supplied through the TabViewModelClass overrides.
        /// </summary>
        public override string Abbreviation { get; set; } = "BB";
        public override string DisplayName { get; set; } = "Backbone";

        #endregion Publics

        #region Members

        /// <summary>
        /// Backbone enabled flag, filled by GetBackboneConfigurationTask and sent through _enabled
        /// by SetBackboneConfigurationTask.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    NotifyOfPropertyChange(nameof(Enabled));
                }
            }
        }

        private bool _enabled;

        /// <summary>
        /// Exposed as ushort? but backed by a ushort: assigning null stores 11, so the getter never
        /// returns null. Example: if 11 is already stored, assigning null changes nothing and
        /// raises no notification.
        /// </summary>
        public ushort? ChannelNumber
        {
            get => _channelNumber;
            set
            {
                ushort newValue = value ?? 11;
                if (_channelNumber != newValue)
                {
                    _channelNumber = newValue;
                    NotifyOfPropertyChange(nameof(ChannelNumber));
                }
            }
        }

        private ushort _channelNumber;

        /// <summary>
        /// Same pattern with 0 as the substitute for null; the stored value is sent as the poll
        /// timeout.
        /// </summary>
        public ushort? TimeoutToPoll
        {
            get => _timeoutToPoll;
            set
            {
                ushort newValue = value ?? 0;
                if (_timeoutToPoll != newValue)
                {
                    _timeoutToPoll = newValue;
                    NotifyOfPropertyChange(nameof(TimeoutToPoll));
                }
            }
        }

        private ushort _timeoutToPoll;

        /// <summary>
        /// No equality check, so every assignment notifies, even with the same role; it also
        /// re-evaluates CanAT86SetRole, which needs a non-null role.
        /// </summary>
        public BackboneRoleClass BackboneRole
        {
            get => _backboneRole;
            set
            {
                _backboneRole = value;
                NotifyOfPropertyChange(nameof(BackboneRole));
                NotifyOfPropertyChange(() => CanAT86SetRole);
            }
        }

        private BackboneRoleClass _backboneRole;

        /// <summary>
        /// Raw beacon bytes from the device; setting them also refreshes AT86BeaconAsString.
        /// </summary>
        public byte[] AT86Beacon
        {
            get => _at86Beacon;
            set
            {
                _at86Beacon = value;
                NotifyOfPropertyChange(nameof(AT86Beacon));
                NotifyOfPropertyChange(() => AT86BeaconAsString);
            }
        }

        private byte[] _at86Beacon;

        /// <summary>
        /// Formats each byte as two uppercase hex digits plus a dash, then trims the trailing dash.
        /// Example: {0x0A, 0xFF} builds "0A-FF-" and yields "0A-FF"; an empty array yields an empty
        /// string, and null yields null.
        /// </summary>
        public string AT86BeaconAsString
        {
            get => _at86Beacon == null ? null : _at86Beacon.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');
        }

        /// <summary>
        /// Null becomes 0; the stored value is passed to AT86StartContinuousFrameTask.
        /// </summary>
        public ushort? ContinuousFrameDuration
        {
            get => _continuousFrameDuration;
            set
            {
                ushort newValue = value ?? 0;
                if (_continuousFrameDuration != newValue)
                {
                    _continuousFrameDuration = newValue;
                    NotifyOfPropertyChange(nameof(ContinuousFrameDuration));
                }
            }
        }

        private ushort _continuousFrameDuration;

        /// <summary>
        /// Null becomes 0; the byte backing limits the value to 0 through 255, and
        /// SetBackboneTxPowerTask sends it.
        /// </summary>
        public byte? BackboneTxPower
        {
            get => _backboneTxPower;
            set
            {
                byte newValue = value ?? 0;
                if (_backboneTxPower != newValue)
                {
                    _backboneTxPower = newValue;
                    NotifyOfPropertyChange(nameof(BackboneTxPower));
                }
            }
        }

        private byte _backboneTxPower;

        /// <summary>
        /// Same null-to-0 pattern as BackboneTxPower, also limited to 0 through 255.
        /// </summary>
        public byte? BackboneCurrentReduction
        {
            get => _backboneCurrentReduction;
            set
            {
                byte newValue = value ?? 0;
                if (_backboneCurrentReduction != newValue)
                {
                    _backboneCurrentReduction = newValue;
                    NotifyOfPropertyChange(nameof(BackboneCurrentReduction));
                }
            }
        }

        private byte _backboneCurrentReduction;

        /// <summary>
        /// Rows of the node table; Caliburn's BindableCollection raises its change notifications on
        /// the UI thread, so the tasks can clear and refill it after awaits. The tasks modify this
        /// instance in place; only the setter replaces it.
        /// </summary>
        public BindableCollection<BackboneNodeClass> BackboneNodes
        {
            get => _backboneNodes;
            set
            {
                _backboneNodes = value;
                NotifyOfPropertyChange(nameof(BackboneNodes));
            }
        }

        private BindableCollection<BackboneNodeClass> _backboneNodes = new BindableCollection<BackboneNodeClass>();

        /// <summary>
        /// The selected row; each change re-evaluates the four guards that depend on a selection.
        /// </summary>
        public BackboneNodeClass BackboneNode
        {
            get => _backboneNode;
            set
            {
                _backboneNode = value;
                NotifyOfPropertyChange(nameof(BackboneNode));
                NotifyOfPropertyChange(() => CanEditBackboneNode);
                NotifyOfPropertyChange(() => CanDeleteBackboneNode);
                NotifyOfPropertyChange(() => CanCopyBackboneNode);
                NotifyOfPropertyChange(() => CanApplyBackboneNodeAsRelay);
            }
        }

        private BackboneNodeClass _backboneNode;

        /// <summary>
        /// Set to Success or Error at the end of each configuration read. Like every glow-state
        /// property here, the setter has no equality check, so assigning the same state again still
        /// notifies.
        /// </summary>
        public GlowState GetBackboneConfigurationGlowState
        {
            get => _getBackboneConfigurationGlowState;
            set
            {
                _getBackboneConfigurationGlowState = value;
                NotifyOfPropertyChange(nameof(GetBackboneConfigurationGlowState));
            }
        }
        private GlowState _getBackboneConfigurationGlowState;

        public GlowState SetBackboneConfigurationGlowState
        {
            get => _setBackboneConfigurationGlowState;
            set
            {
                _setBackboneConfigurationGlowState = value;
                NotifyOfPropertyChange(nameof(SetBackboneConfigurationGlowState));
            }
        }
        private GlowState _setBackboneConfigurationGlowState;

        public GlowState AT86GetRoleGlowState
        {
            get => _at86GetRoleGlowState;
            set
            {
                _at86GetRoleGlowState = value;
                NotifyOfPropertyChange(nameof(AT86GetRoleGlowState));
            }
        }
        private GlowState _at86GetRoleGlowState;

        public GlowState AT86SetRoleGlowState
        {
            get => _at86SetRoleGlowState;
            set
            {
                _at86SetRoleGlowState = value;
                NotifyOfPropertyChange(nameof(AT86SetRoleGlowState));
            }
        }
        private GlowState _at86SetRoleGlowState;

        public GlowState AT86GetBeaconGlowState
        {
            get => _at86GetBeaconGlowState;
            set
            {
                _at86GetBeaconGlowState = value;
                NotifyOfPropertyChange(nameof(AT86GetBeaconGlowState));
            }
        }
        private GlowState _at86GetBeaconGlowState;

        public GlowState AT86StartContinuousFrameGlowState
        {
            get => _at86StartContinuousFrameGlowState;
            set
            {
                _at86StartContinuousFrameGlowState = value;
                NotifyOfPropertyChange(nameof(AT86StartContinuousFrameGlowState));
            }
        }
        private GlowState _at86StartContinuousFrameGlowState;

        public GlowState GetBackboneTxPowerGlowState
        {
            get => _GetBackboneTxPowerGlowState;
            set
            {
                _GetBackboneTxPowerGlowState = value;
                NotifyOfPropertyChange(nameof(GetBackboneTxPowerGlowState));
            }
        }
        private GlowState _GetBackboneTxPowerGlowState;

        public GlowState SetBackboneTxPowerGlowState
        {
            get => _SetBackboneTxPowerGlowState;
            set
            {
                _SetBackboneTxPowerGlowState = value;
                NotifyOfPropertyChange(nameof(SetBackboneTxPowerGlowState));
            }
        }
        private GlowState _SetBackboneTxPowerGlowState;

        public GlowState GetBackboneNodeTableGlowState
        {
            get => _getBackboneNodeTableGlowState;
            set
            {
                _getBackboneNodeTableGlowState = value;
                NotifyOfPropertyChange(nameof(GetBackboneNodeTableGlowState));
            }
        }
        private GlowState _getBackboneNodeTableGlowState;

        /// <summary>
        /// Set to Anim by add, edit, delete and row select, and to Success or Error by the upload.
        /// </summary>
        public GlowState SetBackboneNodeTableGlowState
        {
            get => _setBackboneNodeTableGlowState;
            set
            {
                _setBackboneNodeTableGlowState = value;
                NotifyOfPropertyChange(nameof(SetBackboneNodeTableGlowState));
            }
        }
        private GlowState _setBackboneNodeTableGlowState;

        public GlowState AddBackboneNodeGlowState
        {
            get => _addBackboneNodeGlowState;
            set
            {
                _addBackboneNodeGlowState = value;
                NotifyOfPropertyChange(nameof(AddBackboneNodeGlowState));
            }
        }
        private GlowState _addBackboneNodeGlowState;

        public GlowState EditBackboneNodeGlowState
        {
            get => _editBackboneNodeGlowState;
            set
            {
                _editBackboneNodeGlowState = value;
                NotifyOfPropertyChange(nameof(EditBackboneNodeGlowState));
            }
        }
        private GlowState _editBackboneNodeGlowState;

        public GlowState DeleteBackboneNodeGlowState
        {
            get => _deleteBackboneNodeGlowState;
            set
            {
                _deleteBackboneNodeGlowState = value;
                NotifyOfPropertyChange(nameof(DeleteBackboneNodeGlowState));
            }
        }
        private GlowState _deleteBackboneNodeGlowState;
        #endregion Members
    }
}

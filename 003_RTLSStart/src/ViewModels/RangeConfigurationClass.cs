/*
 * Reads and writes one radio's ranging role, its responder number with group ID, and its range
 * configuration through RTLSFunctions calls, sending each call with the relay setting held in
 * GlobalRelay. The radio is fixed at construction. Each of the three groups has a busy flag, and
 * changing it re-raises that group's two Can properties so Caliburn.Micro can disable the get and
 * set actions while a call is running. Every reply is checked in the same order: library error
 * code, then timeout, then the device's result flag. Each outcome sets a per-action glow state and
 * publishes a StatusClass message on the UI thread. The role, responder and configuration set
 * actions each follow up with the matching get, so the shown values come back from the device;
 * RefreshTask runs all three gets in turn.
 */
using Caliburn.Micro;
using Effects;
using RTLSStart.Classes;
using RTLSStart.Globals;
using System.Linq;
using System.Threading.Tasks;
using static RTLSStart.Globals.RTLSFunctions;
using static Effects.GlowBehavior;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// Bound properties hold the values being edited or last read back. The set calls send the
    /// private backing fields rather than the nullable wrappers, so a cleared input is sent as
    /// zero.
    /// </summary>
    internal class RangeConfigurationClass : PropertyChangedBase
    {
        /// <summary>
        /// Used to publish every status message, and in the constructor to subscribe this instance
        /// on the UI thread.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Shared relay settings. Relay is passed to every device call. IsRelay and DestinationMAC
        /// decide whether a get reply is accepted.
        /// </summary>
        private readonly GlobalRelay _globalRelay;
        /// <summary>
        /// Picks the device function family. DW1000A selects the A calls, and any other value
        /// reaches the B calls through the default label.
        /// </summary>
        private readonly RTLSLib.tDW1000Number _dw1000Number;

        /// <summary>
        /// True from the start of a ranging-role get or set, including the read-back after a set,
        /// until the work ends. The setter acts only when the value flips, and then also re-raises
        /// both Can properties, because they are computed from this field.
        /// </summary>
        private bool _getSetRangingRoleIsBusy;
        public bool GetSetRangingRoleIsBusy
        {
            get { return _getSetRangingRoleIsBusy; }
            set
            {
                if (_getSetRangingRoleIsBusy != value)
                {
                    _getSetRangingRoleIsBusy = value;

                    NotifyOfPropertyChange(() => GetSetRangingRoleIsBusy);
                    NotifyOfPropertyChange(() => CanGetRangingRole);
                    NotifyOfPropertyChange(() => CanSetRangingRole);
                }
            }
        }
        /// <summary>
        /// Unlike the numeric properties, this setter raises a change even when the value is the
        /// same. It is the value SetRangingRoleTask sends, and a successful GetRangingRoleTask
        /// overwrites it.
        /// </summary>
        private RTLSLib.tRangingRole _rangingRole;
        public RTLSLib.tRangingRole RangingRole
        {
            get { return _rangingRole; }
            set
            {
                _rangingRole = value;

                NotifyOfPropertyChange(() => RangingRole);
                NotifyOfPropertyChange(() => CanSetRangingRole);
            }
        }

        /// <summary>
        /// Guards the responder number and group ID pair as one unit, since both travel in a single
        /// device value.
        /// </summary>
        private bool _getSetResponderNumberIsBusy;
        public bool GetSetResponderNumberIsBusy
        {
            get { return _getSetResponderNumberIsBusy; }
            set
            {
                if (_getSetResponderNumberIsBusy != value)
                {
                    _getSetResponderNumberIsBusy = value;

                    NotifyOfPropertyChange(() => GetSetResponderNumberIsBusy);
                    NotifyOfPropertyChange(() => CanGetResponderNumber);
                    NotifyOfPropertyChange(() => CanSetResponderNumber);
                }
            }
        }
        /// <summary>
        /// Holds the low 16 bits of the device's responder number. GetResponderNumberTask splits
        /// that value, and SetResponderNumberTask packs it again.
        /// </summary>
        private ushort _responderNumber;
        /// <summary>
        /// Nullable so a bound input can be emptied. A null write stores 0, and the getter then
        /// returns 0, never null. A null write while the field is already 0 raises no change. The
        /// same rule holds for every nullable property below.
        /// </summary>
        public ushort? ResponderNumber
        {
            get { return _responderNumber; }
            set
            {
                ushort newValue = value ?? default;

                if (_responderNumber != newValue)
                {
                    _responderNumber = newValue;

                    NotifyOfPropertyChange(() => ResponderNumber);
                }
            }
        }
        /// <summary>
        /// Holds the high 16 bits of the same device value. For example, a read value of 0x00020005
        /// shows as ResponderNumber 5 and ResponderGroupID 2.
        /// </summary>
        private ushort _responderGroupID;
        public ushort? ResponderGroupID
        {
            get { return _responderGroupID; }
            set
            {
                ushort newValue = value ?? default;

                if (_responderGroupID != newValue)
                {
                    _responderGroupID = newValue;

                    NotifyOfPropertyChange(() => ResponderGroupID);
                }
            }
        }

        /// <summary>
        /// One flag covers all thirteen range-configuration properties below, because they are read
        /// and written in one call.
        /// </summary>
        private bool _getSetRangeConfigurationIsBusy;
        public bool GetSetRangeConfigurationIsBusy
        {
            get { return _getSetRangeConfigurationIsBusy; }
            set
            {
                if (_getSetRangeConfigurationIsBusy != value)
                {
                    _getSetRangeConfigurationIsBusy = value;

                    NotifyOfPropertyChange(() => GetSetRangeConfigurationIsBusy);
                    NotifyOfPropertyChange(() => CanGetRangeConfiguration);
                    NotifyOfPropertyChange(() => CanSetRangeConfiguration);
                }
            }
        }
        /// <summary>
        /// The only non-nullable member of the configuration group. It is an enum, so the
        /// null-to-zero rule does not apply and the equality check alone prevents redundant
        /// notifications.
        /// </summary>
        private RTLSLib.tChannelMode _channelMode;
        public RTLSLib.tChannelMode ChannelMode
        {
            get { return _channelMode; }
            set
            {
                if (_channelMode != value)
                {
                    _channelMode = value;

                    NotifyOfPropertyChange(() => ChannelMode);
                }
            }
        }
        /// <summary>
        /// This and the eleven numeric properties after it keep the same width as the arguments
        /// sent to the device: ushort, uint or byte. A successful GetRangeConfigurationTask fills
        /// them all at once.
        /// </summary>
        private ushort _discoveryTimeout;
        public ushort? DiscoveryTimeout
        {
            get { return _discoveryTimeout; }
            set
            {
                ushort newValue = value ?? default;

                if (_discoveryTimeout != newValue)
                {
                    _discoveryTimeout = newValue;

                    NotifyOfPropertyChange(() => DiscoveryTimeout);
                }
            }
        }
        private uint _rangeInitToPollDelay;
        public uint? RangeInitToPollDelay
        {
            get { return _rangeInitToPollDelay; }
            set
            {
                uint newValue = value ?? default;

                if (_rangeInitToPollDelay != newValue)
                {
                    _rangeInitToPollDelay = newValue;

                    NotifyOfPropertyChange(() => RangeInitToPollDelay);
                }
            }
        }
        private uint _finalToPollDelay;
        public uint? FinalToPollDelay
        {
            get { return _finalToPollDelay; }
            set
            {
                uint newValue = value ?? default;

                if (_finalToPollDelay != newValue)
                {
                    _finalToPollDelay = newValue;

                    NotifyOfPropertyChange(() => FinalToPollDelay);
                }
            }
        }
        /// <summary>
        /// As a byte, this holds 0 to 255. A null write sends 0 on the next set.
        /// </summary>
        private byte _rangeRepetitions;
        public byte? RangeRepetitions
        {
            get { return _rangeRepetitions; }
            set
            {
                byte newValue = value ?? default;

                if (_rangeRepetitions != newValue)
                {
                    _rangeRepetitions = newValue;

                    NotifyOfPropertyChange(() => RangeRepetitions);
                }
            }
        }
        private byte _blinkRepetitions;
        public byte? BlinkRepetitions
        {
            get { return _blinkRepetitions; }
            set
            {
                byte newValue = value ?? default;

                if (_blinkRepetitions != newValue)
                {
                    _blinkRepetitions = newValue;

                    NotifyOfPropertyChange(() => BlinkRepetitions);
                }
            }
        }
        private uint _pollTxToRxDelay;
        public uint? PollTxToRxDelay
        {
            get { return _pollTxToRxDelay; }
            set
            {
                uint newValue = value ?? default;

                if (_pollTxToRxDelay != newValue)
                {
                    _pollTxToRxDelay = newValue;

                    NotifyOfPropertyChange(() => PollTxToRxDelay);
                }
            }
        }
        private uint _blinkTxToRxDelay;
        public uint? BlinkTxToRxDelay
        {
            get { return _blinkTxToRxDelay; }
            set
            {
                uint newValue = value ?? default;

                if (_blinkTxToRxDelay != newValue)
                {
                    _blinkTxToRxDelay = newValue;

                    NotifyOfPropertyChange(() => BlinkTxToRxDelay);
                }
            }
        }
        private uint _responseRxToTxDelay;
        public uint? ResponseRxToTxDelay
        {
            get { return _responseRxToTxDelay; }
            set
            {
                uint newValue = value ?? default;

                if (_responseRxToTxDelay != newValue)
                {
                    _responseRxToTxDelay = newValue;

                    NotifyOfPropertyChange(() => ResponseRxToTxDelay);
                }
            }
        }
        /// <summary>
        /// Sent by SetRangeConfigurationTask as a ushort, so it holds 0 to 65535.
        /// </summary>
        private ushort _antennaDelay;
        public ushort? AntennaDelay
        {
            get { return _antennaDelay; }
            set
            {
                ushort newValue = value ?? default;

                if (_antennaDelay != newValue)
                {
                    _antennaDelay = newValue;

                    NotifyOfPropertyChange(() => AntennaDelay);
                }
            }
        }
        private byte _activityCode;
        public byte? ActivityCode
        {
            get { return _activityCode; }
            set
            {
                byte newValue = value ?? default;

                if (_activityCode != newValue)
                {
                    _activityCode = newValue;

                    NotifyOfPropertyChange(() => ActivityCode);
                }
            }
        }
        private ushort _activityParameter;
        public ushort? ActivityParameter
        {
            get { return _activityParameter; }
            set
            {
                ushort newValue = value ?? default;

                if (_activityParameter != newValue)
                {
                    _activityParameter = newValue;

                    NotifyOfPropertyChange(() => ActivityParameter);
                }
            }
        }
        /// <summary>
        /// The last of the thirteen configuration values, and the last argument before the relay in
        /// the set call.
        /// </summary>
        private byte _anchorCount;
        public byte? AnchorCount
        {
            get { return _anchorCount; }
            set
            {
                byte newValue = value ?? default;

                if (_anchorCount != newValue)
                {
                    _anchorCount = newValue;

                    NotifyOfPropertyChange(() => AnchorCount);
                }
            }
        }

        /// <summary>
        /// The seven glow states, one per action, are set to Success or Error after each call.
        /// Their setters raise a change on every write, so writing the same state twice still
        /// reaches the binding. A get reply rejected by the relay check leaves its glow state
        /// unchanged.
        /// </summary>
        private GlowState _getRangingRoleGlowState;
        public GlowState GetRangingRoleGlowState
        {
            get { return _getRangingRoleGlowState; }
            set
            {
                _getRangingRoleGlowState = value;

                NotifyOfPropertyChange(() => GetRangingRoleGlowState);
            }
        }
        private GlowState _setRangingRoleGlowState;
        public GlowState SetRangingRoleGlowState
        {
            get { return _setRangingRoleGlowState; }
            set
            {
                _setRangingRoleGlowState = value;

                NotifyOfPropertyChange(() => SetRangingRoleGlowState);
            }
        }
        /// <summary>
        /// Only SetRangingEventTask writes this state. The action has no get counterpart, so no
        /// matching Get glow state exists.
        /// </summary>
        private GlowState _setRangingEventGlowState;
        public GlowState SetRangingEventGlowState
        {
            get { return _setRangingEventGlowState; }
            set
            {
                _setRangingEventGlowState = value;

                NotifyOfPropertyChange(() => SetRangingEventGlowState);
            }
        }
        private GlowState _getResponderNumberGlowState;
        public GlowState GetResponderNumberGlowState
        {
            get { return _getResponderNumberGlowState; }
            set
            {
                _getResponderNumberGlowState = value;

                NotifyOfPropertyChange(() => GetResponderNumberGlowState);
            }
        }
        private GlowState _setResponderNumberGlowState;
        public GlowState SetResponderNumberGlowState
        {
            get { return _setResponderNumberGlowState; }
            set
            {
                _setResponderNumberGlowState = value;

                NotifyOfPropertyChange(() => SetResponderNumberGlowState);
            }
        }
        private GlowState _getRangeConfigurationGlowState;
        public GlowState GetRangeConfigurationGlowState
        {
            get { return _getRangeConfigurationGlowState; }
            set
            {
                _getRangeConfigurationGlowState = value;

                NotifyOfPropertyChange(() => GetRangeConfigurationGlowState);
            }
        }
        private GlowState _setRangeConfigurationGlowState;
        public GlowState SetRangeConfigurationGlowState
        {
            get { return _setRangeConfigurationGlowState; }
            set
            {
                _setRangeConfigurationGlowState = value;

                NotifyOfPropertyChange(() => SetRangeConfigurationGlowState);
            }
        }

        /// <summary>
        /// By Caliburn.Micro's Can-prefix convention, these guard the actions with the same name.
        /// Each get and set pair reads the same busy flag, so a group's actions are enabled and
        /// disabled together. SetRangingEvent has no such guard.
        /// </summary>
        public bool CanGetRangingRole
        {
            get { return !_getSetRangingRoleIsBusy; }
        }
        public bool CanSetRangingRole
        {
            get { return !_getSetRangingRoleIsBusy; }
        }
        public bool CanGetResponderNumber
        {
            get { return !_getSetResponderNumberIsBusy; }
        }
        public bool CanSetResponderNumber
        {
            get { return !_getSetResponderNumberIsBusy; }
        }
        public bool CanGetRangeConfiguration
        {
            get { return !_getSetRangeConfigurationIsBusy; }
        }
        public bool CanSetRangeConfiguration
        {
            get { return !_getSetRangeConfigurationIsBusy; }
        }

        /// <summary>
        /// Subscribes on the UI thread so aggregator traffic for this instance is dispatched there,
        /// matching the UI-thread publishing used for status messages.
        /// </summary>
        public RangeConfigurationClass(IEventAggregator eventAggregator, GlobalRelay globalRelay, RTLSLib.tDW1000Number dw1000Number)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.SubscribeOnUIThread(this);

            _globalRelay = globalRelay;
            _dw1000Number = dw1000Number;
        }

        /// <summary>
        /// This is async void because it is a bound UI action with no caller to await it. The busy
        /// flag stays set across the whole awaited task, so the role actions remain disabled until
        /// the reply is handled.
        /// </summary>
        public async void GetRangingRole()
        {
            GetSetRangingRoleIsBusy = true;

            await GetRangingRoleTask();

            GetSetRangingRoleIsBusy = false;
        }
        /// <summary>
        /// Fetches the role from the selected radio and applies it to RangingRole only if the reply
        /// passes every check. Both GetRangingRole and the read-back in SetRangingRole use this
        /// method.
        /// </summary>
        private async Task GetRangingRoleTask()
        {
            ResultClass<StructGetRangingRole> dw1000Result;

            // The A and B calls return the same result type. Only the function family differs, and
            // that is chosen by the number fixed in the constructor.
            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        dw1000Result = await GetRangingRoleDW1000ATask(_globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await GetRangingRoleDW1000BTask(_globalRelay.Relay);

                        break;
                    }
            }

            // Checks run from outer to inner: the library error code, then the timeout, then the
            // device's own result flag. Each failure sets Error and publishes a message that names
            // the failing stage and its code.
            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        // Accepts the reply only if it came from the expected path. In relay mode,
                        // the reply must carry relay data whose source MAC matches DestinationMAC
                        // byte for byte. Without a relay, it must carry none. If neither holds,
                        // the reply is dropped with no property, glow or status change.
                        if ((_globalRelay.IsRelay == true && dw1000Result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(dw1000Result.Result.Relay.stSourceAddress.rgubMAC64)) ||
                            (_globalRelay.IsRelay == false && dw1000Result.Result.Relay == null))
                        {
                            // Goes through the property setter so bindings and CanSetRangingRole
                            // are notified.
                            RangingRole = dw1000Result.Result.RangingRole;

                            GetRangingRoleGlowState = GlowState.Success;

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingRole: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetRangingRoleGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingRole: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetRangingRoleGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingRole: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetRangingRoleGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingRole: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Sends the bound role and then reads it back under one busy period. The displayed role
        /// therefore ends up as the device's value, or as the previous value if the read-back
        /// fails.
        /// </summary>
        public async void SetRangingRole()
        {
            GetSetRangingRoleIsBusy = true;

            await SetRangingRoleTask();

            await GetRangingRoleTask();

            GetSetRangingRoleIsBusy = false;
        }
        /// <summary>
        /// Sends the current value of _rangingRole. Set replies are judged only by the three
        /// checks; unlike the gets, they are not compared against the relay source.
        /// </summary>
        private async Task SetRangingRoleTask()
        {
            ResultClass<StructSetRangingRole> dw1000Result;

            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        // The relay argument comes last for both the A and B calls.
                        dw1000Result = await SetRangingRoleDW1000ATask(_rangingRole, _globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await SetRangingRoleDW1000BTask(_rangingRole, _globalRelay.Relay);

                        break;
                    }
            }

            // The same three-stage check as the gets, with messages prefixed SetRangingRole so the
            // status line shows which action failed.
            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        SetRangingRoleGlowState = GlowState.Success;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetRangingRole: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetRangingRoleGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetRangingRole: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetRangingRoleGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetRangingRole: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetRangingRoleGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetRangingRole: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Has no busy flag, no Can guard and no read-back. Nothing disables this action while a
        /// call is in progress, and its only feedback is the glow state and status message.
        /// </summary>
        public async void SetRangingEvent()
        {
            await SetRangingEventTask();
        }
        /// <summary>
        /// Takes no value apart from the relay. The outcome is reported with the same three-stage
        /// check as the other set calls.
        /// </summary>
        private async Task SetRangingEventTask()
        {
            ResultClass<StructSetRangingEvent> dw1000Result;

            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        dw1000Result = await SetRangingEventDW1000ATask(_globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await SetRangingEventDW1000BTask(_globalRelay.Relay);

                        break;
                    }
            }

            // Only SetRangingEventGlowState and a status message change here; no bound value is
            // touched.
            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        SetRangingEventGlowState = GlowState.Success;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetRangingEvent: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetRangingEventGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetRangingEvent: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetRangingEventGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetRangingEvent: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetRangingEventGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetRangingEvent: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// The responder pair shares one busy flag, so both of its actions stay disabled until this
        /// read completes.
        /// </summary>
        public async void GetResponderNumber()
        {
            GetSetResponderNumberIsBusy = true;

            await GetResponderNumberTask();

            GetSetResponderNumberIsBusy = false;
        }
        /// <summary>
        /// Reads one combined value and splits it into ResponderNumber and ResponderGroupID. Both
        /// SetResponderNumber and RefreshTask reuse this method.
        /// </summary>
        private async Task GetResponderNumberTask()
        {
            ResultClass<StructGetResponderNumber> dw1000Result;

            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        dw1000Result = await GetResponderNumberDW1000ATask(_globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await GetResponderNumberDW1000BTask(_globalRelay.Relay);

                        break;
                    }
            }

            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        // Uses the same relay-source acceptance rule as GetRangingRoleTask. A
                        // mismatched reply leaves both halves unchanged.
                        if ((_globalRelay.IsRelay == true && dw1000Result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(dw1000Result.Result.Relay.stSourceAddress.rgubMAC64)) ||
                            (_globalRelay.IsRelay == false && dw1000Result.Result.Relay == null))
                        {
                            // The mask keeps bits 0 to 15. For 0x00020005, this gives 0x0005,
                            // which is 5.
                            ResponderNumber = (ushort)(dw1000Result.Result.ResponderNumber & 0xFFFF);
                            // Shifting right by 16 and masking keeps bits 16 to 31. For
                            // 0x00020005, this gives 0x0002, which is 2.
                            ResponderGroupID = (ushort)((dw1000Result.Result.ResponderNumber >> 16) & 0xFFFF);

                            GetResponderNumberGlowState = GlowState.Success;

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetResponderNumber: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetResponderNumberGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetResponderNumber: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetResponderNumberGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetResponderNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetResponderNumberGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetResponderNumber: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Writes the packed pair and then reads it back, so both fields show what the device
        /// returns.
        /// </summary>
        public async void SetResponderNumber()
        {
            GetSetResponderNumberIsBusy = true;

            await SetResponderNumberTask();

            await GetResponderNumberTask();

            GetSetResponderNumberIsBusy = false;
        }
        /// <summary>
        /// Packs the two 16-bit fields into one value. It sends the backing fields, so an emptied
        /// input goes out as 0 in its half.
        /// </summary>
        private async Task SetResponderNumberTask()
        {
            ResultClass<StructSetResponderNumber> dw1000Result;

            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        // The group ID is cast to uint before the shift, so the combined value is
                        // a uint. For number 5 and group 2: 2 << 16 is 0x00020000, and OR 5 gives
                        // 0x00020005.
                        dw1000Result = await SetResponderNumberDW1000ATask(_responderNumber | ((uint)_responderGroupID << 16), _globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await SetResponderNumberDW1000BTask(_responderNumber | ((uint)_responderGroupID << 16), _globalRelay.Relay);

                        break;
                    }
            }

            // A successful reply only means the device accepted the write. The values shown
            // afterward come from the read-back that SetResponderNumber performs next.
            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        SetResponderNumberGlowState = GlowState.Success;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetResponderNumber: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetResponderNumberGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetResponderNumber: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetResponderNumberGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetResponderNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetResponderNumberGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetResponderNumber: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Guards all thirteen configuration properties for the duration of the read.
        /// </summary>
        public async void GetRangeConfiguration()
        {
            GetSetRangeConfigurationIsBusy = true;

            await GetRangeConfigurationTask();

            GetSetRangeConfigurationIsBusy = false;
        }
        /// <summary>
        /// Reads the whole configuration in one call and spreads it across the thirteen properties.
        /// SetRangeConfiguration and RefreshTask both reuse this method.
        /// </summary>
        private async Task GetRangeConfigurationTask()
        {
            ResultClass<StructGetRangeConfiguration> dw1000Result;

            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        dw1000Result = await GetRangeConfigurationDW1000ATask(_globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await GetRangeConfigurationDW1000BTask(_globalRelay.Relay);

                        break;
                    }
            }

            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        // Uses the same relay-source acceptance rule as the other gets. A rejected
                        // reply leaves every configuration value as it was.
                        if ((_globalRelay.IsRelay == true && dw1000Result.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(dw1000Result.Result.Relay.stSourceAddress.rgubMAC64)) ||
                            (_globalRelay.IsRelay == false && dw1000Result.Result.Relay == null))
                        {
                            // Each assignment goes through its property setter, so only fields
                            // that differ from the current value raise a change notification.
                            ChannelMode = dw1000Result.Result.ChannelMode;
                            DiscoveryTimeout = dw1000Result.Result.DiscoveryTimeout;
                            RangeInitToPollDelay = dw1000Result.Result.RangeInitToPollDelay;
                            FinalToPollDelay = dw1000Result.Result.FinalToPollDelay;
                            RangeRepetitions = dw1000Result.Result.RangeRepetitions;
                            BlinkRepetitions = dw1000Result.Result.BlinkRepetitions;
                            PollTxToRxDelay = dw1000Result.Result.PollTxToRxDelay;
                            BlinkTxToRxDelay = dw1000Result.Result.BlinkTxToRxDelay;
                            ResponseRxToTxDelay = dw1000Result.Result.ResponseRxToTxDelay;
                            AntennaDelay = dw1000Result.Result.AntennaDelay;
                            ActivityCode = dw1000Result.Result.ActivityCode;
                            ActivityParameter = dw1000Result.Result.ActivityParameter;
                            AnchorCount = dw1000Result.Result.AnchorCount;

                            // This is set only after all thirteen values are assigned, so Success
                            // never appears with a partially applied reply.
                            GetRangeConfigurationGlowState = GlowState.Success;

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangeConfiguration: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetRangeConfigurationGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangeConfiguration: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetRangeConfigurationGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangeConfiguration: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetRangeConfigurationGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangeConfiguration: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// The busy flag covers both the write and the read-back, so the configuration can't be
        /// edited through the actions in between.
        /// </summary>
        public async void SetRangeConfiguration()
        {
            GetSetRangeConfigurationIsBusy = true;

            await SetRangeConfigurationTask();

            // The thirteen fields are read back after every set, as in the other groups.
            await GetRangeConfigurationTask();

            GetSetRangeConfigurationIsBusy = false;
        }
        /// <summary>
        /// Sends the thirteen fields in the order of the library call.
        /// </summary>
        private async Task SetRangeConfigurationTask()
        {
            ResultClass<StructSetRangeConfiguration> dw1000Result;

            // The A and B calls take the same fourteen arguments: the thirteen backing fields,
            // where any cleared input has become 0, and then the relay.
            switch (_dw1000Number)
            {
                case RTLSLib.tDW1000Number.DW1000A:
                    {
                        dw1000Result = await SetRangeConfigurationDW1000ATask(_channelMode, _discoveryTimeout, _rangeInitToPollDelay, _finalToPollDelay, _rangeRepetitions, _blinkRepetitions, _pollTxToRxDelay, _blinkTxToRxDelay, _responseRxToTxDelay, _antennaDelay, _activityCode, _activityParameter, _anchorCount, _globalRelay.Relay);

                        break;
                    }
                default:
                case RTLSLib.tDW1000Number.DW1000B:
                    {
                        dw1000Result = await SetRangeConfigurationDW1000BTask(_channelMode, _discoveryTimeout, _rangeInitToPollDelay, _finalToPollDelay, _rangeRepetitions, _blinkRepetitions, _pollTxToRxDelay, _blinkTxToRxDelay, _responseRxToTxDelay, _antennaDelay, _activityCode, _activityParameter, _anchorCount, _globalRelay.Relay);

                        break;
                    }
            }

            // A NoError flag means the device accepted the values. The values shown afterward come
            // from the read-back in SetRangeConfiguration.
            if (dw1000Result.KSRErrorCode == RTLSLib.tKSRErrorCode.KSREC_NoError)
            {
                if (!dw1000Result.Timeout)
                {
                    if (dw1000Result.Result.KSRResultFlag == RTLSLib.tKSRResultFlag.NoError)
                    {
                        SetRangeConfigurationGlowState = GlowState.Success;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetRangeConfiguration: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetRangeConfigurationGlowState = GlowState.Error;

                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetRangeConfiguration: Error ({dw1000Result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetRangeConfigurationGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("SetRangeConfiguration: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetRangeConfigurationGlowState = GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetRangeConfiguration: Error ({dw1000Result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Raises all three busy flags before any call, so every guarded action is disabled for the
        /// whole refresh. The gets then run one after another: role, then responder number, then
        /// configuration. Each one reports its own glow state and status message. Unlike the public
        /// actions, this returns a Task, so a caller can await the end of the refresh.
        /// </summary>
        internal async Task RefreshTask()
        {
            GetSetRangingRoleIsBusy = true;
            GetSetResponderNumberIsBusy = true;
            GetSetRangeConfigurationIsBusy = true;

            await GetRangingRoleTask();
            await GetResponderNumberTask();
            await GetRangeConfigurationTask();

            // The flags are cleared only after all three reads finish, so no group is re-enabled
            // while a later read is still pending.
            GetSetRangingRoleIsBusy = false;
            GetSetResponderNumberIsBusy = false;
            GetSetRangeConfigurationIsBusy = false;
        }
    }
}

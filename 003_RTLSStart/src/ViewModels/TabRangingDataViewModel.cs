using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Converters;
using RTLSStart.Globals;
using RTLSStart.Interfaces;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// The ranging data tab (last in the tab order). While ranging runs, it triggers ranging rounds
    /// on the connected node's DW1000A one after another; each reading the node reports is shown
    /// in the tree tag -> localisation -> anchor and handed to the room layout tab.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabRangingDataViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly TabRangingDataVisualViewModel _tabRangingDataVisualViewModel;

        private bool _isEnabled;
        private bool _rangingIsRunning;
        private bool _rangingIsCanceled;
        private string _rangingStatus;
        private GlowBehavior.GlowState _startRangingGlowState;
        private GlowBehavior.GlowState _stopRangingGlowState;

        public override bool IsBusy { get; set; }
        public override string Abbreviation { get; set; } = "RAD";
        public override string DisplayName { get; set; } = "Ranging data";

        /// <summary>
        /// The tab is enabled while a node is connected.
        /// </summary>
        public override bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (!Set(ref _isEnabled, value)) return;
                NotifyOfPropertyChange(() => CanStartRanging);
            }
        }

        /// <summary>
        /// One entry per tag ID.
        /// </summary>
        public BindableCollection<RangingDataLevel1Class> RangingData { get; } = new BindableCollection<RangingDataLevel1Class>();

        /// <summary>
        /// The room layout tab follows it, so its anchors cannot be moved while ranging runs.
        /// </summary>
        public bool RangingIsRunning
        {
            get => _rangingIsRunning;
            set
            {
                if (!Set(ref _rangingIsRunning, value)) return;
                _tabRangingDataVisualViewModel.RangingIsRunning = value;
                NotifyOfPropertyChange(() => CanStartRanging);
                NotifyOfPropertyChange(() => CanStopRanging);
            }
        }

        public bool RangingIsCanceled
        {
            get => _rangingIsCanceled;
            set
            {
                if (!Set(ref _rangingIsCanceled, value)) return;
                NotifyOfPropertyChange(() => CanStopRanging);
            }
        }

        public string RangingStatus
        {
            get => _rangingStatus;
            set => Set(ref _rangingStatus, value);
        }

        public GlowBehavior.GlowState StartRangingGlowState
        {
            get => _startRangingGlowState;
            set => Set(ref _startRangingGlowState, value);
        }

        public GlowBehavior.GlowState StopRangingGlowState
        {
            get => _stopRangingGlowState;
            set => Set(ref _stopRangingGlowState, value);
        }

        public bool CanStartRanging => _isEnabled && !_rangingIsRunning;

        public bool CanStopRanging => _rangingIsRunning && !_rangingIsCanceled;

        [ImportingConstructor]
        public TabRangingDataViewModel(IEventAggregator eventAggregator, TabRangingDataVisualViewModel tabRangingDataVisualViewModel)
        {
            _eventAggregator = eventAggregator;
            // Messages are handled on the UI thread, so IsEnabled changes there for the view.
            _eventAggregator.SubscribeOnUIThread(this);
            _tabRangingDataVisualViewModel = tabRangingDataVisualViewModel;

            // Registers the single handler of the library for the readings of the connected node.
            RTLSFunctions.SetEventHandlerRangingData(EventHandlerRangingData);
        }

        /// <summary>
        /// This is async void because it is bound as a UI command. The running flags are set before
        /// the awaited task and cleared after it.
        /// </summary>
        public async void StartRanging()
        {
            RangingIsCanceled = false;
            RangingIsRunning = true;
            await StartRangingTask();
            RangingIsRunning = false;
        }

        /// <summary>
        /// Signal command that the process shall cancel.
        /// </summary>
        public void StopRanging()
        {
            // Only sets the flag. The running task checks it after the current round.
            RangingIsCanceled = true;
            StopRangingGlowState = GlowBehavior.GlowState.Active;
        }

        /// <summary>
        /// One ranging event per pass on the connected node's DW1000A; the readings arrive through
        /// EventHandlerRangingData. An error code, a timeout or an error flag ends the loop.
        /// </summary>
        private async Task StartRangingTask()
        {
            RangingStatus = "Started";
            StartRangingGlowState = GlowBehavior.GlowState.Active;
            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_rangingStatus, StatusClass.EnumType.Info));

            while (_rangingIsCanceled == false)
            {
                var setRangingEventResult = await RTLSFunctions.SetRangingEventDW1000ATask();
                if (setRangingEventResult.KSRErrorCode != tKSRErrorCode.KSREC_NoError || setRangingEventResult.Timeout || setRangingEventResult.Result.KSRResultFlag != tKSRResultFlag.NoError)
                {
                    RangingStatus = setRangingEventResult.KSRErrorCode != tKSRErrorCode.KSREC_NoError ? $"SetRangingEvent ... error ({setRangingEventResult.KSRErrorCode})"
                        : setRangingEventResult.Timeout ? "SetRangingEvent ... timeout"
                        : $"SetRangingEvent ... error ({setRangingEventResult.Result.KSRResultFlag})";
                    StartRangingGlowState = GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_rangingStatus, StatusClass.EnumType.Error));
                    RangingIsCanceled = true;
                }
                else
                {
                    // The next round follows after a pause, so the tree and the layout can follow.
                    await Task.Delay(100);
                }
            }

            if (StartRangingGlowState == GlowBehavior.GlowState.Active) StartRangingGlowState = GlowBehavior.GlowState.Stop;
            StopRangingGlowState = GlowBehavior.GlowState.Stop;
            RangingStatus = "Stopped";
            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(_rangingStatus, StatusClass.EnumType.Info));
        }

        /// <summary>
        /// Called on the port's thread. The tree is filled on the UI thread: one Level1 per tag ID,
        /// one Level2 per ranging ID (localisation) under it, one Level3 per anchor ID under that,
        /// and the reading by its message format. The reading then goes to the room layout tab.
        /// </summary>
        private void EventHandlerRangingData(RTLSLibDotNet rtlsLib, tRangingData rangingData)
        {
            Execute.OnUIThread(() =>
            {
                var tagID = rangingData.rgubTagID.ToHexString("-");
                var level1 = RangingData.FirstOrDefault(c => c.TagID == tagID);
                if (level1 == null) RangingData.Add(level1 = new RangingDataLevel1Class(rangingData.rgubTagID));
                level1.BatteryVoltage = rangingData.uwBatteryVoltage;
                level1.FirmwareVersion = new VersionClass(rangingData.udwFirmwareVersion);

                var level2 = level1.Localizations.FirstOrDefault(c => c.LocalizationID == rangingData.udwRangingID);
                if (level2 == null) level1.Localizations.Add(level2 = new RangingDataLevel2Class(rangingData.udwRangingID));

                var anchorID = rangingData.rgubAnchorID.ToHexString("-");
                var level3 = level2.Anchors.FirstOrDefault(c => c.AnchorID == anchorID);
                if (level3 == null) level2.Anchors.Add(level3 = new RangingDataLevel3Class(rangingData.rgubAnchorID));

                switch ((MessageFormat)rangingData.udwMessageFormat)
                {
                    case MessageFormat.TOF:
                        level3.RangingDataTOF.Add(new RangingDataTOFClass(rangingData.udwTimeOfFlight, rangingData.udwRangingID, rangingData.udwDateTime));
                        break;
                    case MessageFormat.TDOA:
                        level3.RangingDataTDOA.Add(new RangingDataTDOAClass(rangingData.rgubSynchronisedAnchorID, rangingData.ulwTimeOfArrival, rangingData.udwRangingID, rangingData.udwDateTime, rangingData.swReceiveSignalPower));
                        break;
                    case MessageFormat.AOA:
                        level3.RangingDataAOA.Add(new RangingDataAOAClass(rangingData.swDW1000ADirectPathQIRatio, rangingData.sbDW1000ASHRPhase, rangingData.swDW1000BDirectPathQIRatio, rangingData.sbDW1000BSHRPhase,
                            rangingData.uwDW1000ADW1000BDistance, rangingData.swReceiveSignalPower, rangingData.udwRangingID, rangingData.udwDateTime, rangingData.ubAntennaType));
                        break;
                }

                _tabRangingDataVisualViewModel.AddRangingData(rangingData);
            });
        }

        /// <summary>
        /// Called when the tab closes. It returns only after the ranging loop has stopped.
        /// </summary>
        public async Task OnDeactivateTask()
        {
            if (_rangingIsRunning)
            {
                RangingIsCanceled = true;
                while (_rangingIsRunning)
                {
                    await Task.Delay(100);
                }
            }
        }

        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            IsEnabled = message?.MessageType switch
            {
                MessageClass.EnumMessageType.Connected => true,
                MessageClass.EnumMessageType.Disconnected => false,
                _ => IsEnabled
            };
            return Task.CompletedTask;
        }
    }
}

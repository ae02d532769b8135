/*
 * Drives the main window: it hosts the imported tabs and option tabs, a set of flyouts, a filtered
 * status log and the commands that act on the connected relay. Connected and Disconnected messages
 * from the event aggregator set IsConnected, which enables or disables the configuration, update,
 * factory-default and reboot actions through Caliburn.Micro Can guards. On connect it also queries
 * the relay's MAC addresses into GlobalRelay. Device commands report back by publishing
 * StatusClass items, which return through the same aggregator into the capped status list. Closing
 * takes two passes: the first is cancelled while the active tabs are deactivated, and then the
 * view model closes itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using RTLSLib;
using RTLSStart.Globals;
using RTLSStart.Classes;
using RTLSStart.Interfaces;

namespace RTLSStart.ViewModels
{
    [Export(typeof(WindowMainViewModel))]
    public class WindowMainViewModel : Screen, IHandle<MessageClass>, IHandle<StatusClass>, IHandle<FlyoutBaseViewModel>
    {
        #region Variables

        /// <summary>
        /// Used both to subscribe this instance and to publish command results. OnClose
        /// unsubscribes through it.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        private readonly IDialogCoordinator _dialogCoordinator;
        private string _title = @"RTLS!Start";
        private bool _isConnected;
        private bool _isPaneOpen;
        private TabViewModelClass _item;
        private OptionTabViewModelClass _optionsItem;
        private readonly CollectionViewSource _statusCollectionViewSource;
        private readonly BindableCollection<StatusClass> _status = new BindableCollection<StatusClass>();
        private Brush _background = Brushes.White;
        /// <summary>
        /// These hold the background and four application resources that were in place when
        /// GlobalRelay.IsRelay last turned true, so they can be written back when it turns false.
        /// </summary>
        private Brush _backupBackground;
        private object _backupTextBlockBrush;
        private object _backupMahAppsMetroBrushesToggleSwitchButtonOffBorderBrushWin10;
        private object _backupMahAppsMetroBrushesToggleSwitchButtonThumbIndicatorBrushWin10;
        private object _backupMahAppsMetroBrushesToggleSwitchButtonOnSwitchBrushWin10;

        /// <summary>
        /// _closeRequested makes OnClose start the shutdown task only once. _closeCanClose stays
        /// false until that task has deactivated the tabs, and until then every close attempt is
        /// cancelled.
        /// </summary>
        private bool _closeRequested;
        private bool _closeCanClose;
        #endregion Variables

        #region Properties
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyOfPropertyChange(() => Title);
                }
            }
        }

        public Brush Background
        {
            get { return _background; }
            set
            {
                if (_background != value)
                {
                    _background = value;
                    NotifyOfPropertyChange(() => Background);
                }
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyOfPropertyChange(() => IsConnected);
                    // The five Can properties all return _isConnected and have no setters of their
                    // own. They must be notified here, or the bound actions keep their old enabled
                    // state.
                    NotifyOfPropertyChange(() => CanSaveConfigurationToFile);
                    NotifyOfPropertyChange(() => CanLoadConfigurationFromFile);
                    NotifyOfPropertyChange(() => CanNodeUpdate);
                    NotifyOfPropertyChange(() => CanSetFactoryDefault);
                    NotifyOfPropertyChange(() => CanReboot);
                }
            }
        }

        public bool IsPaneOpen
        {
            get { return _isPaneOpen; }
            set
            {
                if (_isPaneOpen != value)
                {
                    _isPaneOpen = value;
                    NotifyOfPropertyChange(() => IsPaneOpen);
                }
            }
        }

        public GlobalRelay GlobalRelay { get; set; }
        public GlobalNode GlobalNode { get; set; }

        /// <summary>
        /// Caliburn.Micro guard for the SaveConfigurationToFile action. This guard and the four
        /// below all mirror IsConnected.
        /// </summary>
        public bool CanSaveConfigurationToFile
        {
            get { return _isConnected; }
        }

        public bool CanLoadConfigurationFromFile
        {
            get { return _isConnected; }
        }

        public bool CanNodeUpdate
        {
            get { return _isConnected; }
        }

        public bool CanSetFactoryDefault
        {
            get { return _isConnected; }
        }
        public bool CanReboot
        {
            get { return _isConnected; }
        }

        /// <summary>
        /// Set once in the constructor from the imported tabs, sorted by their types through
        /// TabViewModelComparer.
        /// </summary>
        public List<TabViewModelClass> Items { get; }

        public TabViewModelClass Item
        {
            get
            {
                return _item;
            }

            set
            {
                // Selecting a tab closes the pane first. The old item's deactivate task and the
                // new item's activate task are then chained on the thread pool, so within one
                // switch the new tab starts activating only after the old one has finished
                // deactivating.
                IsPaneOpen = false;

                Func<Task> onDeactivate = null;
                if (_item is IDeactivateViewModel onDeactivateViewModel)
                {
                    onDeactivate = onDeactivateViewModel.OnDeactivateTask;
                }

                Func<Task> onActivate = null;
                if (value is IActivateViewModel onActivateViewModel)
                {
                    onActivate = onActivateViewModel.OnActivateTask;
                }

                // The chain is not awaited, so _item changes and Item is notified right away,
                // possibly before either task has run. Assigning the same item again runs its own
                // deactivate and then its activate if it implements both interfaces.
                if (onDeactivate != null || onActivate != null)
                {
                    Task.Run(async () =>
                    {
                        if (onDeactivate != null)
                        {
                            await onDeactivate();
                        }

                        if (onActivate != null)
                        {
                            await onActivate();
                        }
                    });
                }

                _item = value;

                NotifyOfPropertyChange(() => Item);
            }
        }

        public List<OptionTabViewModelClass> OptionsItems { get; }

        public OptionTabViewModelClass OptionsItem
        {
            get
            {
                return _optionsItem;
            }

            set
            {
                // Follows the same sequence as the Item setter, applied to the option tabs: close
                // the pane, chain the old deactivate and the new activate without awaiting them,
                // then store the value and notify.
                IsPaneOpen = false;

                Func<Task> onDeactivate = null;
                if (_optionsItem is IDeactivateViewModel onDeactivateViewModel)
                {
                    onDeactivate = onDeactivateViewModel.OnDeactivateTask;
                }

                Func<Task> onActivate = null;
                if (value is IActivateViewModel onActivateViewModel)
                {
                    onActivate = onActivateViewModel.OnActivateTask;
                }

                if (onDeactivate != null || onActivate != null)
                {
                    Task.Run(async () =>
                    {
                        if (onDeactivate != null)
                        {
                            await onDeactivate();
                        }

                        if (onActivate != null)
                        {
                            await onActivate();
                        }
                    });
                }

                _optionsItem = value;
                NotifyOfPropertyChange(() => OptionsItem);
            }
        }

        /// <summary>
        /// Entries are added or swapped only by the flyout HandleAsync. Nothing in this class
        /// removes an entry except that replacement.
        /// </summary>
        public BindableCollection<FlyoutBaseViewModel> FlyoutViewModels { get; } = new BindableCollection<FlyoutBaseViewModel>();


        /// <summary>
        /// The view the window binds to for the status list. Its filter reads ApplicationSettings
        /// at evaluation time, so it must be refreshed whenever those settings change.
        /// </summary>
        public ICollectionView StatusView
        {
            get { return _statusCollectionViewSource.View; }
        }
        public ApplicationSettings ApplicationSettings { get; set; }
        #endregion Properties
        #region Constructors
        [ImportingConstructor]
        public WindowMainViewModel(IEventAggregator eventAggregator, ApplicationSettings applicationSettings, GlobalRelay globalRelay, IDialogManager dialogManager, IDialogCoordinator dialogCoordinator, GlobalNode globalNode, [ImportMany] IEnumerable<TabViewModelClass> items, [ImportMany] IEnumerable<OptionTabViewModelClass> options)
        {

            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread delivers all three HandleAsync handlers there, and
            // those handlers change bound properties and collections.
            _eventAggregator.SubscribeOnUIThread(this);

            _dialogManager = dialogManager;

            _dialogCoordinator = dialogCoordinator;

            ApplicationSettings = applicationSettings;
            GlobalRelay = globalRelay;
            GlobalNode = globalNode;

            Items = items.OrderBy(c => c.GetType(), new TabViewModelComparer()).ToList();
            // This goes through the Item setter, so the pane is closed and the first tab's
            // activate task starts here. If no tabs were imported, Item stays null. OptionsItem is
            // left unset.
            Item = Items.FirstOrDefault();

            OptionsItems = options.OrderBy(c => c.GetType(), new OptionTabViewModelComparer()).ToList();

            _statusCollectionViewSource = new CollectionViewSource { Source = _status };
            // Keeps only StatusClass items. Error, Info and Warning entries are hidden when their
            // ShowStatus setting is off, Debug entries are always hidden, and any other type
            // passes. Example: with ShowStatusInfo false, an Info entry returns false at the
            // second check, while an Error entry with ShowStatusError true reaches the last line
            // and is shown.
            StatusView.Filter = item =>
            {
                if (item is StatusClass status)
                {
                    if (status.Type == StatusClass.EnumType.Error && !ApplicationSettings.ShowStatusError)
                    {
                        return false;
                    }

                    if (status.Type == StatusClass.EnumType.Info && !ApplicationSettings.ShowStatusInfo)
                    {
                        return false;
                    }

                    if (status.Type == StatusClass.EnumType.Warning && !ApplicationSettings.ShowStatusWarning)
                    {
                        return false;
                    }

                    return status.Type != StatusClass.EnumType.Debug;
                }

                return false;
            };

            // The first handler refreshes the status filter and the second swaps the colour scheme
            // when the relay mode changes.
            ApplicationSettings.PropertyChanged += ApplicationSettings_PropertyChanged;
            GlobalRelay.PropertyChanged += GlobalRelay_PropertyChanged;
        }
        #endregion Constructors

        /// <summary>
        /// Resolves the dialog view model through IoC and awaits the dialog manager. The
        /// CanSaveConfigurationToFile guard allows this only while connected.
        /// </summary>
        public async void SaveConfigurationToFile()
        {
            DialogSaveConfigurationToFileViewModel dialog = IoC.Get<DialogSaveConfigurationToFileViewModel>();
            await _dialogManager.ShowDialogAsync(dialog);
        }

        public async void LoadConfigurationFromFile()
        {
            DialogLoadConfigurationFromFileViewModel dialog = IoC.Get<DialogLoadConfigurationFromFileViewModel>();
            await _dialogManager.ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Asks the Screen to close. OnClose below runs the shutdown sequence and calls this again
        /// once that sequence is done.
        /// </summary>
        public void Close()
        {
            TryCloseAsync();
        }

        public async void NodeUpdate()
        {
            DialogUpdateViewModel dialog = IoC.Get<DialogUpdateViewModel>();
            await _dialogManager.ShowDialogAsync(dialog);
        }

        /// <summary>
        /// Asks for a Yes/No confirmation through the MahApps dialog coordinator. Any result other
        /// than Affirmative does nothing, so the relay is only contacted after an explicit Yes.
        /// </summary>
        public async void SetFactoryDefault()
        {
            MessageDialogResult dialogResult = await _dialogCoordinator.ShowMessageAsync(this, @"Set to factory defaults", @"Are you sure?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = @"Yes", NegativeButtonText = @"No" });
            if (dialogResult == MessageDialogResult.Affirmative)
            {
                await SetFactoryDefaultTask();
            }
        }

        public async void Reboot()
        {
            MessageDialogResult dialogResult = await _dialogCoordinator.ShowMessageAsync(this, @"Reboot", @"Are you sure?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = @"Yes", NegativeButtonText = @"No" });
            if (dialogResult == MessageDialogResult.Affirmative)
            {
                await RebootTask();
            }
        }

        public async void About()
        {
            DialogAboutViewModel dialog = IoC.Get<DialogAboutViewModel>();
            await _dialogManager.ShowDialogAsync(dialog, null, false);
        }

        /// <summary>
        /// Clears the whole list, including entries the filter currently hides.
        /// </summary>
        public void ClearStatus()
        {
            _status.Clear();
        }
        /// <summary>
        /// Rebuilds GlobalRelay's MAC lists after a connection. A query's data is used only if the
        /// call returned no error code, did not time out and the relay reported NoError. If a query
        /// fails, its list stays empty, but GlobalRelay is still updated with that empty list.
        /// </summary>
        private async Task GetSourceMACAddressesTask()
        {
            List<RelayClass> sourceMACs = new List<RelayClass>();
            List<RelayClass> destinationMACs = new List<RelayClass>();

            //Get MAC address of relay
            RTLSFunctions.ResultClass<RTLSFunctions.StructGetAT86MAC> resultATMAC = await RTLSFunctions.GetAT86MACTask(null);
            // On success the relay's own MAC becomes the single source entry, labelled AT86.
            if (resultATMAC.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !resultATMAC.Timeout && resultATMAC.Result.KSRResultFlag == tKSRResultFlag.NoError)
            {
                sourceMACs.Add(new RelayClass("AT86", resultATMAC.Result.MAC));
            }

            //Get active backbone nodes
            RTLSFunctions.ResultClass<RTLSFunctions.StructGetBackboneNodeStates> resultBackbone = await RTLSFunctions.GetBackboneNodeStatesTask(null);
            if (resultBackbone.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !resultBackbone.Timeout && resultBackbone.Result.KSRResultFlag == tKSRResultFlag.NoError)
            {
                // Only backbone nodes in the Active state become destinations, each labelled with
                // stMAC64.ToString("-").
                foreach (tBackboneNodes backboneNode in resultBackbone.Result.BackboneNodes.Where(c => c.enBackboneNodeState == tBackboneNodeState.Active))
                {
                    destinationMACs.Add(new RelayClass(backboneNode.stMAC64.ToString("-") ?? "", backboneNode.stMAC64.rgubMAC64));
                }
            }

            // Whole collections are replaced rather than edited. SourceMAC becomes null when the
            // AT86 query failed, and DestinationMACAsString is set to a fixed literal whatever
            // destinations were found.
            GlobalRelay.SourceMACs = new BindableCollection<RelayClass>(sourceMACs);
            GlobalRelay.SourceMAC = GlobalRelay.SourceMACs.FirstOrDefault();
            GlobalRelay.DestinationMACs = new BindableCollection<RelayClass>(destinationMACs);
            GlobalRelay.DestinationMACAsString = "00-D0-55-00-00-02-00-00";
        }

        /// <summary>
        /// Checks the result in three layers: the transport error code, then the timeout, then the
        /// relay's own result flag. Each outcome publishes exactly one StatusClass, which comes
        /// back through the aggregator to this class's status handler and lands in the status list.
        /// </summary>
        private async Task SetFactoryDefaultTask()
        {
            RTLSFunctions.ResultClass<RTLSFunctions.StructSetFactoryDefault> result = await RTLSFunctions.SetFactoryDefaultTask(GlobalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(@"SetFactoryDefault: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        // The device's result flag is formatted into the message, so the user sees
                        // which flag the relay returned rather than a bare failure.
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(string.Format(@"SetFactoryDefault: Error ({0})", result.Result.KSRResultFlag), StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(@"SetFactoryDefault: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(string.Format(@"SetFactoryDefault: Error ({0})", result.KSRErrorCode), StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Makes the same three-layer check as SetFactoryDefaultTask, here for the reboot command
        /// sent to GlobalRelay.Relay.
        /// </summary>
        private async Task RebootTask()
        {
            RTLSFunctions.ResultClass<RTLSFunctions.StructReboot> result = await RTLSFunctions.RebootTask(GlobalRelay.Relay);

            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(@"Reboot: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(string.Format(@"Reboot: Error ({0})", result.Result.KSRResultFlag), StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(@"Reboot: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass(string.Format(@"Reboot: Error ({0})", result.KSRErrorCode), StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// Only the three visibility switches affect the filter. Refreshing re-runs the filter over
        /// every entry, because the filter reads the settings only when it is evaluated.
        /// </summary>
        private void ApplicationSettings_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "ShowStatusInfo":
                case "ShowStatusError":
                case "ShowStatusWarning":
                    StatusView.Refresh();
                    break;
            }
        }

        /// <summary>
        /// When GlobalRelay.IsRelay turns true, the current background and four application-wide
        /// resources are saved and then replaced: the background takes SecondaryHighlightBrush, the
        /// text and toggle-switch brushes turn white and the on-switch brush turns lime. When
        /// IsRelay turns false, the saved objects are written back. Because these live in
        /// Application.Current.Resources, the change reaches everything that references them as
        /// dynamic resources.
        /// </summary>
        private void GlobalRelay_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "IsRelay":
                    if (GlobalRelay.IsRelay)
                    {
                        _backupBackground = Background;
                        _backupTextBlockBrush = Application.Current.Resources["TextBlockBrush"];
                        _backupMahAppsMetroBrushesToggleSwitchButtonOffBorderBrushWin10 = Application.Current.Resources["MahApps.Metro.Brushes.ToggleSwitchButton.OffBorderBrush.Win10"];
                        _backupMahAppsMetroBrushesToggleSwitchButtonThumbIndicatorBrushWin10 = Application.Current.Resources["MahApps.Metro.Brushes.ToggleSwitchButton.ThumbIndicatorBrush.Win10"];
                        _backupMahAppsMetroBrushesToggleSwitchButtonOnSwitchBrushWin10 = Application.Current.Resources["ToggleSwitchOnBrush"];

                        // The as cast yields null if the resource is missing or is not a Brush.
                        Background = Application.Current.Resources["SecondaryHighlightBrush"] as Brush;
                        Application.Current.Resources["TextBlockBrush"] = Brushes.White;
                        Application.Current.Resources["MahApps.Metro.Brushes.ToggleSwitchButton.OffBorderBrush.Win10"] = Brushes.White;
                        Application.Current.Resources["MahApps.Metro.Brushes.ToggleSwitchButton.ThumbIndicatorBrush.Win10"] = Brushes.White;
                        Application.Current.Resources["ToggleSwitchOnBrush"] = Brushes.Lime;
                    }
                    else
                    {
                        Background = _backupBackground;
                        Application.Current.Resources["TextBlockBrush"] = _backupTextBlockBrush;
                        Application.Current.Resources["MahApps.Metro.Brushes.ToggleSwitchButton.OffBorderBrush.Win10"] = _backupMahAppsMetroBrushesToggleSwitchButtonOffBorderBrushWin10;
                        Application.Current.Resources["MahApps.Metro.Brushes.ToggleSwitchButton.ThumbIndicatorBrush.Win10"] = _backupMahAppsMetroBrushesToggleSwitchButtonThumbIndicatorBrushWin10;
                        Application.Current.Resources["ToggleSwitchOnBrush"] = _backupMahAppsMetroBrushesToggleSwitchButtonOnSwitchBrushWin10;
                    }
                    break;
            }
        }

        #region IHandle
        public async Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            // A null message gives a null switch value that matches no case, so the message is
            // ignored.
            switch (message?.MessageType)
            {
                case MessageClass.EnumMessageType.Connected:
                    IsConnected = true;
                    // A blank connection text leaves the current title unchanged.
                    if (!string.IsNullOrWhiteSpace(message.Message))
                    {
                        Title = @"RTLS!Start - " + message.Message;
                    }
                    // Only the connect path queries MAC addresses. Disconnected leaves
                    // GlobalRelay's MAC lists as they were.
                    await GetSourceMACAddressesTask();
                    break;

                case MessageClass.EnumMessageType.Disconnected:
                    IsConnected = false;
                    Title = @"RTLS!Start";

                    break;
            }
        }

        public Task HandleAsync(StatusClass status, CancellationToken cancellationToken)
        {
            // Keeps a rolling window of 10000 entries. Adding the 10001st entry raises the count
            // to 10001, so the oldest entry at index 0 is removed and 10000 remain.
            _status.Add(status);
            if (_status.Count > 10000)
            {
                _status.RemoveAt(0);
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// Only one flyout of each concrete type is ever held. If an existing one has KeepAlive
        /// set, it is kept and the new instance is never added. In that case the kept flyout
        /// gets IsOpen = true instead.
        /// </summary>
        public Task HandleAsync(FlyoutBaseViewModel flyoutViewModel, CancellationToken cancellationToken)
        {
            //Search for FlyoutViewModel
            FlyoutBaseViewModel flyoutBaseViewModel = FlyoutViewModels.FirstOrDefault(c => c.GetType() == flyoutViewModel.GetType());
            // An existing flyout of the same type without KeepAlive is closed, removed and
            // replaced by the incoming instance, which is placed at the end of the collection.
            if (flyoutBaseViewModel != null)
            {
                if (!flyoutBaseViewModel.KeepAlive)
                {
                    flyoutBaseViewModel.IsOpen = false;
                    FlyoutViewModels.Remove(flyoutBaseViewModel);
                    FlyoutViewModels.Add(flyoutViewModel);
                }
                else
                {
                    flyoutViewModel = flyoutBaseViewModel;
                }
            }
            else
            {
                FlyoutViewModels.Add(flyoutViewModel);
            }
            // This line is reached on every path, so the instance that ends up held is opened
            // whether it is new, a replacement or the kept one.
            flyoutViewModel.IsOpen = true;

            return Task.CompletedTask;
        }
        #endregion IHandle

        #region Close/Activate/Deactivate
        public void OnClose(CancelEventArgs cancelEventArgs)
        {
            // Every close attempt is cancelled until the shutdown task has finished. The first
            // attempt also starts that task, which deactivates the current tab and then the
            // current option tab, unsubscribes from the aggregator, allows closing and calls Close
            // again. That second pass is not cancelled, and attempts made while the task runs are
            // simply cancelled.
            if (!_closeCanClose)
            {
                cancelEventArgs.Cancel = true;
            }

            //Shutdown..
            if (!_closeRequested)
            {
                _closeRequested = true;
                Task.Run(async () =>
                {
                    if (_item is IDeactivateViewModel itemDeactivate)
                    {
                        await itemDeactivate.OnDeactivateTask();
                    }
                    if (_optionsItem is IDeactivateViewModel optionsItemDeactivate)
                    {
                        await optionsItemDeactivate.OnDeactivateTask();
                    }

                    // Unsubscribing before the final Close stops further messages from reaching
                    // this view model while the window goes away.
                    _eventAggregator.Unsubscribe(this);
                    _closeCanClose = true;
                    Close();
                });
            }
        }
        #endregion Close/Activate/Deactivate
    }
}

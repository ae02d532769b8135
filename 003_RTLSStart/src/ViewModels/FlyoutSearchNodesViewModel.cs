/*
 * Lists network nodes found by a search in the RTLS library, shown in a modal right-side flyout,
 * and returns the node the user picks. Opening the flyout, seen through its own IsOpen change
 * notification, registers the found-node callback and starts a search; a 10-second timer stops it,
 * and closing stops it at once. Found nodes are merged into Nodes by MAC string. The highlighted
 * MAC is kept in ApplicationSettings so later searches mark that node again and move it to the
 * top. Applying publishes the selected node through the event aggregator and closes the flyout.
 */
using Caliburn.Micro;
using Effects;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RTLSStart.ViewModels
{
    // ReSharper disable once HollowTypeName
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FlyoutSearchNodesViewModel : FlyoutBaseViewModel
    {
        #region Private types
        #endregion

        #region Private types for parameters
        #endregion

        #region Private constants
        #endregion

        #region Static private readonly fields
        #endregion

        #region Static private fields
        #endregion

        #region Private readonly fields
        private readonly IEventAggregator _eventAggregator;
        private readonly ApplicationSettings _applicationSettings;
        #endregion

        #region Private fields
        private bool _isBusy;
        private GlowBehavior.GlowState _searchGlowState;
        private GlowBehavior.GlowState _blinkGlowState;
        private SearchNodeClass _node;
        /// <summary>
        /// Bounds each search to 10 seconds. Its Tick stops the library search and clears IsBusy.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerStop = new DispatcherTimer();
        #endregion

        #region Events
        #endregion

        #region Public routed commands
        #endregion

        #region Ports
        #endregion

        #region Public properties
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                NotifyOfPropertyChange("IsBusy");
            }
        }

        public BindableCollection<SearchNodeClass> Nodes { get; } = new BindableCollection<SearchNodeClass>();

        public SearchNodeClass Node
        {
            get => _node;
            set
            {
                if (_node == value)
                {
                    return;
                }

                _node = value;
                // Changing the selection refreshes both action guards, since they depend on the
                // selected node.
                NotifyOfPropertyChange("Node");
                NotifyOfPropertyChange(() => CanApplyIPAddressSelected);
                NotifyOfPropertyChange(() => CanBlink);
            }
        }

        public GlowBehavior.GlowState SearchGlowState
        {
            get => _searchGlowState;
            set
            {
                _searchGlowState = value;
                NotifyOfPropertyChange("SearchGlowState");
            }
        }

        public GlowBehavior.GlowState BlinkGlowState
        {
            get => _blinkGlowState;
            set
            {
                _blinkGlowState = value;
                NotifyOfPropertyChange("BlinkGlowState");
            }
        }
        #endregion

        #region Constructor, destructor
        // ReSharper disable once TooManyDependencies
        [ImportingConstructor]
        public FlyoutSearchNodesViewModel(IEventAggregator eventAggregator,
                                          ApplicationSettings applicationSettings)
        {
            // The flyout reacts to its own IsOpen changes; see
            // FlyoutSearchNodeViewModelPropertyChanged.
            PropertyChanged += FlyoutSearchNodeViewModelPropertyChanged;

            _eventAggregator = eventAggregator;
            _applicationSettings = applicationSettings;

            _dispatcherTimerStop.Interval = TimeSpan.FromSeconds(10);
            _dispatcherTimerStop.Tick += (_, _) =>
                                         {
                                             _dispatcherTimerStop.Stop();
                                             RTLSLibDotNet.StopSearchNode();
                                             IsBusy = false;
                                         };

            Header = "Search nodes";
            Position = Position.Right;
            IsModal = true;
        }

        ~FlyoutSearchNodesViewModel()
        {
            PropertyChanged -= FlyoutSearchNodeViewModelPropertyChanged;
        }
        #endregion

        #region Public methods
        public void Search()
        {
            // The search runs on a thread-pool thread, so SearchNodes clears Nodes and restarts
            // the stop timer from that thread.
            Task.Run(SearchNodes);
        }

        /// <summary>
        /// With no selected node, null compared with false gives false, so the action is disabled.
        /// </summary>
        public bool CanApplyIPAddressSelected => _node?.IPAddressAsStringHasError == false;

        public void ApplyIPAddressSelected()
        {
            CloseViewModel(_node);
        }

        public void ApplyIPAddress()
        {
            CloseViewModel(_node);
        }

        /// <summary>
        /// Blinking needs the node's MAC, so it is enabled only when the MAC string is filled in.
        /// </summary>
        public bool CanBlink => _node != null && (string.IsNullOrWhiteSpace(_node.MACAddressAsString) == false);

        public void Blink()
        {
            // The second argument is passed to the library unchanged. The returned error code
            // alone picks Success or Error.
            BlinkGlowState = RTLSLibDotNet.BlinkNode(_node.MACAddress, 5) == tKSRErrorCode.KSREC_NoError ? GlowBehavior.GlowState.Success : GlowBehavior.GlowState.Error;
        }
        #endregion

        #region Private methods
        private void SearchNodes()
        {
            IsBusy = true;
            Nodes.Clear();

            // Stopping before starting gives a repeated search a full new 10-second window.
            _dispatcherTimerStop.Stop();
            _dispatcherTimerStop.Start();

            SearchGlowState = RTLSLibDotNet.StartSearchNode() == tKSRErrorCode.KSREC_NoError ? GlowBehavior.GlowState.Success : GlowBehavior.GlowState.Error;
        }

        private void HighlightNode(SearchNodeClass node)
        {
            // Storing the MAC lets ResultHandlerFoundNode mark and re-sort the same node in later
            // searches.
            _applicationSettings.HighlightNode = node.MACAddressAsString;
            // Only one node is highlighted at a time: every entry is compared by MAC string, and
            // the highlighted one is moved to the top.
            Nodes.Apply(c => c.IsHighlighted = c.MACAddressAsString == node.MACAddressAsString);
            Nodes.Move(Nodes.IndexOf(node),
                       0);
        }

        private void UnhighlightNode(SearchNodeClass node)
        {
            _applicationSettings.HighlightNode = null;
            node.IsHighlighted = false;
        }

        private void CloseViewModel(SearchNodeClass node)
        {
            _eventAggregator.PublishOnUIThreadAsync(node);
            IsOpen = false;
        }

        private void OnActivate()
        {
            // The callback is registered before the search starts, so results of this search reach
            // ResultHandlerFoundNode.
            RTLSLibDotNet.SetResultHandlerFoundNode(ResultHandlerFoundNode);
            SearchNodes();
        }

        private void OnDeactivate()
        {
            RTLSLibDotNet.StopSearchNode();
            _dispatcherTimerStop.Stop();
        }

        private void ResultHandlerFoundNode(tFoundNode foundNode)
        {
            // Declared first so the highlight and unhighlight lambdas can capture the variable.
            // They run later and then see the finished node.
            SearchNodeClass newNode = null;
            // Builds the node from the library record: addresses are formatted with IPAddress, and
            // the MAC bytes are copied. The MAC string is uppercase hex pairs joined by dashes, so
            // bytes 00 1A FF give "00-1A-FF".
            newNode = new SearchNodeClass(() => HighlightNode(newNode), () => UnhighlightNode(newNode))
                                      {
                                          HostnameAsString = foundNode.pcHostname,
                                          IPAddressAsString = new System.Net.IPAddress(foundNode.rgubIPAddress).ToString(),
                                          SubnetMaskAsString = new System.Net.IPAddress(foundNode.rgubSubnetMask).ToString(),
                                          GatewayAsString = new System.Net.IPAddress(foundNode.rgubGateway).ToString(),
                                          MACAddress = (byte[])foundNode.rgubMACAddress.Clone(),
                                          MACAddressAsString = foundNode.rgubMACAddress.Aggregate(string.Empty,
                                                                                                  (total,
                                                                                                   current) => $"{total}{current:X2}-").TrimEnd('-'),
                                          DHCP = foundNode.bDHCP > 0,
                                          FirmwareVersion = new VersionClass(foundNode.udwFirmwareVersionHighLowSub, foundNode.udwFirmwareVersionBuild),
                                          Connectable = foundNode.enConnectable
                                      };

            // The MAC string is the identity. A node already listed is kept as it is and the new
            // record is dropped, so repeated answers from one node add no duplicates.
            SearchNodeClass knownNode = Nodes.FirstOrDefault(c => c.MACAddressAsString == newNode.MACAddressAsString);

            if (knownNode == null)
            {
                knownNode = newNode;

                Nodes.Add(knownNode);
            }

            // Reapplies a remembered highlight and moves that node to the top; the move is run on
            // the UI thread.
            if (_applicationSettings.HighlightNode == knownNode.MACAddressAsString)
            {
                knownNode.IsHighlighted = true;

                Execute.OnUIThread(() =>
                                   {
                                       Nodes.Move(Nodes.IndexOf(knownNode),
                                                  0);
                                   });
            }
        }
        #endregion

        #region Event handling
        private void FlyoutSearchNodeViewModelPropertyChanged(object sender,
                                                              System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsOpen changes matter: opening starts a search and closing stops it.
            if (e.PropertyName != "IsOpen")
            {
                return;
            }

            if (IsOpen)
            {
                OnActivate();
            }
            else
            {
                OnDeactivate();
            }
        }
        #endregion

        #region Dispatched event handling
        #endregion

        #region Commands
        #endregion
    }
}

/*
 * Drives a dialog that adds, edits or deletes a node together with its two ranging anchors. The
 * constructor copies the caller's node into a local working node and builds two working anchors
 * from the node's existing ranging instances, or from defaults. Edits therefore stay off the
 * originals until Do copies them back and closes with true, while Cancel and Close discard them.
 * Expanding the search panel or calling RefreshNodes runs a five-second node search through
 * RTLSLibDotNet on a thread-pool task, and ResultHandlerFoundNode adds each reported node to
 * FoundNodes. ApplyNode then copies the selected result's address, hostname and firmware into the
 * working node.
 */
using Caliburn.Micro;
using NLog;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Converters;
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;

namespace RTLSStart.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public partial class DialogAddEditDeleteAnchorViewModel : DialogViewModel<bool>
    {
        #region Variables ..................................................................
        /// <summary>
        /// Working copy that the view binds to; only Do writes its values back to _callbackNode.
        /// </summary>
        private readonly KRTLSNodeClass _node;
        /// <summary>
        /// The caller's node, changed only by Do.
        /// </summary>
        private readonly KRTLSNodeClass _callbackNode;
        /// <summary>
        /// The caller's anchors, null when the node has no such ranging instance; Do skips a null
        /// one.
        /// </summary>
        private readonly RangingAnchorClass _callbackAnchorA;
        private readonly RangingAnchorClass _callbackAnchorB;

        /// <summary>
        /// Always non-null editable anchors, but their changes reach the caller only when the
        /// matching callback anchor exists.
        /// </summary>
        private readonly RangingAnchorClass _anchorA;
        private readonly RangingAnchorClass _anchorB;

        private EnumAddEditDelete _addEditDelete;

        private bool _isExpanded;
        private bool _isSearchBusy;
        /// <summary>
        /// Current selection in the search results; its setter keeps CanApplyNode in step.
        /// </summary>
        private SearchNodeClass _foundNode;

        /// <summary>
        /// Fallback title, kept only if the mode is none of the three named values.
        /// </summary>
        private string _dialogTitle = "AddEditDelete";

        /// <summary>
        /// Raises a change only when the title really differs.
        /// </summary>
        public string DialogTitle
        {
            get => _dialogTitle;
            set
            {
                if (_dialogTitle != value)
                {
                    _dialogTitle = value;
                    NotifyOfPropertyChange(() => DialogTitle);
                }
            }
        }
        #endregion

        #region Enumerations Instances .....................................................
        public enum EnumAddEditDelete { Add, Edit, Delete }
        #endregion


        #region Public Properties ..........................................................

        /// <summary>
        /// Each read of Node, AnchorA or AnchorB also raises a CanDo change, so every binding read
        /// makes the view re-evaluate CanDo.
        /// </summary>
        public KRTLSNodeClass Node
        {
            get
            {
                NotifyOfPropertyChange(() => CanDo);
                return _node;
            }
        }

        public RangingAnchorClass AnchorA
        {
            get
            {
                NotifyOfPropertyChange(() => CanDo);
                return _anchorA;
            }
        }

        public RangingAnchorClass AnchorB
        {
            get
            {
                NotifyOfPropertyChange(() => CanDo);
                return _anchorB;
            }
        }

        public EnumAddEditDelete AddEditDelete
        {
            get => _addEditDelete;
            set
            {
                if (_addEditDelete != value)
                {
                    _addEditDelete = value;
                    NotifyOfPropertyChange(() => AddEditDelete);
                }
            }
        }

        /// <summary>
        /// Validity depends on the connection mode: a backbone-connected node needs only a valid
        /// backbone address and ignores an IP error, otherwise only the IP address error counts.
        /// </summary>
        public bool CanDo => (!_node.IsBackboneConnected && !_node.IPAddressAsStringHasError) ||
                              (_node.IsBackboneConnected && !_node.BackboneAdressHasError);

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    // Opening starts a search, waits 5000 ms and stops it; closing stops at once.
                    // Both run on the thread pool, so search start, stop and list clearing happen
                    // off the calling thread.
                    if (_isExpanded)
                        Task.Run(async () =>
                        {
                            StartSearchForNodes();
                            await Task.Delay(5000);
                            StopSearchForNodes();
                        });
                    else
                        Task.Run(StopSearchForNodes);

                    NotifyOfPropertyChange(() => IsExpanded);
                }
            }
        }

        public bool IsSearchBusy
        {
            get => _isSearchBusy;
            set
            {
                if (_isSearchBusy != value)
                {
                    _isSearchBusy = value;
                    NotifyOfPropertyChange(() => IsSearchBusy);
                    NotifyOfPropertyChange(() => CanRefreshNodes);
                }
            }
        }
        /// <summary>
        /// Disables refresh while a search runs; the IsSearchBusy setter raises this change.
        /// </summary>
        public bool CanRefreshNodes => !_isSearchBusy;
        public bool CanApplyNode => _foundNode != null;


        /// <summary>
        /// Notifies on every set, even with the same value, so CanApplyNode is always re-read.
        /// </summary>
        public SearchNodeClass FoundNode
        {
            get => _foundNode;
            set
            {
                _foundNode = value;
                NotifyOfPropertyChange(() => FoundNode);
                NotifyOfPropertyChange(() => CanApplyNode);
            }
        }

        public BindableCollection<SearchNodeClass> FoundNodes { get; } = new BindableCollection<SearchNodeClass>();

        /// <summary>
        /// True only when the node had that ranging instance at construction.
        /// </summary>
        public bool CanEditInstanceA { get; }
        public bool CanEditInstanceB { get; }
        #endregion


        #region Constructors ...............................................................
        public DialogAddEditDeleteAnchorViewModel(KRTLSNodeClass node, EnumAddEditDelete addEditDelete)
        {
            // The title is the mode's name, e.g. Edit gives "Edit".
            DialogTitle = addEditDelete switch
            {
                EnumAddEditDelete.Add => nameof(EnumAddEditDelete.Add),
                EnumAddEditDelete.Edit => nameof(EnumAddEditDelete.Edit),
                EnumAddEditDelete.Delete => nameof(EnumAddEditDelete.Delete),
                _ => DialogTitle,
            };

            _callbackNode = node;

            AddEditDelete = addEditDelete;

            // Local Copy
            _node = new KRTLSNodeClass
            {
                HostnameAsString = node.HostnameAsString,
                IsBackboneConnected = node.IsBackboneConnected,
                IPAddressAsString = node.IPAddressAsString,
                BackboneAddressAsString = node.BackboneAddressAsString,
                X = node.X,
                Y = node.Y,
                OrientationAngle = node.OrientationAngle,
                DW1000AMAC = node.DW1000AMAC,
                DW1000BMAC = node.DW1000BMAC,
                FirmwareVersion = node.FirmwareVersion,
            };

            // Item2 of the ranging-instance tuple holds the anchor; null means that slot is
            // unused.
            if (node.RangingInstanceA.Item2 != null)
            {
                _callbackAnchorA = node.RangingInstanceA.Item2;
                CanEditInstanceA = true;
            }

            if (node.RangingInstanceB.Item2 != null)
            {
                _callbackAnchorB = node.RangingInstanceB.Item2;
                CanEditInstanceB = true;
            }

            // Built against the caller's node, not the copy; with no existing anchor the ID is
            // null and the defaults are group 0, responder 0 and all ranging modes off.
            _anchorA = new RangingAnchorClass(_callbackAnchorA?.AnchorID, node)
            {
                SynchronisedAnchorID = _callbackAnchorA?.SynchronisedAnchorID,
                GroupNumber = _callbackAnchorA?.GroupNumber ?? 0,
                ResponderNumber = _callbackAnchorA?.ResponderNumber ?? 0,
                TOFActive = _callbackAnchorA?.TOFActive ?? false,
                TDOAActive = _callbackAnchorA?.TDOAActive ?? false,
                AOAActive = _callbackAnchorA?.AOAActive ?? false,
            };

            // Defaults responder number to 1, so a fresh A/B pair gets distinct responders 0 and
            // 1.
            _anchorB = new RangingAnchorClass(_callbackAnchorB?.AnchorID, node)
            {
                SynchronisedAnchorID = _callbackAnchorB?.SynchronisedAnchorID,
                GroupNumber = _callbackAnchorB?.GroupNumber ?? 0,
                ResponderNumber = _callbackAnchorB?.ResponderNumber ?? 1,
                TOFActive = _callbackAnchorB?.TOFActive ?? false,
                TDOAActive = _callbackAnchorB?.TDOAActive ?? false,
                AOAActive = _callbackAnchorB?.AOAActive ?? false,
            };
        }
        #endregion


        #region Public Methods .............................................................
        /// <summary>
        /// Writes every node field back, then the anchor settings for existing anchors only;
        /// AnchorID and SynchronisedAnchorID are not copied back.
        /// </summary>
        public void Do()
        {
            _callbackNode.HostnameAsString = _node.HostnameAsString;
            _callbackNode.IsBackboneConnected = _node.IsBackboneConnected;
            _callbackNode.IPAddressAsString = _node.IPAddressAsString;
            _callbackNode.BackboneAddressAsString = _node.BackboneAddressAsString;

            _callbackNode.X = _node.X;
            _callbackNode.Y = _node.Y;
            _callbackNode.OrientationAngle = _node.OrientationAngle;
            _callbackNode.DW1000AMAC = _node.DW1000AMAC;
            _callbackNode.DW1000BMAC = _node.DW1000BMAC;
            _callbackNode.FirmwareVersion = _node.FirmwareVersion;

            // Anchors absent from the original node are not created here, so edits made to them
            // are dropped.
            if (_callbackAnchorA != null)
            {
                _callbackAnchorA.GroupNumber = _anchorA.GroupNumber;
                _callbackAnchorA.ResponderNumber = _anchorA.ResponderNumber;
                _callbackAnchorA.TOFActive = _anchorA.TOFActive;
                _callbackAnchorA.TDOAActive = _anchorA.TDOAActive;
                _callbackAnchorA.AOAActive = _anchorA.AOAActive;
            }

            if (_callbackAnchorB != null)
            {
                _callbackAnchorB.GroupNumber = _anchorB.GroupNumber;
                _callbackAnchorB.ResponderNumber = _anchorB.ResponderNumber;
                _callbackAnchorB.TOFActive = _anchorB.TOFActive;
                _callbackAnchorB.TDOAActive = _anchorB.TDOAActive;
                _callbackAnchorB.AOAActive = _anchorB.AOAActive;
            }

            // A true result tells the caller to apply the change.
            TryClose(true);
        }
        /// <summary>
        /// Both close with false, leaving the caller's node and anchors as they were.
        /// </summary>
        public void Cancel() => TryClose(false);
        public void Close() => TryClose(false);

        /// <summary>
        /// Same five-second search cycle as expanding the panel; the command is disabled through
        /// CanRefreshNodes while a search runs.
        /// </summary>
        public void RefreshNodes()
        {
            Task.Run(async () =>
                {
                    StartSearchForNodes();
                    await Task.Delay(5000);
                    StopSearchForNodes();
                });
        }
        public void ApplyNodeDoubleClick() => ApplyNode();
        public void ApplyNode()
        {
            // Guards against a double-click or apply with nothing selected.
            if (_foundNode != null)
            {
                _node.IPAddressAsString = _foundNode.IPAddressAsString;
                _node.HostnameAsString = _foundNode.HostnameAsString;
                _node.FirmwareVersion = _foundNode.FirmwareVersion;
                // Search results are reached by IP, so the working node switches to IP mode and
                // CanDo then depends only on the IP address error.
                _node.IsBackboneConnected = false;
                // Collapsing the panel also stops any search still running.
                IsExpanded = false;

                // Raised explicitly because changing _node's properties does not notify CanDo from
                // here.
                NotifyOfPropertyChange(() => CanDo);
            }
        }
        #endregion


        #region Helpers ....................................................................
        private void StartSearchForNodes()
        {
            // Clears the old results before registering the handler, so the list shows only this
            // run.
            FoundNode = null;
            FoundNodes.Clear();
            IsSearchBusy = true;
            // The handler is registered before the search starts and removed only after it stops,
            // so results arriving in that window are caught.
            RTLSLibDotNet.SetResultHandlerFoundNode(ResultHandlerFoundNode);
            RTLSLibDotNet.StartSearchNode();
        }

        private void StopSearchForNodes()
        {
            // Stops the search before removing the handler; IsSearchBusy is reset last, which
            // re-enables refresh.
            RTLSLibDotNet.StopSearchNode();
            RTLSLibDotNet.SetResultHandlerFoundNode(null);
            IsSearchBusy = false;
        }

        private void ResultHandlerFoundNode(tFoundNode foundNode)
        {
            // Entries without IP address bytes are skipped.
            if (foundNode.rgubIPAddress?.Length > 0)
            {
                // The MAC is shown as hex with no separator, and DHCP is true for any nonzero
                // flag.
                var searchNode = new SearchNodeClass(null, null)
                {
                    HostnameAsString = foundNode.pcHostname,
                    IPAddressAsString = new IPAddress(foundNode.rgubIPAddress).ToString(),
                    SubnetMaskAsString = new IPAddress(foundNode.rgubSubnetMask).ToString(),
                    GatewayAsString = new IPAddress(foundNode.rgubGateway).ToString(),
                    MACAddress = foundNode.rgubMACAddress,
                    MACAddressAsString = ByteArrayToStringConverter.ToHexString(foundNode.rgubMACAddress, ""),
                    DHCP = foundNode.bDHCP > 0,
                    FirmwareVersion = new VersionClass(foundNode.udwFirmwareVersionHighLowSub, foundNode.udwFirmwareVersionBuild),
                };

                FoundNodes.Add(searchNode);
            }
        }
        #endregion
    }
}

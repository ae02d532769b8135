using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Xml;
using Caliburn.Micro;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Converters;
using RTLSStart.Globals;
using RTLSStart.Interfaces;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// The option tab that shows the room layout with its anchors (TabRangingDataVisualView) and
    /// locates the tags from the readings the ranging data tab hands over. The layout (room size,
    /// image, nodes with their two anchors) is kept in ApplicationSettings under RangingVisualData.
    /// </summary>
    [Export(typeof(OptionTabViewModelClass))]
    [Export(typeof(TabRangingDataVisualViewModel))]
    public class TabRangingDataVisualViewModel : OptionTabViewModelClass, IPartImportsSatisfiedNotification
    {
        #region Member
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        private KRTLSNodeClass _selectedNode;
        private bool _rangingIsRunning;
        private int _roomX = 1000;
        private int _roomY = 1000;
        private string _imageFilename;
        private bool _showHistory;
        private bool _showCircles;
        #endregion

        #region OptionTabViewModelClass
        public override bool IsBusy { get; set; }
        public override string Abbreviation { get; set; } = "RDV";
        public override string DisplayName { get; set; } = "Ranging data visual";
        #endregion

        #region Public Properties
        [Import]
        public ApplicationSettings ApplicationSettings { get; set; }

        /// <summary>
        /// While ranging runs, the anchors cannot be picked, moved, added, edited or deleted. The
        /// ranging data tab sets it.
        /// </summary>
        public bool RangingIsRunning
        {
            get => _rangingIsRunning;
            set
            {
                if (Set(ref _rangingIsRunning, value))
                {
                    NotifyOfPropertyChange(() => CanAddAnchor);
                    NotifyOfPropertyChange(() => CanEditAnchor);
                    NotifyOfPropertyChange(() => CanDeleteAnchor);
                }
            }
        }

        /// <summary>
        /// The anchor picked in the layout.
        /// </summary>
        public KRTLSNodeClass SelectedNode
        {
            get => _selectedNode;
            set
            {
                if (Set(ref _selectedNode, value))
                {
                    NotifyOfPropertyChange(() => CanEditAnchor);
                    NotifyOfPropertyChange(() => CanDeleteAnchor);
                }
            }
        }

        /// <summary>
        /// The room size in cm; it sizes the canvas and bounds the accepted positions of the
        /// localisations created after it.
        /// </summary>
        public int RoomX
        {
            get => _roomX;
            set
            {
                if (Set(ref _roomX, value))
                    SaveLayout();
            }
        }

        public int RoomY
        {
            get => _roomY;
            set
            {
                if (Set(ref _roomY, value))
                    SaveLayout();
            }
        }

        /// <summary>
        /// The image file shown as the canvas background, from the view's file box.
        /// </summary>
        public string ImageFilename
        {
            get => _imageFilename;
            set
            {
                if (Set(ref _imageFilename, value))
                    SaveLayout();
            }
        }

        /// <summary>
        /// Off: only the latest localisation of a tag (per message format) is shown.
        /// </summary>
        public bool ShowHistory
        {
            get => _showHistory;
            set
            {
                if (Set(ref _showHistory, value))
                    ReevaluateHistory();
            }
        }

        /// <summary>
        /// Circles (TOF) and lines (TDOA, AOA) of the repetitions.
        /// </summary>
        public bool ShowCircles
        {
            get => _showCircles;
            set
            {
                if (Set(ref _showCircles, value))
                    Tags.Apply(c => c.Localizations.Apply(d => d.ShowCircles = _showCircles));
            }
        }

        public BindableCollection<KRTLSNodeClass> Nodes { get; } = new BindableCollection<KRTLSNodeClass>();

        /// <summary>
        /// The anchors of all nodes, which the localisations look up by anchor ID.
        /// </summary>
        public BindableCollection<RangingAnchorClass> Anchors { get; } = new BindableCollection<RangingAnchorClass>();

        public BindableCollection<TagVisualDataClass> Tags { get; } = new BindableCollection<TagVisualDataClass>();

        /// <summary>
        /// What the canvas shows: the nodes, the tags' localisations and the repetitions drawn.
        /// </summary>
        public BindableCollection<object> RangingDataVisuals { get; } = new BindableCollection<object>();

        public bool CanAddAnchor => !_rangingIsRunning;
        public bool CanEditAnchor => !_rangingIsRunning && _selectedNode != null;
        public bool CanDeleteAnchor => !_rangingIsRunning && _selectedNode != null;
        #endregion

        #region Constructor
        [ImportingConstructor]
        public TabRangingDataVisualViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
        }

        /// <summary>
        /// MEF has set ApplicationSettings: the saved layout is loaded, before the ranging data tab
        /// hands over its first reading.
        /// </summary>
        public void OnImportsSatisfied()
        {
            ReadLayout(ApplicationSettings.RangingVisualData);
        }
        #endregion

        #region Anchors
        /// <summary>
        /// The dialog edits a new node, which is added only if it returns true.
        /// </summary>
        public async void AddAnchor()
        {
            var node = await GetConnectedNodeTask();
            var dialog = new DialogAddEditDeleteAnchorViewModel(node, DialogAddEditDeleteAnchorViewModel.EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
            {
                AddNode(node);
                SelectedNode = node;
                SaveLayout();
            }
        }

        /// <summary>
        /// A new node starts as the connected node, whose radios' MACs give its anchors.
        /// </summary>
        internal async Task<KRTLSNodeClass> GetConnectedNodeTask()
        {
            var node = new KRTLSNodeClass();
            var networkInformation = await RTLSFunctions.GetNetworkInformationTask();
            if (networkInformation.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !networkInformation.Timeout && networkInformation.Result.KSRResultFlag == tKSRResultFlag.NoError)
            {
                node.IPAddressAsString = new IPAddress(networkInformation.Result.IPAddress).ToString();
                node.HostnameAsString = networkInformation.Result.Hostname;
                node.MACAddressAsString = networkInformation.Result.MACAddress.ToHexString("-");
            }
            var dw1000AMAC = await RTLSFunctions.GetDW1000AMACTask();
            if (dw1000AMAC.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !dw1000AMAC.Timeout && dw1000AMAC.Result.KSRResultFlag == tKSRResultFlag.NoError)
                node.DW1000AMAC = new tMAC64(dw1000AMAC.Result.MAC);
            var dw1000BMAC = await RTLSFunctions.GetDW1000BMACTask();
            if (dw1000BMAC.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !dw1000BMAC.Timeout && dw1000BMAC.Result.KSRResultFlag == tKSRResultFlag.NoError)
                node.DW1000BMAC = new tMAC64(dw1000BMAC.Result.MAC);
            AddRangingInstances(node);
            return node;
        }

        /// <summary>
        /// The dialog edits a copy and writes it back into the selected node in Do.
        /// </summary>
        public async void EditAnchor()
        {
            var dialog = new DialogAddEditDeleteAnchorViewModel(SelectedNode, DialogAddEditDeleteAnchorViewModel.EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
                SaveLayout();
        }

        public async void DeleteAnchor()
        {
            var dialog = new DialogAddEditDeleteAnchorViewModel(SelectedNode, DialogAddEditDeleteAnchorViewModel.EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(dialog, null, true))
            {
                SelectedNode.PropertyChanged -= NodeOnPropertyChanged;
                Nodes.Remove(SelectedNode);
                RangingDataVisuals.Remove(SelectedNode);
                RefreshAnchors();
                SelectedNode = null;
                SaveLayout();
            }
        }

        /// <summary>
        /// Each radio with a known MAC ranges as an anchor whose ID is that MAC, in the form the
        /// readings carry it.
        /// </summary>
        private static void AddRangingInstances(KRTLSNodeClass node)
        {
            if (node.DW1000AMAC != null)
                node.RangingInstanceA = (node.DW1000AMAC, new RangingAnchorClass(node.DW1000AMAC.ToString("-"), node));
            if (node.DW1000BMAC != null)
                node.RangingInstanceB = (node.DW1000BMAC, new RangingAnchorClass(node.DW1000BMAC.ToString("-"), node));
        }

        private void AddNode(KRTLSNodeClass node)
        {
            Nodes.Add(node);
            RangingDataVisuals.Add(node);
            PlaceAnchors(node);
            node.PropertyChanged += NodeOnPropertyChanged;
            RefreshAnchors();
        }

        private void RefreshAnchors()
        {
            Anchors.Clear();
            Anchors.AddRange(Nodes.SelectMany(c => new[] { c.RangingInstanceA.Anchor, c.RangingInstanceB.Anchor }).Where(c => c != null));
        }

        /// <summary>
        /// Dragging in the view and the dialog's Do set X and Y: the node's anchors take the new
        /// position and the layout is saved.
        /// </summary>
        private void NodeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is KRTLSNodeClass node && e.PropertyName is nameof(KRTLSNodeClass.X) or nameof(KRTLSNodeClass.Y))
            {
                PlaceAnchors(node);
                SaveLayout();
            }
        }

        /// <summary>
        /// The node's anchors take its position; a new node's anchors were made before the dialog
        /// set it.
        /// </summary>
        private static void PlaceAnchors(KRTLSNodeClass node)
        {
            foreach (var anchor in new[] { node.RangingInstanceA.Anchor, node.RangingInstanceB.Anchor }.Where(c => c != null))
            {
                anchor.X = node.X;
                anchor.Y = node.Y;
            }
        }
        #endregion

        #region Layout in ApplicationSettings
        /// <summary>
        /// Each change rewrites the layout in ApplicationSettings.
        /// </summary>
        private void SaveLayout() => ApplicationSettings.RangingVisualData = WriteLayout();

        internal XmlElement WriteLayout()
        {
            var xmlDoc = new XmlDocument();
            var rangingVisualData = xmlDoc.CreateElement(GlobalStrings.RangingVisualData);
            var room = AppendElement(rangingVisualData, GlobalStrings.Room, null);
            AppendElement(room, GlobalStrings.X, _roomX);
            AppendElement(room, GlobalStrings.Y, _roomY);
            AppendElement(rangingVisualData, GlobalStrings.Image, _imageFilename);
            var nodes = AppendElement(rangingVisualData, GlobalStrings.Nodes, null);
            foreach (var node in Nodes)
            {
                var nodeElement = AppendElement(nodes, GlobalStrings.Node, null);
                AppendElement(nodeElement, GlobalStrings.Hostname, node.HostnameAsString);
                AppendElement(nodeElement, GlobalStrings.IPAddress, node.IPAddressAsString);
                AppendElement(nodeElement, GlobalStrings.ETHMACAddress, node.MACAddressAsString);
                AppendElement(nodeElement, GlobalStrings.BackboneConnected, node.IsBackboneConnected);
                AppendElement(nodeElement, GlobalStrings.RelayAddress, node.BackboneAddressAsString);
                AppendElement(nodeElement, GlobalStrings.X, node.X);
                AppendElement(nodeElement, GlobalStrings.Y, node.Y);
                AppendElement(nodeElement, GlobalStrings.OrientationAngle, node.OrientationAngle);
                AppendElement(nodeElement, GlobalStrings.DW1000AMAC, node.DW1000AMAC?.ToString("-"));
                AppendElement(nodeElement, GlobalStrings.DW1000BMAC, node.DW1000BMAC?.ToString("-"));
                var anchors = AppendElement(nodeElement, GlobalStrings.Anchors, null);
                foreach (var (anchor, index) in new[] { (node.RangingInstanceA.Anchor, 0), (node.RangingInstanceB.Anchor, 1) }.Where(c => c.Anchor != null))
                {
                    var anchorElement = AppendElement(anchors, GlobalStrings.Anchor, null);
                    anchorElement.SetAttribute(GlobalStrings.Index, index.ToString());
                    AppendElement(anchorElement, nameof(RangingAnchorClass.GroupNumber), anchor.GroupNumber);
                    AppendElement(anchorElement, GlobalStrings.ResponderNumber, anchor.ResponderNumber);
                    AppendElement(anchorElement, nameof(RangingAnchorClass.TOFActive), anchor.TOFActive);
                    AppendElement(anchorElement, nameof(RangingAnchorClass.TDOAActive), anchor.TDOAActive);
                    AppendElement(anchorElement, nameof(RangingAnchorClass.AOAActive), anchor.AOAActive);
                }
            }
            return rangingVisualData;
        }

        /// <summary>
        /// Reads into the backing fields, so nothing is saved while loading; a missing or
        /// unparsable entry stays at its default.
        /// </summary>
        internal void ReadLayout(XmlNode rangingVisualData)
        {
            if (rangingVisualData == null)
                return;

            if (int.TryParse(rangingVisualData.SelectSingleNode($"{GlobalStrings.Room}/{GlobalStrings.X}")?.InnerText, out var roomX))
                _roomX = roomX;
            if (int.TryParse(rangingVisualData.SelectSingleNode($"{GlobalStrings.Room}/{GlobalStrings.Y}")?.InnerText, out var roomY))
                _roomY = roomY;
            _imageFilename = rangingVisualData.SelectSingleNode(GlobalStrings.Image)?.InnerText;
            Refresh();

            foreach (XmlNode nodeElement in rangingVisualData.SelectNodes($"{GlobalStrings.Nodes}/{GlobalStrings.Node}"))
            {
                var node = new KRTLSNodeClass
                {
                    HostnameAsString = nodeElement.SelectSingleNode(GlobalStrings.Hostname)?.InnerText,
                    IPAddressAsString = nodeElement.SelectSingleNode(GlobalStrings.IPAddress)?.InnerText,
                    MACAddressAsString = nodeElement.SelectSingleNode(GlobalStrings.ETHMACAddress)?.InnerText,
                    IsBackboneConnected = bool.TryParse(nodeElement.SelectSingleNode(GlobalStrings.BackboneConnected)?.InnerText, out var backboneConnected) && backboneConnected,
                    BackboneAddressAsString = nodeElement.SelectSingleNode(GlobalStrings.RelayAddress)?.InnerText,
                    X = int.TryParse(nodeElement.SelectSingleNode(GlobalStrings.X)?.InnerText, out var x) ? x : null,
                    Y = int.TryParse(nodeElement.SelectSingleNode(GlobalStrings.Y)?.InnerText, out var y) ? y : null,
                    OrientationAngle = short.TryParse(nodeElement.SelectSingleNode(GlobalStrings.OrientationAngle)?.InnerText, out var orientationAngle) ? orientationAngle : null,
                    DW1000AMAC = ReadMAC(nodeElement.SelectSingleNode(GlobalStrings.DW1000AMAC)?.InnerText),
                    DW1000BMAC = ReadMAC(nodeElement.SelectSingleNode(GlobalStrings.DW1000BMAC)?.InnerText),
                };
                AddRangingInstances(node);
                foreach (XmlNode anchorElement in nodeElement.SelectNodes($"{GlobalStrings.Anchors}/{GlobalStrings.Anchor}"))
                {
                    var anchor = anchorElement.Attributes?[GlobalStrings.Index]?.Value == "1" ? node.RangingInstanceB.Anchor : node.RangingInstanceA.Anchor;
                    if (anchor == null)
                        continue;
                    anchor.GroupNumber = uint.TryParse(anchorElement.SelectSingleNode(nameof(RangingAnchorClass.GroupNumber))?.InnerText, out var groupNumber) ? groupNumber : null;
                    anchor.ResponderNumber = uint.TryParse(anchorElement.SelectSingleNode(GlobalStrings.ResponderNumber)?.InnerText, out var responderNumber) ? responderNumber : null;
                    anchor.TOFActive = bool.TryParse(anchorElement.SelectSingleNode(nameof(RangingAnchorClass.TOFActive))?.InnerText, out var tofActive) && tofActive;
                    anchor.TDOAActive = bool.TryParse(anchorElement.SelectSingleNode(nameof(RangingAnchorClass.TDOAActive))?.InnerText, out var tdoaActive) && tdoaActive;
                    anchor.AOAActive = bool.TryParse(anchorElement.SelectSingleNode(nameof(RangingAnchorClass.AOAActive))?.InnerText, out var aoaActive) && aoaActive;
                }
                AddNode(node);
            }
        }

        private static XmlElement AppendElement(XmlNode parent, string key, object value)
        {
            var element = parent.OwnerDocument.CreateElement(key);
            if (value != null)
                element.InnerText = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            parent.AppendChild(element);
            return element;
        }

        private static tMAC64 ReadMAC(string mac64)
        {
            var backboneNode = new BackboneNodeClass(null);
            return backboneNode.SetValue(mac64) ? backboneNode.Value : null;
        }
        #endregion

        #region Localisation
        /// <summary>
        /// One reading from the ranging data tab. Only a reading whose anchor is in the layout is
        /// located; the others leave the tab untouched.
        /// </summary>
        public void AddRangingData(tRangingData rangingData)
        {
            var anchorID = rangingData.rgubAnchorID.ToHexString("-");
            var anchor = Anchors.FirstOrDefault(c => c.AnchorID == anchorID);
            if (anchor != null)
                Localize(anchor, rangingData);
        }

        /// <summary>
        /// Finds or creates the tag, its localisation (ranging ID and message format) and the
        /// repetition the reading belongs to: a repetition holds each anchor once, so a reading
        /// from an anchor it already holds opens the next one. Then the reading is added as an
        /// anchor entry and both are calculated.
        /// </summary>
        private void Localize(RangingAnchorClass anchor, tRangingData rangingData)
        {
            var messageFormat = (MessageFormat)rangingData.udwMessageFormat;
            var tagID = rangingData.rgubTagID.ToHexString("-");
            var tag = Tags.FirstOrDefault(c => c.TagID == tagID);
            if (tag == null)
            {
                var colors = new[] { Brushes.Red, Brushes.Blue, Brushes.Green, Brushes.Orange, Brushes.Purple, Brushes.Brown };
                tag = new TagVisualDataClass(tagID, colors, colors[Tags.Count % colors.Length]);
                Tags.Add(tag);
            }

            var localization = tag.Localizations.FirstOrDefault(c => c.LocalizationID == rangingData.udwRangingID && c.MessageFormat == messageFormat);
            if (localization == null)
            {
                localization = new RangingLocalizationClass(Anchors, messageFormat, rangingData.udwRangingID, _roomX, _roomY, tag.Color, ReevaluateHistory) { ShowCircles = _showCircles };
                tag.Localizations.Add(localization);
                RangingDataVisuals.Add(localization);
            }

            var repetition = localization.RangingRepetitions.LastOrDefault();
            if (repetition == null || repetition.TOF.Concat(repetition.TDOA).Concat(repetition.AOA).Contains(anchor))
            {
                repetition = new RangingRepetitionClass(Anchors, messageFormat, (uint)localization.RangingRepetitions.Count, _roomX, _roomY, Draw, Hide, true, tag.Color, false);
                localization.RangingRepetitions.Add(repetition);
            }

            var entry = new RangingAnchorClass(anchor.AnchorID, anchor.KRTLSNode);
            switch (messageFormat)
            {
                case MessageFormat.TOF:
                    entry.TimeOfFlight = rangingData.udwTimeOfFlight;
                    repetition.TOF.Add(entry);
                    repetition.CalculateTOF();
                    localization.CalculateTOF();
                    break;
                case MessageFormat.TDOA:
                    entry.TimeOfArrival = rangingData.ulwTimeOfArrival;
                    entry.SynchronisedAnchorID = rangingData.rgubSynchronisedAnchorID.ToHexString("-");
                    repetition.TDOA.Add(entry);
                    repetition.CalculateTDOA();
                    localization.CalculateTDOA();
                    break;
                case MessageFormat.AOA:
                    // The angle from the two radios' phases, as the ranging data tab's reading has it.
                    entry.AngleOfArrival = new RangingDataAOAClass(rangingData.swDW1000ADirectPathQIRatio, rangingData.sbDW1000ASHRPhase, rangingData.swDW1000BDirectPathQIRatio, rangingData.sbDW1000BSHRPhase,
                        rangingData.uwDW1000ADW1000BDistance, rangingData.swReceiveSignalPower, rangingData.udwRangingID, rangingData.udwDateTime, rangingData.ubAntennaType).AngleOfArrival;
                    repetition.AOA.Add(entry);
                    repetition.CalculateAOA();
                    localization.CalculateAOA();
                    break;
            }
        }

        /// <summary>
        /// The repetitions call these from worker threads too.
        /// </summary>
        private void Draw(IRangingDataVisual visual) => Execute.OnUIThread(() =>
        {
            if (!RangingDataVisuals.Contains(visual))
                RangingDataVisuals.Add(visual);
        });

        private void Hide(IRangingDataVisual visual) => Execute.OnUIThread(() => RangingDataVisuals.Remove(visual));

        /// <summary>
        /// The latest located localisation of each tag and message format stays visible, with its
        /// repetitions; the earlier ones only while ShowHistory is on. A repetition is made with its
        /// circles off and drawn here, once its round's readings are in.
        /// </summary>
        private Task ReevaluateHistory() => Execute.OnUIThreadAsync(() =>
        {
            foreach (var localizations in Tags.SelectMany(c => c.Localizations.GroupBy(d => d.MessageFormat)))
            {
                var latest = localizations.LastOrDefault(c => c.X.HasValue && c.Y.HasValue);
                foreach (var localization in localizations)
                {
                    localization.ShowHistory = _showHistory || localization == latest;
                    localization.RangingRepetitions.Apply(c =>
                    {
                        c.ShowHistory = localization.ShowHistory;
                        c.ShowCircles = _showCircles;
                    });
                }
            }
            return Task.CompletedTask;
        });
        #endregion
    }
}

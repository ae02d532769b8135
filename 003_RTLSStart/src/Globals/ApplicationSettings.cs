/*
 * Keeps the application's user settings in one shared object, all backed by one XML file: window
 * geometry, connection targets, a timeout, status-panel options, highlight choices, several file
 * lists and a room layout. The constructor reads the file once through LoadSettings, and only then
 * hooks the list change handlers, so filling the lists does not write back. Each scalar setter
 * ignores unchanged values, raises a change notification and writes just its own element through
 * SaveSetting. Each list change and each RangingVisualData assignment rewrites one whole element
 * through SaveSettings. Every write reopens, patches and saves the whole file, and the static
 * _inLoading flag makes writes do nothing while loading runs.
 */
using Caliburn.Micro;
using RTLSStart.ViewModels;
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using XmlWriterSettings = System.Xml.XmlWriterSettings;

namespace RTLSStart.Globals
{
    /// <summary>
    /// MEF exports a single shared instance, and the constructor counter below turns any second
    /// construction into an exception, so every consumer must get this object from the container.
    /// </summary>
    [Export(typeof(ApplicationSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationSettings : PropertyChangedBase
    {
        /// <summary>
        /// Starts as Normal, the enum's default, until LoadSettings or the setter changes it.
        /// </summary>
        private WindowState _windowState;
        private string _hostname;
        /// <summary>
        /// Null means no port is chosen; it stays null when the stored text is empty or is not a
        /// number from 0 to 255.
        /// </summary>
        private byte? _comPort;
        private string _highlightNode;
        private string _highlightTransponder;
        /// <summary>
        /// Holds the element taken from the loaded document, or null when the file has none.
        /// </summary>
        private XmlNode _rangingVisualData;

        /// <summary>
        /// Fixed to false, so DevelopmentVisible always gives Collapsed and DevelopmentCollapsed
        /// always gives Visible.
        /// </summary>
        public static bool IsDevelopment => false;

        public static bool IsNotDevelopment => !IsDevelopment;

        public static Visibility DevelopmentVisible => IsDevelopment ? Visibility.Visible : Visibility.Collapsed;

        public static Visibility DevelopmentCollapsed => IsDevelopment ? Visibility.Collapsed : Visibility.Visible;

        public double Width
        {
            get => _width;
            set
            {
                // Changes under one unit are ignored, so small jitter while the window moves
                // causes no file writes: with Width at 1000, setting 1000.6 does nothing, while
                // 1001.2 is stored and saved as "1001".
                if (Math.Abs(_width - value) < 1)
                    return;

                _width = value;
                NotifyOfPropertyChange(nameof(Width));
                // The "0" format drops the fraction, so the saved text has no decimal separator
                // and LoadSettings can read it with the invariant culture.
                SaveSetting(nameof(Width), _width.ToString("0"));
            }
        }
        public double Height
        {
            get => _height;
            set
            {
                // Same one-unit threshold and whole-number saving as Width; Left and Top below
                // follow the same pattern.
                if (Math.Abs(_height - value) < 1)
                    return;

                _height = value;
                NotifyOfPropertyChange(nameof(Height));
                SaveSetting(nameof(Height), _height.ToString("0"));
            }
        }
        public double Left
        {
            get => _left;
            set
            {
                if (Math.Abs(_left - value) < 1)
                    return;

                _left = value;
                NotifyOfPropertyChange(nameof(Left));
                SaveSetting(nameof(Left), _left.ToString("0"));
            }
        }
        public double Top
        {
            get => _top;
            set
            {
                if (Math.Abs(_top - value) < 1)
                    return;

                _top = value;
                NotifyOfPropertyChange(nameof(Top));
                SaveSetting(nameof(Top), _top.ToString("0"));
            }
        }
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                // Plain enum equality decides; the name (Normal, Minimized or Maximized) is saved
                // as text and read back with Enum.TryParse.
                if (_windowState == value)
                    return;

                _windowState = value;
                NotifyOfPropertyChange(nameof(WindowState));
                SaveSetting(nameof(WindowState), _windowState.ToString());
            }
        }

        /// <summary>
        /// The initial layout comes from Defaults; LoadSettings overwrites each value that the file
        /// holds in a readable form.
        /// </summary>
        private double _width = Defaults.Width;
        private double _height = Defaults.Height;
        private double _left = Defaults.Left;
        private double _top = Defaults.Top;

        public string IPAddress
        {
            get => _ipAddress;
            set
            {
                // Ordinal string comparison, so a change of case alone counts as a change and is
                // saved.
                if (_ipAddress == value)
                    return;

                _ipAddress = value;
                NotifyOfPropertyChange(nameof(IPAddress));
                SaveSetting(nameof(IPAddress), _ipAddress);
            }
        }

        public string Hostname
        {
            get => _hostname;
            set
            {
                if (_hostname == value)
                    return;

                _hostname = value;
                NotifyOfPropertyChange(nameof(Hostname));
                SaveSetting(nameof(Hostname), _hostname);
            }
        }

        public byte? COMPort
        {
            get => _comPort;
            set
            {
                if (_comPort == value)
                    return;

                _comPort = value;
                NotifyOfPropertyChange(nameof(COMPort));
                // A null port saves an empty element, which LoadSettings finds but cannot parse,
                // so the port comes back as null.
                SaveSetting(nameof(COMPort), _comPort.ToString());
            }
        }


        private string _ipAddress = "192.168.0.1";

        /// <summary>
        /// The lists are get-only and never replaced, so bindings and the handlers attached in the
        /// constructor stay valid; LoadSettings clears and refills them in place.
        /// </summary>
        public BindableCollection<string> IPAddresses { get; } = new BindableCollection<string>();
        public BindableCollection<string> FirmwareUpdateFiles { get; } = new BindableCollection<string>();
        public BindableCollection<string> TransponderFirmwareUpdateConfigurationFilesBefore { get; } = new BindableCollection<string>();
        public BindableCollection<string> TransponderFirmwareUpdateFiles { get; } = new BindableCollection<string>();
        public BindableCollection<string> TransponderFirmwareUpdateConfigurationFilesAfter { get; } = new BindableCollection<string>();
        public BindableCollection<string> TransponderConfigurationFiles { get; } = new BindableCollection<string>();

        /// <summary>
        /// Used when the file has no readable CommandTimeout element.
        /// </summary>
        private int _commandTimeout = 10000;

        public int CommandTimeout
        {
            get => _commandTimeout;
            set
            {
                if (_commandTimeout == value)
                    return;

                _commandTimeout = value;
                NotifyOfPropertyChange(nameof(CommandTimeout));
                SaveSetting(nameof(CommandTimeout), _commandTimeout.ToString());
            }
        }

        private bool _showStatusInfo = true;
        private bool _showStatusError = true;
        private bool _showStatusWarning = true;
        private double _statusHeightValue = Defaults.StatusHeight;

        public bool ShowStatusInfo
        {
            get => _showStatusInfo;
            set
            {
                if (_showStatusInfo == value)
                    return;

                _showStatusInfo = value;
                NotifyOfPropertyChange(nameof(ShowStatusInfo));
                // bool.ToString gives "True" or "False", which bool.TryParse in LoadSettings reads
                // back regardless of case.
                SaveSetting(nameof(ShowStatusInfo), _showStatusInfo.ToString());
            }
        }

        public bool ShowStatusError
        {
            get => _showStatusError;
            set
            {
                if (_showStatusError == value)
                    return;

                _showStatusError = value;
                NotifyOfPropertyChange(nameof(ShowStatusError));
                SaveSetting(nameof(ShowStatusError), _showStatusError.ToString());
            }
        }

        public bool ShowStatusWarning
        {
            get => _showStatusWarning;
            set
            {
                if (_showStatusWarning == value)
                    return;

                _showStatusWarning = value;
                NotifyOfPropertyChange(nameof(ShowStatusWarning));
                SaveSetting(nameof(ShowStatusWarning), _showStatusWarning.ToString());
            }
        }

        public double StatusHeightValue
        {
            get => _statusHeightValue;
            set
            {
                // Same one-unit threshold as the window size.
                if (Math.Abs(_statusHeightValue - value) < 1)
                    return;

                _statusHeightValue = value;
                NotifyOfPropertyChange(nameof(StatusHeightValue));
                // StatusHeight is derived from this field, so bindings to either property are told
                // of the change.
                NotifyOfPropertyChange(() => StatusHeight);
                // Saved under the StatusHeight key, which is the key LoadSettings reads, even
                // though the stored text is the plain number.
                SaveSetting(nameof(StatusHeight), _statusHeightValue.ToString("0"));
            }
        }

        public System.Windows.GridLength StatusHeight
        {
            // Builds a pixel-sized GridLength from the stored number on every read; for example,
            // 100 gives a 100-pixel row.
            get => new System.Windows.GridLength(_statusHeightValue);
            // Writing through StatusHeightValue keeps the threshold and the save in one place;
            // only the Value part of the GridLength is kept, so its unit type is dropped.
            set => StatusHeightValue = value.Value;
        }

        public string HighlightNode
        {
            get => _highlightNode;
            set
            {
                // HighlightNode and HighlightTransponder are read back as null when their element
                // is absent from the file.
                if (_highlightNode == value)
                    return;

                _highlightNode = value;
                NotifyOfPropertyChange(nameof(HighlightNode));
                SaveSetting(nameof(HighlightNode), _highlightNode);
            }
        }

        public string HighlightTransponder 
        { 
            get => _highlightTransponder;
            set
            {
                if (_highlightTransponder == value)
                    return;

                _highlightTransponder = value;
                NotifyOfPropertyChange(nameof(HighlightTransponder));
                SaveSetting(nameof(HighlightTransponder), _highlightTransponder);
            }
        }

        /// <summary>
        /// The room layout of the ranging data visual tab (room size, image and nodes with their
        /// anchors), read and written by that tab; like the lists, the whole element is rewritten
        /// on every change.
        /// </summary>
        public XmlNode RangingVisualData
        {
            get => _rangingVisualData;
            set
            {
                // There is no equality check here, so every assignment notifies and rewrites the
                // stored element, even when the same node is assigned again.
                _rangingVisualData = value;
                NotifyOfPropertyChange(nameof(RangingVisualData));
                SaveSettings(GlobalStrings.RangingVisualData, settingElement =>
                {
                    // Each child is deep-copied into the settings document with ImportNode,
                    // because a node from another document cannot be appended directly; only the
                    // children are kept, placed under the RangingVisualData key, and the value's
                    // own element name is not.
                    foreach (XmlNode node in _rangingVisualData.ChildNodes)
                        settingElement.AppendChild(settingElement.OwnerDocument.ImportNode(node, true));
                });
            }
        }

        /// <summary>
        /// Static count of constructions for the whole process; see the constructor.
        /// </summary>
        private static int _constructorCounter;

        public ApplicationSettings()
        {
            // A second instance throws NotSupportedException, so only the shared MEF instance can
            // exist; the static _inLoading flag and the single settings file depend on that.
            if (++ApplicationSettings._constructorCounter > 1)
                throw new NotSupportedException();

            // Loading comes before the handler hookups, so the Clear and Add calls made while
            // loading raise no save.
            LoadSettings();
            IPAddresses.CollectionChanged += IPAddresses_CollectionChanged;
            FirmwareUpdateFiles.CollectionChanged += FirmwareUpdateFiles_CollectionChanged;
            TransponderFirmwareUpdateConfigurationFilesBefore.CollectionChanged += TransponderFirmwareUpdateConfigurationFilesBefore_CollectionChanged;
            TransponderFirmwareUpdateFiles.CollectionChanged += TransponderFirmwareUpdateFiles_CollectionChanged;
            TransponderFirmwareUpdateConfigurationFilesAfter.CollectionChanged += TransponderFirmwareUpdateConfigurationFilesAfter_CollectionChanged;
            TransponderConfigurationFiles.CollectionChanged += TransponderConfigurationFiles_CollectionChanged;
        }

        /// <summary>
        /// Each handler ignores what changed and saves a snapshot of the whole list; for example,
        /// after one of three addresses is removed, the element is rewritten with the two that are
        /// left.
        /// </summary>
        private void IPAddresses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            SaveSettings(GlobalStrings.IPAddresses, GlobalStrings.IPAddress, IPAddresses.ToArray());

        private void FirmwareUpdateFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            SaveSettings(GlobalStrings.FirmwareUpdateFiles, GlobalStrings.FirmwareUpdateFile, FirmwareUpdateFiles.ToArray());

        private void TransponderFirmwareUpdateConfigurationFilesBefore_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            SaveSettings(GlobalStrings.TransponderFirmwareUpdateConfigurationFilesBefore, GlobalStrings.TransponderFirmwareUpdateConfigurationFileBefore, TransponderFirmwareUpdateConfigurationFilesBefore.ToArray());

        private void TransponderFirmwareUpdateFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            SaveSettings(GlobalStrings.TransponderFirmwareUpdateFiles, GlobalStrings.TransponderFirmwareUpdateFile, TransponderFirmwareUpdateFiles.ToArray());

        private void TransponderFirmwareUpdateConfigurationFilesAfter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            SaveSettings(GlobalStrings.TransponderFirmwareUpdateConfigurationFilesAfter, GlobalStrings.TransponderFirmwareUpdateConfigurationFileAfter, TransponderFirmwareUpdateConfigurationFilesAfter.ToArray());

        private void TransponderConfigurationFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            SaveSettings(GlobalStrings.TransponderConfigurationFiles, GlobalStrings.TransponderConfigurationFile, TransponderConfigurationFiles.ToArray());

        /// <summary>
        /// Static flag that stays set for the whole run of LoadSettings; every save method returns
        /// at once while it is true, so notifications and list changes during loading never write
        /// to the file being read.
        /// </summary>
        private static bool _inLoading;

        /// <summary>
        /// Writes one text value under its key element, replacing an existing element in place or
        /// appending a new one, then saves the whole file. Any failure, such as a locked file, no
        /// access or a bad path, is swallowed, so the setting stays only in memory.
        /// </summary>
        private static void SaveSetting(string key, string value)
        {
            if (_inLoading)
                return;

            try
            {
                var pathApplicationSettings = GlobalStrings.PathApplicationSettings;
                FileInfo file = new FileInfo(pathApplicationSettings);

                // The directory and an empty file are created first, so the Load below has a
                // target.
                if (!file.Directory.Exists)
                    file.Directory.Create();

                // The using disposes the stream at once, leaving a zero-length file.
                if (!file.Exists)
                    using (file.Create()) ;

                XmlDocument xmlDoc = new XmlDocument();
                XmlNode settingsNode;
                try
                {
                    // An empty or malformed file throws here; the catch replaces it with a bare
                    // root element and loads again, so any settings in a corrupt file are lost.
                    xmlDoc.Load(pathApplicationSettings);
                }
                catch
                {
                    using (FileStream writer = file.Create())
                    using (XmlWriter xmlWriter = XmlWriter.Create(writer, App.XmlWriterSettings))
                    {
                        xmlWriter.WriteStartElement(GlobalStrings.ApplicationSettings);
                        xmlWriter.WriteEndElement();
                    }
                    xmlDoc.Load(pathApplicationSettings);
                }

                // Looks up the root by name as an XPath; if the file has a different root element,
                // nothing is written.
                settingsNode = xmlDoc.SelectSingleNode(GlobalStrings.ApplicationSettings);

                if (settingsNode != null)
                {
                    XmlNode settingNode = settingsNode.SelectSingleNode(key);
                    // A fresh element replaces the old one instead of editing it, so any children
                    // or attributes the old one had are dropped.
                    XmlElement settingElement = xmlDoc.CreateElement(key);
                    settingElement.InnerText = value;

                    if (settingNode == null)
                    {
                        settingsNode.AppendChild(settingElement);
                    }
                    else
                    {
                        // ReplaceChild keeps the element's position among its siblings.
                        settingsNode.ReplaceChild(settingElement, settingNode);
                    }

                    xmlDoc.Save(pathApplicationSettings);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Writes a list as one key element with one subKey child per item, in list order; an empty
        /// array leaves the key element present but empty, which LoadSettings reads as an empty
        /// list.
        /// </summary>
        private static void SaveSettings(string key, string subKey, string[] values) =>
            SaveSettings(key, settingElement =>
            {
                foreach (string item in values)
                {
                    XmlElement subSettingElement = settingElement.OwnerDocument.CreateElement(subKey);
                    subSettingElement.InnerText = item;
                    settingElement.AppendChild(subSettingElement);
                }
            });

        /// <summary>
        /// Stores one key element whose content the caller writes, in the same way.
        /// </summary>
        private static void SaveSettings(string key, Action<XmlElement> write)
        {
            // Same file handling as SaveSetting; only the filling of the new element is handed to
            // write, which runs before the element is placed in the document.
            if (_inLoading)
                return;

            try
            {
                var pathApplicationSettings = GlobalStrings.PathApplicationSettings;
                FileInfo file = new FileInfo(pathApplicationSettings);

                if (!file.Directory.Exists)
                    file.Directory.Create();

                if (!file.Exists)
                    using (file.Create()) ;

                XmlDocument xmlDoc = new XmlDocument();
                XmlNode settingsNode;
                try
                {
                    xmlDoc.Load(pathApplicationSettings);
                }
                catch
                {
                    using (FileStream writer = file.Create())
                    using (XmlWriter xmlWriter = XmlWriter.Create(writer, App.XmlWriterSettings))
                    {
                        xmlWriter.WriteStartElement(GlobalStrings.ApplicationSettings);
                        xmlWriter.WriteEndElement();
                    }
                    xmlDoc.Load(pathApplicationSettings);
                }

                settingsNode = xmlDoc.SelectSingleNode(GlobalStrings.ApplicationSettings);

                if (settingsNode != null)
                {
                    XmlNode settingNode = settingsNode.SelectSingleNode(key);
                    XmlElement settingElement = xmlDoc.CreateElement(key);
                    // If write throws, the outer catch swallows the exception and the file is not
                    // saved.
                    write(settingElement);

                    if (settingNode == null)
                    {
                        settingsNode.AppendChild(settingElement);
                    }
                    else
                    {
                        settingsNode.ReplaceChild(settingElement, settingNode);
                    }

                    xmlDoc.Save(pathApplicationSettings);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads every known key from the file into the backing fields and raises notifications; a
        /// missing or unreadable element leaves that field at its default. Any failure ends the
        /// reading early without an error and keeps the values read so far.
        /// </summary>
        private void LoadSettings()
        {
            _inLoading = true;
            try
            {
                var pathApplicationSettings = GlobalStrings.PathApplicationSettings;
                FileInfo file = new FileInfo(pathApplicationSettings);

                if (!file.Directory.Exists)
                    file.Directory.Create();

                if (!file.Exists)
                    using (file.Create()) ;

                XmlDocument xmlDoc = new XmlDocument();
                XmlNode settingsNode;
                try
                {
                    xmlDoc.Load(pathApplicationSettings);
                }
                catch
                {
                    using (FileStream writer = file.Create())
                    using (XmlWriter xmlWriter = XmlWriter.Create(writer, App.XmlWriterSettings))
                    {
                        xmlWriter.WriteStartElement(GlobalStrings.ApplicationSettings);
                        xmlWriter.WriteEndElement();
                    }
                }
                // Runs on both paths: after a successful load it loads the file a second time, and
                // after the catch it loads the bare root just written.
                xmlDoc.Load(pathApplicationSettings);

                settingsNode = xmlDoc.SelectSingleNode(GlobalStrings.ApplicationSettings);

                if (settingsNode != null)
                {
                    XmlNode settingNode;

                    settingNode = settingsNode.SelectSingleNode(nameof(Width));
                    // AllowDecimalPoint with the invariant culture accepts "1000" or "1000.5",
                    // while text such as "1,000" fails and the default stays.
                    if (double.TryParse(settingNode?.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double width))
                    {
                        _width = width;
                        NotifyOfPropertyChange(() => Width);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(Height));
                    if (double.TryParse(settingNode?.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double height))
                    {
                        _height = height;
                        NotifyOfPropertyChange(() => Height);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(Left));
                    if (double.TryParse(settingNode?.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double left))
                    {
                        _left = left;
                        NotifyOfPropertyChange(() => Left);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(Top));
                    if (double.TryParse(settingNode?.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double top))
                    {
                        _top = top;
                        NotifyOfPropertyChange(() => Top);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(WindowState));
                    if (Enum.TryParse(settingNode?.InnerText, out WindowState windowState))
                    {
                        // A window saved as minimized is restored as Normal, so the application
                        // does not start minimized.
                        _windowState = windowState == WindowState.Minimized ? WindowState.Normal : windowState;
                        NotifyOfPropertyChange(() => _windowState);
                    }

                    // The address and host keys come from GlobalStrings, while the setters save
                    // under nameof(...); the two must stay equal for these values to round-trip.
                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.IPAddress);
                    if (settingNode != null)
                    {
                        _ipAddress = settingNode.InnerText;
                        NotifyOfPropertyChange(() => IPAddress);
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.Hostname);
                    if (settingNode != null)
                    {
                        _hostname = settingNode.InnerText;
                        NotifyOfPropertyChange(() => Hostname);
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.COMPort);
                    if (settingNode != null)
                    {
                        // An unparsable port leaves _comPort unchanged, but the notification is
                        // still raised.
                        if (byte.TryParse(settingNode.InnerText, out byte comPort))
                            _comPort = comPort;

                        NotifyOfPropertyChange(() => COMPort);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(CommandTimeout));
                    // int.TryParse here uses the current culture, unlike the double parsing above.
                    if (int.TryParse(settingNode?.InnerText, out int commandTimeout))
                    {
                        _commandTimeout = commandTimeout;
                        NotifyOfPropertyChange(() => CommandTimeout);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(ShowStatusInfo));
                    if (bool.TryParse(settingNode?.InnerText, out bool showStatusInfo))
                    {
                        _showStatusInfo = showStatusInfo;
                        NotifyOfPropertyChange(() => ShowStatusInfo);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(ShowStatusError));
                    if (bool.TryParse(settingNode?.InnerText, out bool showStatusError))
                    {
                        _showStatusError = showStatusError;
                        NotifyOfPropertyChange(() => ShowStatusError);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(ShowStatusWarning));
                    if (bool.TryParse(settingNode?.InnerText, out bool showStatusWarning))
                    {
                        _showStatusWarning = showStatusWarning;
                        NotifyOfPropertyChange(() => ShowStatusWarning);
                    }

                    settingNode = settingsNode.SelectSingleNode(nameof(StatusHeight));
                    if (double.TryParse(settingNode?.InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double statusHeight))
                    {
                        _statusHeightValue = statusHeight;
                        NotifyOfPropertyChange(() => StatusHeightValue);
                        NotifyOfPropertyChange(() => StatusHeight);
                    }

                    // A list is replaced only when its element exists: an absent element keeps the
                    // list as it is, and an empty element clears it.
                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.IPAddresses);
                    if (settingNode != null)
                    {
                        IPAddresses.Clear();
                        var xmlNodeList = settingNode.SelectNodes(GlobalStrings.IPAddress);
                        if (xmlNodeList != null)
                        {
                            foreach (XmlNode node in xmlNodeList)
                                IPAddresses.Add(node.InnerText);
                        }
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.FirmwareUpdateFiles);
                    if (settingNode != null)
                    {
                        FirmwareUpdateFiles.Clear();
                        var xmlNodeList = settingNode.SelectNodes(GlobalStrings.FirmwareUpdateFile);
                        if (xmlNodeList != null)
                        {
                            foreach (XmlNode node in xmlNodeList)
                                FirmwareUpdateFiles.Add(node.InnerText);
                        }
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.TransponderFirmwareUpdateConfigurationFilesBefore);
                    if (settingNode != null)
                    {
                        TransponderFirmwareUpdateConfigurationFilesBefore.Clear();
                        var xmlNodeList = settingNode.SelectNodes(GlobalStrings.TransponderFirmwareUpdateConfigurationFileBefore);
                        if (xmlNodeList != null)
                        {
                            foreach (XmlNode node in xmlNodeList)
                                TransponderFirmwareUpdateConfigurationFilesBefore.Add(node.InnerText);
                        }
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.TransponderFirmwareUpdateFiles);
                    if (settingNode != null)
                    {
                        TransponderFirmwareUpdateFiles.Clear();
                        var xmlNodeList = settingNode.SelectNodes(GlobalStrings.TransponderFirmwareUpdateFile);
                        if (xmlNodeList != null)
                        {
                            foreach (XmlNode node in xmlNodeList)
                                TransponderFirmwareUpdateFiles.Add(node.InnerText);
                        }
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.TransponderFirmwareUpdateConfigurationFilesAfter);
                    if (settingNode != null)
                    {
                        TransponderFirmwareUpdateConfigurationFilesAfter.Clear();
                        var xmlNodeList = settingNode.SelectNodes(GlobalStrings.TransponderFirmwareUpdateConfigurationFileAfter);
                        if (xmlNodeList != null)
                        {
                            foreach (XmlNode node in xmlNodeList)
                                TransponderFirmwareUpdateConfigurationFilesAfter.Add(node.InnerText);
                        }
                    }

                    settingNode = settingsNode.SelectSingleNode(GlobalStrings.TransponderConfigurationFiles);
                    if (settingNode != null)
                    {
                        TransponderConfigurationFiles.Clear();
                        var xmlNodeList = settingNode.SelectNodes(GlobalStrings.TransponderConfigurationFile);
                        if (xmlNodeList != null)
                        {
                            foreach (XmlNode node in xmlNodeList)
                                TransponderConfigurationFiles.Add(node.InnerText);
                        }
                    }

                    // The element is kept as a live node of this loaded document, not a copy, and
                    // is null when absent.
                    _rangingVisualData = settingsNode.SelectSingleNode(GlobalStrings.RangingVisualData);
                    NotifyOfPropertyChange(() => RangingVisualData);

                    settingNode = settingsNode.SelectSingleNode(nameof(HighlightNode));
                    // Assigned even when the element is absent, which gives null.
                    _highlightNode = settingNode?.InnerText;
                    NotifyOfPropertyChange(() => HighlightNode);

                    settingNode = settingsNode.SelectSingleNode(nameof(HighlightTransponder));
                    _highlightTransponder = settingNode?.InnerText;
                    NotifyOfPropertyChange(() => HighlightTransponder);
                }
            }
            catch
            {
                // ignored
            }
            // Reset after the catch, so saving works again even when loading failed.
            _inLoading = false;
        }

        /// <summary>
        /// Goes through the public setters, so each changed value notifies and is saved; values
        /// already within one unit of their default are left alone.
        /// </summary>
        public void LoadDefaultLayout()
        {
            Width = Defaults.Width;
            Height = Defaults.Height;
            Left = Defaults.Left;
            Top = Defaults.Top;
            WindowState = Defaults.WindowState;
            StatusHeightValue = Defaults.StatusHeight;
        }

        /// <summary>
        /// Starting values and the targets of LoadDefaultLayout: a 1000 by 600 window at 50,50, a
        /// status panel 100 high, and the normal window state.
        /// </summary>
        private static class Defaults
        {
            public const double Width = 1000;
            public const double Height = 600;
            public const double Left = 50;
            public const double Top = 50;
            public const double StatusHeight = 100;
            public const WindowState WindowState = WindowState.Normal;
        }
    }
}

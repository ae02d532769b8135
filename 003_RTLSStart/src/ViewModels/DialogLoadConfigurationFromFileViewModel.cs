/*
 * Reads a configuration XML file and replays its settings onto a device. Each setting goes out as
 * an RTLSFunctions call aimed at _globalRelay.Relay. Every parse failure and every device
 * rejection is collected in ErrorList rather than stopping the run. Load walks the root element in
 * a fixed order of sections: DW1000 configurations with their calibration power values, responder
 * numbers, ranging roles, range configurations, backbone role, backbone configuration, colors and
 * patterns. Each device call is awaited before the next one starts. ConfigurationFile,
 * LoadingIsBusy and LoadingIsCanceled drive the CanLoad and CanCancel guards, so a load can start
 * only for an existing file and can be canceled only while it runs. Cancel just sets a flag that
 * Load polls; the outcome is reported through a message dialog and the glow-state properties.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Caliburn.Micro;
using static Effects.GlowBehavior;
using MahApps.Metro.Controls.Dialogs;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;

// ReSharper disable once CheckNamespace
// ReSharper disable RedundantExtendsListEntry
namespace RTLSStart.ViewModels
{
    /// <summary>
    /// MEF exports the class under its own type, and NonShared builds a new instance for each
    /// import. The file path, the busy and cancel flags, and ErrorList therefore start fresh in
    /// every dialog instance that is handed out.
    /// </summary>
    [Export(typeof(DialogLoadConfigurationFromFileViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    // ReSharper restore RedundantExtendsListEntry
    internal class DialogLoadConfigurationFromFileViewModel : DialogViewModel
    {
        /// <summary>
        /// These fallback brushes are used when no relay is active, or when a theme resource is
        /// missing or is not a Brush. They also seed the two brush backing fields below.
        /// </summary>
        private static readonly Brush DefaultDialogBackground = Brushes.White;
        private static readonly Brush DefaultDialogForeground = Brushes.Black;

        /// <summary>
        /// Supplies IsRelay, which is read once in the constructor to pick the color scheme, and
        /// Relay, which is passed as the last argument of every device call in Load.
        /// </summary>
        private readonly GlobalRelay _globalRelay;
        /// <summary>
        /// Shows the final summary or exception message at the end of Load, with this view model
        /// passed as the dialog context.
        /// </summary>
        private readonly IDialogCoordinator _dialogCoordinator;

        private Brush _dialogBackground = DefaultDialogBackground;
        /// <summary>
        /// Bound brush for the dialog surface. Set assigns the backing field and raises the change
        /// notification; its bool result, used by the setters further down, reports whether the
        /// value actually changed.
        /// </summary>
        public Brush DialogBackground
        {
            get => _dialogBackground;
            set => Set(ref _dialogBackground, value);
        }

        private Brush _dialogForeground = DefaultDialogForeground;
        public Brush DialogForeground
        {
            get => _dialogForeground;
            set => Set(ref _dialogForeground, value);
        }

        private bool _loadingIsBusy;
        /// <summary>
        /// True while Load is running. An actual change re-raises CanLoad and CanCancel, because
        /// both guards read the backing field directly and the view would otherwise keep showing
        /// their old values.
        /// </summary>
        public bool LoadingIsBusy
        {
            get => _loadingIsBusy;
            set
            {
                // Notifications for the guards are raised only when Set reports a change.
                // Assigning the same busy value twice therefore causes no extra guard refresh.
                if (Set(ref _loadingIsBusy, value))
                {
                    NotifyOfPropertyChange(() => CanLoad);
                    NotifyOfPropertyChange(() => CanCancel);
                }
            }
        }

        private bool _loadingIsCanceled;
        /// <summary>
        /// Set by Cancel and cleared at the start of each Load. Load reads the backing field before
        /// every section and inside the TakeWhile filters. Only CanCancel depends on this flag, so
        /// only that guard is refreshed here.
        /// </summary>
        public bool LoadingIsCanceled
        {
            get => _loadingIsCanceled;
            set
            {
                if (Set(ref _loadingIsCanceled, value))
                {
                    NotifyOfPropertyChange(() => CanCancel);
                }
            }
        }

        private string _configurationFile;
        /// <summary>
        /// Path of the XML file to load. Any change recomputes ConfigurationFileIsValid with
        /// File.Exists, which returns false for null, empty or directory paths. For example,
        /// choosing a folder leaves CanLoad false. The check runs only when the path changes; if
        /// the file vanishes afterwards, XmlDocument.Load throws inside Load and the catch reports
        /// it.
        /// </summary>
        public string ConfigurationFile
        {
            get => _configurationFile;
            set
            {
                if (Set(ref _configurationFile, value))
                {
                    // The existence check is stored rather than evaluated on each read, so CanLoad
                    // reflects the moment the path was assigned.
                    ConfigurationFileIsValid = File.Exists(_configurationFile);
                }
            }
        }

        private bool _configurationFileIsValid;
        /// <summary>
        /// The setter is public, but the value is normally driven by ConfigurationFile. A change
        /// refreshes CanLoad, the only guard that reads this flag.
        /// </summary>
        public bool ConfigurationFileIsValid
        {
            get => _configurationFileIsValid;
            set
            {
                if (Set(ref _configurationFileIsValid, value))
                {
                    NotifyOfPropertyChange(() => CanLoad);
                }
            }
        }

        /// <summary>
        /// Holds one line per problem found during Load, in processing order. Parse failures name
        /// the GlobalStrings key that failed; device failures name the call plus its error code,
        /// "Timeout" or its result flag. The list is cleared at the start of every Load, and as a
        /// BindableCollection it notifies the view on each Add.
        /// </summary>
        public BindableCollection<string> ErrorList { get; } = new BindableCollection<string>();

        private GlowState _loadGlowState;
        /// <summary>
        /// Outcome indicator for the load action. It becomes Success after the summary message, and
        /// Error when DocumentElement is null or Load throws. Unlike the Set-based properties, this
        /// setter notifies on every assignment, even when the same state is assigned again.
        /// </summary>
        public GlowState LoadGlowState
        {
            get => _loadGlowState;
            set { _loadGlowState = value; NotifyOfPropertyChange("LoadGlowState"); }
        }
        private GlowState _cancelGlowState;
        /// <summary>
        /// Assigned only by Cancel, always to Success, and never reset anywhere in this class. Like
        /// LoadGlowState, it notifies on every assignment.
        /// </summary>
        public GlowState CancelGlowState
        {
            get => _cancelGlowState;
            set { _cancelGlowState = value; NotifyOfPropertyChange("CancelGlowState"); }
        }

        /// <summary>
        /// Guard paired by name with Load. It is true only for an existing file while no load is
        /// running. Example: with a valid file and no load running it is true; once Load sets
        /// LoadingIsBusy it stays false until the method reaches its end.
        /// </summary>
        public bool CanLoad => _configurationFileIsValid && !_loadingIsBusy;
        /// <summary>
        /// Guard paired by name with Cancel. It is true only while a load runs and no cancel has
        /// yet been requested, so a second Cancel during the same load is disabled.
        /// </summary>
        public bool CanCancel => _loadingIsBusy && !_loadingIsCanceled;

        /// <summary>
        /// MEF calls this constructor and resolves GlobalRelay and IDialogCoordinator from its
        /// container.
        /// </summary>
        [ImportingConstructor]
        public DialogLoadConfigurationFromFileViewModel(GlobalRelay globalRelay,
            IDialogCoordinator dialogCoordinator)
        {
            _globalRelay = globalRelay;
            _dialogCoordinator = dialogCoordinator;
            // Only when a relay is active does the dialog switch to the application's
            // SecondaryHighlightBrush and WhiteBrush resources. A key that is missing or holds a
            // non-Brush value yields null from the as-cast, and ?? keeps the white or black
            // default.
            if (_globalRelay.IsRelay)
            {
                DialogBackground = Application.Current.Resources["SecondaryHighlightBrush"] as Brush
                    ?? DefaultDialogBackground;
                DialogForeground = Application.Current.Resources["WhiteBrush"] as Brush
                    ?? DefaultDialogForeground;
            }
        }

        /// <summary>
        /// Closes this screen through Caliburn.Micro's TryClose. It does not set the cancel flag,
        /// so a Load already in progress keeps awaiting and sending its remaining calls.
        /// </summary>
        public void CloseDialog()
        {
            TryClose();
        }

        /// <summary>
        /// Load is async void: it returns to its caller at the first await and exposes no task. The
        /// try/catch below is therefore the only place where its exceptions are handled. Sections
        /// run strictly one after another, and each device call is awaited before the next one is
        /// built.
        /// </summary>
        public async void Load()
        {
            // Busy is set before the cancel flag is cleared, so CanLoad turns false at once.
            // Example: after a canceled run, busy=true with canceled=true still gives CanCancel
            // false; the next line then clears canceled and CanCancel becomes true.
            LoadingIsBusy = true;
            LoadingIsCanceled = false;
            // Clears the previous run's lines, so the Any() check at the end counts only problems
            // from this run.
            ErrorList.Clear();
            try
            {
                var xmlDocument = new XmlDocument();
                // XmlDocument.Load throws for an unreadable path or malformed XML. Control then
                // jumps to the catch before any device call has been made.
                xmlDocument.Load(_configurationFile);
                var xmlRoot = xmlDocument.DocumentElement;
                // DocumentElement is null only for a document without a root element. That case
                // ends with the Error glow and no message dialog.
                if (xmlRoot != null)
                {
                    #region DW1000Configuration
                    
                    // Every section starts with this cancel check. Between elements, only the
                    // DW1000Configuration, Color and Pattern loops stop through TakeWhile; the
                    // other loops run to their end once started.
                    if (!_loadingIsCanceled)
                    {
                        // Expects a DW1000Configurations container holding DW1000Configuration
                        // children. Through ?. a missing container yields null, and the whole
                        // section is skipped without an ErrorList entry.
                        var xmlNodeListDW1000Configurations =
                            xmlRoot.SelectSingleNode(GlobalStrings.DW1000Configurations)?.
                                SelectNodes(GlobalStrings.DW1000Configuration);
                        if (xmlNodeListDW1000Configurations != null)
                        {
                            // TakeWhile re-reads _loadingIsCanceled before each element. A Cancel
                            // that arrives while one element's calls are being awaited stops the
                            // loop before the next element, not in the middle of the current one.
                            foreach (var xmlNodeDW1000Configuration in
                                xmlNodeListDW1000Configurations.OfType<XmlNode>()
                                    .TakeWhile(_ => !_loadingIsCanceled))
                            {
                                // The Index attribute must parse as a tChannelMode. This
                                // Enum.TryParse overload is case-sensitive and also accepts
                                // numeric text, so a number that names no member still passes. A
                                // missing attribute gives null text, the parse fails, and the
                                // whole element is skipped with an Index parse error.
                                if (Enum.TryParse(xmlNodeDW1000Configuration.Attributes?[GlobalStrings.Index]?.InnerText,
                                    out tChannelMode channelMode))
                                {
                                    // Every CalibrationTxPower child is sent before the element's
                                    // main configuration. Each child carries its transceiver in
                                    // the UWBTransceiver attribute and its power value as text,
                                    // and all of them reuse the enclosing element's channel mode.
                                    var xmlNodeListCalibrationTxPower =
                                        xmlNodeDW1000Configuration.SelectNodes(GlobalStrings.CalibrationTxPower);
                                    if (xmlNodeListCalibrationTxPower != null)
                                    {
                                        // This inner loop does not check the cancel flag, so every
                                        // calibration child of the current element is processed
                                        // once the element has started.
                                        foreach (var xmlNodeCalibrationTxPower in
                                            from XmlNode
                                                xmlNode in xmlNodeListCalibrationTxPower
                                            select xmlNode)
                                        {
                                            // The transceiver comes from the UWBTransceiver
                                            // attribute. A missing or unparseable value adds a
                                            // UWBTransceiver parse error and moves on to the next
                                            // child.
                                            if (Enum.TryParse(
                                                xmlNodeCalibrationTxPower.Attributes?[GlobalStrings.UWBTransceiver]?.
                                                    InnerText,
                                                out tDW1000Number dw1000Number))
                                            {
                                                // The power value must fit a uint: "4294967296" and
                                                // "-1" both fail. A value that fails is skipped
                                                // without any ErrorList entry.
                                                if (uint.TryParse(xmlNodeCalibrationTxPower.InnerText,
                                                    out uint calibrationTxPower))
                                                {
                                                    // Calls are awaited one at a time, so calibration
                                                    // writes reach the device in document order.
                                                    var result =
                                                        await RTLSFunctions.DW1000SetCalibrationTxPowerTask(
                                                            dw1000Number, channelMode, calibrationTxPower,
                                                            _globalRelay.Relay);
                                                    // Every device result in Load is checked in three
                                                    // steps. KSRErrorCode must be KSREC_NoError, then
                                                    // Timeout must be false, and only then is
                                                    // Result.KSRResultFlag read. Exactly one ErrorList
                                                    // line is added for the first step that fails; a
                                                    // fully successful call adds nothing.
                                                    if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                    {
                                                        if (!result.Timeout)
                                                        {
                                                            if (result.Result.KSRResultFlag !=
                                                                tKSRResultFlag.NoError)
                                                            {
                                                                // The line names the transceiver, the channel mode
                                                                // and the returned flag, so a single failing
                                                                // calibration can be told apart from the others.
                                                                ErrorList.Add(
                                                                    $@"DW1000SetCalibrationTxPower({dw1000Number}, {
                                                                        channelMode}): {result.Result.KSRResultFlag}");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ErrorList.Add(
                                                                $@"DW1000SetCalibrationTxPower({dw1000Number}, {
                                                                    channelMode}): Timeout");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrorList.Add(
                                                            $@"DW1000SetCalibrationTxPower({dw1000Number}, {
                                                                channelMode}): {result.KSRErrorCode}");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $"DW1000SetCalibrationTxPower: Parse error: {GlobalStrings.UWBTransceiver}");
                                            }
                                        }
                                    }

                                    // Ten values are parsed in a fixed chain. The first one that
                                    // is missing or out of range adds a parse error naming its key
                                    // and stops the chain, so no configuration is sent for that
                                    // element. Nine values must fit a byte (0 to 255; "256" fails)
                                    // and SFDTimeout must fit a ushort (0 to 65535). The chain
                                    // runs even when calibration children failed, because
                                    // calibration results never block it.
                                    if (byte.TryParse(
                                        xmlNodeDW1000Configuration.SelectSingleNode(GlobalStrings.ChannelNumber)?.
                                            InnerText,
                                        out byte channelNumber))
                                    {
                                        if (byte.TryParse(
                                            xmlNodeDW1000Configuration.SelectSingleNode(
                                                GlobalStrings.PulseRepetitionFrequency)?.InnerText,
                                            out byte pulseRepetitionFrequency))
                                        {
                                            if (byte.TryParse(
                                                xmlNodeDW1000Configuration.SelectSingleNode(
                                                        GlobalStrings.TxPreambleLength)?.
                                                    InnerText,
                                                out byte txPreambleLength))
                                            {
                                                if (byte.TryParse(
                                                    xmlNodeDW1000Configuration.SelectSingleNode(
                                                        GlobalStrings.PreambleAcquisitionChunkSize)?.InnerText,
                                                    out byte preambleAcquisitionChunkSize))
                                                {
                                                    // Transmit and receive preamble codes are separate
                                                    // children, parsed and sent independently of each
                                                    // other.
                                                    if (byte.TryParse(
                                                        xmlNodeDW1000Configuration.SelectSingleNode(
                                                            GlobalStrings.TxPreambleCode)?.InnerText,
                                                        out byte txPreambleCode))
                                                    {
                                                        if (byte.TryParse(
                                                            xmlNodeDW1000Configuration.SelectSingleNode(
                                                                GlobalStrings.RxPreambleCode)?.InnerText,
                                                            out byte rxPreambleCode))
                                                        {
                                                            if (byte.TryParse(
                                                                xmlNodeDW1000Configuration.SelectSingleNode(
                                                                    GlobalStrings.SFD)?.InnerText,
                                                                out byte sfd))
                                                            {
                                                                if (byte.TryParse(
                                                                    xmlNodeDW1000Configuration.SelectSingleNode(
                                                                        GlobalStrings.DataRate)?.InnerText,
                                                                    out byte dataRate))
                                                                {
                                                                    if (byte.TryParse(
                                                                        xmlNodeDW1000Configuration.
                                                                            SelectSingleNode(
                                                                                GlobalStrings.PHRMode)?.InnerText,
                                                                        out byte phrMode))
                                                                    {
                                                                        // SFDTimeout is the only value in this chain wider
                                                                        // than a byte, so "300" passes here but would fail
                                                                        // any of the preceding nine.
                                                                        if (ushort.TryParse(
                                                                            xmlNodeDW1000Configuration.
                                                                                SelectSingleNode(
                                                                                    GlobalStrings.SFDTimeout)?
                                                                                .InnerText,
                                                                            out ushort sfdTimeout))
                                                                        {
                                                                            // All ten values plus the channel mode from the
                                                                            // Index attribute go out in a single call. It
                                                                            // follows the calibration writes of the same
                                                                            // element.
                                                                            var result =
                                                                                await RTLSFunctions
                                                                                    .SetDW1000ConfigurationTask(
                                                                                        channelMode, channelNumber,
                                                                                        pulseRepetitionFrequency,
                                                                                        txPreambleLength,
                                                                                        preambleAcquisitionChunkSize,
                                                                                        txPreambleCode,
                                                                                        rxPreambleCode, sfd,
                                                                                        dataRate,
                                                                                        phrMode,
                                                                                        sfdTimeout,
                                                                                        _globalRelay.Relay);
                                                                            // The same three-step result check is applied; the
                                                                            // message carries only the channel mode because this
                                                                            // call has no transceiver selector.
                                                                            if (result.KSRErrorCode ==
                                                                                tKSRErrorCode.KSREC_NoError)
                                                                            {
                                                                                if (!result.Timeout)
                                                                                {
                                                                                    if (result.Result
                                                                                        .KSRResultFlag !=
                                                                                        tKSRResultFlag
                                                                                            .NoError)
                                                                                    {
                                                                                        ErrorList.Add(
                                                                                            $"SetDW1000Configuration({channelMode}): {result.Result.KSRResultFlag}");
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    ErrorList.Add(
                                                                                        $"SetDW1000Configuration({channelMode}): Timeout");
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                ErrorList.Add(
                                                                                    $"SetDW1000Configuration({channelMode}): {result.KSRErrorCode}");
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ErrorList.Add(
                                                                                $"DW1000Configuration: Parse error: {GlobalStrings.SFDTimeout}");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        ErrorList.Add(
                                                                            $"DW1000Configuration: Parse error: {GlobalStrings.PHRMode}");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ErrorList.Add(
                                                                        $"DW1000Configuration: Parse error: {GlobalStrings.DataRate}");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ErrorList.Add(
                                                                    $"DW1000Configuration: Parse error: {GlobalStrings.SFD}");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ErrorList.Add(
                                                                $"DW1000Configuration: Parse error: {GlobalStrings.RxPreambleCode}");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrorList.Add(
                                                            $"DW1000Configuration: Parse error: {GlobalStrings.TxPreambleCode}");
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorList.Add(
                                                        $"DW1000Configuration: Parse error: {GlobalStrings.PreambleAcquisitionChunkSize}");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $"DW1000Configuration: Parse error: {GlobalStrings.TxPreambleLength}");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"DW1000Configuration: Parse error: {GlobalStrings.PulseRepetitionFrequency}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add(
                                            $"DW1000Configuration: Parse error: {GlobalStrings.ChannelNumber}");
                                    }
                                }
                                else
                                {
                                    // Reached when Index does not parse. Neither calibration nor
                                    // configuration is sent for this element.
                                    ErrorList.Add($"DW1000Configuration: Parse error: {GlobalStrings.Index}");
                                }
                            }
                        }
                    }
                    
                    #endregion

                    #region ResponderNumber

                    // ResponderNumber elements sit directly under the root, not inside a
                    // container. When none exist, the loop has nothing to iterate and the section
                    // does nothing.
                    if (!_loadingIsCanceled)
                    {
                        var xmlNodeListResponderNumber =
                            xmlRoot.SelectNodes(GlobalStrings.ResponderNumber);
                        if (xmlNodeListResponderNumber != null)
                        {
                            // This loop does not check the cancel flag between elements. A Cancel
                            // issued here takes effect at the RangingRole check.
                            foreach (var xmlNodeResponderNumber in
                                from XmlNode
                                    xmlNode in xmlNodeListResponderNumber
                                select xmlNode)
                            {
                                // The UWBTransceiver attribute picks the target transceiver, and
                                // the element text must fit a uint.
                                if (Enum.TryParse(
                                    xmlNodeResponderNumber.Attributes?[GlobalStrings.UWBTransceiver]?.InnerText,
                                    out tDW1000Number dw1000Number))
                                {
                                    if (uint.TryParse(xmlNodeResponderNumber.InnerText,
                                        out uint responderNumber))
                                    {
                                        // Only DW1000A and DW1000B map to a device call.
                                        // Enum.TryParse accepts numeric text, so a value that
                                        // names neither member can still parse. The discard arm
                                        // then yields null, and the null branch reports it as a
                                        // UWBTransceiver parse error instead of calling the
                                        // device.
                                        var result = dw1000Number switch
                                        {
                                            tDW1000Number.DW1000A => await RTLSFunctions.
                                                SetResponderNumberDW1000ATask(responderNumber, _globalRelay.Relay),
                                            tDW1000Number.DW1000B => await RTLSFunctions.
                                                SetResponderNumberDW1000BTask(responderNumber, _globalRelay.Relay),
                                            _ => null
                                        };
                                        // A null result therefore means that no call was made, not
                                        // that the device failed.
                                        if (result != null)
                                        {
                                            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (!result.Timeout)
                                                {
                                                    if (result.Result.KSRResultFlag != tKSRResultFlag.NoError)
                                                    {
                                                        ErrorList.Add(
                                                            $@"SetResponderNumber({dw1000Number}): {
                                                                result.Result.KSRResultFlag}");
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorList.Add(
                                                        $"SetResponderNumber({dw1000Number}): Timeout");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $@"SetResponderNumber({dw1000Number}): {
                                                        result.KSRErrorCode}");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"ResponderNumber({dw1000Number}): Parse error: {GlobalStrings.UWBTransceiver}");
                                        }
                                    }
                                    else
                                    {
                                        // This message already includes the parsed transceiver,
                                        // for example "ResponderNumber(DW1000A): Parse error: "
                                        // followed by the ResponderNumber key.
                                        ErrorList.Add(
                                            $"ResponderNumber({dw1000Number}): Parse error: {GlobalStrings.ResponderNumber}");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add(
                                        $"ResponderNumber: Parse error: {GlobalStrings.UWBTransceiver}");
                                }
                            }
                        }
                    }

                    #endregion

                    #region RangingRole

                    // Follows the same pattern as ResponderNumber, except that the element text
                    // must parse, case-sensitively, as a tRangingRole name or number. No cancel
                    // check is made between elements.
                    if (!_loadingIsCanceled)
                    {
                        var xmlNodeListRangingRole =
                            xmlRoot.SelectNodes(GlobalStrings.RangingRole);
                        if (xmlNodeListRangingRole != null)
                        {
                            foreach (var xmlNodeRangingRole in
                                from XmlNode
                                    xmlNode in xmlNodeListRangingRole
                                select xmlNode)
                            {
                                if (Enum.TryParse(
                                    xmlNodeRangingRole.Attributes?[GlobalStrings.UWBTransceiver]?.InnerText,
                                    out tDW1000Number dw1000Number))
                                {
                                    if (Enum.TryParse(xmlNodeRangingRole.InnerText,
                                        out tRangingRole rangingRole))
                                    {
                                        // A transceiver other than DW1000A or DW1000B yields null
                                        // and is reported below as a UWBTransceiver parse error.
                                        var result = dw1000Number switch
                                        {
                                            tDW1000Number.DW1000A => await RTLSFunctions.
                                                SetRangingRoleDW1000ATask(rangingRole, _globalRelay.Relay),
                                            tDW1000Number.DW1000B => await RTLSFunctions.
                                                SetRangingRoleDW1000BTask(rangingRole, _globalRelay.Relay),
                                            _ => null
                                        };
                                        if (result != null)
                                        {
                                            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                            {
                                                if (!result.Timeout)
                                                {
                                                    if (result.Result.KSRResultFlag != tKSRResultFlag.NoError)
                                                    {
                                                        ErrorList.Add(
                                                            $@"SetRangingRole({dw1000Number}): {
                                                                result.Result.KSRResultFlag}");
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorList.Add(
                                                        $"SetRangingRole({dw1000Number}): Timeout");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $@"SetRangingRole({dw1000Number}): {
                                                        result.KSRErrorCode}");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"RangingRole({dw1000Number}): Parse error: {GlobalStrings.UWBTransceiver}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add(
                                            $"RangingRole({dw1000Number}): Parse error: {GlobalStrings.RangingRole}");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add(
                                        $"RangingRole: Parse error: {GlobalStrings.UWBTransceiver}");
                                }
                            }
                        }
                    }

                    #endregion

                    #region RangeConfiguration

                    // RangeConfiguration elements sit directly under the root. Each carries its
                    // transceiver as an attribute and thirteen child values, including its own
                    // ChannelMode child rather than the Index attribute used by
                    // DW1000Configuration. No cancel check is made between elements.
                    if (!_loadingIsCanceled)
                    {
                        var xmlNodeListRangeConfiguration =
                            xmlRoot.SelectNodes(GlobalStrings.RangeConfiguration);
                        if (xmlNodeListRangeConfiguration != null)
                        {
                            foreach (var xmlNodeRangeConfiguration in
                                from XmlNode
                                    xmlNode in xmlNodeListRangeConfiguration
                                select xmlNode)
                            {
                                if (Enum.TryParse(
                                    xmlNodeRangeConfiguration.Attributes?[GlobalStrings.UWBTransceiver]?.InnerText,
                                    out tDW1000Number dw1000Number))
                                {
                                    // The ChannelMode child must parse as a tChannelMode; a
                                    // missing child gives null text and fails the parse.
                                    if (Enum.TryParse(
                                        xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.ChannelMode)?.InnerText,
                                        out tChannelMode channelMode))
                                    {
                                        // A chain of twelve numeric children with differing widths
                                        // follows. DiscoveryTimeout, AntennaDelay and
                                        // ActivityParameter are ushort; the five delay values are
                                        // uint; the two repetition counts, ActivityCode and
                                        // AnchorCount are byte. Example: a RangeRepetitions value
                                        // of "300" fails the byte parse, adds a RangeRepetitions
                                        // error, and nothing is sent for that element.
                                        if (ushort.TryParse(
                                            xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.DiscoveryTimeout)?.InnerText,
                                            out ushort discoveryTimeout))
                                        {
                                            if (uint.TryParse(
                                                xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.RangeInitToPollDelay)?.InnerText,
                                                out uint rangeInitToPollDelay))
                                            {
                                                if (uint.TryParse(
                                                    xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.FinalToPollDelay)?.InnerText,
                                                    out uint finalToPollDelay))
                                                {
                                                    if (byte.TryParse(
                                                        xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.RangeRepetitions)?.InnerText,
                                                        out byte rangeRepetitions))
                                                    {
                                                        if (byte.TryParse(
                                                            xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.BlinkRepetitions)?.InnerText,
                                                            out byte blinkRepetitions))
                                                        {
                                                            if (uint.TryParse(
                                                                xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.PollTxToRxDelay)?.InnerText,
                                                                out uint pollTxToRxDelay))
                                                            {
                                                                if (uint.TryParse(
                                                                    xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.BlinkTxToRxDelay)?.InnerText,
                                                                    out uint blinkTxToRxDelay))
                                                                {
                                                                    if (uint.TryParse(
                                                                        xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.ResponseRxToTxDelay)?.InnerText,
                                                                        out uint responseRxToTxDelay))
                                                                    {
                                                                        if (ushort.TryParse(
                                                                            xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.AntennaDelay)?.InnerText,
                                                                            out ushort antennaDelay))
                                                                        {
                                                                            // The ActivityCode child fills the activityNumber
                                                                            // argument.
                                                                            if (byte.TryParse(
                                                                                xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.ActivityCode)?.InnerText,
                                                                                out byte activityNumber))
                                                                            {
                                                                                if (ushort.TryParse(
                                                                                    xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.ActivityParameter)?.InnerText,
                                                                                    out ushort activityParameter))
                                                                                {
                                                                                    if (byte.TryParse(
                                                                                        xmlNodeRangeConfiguration.SelectSingleNode(GlobalStrings.AnchorCount)?.InnerText,
                                                                                        out byte anchorCount))
                                                                                    {
                                                                                        // The same thirteen values go to the A or B variant
                                                                                        // chosen by the transceiver; any other transceiver
                                                                                        // value yields null.
                                                                                        var result =
                                                                                            dw1000Number switch
                                                                                            {
                                                                                                tDW1000Number.DW1000A =>
                                                                                                    await RTLSFunctions.
                                                                                                        SetRangeConfigurationDW1000ATask(
                                                                                                            channelMode,
                                                                                                            discoveryTimeout,
                                                                                                            rangeInitToPollDelay,
                                                                                                            finalToPollDelay,
                                                                                                            rangeRepetitions,
                                                                                                            blinkRepetitions,
                                                                                                            pollTxToRxDelay,
                                                                                                            blinkTxToRxDelay,
                                                                                                            responseRxToTxDelay,
                                                                                                            antennaDelay,
                                                                                                            activityNumber,
                                                                                                            activityParameter,
                                                                                                            anchorCount,
                                                                                                            _globalRelay.Relay),
                                                                                                tDW1000Number.DW1000B =>
                                                                                                    await RTLSFunctions.
                                                                                                        SetRangeConfigurationDW1000BTask(
                                                                                                            channelMode,
                                                                                                            discoveryTimeout,
                                                                                                            rangeInitToPollDelay,
                                                                                                            finalToPollDelay,
                                                                                                            rangeRepetitions,
                                                                                                            blinkRepetitions,
                                                                                                            pollTxToRxDelay,
                                                                                                            blinkTxToRxDelay,
                                                                                                            responseRxToTxDelay,
                                                                                                            antennaDelay,
                                                                                                            activityNumber,
                                                                                                            activityParameter,
                                                                                                            anchorCount,
                                                                                                            _globalRelay.Relay),
                                                                                                _ => null
                                                                                            };
                                                                                        if (result != null)
                                                                                        {
                                                                                            if (result.KSRErrorCode ==
                                                                                                tKSRErrorCode.KSREC_NoError)
                                                                                            {
                                                                                                if (!result.Timeout)
                                                                                                {
                                                                                                    if (result.Result
                                                                                                            .KSRResultFlag !=
                                                                                                        tKSRResultFlag
                                                                                                            .NoError)
                                                                                                    {
                                                                                                        ErrorList
                                                                                                            .Add(
                                                                                                            $"SetRangeConfiguration({dw1000Number}): {result.Result.KSRResultFlag}");
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    ErrorList.Add(
                                                                                                        $"SetRangeConfiguration({dw1000Number}): Timeout");
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                ErrorList.Add(
                                                                                                    $"SetRangeConfiguration({dw1000Number}): {result.KSRErrorCode}");
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // Reached when the transceiver attribute parsed but
                                                                                            // matched neither switch arm.
                                                                                            ErrorList.Add(
                                                                                                $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.UWBTransceiver}");
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        ErrorList.Add(
                                                                                            $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.AnchorCount}");
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    ErrorList.Add(
                                                                                        $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.ActivityParameter}");
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                ErrorList.Add(
                                                                                    $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.ActivityCode}");
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            ErrorList.Add(
                                                                                $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.AntennaDelay}");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        ErrorList.Add(
                                                                            $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.ResponseRxToTxDelay}");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ErrorList.Add(
                                                                        $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.BlinkTxToRxDelay}");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ErrorList.Add(
                                                                    $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.PollTxToRxDelay}");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ErrorList.Add(
                                                                $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.BlinkRepetitions}");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrorList.Add(
                                                            $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.RangeRepetitions}");
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorList.Add(
                                                        $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.FinalToPollDelay}");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.RangeInitToPollDelay}");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.DiscoveryTimeout}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add(
                                            $"RangeConfiguration({dw1000Number}): Parse error: {GlobalStrings.ChannelMode}");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add(
                                        $"RangeConfiguration: Parse error: {GlobalStrings.UWBTransceiver}");
                                }
                            }
                        }
                    }

                    #endregion

                    #region BackboneRole

                    // Only the first BackboneRole element under the root is used. If it is absent,
                    // the section is skipped without an entry.
                    if (!_loadingIsCanceled)
                    {
                        var xmlNodeBackboneRole =
                            xmlRoot.SelectSingleNode(GlobalStrings.BackboneRole);
                        if (xmlNodeBackboneRole != null)
                        {
                            if (Enum.TryParse(xmlNodeBackboneRole.InnerText,
                                out tBackboneRole backboneRole))
                            {
                                // Unlike the DW1000 calls, this role call takes no transceiver
                                // selector.
                                var result = await RTLSFunctions.AT86SetRoleTask(backboneRole, _globalRelay.Relay);
                                if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                {
                                    if (!result.Timeout)
                                    {
                                        if (result.Result.KSRResultFlag != tKSRResultFlag.NoError)
                                        {
                                            ErrorList.Add($"SetBackboneRole: {result.Result.KSRResultFlag}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add($"SetBackboneRole: Timeout");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add($"SetBackboneRole: {result.KSRErrorCode}");
                                }
                            }
                            else
                            {
                                ErrorList.Add($"BackboneRole: Parse error: {GlobalStrings.BackboneRole}");
                            }
                        }
                    }

                    #endregion

                    #region BackboneConfiguration

                    // Only the first BackboneConfiguration element is read. It needs Enabled,
                    // ChannelNumber and TimeoutToPoll children, parsed in that order.
                    if (!_loadingIsCanceled)
                    {
                        var xmlNodeBackboneConfiguration =
                            xmlRoot.SelectSingleNode(GlobalStrings.BackboneConfiguration);
                        if (xmlNodeBackboneConfiguration != null)
                        {
                            // bool.TryParse accepts "True" or "false" in any letter case. Text
                            // such as "1" or "yes" fails and adds an Enabled parse error.
                            if (bool.TryParse(
                                xmlNodeBackboneConfiguration.SelectSingleNode(GlobalStrings.Enabled)?.InnerText,
                                out bool enabled))
                            {
                                // ChannelNumber shares its key with the DW1000 section but is
                                // parsed as a ushort here. "300" is therefore accepted here, while
                                // it would fail the byte parse there.
                                if (ushort.TryParse(
                                    xmlNodeBackboneConfiguration.SelectSingleNode(GlobalStrings.ChannelNumber)?.InnerText,
                                    out ushort channelNumber))
                                {
                                    if (ushort.TryParse(
                                        xmlNodeBackboneConfiguration.SelectSingleNode(GlobalStrings.TimeoutToPoll)?.InnerText,
                                        out ushort timeoutToPoll))
                                    {
                                        // A single call sends the enabled flag, the channel and
                                        // the poll timeout together.
                                        var result = await RTLSFunctions.SetBackboneConfigurationTask(enabled, channelNumber,
                                            timeoutToPoll, _globalRelay.Relay);
                                        if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                        {
                                            if (!result.Timeout)
                                            {
                                                if (result.Result.KSRResultFlag != tKSRResultFlag.NoError)
                                                {
                                                    ErrorList.Add(
                                                        $"SetBackboneConfiguration: {result.Result.KSRResultFlag}");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $"SetBackboneConfiguration: Timeout");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"SetBackboneConfiguration: {result.KSRErrorCode}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add(
                                            $"BackboneConfiguration: Parse error: {GlobalStrings.TimeoutToPoll}");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add(
                                        $"BackboneConfiguration: Parse error: {GlobalStrings.ChannelNumber}");
                                }
                            }
                            else
                            {
                                ErrorList.Add(
                                    $"BackboneConfiguration: Parse error: {GlobalStrings.Enabled}");
                            }
                        }
                    }

                    #endregion

                    #region Colors

                    // The Color and Pattern loops share this variable and fill it through out.
                    // Each TryParse overwrites it before use, so no value carries over from one
                    // element to the next.
                    byte index;
                    if (!_loadingIsCanceled)
                    {
                        // The Colors container holds Color children and is read like the DW1000
                        // section. A missing container skips the section, and TakeWhile stops
                        // between elements on cancel.
                        var xmlNodeListColor =
                            xmlRoot.SelectSingleNode(GlobalStrings.Colors)?.SelectNodes(GlobalStrings.Color);
                        if (xmlNodeListColor != null)
                        {
                            foreach (var xmlNodeColor in
                                xmlNodeListColor.OfType<XmlNode>()
                                    .TakeWhile(_ => !_loadingIsCanceled))
                            {
                                // Needs the Index attribute and then R, G and B children, each 0
                                // to 255. For example, R "255" passes, while "256" or "0x10" fails
                                // and adds an R error.
                                if (byte.TryParse(xmlNodeColor.Attributes?[GlobalStrings.Index]?.InnerText,
                                    out index))
                                {
                                    if (byte.TryParse(
                                        xmlNodeColor.SelectSingleNode(GlobalStrings.R)?.InnerText,
                                        out byte r))
                                    {
                                        if (byte.TryParse(
                                            xmlNodeColor.SelectSingleNode(GlobalStrings.G)?.InnerText,
                                            out byte g))
                                        {
                                            if (byte.TryParse(
                                                xmlNodeColor.SelectSingleNode(GlobalStrings.B)?.InnerText,
                                                out byte b))
                                            {
                                                // One call is made per Color element, in document
                                                // order. Indexes are not checked for duplicates, so
                                                // two elements with the same Index are both sent.
                                                var result = await RTLSFunctions.SetColorTask(index,
                                                    r, g, b, _globalRelay.Relay);
                                                if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                {
                                                    if (!result.Timeout)
                                                    {
                                                        if (result.Result.KSRResultFlag != tKSRResultFlag.NoError)
                                                        {
                                                            ErrorList.Add(
                                                                $"SetColor({index}): {result.Result.KSRResultFlag}");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrorList.Add(
                                                            $"SetColor({index}): Timeout");
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorList.Add(
                                                        $"SetColor({index}): {result.KSRErrorCode}");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $"ColorBrush: Parse error: {GlobalStrings.B}");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"ColorBrush: Parse error: {GlobalStrings.G}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add(
                                            $"ColorBrush: Parse error: {GlobalStrings.R}");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add($"ColorBrush: Parse error: {GlobalStrings.Index}");
                                }
                            }
                        }
                    }

                    #endregion

                    #region Patterns

                    // The Patterns container holds Pattern children and is handled like Colors,
                    // including the per-element cancel check.
                    if (!_loadingIsCanceled)
                    {
                        var xmlNodeListPattern =
                            xmlRoot.SelectSingleNode(GlobalStrings.Patterns)?.SelectNodes(GlobalStrings.Pattern);
                        if (xmlNodeListPattern != null)
                        {
                            foreach (var xmlNodePattern in
                                xmlNodeListPattern.OfType<XmlNode>()
                                    .TakeWhile(_ => !_loadingIsCanceled))
                            {
                                // Reuses index. The six children RiseDuration, OnHoldDuration,
                                // FallDuration, OffDuration, Luminosity and Iterations must each
                                // fit a byte. They are checked in that order, and the first
                                // failure names its key.
                                if (byte.TryParse(xmlNodePattern.Attributes?[GlobalStrings.Index]?.InnerText, out index))
                                {
                                    if (byte.TryParse(
                                        xmlNodePattern.SelectSingleNode(GlobalStrings.RiseDuration)
                                            ?.InnerText,
                                        out byte riseDuration))
                                    {
                                        if (byte.TryParse(
                                            xmlNodePattern.SelectSingleNode(GlobalStrings.OnHoldDuration)
                                                ?.InnerText,
                                            out byte onHoldDuration))
                                        {
                                            if (byte.TryParse(
                                                xmlNodePattern.SelectSingleNode(GlobalStrings.FallDuration)
                                                    ?.InnerText,
                                                out byte fallDuration))
                                            {
                                                if (byte.TryParse(
                                                    xmlNodePattern.SelectSingleNode(GlobalStrings.OffDuration)
                                                        ?.InnerText,
                                                    out byte offDuration))
                                                {
                                                    if (byte.TryParse(
                                                        xmlNodePattern.SelectSingleNode(GlobalStrings.Luminosity)
                                                            ?.InnerText,
                                                        out byte luminosity))
                                                    {
                                                        if (byte.TryParse(
                                                            xmlNodePattern.SelectSingleNode(
                                                                GlobalStrings.Iterations)?.InnerText,
                                                            out byte iterations))
                                                        {
                                                            // One call is made per Pattern element, in document
                                                            // order, and it carries all six values.
                                                            var result =
                                                                await RTLSFunctions.SetPatternTask(index,
                                                                    riseDuration, onHoldDuration, fallDuration,
                                                                    offDuration, luminosity, iterations,
                                                                    _globalRelay.Relay);
                                                            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                            {
                                                                if (!result.Timeout)
                                                                {
                                                                    if (result.Result.KSRResultFlag !=
                                                                        tKSRResultFlag.NoError)
                                                                    {
                                                                        ErrorList.Add(
                                                                            $"SetPattern({index}): {result.Result.KSRResultFlag}");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    ErrorList.Add(
                                                                        $"SetPattern({index}): Timeout");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ErrorList.Add(
                                                                    $"SetPattern({index}): {result.KSRErrorCode}");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ErrorList.Add(
                                                                $"Pattern: Parse error: {GlobalStrings.Iterations}");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrorList.Add(
                                                            $"Pattern: Parse error: {GlobalStrings.Luminosity}");
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorList.Add(
                                                        $"Pattern: Parse error: {GlobalStrings.OffDuration}");
                                                }
                                            }
                                            else
                                            {
                                                ErrorList.Add(
                                                    $"Pattern: Parse error: {GlobalStrings.FallDuration}");
                                            }
                                        }
                                        else
                                        {
                                            ErrorList.Add(
                                                $"Pattern: Parse error: {GlobalStrings.OnHoldDuration}");
                                        }
                                    }
                                    else
                                    {
                                        ErrorList.Add(
                                            $"Pattern: Parse error: {GlobalStrings.RiseDuration}");
                                    }
                                }
                                else
                                {
                                    ErrorList.Add($"Pattern: Parse error: {GlobalStrings.Index}");
                                }
                            }
                        }
                    }

                    #endregion

                    // Any entry, whether a parse error or a device failure, changes the message to
                    // a warning. The run is still reported as successful and the glow still
                    // becomes Success. A run stopped by Cancel also reaches this point and reports
                    // success for whatever was sent.
                    if (ErrorList.Any())
                    {
                        // ShowMessageAsync is awaited, so the glow change and the clearing of
                        // LoadingIsBusy wait until the message dialog has been closed.
                        await _dialogCoordinator.ShowMessageAsync(this, "Load configuration from file",
                            "Successful with some warnings");
                    }
                    else
                    {
                        await _dialogCoordinator.ShowMessageAsync(this, "Load configuration from file", "Successful");
                    }

                    LoadGlowState = GlowState.Success;
                }
                else
                {
                    // No root element means nothing was sent and no message is shown; only the
                    // glow signals the failure.
                    LoadGlowState = GlowState.Error;
                }

            }
            catch (Exception exception)
            {
                // Debug only
                if (Debugger.IsAttached)
                {
                    // Pauses an attached debugger at the failure point; without a debugger this
                    // step is skipped.
                    Debugger.Break();
                }
                // Commands that finished before the exception stay applied on the device. The
                // exception message is appended after any earlier entries, which are kept.
                ErrorList.Add(exception.Message);
                // The dialog shows only the exception text; the earlier ErrorList entries remain
                // visible in the bound list.
                await _dialogCoordinator.ShowMessageAsync(this, "Load configuration from file",
                    $"Error: {exception.Message}");
                LoadGlowState = GlowState.Error;
            }

            // Reached after both the normal path and the catch. It re-enables CanLoad and disables
            // CanCancel, while LoadingIsCanceled keeps its value until the next Load clears it.
            LoadingIsBusy = false;
        }

        /// <summary>
        /// Cancel only sets the flag: a device call already being awaited runs to completion, and
        /// Load stops at its next check. The flag change turns CanCancel false, so a second Cancel
        /// is disabled for the rest of this run.
        /// </summary>
        public void Cancel()
        {
            LoadingIsCanceled = true;
            CancelGlowState = GlowState.Success;
        }
    }
}

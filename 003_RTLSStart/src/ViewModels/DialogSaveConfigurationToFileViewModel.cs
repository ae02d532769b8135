/*
 * Reads a device's configuration over the relay held by GlobalRelay and writes it to an XML file
 * chosen in a dialog. Save opens an XmlWriter on ConfigurationFile, writes a root element, then
 * queries the device one setting group at a time. Each group is written only when its reply is
 * non-null, has no error code, did not time out and carries a NoError result flag; any other reply
 * drops the group without a message. SavingIsBusy and SavingIsCanceled drive CanSave and
 * CanCancel. Cancel only sets a flag that Save reads between groups and at loop heads, so a
 * canceled run still closes its open elements and ends like a normal save.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.ComponentModel.Composition;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using Effects;
using RTLSStart.Globals;
using RTLSStart.Classes;
using RTLSLib;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// MEF creates a new instance for each import, so every dialog starts with fresh busy, cancel
    /// and path state.
    /// </summary>
    [Export(typeof(DialogSaveConfigurationToFileViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal class DialogSaveConfigurationToFileViewModel : DialogViewModel
    {
        /// <summary>
        /// Supplies the relay passed to every device query in Save, and IsRelay, which picks the
        /// dialog colors in the constructor.
        /// </summary>
        private readonly GlobalRelay _globalRelay;
        /// <summary>
        /// Shows the success or error message, with this view model as the dialog context.
        /// </summary>
        private readonly IDialogCoordinator _dialogCoordinator;

        #region Binding properties

        // Dialog colors
        private static readonly Brush _defaultDialogBackground = Brushes.White;
        /// <summary>
        /// Fallback colors, kept when relay mode is off or when a resource lookup in the
        /// constructor does not yield a Brush.
        /// </summary>
        private static readonly Brush _defaultDialogForeground = Brushes.Black;

        /// <summary>
        /// Starts at the default brush and is replaced in the constructor only in relay mode.
        /// </summary>
        private Brush _dialogBackground = _defaultDialogBackground;
        public Brush DialogBackground
        {
            get => _dialogBackground;
            set
            {
                Set(ref _dialogBackground, value);
            }
        }

        private Brush _dialogForeground = _defaultDialogForeground;
        public Brush DialogForeground
        {
            get => _dialogForeground;
            set
            {
                Set(ref _dialogForeground, value);
            }
        }

        /// <summary>
        /// True from the first line of Save to its last. Save and Cancel both read it, so a change
        /// refreshes both guards.
        /// </summary>
        private bool _savingIsBusy;
        public bool SavingIsBusy
        {
            get => _savingIsBusy;
            set
            {
                // Set's result gates the guard refresh, so assigning the current value again
                // raises nothing more.
                if (Set(ref _savingIsBusy, value))
                {
                    NotifyOfPropertyChange(() => CanSave);
                    NotifyOfPropertyChange(() => CanCancel);
                }
            }
        }

        /// <summary>
        /// Set by Cancel and reset at the start of Save. Save reads the backing field directly
        /// before each setting group and at each loop head.
        /// </summary>
        private bool _savingIsCanceled;
        public bool SavingIsCanceled
        {
            get => _savingIsCanceled;
            set
            {
                if (Set(ref _savingIsCanceled, value))
                {
                    NotifyOfPropertyChange(() => CanCancel);
                }
            }
        }

        /// <summary>
        /// Path handed to XmlWriter.Create in Save. A change refreshes CanSave, which needs a path
        /// that is not empty or whitespace.
        /// </summary>
        private string _configurationFile;
        public string ConfigurationFile
        {
            get => _configurationFile;
            set
            {
                if (Set(ref _configurationFile, value))
                {
                    NotifyOfPropertyChange(() => CanSave);
                }
            }
        }

        /// <summary>
        /// Unlike the properties above, this setter raises the change notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        private GlowBehavior.GlowState _saveGlowState;
        public GlowBehavior.GlowState SaveGlowState
        {
            get => _saveGlowState;
            set
            {
                // Save sets Success after writing the root end element, and Stop after an
                // exception.
                _saveGlowState = value;
                NotifyOfPropertyChange();
            }
        }

        private GlowBehavior.GlowState _cancelGlowState;
        public GlowBehavior.GlowState CancelGlowState
        {
            get => _cancelGlowState;
            set
            {
                // Cancel sets this to Success as soon as the button is pressed, before Save has
                // actually stopped.
                _cancelGlowState = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Saving needs an idle dialog and a usable path. Example: not busy with path "a.xml" gives
        /// true; not busy with path "  " gives false; any path while busy gives false.
        /// </summary>
        public bool CanSave => !_savingIsBusy && !string.IsNullOrWhiteSpace(_configurationFile);

        /// <summary>
        /// Cancel is possible only while a save runs and before it has been requested once. After a
        /// press it stays off until the next Save resets the flag.
        /// </summary>
        public bool CanCancel => _savingIsBusy && !_savingIsCanceled;

        #endregion

        /// <summary>
        /// MEF supplies both dependencies. In relay mode the dialog takes its colors from
        /// application resources and keeps the defaults for any entry that is not a Brush.
        /// </summary>
        [ImportingConstructor]
        public DialogSaveConfigurationToFileViewModel(GlobalRelay globalRelay, IDialogCoordinator dialogCoordinator)
        {
            _globalRelay = globalRelay;
            _dialogCoordinator = dialogCoordinator;

            if (_globalRelay.IsRelay)
            {
                DialogBackground = Application.Current.Resources["SecondaryHighlightBrush"] as Brush ?? _defaultDialogBackground;
                DialogForeground = Application.Current.Resources["WhiteBrush"] as Brush ?? _defaultDialogForeground;
            }
        }

        #region Binding methods

        public void CloseDialog()
        {
            // Closes the dialog through the screen's own close request. Nothing here checks
            // whether a save is still running.
            TryClose();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it or see its errors. Every failure
        /// inside the try is caught and shown as a message. Device queries run one after another,
        /// each awaited before the next, and the XML structure follows that fixed order.
        /// </summary>
        public async void Save()
        {
            // Busy is raised first so CanSave turns false at once and a second Save cannot start
            // while this one runs.
            SavingIsBusy = true;
            // Clears a cancel left over from an earlier run, which would otherwise skip every
            // guarded group.
            SavingIsCanceled = false;

            // Stays 0 on success and becomes 1 only in the catch, which decides the final glow
            // state.
            int resultCode = 0;

            try
            {
                // Creating the writer from a path creates or overwrites the file. The async writer
                // calls below need settings with async enabled, otherwise they throw and the catch
                // reports the error. The using block disposes the writer on success and on
                // exceptions alike.
                using (XmlWriter writer = XmlWriter.Create(_configurationFile, App.XmlWriterSettings))
                {
                    // Root element, closed after every group, cancelled or not.
                    await writer.WriteStartElementAsync(null, GlobalStrings.RTLSConfiguration, null);

                    // No cancel check comes before this first query, so it always runs, even if
                    // Cancel is pressed right after Save starts.
                    var getInfoResult = await RTLSFunctions.GetInfoTask(_globalRelay.Relay);
                    // The same four-part success check guards every query below. A failed or
                    // timed-out reply just leaves its element out of the file.
                    if (getInfoResult != null && getInfoResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getInfoResult.Timeout && getInfoResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // The packed value holds the major version in bits 31 to 24, the minor in
                        // bits 23 to 16 and the sub version in the low 16 bits. The byte and
                        // ushort casts drop the higher bits.
                        byte SWMajor = (byte)(getInfoResult.Result.FirmwareVersionHighLowSub >> 24);
                        byte SWMinor = (byte)(getInfoResult.Result.FirmwareVersionHighLowSub >> 16);
                        ushort SWSub = (ushort)(getInfoResult.Result.FirmwareVersionHighLowSub);
                        uint SWBuild = getInfoResult.Result.FirmwareVersionBuild;
                        await writer.WriteElementStringAsync(null, GlobalStrings.FirmwareVersion, null, string.Format("{0:D1}.{1:D1}.{2:D2}.{3}", SWMajor, SWMinor, SWSub, SWBuild));
                    }

                    // Each later group has its own check, so a cancel that arrives while a query
                    // is awaited skips every group after it.
                    if (!_savingIsCanceled)
                    {
                        // Container for one entry per channel mode. It is closed below even when
                        // the loop ends early.
                        await writer.WriteStartElementAsync(null, GlobalStrings.DW1000Configurations, null);

                        //save all channel modes
                        for (tChannelMode channelMode = 0; (int)channelMode <= 7 && !_savingIsCanceled; channelMode++)
                        {
                            // The loop runs modes 0 through 7, eight passes, checking cancel only
                            // at its head, so a pass that has started finishes all three of its
                            // queries.
                            await writer.WriteStartElementAsync(null, GlobalStrings.DW1000Configuration, null);

                            // Writes the mode's integer value, so the index reads 0 to 7 rather
                            // than an enum name.
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.Index, null, ((int)channelMode).ToString());

                            //calibration TX power
                            var calibrationTxPowerUWB1 = await RTLSFunctions.DW1000GetCalibrationTxPowerTask(tDW1000Number.DW1000A, channelMode, _globalRelay.Relay);
                            // First transceiver, tagged "0". Each transceiver has its own element,
                            // so an entry may hold zero, one or two CalibrationTxPower children,
                            // depending on which queries succeed.
                            if (calibrationTxPowerUWB1 != null && calibrationTxPowerUWB1.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !calibrationTxPowerUWB1.Timeout && calibrationTxPowerUWB1.Result.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                await writer.WriteStartElementAsync(null, GlobalStrings.CalibrationTxPower, null);
                                await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "0");
                                await writer.WriteStringAsync(calibrationTxPowerUWB1.Result.TxPower.ToString());
                                await writer.WriteEndElementAsync();
                            }

                            // Same query for the second transceiver, tagged "1".
                            var calibrationTxPowerUWB2 = await RTLSFunctions.DW1000GetCalibrationTxPowerTask(tDW1000Number.DW1000B, channelMode, _globalRelay.Relay);
                            if (calibrationTxPowerUWB2 != null && calibrationTxPowerUWB2.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !calibrationTxPowerUWB2.Timeout && calibrationTxPowerUWB2.Result.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                await writer.WriteStartElementAsync(null, GlobalStrings.CalibrationTxPower, null);
                                await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "1");
                                await writer.WriteStringAsync(calibrationTxPowerUWB2.Result.TxPower.ToString());
                                await writer.WriteEndElementAsync();
                            }

                            //dw1000 configuration
                            var dw1000Configuration = await RTLSFunctions.GetDW1000ConfigurationTask(channelMode, _globalRelay.Relay);
                            // These fields are written straight into the per-mode element next to
                            // the power entries, with no wrapper element of their own.
                            if (dw1000Configuration != null && dw1000Configuration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !dw1000Configuration.Timeout && dw1000Configuration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                await writer.WriteElementStringAsync(null, GlobalStrings.ChannelNumber, null, dw1000Configuration.Result.ChannelNumber.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.PulseRepetitionFrequency, null, dw1000Configuration.Result.PulseRepetitionFrequency.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.TxPreambleLength, null, dw1000Configuration.Result.TxPreambleLength.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.PreambleAcquisitionChunkSize, null, dw1000Configuration.Result.PreambleAcquisitionChunkSize.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.TxPreambleCode, null, dw1000Configuration.Result.TxPreambleCode.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.RxPreambleCode, null, dw1000Configuration.Result.RxPreambleCode.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.SFD, null, dw1000Configuration.Result.SFD.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.DataRate, null, dw1000Configuration.Result.DataRate.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.PHRMode, null, dw1000Configuration.Result.PHRMode.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.SFDTimeout, null, dw1000Configuration.Result.SFDTimeout.ToString());
                            }

                            // Closes the per-mode element even when all three queries failed,
                            // which leaves an entry with only its Index attribute.
                            await writer.WriteEndElementAsync();
                        }

                        // Closes the container, whether all eight modes were written or the loop
                        // stopped on cancel.
                        await writer.WriteEndElementAsync();
                    }

                    if (!_savingIsCanceled)
                    {
                        //save responder number UWB 1
                        var getResponderNumberUWB1 = await RTLSFunctions.GetResponderNumberDW1000ATask(_globalRelay.Relay);
                        // Both responder numbers come before the ranging groups, each tagged with
                        // its transceiver.
                        if (getResponderNumberUWB1 != null && getResponderNumberUWB1.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getResponderNumberUWB1.Timeout && getResponderNumberUWB1.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.ResponderNumber, null);
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "0");
                            await writer.WriteStringAsync(getResponderNumberUWB1.Result.ResponderNumber.ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        //save responder number UWB 2
                        var getResponderNumberUWB2 = await RTLSFunctions.GetResponderNumberDW1000BTask(_globalRelay.Relay);
                        // Second transceiver, tagged "1". It is skipped by its own cancel check
                        // even when the first one was written.
                        if (getResponderNumberUWB2 != null && getResponderNumberUWB2.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getResponderNumberUWB2.Timeout && getResponderNumberUWB2.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.ResponderNumber, null);
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "1");
                            await writer.WriteStringAsync(getResponderNumberUWB2.Result.ResponderNumber.ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        //save ranging role UWB 1
                        var getRangingRoleUWB1 = await RTLSFunctions.GetRangingRoleDW1000ATask(_globalRelay.Relay);
                        // The file lists each transceiver's role and then its range configuration:
                        // role "0", range "0", role "1", range "1".
                        if (getRangingRoleUWB1 != null && getRangingRoleUWB1.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getRangingRoleUWB1.Timeout && getRangingRoleUWB1.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.RangingRole, null);
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "0");
                            // The cast to byte makes ToString write the numeric value of the role,
                            // not a name.
                            await writer.WriteStringAsync(((byte)getRangingRoleUWB1.Result.RangingRole).ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        //save ranging configuration UWB 1
                        var getRangeConfigurationUWB1 = await RTLSFunctions.GetRangeConfigurationDW1000ATask(_globalRelay.Relay);
                        // All thirteen range settings go in one element tagged "0". If the query
                        // fails, none of them is written.
                        if (getRangeConfigurationUWB1 != null && getRangeConfigurationUWB1.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getRangeConfigurationUWB1.Timeout && getRangeConfigurationUWB1.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.RangeConfiguration, null);
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "0");
                            // Channel mode is written as its byte value, matching the numeric
                            // index used in the configurations section.
                            await writer.WriteElementStringAsync(null, GlobalStrings.ChannelMode, null, ((byte)getRangeConfigurationUWB1.Result.ChannelMode).ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.DiscoveryTimeout, null, getRangeConfigurationUWB1.Result.DiscoveryTimeout.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.RangeInitToPollDelay, null, getRangeConfigurationUWB1.Result.RangeInitToPollDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.FinalToPollDelay, null, getRangeConfigurationUWB1.Result.FinalToPollDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.RangeRepetitions, null, getRangeConfigurationUWB1.Result.RangeRepetitions.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.BlinkRepetitions, null, getRangeConfigurationUWB1.Result.BlinkRepetitions.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.PollTxToRxDelay, null, getRangeConfigurationUWB1.Result.PollTxToRxDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.BlinkTxToRxDelay, null, getRangeConfigurationUWB1.Result.BlinkTxToRxDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ResponseRxToTxDelay, null, getRangeConfigurationUWB1.Result.ResponseRxToTxDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.AntennaDelay, null, getRangeConfigurationUWB1.Result.AntennaDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ActivityCode, null, getRangeConfigurationUWB1.Result.ActivityCode.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ActivityParameter, null, getRangeConfigurationUWB1.Result.ActivityParameter.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.AnchorCount, null, getRangeConfigurationUWB1.Result.AnchorCount.ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        //save ranging role UWB 2
                        var getRangingRoleUWB2 = await RTLSFunctions.GetRangingRoleDW1000BTask(_globalRelay.Relay);
                        // Same role query and success check as for the first transceiver, tagged
                        // "1".
                        if (getRangingRoleUWB2 != null && getRangingRoleUWB2.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getRangingRoleUWB2.Timeout && getRangingRoleUWB2.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.RangingRole, null);
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "1");
                            await writer.WriteStringAsync(((byte)getRangingRoleUWB2.Result.RangingRole).ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        //save ranging configuration UWB 2
                        var getRangeConfigurationUWB2 = await RTLSFunctions.GetRangeConfigurationDW1000BTask(_globalRelay.Relay);
                        // Same layout as the first range configuration, tagged "1".
                        if (getRangeConfigurationUWB2 != null && getRangeConfigurationUWB2.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getRangeConfigurationUWB2.Timeout && getRangeConfigurationUWB2.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.RangeConfiguration, null);
                            await writer.WriteAttributeStringAsync(null, GlobalStrings.UWBTransceiver, null, "1");
                            await writer.WriteElementStringAsync(null, GlobalStrings.ChannelMode, null, ((byte)getRangeConfigurationUWB2.Result.ChannelMode).ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.DiscoveryTimeout, null, getRangeConfigurationUWB2.Result.DiscoveryTimeout.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.RangeInitToPollDelay, null, getRangeConfigurationUWB2.Result.RangeInitToPollDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.FinalToPollDelay, null, getRangeConfigurationUWB2.Result.FinalToPollDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.RangeRepetitions, null, getRangeConfigurationUWB2.Result.RangeRepetitions.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.BlinkRepetitions, null, getRangeConfigurationUWB2.Result.BlinkRepetitions.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.PollTxToRxDelay, null, getRangeConfigurationUWB2.Result.PollTxToRxDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.BlinkTxToRxDelay, null, getRangeConfigurationUWB2.Result.BlinkTxToRxDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ResponseRxToTxDelay, null, getRangeConfigurationUWB2.Result.ResponseRxToTxDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.AntennaDelay, null, getRangeConfigurationUWB2.Result.AntennaDelay.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ActivityCode, null, getRangeConfigurationUWB2.Result.ActivityCode.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ActivityParameter, null, getRangeConfigurationUWB2.Result.ActivityParameter.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.AnchorCount, null, getRangeConfigurationUWB2.Result.AnchorCount.ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        //save AT86 role
                        var getAT86RoleUWB1 = await RTLSFunctions.AT86GetRoleTask(_globalRelay.Relay);
                        if (getAT86RoleUWB1 != null && getAT86RoleUWB1.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getAT86RoleUWB1.Timeout && getAT86RoleUWB1.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            // The backbone role has no transceiver attribute because the query
                            // returns a single value for the device.
                            await writer.WriteStartElementAsync(null, GlobalStrings.BackboneRole, null);
                            await writer.WriteStringAsync(((byte)getAT86RoleUWB1.Result.BackboneRole).ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        var getBackboneConfiguration = await RTLSFunctions.GetBackboneConfigurationTask(_globalRelay.Relay);
                        // Three backbone settings, written together only when the single query
                        // succeeds.
                        if (getBackboneConfiguration != null && getBackboneConfiguration.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getBackboneConfiguration.Timeout && getBackboneConfiguration.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            await writer.WriteStartElementAsync(null, GlobalStrings.BackboneConfiguration, null);
                            await writer.WriteElementStringAsync(null, GlobalStrings.Enabled, null, getBackboneConfiguration.Result.Enabled.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.ChannelNumber, null, getBackboneConfiguration.Result.ChannelNumber.ToString());
                            await writer.WriteElementStringAsync(null, GlobalStrings.TimeoutToPoll, null, getBackboneConfiguration.Result.TimeoutToPoll.ToString());
                            await writer.WriteEndElementAsync();
                        }
                    }

                    if (!_savingIsCanceled)
                    {
                        // Color slots 0 to 7 are queried one by one, with cancel checked at each
                        // loop head. A failed slot is left out, so a reader must use the Index
                        // attribute, not the element's position.
                        await writer.WriteStartElementAsync(null, GlobalStrings.Colors, null);

                        for (byte i = 0; i < 8 && !_savingIsCanceled; i++)
                        {
                            var getColor = await RTLSFunctions.GetColorTask(i, _globalRelay.Relay);
                            if (getColor != null && getColor.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getColor.Timeout && getColor.Result.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                await writer.WriteStartElementAsync(null, GlobalStrings.Color, null);
                                await writer.WriteAttributeStringAsync(null, GlobalStrings.Index, null, i.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.R, null, getColor.Result.ColorR.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.G, null, getColor.Result.ColorG.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.B, null, getColor.Result.ColorB.ToString());
                                await writer.WriteEndElementAsync();
                            }
                        }

                        // Closes the color list, which may be empty if every query failed.
                        await writer.WriteEndElementAsync();
                    }

                    if (!_savingIsCanceled)
                    {
                        // Pattern slots 0 to 7 follow the same scheme as the colors: an Index
                        // attribute and left out on failure.
                        await writer.WriteStartElementAsync(null, GlobalStrings.Patterns, null);

                        for (byte i = 0; i < 8 && !_savingIsCanceled; i++)
                        {
                            var getPattern = await RTLSFunctions.GetPatternTask(i, _globalRelay.Relay);
                            if (getPattern != null && getPattern.KSRErrorCode == tKSRErrorCode.KSREC_NoError && !getPattern.Timeout && getPattern.Result.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                await writer.WriteStartElementAsync(null, GlobalStrings.Pattern, null);
                                await writer.WriteAttributeStringAsync(null, GlobalStrings.Index, null, i.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.RiseDuration, null, getPattern.Result.RiseDuration.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.OnHoldDuration, null, getPattern.Result.OnHoldDuration.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.FallDuration, null, getPattern.Result.FallDuration.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.OffDuration, null, getPattern.Result.OffDuration.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.Luminosity, null, getPattern.Result.Luminosity.ToString());
                                await writer.WriteElementStringAsync(null, GlobalStrings.Iterations, null, getPattern.Result.Iterations.ToString());
                                await writer.WriteEndElementAsync();
                            }
                        }

                        await writer.WriteEndElementAsync();
                    }

                    // Closes the root. This line is reached after a cancel too, so a canceled run
                    // leaves a well-formed file that holds only the groups written before the
                    // cancel.
                    await writer.WriteEndElementAsync();
                    // Pushes buffered output to the file before the message is shown. The file
                    // itself is closed when the using block ends.
                    await writer.FlushAsync();

                    // Set on every run that gets here, including a canceled one.
                    SaveGlowState = GlowBehavior.GlowState.Success;
                    // Awaited inside the using block, so the writer and file stay open until this
                    // call returns.
                    await _dialogCoordinator.ShowMessageAsync(this, "Save configuration to file", "Successful");
                }
            }
            catch (Exception ex)
            {
                // Catches errors from creating the file, from the writer and from any device query
                // task. Whatever was written before the exception stays in the file when the
                // writer is disposed.
                await _dialogCoordinator.ShowMessageAsync(this, "Save configuration to file", $"Error: {ex.Message}");
                resultCode = 1;
            }

            if (resultCode == 1)
            {
                // Only the error path sets Stop. A successful run keeps the Success set just
                // before its message.
                SaveGlowState = GlowBehavior.GlowState.Stop;
            }

            // Clearing busy turns Cancel off and turns Save back on when the path is still valid.
            // A set cancel flag stays set until the next Save clears it.
            SavingIsBusy = false;
        }

        /// <summary>
        /// Cancel does not interrupt a query that is already awaited. Save notices the flag only at
        /// its next check, so one more query or loop pass may still run and be written.
        /// </summary>
        public void Cancel()
        {
            SavingIsCanceled = true;
            CancelGlowState = GlowBehavior.GlowState.Success;
        }

        #endregion
    }
}

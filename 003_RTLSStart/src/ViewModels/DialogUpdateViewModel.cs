/*
 * Runs a firmware update for the device behind the global relay as a dialog view model. The user
 * picks a file, Update streams it to the device in blocks and then triggers flashing, and Reboot
 * restarts the device afterwards. UpdateTask reads a length-prefixed header from the file and
 * sends it in a prepare call; the device's answer gives the offset, length and block size of the
 * data to transmit. Update, Cancel, Close and the Disconnected message share the PerformUpdate,
 * PauseUpdate and CancelUpdate flags, which the transmit loop polls between blocks. Each relay
 * call is judged by library error code, then timeout, then the device's result flag, and the
 * outcome goes to UpdateStatus and a glow state.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Effects;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;

namespace RTLSStart.ViewModels
{
    // ReSharper disable once HollowTypeName
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DialogUpdateViewModel : DialogViewModel,
                                         IHandle<MessageClass>
    {
        #region Private types
        #endregion

        #region Private types for parameters
        #endregion

        #region Private constants
        /// <summary>
        /// Passed to the flash call and also used as the start of the on-screen countdown, which
        /// the one-second timer lowers by one per tick.
        /// </summary>
        private const int _flashTimeout = 1000;
        #endregion

        #region Static private readonly fields
        #endregion

        #region Static private fields
        #endregion

        #region Private readonly fields
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogCoordinator _dialogCoordinator;
        private readonly GlobalRelay _globalRelay;

        private Brush _dialogBackground = Brushes.White;
        private Brush _dialogForeground = Brushes.Black;
        private string _progressTimeoutLabel = "Progress";
        private double _updateProgressMaximum = 1.0;

        /// <summary>
        /// Created once per instance. Its interval and Tick handler are set in OnActivateAsync and
        /// the handler is removed in OnDeactivateAsync, so the countdown only runs while the dialog
        /// is active.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerUpdateFlash = new DispatcherTimer();
        #endregion

        #region Private fields
        private string _updateStatus;
        private string _updateFile;
        private bool _updateFileValid;
        private double _updateProgress;
        /// <summary>
        /// True while UpdateTask runs. Update sets it and clears it after awaiting the task, and
        /// Close uses it to choose between asking to cancel and closing.
        /// </summary>
        private bool _performUpdate;
        /// <summary>
        /// Set while a confirmation dialog is open. While it is true, the transmit loop waits in
        /// 100 ms steps instead of sending.
        /// </summary>
        private bool _pauseUpdate;
        /// <summary>
        /// Polled by the transmit loop before each block and checked again before flashing. Once it
        /// is set, no further data is sent and the update ends as Canceled.
        /// </summary>
        private bool _cancelUpdate;
        /// <summary>
        /// Set only on disconnection, together with CancelUpdate, before the dialog closes.
        /// </summary>
        private bool _silentCancel;
        private GlowBehavior.GlowState _updateGlowState;
        private GlowBehavior.GlowState _rebootGlowState;
        #endregion

        #region Events
        #endregion

        #region Public routed commands
        #endregion

        #region Ports
        #endregion

        #region Public properties
        public ApplicationSettings ApplicationSettings { get; set; }

        public Brush DialogBackground
        {
            get => _dialogBackground;
            set
            {
                if (Equals(_dialogBackground, value))
                {
                    return;
                }

                _dialogBackground = value;
                NotifyOfPropertyChange(() => DialogBackground);
            }
        }

        public Brush DialogForeground
        {
            get => _dialogForeground;
            set
            {
                if (Equals(_dialogForeground, value))
                {
                    return;
                }

                _dialogForeground = value;
                NotifyOfPropertyChange(() => DialogForeground);
            }
        }

        public string ProgressTimeoutLabel
        {
            get => _progressTimeoutLabel;
            set
            {
                if (_progressTimeoutLabel == value)
                {
                    return;
                }

                _progressTimeoutLabel = value;
                NotifyOfPropertyChange(() => ProgressTimeoutLabel);
            }
        }

        public string UpdateStatus
        {
            get => _updateStatus;
            set
            {
                if (_updateStatus == value)
                {
                    return;
                }

                _updateStatus = value;
                NotifyOfPropertyChange(() => UpdateStatus);
            }
        }

        public string UpdateFile
        {
            get => _updateFile;
            set
            {
                if (_updateFile == value)
                {
                    return;
                }

                _updateFile = value;
                // Validity is recomputed on every path change. File.Exists gives false for a null,
                // empty or missing path, which keeps CanUpdate false.
                UpdateFileValid = File.Exists(_updateFile);
                NotifyOfPropertyChange(() => UpdateFile);
            }
        }

        public bool UpdateFileValid
        {
            get => _updateFileValid;
            set
            {
                if (_updateFileValid == value)
                {
                    return;
                }

                _updateFileValid = value;
                NotifyOfPropertyChange(() => UpdateFileValid);
                // CanUpdate reads this flag, so its guard is refreshed here; Caliburn uses
                // Can-prefixed properties to enable the matching action.
                NotifyOfPropertyChange(() => CanUpdate);
            }
        }

        public double UpdateProgressMaximum
        {
            get => _updateProgressMaximum;
            set
            {
                // Values closer than 0.1 to the current one are treated as no change and are not
                // stored. Byte counts and the countdown move in whole steps, so real changes pass.
                if (Math.Abs(_updateProgressMaximum - value) < 0.1)
                {
                    return;
                }

                _updateProgressMaximum = value;
                NotifyOfPropertyChange(() => UpdateProgressMaximum);
            }
        }

        public double UpdateProgress
        {
            get => _updateProgress;
            set
            {
                // The same 0.1 tolerance as the maximum applies here.
                if (Math.Abs(_updateProgress - value) < 0.1)
                {
                    return;
                }

                _updateProgress = value;
                NotifyOfPropertyChange(() => UpdateProgress);
            }
        }

        public bool PerformUpdate
        {
            get => _performUpdate;
            set
            {
                if (_performUpdate == value)
                {
                    return;
                }

                _performUpdate = value;
                // One flag drives three guards: while an update runs, Update and Reboot are
                // disabled and Cancel is enabled, unless a cancel is already confirmed.
                NotifyOfPropertyChange(() => PerformUpdate);
                NotifyOfPropertyChange(() => CanUpdate);
                NotifyOfPropertyChange(() => CanCancel);
                NotifyOfPropertyChange(() => CanReboot);
            }
        }

        public bool PauseUpdate
        {
            get => _pauseUpdate;
            set
            {
                if (_pauseUpdate == value)
                {
                    return;
                }

                _pauseUpdate = value;
                NotifyOfPropertyChange(() => PauseUpdate);
            }
        }

        public bool CancelUpdate
        {
            get => _cancelUpdate;
            set
            {
                if (_cancelUpdate == value)
                {
                    return;
                }

                _cancelUpdate = value;
                NotifyOfPropertyChange(() => CancelUpdate);
                NotifyOfPropertyChange(() => CanCancel);
            }
        }

        public bool SilentCancel
        {
            get => _silentCancel;
            set
            {
                if (_silentCancel == value)
                {
                    return;
                }

                _silentCancel = value;
                NotifyOfPropertyChange(() => SilentCancel);
            }
        }

        /// <summary>
        /// Example: with a valid file and no running update this is true; once Update sets
        /// PerformUpdate it turns false until the task has ended.
        /// </summary>
        public bool CanUpdate => _updateFileValid && (_performUpdate == false);

        /// <summary>
        /// Cancel is offered only during an update, and only until a cancel has been confirmed.
        /// </summary>
        public bool CanCancel => _performUpdate && (_cancelUpdate == false);

        /// <summary>
        /// Reboot stays blocked for the whole update, including the flash phase.
        /// </summary>
        public bool CanReboot => _performUpdate == false;

        public GlowBehavior.GlowState UpdateGlowState
        {
            get => _updateGlowState;
            set
            {
                // There is no equality check, so every assignment notifies, even when the state is
                // unchanged.
                _updateGlowState = value;
                NotifyOfPropertyChange(() => UpdateGlowState);
            }
        }

        public GlowBehavior.GlowState RebootGlowState
        {
            get => _rebootGlowState;
            set
            {
                _rebootGlowState = value;
                NotifyOfPropertyChange(() => RebootGlowState);
            }
        }
        #endregion

        #region Constructor, destructor
        // ReSharper disable once TooManyDependencies
        [ImportingConstructor]
        public DialogUpdateViewModel(IEventAggregator eventAggregator,
                                     IDialogCoordinator dialogCoordinator,
                                     GlobalRelay globalRelay,
                                     ApplicationSettings applicationSettings)
        {
            _eventAggregator = eventAggregator;
            _dialogCoordinator = dialogCoordinator;
            _globalRelay = globalRelay;
            ApplicationSettings = applicationSettings;

            // In relay mode the colors come from application resources; otherwise the white and
            // black field defaults stay.
            if (_globalRelay.IsRelay)
            {
                DialogBackground = Application.Current.Resources["SecondaryHighlightBrush"] as Brush;
                DialogForeground = Application.Current.Resources["WhiteBrush"] as Brush;
            }
        }
        #endregion

        #region Public methods
        public void ClearFirmwareUpdateFiles()
        {
            // Empties the persisted list of firmware files, which UpdateTask keeps ordered with
            // the most recently used file first.
            ApplicationSettings.FirmwareUpdateFiles.Clear();
        }

        /// <summary>
        /// This is the UI action entry point. It resets the pause and cancel flags left from any
        /// earlier run, and PerformUpdate stays true until UpdateTask has finished, including its
        /// flash and reset steps.
        /// </summary>
        public async void Update()
        {
            PerformUpdate = true;
            PauseUpdate = false;
            CancelUpdate = false;
            await UpdateTask();
            PerformUpdate = false;
        }

        public async void Cancel()
        {
            // Pausing first keeps the transmit loop from sending more blocks while the question is
            // open. The pause is released after either answer, and on Yes the loop breaks at its
            // next check.
            PauseUpdate = true;

            MessageDialogResult dialogResult = await _dialogCoordinator.ShowMessageAsync(this,
                                                                                         "Cancel firmware update?",
                                                                                         "Are you sure?",
                                                                                         MessageDialogStyle.AffirmativeAndNegative,
                                                                                         new MetroDialogSettings
                                                                                         {
                                                                                             AffirmativeButtonText = "Yes",
                                                                                             NegativeButtonText = "No"
                                                                                         });

            if (dialogResult == MessageDialogResult.Affirmative)
            {
                CancelUpdate = true;
            }

            PauseUpdate = false;
        }

        public async void Reboot()
        {
            MessageDialogResult dialogResult = await _dialogCoordinator.ShowMessageAsync(this,
                                                                                         "Reboot",
                                                                                         "Shall the device be rebooted?",
                                                                                         MessageDialogStyle.AffirmativeAndNegative,
                                                                                         new MetroDialogSettings
                                                                                         {
                                                                                             AffirmativeButtonText = "Yes",
                                                                                             NegativeButtonText = "No"
                                                                                         });

            // The reboot runs only on Yes; during an update the CanReboot guard keeps this action
            // disabled.
            if (dialogResult == MessageDialogResult.Affirmative)
            {
                RTLSFunctions.ResultClass<RTLSFunctions.StructReboot> taskResultReboot = await RTLSFunctions.RebootTask(_globalRelay.Relay);

                // Results are judged in order: the library error code first, then the timeout
                // flag, then the device's result flag. Only all three clean count as success.
                if (taskResultReboot.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                {
                    if (taskResultReboot.Timeout == false)
                    {
                        if (taskResultReboot.Result.KSRResultFlag == tKSRResultFlag.NoError)
                        {
                            UpdateStatus = $"Reboot: Successful";
                            RebootGlowState = GlowBehavior.GlowState.Success;
                        }
                        else
                        {
                            UpdateStatus = $"Reboot: Error ({taskResultReboot.Result.KSRResultFlag})";
                            RebootGlowState = GlowBehavior.GlowState.Error;
                        }
                    }
                    else
                    {
                        UpdateStatus = $"Reboot: Timeout";
                        RebootGlowState = GlowBehavior.GlowState.Error;
                    }
                }
                else
                {
                    UpdateStatus = $"Reboot: Error ({taskResultReboot.KSRErrorCode})";
                    RebootGlowState = GlowBehavior.GlowState.Error;
                }
            }
        }

        public async void Close()
        {
            // While an update runs, Close does not close: it asks the same cancel question as
            // Cancel. The dialog stays open until Close is called again after the update has
            // ended.
            if (_performUpdate)
            {
                PauseUpdate = true;

                MessageDialogResult dialogResult = await _dialogCoordinator.ShowMessageAsync(this,
                                                                                             "Cancel firmware update?",
                                                                                             "Are you sure?",
                                                                                             MessageDialogStyle.AffirmativeAndNegative,
                                                                                             new MetroDialogSettings
                                                                                             {
                                                                                                 AffirmativeButtonText = "Yes",
                                                                                                 NegativeButtonText = "No"
                                                                                             });

                if (dialogResult == MessageDialogResult.Affirmative)
                {
                    CancelUpdate = true;
                }

                PauseUpdate = false;
            }
            else
            {
                TryClose();
            }
        }
        #endregion

        #region Private methods
        private async Task UpdateTask()
        {
            // Collects every failure. It decides whether flashing is attempted and whether the
            // Error glow is set at the end.
            bool error = false;

            //
            // Sort file to top of list
            //
            int index = ApplicationSettings.FirmwareUpdateFiles.IndexOf(_updateFile);
            // Moves the chosen file to position 0 of the persisted list. An absent file is
            // inserted there, a file elsewhere is moved, and a file already at index 0 is left
            // alone. The list is changed on the UI thread.
            if (index == -1)
            {
                Execute.OnUIThread(() =>
                {
                    ApplicationSettings.FirmwareUpdateFiles.Insert(0, _updateFile);
                });
            }
            else if (index > 0)
            {
                Execute.OnUIThread(() =>
                {
                    ApplicationSettings.FirmwareUpdateFiles.Move(index, 0);
                });
            }

            UpdateStatus = "Firmware update prepare ...";

            try
            {
                // get file information
                FileInfo fileInfo = new FileInfo(_updateFile);
                // The length as an unsigned value; it bounds the header checks below.
                uint fileLength = (uint)fileInfo.Length;

                // open file for reading
                using (FileStream fileStream = fileInfo.OpenRead())
                {
                    byte[] header = new byte[4];

                    // A file of 4 bytes or less cannot hold the length prefix plus any content. It
                    // is rejected without a new status text, and the Error glow is still set at
                    // the end.
                    if (fileLength <= header.Length)
                    {
                        error = true;
                    }
                    else
                    {
                        fileStream.Position = 0;
                        int requestLength = header.Length;
                        int readLength = await fileStream.ReadAsync(header, 0, header.Length);

                        if (requestLength != readLength)
                        {
                            error = true;
                        }
                        else
                        {
                            // The first four bytes are a little-endian 32-bit header length.
                            // Example: bytes 40 00 00 00 give 0x40 = 64, so 64 bytes are read
                            // next.
                            int headerLength = header[0];
                            headerLength |= header[1] << 8;
                            headerLength |= header[2] << 16;
                            headerLength |= header[3] << 24;

                            // The header may not extend past the end of the file.
                            if (fileLength < headerLength)
                            {
                                error = true;
                            }
                            else
                            {
                                // The header is read again from position 0. The length therefore
                                // counts the four prefix bytes, and the whole block, prefix
                                // included, is sent in the prepare call.
                                header = new byte[headerLength];

                                fileStream.Position = 0;
                                requestLength = headerLength;
                                readLength = await fileStream.ReadAsync(header, 0, headerLength);

                                if (requestLength != readLength)
                                {
                                    error = true;
                                }
                                else
                                {
                                    // The device answers the prepare call with three values:
                                    // Offset, where the data starts in the file; Length, the
                                    // number of bytes to send; and MaxDataSize, the largest block
                                    // it accepts.
                                    RTLSFunctions.ResultClass<RTLSFunctions.StructFirmwareUpdatePrepare> taskResultFirmwareUpdatePrepare = await RTLSFunctions
                                                                                                                                                  .FirmwareUpdatePrepareTask(header, _globalRelay.Relay);

                                    if (taskResultFirmwareUpdatePrepare.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                    {
                                        if (taskResultFirmwareUpdatePrepare.Timeout == false)
                                        {
                                            if (taskResultFirmwareUpdatePrepare.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                            {
                                                UpdateStatus = "Firmware update prepare ... successful";

                                                // A cancel confirmed while the prepare call was
                                                // pending skips the transmission entirely.
                                                if (_cancelUpdate == false)
                                                {
                                                    uint bytesSent = 0;
                                                    uint bytesLeft = taskResultFirmwareUpdatePrepare.Result.Length;
                                                    uint blockSize = taskResultFirmwareUpdatePrepare.Result.MaxDataSize;
                                                    UpdateProgress = 0;
                                                    UpdateProgressMaximum = taskResultFirmwareUpdatePrepare.Result.Length;

                                                    UpdateStatus = "Firmware update transmit data ...";
                                                    // Reading continues at the offset from the device's
                                                    // answer, not at the end of the header.
                                                    fileStream.Position = taskResultFirmwareUpdatePrepare.Result.Offset;

                                                    while (bytesLeft > 0)
                                                    {
                                                        // Cancel is checked before pause, so a confirmed
                                                        // cancel ends the loop even if PauseUpdate were
                                                        // still set.
                                                        if (_cancelUpdate)
                                                        {
                                                            break;
                                                        }

                                                        if (_pauseUpdate)
                                                        {
                                                            await Task.Delay(100);
                                                            continue;
                                                        }

                                                        // Evaluates to the smaller of bytesLeft and
                                                        // blockSize. Example: a Length of 1000 and a
                                                        // MaxDataSize of 256 give blocks of 256, 256, 256
                                                        // and 232 bytes.
                                                        uint bytesToSendLength = (bytesLeft > blockSize) ? ((bytesLeft < blockSize) ? bytesLeft : blockSize) : bytesLeft;
                                                        byte[] bytesToSend = new byte[bytesToSendLength];
                                                        requestLength = (int)bytesToSendLength;
                                                        readLength = await fileStream.ReadAsync(bytesToSend, 0, (int)bytesToSendLength);

                                                        // A read that returns fewer bytes than requested
                                                        // stops the loop with an error.
                                                        if (requestLength != readLength)
                                                        {
                                                            error = true;
                                                            break;
                                                        }

                                                        // The counters advance before the block is sent, so
                                                        // after a failed send bytesSent already includes
                                                        // that block. The status text and progress bar
                                                        // change only on success.
                                                        bytesSent += bytesToSendLength;
                                                        bytesLeft -= bytesToSendLength;
                                                        RTLSFunctions.ResultClass<RTLSFunctions.StructFirmwareUpdateTransmitData> taskResultFirmwareUpdateTransmitData = await RTLSFunctions
                                                                                                                                                                              .FirmwareUpdateTransmitDataTask(bytesToSend, _globalRelay.Relay);

                                                        if (taskResultFirmwareUpdateTransmitData.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                                                        {
                                                            if (taskResultFirmwareUpdateTransmitData.Timeout == false)
                                                            {
                                                                if (taskResultFirmwareUpdateTransmitData.Result.KSRResultFlag == tKSRResultFlag.NoError)
                                                                {
                                                                    UpdateStatus = $"Firmware update transmit data ... {bytesSent} of {taskResultFirmwareUpdatePrepare.Result.Length} bytes";
                                                                    UpdateProgress = bytesSent;
                                                                }
                                                                else
                                                                {
                                                                    error = true;
                                                                    UpdateStatus = $"Firmware update transmit data ... {taskResultFirmwareUpdateTransmitData.Result.KSRResultFlag}";
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                UpdateStatus = "Firmware update transmit data ... timeout";
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            UpdateStatus = $"Firmware update transmit data ... {taskResultFirmwareUpdateTransmitData.KSRErrorCode}";
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                UpdateStatus = $"Firmware update prepare ... {taskResultFirmwareUpdatePrepare.Result.KSRResultFlag}";
                                                error = true;
                                            }
                                        }
                                        else
                                        {
                                            UpdateStatus = "Firmware update prepare ... timeout";
                                            error = true;
                                        }
                                    }
                                    else
                                    {
                                        UpdateStatus = $"Firmware update prepare ... {taskResultFirmwareUpdatePrepare.KSRErrorCode}";
                                        error = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Flashing starts only after every block was sent without error and no cancel was
                // confirmed.
                if ((error == false) && (_cancelUpdate == false))
                {
                    // flash
                    ProgressTimeoutLabel = "Timeout";
                    // The progress bar becomes a countdown: maximum and value both start at
                    // _flashTimeout, and the timer lowers the value once per second while the
                    // flash call is awaited.
                    UpdateProgressMaximum = _flashTimeout;
                    UpdateProgress = _flashTimeout;

                    UpdateStatus = "Firmware update flash ...";
                    _dispatcherTimerUpdateFlash.Start();
                    RTLSFunctions.ResultClass<RTLSFunctions.StructFirmwareUpdateFlash> taskResultFirmwareUpdateFlash = await RTLSFunctions
                                                                                                                            .FirmwareUpdateFlashTask(_flashTimeout, _globalRelay.Relay);

                    if (taskResultFirmwareUpdateFlash.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
                    {
                        if (taskResultFirmwareUpdateFlash.Timeout == false)
                        {
                            if (taskResultFirmwareUpdateFlash.Result.KSRResultFlag == tKSRResultFlag.NoError)
                            {
                                UpdateStatus = "Firmware update ... successful";
                                UpdateGlowState = GlowBehavior.GlowState.Success;

                                // On success the user is told to reboot, and the Reboot button's
                                // glow is animated to point there.
                                await _dialogCoordinator.ShowMessageAsync(this,
                                                                          "Firmware update",
                                                                          "Please reboot the device to apply the firmware update.",
                                                                          MessageDialogStyle.Affirmative,
                                                                          null);

                                RebootGlowState = GlowBehavior.GlowState.Anim;
                            }
                            else
                            {
                                UpdateStatus = $"Firmware update flash ... {taskResultFirmwareUpdateFlash.Result.KSRResultFlag}";
                                error = true;
                            }
                        }
                        else
                        {
                            UpdateStatus = "Firmware update flash ... timeout";
                            error = true;
                        }
                    }
                    else
                    {
                        UpdateStatus = $"Firmware update flash ... {taskResultFirmwareUpdateFlash.KSRErrorCode}";
                        error = true;
                    }

                    // Runs once the flash call has returned, whatever its result, so the countdown
                    // can end before it reaches zero.
                    _dispatcherTimerUpdateFlash.Stop();
                }
            }
            catch (Exception exception)
            {
                // Any exception from file access or the relay calls ends the update, with its
                // message as the status.
                UpdateStatus = exception.Message;
                error = true;
            }

            // Canceled overrides whatever status was set last. If an error also occurred, the
            // Error glow set next replaces the Canceled glow.
            if (_cancelUpdate)
            {
                UpdateStatus = "Canceled";
                UpdateGlowState = GlowBehavior.GlowState.Canceled;
            }

            if (error)
            {
                UpdateGlowState = GlowBehavior.GlowState.Error;
            }

            // Returns the progress bar to its idle form for the next run.
            ProgressTimeoutLabel = "Progress";
            UpdateProgress = 0;
            UpdateProgressMaximum = 1;
        }
        #endregion

        #region Event handling
        private void DispatcherTimerUpdateFlashOnTick(object sender,
                                                      EventArgs eventArgs)
        {
            // Each one-second tick lowers the countdown by one; a step of 1 is larger than the
            // setter's 0.1 tolerance, so it is accepted.
            UpdateProgress -= 1;

            // Once the value drops below 1, it is pinned to 0 and the timer stops itself, so no
            // negative countdown is shown.
            if (UpdateProgress >= 1)
            {
                return;
            }

            UpdateProgress = 0;
            _dispatcherTimerUpdateFlash.Stop();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // While the dialog is active, MessageClass messages reach HandleAsync on the UI
            // thread.
            _eventAggregator.SubscribeOnUIThread(this);

            _dispatcherTimerUpdateFlash.Interval = TimeSpan.FromSeconds(1);
            // Attaching the handler on each activation is balanced by the detach in
            // OnDeactivateAsync.
            _dispatcherTimerUpdateFlash.Tick += DispatcherTimerUpdateFlashOnTick;

            return Task.CompletedTask;
        }

        protected override Task OnDeactivateAsync(bool close,
                                                  CancellationToken cancellationToken)
        {
            _dispatcherTimerUpdateFlash.Tick -= DispatcherTimerUpdateFlashOnTick;

            _eventAggregator.Unsubscribe(this);

            return Task.CompletedTask;
        }

        public Task HandleAsync(MessageClass message,
                                CancellationToken cancellationToken)
        {
            // The null-conditional check ignores a null message.
            if (message?.MessageType == MessageClass.EnumMessageType.Disconnected)
            {
                // On disconnection the running transmit loop is told to stop, and the dialog
                // closes without asking.
                SilentCancel = true;
                CancelUpdate = true;
                TryClose();
            }

            return Task.CompletedTask;
        }
        #endregion

        #region Dispatched event handling
        #endregion

        #region Commands
        #endregion
    }
}

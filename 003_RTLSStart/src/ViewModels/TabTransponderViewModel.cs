/*
 * Holds the bindable state of a transponder tab: the target MAC address typed as text, and for
 * each operation group (saving and loading configuration files, firmware update, LED output
 * function, configuration, status, voltage level, acceleration) its input values, running and
 * canceled flags, status text and the glow states of its buttons. Every property setter returns
 * early when the value is unchanged, stores it and raises a Caliburn.Micro change notification,
 * and many setters also notify the Can... guard properties so the bound buttons re-check whether
 * they are enabled. IsConnected and AnyIsRunning notify all the listed get, set and start guards,
 * TransponderMACHasError notifies only the start guards, and each group's running and canceled
 * flags notify only that group's stop guard. The class is exported through MEF as a
 * TabViewModelClass, so it is picked up as one of the tab view models, and it implements
 * IHandle<MessageClass> to receive messages through the event aggregator.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;

namespace RTLSStart.ViewModels
{
    [Export(typeof(TabViewModelClass))]
    internal partial class TabTransponderViewModel : TabViewModelClass, IHandle<MessageClass>, IDeactivateViewModel
    {
        /// <summary>
        /// Readonly, so these can only be assigned in a field initializer or a constructor; they
        /// are the shared event aggregator and the GlobalRelay this tab works with.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly GlobalRelay _globalRelay;

        /// <summary>
        /// Anchored pattern for eight hex byte pairs, each optionally followed by exactly one
        /// separator (space, colon, dot or hyphen), with capture groups 1 to 8 holding one byte
        /// each. For example "0011223344556677", "00-11-22-33-44-55-66-77" and even mixed
        /// "00:11.22-33 44556677" all match, while "00--11-22-33-44-55-66-77" fails because two
        /// separators in a row are not allowed.
        /// </summary>
        private const string RegexMAC64 = @"^([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})$";
        /// <summary>
        /// Eight FF bytes written in the hyphen form, which the pattern above accepts, so this text
        /// parses to an all-FF address through the TransponderMACAsString setter.
        /// </summary>
        private const string BroadcastMACAsString = "FF-FF-FF-FF-FF-FF-FF-FF";

        /// <summary>
        /// Connection flag; a change has to re-evaluate every get, set and start guard, because
        /// each of them depends on being connected.
        /// </summary>
        private bool _isConnected;
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                // The early return keeps repeated writes of the same value from firing the whole
                // list of guard notifications again.
                if (_isConnected == value) return;

                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
                NotifyOfPropertyChange(() => CanStartSaveConfigurationToFile);
                NotifyOfPropertyChange(() => CanStartLoadConfigurationFromFile);
                NotifyOfPropertyChange(() => CanStartFirmwareUpdate);
                NotifyOfPropertyChange(() => CanStartGetSetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanGetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanSetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanStartGetSetConfiguration);
                NotifyOfPropertyChange(() => CanGetConfiguration);
                NotifyOfPropertyChange(() => CanSetConfiguration);
                NotifyOfPropertyChange(() => CanStartGetSetStatus);
                NotifyOfPropertyChange(() => CanGetStatus);
                NotifyOfPropertyChange(() => CanSetStatus);
                NotifyOfPropertyChange(() => CanStartGetSetVoltageLevel);
                NotifyOfPropertyChange(() => CanGetVoltageLevel);
                NotifyOfPropertyChange(() => CanSetVoltageLevel);
                NotifyOfPropertyChange(() => CanStartGetSetAcceleration);
                NotifyOfPropertyChange(() => CanGetAcceleration);
                NotifyOfPropertyChange(() => CanSetAcceleration);
            }
        }

        /// <summary>
        /// True while any operation of this tab is in progress; like IsConnected it notifies every
        /// get, set and start guard, so one running operation can disable the buttons of all the
        /// other groups.
        /// </summary>
        private bool _anyIsRunning;
        public bool AnyIsRunning
        {
            get => _anyIsRunning;
            set
            {
                if (_anyIsRunning == value) return;

                _anyIsRunning = value;
                NotifyOfPropertyChange(() => AnyIsRunning);
                NotifyOfPropertyChange(() => CanStartSaveConfigurationToFile);
                NotifyOfPropertyChange(() => CanStartLoadConfigurationFromFile);
                NotifyOfPropertyChange(() => CanStartFirmwareUpdate);
                NotifyOfPropertyChange(() => CanStartGetSetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanGetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanSetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanStartGetSetConfiguration);
                NotifyOfPropertyChange(() => CanGetConfiguration);
                NotifyOfPropertyChange(() => CanSetConfiguration);
                NotifyOfPropertyChange(() => CanStartGetSetStatus);
                NotifyOfPropertyChange(() => CanGetStatus);
                NotifyOfPropertyChange(() => CanSetStatus);
                NotifyOfPropertyChange(() => CanStartGetSetVoltageLevel);
                NotifyOfPropertyChange(() => CanGetVoltageLevel);
                NotifyOfPropertyChange(() => CanSetVoltageLevel);
                NotifyOfPropertyChange(() => CanStartGetSetAcceleration);
                NotifyOfPropertyChange(() => CanGetAcceleration);
                NotifyOfPropertyChange(() => CanSetAcceleration);
            }
        }

        /// <summary>
        /// Pinned to false and write-ignored, so code using the base property never sees this tab
        /// as busy; progress here is tracked by AnyIsRunning and the per-group IsRunning flags
        /// instead.
        /// </summary>
        public override bool IsBusy
        {
            get => false;
            set
            {
                // do not set "IsBusy", it interferes with the usage of this property across multiple tabs
            }
        }

        /// <summary>
        /// Raw text as typed, kept next to its parsed form below; the setter keeps both in step, so
        /// _transponderMAC is null whenever the text is null or does not match the pattern.
        /// </summary>
        private string _transponderMACAsString;
        /// <summary>
        /// Parsed eight-byte address, built from the capture groups of the text; null means there
        /// is no usable address.
        /// </summary>
        private RTLSLib.tMAC64 _transponderMAC;
        public string TransponderMACAsString
        {
            get => _transponderMACAsString;
            set
            {
                // Plain string equality: retyping identical text does nothing, so neither the
                // parse nor the notifications run again.
                if (_transponderMACAsString == value) return;

                _transponderMACAsString = value;
                // This result only stands when the text is null; for any other text the regex
                // check below overwrites it, and empty or whitespace-only text also fails the
                // regex, so it ends up flagged as an error too.
                TransponderMACHasError = string.IsNullOrWhiteSpace(_transponderMACAsString);
                if (_transponderMACAsString != null)
                {
                    // The flag is set before the parse, so its own notifications and those of the
                    // start guards fire before the parsed address is updated.
                    TransponderMACHasError = !System.Text.RegularExpressions.Regex.IsMatch(_transponderMACAsString, RegexMAC64);
                    if (TransponderMACHasError == false)
                    {
                        // A second run of the same pattern to get the capture groups; since
                        // IsMatch has just succeeded, Success is true here.
                        System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(_transponderMACAsString, RegexMAC64);
                        if (match.Success)
                        {
                            byte[] byteArray = new byte[8];
                            for (int arrayIndex = 0; arrayIndex < byteArray.Length; arrayIndex++)
                            {
                                // Groups are numbered from 1 because group 0 is the whole match;
                                // each two-character group is parsed as hex, e.g. "0A" gives 10
                                // and "FF" gives 255, and it cannot fail because the pattern only
                                // lets hex digits through.
                                byteArray[arrayIndex] = byte.Parse(match.Groups[arrayIndex + 1].Value, System.Globalization.NumberStyles.HexNumber);
                            }
                            // Byte order follows the text from left to right: the first pair typed
                            // becomes byteArray[0].
                            _transponderMAC = new tMAC64(byteArray);
                        }
                    }
                    else
                    {
                        // Invalid text clears the parsed address, so an address typed earlier is
                        // not kept behind a text that now shows an error.
                        _transponderMAC = null;
                    }
                }
                else
                {
                    _transponderMAC = null;
                }
                // The text notification comes last, after both the error flag and _transponderMAC
                // have been updated.
                NotifyOfPropertyChange(() => TransponderMACAsString);
            }
        }

        /// <summary>
        /// Notifies only the start guards, not the separate get and set guards, so an invalid
        /// address affects whether an operation can be started.
        /// </summary>
        public bool TransponderMACHasError
        {
            get => _transponderMACHasError;
            set
            {
                if (_transponderMACHasError == value) return;

                _transponderMACHasError = value;
                NotifyOfPropertyChange(() => TransponderMACHasError);
                NotifyOfPropertyChange(() => CanStartSaveConfigurationToFile);
                NotifyOfPropertyChange(() => CanStartLoadConfigurationFromFile);
                NotifyOfPropertyChange(() => CanStartFirmwareUpdate);
                NotifyOfPropertyChange(() => CanStartGetSetLEDOutputFunction);
                NotifyOfPropertyChange(() => CanStartGetSetConfiguration);
                NotifyOfPropertyChange(() => CanStartGetSetStatus);
                NotifyOfPropertyChange(() => CanStartGetSetVoltageLevel);
                NotifyOfPropertyChange(() => CanStartGetSetAcceleration);
            }
        }

        private bool _saveConfigurationToFileIsRunning;
        /// <summary>
        /// Running and canceled flags of the save-to-file group; each change re-evaluates only the
        /// stop guard of that group.
        /// </summary>
        public bool SaveConfigurationToFileIsRunning
        {
            get => _saveConfigurationToFileIsRunning;
            set
            {
                if (_saveConfigurationToFileIsRunning == value) return;

                _saveConfigurationToFileIsRunning = value;
                NotifyOfPropertyChange(() => SaveConfigurationToFileIsRunning);
                NotifyOfPropertyChange(() => CanStopSaveConfigurationToFile);
            }
        }

        private bool _saveConfigurationToFileIsCanceled;
        public bool SaveConfigurationToFileIsCanceled
        {
            get => _saveConfigurationToFileIsCanceled;
            set
            {
                if (_saveConfigurationToFileIsCanceled == value) return;

                _saveConfigurationToFileIsCanceled = value;
                NotifyOfPropertyChange(() => SaveConfigurationToFileIsCanceled);
                NotifyOfPropertyChange(() => CanStopSaveConfigurationToFile);
            }
        }

        private string _saveConfigurationToFileStatus;
        /// <summary>
        /// Status text of the save operation, shown as it is set; it takes part in no guard.
        /// </summary>
        public string SaveConfigurationToFileStatus
        {
            get => _saveConfigurationToFileStatus;
            set
            {
                if (_saveConfigurationToFileStatus == value) return;

                _saveConfigurationToFileStatus = value;
                NotifyOfPropertyChange(() => SaveConfigurationToFileStatus);
            }
        }

        /// <summary>
        /// Glow states of the start and stop buttons of the save group; every group below keeps its
        /// own pair, and most add get and set glow states.
        /// </summary>
        private GlowBehavior.GlowState _startSaveConfigurationToFileGlowState;
        private GlowBehavior.GlowState _stopSaveConfigurationToFileGlowState;

        /// <summary>
        /// Load-from-file group: the chosen file path and its validity flag, the running and
        /// canceled flags, and the status text.
        /// </summary>
        private string _configurationFile;

        private bool _configurationFileIsValid;

        private bool _loadConfigurationFromFileIsRunning;

        private bool _loadConfigurationFromFileIsCanceled;

        private string _loadConfigurationFromFileStatus;

        private GlowBehavior.GlowState _startLoadConfigurationFromFileGlowState;
        private GlowBehavior.GlowState _stopLoadConfigurationFromFileGlowState;

        private string _firmwareUpdateConfigurationFileBefore = null;
        /// <summary>
        /// The validity flag is three-valued: null when no path is given, and otherwise whether the
        /// file exists, so the firmware start guard can tell "no file chosen" apart from "file not
        /// found".
        /// </summary>
        public string FirmwareUpdateConfigurationFileBefore
        {
            get => _firmwareUpdateConfigurationFileBefore;
            set
            {
                if (_firmwareUpdateConfigurationFileBefore == value) return;

                _firmwareUpdateConfigurationFileBefore = value;
                if (string.IsNullOrEmpty(_firmwareUpdateConfigurationFileBefore))
                {
                    FirmwareUpdateConfigurationFileBeforeIsValid = null;
                }
                else
                {
                    // File.Exists only checks that the path exists at this moment; the file can
                    // still vanish or change before it is used.
                    FirmwareUpdateConfigurationFileBeforeIsValid = System.IO.File.Exists(_firmwareUpdateConfigurationFileBefore);
                }
                NotifyOfPropertyChange(() => FirmwareUpdateConfigurationFileBefore);
            }
        }

        private string _firmwareUpdateFile;
        public string FirmwareUpdateFile
        {
            get => _firmwareUpdateFile;
            set
            {
                if (_firmwareUpdateFile == value) return;

                _firmwareUpdateFile = value;
                // File.Exists returns false for null or empty paths instead of throwing, so
                // clearing the path sets the flag to false and takes the else branch.
                FirmwareUpdateFileIsValid = System.IO.File.Exists(_firmwareUpdateFile);
                if (FirmwareUpdateFileIsValid)
                {
                    // The version is read on a thread-pool task, so the setter returns at once;
                    // FirmwareVersionInFile is set later from that thread, when the read has
                    // finished, and it is null when no version could be obtained.
                    Task.Run(async () =>
                    {
                        (byte versionMajor, byte versionMinor, ushort versionRevision)? firmwareVersion = await GetFirmwareVersionFromFile(_firmwareUpdateFile);
                        if (firmwareVersion != null)
                        {
                            // The tuple of major, minor and revision is wrapped in a VersionClass,
                            // so the view binds to one object instead of three numbers.
                            FirmwareVersionInFile = new VersionClass(firmwareVersion.Value.versionMajor, firmwareVersion.Value.versionMinor, firmwareVersion.Value.versionRevision);
                        }
                        else
                        {
                            FirmwareVersionInFile = null;
                        }
                    });
                }
                else
                {
                    FirmwareVersionInFile = null;
                }
                // This notification is raised before the background read has finished, so the path
                // appears first and the version from the file follows afterwards.
                NotifyOfPropertyChange(() => FirmwareUpdateFile);
            }
        }

        private string _firmwareUpdateConfigurationFileAfter;
        /// <summary>
        /// Same three-valued validity rule as for the "before" file: null for an empty path,
        /// otherwise whether the file exists.
        /// </summary>
        public string FirmwareUpdateConfigurationFileAfter
        {
            get => _firmwareUpdateConfigurationFileAfter;
            set
            {
                if (_firmwareUpdateConfigurationFileAfter == value) return;

                _firmwareUpdateConfigurationFileAfter = value;
                if (string.IsNullOrEmpty(_firmwareUpdateConfigurationFileAfter))
                {
                    FirmwareUpdateConfigurationFileAfterIsValid = null;
                }
                else
                {
                    FirmwareUpdateConfigurationFileAfterIsValid = System.IO.File.Exists(_firmwareUpdateConfigurationFileAfter);
                }
                NotifyOfPropertyChange(() => FirmwareUpdateConfigurationFileAfter);
            }
        }

        /// <summary>
        /// Maximum and current value of the firmware update progress, both unsigned; neither setter
        /// checks that the value stays at or below the maximum.
        /// </summary>
        public uint FirmwareUpdateProgressMaximum
        {
            get => _firmwareUpdateProgressMaximum;
            set
            {
                if (_firmwareUpdateProgressMaximum == value) return;

                _firmwareUpdateProgressMaximum = value;
                NotifyOfPropertyChange(() => FirmwareUpdateProgressMaximum);
            }
        }

        private uint _firmwareUpdateProgressValue;
        public uint FirmwareUpdateProgressValue
        {
            get => _firmwareUpdateProgressValue;
            set
            {
                if (_firmwareUpdateProgressValue == value) return;

                _firmwareUpdateProgressValue = value;
                NotifyOfPropertyChange(() => FirmwareUpdateProgressValue);
            }
        }

        private bool _forceFirmwareUpdate;
        /// <summary>
        /// Option flag for the firmware update; it notifies only itself and takes part in no guard.
        /// </summary>
        public bool ForceFirmwareUpdate
        {
            get => _forceFirmwareUpdate;
            set
            {
                if (_forceFirmwareUpdate == value) return;

                _forceFirmwareUpdate = value;
                NotifyOfPropertyChange(() => ForceFirmwareUpdate);
            }
        }

        private VersionClass _firmwareVersionInFile;
        public VersionClass FirmwareVersionInFile
        {
            get => _firmwareVersionInFile;
            set
            {
                // Compares with the == operator of VersionClass, so a new instance that is not
                // equal by that operator still notifies even when it holds the same numbers.
                if (_firmwareVersionInFile == value) return;

                _firmwareVersionInFile = value;
                NotifyOfPropertyChange(() => FirmwareVersionInFile);
            }
        }

        private bool? _firmwareUpdateConfigurationFileBeforeIsValid;
        public bool? FirmwareUpdateConfigurationFileBeforeIsValid
        {
            get => _firmwareUpdateConfigurationFileBeforeIsValid;
            set
            {
                // Lifted comparison on bool?: null equals only null, so a change from null (no
                // path) to false (file missing) still counts as a change and notifies the start
                // guard.
                if (_firmwareUpdateConfigurationFileBeforeIsValid == value) return;

                _firmwareUpdateConfigurationFileBeforeIsValid = value;
                NotifyOfPropertyChange(() => FirmwareUpdateConfigurationFileBeforeIsValid);
                NotifyOfPropertyChange(() => CanStartFirmwareUpdate);
            }
        }

        private bool _firmwareUpdateFileIsValid;
        /// <summary>
        /// A plain bool, unlike the other two validity flags, because the firmware file setter
        /// always stores the result of File.Exists, even for an empty path.
        /// </summary>
        public bool FirmwareUpdateFileIsValid
        {
            get => _firmwareUpdateFileIsValid;
            set
            {
                if (_firmwareUpdateFileIsValid == value) return;

                _firmwareUpdateFileIsValid = value;
                NotifyOfPropertyChange(() => FirmwareUpdateFileIsValid);
                NotifyOfPropertyChange(() => CanStartFirmwareUpdate);
            }
        }

        private bool? _firmwareUpdateConfigurationFileAfterIsValid;
        public bool? FirmwareUpdateConfigurationFileAfterIsValid
        {
            get => _firmwareUpdateConfigurationFileAfterIsValid;
            set
            {
                if (_firmwareUpdateConfigurationFileAfterIsValid == value) return;

                _firmwareUpdateConfigurationFileAfterIsValid = value;
                NotifyOfPropertyChange(() => FirmwareUpdateConfigurationFileAfterIsValid);
                NotifyOfPropertyChange(() => CanStartFirmwareUpdate);
            }
        }

        private bool _firmwareUpdateIsRunning;
        /// <summary>
        /// Running and canceled flags of the firmware update group; as in the other groups they
        /// notify only the stop guard.
        /// </summary>
        public bool FirmwareUpdateIsRunning
        {
            get => _firmwareUpdateIsRunning;
            set
            {
                if (_firmwareUpdateIsRunning == value) return;

                _firmwareUpdateIsRunning = value;
                NotifyOfPropertyChange(() => FirmwareUpdateIsRunning);
                NotifyOfPropertyChange(() => CanStopFirmwareUpdate);
            }
        }

        private bool _firmwareUpdateIsCanceled;
        public bool FirmwareUpdateIsCanceled
        {
            get => _firmwareUpdateIsCanceled;
            set
            {
                if (_firmwareUpdateIsCanceled == value) return;
                _firmwareUpdateIsCanceled = value;
                NotifyOfPropertyChange(() => FirmwareUpdateIsCanceled);
                NotifyOfPropertyChange(() => CanStopFirmwareUpdate);
            }
        }

        private string _firmwareUpdateStatus;
        /// <summary>
        /// Status text of the firmware update, shown as it is set; it takes part in no guard.
        /// </summary>
        public string FirmwareUpdateStatus
        {
            get => _firmwareUpdateStatus;
            set
            {
                if (_firmwareUpdateStatus == value) return;
                _firmwareUpdateStatus = value;
                NotifyOfPropertyChange(() => FirmwareUpdateStatus);
            }
        }

        /// <summary>
        /// Glow states of the firmware start and stop buttons; this group has no get or set pair.
        /// </summary>
        private GlowBehavior.GlowState _startFirmwareUpdateGlowState;
        private GlowBehavior.GlowState _stopFirmwareUpdateGlowState;

        public LEDOutputFunctionClass LEDOutputFunction
        {
            get => _ledOutputFunction;
            set
            {
                // Compares by Value, not by reference: two nulls are equal, and a new instance
                // holding the same Value is dropped, so the old instance is kept and nothing is
                // notified.
                if (_ledOutputFunction?.Value == value?.Value) return;

                _ledOutputFunction = value;
                NotifyOfPropertyChange(() => LEDOutputFunction);
                NotifyOfPropertyChange(() => CanStartGetSetLEDOutputFunction);
            }
        }

        private byte _ledOutputFunctionColorIndex;
        /// <summary>
        /// Colour and pattern indexes notify the LED start guard, so changing either can enable or
        /// disable starting that operation.
        /// </summary>
        public byte LEDOutputFunctionColorIndex
        {
            get => _ledOutputFunctionColorIndex;
            set
            {
                if (_ledOutputFunctionColorIndex == value) return;

                _ledOutputFunctionColorIndex = value;
                NotifyOfPropertyChange(() => LEDOutputFunctionColorIndex);
                NotifyOfPropertyChange(() => CanStartGetSetLEDOutputFunction);
            }
        }

        private byte _ledOutputFunctionPatternIndex;
        public byte LEDOutputFunctionPatternIndex
        {
            get => _ledOutputFunctionPatternIndex;
            set
            {
                if (_ledOutputFunctionPatternIndex == value) return;

                _ledOutputFunctionPatternIndex = value;
                NotifyOfPropertyChange(() => LEDOutputFunctionPatternIndex);
                NotifyOfPropertyChange(() => CanStartGetSetLEDOutputFunction);
            }
        }

        private bool _getSetLEDOutputFunction;
        /// <summary>
        /// Flag of the LED group that notifies only itself and no guard.
        /// </summary>
        public bool GetSetLEDOutputFunction
        {
            get => _getSetLEDOutputFunction;
            set
            {
                if (_getSetLEDOutputFunction == value) return;

                _getSetLEDOutputFunction = value;
                NotifyOfPropertyChange(() => GetSetLEDOutputFunction);
            }
        }

        private bool _getSetLEDOutputFunctionIsRunning;
        /// <summary>
        /// Running and canceled flags of the LED group; each notifies only the LED stop guard.
        /// </summary>
        public bool GetSetLEDOutputFunctionIsRunning
        {
            get => _getSetLEDOutputFunctionIsRunning;
            set
            {
                if (_getSetLEDOutputFunctionIsRunning == value) return;

                _getSetLEDOutputFunctionIsRunning = value;
                NotifyOfPropertyChange(() => GetSetLEDOutputFunctionIsRunning);
                NotifyOfPropertyChange(() => CanStopGetSetLEDOutputFunction);
            }
        }

        private bool _getSetLEDOutputFunctionIsCanceled;
        public bool GetSetLEDOutputFunctionIsCanceled
        {
            get => _getSetLEDOutputFunctionIsCanceled;
            set
            {
                if (_getSetLEDOutputFunctionIsCanceled == value) return;

                _getSetLEDOutputFunctionIsCanceled = value;
                NotifyOfPropertyChange(() => GetSetLEDOutputFunctionIsCanceled);
                NotifyOfPropertyChange(() => CanStopGetSetLEDOutputFunction);
            }
        }

        private string _getSetLEDOutputFunctionStatus;
        /// <summary>
        /// Status text of the LED operation, shown as it is set.
        /// </summary>
        public string GetSetLEDOutputFunctionStatus
        {
            get => _getSetLEDOutputFunctionStatus;
            set
            {
                if (_getSetLEDOutputFunctionStatus == value) return;

                _getSetLEDOutputFunctionStatus = value;
                NotifyOfPropertyChange(() => GetSetLEDOutputFunctionStatus);
            }
        }

        /// <summary>
        /// The LED group, like the configuration, status and voltage groups, has four glow states:
        /// start, stop, get and set.
        /// </summary>
        private GlowBehavior.GlowState _startGetSetLEDOutputFunctionGlowState;
        private GlowBehavior.GlowState _stopGetSetLEDOutputFunctionGlowState;
        private GlowBehavior.GlowState _getLEDOutputFunctionGlowState;
        private GlowBehavior.GlowState _setLEDOutputFunctionGlowState;

        /// <summary>
        /// Bound as a nullable byte but stored as a plain byte: null becomes 0, so the getter never
        /// returns null, and clearing the input while the field is already 0 returns early without
        /// notifying.
        /// </summary>
        public byte? ZoneNumber
        {
            get => _zoneNumber;
            set
            {
                byte newValue = value ?? 0;
                if (_zoneNumber == newValue) return;

                _zoneNumber = newValue;
                NotifyOfPropertyChange(() => ZoneNumber);
            }
        }

        /// <summary>
        /// Backing field of ZoneNumber, declared after its property.
        /// </summary>
        private byte _zoneNumber;
        private bool _timer;
        /// <summary>
        /// Plain flags of the configuration group; they notify only themselves.
        /// </summary>
        public bool Timer
        {
            get => _timer;
            set
            {
                if (_timer == value) return;

                _timer = value;
                NotifyOfPropertyChange(() => Timer);
            }
        }

        private bool _accelerometer;
        public bool Accelerometer
        {
            get => _accelerometer;
            set
            {
                if (_accelerometer == value) return;

                _accelerometer = value;
                NotifyOfPropertyChange(() => Accelerometer);
            }
        }

        private bool _sensitivityFactor16;
        /// <summary>
        /// Both this flag and Sensitivity also notify SensitivityCalculated, because that value is
        /// computed from them and has no field of its own.
        /// </summary>
        public bool SensitivityFactor16
        {
            get => _sensitivityFactor16;
            set
            {
                if (_sensitivityFactor16 == value) return;

                _sensitivityFactor16 = value;
                NotifyOfPropertyChange(() => SensitivityFactor16);
                NotifyOfPropertyChange(() => SensitivityCalculated);
            }
        }

        private byte _sensitivity;
        /// <summary>
        /// Same null-to-0 rule as ZoneNumber: clearing the input stores 0.
        /// </summary>
        public byte? Sensitivity
        {
            get => _sensitivity;
            set
            {
                byte newValue = value ?? 0;
                if (_sensitivity == newValue) return;

                _sensitivity = newValue;
                NotifyOfPropertyChange(() => Sensitivity);
                NotifyOfPropertyChange(() => SensitivityCalculated);
            }
        }

        /// <summary>
        /// Scale of 16 or 2 times the raw value over 127: with the flag off, 127 gives 2.0 and 64
        /// gives about 1.01; with the flag on, 64 gives 16 × 64 / 127 ≈ 8.06. Raw values above 127
        /// are not clamped, so 255 with the flag off gives about 4.02.
        /// </summary>
        public double SensitivityCalculated => (_sensitivityFactor16 ? 16 : 2d) * _sensitivity / 127d;

        private byte _accelerationMinimumMovementEvents;
        /// <summary>
        /// Nullable front over a byte field; null stores 0, as in the other nullable inputs.
        /// </summary>
        public byte? AccelerationMinimumMovementEvents
        {
            get => _accelerationMinimumMovementEvents;
            set
            {
                byte newValue = value ?? 0;
                if (_accelerationMinimumMovementEvents == newValue) return;

                _accelerationMinimumMovementEvents = newValue;
                NotifyOfPropertyChange(() => AccelerationMinimumMovementEvents);
            }
        }

        private ushort _accelerationMinimumNoMovementDuration;
        /// <summary>
        /// Nullable front over a ushort field, so the range is 0 to 65535; null stores 0.
        /// </summary>
        public ushort? AccelerationMinimumNoMovementDuration
        {
            get => _accelerationMinimumNoMovementDuration;
            set
            {
                ushort newValue = value ?? 0;
                if (_accelerationMinimumNoMovementDuration == newValue) return;

                _accelerationMinimumNoMovementDuration = newValue;
                NotifyOfPropertyChange(() => AccelerationMinimumNoMovementDuration);
            }
        }

        private uint _timerValue;
        /// <summary>
        /// Nullable front over a uint field; null stores 0.
        /// </summary>
        public uint? TimerValue
        {
            get => _timerValue;
            set
            {
                uint newValue = value ?? 0;
                if (_timerValue == newValue) return;

                _timerValue = newValue;
                NotifyOfPropertyChange(() => TimerValue);
            }
        }

        private bool _heartbeatEnabled;
        /// <summary>
        /// Plain flag of the configuration group; it notifies only itself.
        /// </summary>
        public bool HeartbeatEnabled
        {
            get => _heartbeatEnabled;
            set
            {
                if (_heartbeatEnabled == value) return;

                _heartbeatEnabled = value;
                NotifyOfPropertyChange(() => HeartbeatEnabled);
            }
        }

        private bool _getSetConfiguration;
        /// <summary>
        /// Flag of the configuration group that notifies only itself and no guard.
        /// </summary>
        public bool GetSetConfiguration
        {
            get => _getSetConfiguration;
            set
            {
                if (_getSetConfiguration == value) return;

                _getSetConfiguration = value;
                NotifyOfPropertyChange(() => GetSetConfiguration);
            }
        }

        private string _getSetConfigurationStatus;
        /// <summary>
        /// Status text of the configuration operation, shown as it is set.
        /// </summary>
        public string GetSetConfigurationStatus
        {
            get => _getSetConfigurationStatus;
            set
            {
                if (_getSetConfigurationStatus == value) return;

                _getSetConfigurationStatus = value;
                NotifyOfPropertyChange(() => GetSetConfigurationStatus);
            }
        }

        private bool _getSetConfigurationIsRunning;
        /// <summary>
        /// Running flag of the configuration group; it notifies the configuration stop guard.
        /// </summary>
        public bool GetSetConfigurationIsRunning
        {
            get => _getSetConfigurationIsRunning;
            set
            {
                if (_getSetConfigurationIsRunning == value) return;

                _getSetConfigurationIsRunning = value;
                NotifyOfPropertyChange(() => GetSetConfigurationIsRunning);
                NotifyOfPropertyChange(() => CanStopGetSetConfiguration);
            }
        }

        /// <summary>
        /// Canceled flag of the configuration group, followed by its four glow states.
        /// </summary>
        private bool _getSetConfigurationIsCanceled;

        private GlowBehavior.GlowState _startGetSetConfigurationGlowState;
        private GlowBehavior.GlowState _stopGetSetConfigurationGlowState;
        private GlowBehavior.GlowState _getConfigurationGlowState;
        private GlowBehavior.GlowState _setConfigurationGlowState;

        /// <summary>
        /// Values of the status group: firmware version, hardware ID, voltage, the two counters and
        /// temperature; only temperature is a floating-point value.
        /// </summary>
        private VersionClass _firmwareVersion;
        private uint _hardwareID;
        private uint _voltage;
        private uint _localisationCounter;
        private uint _rangingCounter;
        private double _temperature;

        /// <summary>
        /// Flag, status text, running and canceled flags of the status group, the same layout as
        /// the other groups.
        /// </summary>
        private bool _getSetStatus;

        private string _getSetStatusStatus;

        private bool _getSetStatusIsRunning;

        private bool _getSetStatusIsCanceled;

        /// <summary>
        /// Glow states of the status group's start, stop, get and set buttons.
        /// </summary>
        private GlowBehavior.GlowState _startGetSetStatusGlowState;
        private GlowBehavior.GlowState _stopGetSetStatusGlowState;
        private GlowBehavior.GlowState _getStatusGlowState;
        private GlowBehavior.GlowState _setStatusGlowState;

        /// <summary>
        /// Three 16-bit levels of the voltage group, for empty, warning and full; nothing here
        /// enforces an order between them.
        /// </summary>
        private ushort _voltageLevelValueEmpty;

        private ushort _voltageLevelValueWarning;

        private ushort _voltageLevelValueFull;

        /// <summary>
        /// Flag, status text, running and canceled flags of the voltage level group.
        /// </summary>
        private bool _getSetVoltageLevel;

        private string _getSetVoltageLevelStatus;

        private bool _getSetVoltageLevelIsRunning;

        private bool _getSetVoltageLevelIsCanceled;

        /// <summary>
        /// Glow states of the voltage level group's start, stop, get and set buttons.
        /// </summary>
        private GlowBehavior.GlowState _startGetSetVoltageLevelGlowState;
        private GlowBehavior.GlowState _stopGetSetVoltageLevelGlowState;
        private GlowBehavior.GlowState _getVoltageLevelGlowState;
        private GlowBehavior.GlowState _setVoltageLevelGlowState;

        /// <summary>
        /// Acceleration values are kept as strings, maximum and last value for each of the X, Y and
        /// Z axes, so they are shown as the text they hold.
        /// </summary>
        private string _accelerationMaximumX;
        private string _accelerationMaximumY;
        private string _accelerationMaximumZ;
        private string _accelerationLastX;
        private string _accelerationLastY;
        private string _accelerationLastZ;

        /// <summary>
        /// Three independent flags of the acceleration group, for maximum values, last values and
        /// resetting the maximum values; any combination can be set.
        /// </summary>
        private bool _accelerationGetMaxValues;
        private bool _accelerationGetLastValues;
        private bool _accelerationResetMaxValues;
        /// <summary>
        /// The acceleration group has start, stop and get glow states but no set glow state, unlike
        /// the configuration, status, voltage and LED groups.
        /// </summary>
        private GlowBehavior.GlowState _startGetSetAccelerationGlowState;
        private GlowBehavior.GlowState _stopGetSetAccelerationGlowState;
        private GlowBehavior.GlowState _getAccelerationGlowState;
        /// <summary>
        /// Status text, running and canceled flags of the acceleration group, the last of the
        /// per-group state.
        /// </summary>
        private string _getSetAccelerationStatus;
        private bool _getSetAccelerationIsRunning;
        private bool _getSetAccelerationIsCanceled;
    }
}

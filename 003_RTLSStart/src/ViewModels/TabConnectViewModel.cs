/*
 * Backs the connection tab. The user picks a node by IP address, either typed or chosen in the
 * search flyout, or by serial COM port, and the class connects through RTLSFunctions and then
 * reads the node's settings and identity for display. Connect and ConnectCOM build a
 * tCommunicationConfig for ConnectTask, which publishes a Connected MessageClass on success; this
 * class receives that message itself, sets IsConnected and runs RefreshTask, which awaits sixteen
 * queries in a fixed order. A disconnect, whether from a button or the port-closed callback, goes
 * through DisconnectTask, and the Disconnected message then clears the shown values. The fields
 * _tryToConnect, _isConnected and _connectionType drive every Can* guard, and each query runs
 * through _globalRelay and is repeated when IsRelay changes while the tab is active.
 */
using Caliburn.Micro;
using Effects;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using static RTLSStart.Globals.RTLSFunctions;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// Exported under the TabViewModelClass contract, so MEF finds it by that base type rather than
    /// by its own type; the container supplies the arguments of the ImportingConstructor.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabConnectViewModel:
        TabViewModelClass,
        IHandle<SearchNodeClass>,
        IHandle<MessageClass>,
        IActivateViewModel,
        IDeactivateViewModel
    {
        #region Variables
        /// <summary>
        /// Works in both directions: it carries outgoing StatusClass, MessageClass and flyout
        /// messages, and it delivers the SearchNodeClass and MessageClass messages this class
        /// subscribes to in the constructor.
        /// </summary>
        readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Provides the Relay argument for every node query except the hostname query, plus IsRelay
        /// and DestinationMAC, which decide whether a response is accepted; its PropertyChanged is
        /// observed only between activation and deactivation.
        /// </summary>
        readonly GlobalRelay _globalRelay;

        /// <summary>
        /// Raw text bound to the address box; it may hold text that is not a valid address, which
        /// _ipAddressAsStringHasError then flags.
        /// </summary>
        string _ipAddressAsString;
        /// <summary>
        /// Kept in step with _ipAddressAsString by that property's setter and read by CanConnect.
        /// </summary>
        bool _ipAddressAsStringHasError;

        string _hostname;

        /// <summary>
        /// Filled once in the constructor from the serial ports present at that moment; ports added
        /// later do not appear.
        /// </summary>
        BindableCollection<COMPortClass> _comPorts;
        /// <summary>
        /// Null when no port is selected or when the saved port is absent, which keeps
        /// CanConnectCOM false.
        /// </summary>
        COMPortClass _comPort;

        /// <summary>
        /// Transport of the last successful connect. It is set before the Connected message goes
        /// out and is not reset on disconnect, so it still names the old transport afterwards.
        /// CanDisconnect, CanDisconnectCOM and DisconnectTask read it.
        /// </summary>
        tConnectionType _connectionType;

        /// <summary>
        /// True only while ConnectTask runs, so that search and both connect actions are blocked
        /// during an attempt.
        /// </summary>
        bool _tryToConnect;
        /// <summary>
        /// Changed only through IsConnected, whose setter re-raises every guard that depends on it.
        /// </summary>
        bool _isConnected;

        /// <summary>
        /// Null until GetInfoTask succeeds with a matching response, and set back to null on
        /// disconnect.
        /// </summary>
        VersionClass _firmwareVersion;

        /// <summary>
        /// Display text in the form "number (Group: group)", or null when unknown; the B variant
        /// may also hold "n/a".
        /// </summary>
        string _responderNumberDW1000A;
        string _responderNumberDW1000B;

        /// <summary>
        /// Enum names as text from the node, null when unknown; the B variant may hold "n/a" when
        /// the node reports it as not available.
        /// </summary>
        string _rangingRoleDW1000A;
        string _rangingRoleDW1000B;

        string _rangingChannelModeDW1000A;
        string _rangingChannelModeDW1000B;

        /// <summary>
        /// Text forms of the backbone values; null until a successful refresh and after a
        /// disconnect.
        /// </summary>
        string _backboneRole;
        string _backboneChannelNumber;
        string _backboneEnabled;

        /// <summary>
        /// Set to Success when a search result fills the address box.
        /// </summary>
        GlowBehavior.GlowState _ipAddressAsStringGlowState;

        /// <summary>
        /// Glow for the Ethernet buttons, set to Success or Error after each connect or disconnect
        /// attempt over Ethernet.
        /// </summary>
        GlowBehavior.GlowState _connectGlowState;
        GlowBehavior.GlowState _disconnectGlowState;

        /// <summary>
        /// Glow for the COM buttons, set after each attempt over the serial transport.
        /// </summary>
        GlowBehavior.GlowState _connectCOMGlowState;
        GlowBehavior.GlowState _disconnectCOMGlowState;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Plain auto property: it raises no change notification and nothing in this class sets it.
        /// </summary>
        public override bool IsBusy
        {
            get;
            set;
        }
        public GlobalNode GlobalNode
        {
            get;
            set;
        }
        public ApplicationSettings ApplicationSettings
        {
            get;
            set;
        }
        public string IPAddressAsString
        {
            get
            {
                return _ipAddressAsString;
            }
            set
            {
                // The guard means HasError is recomputed only when the text actually changes;
                // assigning the same text again validates nothing.
                if (_ipAddressAsString != value)
                {
                    _ipAddressAsString = value;
                    // IPAddress.TryParse also accepts IPv6 text and shortened IPv4 forms such as
                    // "10.1", which it reads as 10.0.0.1. So HasError is set only for text that
                    // parses as no address at all, for example "10.0.0.x".
                    IPAddressAsStringHasError = !IPAddress.TryParse(_ipAddressAsString, out IPAddress ipAddress);
                    base.NotifyOfPropertyChange(() => IPAddressAsString);
                }
            }
        }
        public bool IPAddressAsStringHasError
        {
            get
            {
                return _ipAddressAsStringHasError;
            }
            set
            {
                if (_ipAddressAsStringHasError != value)
                {
                    _ipAddressAsStringHasError = value;
                    // CanConnect is derived from this flag, so it has to be re-raised here or the
                    // Connect button would keep its old enabled state.
                    base.NotifyOfPropertyChange(() => IPAddressAsStringHasError);
                    base.NotifyOfPropertyChange(() => CanConnect);
                }
            }
        }
        public string Hostname
        {
            get { return _hostname; }
            // Caliburn's Set assigns the value and raises PropertyChanged only when it differs
            // from the current one.
            set { Set(ref _hostname, value); }
        }
        public BindableCollection<COMPortClass> COMPorts
        {
            get
            {
                return _comPorts;
            }
            set
            {
                // Replaces the whole collection and notifies on every assignment, even when the
                // same instance is assigned again.
                _comPorts = value;
                base.NotifyOfPropertyChange(() => COMPorts);
            }
        }
        public COMPortClass COMPort
        {
            get
            {
                return _comPort;
            }
            set
            {
                // Notifies without comparing, because CanConnectCOM must be re-read whenever the
                // selection changes, including when it changes to null.
                _comPort = value;
                base.NotifyOfPropertyChange(() => COMPort);
                base.NotifyOfPropertyChange(() => CanConnectCOM);
            }
        }
        public bool TryToConnect
        {
            get
            {
                return _tryToConnect;
            }
            set
            {
                if(_tryToConnect != value)
                {
                    // Each Can* guard that reads _tryToConnect is re-raised, so starting or ending
                    // an attempt enables and disables the search and connect actions together.
                    _tryToConnect = value;
                    base.NotifyOfPropertyChange(() => TryToConnect);
                    base.NotifyOfPropertyChange(() => CanSearchNodes);
                    base.NotifyOfPropertyChange(() => CanConnect);
                    base.NotifyOfPropertyChange(() => CanConnectCOM);
                }
            }
        }
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if(_isConnected != value)
                {
                    // All five guards read _isConnected. CanDisconnect and CanDisconnectCOM also
                    // read _connectionType, which has no notification of its own, so this change
                    // is the only point at which they are re-evaluated.
                    _isConnected = value;
                    base.NotifyOfPropertyChange(() => IsConnected);
                    base.NotifyOfPropertyChange(() => CanSearchNodes);
                    base.NotifyOfPropertyChange(() => CanConnect);
                    base.NotifyOfPropertyChange(() => CanDisconnect);
                    base.NotifyOfPropertyChange(() => CanConnectCOM);
                    base.NotifyOfPropertyChange(() => CanDisconnectCOM);
                }
            }
        }
        public VersionClass FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { Set(ref _firmwareVersion, value); }
        }
        public string ResponderNumberDW1000A
        {
            get { return _responderNumberDW1000A; }
            set { Set(ref _responderNumberDW1000A, value); }
        }
        public string ResponderNumberDW1000B
        {
            get { return _responderNumberDW1000B; }
            set { Set(ref _responderNumberDW1000B, value); }
        }
        public string RangingRoleDW1000A
        {
            get { return _rangingRoleDW1000A; }
            set { Set(ref _rangingRoleDW1000A, value); }
        }
        public string RangingRoleDW1000B
        {
            get { return _rangingRoleDW1000B; }
            set { Set(ref _rangingRoleDW1000B, value); }
        }
        public string RangingChannelModeDW1000A
        {
            get { return _rangingChannelModeDW1000A; }
            set { Set(ref _rangingChannelModeDW1000A, value); }
        }
        public string RangingChannelModeDW1000B
        {
            get { return _rangingChannelModeDW1000B; }
            set { Set(ref _rangingChannelModeDW1000B, value); }
        }
        public string BackboneRole
        {
            get { return _backboneRole; }
            set { Set(ref _backboneRole, value); }
        }
        public string BackboneChannelNumber
        {
            get { return _backboneChannelNumber; }
            set { Set(ref _backboneChannelNumber, value); }
        }
        public string BackboneEnabled
        {
            get { return _backboneEnabled; }
            set { Set(ref _backboneEnabled, value); }
        }
        public GlowBehavior.GlowState IPAddressAsStringGlowState
        {
            get
            {
                return _ipAddressAsStringGlowState;
            }
            set
            {
                _ipAddressAsStringGlowState = value;
                base.NotifyOfPropertyChange(() => IPAddressAsStringGlowState);
            }
        }
        public GlowBehavior.GlowState ConnectGlowState
        {
            get
            {
                return _connectGlowState;
            }
            set
            {
                _connectGlowState = value;
                base.NotifyOfPropertyChange(() => ConnectGlowState);
            }
        }
        public GlowBehavior.GlowState DisconnectGlowState
        {
            get
            {
                return _disconnectGlowState;
            }
            set
            {
                _disconnectGlowState = value;
                base.NotifyOfPropertyChange(() => DisconnectGlowState);
            }
        }
        public GlowBehavior.GlowState ConnectCOMGlowState
        {
            get
            {
                return _connectCOMGlowState;
            }
            set
            {
                _connectCOMGlowState = value;
                base.NotifyOfPropertyChange(() => ConnectCOMGlowState);
            }
        }
        public GlowBehavior.GlowState DisconnectCOMGlowState
        {
            get
            {
                return _disconnectCOMGlowState;
            }
            set
            {
                _disconnectCOMGlowState = value;
                base.NotifyOfPropertyChange(() => DisconnectCOMGlowState);
            }
        }
        /// <summary>
        /// By Caliburn's naming convention this guards the SearchNodes action; searching is allowed
        /// only while idle and disconnected.
        /// </summary>
        public bool CanSearchNodes
        {
            get
            {
                return !_isConnected && !_tryToConnect;
            }
        }
        public bool CanConnect
        {
            get
            {
                return !_ipAddressAsStringHasError && !_tryToConnect && !_isConnected;
            }
        }
        public bool CanDisconnect
        {
            get
            {
                // True only over Ethernet. Over a serial link this stays false and
                // CanDisconnectCOM is true instead, so exactly one disconnect action is enabled at
                // a time.
                return _isConnected && _connectionType == tConnectionType.ENC_Ethernet;
            }
        }
        public bool CanConnectCOM
        {
            get
            {
                // A port must be selected; unlike CanConnect, this guard does not validate
                // anything further.
                return _comPort != null && !_tryToConnect && !_isConnected;
            }
        }
        public bool CanDisconnectCOM
        {
            get
            {
                // The serial counterpart of CanDisconnect, with the same reliance on
                // _connectionType being set before IsConnected changes.
                return _isConnected && _connectionType == tConnectionType.ENC_Serial;
            }
        }
        /// <summary>
        /// Short label and caption the tab host reads from the TabViewModelClass overrides; both
        /// default to fixed values here.
        /// </summary>
        public override string Abbreviation
        {
            get;
            set;
        } = "CON";
        public override string DisplayName
        {
            get;
            set;
        } = "Connection";
        #endregion Properties

        #region Constructor
        [ImportingConstructor]
        public TabConnectViewModel(IEventAggregator eventAggregator, GlobalRelay globalRelay, ApplicationSettings applicationSettings, GlobalNode globalNode)
        {
            // Subscribing with SubscribeOnUIThread means both HandleAsync methods run on the UI
            // thread, where they change bound properties.
            _eventAggregator = eventAggregator;
            _eventAggregator.SubscribeOnUIThread(this);

            _globalRelay = globalRelay;

            ApplicationSettings = applicationSettings;
            GlobalNode = globalNode;

            // Assigned through the property so that the saved address is validated as well. If the
            // saved value is null, the setter sees no change and HasError stays at its default of
            // false.
            IPAddressAsString = ApplicationSettings.IPAddress;
            Hostname = ApplicationSettings.Hostname;

            var comPorts = new System.Collections.Generic.List<COMPortClass>();
            // Only names longer than three characters that start with "COM" in any case pass; a
            // name that is exactly "COM", or a null entry, is dropped.
            foreach (var serialPortName in SerialPort.GetPortNames().Where(c => c != null && c.Length > 3 && c.ToUpper().StartsWith("COM")))
            {
                // The suffix must fit in a byte: "COM7" gives 7 and "COM12" gives 12, while
                // "COM300" or "COM1A" fail TryParse and that port is skipped.
                if (byte.TryParse(serialPortName.Substring(3), out byte serialPortNumber))
                {
                    comPorts.Add(new COMPortClass(serialPortNumber));
                }
            }
            // Sorted by Value rather than by name text, so the list order does not follow string
            // comparison of "COM10" and "COM2".
            COMPorts = new BindableCollection<COMPortClass>(comPorts.OrderBy(comPort => comPort.Value).ToList());
            // Restores the saved selection. When the saved port is no longer present,
            // FirstOrDefault yields null and the COM connect action stays disabled.
            COMPort = COMPorts.FirstOrDefault(c => c.Value == ApplicationSettings.COMPort);

            // Hands EventHandlerPortClosed to RTLSFunctions; when that callback runs, it goes
            // through the same DisconnectTask as the disconnect buttons.
            RTLSFunctions.SetEventHandlerPortClosed(EventHandlerPortClosed);
        }
        #endregion Constructor

        #region Methods
        public void SearchNodes()
        {
            // The flyout view model is resolved from the IoC container and published; a chosen
            // node comes back as a SearchNodeClass message handled below.
            _eventAggregator.PublishOnUIThreadAsync(IoC.Get<FlyoutSearchNodesViewModel>());
        }
        /// <summary>
        /// Caliburn action bound by name and guarded by CanConnect. It is async void because
        /// actions return nothing, and the real work is awaited in ConnectTask.
        /// </summary>
        public async void Connect()
        {
            var communicationConfig = new tCommunicationConfig()
            {
                enConnectionType = tConnectionType.ENC_Ethernet
            };
            // Only the Ethernet part of the config is filled; the serial part is left at its
            // defaults because enConnectionType selects which part is used.
            communicationConfig.stEthernet.sIPAddress = _ipAddressAsString;
            await ConnectTask(communicationConfig);
        }
        /// <summary>
        /// Guarded by CanConnectCOM, which ensures _comPort is not null when the action is invoked
        /// through the UI.
        /// </summary>
        public async void ConnectCOM()
        {
            var communicationConfig = new tCommunicationConfig()
            {
                enConnectionType = tConnectionType.ENC_Serial
            };
            communicationConfig.stSerial.ubCOMPort = _comPort.Value;
            await ConnectTask(communicationConfig);
        }
        /// <summary>
        /// Shared by both transports. It reports the outcome through glow states and status
        /// messages but does not set IsConnected itself. That happens when the Connected message
        /// published here reaches HandleAsync(MessageClass), which also starts RefreshTask.
        /// </summary>
        async Task ConnectTask(tCommunicationConfig communicationConfig)
        {
            // Disables search and both connect actions for the duration of the attempt; the flag
            // is cleared again at the end of the method on both the success path and the failure
            // path.
            TryToConnect = true;

            (var kSRErrorCode, var win32ErrorCode)= await RTLSFunctions.ConnectNodeExAsync(communicationConfig);
            
            // Success is judged only by the library error code; the Win32 code is used only to
            // build the failure text below.
            if(kSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (communicationConfig.enConnectionType == tConnectionType.ENC_Ethernet)
                {
                    // Must be set before the Connected message is published, because the handler
                    // sets IsConnected, and the disconnect guards read _connectionType at that
                    // moment.
                    _connectionType = tConnectionType.ENC_Ethernet;
                    
                    // The address travels in the message so that receivers know which node is
                    // connected.
                    await _eventAggregator.PublishOnUIThreadAsync(new MessageClass(MessageClass.EnumMessageType.Connected, _ipAddressAsString));

                    // The address and hostname are saved only after a successful connect, so
                    // failed attempts never overwrite the stored values. The hostname saved here
                    // may later be replaced by GetHostnameTask during the refresh.
                    ApplicationSettings.IPAddress = _ipAddressAsString;
                    ApplicationSettings.Hostname = _hostname;

                    // Keeps the most recent address at the front of the saved list. With [A, B,
                    // C], connecting to C gives index 2 and Move(2, 0) yields [C, A, B];
                    // connecting to A gives index 0 and leaves the list alone; connecting to D
                    // gives -1 and yields [D, A, B, C].
                    var indexOfApplicationSettingsIPAddresses =ApplicationSettings.IPAddresses.IndexOf(_ipAddressAsString);
                    if (indexOfApplicationSettingsIPAddresses > 0)
                    {
                        // The list change is marshalled to the UI thread with Execute.OnUIThread,
                        // because the method may resume elsewhere after the awaits above.
                        Execute.OnUIThread(() => {
                            ApplicationSettings.IPAddresses.Move(indexOfApplicationSettingsIPAddresses, 0);
                        });
                    }
                    else if (indexOfApplicationSettingsIPAddresses == -1)
                    {
                        Execute.OnUIThread(() => {
                            ApplicationSettings.IPAddresses.Insert(0, _ipAddressAsString);
                        });
                    }

                    ConnectGlowState = GlowBehavior.GlowState.Success;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Connected to " + _ipAddressAsString, StatusClass.EnumType.Info));
                }
                else if (communicationConfig.enConnectionType == tConnectionType.ENC_Serial)
                {
                    _connectionType = tConnectionType.ENC_Serial;

                    // The port's name takes the place of the IP address, also in the window title.
                    await _eventAggregator.PublishOnUIThreadAsync(new MessageClass(MessageClass.EnumMessageType.Connected, _comPort.Key));

                    // Only the port's Value is stored, and the constructor matches it again on the
                    // next start.
                    ApplicationSettings.COMPort = _comPort.Value;

                    ConnectCOMGlowState = GlowBehavior.GlowState.Success;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Connected to " + _comPort.Key, StatusClass.EnumType.Info));
                }
            }
            else if(communicationConfig.enConnectionType == tConnectionType.ENC_Ethernet)
            {
                // A failed attempt gives only the Error glow and a status message; IsConnected and
                // _connectionType are not touched.
                ConnectGlowState = GlowBehavior.GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Can't connect to " +_ipAddressAsString + ": " + new System.ComponentModel.Win32Exception(win32ErrorCode).Message, StatusClass.EnumType.Error));
            }
            else if (communicationConfig.enConnectionType == tConnectionType.ENC_Serial)
            {
                ConnectCOMGlowState = GlowBehavior.GlowState.Error;

                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Can't connect to " + _comPort.Key + ": " + new System.ComponentModel.Win32Exception(win32ErrorCode).Message, StatusClass.EnumType.Error));
            }

            // Clearing the flag re-raises the guards; after a success, IsConnected has normally
            // already disabled connecting through the Connected handler.
            TryToConnect = false;
        }
        /// <summary>
        /// Both disconnect actions do the same work; which glow and text are used depends on
        /// _connectionType, not on which button was pressed.
        /// </summary>
        public async void Disconnect()
        {
            await DisconnectTask();
        }
        public async void DisconnectCOM()
        {
            await DisconnectTask();
        }
        /// <summary>
        /// A failed disconnect leaves IsConnected true. The glow and status text are those of the
        /// transport that was used to connect.
        /// </summary>
        async Task DisconnectTask()
        {
            // DisconnectNode is awaited before any state changes, so IsConnected stays true until
            // the library reports success.
            if(await RTLSFunctions.DisconnectNode() == tKSRErrorCode.KSREC_NoError)
            {
                // Set directly rather than left to the Disconnected handler; when the handler sets
                // it to false again, the setter sees no change and raises nothing.
                IsConnected = false;

                // The Disconnected message is what clears the shown node values, through
                // DoAfterDisconnectTask in HandleAsync.
                await _eventAggregator.PublishOnUIThreadAsync(new MessageClass(MessageClass.EnumMessageType.Disconnected, null));

                // If _connectionType is still at its default because no connect has succeeded,
                // neither branch runs and no glow or status follows the disconnect.
                if (_connectionType == tConnectionType.ENC_Ethernet)
                {
                    DisconnectGlowState = GlowBehavior.GlowState.Success;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Disconnected from " + _ipAddressAsString, StatusClass.EnumType.Info));
                }
                else if (_connectionType == tConnectionType.ENC_Serial)
                {
                    DisconnectCOMGlowState = GlowBehavior.GlowState.Success;

                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Disconnected from " + _comPort.Key, StatusClass.EnumType.Info));
                }
            }
            else if(_connectionType == tConnectionType.ENC_Ethernet)
            {
                // Failure changes only the Error glow and the status line; the node values stay on
                // screen.
                DisconnectGlowState = GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Can't disconnect from " + _ipAddressAsString, StatusClass.EnumType.Error));
            }
            else if (_connectionType == tConnectionType.ENC_Serial)
            {
                DisconnectCOMGlowState = GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("Can't disconnect from " + _comPort.Key, StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Clears the values this class keeps locally, so a later connection to another node shows
        /// no stale data. The GlobalNode values (MACs, serial and type numbers, hardware ID) are
        /// not cleared here. It returns a completed task so the handler can await it like the other
        /// steps.
        /// </summary>
        Task DoAfterDisconnectTask()
        {
            FirmwareVersion = null;
            ResponderNumberDW1000A = null;
            ResponderNumberDW1000B = null;
            RangingRoleDW1000A = null;
            RangingRoleDW1000B = null;
            BackboneRole = null;
            RangingChannelModeDW1000A = null;
            RangingChannelModeDW1000B = null;
            BackboneChannelNumber = null;
            BackboneEnabled = null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts from the saved hostname, so any failure writes back the previous value instead of
        /// null. Unlike every other query, it is sent with a null relay.
        /// </summary>
        async Task GetHostnameTask()
        {
            string hostname = ApplicationSettings.Hostname;

            // Null is passed where the other queries pass _globalRelay.Relay.
            var response = await RTLSFunctions.GetNetworkInformationTask(null);
            if(response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if(!response.Timeout)
                {
                    if(response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        hostname = response.Result.Hostname;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetNetworkInformation: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetNetworkInformation: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetNetworkInformation: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetNetworkInformation: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            // The result goes into both the bound property and the settings, so the next start
            // shows the last hostname the node reported.
            Hostname = hostname;
            ApplicationSettings.Hostname = hostname;
        }
        /// <summary>
        /// Each query below follows the same layered check: a library error code, then a timeout
        /// flag, then the node's result flag, then a relay match. Every failure layer posts its own
        /// status text. A response that fails only the relay match is dropped with no status, and
        /// the value stays null.
        /// </summary>
        async Task GetInfoTask()
        {
            // Starts as null so that any failure clears the shown version instead of leaving a
            // previous node's value.
            VersionClass firmwareVersion = null;

            var response = await RTLSFunctions.GetInfoTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // The && operators bind tighter than ||, so this reads as (relaying and
                        // the response has relay data whose source MAC equals DestinationMAC) or
                        // (not relaying and the response has no relay data). Any other combination
                        // belongs to another path and is ignored.
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            // Combines the two firmware fields into one VersionClass for display.
                            firmwareVersion = new VersionClass(response.Result.FirmwareVersionHighLowSub, response.Result.FirmwareVersionBuild);

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetInfo: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetInfo: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetInfo: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetInfo: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            // Assigned once at the end, so the property is set a single time whichever branch was
            // taken.
            FirmwareVersion = firmwareVersion;
        }
        /// <summary>
        /// Same pattern as GetInfoTask; the role enum is stored under its name text.
        /// </summary>
        async Task GetRangingRoleDW1000ATask()
        {
            string rangingRoleDW1000A = null;

            var response = await RTLSFunctions.GetRangingRoleDW1000ATask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            rangingRoleDW1000A =response.Result.RangingRole.ToString();

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingRole(DW1000 A): Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingRole(DW1000 A): Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingRole(DW1000 A): Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingRole(DW1000 A): Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            RangingRoleDW1000A = rangingRoleDW1000A;
        }
        /// <summary>
        /// Reads the responder number of DW1000 A and shows it together with its group.
        /// </summary>
        async Task GetResponderNumberDW1000ATask()
        {
            string responderNumberDW1000A = null;

            var response = await RTLSFunctions.GetResponderNumberDW1000ATask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            // The low 16 bits are the number and the next 16 bits are the group.
                            // For ResponderNumber 0x00030007, the number is 7 and the group is 3,
                            // giving "7 (Group: 3)".
                            var responderNumber = response.Result.ResponderNumber & 0xFFFF;
                            // The mask after the shift keeps exactly 16 bits, whatever the width
                            // or sign of ResponderNumber.
                            var responderGroup = (response.Result.ResponderNumber >> 16) & 0xFFFF;

                            responderNumberDW1000A = $"{responderNumber} (Group: {responderGroup})";

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetResponderNumber(DW1000 A): Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetResponderNumber(DW1000 A): Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetResponderNumber(DW1000 A): Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetResponderNumber(DW1000 A): Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            ResponderNumberDW1000A = responderNumberDW1000A;
        }
        /// <summary>
        /// Reads the range configuration of DW1000 A but keeps only its ChannelMode, as text.
        /// </summary>
        async Task GetRangingChannelModeDW1000ATask()
        {
            string rangingChannelModeDW1000A = null;

            var response = await RTLSFunctions.GetRangeConfigurationDW1000ATask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            rangingChannelModeDW1000A = response.Result.ChannelMode.ToString();

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingChannelMode(DW1000 A): Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingChannelMode(DW1000 A): Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingChannelMode(DW1000 A): Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingChannelMode(DW1000 A): Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            RangingChannelModeDW1000A = rangingChannelModeDW1000A;
        }
        /// <summary>
        /// The B counterpart of the ranging role query, with two additions: it records whether
        /// DW1000 B exists, and it shows "n/a" when the node reports it as not available.
        /// </summary>
        async Task GetRangingRoleDW1000BTask()
        {
            string rangingRoleDW1000B = null;

            var response = await RTLSFunctions.GetRangingRoleDW1000BTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    // Set from the result flag alone, before the relay match and for every flag
                    // value; on a timeout or a library error it is left unchanged. RefreshTask
                    // runs this query before the other B queries, so they see the updated value.
                    GlobalNode.IsDW1000BAvailable = response.Result.KSRResultFlag == tKSRResultFlag.NoError;
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            rangingRoleDW1000B = response.Result.RangingRole.ToString();

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingRole(DW1000 B): Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        // KSR_R_NOT_AVAILABLE is shown as "n/a" but still posts the Error status.
                        // Any other failure flag leaves the value null.
                        if (response.Result.KSRResultFlag == tKSRResultFlag.KSR_R_NOT_AVAILABLE)
                        {
                            rangingRoleDW1000B = "n/a";
                        }
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingRole(DW1000 B): Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingRole(DW1000 B): Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingRole(DW1000 B): Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            RangingRoleDW1000B = rangingRoleDW1000B;
        }
        /// <summary>
        /// The B counterpart of GetResponderNumberDW1000ATask; it uses the same 16/16 bit split and
        /// shows "n/a" for KSR_R_NOT_AVAILABLE, but it does not touch IsDW1000BAvailable.
        /// </summary>
        async Task GetResponderNumberDW1000BTask()
        {
            string responderNumberDW1000B = null;

            var response = await RTLSFunctions.GetResponderNumberDW1000BTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            var responderNumber = response.Result.ResponderNumber & 0xFFFF;
                            var responderGroup = (response.Result.ResponderNumber >> 16) & 0xFFFF;

                            responderNumberDW1000B = $"{responderNumber} (Group: {responderGroup})";

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetResponderNumber(DW1000 B): Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        // Only KSR_R_NOT_AVAILABLE gives "n/a"; other failure flags leave null.
                        if (response.Result.KSRResultFlag == tKSRResultFlag.KSR_R_NOT_AVAILABLE)
                        {
                            responderNumberDW1000B = "n/a";
                        }
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetResponderNumber(DW1000 B): Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetResponderNumber(DW1000 B): Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetResponderNumber(DW1000 B): Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            ResponderNumberDW1000B = responderNumberDW1000B;
        }
        /// <summary>
        /// The B counterpart of the channel mode query, with the same "n/a" rule as the other B
        /// queries.
        /// </summary>
        async Task GetRangingChannelModeDW1000BTask()
        {
            string rangingChannelModeDW1000B = null;

            var response = await RTLSFunctions.GetRangeConfigurationDW1000BTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            rangingChannelModeDW1000B = response.Result.ChannelMode.ToString();

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingChannelMode(DW1000 B): Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        if (response.Result.KSRResultFlag == tKSRResultFlag.KSR_R_NOT_AVAILABLE)
                        {
                            rangingChannelModeDW1000B = "n/a";
                        }
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingChannelMode(DW1000 B): Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetRangingChannelMode(DW1000 B): Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetRangingChannelMode(DW1000 B): Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            RangingChannelModeDW1000B = rangingChannelModeDW1000B;
        }
        /// <summary>
        /// Reads the AT86 role and stores it as the backbone role text; the null default clears it
        /// on any failure.
        /// </summary>
        async Task GetBackboneRoleTask()
        {
            string backboneRole = null;

            var response = await RTLSFunctions.AT86GetRoleTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            backboneRole = response.Result.BackboneRole.ToString();

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneRole: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneRole: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneRole: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneRole: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }

            BackboneRole = backboneRole;
        }
        /// <summary>
        /// Unlike the queries above, it has no null default: on any failure, or on a relay
        /// mismatch, BackboneChannelNumber and BackboneEnabled keep whatever they held before.
        /// </summary>
        async Task GetBackboneConfigurationTask()
        {
            var response = await RTLSFunctions.GetBackboneConfigurationTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            // Both values come from the same response and are set together;
                            // Enabled is shown as its ToString text.
                            BackboneChannelNumber = response.Result.ChannelNumber.ToString();
                            BackboneEnabled = response.Result.Enabled.ToString();

                            // The status text names only the channel number, although this one
                            // response also supplies the enabled state.
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneChannelNumber: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneChannelNumber: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetBackboneChannelNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetBackboneChannelNumber: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Writes straight into the shared GlobalNode instead of a local property, so the MAC is
        /// available outside this tab. On failure the previous value is kept.
        /// </summary>
        async Task GetMACDW1000ATask()
        {
            var response = await RTLSFunctions.GetDW1000AMACTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            // Each byte becomes two uppercase hex digits followed by '-', and the
                            // trailing '-' is then trimmed. The bytes 01 02 AB give "01-02-AB-"
                            // and then "01-02-AB"; an empty array gives an empty string.
                            GlobalNode.MACDW1000A = response.Result.MAC.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetMACDW1000A: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetMACDW1000A: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetMACDW1000A: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetMACDW1000A: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Same as the DW1000 A variant, but for DW1000 B; it runs whatever IsDW1000BAvailable
        /// says, and a node without B just posts an error status.
        /// </summary>
        async Task GetMACDW1000BTask()
        {
            var response = await RTLSFunctions.GetDW1000BMACTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            GlobalNode.MACDW1000B = response.Result.MAC.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetMACDW1000B: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetMACDW1000B: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetMACDW1000B: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetMACDW1000B: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Same formatting as the DW1000 MACs, stored in GlobalNode.MACAT86.
        /// </summary>
        async Task GetMACAT86Task()
        {
            var response = await RTLSFunctions.GetAT86MACTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            GlobalNode.MACAT86 = response.Result.MAC.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetMACAT86: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetMACAT86: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetMACAT86: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetMACAT86: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Copies the serial number into GlobalNode unchanged; a failure keeps the earlier value.
        /// </summary>
        async Task GetSerialNumberTask()
        {
            var response = await RTLSFunctions.GetSerialNumberTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            GlobalNode.SerialNumber = response.Result.SerialNumber;

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetSerialNumber: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSerialNumber: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetSerialNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSerialNumber: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Copies the type number into GlobalNode unchanged; a failure keeps the earlier value.
        /// </summary>
        async Task GetTypeNumberTask()
        {
            var response = await RTLSFunctions.GetTypeNumberTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            GlobalNode.TypeNumber = response.Result.TypeNumber;

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetTypeNumber: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTypeNumber: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetTypeNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTypeNumber: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        /// <summary>
        /// Copies the hardware ID into GlobalNode unchanged; a failure keeps the earlier value.
        /// </summary>
        async Task GetHardwareIDTask()
        {
            var response = await RTLSFunctions.GetHardwareIDTask(_globalRelay.Relay);
            if (response.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!response.Timeout)
                {
                    if (response.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (_globalRelay.IsRelay && response.Result.Relay != null && _globalRelay.DestinationMAC.Value.SequenceEqual(response.Result.Relay.stSourceAddress.rgubMAC64) ||
                            (!_globalRelay.IsRelay && response.Result.Relay == null))
                        {
                            GlobalNode.HardwareID = response.Result.HardwareID;

                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetHardwareID: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetHardwareID: Error ({response.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass("GetHardwareID: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetHardwareID: Error ({response.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }

        /// <summary>
        /// The queries run one at a time and in this order, each awaited before the next starts. A
        /// failing query only posts its status and the sequence carries on, so one timeout does not
        /// stop the rest from updating.
        /// </summary>
        async Task RefreshTask()
        {
            // Goes first and, unlike the rest, ignores the relay.
            await GetHostnameTask();
            await GetInfoTask();
            await GetRangingRoleDW1000ATask();
            await GetResponderNumberDW1000ATask();
            await GetRangingChannelModeDW1000ATask();
            // Must stay ahead of the other DW1000 B queries, because it is the one that updates
            // GlobalNode.IsDW1000BAvailable.
            await GetRangingRoleDW1000BTask();
            await GetResponderNumberDW1000BTask();
            await GetRangingChannelModeDW1000BTask();
            await GetBackboneRoleTask();
            await GetBackboneConfigurationTask();
            await GetMACDW1000ATask();
            await GetMACDW1000BTask();
            await GetMACAT86Task();
            await GetSerialNumberTask();
            await GetTypeNumberTask();
            await GetHardwareIDTask();
        }

        /// <summary>
        /// Runs as async void because it is a callback with no caller to await it. The glow and
        /// status it produces follow _connectionType, as with the buttons.
        /// </summary>
        async void EventHandlerPortClosed(RTLSLibDotNet rtls)
        {
            await DisconnectTask();
        }
        #endregion Methods

        #region Methods Caliburn-Micro
        public Task HandleAsync(SearchNodeClass message, System.Threading.CancellationToken cancellationToken)
        {
            // Assigned through the property so the found address is validated and CanConnect is
            // updated.
            IPAddressAsString = message.IPAddressAsString;
            Hostname = message.HostnameAsString;
            // The address box glows to show that the search result has been taken over.
            IPAddressAsStringGlowState = GlowBehavior.GlowState.Success;

            return Task.CompletedTask;
        }
        /// <summary>
        /// Receives MessageClass on the UI thread, including the Connected and Disconnected
        /// messages this class publishes itself.
        /// </summary>
        public async Task HandleAsync(MessageClass message, System.Threading.CancellationToken cancellationToken)
        {
            // With a null message the switch value is null and matches no case; other message
            // types are ignored too.
            switch (message?.MessageType)
            {
                case MessageClass.EnumMessageType.Connected:
                    // IsConnected is set before the refresh so the guards switch to their
                    // connected state while the queries are still running.
                    IsConnected = true;
                    await RefreshTask();
                    break;
                case MessageClass.EnumMessageType.Disconnected:
                    // The values are cleared before IsConnected is set to false, so nothing that
                    // reacts to the flag sees the old node's data.
                    await DoAfterDisconnectTask();
                    IsConnected = false;
                    break;
            }
        }
        public async Task OnActivateTask()
        {
            // The relay is watched only while the tab is active; OnDeactivateTask removes the
            // handler, so each activation should be paired with one deactivation.
            _globalRelay.PropertyChanged += GlobalRelay_PropertyChanged;

            // Reactivating the tab re-reads the node, which makes up for relay changes missed
            // while the tab was inactive.
            if (_isConnected)
            {
                await RefreshTask();
            }
        }
        public Task OnDeactivateTask()
        {
            // Without this, relay changes while the tab is hidden would still trigger full
            // refreshes.
            _globalRelay.PropertyChanged -= GlobalRelay_PropertyChanged;

            return Task.CompletedTask;
        }
        async void GlobalRelay_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The nameof expression yields "IsRelay", so only changes to that property trigger a
            // refresh; changes to DestinationMAC alone do not.
            if (propertyChangedEventArgs.PropertyName == nameof(_globalRelay.IsRelay))
            {
                // No refresh is attempted while disconnected; the next connect refreshes anyway.
                if (_isConnected)
                {
                    await RefreshTask();
                }
            }
        }
        #endregion Methods Caliburn-Micro
    }
}

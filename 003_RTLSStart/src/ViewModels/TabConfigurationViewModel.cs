/*
 * Backs a configuration tab that reads and writes one node's settings through RTLSFunctions calls,
 * each sent over _globalRelay.Relay: network information, SNTP server, clock, Ethernet MAC, the
 * MACs and temperatures of DW1000 chips A and B, the AT86 MAC, firmware info, serial number, type
 * number and hardware ID. Each setting has a public Get/Set action pair, a Can guard per action,
 * one busy flag shared by the pair and one glow state per button; a Set writes and then runs the
 * matching read task, so the view ends up showing what the node stores. Every read answer passes
 * the same chain of checks before it touches a bound property or GlobalNode: error code, then
 * timeout, then result flag, then a relay source match. Connected and Disconnected messages from
 * the event aggregator drive IsConnected, which gates every action. Activation, or a change of
 * GlobalRelay.IsRelay while connected, reruns all reads one after another.
 */
using Caliburn.Micro;
using RTLSLib;
using RTLSStart.Classes;
using RTLSStart.Globals;
using RTLSStart.Interfaces;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static RTLSStart.Globals.RTLSFunctions;

namespace RTLSStart.ViewModels
{
    /// <summary>
    /// Exported under the base type TabViewModelClass rather than its own type, so MEF hands it out
    /// wherever a TabViewModelClass export is collected.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabConfigurationViewModel : TabViewModelClass, IHandle<MessageClass>, IActivateViewModel, IDeactivateViewModel
    {
        #region Private members

        /// <summary>
        /// Used in both directions: Connected and Disconnected messages come in through
        /// HandleAsync, and the outcome of every request goes out as a StatusClass through
        /// PublishOnUIThreadAsync.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies the Relay passed to every RTLSFunctions call, plus IsRelay and DestinationMAC,
        /// which decide whether an answer came from the node being addressed.
        /// </summary>
        private readonly GlobalRelay _globalRelay;
        /// <summary>
        /// Six hex pairs with at most one space, colon, dot or hyphen between neighbours, in either
        /// letter case. For example '001A2B3C4D5E', '00:1a:2B:3C:4D:5E' and '00-1A 2B.3C4D5E' all
        /// match, while a trailing separator, a doubled separator or a seventh pair fails. Groups 1
        /// to 6 capture the pairs, in the order typed, for MACAsBytes.
        /// </summary>
        private const string _regexMAC6Pattern = @"^([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})$";
        /// <summary>
        /// Same rule with eight pairs, used for the DW1000 and AT86 MACs. A six-pair Ethernet-style
        /// text fails it, so such a text keeps the Set buttons for those chips disabled.
        /// </summary>
        private const string _regexMAC8Pattern = @"^([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})$";
        /// <summary>
        /// Mirrors the last Connected or Disconnected message. It is false until one arrives, so
        /// every Get and Set guard starts out false.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Raw text typed or read for the SNTP server. Its property setter parses it into
        /// _sntpServer, which is null whenever the last text did not parse as an IP address.
        /// </summary>
        private string _sntpServerAsString;
        private IPAddress _sntpServer;
        /// <summary>
        /// The node clock in seconds, as read back or entered. It is a plain uint, so a null Time
        /// from the view is stored as 0 here.
        /// </summary>
        private uint _time;
        private string _ethernetMAC;
        private string _dw1000AMAC;
        /// <summary>
        /// Filled with the raw sensor value divided by ten; the temperature properties have no Set
        /// action.
        /// </summary>
        private double _dw1000ATemperature;
        private string _dw1000BMAC;
        private double _dw1000BTemperature;
        private string _at86MAC;
        private VersionClass _firmwareVersion;
        private string _serialNumber;
        private string _typeNumber;
        private uint _hardwareID;
        /// <summary>
        /// The HasError flags start true. Each Set button that checks one of them stays disabled
        /// until a valid value has been read or typed, even after connecting.
        /// </summary>
        private bool _sntpServerAsStringHasError = true;
        private bool _ethernetMACHasError = true;
        private bool _dw1000AMACHasError = true;
        private bool _dw1000BMACHasError = true;
        private bool _at86MACHasError = true;

        /// <summary>
        /// One busy flag per Get/Set pair, and one for GetInfo. While a flag is true, both Can
        /// guards of its pair return false, so the view cannot start a second request for that
        /// setting until the first one has been handled.
        /// </summary>
        private bool _getSetNetworkInformationIsBusy;
        private bool _getSetSNTPServerIsBusy;
        private bool _getSetTimeIsBusy;
        private bool _getSetEthernetMACIsBusy;
        private bool _getSetDW1000AInformationIsBusy;
        private bool _getSetDW1000BInformationIsBusy;
        private bool _getSetAT86MACIsBusy;
        private bool _getInfoIsBusy;
        private bool _getSetSerialNumberIsBusy;
        private bool _getSetTypeNumberIsBusy;
        private bool _getSetHardwareIDIsBusy;

        /// <summary>
        /// One glow state per button. It is set to Success or Error when that button's request is
        /// handled, and left untouched when the relay check drops an answer.
        /// </summary>
        private Effects.GlowBehavior.GlowState _getNetworkInformationGlowState;
        private Effects.GlowBehavior.GlowState _setNetworkInformationGlowState;
        private Effects.GlowBehavior.GlowState _getSNTPServerGlowState;
        private Effects.GlowBehavior.GlowState _setSNTPServerGlowState;
        private Effects.GlowBehavior.GlowState _getTimeGlowState;
        private Effects.GlowBehavior.GlowState _setTimeGlowState;
        private Effects.GlowBehavior.GlowState _getEthernetMACGlowState;
        private Effects.GlowBehavior.GlowState _setEthernetMACGlowState;
        private Effects.GlowBehavior.GlowState _getDW1000AInformationGlowState;
        private Effects.GlowBehavior.GlowState _setDW1000AInformationGlowState;
        private Effects.GlowBehavior.GlowState _getDW1000BInformationGlowState;
        private Effects.GlowBehavior.GlowState _setDW1000BInformationGlowState;
        private Effects.GlowBehavior.GlowState _getAT86MACGlowState;
        private Effects.GlowBehavior.GlowState _setAT86MACGlowState;
        private Effects.GlowBehavior.GlowState _getInfoGlowState;
        private Effects.GlowBehavior.GlowState _getSerialNumberGlowState;
        private Effects.GlowBehavior.GlowState _setSerialNumberGlowState;
        private Effects.GlowBehavior.GlowState _getTypeNumberGlowState;
        private Effects.GlowBehavior.GlowState _setTypeNumberGlowState;
        private Effects.GlowBehavior.GlowState _getHardwareIDGlowState;
        private Effects.GlowBehavior.GlowState _setHardwareIDGlowState;

        #endregion

        #region TabViewModel

        public override bool IsBusy
        {
            get;
            set;
        }

        #endregion

        #region Public properties

        public override string Abbreviation
        {
            get;
            set;
        } = "CFG";

        public override string DisplayName
        {
            get;
            set;
        } = "Configuration";

        /// <summary>
        /// Node record shared with the rest of the program. After a matching read, the tasks copy
        /// the chip MACs, serial number, type number and hardware ID into it, so other views see
        /// the values last read from the node.
        /// </summary>
        public GlobalNode GlobalNode
        {
            get;
            set;
        }


        /// <summary>
        /// Holds the editable network fields. It is get-only with an initializer, so the same
        /// instance lives as long as this view model, and the constructor's PropertyChanged hook
        /// stays attached to it.
        /// </summary>
        public NetworkInformationClass NetworkInformation
        {
            get;
        } = new NetworkInformationClass();


        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                // Every Can guard starts with _isConnected, so all 21 guards are re-announced on a
                // real change, and the view re-evaluates every button at once. Assigning the same
                // value raises nothing.
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyOfPropertyChange(nameof(IsConnected));
                    NotifyOfPropertyChange(() => CanGetNetworkInformation);
                    NotifyOfPropertyChange(() => CanSetNetworkInformation);
                    NotifyOfPropertyChange(() => CanGetSNTPServer);
                    NotifyOfPropertyChange(() => CanSetSNTPServer);
                    NotifyOfPropertyChange(() => CanGetTime);
                    NotifyOfPropertyChange(() => CanSetTime);
                    NotifyOfPropertyChange(() => CanGetEthernetMAC);
                    NotifyOfPropertyChange(() => CanSetEthernetMAC);
                    NotifyOfPropertyChange(() => CanGetDW1000AInformation);
                    NotifyOfPropertyChange(() => CanSetDW1000AInformation);
                    NotifyOfPropertyChange(() => CanGetDW1000BInformation);
                    NotifyOfPropertyChange(() => CanSetDW1000BInformation);
                    NotifyOfPropertyChange(() => CanGetAT86MAC);
                    NotifyOfPropertyChange(() => CanSetAT86MAC);
                    NotifyOfPropertyChange(() => CanGetInfo);
                    NotifyOfPropertyChange(() => CanGetSerialNumber);
                    NotifyOfPropertyChange(() => CanSetSerialNumber);
                    NotifyOfPropertyChange(() => CanGetTypeNumber);
                    NotifyOfPropertyChange(() => CanSetTypeNumber);
                    NotifyOfPropertyChange(() => CanGetHardwareID);
                    NotifyOfPropertyChange(() => CanSetHardwareID);
                }
            }
        }


        public string SNTPServerAsString
        {
            get
            {
                return _sntpServerAsString;
            }
            set
            {
                // There is no equality check here, unlike most setters in this class: every
                // assignment reparses the text and notifies, even when the text is unchanged.
                _sntpServerAsString = value;
                SNTPServerAsStringHasError = !IPAddress.TryParse(_sntpServerAsString, out _sntpServer);
                NotifyOfPropertyChange(nameof(SNTPServerAsString));
            }
        }

        /// <summary>
        /// Read-only view of the address parsed from the text. SetSNTPServerTask sends its bytes.
        /// </summary>
        public IPAddress SNTPServer
        {
            get
            {
                return _sntpServer;
            }
        }

        public bool SNTPServerAsStringHasError
        {
            get
            {
                return _sntpServerAsStringHasError;
            }
            set
            {
                // CanSetSNTPServer tests this flag, so the Set button follows the parse result.
                // The guard is re-announced only when the flag actually flips.
                if (_sntpServerAsStringHasError != value)
                {
                    _sntpServerAsStringHasError = value;
                    NotifyOfPropertyChange(nameof(SNTPServerAsStringHasError));
                    NotifyOfPropertyChange(() => CanSetSNTPServer);
                }
            }
        }


        /// <summary>
        /// Nullable only at the surface, so the view can bind a nullable value. The getter always
        /// returns the stored uint, never null.
        /// </summary>
        public uint? Time
        {
            get
            {
                return _time;
            }
            set
            {
                // A null from the view becomes 0. A change from a stored 0 to null therefore
                // raises nothing.
                uint newValue = value ?? default;
                if (_time != newValue)
                {
                    _time = newValue;
                    NotifyOfPropertyChange(nameof(Time));
                    // TimeAsString is computed from _time, so it is re-announced together with
                    // Time.
                    NotifyOfPropertyChange(() => TimeAsString);
                }
            }
        }

        public string TimeAsString
        {
            get
            {
                // Adds _time seconds to the DateTime built here and formats the result with the
                // current culture. For example, 90 gives that base plus one minute thirty. No
                // time-zone conversion is applied, and even uint.MaxValue seconds stay within
                // DateTime's range.
                return $"{new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(_time)}";
            }
        }

        public string EthernetMAC
        {
            get
            {
                return _ethernetMAC;
            }
            set
            {
                // The text is stored even when it is invalid. Validity is kept only in
                // EthernetMACHasError, which CanSetEthernetMAC reads.
                _ethernetMAC = value;
                if (_ethernetMAC != null)
                {
                    // Ethernet uses the six-pair pattern. For example, '00-1A-2B-3C-4D-5E' clears
                    // the flag and '00-1A-2B' sets it.
                    EthernetMACHasError = !Regex.IsMatch(_ethernetMAC, _regexMAC6Pattern);
                }
                else
                {
                    // Regex.IsMatch throws on a null input, so null is counted as an error here
                    // without calling it.
                    EthernetMACHasError = true;
                }
                NotifyOfPropertyChange(nameof(EthernetMAC));
            }
        }

        public bool EthernetMACHasError
        {
            get
            {
                return _ethernetMACHasError;
            }
            set
            {
                if (_ethernetMACHasError != value)
                {
                    _ethernetMACHasError = value;
                    NotifyOfPropertyChange(nameof(EthernetMACHasError));
                    // Only the Set guard depends on this flag; reading the MAC stays possible
                    // while the text is invalid.
                    NotifyOfPropertyChange(() => CanSetEthernetMAC);
                }
            }
        }


        public string DW1000AMAC
        {
            get
            {
                return _dw1000AMAC;
            }
            set
            {
                _dw1000AMAC = value;
                if (_dw1000AMAC != null)
                {
                    // Chip A takes the eight-pair pattern, so a six-byte text keeps
                    // CanSetDW1000AInformation false.
                    DW1000AMACHasError = !Regex.IsMatch(_dw1000AMAC, _regexMAC8Pattern);
                }
                else
                {
                    DW1000AMACHasError = true;
                }
                NotifyOfPropertyChange(nameof(DW1000AMAC));
            }
        }

        public bool DW1000AMACHasError
        {
            get
            {
                return _dw1000AMACHasError;
            }
            set
            {
                if (_dw1000AMACHasError != value)
                {
                    _dw1000AMACHasError = value;
                    NotifyOfPropertyChange(nameof(DW1000AMACHasError));
                    NotifyOfPropertyChange(() => CanSetDW1000AInformation);
                }
            }
        }

        public double DW1000ATemperature
        {
            get
            {
                return _dw1000ATemperature;
            }
            set
            {
                // Changes smaller than 0.1 are dropped without notifying. From 25.3, a reading of
                // 25.5 replaces the value, while a difference of only a few hundredths does not.
                // From the initial 0, a first reading close to 0 is also dropped.
                if (Math.Abs(_dw1000ATemperature - value) >= 0.1)
                {
                    _dw1000ATemperature = value;
                    NotifyOfPropertyChange(nameof(DW1000ATemperature));
                }
            }
        }

        public string DW1000BMAC
        {
            get
            {
                return _dw1000BMAC;
            }
            set
            {
                _dw1000BMAC = value;
                if (_dw1000BMAC != null)
                {
                    // Chip B takes the same eight-pair pattern as chip A.
                    DW1000BMACHasError = !Regex.IsMatch(_dw1000BMAC, _regexMAC8Pattern);
                }
                else
                {
                    DW1000BMACHasError = true;
                }
                NotifyOfPropertyChange(nameof(DW1000BMAC));
            }
        }

        public bool DW1000BMACHasError
        {
            get
            {
                return _dw1000BMACHasError;
            }
            set
            {
                if (_dw1000BMACHasError != value)
                {
                    _dw1000BMACHasError = value;
                    NotifyOfPropertyChange(nameof(DW1000BMACHasError));
                    NotifyOfPropertyChange(() => CanSetDW1000BInformation);
                }
            }
        }
        
        public double DW1000BTemperature
        {
            get
            {
                return _dw1000BTemperature;
            }
            set
            {
                // Same 0.1 threshold as chip A's temperature.
                if (Math.Abs(_dw1000BTemperature - value) >= 0.1)
                {
                    _dw1000BTemperature = value;
                    NotifyOfPropertyChange(nameof(DW1000BTemperature));
                }
            }
        }


        public string AT86MAC
        {
            get
            {
                return _at86MAC;
            }
            set
            {
                _at86MAC = value;
                if (_at86MAC != null)
                {
                    // The AT86 MAC also takes the eight-pair pattern.
                    AT86MACHasError = !Regex.IsMatch(_at86MAC, _regexMAC8Pattern);
                }
                else
                {
                    AT86MACHasError = true;
                }
                NotifyOfPropertyChange(nameof(AT86MAC));
            }
        }

        public bool AT86MACHasError
        {
            get
            {
                return _at86MACHasError;
            }
            set
            {
                if (_at86MACHasError != value)
                {
                    _at86MACHasError = value;
                    NotifyOfPropertyChange(nameof(AT86MACHasError));
                    NotifyOfPropertyChange(() => CanSetAT86MAC);
                }
            }
        }


        public VersionClass FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    NotifyOfPropertyChange(nameof(FirmwareVersion));
                }
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                // Strings compare by value here, so writing back the same serial number text
                // raises nothing.
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    NotifyOfPropertyChange(nameof(SerialNumber));
                }
            }
        }

        public string TypeNumber
        {
            get
            {
                return _typeNumber;
            }
            set
            {
                if (_typeNumber != value)
                {
                    _typeNumber = value;
                    NotifyOfPropertyChange(nameof(TypeNumber));
                }
            }
        }

        public uint? HardwareID
        {
            get
            {
                return _hardwareID;
            }
            set
            {
                // Same null-to-0 rule as Time, and the getter likewise always returns a value.
                uint newValue = value ?? default;
                if (_hardwareID != newValue)
                {
                    _hardwareID = newValue;
                    NotifyOfPropertyChange(nameof(HardwareID));
                }
            }
        }

        public Effects.GlowBehavior.GlowState GetNetworkInformationGlowState
        {
            get
            {
                return _getNetworkInformationGlowState;
            }
            set
            {
                // Glow setters notify on every assignment, even when the value is unchanged. Two
                // Success results in a row therefore each raise PropertyChanged for the glow
                // effect.
                _getNetworkInformationGlowState = value;
                NotifyOfPropertyChange(nameof(GetNetworkInformationGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetNetworkInformationGlowState
        {
            get
            {
                return _setNetworkInformationGlowState;
            }
            set
            {
                _setNetworkInformationGlowState = value;
                NotifyOfPropertyChange(nameof(SetNetworkInformationGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetSNTPServerGlowState
        {
            get
            {
                return _getSNTPServerGlowState;
            }
            set
            {
                _getSNTPServerGlowState = value;
                NotifyOfPropertyChange(nameof(GetSNTPServerGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetSNTPServerGlowState
        {
            get
            {
                return _setSNTPServerGlowState;
            }
            set
            {
                _setSNTPServerGlowState = value;
                NotifyOfPropertyChange(nameof(SetSNTPServerGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetTimeGlowState
        {
            get
            {
                return _getTimeGlowState;
            }
            set
            {
                _getTimeGlowState = value;
                NotifyOfPropertyChange(nameof(GetTimeGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetTimeGlowState
        {
            get
            {
                return _setTimeGlowState;
            }
            set
            {
                _setTimeGlowState = value;
                NotifyOfPropertyChange(nameof(SetTimeGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetEthernetMACGlowState
        {
            get
            {
                return _getEthernetMACGlowState;
            }
            set
            {
                _getEthernetMACGlowState = value;
                NotifyOfPropertyChange(nameof(GetEthernetMACGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetEthernetMACGlowState
        {
            get
            {
                return _setEthernetMACGlowState;
            }
            set
            {
                _setEthernetMACGlowState = value;
                NotifyOfPropertyChange(nameof(SetEthernetMACGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetDW1000AInformationGlowState
        {
            get
            {
                return _getDW1000AInformationGlowState;
            }
            set
            {
                _getDW1000AInformationGlowState = value;
                NotifyOfPropertyChange(nameof(GetDW1000AInformationGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetDW1000AInformationGlowState
        {
            get
            {
                return _setDW1000AInformationGlowState;
            }
            set
            {
                _setDW1000AInformationGlowState = value;
                NotifyOfPropertyChange(nameof(SetDW1000AInformationGlowState));
            }
        }
        
        public Effects.GlowBehavior.GlowState GetDW1000BInformationGlowState
        {
            get
            {
                return _getDW1000BInformationGlowState;
            }
            set
            {
                _getDW1000BInformationGlowState = value;
                NotifyOfPropertyChange(nameof(GetDW1000BInformationGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetDW1000BInformationGlowState
        {
            get
            {
                return _setDW1000BInformationGlowState;
            }
            set
            {
                _setDW1000BInformationGlowState = value;
                NotifyOfPropertyChange(nameof(SetDW1000BInformationGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetAT86MACGlowState
        {
            get
            {
                return _getAT86MACGlowState;
            }
            set
            {
                _getAT86MACGlowState = value;
                NotifyOfPropertyChange(nameof(GetAT86MACGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetAT86MACGlowState
        {
            get
            {
                return _setAT86MACGlowState;
            }
            set
            {
                _setAT86MACGlowState = value;
                NotifyOfPropertyChange(nameof(SetAT86MACGlowState));
            }
        }

        /// <summary>
        /// GetInfo has only a Get action, so there is no matching Set glow state or Set guard.
        /// </summary>
        public Effects.GlowBehavior.GlowState GetInfoGlowState
        {
            get
            {
                return _getInfoGlowState;
            }
            set
            {
                _getInfoGlowState = value;
                NotifyOfPropertyChange(nameof(GetInfoGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetSerialNumberGlowState
        {
            get
            {
                return _getSerialNumberGlowState;
            }
            set
            {
                _getSerialNumberGlowState = value;
                NotifyOfPropertyChange(nameof(GetSerialNumberGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetSerialNumberGlowState
        {
            get
            {
                return _setSerialNumberGlowState;
            }
            set
            {
                _setSerialNumberGlowState = value;
                NotifyOfPropertyChange(nameof(SetSerialNumberGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetTypeNumberGlowState
        {
            get
            {
                return _getTypeNumberGlowState;
            }
            set
            {
                _getTypeNumberGlowState = value;
                NotifyOfPropertyChange(nameof(GetTypeNumberGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetTypeNumberGlowState
        {
            get
            {
                return _setTypeNumberGlowState;
            }
            set
            {
                _setTypeNumberGlowState = value;
                NotifyOfPropertyChange(nameof(SetTypeNumberGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState GetHardwareIDGlowState
        {
            get
            {
                return _getHardwareIDGlowState;
            }
            set
            {
                _getHardwareIDGlowState = value;
                NotifyOfPropertyChange(nameof(GetHardwareIDGlowState));
            }
        }

        public Effects.GlowBehavior.GlowState SetHardwareIDGlowState
        {
            get
            {
                return _setHardwareIDGlowState;
            }
            set
            {
                _setHardwareIDGlowState = value;
                NotifyOfPropertyChange(nameof(SetHardwareIDGlowState));
            }
        }


        /// <summary>
        /// Each Get guard needs a connection and an idle pair. The Set guards of validated settings
        /// also require the matching error flag to be clear.
        /// </summary>
        public bool CanGetNetworkInformation
        {
            get
            {
                return _isConnected && !_getSetNetworkInformationIsBusy;
            }
        }

        public bool CanSetNetworkInformation
        {
            get
            {
                // AnyError belongs to NetworkInformation. Its changes reach this guard through
                // NetworkInformation_PropertyChanged rather than through a setter in this class.
                return _isConnected && !_getSetNetworkInformationIsBusy && !NetworkInformation.AnyError;
            }
        }

        public bool CanGetSNTPServer
        {
            get
            {
                return _isConnected && !_getSetSNTPServerIsBusy;
            }
        }

        public bool CanSetSNTPServer
        {
            get
            {
                // The error flag is false only after a successful parse, so while this guard is
                // true _sntpServer holds an address for SetSNTPServerTask.
                return _isConnected && !_getSetSNTPServerIsBusy && !_sntpServerAsStringHasError;
            }
        }

        public bool CanGetTime
        {
            get
            {
                return _isConnected && !_getSetTimeIsBusy;
            }
        }

        /// <summary>
        /// Time, serial number, type number and hardware ID have no validation flag, so their Set
        /// guards equal their Get guards.
        /// </summary>
        public bool CanSetTime
        {
            get
            {
                return _isConnected && !_getSetTimeIsBusy;
            }
        }

        public bool CanGetEthernetMAC
        {
            get
            {
                return _isConnected && !_getSetEthernetMACIsBusy;
            }
        }

        public bool CanSetEthernetMAC
        {
            get
            {
                return _isConnected && !_getSetEthernetMACIsBusy && !_ethernetMACHasError;
            }
        }

        public bool CanGetDW1000AInformation
        {
            get
            {
                return _isConnected && !_getSetDW1000AInformationIsBusy;
            }
        }

        public bool CanSetDW1000AInformation
        {
            get
            {
                return _isConnected && !_getSetDW1000AInformationIsBusy && !_dw1000AMACHasError;
            }
        }

        public bool CanGetDW1000BInformation
        {
            get
            {
                return _isConnected && !_getSetDW1000BInformationIsBusy;
            }
        }

        public bool CanSetDW1000BInformation
        {
            get
            {
                return _isConnected && !_getSetDW1000BInformationIsBusy && !_dw1000BMACHasError;
            }
        }

        public bool CanGetAT86MAC
        {
            get
            {
                return _isConnected && !_getSetAT86MACIsBusy;
            }
        }

        public bool CanSetAT86MAC
        {
            get
            {
                return _isConnected && !_getSetAT86MACIsBusy && !_at86MACHasError;
            }
        }

        public bool CanGetInfo
        {
            get
            {
                // Depends on its own busy flag, which no Set action shares.
                return _isConnected && !_getInfoIsBusy;
            }
        }

        public bool CanGetSerialNumber
        {
            get
            {
                return _isConnected && !_getSetSerialNumberIsBusy;
            }
        }

        public bool CanSetSerialNumber
        {
            get
            {
                return _isConnected && !_getSetSerialNumberIsBusy;
            }
        }

        public bool CanGetTypeNumber
        {
            get
            {
                return _isConnected && !_getSetTypeNumberIsBusy;
            }
        }

        public bool CanSetTypeNumber
        {
            get
            {
                return _isConnected && !_getSetTypeNumberIsBusy;
            }
        }

        public bool CanGetHardwareID
        {
            get
            {
                return _isConnected && !_getSetHardwareIDIsBusy;
            }
        }

        public bool CanSetHardwareID
        {
            get
            {
                return _isConnected && !_getSetHardwareIDIsBusy;
            }
        }


        public bool GetSetNetworkInformationIsBusy
        {
            get
            {
                return _getSetNetworkInformationIsBusy;
            }
            set
            {
                // Each busy setter re-announces the two guards of its pair, only on a real change.
                // RefreshTask sets all eleven flags at once to lock every button during a full
                // read.
                if (_getSetNetworkInformationIsBusy != value)
                {
                    _getSetNetworkInformationIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetNetworkInformationIsBusy));
                    NotifyOfPropertyChange(() => CanGetNetworkInformation);
                    NotifyOfPropertyChange(() => CanSetNetworkInformation);
                }
            }
        }

        public bool GetSetSNTPServerIsBusy
        {
            get
            {
                return _getSetSNTPServerIsBusy;
            }
            set
            {
                if (_getSetSNTPServerIsBusy != value)
                {
                    _getSetSNTPServerIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetSNTPServerIsBusy));
                    NotifyOfPropertyChange(() => CanGetSNTPServer);
                    NotifyOfPropertyChange(() => CanSetSNTPServer);
                }
            }
        }

        public bool GetSetTimeIsBusy
        {
            get
            {
                return _getSetTimeIsBusy;
            }
            set
            {
                if (_getSetTimeIsBusy != value)
                {
                    _getSetTimeIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetTimeIsBusy));
                    NotifyOfPropertyChange(() => CanGetTime);
                    NotifyOfPropertyChange(() => CanSetTime);
                }
            }
        }

        public bool GetSetEthernetMACIsBusy
        {
            get
            {
                return _getSetEthernetMACIsBusy;
            }
            set
            {
                if (_getSetEthernetMACIsBusy != value)
                {
                    _getSetEthernetMACIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetEthernetMACIsBusy));
                    NotifyOfPropertyChange(() => CanGetEthernetMAC);
                    NotifyOfPropertyChange(() => CanSetEthernetMAC);
                }
            }
        }

        public bool GetSetDW1000AInformationIsBusy
        {
            get
            {
                return _getSetDW1000AInformationIsBusy;
            }
            set
            {
                if (_getSetDW1000AInformationIsBusy != value)
                {
                    _getSetDW1000AInformationIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetDW1000AInformationIsBusy));
                    NotifyOfPropertyChange(() => CanGetDW1000AInformation);
                    NotifyOfPropertyChange(() => CanSetDW1000AInformation);
                }
            }
        }

        public bool GetSetDW1000BInformationIsBusy
        {
            get
            {
                return _getSetDW1000BInformationIsBusy;
            }
            set
            {
                if (_getSetDW1000BInformationIsBusy != value)
                {
                    _getSetDW1000BInformationIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetDW1000BInformationIsBusy));
                    NotifyOfPropertyChange(() => CanGetDW1000BInformation);
                    NotifyOfPropertyChange(() => CanSetDW1000BInformation);
                }
            }
        }

        public bool GetSetAT86MACIsBusy
        {
            get
            {
                return _getSetAT86MACIsBusy;
            }
            set
            {
                if (_getSetAT86MACIsBusy != value)
                {
                    _getSetAT86MACIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetAT86MACIsBusy));
                    NotifyOfPropertyChange(() => CanGetAT86MAC);
                    NotifyOfPropertyChange(() => CanSetAT86MAC);
                }
            }
        }

        public bool GetInfoIsBusy
        {
            get
            {
                return _getInfoIsBusy;
            }
            set
            {
                if (_getInfoIsBusy != value)
                {
                    // Only one guard depends on this flag, since info is read-only.
                    _getInfoIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetInfoIsBusy));
                    NotifyOfPropertyChange(() => CanGetInfo);
                }
            }
        }

        public bool GetSetSerialNumberIsBusy
        {
            get
            {
                return _getSetSerialNumberIsBusy;
            }
            set
            {
                if (_getSetSerialNumberIsBusy != value)
                {
                    _getSetSerialNumberIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetSerialNumberIsBusy));
                    NotifyOfPropertyChange(() => CanGetSerialNumber);
                    NotifyOfPropertyChange(() => CanSetSerialNumber);
                }
            }
        }

        public bool GetSetTypeNumberIsBusy
        {
            get
            {
                return _getSetTypeNumberIsBusy;
            }
            set
            {
                if (_getSetTypeNumberIsBusy != value)
                {
                    _getSetTypeNumberIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetTypeNumberIsBusy));
                    NotifyOfPropertyChange(() => CanGetTypeNumber);
                    NotifyOfPropertyChange(() => CanSetTypeNumber);
                }
            }
        }

        public bool GetSetHardwareIDIsBusy
        {
            get
            {
                return _getSetHardwareIDIsBusy;
            }
            set
            {
                if (_getSetHardwareIDIsBusy != value)
                {
                    _getSetHardwareIDIsBusy = value;
                    NotifyOfPropertyChange(nameof(GetSetHardwareIDIsBusy));
                    NotifyOfPropertyChange(() => CanGetHardwareID);
                    NotifyOfPropertyChange(() => CanSetHardwareID);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// MEF supplies all three arguments through this constructor.
        /// </summary>
        [ImportingConstructor]
        public TabConfigurationViewModel(IEventAggregator eventAggregator, GlobalNode globalNode, GlobalRelay globalRelay)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there, so IsConnected and the
            // guard notifications it raises are changed on the thread the view binds on.
            _eventAggregator.SubscribeOnUIThread(this);
            _globalRelay = globalRelay;

            GlobalNode = globalNode;
            // Keeps CanSetNetworkInformation in step with edits made inside NetworkInformation.
            NetworkInformation.PropertyChanged += NetworkInformation_PropertyChanged;
        }

        private void NetworkInformation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only AnyError is passed on, because no other property of NetworkInformation feeds a
            // guard here.
            if (propertyChangedEventArgs.PropertyName == nameof(NetworkInformationClass.AnyError))
            {
                NotifyOfPropertyChange(() => CanSetNetworkInformation);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Caliburn binds this action to the Get button and pairs it by name with
        /// CanGetNetworkInformation. The busy flag brackets the awaited task, so both network
        /// buttons stay disabled until the answer is handled.
        /// </summary>
        public async void GetNetworkInformation()
        {
            GetSetNetworkInformationIsBusy = true;
            await GetNetworkInformationTask();
            GetSetNetworkInformationIsBusy = false;
        }

        /// <summary>
        /// Pattern shared by every read task: one RTLSFunctions call, then nested checks. A
        /// transport error code, a timeout or a result flag other than NoError each set the Error
        /// glow and publish a status that names the cause.
        /// </summary>
        private async Task GetNetworkInformationTask()
        {
            var result = await RTLSFunctions.GetNetworkInformationTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // Accepts the answer only from the addressed node. In relay mode it must
                        // carry relay data whose 64-bit source MAC equals
                        // GlobalRelay.DestinationMAC; in direct mode it must carry none. A
                        // mismatched answer is dropped silently: no field, glow or status changes.
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Each address goes through IPAddress only to get its dotted text. The
                            // view edits these string properties, not the addresses.
                            NetworkInformation.IPAddressAsString = new IPAddress(result.Result.IPAddress).ToString();
                            NetworkInformation.SubnetMaskAsString = new IPAddress(result.Result.SubnetMask).ToString();
                            NetworkInformation.GatewayAsString = new IPAddress(result.Result.Gateway).ToString();
                            // Formats each byte as two upper-case hex digits followed by a hyphen,
                            // then trims the last hyphen. For example, {0x00, 0x1A, 0xFF} builds
                            // '00-1A-FF-' and ends as '00-1A-FF'. An empty array gives an empty
                            // string.
                            NetworkInformation.MACAddressAsString = result.Result.MACAddress.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');
                            NetworkInformation.HostnameAsString = result.Result.Hostname;
                            NetworkInformation.DHCP = result.Result.DHCP;
                            NetworkInformation.KeepAliveTime = result.Result.KeepAliveTime;
                            // The Success glow is set only after every field has been copied.
                            GetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetNetworkInformation: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        // The node answered but reported a failure; the flag's enum name goes into
                        // the status text.
                        GetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetNetworkInformation: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    // No answer arrived in time, and no field is changed.
                    GetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetNetworkInformation: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                // The request failed before any answer arrived; the error code's enum name is
                // shown.
                GetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetNetworkInformation: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Write and readback share one busy period. The readback runs even when the write failed,
        /// and its own glow and status then describe the read, not the write.
        /// </summary>
        public async void SetNetworkInformation()
        {
            GetSetNetworkInformationIsBusy = true;
            await SetNetworkInformationTask();
            await GetNetworkInformationTask();
            GetSetNetworkInformationIsBusy = false;
        }

        private async Task SetNetworkInformationTask()
        {
            // Sends the parsed address bytes of the three addresses, the hostname text, the DHCP
            // flag and the keep-alive time. A null KeepAliveTime is sent as 0.
            // CanSetNetworkInformation requires NetworkInformation.AnyError to be false before the
            // button starts this.
            var result = await RTLSFunctions.SetNetworkInformationTask(NetworkInformation.IPAddress.GetAddressBytes(), 
                                                                       NetworkInformation.SubnetMask.GetAddressBytes(), 
                                                                       NetworkInformation.Gateway.GetAddressBytes(),
                                                                       NetworkInformation.HostnameAsString, 
                                                                       NetworkInformation.DHCP, 
                                                                       NetworkInformation.KeepAliveTime ?? default, 
                                                                       _globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        // Only the Set glow changes here; the Get glow is updated by the readback
                        // that follows.
                        SetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetNetworkInformation: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetNetworkInformation: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetNetworkInformation: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetNetworkInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetNetworkInformation: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Same bracket as GetNetworkInformation, with the SNTP busy flag and guards.
        /// </summary>
        public async void GetSNTPServer()
        {
            GetSetSNTPServerIsBusy = true;
            await GetSNTPServerTask();
            GetSetSNTPServerIsBusy = false;
        }

        private async Task GetSNTPServerTask()
        {
            var result = await RTLSFunctions.GetSNTPServerTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Goes through the SNTPServerAsString setter, so _sntpServer and the
                            // error flag are refreshed from the node's value along with the text.
                            SNTPServerAsString = new IPAddress(result.Result.SNTPServer).ToString();
                            GetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSNTPServer: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSNTPServer: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSNTPServer: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSNTPServer: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// The readback replaces the typed text with the address the node reports, in IPAddress's
        /// standard text form.
        /// </summary>
        public async void SetSNTPServer()
        {
            GetSetSNTPServerIsBusy = true;
            await SetSNTPServerTask();
            await GetSNTPServerTask();
            GetSetSNTPServerIsBusy = false;
        }

        private async Task SetSNTPServerTask()
        {
            // Sends the bytes parsed from the text; four bytes for an IPv4 address.
            var result = await RTLSFunctions.SetSNTPServerTask(_sntpServer.GetAddressBytes(),
                                                               _globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        SetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetSNTPServer: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetSNTPServer: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetSNTPServer: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetSNTPServerGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetSNTPServer: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Same bracket, using the time pair's busy flag.
        /// </summary>
        public async void GetTime()
        {
            GetSetTimeIsBusy = true;
            await GetTimeTask();
            GetSetTimeIsBusy = false;
        }

        private async Task GetTimeTask()
        {
            var result = await RTLSFunctions.GetTimeTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Goes through the Time setter, which also re-announces TimeAsString.
                            Time = result.Result.Time;
                            GetTimeGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTime: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetTimeGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTime: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetTimeGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTime: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetTimeGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTime: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// After the write, the readback replaces the entered seconds with the node's current
        /// clock. A successful write therefore shows a value at or after the one entered, as far as
        /// the node's clock has moved on.
        /// </summary>
        public async void SetTime()
        {
            GetSetTimeIsBusy = true;
            await SetTimeTask();
            await GetTimeTask();
            GetSetTimeIsBusy = false;
        }

        private async Task SetTimeTask()
        {
            // _time is a plain uint, so a Time cleared to null in the view is written as 0.
            var result = await RTLSFunctions.SetTimeTask(_time, _globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        SetTimeGlowState = Effects.GlowBehavior.GlowState.Success;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetTime: Successful", StatusClass.EnumType.Info));
                    }
                    else
                    {
                        SetTimeGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetTime: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    SetTimeGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetTime: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                SetTimeGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"SetTime: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Same bracket, using the Ethernet MAC busy flag.
        /// </summary>
        public async void GetEthernetMAC()
        {
            GetSetEthernetMACIsBusy = true;
            await GetEthernetMACTask();
            GetSetEthernetMACIsBusy = false;
        }

        private async Task GetEthernetMACTask()
        {
            // The Ethernet MAC has no read call of its own. It comes from the same network
            // information request that GetNetworkInformationTask sends, and only the MAC field of
            // the answer is used here.
            var result = await RTLSFunctions.GetNetworkInformationTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Same hyphen format as NetworkInformation.MACAddressAsString. The
                            // setter checks the text against the six-pair pattern, which a
                            // six-byte answer always satisfies.
                            EthernetMAC = result.Result.MACAddress.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');
                            GetEthernetMACGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetEthernetMAC: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetEthernetMACGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetEthernetMAC: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetEthernetMACGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetEthernetMAC: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetEthernetMACGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetEthernetMAC: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }
        

        /// <summary>
        /// Write, then read back, so the text box shows the MAC the node stores. The readback runs
        /// even when the write failed. CanSetEthernetMAC lets only a text through that matches the
        /// six-byte pattern.
        /// </summary>
        public async void SetEthernetMAC()
        {
            GetSetEthernetMACIsBusy = true;
            // The typed text may use any separators the pattern allows; only the six captured
            // pairs are sent.
            var result = await RTLSFunctions.SetMACEthernetTask(MACAsBytes(_ethernetMAC, _regexMAC6Pattern), _globalRelay.Relay);
            // The helper publishes the write's status and returns its glow, so only the Set glow
            // reflects the write.
            SetEthernetMACGlowState = await GlowStateOfSetTask("SetEthernetMAC", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            // The readback overwrites the text with the node's MAC in hyphen form. For example,
            // '001a2b3c4d5e' comes back as '00-1A-2B-3C-4D-5E' if the node stored it.
            await GetEthernetMACTask();
            GetSetEthernetMACIsBusy = false;
        }


        /// <summary>
        /// Reads both the MAC and the temperature of chip A under one busy period.
        /// </summary>
        public async void GetDW1000AInformation()
        {
            GetSetDW1000AInformationIsBusy = true;
            await GetDW1000AInformationTask();
            GetSetDW1000AInformationIsBusy = false;
        }

        /// <summary>
        /// Two requests in a row: the chip A MAC, then its temperature sensor. The second runs
        /// whatever the first returned. The status texts use the names GetDW1000AMAC and
        /// GetDW1000ATemperature.
        /// </summary>
        private async Task GetDW1000AInformationTask()
        {
            var result = await RTLSFunctions.GetDW1000AMACTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Eight answer bytes give a hyphen text that passes the eight-pair
                            // check, so CanSetDW1000AInformation can become true.
                            DW1000AMAC = result.Result.MAC.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');
                            // Copied from the field just set, so GlobalNode holds exactly the text
                            // shown here.
                            GlobalNode.MACDW1000A = _dw1000AMAC;
                            GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000AMAC: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000AMAC: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000AMAC: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000AMAC: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
            // Runs even after a MAC error or timeout, so a temperature can still appear when the
            // MAC could not be read.
            var temperatureResult = await RTLSFunctions.GetTemperatureTask(tTemperatureSensor.TEMPERATURE_DW1000_A, _globalRelay.Relay);
            if (temperatureResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!temperatureResult.Timeout)
                {
                    if (temperatureResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (temperatureResult.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(temperatureResult.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (temperatureResult.Result.Relay == null)))
                        {
                            // The raw value is in tenths: a raw 253 becomes 25.3. The setter keeps
                            // it only if it differs from the last value by at least 0.1.
                            DW1000ATemperature = temperatureResult.Result.Temperature / 10.0;
                            // Shares the glow with the MAC read, so the last handled answer
                            // decides it. A MAC error followed by a good temperature ends as
                            // Success, though the status list keeps both messages.
                            GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000ATemperature: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000ATemperature: Error ({temperatureResult.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000ATemperature: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetDW1000AInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000ATemperature: Error ({temperatureResult.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Writes the MAC of chip A; the temperature is read only. The readback reads both.
        /// </summary>
        public async void SetDW1000AInformation()
        {
            GetSetDW1000AInformationIsBusy = true;
            // The text must match the eight-pair pattern for the Set button to be enabled; the
            // eight captured pairs are sent in the order typed.
            var result = await RTLSFunctions.SetDW1000AMACTask(MACAsBytes(_dw1000AMAC, _regexMAC8Pattern), _globalRelay.Relay);
            SetDW1000AInformationGlowState = await GlowStateOfSetTask("SetDW1000AMAC", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            // The readback also reads the temperature again and refreshes GlobalNode.MACDW1000A.
            await GetDW1000AInformationTask();
            GetSetDW1000AInformationIsBusy = false;
        }


        /// <summary>
        /// Same bracket as chip A, with chip B's busy flag.
        /// </summary>
        public async void GetDW1000BInformation()
        {
            GetSetDW1000BInformationIsBusy = true;
            await GetDW1000BInformationTask();
            GetSetDW1000BInformationIsBusy = false;
        }

        private async Task GetDW1000BInformationTask()
        {
            // Same two-request sequence as chip A, against the chip B MAC call and the
            // TEMPERATURE_DW1000_B sensor.
            var result = await RTLSFunctions.GetDW1000BMACTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            DW1000BMAC = result.Result.MAC.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');
                            // GlobalNode.MACDW1000B follows the shown text, as for chip A.
                            GlobalNode.MACDW1000B = _dw1000BMAC;
                            GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BMAC: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BMAC: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BMAC: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BMAC: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
            var temperatureResult = await RTLSFunctions.GetTemperatureTask(tTemperatureSensor.TEMPERATURE_DW1000_B, _globalRelay.Relay);
            if (temperatureResult.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!temperatureResult.Timeout)
                {
                    if (temperatureResult.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (temperatureResult.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(temperatureResult.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (temperatureResult.Result.Relay == null)))
                        {
                            // Same tenths scaling as chip A.
                            DW1000BTemperature = temperatureResult.Result.Temperature / 10.0;
                            GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BTemperature: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BTemperature: Error ({temperatureResult.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BTemperature: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetDW1000BInformationGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetDW1000BTemperature: Error ({temperatureResult.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Writes the MAC of chip B, as for chip A.
        /// </summary>
        public async void SetDW1000BInformation()
        {
            GetSetDW1000BInformationIsBusy = true;
            // Sent as eight bytes parsed from the text, then read back together with the
            // temperature.
            var result = await RTLSFunctions.SetDW1000BMACTask(MACAsBytes(_dw1000BMAC, _regexMAC8Pattern), _globalRelay.Relay);
            SetDW1000BInformationGlowState = await GlowStateOfSetTask("SetDW1000BMAC", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            await GetDW1000BInformationTask();
            GetSetDW1000BInformationIsBusy = false;
        }


        /// <summary>
        /// Same bracket, using the AT86 busy flag.
        /// </summary>
        public async void GetAT86MAC()
        {
            GetSetAT86MACIsBusy = true;
            await GetAT86MACTask();
            GetSetAT86MACIsBusy = false;
        }

        private async Task GetAT86MACTask()
        {
            var result = await RTLSFunctions.GetAT86MACTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Same hyphen format; an eight-byte answer passes the eight-pair
                            // check.
                            AT86MAC = result.Result.MAC.Aggregate(string.Empty, (total, current) => $"{total}{current:X2}-").TrimEnd('-');
                            // GlobalNode.MACAT86 gets the same text as the field.
                            GlobalNode.MACAT86 = _at86MAC;
                            GetAT86MACGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetAT86MAC: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetAT86MACGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetAT86MAC: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetAT86MACGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetAT86MAC: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetAT86MACGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetAT86MAC: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Write, then read back the AT86 MAC.
        /// </summary>
        public async void SetAT86MAC()
        {
            GetSetAT86MACIsBusy = true;
            // The eight captured pairs of the typed text are sent in the order typed.
            var result = await RTLSFunctions.SetAT86MACTask(MACAsBytes(_at86MAC, _regexMAC8Pattern), _globalRelay.Relay);
            SetAT86MACGlowState = await GlowStateOfSetTask("SetAT86MAC", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            await GetAT86MACTask();
            GetSetAT86MACIsBusy = false;
        }


        /// <summary>
        /// GetInfo runs alone under its own busy flag; there is no write counterpart.
        /// </summary>
        public async void GetInfo()
        {
            GetInfoIsBusy = true;
            await GetInfoTask();
            GetInfoIsBusy = false;
        }

        private async Task GetInfoTask()
        {
            var result = await RTLSFunctions.GetInfoTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Built from the answer's FirmwareVersionHighLowSub and
                            // FirmwareVersionBuild fields. A new VersionClass is made on every
                            // matching answer.
                            FirmwareVersion = new VersionClass(result.Result.FirmwareVersionHighLowSub, result.Result.FirmwareVersionBuild);
                            GetInfoGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetInfo: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetInfoGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetInfo: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetInfoGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetInfo: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetInfoGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetInfo: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Same bracket, using the serial number busy flag.
        /// </summary>
        public async void GetSerialNumber()
        {
            GetSetSerialNumberIsBusy = true;
            await GetSerialNumberTask();
            GetSetSerialNumberIsBusy = false;
        }

        private async Task GetSerialNumberTask()
        {
            var result = await RTLSFunctions.GetSerialNumberTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
							SerialNumber = result.Result.SerialNumber;
                            // GlobalNode receives the node's value, not the typed one, because the
                            // copy happens only on a matching read.
                            GlobalNode.SerialNumber = _serialNumber;
                            GetSerialNumberGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSerialNumber: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetSerialNumberGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSerialNumber: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetSerialNumberGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSerialNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetSerialNumberGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetSerialNumber: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Write, then read back, so the text box shows the serial number the node stores.
        /// </summary>
        public async void SetSerialNumber()
        {
            GetSetSerialNumberIsBusy = true;
            // Sent as typed, with no format check; the node's result flag is the only validation.
            var result = await RTLSFunctions.SetSerialNumberTask(_serialNumber, _globalRelay.Relay);
            SetSerialNumberGlowState = await GlowStateOfSetTask("SetSerialNumber", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            await GetSerialNumberTask();
            GetSetSerialNumberIsBusy = false;
        }


        /// <summary>
        /// Same bracket, using the type number busy flag.
        /// </summary>
        public async void GetTypeNumber()
        {
            GetSetTypeNumberIsBusy = true;
            await GetTypeNumberTask();
            GetSetTypeNumberIsBusy = false;
        }

        private async Task GetTypeNumberTask()
        {
            var result = await RTLSFunctions.GetTypeNumberTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
							TypeNumber = result.Result.TypeNumber;
                            // As with the serial number, GlobalNode holds the last value read from
                            // the node.
                            GlobalNode.TypeNumber = _typeNumber;
                            GetTypeNumberGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTypeNumber: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetTypeNumberGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTypeNumber: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetTypeNumberGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTypeNumber: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetTypeNumberGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetTypeNumber: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Write, then read back, as for the serial number.
        /// </summary>
        public async void SetTypeNumber()
        {
            GetSetTypeNumberIsBusy = true;
            // Sent as typed, with no format check, just like the serial number.
            var result = await RTLSFunctions.SetTypeNumberTask(_typeNumber, _globalRelay.Relay);
            SetTypeNumberGlowState = await GlowStateOfSetTask("SetTypeNumber", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            await GetTypeNumberTask();
            GetSetTypeNumberIsBusy = false;
        }


        /// <summary>
        /// Same bracket, using the hardware ID busy flag.
        /// </summary>
        public async void GetHardwareID()
        {
            GetSetHardwareIDIsBusy = true;
            await GetHardwareIDTask();
            GetSetHardwareIDIsBusy = false;
        }

        private async Task GetHardwareIDTask()
        {
            var result = await RTLSFunctions.GetHardwareIDTask(_globalRelay.Relay);
            if (result.KSRErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!result.Timeout)
                {
                    if (result.Result.KSRResultFlag == tKSRResultFlag.NoError)
                    {
                        if (((_globalRelay.IsRelay == true) && (result.Result.Relay != null) && (_globalRelay.DestinationMAC.Value.SequenceEqual(result.Result.Relay.stSourceAddress.rgubMAC64))) ||
                            ((_globalRelay.IsRelay == false) && (result.Result.Relay == null)))
                        {
                            // Stored through the nullable setter; GlobalNode then gets the
                            // resulting uint field.
                            HardwareID = result.Result.HardwareID;
                            GlobalNode.HardwareID = _hardwareID;
                            GetHardwareIDGlowState = Effects.GlowBehavior.GlowState.Success;
                            await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetHardwareID: Successful", StatusClass.EnumType.Info));
                        }
                    }
                    else
                    {
                        GetHardwareIDGlowState = Effects.GlowBehavior.GlowState.Error;
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetHardwareID: Error ({result.Result.KSRResultFlag})", StatusClass.EnumType.Error));
                    }
                }
                else
                {
                    GetHardwareIDGlowState = Effects.GlowBehavior.GlowState.Error;
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetHardwareID: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                GetHardwareIDGlowState = Effects.GlowBehavior.GlowState.Error;
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"GetHardwareID: Error ({result.KSRErrorCode})", StatusClass.EnumType.Error));
            }
        }


        /// <summary>
        /// Write, then read back the hardware ID.
        /// </summary>
        public async void SetHardwareID()
        {
            GetSetHardwareIDIsBusy = true;
            // _hardwareID is a plain uint, so a value cleared to null in the view is written as 0.
            var result = await RTLSFunctions.SetHardwareIDTask(_hardwareID, _globalRelay.Relay);
            SetHardwareIDGlowState = await GlowStateOfSetTask("SetHardwareID", result.KSRErrorCode, result.Timeout, result.Result.KSRResultFlag);
            await GetHardwareIDTask();
            GetSetHardwareIDIsBusy = false;
        }


        /// <summary>
        /// The bytes of a MAC text that matches the pattern, one per hex pair in the order typed.
        /// Each group holds exactly two hex digits, so the parse always fits in a byte.
        /// </summary>
        private static byte[] MACAsBytes(string mac, string pattern)
        {
            // Group 0 is the whole match, so Skip(1) leaves one group per pair. On a text that
            // does not match, those groups are empty and byte.Parse throws a FormatException. The
            // Set buttons reach this only through guards that require the matching HasError flag
            // to be false.
            return Regex.Match(mac, pattern).Groups.Cast<Group>().Skip(1).Select(group => byte.Parse(group.Value, System.Globalization.NumberStyles.HexNumber)).ToArray();
        }

        /// <summary>
        /// The answer to a write, checked in the order of the other Set tasks: error code, then
        /// timeout, then result flag. Publishes the status and returns the glow state for the Set
        /// button.
        /// </summary>
        private async Task<Effects.GlowBehavior.GlowState> GlowStateOfSetTask(string name, tKSRErrorCode ksrErrorCode, bool timeout, tKSRResultFlag ksrResultFlag)
        {
            if (ksrErrorCode == tKSRErrorCode.KSREC_NoError)
            {
                if (!timeout)
                {
                    if (ksrResultFlag == tKSRResultFlag.NoError)
                    {
                        await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"{name}: Successful", StatusClass.EnumType.Info));
                        return Effects.GlowBehavior.GlowState.Success;
                    }
                    // A result flag error publishes its enum name and then falls through to the
                    // shared Error return below.
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"{name}: Error ({ksrResultFlag})", StatusClass.EnumType.Error));
                }
                else
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"{name}: Timeout", StatusClass.EnumType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StatusClass($"{name}: Error ({ksrErrorCode})", StatusClass.EnumType.Error));
            }
            // Every failure path ends here; only the full-success path returns early.
            return Effects.GlowBehavior.GlowState.Error;
        }

        #endregion

        #region Task methods

        /// <summary>
        /// Sets all eleven busy flags before the first request, so no button can start a request
        /// while the refresh runs.
        /// </summary>
        private async Task RefreshTask()
        {
            GetSetNetworkInformationIsBusy = true;
            GetSetSNTPServerIsBusy = true;
            GetSetTimeIsBusy = true;
            GetSetEthernetMACIsBusy = true;
            GetSetDW1000AInformationIsBusy = true;
            GetSetDW1000BInformationIsBusy = true;
            GetSetAT86MACIsBusy = true;
            GetInfoIsBusy = true;
            GetSetSerialNumberIsBusy = true;
            GetSetTypeNumberIsBusy = true;
            GetSetHardwareIDIsBusy = true;

            // The reads are awaited one after another in this order. A failing read only sets its
            // Error glow and publishes a status, so the remaining reads still run.
            await GetNetworkInformationTask();
            await GetSNTPServerTask();
            await GetTimeTask();
            // The Ethernet MAC read sends the network information request a second time within the
            // same refresh.
            await GetEthernetMACTask();
            // Each DW1000 task makes two requests, so a full refresh sends 13 requests in all.
            await GetDW1000AInformationTask();
            await GetDW1000BInformationTask();
            await GetAT86MACTask();
            await GetInfoTask();
            await GetSerialNumberTask();
            await GetTypeNumberTask();
            await GetHardwareIDTask();

            // The flags are cleared only after the last read, and each setter re-announces its own
            // guards.
            GetSetNetworkInformationIsBusy = false;
            GetSetSNTPServerIsBusy = false;
            GetSetTimeIsBusy = false;
            GetSetEthernetMACIsBusy = false;
            GetSetDW1000AInformationIsBusy = false;
            GetSetDW1000BInformationIsBusy = false;
            GetSetAT86MACIsBusy = false;
            GetInfoIsBusy = false;
            GetSetSerialNumberIsBusy = false;
            GetSetTypeNumberIsBusy = false;
            GetSetHardwareIDIsBusy = false;
        }

        #endregion

        #region IHandle

        public Task HandleAsync(MessageClass message, System.Threading.CancellationToken cancellationToken)
        {
            // Message types other than Connected and Disconnected keep the current value. Because
            // of the null-conditional, a null message also falls to the discard arm.
            IsConnected = message?.MessageType switch
            {
                MessageClass.EnumMessageType.Connected => true,
                MessageClass.EnumMessageType.Disconnected => false,
                _ => IsConnected
            };
            // All work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        #endregion

        #region IActivateViewModel

        public async Task OnActivateTask()
        {
            // GlobalRelay changes are followed only while the tab is active; OnDeactivateTask
            // removes this handler.
            _globalRelay.PropertyChanged += GlobalRelay_PropertyChanged;
            // Activating while disconnected sends nothing; the fields keep whatever was read last.
            if (_isConnected)
            {
                await RefreshTask();
            }
        }

        #endregion

        #region IDeactivateViewModel

        public Task OnDeactivateTask()
        {
            // After this, a relay switch made while another tab is shown triggers no reads here.
            // Activating the tab again refreshes everything if connected.
            _globalRelay.PropertyChanged -= GlobalRelay_PropertyChanged;
            return Task.CompletedTask;
        }
        
        #endregion

        /// <summary>
        /// An async void event handler, so the refresh is not awaited by the code raising the
        /// event.
        /// </summary>
        private async void GlobalRelay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only IsRelay triggers a refresh, and only while connected; changes to other
            // GlobalRelay properties do nothing here. After a switch, every value is read again
            // from the node now addressed.
            if ((propertyChangedEventArgs.PropertyName == nameof(GlobalRelay.IsRelay)) && _isConnected)
            {
                await RefreshTask();
            }
        }
    }
}

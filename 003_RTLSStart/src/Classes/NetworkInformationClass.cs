/*
 * Holds editable network settings for binding, with address fields entered as text. Setting the IP
 * address, subnet mask or gateway text parses it into the matching IPAddress and updates an error
 * flag. Setting the hostname checks its length. Each error flag raises PropertyChanged for itself
 * and for AnyError only when it flips, so AnyError stays current without notifications of its own.
 */
using System.Net;
using Caliburn.Micro;

namespace RTLSStart.Classes
    {
    public class NetworkInformationClass : PropertyChangedBase
        {
        private string _ipAddressAsString;
        private IPAddress _ipAddress;
        private bool _ipAddressAsStringHasError;
        private string _subnetMaskAsString;
        private IPAddress _subnetMask;
        private bool _subnetMaskAsStringHasError;
        private string _gatewayAsString;
        private IPAddress _gateway;
        private bool _gatewayAsStringHasError;
        private byte[] _macAddress;
        private string _macAddressAsString;
        private string _hostnameAsString;
        private bool _hostnameAsStringHasError;
        private bool _dhcp;
        private uint _keepAliveTime;


        public string IPAddressAsString
            {
            get => _ipAddressAsString;
            set
                {
                _ipAddressAsString = value;
                // TryParse sets _ipAddress to null on failure, so IPAddress is null while the text
                // is invalid; null or empty text counts as an error. Subnet mask and gateway below
                // follow the same pattern.
                IPAddressAsStringHasError = !IPAddress.TryParse(_ipAddressAsString, out _ipAddress);

                NotifyOfPropertyChange(nameof(IPAddressAsString));
                }
            }

        public IPAddress IPAddress => _ipAddress;

        /// <summary>
        /// The public setter lets the flag be set without parsing; it notifies only on an actual
        /// change.
        /// </summary>
        public bool IPAddressAsStringHasError
            {
            get => _ipAddressAsStringHasError;
            set
                {
                if (_ipAddressAsStringHasError == value)
                    return;
                                            
                _ipAddressAsStringHasError = value;
                                  
                NotifyOfPropertyChange(nameof(IPAddressAsStringHasError));
                NotifyOfPropertyChange(nameof(AnyError));
                }
            }

        public string SubnetMaskAsString
            {
            get => _subnetMaskAsString;
            set
                {
                _subnetMaskAsString = value;
                SubnetMaskAsStringHasError = !IPAddress.TryParse(_subnetMaskAsString, out _subnetMask);
               
                NotifyOfPropertyChange(nameof(SubnetMaskAsString));
                }
            }

        public IPAddress SubnetMask => _subnetMask;

        public bool SubnetMaskAsStringHasError
            {
            get => _subnetMaskAsStringHasError;
            set
                {
                if (_subnetMaskAsStringHasError == value)
                    return;

                _subnetMaskAsStringHasError = value;

                NotifyOfPropertyChange(nameof(SubnetMaskAsStringHasError));
                NotifyOfPropertyChange(nameof(AnyError));
                }
            }

        public string GatewayAsString
            {
            get => _gatewayAsString;
            set
                {
                _gatewayAsString = value;
                GatewayAsStringHasError = !IPAddress.TryParse(_gatewayAsString, out _gateway);

                NotifyOfPropertyChange(nameof(GatewayAsString));
                }
            }

        public IPAddress Gateway => _gateway;

        public bool GatewayAsStringHasError
            {
            get => _gatewayAsStringHasError;
            set
                {
                if (_gatewayAsStringHasError == value)
                    return;

                _gatewayAsStringHasError = value;

                NotifyOfPropertyChange(nameof(GatewayAsStringHasError));
                NotifyOfPropertyChange(nameof(AnyError));
                }
            }

        /// <summary>
        /// MACAddress and MACAddressAsString are stored separately. Neither setter updates the
        /// other, and both notify on every assignment, even when the value is unchanged.
        /// </summary>
        public byte[] MACAddress
            {
            get => _macAddress;
            set
                {
                _macAddress = value;
                NotifyOfPropertyChange(nameof(MACAddress));
                }
            }

        public string MACAddressAsString
            {
            get => _macAddressAsString;
            set
                {
                _macAddressAsString = value;
                NotifyOfPropertyChange(nameof(MACAddressAsString));
                }
            }

        public string HostnameAsString
            {
            get => _hostnameAsString;
            set
                {
                _hostnameAsString = value;
                // Text is an error only above 32 characters, so 32 is accepted. Null text gives
                // false, because a lifted comparison with null is false.
                HostnameAsStringHasError = _hostnameAsString?.Length > 32;

                NotifyOfPropertyChange(nameof(HostnameAsString));
                }
            }

        public bool HostnameAsStringHasError
            {
            get => _hostnameAsStringHasError;
            set
                {
                if (_hostnameAsStringHasError == value)
                    return;

                _hostnameAsStringHasError = value;

                NotifyOfPropertyChange(nameof(HostnameAsStringHasError));
                NotifyOfPropertyChange(nameof(AnyError));
                }
            }

        /// <summary>
        /// Toggling DHCP notifies AnyError because DHCP decides whether the address errors count.
        /// </summary>
        public bool DHCP
            {
            get => _dhcp;
            set
                {
                if (_dhcp == value)
                    return;
                                            
                _dhcp = value;
                                  
                NotifyOfPropertyChange(nameof(DHCP));
                NotifyOfPropertyChange(nameof(AnyError));
                }
            }

        /// <summary>
        /// Exposed as nullable for binding, but null is stored as 0, so the getter never returns
        /// null. Assigning null while the value is already 0 raises no notification.
        /// </summary>
        public uint? KeepAliveTime
            {
            get => _keepAliveTime;
            set
                {
                var newValue = value ?? default;
                if (_keepAliveTime == newValue)
                    return;

                _keepAliveTime = newValue;

                NotifyOfPropertyChange(nameof(KeepAliveTime));
                }
            }

        /// <summary>
        /// Evaluates as (!DHCP &amp;&amp; (IP or mask or gateway error)) || hostname error. With
        /// DHCP on, invalid address text is ignored, while an over-long hostname counts either way.
        /// For example, DHCP on with bad IP text and a 10-character hostname gives false.
        /// </summary>
        public bool AnyError => !_dhcp && (_ipAddressAsStringHasError || _subnetMaskAsStringHasError || _gatewayAsStringHasError) || _hostnameAsStringHasError;
        }
    }

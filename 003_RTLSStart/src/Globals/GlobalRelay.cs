/*
 * Holds one shared relay configuration as a tRelay record whose two addresses follow the bound
 * properties. Choosing SourceMAC writes its value into the record's relay address. Typing
 * DestinationMACAsString parses eight hex byte pairs into DestinationMAC and the record's
 * destination address, and sets DestinationMACHasError when the text does not match. Relay exposes
 * the record only while IsRelay is true. A Disconnected message from the event aggregator clears
 * the flag, both lists and both selections.
 */
using Caliburn.Micro;
using RTLSStart.Classes;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace RTLSStart.Globals
{
    /// <summary>
    /// MEF's shared creation policy gives every importer the same instance, so every view that
    /// imports this class reads and writes the same relay state.
    /// </summary>
    [Export(typeof(GlobalRelay))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GlobalRelay : PropertyChangedBase,
        IHandle<MessageClass>
    {
        /// <summary>
        /// The pattern is anchored at both ends and needs eight groups of exactly two hex digits.
        /// Each group may be followed by one space, colon, dot or hyphen, and each separator is
        /// checked on its own, so "0123456789ABCDEF" and "01:23-4567 89.AB:CD:EF" both match. Seven
        /// or nine pairs, or a trailing separator, fail.
        /// </summary>
        private const string _regexMAC8Pattern = "^([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})[ :.-]?([0-9a-fA-F]{2})$";

        /// <summary>
        /// A read only field that shall hold the information of the relay configuration
        /// </summary>
        private readonly global::RTLSLib.tRelay _relay = new global::RTLSLib.tRelay();

        /// <summary>
        /// Returns null while IsRelay is false, even though _relay still holds the addresses set by
        /// earlier selections.
        /// </summary>
        public global::RTLSLib.tRelay Relay => _isRelay ? _relay : null;

        private bool _isRelay;

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsRelay
        {
            get => _isRelay;

            set
            {
                if (_isRelay != value)
                {
                    _isRelay = value;

                    NotifyOfPropertyChange(nameof(IsRelay));
                }
            }
        }

        private BindableCollection<RelayClass> _sourceMACs;

        /// <summary>
        /// The setter notifies on every assignment, even when the same collection is assigned
        /// again.
        /// </summary>
        public BindableCollection<RelayClass> SourceMACs
        {
            get => _sourceMACs;

            set
            {
                _sourceMACs = value;

                NotifyOfPropertyChange(nameof(SourceMACs));
            }
        }

        private RelayClass _sourceMAC;

        /// <summary>
        /// The setter also rewrites _relay.stRelayAddress: from the chosen entry's Value, or from a
        /// new default tMAC64 when the selection is cleared. This keeps the record from holding the
        /// address of a selection that no longer exists.
        /// </summary>
        public RelayClass SourceMAC
        {
            get => _sourceMAC;

            set
            {
                _sourceMAC = value;

                if (_sourceMAC != null)
                {
                    _relay.stRelayAddress = new global::RTLSLib.tMAC64(_sourceMAC.Value);
                }
                else
                {
                    _relay.stRelayAddress = new global::RTLSLib.tMAC64();
                }

                NotifyOfPropertyChange(nameof(SourceMAC));
            }
        }

        private BindableCollection<RelayClass> _destinationMACs;

        /// <summary>
        /// The setter replaces the list and notifies on every assignment.
        /// </summary>
        public BindableCollection<RelayClass> DestinationMACs
        {
            get => _destinationMACs;

            set
            {
                _destinationMACs = value;

                NotifyOfPropertyChange(nameof(DestinationMACs));
            }
        }

        private string _destinationMACAsString;

        /// <summary>
        /// The setter works only when the text changes. For example, "01-23-45-67-89-ab-cd-ef"
        /// becomes the bytes 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF in that order. Text
        /// that does not match clears the parsed address and raises the error flag. Null text
        /// clears the address and leaves DestinationMACHasError as it was.
        /// </summary>
        public string DestinationMACAsString
        {
            get => _destinationMACAsString;

            set
            {
                if (_destinationMACAsString != value)
                {
                    _destinationMACAsString = value;

                    if (_destinationMACAsString != null)
                    {
                        // The assignment inside the condition stores the negated match result in
                        // DestinationMACHasError, and the branch runs only when that stored flag
                        // is false.
                        if (!(DestinationMACHasError = !Regex.IsMatch(_destinationMACAsString, _regexMAC8Pattern)))
                        {
                            Match match = Regex.Match(_destinationMACAsString, _regexMAC8Pattern);

                            if (match.Success)
                            {
                                // Each group holds exactly two hex digits, so byte.Parse with
                                // HexNumber always gets a value from 0x00 to 0xFF and cannot
                                // overflow. The RelayClass is built with null as its first
                                // argument.
                                _destinationMAC = new RelayClass(null, new[]{
                                    byte.Parse(match.Groups[1].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[2].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[3].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[4].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[5].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[6].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[7].Value, NumberStyles.HexNumber),
                                    byte.Parse(match.Groups[8].Value, NumberStyles.HexNumber),
                                });

                                // The record's destination is built from the same parsed value, so
                                // the record and DestinationMAC describe the same address.
                                _relay.stDestinationAddress = new global::RTLSLib.tMAC64(_destinationMAC.Value);
                            }
                            else
                            {
                                _destinationMAC = null;

                                _relay.stDestinationAddress = new global::RTLSLib.tMAC64();
                            }
                        }
                        else
                        {
                            _destinationMAC = null;

                            _relay.stDestinationAddress = new global::RTLSLib.tMAC64();
                        }
                    }
                    else
                    {
                        // Null text resets both the parsed address and the record's destination to
                        // defaults.
                        _destinationMAC = null;

                        _relay.stDestinationAddress = new global::RTLSLib.tMAC64();
                    }

                    // The field _destinationMAC is written directly above, so this setter raises
                    // no change notification for DestinationMAC.
                    NotifyOfPropertyChange(nameof(DestinationMACAsString));
                }
            }
        }

        private bool _destinationMACHasError;

        /// <summary>
        /// Written by the DestinationMACAsString setter as the negated pattern match, and notifies
        /// only on a real change.
        /// </summary>
        public bool DestinationMACHasError
        {
            get => _destinationMACHasError;

            set
            {
                if (_destinationMACHasError != value)
                {
                    _destinationMACHasError = value;

                    NotifyOfPropertyChange(nameof(DestinationMACHasError));
                }
            }
        }

        private RelayClass _destinationMAC;

        /// <summary>
        /// The setter only stores the value and notifies. It does not touch
        /// _relay.stDestinationAddress, which follows DestinationMACAsString only.
        /// </summary>
        public RelayClass DestinationMAC
        {
            get => _destinationMAC;

            set
            {
                _destinationMAC = value;

                NotifyOfPropertyChange(nameof(DestinationMAC));
            }
        }

        /// <summary>
        /// MEF supplies the aggregator. SubscribeOnUIThread makes HandleAsync run on the UI thread,
        /// where the property notifications it raises reach the bindings.
        /// </summary>
        [ImportingConstructor]
        public GlobalRelay(IEventAggregator eventAggregator)
        {
            eventAggregator.SubscribeOnUIThread(this);
        }

        /// <summary>
        /// Only Disconnected is acted on. A null message falls through the null-conditional check,
        /// and other message types are ignored. Clearing SourceMAC resets the relay address.
        /// Clearing DestinationMACAsString resets the destination only if the text was not already
        /// null, because its setter acts only on change. The work is synchronous, so a completed
        /// task is returned.
        /// </summary>
        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
        {
            if (message?.MessageType == MessageClass.EnumMessageType.Disconnected)
            {
                IsRelay = false;

                SourceMACs = null;
                SourceMAC = null;

                DestinationMACs = null;
                DestinationMACAsString = null;
            }

            return Task.CompletedTask;
        }
    }
}

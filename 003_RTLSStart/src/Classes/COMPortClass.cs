/*
 * Pairs a COM port number with the label shown for it. The constructor derives Key from the
 * number, so 3 gives "COM 3".
 */
using Caliburn.Micro;

namespace RTLSStart.Classes
{
    public class COMPortClass : PropertyChangedBase
    {
        private string _key;
        private byte _value;

        public string Key
        {
            get => _key;
            set
            {
                // Notification fires only on an actual change, so assigning the same text again
                // stays silent.
                if (_key != value)
                {
                    _key = value;
                    NotifyOfPropertyChange(nameof(Key));
                }
            }
        }

        public byte Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyOfPropertyChange(nameof(Value));
                }
            }
        }

        public COMPortClass(byte value)
        {
            Key = $"COM {value}";
            Value = value;
        }
    }
}

/*
 * Observable display state for one tag: its ID, a colour palette, the chosen brush, battery
 * voltage, firmware version and a bound list of localizations. Assigning Color pushes the brush
 * into each localization and into each of that localization's ranging repetitions.
 */
using Caliburn.Micro;
using System.Windows.Media;

namespace RTLSStart.Classes
{
    public class TagVisualDataClass : PropertyChangedBase
    {
        public string TagID { get; }
        private SolidColorBrush _color;
        public SolidColorBrush Color
        {
            get => _color;
            set
            {
                // Set returns true only when the value changes, so children are repainted only
                // then. In the constructor, Localizations is already created but empty, so the
                // first assignment only stores the brush.
                if (Set(ref _color, value))
                {
                    Localizations.Apply(c =>
                    {
                        c.Color = _color;
                        c.RangingRepetitions.Apply(d => d.Color = _color);
                    });
                }
            }
        }
        public SolidColorBrush[] Colors { get; }
        public BindableCollection<RangingLocalizationClass> Localizations { get; } = new BindableCollection<RangingLocalizationClass>();

        private ushort _batteryVoltage;
        public ushort BatteryVoltage
        {
            get => _batteryVoltage;
            set => Set(ref _batteryVoltage, value);
        }

        private VersionClass _firmwareVersion;
        public VersionClass FirmwareVersion
        {
            get => _firmwareVersion;
            set => Set(ref _firmwareVersion, value);
        }

        public TagVisualDataClass(string tagID, SolidColorBrush[] colors, SolidColorBrush color)
        {
            TagID = tagID;
            Colors = colors;
            Color = color;
        }
    }
}

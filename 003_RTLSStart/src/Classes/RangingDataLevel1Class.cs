/*
 * Top level of the ranging tree for one tag. ByteArrayToStringConverter turns the tag ID into text
 * once, with dash separators. Battery voltage and firmware version can be updated later and are
 * announced only on change. Localizations holds the second-level nodes.
 */
using Caliburn.Micro;
using RTLSStart.Converters;
using System.Collections.Generic;

namespace RTLSStart.Classes
{
    public class RangingDataLevel1Class : PropertyChangedBase
    {
        private ushort _batteryVoltage;
        private VersionClass _firmwareVersion;

        public string TagID { get; }

        public ushort BatteryVoltage
        {
            get => _batteryVoltage;
            set => Set(ref _batteryVoltage, value);
        }

        public VersionClass FirmwareVersion
        {
            get => _firmwareVersion;
            set => Set(ref _firmwareVersion, value);
        }

        public BindableCollection<RangingDataLevel2Class> Localizations { get; } =
            new BindableCollection<RangingDataLevel2Class>();

        public RangingDataLevel1Class(IEnumerable<byte> tagID)
        {
            TagID = ByteArrayToStringConverter.ToHexString(tagID, "-");
        }
    }
}

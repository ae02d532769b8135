using System.Collections.Generic;
using RTLSLib;

namespace RTLSStart.Classes
{
    /// <summary>
    /// One transponder's configuration as read from it or from a .rtlscfg file, to be written to
    /// a file or to transponders. A value that was not read stays null or empty.
    /// </summary>
    public class TransponderInfoClass
    {
        public TransponderInfoClass()
        {
        }

        public TransponderInfoClass(tMAC64 mac64)
        {
            MAC64 = mac64;
        }

        public tMAC64 MAC64 { get; }

        public byte FirmwareVersionHigh { get; set; }
        public byte FirmwareVersionLow { get; set; }
        public ushort FirmwareVersionSub { get; set; }
        public uint FirmwareVersionBuild { get; set; }

        public byte RangingRole { get; set; }
        public string SerialNumber { get; set; }
        public string TypeNumber { get; set; }

        public uint HardwareID { get; set; }
        public ushort Voltage { get; set; }
        public uint LocalisationCounter { get; set; }
        public uint RangingCounter { get; set; }

        public ushort? VoltageLevelValueEmpty { get; set; }
        public ushort? VoltageLevelValueWarning { get; set; }
        public ushort? VoltageLevelValueFull { get; set; }

        /// <summary>
        /// Per channel mode: channel mode, calibration Tx power of transceiver A and B, channel
        /// number, pulse repetition frequency, Tx preamble length, preamble acquisition chunk size,
        /// Tx and Rx preamble code, SFD, data rate, PHR mode, SFD timeout.
        /// </summary>
        public List<(byte, uint?, uint?, byte, byte, byte, byte, byte, byte, byte, byte, byte, ushort)> DW1000Configurations { get; } = new List<(byte, uint?, uint?, byte, byte, byte, byte, byte, byte, byte, byte, byte, ushort)>();

        /// <summary>
        /// Channel mode, discovery timeout, range init to poll delay, final to poll delay, range and
        /// blink repetitions, poll Tx to Rx delay, blink Tx to Rx delay, response Rx to Tx delay,
        /// antenna delay, activity code, activity parameter, anchor count.
        /// </summary>
        public (byte, ushort, uint, uint, byte, byte, uint, uint, uint, ushort, byte, ushort, byte)? RangeConfiguration { get; set; }

        /// <summary>
        /// Index, red, green, blue.
        /// </summary>
        public List<(byte, byte, byte, byte)> Colors { get; } = new List<(byte, byte, byte, byte)>();

        /// <summary>
        /// Index, rise, on-hold, fall and off duration, luminosity, iterations.
        /// </summary>
        public List<(byte, byte, byte, byte, byte, byte, byte)> Patterns { get; } = new List<(byte, byte, byte, byte, byte, byte, byte)>();

        /// <summary>
        /// Zone number, ranging trigger, sensitivity, acceleration minimum movement events,
        /// acceleration minimum no-movement duration, timer value, heartbeat enabled.
        /// </summary>
        public (byte, byte, byte, byte, ushort, uint, bool)? TransponderConfiguration { get; set; }
    }
}

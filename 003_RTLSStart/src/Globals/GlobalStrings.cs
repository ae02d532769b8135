/*
 * Central table of string names and file paths. The first group are compile-time constants. The
 * rest are static fields grouped under headings for message types, configuration areas and scan
 * results. Most entries hold their own name as their text. The paths are built once, when the
 * class is first initialized, under the user's personal folder.
 */
using System;
using System.IO;

namespace RTLSStart.Globals
{
    static class GlobalStrings
    {
        /// <summary>
        /// Const values are copied into every place that uses them at compile time, so changing one
        /// takes effect only after those callers are rebuilt.
        /// </summary>
        public const string Width = "Width";
        public const string Height = "Height";
        public const string Left = "Left";
        public const string Top = "Top";
        public const string WindowState = "WindowState";
        public const string CommandTimeout = "CommandTimeout";
        public const string ShowStatusInfo = "ShowStatusInfo";
        public const string ShowStatusError = "ShowStatusError";
        public const string ShowStatusWarning = "ShowStatusWarning";
        public const string ShowStatusDebug = "ShowStatusDebug";
        public const string StatusHeight = "StatusHeight";
        public const string HighlightNode = "HighlightNode";
        public const string HighlightTransponder = "HighlightTransponder";

        /*
         * Mit zu RTLSStart gehörende Manipulationen
         */
        public static string ApplicationSettings = "ApplicationSettings";
        /// <summary>
        /// Unlike the consts above, these static fields are not readonly. Any code can reassign one
        /// at run time, and every later reader then sees the new name.
        /// </summary>
        public static string IPAddresses = "IPAddresses";
        public static string IPAddress = "IPAddress";
        public static string ETHMACAddress = "ETHMACAddress";
        public static string Hostname = "Hostname";
        public static string COMPort = "COMPort";
        public static string FirmwareUpdateFiles = "FirmwareUpdateFiles";
        public static string FirmwareUpdateFile = "FirmwareUpdateFile";
        public static string TransponderFirmwareUpdateConfigurationFilesBefore = "TransponderFirmwareUpdateConfigurationFilesBefore";
        public static string TransponderFirmwareUpdateConfigurationFileBefore = "TransponderFirmwareUpdateConfigurationFileBefore";
        public static string TransponderFirmwareUpdateFiles = "TransponderFirmwareUpdateFiles";
        public static string TransponderFirmwareUpdateFile = "TransponderFirmwareUpdateFile";
        public static string TransponderFirmwareUpdateConfigurationFilesAfter = "TransponderFirmwareUpdateConfigurationFilesAfter";
        public static string TransponderFirmwareUpdateConfigurationFileAfter = "TransponderFirmwareUpdateConfigurationFileAfter";
        /// <summary>
        /// Several names come in plural and singular pairs, such as TransponderConfigurationFiles
        /// and TransponderConfigurationFile, or Nodes and Node below.
        /// </summary>
        public static string TransponderConfigurationFiles = "TransponderConfigurationFiles";
        public static string TransponderConfigurationFile = "TransponderConfigurationFile";
        public static string RangingData = "RangingData";
        public static string RangingVisualData = "RangingVisualData";
        public static string Room = "Room";
        public static string X = "X";
        public static string Y = "Y";
        public static string OrientationAngle = "OrientationAngle";
        public static string Grid = "Grid";
        public static string GridDistance = "GridDistance";
        public static string GridColor = "GridColor";
        public static string BackboneConnected = "BackboneConnected";
        public static string Image = "Image";
        public static string Nodes = "Nodes";
        public static string Node = "Node";
        public static string Anchors = "Anchors";
        public static string Anchor = "Anchor";
        /// <summary>
        /// RelayAddress, Destination, Relay and Source are plain names here and are not tied by
        /// this class to any relay object.
        /// </summary>
        public static string RelayAddress = "RelayAddress";
        public static string Destination = "Destination";
        public static string Relay = "Relay";
        public static string Source = "Source";
        public static string TagVisualData = "TagVisualData";

        /*
         * Radio Management
         */
        public static string BatteryVoltage = "BatteryVoltage";

        /*
         * RTLS Configuration Message Type
         */
        public static string RTLSConfiguration = "RTLSConfiguration";

        /*
         * Common
         */
        public static string Index = "Index";

        /*
         * Version Message Type
         */
        public static string FirmwareVersion = "FirmwareVersion";
        /// <summary>
        /// The names that begin with DW1000 keep that prefix exactly as written, so any text
        /// compared against them must match it letter for letter.
        /// </summary>
        public static string DW1000MAC64 = "DW1000MAC64";
        public static string DW1000AMAC = "DW1000AMAC";
        public static string DW1000BMAC = "DW1000BMAC";
        public static string RangingRole = "RangingRole";
        public static string SerialNumber = "SerialNumber";
        public static string TypeNumber = "TypeNumber";
        public static string DW1000Configurations = "DW1000Configurations";
        public static string DW1000Configuration = "DW1000Configuration";
        public static string CalibrationTxPower = "CalibrationTxPower";

        /*
         * UWB Transceiver Configurataion Message Type 
         */
        public static string UWBTransceiver = "UWBTransceiver";
        /// <summary>
        /// The UWB transceiver names are each a single PascalCase word with no separator, like
        /// every other entry in this class.
        /// </summary>
        public static string ChannelNumber = "ChannelNumber";
        public static string PulseRepetitionFrequency = "PulseRepetitionFrequency";
        public static string TxPreambleLength = "TxPreambleLength";
        public static string PreambleAcquisitionChunkSize = "PreambleAcquisitionChunkSize";
        public static string TxPreambleCode = "TxPreambleCode";
        public static string RxPreambleCode = "RxPreambleCode";
        public static string SFD = "SFD";
        public static string DataRate = "DataRate";
        public static string PHRMode = "PHRMode";
        public static string SFDTimeout = "SFDTimeout";

        /*
         * Range Configuration Message Type
         */
        public static string ResponderNumber = "ResponderNumber";
        /// <summary>
        /// Names for range configuration. ResponderNumber, just above it, sits under the same
        /// heading.
        /// </summary>
        public static string RangeConfiguration = "RangeConfiguration";
        public static string ChannelMode = "ChannelMode";
        public static string DiscoveryTimeout = "DiscoveryTimeout";
        public static string RangeInitToPollDelay = "RangeInitToPollDelay";
        public static string FinalToPollDelay = "FinalToPollDelay";
        public static string RangeRepetitions = "RangeRepetitions";
        public static string BlinkRepetitions = "BlinkRepetitions";
        public static string PollTxToRxDelay = "PollTxToRxDelay";
        public static string BlinkTxToRxDelay = "BlinkTxToRxDelay";
        public static string ResponseRxToTxDelay = "ResponseRxToTxDelay";
        public static string AntennaDelay = "AntennaDelay";

        /*
         * Activity Configuration Message
         */
        public static string ActivityCode = "ActivityCode";
        public static string ActivityParameter = "ActivityParameter";

        /*
         * Backbone Configuration Message Type
         */
        public static string AnchorCount = "AnchorCount";
        public static string BackboneRole = "BackboneRole";
        public static string BackboneConfiguration = "BackboneConfiguration";

        /*
         * Led Configuration Message
         */
        public static string Enabled = "Enabled";
        /// <summary>
        /// R, G and B are single-letter names, and they sit alongside Colors, Color and the pattern
        /// timing names under the LED heading.
        /// </summary>
        public static string TimeoutToPoll = "TimeoutToPoll";
        public static string Colors = "Colors";
        public static string Color = "Color";
        public static string R = "R";
        public static string G = "G";
        public static string B = "B";
        public static string Patterns = "Patterns";
        public static string Pattern = "Pattern";
        public static string RiseDuration = "RiseDuration";
        public static string OnHoldDuration = "OnHoldDuration";
        public static string FallDuration = "FallDuration";
        public static string OffDuration = "OffDuration";
        public static string Luminosity = "Luminosity";
        public static string Iterations = "Iterations";

        /*
         * Transponder Configuration Message Type
         */
        public static string TransponderConfiguration = "TransponderConfiguration";
        /// <summary>
        /// Names for transponder configuration, from ZoneNumber through HeartbeatEnabled.
        /// </summary>
        public static string ZoneNumber = "ZoneNumber";
        public static string RangingTrigger = "RangingTrigger";
        public static string Sensitivity = "Sensitivity";
        public static string AccelerationMinimumMovementEvents = "AccelerationMinimumMovementEvents";
        public static string AccelerationMinimumNoMovementDuration = "AccelerationMinimumNoMovementDuration";
        public static string TimerValue = "TimerValue";
        public static string HeartbeatEnabled = "HeartbeatEnabled";

        /*
         * Localisation Result Message
         */
        public static string HardwareID = "HardwareID";
        /// <summary>
        /// Voltage appears here and is a separate entry from BatteryVoltage under the radio
        /// management heading, with different text.
        /// </summary>
        public static string Voltage = "Voltage";
        public static string LocalisationCounter = "LocalisationCounter";
        public static string RangingCounter = "RangingCounter";

        /*
         * Voltage Levels Configuration
         */
        public static string VoltageLevelValues = "VoltageLevelValues";
        /// <summary>
        /// VoltageLevelValues and VoltageLevelValue follow the same plural and singular pattern as
        /// the other collection names.
        /// </summary>
        public static string VoltageLevelValue = "VoltageLevelValue";
        public static string VoltageLevel = "VoltageLevel";

        /*
         * Backbone Scan Result Values
         */
        public static string ScanResults = "ScanResults";
        /// <summary>
        /// Children and Child are paired in the same way, under the scan result heading.
        /// </summary>
        public static string ScanResult = "ScanResult";
        public static string Children = "Children";
        public static string Child = "Child";

        /*
         * Hard-coded Pfade
         */
        public static readonly string GlobalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BRILAVEL Solutions GmbH", "RTLSStart");
        /// <summary>
        /// Static readonly initializers run in the order they appear in the text, so GlobalPath
        /// must stay above these lines. If it were moved below, it would still be null here, and
        /// Path.Combine would throw ArgumentNullException when the class is initialized.
        /// </summary>
        public static readonly string PathApplicationSettings = Path.Combine(GlobalPath, "ApplicationSettings.rtls");
        public static readonly string PathDebug = Path.Combine(GlobalPath, "Debug.rtls");
        /// <summary>
        /// Only a path string is joined here, with no extension. No directory is created by this
        /// class.
        /// </summary>
        public static readonly string PathTransponderInfos = Path.Combine(GlobalPath, "TransponderInfos");
        /// <summary>
        /// The {0} and {1} are format placeholders that Path.Combine leaves untouched, so callers
        /// must run string.Format before using the path. For example, string.Format(PathRAND, "a",
        /// "b") ends in RAND_a_b.rtls.
        /// </summary>
        public static readonly string PathRAND = Path.Combine(GlobalPath, "RAND_{0}_{1}.rtls");
        /// <summary>
        /// The same two-placeholder template as PathRAND, with a different file prefix.
        /// </summary>
        public static readonly string PathSNUB = Path.Combine(GlobalPath, "SNUB_{0}_{1}.rtls");
        /// <summary>
        /// The same two-placeholder template again, so it also needs two format arguments before it
        /// is used as a path.
        /// </summary>
        public static readonly string PathSNBB = Path.Combine(GlobalPath, "SNBB_{0}_{1}.rtls");
    }
}

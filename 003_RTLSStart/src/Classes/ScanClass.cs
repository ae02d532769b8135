using RTLSStart.Converters;
using RTLSStart.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Caliburn.Micro;

namespace RTLSStart.Classes
{
	/// <summary>
	/// A hierarchical class that contains data about a scanned device.
	/// </summary>
	public class ScanClass : PropertyChangedBase
	{

		#region Private variables

		/// <summary>
		/// Nullable settings start as null, which keeps "no value assigned" distinct from a genuine
		/// zero or false.
		/// </summary>
		private bool _isBusy;
		private bool? _isOnline;
		private string _hostname;
		private byte[] _ipAddress;
		private byte[] _subnetMask;
		private byte[] _gateway;
		private bool? _dhcp;
		private byte[] _macAddress;
		private RTLSLib.tMAC64 _mac64AT86;
		private RTLSLib.tMAC64 _mac64DW1000A;
		private RTLSLib.tMAC64 _mac64DW1000B;
		private BackboneRoleClass _backboneRole;
		private bool? _backboneEnabled;
		private ushort? _backboneChannelNumber;
		private ushort? _backboneTimeoutToPoll;
		private string _serialNumber;
		private VersionClass _firmwareVersion;
		private uint? _responderNumberDW1000A;
		private uint? _responderNumberDW1000B;
		private uint? _groupNumberDW1000A;
		private uint? _groupNumberDW1000B;
		private RTLSLib.tRangingRole? _rangingRoleDW1000A;
		private RTLSLib.tRangingRole? _rangingRoleDW1000B;
		private RTLSLib.tChannelMode? _channelModeDW1000A;
		private RTLSLib.tChannelMode? _channelModeDW1000B;
		private ushort? _discoveryTimeoutDW1000A;
		private ushort? _discoveryTimeoutDW1000B;
		private uint? _rangeInitToPollDelayDW1000A;
		private uint? _rangeInitToPollDelayDW1000B;
		private uint? _finalToPollDelayDW1000A;
		private uint? _finalToPollDelayDW1000B;
		private byte? _rangeRepetitionsDW1000A;
		private byte? _rangeRepetitionsDW1000B;
		private byte? _blinkRepetitionsDW1000A;
		private byte? _blinkRepetitionsDW1000B;
		private uint? _pollTxToRxDelayDW1000A;
		private uint? _pollTxToRxDelayDW1000B;
		private uint? _blinkTxToRxDelayDW1000A;
		private uint? _blinkTxToRxDelayDW1000B;
		private uint? _responseRxToTxDelayDW1000A;
		private uint? _responseRxToTxDelayDW1000B;
		private ushort? _antennaDelayDW1000A;
		private ushort? _antennaDelayDW1000B;
		private byte? _activityCodeDW1000A;
		private byte? _activityCodeDW1000B;
		private ushort? _activityParameterDW1000A;
		private ushort? _activityParameterDW1000B;
		private byte? _anchorCountDW1000A;
		private byte? _anchorCountDW1000B;
		/// <summary>
		/// The update fields below are plain value types, so they start at zero or false and never
		/// hold null.
		/// </summary>
		private bool _updateIsRunning;
		private uint _updateMaxDataSize;
		private uint _updateOffset;
		private uint _updateLength;
		private RTLSLib.tKSRResultFlag _updateResultFlag;
		private uint _updateProgress;
		private uint _updateProgressMaximum;
		private RTLSLib.tKSRResultFlag _setBackboneRoleResultFlag;
		#endregion


		#region Public properties

		/// <summary>
		/// Indicates the type of communications used, Serial or Ethernet.
		/// </summary>
		public EnumConnectionType ConnectionType { get; }

		/// <summary>
		/// Indicates whether this device is processing.
		/// </summary>
		public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }

		/// <summary>
		/// True if we've successfully connected at least once since the last scan.
		/// </summary>
		public bool? IsOnline { get => _isOnline; set => Set(ref _isOnline, value); }

		/// <summary>
		/// Device network name, not used on the serial connections.
		/// </summary>
		public string Hostname { get => _hostname; set => Set(ref _hostname, value); }

		/// <summary>
		/// Device IP address.
		/// </summary>
		public byte[] IPAddress
		{
			get => _ipAddress;
			set
			{
				// Set raises PropertyChanged and returns true only when the new value differs by
				// EqualityComparer<byte[]>.Default, which compares arrays by reference. Changing
				// bytes inside the current array and assigning it back raises nothing, so assign a
				// new array.
				if (Set(ref _ipAddress, value))
				{
					// IPAddressAsString has no setter of its own, so it is only refreshed in
					// bindings by this explicit notification after IPAddress changes.
					NotifyOfPropertyChange(() => IPAddressAsString);
				}
			}
		}

		/// <summary>
		/// The the IP address as a dotted quad.
		/// </summary>
		public string IPAddressAsString => string.Join(".", IPAddress ?? Array.Empty<byte>());

		/// <summary>
		/// Device network subnet mask.
		/// </summary>
		public byte[] SubnetMask
		{
			get => _subnetMask;
			set
			{
				// Reference comparison as for IPAddress: only a new array instance triggers the
				// notifications.
				if (Set(ref _subnetMask, value))
				{
					// Keeps the derived SubnetMaskAsString binding in step with SubnetMask.
					NotifyOfPropertyChange(() => SubnetMaskAsString);
				}
			}
		}

		/// <summary>
		/// The network subnet mask as a dotted quad.
		/// </summary>
		public string SubnetMaskAsString => string.Join(".", SubnetMask ?? Array.Empty<byte>());

		/// <summary>
		/// Device network gateway.
		/// </summary>
		public byte[] Gateway
		{
			get => _gateway;
			set
			{
				// Reference comparison as for IPAddress: only a new array instance triggers the
				// notifications.
				if (Set(ref _gateway, value))
				{
					// Keeps the derived GatewayAsString binding in step with Gateway.
					NotifyOfPropertyChange(() => GatewayAsString);
				}
			}
		}

		/// <summary>
		/// The network gateway as a dotted quad.
		/// </summary>
		public string GatewayAsString => string.Join(".", Gateway ?? Array.Empty<byte>());

		/// <summary>
		/// Dynamic IP address (DHCP).
		/// </summary>
		public bool? DHCP { get => _dhcp; set => Set(ref _dhcp, value); }

		/// <summary>
		/// Device MAC address.
		/// </summary>
		public byte[] MACAddress
		{
			// Unlike the dotted-quad strings, MACAddressAsString returns null when MACAddress is
			// null, not an empty string.
			get => _macAddress;
			set
			{
				// Reference comparison as for IPAddress: only a new array instance triggers the
				// notifications.
				if (Set(ref _macAddress, value))
				{
					// Keeps the derived MACAddressAsString binding in step with MACAddress.
					NotifyOfPropertyChange(() => MACAddressAsString);
				}
			}
		}

		/// <summary>
		/// Device MAC address as a string.
		/// </summary>
		public string MACAddressAsString => MACAddress == null ? default : ByteArrayToStringConverter.ToHexString(MACAddress, "-");

		/// <summary>
		/// Radio module MAC address x2.
		/// </summary>
		public RTLSLib.tMAC64 MAC64AT86
		{
			get => _mac64AT86;
			set
			{
				// No equality check here: every assignment, even of the same value, raises both
				// notifications below.
				_mac64AT86 = value;
				// Set is not used, so the property's own change must be raised by hand.
				NotifyOfPropertyChange(() => MAC64AT86);
				// The string form goes through ?., so it is null whenever MAC64AT86 is null.
				NotifyOfPropertyChange(() => MAC64AT86AsString);
			}
		}

		/// <summary>
		/// The MAC64 AT86 as a human readable string.
		/// </summary>
		public string MAC64AT86AsString => MAC64AT86?.ToString("-");

		/// <summary>
		/// DW1000 User MAC address.
		/// </summary>
		public RTLSLib.tMAC64 MAC64DW1000A
		{
			get => _mac64DW1000A;
			set
			{
				// No equality check: every assignment raises both notifications, including a
				// repeat of the current value.
				_mac64DW1000A = value;
				// Raised by hand because Set is not used for this property.
				NotifyOfPropertyChange(() => MAC64DW1000A);
				// MAC64DW1000AAsString is null whenever MAC64DW1000A is null.
				NotifyOfPropertyChange(() => MAC64DW1000AAsString);
			}
		}

		/// <summary>
		/// The MAC64 DW1000A as a human readable string.
		/// </summary>
		public string MAC64DW1000AAsString => MAC64DW1000A?.ToString("-");

		/// <summary>
		/// DW1000 Factory MAC address.
		/// </summary>
		public RTLSLib.tMAC64 MAC64DW1000B
		{
			get => _mac64DW1000B;
			set
			{
				// No equality check: every assignment raises both notifications, including a
				// repeat of the current value.
				_mac64DW1000B = value;
				// Raised by hand because Set is not used for this property.
				NotifyOfPropertyChange(() => MAC64DW1000B);
				// MAC64DW1000BAsString is null whenever MAC64DW1000B is null.
				NotifyOfPropertyChange(() => MAC64DW1000BAsString);
			}
		}

		/// <summary>
		/// The MAC64 DW1000B as a human readable string.
		/// </summary>
		public string MAC64DW1000BAsString => MAC64DW1000B?.ToString("-");

		/// <summary>
		/// The radio backbone network role.
		/// </summary>
		public BackboneRoleClass BackboneRole
		{
			get => _backboneRole;
			set
			{
				// Identity comparison: a different BackboneRoleClass instance with identical
				// contents still counts as a change and notifies. Reassigning the same instance
				// never notifies.
				if (!ReferenceEquals(_backboneRole, value))
				{
					// The field is updated before notifying, so handlers reading BackboneRole see
					// the new value.
					_backboneRole = value;
					NotifyOfPropertyChange(() => BackboneRole);
				}
			}
		}

		/// <summary>
		/// True if the radio backbone has been enabled.
		/// </summary>
		public bool? BackboneEnabled { get => _backboneEnabled; set => Set(ref _backboneEnabled, value); }

		/// <summary>
		/// Radio backbone channel number.
		/// </summary>
		public ushort? BackboneChannelNumber { get => _backboneChannelNumber; set => Set(ref _backboneChannelNumber, value); }

		/// <summary>
		/// Radio backbone role timeout.
		/// </summary>
		public ushort? BackboneTimeoutToPoll { get => _backboneTimeoutToPoll; set => Set(ref _backboneTimeoutToPoll, value); }

		/// <summary>
		/// Controller serial number.
		/// </summary>
		public string SerialNumber { get => _serialNumber; set => Set(ref _serialNumber, value); }

		/// <summary>
		/// Controller firmware version.
		/// </summary>
		public VersionClass FirmwareVersion
		{
			get => _firmwareVersion;
			set
			{
				// Change detection uses VersionClass's != operator, so whether an equal-looking
				// new instance notifies depends on how that type defines inequality.
				if (_firmwareVersion != value)
				{
					// Store before notifying so listeners read the new version.
					_firmwareVersion = value;
					NotifyOfPropertyChange(() => FirmwareVersion);
				}
			}
		}

		/// <summary>
		/// Unique number used to listen for a responder when one or more are competing behind the same anchor.
		/// </summary>
		public uint? ResponderNumberDW1000A { get => _responderNumberDW1000A; set => Set(ref _responderNumberDW1000A, value); }

		/// <summary>
		/// Unique number used to listen for a responder when one or more are competing behind the same anchor.
		/// </summary>
		public uint? ResponderNumberDW1000B { get => _responderNumberDW1000B; set => Set(ref _responderNumberDW1000B, value); }

		/// <summary>
		/// For DW1000 ranging group number.
		/// </summary>
		public uint? GroupNumberDW1000A { get => _groupNumberDW1000A; set => Set(ref _groupNumberDW1000A, value); }

		/// <summary>
		/// For DW1000 ranging group number.
		/// </summary>
		public uint? GroupNumberDW1000B { get => _groupNumberDW1000B; set => Set(ref _groupNumberDW1000B, value); }

		/// <summary>
		/// DW1000 ranging role.
		/// </summary>
		public RTLSLib.tRangingRole? RangingRoleDW1000A { get => _rangingRoleDW1000A; set => Set(ref _rangingRoleDW1000A, value); }

		/// <summary>
		/// DW1000 ranging role.
		/// </summary>
		public RTLSLib.tRangingRole? RangingRoleDW1000B { get => _rangingRoleDW1000B; set => Set(ref _rangingRoleDW1000B, value); }

		/// <summary>
		/// DW1000 channel mode.
		/// </summary>
		public RTLSLib.tChannelMode? ChannelModeDW1000A { get => _channelModeDW1000A; set => Set(ref _channelModeDW1000A, value); }

		/// <summary>
		/// DW1000 channel mode.
		/// </summary>
		public RTLSLib.tChannelMode? ChannelModeDW1000B { get => _channelModeDW1000B; set => Set(ref _channelModeDW1000B, value); }

		/// <summary>
		/// The number of slow ticks before this device goes back to Discovery mode.
		/// </summary>
		public ushort? DiscoveryTimeoutDW1000A { get => _discoveryTimeoutDW1000A; set => Set(ref _discoveryTimeoutDW1000A, value); }

		/// <summary>
		/// The number of slow ticks before this device goes back to Discovery mode.
		/// </summary>
		public ushort? DiscoveryTimeoutDW1000B { get => _discoveryTimeoutDW1000B; set => Set(ref _discoveryTimeoutDW1000B, value); }

		/// <summary>
		/// Initiator to (next responders) Poll transmit delay (in ns) - used when more than one responder is affiliated to a single Anchor.
		/// </summary>
		public uint? RangeInitToPollDelayDW1000A { get => _rangeInitToPollDelayDW1000A; set => Set(ref _rangeInitToPollDelayDW1000A, value); }

		/// <summary>
		/// Initiator to (next responders) Poll transmit delay (in ns) - used when more than one responder is affiliated to a single Anchor.
		/// </summary>
		public uint? RangeInitToPollDelayDW1000B { get => _rangeInitToPollDelayDW1000B; set => Set(ref _rangeInitToPollDelayDW1000B, value); }

		/// <summary>
		/// Final to next Poll transmit delay (in ns), used when more than one tag is affiliated to a single Anchor.
		/// </summary>
		public uint? FinalToPollDelayDW1000A { get => _finalToPollDelayDW1000A; set => Set(ref _finalToPollDelayDW1000A, value); }

		/// <summary>
		/// Final to next Poll transmit delay (in ns), used when more than one tag is affiliated to a single Anchor.
		/// </summary>
		public uint? FinalToPollDelayDW1000B { get => _finalToPollDelayDW1000B; set => Set(ref _finalToPollDelayDW1000B, value); }

		/// <summary>
		/// When set to 0, a range is reported for each completed ranging exchange.
		/// </summary>
		public byte? RangeRepetitionsDW1000A { get => _rangeRepetitionsDW1000A; set => Set(ref _rangeRepetitionsDW1000A, value); }

		/// <summary>
		/// When set to 0, a range is reported for each completed ranging exchange.
		/// </summary>
		public byte? RangeRepetitionsDW1000B { get => _rangeRepetitionsDW1000B; set => Set(ref _rangeRepetitionsDW1000B, value); }

		/// <summary>
		/// When set to 0, a blink is reported for each completed ranging exchange.
		/// </summary>
		public byte? BlinkRepetitionsDW1000A { get => _blinkRepetitionsDW1000A; set => Set(ref _blinkRepetitionsDW1000A, value); }

		/// <summary>
		/// When set to 0, a blink is reported for each completed ranging exchange.
		/// </summary>
		public byte? BlinkRepetitionsDW1000B { get => _blinkRepetitionsDW1000B; set => Set(ref _blinkRepetitionsDW1000B, value); }

		/// <summary>
		/// Delay (in microseconds) between poll message Tx and response message Rx at initiator.
		/// </summary>
		public uint? PollTxToRxDelayDW1000A { get => _pollTxToRxDelayDW1000A; set => Set(ref _pollTxToRxDelayDW1000A, value); }

		/// <summary>
		/// Delay (in microseconds) between poll message Tx and response message Rx at initiator.
		/// </summary>
		public uint? PollTxToRxDelayDW1000B { get => _pollTxToRxDelayDW1000B; set => Set(ref _pollTxToRxDelayDW1000B, value); }

		/// <summary>
		/// Delay (in microseconds) between poll message Tx and response message Rx at initiator.
		/// </summary>
		public uint? BlinkTxToRxDelayDW1000A { get => _blinkTxToRxDelayDW1000A; set => Set(ref _blinkTxToRxDelayDW1000A, value); }

		/// <summary>
		/// Delay (in microseconds) between poll message Tx and response message Rx at initiator.
		/// </summary>
		public uint? BlinkTxToRxDelayDW1000B { get => _blinkTxToRxDelayDW1000B; set => Set(ref _blinkTxToRxDelayDW1000B, value); }

		/// <summary>
		/// Responder Rx to tx delay in microsec (normally 3 ms).
		/// </summary>
		public uint? ResponseRxToTxDelayDW1000A { get => _responseRxToTxDelayDW1000A; set => Set(ref _responseRxToTxDelayDW1000A, value); }

		/// <summary>
		/// Responder Rx to tx delay in microsec (normally 3 ms).
		/// </summary>
		public uint? ResponseRxToTxDelayDW1000B { get => _responseRxToTxDelayDW1000B; set => Set(ref _responseRxToTxDelayDW1000B, value); }

		/// <summary>
		/// Antenna delay to set in DW1000 device.
		/// </summary>
		public ushort? AntennaDelayDW1000A { get => _antennaDelayDW1000A; set => Set(ref _antennaDelayDW1000A, value); }

		/// <summary>
		/// Antenna delay to set in DW1000 device.
		/// </summary>
		public ushort? AntennaDelayDW1000B { get => _antennaDelayDW1000B; set => Set(ref _antennaDelayDW1000B, value); }

		/// <summary>
		/// For applications that use the GPIO to select different operations.
		/// </summary>
		public byte? ActivityCodeDW1000A { get => _activityCodeDW1000A; set => Set(ref _activityCodeDW1000A, value); }

		/// <summary>
		/// For applications that use the GPIO to select different operations.
		/// </summary>
		public byte? ActivityCodeDW1000B { get => _activityCodeDW1000B; set => Set(ref _activityCodeDW1000B, value); }

		/// <summary>
		/// LED blinking time, power save timeout, etc.
		/// </summary>
		public ushort? ActivityParameterDW1000A { get => _activityParameterDW1000A; set => Set(ref _activityParameterDW1000A, value); }

		/// <summary>
		/// LED blinking time, power save timeout, etc.
		/// </summary>
		public ushort? ActivityParameterDW1000B { get => _activityParameterDW1000B; set => Set(ref _activityParameterDW1000B, value); }

		/// <summary>
		/// Number of Anchors this Tag will range with.
		/// </summary>
		public byte? AnchorCountDW1000A { get => _anchorCountDW1000A; set => Set(ref _anchorCountDW1000A, value); }

		/// <summary>
		/// Number of Anchors this Tag will range with.
		/// </summary>
		public byte? AnchorCountDW1000B { get => _anchorCountDW1000B; set => Set(ref _anchorCountDW1000B, value); }

		/// <summary>
		/// True if the file update is running.
		/// </summary>
		public bool UpdateIsRunning { get => _updateIsRunning; set => Set(ref _updateIsRunning, value); }

		/// <summary>
		/// Maximum data size passed back by device.
		/// </summary>
		public uint UpdateMaxDataSize { get => _updateMaxDataSize; set => Set(ref _updateMaxDataSize, value); }

		/// <summary>
		/// File write pointer.
		/// </summary>
		public uint UpdateOffset { get => _updateOffset; set => Set(ref _updateOffset, value); }

		/// <summary>
		/// Length of current file.
		/// </summary>
		public uint UpdateLength { get => _updateLength; set => Set(ref _updateLength, value); }

		/// <summary>
		/// Msb of last result packet error.
		/// </summary>
		public RTLSLib.tKSRResultFlag UpdateResultFlag { get => _updateResultFlag; set => Set(ref _updateResultFlag, value); }

		/// <summary>
		/// Flash data offset.
		/// </summary>
		public uint UpdateProgress { get => _updateProgress; set => Set(ref _updateProgress, value); }

		/// <summary>
		/// Length of the file we're uploading.
		/// </summary>
		public uint UpdateProgressMaximum { get => _updateProgressMaximum; set => Set(ref _updateProgressMaximum, value); }

		/// <summary>
		/// Result flag.
		/// </summary>
		public RTLSLib.tKSRResultFlag SetBackboneRoleResultFlag { get => _setBackboneRoleResultFlag; set => Set(ref _setBackboneRoleResultFlag, value); }

		#endregion


		#region Public hierarchical properties

		/// <summary>
		/// Parent object to the current one. Used for Ethernet sub-objects.
		/// </summary>
		public ScanClass Parent { get; }

		/// <summary>
		/// The main RTLSLib object.
		/// </summary>
		public RTLSLib.RTLSLibDotNet RTLSLib { get; }

		/// <summary>
		/// List of hierarchical sub-objects.
		/// </summary>
		public BindableCollection<ScanClass> Children { get; } = new BindableCollection<ScanClass>();

		#endregion


		#region Public semaphores to support synchronous continuation following delay.

		/// <summary>
		/// Semaphores to support synchronous operation.
		/// </summary>
		public Dictionary<TabScanViewModel.EnumChecks, SemaphoreSlim> Semaphores { get; } = new Dictionary<TabScanViewModel.EnumChecks, SemaphoreSlim>();

		#endregion


		#region Public enums

		/// <summary>
		/// Possible connection types.
		/// </summary>
		public enum EnumConnectionType {
			/// <summary>
			/// Default value.
			/// </summary>
			Unknown,
			/// <summary>
			/// Ethernet connection to devices.
			/// </summary>
			Ethernet,
			/// <summary>
			/// Sub element accessed by comPort connection.
			/// </summary>
			AT86
		}

		#endregion


		#region Public constructor

		/// <summary>
		/// The default constructor ...
		/// </summary>
		/// <param name="connectionType">The type of connection to use with the device.</param>
		/// <param name="parent">The ScanClass parent object to which this subnodes belongs, null if top-level.</param>
		public ScanClass(EnumConnectionType connectionType, ScanClass parent = null)
		{
			// Save the parameters.
			ConnectionType = connectionType;
			// Precondition: for any type other than Ethernet (Unknown or AT86), parent must be
			// non-null. The else branch reads parent.RTLSLib and parent.Semaphores and throws a
			// NullReferenceException otherwise. Children share the parent's RTLSLib object rather
			// than creating their own.
			Parent = parent;

			// Is it top-level Ethernet?
			if (connectionType == EnumConnectionType.Ethernet)
			{
				// Create our RTLSLib object.
				RTLSLib = new RTLSLib.RTLSLibDotNet();

				// Create our synchronous continuation semaphores.
				foreach (var checkType in (TabScanViewModel.EnumChecks[])Enum.GetValues(typeof(TabScanViewModel.EnumChecks)))
				{
					// Each check gets its own semaphore with an initial count of zero, so a Wait
					// on it blocks until a matching Release arrives. Only an Ethernet node builds
					// these. Every non-Ethernet node shares the same dictionary instance through
					// its parent, so a Release made through a child wakes a waiter on the
					// top-level device.
					Semaphores[checkType] = new SemaphoreSlim(0);
				}
			}

			// We're a sub-object.
			else
			{
				// Use the parent's RTLSLib object.
				RTLSLib = parent.RTLSLib;
				// Reference the parent's list of semaphores.
				Semaphores = parent.Semaphores;
			}
		}

		#endregion

	}
}

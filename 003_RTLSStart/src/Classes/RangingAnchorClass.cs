/*
 * Holds the live state of one ranging anchor for data binding: its latest time of flight, time and
 * angle of arrival, signal power, group settings and on-screen position. Most setters go through
 * Caliburn.Micro's Set, which raises PropertyChanged only when the value really changes, and
 * several also announce derived values so the bound circle geometry follows. X and Y are mirrored
 * into the position structs of the TOF, TDOA and AOA libraries. AnchorsInGroup and TOFActive
 * rebuild RangeConfiguration so that its AnchorCount tracks them. Equality and hashing rest on
 * AnchorID alone.
 */
using System;
using System.Diagnostics;
using Caliburn.Micro;
using RTLSLib;

namespace RTLSStart.Classes
{
    [DebuggerDisplay("RangingAnchor: AnchorID: {AnchorID}")]
    public class RangingAnchorClass : PropertyChangedBase
    {
        private bool _isSelected;
        private uint _timeOfFlight;
        private ulong _timeOfArrival;
        private short _angleOfArrival;
        /// <summary>
        /// The three library position structs are written only by the X and Y setters, through
        /// private setters that do not notify bindings.
        /// </summary>
        private TOFLib.TOFLibDotNet.t2DPosition _tofPosition;
        private TDOALib.TDOALibDotNet.t2DPosition _tdoaPosition;
        private AOALib.AOALibDotNet.t2DPosition _aoaPosition;
        private long _distanceOfArrivalDifference;
        private double _receiveSignalPower;
        private uint? _responderNumber;
        private uint? _groupNumber;
        private uint _anchorsInGroup;
        private StructRangeConfiguration _rangeConfiguration;
        private bool _tofActive;
        private bool _tdoaActive;
        private bool _aoaActive;
        private bool _isOutOfSync;
        /// <summary>
        /// Null until a coordinate is assigned; the constructor assigns them only when the node has
        /// both X and Y.
        /// </summary>
        private int? _x;
        private int? _y;

        public KRTLSNodeClass KRTLSNode { get; }

        public string AnchorID { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        public uint? ResponderNumber
        {
            get => _responderNumber;
            set => Set(ref _responderNumber, value);
        }

        public uint? GroupNumber
        {
            get => _groupNumber;
            set => Set(ref _groupNumber, value);
        }

        public uint AnchorsInGroup
        {
            get => _anchorsInGroup;
            set
            {
                // Set returns true only for a new value, so an unchanged count skips the rebuild.
                // The struct is rebuilt whole and assigned through RangeConfiguration because a
                // struct returned by a property getter is a copy whose members cannot be assigned
                // in place, and that setter raises the notification. AnchorCount is the new count
                // while TOF is active, else byte.MaxValue (255). The byte cast keeps only the low
                // 8 bits, so 300 becomes 44.
                if (Set(ref _anchorsInGroup, value))
                    RangeConfiguration = new StructRangeConfiguration
                    {
                        ChannelMode = _rangeConfiguration.ChannelMode,
                        DiscoveryTimeout = _rangeConfiguration.DiscoveryTimeout,
                        RangeInitToPollDelay = _rangeConfiguration.RangeInitToPollDelay,
                        FinalToPollDelay =  _rangeConfiguration.FinalToPollDelay,
                        RangeRepetitions = _rangeConfiguration.RangeRepetitions,
                        BlinkRepetitions = _rangeConfiguration.BlinkRepetitions,
                        PollTxToRxDelay = _rangeConfiguration.PollTxToRxDelay,
                        BlinkTxToRxDelay = _rangeConfiguration.BlinkTxToRxDelay,
                        ResponseRxToTxDelay = _rangeConfiguration.ResponseRxToTxDelay,
                        AntennaDelay = _rangeConfiguration.AntennaDelay,
                        ActivityCode = _rangeConfiguration.ActivityCode,
                        ActivityParameter =  _rangeConfiguration.ActivityParameter,
                        AnchorCount = _tofActive ? (byte) _anchorsInGroup : byte.MaxValue
                    };
            }
        }

        public uint TimeOfFlight
        {
            get => _timeOfFlight;
            set
            {
                // Values of 400000 or more are stored as 1000, so 500000 becomes 1000 while 399999
                // is kept. When the stored value changes, the four values derived from it are
                // announced as well.
                if (Set(ref _timeOfFlight, 400000 > value ? value : 1000))
                {
                    NotifyOfPropertyChange(() => Distance);
                    NotifyOfPropertyChange(() => CircleRadius);
                    NotifyOfPropertyChange(() => CircleX);
                    NotifyOfPropertyChange(() => CircleY);
                }
                    
            }
        }

        public ulong TimeOfArrival
        {
            get => _timeOfArrival;
            set => Set(ref _timeOfArrival, value);
        }

        public short AngleOfArrival
        {
            get => _angleOfArrival;
            set => Set(ref _angleOfArrival, value);
        }

        public int? X
        {
            get => _x;

            set
            {
                // Each library struct takes both coordinates, reading a null one as 0, so setting
                // X while Y is still null gives (X, 0) until Y arrives. CircleX and CircleY move
                // with the centre, so they are announced again.
                if (Set(ref _x, value))
                {
                    TOFPosition = new TOFLib.TOFLibDotNet.t2DPosition(_x.GetValueOrDefault(), _y.GetValueOrDefault());
                    TDOAPosition = new TDOALib.TDOALibDotNet.t2DPosition(_x.GetValueOrDefault(), _y.GetValueOrDefault());
                    AOAPosition = new AOALib.AOALibDotNet.t2DPosition(_x.GetValueOrDefault(), _y.GetValueOrDefault());
                    NotifyOfPropertyChange(() => CircleX);
                    NotifyOfPropertyChange(() => CircleY);
                }
            }
        }

        public int? Y
        {
            get => _y;
            set
            {
                // Same rebuild as in X, so the order in which X and Y are set does not change the
                // final positions.
                if (Set(ref _y, value))
                {
                    TOFPosition = new TOFLib.TOFLibDotNet.t2DPosition(_x.GetValueOrDefault(), _y.GetValueOrDefault());
                    TDOAPosition = new TDOALib.TDOALibDotNet.t2DPosition(_x.GetValueOrDefault(), _y.GetValueOrDefault());
                    AOAPosition = new AOALib.AOALibDotNet.t2DPosition(_x.GetValueOrDefault(), _y.GetValueOrDefault());
                    NotifyOfPropertyChange(() => CircleX);
                    NotifyOfPropertyChange(() => CircleY);
                }
            }
        }

        /// <summary>
        /// Reads the node's angle and gives 0 when the node has none. It needs the anchor to have
        /// been built with a non-null node.
        /// </summary>
        public short OrientationAngle => KRTLSNode.OrientationAngle.GetValueOrDefault();

        public TOFLib.TOFLibDotNet.t2DPosition TOFPosition
        {
            get => _tofPosition;
            private set => _tofPosition = value;
        }

        public TDOALib.TDOALibDotNet.t2DPosition TDOAPosition
        {
            get => _tdoaPosition;
            private set => _tdoaPosition = value;
        }

        public AOALib.AOALibDotNet.t2DPosition AOAPosition
        {
            get => _aoaPosition;
            private set => _aoaPosition = value;
        }

        /// <summary>
        /// The factor equals 299792458 × 1e-12, the same product RangingDataTOFClass uses. A
        /// TimeOfFlight of 10000 gives 2.99792458.
        /// </summary>
        public double Distance => 0.000299792458 * TimeOfFlight;

        /// <summary>
        /// Twice the distance scaled by 100, read from the same clamped field; 10000 gives about
        /// 599.58.
        /// </summary>
        public double CircleRadius => 0.000299792458 * _timeOfFlight * 100 * 2;

        /// <summary>
        /// X shifted back by half of CircleRadius: with X = 1000 and a radius of 599.58 it gives
        /// about 700.21. A null X gives null through lifted arithmetic.
        /// </summary>
        public double? CircleX => _x - CircleRadius / 2;

        public double? CircleY => _y - CircleRadius / 2;

        /// <summary>
        /// Plain auto-property, so changes are not announced to bindings.
        /// </summary>
        public string SynchronisedAnchorID { get; set; }

        public long DistanceOfArrivalDifference
        {
            get => _distanceOfArrivalDifference;
            set => Set(ref _distanceOfArrivalDifference, value);
        }

        public double ReceiveSignalPower
        {
            get => _receiveSignalPower;
            set
            {
                // Stored and announced on every assignment, even when the value is unchanged.
                _receiveSignalPower = value;
                NotifyOfPropertyChange();
            }
        }

        public StructRangeConfiguration RangeConfiguration
        {
            get => _rangeConfiguration;
            set
            {
                // Announced on every assignment, so each configuration rebuilt by AnchorsInGroup
                // and TOFActive reaches bindings.
                _rangeConfiguration = value;
                NotifyOfPropertyChange(nameof(RangeConfiguration));
            }
        }

        public bool TOFActive
        {
            get => _tofActive;
            set
            {
                // Rebuilt as in AnchorsInGroup: switching TOF on sets AnchorCount to the current
                // group size, and switching it off sets 255.
                if (Set(ref _tofActive, value))
                    RangeConfiguration = new StructRangeConfiguration
                    {
                        ChannelMode = _rangeConfiguration.ChannelMode,
                        DiscoveryTimeout = _rangeConfiguration.DiscoveryTimeout,
                        RangeInitToPollDelay = _rangeConfiguration.RangeInitToPollDelay,
                        FinalToPollDelay =  _rangeConfiguration.FinalToPollDelay,
                        RangeRepetitions = _rangeConfiguration.RangeRepetitions,
                        BlinkRepetitions = _rangeConfiguration.BlinkRepetitions,
                        PollTxToRxDelay = _rangeConfiguration.PollTxToRxDelay,
                        BlinkTxToRxDelay = _rangeConfiguration.BlinkTxToRxDelay,
                        ResponseRxToTxDelay = _rangeConfiguration.ResponseRxToTxDelay,
                        AntennaDelay = _rangeConfiguration.AntennaDelay,
                        ActivityCode = _rangeConfiguration.ActivityCode,
                        ActivityParameter =  _rangeConfiguration.ActivityParameter,
                        AnchorCount = _tofActive ? (byte) AnchorsInGroup : byte.MaxValue
                    };
            }
        }

        public bool TDOAActive
        {
            get => _tdoaActive;
            set => Set(ref _tdoaActive, value);
        }

        public bool AOAActive
        {
            get => _aoaActive;
            set => Set(ref _aoaActive, value);
        }

        public bool IsOutOfSync
        {
            get => _isOutOfSync;
            set => Set(ref _isOutOfSync, value);
        }

        public RangingAnchorClass(string anchorID, KRTLSNodeClass krtlsNode)
        {
            
            AnchorID = anchorID;
            KRTLSNode = krtlsNode;
            // Runs before X and Y and while TOF is still off. The change from 0 to 10 makes Set
            // trigger the rebuild, so the first RangeConfiguration has AnchorCount 255 and default
            // values in every other member.
            AnchorsInGroup = 10;
            // The position is copied only when the node exists and has both coordinates. Otherwise
            // X and Y stay null and the library positions keep their default values.
            if (krtlsNode != null)
            {
                if (krtlsNode.X != null)
                {
                    var x = krtlsNode.X.GetValueOrDefault();
                    if (krtlsNode.Y != null)
                    {
                        var y = krtlsNode.Y.GetValueOrDefault();
                        X = x;
                        Y = y;
                    }
                }
            }
        }

        protected bool Equals(RangingAnchorClass other)
        {
            // Equality rests only on AnchorID, compared as ordinal strings.
            return AnchorID == other?.AnchorID;
        }

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other as RangingAnchorClass);
        }

        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, with int.MinValue for a null ID, so
            // equal anchors share a hash code.
            return AnchorID?.GetHashCode() ?? int.MinValue;
        }

        /// <summary>
        /// Value-type bundle of ranging settings. The anchor replaces it whole rather than editing
        /// its members, and carries every member except AnchorCount over unchanged.
        /// </summary>
        public struct StructRangeConfiguration
        {
            public tChannelMode ChannelMode { get; set; }
            public UInt16 DiscoveryTimeout { get; set; }
            public UInt32 RangeInitToPollDelay { get; set; }
            public UInt32 FinalToPollDelay { get; set; }
            public Byte RangeRepetitions { get; set; }
            public Byte BlinkRepetitions { get; set; }
            public UInt32 PollTxToRxDelay { get; set; }
            public UInt32 BlinkTxToRxDelay { get; set; }
            public UInt32 ResponseRxToTxDelay { get; set; }
            public UInt16 AntennaDelay { get; set; }
            public Byte ActivityCode { get; set; }
            public UInt16 ActivityParameter { get; set; }

            /// <summary>
            /// Written by the owning anchor: AnchorsInGroup while TOF is active, otherwise 255.
            /// </summary>
            public Byte AnchorCount { get; set; }

        }
    }
}

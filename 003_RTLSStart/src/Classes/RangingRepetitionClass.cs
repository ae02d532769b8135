/*
 * Groups the time-of-flight, time-difference-of-arrival or angle-of-arrival measurements of one
 * repetition and turns them into one 2D position with a radius, and the line data to draw them.
 * Each Calculate method restarts a one-shot 500 ms timer on the application dispatcher, so a burst
 * of calls leads to a single computation. That computation runs on the thread pool, tries every
 * triple of usable anchors through the matching positioning library, keeps results inside the
 * widened room bounds and averages them into X, Y and CircleRadius. Those setters drive Visibility
 * and ExpanderHeader, while ShowCircles starts or clears drawing through the draw and hide
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using RTLSStart.Interfaces;
using RTLSStart.Log;

namespace RTLSStart.Classes
{
    /// <summary>
    /// Helper class used to group the repetitions for the different message formats
    /// </summary>
    /// <seealso cref="Caliburn.Micro.PropertyChangedBase" />
    [DebuggerDisplay("Repetition: MessageFormat: {MessageFormat} - RepetitionID: {RepetitionID}")]
    public class RangingRepetitionClass : PropertyChangedBase, IRangingDataVisual
    {
        /// <summary>
        /// Used as the buffer length passed to TDOA_2DPosition and as the size of the two point
        /// buffers in DrawTDOALines, whose drawing code splits each buffer into two hard-coded
        /// halves of 100.
        /// </summary>
        private const ushort TDOABufferSize = 200;
        private const ushort TDOAResolution = 10;

        /// <summary>
        /// Stays null until a calculation yields at least one accepted position, and Visibility
        /// stays Collapsed while either value is null.
        /// </summary>
        private long? _x;
        private long? _y;
        /// <summary>
        /// Changed only through CircleRadius, which ignores changes smaller than 1.
        /// </summary>
        private double _circleRadius;

        /// <summary>
        /// Both callbacks receive this instance and are called with null-conditional invokes, so
        /// either may be null.
        /// </summary>
        private readonly Action<IRangingDataVisual> _draw;
        private readonly Action<IRangingDataVisual> _hide;

        /// <summary>
        /// Visibility is Visible only when both flags are true. ShowHistory starts false, so
        /// nothing shows until it is set.
        /// </summary>
        private bool _showDetail;
        private bool _showHistory;

        /// <summary>
        /// Each timer is created disabled on Application.Current.Dispatcher, so the constructor
        /// needs a running application and ticks arrive on the UI thread.
        /// </summary>
        private readonly DispatcherTimer _timerTOF;
        private readonly DispatcherTimer _timerTDOA;
        private readonly DispatcherTimer _timerAOA;

        /// <summary>
        /// Used only to look up the synchronisation master anchor by AnchorID for the TDOA
        /// calculation and drawing.
        /// </summary>
        public BindableCollection<RangingAnchorClass> Anchors { get; }
        /// <summary>
        /// The class reads these three collections but never fills them. The one matching
        /// MessageFormat feeds both the calculation and the item count in ExpanderHeader.
        /// </summary>
        public BindableCollection<RangingAnchorClass> TOF { get; } = new BindableCollection<RangingAnchorClass>();
        public BindableCollection<RangingAnchorClass> TDOA { get; } = new BindableCollection<RangingAnchorClass>();
        public BindableCollection<RangingAnchorClass> AOA { get; } = new BindableCollection<RangingAnchorClass>();
        
        public Dictionary<RangingAnchorClass, Dictionary<RangingAnchorClass, long>> TDOAs = new Dictionary<RangingAnchorClass, Dictionary<RangingAnchorClass, long>>();

        public MessageFormat MessageFormat { get; }
        public uint RepetitionID { get; }
        public long? X
        {
            get => _x;
            set
            {
                // Set returns true only when the value actually changed, so the dependent
                // Visibility and ExpanderHeader notifications are raised only then.
                if (Set(ref _x, value, nameof(X)))
                {
                    NotifyOfPropertyChange(() => Visibility);
                    NotifyOfPropertyChange(() => ExpanderHeader);
                }
            }
        }

        public long? Y
        {
            get => _y;
            set
            {
                // Same dependency as X: both Visibility and ExpanderHeader read _y.
                if (Set(ref _y, value, nameof(Y)))
                {
                    NotifyOfPropertyChange(() => Visibility);
                    NotifyOfPropertyChange(() => ExpanderHeader);
                }
            }
        }

        /// <summary>
        /// Needs all four conditions at once: both flags on and both coordinates known.
        /// </summary>
        public Visibility Visibility => !_showHistory || !_showDetail || !_x.HasValue || !_y.HasValue ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Set in the constructor to the room size widened by a quarter on each side. For example,
        /// roomX = 800 gives RoomMinX = -200 and RoomMaxX = 1000. Library results outside these
        /// bounds are discarded.
        /// </summary>
        public double RoomMinX { get; }

        public double RoomMaxX { get; }

        public double RoomMinY { get; }

        public double RoomMaxY { get; }

        public double CircleRadius
        {
            get => _circleRadius;
            set
            {
                // Differences under 1 are dropped without storing. Going from 100 to 100.6 keeps
                // 100, and a later 101.2 is stored because it differs from the kept 100 by 1.2.
                if (Math.Abs(_circleRadius - value) >= 1)
                {
                    _circleRadius = value;
                    NotifyOfPropertyChange(nameof(CircleRadius));
                }
            }
        }

        public SolidColorBrush Color
        {
            get => _color;
            set => Set(ref _color, value, nameof(Color));
        }

        /// <summary>
        /// Created lazily by DrawTDOALines or DrawAOALines and set back to null when circles are
        /// hidden, so each new show starts with an empty collection.
        /// </summary>
        public BindableCollection<PointCollection> TDOA_AOA_Polylines { get; set; }
        
        private SolidColorBrush _color;
        
        private bool _showCircles;

        public bool ShowCircles
        {
            get => _showCircles;
            set
            {
                // Acts only on a real change. The constructor sets _showCircles directly, so an
                // initial true draws nothing until the value toggles.
                if (Set(ref _showCircles, value, nameof(ShowCircles)))
                {
                    if (_showCircles)
                    {
                        switch (MessageFormat)
                        {
                            case MessageFormat.TOF:
                                // TOF needs no extra geometry, so the draw callback is called at
                                // once. The TDOA and AOA branches first build polylines on the
                                // thread pool and then call _draw themselves.
                                _draw?.Invoke(this);
                                break;
                            case MessageFormat.TDOA:
                                Task.Run(DrawTDOALines);
                                break;
                            case MessageFormat.AOA:
                                Task.Run(DrawAOALines);
                                break;
                        }
                    }
                    else
                    {
                        switch (MessageFormat)
                        {
                            case MessageFormat.TDOA:
                            case MessageFormat.AOA:
                                // Dropping the collection stops a later draw from appending to the
                                // old lines.
                                TDOA_AOA_Polylines = null;
                                break;
                        }
                        // Called for every format, after any polylines are cleared.
                        _hide?.Invoke(this);
                    }                    
                }
            }
        }

        public string ExpanderHeader
        {
            get
            {
                // The count comes from the collection matching the format. A null coordinate
                // interpolates as empty text, for example "7 (Items: 3, X:  cm, Y:  cm)" before
                // the first result.
                switch (MessageFormat)
                {
                    case MessageFormat.TOF:
                        return $"{RepetitionID} (Items: {TOF.Count}, X: {_x} cm, Y: {_y} cm)";
                    case MessageFormat.TDOA:
                        return $"{RepetitionID} (Items: {TDOA.Count}, X: {_x} cm, Y: {_y} cm)";
                    case MessageFormat.AOA:
                        return $"{RepetitionID} (Items: {AOA.Count}, X: {_x} cm, Y: {_y} cm)";
                    default:
                        return "Unknown";
                }
            }
        }

        public bool ShowDetail
        {
            get => _showDetail;
            set
            {
                if (Set(ref _showDetail, value, nameof(ShowDetail)))
                {
                    NotifyOfPropertyChange(() => Visibility);
                }
            }
        }

        public bool ShowHistory
        {
            get => _showHistory;
            set
            {
                if (Set(ref _showHistory, value, nameof(ShowHistory)))
                {
                    NotifyOfPropertyChange(() => Visibility);
                }
            }
        }

        public RangingRepetitionClass(BindableCollection<RangingAnchorClass> anchors, MessageFormat messageFormat, uint repetitionId, int roomX, int roomY, Action<IRangingDataVisual> draw, Action<IRangingDataVisual> hide, bool showDetail, SolidColorBrush color, bool showCircles)
        {
            Anchors = anchors;
            MessageFormat = messageFormat;
            RepetitionID = repetitionId;
            RoomMinX = -0.25 * roomX;
            RoomMaxX = 1.25 * roomX;
            RoomMinY = -0.25 * roomY;
            RoomMaxY = 1.25 * roomY;
            _draw = draw;
            _hide = hide;
            _showDetail = showDetail;
            _color = color;
            _showCircles = showCircles;
            
            // Raised here because the header depends on MessageFormat and RepetitionID, which are
            // set only in the constructor.
            NotifyOfPropertyChange(() => ExpanderHeader);

            _timerTOF = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, TimerCallbackTOF, Application.Current.Dispatcher) { IsEnabled = false };
            _timerTDOA = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, TimerCallbackTDOA, Application.Current.Dispatcher) { IsEnabled = false };
            _timerAOA = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, TimerCallbackAOA, Application.Current.Dispatcher) { IsEnabled = false };
        }

        public void CalculateTOF()
        {
            NotifyOfPropertyChange(() => ExpanderHeader);
            // At least three measurements are needed to form a triple. Stop followed by Start
            // restarts the 500 ms interval, so calls arriving within 500 ms of each other keep
            // pushing the computation back.
            if (TOF.Count > 2)
            {
                _timerTOF.Stop();
                _timerTOF.Start();
            }
        }

        private void TimerCallbackTOF(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot. The work then moves off the UI thread.
            _timerTOF.Stop();
            Task.Run(CalculateTOFNow);
        }

        private void CalculateTOFNow()
        {
            // Starting from the current values means a run with no accepted triple leaves X, Y and
            // CircleRadius unchanged.
            var lastX = _x;
            var lastY = _y;
            var lastR = _circleRadius;
            var xList = new List<long>();
            var yList = new List<long>();
            var rList = new List<uint>();

            // GetCombinations returns every subset, and the filter keeps only those of size 3. For
            // example, 4 anchors give 16 subsets and 4 triples.
            foreach (var combination in GetCombinations(TOF).Where(c => c.Count() == 3))
            {
                var anchors = combination.ToArray();
                var anchor1 = anchors.ElementAt(0);
                var anchor2 = anchors.ElementAt(1);
                var anchor3 = anchors.ElementAt(2);
                var pos1 = anchor1.TOFPosition;
                var pos2 = anchor2.TOFPosition;
                var pos3 = anchor3.TOFPosition;
                var position = new TOFLib.TOFLibDotNet.t2DPosition();
                // The library writes the position through the ref argument and returns the radius.
                // A radius of uint.MaxValue or a coordinate of long.MinValue is rejected by the
                // check below.
                var radius = TOFLib.TOFLibDotNet.TOF_2DPosition(ref pos1, anchor1.TimeOfFlight, ref pos2, anchor2.TimeOfFlight, ref pos3, anchor3.TimeOfFlight, ref position);

                StaticLogger.LogDebug(GetType(), $"TOF - {RepetitionID} - x, y, r: {position.slwX}, {position.slwY}, {radius}");
                if (radius != uint.MaxValue && position.slwX != long.MinValue && position.slwY != long.MinValue &&
                    position.slwX >= RoomMinX && position.slwX <= RoomMaxX && position.slwY >= RoomMinY && position.slwY <= RoomMaxY)
                {
                    xList.Add(position.slwX);
                    yList.Add(position.slwY);
                    rList.Add(radius);
                }
            }

            if (xList.Any() && yList.Any() && rList.Any())
            {
                // The cast truncates toward zero. For example, accepted x values 100 and 103
                // average to 101.5 and give 101.
                lastX = (long)xList.Average();
                lastY = (long)yList.Average();
                lastR = rList.Average(c => c);

            }

            StaticLogger.LogDebug(GetType(), $"TOF - {RepetitionID} - X: {lastX} ({string.Join(", ", xList)})");
            StaticLogger.LogDebug(GetType(), $"TOF - {RepetitionID} - Y: {lastY} ({string.Join(", ", yList)})");
            StaticLogger.LogDebug(GetType(), $"TOF - {RepetitionID} - R: {lastR} ({string.Join(", ", rList)})");

            X = lastX;
            Y = lastY;
            CircleRadius = lastR;
        }

        /// <summary>
        /// No count check is made here. The need for at least three anchors is checked in
        /// CalculateTDOANow after filtering by master.
        /// </summary>
        public void CalculateTDOA()
        {
            NotifyOfPropertyChange(() => ExpanderHeader);
            _timerTDOA.Stop();
            _timerTDOA.Start();
        }

        private void TimerCallbackTDOA(object sender, EventArgs e)
        {
            _timerTDOA.Stop();
            Task.Run(CalculateTDOANow);
        }

        private void CalculateTDOANow()
        {
            // The master is the SynchronisedAnchorID of the first entry that has one. If it is not
            // found in Anchors, the run ends without touching X, Y or CircleRadius.
            var syncMasterAnchorID = TDOA.FirstOrDefault(c => !string.IsNullOrEmpty(c.SynchronisedAnchorID))?.SynchronisedAnchorID;
            var syncMaster = Anchors.FirstOrDefault(c => c.AnchorID == syncMasterAnchorID);

            if (syncMaster is null)
            {
                return;
            }

            var lastX = _x;
            var lastY = _y;
            var lastR = _circleRadius;
            // Only measurements synchronised to that same master are combined.
            var anchors = TDOA.Where(c => c.SynchronisedAnchorID == syncMaster.AnchorID).ToArray();
            if (anchors.Length > 2)
            {
                var xList = new List<long>();
                var yList = new List<long>();
                var rList = new List<ulong>();

                foreach (var combination in GetCombinations(anchors).Where(c =>
                {
                    var list = c as RangingAnchorClass[] ?? c.ToArray();
                    // A triple is kept only if its three anchors belong to three different
                    // KRTLSNode values. The as-cast falls back to ToArray because GetCombinations
                    // yields lazy sequences rather than arrays.
                    return list.Length == 3 && list.GroupBy(d => d.KRTLSNode).Count() == 3;
                }))
                {
                    var combinationArray = combination.ToArray();
                    var anchor1 = combinationArray[0];
                    var anchor2 = combinationArray[1];
                    var anchor3 = combinationArray[2];
                    // The master position goes first as the reference, followed by the three
                    // triple positions with their arrival times. The null buffers mean no line
                    // points are requested here.
                    var pos1 = syncMaster.TDOAPosition;
                    var pos2 = anchor1.TDOAPosition;
                    var pos3 = anchor2.TDOAPosition;
                    var pos4 = anchor3.TDOAPosition;
                    var position = new TDOALib.TDOALibDotNet.t2DPosition();

                    // An exception skips only the current triple, and breaks into an attached
                    // debugger.
                    try
                    {
                        var radius = TDOALib.TDOALibDotNet.TDOA_2DPosition(ref pos1, ref pos2, anchor1.TimeOfArrival, ref pos3, anchor2.TimeOfArrival, long.MinValue, ref pos4, anchor3.TimeOfArrival, long.MinValue, ref position, TDOAResolution, TDOABufferSize, null, null);

                        StaticLogger.LogDebug(GetType(), $"TDOA - {RepetitionID} - x, y, r: {position.slwX}, {position.slwY}, {radius}");
                        if (radius != ulong.MaxValue && position.slwX != long.MinValue && position.slwY != long.MinValue &&
                            position.slwX >= RoomMinX && position.slwX <= RoomMaxX && position.slwY >= RoomMinY && position.slwY <= RoomMaxY)
                        {
                            xList.Add(position.slwX);
                            yList.Add(position.slwY);
                            rList.Add(radius);
                        }
                    }
                    catch
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                    }
                }

                if (xList.Any() && yList.Any() && rList.Any())
                {
                    lastX = (long)xList.Average();
                    lastY = (long)yList.Average();
                    // The ulong radii are averaged through a cast to long.
                    lastR = rList.Average(c => (long)c);
            }

                // These read the properties before this run's assignment below, so the logged X, Y
                // and R are the previous values, followed by the accepted candidates.
                StaticLogger.LogDebug(GetType(), $"TDOA - {RepetitionID} - X: {X} ({string.Join(", ", xList)})");
                StaticLogger.LogDebug(GetType(), $"TDOA - {RepetitionID} - Y: {Y} ({string.Join(", ", yList)})");
                StaticLogger.LogDebug(GetType(), $"TDOA - {RepetitionID} - R: {CircleRadius} ({string.Join(", ", rList)})");
                
                X = lastX;
                Y = lastY;
                CircleRadius = lastR;
            }
        }

        public void CalculateAOA()
        {
            NotifyOfPropertyChange(() => ExpanderHeader);
            // Entries with AngleOfArrival equal to -360 are left out here, in CalculateAOANow and
            // in DrawAOALines. More than two of the remaining entries are required.
            if (AOA.Count(c => !(c.AngleOfArrival == -360)) > 2)
            {
                _timerAOA.Stop();
                _timerAOA.Start();
            }
        }

        private void TimerCallbackAOA(object sender, EventArgs e)
        {
            _timerAOA.Stop();
            Task.Run(CalculateAOANow);
        }

        private void CalculateAOANow()
        {
            var lastX = _x;
            var lastY = _y;
            var lastR = _circleRadius;
            var xList = new List<long>();
            var yList = new List<long>();
            var rList = new List<uint>();

            // Null entries, entries without X or Y and entries with angle -360 are filtered out
            // before triples are formed.
            foreach (var combination in GetCombinations(AOA.Where(c => c != null && c.X is not null && c.Y is not null && !(c.AngleOfArrival == -360))).Where(c => c.Count() == 3))
            {
                var anchors = combination.ToArray();
                var anchor1 = anchors[0];
                var anchor2 = anchors[1];
                var anchor3 = anchors[2];
                var pos1 = anchor1.AOAPosition;
                var pos2 = anchor2.AOAPosition;
                var pos3 = anchor3.AOAPosition;
                var position = new AOALib.AOALibDotNet.t2DPosition();
                
                try
                {
                    // Each anchor contributes its position, its OrientationAngle and its
                    // AngleOfArrival. The same acceptance rules as for TOF follow.
                    var radius = AOALib.AOALibDotNet.AOA_2DPosition(ref pos1, anchor1.OrientationAngle, anchor1.AngleOfArrival, ref pos2, anchor2.OrientationAngle, anchor2.AngleOfArrival, ref pos3, anchor3.OrientationAngle, anchor3.AngleOfArrival, ref position);

                    StaticLogger.LogDebug(GetType(), $"AOA - {RepetitionID} - x, y, r: {position.slwX}, {position.slwY}, {radius}");
                    if (radius != uint.MaxValue && position.slwX != long.MinValue && position.slwY != long.MinValue &&
                        position.slwX >= RoomMinX && position.slwX <= RoomMaxX && position.slwY >= RoomMinY && position.slwY <= RoomMaxY)
                    {
                        xList.Add(position.slwX);
                        yList.Add(position.slwY);
                        rList.Add(radius);
                    }
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }

            if (xList.Any() && yList.Any() && rList.Any())
            {
                lastX = (long)xList.Average();
                lastY = (long)yList.Average();
                lastR = rList.Average(c => c);
            }

            StaticLogger.LogDebug(GetType(), $"AOA - {RepetitionID} - X: {X} ({string.Join(", ", xList)})");
            StaticLogger.LogDebug(GetType(), $"AOA - {RepetitionID} - Y: {Y} ({string.Join(", ", yList)})");
            StaticLogger.LogDebug(GetType(), $"AOA - {RepetitionID} - R: {CircleRadius} ({string.Join(", ", rList)})");
            
            X = lastX;
            Y = lastY;
            CircleRadius = lastR;
        }

        /// <summary>
        /// Uses the same master lookup and triple filter as CalculateTDOANow, but passes two point
        /// buffers to the library. Lines are added only for triples whose position passes the
        /// acceptance check. _draw is called once after the loop, and only when at least three
        /// anchors remain.
        /// </summary>
        private void DrawTDOALines()
        {
            var syncMasterAnchorID = TDOA.FirstOrDefault(c => !string.IsNullOrEmpty(c.SynchronisedAnchorID))?.SynchronisedAnchorID;
            var syncMaster = Anchors.FirstOrDefault(c => c.AnchorID == syncMasterAnchorID);

            if (syncMaster is null)
            {
                return;
            }

            var anchors = TDOA.Where(c => c.SynchronisedAnchorID == syncMaster.AnchorID).ToArray();
            if (anchors.Length > 2)
            {
                foreach (var combination in GetCombinations(anchors).Where(c =>
                {
                    var list = c as RangingAnchorClass[] ?? c.ToArray();
                    return list.Length == 3 && list.GroupBy(d => d.KRTLSNode).Count() == 3;
                }))
                {
                    var combinationArray = combination.ToArray();
                    var anchor1 = combinationArray[0];
                    var anchor2 = combinationArray[1];
                    var anchor3 = combinationArray[2];
                    var pos1 = syncMaster.TDOAPosition;
                    var pos2 = anchor1.TDOAPosition;
                    var pos3 = anchor2.TDOAPosition;
                    var pos4 = anchor3.TDOAPosition;
                    var position = new TDOALib.TDOALibDotNet.t2DPosition();

                    try
                    {
                        // Fresh buffers are allocated for every triple, because the library fills
                        // them for that triple's anchor pairs.
                        var buffers21 = new TDOALib.TDOALibDotNet.t2DPosition[TDOABufferSize];
                        var buffers31 = new TDOALib.TDOALibDotNet.t2DPosition[TDOABufferSize];
                        var radius = TDOALib.TDOALibDotNet.TDOA_2DPosition(ref pos1, ref pos2, anchor1.TimeOfArrival, ref pos3, anchor2.TimeOfArrival, long.MinValue, ref pos4, anchor3.TimeOfArrival, long.MinValue, ref position, TDOAResolution, TDOABufferSize, buffers21, buffers31);
                        
                        if (radius != ulong.MaxValue && position.slwX != long.MinValue && position.slwY != long.MinValue &&
                            position.slwX >= RoomMinX && position.slwX <= RoomMaxX && position.slwY >= RoomMinY && position.slwY <= RoomMaxY)
                        {
                            // Lines from every accepted triple are added to the same collection.
                            // Additions go through OnUIThread because the collection is bound to
                            // the view.
                            var polylines = TDOA_AOA_Polylines ??= new BindableCollection<PointCollection>();
                            
                            // A line for a pair is added only when the two nodes' MAC address
                            // strings differ.
                            if (!anchor1.KRTLSNode.MACAddressAsString.Equals(anchor2.KRTLSNode.MACAddressAsString))
                            {
                                // Draw line 1->2
                                var polyLine = new List<Point>();
                                // Indices 100 to 199 come first, then 0 to 99, and each point is
                                // kept only inside the room bounds. For example, buffer point 150
                                // precedes buffer point 0 in the polyline.
                                polyLine.AddRange(buffers21.Skip(100).Take(100).Where(c => c.slwX >= RoomMinX && c.slwX <= RoomMaxX && c.slwY >= RoomMinY && c.slwY <= RoomMaxY).Select(c => new Point(c.slwX, c.slwY)));
                                polyLine.AddRange(buffers21.Take(100).Where(c => c.slwX >= RoomMinX && c.slwX <= RoomMaxX && c.slwY >= RoomMinY && c.slwY <= RoomMaxY).Select(c => new Point(c.slwX, c.slwY)));
                                OnUIThread(() => { polylines.Add(new PointCollection(polyLine)); });
                            }
                            if (!anchor1.KRTLSNode.MACAddressAsString.Equals(anchor3.KRTLSNode.MACAddressAsString))
                            {
                                // Draw line 1->3
                                var polyLine = new List<Point>();
                                // Same layout as the 1->2 line, built from the buffer for anchors
                                // 1 and 3.
                                polyLine.AddRange(buffers31.Skip(100).Take(100).Where(c => c.slwX >= RoomMinX && c.slwX <= RoomMaxX && c.slwY >= RoomMinY && c.slwY <= RoomMaxY).Select(c => new Point(c.slwX, c.slwY)));
                                polyLine.AddRange(buffers31.Take(100).Where(c => c.slwX >= RoomMinX && c.slwX <= RoomMaxX && c.slwY >= RoomMinY && c.slwY <= RoomMaxY).Select(c => new Point(c.slwX, c.slwY)));
                                OnUIThread(() => { polylines.Add(new PointCollection(polyLine)); });
                            }
                        }
                    }
                    catch
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                    }
                }

                _draw?.Invoke(this);
            }
        }

        private void DrawAOALines()
        {
            // Unlike the TDOA drawing, this builds one segment per usable anchor and does not form
            // triples.
            var polylines = TDOA_AOA_Polylines ??= new BindableCollection<PointCollection>();

            foreach (var anchor in AOA.Where(c => c != null && c.X is not null && c.Y is not null && !(c.AngleOfArrival == -360)))
            {
                int x1, y1;
                x1 = anchor.X is null ? -1 : anchor.X.GetValueOrDefault();
                y1 = anchor.Y is null ? -1 : anchor.Y.GetValueOrDefault();
                
                var length = 200;
                // The direction in degrees is OrientationAngle minus AngleOfArrival. For example,
                // 90 - 30 = 60 degrees, so a 200-unit segment from (0, 0) ends at about (100,
                // 173.2).
                var aoa = anchor.OrientationAngle - anchor.AngleOfArrival;
                var x2 = x1 + length * Math.Cos(aoa * Math.PI / 180);
                var y2 = y1 + length * Math.Sin(aoa * Math.PI / 180);

                List<Point> polyLine = new List<Point>() {new Point(x1, y1), new Point(x2, y2)};

                OnUIThread(() => { polylines.Add(new PointCollection(polyLine)); });
            }
            
            // Called even when no anchor qualified, so an empty collection may be drawn.
            _draw?.Invoke(this);
        }

        internal static IEnumerable<IEnumerable<T>> GetCombinations<T>(IEnumerable<T> list)
        {
            // The input is copied to a list, so the subsets reflect the items at the time of the
            // call.
            var internalList = list.ToList();
            // Each mask m from 0 to 2^n - 1 selects the items whose bit is set. With n = 3, m = 5
            // (binary 101) picks items 0 and 2, and m = 0 yields the empty set. The subset count
            // doubles with every item. Inner sequences are lazy and re-read the copied list on
            // each enumeration.
            return Enumerable.Range(0, 1 << internalList.Count).Select(m => Enumerable.Range(0, internalList.Count).Where(i => (m & (1 << i)) != 0).Select(i => internalList[i]));
        }
    }
}

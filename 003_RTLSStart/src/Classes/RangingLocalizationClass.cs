/*
 * Keeps one tracked item's position estimate and recomputes it from its ranging repetitions using
 * time of flight, time difference of arrival or angle of arrival. Each Calculate method refreshes
 * the header and restarts a 500 ms dispatcher timer. A burst of calls therefore produces one
 * computation, run on a thread-pool task after the last call. Each computation solves anchor
 * groups through the native library, keeps the results that pass its checks and averages them into
 * X and Y. It then invokes the reevaluateHistory callback.
 */
using TDOALib;
using TOFLib;
using AOALib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using MahApps.Metro.IconPacks;
using RTLSStart.Interfaces;
using RTLSStart.Log;

namespace RTLSStart.Classes
{
	[DebuggerDisplay( "Localization: MessageFormat: {" + nameof( MessageFormat ) + "} - " + nameof( LocalizationID ) + ": {" + nameof( LocalizationID ) + "}" )]
	public class RangingLocalizationClass : PropertyChangedBase
	{
		#region " Properties "
		private int? _x = null;

		/// <summary>
		/// Set returns true only when the value actually changed, so Visibility and ExpanderHeader
		/// are re-notified only on real changes. X stays null until a computation succeeds.
		/// </summary>
		public int? X { get { return this._x; } set { if ( this.Set( ref this._x, value ) ) { this.NotifyOfPropertyChange( () => this.Visibility ); this.NotifyOfPropertyChange( () => this.ExpanderHeader ); } } }

		private int? _y = null;

		public int? Y { get { return this._y; } set { if ( this.Set( ref this._y, value ) ) { this.NotifyOfPropertyChange( () => this.Visibility ); this.NotifyOfPropertyChange( () => this.ExpanderHeader ); } } }


		/// <summary>
		/// The bounds reach 25% past the room on each side. For example, roomX 400 gives -100 to
		/// 500. Only TDOA and AOA results are checked against them.
		/// </summary>
		public double RoomMinX { get; }
		public double RoomMaxX { get; }
		public double RoomMinY { get; }
		public double RoomMaxY { get; }


		/// <summary>
		/// Visible only when ShowHistory is on and both coordinates exist, so an item that has
		/// never been located stays hidden.
		/// </summary>
		public Visibility Visibility => this._showHistory && this._x.HasValue && this._y.HasValue ? Visibility.Visible : Visibility.Collapsed;


		public BindableCollection<RangingAnchorClass> Anchors { get; }

		public BindableCollection<RangingRepetitionClass> RangingRepetitions { get; } = new BindableCollection<RangingRepetitionClass>();


		public MessageFormat MessageFormat { get; }

		public uint LocalizationID { get; }

		private SolidColorBrush _color = Brushes.Black;

		public SolidColorBrush Color { get { return this._color; } set { this.Set( ref this._color, value, nameof( this.Color ) ); } }


		/// <summary>
		/// Computed on each read, so a change in RangingRepetitions.Count appears only when a
		/// Calculate method or a coordinate change raises the notification.
		/// </summary>
		public string ExpanderHeader => $"{this.LocalizationID} (Items: {this.RangingRepetitions.Count}, X: {this._x} cm, Y: {this._y} cm) // {this.MessageFormat}";

		private bool _showCircles = false;

		/// <summary>
		/// Pushes the new flag to every current repetition, but only when the value changed.
		/// Repetitions added later are not updated here.
		/// </summary>
		public bool ShowCircles { get { return this._showCircles; } set { if ( this.Set( ref this._showCircles, value, nameof( this.ShowCircles ) ) ) { this.RangingRepetitions.Apply( c => c.ShowCircles = this._showCircles ); } } }


		private bool _showHistory = false;

		public bool ShowHistory { get { return this._showHistory; } set { if ( this.Set( ref this._showHistory, value, nameof( this.ShowHistory ) ) ) this.NotifyOfPropertyChange( () => this.Visibility ); } }
		#endregion


		#region " Constructor "
		/// <summary>
		/// Invoked at the end of a computation with ?. and the returned Task is not awaited, so a
		/// null callback is simply skipped.
		/// </summary>
		private readonly Func<Task> _reevaluateHistory;

		public RangingLocalizationClass( BindableCollection<RangingAnchorClass> anchors, MessageFormat messageFormat, uint localizationID, int roomX, int roomY, SolidColorBrush color, Func<Task> reevaluateHistory )
		{
			// Parameterized
			this.Anchors = anchors;
			this.MessageFormat = messageFormat;
			this.LocalizationID = localizationID;
			this.RoomMinX = -0.25 * roomX;
			this.RoomMaxX = 1.25 * roomX;
			this.RoomMinY = -0.25 * roomY;
			this.RoomMaxY = 1.25 * roomY;
			this.Color = color;
			this._reevaluateHistory = reevaluateHistory;

			// TOF
			this._timerTOF = new DispatcherTimer( TimeSpan.FromMilliseconds( 500 ), DispatcherPriority.Normal, this.CallbackTOF, Application.Current.Dispatcher ) { IsEnabled = false };

			// TDOA
			this._timerTDOA = new DispatcherTimer( TimeSpan.FromMilliseconds( 500 ), DispatcherPriority.Normal, this.CallbackTDOA, Application.Current.Dispatcher ) { IsEnabled = false };

			// AOA
			this._timerAOA = new DispatcherTimer( TimeSpan.FromMilliseconds( 500 ), DispatcherPriority.Normal, this.CallbackAOA, Application.Current.Dispatcher ) { IsEnabled = false };
		}
		#endregion


		#region " TOF "
		private readonly DispatcherTimer _timerTOF;

		/// <summary>
		/// Stopping and then starting resets the 500 ms interval. Calls closer together than that
		/// keep postponing the computation, which acts as a debounce.
		/// </summary>
		public void CalculateTOF()
		{
			this.NotifyOfPropertyChange( () => this.ExpanderHeader );
			this._timerTOF.Stop();
			this._timerTOF.Start();
		}

		/// <summary>
		/// Stopping first makes the timer fire once per restart. The calculation moves to the
		/// thread pool so the UI thread is not blocked. X and Y are then set from that pool thread.
		/// </summary>
		private void CallbackTOF( object sender, EventArgs e )
		{
			this._timerTOF.Stop();
			Task.Run( this.CalculateTOFNow );
		}

		private void CalculateTOFNow()
		{
			// Groups all TOF entries by anchor across repetitions and averages each anchor's time
			// of flight. For example, readings of 100 and 110 give 105.
			var ranges = this.RangingRepetitions.Where( c => c.TOF.Any() ).SelectMany( c => c.TOF ).GroupBy( c => c ).Select( c => new { Anchor = c.Key, TimeOfFlight = c.Average( d => d.TimeOfFlight ) } ).ToList();
			// At least three anchors are needed for a triple. Otherwise X, Y, the log and the
			// history callback are all left untouched.
			if ( ranges.Count > 2 )
			{
				var xs = new List<long>();
				var ys = new List<long>();

				foreach ( var c in RangingRepetitionClass.GetCombinations( ranges.Select( d => d.Anchor ) ).Where( c => c.Count() == 3 ) )
				{
					var anchors = c.ToList();
					var anchor0 = anchors[ 0 ];
					var anchor1 = anchors[ 1 ];
					var anchor2 = anchors[ 2 ];
					var position0 = anchor0.TOFPosition;
					var position1 = anchor1.TOFPosition;
					var position2 = anchor2.TOFPosition;
					// The double average is truncated to uint. A missing anchor becomes the
					// uint.MaxValue marker, which makes the check below skip the triple.
					var timeOfFlight0 = ( uint )( ranges.FirstOrDefault( d => d.Anchor.AnchorID == anchor0.AnchorID ) ?.TimeOfFlight ?? uint.MaxValue );
					var timeOfFlight1 = ( uint )( ranges.FirstOrDefault( d => d.Anchor.AnchorID == anchor1.AnchorID ) ?.TimeOfFlight ?? uint.MaxValue );
					var timeOfFlight2 = ( uint )( ranges.FirstOrDefault( d => d.Anchor.AnchorID == anchor2.AnchorID ) ?.TimeOfFlight ?? uint.MaxValue );
					var position = new TOFLibDotNet.t2DPosition();
					// The check also rejects a triple when the library returns uint.MaxValue or
					// either coordinate is long.MinValue.
					if ( timeOfFlight0 != uint.MaxValue && timeOfFlight1 != uint.MaxValue && timeOfFlight2 != uint.MaxValue && TOFLibDotNet.TOF_2DPosition( ref position0, timeOfFlight0, ref position1, timeOfFlight1, ref position2, timeOfFlight2, ref position ) != uint.MaxValue && position.slwX != long.MinValue && position.slwY != long.MinValue )
					{
						xs.Add( position.slwX );
						ys.Add( position.slwY );
					}
				}

				// If no triple succeeds, X and Y keep their previous values, but logging and the
				// history callback still run.
				if ( xs.Any() && ys.Any() )
				{
					// The averages are truncated to int. For example, 101 and 104 average to 102.5
					// and become 102.
					this.X = ( int )xs.Average();
					this.Y = ( int )ys.Average();
				}
				StaticLogger.LogDebug( this.GetType(), $"TOF - {this.LocalizationID} - X: {this.X} ({string.Join( ", ", xs )})" );
				StaticLogger.LogDebug( this.GetType(), $"TOF - {this.LocalizationID} - Y: {this.Y} ({string.Join( ", ", ys )})" );

				_reevaluateHistory?.Invoke();
			}
		}
		#endregion

		#region " TDOA "
		private readonly DispatcherTimer _timerTDOA;

		public void CalculateTDOA()
		{
			this.NotifyOfPropertyChange( () => this.ExpanderHeader );
			this._timerTDOA.Stop();
			this._timerTDOA.Start();
		}

		private void CallbackTDOA( object sender, EventArgs e )
		{
			this._timerTDOA.Stop();
			Task.Run( this.CalculateTDOANow );
		}

		private void CalculateTDOANow()
		{
			var tdoaSyncAnchors = this.RangingRepetitions.Where( c => c.TDOA.Any() ).SelectMany( c => c.TDOA ).Where( c => !string.IsNullOrEmpty( c.SynchronisedAnchorID ) ).ToList();
			// More than one distinct sync anchor only breaks into an attached debugger. The first
			// entry's sync anchor is used regardless.
			if ( tdoaSyncAnchors.GroupBy( c => c.SynchronisedAnchorID ).ToList().Count > 1 )
			{
				if ( Debugger.IsAttached )
					Debugger.Break();
			}
			var syncAnchorID = tdoaSyncAnchors.FirstOrDefault() ?.SynchronisedAnchorID;
			if ( syncAnchorID != null )
			{
				// The master is looked up by ID in Anchors. With no match, nothing is computed,
				// logged or reevaluated.
				var syncMaster = this.Anchors.FirstOrDefault( c => c.AnchorID == syncAnchorID );
				if ( syncMaster != null )
				{
					foreach ( var repetition in this.RangingRepetitions )
					{
						var slaveAnchors = repetition.TDOA.Where( c => c.SynchronisedAnchorID == syncMaster.AnchorID ).ToList();
						// Each repetition needs at least two anchors synced to the master to form
						// a pair.
						if ( slaveAnchors.Count > 1 )
						{
							foreach ( var combination in RangingRepetitionClass.GetCombinations( slaveAnchors ).Where( c => c.Count() == 2 ) )
							{
								// Ordering by AnchorID stores each pair under the lower ID first,
								// so a reversed pair never becomes a second entry.
								var anchors = combination.OrderBy( c => c.AnchorID ).ToList();
								var anchor0 = anchors[ 0 ];
								var anchor1 = anchors[ 1 ];
								var masterPosition = syncMaster.TDOAPosition;
								var position0 = anchor0.TDOAPosition;
								var position1 = anchor1.TDOAPosition;
								// Pairs already stored are skipped. Results accumulate in
								// repetition.TDOAs and are reused on later runs.
								if ( !repetition.TDOAs.ContainsKey( anchor0 ) || ( !repetition.TDOAs[ anchor0 ].ContainsKey( anchor1 ) ) )
								{
									var result = TDOALibDotNet.TDOA_GetDistanceOfArrivalDifference( ref masterPosition, ref position0, anchor0.TimeOfArrival, ref position1, anchor1.TimeOfArrival );
									// long.MinValue from the library means no difference could be
									// computed, so nothing is stored.
									if ( result != long.MinValue )
									{
										if ( repetition.TDOAs.ContainsKey( anchor0 ) )
										{
											if ( repetition.TDOAs[ anchor0 ].ContainsKey( anchor1 ) )
											{
												if ( Debugger.IsAttached )
													Debugger.Break();
											}
											else
											{
												repetition.TDOAs[ anchor0 ][ anchor1 ] = result;
											}
										}
										else
										{
											repetition.TDOAs[ anchor0 ] = new Dictionary<RangingAnchorClass, long>() { { anchor1, result } };
										}
									}
								}
							}
						}
					}
					// For each first anchor, averages its stored differences to each partner
					// across all repetitions. For example, A to B values of 30 and 50 give 40.
					var data = this.RangingRepetitions.Where( c => c.TDOAs.Any() ).SelectMany( c => c.TDOAs ).GroupBy( c => c.Key ).Select( c => new { c.Key, Values = c.SelectMany( d => d.Value ) } ).Select( c => new { Anchor = c.Key, Anchors = c.Values.GroupBy( d => d.Key ).Select( d => new { Anchor = d.Key, AverageTDOA = d.Average( e => e.Value ) } ).ToList() } ).Select( c => new { c.Anchor, Anchors = c.Anchors.ToList() } ).ToList();
					var xs = new List<long>();
					var ys = new List<long>();
					var heps = new List<ulong>();
					foreach ( var item in data )
					{
						var i = 0;
						var count = item.Anchors.Count;
						// Partners are consumed in consecutive pairs, not all combinations. With
						// three partners, only the first two are solved and the third is ignored.
						while ( count > 1 )
						{
							var anchor1 = item.Anchors[ i++ ];
							var anchor2 = item.Anchors[ i++ ];
							count--; count--;
							var masterPosition = syncMaster.TDOAPosition;
							var position = item.Anchor.TDOAPosition;
							var position1 = anchor1.Anchor.TDOAPosition;
							var position2 = anchor2.Anchor.TDOAPosition;
							var calculatedPosition = new TDOALibDotNet.t2DPosition();
							var tmm = TDOALibDotNet.TDOA_2DPosition( ref masterPosition, ref position, item.Anchor.TimeOfArrival, ref position1, anchor1.Anchor.TimeOfArrival, ( long )anchor1.AverageTDOA, ref position2, anchor2.Anchor.TimeOfArrival, ( long )anchor2.AverageTDOA, ref calculatedPosition, 10, 200, null, null );
							// A result is kept only if the return value is not ulong.MaxValue,
							// both coordinates differ from long.MinValue and the point lies inside
							// the widened room bounds.
							if ( tmm != ulong.MaxValue && calculatedPosition.slwX != long.MinValue && calculatedPosition.slwY != long.MinValue && calculatedPosition.slwX >= this.RoomMinX && calculatedPosition.slwX <= this.RoomMaxX && calculatedPosition.slwY >= this.RoomMinY && calculatedPosition.slwY <= this.RoomMaxY )
							{
								xs.Add( calculatedPosition.slwX );
								ys.Add( calculatedPosition.slwY );
								heps.Add( tmm );
							}
						}
					}
					// The three lists grow together, so this condition holds exactly when at least
					// one position was accepted.
					if ( xs.Any() && ys.Any() && heps.Any() )
					{
						this.X = ( int )xs.Average();
						this.Y = ( int )ys.Average();
					}
					StaticLogger.LogDebug( this.GetType(), $"TDOA - {this.LocalizationID} - X: {this.X} ({string.Join( ", ", xs )})" );
					StaticLogger.LogDebug( this.GetType(), $"TDOA - {this.LocalizationID} - Y: {this.Y} ({string.Join( ", ", ys )})" );

					_reevaluateHistory?.Invoke();
				}
			}
		}
		#endregion


		#region " AOA "
		private readonly DispatcherTimer _timerAOA;

		public void CalculateAOA()
		{
			this.NotifyOfPropertyChange( () => this.ExpanderHeader );
			this._timerAOA.Stop();
			this._timerAOA.Start();
		}

		private void CallbackAOA( object sender, EventArgs e )
		{
			this._timerAOA.Stop();
			Task.Run( this.CalculateAOANow );
		}

		private void CalculateAOANow()
		{
			// Drops entries that lack X or Y or have an angle of -360, then averages each entry's
			// angle across repetitions and truncates it to short.
			var aoa = this.RangingRepetitions.Where( c => c.AOA.Any() ).SelectMany( c => c.AOA ).Where( c => c.X.HasValue && c.Y.HasValue && c.AngleOfArrival != -360 ).Select( c => c ).GroupBy( c => c ).Select( c => new { c.Key, AverageAoA = ( short )c.Average( d => d.AngleOfArrival ) } ).ToList();
			var xs = new List<long>();
			var ys = new List<long>();
			var rs = new List<uint>();
			// Only three-element combinations are solved. With fewer than three usable entries, X
			// and Y stay unchanged.
			foreach ( var c in RangingRepetitionClass.GetCombinations( aoa ).Where( c => c.Count() == 3 ) )
			{
				var aoas = c.ToArray();
				var first = aoas[ 0 ];
				var second = aoas[ 1 ];
				var third = aoas[ 2 ];
				var firstPosition = first.Key.AOAPosition;
				var secondPosition = second.Key.AOAPosition;
				var thirdPosition = third.Key.AOAPosition;
				var resultPosition = new AOALibDotNet.t2DPosition();
				// An exception from one triple is swallowed after an optional debugger break, so
				// the remaining triples are still tried.
				try
				{
					var r = AOALibDotNet.AOA_2DPosition( ref firstPosition, first.Key.OrientationAngle, first.AverageAoA, ref secondPosition, second.Key.OrientationAngle, second.AverageAoA, ref thirdPosition, third.Key.OrientationAngle, third.AverageAoA, ref resultPosition );
					// Logs every raw result before it is checked, including rejected ones.
					StaticLogger.LogDebug( this.GetType(), $"AOA - {this.LocalizationID} - x, y, r: {resultPosition.slwX}, {resultPosition.slwY}, {r}" );
					// Uses the same acceptance rule as TDOA, with uint.MaxValue as the failure
					// value and the same room bounds.
					if ( r != uint.MaxValue && resultPosition.slwX != long.MinValue && resultPosition.slwY != long.MinValue && resultPosition.slwX >= this.RoomMinX && resultPosition.slwX <= this.RoomMaxX && resultPosition.slwY >= this.RoomMinY && resultPosition.slwY <= this.RoomMaxY )
					{
						xs.Add( resultPosition.slwX );
						ys.Add( resultPosition.slwY );
						rs.Add( r );
					}
				}
				catch
				{
					if ( Debugger.IsAttached )
						Debugger.Break();
				}
			}
			if ( xs.Any() && ys.Any() && rs.Any() )
			{
				this.X = ( int )xs.Average();
				this.Y = ( int )ys.Average();
			}

			StaticLogger.LogDebug( this.GetType(), $"AOA - {this.LocalizationID} - X: {this.X} ({string.Join( ", ", xs )})" );
			StaticLogger.LogDebug( this.GetType(), $"AOA - {this.LocalizationID} - Y: {this.Y} ({string.Join( ", ", ys )})" );

			// Unlike TOF and TDOA, AOA always reaches the history callback, even when no position
			// was found.
			_reevaluateHistory?.Invoke();
		}
		#endregion
	}
}

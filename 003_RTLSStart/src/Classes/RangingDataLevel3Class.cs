/*
 * Gathers the TOF, TDOA and AOA measurement records for one anchor under a localization and keeps
 * running averages of them for the tree view. Each collection raises CollectionChanged on every
 * add, remove or reset. The matching handler then recomputes its averages from the whole
 * collection and publishes them through setters that notify on every call. The TOF average rejects
 * outliers measured against the previous average, and the angle average skips records whose angle
 * is -360.
 */
using System;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

namespace RTLSStart.Classes
{
    public class RangingDataLevel3Class : PropertyChangedBase
    {
        private double _averageDistance;
        private double _averageReceivePowerTDOA;
        private double _averageReceivePowerAOA;
        private double _averageAngleOfArrival;

        public RangingDataLevel3Class(IEnumerable<byte> anchorID)
        {
            // Each byte becomes two uppercase hex digits joined by dashes, so {0x0A, 0xFF} gives
            // "0A-FF". A null sequence gives an empty string.
            AnchorID =
                string.Join("-",
                    anchorID?.Select(c => $"{c:X2}") ?? Enumerable.Empty<string>());

            RangingDataTOF.CollectionChanged += RangingDataTOF_CollectionChanged;
            RangingDataTDOA.CollectionChanged += RangingDataTDOA_CollectionChanged;
            RangingDataAOA.CollectionChanged += RangingDataAOA_CollectionChanged;
        }

        ~RangingDataLevel3Class()
        {
            RangingDataTOF.CollectionChanged -= RangingDataTOF_CollectionChanged;
            RangingDataTDOA.CollectionChanged -= RangingDataTDOA_CollectionChanged;
            RangingDataAOA.CollectionChanged -= RangingDataAOA_CollectionChanged;
        }

        void RangingDataTOF_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The filter uses the average from before this change, and only records within 40 of
            // it survive. The filtered average is used when there are more than 3 records and more
            // than 2 survivors. Otherwise the plain average of all records is used, which is 0
            // when the collection is empty. Example: records 5, 6 and 7 give 6; adding 200 makes
            // four records, the filter keeps 5, 6 and 7, and the average stays 6.
            var extremwertfreieBereich =
                RangingDataTOF.Where(c => (Math.Abs(c.Distance - AverageDistance) < 40)).ToArray();
            AverageDistance = RangingDataTOF.Count > 3 && extremwertfreieBereich.Length > 2
                ? extremwertfreieBereich.Average(c => c.Distance)
                : RangingDataTOF.Select(c => c.Distance).DefaultIfEmpty().Average();
        }

        void RangingDataTDOA_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An empty collection (after a Reset or a removal of the last item) gives 0.
            AverageReceivePowerTDOA = RangingDataTDOA.Select(c => c.ReceivePower).DefaultIfEmpty().Average();
        }

        void RangingDataAOA_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AverageReceivePowerAOA = RangingDataAOA.Select(c => c.ReceivePower).DefaultIfEmpty().Average();
            // Records whose angle is exactly -360 are left out, so angles 10, -360 and 20 average
            // to 15. If every record has -360, the plain average gives -360, and an empty
            // collection gives 0.
            var extremwertfreieBereich = RangingDataAOA.Where(c => c.AngleOfArrival != -360).ToArray();
            AverageAngleOfArrival = extremwertfreieBereich.Length != 0
                ? extremwertfreieBereich.Average(c => c.AngleOfArrival)
                : RangingDataAOA.Select(c => c.AngleOfArrival).DefaultIfEmpty().Average(c => c);
        }

        /// <summary>
        /// Gets the anchor identifier.
        /// </summary>
        /// <value>The anchor identifier.</value>
        public string AnchorID { get; }

        public double AverageDistance
        {
            get => _averageDistance;
            set
            {
                // Like the other average setters, it stores and notifies without checking whether
                // the value changed.
                _averageDistance = value;

                NotifyOfPropertyChange(nameof(AverageDistance));
            }
        }

        public double AverageReceivePowerTDOA
        {
            get => _averageReceivePowerTDOA;
            set
            {
                _averageReceivePowerTDOA = value;
                NotifyOfPropertyChange(nameof(AverageReceivePowerTDOA));
            }
        }

        public double AverageReceivePowerAOA
        {
            get => _averageReceivePowerAOA;
            set
            {
                _averageReceivePowerAOA = value;
                NotifyOfPropertyChange(nameof(AverageReceivePowerAOA));
            }
        }

        public double AverageAngleOfArrival
        {
            get => _averageAngleOfArrival;
            set
            {
                _averageAngleOfArrival = value;
                NotifyOfPropertyChange(nameof(AverageAngleOfArrival));
            }
        }

        public BindableCollection<RangingDataTOFClass> RangingDataTOF { get; } =
            new BindableCollection<RangingDataTOFClass>();

        public BindableCollection<RangingDataTDOAClass> RangingDataTDOA { get; } =
            new BindableCollection<RangingDataTDOAClass>();

        public BindableCollection<RangingDataAOAClass> RangingDataAOA { get; } =
            new BindableCollection<RangingDataAOAClass>();
    }
}

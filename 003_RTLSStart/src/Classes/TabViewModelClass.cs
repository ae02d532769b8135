/*
 * Declares the abstract Screen base for tabs, with abstract name, abbreviation and busy members,
 * plus an empty subclass that marks option tabs. Two comparers sort tab view-model types by rank
 * in a fixed list, one list for main tabs and one for option tabs.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using RTLSLib;
using RTLSStart.ViewModels;

namespace RTLSStart.Classes
{
    public abstract class TabViewModelClass : Screen
    {
        public abstract string Abbreviation { get; set; }
        public abstract string DisplayName { get; set; }
        public abstract bool IsBusy { get; set; }
        /// <summary>
        /// Both flags default to true, and subclasses may override them.
        /// </summary>
        public virtual bool ShowTab { get; set; } = true;
        public virtual bool IsEnabled { get; set; } = true;
    }

    public abstract class OptionTabViewModelClass : TabViewModelClass { }

    public class TabViewModelComparer : IComparer<System.Type>
    {
        /// <summary>
        /// A type's position in this list is its sort rank, so Connect comes first and RangingData
        /// comes last.
        /// </summary>
        private readonly List<System.Type> _typesInOrder = new List<System.Type>
        {
            typeof(TabConnectViewModel),
            typeof(TabConfigurationViewModel),
            typeof(TabBackboneViewModel),
            typeof(TabRangeConfigurationViewModel),
            typeof(TabTransponderViewModel),
            typeof(TabRangingDataViewModel)
        };
        
        public int Compare(System.Type x, System.Type y)
        {
            var xIndex = _typesInOrder.IndexOf(x);
            var yIndex = _typesInOrder.IndexOf(y);

            // A type missing from the list gets int.MaxValue, so it sorts after every listed type.
            // Two unlisted types compare as equal. For example, Compare(TabConfigurationViewModel,
            // TabConnectViewModel) compares 1 with 0 and returns a positive value.
            if (xIndex == -1)
                xIndex = int.MaxValue;

            if (yIndex == -1)
                yIndex = int.MaxValue;

            return xIndex.CompareTo(yIndex);
        }
    }

    /// <summary>
    /// Works the same way as TabViewModelComparer, but ranks the option tabs: RangingDataVisual
    /// first, then Scan, then any unlisted type.
    /// </summary>
    public class OptionTabViewModelComparer : IComparer<System.Type>
    {
        private readonly List<System.Type> _typesInOrder = new List<System.Type>
        {
            typeof(TabRangingDataVisualViewModel),
            typeof(TabScanViewModel)
        };
        
        public int Compare(System.Type x, System.Type y)
        {
            var xIndex = _typesInOrder.IndexOf(x);
            var yIndex = _typesInOrder.IndexOf(y);

            if (xIndex == -1)
                xIndex = int.MaxValue;

            if (yIndex == -1)
                yIndex = int.MaxValue;

            return xIndex.CompareTo(yIndex);
        }
    }
}

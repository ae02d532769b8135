/*
 * Observable settings for one ranging group. The group number is fixed at construction and may be
 * null. The record also holds switches for whether TOF, TDOA and AOA are done, a single Anchor and
 * a bindable Anchors collection. The switches and Anchor go through Set, so bindings hear only of
 * real changes.
 */
using Caliburn.Micro;

namespace RTLSStart.Classes
{
    internal class RangingGroupClass : PropertyChangedBase
    {
        private bool _doTOF;
        private bool _doTDOA;
        private bool _doAoa;
        private RangingAnchorClass _anchor;

        public uint? GroupNumber { get; }

        public bool DoTOF
        {
            get => _doTOF;
            set => Set(ref _doTOF, value);
        }

        public bool DoTDOA
        {
            get => _doTDOA;
            set => Set(ref _doTDOA, value);
        }

        public bool DoAOA
        {
            get => _doAoa;
            set => Set(ref _doAoa, value);
        }

        public RangingAnchorClass Anchor
        {
            get => _anchor;
            set => Set(ref _anchor, value);
        }

        public BindableCollection<RangingAnchorClass> Anchors { get; } = new BindableCollection<RangingAnchorClass>();

        public RangingGroupClass(uint? groupNumber)
        {
            GroupNumber = groupNumber;
        }
    }
}

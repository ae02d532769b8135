/*
 * Second level of the tree: one localization ID, fixed at construction, with the third-level
 * per-anchor nodes collected in Anchors.
 */
using Caliburn.Micro;

namespace RTLSStart.Classes
{
    public class RangingDataLevel2Class : PropertyChangedBase
    {
        public RangingDataLevel2Class(uint localizationID)
        {
            LocalizationID = localizationID;
        }

        public uint LocalizationID { get; }

        public BindableCollection<RangingDataLevel3Class> Anchors { get; } =
            new BindableCollection<RangingDataLevel3Class>();
    }
}

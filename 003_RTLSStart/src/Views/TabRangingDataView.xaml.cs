/*
 * Partial view class; construction runs InitializeComponent and nothing else.
 */
namespace RTLSStart.Views
{
    public partial class TabRangingDataView
    {
        public TabRangingDataView()
        {
            InitializeComponent();
        }
    }
}

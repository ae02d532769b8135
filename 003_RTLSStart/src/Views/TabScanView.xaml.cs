/*
 * Partial view class whose only work is building its markup content in the constructor.
 */
namespace RTLSStart.Views
{
    public partial class TabScanView
    {
        public TabScanView()
        {
            InitializeComponent();
        }
    }
}

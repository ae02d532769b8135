/*
 * Partial view class that only loads its markup-defined content when constructed.
 */
namespace RTLSStart.Views
{
    public partial class TabRangeConfigurationView
    {
        public TabRangeConfigurationView()
        {
            InitializeComponent();
        }
    }
}

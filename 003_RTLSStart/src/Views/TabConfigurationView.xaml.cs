/*
 * Partial view class; the constructor only calls InitializeComponent to build the markup content.
 */
namespace RTLSStart.Views
{
    public partial class TabConfigurationView
    {
        public TabConfigurationView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Partial view class; construction only runs InitializeComponent to build its markup content.
 */
namespace RTLSStart.Views
{
    public partial class FlyoutSearchNodesView
    {
        public FlyoutSearchNodesView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Partial view class whose constructor just builds the content declared in its markup.
 */
namespace RTLSStart.Views
{
    public partial class TabConnectView
    {
        public TabConnectView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Partial view class with no logic beyond loading its markup in the constructor.
 */
namespace RTLSStart.Views
{
    public partial class TabBackboneView
    {
        public TabBackboneView()
        {
            InitializeComponent();
        }
    }
}

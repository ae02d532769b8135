/*
 * Partial view class; its constructor just builds the markup-defined content through
 * InitializeComponent.
 */
namespace RTLSStart.Views
{
    public partial class DialogAddEditDeleteBackboneNodeView
    {
        public DialogAddEditDeleteBackboneNodeView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Partial view class whose constructor only loads the content defined in its markup.
 */
namespace RTLSStart.Views
{
    public partial class DialogAboutView
    {
        public DialogAboutView()
        {
            InitializeComponent();
        }
    }
}

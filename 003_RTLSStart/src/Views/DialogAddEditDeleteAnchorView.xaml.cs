using System.Windows.Input;
using RTLSStart.ViewModels;

namespace RTLSStart.Views
{
    public partial class DialogAddEditDeleteAnchorView
    {
        public DialogAddEditDeleteAnchorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A double-click on a found node applies it; its first click has selected it.
        /// </summary>
        private void FoundNodeOnMouseDoubleClick(object sender, MouseButtonEventArgs e) => (DataContext as DialogAddEditDeleteAnchorViewModel)?.ApplyNodeDoubleClick();
    }
}

namespace RTLSStart.Views
{
    public partial class DialogAddEditDeleteAnchorView
    {
        public DialogAddEditDeleteAnchorView()
        {
            InitializeComponent();
        }
    }
}

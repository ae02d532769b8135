/*
 * Lets the user pick a .bin file through an open-file dialog and writes its full path into the
 * update-file combo box's text.
 */
using Microsoft.Win32;
using System.Windows;

namespace RTLSStart.Views
{
    public partial class DialogUpdateView
    {
        public DialogUpdateView()
        {
            InitializeComponent();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = "Update file|*.bin"
            };
            var result = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and null or false means the dialog was
            // cancelled, so the combo box keeps its earlier text.
            if (result != null && result.Value)
            {
                _comboBoxUpdateFile.Text = fileDialog.FileName;
            }
        }
    }
}

/*
 * Lets the user pick an existing configuration file and puts its path into the file name text box.
 */
using Microsoft.Win32;
using System.Windows;

namespace RTLSStart.Views {
    public partial class DialogLoadConfigurationFromFileView {
        public DialogLoadConfigurationFromFileView() {
            InitializeComponent();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e) {
            var fileDialog = new OpenFileDialog {
                Filter = "Configuration file|*.rtlscfg"
            };
            var result = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; when the dialog is cancelled, the text box keeps
            // its previous value.
            if (result != null && result.Value) {
                _textBoxFilename.Text = fileDialog.FileName;
            }
        }
    }
}

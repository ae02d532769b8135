/*
 * Lets the user choose where to save a configuration file, proposing the current node's serial
 * number as the file name.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using RTLSStart.Globals;
using System.Windows;

namespace RTLSStart.Views {
    public partial class DialogSaveConfigurationToFileView {
        public DialogSaveConfigurationToFileView() {
            InitializeComponent();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e) {
            var node = IoC.Get<GlobalNode>();

            // Falls back to an empty name when no node is registered or it has no serial number.
            var fileDialog = new SaveFileDialog {
                Filter   = "Configuration file|*.rtlscfg",

                FileName = node?.SerialNumber ?? string.Empty
            };
            var result = fileDialog.ShowDialog();
            if (result != null && result.Value) {
                _textBoxFilename.Text = fileDialog.FileName;
            }
        }
    }
}

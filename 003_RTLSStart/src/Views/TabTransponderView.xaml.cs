/*
 * Fills the file path boxes of the transponder tab, either from a file dropped onto the view or
 * from an open-file dialog. A drop is accepted only for a single file, and its extension decides
 * the target: .bin goes to the firmware update box, .rtlscfg to the configuration box. Each of the
 * four browse handlers opens its dialog in the folder of the path already in its box, falling back
 * to the dialog's default folder, and writes the chosen file back to that box.
 */
using System.IO;
using Microsoft.Win32;

namespace RTLSStart.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TabTransponderView.xaml
    /// </summary>
    public partial class TabTransponderView : UserControl
    {
        public TabTransponderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the Move cursor for a file drop with at most one path and refuses drops of several
        /// files, matching the single-file rule in DialogOnDrop. For other data the effect is left
        /// as it was, though the event is still marked handled.
        /// </summary>
        private void DialogOnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = e.Data.GetData(DataFormats.FileDrop, true) is string[] droppedFilePaths && droppedFilePaths.Length > 1
                                ? DragDropEffects.None
                                : DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// Only a drop of exactly one file is used; any extension other than the two cases leaves
        /// both boxes unchanged.
        /// </summary>
        private void DialogOnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop, true) is string[] droppedFilePaths && droppedFilePaths.Length == 1)
            {
                // GetExtension keeps the leading dot, so "C:\fw\a.bin" yields ".bin". The switch
                // compares exactly, so an upper-case ".BIN" falls through and is ignored.
                switch (global::System.IO.Path.GetExtension(droppedFilePaths[0]))
                {
                    case ".bin":
                        _comboBoxFirmwareUpdateFiles.Text = droppedFilePaths[0];
                        break;
                    case ".rtlscfg":
                        _comboBoxConfigurationFiles.Text = droppedFilePaths[0];
                        break;
                }
            }
            e.Handled = true;
        }

        private void FirmwareUpdateConfigurationFileBeforeBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string initialDirectory;
            string configFilePath = _comboBoxFirmwareUpdateConfigurationFilesBefore.Text;
            try
            {
                // Blank text is turned into null, for which GetDirectoryName returns null and the
                // coalesce gives an empty string. For "C:\cfg\x.rtlscfg" the result is "C:\cfg"; a
                // bare file name gives an empty string.
                initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(configFilePath) ? null : configFilePath) ?? string.Empty;
                // An empty or missing folder gives an empty InitialDirectory, so the dialog opens
                // in its own default location.
                if (false == Directory.Exists(initialDirectory))
                    initialDirectory = string.Empty;
            }
            catch
            {
                // Text with characters that are not valid in a path can make the path calls throw;
                // the dialog then opens without a start folder.
                initialDirectory = string.Empty;
            }
            var fileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = @"Configuration file|*.rtlscfg"
            };
            var showDialog = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only a true result (OK) overwrites the box;
            // Cancel leaves the old text in place.
            if (showDialog != null && (bool)showDialog)
                _comboBoxFirmwareUpdateConfigurationFilesBefore.Text = fileDialog.FileName;
        }

        /// <summary>
        /// Same folder fallback and write-back as the handler above, but for the firmware file box
        /// and limited to .bin files.
        /// </summary>
        private void FirmwareUpdateBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string initialDirectory;
            string configFilePath = _comboBoxFirmwareUpdateFiles.Text;
            try
            {
                initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(configFilePath) ? null : configFilePath) ?? string.Empty;
                if (false == Directory.Exists(initialDirectory))
                    initialDirectory = string.Empty;
            }
            catch
            {
                initialDirectory = string.Empty;
            }
            var fileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = @"Update file|*.bin"
            };
            var showDialog = fileDialog.ShowDialog();
            if (showDialog != null && (bool)showDialog)
                _comboBoxFirmwareUpdateFiles.Text = fileDialog.FileName;
        }

        /// <summary>
        /// Same pattern for the configuration file applied after the update.
        /// </summary>
        private void FirmwareUpdateConfigurationFileAfterBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string initialDirectory;
            string configFilePath = _comboBoxFirmwareUpdateConfigurationFilesAfter.Text;
            try
            {
                initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(configFilePath) ? null : configFilePath) ?? string.Empty;
                if (false == Directory.Exists(initialDirectory))
                    initialDirectory = string.Empty;
            }
            catch
            {
                initialDirectory = string.Empty;
            }
            var fileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = @"Configuration file|*.rtlscfg"
            };
            var showDialog = fileDialog.ShowDialog();
            if (showDialog != null && (bool)showDialog)
                _comboBoxFirmwareUpdateConfigurationFilesAfter.Text = fileDialog.FileName;
        }

        /// <summary>
        /// Same pattern for the box also filled by dropping an .rtlscfg file.
        /// </summary>
        private void LoadConfigurationFromFileBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string initialDirectory;
            string configFilePath = _comboBoxConfigurationFiles.Text;
            try
            {
                initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(configFilePath) ? null : configFilePath) ?? string.Empty;
                if (false == Directory.Exists(initialDirectory))
                    initialDirectory = string.Empty;
            }
            catch
            {
                initialDirectory = string.Empty;
            }
            var fileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = @"Configuration file|*.rtlscfg"
            };
            var showDialog = fileDialog.ShowDialog();
            if (showDialog != null && (bool)showDialog)
                _comboBoxConfigurationFiles.Text = fileDialog.FileName;
        }
    }
}

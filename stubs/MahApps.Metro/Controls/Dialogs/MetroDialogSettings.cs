// Stand-in for MahApps.Metro's message dialog settings and enums, which are not served here.
namespace MahApps.Metro.Controls.Dialogs
    {
    public class MetroDialogSettings
        {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";
        }

    /// <summary>
    /// The buttons a message dialog offers.
    /// </summary>
    public enum MessageDialogStyle
        {
        Affirmative,
        AffirmativeAndNegative
        }

    /// <summary>
    /// The button the user pressed.
    /// </summary>
    public enum MessageDialogResult
        {
        Negative,
        Affirmative
        }
    }

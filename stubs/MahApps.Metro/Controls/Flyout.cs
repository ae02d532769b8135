// Stand-in for MahApps.Metro's flyout enums (Position, FlyoutTheme), which are not served here.
namespace MahApps.Metro.Controls
    {
    /// <summary>
    /// The window edge a flyout opens from.
    /// </summary>
    public enum Position
        {
        Right
        }

    public enum FlyoutTheme
        {
        Dark
        }
    }

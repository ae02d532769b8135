// Stand-in for MahApps.Metro's BaseMetroDialog, which is not served here: the root of a view shown
// as a dialog inside a MetroWindow (see DialogManager.cs).
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
    {
    public class BaseMetroDialog : ContentControl
        {
        }
    }

// Stand-in for MahApps.Metro's dialog extensions on MetroWindow (static class DialogManager),
// which are not served here.
using System.Threading.Tasks;

namespace MahApps.Metro.Controls.Dialogs
    {
    public static class DialogManager
        {
        /// <summary>
        /// Shows the dialog inside the window, above its content, until HideMetroDialogAsync.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
            {
            return window.Dispatcher.InvokeAsync(() => window.AddDialog(dialog)).Task;
            }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
            {
            return window.Dispatcher.InvokeAsync(() => window.RemoveDialog(dialog)).Task;
            }
        }
    }

using System.Threading.Tasks;
using MahApps.Metro.Controls;
using RTLSStart.Classes;

namespace RTLSStart.Interfaces
{
    /// <summary>
    /// Shows dialog view models as metro dialogs; see Classes/DialogManager.
    /// </summary>
    public interface IDialogManager
    {
        Task ShowDialogAsync(DialogViewModel viewModel, MetroWindow parent = null, bool closeOnDisconnect = true);

        Task<T> ShowDialogAsync<T>(DialogViewModel<T> viewModel, MetroWindow parent = null, bool closeOnDisconnect = true);
    }
}

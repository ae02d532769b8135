using System.Threading.Tasks;

namespace RTLSStart.Interfaces
{
    /// <summary>
    /// A tab that refreshes its data when the main window switches to it.
    /// </summary>
    public interface IActivateViewModel
    {
        Task OnActivateTask();
    }
}

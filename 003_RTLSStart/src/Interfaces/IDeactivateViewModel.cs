using System.Threading.Tasks;

namespace RTLSStart.Interfaces
{
    /// <summary>
    /// A tab that stops its running work when the main window switches away from it or closes.
    /// </summary>
    public interface IDeactivateViewModel
    {
        Task OnDeactivateTask();
    }
}

using System.Threading;

// Declared in RTLSStart.Classes, beside DialogViewModel that implements it without importing
// RTLSStart.Interfaces.
namespace RTLSStart.Classes
{
    /// <summary>
    /// A dialog that DialogManager cancels when the node disconnects.
    /// </summary>
    public interface ICancelDialog
    {
        CancellationTokenSource CancellationTokenSource { get; }
    }
}

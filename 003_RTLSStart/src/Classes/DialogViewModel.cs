/*
 * Base view models for dialogs without and with a result; DialogManager awaits their DialogTask.
 * TryClose completes the task, and cancelling CancellationTokenSource marks it canceled. Both use
 * the Try methods, so whichever comes first decides the outcome and the other has no effect.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace RTLSStart.Classes
    {
    public abstract class DialogViewModel : Screen, ICancelDialog
        {
        /// <summary>
        /// The int payload is not exposed, because DialogTask is typed as a plain Task; only
        /// completion matters.
        /// </summary>
        private readonly TaskCompletionSource<int> _taskCompletionSource;
        internal Task DialogTask => _taskCompletionSource.Task;
        public CancellationTokenSource CancellationTokenSource { get; }


        protected DialogViewModel()
            {
            _taskCompletionSource = new TaskCompletionSource<int>();

            CancellationTokenSource = new CancellationTokenSource();
            // This runs when the token is cancelled, for example by DialogManager on disconnect.
            // After TryClose it changes nothing.
            CancellationTokenSource.Token.Register(
                () =>
                    {
                    _taskCompletionSource.TrySetCanceled();
                    });
            }


        protected void TryClose()
            {
            _taskCompletionSource.TrySetResult(0);
            }
        }

    public abstract class DialogViewModel<T> : Screen, ICancelDialog
        {
        private readonly TaskCompletionSource<T> _taskCompletionSource;
        internal Task<T> DialogTask => _taskCompletionSource.Task;
        public CancellationTokenSource CancellationTokenSource { get; }


        protected DialogViewModel()
            {
            _taskCompletionSource = new TaskCompletionSource<T>();

            CancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource.Token.Register(
                () =>
                    {
                    _taskCompletionSource.TrySetCanceled();
                    });
            }


        protected void TryClose(T result)
            {
            _taskCompletionSource.TrySetResult(result);
            }
        }
    }

/*
 * Shows Caliburn view models as MahApps Metro dialogs and waits until each one finishes or is
 * cancelled. Each call finds the view type for the view model and creates the view on the host
 * window's thread. It then binds and shows the view, activates the view model, awaits its
 * DialogTask, hides the view and deactivates the view model. View models shown with
 * closeOnDisconnect are kept in a shared list while open, and a Disconnected message cancels each
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using RTLSStart.Interfaces;

namespace RTLSStart.Classes
    {
    public class DialogManager : IDialogManager, IHandle<MessageClass>
        {
        /// <summary>
        /// Holds view models shown with closeOnDisconnect set. Each is added before its view is
        /// created and removed after it is deactivated.
        /// </summary>
        private readonly List<ICancelDialog> _viewModels = new List<ICancelDialog>();
        /// <summary>
        /// Counts constructions across the process, so only the first construction succeeds; any
        /// later one throws NotSupportedException.
        /// </summary>
        private static int _constructorCounter;

        public DialogManager()
            {
            if (++_constructorCounter > 1)
                throw new NotSupportedException();
            }

        public async Task ShowDialogAsync(DialogViewModel viewModel, MetroWindow parent = null, bool closeOnDisconnect = true)
            {
            BaseMetroDialog dialog = null;

            if (closeOnDisconnect)
                _viewModels.Add(viewModel);

            var viewType = ViewLocator.LocateTypeForModelType(viewModel.GetType(), null, null);
            // Without a parent, the first MetroWindow among the application's windows hosts the
            // dialog, and First throws if none is open.
            var firstMetroWindow = parent ?? Application.Current.Windows.OfType<MetroWindow>().First();

            // WPF elements belong to the thread that creates them, so the view is created through
            // the window's Invoke, and the lambda stores it in the captured dialog variable.
            firstMetroWindow.Invoke(() =>
                {
                if (!(Activator.CreateInstance(viewType) is BaseMetroDialog dialogInstance))
                    throw new InvalidOperationException($"The view {viewType} belonging to view model {viewModel.GetType()} does not inherit from {typeof(BaseMetroDialog)}");

                dialog = dialogInstance;
                });

            if (dialog != null)
                {
                dialog.DataContext = viewModel;
                await firstMetroWindow.ShowMetroDialogAsync(dialog);

                await ((IActivate)viewModel).ActivateAsync(CancellationToken.None);

                // A canceled or faulted DialogTask is swallowed here. The dialog is therefore
                // still hidden, and the view model still deactivated and removed from the list.
                try
                    {
                    await viewModel.DialogTask;
                    }
                catch (TaskCanceledException)
                    {
                    }
                catch (Exception)
                    {
                    }

                await firstMetroWindow.HideMetroDialogAsync(dialog);
                }

            await ((IDeactivate)viewModel).DeactivateAsync(true, CancellationToken.None);
            if (closeOnDisconnect)
                _viewModels.Remove(viewModel);
            }

        /// <summary>
        /// Follows the same sequence as the overload above but returns the value given to TryClose.
        /// On cancellation or error it returns default(T), for example null for a reference type or
        /// false for bool.
        /// </summary>
        public async Task<T> ShowDialogAsync<T>(DialogViewModel<T> viewModel, MetroWindow parent = null, bool closeOnDisconnect = true)
            {
            T result = default;
            BaseMetroDialog dialog = null;

            if (closeOnDisconnect)
                _viewModels.Add(viewModel);

            var viewType = ViewLocator.LocateTypeForModelType(viewModel.GetType(), null, null);
            var firstMetroWindow = parent ?? Application.Current.Windows.OfType<MetroWindow>().First();

            firstMetroWindow.Invoke(() =>
                {
                if (!(Activator.CreateInstance(viewType) is BaseMetroDialog dialogInstance))
                    throw new InvalidOperationException($"The view {viewType} belonging to view model {viewModel.GetType()} does not inherit from {typeof(BaseMetroDialog)}");

                dialog = dialogInstance;
                });

            if (dialog != null)
                {
                dialog.DataContext = viewModel;
                await firstMetroWindow.ShowMetroDialogAsync(dialog);

                await ((IActivate)viewModel).ActivateAsync(CancellationToken.None);

                try
                    {
                    result = await viewModel.DialogTask;
                    }
                catch (TaskCanceledException)
                    {
                    }
                catch (Exception)
                    {
                    }

                await firstMetroWindow.HideMetroDialogAsync(dialog);
                }

            await ((IDeactivate)viewModel).DeactivateAsync(true, CancellationToken.None);
            if (closeOnDisconnect)
                _viewModels.Remove(viewModel);

            return result;
            }


        /// <summary>
        /// On a Disconnected message, cancels the token source of every non-null tracked view
        /// model. That marks its DialogTask canceled, so the waiting ShowDialogAsync hides that
        /// dialog. Connected messages change nothing.
        /// </summary>
        public Task HandleAsync(MessageClass message, CancellationToken cancellationToken)
            {
            if (message.MessageType == MessageClass.EnumMessageType.Disconnected)
                foreach (var cancelDialog in _viewModels)
                    cancelDialog?.CancellationTokenSource.Cancel();

            return Task.CompletedTask;
            }
        }
    }

// Stand-in for Caliburn.Micro's WPF IWindowManager/WindowManager, which are not served here:
// shows the view of a view model as a window.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
    {
    public interface IWindowManager
        {
        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
        }

    public class WindowManager : IWindowManager
        {
        public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
            var window = await CreateWindowAsync(rootModel, context, settings);
            window.Show();
            }

        /// <summary>
        /// The located view (wrapped in a Window unless it is one), bound to the view model, with
        /// the settings set as window properties; the view model is activated now, asked before
        /// closing (IGuardClose) and deactivated when the window closes.
        /// </summary>
        private static async Task<Window> CreateWindowAsync(object rootModel, object context, IDictionary<string, object> settings)
            {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };

            ViewModelBinder.Bind(rootModel, view, context);
            if (!ReferenceEquals(view, window))
                window.DataContext = rootModel;

            if (rootModel is IHaveDisplayName && BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.OneWay });

            if (settings != null)
                foreach (var setting in settings)
                    window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);

            if (rootModel is IGuardClose guardClose)
                {
                var canClose = false;
                window.Closing += async (s, e) =>
                    {
                    if (canClose)
                        return;
                    e.Cancel = true;
                    if (await guardClose.CanCloseAsync(CancellationToken.None))
                        {
                        canClose = true;
                        // Close may not be called while the window is still closing.
                        _ = window.Dispatcher.BeginInvoke(new System.Action(window.Close));
                        }
                    };
                }

            if (rootModel is IDeactivate deactivate)
                window.Closed += async (s, e) => await deactivate.DeactivateAsync(true, CancellationToken.None);

            if (rootModel is IActivate activate)
                await activate.ActivateAsync(CancellationToken.None);

            return window;
            }
        }
    }

// Stand-in for Caliburn.Micro's WPF platform provider, which is not served here: routes
// Execute.OnUIThread, property change notifications and Screen.TryCloseAsync to WPF.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
    {
    public class WpfPlatformProvider : IPlatformProvider
        {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action)
            {
            _dispatcher.BeginInvoke(action);
            }

        public Task OnUIThreadAsync(Func<Task> action)
            {
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
            }

        public void OnUIThread(Action action)
            {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
            }

        /// <summary>
        /// This stub returns the view unchanged; Caliburn.Micro returns the Content of a
        /// ContentControl that is marked as generated.
        /// </summary>
        public object GetFirstNonGeneratedView(object view)
            {
            return view;
            }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
            {
            if (!(view is FrameworkElement element))
                return;
            if (element.IsLoaded)
                {
                handler(element);
                return;
                }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
                {
                element.Loaded -= loaded;
                handler(element);
                };
            element.Loaded += loaded;
            }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
            {
            if (!(view is FrameworkElement element))
                return;

            EventHandler updated = null;
            updated = (s, e) =>
                {
                element.LayoutUpdated -= updated;
                handler(element);
                };
            element.LayoutUpdated += updated;
            }

        /// <summary>
        /// Closes the window that shows the view model.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
            {
            // This stub ignores dialogResult and always calls Close on each window; Caliburn.Micro
            // sets a given dialogResult as the view's DialogResult instead of calling Close.
            return cancellationToken =>
                {
                foreach (var window in views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).Where(w => w != null).Distinct())
                    window.Dispatcher.Invoke(window.Close);
                return Task.CompletedTask;
                };
            }
        }
    }

// Stand-in for Caliburn.Micro's WPF attached properties View.Model and Bind.Model, which are not
// served here.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
    {
    /// <summary>
    /// View.Model on a ContentControl shows the view of the given view model as its content, bound
    /// to it by ViewModelBinder.
    /// </summary>
    public static class View
        {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
            {
            return d.GetValue(ModelProperty);
            }

        public static void SetModel(DependencyObject d, object value)
            {
            d.SetValue(ModelProperty, value);
            }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (!(d is ContentControl host))
                return;
            if (e.NewValue == null)
                {
                host.Content = null;
                return;
                }

            var view = ViewLocator.LocateForModel(e.NewValue, host, null);
            // A view handed back for its view model (e.g. on returning to a tab) is bound already.
            if (!ReferenceEquals((e.NewValue as IViewAware)?.GetView(null), view))
                ViewModelBinder.Bind(e.NewValue, view, null);
            host.Content = view;
            }
        }

    /// <summary>
    /// Bind.Model on an existing element (for example the root of a view that was created without
    /// ViewModelBinder) applies the naming conventions of ViewModelBinder to it.
    /// </summary>
    public static class Bind
        {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(Bind), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
            {
            return d.GetValue(ModelProperty);
            }

        public static void SetModel(DependencyObject d, object value)
            {
            d.SetValue(ModelProperty, value);
            }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
            if (e.NewValue != null)
                ViewModelBinder.Bind(e.NewValue, d, null);
            }
        }
    }

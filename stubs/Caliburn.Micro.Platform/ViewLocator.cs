// Stand-in for Caliburn.Micro's WPF ViewLocator, which is not served here: finds the view of a
// view model by name (Xxx.ViewModels.NameViewModel -> Xxx.Views.NameView) and creates it.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
    {
    public static class ViewLocator
        {
        /// <summary>
        /// The view type for a view model type, or null: the namespace part "ViewModels" becomes
        /// "Views" and the ending "ViewModel" becomes "View", looked up in the view model's assembly.
        /// </summary>
        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
            {
            var name = modelType.FullName;
            if (name == null || !name.EndsWith("ViewModel", StringComparison.Ordinal))
                return null;

            var viewName = name.Substring(0, name.Length - "Model".Length).Replace(".ViewModels.", ".Views.");
            return modelType.Assembly.GetType(viewName);
            };

        /// <summary>
        /// The view for a view model: the one it is already attached to in this context, else a new
        /// instance of the located view type, else a text that tells which view is missing.
        /// </summary>
        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
            {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement existing && !(existing is Window) && IsUnparented(existing))
                return existing;

            var viewType = LocateTypeForModelType(model.GetType(), displayLocation, context);
            if (viewType == null)
                return new TextBlock { Text = $"The view of {model.GetType()} is missing." };

            return (UIElement)Activator.CreateInstance(viewType);
            };

        private static bool IsUnparented(UIElement element)
            {
            return System.Windows.Media.VisualTreeHelper.GetParent(element) == null && (element as FrameworkElement)?.Parent == null;
            }
        }
    }

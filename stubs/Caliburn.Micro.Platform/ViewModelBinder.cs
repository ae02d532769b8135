// Stand-in for Caliburn.Micro's WPF ViewModelBinder and its conventions, which are not served
// here. A view is bound to its view model by the names of the view's elements (x:Name):
// - a Button/ToggleButton/MenuItem named like a public method calls it on Click (a returned Task
//   is awaited); it is enabled by a bool property or method Can<Name>, read again whenever the
//   view model raises PropertyChanged for Can<Name> (or for all properties);
// - an element named like a property binds to it; a name with '_' binds a path ('A_B' -> A.B):
//   TextBox.Text (two-way, on each change), PasswordBox is left out, CheckBox/ToggleButton.IsChecked
//   (two-way), Selector (ComboBox, ListBox, TabControl) ItemsSource plus SelectedItem (two-way) to
//   Selected<Singular>, ItemsControl.ItemsSource, TextBlock.Text (one-way).
// An ItemsControl of view models without ItemTemplate gets one showing each item's view; a
// TabControl also gets headers bound to DisplayName. A property already bound in XAML is left as is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
    {
    public static class ViewModelBinder
        {
        public static void Bind(object viewModel, DependencyObject view, object context)
            {
            if (view is FrameworkElement element && !ReferenceEquals(element.DataContext, viewModel))
                element.DataContext = viewModel;

            if (viewModel == null)
                return;

            foreach (var named in GetNamedElements(view))
                {
                if (!BindAction(viewModel, named))
                    BindProperty(viewModel, named);
                }

            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);
            }

        /// <summary>
        /// The named elements of the view's logical tree, without descending into nested views
        /// (UserControls and Windows other than the view itself).
        /// </summary>
        private static IEnumerable<FrameworkElement> GetNamedElements(DependencyObject view)
            {
            var queue = new Queue<object>();
            queue.Enqueue(view);
            while (queue.Count > 0)
                {
                var current = queue.Dequeue();
                if (!(current is DependencyObject dependencyObject))
                    continue;
                if (!ReferenceEquals(current, view) && (current is UserControl || current is Window))
                    continue;
                if (current is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                    yield return element;
                foreach (var child in LogicalTreeHelper.GetChildren(dependencyObject))
                    queue.Enqueue(child);
                }
            }

        private static bool BindAction(object viewModel, FrameworkElement element)
            {
            RoutedEvent clickEvent;
            if (element is ButtonBase)
                clickEvent = ButtonBase.ClickEvent;
            else if (element is MenuItem)
                clickEvent = MenuItem.ClickEvent;
            else
                return false;

            var type = viewModel.GetType();
            var method = type.GetMethod(element.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
                return false;

            element.AddHandler(clickEvent, new RoutedEventHandler(async (s, e) =>
                {
                if (method.Invoke(viewModel, null) is Task task)
                    await task;
                }));

            var guardName = "Can" + element.Name;
            var guardProperty = type.GetProperty(guardName, BindingFlags.Public | BindingFlags.Instance);
            var guardMethod = guardProperty == null ? type.GetMethod(guardName, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null) : null;
            if (guardProperty == null && guardMethod == null)
                return true;

            void Evaluate() => element.IsEnabled = (bool)(guardProperty != null ? guardProperty.GetValue(viewModel) : guardMethod.Invoke(viewModel, null));
            Evaluate();
            if (viewModel is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += (s, e) =>
                    {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == guardName)
                        element.Dispatcher.Invoke(Evaluate);
                    };
            return true;
            }

        private static void BindProperty(object viewModel, FrameworkElement element)
            {
            var path = element.Name.Replace('_', '.');
            var property = GetPropertyOfPath(viewModel.GetType(), path);
            if (property == null)
                return;

            switch (element)
                {
                case TextBox _:
                    SetBinding(element, TextBox.TextProperty, path, BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
                    break;
                case ToggleButton _:
                    SetBinding(element, ToggleButton.IsCheckedProperty, path, BindingMode.TwoWay);
                    break;
                case TextBlock _:
                    SetBinding(element, TextBlock.TextProperty, path, BindingMode.OneWay);
                    break;
                case Selector selector:
                    SetBinding(element, ItemsControl.ItemsSourceProperty, path, BindingMode.OneWay);
                    ApplyItemTemplate(selector, property);
                    var singular = Singularize(path.Split('.').Last());
                    var prefix = path.Contains('.') ? path.Substring(0, path.LastIndexOf('.') + 1) : string.Empty;
                    var selected = prefix + "Selected" + singular;
                    if (GetPropertyOfPath(viewModel.GetType(), selected) != null)
                        SetBinding(element, Selector.SelectedItemProperty, selected, BindingMode.TwoWay);
                    break;
                case ItemsControl itemsControl:
                    SetBinding(element, ItemsControl.ItemsSourceProperty, path, BindingMode.OneWay);
                    ApplyItemTemplate(itemsControl, property);
                    break;
                }
            }

        private static PropertyInfo GetPropertyOfPath(Type type, string path)
            {
            PropertyInfo property = null;
            foreach (var part in path.Split('.'))
                {
                property = type?.GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    return null;
                type = property.PropertyType;
                }
            return property;
            }

        private static void SetBinding(FrameworkElement element, DependencyProperty property, string path, BindingMode mode, UpdateSourceTrigger trigger = UpdateSourceTrigger.Default)
            {
            if (BindingOperations.GetBindingBase(element, property) != null)
                return;
            element.SetBinding(property, new Binding(path) { Mode = mode, UpdateSourceTrigger = trigger });
            }

        private static bool IsPlain(Type type)
            {
            return type.IsValueType || type == typeof(string);
            }

        /// <summary>
        /// Items that are not strings or values and have no template of their own are shown as
        /// their views; TabControl headers show DisplayName.
        /// </summary>
        private static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
            {
            if (itemsControl.ItemTemplate != null || itemsControl.ItemTemplateSelector != null || !string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
                return;

            var itemType = property.PropertyType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(property.PropertyType)
                ? property.PropertyType.GetGenericArguments().First()
                : typeof(object);
            if (IsPlain(itemType))
                return;

            var viewTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ContentControl)) };
            viewTemplate.VisualTree.SetBinding(View.ModelProperty, new Binding());
            viewTemplate.VisualTree.SetValue(Control.IsTabStopProperty, false);

            if (itemsControl is TabControl tabControl)
                {
                if (tabControl.ContentTemplate == null)
                    tabControl.ContentTemplate = viewTemplate;
                var header = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(TextBlock)) };
                header.VisualTree.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
                tabControl.ItemTemplate = header;
                }
            else
                itemsControl.ItemTemplate = viewTemplate;
            }

        private static string Singularize(string name)
            {
            if (name.EndsWith("s", StringComparison.Ordinal))
                return name.Substring(0, name.Length - 1);
            return name;
            }
        }
    }

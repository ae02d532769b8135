/*
 * Extends ListBox with three opt-in behaviours, each driven by a dependency property: clearing the
 * selection on a left click, running a bound command when an item is double-clicked, and scrolling
 * the first or last item into view. The click handlers are static and shared by all instances.
 * Each property's change callback subscribes them to the control whose property was set to true,
 * and each handler works from its sender.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ClassLibrary
{
    public class ListBoxEx : ListBox
    {
        /// <summary>
        /// When true, the change callback hooks a handler that calls UnselectAll on every left
        /// mouse button press on the list.
        /// </summary>
        public bool CanDeselectItem
        {
            get { return (bool)this.GetValue(CanDeselectItemProperty); }
            set { this.SetValue(CanDeselectItemProperty, value); }
        }
        public static readonly DependencyProperty CanDeselectItemProperty =
            DependencyProperty.Register(
            "CanDeselectItem",
            typeof(bool),
            typeof(ListBoxEx),
            new PropertyMetadata(false, CanDeselectItemPropertyChanged));

        /// <summary>
        /// Subscribe to items' MouseLeftButtonDown event
        /// </summary>
        static void CanDeselectItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = d as Selector;
            // Only Selector instances whose new value is true get the handler.
            if (selector is null || !(bool)e.NewValue)
            {
                return;
            }
            // in case DependencyProperty were declared as non-static or multiple items in the same list subscript multiple times
            // duplicated subscription would cause MouseLeftButtonDown to be executed multiple times
            selector.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            selector.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <summary>
        /// Implemented deselect control
        /// </summary>
        static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox)?.UnselectAll();
        }

        #region DoubleClickCommand
        /// <summary>
        /// Run with a null parameter when an item is double-clicked, but only if HandleDoubleClick
        /// has attached the handler.
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get { return (ICommand)this.GetValue(DoubleClickCommandProperty); }
            set { this.SetValue(DoubleClickCommandProperty, value); }
        }
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register(
                "DoubleClickCommand",
                typeof(ICommand),
                typeof(ListBoxEx));
        #endregion DoubleClickCommand

        #region HandleDoubleClick
        public bool HandleDoubleClick
        {
            get { return (bool)this.GetValue(HandleDoubleClickProperty); }
            set { this.SetValue(HandleDoubleClickProperty, value); }
        }
        public static readonly DependencyProperty HandleDoubleClickProperty =
            DependencyProperty.Register(
                "HandleDoubleClick",
                typeof(bool),
                typeof(ListBoxEx),
                new PropertyMetadata(false, HandleDoubleClickPropertyChanged));

        /// <summary>
        /// Subscribe to items' MouseDoubleClick event
        /// </summary>
        static void HandleDoubleClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler can attach only to Selector instances, though OnMouseDoubleClick acts
            // only when the sender is a ListBoxEx.
            if (!(d is Selector selector))
            {
                return;
            }

            if (e.NewValue is bool newValue && newValue)
            {
                // in case DependencyProperty were declared as non-static or multiple items in the same list subscript multiple times
                // duplicated subscription would cause MouseDoubleClick to be executed multiple times
                selector.MouseDoubleClick -= OnMouseDoubleClick;
                selector.MouseDoubleClick += OnMouseDoubleClick;
            }
        }

        /// <summary>
        /// Implemented command execution control
        /// </summary>
        static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only left-button double clicks are handled, and only when the sender is a ListBoxEx
            // and the original source is a DependencyObject that can be walked up to a container.
            if ((e.ChangedButton != MouseButton.Left) ||
                !(sender is ListBoxEx listBox) ||
                !(e.OriginalSource is DependencyObject source))
            {
                return;
            }

            // Walks up from the clicked element to its item container, so a double click on empty
            // space outside any item finds no container and runs nothing. The item behind the
            // container must also be non-null.
            var sourceItem = ItemsControl.ContainerFromElement(listBox, source);
            if (sourceItem is null ||
                Equals(sourceItem, DependencyProperty.UnsetValue) ||
                listBox.ItemContainerGenerator.ItemFromContainer(sourceItem) is null)
            {
                return;
            }

            var command = listBox.DoubleClickCommand;
            // The command gets null, not the clicked item, for both CanExecute and Execute, so it
            // must read the selection itself.
            if (!(command is null) && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
        #endregion HandleDoubleClick

        #region ScrollMode

        /// <summary>
        /// None leaves the scroll position alone. First and Last bring the first or last item into
        /// view.
        /// </summary>
        public enum ScrollModeEnum
        {
            None,
            First,
            Last
        }

        public ScrollModeEnum ScrollMode
        {
            get { return (ScrollModeEnum)this.GetValue(ScrollModeProperty); }
            set { this.SetValue(ScrollModeProperty, value); }
        }

        public static readonly DependencyProperty ScrollModeProperty =
            DependencyProperty.Register(
            "ScrollMode",
            typeof(ScrollModeEnum),
            typeof(ListBoxEx), new PropertyMetadata(ScrollModeEnum.None, ScrollModePropertyChanged));

        /// <summary>
        /// Changing the mode scrolls at once, not only on the next change to the items.
        /// </summary>
        private static void ScrollModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ListBoxEx)?.ApplyScrollMode();
        }

        /// <summary>
        /// Runs on every add, remove, replace or reset of the items, so with Last set each appended
        /// entry is scrolled to.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            ApplyScrollMode();
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// With 5 items and Last, Items[4] is scrolled into view. With no items, both cases skip
        /// the call, so Items[0] or Items[-1] is never indexed.
        /// </summary>
        private void ApplyScrollMode()
        {
            switch (ScrollMode)
            {
                case ScrollModeEnum.None: break;
                case ScrollModeEnum.First:
                    if (Items.Count > 0)
                        this.ScrollIntoView(Items[0]);
                    break;
                case ScrollModeEnum.Last:
                    if (Items.Count > 0)
                        this.ScrollIntoView(Items[Items.Count - 1]);
                    break;
            }
        }

        #endregion ScrollMode
    }
}

// Stand-in for MahApps.Metro's MetroWindow, which is not served here: a Window with a layer above
// its content in which metro dialogs are shown (see Dialogs/DialogManager.cs).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace MahApps.Metro.Controls
    {
    public class MetroWindow : Window
        {
        public MetroWindow()
            {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var dialogContainer = new FrameworkElementFactory(typeof(Grid), nameof(DialogContainer));
            dialogContainer.SetValue(VisibilityProperty, Visibility.Collapsed);
            dialogContainer.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)));

            var layers = new FrameworkElementFactory(typeof(Grid));
            layers.AppendChild(content);
            layers.AppendChild(dialogContainer);

            var adornerDecorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            adornerDecorator.AppendChild(layers);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(adornerDecorator);

            Template = new ControlTemplate(typeof(MetroWindow)) { VisualTree = border };
            }

        private Grid DialogContainer
            {
            get
                {
                ApplyTemplate();
                return (Grid)Template.FindName(nameof(DialogContainer), this);
                }
            }

        /// <summary>
        /// Shows the dialog as a band across the window, centred vertically over the dimmed
        /// content, above any dialog already shown.
        /// </summary>
        internal void AddDialog(FrameworkElement dialog)
            {
            var container = DialogContainer;
            var band = new Border { Padding = new Thickness(20), VerticalAlignment = VerticalAlignment.Center, Child = dialog };
            // The band takes the dialog's own background (set in relay mode), else white.
            band.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = dialog, TargetNullValue = Brushes.White });
            container.Children.Add(band);
            container.Visibility = Visibility.Visible;
            dialog.Focus();
            }

        internal void RemoveDialog(FrameworkElement dialog)
            {
            var container = DialogContainer;
            var band = (Border)dialog.Parent;
            container.Children.Remove(band);
            band.Child = null;
            if (container.Children.Count == 0)
                container.Visibility = Visibility.Collapsed;
            }
        }
    }

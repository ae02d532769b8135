using System.Windows.Media;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using RTLSStart.Classes;
using RTLSStart.ViewModels;

namespace RTLSStart.Views
{
    using MahApps.Metro.IconPacks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for TabRangingDataVisualView.xaml
    /// </summary>
    public partial class TabRangingDataVisualView : UserControl
    {
        public TabRangingDataVisualView()
        {
            InitializeComponent();
        }

        private void BrowseButtonOnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            var showDialog = openFileDialog.ShowDialog();
            if (showDialog != null && (bool)showDialog)
                _textBoxFilename.Text = openFileDialog.FileName;
        }

        private bool _mouseCaptured;

        private void AnchorOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Anchors cannot be picked or moved while ranging runs.
            if (!(((FrameworkElement)sender).DataContext is TabRangingDataVisualViewModel context) || context.RangingIsRunning) return;
            // The click may land on a child element of the icon, so the search walks up to the
            // PackIconMaterial. The icon sits in the item template, so the events reach the canvas
            // with the item's container as their Source; the element hit is the OriginalSource.
            var packIconMaterial = e.OriginalSource is DependencyObject source ? TreeHelper.TryFindParent<PackIconMaterial>(source) : null;
            if (packIconMaterial != null)
            {
                // Capture keeps moves reaching the icon when the cursor leaves it. The flag stays
                // false if capture fails, and no drag starts.
                _mouseCaptured = packIconMaterial.CaptureMouse();
                if (packIconMaterial.DataContext is KRTLSNodeClass node)
                {
                    context.SelectedNode = node;
                }
            }
        }

        private void AnchorOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!(((FrameworkElement)sender).DataContext is TabRangingDataVisualViewModel context) || context.RangingIsRunning) return;
            // Capture is released only when the release lands on the icon itself. A release
            // elsewhere leaves _mouseCaptured set.
            if (e.OriginalSource is PackIconMaterial packIconMaterial)
            {
                _mouseCaptured = false;
                packIconMaterial.ReleaseMouseCapture();
            }
        }

        private void AnchorOnMouseMove(object sender, MouseEventArgs e)
        {
            if (!(((FrameworkElement) sender).DataContext is TabRangingDataVisualViewModel context) ||
                context.RangingIsRunning || _mouseCaptured == false) return;
            if (!(sender is Canvas canvas)) return;
            // The move must come from a captured icon bound to a node, so dragging empty canvas
            // moves nothing.
            if (e.OriginalSource is PackIconMaterial packIconMaterial && packIconMaterial.DataContext is KRTLSNodeClass node)
            {
                var position = e.GetPosition(canvas);
                node.X = (int) System.Math.Ceiling(position.X);
                // Y is flipped so the node origin sits at the bottom of the canvas. On a canvas
                // 400 high, a mouse Y of 100 gives node Y 300. Ceiling rounds 12.2 up to 13.
                node.Y = (int) System.Math.Ceiling(canvas.ActualHeight - position.Y);
            }
        }

        private void UIElement_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is Viewbox viewbox)) return;
            // Make sure our transform is the correct type...
            if (!(viewbox.RenderTransform is TransformGroup transformGroup) || transformGroup.Children.Count <= 1) return;
            // First child of our transformGroup was a scaleTransform ( assuming you were consistent with order used in XAML)...
            if (!(transformGroup.Children[0] is ScaleTransform scaleTransform)) return;
            // Second child of our transformGroup was a translateTransform ( assuming you were consistent with order used in XAML)...
            if (!(transformGroup.Children[1] is TranslateTransform translateTransform)) return;
            // The position is taken before the centre changes, so the point under the cursor stays
            // fixed while zooming.
            var position = e.GetPosition(viewbox);
            var currentCenterX = scaleTransform.CenterX;
            var currentCenterY = scaleTransform.CenterY;
            // Reset ScaleTransform Center to mouse position...
            scaleTransform.CenterX = position.X;
            scaleTransform.CenterY = position.Y;
            // Reset TranslateTransform to what it would be if CenterX / CenterY had been set to mouse position when first created...
            translateTransform.X += (scaleTransform.CenterX - currentCenterX) * (scaleTransform.ScaleX - 1);
            translateTransform.Y += (scaleTransform.CenterY - currentCenterY) * (scaleTransform.ScaleY - 1);
            // A delta of 0 changes only the centre, not the scale.
            if (e.Delta > 0)
            {
                // Zoom in...
                scaleTransform.ScaleX += 0.5;
                scaleTransform.ScaleY += 0.5;
            }
            else if (e.Delta < 0)
            {
                // Zoom out...
                if (scaleTransform.ScaleX > 1.5)
                {
                    scaleTransform.ScaleX -= 0.5;
                    scaleTransform.ScaleY -= 0.5;
                }
                else
                {
                    scaleTransform.ScaleX = 1.0;
                    scaleTransform.ScaleY = 1.0;
                    translateTransform.X = 0.0;
                    translateTransform.Y = 0.0;
                }
            }
        }
    }
}

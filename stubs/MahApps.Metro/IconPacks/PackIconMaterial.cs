// Stand-in for the Material icon of MahApps.Metro.IconPacks, which is not served here: without the
// icon set's shapes it draws a filled circle in its Foreground brush.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
    {
    public class PackIconMaterial : Control
        {
        protected override Size MeasureOverride(Size constraint)
            {
            // 16 x 16 unless Width and Height say otherwise.
            return new Size(16, 16);
            }

        protected override void OnRender(DrawingContext drawingContext)
            {
            var radiusX = RenderSize.Width / 2;
            var radiusY = RenderSize.Height / 2;
            drawingContext.DrawEllipse(Foreground, null, new Point(radiusX, radiusY), radiusX, radiusY);
            }
        }
    }

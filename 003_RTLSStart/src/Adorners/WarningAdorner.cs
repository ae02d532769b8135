/*
 * Draws a red exclamation mark next to a UI element, as an adorner layered over that element.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RTLSStart.Adorners
{
    public class WarningAdorner : Adorner
    {
        private readonly UIElement _adornedElement;

        public WarningAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            _adornedElement = adornedElement;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The font size equals the adorned element's desired height, so a box 20 units high
            // gets a glyph 20 units high.
            var formattedText = new FormattedText(
                "!",
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                _adornedElement.DesiredSize.Height,
                Brushes.Red,
                new NumberSubstitution(),
                96d);

            var adornerRect = new Rect(AdornedElement.DesiredSize);

            // The rect starts at 0,0, so TopRight is (width, 0) and the glyph's top-left corner
            // sits on the element's right edge.
            drawingContext.DrawText(formattedText, adornerRect.TopRight);
        }
    }
}

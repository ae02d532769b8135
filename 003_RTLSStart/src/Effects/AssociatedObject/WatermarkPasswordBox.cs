using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace RTLSStart.Effects.AssociatedObject
{
    /// <summary>
    /// PasswordBox (its content, since PasswordBox is sealed) with the same focus handling as
    /// WatermarkTextBox, plus a fixed border width and font size.
    /// </summary>
    public class WatermarkPasswordBox : ContentControl
    {

        #region Constructors

        public WatermarkPasswordBox()
        {
            // Set explicitly so the box stays in the tab order even if a style turns focus off.
            Focusable = true;
            // Null removes the dotted focus rectangle, so focus is shown only by the control's own
            // template.
            FocusVisualStyle = null;
            // Local values set here take precedence over style setters for the border and font
            // size.
            BorderThickness = new Thickness(2);
            FontSize = 17;
            Content = new PasswordBox();
        }

        #endregion
    }
}

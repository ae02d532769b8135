/*
 * A TextBox that can take keyboard focus but draws no dashed focus rectangle, because its
 * FocusVisualStyle is cleared to null.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace RTLSStart.Effects.AssociatedObject
{
    public class WatermarkTextBox : TextBox
    {

        #region Constructors

        public WatermarkTextBox()
        {
            Focusable = true;
            FocusVisualStyle = null;
        }

        #endregion
    }
}

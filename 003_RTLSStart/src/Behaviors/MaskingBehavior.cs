using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RTLSStart.Behaviors
{
    public static class MaskingBehavior
    {
        #region Public Get/Set Mask
        /// <summary>
        /// The mask is a regular expression tested against the whole text an edit would produce.
        /// IsMatch accepts a match anywhere, so a pattern needs ^ and $ anchors to constrain the
        /// full text.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(string), typeof(MaskingBehavior), new FrameworkPropertyMetadata(OnMaskChanged) { BindsTwoWayByDefault = false });

        public static string GetMask(TextBox textBox)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox");

            return textBox.GetValue(MaskProperty) as string;
        }

        public static void SetMask(TextBox textBox, string mask)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox");

            textBox.SetValue(MaskProperty, mask);
        }
        #endregion

        // This method is called when the Mask Dependency Property is being bound.
        private static void OnMaskChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything other than a TextBox.
            var textBox = (TextBox)dependencyObject;
            string newMask = (string)e.NewValue;

            // Remove old event handlers
            textBox.PreviewTextInput -= TextBoxPreviewTextInput;
            // Unhooking first keeps exactly one subscription per event, however often the mask
            // changes.
            textBox.PreviewKeyDown -= TextBoxPreviewKeyDown;
            DataObject.RemovePastingHandler(textBox, Pasting);

            // If no mask specified, delete the mask property and exit.
            if (newMask == null)
            {
                textBox.ClearValue(MaskProperty);
                return;
            }

            // Set the mask
            textBox.SetCurrentValue(MaskProperty, newMask);

            // Hookup new event handers
            textBox.PreviewTextInput += TextBoxPreviewTextInput;
            textBox.PreviewKeyDown += TextBoxPreviewKeyDown;

            // Attach Paste event handler
            DataObject.AddPastingHandler(textBox, Pasting);
        }

        // Event called when text is being inputted into the textbox.
        private static void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;
            var mask = GetMask(textBox);

            if (mask == null)
                return;

            string proposedText = GetProposedText(textBox, e.Text);

            if (!System.Text.RegularExpressions.Regex.IsMatch(proposedText, mask))
                e.Handled = true;
        }

        // Event called when text is being inputted that needs special attention
        // Mainly this is spaces and deletes
        private static void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            string mask = GetMask(textBox);

            if (mask == null)
                return;

            // A TextBox does not raise PreviewTextInput for Space, so Space is checked here.
            // Backspace and Delete are not checked, so the mask constrains insertions only.
            if (e.Key == Key.Space)
            {
                string proposedText = GetProposedText(textBox, " ");

                if (!System.Text.RegularExpressions.Regex.IsMatch(proposedText, mask))
                    e.Handled = true;
            }
        }

        // Event called when pasting has occurred.
        private static void Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = sender as TextBox;
            var mask = GetMask(textBox);

            if (mask == null)
                return;

            // A paste without string data is always refused.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedText = e.DataObject.GetData(typeof(string)) as string;
                string proposedText = GetProposedText(textBox, pastedText);

                if (!System.Text.RegularExpressions.Regex.IsMatch(proposedText, mask))
                   e.CancelCommand();
            }
            else
                e.CancelCommand();
        }

        // This methods gets the proposed text based on where it is in the textbox
        private static string GetProposedText(TextBox textBox, string newText)
        {
            string proposedText = textBox.Text;

            if (textBox.SelectionStart != -1)
                proposedText = proposedText.Remove(textBox.SelectionStart, textBox.SelectionLength);

            // Any selection is removed before inserting. With text "12", caret at 1 and no
            // selection, typing "x" proposes "1x2".
            proposedText = proposedText.Insert(textBox.CaretIndex, newText);

            return proposedText;
        }
    }
}

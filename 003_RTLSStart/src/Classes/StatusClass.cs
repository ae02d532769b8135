/*
 * Holds one status message with a severity and maps the severity to a brush for display.
 */
using System;
using System.Windows.Media;
using Caliburn.Micro;

namespace RTLSStart.Classes
{
    public class StatusClass : PropertyChangedBase
    {
        public string Message { get; }
        public EnumType Type { get; }
        /// <summary>
        /// The brush is worked out from Type on every read. Info and any value not listed give null
        /// rather than a brush.
        /// </summary>
        public Brush TypeBrush => GetColorForType();

        public enum EnumType
        {
            Info,
            Warning,
            Debug,
            Error
        }

        private Brush GetColorForType()
        {
            switch (Type)
            {
                case EnumType.Info:
                    return null;
                case EnumType.Warning:
                    return Brushes.Orange;
                case EnumType.Debug:
                    return Brushes.DeepPink;
                case EnumType.Error:
                    return Brushes.Red;
                default:
                    return null;
            }
        }

        public StatusClass(string message, EnumType type = EnumType.Info)
        {
            // The timestamp is fixed when the object is built and uses the current culture's long
            // time pattern. For example, in a 24-hour culture it reads "14:05:09: Connected".
            Message = $@"{DateTime.Now:T}: {message}";
            Type = type;
        }
    }
}

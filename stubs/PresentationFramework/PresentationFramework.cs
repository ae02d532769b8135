// Stand-in for the part of WPF's PresentationFramework that ApplicationSettings (003_RTLSStart)
// needs to be loaded and run in the net10.0 tests, where WPF is not there: the window state it
// saves, the status height it hands out and the App class whose XML writer settings it uses.
namespace System.Windows
{
    public enum WindowState { Normal = 0, Minimized = 1, Maximized = 2 }

    public struct GridLength
    {
        public GridLength(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class Application
    {
    }
}

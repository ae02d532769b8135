using System.Text;
using System.Windows;
using System.Xml;

namespace RTLSStart
{
    /// <summary>
    /// The application; App.xaml creates the Bootstrapper, which starts the program.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Settings of every XML file the program writes: indented UTF-8, usable by the
        /// asynchronous writer methods.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettings { get; } = new XmlWriterSettings
        {
            Async = true,
            Indent = true,
            Encoding = new UTF8Encoding(false)
        };
    }
}

/*
 * Supplies the About dialog's data as static read-only properties. It gives the executing
 * assembly's four-part version and a build date taken once from the assembly's file location. It
 * reads the version strings of the RTLS, TOF, TDOA and AOA libraries afresh on every get. It also
 * holds pairs of display name and license text for the listed third-party components. Because all
 * of this is static, every dialog instance shows the same values even though each export is
 * created new; CloseDialog simply closes the dialog.
 */
using RTLSStart.Classes;
using RTLSStart.Properties;
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using ToolsLibrary;

namespace RTLSStart.ViewModels
{
    [Export(typeof(DialogAboutViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class DialogAboutViewModel : DialogViewModel
    {
        #region Variables ..................................................................
        /// <summary>
        /// Static and resolved once, so the version property and the build-date field both read
        /// from the same assembly object.
        /// </summary>
        private static readonly Assembly _assembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Evaluated once, when the type is first used; later dialogs reuse this date instead of
        /// reading the file again.
        /// </summary>
        private static readonly DateTime _buildDate = Tools.RetrieveLinkerTimestamp(_assembly.Location);
        #endregion


        #region Public Properties .........................................................

        public static string AssemblyVersionAsString
        {
            get
            {
                var version = _assembly.GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }
        }
        /// <summary>
        /// Uses the culture set on Resources; when that is null, DateTime.ToString falls back to
        /// the current culture.
        /// </summary>
        public static string AssemblyBuildDateAsString => _buildDate.ToString(Resources.Culture);

        public static string RTLSLibVersionAsString
        {
            get
            {
                // C# requires ref arguments to be initialised, hence the zeros; the library call
                // fills them, and the result reads major.minor.sub.build, e.g. 2.1.0.345.
                ushort major = 0, minor = 0, sub = 0;
                uint build = 0;
                RTLSLib.RTLSLibDotNet.GetLibraryVersion(ref major, ref minor, ref sub, ref build);
                return $"{major}.{minor}.{sub}.{build}";
            }
        }
        public static string TOFLibVersionAsString
        {
            get
            {
                // Same pattern as the RTLS library version, queried from the TOF library.
                ushort major = 0, minor = 0, sub = 0;
                uint build = 0;
                TOFLib.TOFLibDotNet.GetLibraryVersion(ref major, ref minor, ref sub, ref build);
                return $"{major}.{minor}.{sub}.{build}";
            }
        }
        public static string TDOALibVersionAsString
        {
            get
            {
                // Same pattern, queried from the TDOA library.
                ushort major = 0, minor = 0, sub = 0;
                uint build = 0;
                TDOALib.TDOALibDotNet.GetLibraryVersion(ref major, ref minor, ref sub, ref build);
                return $"{major}.{minor}.{sub}.{build}";
            }
        }
        public static string AOALibVersionAsString
        {
            get
            {
                // Same pattern, queried from the AOA library.
                ushort major = 0, minor = 0, sub = 0;
                uint build = 0;
                AOALib.AOALibDotNet.GetLibraryVersion(ref major, ref minor, ref sub, ref build);
                return $"{major}.{minor}.{sub}.{build}";
            }
        }

        /// <summary>
        /// Item1 is the shown component name and Item2 the license text from resources; each tuple
        /// is built once per type.
        /// </summary>
        public static Tuple<string, string> LicenseInnoSetup { get; } = new Tuple<string, string>("Inno Setup", Resources.fileLicenseInnoSetup);
        public static Tuple<string, string> LicenseCaliburnMicro { get; } = new Tuple<string, string>("Caliburn.Micro", Resources.fileLicenseCaliburnMicro);
        public static Tuple<string, string> LicenseControlzEx { get; } = new Tuple<string, string>("ControlzEx", Resources.fileLicenseControlzEx);
        public static Tuple<string, string> LicenseMahAppsMetro { get; } = new Tuple<string, string>("MahApps.Metro", Resources.fileLicenseMahAppsMetro);
        public static Tuple<string, string> LicenseMahAppsMetroIconPacks { get; } = new Tuple<string, string>("MahApps.Metro.IconPacks", Resources.fileLicenseMahAppsMetroIconPacks);
        public static Tuple<string, string> LicenseNLog { get; } = new Tuple<string, string>("NLog", Resources.fileLicenseNLog);
        #endregion


        #region Public Methods  ............................................................
        /// <summary>
        /// Closes through TryClose without passing a dialog result.
        /// </summary>
        public void CloseDialog() => TryClose();
        #endregion
    }
}

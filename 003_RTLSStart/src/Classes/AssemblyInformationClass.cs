using System.Reflection;

namespace RTLSStart.Classes
{
    /// <summary>
    /// Name, product, version and location of the program's assembly, for error reports.
    /// </summary>
    public static class AssemblyInformationClass
    {
        private static readonly Assembly _assembly = typeof(AssemblyInformationClass).Assembly;

        public static string Name => _assembly.GetName().Name;

        public static string Product => _assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

        public static string Version => _assembly.GetName().Version?.ToString();

        public static string Location => _assembly.Location;
    }
}

namespace RTLSStart.Globals
{
    /// <summary>
    /// Imported with using static by RTLSFunctions; it holds no member the program uses yet.
    /// </summary>
    public static class RTLSInformation
    {
    }
}

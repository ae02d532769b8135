namespace RTLSStart.Interfaces
{
    /// <summary>
    /// Marks a ranging result that the ranging view draws and hides.
    /// </summary>
    public interface IRangingDataVisual
    {
    }
}

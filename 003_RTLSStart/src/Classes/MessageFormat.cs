namespace RTLSStart.Classes
{
    /// <summary>
    /// The positioning method a ranging message belongs to: time of flight, time difference of
    /// arrival or angle of arrival.
    /// </summary>
    public enum MessageFormat
    {
        TOF,
        TDOA,
        AOA
    }
}

/*
 * Time-of-flight record whose Distance is the time of flight times 1e-12 times 299792458, so 10000
 * gives about 2.998.
 */
namespace RTLSStart.Classes
{
    public class RangingDataTOFClass : RangingDataClass
    {
        public RangingDataTOFClass(uint timeOfFlight, uint rangingID, uint dateTime) :
            base(rangingID, dateTime)
        {
            TimeOfFlight = timeOfFlight;
            Distance = TimeOfFlight * 1e-12 * 299792458;
        }

        public uint TimeOfFlight { get; }

        public double Distance { get; }
    }
}

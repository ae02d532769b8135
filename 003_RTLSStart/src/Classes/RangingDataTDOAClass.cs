/*
 * One TDOA measurement record. The synchronised anchor's ID bytes become two-digit uppercase hex
 * joined by dashes, and a null sequence gives an empty string. The time of arrival is kept as
 * received.
 */
using System.Linq;
using System.Collections.Generic;

namespace RTLSStart.Classes
{
    public class RangingDataTDOAClass : RangingDataClass
    {
        public RangingDataTDOAClass(IEnumerable<byte> synchronisedAnchorID, ulong timeOfArrival, uint rangingID, uint dateTime, short receivePower) :
            base(rangingID, dateTime)
        {
            SynchronisedAnchorID =
                string.Join("-",
                    synchronisedAnchorID?.Select(c => $"{c:X2}") ?? Enumerable.Empty<string>());
            TimeOfArrival = timeOfArrival;
            // The power arrives in tenths and is divided by 10, so -853 becomes -85.3.
            ReceivePower = receivePower / 10.0;
        }

        /// <summary>
        /// Synchronised Anchor ID of slave anchor
        /// </summary>
        public string SynchronisedAnchorID { get; }

        public ulong TimeOfArrival { get; }

        /// <summary>
        /// Gets the receive power.
        /// </summary>
        /// <value>The receive power.</value>
        public double ReceivePower { get; }
    }
}

/*
 * Base for the measurement records. It keeps the ranging ID and turns dateTime into a DateTime of
 * that many seconds after the Unix epoch, with Kind left Unspecified.
 */
using System;
using Caliburn.Micro;

namespace RTLSStart.Classes
{
    public abstract class RangingDataClass : PropertyChangedBase
    {
        protected RangingDataClass(uint rangingID, uint dateTime)
        {
            RangingID = rangingID;
            DateTime = new DateTime(1970, 1, 1).AddSeconds(dateTime);
        }

        public DateTime DateTime { get; }

        public uint RangingID { get; }
    }
}

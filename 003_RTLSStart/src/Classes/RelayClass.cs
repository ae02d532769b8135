/*
 * Keeps a named byte array together with a hex text form of it, built once.
 */
using System;
using System.Linq;

namespace RTLSStart.Classes
{
    public class RelayClass
    {
        public string Key { get; }
        public byte[] Value { get; }
        public string ValueAsString { get; }

        public RelayClass(string key, byte[] value)
        {
            Key = key;
            Value = value;
            // For example, bytes 0x0A and 0xFF give "0A FF": the trailing space is trimmed, an
            // empty array gives "", and a null array gives null.
            ValueAsString = value == null ? null : value.Aggregate(string.Empty, (total, current) => string.Format("{0}{1:X2} ", total, current)).TrimEnd(Array.Empty<char>());
        }
    }
}

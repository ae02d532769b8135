/*
 * Turns bytes into uppercase two-digit hex pairs joined by an optional separator; null input
 * returns null.
 */
using System.Collections.Generic;
using System.Linq;

namespace RTLSStart.Converters
{
    public static class ByteArrayToStringConverter
    {
        public static string ToHexString(this IEnumerable<byte> array, string separator = "") => array == null ? null : string.Join(separator, array.Select(v => v.ToString("X2")));
    }
}

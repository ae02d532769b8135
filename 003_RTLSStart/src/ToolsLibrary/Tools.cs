using System;
using System.IO;

namespace ToolsLibrary
{
    public static class Tools
    {
        /// <summary>
        /// The link time that the linker writes into the PE file header (seconds since
        /// 1970-01-01 UTC), as local time.
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp(string path)
        {
            const int peHeaderOffset = 60;
            const int linkerTimestampOffset = 8;

            var buffer = new byte[2048];
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                stream.ReadExactly(buffer, 0, Math.Min(buffer.Length, (int)stream.Length));
            }

            var peHeader = BitConverter.ToInt32(buffer, peHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, peHeader + linkerTimestampOffset);
            return DateTimeOffset.FromUnixTimeSeconds((uint)secondsSince1970).LocalDateTime;
        }
    }
}

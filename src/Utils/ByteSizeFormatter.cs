/*
 * Formats a byte count as a number with a 1024-based unit such as KB or MB.
 */
using System;
using System.Linq;

namespace EvreNor.Utils
{
    public static class ByteSizeFormatter
    {
        static readonly string[] BinaryPrefix
            = new string[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string Format(long value, int decimals = 1, bool showBinaryCorrectness = false)
        {
            decimals = Math.Max(decimals, 0);
            if (value < 0)
                return "-" + Format(-value, decimals, false);

            if (value == 0)
                return string.Format("{0:n" + decimals + "} B", 0);

            // n is the whole power of 1024 at or below value: 1536 gives n = 1 and "1.5 KB".
            int n = (int)Math.Log(value, 1024);
            decimal d = (decimal)value / (1L << (n * 10));

            // Moves up one unit when rounding would show four digits: 1,048,000 bytes is 1023.4
            // KB, so it prints "1.0 MB".
            if (!showBinaryCorrectness && Math.Round(d, decimals) >= 1000)
            {
                n++;
                d /= 1024;
            }

            return string.Format("{0:n" + decimals + "} {1}", d, BinaryPrefix[n]);
        }
    }
}

using System;

namespace MiteNia
{
    public static class ExtensionMethods
    {
        private static readonly string[] DEF_SIZE_UNITS = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// Byte count in the largest unit that keeps the number at 1 or more, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string ToFileSize(this UInt64 bytes)
        {
            return ToFileSize(bytes, SCSFileTransfer.DEF_ONE_K);
        }

        public static string ToFileSize(this double value, int unit)
        {
            int order = 0;
            while (Math.Abs(value) >= unit && order < DEF_SIZE_UNITS.Length - 1)
            {
                value /= unit;
                order++;
            }
            return String.Format("{0:0.##} {1}", value, DEF_SIZE_UNITS[order]);
        }

        /// <summary>
        /// Seconds as hh:mm:ss, e.g. 3725 gives "01:02:05"; 0 (nothing left or no speed yet) gives "".
        /// </summary>
        public static string ToHHMMSS(UInt64 seconds)
        {
            if (seconds == 0)
                return "";
            return String.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }
    }
}

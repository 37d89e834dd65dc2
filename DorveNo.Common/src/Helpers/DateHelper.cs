using System;

namespace DorveNo.Common.Helpers
{
    public static class DateHelper
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC to the local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }
    }
}

using System;
using System.Globalization;

namespace AlbeLix.Tools
{
    public static class DateTimeTools
    {
        /// <summary>
        /// MM/dd/yyyy, always ten characters, e.g. 11/28/2014.
        /// </summary>
        public static string ShortDateStringInvariantCulture(DateTime dateTime)
        {
            return dateTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        public static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }
}

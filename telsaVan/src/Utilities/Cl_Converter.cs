/*
 * Converts between DateTime and whole seconds since 1970-01-01. Unlike the copy in Cl_Common,
 * ConvertLongToDateTime here returns the UTC value without converting to local time.
 */
using System;

namespace telsaVan.Utilities
{
    public static class Cl_Converter
    {
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            DateTime vrlDateTime = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - vrlDateTime).TotalSeconds);
        }

        public static DateTime ConvertLongToDateTime(long vrpLongDate)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Convert.ToDouble(vrpLongDate));
        }
    }
}

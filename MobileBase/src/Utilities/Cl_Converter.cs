using System;

namespace MobileBase.Utilities
{
    public static class Cl_Converter
    {
        /// <summary>
        /// Converts DateTime to Long
        /// </summary>
        /// <param name="vrpDateTime"></param>
        /// <returns>DateTime as long</returns>
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            // The DateTime's Kind is not consulted, so the caller decides which clock the value
            // and the epoch are read on.
            DateTime ld_UnixEpoch = new DateTime(1970, 1, 1);
            // Convert.ToInt64 rounds fractional seconds to the nearest whole second, halves to
            // even: 1970-01-02 00:00:00.5 gives 86400.
            return Convert.ToInt64((vrpDateTime - ld_UnixEpoch).TotalSeconds);
        }

        /// <summary>
        /// Converts long to DateTime
        /// </summary>
        /// <param name="vrpLongDate"></param>
        /// <returns>Long as DateTime</returns>
        public static DateTime ConvertLongToDateTime(long vrpLongDate)
        {
            // This is the inverse of ConvertDateTimeToLong, with the same Kind-free epoch: 86400
            // gives 1970-01-02 00:00:00.
            return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(vrpLongDate);
        }
    }
}

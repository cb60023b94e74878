/*
 * Parses date text in the current culture, returning the current UTC time when parsing fails, and
 * writes dates as second-precision text with no zone.
 */
using System;

namespace TorbeVan.DataConversionHelpers
{
    public class WebDateTimeHelper
    {
        public static DateTime ParseString(string datetime)
        {
            DateTime date;

            if (DateTime.TryParse(datetime, out date))
            {
                return date;
            }

            return DateTime.UtcNow;
        }

        public static string DateString(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}

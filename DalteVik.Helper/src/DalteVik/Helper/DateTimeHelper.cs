using System;
using System.Globalization;

namespace DalteVik.Helper
{
    /// <summary>
    /// Writes and reads the date and time values that business objects keep as strings.
    /// </summary>
    public static class DateTimeHelper
    {
        const string Format = "yyyy-MM-dd HH:mm:ss";

        public static string SerializeDateTime(DateTime value)
        {
            return value.ToString(Format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the default when the value is empty or not a date.
        /// </summary>
        public static DateTime DeserializeDateTime(string value, DateTime defaultValue)
        {
            DateTime result;
            if (DateTime.TryParseExact(value, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return defaultValue;
        }
    }
}

/*
 * Turns a date/time string into the sortable "yyyy-MM-dd HH:mm:ss" form. It tries a plain parse
 * first and then, if the caller allows it, a parse of a rearranged copy built from fixed character
 * positions; if every attempt fails, the input comes back unchanged.
 */
using System;
using System.Linq;
using System.Text;

namespace DalteVik.CommonLibrary
{
    public class SortFormatter
    {
        /// <summary>
        /// Formats the dateTime to yyyy-MM-dd HH:mm:ss format.
        /// </summary>
        /// <param name="dateTime">The dateTime to format</param>
        /// <param name="canUseEagleFormat">Whether or not dateTime can use Eagle specific formatting</param>
        /// http://msdn.microsoft.com/en-us/library/system.datetime.parse.aspx
        public static string FormatDateTime(string dateTime, bool canUseEagleFormat)
        {
            // Any exception from parsing or slicing is swallowed, so the caller gets the input
            // back rather than an error.
            try
            {
                if (!String.IsNullOrEmpty(dateTime))
                {
                    DateTime dt;
                    // TryParse uses the current culture, so a string such as "03/04/2020" can mean
                    // different dates on different machines.
                    if (DateTime.TryParse(dateTime, out dt))
                    {
                        return dt.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else if (canUseEagleFormat && dateTime.Length >= 28)
                    {
                        // The copy is built from characters 4–6, 7–9, 23–27 and 10–18, in that
                        // order; the length check of at least 28 keeps Substring(23, 5) within
                        // range, since it reads up to index 27.
                        StringBuilder sb = new StringBuilder();
                        sb.Append(dateTime.Substring(4, 3));
                        sb.Append(dateTime.Substring(7, 3));
                        sb.Append(dateTime.Substring(23, 5));
                        sb.Append(dateTime.Substring(10, 9));
                        if (DateTime.TryParse(sb.ToString(), out dt))
                        {
                            return dt.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                }
            }
            catch { }
            // Reached for null or empty input, for text that neither parse accepts, or after an
            // exception; null stays null.
            return dateTime;
        }
    }
}

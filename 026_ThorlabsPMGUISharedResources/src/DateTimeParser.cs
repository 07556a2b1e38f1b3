using System;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.SharedResources
{
    public static class DateTimeParser
    {
        /// <summary>
        /// Formats the given DateTime using the localized date format and adding at its end the time format pattern
        /// </summary>
        /// <param name="dateTime">The DateTime instance to format</param>
        /// <returns></returns>
        public static String ToString(DateTime dateTime)
        {
            string dateString = "";
            try
            {
                dateString = dateTime.ToString(LocalizeDictionary.Instance.Culture);
                // Keeps only the culture's date part, which comes before the first space in its
                // default date-and-time text. With no space, IndexOf gives -1, Substring throws,
                // and the catch falls back.
                dateString = dateString.Substring(0, dateString.IndexOf(" "));
            }
            catch (Exception)
            {
                return dateTime.ToString();
            }
            // Time is appended with a fixed 24-hour pattern, whatever the chosen culture uses.
            return dateString + dateTime.ToString(" HH:mm:ss");
        }

        public static String ToStringWithMilliseconds(DateTime dateTime)
        {
            string dateString = "";
            try
            {
                dateString = dateTime.ToString(LocalizeDictionary.Instance.Culture);
                dateString = dateString.Substring(0, dateString.IndexOf(" "));
            }
            catch (Exception)
            {
                return dateTime.ToString();
            }
            return dateString + dateTime.ToString(" HH:mm:ss.fff");
        }
    }
}

/*
 * Maps a resolution word and a measurement range to a digit count, choosing one of three tables by
 * the band the range falls in. It also defines a small holder that pairs an enable flag with a
 * source object.
 */
using System;

namespace Thorlabs.PMGUI.SharedResources
{
    public static class ResolutionConverter
    {
        /// <summary>
        /// Get the resolution of the measurement
        /// </summary>
        /// <param name="resolution">Resolution as "Low", "Medium" or "High"</param>
        /// <param name="range">Range in mW</param>
        /// <param name="defaultResolution">If the conversion fails, the default value is set</param>
        public static int GetResolution(string resolution, double range, int defaultResolution = 3)
        {
            try
            {
                // A word that matches none of the three exact, case-sensitive strings keeps this
                // default in every band, so "low" in lowercase returns defaultResolution.
                int result = defaultResolution;

                // The bands are 10 to 99.9 (Low 1, Medium 2, High 3) and 100 to 999.9 (one digit
                // fewer). Everything else uses the last table, including ranges below 10, above
                // 999.9 and gaps such as 99.95. Range 50 with "High" gives 3, and range 5000 with
                // "High" gives 4.
                if (range >= 10 && range <= 99.9)
                {
                    if (resolution.Equals("Low")) result = 1;
                    else if (resolution.Equals("Medium")) result = 2;
                    else if (resolution.Equals("High")) result = 3;
                }
                else if (range >= 100 && range <= 999.9)
                {
                    if (resolution.Equals("Low")) result = 0;
                    else if (resolution.Equals("Medium")) result = 1;
                    else if (resolution.Equals("High")) result = 2;
                }
                else
                {
                    if (resolution.Equals("Low")) result = 2;
                    else if (resolution.Equals("Medium")) result = 3;
                    else if (resolution.Equals("High")) result = 4;
                }

                return result;

            }
            catch { }

            // A null resolution throws on Equals, and the empty catch sends it here.
            return defaultResolution;
        }
    }

    public class SettingsInfo
    {
        public bool EnableSettings { get; set; }
        public object Source { get; set; }
    }
}

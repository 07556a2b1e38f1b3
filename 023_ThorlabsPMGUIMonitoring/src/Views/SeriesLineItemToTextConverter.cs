using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using Thorlabs.PMGUI.BaseDevice;

using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.Monitoring.Views

{
    /// <summary>
    /// This class is called by WPF bindings to create a textual representation of a line in a live chart.
    /// </summary>
    public class SeriesLineItemToTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// This method is called by the binding to get the scaled value as text.
        /// </summary>
        /// <param name="values">The value and the unit prefix.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>the scaled value with three decimals as string.</returns>
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Needs exactly two values: a double reading and a string unit prefix. Any other
            // shape, or a failure inside the try, gives an empty string, so the binding never
            // throws.
            if (values != null && values.Length == 2 && values[0] != null && values[1] != null && values[0] is double && values[1] is string)
            {
                double value;
                try
                {
                    value = (double)values[0];
                    double factor = MathRanges.GetFactorFromPrefix((string)values[1]);
                    // The value is scaled by the prefix factor and shown with three decimals in
                    // the localization culture, not the binding culture. This makes the decimal
                    // separator follow the chosen language.
                    double result = Math.Round(value * factor, 3);
                    return result.ToString("F3",LocalizeDictionary.Instance.Culture);
                }
                catch { }
            }

            return "";
        }

        /// <summary>
        /// This method is never called.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>NotImplementedException.</returns>
        public Object[] ConvertBack(Object value, Type[] targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

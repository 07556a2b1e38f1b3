/*
 * Turns a DriverType binding value into a driver display name. MultiPowerMeter shows NI-VISA and
 * every other value shows WinUSB. Conversion runs one way only, because ConvertBack throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Thorlabs.PMDriverSwitcher.ViewModels;

namespace Thorlabs.PMDriverSwitcher.Converters
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class DriverToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast: a null value throws NullReferenceException, and a boxed
            // value of another type throws InvalidCastException.
            DriverType itemValue = (DriverType)value;

            switch (itemValue)
            {
                case DriverType.MultiPowerMeter:
                    return "NI-VISA";
                case DriverType.OpticalPowerMonitor:
                    return "WinUSB";               
                // Reached by any numeric value outside the two declared members, which also
                // displays as WinUSB.
                default:
                    return "WinUSB";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Generic WPF value converters that map a boolean binding source onto one of two configurable
 * values, TrueValue or FalseValue. The closed subclasses for strings, geometries, visibility,
 * integers and booleans can be instantiated from XAML without generic type arguments.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Thorlabs.PMDriverSwitcher.Converters
{
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source is treated as false. Otherwise the value is unboxed to bool, so a
            // non-bool source throws InvalidCastException.
            if (value is null)
            {
                return FalseValue;
            }
            else
            {
                return (bool)value ? TrueValue : FalseValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a value equal to TrueValue maps back to true; null or any other value gives
            // false.
            return value is null ? false : value.Equals(TrueValue);
        }
    }
    public class BoolToStringConverter : BoolToValueConverter<string>
    {
    }

    public class BoolToGeometryConverter : BoolToValueConverter<Geometry>
    {
    }

    public class BoolToVisibilityConverter : BoolToValueConverter<Visibility>
    {
    }

    public class BoolToIntConverter : BoolToValueConverter<int>
    {
    }

    public class BoolToInvertedBoolConverter : BoolToValueConverter<bool>
    {
    }
}

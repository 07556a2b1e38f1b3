/*
 * Maps a bool binding onto TrueValue or FalseValue, both set in XAML; a null source gives
 * FalseValue. ConvertBack gives true only for a value equal to TrueValue, so any other value, null
 * included, reads back as false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Thorlabs.PMGUI.SharedResources.Converters
{
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return FalseValue; }
            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null ? value.Equals(TrueValue) : false;
        }
    }

    public class BoolToVisibilityConverter : BoolToValueConverter<Visibility>
    {
    }

    public class BoolToInvertedBoolConverter : BoolToValueConverter<bool>
    {
    }
}

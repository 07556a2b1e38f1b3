/*
 * Maps a bound bool to one of two configurable values of type T, and the empty subclasses fix T to
 * string, Geometry, Visibility, int or bool.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace Thorlabs.PMScriptWriter.Converters
{
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source gives FalseValue; any non-bool value throws on the cast below.
            if (value == null) { return FalseValue; }
            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a value equal to TrueValue converts back to true; FalseValue, null and anything
            // else give false.
            return value != null ? value.Equals(TrueValue) : false;
        }

        #endregion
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

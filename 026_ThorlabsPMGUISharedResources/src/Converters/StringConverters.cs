using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Powermeter;

namespace Thorlabs.PMGUI.SharedResources.Converters
{
    /// <summary>
    /// Passes a text through, or gives DefaultString while the text is null or empty.
    /// </summary>
    public class DefaultStringConverter : IValueConverter
    {
        public string DefaultString { get; set; } = string.Empty;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            return string.IsNullOrEmpty(text) ? DefaultString : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Formats a DateTime as the localized date with the time to the millisecond.
    /// </summary>
    public class DateFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? DateTimeParser.ToStringWithMilliseconds(dateTime) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Collapses an element while its text is null or empty.
    /// </summary>
    public class EmptyStringToVisConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Binds a bool control to a "True"/"False" text property, in both directions. Text that is
    /// not a bool gives false.
    /// </summary>
    public class BoolStringToBoolConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result;
            return bool.TryParse(value as string, out result) && result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked ? isChecked.ToString() : bool.FalseString;
        }
    }

    /// <summary>
    /// True while the bound PM103 mode equals TrueValue; checking the control asks for TrueValue.
    /// </summary>
    public class PM103PhotoStateToBool : IValueConverter
    {
        public PM103PhotoState TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(TrueValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? (object)TrueValue : Binding.DoNothing;
        }
    }
}

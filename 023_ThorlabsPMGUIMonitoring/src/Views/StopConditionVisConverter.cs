/*
 * WPF value converter that collapses an element, so it takes no layout space, when the bound value
 * is LtmStopCondition.IndefiniteMonitoring, and shows it for every other value, including null or
 * other types; converting back throws NotImplementedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.BaseDevice;


namespace Thorlabs.PMGUI.Monitoring.Views
{
    public class StopConditionVisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // invisible if infinite is selected
            if (value != null && value is LtmStopCondition && ((LtmStopCondition)value) == LtmStopCondition.IndefiniteMonitoring)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

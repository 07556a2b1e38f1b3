/*
 * Localized display of device values for bindings: each value or list item is turned into text
 * with ToString and looked up as a localization key. The single-value and list converters share
 * that lookup, so a selected value shows exactly the text of its list entry. The named subclasses
 * add no code; they only give XAML non-generic types to declare, and for the list converters they
 * fix the item type T.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Powermeter;
using SinglePhotonCounter;
using WavelengthMeter;

namespace Thorlabs.PMGUI.SharedResources.Converters
{
    /// <summary>
    /// Shows a device value (a text or an enum member) as its localized text. The same text is
    /// produced by the list translators, so the selected value matches its entry in the list.
    /// </summary>
    public class ValueTranslator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For an enum the key is the member name; null stays null instead of becoming a
            // lookup.
            return value == null ? null : LocalizationProvider.GetLocalizedValue(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: DoNothing leaves the source unchanged when the target is edited.
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Turns a list of device values into the list of their localized texts, item i for item i.
    /// </summary>
    public class ListValueTranslator<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a sequence of T, null included, gives null rather than an
            // empty list.
            if (!(value is IEnumerable<T> items))
            {
                return null;
            }

            List<string> texts = new List<string>();
            foreach (T item in items)
            {
                // A null item becomes empty text instead of being dropped, which would shift every
                // later index.
                texts.Add(item == null ? string.Empty : LocalizationProvider.GetLocalizedValue(item.ToString()));
            }

            // A new list on each call, so later changes to the source list show only after the
            // binding converts again.
            return texts;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// ValueTranslator takes any object, so these differ only by name.
    /// </summary>
    public class StringTranslator : ValueTranslator { }
    public class BeamShapeTranslator : ValueTranslator { }
    public class BeamTypeTranslator : ValueTranslator { }
    public class BandwidthTranslator : ValueTranslator { }
    public class SPCNTModeTranslator : ValueTranslator { }
    public class SPCNTValueTranslator : ValueTranslator { }
    public class WavelengthMeterTypeTranslator : ValueTranslator { }
    public class WavelengthMeterMeasurementModeTranslator : ValueTranslator { }
    public class WavelengthMeterReferenceSourceTranslator : ValueTranslator { }

    /// <summary>
    /// Each fixes T for one device type; a list of another item type fails the IEnumerable&lt;T&gt;
    /// test and gives null.
    /// </summary>
    public class ListTranslator : ListValueTranslator<string> { }
    public class ListBeamShapeTranslator : ListValueTranslator<BeamShape> { }
    public class ListBeamTypeTranslator : ListValueTranslator<BeamType> { }
    public class ListBandwidthTranslator : ListValueTranslator<Bandwidth> { }
    public class ListTrigegrSourceTranslator : ListValueTranslator<TriggerSourceType> { }
    public class ListTriggerTypeTranslator : ListValueTranslator<TriggerType> { }
    public class ListSignalShapeTranslator : ListValueTranslator<SignalShapeType> { }
    public class ListSPCNTModeTranslator : ListValueTranslator<SPCNTMeasurementMode> { }
    public class ListSPCNTValueTranslator : ListValueTranslator<SPCNTMeasurementValue> { }
    public class ListWavelengthMeterTypeTranslator : ListValueTranslator<WavelengthMeterMeasurementType> { }
    public class ListWavelengthMeterMeasurementModeTranslator : ListValueTranslator<WavelengthMeterMeasurementMode> { }
    public class ListWavelengthMeterReferenceSourceTranslator : ListValueTranslator<WavelengthMeterReferenceSource> { }
}

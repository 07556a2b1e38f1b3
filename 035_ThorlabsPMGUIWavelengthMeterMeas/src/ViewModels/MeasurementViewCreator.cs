/*
 * Builds the list of measurements a user can pick for a wavelength meter by reflecting over the
 * properties of a source object. CreateMeasurementAttributes scans each public property for
 * MeasurementAttribute markers and keeps those flagged for the measurement view. It turns each
 * into an Info through CreateInfo and appends it to the caller's collection. Entries already in
 * the collection are kept, so repeated calls add further entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using WavelengthMeter;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;


namespace Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels
{
    public static class MeasurementViewCreator
    {
        /// <summary>
        /// Copies the attribute's metadata into a fresh Info and stamps it with the meter's serial
        /// number as SourceID; with a null meter, SourceID stays null.
        /// </summary>
        public static Info CreateInfo(WavelengthMeter.WavelengthMeter wlMeter, MeasurementAttribute measurementAttribute)
        {
            Info measurement = new Info();
            measurement.SourceID  = wlMeter?.UniqueIdentifier;
            if (wlMeter != null)
            {
                measurement.SourceID = wlMeter.SerialNumber;
            }

            // KeyName keeps the raw attribute name as the lookup key, while Name holds the
            // localized text for display.
            measurement.KeyName = measurementAttribute.Name;
            measurement.Name = LocalizationProvider.GetLocalizedValue(measurement.KeyName);
            measurement.Binding = measurementAttribute.Binding;
            measurement.PropertyType = measurementAttribute.PropertyType;
            measurement.BaseUnit = measurementAttribute.Unit;
            measurement.ObjectType = measurementAttribute.ClassType;
            // Every new entry starts unselected, whatever was chosen before.
            measurement.IsSelected = false;
            measurement.Range = measurementAttribute.Range;
            
            return measurement;
        }

        public static void CreateMeasurementAttributes(ObservableCollection<Info> measurementsToSelect, object actualSource, WavelengthMeter.WavelengthMeter wlMeter)        {
            foreach (PropertyInfo propertyInfo in actualSource.GetType().GetProperties())
            {
                IEnumerable<MeasurementAttribute> measurementAttributes = new List<MeasurementAttribute>();
                // Passing true includes attributes declared on base members, so inherited
                // measurement properties are found too.
                var attributes = propertyInfo.GetCustomAttributes(typeof(MeasurementAttribute), true);

                if (attributes == null || attributes.Length == 0)
                {
                    measurementAttributes = propertyInfo.GetCustomAttributes<MeasurementAttribute>();
                }
                else
                {
                    // Only items that really are MeasurementAttribute are copied into the list;
                    // anything else the call returned is dropped.
                    foreach (var cur_attr in attributes)
                    {
                        if (cur_attr is MeasurementAttribute)
                        {
                            (measurementAttributes as List<MeasurementAttribute>).Add(cur_attr as MeasurementAttribute);
                        }
                    }
                }

                foreach (MeasurementAttribute info in measurementAttributes)
                {
                    // An attribute must be non-null and have UseForMeasurementView set to appear.
                    if (info != null)
                        if (info.UseForMeasurementView)
                        {
                            // LimitedDoubleData properties on a device are offered only when the
                            // property named by Binding currently holds a value; all other types
                            // are added without that check.
                            if (info.PropertyType == typeof(LimitedDoubleData) && actualSource is IBaseDevice)
                            {
                                PropertyInfo property = actualSource.GetType().GetProperty(info.Binding);
                                // If Binding names no property (property is null) or the getter
                                // throws, the catch skips just this attribute and moves on to the
                                // next one.
                                try
                                {
                                    if (property.GetValue(actualSource, null) != null)
                                    {
                                        Info measurement = CreateInfo( wlMeter, info);
                                        measurementsToSelect.Add(measurement);
                                    }
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                Info measurement = CreateInfo(wlMeter, info);
                                measurementsToSelect.Add(measurement);
                            }
                        }
                }
            }
        }
    }
}

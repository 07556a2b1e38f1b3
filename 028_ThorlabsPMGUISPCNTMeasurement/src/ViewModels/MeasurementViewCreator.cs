/*
 * Builds Info descriptors for the measurement view by reflecting over the public properties of a
 * source object and reading their MeasurementAttribute entries. CreateMeasurementAttributes walks
 * every property, keeps the attributes flagged UseForMeasurementView, and appends one Info per
 * attribute to the caller's collection through CreateInfo. CreateInfo copies the attribute's
 * fields and adds a localized display name. For LimitedDoubleData attributes on an IBaseDevice, an
 * entry is added only when the property named by the attribute's Binding currently reads as
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.SPCNTMeasurement.ViewModels
{
    public static class MeasurementViewCreator
    {
        public static  Info CreateInfo(SinglePhotonCounter.SPCNT spcnt, MeasurementAttribute measurementAttribute)
        {
            Info info = new Info();
            // Without a device SourceID stays null; with one, the serial number set below
            // overwrites the unique identifier.
            info.SourceID = spcnt?.UniqueIdentifier;
            if (spcnt != null)
            {
                info.SourceID = spcnt.SerialNumber;
            }
            info.KeyName = measurementAttribute.Name;
            // KeyName keeps the raw attribute name, and Name is its localized text looked up from
            // that key.
            info.Name = LocalizationProvider.GetLocalizedValue(info.KeyName);
            info.Binding = measurementAttribute.Binding;
            info.PropertyType = measurementAttribute.PropertyType;
            info.BaseUnit = measurementAttribute.Unit;
            info.ObjectType = measurementAttribute.ClassType;
            info.IsSelected = false;
            info.Range = measurementAttribute.Range;
            return info;
        }

        public static void CreateMeasurementAttributes(ObservableCollection<Info> measurementsToSelect, object actualSource, SinglePhotonCounter.SPCNT spcnt)
        {
            foreach (var pInfo in actualSource.GetType().GetProperties())
            {
                IEnumerable<MeasurementAttribute> attributes = new List<MeasurementAttribute>();

                var data = pInfo.GetCustomAttributes(typeof(MeasurementAttribute), true);

                // If the inherited lookup returns nothing, the generic extension lookup is tried
                // instead; otherwise the matching items are copied into the list created above.
                if (data == null || data.Length == 0)
                {
                    attributes = pInfo.GetCustomAttributes<MeasurementAttribute>();
                }
                else
                {
                    // In this branch attributes still holds the List created above, so the cast to
                    // List succeeds.
                    foreach (var item in data)
                    {
                        if (item is MeasurementAttribute)
                        {
                            (attributes as List<MeasurementAttribute>).Add(item as MeasurementAttribute);
                        }
                    }
                }

                foreach (MeasurementAttribute measurementAttribute in attributes)
                {
                    if (measurementAttribute != null && measurementAttribute.UseForMeasurementView)
                    {

                        if (measurementAttribute.PropertyType == typeof(LimitedDoubleData) && actualSource is BaseDevice.IBaseDevice)
                        {
                            // The property is looked up by the attribute's Binding name rather
                            // than taken from pInfo. If no property has that name, lprop is null,
                            // and the exception thrown below is caught, so the attribute is
                            // skipped.
                            var lprop = actualSource.GetType().GetProperty(measurementAttribute.Binding);


                            try
                            {
                                if (lprop.GetValue(actualSource, null) != null)
                                {
                                    Info info = CreateInfo(spcnt, measurementAttribute);
                                    measurementsToSelect.Add(info);
                                }
                                // Continuing here, whether or not an entry was added, keeps the
                                // unconditional add below from running for this attribute.
                                continue;
                            }
                            catch
                            {
                                continue;
                            }

                        }

                        // Every other qualifying attribute is added without checking the
                        // property's current value.
                        Info info2 = CreateInfo(spcnt, measurementAttribute);
                        measurementsToSelect.Add(info2);

                    }


                }

            }
        }
        
    }
}

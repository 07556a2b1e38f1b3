using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Thorlabs.PMGUI.BaseDevice;
using Powermeter;
using TemperatureSensor;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// The half of InformationManager that finds the measurements of a device and reads their values on the
    /// worker thread.
    /// </summary>
    public partial class InformationManager
    {
        #region Private Methods

        /// <summary>
        /// Adds a properties entry and a NaN lookup row for every MeasurementAttribute of the device marked
        /// UseForMonitoring. Objects that are not IBaseDevice have no name for their rows and add nothing.
        /// </summary>
        private void GetPropertiesofObject(IBaseDevice device, object source)
        {
            if (device == null || source == null)
                return;

            DeviceInfoAttribute deviceInfo = device.GetType().GetCustomAttributes(typeof(DeviceInfoAttribute), true).FirstOrDefault() as DeviceInfoAttribute;
            this.GetPropertiesofObject(device, source, deviceInfo, string.Empty);
        }

        /// <summary>
        /// Descends into the properties whose type the device's DeviceInfoAttribute lists in ValidTypes, unless
        /// their ExParamAttribute leaves them out of monitoring. The two channel sensors of a two-channel power
        /// meter carry the same measurement names, so their rows get the channel in front, e.g. "CH1Power".
        /// </summary>
        private void GetPropertiesofObject(IBaseDevice device, object source, DeviceInfoAttribute deviceInfo, string channel)
        {
            foreach(PropertyInfo property in source.GetType().GetProperties())
            {
                ExParamAttribute exParam = null;
                foreach(object attribute in property.GetCustomAttributes(true))
                {
                    MeasurementAttribute measurement = attribute as MeasurementAttribute;
                    if(measurement != null && measurement.UseForMonitoring)
                    {
                        this.properties.Add(new Tuple<string, object, Type, string, string, string, PropertyInfo>(
                            device.CustomName, source, measurement.PropertyType, channel + measurement.Name, measurement.Binding, measurement.Unit, property));

                        lock(lockTable)
                        {
                            this.lookUpTablePropertiesValues.Add(new LookUpTableItem()
                            {
                                DeviceClass = deviceInfo?.DeviceClass,
                                DeviceName = device.CustomName,
                                ParameterName = channel + measurement.Name,
                                RawValue = double.NaN,
                                Unit = measurement.Unit,
                                ConvertedValue = double.NaN,
                                ConvertedUnit = measurement.Unit
                            });
                        }
                    }

                    if(attribute is ExParamAttribute)
                    {
                        exParam = attribute as ExParamAttribute;
                    }
                }

                if(deviceInfo?.ValidTypes == null || !deviceInfo.ValidTypes.Contains(property.PropertyType) || (exParam != null && !exParam.UseForMonitoring))
                    continue;

                object subObject = property.GetValue(source, null);
                if(subObject != null)
                {
                    string subChannel = (device as PMDevice)?.SensorCH2 != null && property.Name.StartsWith("SensorCH") ? property.Name.Substring("Sensor".Length) : channel;
                    this.GetPropertiesofObject(device, subObject, deviceInfo, subChannel);
                }
            }
        }

        /// <summary>
        /// One pass of the worker loop: probes plugged in or pulled out since the last pass get their rows added
        /// or removed, then every lookup row takes the current value of its property. The converted value is the
        /// raw value in the unit prefix that suits it, e.g. 0.0025 W gives 2.5 mW; a property that is null or
        /// can't be read gives NaN.
        /// </summary>
        private void dispatcherTimerTick()
        {
            foreach(object device in this.connectedDevices)
            {
                if(device is PM400)
                    this.HandlePossibleTemperatureSensor(device as PM400);
                else if(device is PMAnalog)
                    this.HandlePossibleTemperatureSensor(device as PMAnalog);
                else if(device is TSP01)
                    this.HandlePossibleThermistor(device as TSP01);
            }

            foreach(Tuple<string, object, Type, string, string, string, PropertyInfo> property in this.properties)
            {
                double value = double.NaN;
                try
                {
                    object reading = property.Item7.GetValue(property.Item2, null);
                    if(reading is LimitedDoubleData)
                        value = (reading as LimitedDoubleData).Value;
                    else if(reading != null)
                        value = Convert.ToDouble(reading, CultureInfo.InvariantCulture);
                }
                catch
                {
                }

                string prefix = MathRanges.ComputeMeasurementUnitPrefix(value, property.Item6);
                lock(lockTable)
                {
                    LookUpTableItem item = this.lookUpTablePropertiesValues.Find(row => row.DeviceName.Equals(property.Item1) && row.ParameterName.Equals(property.Item4));
                    if(item == null)
                        continue;

                    item.RawValue = value;
                    item.ConvertedValue = value * MathRanges.GetFactorFromPrefix(prefix);
                    item.ConvertedUnit = prefix + property.Item6;
                    // A wavelength meter counts its measurements, so the logger can tell a new value from a repeated one.
                    if(property.Item2 is WavelengthMeter.WavelengthMeter)
                        item.ValueNumber = (property.Item2 as WavelengthMeter.WavelengthMeter).MeasurementNumber;
                }
            }
        }

        #endregion Private Methods
    }
}

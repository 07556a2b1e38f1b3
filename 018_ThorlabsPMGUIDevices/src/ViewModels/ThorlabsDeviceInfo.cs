/*
 * Holds a device's connection and sensor details as bindable properties. Almost every setter
 * returns early when the value is unchanged, so a notification is raised only on a real change,
 * named after the property. The connection flags are linked: setting UseBattery, IsEthernetDevice
 * or IsBluetoothDevice to true also sets IsUSBDevice to false. That change raises IsUSBDevice's
 * notification before the triggering property's own. A new instance reports a USB device with one
 * channel, a battery charge of 100.0 and no sensor.
 */
namespace Thorlabs.PMGUI.Devices.ViewModels
{
    using Prism.Mvvm;
    using Thorlabs.PMGUI.BaseDevice;

    /// <summary>
    /// Extends DeviceInfo, which supplies the RaisePropertyChanged method that every guarded setter
    /// below calls after storing its new value.
    /// </summary>
    public class ThorlabsDeviceInfo : DeviceInfo
    {
        #region Private Fields

        /// <summary>
        /// Starts at 100.0, so BatteryCharge reads full until something assigns it.
        /// </summary>
        private double batteryCharge = 100.0;
        private string sensorType = "";
        private string sensorType2 = "";
        /// <summary>
        /// Unlike the type and name strings, which start empty, both wavelength-range fields start
        /// null, so a binding sees null until they are assigned.
        /// </summary>
        private string sensorWavelengthRange;
        private string sensorWavelengthRange2;
        private string sensorWavelengthRangeName = "";
        private string sensorWavelengthRangeName2 = "";
        /// <summary>
        /// Null until assigned, so SerialNumber reads null on a new instance.
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// USB is the default transport; only the battery, Ethernet and Bluetooth setters turn it
        /// off.
        /// </summary>
        private bool isUsbDevice = true;
        private bool hasSensor;
        private bool useBattery;
        private bool isEthernetDevice;
        private bool isBluetoothDevice;

        #endregion Private Fields

        #region Public Properties

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                // String equality compares content, so assigning an equal string, or null over
                // null, changes nothing and raises no notification.
                if (serialNumber == value)
                {
                    return;
                }

                serialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// ChannelCount and ShouldHaveSensor are plain auto-properties with no notification, so a
        /// bound view does not refresh when they change; the constructor sets ChannelCount to 1.
        /// </summary>
        public ushort ChannelCount { get; set; }
        public bool ShouldHaveSensor { get; set; }

        public bool HasSensor
        {
            get
            {
                return hasSensor;
            }
            set
            {
                if (hasSensor == value)
                {
                    return;
                }
                hasSensor = value;
                RaisePropertyChanged("HasSensor");
            }
        }

        public string SensorType
        {
            get => sensorType;
            set
            {
                if (sensorType == value)
                {
                    return;
                }
                sensorType = value;
                RaisePropertyChanged("SensorType");
            }
        }

        public string SensorWavelengthRangeName
        {
            get => sensorWavelengthRangeName;
            set
            {
                if (sensorWavelengthRangeName == value)
                {
                    return;
                }
                sensorWavelengthRangeName = value;
                RaisePropertyChanged("SensorWavelengthRangeName");
            }
        }

        public string SensorWavelengthRange
        {
            get
            {
                return sensorWavelengthRange;
            }
            set
            {
                if (sensorWavelengthRange == value)
                {
                    return;
                }
                sensorWavelengthRange = value;
                RaisePropertyChanged("SensorWavelengthRange");
            }
        }

        /// <summary>
        /// The second-sensor properties mirror the first set, with their own fields and
        /// notification names, so each set changes independently.
        /// </summary>
        public string SensorType2
        {
            get => sensorType2;
            set
            {
                if (sensorType2 == value)
                {
                    return;
                }
                sensorType2 = value;
                RaisePropertyChanged("SensorType2");
            }
        }

        public string SensorWavelengthRangeName2
        {
            get => sensorWavelengthRangeName2;
            set
            {
                if (sensorWavelengthRangeName2 == value)
                {
                    return;
                }
                sensorWavelengthRangeName2 = value;
                RaisePropertyChanged("SensorWavelengthRangeName2");
            }
        }

        public string SensorWavelengthRange2
        {
            get => sensorWavelengthRange2;
            set
            {
                if (sensorWavelengthRange2 == value)
                {
                    return;
                }
                sensorWavelengthRange2 = value;
                RaisePropertyChanged("SensorWavelengthRange2");
            }
        }

        public bool UseBattery
        {
            get
            {
                return useBattery;
            }
            set
            {
                if (useBattery == value)
                {
                    return;
                }
                useBattery = value;
                // Only the true case touches IsUSBDevice; setting UseBattery back to false leaves
                // IsUSBDevice false rather than restoring it.
                if (useBattery)
                {
                    IsUSBDevice = false;
                }
                RaisePropertyChanged("UseBattery");
            }
        }

        public double BatteryCharge
        {
            get
            {
                return batteryCharge;
            }
            set
            {
                // Uses exact double equality, so 99.9 then 99.90001 counts as a change and
                // notifies.
                if (batteryCharge == value)
                {
                    return;
                }
                batteryCharge = value;
                RaisePropertyChanged("BatteryCharge");
            }
        }

        public bool IsEthernetDevice
        {
            get
            {
                return isEthernetDevice;
            }
            set
            {
                if (isEthernetDevice == value)
                {
                    return;
                }
                isEthernetDevice = value;
                // As with UseBattery, turning Ethernet off does not switch IsUSBDevice back on.
                if (isEthernetDevice)
                {
                    IsUSBDevice = false;
                }
                RaisePropertyChanged("IsEthernetDevice");
            }
        }

        public bool IsUSBDevice
        {
            get
            {
                return isUsbDevice;
            }
            set
            {
                if (isUsbDevice == value)
                {
                    return;
                }
                // Setting IsUSBDevice to true does not clear the other transport flags, so
                // IsUSBDevice and IsEthernetDevice can both read true.
                isUsbDevice = value;
                RaisePropertyChanged("IsUSBDevice");
            }
        }

        public bool IsBluetoothDevice
        {
            get
            {
                return isBluetoothDevice;
            }
            set
            {
                if (isBluetoothDevice == value)
                {
                    return;
                }
                isBluetoothDevice = value;
                if (isBluetoothDevice)
                {
                    // The IsUSBDevice notification fires first, then IsBluetoothDevice's.
                    IsUSBDevice = false;
                }
                RaisePropertyChanged("IsBluetoothDevice");
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public ThorlabsDeviceInfo()
        {
            hasSensor2 = false;

            ChannelCount = 1;
        }

        #endregion Public Constructors
    }
}

/*
 * Holds one device entry for data binding: product, serial number, sensor name, sensor serial
 * number and a connected flag. Each setter compares the new value with the stored one and returns
 * early when they match. As a result, PropertyChanged is raised only on real changes, and bound
 * views are not refreshed needlessly.
 */
using Prism.Mvvm;

namespace Thorlabs.PMScriptWriter.ViewModels
{
    public class Device : BindableBase
    {
        private string product = "";
        public string Product
        {
            get { return product; }
            set
            {
                if (product.Equals(value))
                    return;

                product = value;
                // The name passed here must match the property name exactly, or bound views will
                // not update.
                RaisePropertyChanged("Product");
            }
        }

        private string serialnumber = "";
        public string Serialnumber
        {
            get { return serialnumber; }
            set
            {
                if (serialnumber.Equals(value))
                    return;

                serialnumber = value;
                RaisePropertyChanged("Serialnumber");
            }
        }

        private string sensorName = "";
        public string SensorName
        {
            get { return sensorName; }
            set
            {
                if (sensorName.Equals(value))
                    return;

                sensorName = value;
                RaisePropertyChanged("SensorName");
            }
        }

        private string sensorSerialNumber = "";
        public string SensorSerialNumber
        {
            get { return sensorSerialNumber; }
            set
            {
                if (sensorSerialNumber.Equals(value))
                    return;

                sensorSerialNumber = value;
                RaisePropertyChanged("SensorSerialNumber");
            }
        }

        private bool connected = false;
        public bool Connected
        {
            get { return connected; }
            set
            {
                // The flag is compared by value, so setting it to its current value raises no
                // notification.
                if (connected == value)
                    return;

                connected = value;
                RaisePropertyChanged("Connected");
            }
        }
    }
}

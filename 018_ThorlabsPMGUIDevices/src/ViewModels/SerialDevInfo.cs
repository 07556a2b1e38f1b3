/*
 * Describes one serial-port device entry: a display name, a port and the line settings, which
 * default to 115200 baud, 8 data bits, no parity and one stop bit. Each settings setter ignores an
 * unchanged value; otherwise it stores the value and raises a change notification. The BaudRate
 * setter also rebuilds the inherited ResourceName as the port and baud rate joined by "::".
 */
using Prism.Mvvm;
using System;
using System.IO.Ports;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    public class SerialDevInfo : DeviceInfo
    {
        #region Members

        public string Name { get; set; }

        /// <summary>
        /// Setting Port raises no notification and does not update ResourceName. Only a later
        /// change of BaudRate brings the new port into it.
        /// </summary>
        public string Port { get; set; } = String.Empty;

        private string baudRate = "115200";
        public string BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                // For example, with Port "COM3", setting BaudRate to "9600" gives ResourceName
                // "COM3::9600". Setting it to "115200" right after construction returns here
                // because it equals the default, so ResourceName is left unchanged.
                if(baudRate == value)
                    return;

                baudRate = value;
                this.ResourceName = Port + "::" + baudRate;
                RaisePropertyChanged(nameof(BaudRate));
            }
        }

        private Int32 dataBit = 8;
        public Int32 DataBit
        {
            get
            {
                return dataBit;
            }
            set
            {
                if(dataBit == value)
                    return;

                dataBit = value;
                RaisePropertyChanged(nameof(DataBit));
            }
        }

        private Parity parityBit = Parity.None;
        public Parity ParityBit
        {
            get
            {
                return parityBit;
            }
            set
            {
                if(parityBit == value)
                    return;

                parityBit = value;
                RaisePropertyChanged(nameof(ParityBit));
            }
        }

        private StopBits stop = StopBits.One;
        public StopBits Stop
        {
            get
            {
                return stop;
            }
            set
            {
                if(stop == value)
                    return;

                stop = value;
                RaisePropertyChanged(nameof(Stop));
            }
        }

        private bool supportSettings = false;
        public bool SupportSettings
        {
            get
            {
                return supportSettings;
            }
            set
            {
                if(supportSettings == value)
                    return;

                supportSettings = value;
                RaisePropertyChanged(nameof(SupportSettings));
            }
        }

        #endregion Members
    }
}

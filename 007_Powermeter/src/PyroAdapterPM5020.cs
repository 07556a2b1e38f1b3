using System;
using System.Collections.ObjectModel;
using System.Text;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Provides the functions for a dedicated pyr power meter device with analog input to PM100x connection.
    /// </summary>
    public class PyroAdapterPM5020 : PyroAnalogAdapter
    {
        #region Properties

        /// <summary>
        /// Gets or sets the analog voltage value of the connected device with analog voltage output.
        /// </summary>
        [Measurement(Name = "XOUT", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(PyroAdapterPM5020), UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// Gets or sets the analog responsivity of the connected device with analog voltage output.
        /// </summary>
        [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "XOUT", Unit = "", Node = "Device", Source = "AnalogResponsivities",
                  TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
        public override BindKeyDouble AnalogResponsivity
        {
            get
            {
                return this.analogResponsivity;
            }

            set
            {
                this.analogResponsivity = value;
            }
        }

        private KeyDouble xMaxOutput;

        /// <summary>
        /// Gets or sets the xmax output settings of the PM5020.
        /// </summary>
        [Settings(Binding = "XMaxOutput", ControlType = "ComboBox", MethodToCall = "SetXMaxOutput", Name = "XMaxOutput", Unit = "", Node = "Device", Source = "XMaxOutputSource", DisplayPath = "Key", Index = 31)]
        public KeyDouble XMaxOutput
        {
            get
            {
                return this.xMaxOutput;
            }

            set
            {
                this.xMaxOutput = value;
            }
        }

        /// <summary>
        /// Gets or sets the source for xmax output settings.
        /// </summary>
        public ObservableCollection<KeyDouble> XMaxOutputSource { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PyroAdapterPM5020"/> class.
        /// </summary>
        /// <param name="powerMeter">The power meter device</param>
        /// <param name="device">The power meter sensor</param>
        /// <param name="chIndex">The channel index</param>
        /// <param name="logger">The logger instance of the power meter gui application</param>
        public PyroAdapterPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {
            // The Value of each entry is the index written with SOUR:VOLT:RANG and matched against
            // the device reply; it must match the indices the device uses.
            this.XMaxOutputSource = new ObservableCollection<KeyDouble>();
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+10 V", Value = 0 });
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+4 V", Value = 1 });
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+2 V", Value = 2 });
            this.XMaxOutputSource.Add(new KeyDouble() { Key = "+1 V", Value = 3 });
        }

        /// <summary>
        /// Updates the settings of the current connected sensor.
        /// </summary>
        /// <param name="sendSettingsToGUI">True to update the settings of the GUI</param>
        /// <returns>True if settings changed</returns>
        public override bool updateSettings(bool sendSettingsToGUI = true)
        {
            // Both updates always run before their results are combined.
            bool changedBase = base.updateSettings(sendSettingsToGUI);
            bool changedXOutput = this.updateXMaxOutput(sendSettingsToGUI);
            return changedBase || changedXOutput;
        }

        /// <summary>
        /// Sets the xmax output
        /// </summary>
        /// <param name="keyRange">The output settings</param>
        public void SetXMaxOutput(KeyDouble keyRange)
        {
            double range = keyRange.Value;
            this.PowerMeter.actionQueue.Enqueue(() =>
            {
                // Channel 1 maps to source 2 and channel 2 to source 6; other channels send the
                // command with no source number.
                string chNumPM5020 = string.Empty;
                if (this.ChannelIndex == 1)
                {
                    chNumPM5020 = "2";
                }
                else if (this.ChannelIndex == 2)
                {
                    chNumPM5020 = "6";
                }

                this.device.writeRaw("SOUR" + chNumPM5020 + ":VOLT:RANG " + range.ToString());
                this.updateSettings(true);
            });
        }

        /// <summary>
        /// Updates the xmax output
        /// </summary>
        /// <param name="sendSettingsToGUI">True to update the settings of the GUI</param>
        /// <returns>True if settings changed</returns>
        public bool updateXMaxOutput(bool sendSettingsToGUI = true)
        {
            bool changedLower = false;
            string chNumPM5020 = string.Empty;
            if (this.ChannelIndex == 1)
            {
                chNumPM5020 = "2";
            }
            else if (this.ChannelIndex == 2)
            {
                chNumPM5020 = "6";
            }

            this.device.writeRaw("SOUR" + chNumPM5020 + ":VOLT:RANG?");
            StringBuilder returnBuffer = new StringBuilder(252);
            uint count;
            this.device.readRaw(returnBuffer, 252, out count);

            // int.Parse throws when the reply is not an integer.
            int deviceValue = int.Parse(returnBuffer.ToString());

            // A null selection always counts as changed.
            if (this.XMaxOutput != null && this.XMaxOutput.Value == deviceValue)
            {
                return changedLower;
            }

            changedLower = true;
            // With sendSettingsToGUI false the change is only reported and the selection stays as
            // it was.
            if (!sendSettingsToGUI)
            {
                return changedLower;
            }

            // A device index with no entry in the list leaves the selection unchanged.
            foreach (KeyDouble n in this.XMaxOutputSource)
            {
                if (n.Value == deviceValue)
                {
                    this.XMaxOutput = n;
                    break;
                }
            }

            return changedLower;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// This class holds the Photdiode trans-impedance amplifier adapter
    /// </summary>
    public class PhotoAnalogAdapter : PhotoAdapter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoAnalogAdapter"/> class.
        /// </summary>
        /// <param name="powerMeter">The power meter.</param>
        /// <param name="device">The device.</param>
        /// <param name="chIndex">Index of the ch.</param>
        /// <param name="logger">The logger.</param>
        public PhotoAnalogAdapter(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
           : base(powerMeter, device, chIndex, logger)
        {
            // The voltage limits and responsivity choices are added only when the TLPM driver is
            // in use, so with any other driver both lists stay empty and AnalogVoltageValue stays
            // null.
            if (device.IsUsingTLPMDriver())
            {
                // The output voltage is held in a 0 to 100 range and starts at 0.
                this.AnalogVoltageValue = new LimitedDoubleData()
                {
                    LowerBound = 0,
                    Value = 0,
                    UpperBound = 100
                };
                // Each preset pairs a display label with its value in V/W, so "1.0 mV/W" is stored
                // as 1e-3.
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/W", 1e-3));
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 V/W", 1.0));
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/W", 1e3));
                // Factors that scale an entered number to V/W: 5 in "mV/W" becomes 5 × 1e-3 =
                // 0.005 V/W, and 2 in "KV/W" becomes 2000 V/W.
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/W", 1e-6));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/W", 1e-3));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("V/W", 1.0));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/W", 1e3));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/W", 1e6));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/W", 1e9));
            }
        }

        /// <summary>
        /// Gets or sets the analog voltage.
        /// </summary>
        /// <value>The analog voltage.</value>
        [Measurement(Name = "AnalogVoltage", Binding = "AnalogVoltageValue", Unit = "V",
          PropertyType = typeof(LimitedDoubleData), ClassType = typeof(PhotoAnalog), Range = "AnalogVoltageRange", UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// Gets or sets the analog responsivity.
        /// </summary>
        /// <value>The analog responsivity.</value>
        [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "AnalogResponsivity", Unit = "", Node = "Device",
         Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
        public override BindKeyDouble AnalogResponsivity { get => this.analogResponsivity; set => this.analogResponsivity = value; }
    }
}

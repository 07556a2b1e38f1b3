using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Provides the functions for a dedicated thermo power meter device wit analog connection.
    /// </summary>
    public class ThermoAnalog : ThermopileWithAccelerationTau
    {
        #region Properties

        /// <summary>
        /// Gets or sets the analog voltage value of the connected device with analog voltage output.
        /// </summary>
        [Measurement(Name = "AnalogVoltage1", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(ThermoAnalog), UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// Gets or sets the analog responsivity of the connected device with analog voltage output.
        /// </summary>
        [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "AnalogResponsivity1", Unit = "", Node = "Device", Source = "AnalogResponsivities",
                  TitleKey = "EditAnalogResponsivity1", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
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

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermoAnalog"/> class.
        /// </summary>
        /// <param name="powerMeter">The power meter device</param>
        /// <param name="device">The power meter sensor</param>
        /// <param name="chIndex">The channel index</param>
        /// <param name="logger">The logger instance of the power meter gui application</param>
        public ThermoAnalog(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {
            if (device.IsUsingTLPMDriver())
            {
                // Initial setting for saturation values
                this.AnalogVoltageValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };

                // Preset responsivities in V/W; the 1.0 mV/W entry is stored as 0.001.
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/W", 0.001));
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 V/W", 1));
                this.AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/W", 1000));
                // The factors convert each unit to V/W, for example 5 mV/W is 5 × 0.001 = 0.005
                // V/W.
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/W", 0.000001));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/W", 0.001));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("V/W", 1));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/W", 1000));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/W", 1000000));
                this.AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/W", 1000000000));
            }
        }
    }
}

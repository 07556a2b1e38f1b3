/*
 * Adds an analog voltage measurement and an editable analog responsivity setting to the thermal
 * adapter, wired through attribute strings naming properties, lists and a method. The constructor
 * fills the inherited preset and unit lists only when the TLPM driver is in use.
 */
using Powermeter;
using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class ThermoAnalogAdapter : ThermoAdapter
    {

        [Measurement(Name = "AnalogVoltage1", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(ThermoAnalogAdapter),UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// Source and UnitsSource name the two lists filled in the constructor; the value lives in
        /// the inherited analogResponsivity field.
        /// </summary>
        [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "AnalogResponsivity1", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity1", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
        public override BindKeyDouble AnalogResponsivity { get => analogResponsivity; set => analogResponsivity = value; }


        public ThermoAnalogAdapter(PMDevice powerMeter, TLPMX device, UInt16 chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Without the TLPM driver, this constructor leaves AnalogVoltageValue unset and adds
            // no presets or units.
            if (device.IsUsingTLPMDriver())
            {
                AnalogVoltageValue = new LimitedDoubleData { LowerBound = 0, Value = 0, UpperBound = 100 };
                // Preset values are in V/W, so "1.0 mV/W" stores 0.001.
                AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/W", 0.001));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 V/W", 1));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/W", 1000));

                // Each unit pairs a label with its factor to V/W, e.g. 5 mV/W is 5 × 0.001 = 0.005
                // V/W.
                AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/W", 0.000001));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/W", 0.001));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("V/W",1));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/W", 1000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/W", 1000000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/W", 1000000000));

            }
        }
    }
}

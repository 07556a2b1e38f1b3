/*
 * A photodiode channel with input filter state that adds an analog-output voltage and a choice of
 * analog responsivity. The output value, presets and units are set up only when the device runs
 * under the TLPM driver. Elsewhere, FourQuadrantAdapter uses AnalogResponsivity and
 * AnalogVoltageValue to compute the output as responsivity times power.
 */
using System;
using System.Collections.Concurrent;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class PhotoAnalog : PhotodiodeWithInputFilterState
    {
        [MeasurementAttribute(Name = "AnalogVoltage", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(PhotoAnalog), UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        [SettingsAttribute(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "AnalogResponsivity", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
        public override BindKeyDouble AnalogResponsivity
        { get { return analogResponsivity; } set { analogResponsivity = value; } }

        public PhotoAnalog(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger) 
        {
            if (device.IsUsingTLPMDriver())
            {
                AnalogVoltageValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
                // Each preset pairs a label with its value in V/W. For example, "1.0 mV/W" is
                // 1.0E-3.
                AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/W", 1.0E-3));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 V/W", 1.0E0));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/W", 1.0E3));
                // Each unit factor scales an entered number to V/W. For example, 5 in mV/W gives 5
                // × 1.0E-3 = 0.005 V/W.
                AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/W", 1.0E-6));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/W", 1.0E-3));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("V/W", 1.0E0));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/W", 1.0E3));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/W", 1.0E6));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/W", 1.0E9));
            }
        }
    }
}

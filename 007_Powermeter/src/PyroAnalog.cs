/*
 * Extends the pyro channel with an analog voltage measurement and an editable analog responsivity.
 * Under the TLPM driver, the constructor gives the voltage a 0–100 V range and fills the
 * responsivity preset and unit lists that the settings attribute names as its sources.
 */
using System;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class PyroAnalog : Pyro
    {
        [Measurement(
            Name = "AnalogVoltage",
            Binding = "AnalogVoltageValue",
            Unit = "V",
            Range = "AnalogVoltageRange",
            PropertyType = typeof(LimitedDoubleData),
            ClassType = typeof(PhotoAnalog),
            UseForMonitoring = false
        )]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }
        [Settings(
            Binding = "AnalogResponsivity",
            ControlType = "AnalogRespControl",
            MethodToCall = "SetAnalogResponsivity",
            Name = "AnalogResponsivity",
            Unit = "",
            Node = "Device",
            Source = "AnalogResponsivities",
            TitleKey = "EditAnalogResponsivity",
            UnitsSource = "AnalogResponsivityUnits",
            Index = 30
        )]
        public override BindKeyDouble AnalogResponsivity
        {
            get => analogResponsivity;
            // Writes the inherited backing field without raising a property-changed notification.
            set
            {
                analogResponsivity = value;
            }
        }

        public PyroAnalog(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Without the TLPM driver, AnalogVoltageValue stays unassigned and both lists get no
            // entries from this constructor.
            if (device.IsUsingTLPMDriver())
            {
                AnalogVoltageValue = new LimitedDoubleData
                {
                    LowerBound = 0,
                    Value = 0,
                    UpperBound = 100
                };
                // Each preset pairs a label with its multiplier in V/J, so "1.0 mV/J" carries
                // 0.001.
                AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/J", 0.001));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 V/J", 1));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/J", 1000));
                // Each unit suffix maps to its factor relative to V/J, stepping by 1000 from µV/J
                // (1e-6) up to GV/J (1e9).
                AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/J", 0.000001));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/J", 0.001));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("V/J", 1));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/J", 1000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/J", 1000000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/J", 1000000000));
            }
        }
    }
}

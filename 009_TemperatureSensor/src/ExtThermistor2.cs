/*
 * Reuses the first external thermistor's logic for a second channel. It overrides each attributed
 * property so the UI sees it under node ExtSensor2, with its own names and indexes. The Set
 * overrides repeat the base unit conversion but post writes with channel argument 13 for a TSP01B
 * and 4 otherwise. Initial values and the offset storage come from the base constructor and the
 * inherited fields.
 */
using System;
using System.Collections.Concurrent;
using Thorlabs.PMGUI.BaseDevice;

namespace TemperatureSensor
{
    public class ExtThermistor2 : ExtThermistor1
    {
        [Measurement(Name = "ThermistorCH2C", Binding = nameof(TemperatureCelsius), Unit = "°C", Range = nameof(TemperatureCelsiusRange), PropertyType = typeof(double), ClassType = typeof(ExtThermistor1))]
        public override double TemperatureCelsius { get; set; }

        [Measurement(Name = "ThermistorCH2F", Binding = nameof(TemperatureFahrenheit), Unit = "°F", Range = nameof(TemperatureFahrenheitRange), PropertyType = typeof(double), ClassType = typeof(ExtThermistor1))]
        public override double TemperatureFahrenheit { get; set; }

        [Settings(Binding = nameof(TemperatureOffsetC), ControlType = "NumericInput", Name = "TemperatureOffsetC", Node = "ExtSensor2", MethodToCall = "SetTemperatureOffset", Index = 9)]
        public override LimitedDouble TemperatureOffsetC
        {
            get
            {
                return temperatureOffsetC;
            }
            set
            {
                temperatureOffsetC.Value = value.Value;
                temperatureOffsetC.LowerBound = value.LowerBound;
                temperatureOffsetC.UpperBound = value.UpperBound;
            }
        }

        [Settings(Binding = nameof(TemperatureOffsetF), ControlType = "NumericInput", Name = "TemperatureOffsetF", Node = "ExtSensor2", MethodToCall = "SetTemperatureOffset", Index = 9)]
        public override LimitedDouble TemperatureOffsetF
        {
            get
            {
                return temperatureOffsetF;
            }
            set
            {
                temperatureOffsetF.Value = value.Value;
                temperatureOffsetF.LowerBound = value.LowerBound;
                temperatureOffsetF.UpperBound = value.UpperBound;
            }
        }

        [Settings(Binding = nameof(R0Coefficient), ControlType = "NumericInput", Name = "R25 (Ω)", Node = "ExtSensor2", Index = 10, PropertyType = typeof(double), MethodToCall = "SetR0Coefficient", Mask = "nnnnnn")]
        public override LimitedDouble R0Coefficient { get; set; }

        [Settings(Binding = nameof(BetaCoefficient), ControlType = "NumericInput", Name = "B (K)", Node = "ExtSensor2", Index = 11, PropertyType = typeof(double), MethodToCall = "SetBetaCoefficient", Mask = "nnnnnn")]
        public override LimitedDouble BetaCoefficient { get; set; }

        /// <summary>
        /// All setup runs in the base constructor, including the read of the sensor's temperature
        /// unit.
        /// </summary>
        public ExtThermistor2(TSP01 sensor, ConcurrentQueue<Action> actionQueue) :base(sensor, actionQueue) { }

        /// <summary>
        /// Same conversion as the base: 18 entered in Fahrenheit mode becomes 10, which is stored
        /// in the Celsius offset and sent to the device.
        /// </summary>
        public override void SetTemperatureOffset(double offset)
        {
            double tempOffsetToSet = offset;
            if (sensor.TemperatureUnit.Contains("F"))
            {
                tempOffsetToSet = offset * (5.0 / 9);
                TemperatureOffsetC.Value = tempOffsetToSet;
            }
            else
            {
                TemperatureOffsetF.Value = offset * (9.0 / 5);
            }
            // Differs from the base only in the channel argument, 13 or 4.
            actionQueue.Enqueue(() => { if (sensor is TSP01B) sensor.SetExtTemperatureOffset(13, tempOffsetToSet); else sensor.SetExtTemperatureOffset(4, tempOffsetToSet); });
            
        }

        public override void SetR0Coefficient(double r0coefficient)
        {
            actionQueue.Enqueue(() => { if (sensor is TSP01B) sensor.SetR0Coefficient(13, r0coefficient); else sensor.SetR0Coefficient(4, r0coefficient); });
        }
   
        public override void SetBetaCoefficient(double betacoefficient)
        {
            actionQueue.Enqueue(() => { if (sensor is TSP01B) sensor.SetBeateCoefficient(13, betacoefficient); else sensor.SetBeateCoefficient(4, betacoefficient); });
        }
    }
   
}

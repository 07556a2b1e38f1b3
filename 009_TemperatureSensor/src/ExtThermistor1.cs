/*
 * Exposes one external thermistor channel of a TSP01 sensor to the settings and measurement UI
 * through attributed properties. Readings go into the Celsius and Fahrenheit properties. The
 * offset, R25 and B settings are edited as LimitedDouble values and applied through the Set
 * methods named in each attribute. Those methods never call the sensor directly: each one enqueues
 * a closure on the shared action queue, so the device write happens only when something else
 * drains the queue. The constructor needs a live sensor, because it reads the sensor's temperature
 * unit to choose which offset is marked as used.
 */
using System;
using System.Collections.Concurrent;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;

namespace TemperatureSensor
{
    public class ExtThermistor1  : BindableBase
    {
        /// <summary>
        /// Shared with the sensor's owner; every device write from this class is posted here
        /// instead of being run in place.
        /// </summary>
        protected ConcurrentQueue<Action> actionQueue;
        protected TSP01 sensor;
        protected LimitedDouble temperatureOffsetC;
        protected LimitedDouble temperatureOffsetF;

        [Measurement(Name = "ThermistorCH1C", Binding = nameof(TemperatureCelsius), Unit = "°C", Range = nameof(TemperatureCelsiusRange), PropertyType = typeof(double), ClassType = typeof(ExtThermistor1))]
        public virtual double TemperatureCelsius { get; set; }
        /// <summary>
        /// The float literal widens to 900.0, and the Measurement attribute refers to this property
        /// by name through Range.
        /// </summary>
        public double TemperatureCelsiusRange { get; set; } = 900f;

        [Measurement(Name = "ThermistorCH1F", Binding = nameof(TemperatureFahrenheit), Unit = "°F", Range = nameof(TemperatureFahrenheitRange), PropertyType = typeof(double), ClassType = typeof(ExtThermistor1))]
        public virtual double TemperatureFahrenheit { get; set; }
        public double TemperatureFahrenheitRange { get; set; } = 900f;

        [Settings(Binding = nameof(TemperatureOffsetC), ControlType = "NumericInput", Name = "TemperatureOffsetC", Node = "ExtSensor1", MethodToCall = "SetTemperatureOffset", Index = 6)]
        public virtual LimitedDouble TemperatureOffsetC
        {
            get
            {
                return temperatureOffsetC;
            }
            // Copies the three fields into the existing object instead of replacing the reference,
            // so anything holding the object returned by the getter keeps seeing current values; a
            // null value throws here.
            set
            {
                temperatureOffsetC.Value = value.Value;
                temperatureOffsetC.LowerBound = value.LowerBound;
                temperatureOffsetC.UpperBound = value.UpperBound;
            }
        }

        [Settings(Binding = nameof(TemperatureOffsetF), ControlType = "NumericInput", Name = "TemperatureOffsetF", Node = "ExtSensor1", MethodToCall = "SetTemperatureOffset", Index = 6)]
        public virtual LimitedDouble TemperatureOffsetF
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

        [Settings(Binding = nameof(R0Coefficient), ControlType = "NumericInput", Name = "R25 (Ω)", Node = "ExtSensor1", Index = 7, PropertyType = typeof(double), MethodToCall = "SetR0Coefficient", Mask = "nnnnnn")]
        public virtual LimitedDouble R0Coefficient { get; set; }

        [Settings(Binding = nameof(BetaCoefficient), ControlType = "NumericInput", Name = "B (K)", Node = "ExtSensor1", Index = 8, PropertyType = typeof(double), MethodToCall = "SetBetaCoefficient", Mask = "nnnnnn")]
        public virtual LimitedDouble BetaCoefficient { get; set; }

        public ExtThermistor1(TSP01 sensor, ConcurrentQueue<Action> actionQueue)
        {
            this.sensor = sensor;  
            this.actionQueue = actionQueue;
            // A unit string containing "C" marks the Celsius offset as used and the Fahrenheit one
            // as unused; any other string does the reverse.
            bool CorF = sensor.TemperatureUnit.Contains("C") ? true : false;
            temperatureOffsetC = new LimitedDouble() { LowerBound = 0.01, Value = 1, UpperBound = 1000f, IsUsed = CorF };
            temperatureOffsetF = new LimitedDouble() { LowerBound = 0.01, Value = 1, UpperBound = 1000f, IsUsed = !CorF };
            R0Coefficient = new LimitedDouble() { LowerBound = 100, Value = 100, UpperBound = 10000f };
            BetaCoefficient = new LimitedDouble() { LowerBound = 1000, Value = 1000, UpperBound = 9999 };
        }

        /// <summary>
        /// In Fahrenheit mode, an input of 9 gives 9 × 5/9 = 5, which is stored in
        /// TemperatureOffsetC and sent to the device. In any other mode, an input of 5 is sent
        /// unchanged and 5 × 9/5 = 9 is stored in TemperatureOffsetF.
        /// </summary>
        public virtual void SetTemperatureOffset(double offset)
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
            // The closure captures the converted local value and passes channel argument 12 for a
            // TSP01B instance, 3 otherwise.
            actionQueue.Enqueue(() => { if (sensor is TSP01B) sensor.SetExtTemperatureOffset(12, tempOffsetToSet); else sensor.SetExtTemperatureOffset(3, tempOffsetToSet); });
        }

        public virtual void SetR0Coefficient(double r0coefficient)
        {
            actionQueue.Enqueue(() => { if (sensor is TSP01B) sensor.SetR0Coefficient(12, r0coefficient); else sensor.SetR0Coefficient(3, r0coefficient); });
        }
    
        public virtual void SetBetaCoefficient(double betacoefficient)
        {
            actionQueue.Enqueue(() => { if (sensor is TSP01B) sensor.SetBeateCoefficient(12, betacoefficient); else sensor.SetBeateCoefficient(3, betacoefficient); });
        }

        /// <summary>
        /// Only drops both references; nothing is enqueued, flushed or removed from the queue here.
        /// </summary>
        public void Dispose()
        {          
            sensor = null;
            actionQueue = null;
        }
    }
   
}

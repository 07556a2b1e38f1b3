/*
 * Holds the settings and readings of an external NTC thermistor input. It has two coefficients,
 * R25 and B. Each is a LimitedDouble with a current value and bounds. It also has Celsius and
 * Fahrenheit readings that nothing in this class sets. initializeTemperatureSensor calls
 * sensor.device, so it needs a Sensor whose device is set; until it runs, the coefficients carry
 * the constructor's placeholder values and bounds. The two setters clamp input into the current
 * bounds, store it, and queue a device write on the Sensor's action queue that sends both
 * coefficients together for ChannelIndex. The two subclasses inherit all logic and only re-declare
 * the properties to attach different attribute names, nodes and indices.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using Prism.Mvvm;

namespace Powermeter
{
    /// <summary>
    /// This is a base class
    /// </summary>
    public class ExtNTCTemperatureSensor : BindableBase
    {
        /// <summary>
        /// The attribute refers to the bound property and its range property by string, so renaming
        /// ExtNtcTemperatureCelsius or ExtNtcTemperatureCelsiusRange means changing these strings
        /// too; the compiler does not check them.
        /// </summary>
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "ExtNTCTempCelsius", Binding = "ExtNtcTemperatureCelsius", Unit = "°C", Range = "ExtNtcTemperatureCelsiusRange", PropertyType = typeof(double), ClassType = typeof(ExtNTCTemperatureSensor))]
        public virtual double ExtNtcTemperatureCelsius { get; set; }
        public double ExtNtcTemperatureCelsiusRange { get; set; } = 900.0;
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "ExtNTCTempFahrenheit", Binding = "ExtNtcTemperatureFahrenheit", Unit = "°F", Range = "ExtNtcTemperatureFahrenheitRange", PropertyType = typeof(double), ClassType = typeof(ExtNTCTemperatureSensor))]
        public virtual double ExtNtcTemperatureFahrenheit { get; set; }
        public double ExtNtcTemperatureFahrenheitRange { get; set; } = 900.0;
        /// <summary>
        /// MethodToCall names SetR0Coefficient as a string, and that method is where clamping and
        /// the device write happen.
        /// </summary>
        [Settings(Binding = "R0Coefficient", ControlType = "NumericInput", Name = "R25 (Ω)", Node = "ExtTempSensor", Index = 24, PropertyType = typeof(double), MethodToCall = "SetR0Coefficient", Mask = "nnnnnn")]
        public virtual LimitedDouble R0Coefficient { get; set; }    // see http://de.wikipedia.org/wiki/Thermistor, straight B value
        [Settings(Binding = "BetaCoefficient", ControlType = "NumericInput", Name = "B (K)", Node = "ExtTempSensor", Index = 25, PropertyType = typeof(double), MethodToCall = "SetBetaCoefficient", Mask = "nnnnnn")]
        public virtual LimitedDouble BetaCoefficient { get; set; }  // see http://de.wikipedia.org/wiki/Thermistor, straight B value
        /// <summary>
        /// Passed with every device get and set call; stays 1 unless set from outside.
        /// </summary>
        public ushort ChannelIndex { get; set; } = 1;
        private Sensor sensor;

        public ExtNTCTemperatureSensor(Sensor sensor)
        {
            this.sensor = sensor;
            // Placeholder values before the device is read. Each value starts at its own lower
            // bound, e.g. R25 = 100 within 100..10000.
            this.R0Coefficient = new LimitedDouble { Value = 100, LowerBound = 100, UpperBound = 10000 };
            this.BetaCoefficient = new LimitedDouble { Value = 1000, LowerBound = 1000, UpperBound = 9999 };
        }

        /// <summary>
        /// Drops the reference to the owning Sensor.
        /// </summary>
        public void Dispose()
        {
            this.sensor = null;
        }

        public virtual void initializeTemperatureSensor()
        {
            double r0, beta;
            // Selector 0 is stored as the current values of both coefficients.
            sensor.device.getExtNtcParameter((short)0, out r0, out beta, this.ChannelIndex);
            this.R0Coefficient.Value = r0;
            this.BetaCoefficient.Value = beta;

            // Selector 1 is stored as the lower bounds.
            sensor.device.getExtNtcParameter((short)1, out r0, out beta, this.ChannelIndex);
            this.R0Coefficient.LowerBound = r0;
            this.BetaCoefficient.LowerBound = beta;

            // Selector 2 is stored as the upper bounds.
            sensor.device.getExtNtcParameter((short)2, out r0, out beta, this.ChannelIndex);
            this.R0Coefficient.UpperBound = r0;
            this.BetaCoefficient.UpperBound = beta;
        }

        /// <summary>
        /// Clamps into the current bounds before storing. With the constructor bounds 1000..9999,
        /// an input of 12000 becomes 9999, 500 becomes 1000, and 4000 is kept.
        /// </summary>
        public virtual void SetBetaCoefficient(double betacoefficient)
        {
            if (betacoefficient < this.BetaCoefficient.LowerBound)
            {
                betacoefficient = this.BetaCoefficient.LowerBound;
            }

            if (betacoefficient > this.BetaCoefficient.UpperBound)
            {
                betacoefficient = this.BetaCoefficient.UpperBound;
            }

            // The stored value changes at once on the calling thread, while the device write only
            // happens when the queue runs the action.
            this.BetaCoefficient.Value = betacoefficient;

            // The action reads R0Coefficient.Value when it runs, not now, so the device gets the
            // R25 current at that moment paired with the clamped B captured here.
            this.sensor.GetActionQueue().Enqueue(() =>
            {
                // If the device is null when the action runs, nothing is written.
                this.sensor.device?.setExtNtcParameter(this.R0Coefficient.Value, betacoefficient, this.ChannelIndex);
            });
        }
        /// <summary>
        /// Mirrors SetBetaCoefficient for R25. With bounds 100..10000, an input of 50 becomes 100.
        /// </summary>
        public virtual void SetR0Coefficient(double r0coefficient)
        {
            if (r0coefficient < this.R0Coefficient.LowerBound)
            {
                r0coefficient = this.R0Coefficient.LowerBound;
            }

            if (r0coefficient > this.R0Coefficient.UpperBound)
            {
                r0coefficient = this.R0Coefficient.UpperBound;
            }

            this.R0Coefficient.Value = r0coefficient;

            // If sensor is null, no write is queued, but the clamped value has already been stored
            // above.
            this.sensor?.GetActionQueue().Enqueue(() =>
            {
                this.sensor.device?.setExtNtcParameter(r0coefficient, this.BetaCoefficient.Value, this.ChannelIndex);
            });
        }
    }

    /// <summary>
    /// First NTC input. The only change is attributes with Node "NTC1" and the measurement names
    /// ExtNTC1TempCelsius and ExtNTC1TempFahrenheit; the range properties and ChannelIndex come
    /// from the base unchanged.
    /// </summary>
    public class ExtNTCTemperatureSensor1 : ExtNTCTemperatureSensor
    {
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "ExtNTC1TempCelsius", Binding = "ExtNtcTemperatureCelsius", Unit = "°C", Range = "ExtNtcTemperatureCelsiusRange", PropertyType = typeof(double), ClassType = typeof(ExtNTCTemperatureSensor1))]
        public override double ExtNtcTemperatureCelsius { get; set; }
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "ExtNTC1TempFahrenheit", Binding = "ExtNtcTemperatureFahrenheit", Unit = "°F", Range = "ExtNtcTemperatureFahrenheitRange", PropertyType = typeof(double), ClassType = typeof(ExtNTCTemperatureSensor1))]
        public override double ExtNtcTemperatureFahrenheit { get; set; }
        [Settings(Binding = "R0Coefficient", ControlType = "NumericInput", Name = "R25 (Ω)", Node = "NTC1", Index = 24, PropertyType = typeof(double), MethodToCall = "SetR0Coefficient", Mask = "nnnnnn")]
        public override LimitedDouble R0Coefficient { get; set; }    // see http://de.wikipedia.org/wiki/Thermistor, straight B value
        [Settings(Binding = "BetaCoefficient", ControlType = "NumericInput", Name = "B (K)", Node = "NTC1", Index = 25, PropertyType = typeof(double), MethodToCall = "SetBetaCoefficient", Mask = "nnnnnn")]
        public override LimitedDouble BetaCoefficient { get; set; }  // see http://de.wikipedia.org/wiki/Thermistor, straight B value
        public ExtNTCTemperatureSensor1(Sensor sensor) : base(sensor)
        { }
    }

    /// <summary>
    /// Second NTC input. Same as the first, but with Node "NTC2" and settings indices 26 and 27.
    /// ChannelIndex is not changed here and keeps its default of 1 unless set from outside.
    /// </summary>
    public class ExtNTCTemperatureSensor2 : ExtNTCTemperatureSensor
    {
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "ExtNTC2TempCelsius", Binding = "ExtNtcTemperatureCelsius", Unit = "°C", Range = "ExtNtcTemperatureCelsiusRange", PropertyType = typeof(double), ClassType = typeof(ExtNTCTemperatureSensor2))]
        public override double ExtNtcTemperatureCelsius { get; set; }
        [Thorlabs.PMGUI.BaseDevice.Measurement(Name = "ExtNTC2TempFahrenheit", Binding = "ExtNtcTemperatureFahrenheit", Unit = "°F", Range = "ExtNtcTemperatureFahrenheitRange", PropertyType = typeof(double), ClassType = typeof(ExtNTCTemperatureSensor2))]
        public override double ExtNtcTemperatureFahrenheit { get; set; }
        [Settings(Binding = "R0Coefficient", ControlType = "NumericInput", Name = "R25 (Ω)", Node = "NTC2", Index = 26, PropertyType = typeof(double), MethodToCall = "SetR0Coefficient", Mask = "nnnnnn")]
        public override LimitedDouble R0Coefficient { get; set; }    // see http://de.wikipedia.org/wiki/Thermistor, straight B value
        [Settings(Binding = "BetaCoefficient", ControlType = "NumericInput", Name = "B (K)", Node = "NTC2", Index = 27, PropertyType = typeof(double), MethodToCall = "SetBetaCoefficient", Mask = "nnnnnn")]
        public override LimitedDouble BetaCoefficient { get; set; }  // see http://de.wikipedia.org/wiki/Thermistor, straight B value
        public ExtNTCTemperatureSensor2(Sensor sensor) : base(sensor)
        { }
    }
}

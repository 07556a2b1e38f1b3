/*
 * Drives a second power-meter model that uses the shared analog base class unchanged, apart from
 * clearing the analog fields for some variants after sensor setup.
 */
using System;


namespace Powermeter
{
    using System;
    using System.Windows;
    using Thorlabs.PMGUI.BaseDevice;

    [Device(Name = "0x8076&PM101")]
    public class PM101 : PMAnalog
    {
        public PM101(IMessenger logger)
            : base(logger)
        {
        }

        public override bool InitializeSensor(ushort channel = 1)
        {
            var result = base.InitializeSensor(channel);
            if (result)
            {
                // Analog voltage and responsivity are cleared only when the device name contains
                // "R" or "U".
                if (this.Name.Contains("R") || this.Name.Contains("U"))
                {
                    this.Sensor.AnalogVoltageValue = null;
                    this.Sensor.AnalogResponsivity = null;
                }
            }

            return result;
        }
    }
}

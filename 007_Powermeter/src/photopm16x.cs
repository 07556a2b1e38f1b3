/*
 * PM16x photodiode on fixed channel 0 that keeps the beam diameter in the local property instead
 * of sending it to the device. Diameter queries answer from that property or from an aperture
 * value chosen by meter name.
 */
using System;
using System.Windows;
using Thorlabs.TLPMX_32.Interop;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    public class PhotoPM16x : Photodiode
    {
        public override LimitedDouble Attenuation { get; set; }

        public PhotoPM16x(PMDevice powerMeter, TLPMX device, IMessenger logger)
            : base(powerMeter, device, 0, logger)
        {
        }

        public override void SetBeamDiameterInDevice(double beamDiameter)
        {
            // Only the local value changes; no device call is made.
            this.BeamDiameterWithTypeConsideration.Value = beamDiameter;
        }

        public override double GetBeamDiameterFromDevice(short parameterIdentifier)
        {
            // 0 returns the current value, 1 the lower bound, 2 the aperture; any other identifier
            // falls back to the current value.
            switch (parameterIdentifier)
            {
                case 0:
                    return BeamDiameterWithTypeConsideration.Value;
                case 1:
                    return BeamDiameterWithTypeConsideration.LowerBound;
                case 2:
                    return GetAperture();
                default:
                    return BeamDiameterWithTypeConsideration.Value;
            }
        }

        private double GetAperture()
        {
            double result;
            // A null or empty name takes this branch and gets 9.5.
            if (string.IsNullOrEmpty(this.PowerMeter.Name) || this.PowerMeter.Name.Equals("PM160") || this.PowerMeter.Name.Equals("PM16-120") || this.PowerMeter.Name.Equals("PM16-121") || this.PowerMeter.Name.Equals("PM16-122") || this.PowerMeter.Name.Equals("PM16-130"))
            {
                result = 9.5;
            }
            else if (this.PowerMeter.Name.Equals("PM16-140") || this.PowerMeter.Name.Equals("PM16-140"))
            {
                result = 5;
            }
            else
            {
                result = 9.5;
            }
            return result;
        }

    }
}

using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Single-channel thermopile that always uses channel index 0 and keeps its beam diameter in
    /// software instead of on the device.
    /// </summary>
    public class ThermopilePM16X : Thermopile
    {
        public override LimitedDouble Attenuation { get; set; }

        #region Settings
        /// <summary>
        /// For P2: if the acceleration is on the tau is set to 50ms
        /// </summary>
        [Settings(Binding = "AccelerationMode", MethodToCall = "SetThermopileAcceleration", ControlType = "ToggleButtonOnOff",
            Name = "Acceleration", Node = "Device", Index = 2)]
        public bool AccelerationMode { get; set; }
        #endregion

        #region Consttructor
        public ThermopilePM16X(PMDevice powerMeter, TLPMX device, IMessenger logger) : base(powerMeter, device, 0, logger)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// P2: setting of the acceleration mode
        /// </summary>
        /// <param name="sendSettingsToGUI">true if new settings should be sent to the GUI</param>
        /// <returns>true if the new calibration should be applied</returns>
        public override bool updateThermopileAcceleration(bool sendSettingsToGUI = true)
        {
            bool hasChanged = false;
            // Only the device's acceleration flag is compared; sendSettingsToGUI is not used.
            device.getAccelMode(out bool accelerationMode, (ushort)ChannelIndex);
            if (AccelerationMode == accelerationMode)
                return hasChanged;

            hasChanged = true;
            AccelerationMode = accelerationMode;
            return hasChanged;
        }

        /// <summary>
        /// Sets the acceleration mode (within the range limits)
        /// </summary>
        /// <param name="newAccelerationMode">true if acceleration should be On, else false</param>
        public void SetThermopileAcceleration(bool newAccelerationMode)
        {
            // Same sequence as the base acceleration setter, except it logs the serial number and
            // does not restart the voltage measurement.
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                logger.SaveOnLogfile(PowerMeter.SerialNumber + " : Set acceleration mode to " + newAccelerationMode.ToString());

                // Acceleration on sets the average count to 2, off sets it to 1, before the mode
                // itself is sent.
                if (newAccelerationMode)
                    device?.setAvgCnt(2, (ushort)ChannelIndex);
                else
                    device?.setAvgCnt(1, (ushort)ChannelIndex);
                device?.setAccelMode(newAccelerationMode, (ushort)ChannelIndex);

                updateSettings();
            }));
        }

        /// <summary>
        /// Sets the beam diameter
        /// </summary>
        /// <param name="beamDiameter"></param>
        public override void SetBeamDiameterInDevice(double beamDiameter)
        {
            // Stored locally only; nothing is written to the device.
            BeamDiameterWithTypeConsideration.Value = beamDiameter;
        }

        /// <summary>
        /// Follows the device's identifier convention: 0 is the value, 1 the minimum, 2 the
        /// maximum, which here is the sensor aperture. Unknown identifiers return the value.
        /// </summary>
        public override double GetBeamDiameterFromDevice(short parameterIdentifier)
        {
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

        /// <summary>
        /// Gets the aperture given the powermeter type
        /// </summary>
        /// <returns></returns>
        private double GetAperture()
        {

            // A null or empty name falls back to the 10 default, the same as unknown models.
            if (PowerMeter.Name == null || PowerMeter.Name.Equals("PM160T") || PowerMeter.Name.Equals("PM16-401") || PowerMeter.Name.Equals("PM16-405") || PowerMeter.Name.Equals(""))
            {
                return 10;
            }
            else if (PowerMeter.Name.Equals("PM160T-HP"))
            {
                return 25.2;
            }
            else if (PowerMeter.Name.Equals("PM16-425"))
            {
                return 25.4;
            }
            else
            {
                return 10;
            }
        }
        #endregion
    }
}

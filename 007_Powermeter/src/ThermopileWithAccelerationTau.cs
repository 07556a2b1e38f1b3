using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Thermopile channel with an acceleration toggle that is read from the device and written back
    /// through the action queue.
    /// </summary>
    public class ThermopileWithAccelerationTau : Thermopile
    {
        #region Settings
        [Settings(Binding = "AccelerationMode", MethodToCall = "SetThermopileAcceleration", ControlType = "ToggleButtonOnOff",
            Name = "Acceleration", Node = "Device", Index = 2)]
        public bool AccelerationMode { get; set; }
        #endregion

        #region Consttructor
        public ThermopileWithAccelerationTau(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        { }
        #endregion 

        #region Methods
        /// <summary>
        /// Thermopile with acceleration tau: setting of the acceleration mode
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
        public virtual void SetThermopileAcceleration(bool newAccelerationMode)
        {
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : Set acceleration mode to " + newAccelerationMode.ToString());

                // The average count is changed to 2 for on and 1 for off before the mode is sent;
                // the order matches the PM16X variant.
                if (newAccelerationMode)
                    device?.setAvgCnt(2, (ushort)ChannelIndex);
                else
                    device?.setAvgCnt(1, (ushort)ChannelIndex);
                device?.setAccelMode(newAccelerationMode, (ushort)ChannelIndex);

                updateSettings();

                // After the settings refresh, the voltage measurement is restarted so readings
                // taken under the old mode are not reused.
                RestartMeasurement("Voltage");
            }));
        }
        #endregion
    }
}

/*
 * Closes the device when its settings were changed on the device display. The check runs no more
 * often than every 5000 milliseconds, and only while the device is connected.
 */
namespace Powermeter
{
    using Prism.Events;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.CompilerServices;
    using WPFLocalizeExtension.Engine;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;

    [DeviceAttribute(Name="0x80B0&PM200")]
    public class PM200 : PMDevice
    {
        private readonly Stopwatch timerForSettingsUpdate;
        private const int milliSecondToUpdateSettings = 0x1388;

        public PM200(IMessenger logger) : base(logger)
        {
            this.timerForSettingsUpdate = new Stopwatch();
            this.timerForSettingsUpdate.Start();
        }

        public override void CheckDeviceSettings()
        {
            // 0x1388 is 5000 ms, the same value as milliSecondToUpdateSettings. The timer starts
            // in the constructor, so the first check comes five seconds after construction.
            if (!base.connected || (this.timerForSettingsUpdate.ElapsedMilliseconds < 0x1388L))
            {
                return;
            }
            if (this.Sensor.CheckSettings())
            {
                bool settingsHaveChanged = this.Sensor.updateSettings(false);
                // The timer restarts only after CheckSettings returns true. While it returns
                // false, every later call checks again at once.
                this.timerForSettingsUpdate.Restart();
                // Close runs only when updateSettings(false) reports a change. Otherwise the
                // device stays open and the five-second wait starts over.
                if (settingsHaveChanged)
                {
                    base.logger.DisplayOnStatusBar("ClosedSettingsChanged", Prism.Logging.Category.Info, new string[] { base.CustomName });
                    base.logger.SaveOnLogfile(base.CustomName + " was closed due to settings changed on device display.");
                    base.Close();
                }
            }
        }
    }
}

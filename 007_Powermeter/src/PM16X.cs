/*
 * Adds a throttled battery reading to the shared PMDevice measurement update. After each base
 * update, while a battery is in use and nothing is being recorded, the battery voltage is read at
 * most once a minute and turned into BatteryCharge.
 */
namespace Powermeter
{
    using Prism.Events;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Thorlabs.PMGUI.BaseDevice;
    using Thorlabs.TLPMX_32.Interop;

    [DeviceAttribute(Name="0x8073&PM160;0x807B&PM160;0x8074&PM160T;0x807C&PM160T")]
    public class PM16X : PMDevice
    {
        private bool initBatteryInfo;
        private System.Diagnostics.Stopwatch watchBattery;
        private int minutesToWaitForBattery;

        public PM16X(IMessenger logger) : base(logger)
        {
            this.watchBattery = new System.Diagnostics.Stopwatch();
            this.minutesToWaitForBattery = 1;
        }

        public override void UpdateMeasurements()
        {
            base.UpdateMeasurements();
            if (base.UseBattery && !base.IsRecording)
            {
                if (!this.initBatteryInfo)
                {
                    this.watchBattery.Start();
                    this.initBatteryInfo = true;
                }
                // The stopwatch starts on the first qualifying call, so the first battery read
                // comes a minute later, not at once. Recording skips this block but leaves the
                // stopwatch running, so once recording stops a read follows as soon as a minute
                // has passed.
                if (this.watchBattery.Elapsed.TotalMinutes >= this.minutesToWaitForBattery)
                {
                    double batteryCharge;
                    base.device.getBatteryVoltage(out batteryCharge);
                    base.BatteryCharge = PMDevice.GetBatteryCharge(batteryCharge);
                    this.watchBattery.Restart();
                }
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Thorlabs.WinPowerSaver.Interop
{
    /// <summary>
    /// Keeps Windows out of standby while devices are in use, through the Windows power API
    /// (kernel32 SetThreadExecutionState). Each SuppressStandby resets the system idle timer once,
    /// so standby is held off only as long as it is called again in time.
    /// </summary>
    public static class WindowsPowerSaver
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// The power API is there on Windows (NT) only.
        /// </summary>
        public static bool PowerAvailabilityRequestsSupported()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        public static void SuppressStandby()
        {
            SetThreadExecutionState(ES_SYSTEM_REQUIRED);
        }

        /// <summary>
        /// Drops any standing request of this thread, so the normal idle timeout applies again.
        /// </summary>
        public static void EnableStandby()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}

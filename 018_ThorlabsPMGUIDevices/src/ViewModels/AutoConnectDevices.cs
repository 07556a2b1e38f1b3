/*
 * Serializable settings record for automatic device connection: which resources to reconnect,
 * which serial ports were found empty, the last network and DFU host and port entries, and which
 * transport kinds to search. It holds no logic; other code reads and writes these properties and
 * persists the object through its BaseSettings base.
 */
using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    [Serializable]
    public class AutoConnectDevices : BaseSettings
    {
        /// <summary>
        /// Every list starts empty rather than null, so callers can call Add or Contains on a
        /// freshly constructed instance directly.
        /// </summary>
        public AutoConnectDevices()
        {
            ResourceNames = new List<string>();
            EmptySerialConnections = new List<string>();
            AllDevicesConnected = new List<string>();
            LastUsedNetworkDevices = new List<string>();
        }

        public List<string> ResourceNames { get; set; }

        public List<string> AllDevicesConnected { get; set; }
        public bool DFUSelectedOnline { get; set; }

        public bool EnableAutoConnect { get; set; } = true;

        public string DFUFileSelected { get; set; }

        public string LastConnectedDFUIPorHostName { get; set; } = string.Empty;

        public string LastConnectnetDFUWorkPort { get; set; } = string.Empty;

        public string LastConnectedIPorHostName { get; set; } = string.Empty;

        public string LastConnectnetWorkPort { get; set; } = string.Empty;

        /// <summary>
        /// Contains the resource names of the ports we tried to open
        /// but we're empty. Used so that if they become available
        /// they get auto connected as expected.
        /// </summary>
        public List<string> EmptySerialConnections { get; set; }

        public List<string> LastUsedNetworkDevices { get; set; }

        public bool SearchNetDevices { get; set; } = false;

        public bool SearchBluetoothDevices { get; set; } = false;

        public bool SearchSerialDevices { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Thorlabs.PMGUI.BaseDevice
{
    //for naming conventions of classes see:
    //https://msdn.microsoft.com/en-us/library/ms229045(v=vs.110).aspx

    public interface IBaseDevice
    {
        // get the name of the device
        string Name { get; set; }

        // get the firmware of the device
        string Firmware { get; set; }

        // set or get whether or not the device supports firmware update through the PMGUI
        bool SupportsFirmwareUpdate { get; set; }

        // a unique id for the specified device
        string UniqueIdentifier { get; set; }

        // must be set externally for inspection
        string CustomName { get; set; }

        // must be set externally for inspection
        Color DeviceColor { get; set; }

        /// <summary>
        /// Connection identity, battery and state properties that each device implementation
        /// exposes.
        /// </summary>
        string ResourceName { get; set; }

        string IPAddress { get; set; }

        object Settings { get; set; }

        string DFUPort { get; set; }

        bool UseBattery { get; set; }

        double BatteryCharge { get; set; }

        bool IsRecording { get; set; }

        bool IsLogging { get; set; }

        bool IsNIVisa { get; set; }

        bool IsCommunicationEncrypted { get; set; }

        /// <summary>
        /// initializing the device
        /// </summary>
        /// <param name="resrcName">communication with device</param>
        Tuple<bool, string> Initialize(string resrcName);

        /// <summary>
        /// set logging interval to specified time
        /// </summary>
        void SetLoggingInterval(double intervalSeconds);

        /// <summary>
        /// check device connection
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// should check if the connection has been lost and be reconnected soon
        /// </summary>
        bool ShouldReconnect();

        /// <summary>
        /// runs periodically and allows for data update, ensures device continues reporting in some way
        /// </summary>
        void SetSelectionState(bool selected);

        /// <summary>
        /// the only place settings should be changed
        /// </summary>
        bool SetSettings(object settings);

        /// <summary>
        /// close connection to device
        /// </summary>
        void Close();

        /// <summary>
        /// Raised by the device to ask listeners to reload it.
        /// </summary>
        event EventHandler Reload;

        /// <summary>
        /// Method used to set the reference to the logger class
        /// </summary>
        void SetLogger(IMessenger logger);

        /// <summary>
        /// Used to discover and return as a list of VISA resource names Thorlabs power meters devices based
        /// on the instrument derived class.
        /// </summary>
        /// <returns>List&lt;string&gt;. The list contains VISA resource strings for all found recognizable devices.</returns>
        List<string> FindResources();
    }
}

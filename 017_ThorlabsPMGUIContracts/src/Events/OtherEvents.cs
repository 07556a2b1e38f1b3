using Prism.Events;

namespace Thorlabs.PMGUI.Contracts.Events
{
    /// <summary>
    /// Event to handle show monitoring tab.
    /// </summary>
    public class EnableMonitoringTab : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// Request Show Monitoring Settings.
    /// </summary>
    public class RequestDisplayMonitoringSettings : PubSubEvent<object>
    {
    }

    /// <summary>
    /// Display Monitoring Settings.
    /// </summary>
    public class ReadyWithDisplayMonitoringSettings : PubSubEvent<object>
    {
    }

    /// <summary>
    /// Request Open Log File.
    /// </summary>
    public class RequestOpenLogFile : PubSubEvent<object>
    {
    }

    /// <summary>
    /// Send Battery Charge.
    /// Tuple<SerialNumber, Battery Charge>
    /// </summary>
    public class SendBatteryCharge : PubSubEvent<System.Collections.Generic.List<System.Tuple<string,double>>>
    {
    }

    /// <summary>
    /// Enable USB device recognition.
    /// </summary>
    public class EnableUSBDeviceRecognition : PubSubEvent<bool> { }

    /// <summary>
    /// Event that request a firmware update
    /// Item 1:  Model;
    /// Item 2:  SerialNumber;
    /// Item 3:  firmware file path;
    /// Item 4:  firmware version;
    /// Item 5:  manifiest file path;
    /// </summary>
    public class StartFirmwareUpgradeRequest : PubSubEvent<System.Tuple<string, string, string, string, string>>
    {
    }

    /// <summary>
    /// Event that indicates that pulse mode was waitted on connected thread.
    /// </summary>
    public class PulseModeChangeDone : PubSubEvent<bool> { }

    /// <summary>
    /// Event to indicates that a window can close.
    /// </summary>
    public class ClosePermission : PubSubEvent { }

    //PubSubEvent<Tuple<string(oldName),old MeasureType >>
    public class ChangeCSVFormatInfo : PubSubEvent<System.Tuple<string, string>>
    {

    }

    /// <summary>
    /// Event to indicate that change encryption on connected device is finished.
    /// item 1 = pn of connected device.
    /// item 2 = sn of connected device.
    /// </summary>
    public class ConnectedDeviceChangeEncryption : PubSubEvent<System.Tuple<string, string>>
    {
    }

    /// <summary>
    /// Event to shut down laser.
    /// </summary>
    public class ShutDownLaserEvent : PubSubEvent {
    }

    // UI -> NIVisaSupportModule
    public class RequestNIVisaSupport : PubSubEvent
    {
    }

    //NIVisaSupportModule -> UI
    public class SendNIVisaSupport : PubSubEvent<bool>
    {
    }

    // UI -> LogDebugModule
    public class RequestLogDebugEnabled : PubSubEvent
    {
    }

    // LogDebugModule -> UI
    public class SendLogDebugEnabled : PubSubEvent<bool>
    {
    }
}

using System;
using System.Windows.Media;

namespace Thorlabs.PMGUI.Contracts.Events
{
    /// <summary>
    /// Select MainTab Event.
    /// </summary>
    public class SelectMainTab : Prism.Events.PubSubEvent
    {
    }

    /// <summary>
    /// Event to request device show settings window.
    /// </summary>
    public class OpenAddDevsSetupReq : Prism.Events.PubSubEvent
    {
    }

    /// <summary>
    /// Event if program should close.
    /// </summary>
    public class CloseApplication : Prism.Events.PubSubEvent
    {
    }

    /// <summary>
    ///  Event if monitoring settings now in effect.
    /// </summary>
    public class MonitoringChange : Prism.Events.PubSubEvent<object>
    { }
    
    /// <summary>
    ///  Event to write application settings to file.
    /// </summary>
    public class SaveSettings : Prism.Events.PubSubEvent<object>
    { }

    /// <summary>
    ///  Event to update view of settings.
    /// </summary>
    public class UpdateSettings : Prism.Events.PubSubEvent<object>
    { }

    /// <summary>
    ///  Event to update view of settings.
    ///  Create settings ctrl.
    /// </summary>
    public class UpdateSettingRequest : Prism.Events.PubSubEvent<object>
    { }

    /// <summary>
    ///  Contains device name, new custom name and new color and indication, if it is for settingswindow or connected device.
    /// </summary>
    public class DeviceCustomNameColorChanged : Prism.Events.PubSubEvent<Tuple<string, string, System.Windows.Media.Color, bool>>
    { }

    /// <summary>
    /// Event indicates that informationtextboxes should wait for new names.
    /// </summary>
    public class InformationChanged : Prism.Events.PubSubEvent<object>
    { }

    /// <summary>
    /// Event indicates that informationtextboxes should be actualized with new names.
    /// </summary>
    public class InformationNamesChanged : Prism.Events.PubSubEvent<object>
    { }

    /// <summary>
    /// Event indicates that measurementtextbox should be displayed.
    /// </summary>
    public class DisplayMeasurementChanged : Prism.Events.PubSubEvent<Tuple<bool, string, string,string, string, string>>
    { }

    /// <summary>
    /// Event to cotinue data logging.
    /// </summary>
    public class StartDataLoggingEvent : Prism.Events.PubSubEvent<Tuple<object, string, string, bool,double>>
    { }

    /// <summary>
    /// Event to stop data logging.
    /// </summary>
    public class StopDataLoggingEvent : Prism.Events.PubSubEvent<object>
    { }

    // UiModule -> UI : Notifies that chart settings (visibility, time range or display measurement) has changed.
    // Item1: reserved, Item2: recreate chart.
    public class ChartSettingsChanged : Prism.Events.PubSubEvent<Tuple<object, bool>>
    {
    }

    /// <summary>
    /// Event *from* Monitoring module *to* UI module indicates that device settings has been blocked.
    /// If data logging is running, UI notifies Monitoring module.
    /// </summary>
    public class DeviceSettingsBlocked : Prism.Events.PubSubEvent<System.Collections.Generic.List<string>>
    {
    }

    /// <summary>
    /// Event *from* Monitoring module *to* UI module indicates that device settings has been unblocked.
    /// If data logging is running, UI notifies Monitoring module.
    /// </summary>
    public class DeviceSettingsUnlocked : Prism.Events.PubSubEvent<System.Collections.Generic.List<string>>
    {
    }

    /// <summary>
    /// Event to request the data of the live chart.
    /// </summary>
    public class LiveChartDataRequest : Prism.Events.PubSubEvent<object>
    {
    }

    /// <summary>
    /// Event that carries the data of the live chart.
    /// </summary>
    public class LiveChartData : Prism.Events.PubSubEvent<Tuple<DateTime, DateTime, double, System.Collections.Generic.List<Tuple<DateTime, System.Collections.Generic.List<double>>>>>
    {
    }

    /// <summary>
    /// Event that carries a new logged measurement.
    /// </summary>
    public class NewLoggedMeasurement : Prism.Events.PubSubEvent<Tuple<Tuple<DateTime, System.Collections.Generic.List<double>>, System.Collections.Generic.List<string>>>
    {
    }

    /// <summary>
    /// Event to request loading a measurement file.
    /// Item1: file path, Item2: file type.
    /// </summary>
    public class LoadMeasurementFileRequest : Prism.Events.PubSubEvent<Tuple<string, FileType>>
    {
    }

    /// <summary>
    /// Event indicates that a device can not be connected.
    /// </summary>
    public class CantConnectDevice : Prism.Events.PubSubEvent<string>
    {
    }
}

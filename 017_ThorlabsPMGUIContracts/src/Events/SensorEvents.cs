using Prism.Events;
using System;

namespace Thorlabs.PMGUI.Contracts.Events
{
    /// <summary>
    /// Event of a new plugged in device.
    /// </summary>
    public class Found : PubSubEvent<string>
    {
    }

    /// <summary>
    /// Event of a unplugged device.
    /// </summary>
    public class Lost : PubSubEvent<string>
    {
    }

    /// <summary>
    /// Event if a device is connect.
    /// </summary>
    public class Connected : PubSubEvent<object>
    {
    }

    /// <summary>
    /// Event if device is disconnect.
    /// Item1 Index, Item2 intern disconnect, Item3 suppress lost message.
    /// </summary>
    public class Disconnected : PubSubEvent<Tuple<string, bool, bool>>
    {
    }

    /// <summary>
    /// Event if a device is change.
    /// </summary>
    public class DeviceChange : PubSubEvent<object>
    {
    }

    /// <summary>
    /// Event if a devicechange process is finfished.
    /// </summary>
    public class DeviceChangeEnd : PubSubEvent
    {
    }

    /// <summary>
    /// Event if user want to connect a device.
    /// </summary>
    public class ConnectRequest : PubSubEvent<Tuple<string,bool, string>>
    {
    }
    /// <summary>
    /// Event if user disconnect the device.
    /// </summary>
    public class DisconnectRequest : PubSubEvent<Tuple<string,bool>>
    {
    }
    /// <summary>
    /// Event if user wants to change the device.
    /// </summary>
    public class DeviceChangeRequest : PubSubEvent<string>
    {
    }

    /// <summary>
    /// Payload is a pair of strings; the shown code does not name the items, so publisher and
    /// subscribers must agree on their order.
    /// </summary>
    public class SensorChangeRequest : PubSubEvent<Tuple<string,string>>
    { }

    /// <summary>
    /// Carries a single string; subscribers receive it unchanged.
    /// </summary>
    public class DualSensorRequest : PubSubEvent<string>
    { }

    /// <summary>
    /// Payload is typed as object, so subscribers must cast it to the type the publisher sends.
    /// </summary>
    public class SensorChanged : PubSubEvent<object>
    { }
}

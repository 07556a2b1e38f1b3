/*
 * Finds device driver types by reflecting over device DLLs placed next to the executing assembly,
 * then creates, tracks and removes live device objects in response to Prism events.
 * LoadDevicesTypes fills the type tables that ConnectionRequest and CreateDeviceInstance later
 * search, using a device type string taken from the resource name. Most event handlers push their
 * work onto connectionQueue. A single background task, started by
 * StartDeviceWatcherConnectionQueue, drains that queue every 100 ms and also polls for lost
 * devices and battery levels. Results go back to the UI as events, usually marshalled through
 * Common.FireActionOnUI. Connections only find a type after LoadDevicesTypes has run, and requests
 * only arrive after SubscribeForEvents.
 */
using System;
using System.IO;
using Powermeter;
using Prism.Logging;
using Prism.Events;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.BaseDevice;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;
using Thorlabs.PriroRix.Interop;
using System.Diagnostics;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Owns every connected device object and the tables describing which device classes exist.
    /// When an Application with a dispatcher exists, the handlers serialize device work through one
    /// worker queue; without one, they run on the caller's thread.
    /// </summary>
    public class DeviceManager
    {
        #region private fields

        /// <summary>
        /// Carries every request in and every notification out; the constructor refuses a null
        /// value.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Receives log file entries and status bar messages from every method here.
        /// </summary>
        private readonly IMessenger logger;
        /// <summary>
        /// Connected device instances, each used as IBaseDevice. Entries are added only after a
        /// successful Initialize and removed on disconnect or loss.
        /// </summary>
        private readonly List<Object> devices;
        /// <summary>
        /// Maps each DeviceAttribute.Name to the type carrying it. Keys are unique, so a second
        /// attribute with the same name is rejected and logged during loading.
        /// </summary>
        private readonly Dictionary<string, Type> devicesTypes;
        /// <summary>
        /// Pairs of (DeviceAttribute.Name, VirtualInformation) for attributes marked IsVirtual;
        /// GetVirtualTypes hands this list out as is.
        /// </summary>
        private readonly List<Tuple<string, string>> virtualTypes;
        /// <summary>
        /// Started by StartDeviceWatcherConnectionQueue. WatchLostDevices restarts it after each
        /// battery report, which spaces those reports at least minutesToWatchBatterys apart.
        /// </summary>
        private readonly Stopwatch watchBatteryOfDevices;
        /// <summary>
        /// Actions queued by the event handlers and run one at a time, in order, by the worker
        /// task. A long action delays every action queued after it.
        /// </summary>
        private readonly ConcurrentQueue<Action> connectionQueue;
        /// <summary>
        /// Battery report interval in minutes; with 1, a report goes out on the first worker pass
        /// after one minute has elapsed.
        /// </summary>
        private const int minutesToWatchBatterys = 1;
        /// <summary>
        /// Volatile so that the worker loop sees AppClosingMethod clearing it. Once false, the loop
        /// exits after its current pass and closes all devices.
        /// </summary>
        private volatile bool runDeviceManager = true;
        /// <summary>
        /// Set by LogDebugEnabledMethod. It is copied onto PM100Dx instances only at creation, so
        /// devices already connected keep the value they started with.
        /// </summary>
        private bool isLogDebugEnabled = false;

        #endregion

        #region public properties

        /// <summary>
        /// Every BaseKeys entry from each DeviceInfoAttribute found, appended in load order;
        /// duplicates across attributes are kept.
        /// </summary>
        private List<string> vidsSupported;
        public List<string> VIDsSupported
        {
            get { return vidsSupported; }
        }

        /// <summary>
        /// Every DeviceInfoAttribute instance read during loading, in load order.
        /// </summary>
        private List<DeviceInfoAttribute> deviceInfoAttributes;
        public List<DeviceInfoAttribute> DeviceInfoAttributes
        {
            get { return deviceInfoAttributes; }
        }

        /// <summary>
        /// At most one searcher type per DLL: the last type in that DLL that declares a
        /// DeviceInfoAttribute. A type already present is not added again.
        /// </summary>
        private List<Type> searcherTypes;
        public List<Type> SearcherTypes
        {
            get { return searcherTypes; }
        }

        /// <summary>
        /// Maps the part before '&amp;' to the part after it, for each ';'-separated entry of a
        /// DeviceAttribute.Name.
        /// </summary>
        private Dictionary<string, string> vidAndNames;
        public Dictionary<string, string> VIDAndNames
        {
            get { return vidAndNames; }
        }

        /// <summary>
        /// Static and shared by all instances. LoadDevicesTypes appends one entry per valid
        /// "unit;description" string, and this class only ever appends to it.
        /// </summary>
        public static readonly List<SupportedDataUnits> supportedMeasurementUnits = new List<SupportedDataUnits>();

        /// <summary>
        /// Scans supportedMeasurementUnits in load order and returns the Description of the first
        /// entry whose Unit equals unit. A null or empty deviceClass matches entries of any class;
        /// otherwise DeviceClass must match exactly. If the list holds (A,"W","Watt") and
        /// (B,"W","Watts"), then ("B","W") gives "Watts" and ("","W") gives "Watt". Returns an
        /// empty string when nothing matches.
        /// </summary>
        public static string GetSupportedUnit(string deviceClass, string unit)
        {
            foreach (var item in DeviceManager.supportedMeasurementUnits)
            {
                if (deviceClass==null || deviceClass==string.Empty || item.DeviceClass == deviceClass)
                {
                    if(item.Unit==unit)
                    {
                        return item.Description;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Static map from DeviceClass to region text. The first non-empty Region loaded for a
        /// class is kept and later ones are ignored.
        /// </summary>
        public static readonly Dictionary<string, string> Regions = new Dictionary<string, string>();

        #endregion

        #region constructor

        /// <summary>
        /// Only stores the two services and creates empty collections. No loading, subscribing or
        /// worker start happens here, so the caller has to trigger each of those separately.
        /// </summary>
        public DeviceManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("Logger parameter has no valid object.");
            }
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            this.devicesTypes = new Dictionary<string, Type>();
            this.virtualTypes = new List<Tuple<string, string>>();

            vidsSupported = new List<string>();
            searcherTypes = new List<Type>();

            this.deviceInfoAttributes = new List<DeviceInfoAttribute>();

            this.vidAndNames = new Dictionary<string, string>();

            this.devices = new List<Object>();
            this.watchBatteryOfDevices = new Stopwatch();
            this.connectionQueue = new ConcurrentQueue<Action>();
            this.runDeviceManager = true;
        }

        #endregion

        #region methods

        /// <summary>
        /// Hooks every request event to its handler. Each GetEvent result is null-checked before
        /// Subscribe, so a missing event only leaves that one handler unhooked.
        /// </summary>
        public void SubscribeForEvents()
        {
            var updateSetting = eventAggregator.GetEvent<Contracts.Events.UpdateSettings>();
            if (updateSetting != null)
            {
                updateSetting.Subscribe(UpdateManagerSettings);
            }

            var changeDevice = eventAggregator.GetEvent<Contracts.Events.DeviceChangeRequest>();
            if (changeDevice != null)
            {
                changeDevice.Subscribe(DeviceChangeRequestMethod);
            }

            var changeSensor = eventAggregator.GetEvent<Contracts.Events.SensorChangeRequest>();
            if (changeSensor != null)
            {
                changeSensor.Subscribe(SensorChangeRequestMethod);
            }

            var dualSensor = eventAggregator.GetEvent<Contracts.Events.DualSensorRequest>();
            if(dualSensor!=null)
            {
                dualSensor.Subscribe(DualSensorRequestMethod);
            }

            var connectDevice = eventAggregator.GetEvent<Contracts.Events.ConnectRequest>();
            if (connectDevice != null)
            {
                connectDevice.Subscribe(ConnectedRequestMethod);
            }

            var diconnectDevice = eventAggregator.GetEvent<Contracts.Events.DisconnectRequest>();
            if (diconnectDevice != null)
            {
                diconnectDevice.Subscribe(DisconnectedRequestMethod);
            }

            var closeApp = eventAggregator.GetEvent<Contracts.Events.CloseApplication>();
            if (closeApp != null)
            {
                closeApp.Subscribe(AppClosingMethod);
            }

            var deviceID = eventAggregator.GetEvent<Contracts.Events.DeviceCustomNameColorChanged>();
            if (deviceID != null)
            {
                deviceID.Subscribe(DeviceIDChangedMethod);
            }

            var loggingStarted = eventAggregator.GetEvent<Contracts.Events.StartDataLoggingEvent>();
            if(loggingStarted!=null)
            {
                loggingStarted.Subscribe(LoggingStartedMethod);
            }

            var loggingStopped = eventAggregator.GetEvent<Contracts.Events.StopDataLoggingEvent>();
            if(loggingStopped!=null)
            {
                loggingStopped.Subscribe(LoggingStoppedMethod);
            }

            var logDebug = eventAggregator.GetEvent<Contracts.Events.SendLogDebugEnabled>();
            if (logDebug != null)
            {
                logDebug.Subscribe(LogDebugEnabledMethod);
            }
        }

        /// <summary>
        /// Publishes two request events. The reply to RequestLogDebugEnabled arrives through
        /// SendLogDebugEnabled, so this has to follow SubscribeForEvents for LogDebugEnabledMethod
        /// to receive it. No reply to the second request is handled here.
        /// </summary>
        public void GetCommandLineInfo()
        {
            eventAggregator.GetEvent<Contracts.Events.RequestLogDebugEnabled>().Publish();
            eventAggregator.GetEvent<Contracts.Events.RequestNIVisaSupport>().Publish();
        }

        /// <summary>
        /// Extract relevant informations from device dlls in current folder
        ///  Search information in order to dynamically get device information and psp serach object
        /// </summary>
        public void LoadDevicesTypes()
        {
            // Scans the folder of the executing assembly for files matching ThorDev.*.dll. Each
            // file is loaded and each type is checked for DeviceAttribute and DeviceInfoAttribute.
            // Errors are contained at three levels: per attribute, per DLL and for the directory
            // listing. Each is logged, so one bad DLL does not stop the others from loading.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

            try
            {
                string[] deviceFiles = Directory.GetFiles(path, "ThorDev.*.dll");
                foreach (string dllFilename in deviceFiles)
                {
                    try
                    {
                        // Collects the types in this DLL that declare a DeviceInfoAttribute; only
                        // the last one is kept after the type scan.
                        List<Type> searchersFoundInOneDLL = new List<Type>();
                        Assembly dll = Assembly.LoadFile(dllFilename);
                        foreach (var type in dll.GetTypes())
                        {
                            //search for Device Attributes
                            if (type.GetCustomAttributes(typeof(DeviceAttribute), true).Length > 0)
                            {
                                // For each DeviceAttribute, the Name is registered first. If Add
                                // throws on a duplicate, the catch skips the virtual and vid
                                // registration for that attribute.
                                foreach (var item in type.GetCustomAttributes(typeof(DeviceAttribute), true))
                                {
                                    string name = (item as DeviceAttribute).Name;
                                    try
                                    {
                                        devicesTypes.Add(name, type);
                                        if ((item as DeviceAttribute).IsVirtual)
                                        {
                                            virtualTypes.Add(new Tuple<string, string>(name, (item as DeviceAttribute).VirtualInformation));
                                        }
                                        // Name holds entries like "key&Label;key2&Label2".
                                        // Splitting on ';' and then on '&' gives the pairs stored
                                        // in vidAndNames. Entries without exactly one '&' are
                                        // ignored. A repeated key makes Add throw after the
                                        // devicesTypes entry is already stored, and the remaining
                                        // pairs of that name are skipped.
                                        string[] vidpidsAndNames = name.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                        if (vidpidsAndNames != null)
                                        {
                                            for (int j = 0; j < vidpidsAndNames.Length; j++)
                                            {
                                                string[] vidpidAndName = vidpidsAndNames[j].Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                if (vidpidAndName.Length == 2)
                                                {
                                                    vidAndNames.Add(vidpidAndName[0], vidpidAndName[1]);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.SaveOnLogfile("Error Loading dll for device classes (dll already added) : " + ex.Message);
                                    }
                                }
                            }
                            //search for Device info attribute
                            //Remember a search class is have a info attribute, therefore we have to know if a dll have a search class, so we can only load those classes
                            if (type.GetCustomAttributes(typeof(DeviceInfoAttribute), false).Length > 0)
                            {
                                // Qualifies only on an attribute declared directly on the type
                                // (inherit false), while the loop below reads attributes including
                                // inherited ones (inherit true).
                                searchersFoundInOneDLL.Add(type);
                                //read vid support
                                foreach (var itemAttribute in type.GetCustomAttributes(typeof(DeviceInfoAttribute), true))
                                {
                                    //store vid data
                                    if (itemAttribute != null && (itemAttribute as DeviceInfoAttribute).BaseKeys != null)
                                    {
                                        // Appends each BaseKeys string unchanged into
                                        // vidsSupported.
                                        for (int index = 0; index < (itemAttribute as DeviceInfoAttribute).BaseKeys.Length; index++)
                                        {
                                            vidsSupported.Add((itemAttribute as DeviceInfoAttribute).BaseKeys[index]);
                                        }
                                    }

                                    //sotre supported units
                                    if (itemAttribute != null && (itemAttribute as DeviceInfoAttribute).SupportedUnits != null)
                                    {
                                        for (int index = 0; index < (itemAttribute as DeviceInfoAttribute).SupportedUnits.Length; index++)
                                        {
                                            // Each SupportedUnits string must split on ';' into
                                            // exactly two parts. "W;Watt" gives Unit "W" and
                                            // Description "Watt"; strings with no ';' or with more
                                            // than one are skipped.
                                            string[] unitValue = (itemAttribute as DeviceInfoAttribute).SupportedUnits[index].Split(new char[] { ';' });
                                            if (unitValue != null && unitValue.Length == 2)
                                            {
                                                SupportedDataUnits elem = new SupportedDataUnits() { DeviceClass = (itemAttribute as DeviceInfoAttribute).DeviceClass, Unit = unitValue[0], Description = unitValue[1] };
                                                supportedMeasurementUnits.Add(elem);
                                            }
                                        }
                                    }

                                    // Only the first region seen for a DeviceClass is stored,
                                    // because of the ContainsKey check.
                                    if (itemAttribute != null && !string.IsNullOrEmpty((itemAttribute as DeviceInfoAttribute).Region))
                                    {
                                        if (!Regions.ContainsKey((itemAttribute as DeviceInfoAttribute).DeviceClass))
                                            Regions.Add((itemAttribute as DeviceInfoAttribute).DeviceClass, (itemAttribute as DeviceInfoAttribute).Region);
                                    }

                                    // Stored even when BaseKeys, SupportedUnits and Region are all
                                    // empty.
                                    deviceInfoAttributes.Add(itemAttribute as DeviceInfoAttribute);
                                }
                            }
                        }
                        // Picks the last qualifying type of the DLL as its searcher, following the
                        // scan order of GetTypes.
                        if (searchersFoundInOneDLL.Count > 0)//propably not all search classes are the same for a dll
                        {
                            Type lastFoundSearcher = searchersFoundInOneDLL[searchersFoundInOneDLL.Count - 1];
                            if (!searcherTypes.Contains(lastFoundSearcher))
                            {
                                searcherTypes.Add(lastFoundSearcher);
                            }
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // Covers LoadFile and GetTypes failures for a single DLL; the loop then
                        // carries on with the next file.
                        logger.SaveOnLogfile("Error Loading dll for device classes : " + ex.Message + ":" + dllFilename + ": " + ex.ToString());
                    }
                }
            }
            catch (Exception getFilesEx)
            {
                logger.SaveOnLogfile("Error: " + getFilesEx.Message + "\n" + getFilesEx.StackTrace);
            }
        }

        /// <summary>
        /// Returns the live internal list, so callers see later additions and can change it.
        /// </summary>
        public List<Tuple<string, string>> GetVirtualTypes()
        {
            return virtualTypes;
        }

        /// <summary>
        /// Starts the stopwatch and one long-running loop on a Task. Each pass drains the whole
        /// queue, then optionally checks for lost devices and batteries, then sleeps 100 ms.
        /// Exceptions from a queued action are swallowed so the loop keeps running. After
        /// runDeviceManager turns false, CloseDevicesAtEnd runs on this same task, after any action
        /// the loop has already begun. Calling this twice would start two loops over the same queue
        /// and list.
        /// </summary>
        public void StartDeviceWatcherConnectionQueue(bool enableWatchLostDevices = true)
        {
            watchBatteryOfDevices.Start();

            Task.Factory.StartNew(() =>
            {
                while (runDeviceManager)
                {
                    // Count is read again before each dequeue, so actions enqueued while draining
                    // also run in this pass.
                    while (connectionQueue.Count > 0)
                    {
                        try
                        {
                            Action act;
                            if (connectionQueue.TryDequeue(out act))
                            {
                                if (act != null)//prevent NullException
                                {
                                    act.Invoke();
                                }
                            }
                        }
                        catch { }
                    }

                    if(enableWatchLostDevices)
                        WatchLostDevices();

                    Thread.Sleep(100);
                }
                CloseDevicesAtEnd();
            });
        }

        #region event methods

        /// <summary>
        /// Publishes SaveSettings for each device synchronously on the UI thread through
        /// Dispatcher.Invoke, so the captured index still refers to the current element. Afterwards
        /// it clears the run flag, which lets the worker close the devices. When
        /// Application.Current is null no settings are published, but the flag is still cleared.
        /// </summary>
        public void AppClosingMethod()
        {
            for (int index = 0; index < devices.Count; index++)
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (devices[index] != null)
                    {
                        eventAggregator.GetEvent<SaveSettings>().Publish((devices[index] as IBaseDevice).Settings);
                    }
                });
            }
            runDeviceManager = false;
        }

        /// <summary>
        /// Runs on the worker task after its loop ends. It closes each device, then waits 1500 ms
        /// when more than one device was present and 750 ms otherwise. Only then does it publish
        /// ClosePermission. The count is taken before closing. Closing stops at the first
        /// exception, and ClosePermission is still sent.
        /// </summary>
        private void CloseDevicesAtEnd()
        {
            int count = devices.Count;

            try
            {
                for (int index = 0; index < devices.Count; index++)
                {
                    (devices[index] as IBaseDevice)?.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager app closing method : " + ex.Message);
            }
            if (count > 1)
            {
                Thread.Sleep(1500);
            }
            else
            {
                Thread.Sleep(750);
            }

            eventAggregator.GetEvent<ClosePermission>().Publish();
        }

        /// <summary>
        /// Tuple: Item1 is the current custom name, Item2 the new name, Item3 the new color, and
        /// Item4 whether to write the name to the instrument. Queued to the worker when an
        /// Application exists; otherwise applied at once on the calling thread.
        /// </summary>
        public void DeviceIDChangedMethod(Tuple<string, string, Color, bool> oldAndNewID)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { RealIDChangeMethod(oldAndNewID); });
            }
            else
            {
                RealIDChangeMethod(oldAndNewID);
            }
        }

        /// <summary>
        /// Renames only the first device whose CustomName equals Item1. Colors.Transparent keeps
        /// the current color. Settings are saved on the UI thread. The instrument is written only
        /// when Item4 is true and the device implements ICustomName. A non-matching name changes
        /// nothing.
        /// </summary>
        private void RealIDChangeMethod(Tuple<string, string, Color, bool> oldAndNewID)
        {
            try
            {
                for (int index = 0; index < devices.Count; index++)
                {
                    if ((devices[index] as IBaseDevice).CustomName.Equals(oldAndNewID.Item1))
                    {
                        (devices[index] as IBaseDevice).CustomName = oldAndNewID.Item2;
                        if (!oldAndNewID.Item3.Equals(Colors.Transparent))//transparent means do not change color
                        {
                            (devices[index] as IBaseDevice).DeviceColor = oldAndNewID.Item3;
                        }

                        Common.FireActionOnUI(() => { eventAggregator.GetEvent<SaveSettings>().Publish((devices[index] as IBaseDevice).Settings); }, DispatcherPriority.Normal);

                        if (oldAndNewID.Item4 && devices[index] is ICustomName)//apply new custom name on instrument
                        {
                            (devices[index] as ICustomName).SetCustomName(oldAndNewID.Item2);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager device id change method : " + ex.Message);
            }
        }

        /// <summary>
        /// Item5 is the logging interval passed to each connected device. Separately, any PMDevice
        /// whose sensor is a PhotoPM103 in Scope mode is switched to CW, whether or not it is
        /// connected.
        /// </summary>
        public void LoggingStartedMethod(Tuple<object, string, string, bool, double> obj)
        {
            connectionQueue.Enqueue(() =>
            {
                for (int index = 0; index < devices.Count; index++)
                {
                    var dev = devices[index] as IBaseDevice;
                    if (dev.IsConnected())
                    {
                        dev.SetLoggingInterval(obj.Item5);
                        dev.IsLogging = true;
                    }
                    if (dev is PMDevice && ((dev as PMDevice).Sensor is PhotoPM103) && ((dev as PMDevice).Sensor as PhotoPM103).PulsedMode == PM103PhotoState.Scope)
                    {
                        (((dev as PMDevice)).Sensor as PhotoPM103).SetPulseMode(PM103PhotoState.CW);
                    }
                }
            });
        }

        /// <summary>
        /// Resets each connected device to interval 1 and clears IsLogging. Like the start handler,
        /// this runs on the worker queue, so it executes in order with connect and disconnect work.
        /// </summary>
        public void LoggingStoppedMethod(object data)
        {
            connectionQueue.Enqueue(() =>
            {
                for (int index = 0; index < devices.Count; index++)
                {
                    var dev = devices[index] as IBaseDevice;
                    if (dev.IsConnected())
                    {
                        dev.SetLoggingInterval(1);
                        dev.IsLogging = false;
                    }
                }
            });
        }

        /// <summary>
        /// Affects only devices created afterwards; see isLogDebugEnabled.
        /// </summary>
        public void LogDebugEnabledMethod(bool enabled)
        {
            this.isLogDebugEnabled = enabled;
        }

        /// <summary>
        /// Runs directly on the publishing thread, not through the queue.
        /// </summary>
        public void UpdateManagerSettings(object settings)
        {
            RealUpdateSettings(settings);
        }

        /// <summary>
        /// Accepts either an object whose immediate base type is DeviceSettings, or a
        /// List&lt;Object&gt;. For a list, only the first item with that base type is applied and
        /// the rest are ignored. A DeviceSettings instance itself, or a type two levels below it,
        /// fails the BaseType test and is ignored. Exceptions are logged.
        /// </summary>
        private void RealUpdateSettings(object settings)
        {
            try
            {
                if (settings != null)
                {
                    if (settings.GetType().BaseType == typeof(DeviceSettings))
                    {
                        var p = settings as DeviceSettings;
                        ApplyNewSettings(p);
                    }
                    else if (settings is List<Object>)
                    {
                        foreach (var item in settings as List<Object>)
                        {
                            if (item != null && item.GetType().BaseType == typeof(DeviceSettings))
                            {
                                DeviceSettings settingsToApply = item as DeviceSettings;
                                ApplyNewSettings(settingsToApply);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager update settings : " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the settings to the first device whose UniqueIdentifier equals
        /// setting.UniqueIdentifier. When nothing matches or setting is null, nothing happens.
        /// </summary>
        public void ApplyNewSettings(BaseSettings setting)
        {
            if (setting != null)
            {
                for (int index = 0; index < devices.Count; index++)
                {
                    if ((devices[index] as IBaseDevice).UniqueIdentifier.Equals(setting.UniqueIdentifier))
                    {
                        (devices[index] as IBaseDevice).SetSettings(setting);
                        break;
                    }
                }
            }
        }

        #endregion

        #region device connection methods

        /// <summary>
        /// This method should be called continuous, while the application is running
        /// </summary>
        private void WatchLostDevices()
        {
            // Removes at most one disconnected device per call, because of the break. Three lost
            // devices are therefore reported over three worker passes, about 100 ms or more apart.
            string resourceToClose = string.Empty;
            bool reconnect = false;
            bool isEncrypted = false;

            try
            {
                for (int index = 0; index < devices.Count; index++)
                {
                    IBaseDevice dev = devices[index] as IBaseDevice;
                    if (!dev.IsConnected())
                    {
                        // Sleeps 250 ms on the worker before publishing SaveSettings for the lost
                        // device.
                        Thread.Sleep(250);//save before connection close

                        eventAggregator.GetEvent<SaveSettings>().Publish(dev.Settings);

                        resourceToClose = dev.ResourceName;
                        reconnect = dev.ShouldReconnect();
                        isEncrypted = dev.IsCommunicationEncrypted;
                        logger.SaveOnLogfile("Device " + dev.ResourceName + " is disconnected.");

                        // Unsubscribes before removal so the dropped PMDevice can no longer queue
                        // sensor change work through this manager.
                        if (dev is PMDevice)
                            (dev as PMDevice).PMSensorChanged -= PMDevice_PMSensorChanged;

                        devices.RemoveAt(index);

                        break;
                    }
                }
            }
            catch { }

            // Published outside the first try, only when a lost device was found. The tuple
            // carries the resource name, ShouldReconnect and the encryption flag.
            if (!string.IsNullOrEmpty(resourceToClose))
            {
                Common.FireActionOnUI(() => { eventAggregator.GetEvent<Disconnected>().Publish(new Tuple<string, bool, bool>(resourceToClose, reconnect, isEncrypted)); }, DispatcherPriority.Normal);
            }

            try
            {
                // Once at least a minute has passed, collects (CustomName, BatteryCharge) for
                // connected devices with UseBattery. The event is published only if the list is
                // non-empty, but the stopwatch restarts either way.
                if (watchBatteryOfDevices.Elapsed.TotalMinutes >= minutesToWatchBatterys)
                {
                    List<Tuple<string, double>> devs = new List<Tuple<string, double>>();
                    for (int index = 0; index < devices.Count; index++)
                    {
                        IBaseDevice dev = devices[index] as IBaseDevice;
                        if (dev.IsConnected() && dev.UseBattery)
                        {
                            devs.Add(new Tuple<string, double>(dev.CustomName, dev.BatteryCharge));
                        }
                    }
                    if (devs.Count > 0)
                    {
                        Common.FireActionOnUI(() => { eventAggregator.GetEvent<SendBatteryCharge>().Publish(devs); }, DispatcherPriority.Normal);
                    }
                    watchBatteryOfDevices.Restart();
                }
            }
            catch { }
        }

        /// <summary>
        /// Queued when an Application exists, otherwise handled directly, like the other request
        /// handlers.
        /// </summary>
        private void DeviceChangeRequestMethod(string resrcName)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { RealDeviceChangeRequestMethod(resrcName); });
            }
            else
            {
                RealDeviceChangeRequestMethod(resrcName);
            }
        }

        /// <summary>
        /// First marshals a deselect of every device to the UI. The device with a matching
        /// ResourceName is then selected and announced with DeviceChange and DeviceChangeEnd. An
        /// empty or null name announces DeviceChange(null) instead. A name that matches nothing
        /// leaves every device deselected and publishes no change event.
        /// </summary>
        private void RealDeviceChangeRequestMethod(string resrcName)
        {
            try
            {
                Common.FireActionOnUI(() => { foreach (Object dev in devices) { if (dev is IBaseDevice) { (dev as IBaseDevice).SetSelectionState(false); } } }, DispatcherPriority.Normal);
                foreach (Object dev in devices)
                {
                    if (dev is IBaseDevice && (dev as IBaseDevice).ResourceName.Equals(resrcName))
                    {
                        Common.FireActionOnUI(() =>
                        {
                            (dev as IBaseDevice).SetSelectionState(true);
                            try
                            {
                                eventAggregator.GetEvent<DeviceChange>().Publish(dev);
                            }
                            catch (Exception ex)
                            {
                                logger.SaveOnLogfile("Unexpected error on device change event : " + ex.ToString());
                            }
                            eventAggregator.GetEvent<DeviceChangeEnd>().Publish();
                        }, DispatcherPriority.Normal);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager device change request method : " + ex.ToString());
            }
            if (string.IsNullOrEmpty(resrcName))
            {
                Common.FireActionOnUI(() => { eventAggregator.GetEvent<DeviceChange>().Publish(null); eventAggregator.GetEvent<DeviceChangeEnd>().Publish(); }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Tuple: Item1 is the device resource name and Item2 the sensor identifier passed to
        /// SetSelectedSensor.
        /// </summary>
        private void SensorChangeRequestMethod(Tuple<string, string> sensorIdent)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { RealSensorChangeRequestMethod(sensorIdent); });
            }
            else
            {
                RealSensorChangeRequestMethod(sensorIdent);
            }
        }

        /// <summary>
        /// Selection is set here on the worker thread, not the UI thread. For a PMDevice the worker
        /// polls IsChangingSensor every 100 ms until the sensor switch ends, so no other queued
        /// action runs meanwhile. A matching device that is not a PMDevice is selected, but no
        /// DeviceChange is published.
        /// </summary>
        private void RealSensorChangeRequestMethod(Tuple<string, string> sensorIdent)
        {
            try
            {
                Common.FireActionOnUI(() => { foreach (Object dev in devices) { if (dev is IBaseDevice) { (dev as IBaseDevice).SetSelectionState(false); } } }, DispatcherPriority.Normal);
                foreach (Object dev in devices)
                {
                    if (dev is IBaseDevice && (dev as IBaseDevice).ResourceName.Equals(sensorIdent.Item1))
                    {
                        (dev as IBaseDevice).SetSelectionState(true);
                        if (dev is PMDevice)// if sensor is changed, waits until the change is done
                        {
                            var pmdDev = dev as PMDevice;
                            pmdDev?.SetSelectedSensor(sensorIdent.Item2);
                            while (pmdDev.IsChangingSensor) { Thread.Sleep(100); }
                            Common.FireActionOnUI(() => { try { eventAggregator.GetEvent<DeviceChange>().Publish(dev); } catch (Exception ex) { logger.SaveOnLogfile("Unexpected error on device change event : " + ex.ToString()); } eventAggregator.GetEvent<DeviceChangeEnd>().Publish(); }, DispatcherPriority.Normal);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager device change request method : " + ex.ToString());
            }
            if (string.IsNullOrEmpty(sensorIdent.Item1))
            {
                Common.FireActionOnUI(() => { eventAggregator.GetEvent<DeviceChange>().Publish(null); eventAggregator.GetEvent<DeviceChangeEnd>().Publish(); }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this drops the request when there is no Application or
        /// dispatcher; it is never run directly.
        /// </summary>
        private void DualSensorRequestMethod(string rescrname)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { RealDualSensorRequestMethod(rescrname); });
            }
        }

        /// <summary>
        /// Turns on dual sensor measurement for a matching PMDevice. After a fixed 100 ms pause it
        /// announces the device through DeviceChange and DeviceChangeEnd on the UI. Empty names
        /// publish DeviceChange(null), as in the other request methods.
        /// </summary>
        private void RealDualSensorRequestMethod(string rescrname)
        {
            try
            {
                Common.FireActionOnUI(() => { foreach (Object dev in devices) { if (dev is IBaseDevice) { (dev as IBaseDevice).SetSelectionState(false); } } }, DispatcherPriority.Normal);
                foreach (Object dev in devices)
                {
                    if (dev is IBaseDevice && (dev as IBaseDevice).ResourceName.Equals(rescrname))
                    {
                        (dev as IBaseDevice).SetSelectionState(true);
                        if (dev is PMDevice)
                        {
                            (dev as PMDevice)?.SetDualSensorMeasurement(true);
                            Thread.Sleep(100);
                            Common.FireActionOnUI(() => { try { eventAggregator.GetEvent<DeviceChange>().Publish(dev); } catch (Exception ex) { logger.SaveOnLogfile("Unexpected error on device change event : " + ex.ToString()); } eventAggregator.GetEvent<DeviceChangeEnd>().Publish(); }, DispatcherPriority.Normal);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager device change request method : " + ex.ToString());
            }
            if (string.IsNullOrEmpty(rescrname))
            {
                Common.FireActionOnUI(() => { eventAggregator.GetEvent<DeviceChange>().Publish(null); eventAggregator.GetEvent<DeviceChangeEnd>().Publish(); }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Tuple: Item1 is the resource name, Item2 says whether the device was known before, and
        /// Item3 is the package name used as a type hint for network devices.
        /// </summary>
        private void ConnectedRequestMethod(Tuple<string, bool, string> resrcName)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { ConnectionRequest(resrcName); });
            }
            else
            {
                ConnectionRequest(resrcName);
            }
        }

        private string GetTypeOfSerialDevice(string rescrname)
        {
            //rescrname like ASRL3::115200;ComPortName=CP210x USB to UART Bridge (COM3);
            int colons = rescrname.IndexOf("::");
            // The port name is everything before the first "::" and the baud rate is everything
            // after it. For "COM3::9600" this gives port COM3 at 9600. When the tail holds more
            // than digits, as in the format shown above, TryParse fails and 115200 is used. A name
            // without "::" makes IndexOf return -1 and Substring throw; the caller only passes
            // names containing "::".
            string comport = rescrname.Substring(0, colons);

            if (!Int32.TryParse(rescrname.Substring(colons + 2, rescrname.Length - (colons + 2)), out int baudrate))
            {
                baudrate = 115200;
            }

            // Sends the standard "*IDN?" query. Open, write and read failures are swallowed, so a
            // silent or absent port yields an empty response, and Close is tried anyway.
            SerialPort serialPort = new SerialPort(comport, baudrate, Parity.None, 8, StopBits.One);
            serialPort.WriteTimeout = 2000; //cause we want to be gentle
            serialPort.ReadTimeout = 3000;
            string response = string.Empty;
            try
            {
                serialPort.Open();
                serialPort.WriteLine("*IDN?");
                response = serialPort.ReadLine();
            }
            catch { }
            try
            {
                serialPort.Close();
            }
            catch { }

            // An identification reply is comma-separated, as in "Maker,Model,Serial,Firmware".
            // With more than two fields, the second field, "Model", is returned. Shorter replies
            // give an empty string.
            if (string.IsNullOrEmpty(response) == false)
            {
                string[] answer = response.Split(new char[] { ',' });
                if (answer != null && answer.Length > 2)
                {
                    return answer[1];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Probes first as a PMDevice and then as a WavelengthMeter, returning the first non-empty
        /// type. Exceptions from either probe end the search with an empty result.
        /// </summary>
        private string GetTypeOfNetworkDevice(string rescrname)
        {
            string retVal = string.Empty;
            try
            {
                retVal = PMDevice.ConnectToGetTypeAndClose(rescrname);
                if (string.Empty != retVal)
                {
                    return retVal;
                }
                retVal = WavelengthMeter.WavelengthMeter.ConnectToGetTypeAndClose(rescrname);
                if (string.Empty != retVal)
                {
                    return retVal;
                }
            }
            catch
            { }
            return string.Empty;
        }

        /// <summary>
        /// Splitting on the characters of "::" with RemoveEmptyEntries splits on each ':'. For
        /// "communicationType::ByteStreamPort;device type::PM100USBX;deviceName::..." the parts are
        /// "communicationType", "ByteStreamPort;device type", "PM100USBX;deviceName", and so on.
        /// The third part, "PM100USBX;deviceName", is returned, and CreateDeviceInstance matches it
        /// by prefix. Fewer than three parts returns an empty string.
        /// </summary>
        private string GetTypeOfBLEDevice(string rescrname)
        {
            string type = string.Empty;
            try
            {
                //PM100USBX::3
                //communicationType::ByteStreamPort;device type::PM100USBX;deviceName::Bluetooth;serialnumber::INEP1607;
                if (!string.IsNullOrEmpty(rescrname))
                {
                    string[] parts = rescrname.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Length > 2)
                    {
                        return parts[2];
                    }
                }
            }
            catch { }
            return type;
        }

        /// <summary>
        /// Chooses a branch by substrings of the resource name, tested in this order: "COM" with
        /// "::" (serial), "TCPIP0" with "::" (network), "BTHLE" with "::" (bluetooth), and anything
        /// else as USB or ASRL. An ASRL name that also contains "COM" and "::" takes the serial
        /// branch. Any failure not reported inside leaves sucessful false, so CantConnectDevice
        /// with ";DeviceCouldNotBeConnected" is published at the end. After a failed
        /// CreateDeviceInstance this comes in addition to that method's own message. Exceptions
        /// outside the inner handlers are swallowed.
        /// </summary>
        private void ConnectionRequest(Tuple<string, bool, string> devData)
        {
            string resrcName = string.Empty;
            try
            {
                resrcName = devData.Item1;
                bool knownDev = devData.Item2;
                string packageName = devData.Item3;
                bool sucessful = false;

                //we check the serial ports first. As wee have to check for every device connected by this procedure it eats a bit time
                if (resrcName.Contains("COM") && resrcName.Contains("::"))
                {
                    // An empty type here makes CreateDeviceInstance report ";NoCOMConnected".
                    string typeOfSensor = GetTypeOfSerialDevice(resrcName);
                    sucessful = CreateDeviceInstance(typeOfSensor, resrcName, resrcName, knownDev, ";NoCOMConnected", "Can't connect serial device: ");
                }//VISA type device could be the WavelengthMeter, USB Devices (of the Powermeters, the WavelengthMeter, Santec, SPC201) or Network PMs, try to connect
                else if (resrcName.Contains("TCPIP0") && resrcName.Contains("::"))
                {
                    // For "TCPIP0::host::PM5020::INSTR" the ':' split gives [TCPIP0, host, PM5020,
                    // INSTR], so parts[2] is the model fallback. Text from the first ';' onward is
                    // cut off, and the shortened name is used only in failure messages; Initialize
                    // gets the full name.
                    string missingType = string.Empty;
                    string[] parts = resrcName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    string resrcNameForDeviceCreation = resrcName;
                    if (resrcName.Contains(";"))
                    {
                        resrcNameForDeviceCreation = resrcName.Substring(0, resrcName.IndexOf(";"));
                    }
                    TLVisa session = null;
                    try
                    {
                        // Opens a VISA session with a 2500 ms timeout and queries the
                        // identification string. A second field starting with "WM" maps to
                        // "WavelengthMeter". One starting with "PM" is used as the type unchanged.
                        // Any other reply leaves the type empty for the fallbacks below. The
                        // session is disposed in every case.
                        session = new TLVisa(resrcName, 0, 2500);
                        session.SetAttribute((ViAttribute)1073677312, 1);
                        byte[] deviceType = Encoding.ASCII.GetBytes("*IDN?\r\n");
                        session.Write(deviceType, Convert.ToUInt32(deviceType.Length), out var retPar);
                        byte[] packet = new byte[2048];
                        var status = session.Read(packet, Convert.ToUInt32(packet.Length), out var ret);
                        if (status == 0 && ret > 0)
                        {
                            string[] responseParts = Encoding.ASCII.GetString(packet, 0, (int)ret).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (responseParts.Length > 1)
                            {
                                if (responseParts[1].StartsWith("WM"))
                                {
                                    missingType = "WavelengthMeter";
                                }
                                else if (responseParts[1].StartsWith("PM"))
                                {
                                    missingType = responseParts[1];
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile("Can't connect device: " + ex.ToString());
                    }
                    finally
                    {
                        session?.Dispose();
                    }

                    //get the device name, because of the old powermeter have another text when connected by visa
                    if (String.IsNullOrEmpty(missingType))
                    {
                        // Fallbacks are tried in order: a package name containing "Powermeter"
                        // uses parts[2], one containing "Wavelength Meter" uses "WavelengthMeter",
                        // and anything else probes the device through GetTypeOfNetworkDevice.
                        if (packageName.Contains("Powermeter") && parts.Length > 2)
                        {
                            missingType = parts[2];
                        }
                        else if (packageName.Contains("Wavelength Meter"))
                        {
                            missingType = "WavelengthMeter";
                        }
                        else
                        {
                            missingType = GetTypeOfNetworkDevice(resrcName);
                        }
                    }
                    sucessful = CreateDeviceInstance(missingType, resrcName, resrcNameForDeviceCreation, knownDev, ";NoIPDevice", "Can't connect network device: ");
                }//bluetooth devices
                else if (resrcName.Contains("BTHLE") && resrcName.Contains("::"))
                {
                    string typeOfSensor = GetTypeOfBLEDevice(resrcName);
                    sucessful = CreateDeviceInstance(typeOfSensor, resrcName, resrcName, knownDev, ";NoBTHLEDevice", "Can't connect bluetooth device: ");
                }
                else//visa USB devices
                {
                    //parse the package name to get a possible device type, e.g. 0x1313::0x8076 (vid::pid), sometimes 4883_32840_blabla (SCPI instrument vendor ids) (unique vidpids are needed) and so on
                    string thorlabsVID = "0x1313";
                    // Derives a type key matched by substring against devicesTypes keys. ASRL
                    // names use the PID from ComportInformationParserPM160. "::" names with at
                    // least four parts use parts[2] when parts[1] equals the vendor id above, so
                    // "USB0::0x1313::0x8076::SERIAL::INSTR" gives "0x8076". Names like
                    // "4883_100_x" parse the middle part as decimal and format it as hex, giving
                    // "0x64".
                    string missingType = "";
                    if (resrcName.Contains("ASRL"))
                    {
                        missingType = "0x" + ComportInformationParserPM160.determinePID(resrcName);
                    }
                    else if (resrcName.Contains("::"))
                    {
                        string[] parts = resrcName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length >= 4)
                        {
                            for (int i = 0; i < parts.Length; i++)
                            {
                                if (i == 1 && parts[i].Equals(thorlabsVID))
                                {
                                    missingType = parts[2];
                                    break;
                                }
                            }
                        }
                    }
                    else if (resrcName.Contains("_"))
                    {
                        string[] parts = resrcName.Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 3)
                        {
                            for (int i = 0; i < parts.Length; i++)
                            {
                                if (i == 0 && parts[i].Equals("4883"))
                                {
                                    // Int32.Parse throws on a non-numeric middle part; the outer
                                    // catch then ends the request without publishing anything.
                                    int hex = Int32.Parse(parts[1]);
                                    missingType = "0x" + hex.ToString("X");
                                    break;
                                }
                            }
                        }
                    }

                    // Only this USB branch refuses a resource name that is already connected; it
                    // logs and returns without any event.
                    foreach (Object o in devices)
                    {
                        if ((o as IBaseDevice).ResourceName.Equals(resrcName))
                        {
                            logger.SaveOnLogfile("Device is already connected: " + resrcName);
                            return;
                        }
                    }

                    // Tries every key containing missingType, in dictionary enumeration order, and
                    // stops at the first successful Initialize. Each failure publishes
                    // Initialize's own message and moves on to the next key. When missingType is
                    // empty, Contains("") is true for every key, so all types are tried. An
                    // exception from any attempt publishes a generic failure and returns at once.
                    foreach (var item in devicesTypes)
                    {
                        if (item.Key.Contains(missingType))
                        {
                            try
                            {
                                Object dev = Activator.CreateInstance(item.Value, logger);
                                IBaseDevice device = dev as IBaseDevice;
                                // Waits before Initialize: 3000 ms for a PM400 or PMAnalog not
                                // known before, 2500 ms for a known one, and 2700 ms for a PM6x.
                                // The PM6x wait exists only in this USB path.
                                if (knownDev == false && (device is PM400 || device is PMAnalog))
                                {
                                    Thread.Sleep(3000);
                                }
                                else if (device is PM400 || device is PMAnalog)
                                {
                                    Thread.Sleep(2500);
                                }
                                else if (device is PM6x)
                                {
                                    Thread.Sleep(2700);
                                }

                                if (device is PM100Dx)
                                {
                                    (device as PM100Dx).LogDebugEnabled = isLogDebugEnabled;
                                }
                                // Subscribes before Initialize so that sensor changes raised
                                // during initialization are queued too. The handler is also left
                                // attached when Initialize fails.
                                if (device is PMDevice)
                                {
                                    PMDevice pmd = device as PMDevice;
                                    if (pmd != null)
                                    {
                                        pmd.PMSensorChanged += PMDevice_PMSensorChanged;
                                    }
                                }
                                var response = device.Initialize(resrcName);
                                if (response.Item1)
                                {
                                    // Unlike CreateDeviceInstance, UpdateSettingRequest is
                                    // published here directly on the worker, and only Connected is
                                    // marshalled to the UI.
                                    devices.Add(dev);
                                    
                                    eventAggregator.GetEvent<UpdateSettingRequest>().Publish(device.Settings);

                                    Common.FireActionOnUI(() => { eventAggregator.GetEvent<Connected>().Publish(dev); }, DispatcherPriority.Normal);
                                    sucessful = true;
                                    break;
                                }
                                Common.FireActionOnUI(() => { eventAggregator.GetEvent<CantConnectDevice>().Publish(response.Item2); }, DispatcherPriority.Normal);
                            }
                            catch (Exception ex)
                            {
                                Common.FireActionOnUI(() => { eventAggregator.GetEvent<CantConnectDevice>().Publish(resrcName + ";DeviceCouldNotBeConnected"); }, DispatcherPriority.Normal);
                                logger.DisplayOnStatusBar("CantConnectDevcice", Category.Info, resrcName);
                                logger.SaveOnLogfile("Can't connect device: " + resrcName);
                                logger.SaveOnLogfile("Error:" + ex.Message);
                                return;
                            }
                        }
                    }
                }
                if (!sucessful)
                {
                    Common.FireActionOnUI(() => { eventAggregator.GetEvent<CantConnectDevice>().Publish(resrcName + ";DeviceCouldNotBeConnected"); }, DispatcherPriority.Normal);
                    logger.SaveOnLogfile("Can't connect device: " + resrcName);
                    logger.DisplayOnStatusBar("CantConnectDevcice", Category.Info, resrcName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates new device to connect
        /// </summary>
        /// <param name="typeOfDevice">type of device for finding the correct location in the device dictionary</param>
        /// <param name="resourceNameForInit">resource name for the init command</param>
        /// <param name="resrcName">resource name to select the device after connection</param>
        /// <param name="knownDev">flag indicating if the device was connected before</param>
        /// <param name="cantConnectString">translation key for the cant connect error</param>
        /// <param name="cantConnectStatusMessage">translation key for the cant connect error</param>
        /// <returns></returns>
        private bool CreateDeviceInstance(string typeOfDevice, string resourceNameForInit, string resrcName, bool knownDev, string cantConnectString, string cantConnectStatusMessage)
        {
            // Returns true only when a device was created, initialized and added. An empty type
            // publishes the cantConnectString suffix, updates the status bar, logs and returns
            // false. So does any exception. When no dictionary entry matches, false is returned
            // without any message from this method.
            try
            {
                if (!string.IsNullOrEmpty(typeOfDevice))
                {
                    // Waits a fixed 500 ms before matching, for every serial, network and
                    // bluetooth connection.
                    Thread.Sleep(500);
                    foreach (var item in devicesTypes)
                    {
                        // Rules are checked per entry in this order: PM6 prefix on both sides;
                        // PM100D2, PM100D3 or PM100Dx mapped to a type named PM100Dx*; then PM101,
                        // PM102, PM103 or PM5020 contained together with the type's short name, or
                        // the full type name containing the type string; then PM100USB against a
                        // full name with "PM100" and "USB"; then PM100A against "PM100" and "A";
                        // then a type string starting with the short name. Because && binds before
                        // ||, the full-name Contains test applies to any type string. The first
                        // matching entry wins.
                        Type useType = null;
                        if (typeOfDevice.StartsWith("PM6") && item.Value.Name.StartsWith("PM6"))
                        {
                            useType = item.Value;
                        }//PM5020 lies in this case
                        else if ((typeOfDevice.StartsWith("PM100D2") || typeOfDevice.StartsWith("PM100D3") || typeOfDevice.StartsWith("PM100Dx")) && item.Value.Name.StartsWith("PM100Dx"))
                        {
                            useType = item.Value;
                        }
                        else if ((typeOfDevice.Contains("PM101") || typeOfDevice.Contains("PM102") || typeOfDevice.Contains("PM103") || typeOfDevice.Contains("PM5020")) && typeOfDevice.Contains(item.Value.Name) || item.Value.ToString().Contains(typeOfDevice) || item.Value.ToString().Equals(typeOfDevice))//StartsWith only in PM100A, for the PM400 with the packaging only PM400 appears. so we search for contains or equals
                        {
                            useType = item.Value;
                        }
                        else if (typeOfDevice.StartsWith("PM100USB") && item.Value.ToString().Contains("PM100") && item.Value.ToString().Contains("USB"))
                        {
                            useType = item.Value;
                        }
                        else if (typeOfDevice.StartsWith("PM100A") && item.Value.ToString().Contains("PM100") && item.Value.ToString().Contains("A"))
                        {
                            useType = item.Value;
                        }
                        else if (typeOfDevice.StartsWith(item.Value.Name))
                        {
                            useType = item.Value;
                        }
                        if (useType != null)
                        {
                            Object dev = Activator.CreateInstance(useType, logger);
                            IBaseDevice baseInstance = dev as IBaseDevice;
                            // Waits 3000 ms for a PM400 or PMAnalog not known before and 2500 ms
                            // for a known one. There is no PM6x wait on this path.
                            if (knownDev == false && (baseInstance is PM400 || baseInstance is PMAnalog))
                            {
                                Thread.Sleep(3000);
                            }
                            else if (baseInstance is PM400 || baseInstance is PMAnalog)
                            {
                                Thread.Sleep(2500);
                            }

                            if (baseInstance is PM100Dx)
                            {
                                (baseInstance as PM100Dx).LogDebugEnabled = isLogDebugEnabled;
                            }
                            if (baseInstance is PMDevice)
                            {
                                PMDevice pmd = baseInstance as PMDevice;
                                if (pmd != null)
                                {
                                    pmd.PMSensorChanged += PMDevice_PMSensorChanged;
                                }
                            }
                            // Initialize receives the full resource name. On success
                            // UpdateSettingRequest and Connected are both published on the UI. On
                            // failure only the first matching type is tried, because of the break,
                            // and the shortened name with the suffix is reported.
                            if (baseInstance.Initialize(resourceNameForInit).Item1)
                            {
                                devices.Add(dev);
                                Common.FireActionOnUI(() => { eventAggregator.GetEvent<UpdateSettingRequest>().Publish(baseInstance.Settings); eventAggregator.GetEvent<Connected>().Publish(dev); }, DispatcherPriority.Normal);
                                return true;
                            }
                            Common.FireActionOnUI(() => { eventAggregator.GetEvent<CantConnectDevice>().Publish(resrcName + cantConnectString); }, DispatcherPriority.Normal);
                            break;
                        }
                    }
                }
                else
                {
                    Common.FireActionOnUI(() => { eventAggregator.GetEvent<CantConnectDevice>().Publish(resrcName + cantConnectString); }, DispatcherPriority.Normal);
                    logger.DisplayOnStatusBar("CantConnectDevcice", Category.Info, resrcName);
                    logger.SaveOnLogfile(cantConnectStatusMessage + resrcName);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.FireActionOnUI(() => { eventAggregator.GetEvent<CantConnectDevice>().Publish(resrcName + cantConnectString); }, DispatcherPriority.Normal);
                logger.DisplayOnStatusBar("CantConnectDevcice", Category.Info, resrcName);
                logger.SaveOnLogfile(cantConnectStatusMessage + resrcName);
                logger.SaveOnLogfile("Error:" + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Attached to each PMDevice on creation. It queues the reaction when an Application exists
        /// so that it runs in order with other device work.
        /// </summary>
        private void PMDevice_PMSensorChanged(object sender, Sensor newSensor)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { PMSensorChanged(sender, newSensor); });
            }
            else
            {
                PMSensorChanged(sender, newSensor);
            }
        }

        /// <summary>
        /// Runs everything on the UI thread. A null sensor publishes SensorChanged(null) and sleeps
        /// 1500 ms on the UI thread before RemoveSensor. In every case, DeviceChange(sender) and
        /// DeviceChangeEnd follow. A non-null sensor does not publish SensorChanged here.
        /// </summary>
        private void PMSensorChanged(object sender, Sensor newSensor)
        {
            Common.FireActionOnUI(() =>
            {
                if (newSensor == null)
                {
                    try
                    {
                        eventAggregator.GetEvent<SensorChanged>().Publish(newSensor);
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile("Unexpected error on device change event : " + ex.ToString());
                    }
                    Thread.Sleep(1500);
                    PMDevice pmd = sender as PMDevice;
                    pmd?.RemoveSensor();
                }
                try
                {
                    eventAggregator.GetEvent<DeviceChange>().Publish(sender);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Unexpected error on device change event : " + ex.ToString());
                }
                eventAggregator.GetEvent<DeviceChangeEnd>().Publish();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Tuple: Item1 is the resource name, and Item2 is forwarded unchanged as the second item
        /// of the Disconnected event.
        /// </summary>
        private void DisconnectedRequestMethod(Tuple<string, bool> resrcName)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                this.connectionQueue.Enqueue(() => { DisconnectedRequest(resrcName); });
            }
            else
            {
                DisconnectedRequest(resrcName);
            }
        }

        /// <summary>
        /// Handles only the first device whose ResourceName equals Item1. It unsubscribes the
        /// sensor handler, closes the device, saves non-null settings and removes the entry, in
        /// that order. Disconnected is published only when something was removed, so an unknown
        /// name produces no event. Errors are logged.
        /// </summary>
        private void DisconnectedRequest(Tuple<string, bool> resrcName)
        {
            bool isEncrypted;
            try
            {
                bool removed = false;
                isEncrypted = false;
                for (int index = 0; index < devices.Count; index++)
                {
                    if ((devices[index] as IBaseDevice).ResourceName.Equals(resrcName.Item1))
                    {
                        IBaseDevice dev = devices[index] as IBaseDevice;
                        isEncrypted = dev.IsCommunicationEncrypted;
                        if (dev is PMDevice)
                            (dev as PMDevice).PMSensorChanged -= PMDevice_PMSensorChanged;
                        dev?.Close();
                        if (dev.Settings != null)
                        {
                            eventAggregator.GetEvent<SaveSettings>().Publish(dev.Settings);
                        }
                        devices.RemoveAt(index);
                        removed = true;
                        break;
                    }
                }
                if (removed)
                {
                    Common.FireActionOnUI(() => { eventAggregator.GetEvent<Disconnected>().Publish(new Tuple<string, bool, bool>(resrcName.Item1, resrcName.Item2, isEncrypted)); }, DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on device manager disconnected request method : " + ex.ToString());
            }
        }

        #endregion


        #endregion
    }
}

/*
 * Keeps the device selection view's lists in step with the hardware: FoundDevices holds devices
 * that can be connected, ConnectedDevices holds open ones, and both are DeviceInfo objects. Scans
 * (ScanUSB, SearchCOMPorts) and Prism events from the device layer (Found, Lost, Connected,
 * Disconnected, CantConnectDevice) move entries between the two lists, while user actions leave as
 * published events such as ConnectRequest and DisconnectRequest. A background task started by
 * DevicesReconnectWatcherStart runs work queued in workQeueue, retries the devices in
 * devicesToReconnect and holds off Windows standby. The AutoConnectDevices record is the shared
 * settings object: ApplyNewSettings fills it from UpdateSettings, the handlers keep it current,
 * and CloseEvent and the firmware wizard publish it through SaveSettings. The instance also serves
 * IDriverSwitcher over a named pipe, so another process can ask it to disconnect a device.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Powermeter;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.EthFWUpdateLib;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Events = Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Devices.Views;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PriroRix.Interop;
using Thorlabs.WinPowerSaver.Interop;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.Devices.ViewModels
{
    /// <summary>
    /// WCF requires InstanceContextMode.Single when a ServiceHost is built around an existing
    /// object, as OpenServiceHost does with this. Every pipe call then runs against this one
    /// manager instance and its lists.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DevicesViewManager : BindableBase, IDriverSwitcher
    {
        #region Vars

        //these lists are used by the threads on a background thread,
        //use InvokeOnMainThread(Action action) to get safe access on these lists      
        private readonly List<string> lostdevices = [];
        /// <summary>
        /// Guards lostdevices, which LostMethod fills and DisconnectedMethod drains. The field is
        /// static, so every instance shares this one lock.
        /// </summary>
        private static object locklostdevices = 0;
        /// <summary>
        /// Resource names of devices connected in this session. ConnectedMethod adds to it,
        /// FireDisconnectRequest removes from it on a user disconnect, and
        /// SortAutoConnectedDevicesList rebuilds it. CloseEvent copies its non-COM, non-CRY names
        /// into the saved auto-connect list, so a device that drops out on its own is still saved,
        /// because DisconnectedMethod does not remove it here.
        /// </summary>
        private readonly List<string> idsOfConnectedDevices = [];
        private readonly DeviceManager deviceManager;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IMessenger logger;
        /// <summary>
        /// Key is a resource name and Value the number of attempts left. AddToReconnect starts an
        /// entry at maxTimesToReconnect, the watcher lowers it by one per attempt, and the entry is
        /// removed once Value has reached 0 or the device shows up in ConnectedDevices.
        /// </summary>
        private readonly List<KeyDouble> devicesToReconnect;
        /// <summary>
        /// With 5, an entry gets attempts at Value 5, 4, 3, 2 and 1 and is dropped on the first
        /// pass that finds it at 0.
        /// </summary>
        private const int maxTimesToReconnect = 5;
        /// <summary>
        /// Pause between watcher passes in milliseconds. With the scan time added, it sets the
        /// spacing of reconnect attempts, so five attempts span at least about 20 seconds from the
        /// first to the last.
        /// </summary>
        private const int msecondsToWaitForReconnect = 5000;
        /// <summary>
        /// Settings record exchanged with the settings layer through UpdateSettingRequest,
        /// UpdateSettings and SaveSettings. ApplyNewSettings clears and refills its lists in place
        /// rather than swapping the object, so this reference stays the one that is published.
        /// </summary>
        private AutoConnectDevices autoConnectDevices;
        /// <summary>
        /// Loop condition of the watcher task. CloseEvent clears it from another thread, hence
        /// volatile, and the task leaves only after finishing its current pass and sleep.
        /// </summary>
        private volatile bool deviceReconnectRunning;
        /// <summary>
        /// Actions handed to the watcher task, which runs them at the start of each pass.
        /// AddToReconnectMethod and RemoveToReconnect route their devicesToReconnect edits through
        /// it, so until DevicesReconnectWatcherStart has run, queued actions just wait.
        /// </summary>
        private volatile System.Collections.Concurrent.ConcurrentQueue<Action> workQeueue = [];
        private bool isAutoConnect = true;
        private string infoMessage = string.Empty;
        private string title = string.Empty;        
        /// <summary>
        /// Ten colours that ConnectedMethod hands out, in this order, to a newly connected device
        /// whose own colour is transparent. The first colour that no connected device already uses
        /// is the one taken.
        /// </summary>
        private readonly List<Color> colorPalette;
        /// <summary>
        /// The open firmware wizard. It is kept so that its Closing handler can be unhooked before
        /// a new wizard replaces it, and so that FirmWzdClosing can read back what was entered.
        /// </summary>
        private FirmwareWizard firmWzd;
        private bool connectNewDevices;
        public bool LoggingStarted { get; set; }
        private bool deviceChanged = true;
        /// <summary>
        /// Resource name of the connect this class is waiting on. ConnectedMethod and
        /// CantConnectDeviceEvent clear it together with ConnectingUSBDevices when the matching
        /// answer arrives. AutoConnectFirstFoundDevice clears it when nothing is left to connect.
        /// </summary>
        public string LastDeviceToConnect { get; set; } = "";
        /// <summary>
        /// UI-bound lists. ConnectedMethod moves an entry from FoundDevices to ConnectedDevices and
        /// DisconnectedMethod moves it back. Background code reaches them through
        /// Common.FireActionOnUI or the dispatcher.
        /// </summary>
        public ObservableCollection<DeviceInfo> ConnectedDevices { get; set; }
        public ObservableCollectionFast<DeviceInfo> FoundDevices { get; set; }
        /// <summary>
        /// Holds the result of the latest ScanUSB only. It is cleared at the start of each scan and
        /// then compared with FoundDevices to add new entries and drop vanished ones.
        /// </summary>
        public List<DeviceInfo> AvailableDevices { get; set; }
        /// <summary>
        /// Filled once by LoadVirtualTypes. The items are class name, localized class name, update
        /// support, virtual resource string and sensor names.
        /// </summary>
        public ObservableCollection<Tuple<string, string, bool, string, List<string>>> VirtualTypes { get; }
        public bool ConnectNewDevices
        {
            get { return connectNewDevices; }
            set
            {
                if (connectNewDevices == value) return;
                connectNewDevices = value;
                RaisePropertyChanged(nameof(ConnectNewDevices));
            }
        }
        public bool IsAutoConnect
        {
            get { return isAutoConnect; }
            set
            {
                if (isAutoConnect == value) return;
                isAutoConnect = value;
                // Mirrors the value into the settings record, so it is saved with the next
                // SaveSettings. AutoConnectFirstFoundDevice and AutoConnectFoundDevices return at
                // once while it is false.
                if (autoConnectDevices != null)
                    autoConnectDevices.EnableAutoConnect = value;
                RaisePropertyChanged(nameof(IsAutoConnect));
            }
        }
        public string InfoMessage
        {
            get { return infoMessage; }
            set
            {
                if (infoMessage.Equals(value)) return;
                infoMessage = value;
                RaisePropertyChanged(nameof(InfoMessage));
            }
        }
        public string Title
        {
            get { return title; }
            set
            {
                if (title == value) return;
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
        public Thickness Margin { get; set; }
        private bool rescanStarted = false;
        /// <summary>
        /// While true, the reconnect watcher skips its reconnect step and FirmWzdClosing does not
        /// start another rescan. It is set and cleared on the UI thread around the post-update
        /// rescan.
        /// </summary>
        public bool RescanStarted
        {
            get { return rescanStarted; }
            set
            {
                if (rescanStarted == value) return;
                rescanStarted = value;
                RaisePropertyChanged(nameof(RescanStarted));
            }
        }
        /// <summary>
        /// Set to true by DeviceChangeEndMethod. Because of the equality check, no PropertyChanged
        /// is raised when it is already true.
        /// </summary>
        public bool DeviceChanged
        {
            get { return deviceChanged; }
            set
            {
                if (deviceChanged == value) return;
                deviceChanged = value;
                RaisePropertyChanged(nameof(DeviceChanged));
            }
        }
        /// <summary>
        /// Choices offered for serial port settings, filled once in the constructor.
        /// </summary>
        public List<string> BaudRates { get; }
        public List<int> DataBits { get; }
        public List<Parity> ParityBits { get; }
        public List<StopBits> StopBitsSource { get; }
        /// <summary>
        /// Raised at the end of every DeviceChangeMethod call, after the IsSelected flags of the
        /// connected entries are updated.
        /// </summary>
        public event EventHandler DeviceChangeEvent;
        /// <summary>
        /// Raised by both DeviceChangeEndMethod and PulseModeChangeMethod.
        /// </summary>
        public event EventHandler DeviceChangeEndEvent;
        private bool connectingUSBDevices = false;
        /// <summary>
        /// True while an auto connect is in flight. The two auto-connect methods set it. It is
        /// cleared when the device in LastDeviceToConnect connects or fails, when a found device is
        /// lost, or when nothing is left to connect.
        /// </summary>
        public bool ConnectingUSBDevices
        {
            get { return connectingUSBDevices; }
            set
            {
                if (connectingUSBDevices == value) return;
                connectingUSBDevices = value;
                RaisePropertyChanged(nameof(ConnectingUSBDevices));
            }
        }
        private string ipAddress = "127.0.0.1";
        /// <summary>
        /// Host entry for network connects. FireConnectRequest copies it and Port into the settings
        /// record before a TCPIP0 connect, and ApplyNewSettings restores both when the saved values
        /// are not empty.
        /// </summary>
        public string IPAddress
        {
            get { return ipAddress; }
            set
        {
                if (ipAddress == value) return;
                ipAddress = value;
                RaisePropertyChanged(nameof(IPAddress));
            }
        }
        private string port = "2000";
        public string Port
        {
            get { return port; }
            set
            {
                if (port == value) return;
                port = value;
                RaisePropertyChanged(nameof(Port));
            }
        }

        private string firmwareIPAddress = "127.0.0.1";
        /// <summary>
        /// Firmware update target. It is passed to the wizard when a request carries no address of
        /// its own, and FirmWzdClosing writes it back.
        /// </summary>
        public string FirmwareIPAddress
        {
            get { return firmwareIPAddress; }
            set
            {
                if (firmwareIPAddress == value) return;
                firmwareIPAddress = value;
                RaisePropertyChanged(nameof(FirmwareIPAddress));
            }
        }
        private string firmwarePort = "27007";
        public string FirmwarePort
        {
            get { return firmwarePort; }
            set
            {
                if (firmwarePort == value) return;
                firmwarePort = value;
                RaisePropertyChanged(nameof(FirmwarePort));
            }
        }
        /// <summary>
        /// Cap on LastUsedNetworkDevices. ConnectedMethod inserts the newest device at index 0 and
        /// drops the last item once the count exceeds this.
        /// </summary>
        private int maxDisplayedLastUsedDevices = 5;
        /// <summary>
        /// Items are address, third resource part, type and sensor name. The settings record keeps
        /// each item as one ';'-joined string.
        /// </summary>
        public ObservableCollection<Tuple<string, string, string, string>> LastUsedNetworkDevices { get; }
        private bool networkDeviceConnecting = false;
        /// <summary>
        /// FireConnectRequest sets it for TCPIP0 resources. ConnectedMethod clears it once a
        /// four-part network resource is recorded, and CantConnectDeviceEvent clears it when the
        /// message names a TCPIP0 resource.
        /// </summary>
        public bool NetWorkDeviceConnecting
        {
            get { return networkDeviceConnecting; }
            set
            {
                if (networkDeviceConnecting == value) return;
                networkDeviceConnecting = value;
                RaisePropertyChanged(nameof(NetWorkDeviceConnecting));
            }
        }
        private bool enableEthSearch = true;
        public bool EnableEthSearch
        {
            get { return enableEthSearch; }
            set
            {
                if (enableEthSearch == value) return;
                enableEthSearch = value;

                // Turning on the network, Bluetooth or serial search turns USB-only off, and
                // turning USB-only on turns all three off. Turning USB-only off touches nothing
                // else, so the setters cannot keep calling each other.
                if (value)
                    USBOnlySearch = false;

                RaisePropertyChanged(nameof(EnableEthSearch));
            }
        }
        private bool enableBthSearch = false;
        public bool EnableBthSearch
        {
            get { return enableBthSearch; }
            set
            {
                if (enableBthSearch == value) return;
                enableBthSearch = value;

                if (autoConnectDevices != null)
                    autoConnectDevices.SearchBluetoothDevices = value;

                // Also switches the device layer's Bluetooth search, so later scans follow the
                // change before any settings are saved.
                PMDevice.EnableDisableSearchForBluetoothDevices(value, logger);

                if (value)
                    USBOnlySearch = false;

                RaisePropertyChanged(nameof(EnableBthSearch));
            }
        }
        private bool enableSerialSearch = false;
        public bool EnableSerialSearch
        {
            get { return enableSerialSearch; }
            set
            {
                if (enableSerialSearch == value) return;
                enableSerialSearch = value;

                if (autoConnectDevices != null)
                    autoConnectDevices.SearchSerialDevices = value;

                if (value)
                    USBOnlySearch = false;

                RaisePropertyChanged(nameof(EnableSerialSearch));
            }
        }
        private bool uSBOnlySearch = false;
        public bool USBOnlySearch
        {
            get { return uSBOnlySearch; }
            set
            {
                if (uSBOnlySearch == value) return;
                uSBOnlySearch = value;

                // Each of these setters sets USBOnlySearch only when its own value is true, so
                // these false assignments do not come back into this setter.
                if (value)
                {
                    EnableEthSearch = false;
                    EnableBthSearch = false;
                    EnableSerialSearch = false;
                }
                RaisePropertyChanged(nameof(USBOnlySearch));
            }
        }

        private Uri scpiDocument = new("about:blank");
        public Uri SCPIDocument
        {
            get { return scpiDocument; }
            set
            {
                if (scpiDocument == value) return;
                scpiDocument = value;
                RaisePropertyChanged(nameof(SCPIDocument));
            }
        }
        public bool BlockAutoDevSelection { get; set; }
        #endregion
        #region constructors
        /// <summary>
        /// Wires the manager into the event aggregator, prepares the lists and the settings record,
        /// asks the settings layer for stored values and then opens the pipe service.
        /// settingsBlocker must not be null, because it is dereferenced at once; deviceManager and
        /// regionManager are stored and used later.
        /// </summary>
        public DevicesViewManager(DeviceManager deviceManager,
                                    DeviceSettingsBlocker settingsBlocker,
                                  IRegionManager regionManager,
                                  IEventAggregator eventAggregator,
                                  IMessenger logger)
        {
            if (eventAggregator is null)
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");

            if (logger is null)
                throw new ArgumentNullException("Logger parameter has no valid object.");

            this.deviceManager = deviceManager;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            // Lets SettingsBlockerSettingsChanged lock or unlock custom-name editing on connected
            // devices.
            settingsBlocker.SettingsChanged += SettingsBlockerSettingsChanged;
            Title = LocalizationProvider.GetLocalizedValue("Measurement");
            Margin = new Thickness(60, 0, 0, 0);


            // The lists are created before the handlers below are subscribed, since every handler
            // reads them.
            ConnectedDevices = [];
            FoundDevices = [];
            AvailableDevices = [];
            VirtualTypes = [];
            LastUsedNetworkDevices = [];


            BaudRates = new List<string>() { "4800", "7200", "9600", "14400", "19200", "22800", "33600", "38400", "57600", "115200", "128000", "230400", "460800" };
            DataBits = new List<int>() { 5, 6, 7, 8 };
            ParityBits = new List<Parity>() { Parity.None, Parity.Odd, Parity.Even, Parity.Mark };
            StopBitsSource = new List<StopBits>() { StopBits.One, StopBits.OnePointFive, StopBits.Two, StopBits.None };
            devicesToReconnect = [];

            autoConnectDevices = new AutoConnectDevices();

            //this settings is used to inform all other settings that i am the manager
            autoConnectDevices.FullClassNameWithDll = typeof(AutoConnectDevices).ToString() + "," + typeof(AutoConnectDevices).Assembly.GetName().Name;
            autoConnectDevices.UniqueIdentifier = "None";

            colorPalette = [];
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#C50F1F"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#CA5010"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#EAA300"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#A4CF0C"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#13A10E"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#00B294"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#0099BC"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#0063B1"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#0037DA"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#735BC1"));

            #region Register Events
            // Each event is fetched and subscribed only if GetEvent returns an object. With
            // Prism's default options a handler runs on the publisher's thread, which is why
            // several handlers marshal to the UI themselves.
            var foundDevices = eventAggregator.GetEvent<Events.Found>();
            if (foundDevices != null)
                foundDevices.Subscribe(FoundMethod);

            var lostDevices = eventAggregator.GetEvent<Events.Lost>();
            if (lostDevices != null)
                lostDevices.Subscribe(LostMethod);

            var connectedDevices = eventAggregator.GetEvent<Events.Connected>();
            if (connectedDevices != null)
                connectedDevices.Subscribe(ConnectedMethod);

            var disconnectedDevices = eventAggregator.GetEvent<Events.Disconnected>();
            if (disconnectedDevices != null)
                disconnectedDevices.Subscribe(DisconnectedMethod);

            var deviceChange = eventAggregator.GetEvent<Events.DeviceChange>();
            if (deviceChange != null)
                deviceChange.Subscribe(DeviceChangeMethod);

            var deviceChangeEnd = eventAggregator.GetEvent<Events.DeviceChangeEnd>();
            if (deviceChangeEnd != null)
                deviceChangeEnd.Subscribe(DeviceChangeEndMethod);

            var pulseModeChangeDone = eventAggregator.GetEvent<Events.PulseModeChangeDone>();
            if (pulseModeChangeDone != null)
                pulseModeChangeDone.Subscribe(PulseModeChangeMethod);

            // UpdateManagerSettings is subscribed before UpdateSettingRequest is published below,
            // so the reply that request triggers is applied.
            var updateSettings = eventAggregator.GetEvent<Events.UpdateSettings>();
            if (updateSettings != null)
                updateSettings.Subscribe(UpdateManagerSettings);

            var closeApplication = eventAggregator.GetEvent<Events.CloseApplication>();
            if (closeApplication != null)
                closeApplication.Subscribe(CloseEvent);

            var cantConnectDevice = eventAggregator.GetEvent<Events.CantConnectDevice>();
            if (cantConnectDevice != null)
                cantConnectDevice.Subscribe(CantConnectDeviceEvent);

            var deviceCustomNameChanged = eventAggregator.GetEvent<Events.DeviceCustomNameColorChanged>();
            if (deviceCustomNameChanged != null)
                deviceCustomNameChanged.Subscribe(DeviceCustomNameColorChangedMethod);

            var sendBatteryCharge = eventAggregator.GetEvent<Events.SendBatteryCharge>();
            if (sendBatteryCharge != null)
                sendBatteryCharge.Subscribe(SendBatteryChargeMethod);

            var startDataLogging = eventAggregator.GetEvent<Events.StartDataLoggingEvent>();
            if (startDataLogging != null)
                startDataLogging.Subscribe(StartDataLogging);

            var stopDataLogging = eventAggregator.GetEvent<Events.StopDataLoggingEvent>();
            if (stopDataLogging != null)
                stopDataLogging.Subscribe(StopDataLogging);

            var startFWUpgrade = eventAggregator.GetEvent<Events.StartFirmwareUpgradeRequest>();
            if (startFWUpgrade != null)
                startFWUpgrade.Subscribe(StartFirmUpgreadeReqMethod);

            var changeEncryption = eventAggregator.GetEvent<Events.ConnectedDeviceChangeEncryption>();
            if (changeEncryption != null)
                changeEncryption.Subscribe(ConnectedDeviceChangeEncryptionMethod);

            var sendNIVisaSupport = eventAggregator.GetEvent<Events.SendNIVisaSupport>();
            if (sendNIVisaSupport != null)
                sendNIVisaSupport.Subscribe(SendNIVisaSupportMethod);
            #endregion

            // Starts in the same state DisconnectedMethod restores when the last device goes away.
            ConnectNewDevices = true;

            // Refreshes Title whenever the localization dictionary changes.
            LocalizeDictionary.Instance.PropertyChanged += LocalizeDictionaryChanged;

            //request settings from them, they should respond with an update message
            eventAggregator.GetEvent<Events.UpdateSettingRequest>().Publish(autoConnectDevices);


            // only one instance of this process should be running, happens when scpi control has to be opened twice (scpi + torque-control)
            // this stops the usage of the USB Key Installer MSI
            // so use the next service end point instead
            for (int i = 1; i <= 3; i++)
            {
                // Tries pipe endpoints OPMService1 to OPMService3 and stops at the first one that
                // opens. If all three fail, the manager runs without a pipe endpoint and each
                // failure is in the log.
                if (OpenServiceHost(i))
                {
                    break;
                }
            }
        }
        #endregion
        #region public member recources
        private bool OpenServiceHost(int i)
        {
            try
            {
                ServiceHost OPMSwitcherHost = new ServiceHost(this, new Uri("net.pipe://localhost/OPMService" + i + "/"));
                OPMSwitcherHost.AddServiceEndpoint(typeof(IDriverSwitcher), new NetNamedPipeBinding(), "PipeEndpoint");
                OPMSwitcherHost.Open();
                return true;
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Starts the long-running background loop. Each pass runs queued actions, retries the
        /// devices in devicesToReconnect unless a rescan is running, sleeps
        /// msecondsToWaitForReconnect and, when due, suppresses standby.
        /// </summary>
        public void DevicesReconnectWatcherStart()
        {
            Task.Run(() =>
            {
                // suppress standby every 10 seconds while devices are found
                Stopwatch stopwatch = new();
                // Standby is suppressed at most once per 10 seconds while FoundDevices is not
                // empty. With the 5-second sleep per pass, that is about every second pass.
                int seconds = 10;
                stopwatch.Start();
                try
                {
                    deviceReconnectRunning = true;
                    while (deviceReconnectRunning)
                    {
                        #region WorkQueue
                        //try to call a method that someone wants us to do, or add this method to the workQueue that we get the next try ...
                        while (workQeueue.Count > 0)
                        {
                            try
                            {
                                Action action;
                                // Drains until the queue is empty, including actions queued while
                                // it runs. An exception from one action is swallowed, so it cannot
                                // stop the loop.
                                if (workQeueue.TryDequeue(out action) && action != null)
                                {
                                    action();
                                }
                            }
                            catch
                            {
                            }
                        }
                        #endregion

                        // Reconnects pause while a rescan is running, so the watcher does not
                        // start its own ScanUSB alongside it.
                        if (!RescanStarted && devicesToReconnect.Count > 0)
                        {
                            List<string> devicesTooOldToReconnect = [];
                            // First, on the UI thread, pending entries that are already back in
                            // ConnectedDevices are dropped. After a removal the inner loop breaks,
                            // so each connected device removes at most one entry per pass.
                            Common.FireActionOnUI(() =>
                            {
                                for (int i = 0; i < ConnectedDevices.Count; i++)
                                {
                                    for (int j = 0; j < devicesToReconnect.Count; j++)
                                    {
                                        if (ConnectedDevices[i].ResourceName.Equals(devicesToReconnect[j].Key))
                                        {
                                            //already in the list of connected devices, do not reconnect
                                            devicesToReconnect.RemoveAt(j);
                                            break;
                                        }
                                        else if (ConnectedDevices[i].ResourceName.StartsWith("TCPIP"))
                                        {
                                            string[] parts = devicesToReconnect[j].Key.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                            if (parts != null && parts.Length >= 4)
                                            {
                                                int ipID = 3; // 4.part "TCPIP0::<IP or Name>::inst0::INSTR"
                                                string serialnumber = parts[ipID];
                                                if (ConnectedDevices[i].ResourceName.Contains(serialnumber))
                                                {
                                                    //already in the list of connected devices, do not reconnect
                                                    devicesToReconnect.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            });

                            #region ReconnecterWatcher
                            // Then each pending entry is handled in order. An entry whose count
                            // has reached 0 is only collected here and removed after the loop, so
                            // indexes stay valid while iterating.
                            for (int i = 0; i < devicesToReconnect.Count; i++)
                            {
                                KeyDouble value = devicesToReconnect[i];
                                #region ReadingValue
                                if (value.Value <= 0)
                                {
                                    devicesTooOldToReconnect.Add(value.Key);                                    
                                }
                                else
                                {
                                    #region ExecConnectRequest
                                    // The UI-thread lookups write their results into these locals,
                                    // which are read right after each call, so this code depends
                                    // on FireActionOnUI having run the action by then.
                                    bool tryReconnection = false;
                                    int foundID = -1;
                                    string foundDeviceClass = string.Empty;
                                    Common.FireActionOnUI(() =>
                                    {
                                        for (int j = 0; j < FoundDevices.Count; j++)
                                        {
                                            if (FoundDevices[j].ResourceName.Equals(devicesToReconnect[i].Key))
                                            {
                                                foundID = j;
                                                tryReconnection = true;
                                                foundDeviceClass = FoundDevices[j].DeviceClass;
                                                break;
                                            }
                                        }
                                    });
                                    // If the device is not in FoundDevices yet, a ScanUSB that
                                    // keeps existing entries, plus a COM search when enabled, may
                                    // bring it back, and the lookup is then repeated.
                                    if (!tryReconnection)
                                    {
                                        ScanUSB(false, false, false);

                                        if (EnableSerialSearch)
                                        {
                                            SearchCOMPorts();
                                        }

                                        bool found = false;
                                        Common.FireActionOnUI(() =>
                                        {
                                            #region ReconnectSearchFound
                                            for (int j = 0; j < FoundDevices.Count; j++)
                                            {
                                                string v = devicesToReconnect[i].Key;
                                                if (FoundDevices[j].ResourceName.Equals(v))
                                                {
                                                    foundID = j;
                                                    found = true;
                                                    foundDeviceClass = FoundDevices[j].DeviceClass;
                                                    break;
                                                }
                                            }
                                            #endregion
                                        });
                                        if (found)
                                        {
                                            #region foundRequest
                                            string v = devicesToReconnect[i].Key;
                                            // For resource names containing either of these keys,
                                            // a connect is requested only once PMDevice.HasSensor
                                            // reports a sensor. Otherwise continue skips the
                                            // decrement below, so this pass does not count as an
                                            // attempt.
                                            if (v.Contains("0x807") || v.Contains("0x80B"))
                                            {
                                                if (!PMDevice.HasSensor(v, logger))
                                                    continue;
                                            }

                                            #region  Change Found
                                            if (foundID != -1)
                                            {
                                                // Before publishing, the found entry is marked as
                                                // connecting, and its sensor names are cleared where
                                                // no sensor serial is known, so the view shows a
                                                // clean connecting state.
                                                Common.FireActionOnUI(() =>
                                                {                                                    
                                                    if (string.IsNullOrEmpty(FoundDevices[foundID].SensorSerialNumber))
                                                        FoundDevices[foundID].SensorName = string.Empty;
                                                    if (string.IsNullOrEmpty(FoundDevices[foundID].SensorSerialNumber2))
                                                        FoundDevices[foundID].SensorName2 = string.Empty;

                                                    FoundDevices[foundID].ConnectionMessage = string.Empty;
                                                    FoundDevices[foundID].ShouldConnect = true;
                                                    FoundDevices[foundID].IsConnecting = true;
                                                });
                                            }
                                            #endregion

                                            // The second tuple item is true when
                                            // AllDevicesConnected already lists the resource. The
                                            // third carries the device class found above, or an
                                            // empty string if the entry was not found.
                                            bool connectedDev_StartUpdateDefKey = autoConnectDevices.AllDevicesConnected.Contains(v);

                                            eventAggregator.GetEvent<Events.ConnectRequest>().Publish(new Tuple<string, bool, string>(v, connectedDev_StartUpdateDefKey, foundDeviceClass));

                                            #endregion
                                        }
                                    }
                                    else
                                    {
                                        #region reconnection by request
                                        // The device was already in FoundDevices, so the connect
                                        // is requested at once without a new scan. Sensor names
                                        // are left as they are on this path.
                                        string v = devicesToReconnect[i].Key;
                                        if (v.Contains("0x807") || v.Contains("0x80B"))
                                        {
                                            if (!PMDevice.HasSensor(v, logger))
                                                continue;
                                        }

                                        #region Change Found
                                        if (foundID != -1)
                                        {
                                            Common.FireActionOnUI(() =>
                                            {
                                                FoundDevices[foundID].ConnectionMessage = string.Empty;
                                                FoundDevices[foundID].ShouldConnect = true;
                                                FoundDevices[foundID].IsConnecting = true;
                                            });
                                        }
                                        #endregion

                                        bool connectedDev_StartUpdateDefKey = autoConnectDevices.AllDevicesConnected.Contains(v);

                                        eventAggregator.GetEvent<Events.ConnectRequest>().Publish(new Tuple<string, bool, string>(v, connectedDev_StartUpdateDefKey, foundDeviceClass));
                                        #endregion
                                    }
                                    #endregion

                                    // Counts one attempt. KeyDouble is a reference type (it is
                                    // compared with null in AddToReconnect), so this changes the
                                    // entry in the list itself.
                                    value.Value -= 1; //still not more then maxTimesToReconnect try to reconnect
                                }
                                #endregion
                            }

                            // Removes the entries collected as used up, each by its first matching
                            // key.
                            for (int i = 0; i < devicesTooOldToReconnect.Count; i++)
                            {
                                for (int j = 0; j < devicesToReconnect.Count; j++)
                                {
                                    string v = devicesToReconnect[j].Key;
                                    if (devicesTooOldToReconnect[i].Equals(v))
                                    {
                                        devicesToReconnect.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                            #endregion
                        }
                        // Fixed pause between passes. A stop request from CloseEvent therefore
                        // takes effect only after up to this long plus the rest of the pass.
                        Thread.Sleep(msecondsToWaitForReconnect);

                        // The stopwatch restarts only after a suppression attempt. While
                        // FoundDevices is empty the time keeps running, so the check passes as
                        // soon as a device appears.
                        if (stopwatch.Elapsed.TotalSeconds >= seconds && FoundDevices.Count > 0)
                        {
                            try
                            {
                                if (WindowsPowerSaver.PowerAvailabilityRequestsSupported())
                                {
                                    WindowsPowerSaver.SuppressStandby();
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.SaveOnLogfile(ex.ToString());
                            }

                            stopwatch.Restart();
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Error on reconnect timer: " + ex.Message);
                }

                // Once the loop ends, whether through CloseEvent or an exception, standby is
                // allowed again.
                try
                {
                    if (WindowsPowerSaver.PowerAvailabilityRequestsSupported())
                    {
                        WindowsPowerSaver.EnableStandby();
                    }
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(ex.ToString());
                }
            });
        }
        /// <summary>
        /// The SettingsInfo arrives as sender. Every connected entry whose DeviceUniqueIdentifier
        /// equals the source's UniqueIdentifier gets EnableCustomNameChange set to EnableSettings.
        /// Source must be an IBaseDevice for the cast to yield an identifier.
        /// </summary>
        public void SettingsBlockerSettingsChanged(object sender, EventArgs e)
        {
            var settingInfo = sender as SettingsInfo;
            if (settingInfo != null && settingInfo.Source != null)
            {
                foreach (var connectedDevice in ConnectedDevices)
                {
                    if (connectedDevice.DeviceUniqueIdentifier.Equals((settingInfo.Source as IBaseDevice).UniqueIdentifier))
                    {
                        connectedDevice.EnableCustomNameChange = settingInfo.EnableSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds idsOfConnectedDevices from ConnectedDevices in their current order, leaving out
        /// COM resources. Beyond that order, nothing is sorted.
        /// </summary>
        public void SortAutoConnectedDevicesList()
        {
            idsOfConnectedDevices.Clear();
            foreach (var info in ConnectedDevices)
            {
                if (!info.ResourceName.StartsWith("COM"))
                    idsOfConnectedDevices.Add(info.ResourceName);
            }
        }
        /// <summary>
        /// Reorders the given list in place: first the names found in the saved ResourceNames, in
        /// saved order, then the remaining names in their original order. For saved [B, A] and
        /// input [A, C, B] the result is [B, A, C]. Lists of 0 or 1 items are left alone.
        /// </summary>
        public void SortConnectedDevices(List<string> resourcenames)
        {
            if (resourcenames.Count > 1)
            {
                List<string> helper = [];
                helper.AddRange(resourcenames);
                resourcenames.Clear();

                // first add the devices in the order in which they were connected the last time                
                foreach (string lastConnectedDevKeyOrdered in autoConnectDevices.ResourceNames)
                {
                    foreach (string devKey in helper)
                    {
                        if (lastConnectedDevKeyOrdered.Equals(devKey))
                        {
                            resourcenames.Add(devKey);
                            break;
                        }
                    }
                }
                // are there devices that where not listed before? add them at the end of the list
                foreach (string devKey in helper)
                {
                    bool found = false;
                    foreach (string addedDevKey in resourcenames)
                    {
                        if (devKey.Equals(addedDevKey))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        resourcenames.Add(devKey);
                    }
                }
            }
        }
        /// <summary>
        /// Sets network defaults and parses the resource name. For
        /// TCPIP0::host::CRY_ABC_123::INSTR, the ':' split gives [TCPIP0, host, CRY_ABC_123,
        /// INSTR], and the '_' split of part 2 gives [CRY, ABC, 123]. So NeedsKey becomes true, "
        /// (ABC)" is appended to Type, SerialNumber becomes 123 and IPAddress becomes host. With
        /// fewer than four parts, the defaults stay and no IPAddress is set.
        /// </summary>
        private void FillEthernetDeviceInfo(ref ThorlabsDeviceInfo info)
        {
            info.DeviceTitle = "Network Device";
            info.UseBattery = false;
            info.SupportSCPI = true;
            info.SupportSetName = true;
            info.CanIdentify = info.ResourceName.Contains("PM103E");
            info.Type = info.DeviceClass.ToString();
            info.SerialNumber = LocalizationProvider.GetLocalizedValue("Unknown");
            info.IsEthernetDevice = true;

            #region ResouceParse
            string[] parts = info.ResourceName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length >= 4)
            {
                string ip = parts[1];
                string serialnumber = parts[2];
                if (!string.IsNullOrEmpty(serialnumber))
                {
                    string[] serialParts = serialnumber.Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (serialParts != null && serialParts.Length >= 1)
                    {
                        string deviceKey = serialParts[0];
                        // A first segment of exactly "CRY" marks a key-protected device, and the
                        // model is the next segment. A segment that only contains "CRY" has it
                        // stripped, so CRYABC_123 yields model ABC with NeedsKey left false.
                        if (deviceKey.Equals("CRY"))
                        {
                            info.NeedsKey = true;
                            deviceKey = serialParts[1];
                        }
                        else if (deviceKey.Contains("CRY"))
                        {
                            deviceKey = deviceKey.Replace("CRY", "");
                        }
                        info.Type += " (" + deviceKey + ")";
                        // The last '_' segment is the serial, so a part without '_' serves as both
                        // model and serial.
                        info.SerialNumber = serialParts[serialParts.Length - 1];
                    }
                }
                info.IPAddress = ip;
            }
            #endregion
        }

        /// <summary>
        /// Marks the entry as a Bluetooth power meter with a sensor and takes serial and type from
        /// the second and third ':' parts. For BTHLE::SN::TYPE that gives SN and TYPE; any missing
        /// part keeps "Unknown" or "Powermeter".
        /// </summary>
        private void FillBluetoothDeviceInfo(ref ThorlabsDeviceInfo info)
        {
            info.DeviceClass = "Powermeter";
            info.DeviceTitle = "Powermeter";
            info.ShouldHaveSensor = true;
            info.UseBattery = false;
            info.SupportSCPI = true;
            info.SupportSetName = true;
            info.SerialNumber = LocalizationProvider.GetLocalizedValue("Unknown");
            info.Type = "Powermeter";
            info.IsBluetoothDevice = true;

            string[] parts = info.ResourceName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (parts != null)
            {
                if(parts.Length > 1)
                    info.SerialNumber = parts[1];
                if (parts.Length > 2)
                    info.Type = parts[2];
            }
        }

        /// <summary>
        /// Only names of four or more parts, with the second part equal to vendorID and the third a
        /// key of VIDAndNames, get a type and a serial. For USB::0x1313::0x8078::P00X::INSTR the
        /// parts are [USB, 0x1313, 0x8078, P00X, INSTR], so Type becomes VIDAndNames["0x8078"] and
        /// SerialNumber becomes P00X.
        /// </summary>
        private void FillUSBDeviceInfo(ref ThorlabsDeviceInfo info)
        {
            #region ResouceParse
            string vendorID = "0x1313";
            string[] parts = info.ResourceName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length >= 4 && !string.IsNullOrEmpty(parts[1]) && parts[1].Equals(vendorID) && deviceManager.VIDAndNames.ContainsKey(parts[2]))
            {
                info.Type = deviceManager.VIDAndNames[parts[2]];
                info.SerialNumber = parts[3];
                info.CanIdentify = info.ResourceName.Contains("0x8099") && !info.IsNIVisa;
                // need additional serial number info
                if ((info.ResourceName.Contains("0x8099") || info.ResourceName.Contains("0x80B4")) && !info.IsNIVisa)
                {
                    TLVisa device = null;
                    try
                    {
                        device = new TLVisa(info.ResourceName, 0, 2500);
                        WriteRaw(device, "*IDN?");
                        string[] idn = ReadRaw(device).Split(',');
                        if (idn != null && idn.Length == 4)
                            info.Type = idn[1];
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile(ex.ToString());
                    }
                    finally
                    {
                        // The session is disposed even when the query throws.
                        if (device is not null)
                            device.Dispose();
                    }
                }
            }
            else if (parts.Length == 1)
            {
                if (deviceManager.VIDAndNames.ContainsKey(parts[0]))
                    info.Type = deviceManager.VIDAndNames[parts[0]];
                info.SerialNumber = LocalizationProvider.GetLocalizedValue("Unknown");
            }
            #endregion
        }
        /// <summary>
        /// Builds one ThorlabsDeviceInfo for a resource that a searcher reported. It starts with
        /// the raw name in every text field, then refines the entry by prefix: TCPIP0 as network,
        /// BTHLE as Bluetooth, any other name with "::" as USB, and names without "::" through a
        /// VIDAndNames lookup. The entry goes only into AvailableDevices; ScanUSB decides whether
        /// it reaches FoundDevices.
        /// </summary>
        private void AddResourceToAvailableDevices(IBaseDevice devInstance, string resrc)
        {
            bool shouldHaveSenor = false;
            string newResrcName = string.Empty;
            bool useBattery = false;
            // GetDeviceClass also yields the sensor and battery flags. The rewritten name it
            // returns is not used here, so ResourceName stays resrc.
            string deviceClass = GetDeviceClass(devInstance, resrc, ref shouldHaveSenor, out newResrcName, out useBattery);
            bool supportSCPi = !deviceClass.Equals("Temperature Sensor");
            // && binds tighter than ||. The first test needs both the key and a non-NI-VISA
            // searcher, while the second name match alone is enough.
            bool canIdentify = resrc.Contains("0x807A") && !devInstance.IsNIVisa ||
                               resrc.Contains("PM130E");
            ThorlabsDeviceInfo di = new()
            {
                DeviceUniqueIdentifier = resrc,
                DeviceCustomName = resrc,
                DeviceClass = deviceClass,
                DeviceTitle = deviceClass,
                ResourceName = resrc,
                SerialNumber = resrc,
                Type = resrc,
                IsSelected = false,
                ShouldHaveSensor = shouldHaveSenor,
                UseBattery = useBattery,
                SupportSCPI = supportSCPi,
                CanIdentify = canIdentify,
                IsUSBDevice = true,
                IsNIVisa = devInstance.IsNIVisa,
                IsEthernetDevice = false,
                IsBluetoothDevice = false,
                SensorName = string.Empty,
                SensorName2 = string.Empty,
                ConnectionMessage = string.Empty
            };
            #region ResouceParse
            if (resrc.StartsWith("TCPIP0") && resrc.Contains("::"))
            {
                FillEthernetDeviceInfo(ref di);
            }
            else if (resrc.StartsWith("BTHLE") && resrc.Contains("::"))
            {
                FillBluetoothDeviceInfo(ref di);
            }
            else if(resrc.Contains("::"))
            {
                FillUSBDeviceInfo(ref di);
            }
            // PM100 no Serial number,Type is 0x8072 or 0x8073, get type info form device manager
            else
            {
                if (deviceManager.VIDAndNames.ContainsKey(di.Type))
                    di.Type = deviceManager.VIDAndNames[di.Type];
                di.SerialNumber = LocalizationProvider.GetLocalizedValue("Unknown");

                // on linux PM101/P100 shows up as ASRL:: like the PM16
                if(resrc.Contains("807") && resrc.Contains("ASRL"))
                {
                    // This case applies only to names without "::" that contain both strings, and
                    // they are flagged as Bluetooth entries.
                    di.IsBluetoothDevice = true;
                }
            }
            #endregion
            AvailableDevices.Add(di);
            logger.SaveOnLogfile("Added        : " + di.ResourceName);
            logger.SaveOnLogfile("Serialnumber : " + di.SerialNumber);
            logger.SaveOnLogfile("Type         : " + di.Type);
        }
        // Scan for Thorlabs Powermeter- and Wavelength Meter Devices
        // onStart is true on start of the application, used to display correct search message
        public void ScanUSB(bool sort = false, bool onStart = false, bool deleteNotFoundDevices = true)
        {
            // Runs every registered searcher and collects their results in AvailableDevices. Then,
            // on the UI thread, it adds new ones to FoundDevices, sets InfoMessage and the status
            // bar, optionally drops entries no longer reported, and re-sorts. The searcher calls
            // block the caller, so the watcher and FirmWzdClosing call this from background tasks.
            try
            {
                // The Bluetooth registry setting is written before the searchers run, so it can
                // affect this scan.
                EnableWindowsSpecialBLESearch();
                AvailableDevices.Clear();
                foreach (var searcherType in deviceManager.SearcherTypes)
                {
                    logger.SaveOnLogfile("searcherType : " + searcherType.ToString());
                    // Each searcher type is created through its parameterless constructor and
                    // dropped after its FindResources call, with its logger detached first.
                    IBaseDevice devInstance = (IBaseDevice)Activator.CreateInstance(searcherType);
                    devInstance.SetLogger(logger);
                    List<string> resrcNames = devInstance.FindResources();
                    if (resrcNames is not null && resrcNames.Count > 0)
                    {
                        logger.SaveOnLogfile(searcherType.ToString() + " found: " + resrcNames.Count.ToString());
                        foreach (string resrc in resrcNames)
                            AddResourceToAvailableDevices(devInstance, resrc);
                    }
                    devInstance.SetLogger(null);
                    devInstance = null;
                }
                // The list merge runs on the UI thread because FoundDevices and ConnectedDevices
                // are bound to the view.
                Common.FireActionOnUI(() =>
                {
                    foreach (DeviceInfo fd in FoundDevices)
                    {
                        // Old failure messages are cleared on every found entry before the merge.
                        fd.ConnectionMessage = string.Empty;
                    }
                    // check for found devices and add them to foundDevices list
                    foreach (var ad in AvailableDevices)
                    {
                        bool found = false;
                        foreach (DeviceInfo fd in FoundDevices)
                        {
                            if (fd.ResourceName.Equals(ad.ResourceName))
                            {
                                found = true;
                                break;
                            }
                        }
                        foreach (DeviceInfo cd in ConnectedDevices)
                        {
                            if (cd.ResourceName.Equals(ad.ResourceName))
                            {
                                found = true;
                                break;
                            }
                            // A network name also counts as known when it contains the IPAddress
                            // of a connected device, so a second name for an address that is
                            // already connected is not added.
                            if (ad.ResourceName.StartsWith("TCPIP") && !String.IsNullOrEmpty(cd.IPAddress))
                            {
                                if (ad.ResourceName.Contains(cd.IPAddress))
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            FoundDevices.Add(ad);
                        }
                    }

                    // On a start scan that leaves FoundDevices empty, the message is
                    // NoDeviceFound. Otherwise it is NoAdditionalDevicesWereFound when the scan
                    // reported no more devices than FoundDevices now holds, for example 2 reported
                    // and 2 listed. In other cases InfoMessage keeps its previous text.
                    if (onStart && FoundDevices.Count == 0)
                        InfoMessage = LocalizationProvider.GetLocalizedValue("NoDeviceFound");
                    else if (AvailableDevices.Count <= FoundDevices.Count)
                        InfoMessage = LocalizationProvider.GetLocalizedValue("NoAdditionalDevicesWereFound");

                    // Deletion runs after the message is chosen, so the counts above still include
                    // entries about to be removed.
                    if (deleteNotFoundDevices)
                        DeleteNotFoundDevices(FoundDevices, AvailableDevices);

                    // Chooses the singular or plural status text by count; 0 uses the plural one.
                    if (FoundDevices.Count == 1)
                        logger.DisplayOnStatusBar("ScanningFoundDevice", Prism.Logging.Category.Info, new string[] { FoundDevices.Count.ToString() });
                    else
                        logger.DisplayOnStatusBar("ScanningFoundDevices", Prism.Logging.Category.Info, new string[] { FoundDevices.Count.ToString() });

                    SortFoundDevices(FoundDevices);
                });
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error getting resource keys for devices : " + ex.Message);
            }
        }

        /// <summary>
        /// Regroups the list in place as USB, Bluetooth, network, then all others, keeping the
        /// relative order inside each group. The substring tests run in that order, so a name
        /// containing both "USB" and "TCPIP" lands in the USB group.
        /// </summary>
        private void SortFoundDevices(ObservableCollectionFast<DeviceInfo> foundDevices)
        {
            List<DeviceInfo> usbDevices = [];
            List<DeviceInfo> comDevices = [];
            List<DeviceInfo> ethDevices = [];
            List<DeviceInfo> bleDevices = [];

            foreach(DeviceInfo devInfo in foundDevices)
            {
                if (devInfo.ResourceName.Contains("USB"))
                    usbDevices.Add(devInfo);
                else if (devInfo.ResourceName.Contains("TCPIP"))
                    ethDevices.Add(devInfo);
                else if (devInfo.ResourceName.Contains("BTHLE"))
                    bleDevices.Add(devInfo);
                else
                    comDevices.Add(devInfo);
            }

            foundDevices.Clear();

            if(usbDevices.Count > 0)
                foundDevices.AddRange(usbDevices);

            if (bleDevices.Count > 0)
                foundDevices.AddRange(bleDevices);

            if (ethDevices.Count > 0)
                foundDevices.AddRange(ethDevices);

            if (comDevices.Count > 0)
                foundDevices.AddRange(comDevices);

            usbDevices.Clear();
            bleDevices.Clear();
            ethDevices.Clear();
            comDevices.Clear();
        }

        /// <summary>
        /// Removes from foundDevices every entry whose name is missing from availableDevices,
        /// calling Disconnect on it first. Names are collected in a first pass because the
        /// collection must not change while foreach walks it. Duplicate names are each collected,
        /// and each key removes its first match, so all the duplicates go.
        /// </summary>
        public void DeleteNotFoundDevices(ObservableCollection<DeviceInfo> foundDevices, List<DeviceInfo> availableDevices)
        {
            // list devices that need to be deleted
            List<string> keyToDelete = [];
            foreach (DeviceInfo fd in foundDevices)
            {
                bool found = false;
                foreach (var ad in availableDevices)
                {
                    if (ad.ResourceName.Equals(fd.ResourceName))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    keyToDelete.Add(fd.ResourceName);
                }
            }
            // if any found, remove them from foundDevices list
            foreach (string key in keyToDelete)
            {
                for (int i = 0; i < foundDevices.Count; i++)
                {
                    if (foundDevices[i].ResourceName.Equals(key))
                    {
                        foundDevices[i].Disconnect();
                        foundDevices.RemoveAt(i);
                        break;
                    }
                }
            }

            keyToDelete.Clear();
        }
        
        /// <summary>
        /// Fills the range text for channel 1 or 2; other channel numbers query the device but
        /// store nothing. Subtype 1 queries the responsivity limits for the sensor type (1
        /// photodiode, 2 thermopile, 3 pyroelectric), and any other subtype queries the wavelength
        /// limits. Single-channel devices get the plain command and others the numbered form, e.g.
        /// SENS2:CORR:WAV? MIN for channel 2.
        /// </summary>
        private void updateSensorSettings(ref ThorlabsDeviceInfo info, TLVisa device, short sensorType, short sensorSubtype, ushort channelNumber)
        {
            if (sensorSubtype == 1)
            {
                info.SensorWavelengthRangeName = LocalizationProvider.GetLocalizedValue("ResponsivityRange") + ":";
                string minText = string.Empty;
                string maxText = string.Empty;
                if (sensorType == 1)
                {
                    //Photodiode
                    string cmd = "SENS:CORR:POW:PDI:RESP?";
                    if (info.ChannelCount > 1)
                        cmd = string.Format("SENS{0}:CORR:POW:PDI:RESP?", channelNumber);
                    WriteRaw(device, cmd + " MIN");
                    minText = ReadRaw(device);
                    // Replies are parsed with the invariant culture, so a '.' decimal reads the
                    // same under any UI language.
                    Double minReponsivity = System.Convert.ToDouble(minText, System.Globalization.CultureInfo.InvariantCulture);
                    WriteRaw(device, cmd + " MAX");
                    maxText = ReadRaw(device);
                    Double maxReponsivity = System.Convert.ToDouble(maxText, System.Globalization.CultureInfo.InvariantCulture);

                    //A/W
                    minReponsivity = minReponsivity < 0.001 ? 0.001 : minReponsivity;
                    // The lower limit is raised to at least 0.001, and both limits are shown in
                    // thousandths of the reply unit. Replies 0.0005 and 0.5 give "1.0 mA/W - 500.0
                    // mA/W".
                    minReponsivity = minReponsivity * 1000;
                    maxReponsivity = maxReponsivity * 1000;

                    minText = minReponsivity.ToString("0.0") + " mA/W";
                    maxText = maxReponsivity.ToString("0.0") + " mA/W";
                }
                else if (sensorType == 2)
                {
                    //Thermopile
                    string cmd = "SENS:CORR:POW:THER:RESP?";
                    if (info.ChannelCount > 1)
                        cmd = string.Format("SENS{0}:CORR:POW:THER:RESP?", channelNumber);
                    WriteRaw(device, cmd + " MIN");
                    minText = ReadRaw(device);
                    Double minReponsivity = System.Convert.ToDouble(minText, System.Globalization.CultureInfo.InvariantCulture);
                    WriteRaw(device, cmd + " MAX");
                    maxText = ReadRaw(device);
                    Double maxReponsivity = System.Convert.ToDouble(maxText, System.Globalization.CultureInfo.InvariantCulture);

                    //V/W
                    minReponsivity = minReponsivity < 0.001 ? 0.001 : minReponsivity;
                    minReponsivity = minReponsivity * 1000;
                    maxReponsivity = maxReponsivity * 1000;

                    minText = minReponsivity.ToString("0.0") + " mV/W";
                    maxText = maxReponsivity.ToString("0.0") + " mV/W";
                }
                else if (sensorType == 3)
                {
                    //Pyroelectric
                    string cmd = "SENS:CORR:ENER:PYRO:RESP?";
                    if (info.ChannelCount > 1)
                        cmd = string.Format("SENS{0}:CORR:ENER:PYRO:RESP?", channelNumber);
                    WriteRaw(device, cmd + " MIN");
                    minText = ReadRaw(device);
                    Double minReponsivity = System.Convert.ToDouble(minText, System.Globalization.CultureInfo.InvariantCulture);
                    WriteRaw(device, cmd + " MAX");
                    maxText = ReadRaw(device);
                    Double maxReponsivity = System.Convert.ToDouble(maxText, System.Globalization.CultureInfo.InvariantCulture);

                    //V/J
                    minReponsivity = minReponsivity < 0.001 ? 0.001 : minReponsivity;
                    minReponsivity = minReponsivity * 1000;
                    maxReponsivity = maxReponsivity * 1000;

                    minText = minReponsivity.ToString("0.0") + " mV/J";
                    maxText = maxReponsivity.ToString("0.0") + " mV/J";
                }

                // With subtype 1 and a type outside 1 to 3, both texts stay empty and the stored
                // range reads " - ".
                switch (channelNumber)
                {
                    case 1:
                        info.SensorWavelengthRange = minText + " - " + maxText;
                        break;
                    case 2:
                        info.SensorWavelengthRange2 = minText + " - " + maxText;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Wavelength replies are stored as text without parsing, so replies 400 and 1100
                // give "400 nm - 1100 nm". The label is set only for the matching channel.
                string cmd = "SENS:CORR:WAV?";
                if (info.ChannelCount > 1)
                    cmd = string.Format("SENS{0}:CORR:WAV?", channelNumber);
                WriteRaw(device, cmd + " MIN");
                string minWavelength = ReadRaw(device);
                WriteRaw(device, cmd + " MAX");
                string maxWavelength = ReadRaw(device);

                switch (channelNumber)
                {
                    case 1:
                        info.SensorWavelengthRangeName = LocalizationProvider.GetLocalizedValue("WavelengthRange") + ":";
                        info.SensorWavelengthRange = minWavelength + " nm - " + maxWavelength + " nm";
                        break;
                    case 2:
                        info.SensorWavelengthRangeName2 = LocalizationProvider.GetLocalizedValue("WavelengthRange") + ":";
                        info.SensorWavelengthRange2 = minWavelength + " nm - " + maxWavelength + " nm";
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Opens its own VISA session to the resource and fills info with channel count, sensor
        /// names, serials, types and range texts. The sensor fields are reset first, so any failure
        /// leaves "NoSensorConnected" and no serial. Entries being identified or reached through
        /// NI-VISA are left untouched.
        /// </summary>
        public void GetSensorInformation(ThorlabsDeviceInfo info, string resrceName)
        {
            if (info.IsBeingIdentified || info.IsNIVisa)
                return;

            #region Vars
            TLVisa device = null;
            #endregion
            try
            {
                // Only the part before the first ';' is opened. For network resources, a second
                // part is applied below as an attribute.
                string[] resrcParts = resrceName.Split(new char[] { ';' });
                resrceName = resrcParts[0];
                device = new(resrceName, 0, 2500);
                info.HasSensor = false;
                info.SensorName = LocalizationProvider.GetLocalizedValue("NoSensorConnected");
                info.SensorSerialNumber = string.Empty;
                info.SensorName2 = LocalizationProvider.GetLocalizedValue("NoSensorConnected");
                info.SensorSerialNumber2 = string.Empty;
                string deviceID;
                ushort deviceChannelCount;

                if (resrceName.Contains("TCPIP"))
                {
                    // need to set first then send the first command
                    device.SetAttribute(TLVisaConstants.VI_ATTR_TERMCHAR_EN, (uint)1);
                    string password = "";
                    // Network resources may carry a key after ';' as "<resource>;<key>". The part
                    // before ';' is what is opened; the key goes into the hostname
                    // attribute, or 0 when it is empty.
                    if (resrcParts.Length > 1)
                    {
                        password = resrcParts[1];
                        if (password == string.Empty)
                        {
                            device.SetAttribute(TLVisaConstants.VI_ATTR_TCPIP_HOSTNAME, (uint)0);
                        }
                        else
                        {
                            device.SetAttribute(TLVisaConstants.VI_ATTR_TCPIP_HOSTNAME, password);
                        }
                    }
                }

                WriteRaw(device, "*IDN?");
                deviceID = ReadRaw(device);
                // Defaults to one channel, so an empty *IDN? reply still leads to probing channel
                // 1.
                deviceChannelCount = 1;
                // The second *IDN? field sets the count to 2 when it contains the two-channel
                // model string; for names containing "x8099" that field also becomes Type.
                if (deviceID != string.Empty)
                {
                    string[] idn = deviceID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (idn.Length > 1 && idn[1].Contains("PM5020"))
                        deviceChannelCount = 2;
                    if (resrceName.Contains("x8099"))
                    {
                        info.Type = idn[1];
                    }
                }
                info.ChannelCount = deviceChannelCount;

                // Each channel is probed on its own, and errors are logged per channel, so a
                // failure on channel 2 keeps what channel 1 found.
                for (ushort i = 0; i < deviceChannelCount; i++)
                {
                    try
                    {
                        // Single-channel devices read the plain operation condition register,
                        // while two-channel devices read ISUM1 and ISUM2 for loop indexes 0 and 1.
                        string cmd = "STAT:OPER:COND?";
                        if (deviceChannelCount > 1)
                        {
                            switch (i)
                            {
                                case 0:
                                    cmd = "STAT:OPER:INST:ISUM1:COND?";
                                    break;
                                case 1:
                                    cmd = "STAT:OPER:INST:ISUM2:COND?";
                                    break;
                                default:
                                    break;
                            }

                        }
                        UInt16 conditionRegister, registerMask;
                        WriteRaw(device, cmd);
                        deviceID = ReadRaw(device);
                        conditionRegister = System.Convert.ToUInt16(deviceID);
                        // The reply is a decimal register value: 256 has the mask bit set and
                        // means a sensor is present, while 255 does not. A non-numeric reply makes
                        // Convert.ToUInt16 throw, and only this channel is skipped.
                        registerMask = 0x0100;//bit 8 (0=no sensor attached,1=sensor attached) //FW v2.6.0
                        if ((conditionRegister & registerMask) == registerMask)
                        {
                            cmd = "SYST:SENS:IDN?";
                            // For two channels, the loop index (0 or 1) goes into the command as
                            // it is.
                            if (deviceChannelCount > 1)
                                cmd = "SYST:SENS" + i + ":IDN?";
                            WriteRaw(device, cmd);
                            deviceID = ReadRaw(device);
                            // Uses field 0 as name and field 1 as serial (quotes trimmed), and
                            // fields 3 and 4 as sensor type and subtype. updateSensorSettings then
                            // gets channel i + 1 when the type is not 0.
                            string[] parts = deviceID.Split(',');
                            Int16 sensorType = System.Convert.ToInt16(parts[3]);
                            Int16 sensorSubType = System.Convert.ToInt16(parts[4]);
                            switch (i)
                            {
                                case 0:
                                    info.SensorName = parts[0].Trim(new char[] { '"' });
                                    info.SensorSerialNumber = parts[1].Trim(new char[] { '"' });
                                    info.SensorType = PMDevice.GetSensortype(sensorType, sensorSubType, true);
                                    info.Sensor1Available = true;
                                    info.HasSensor = true;
                                    break;
                                case 1:
                                    info.SensorName2 = parts[0].Trim(new char[] { '"' });
                                    info.SensorSerialNumber2 = parts[1].Trim(new char[] { '"' });
                                    info.SensorType2 = PMDevice.GetSensortype(sensorType, sensorSubType, true);
                                    info.Sensor2Available = true;
                                    info.HasSensor = true;
                                    break;
                                default:
                                    break;
                            }
                            if (sensorType != 0)
                            {
                                updateSensorSettings(ref info, device, sensorType, sensorSubType, (ushort)(i + 1));
                            }
                        }
                        else
                        {
                            //no sensor response 
                            switch (i)
                            {
                                case 0:
                                    info.Sensor1Available = false;
                                    break;
                                case 1:
                                    info.Sensor2Available = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile("Couldnt get sensor info for Sensor " + (i + 1) + ": " + ex.Message);
                    }
                }

                // Battery devices take sensor 1's serial as their own, which is empty when no
                // sensor was found.
                if (info.UseBattery)
                    info.SerialNumber = info.SensorSerialNumber.ToString(); //PM100USB ZBT uses the Serial Number of the Sensor !!!
            }
            catch (Exception ex)
            {
                // On failure, the status registers are reset and one error-queue entry is read
                // into the log, with 15 ms pauses between commands. Errors during this step are
                // ignored.
                if (device != null)
                {
                    try
                    {
                        // check for errors in the error queue, because of the error you created eralier
                        Thread.Sleep(15);
                        WriteRaw(device, "*CLS;*SRE 0;*ESE 0;:STAT:PRES");
                        Thread.Sleep(15);
                        WriteRaw(device, "SYST:ERR?");
                        string result1 = ReadRaw(device);
                        logger.SaveOnLogfile("Device close with error: " + result1.ToString());
                    }
                    catch { }
                }

                logger.SaveOnLogfile("Couldnt get sensor info for " + info.Type + ":" + info.SerialNumber + " : " + ex.Message);
            }
            finally
            {
                if (device is not null)
                    device.Dispose();
            }
        }
        /// <summary>
        /// Starts a background identify and returns at once. Network resources and one product key
        /// get a blink command. Other devices get an invalid command, a two-second wait and two
        /// error-queue reads. Failures are logged, and IsBeingIdentified is cleared at the end of
        /// the task either way.
        /// </summary>
        public void IdentifyDevice(ThorlabsDeviceInfo info, string resrceName)
        {
            if (info.IsBeingIdentified || info.IsNIVisa)
                return;

            Task.Run(() =>
            {
                try
                {
                    info.IsBeingIdentified = true;
                    int identifyTimeInSeconds = 2;
                    #region Vars
                    TLVisa device = null;
                    // Only the part before ';' is opened here.
                    if (resrceName.Contains(";"))
                    {
                        string[] parts = resrceName.Split(new char[] { ';' });
                        resrceName = parts[0];
                        string password = parts[1];
                    }
                    #endregion
                    try
                    {
                        device = new(resrceName, 0, 2500);

                        if (resrceName.Contains("TCPIP"))
                        {
                            // need to set first then send the first command
                            device.SetAttribute(TLVisaConstants.VI_ATTR_TERMCHAR_EN, (uint)1);
                            WriteRaw(device, "SYSTem:IDENtify:BLINk");
                        }
                        else if (resrceName.Contains("8099"))
                        {                            
                            // This path sends the blink command twice, once as raw bytes and once
                            // through WriteRaw. It then reads *IDN? and takes the second of
                            // exactly four fields as Type.
                            byte[] command = Encoding.ASCII.GetBytes("SYSTem:IDENtify:BLINk" + "\r\n");
                            uint retCount;
                            device.Write(command, (uint)command.Length, out retCount);

                            WriteRaw(device, "SYSTem:IDENtify:BLINk");
                            // get Type reported in front of sensor id for logging on events
                            WriteRaw(device, "*IDN?");
                            string retString = ReadRaw(device);
                            string[] idn = retString.Split(new char[] { ',' });
                            if (idn != null && idn.Length == 4)
                                info.Type = idn[1];
                        }
                        else
                        {
                            UInt32 retCount = 0, returnCount = 0;
                            byte[] command = Encoding.ASCII.GetBytes("asdf" + "\r\n");
                            device.Write(command, (UInt32)command.Length, out retCount);

                            // check for errors in the error queue, because of the illegal command before
                            Stopwatch stopwatch = new();
                            stopwatch.Start();
                            // Waits identifyTimeInSeconds (2 s) in 250 ms sleeps, about eight of
                            // them.
                            while (stopwatch.Elapsed.TotalSeconds < identifyTimeInSeconds)
                            {
                                Thread.Sleep(250);
                            }
                            stopwatch.Stop();

                            command = Encoding.ASCII.GetBytes("SYST:ERR?" + "\r\n");
                            device.Write(command, (UInt32)command.Length, out retCount);

                            // Replies go into a 256-byte buffer and are not inspected.
                            byte[] buffer = new byte[256];
                            device.Read(buffer, (UInt32)buffer.Length, out returnCount);

                            //and once more, the next one is needed for one PM400
                            command = Encoding.ASCII.GetBytes("SYST:ERR?" + "\r\n");
                            device.Write(command, (UInt32)command.Length, out retCount);
                            device.Read(buffer, (UInt32)buffer.Length, out returnCount);
                        }

                        device.Dispose();
                    }
                    catch (Exception ex)
                    {
                        if (device is not null)
                            device.Dispose();
                        logger.SaveOnLogfile("Couldnt indeitfy device " + info.Type + ":" + info.SerialNumber + " : " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Couldnt indeitfy device " + info.Type + ":" + info.SerialNumber + " : " + ex.Message);
                }
                info.IsBeingIdentified = false;
            });
        }
        /// <summary>
        /// Sends the command text as ASCII followed by CR LF; "*IDN?" becomes 7 bytes.
        /// </summary>
        private void WriteRaw(TLVisa device, string command)
        {
            byte[] cmd = Encoding.ASCII.GetBytes(command + "\r\n");
            UInt32 retCount;
            device.Write(cmd, (UInt32)cmd.Length, out retCount);
        }
        /// <summary>
        /// Reads one reply of up to 2048 bytes, decodes only the bytes returned as ASCII and trims
        /// line feeds from both ends; a carriage return stays.
        /// </summary>
        private string ReadRaw(TLVisa device)
        {
            byte[] buffer = new byte[2048];
            UInt32 retCount;
            device.Read(buffer, (UInt32)buffer.Length, out retCount);
#pragma warning disable CA1418 // Use a supported encoding
            return System.Text.ASCIIEncoding.ASCII.GetString(buffer, 0, (int)retCount).Trim(new char[] { '\n' });
#pragma warning restore CA1418 // Use a supported encoding
        }
        /// <summary>
        /// Published with an empty name by DisconnectedMethod when the selected device goes away.
        /// </summary>
        public void FireDeviceChangeRequest(string resrcName)
        {
            eventAggregator.GetEvent<Events.DeviceChangeRequest>().Publish(resrcName);
        }
        public void FireSensorChangeRequest(Tuple<string, string> sensorIdent)
        {
            eventAggregator.GetEvent<Events.SensorChangeRequest>().Publish(sensorIdent);
        }
        public void FireDualSensorRequest(string resourceName)
        {
            eventAggregator.GetEvent<Events.DualSensorRequest>().Publish(resourceName);
        }
        /// <summary>
        /// For TCPIP0 names, the current IPAddress and Port are first stored in the settings
        /// record, that record is saved, and a network connect is marked as pending. The tuple then
        /// carries the name, whether AllDevicesConnected lists it, and the class.
        /// </summary>
        public void FireConnectRequest(string resrcName, string deviceClass)
        {
            if (resrcName.Contains("TCPIP0"))
            {
                autoConnectDevices.LastConnectedIPorHostName = IPAddress;
                autoConnectDevices.LastConnectnetWorkPort = Port;
                NetWorkDeviceConnecting = true;
                eventAggregator?.GetEvent<Events.SaveSettings>()?.Publish(autoConnectDevices);
            }
            bool connectedDevice_StartUpdateDefaultKeys = autoConnectDevices.AllDevicesConnected.Contains(resrcName);
            eventAggregator.GetEvent<Events.ConnectRequest>().Publish(new Tuple<string, bool, string>(resrcName, connectedDevice_StartUpdateDefaultKeys, deviceClass));
        }
        /// <summary>
        /// Drops the name from idsOfConnectedDevices before asking for the disconnect, so
        /// CloseEvent does not save a device the user disconnected.
        /// </summary>
        public void FireDisconnectRequest(string resrcName)
        {            
            for(int i = 0; i < ConnectedDevices.Count; i++)
            {
                if (ConnectedDevices[i].ResourceName.Equals(resrcName))
                {
                    if (idsOfConnectedDevices.Contains(ConnectedDevices[i].ResourceName))
                        idsOfConnectedDevices.Remove(ConnectedDevices[i].ResourceName);
                    break;
                }
            }                
            eventAggregator.GetEvent<Events.DisconnectRequest>().Publish(new Tuple<string, bool>(resrcName, false));
        }
        /// <summary>
        /// Handles a Found event for one resource. A name not yet listed, matching vendorID and a
        /// known product key becomes a ThorlabsDeviceInfo that is added to FoundDevices, after
        /// which the list is re-sorted; anything else is only logged. Then, if nothing is
        /// connected, the first found USB entry is auto-connected.
        /// </summary>
        public void FoundMethod(string resrcName)
        {
            ThorlabsDeviceInfo di = null;
            #region CheckDeviceExists
            bool exists = false;
            foreach (DeviceInfo device in ConnectedDevices)
            {
                if (device.ResourceName.Equals(resrcName))
                {
                    exists = true;
                    break;
                }
            }

            foreach (DeviceInfo device in FoundDevices)
            {
                if (device.ResourceName.Equals(resrcName))
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                bool shouldHaveSenor = false;
                string newResrcName = resrcName;
                bool useBattery = false;
                // This overload has no searcher, so the class comes only from the product-key
                // table.
                string deviceClass = GetDeviceClass(resrcName, ref shouldHaveSenor, out newResrcName, out useBattery);
                bool supportSCPi = !deviceClass.Equals("Temperature Sensor");
                di = new()
                {
                    DeviceUniqueIdentifier = newResrcName,
                    DeviceCustomName = newResrcName,
                    DeviceClass = deviceClass,
                    DeviceTitle = deviceClass,
                    ResourceName = newResrcName,
                    SerialNumber = newResrcName,
                    UseBattery = useBattery,
                    Type = newResrcName,
                    IsSelected = false,
                    ShouldHaveSensor = shouldHaveSenor,
                    CanIdentify = newResrcName.Contains("0x807A"),
                    SupportSCPI = supportSCPi
                };
                #region ResouceParse
                string vendorID = "0x1313";
                if (resrcName.Contains("::"))
                {
                    string[] parts = resrcName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Length >= 4 && !string.IsNullOrEmpty(parts[1]) && parts[1].Equals(vendorID) && deviceManager.VIDAndNames.ContainsKey(parts[2]))
                    {
                        di.Type = deviceManager.VIDAndNames[parts[2]];
                        di.SerialNumber = parts[3];
                        if (di.Type.Equals("PM103E"))
                        {
                            di.SupportSetName = true;
                            di.CanIdentify = true;
                        }
                        // FillUSBDeviceInfo parses type and serial again and, for its two keys,
                        // asks the device itself for the model.
                        FillUSBDeviceInfo(ref di);
                        FoundDevices.Add(di);
                        SortFoundDevices(FoundDevices);
                        logger.SaveOnLogfile("Added        : " + di.ResourceName);
                        logger.SaveOnLogfile("Serialnumber : " + di.SerialNumber);
                        logger.SaveOnLogfile("Type         : " + di.Type);
                    }
                    else
                    {
                        logger.SaveOnLogfile("Device found " + resrcName + " is not supported.");
                    }
                }
                else
                {
                    logger.SaveOnLogfile("Device found " + resrcName + " is not supported.");
                }
                #endregion
            }
            #endregion
            try
            {
                // Auto connect is tried on every Found event while nothing is connected, not only
                // for the resource just found.
                if (ConnectedDevices.Count == 0 && FoundDevices.Count > 0)
                {
                    AutoConnectFirstFoundDevice();
                }
                // handle not enabled USB connected devices
                else if (!exists && di != null && resrcName.StartsWith("virtual"))
                {
                    // di is created for every name not already listed, including names just
                    // rejected as unsupported. So a new "virtual" name is still sent as a connect
                    // request when the branch above does not apply.
                    eventAggregator.GetEvent<Events.ConnectRequest>().Publish(new Tuple<string, bool, string>(resrcName, true, "Device")); //for display only
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on auto connect devices: " + ex.Message);
            }
        }
        // this methods sets from the device the deviceclass, newResourceName and useBattery
        private string GetDeviceClass(IBaseDevice devInstance, string resrcName, ref bool shouldHaveSenor, out string newResrcName, out bool useBattery)
        {
            // Starts from "Device" and derives a product key. For ASRL names the key is "0x" plus
            // the PID parsed from the name, which also becomes the new name, with battery on. For
            // TCPIP names, the searcher's DeviceInfoAttribute decides and the method returns
            // early. For any other name, the key is the third ':' part without its first two
            // characters, so "0x8078" becomes "8078".
            string deviceClass = "Device";
            string baseKey = "";
            newResrcName = resrcName;
            useBattery = false;
            if (resrcName.Contains("ASRL"))
            {
                newResrcName = "0x" + ComportInformationParserPM160.determinePID(resrcName);
                baseKey = newResrcName;
                useBattery = true;
            }
            else if (resrcName.StartsWith("TCPIP"))
            {
                foreach (var searcherType in deviceManager.SearcherTypes)
                {
                    // object.ToString gives the type's full name unless the device class overrides
                    // it. Only the first custom attribute is inspected.
                    if (searcherType.FullName == devInstance.ToString())
                    {
                        var attributes = searcherType.GetCustomAttributes(typeof(DeviceInfoAttribute), true);
                        if (attributes.Length > 0)
                        {
                            if (attributes[0] is DeviceInfoAttribute)
                            {
                                var attr = attributes[0] as DeviceInfoAttribute;
                                deviceClass = attr.DeviceClass;
                                shouldHaveSenor = attr.HasSensor;
                                // A match returns before the key table below. Without one, the
                                // method goes on with an empty key.
                                return deviceClass;
                            }
                        }
                    }
                }
            }
            else
            {//USB or TSP01               
                string[] parts = resrcName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts != null && parts.Length > 3)
                {
                    baseKey = parts[2].Substring(2);
                }
                newResrcName = resrcName;
                useBattery = false;
            }

            #region forUSBDevices
            // The first table entry with a key equal to, or contained in, the derived key wins;
            // Contains lets "8078" match "0x8078". With no match the class stays "Device" and
            // shouldHaveSenor keeps the caller's value.
            foreach (var info in deviceManager.DeviceInfoAttributes)
            {
                bool found = false;
                for (int i = 0; i < info.BaseKeys.Length; i++)
                {
                    if (baseKey.Equals(info.BaseKeys[i]) || baseKey.Contains(info.BaseKeys[i]))
                    {
                        deviceClass = info.DeviceClass;
                        shouldHaveSenor = info.HasSensor;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            #endregion

            return deviceClass;
        }
        // this methods sets from the device the deviceclass, newResourceName and useBattery
        private string GetDeviceClass(string resrcName, ref bool shouldHaveSenor, out string newResrcName, out bool useBattery)
        {
            // Follows the same rules as the overload above, without the network branch.
            string deviceClass = "Device";
            string baseKey = "";
            if (resrcName.Contains("ASRL"))
            {
                newResrcName = "0x" + ComportInformationParserPM160.determinePID(resrcName);
                baseKey = newResrcName;
                useBattery = true;
            }
            else
            {//USB or TSP01               
                string[] parts = resrcName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts != null && parts.Length > 3)
                {
                    baseKey = parts[2].Substring(2);
                }
                newResrcName = resrcName;
                useBattery = false;
            }

            #region forUSBDevices
            foreach (var info in deviceManager.DeviceInfoAttributes)
            {
                bool found = false;
                for (int i = 0; i < info.BaseKeys.Length; i++)
                {
                    if (baseKey.Equals(info.BaseKeys[i]) || baseKey.Contains(info.BaseKeys[i]))
                    {
                        deviceClass = info.DeviceClass;
                        shouldHaveSenor = info.HasSensor;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            #endregion

            return deviceClass;
        }

        /// <summary>
        /// Picks the first found entry that is a ThorlabsDeviceInfo with a USB name, marks it as
        /// connecting, records it in LastDeviceToConnect and publishes a ConnectRequest. With none,
        /// it clears the connecting state so the view does not stay stuck in it.
        /// </summary>
        private void AutoConnectFirstFoundDevice()
        {
            //auto connect
            if (!IsAutoConnect)
                return;

            int foundID = -1;
            string deviceClass = string.Empty;
            for (int i = 0; i < FoundDevices.Count; i++)
            {
                ThorlabsDeviceInfo info = FoundDevices[i] as ThorlabsDeviceInfo;
                // (no virtual devices are usb devices so they are handled here)
                if (info is not null && info.ResourceName.StartsWith("USB"))
                {
                    foundID = i;
                    deviceClass = info.DeviceClass;
                    break;
                }
            }
            // nothing to connect
            if (foundID == -1)
            {
                ConnectingUSBDevices = false; //needed for sure!
                LastDeviceToConnect = string.Empty;
                return;
            }

            FoundDevices[foundID].ConnectionMessage = string.Empty;
            FoundDevices[foundID].ShouldConnect = true;
            FoundDevices[foundID].IsConnecting = true;

            ConnectingUSBDevices = true;
            LastDeviceToConnect = FoundDevices[foundID].ResourceName;

            #region ConnectDevice
            bool connectedDevice_StartUpdateDefaultKeys = autoConnectDevices.AllDevicesConnected.Contains(FoundDevices[foundID].ResourceName);
            // For names containing any of these three keys, the caller's thread is held for one
            // second before publishing.
            if (FoundDevices[foundID].ResourceName.Contains("8076") ||
                FoundDevices[foundID].ResourceName.Contains("8077") ||
                 FoundDevices[foundID].ResourceName.Contains("807A"))
            {
                //needs more time for Update Key Request
                System.Threading.Thread.Sleep(1000);
            }

            eventAggregator.GetEvent<Events.ConnectRequest>().Publish(new Tuple<string, bool, string>(FoundDevices[foundID].ResourceName, connectedDevice_StartUpdateDefaultKeys, deviceClass));
            #endregion
        }
        /// <summary>
        /// called after each scan of the usb devices, its connects devices if in list and no other device is already connected
        /// </summary>
        public void AutoConnectFoundDevices()
        {
            //auto connect
            if (!IsAutoConnect)
                return;

            // Sends a ConnectRequest for every found entry listed in the saved ResourceNames. When
            // nothing is connected and no saved device is present, it falls back to
            // AutoConnectFirstFoundDevice. Of several saved matches, the last one met becomes
            // LastDeviceToConnect, since this loop does not stop at the first.
            if (FoundDevices.Count > 0)
            {
                bool priorIDFound = false;
                // check for ids of the last run
                foreach (var dev in FoundDevices)
                {
                    foreach (string s in autoConnectDevices.ResourceNames)
                    {
                        if (dev.ResourceName.Equals(s))
                        {
                            priorIDFound = true;
                            ConnectingUSBDevices = true;
                            LastDeviceToConnect = dev.ResourceName;
                        }
                    }
                }

                // check for successfullyConnected usb connection devices, if none of these is found, set the first found device to connect
                if (ConnectedDevices.Count == 0 && !priorIDFound)
                {
                    // With no saved device present, the first found entry is the one awaited.
                    ConnectingUSBDevices = true;
                    LastDeviceToConnect = FoundDevices[0].ResourceName;
                }

                foreach (DeviceInfo devInfo in FoundDevices)
                {
                    foreach (string id in autoConnectDevices.ResourceNames)
                    {
                        if (devInfo.ResourceName.Equals(id))
                        {
                            #region ConnectDevice
                            if(string.IsNullOrEmpty(devInfo.SensorSerialNumber))
                                devInfo.SensorName = string.Empty;

                            if (string.IsNullOrEmpty(devInfo.SensorSerialNumber2))
                                devInfo.SensorName2 = string.Empty;

                            devInfo.ConnectionMessage = "";
                            devInfo.ShouldConnect = true;
                            devInfo.IsConnecting = true;

                            bool connectedDevice_StartUpdateDefaultKeys = autoConnectDevices.AllDevicesConnected.Contains(devInfo.ResourceName);
                            eventAggregator.GetEvent<Events.ConnectRequest>().Publish(new Tuple<string, bool, string>(devInfo.ResourceName, connectedDevice_StartUpdateDefaultKeys, devInfo.DeviceClass));
                            #endregion
                        }
                    }
                }
                if (ConnectedDevices.Count == 0 && !priorIDFound)
                {
                    foreach (string id in autoConnectDevices.ResourceNames)
                    {
                        // the first found device (not in the list) is already in the list of devices to connect the last time
                        // to we will handle this device in the next round (not for autoconnect!)
                        if (id.Equals(FoundDevices[0].ResourceName))
                            return;
                    }
                    //handle devices, that are off, when program starts
                    try
                    {
                        // Errors from the fallback are logged and the connecting state is cleared.
                        if (FoundDevices.Count > 0)
                        {
                            #region AutoConnectNotFound
                            AutoConnectFirstFoundDevice();
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile("Error on auto connect devices: " + ex.Message);
                        ConnectingUSBDevices = false;
                    }
                }
            }
        }
        /// <summary>
        /// A lost device still in FoundDevices is disconnected and removed, which also ends a
        /// pending connect. Otherwise the name is kept in lostdevices under the lock;
        /// DisconnectedMethod finds it there after moving the device back to FoundDevices and then
        /// removes that entry again.
        /// </summary>
        public void LostMethod(string resrcName)
        {
            //variable neede for UI Invoke (on main thread)
            int indexInFound = -1;
            for (int i = 0; i < FoundDevices.Count; i++)
            {
                if (FoundDevices[i].ResourceName.Equals(resrcName))
                {
                    #region FoundDevicePresent, Disconnect and set not found to enable Scanning
                    FoundDevices[i].Disconnect();
                    indexInFound = i;
                    break;
                    #endregion
                }
            }
            if (indexInFound != -1)
            {
                FoundDevices.RemoveAt(indexInFound);
                ConnectingUSBDevices = false;
            }
            else
            {
                #region FoundDeviceNotPresent, add to lostdevices List (can be touched on backgroundthread and on mainthread)
                lock (locklostdevices)
                {
                    lostdevices.Add(resrcName);
                }
                #endregion
            }
        }
        /// <summary>
        /// Handles a device the device layer connected. The matching found entry, or a new one for
        /// an unlisted network device, is updated from the device object and moved to
        /// ConnectedDevices. It then gets a free colour if needed, the serial and network history
        /// in the settings record is updated, the name is recorded in idsOfConnectedDevices, and
        /// its custom name is made unique and announced. Objects that are not IBaseDevice are
        /// ignored.
        /// </summary>
        public void ConnectedMethod(object device)
        {
            //could be PMDevice for ID: USB::0x1313::0x8078::P00X::INSTR or Wavelengthmeter for ID: USB::0x1313::0x8085::P0003008::INSTR
            IBaseDevice vsDev = device as IBaseDevice;
            DeviceInfo dinfo = null;
            if (vsDev != null)
            {
                // Network names are not added to AllDevicesConnected here.
                if (!autoConnectDevices.AllDevicesConnected.Contains(vsDev.ResourceName) && !vsDev.ResourceName.StartsWith("TCPIP"))
                {
                    autoConnectDevices.AllDevicesConnected.Add(vsDev.ResourceName);
                }

                // The connecting state ends only when the awaited device arrives; other devices
                // leave it set.
                if (vsDev.ResourceName.Equals(LastDeviceToConnect))
                {
                    ConnectingUSBDevices = false;
                    LastDeviceToConnect = string.Empty;
                }

                #region finding ID in FoundDevicesList, save to dinfo
                foreach (DeviceInfo di in FoundDevices)
                {
                    if (di.ResourceName.Equals(vsDev.ResourceName))
                    {
                        di.DeviceUniqueIdentifier = vsDev.UniqueIdentifier;
                        if(vsDev is Powermeter.PMDevice)
                        {
                            // Power meters show the device name followed by the active sensor's
                            // name when one is set.
                            di.DeviceCustomName = vsDev.Name;
                            if((vsDev as PMDevice).Sensor is not null)
                                di.DeviceCustomName += " " + (vsDev as PMDevice).Sensor.Name;
                        }
                        else
                        {
                            di.DeviceCustomName = vsDev.Name;
                        }
                            
                        di.DeviceColor = new System.Windows.Media.SolidColorBrush(vsDev.DeviceColor);
                        di.IsNIVisa = vsDev.IsNIVisa;

                        if (!String.IsNullOrEmpty(vsDev.Name))
                            di.Type = vsDev.Name;

                        di.ShouldConnect = false;
                        // Custom names are settable only on one PMDevice subclass, and only when
                        // its firmware flag is true.
                        di.SupportSetName = vsDev is Powermeter.PM400 && (vsDev as PM400).SupportFirmwareNewerAs1_2_8;

                        if (di is ThorlabsDeviceInfo)
                        {
                            (di as ThorlabsDeviceInfo).UseBattery = vsDev.UseBattery;
                            (di as ThorlabsDeviceInfo).BatteryCharge = vsDev.BatteryCharge;
                        }

                        if (vsDev is Powermeter.PMDevice)
                        {
                            di.HasSensor2 = (vsDev as Powermeter.PMDevice).Channels > 1;
                            di.SensorName = "Not connected";
                            di.SensorName2 = "Not connected";
                            // First() fills channel 1 only if its ChannelIndex is 1, and Last()
                            // fills channel 2 only if its ChannelIndex is 2. With a single sensor
                            // on channel 2, both are that item, so channel 1 stays "Not connected"
                            // and channel 2 gets the sensor.
                            if ((vsDev as PMDevice).SensorList != null && (vsDev as PMDevice).SensorList.Count > 0)
                            {
                                if ((vsDev as PMDevice).SensorList.First().ChannelIndex == 1)
                                {
                                    di.SensorName = (vsDev as PMDevice).SensorList.First().Name;
                                    di.SensorSerialNumber = (vsDev as PMDevice).SensorList.First().SerialNumber;
                                    di.Sensor1Available = true;
                                }
                                if ((vsDev as PMDevice).SensorList.Last().ChannelIndex == 2)
                                {
                                    di.SensorName2 = (vsDev as PMDevice).SensorList.Last().Name;
                                    di.SensorSerialNumber2 = (vsDev as PMDevice).SensorList.Last().SerialNumber;
                                    di.Sensor2Available = true;
                                }
                            }
                            // The active sensor's channel decides which sensor entry shows as
                            // selected; any other channel number leaves both flags unchanged.
                            if ((vsDev as PMDevice).Sensor != null)
                            {
                                switch ((vsDev as PMDevice).Sensor.ChannelIndex)
                                {
                                    case 1:
                                        di.Sensor1IsSelected = true;
                                        di.Sensor2IsSelected = false;
                                        break;
                                    case 2:
                                        di.Sensor1IsSelected = false;
                                        di.Sensor2IsSelected = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        dinfo = di;
                        break;
                    }
                }
                #endregion
                #region finding ID not in FoundDevicesList, create new dinfo and fill, needed for virtual.
                // from virtual devices, we can number of channel later. the get sensor takes a wihle to finish from here.
                if (dinfo is null && vsDev.ResourceName.Contains("TCPIP0"))
                {
                    // A network device without a found entry of its exact name gets a new entry.
                    // parts[1] of the ':' split is the address, e.g. host from
                    // TCPIP0::host::SN::INSTR.
                    string[] parts = vsDev.ResourceName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    dinfo = new ThorlabsDeviceInfo();
                    dinfo.ResourceName = vsDev.ResourceName;
                    dinfo.DeviceUniqueIdentifier = vsDev.UniqueIdentifier;
                    dinfo.DeviceCustomName = vsDev.CustomName;
                    dinfo.DeviceColor = new System.Windows.Media.SolidColorBrush(vsDev.DeviceColor);
                    dinfo.IsNIVisa = vsDev.IsNIVisa;
                    dinfo.Type = vsDev.Name;
                    dinfo.IsSelected = false;
                    dinfo.DeviceClass = "Powermeter";
                    dinfo.DeviceTitle = "Network Device";
                    dinfo.IPAddress = parts[1];
                    dinfo.NeedsKey = vsDev.IsCommunicationEncrypted;
                    dinfo.SupportSetName = true;
                    dinfo.SupportSCPI = true;
                    dinfo.CanIdentify = vsDev.Name.Contains("103");
                    ((dinfo as ThorlabsDeviceInfo)).IsEthernetDevice = true;
                    ((dinfo as ThorlabsDeviceInfo)).UseBattery = false;
                    ((dinfo as ThorlabsDeviceInfo)).ShouldHaveSensor = true;
                    if (vsDev is Powermeter.PMDevice)
                    {
                        dinfo.DeviceClass = "Powermeter";
                        dinfo.HasSensor2 = (vsDev as Powermeter.PMDevice).Channels > 1;
                        dinfo.SensorName = "Not connected";
                        dinfo.SensorName2 = "Not connected";
                        (dinfo as ThorlabsDeviceInfo).SerialNumber = (vsDev as Powermeter.PMDevice).SerialNumber;
                        if ((vsDev as PMDevice).SensorList != null && (vsDev as PMDevice).SensorList.Count > 0)
                        {
                            if ((vsDev as PMDevice).SensorList.First().ChannelIndex == 1)
                            {
                                dinfo.SensorName = (vsDev as PMDevice).SensorList.First().Name;
                                dinfo.SensorSerialNumber = (vsDev as PMDevice).SensorList.First().SerialNumber;
                            }
                            if ((vsDev as PMDevice).SensorList.Last().ChannelIndex == 2)
                            {
                                dinfo.SensorName2 = (vsDev as PMDevice).SensorList.Last().Name;
                                dinfo.SensorSerialNumber2 = (vsDev as PMDevice).SensorList.Last().SerialNumber;
                            }
                        }
                        if ((vsDev as PMDevice).Sensor != null)
                        {
                            switch ((vsDev as PMDevice).Sensor.ChannelIndex)
                            {
                                case 1:
                                    dinfo.Sensor1IsSelected = true;
                                    dinfo.Sensor2IsSelected = false;
                                    break;
                                case 2:
                                    dinfo.Sensor1IsSelected = false;
                                    dinfo.Sensor2IsSelected = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if (vsDev is WavelengthMeter.WavelengthMeter)
                    {
                        dinfo.DeviceClass = "Wavelength Meter";
                        (dinfo as ThorlabsDeviceInfo).SerialNumber = (vsDev as WavelengthMeter.WavelengthMeter).SerialNumber;
                        (dinfo as ThorlabsDeviceInfo).ShouldHaveSensor = false;
                    }

                    if (!String.IsNullOrEmpty(vsDev.Name))
                        dinfo.Type = vsDev.Name;
                    Thread.Sleep(100);
                    dinfo.ShouldConnect = false;
                    DeviceInfo removeDevice = null;
                    // A found entry whose IPAddress occurs in the connected name is removed, so
                    // the device is not listed as both found and connected.
                    foreach (DeviceInfo device1 in FoundDevices)
                    {
                        if (!String.IsNullOrEmpty(device1.IPAddress) && vsDev.ResourceName.Contains(device1.IPAddress))
                        {
                            removeDevice = device1;
                            break;
                        }
                    }
                    if (removeDevice != null)
                    {
                        FoundDevices.Remove(removeDevice);
                    }
                }
                #endregion
                // Update UI
                if (dinfo is not null)
                {
                    dinfo.IsConnecting = false;
                    // For an entry taken from FoundDevices this removes it; for a newly built
                    // network entry it does nothing.
                    FoundDevices.Remove(dinfo); //dinfo removed in ui list
                                                // when color in device is transparent assign an unused color
                    if (dinfo.DeviceColor == null || dinfo.DeviceColor is not null && dinfo.DeviceColor.Color.Equals(Colors.Transparent))
                    {
                        // Takes the first of the ten palette colours that no connected entry has;
                        // with all ten in use the colour stays transparent. The result is written
                        // back to the device object so that the device keeps it.
                        foreach (Color c in colorPalette)
                        {
                            bool used = false;
                            foreach (DeviceInfo di in ConnectedDevices)
                            {
                                //not assigned device colors remain null till first connect
                                if (di.DeviceColor is not null)
                                {
                                    if (di.DeviceColor.Color.Equals(c))
                                    {
                                        used = true;
                                        break;
                                    }
                                }
                            }
                            if (!used)
                            {
                                dinfo.DeviceColor = new System.Windows.Media.SolidColorBrush(c);
                                break;
                            }
                        }
                        //store color properly to new assigned Monitoring color or color from last used in optical meter mode
                        vsDev.DeviceColor = dinfo.DeviceColor.Color;
                    }
                    //add to UI list
                    ConnectedDevices.Add(dinfo);

                    #region the PM16 com port setting needs to removed because of connect
                    // remove from .settings
                    if (autoConnectDevices != null)
                    {
                        // A serial device that connected is no longer an empty port, so its port
                        // leaves EmptySerialConnections.
                        if (dinfo.ResourceName.Contains("COM"))
                        {
                            SerialDevInfo sdi = dinfo as SerialDevInfo;
                            for (int i = 0; i < autoConnectDevices.EmptySerialConnections.Count; i++)
                            {
                                if (sdi is not null && sdi.Port.Equals(autoConnectDevices.EmptySerialConnections[i]))
                                {
                                    autoConnectDevices.EmptySerialConnections.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        else if (dinfo.ResourceName.Contains("TCPIP0"))
                        {
                            // Here the split is on the string "::" and keeps empty parts, so only
                            // names of exactly four parts, such as TCPIP0::host::SN::INSTR, are
                            // recorded.
                            string[] ipInfos = dinfo.ResourceName.Split(new string[] { "::" }, StringSplitOptions.None);
                            if (ipInfos.Length == 4)
                            {
                                // The sensor text prefers the device's SensorName, then the active
                                // sensor's name, else "None".
                                string sensorType = "None";
                                if (vsDev is Powermeter.PMDevice)
                                {
                                    if (!String.IsNullOrEmpty((vsDev as Powermeter.PMDevice).SensorName))
                                        sensorType = (vsDev as Powermeter.PMDevice).SensorName;
                                    else if ((vsDev as Powermeter.PMDevice).Sensor is not null)
                                        sensorType = (vsDev as Powermeter.PMDevice).Sensor.Name;
                                }

                                Tuple<string, string, string, string> info = new(ipInfos[1], ipInfos[2], dinfo.Type, sensorType);
                                // The history is most recent first, with one item per address.
                                // With [A, B, C, D, E] and a new connect to C it becomes [C, A, B,
                                // D, E], and a sixth distinct address pushes the oldest item off
                                // the end.
                                for (int i = 0; i < LastUsedNetworkDevices.Count; i++)
                                {
                                    if (LastUsedNetworkDevices[i].Item1.Equals(ipInfos[1]))
                                    {
                                        LastUsedNetworkDevices.RemoveAt(i);
                                        break;
                                    }
                                }
                                LastUsedNetworkDevices.Insert(0, info);

                                if (LastUsedNetworkDevices.Count > maxDisplayedLastUsedDevices)
                                {
                                    LastUsedNetworkDevices.RemoveAt(LastUsedNetworkDevices.Count - 1);
                                }
                                // store it into the file, use delimiter ";", setting can also be a list...
                                autoConnectDevices.LastUsedNetworkDevices.Clear();
                                // Each item is saved as "address;part;type;sensor", the format
                                // that ApplyNewSettings splits again.
                                foreach (var info2 in LastUsedNetworkDevices)
                                {
                                    autoConnectDevices.LastUsedNetworkDevices.Add(info2.Item1 + ";" + info2.Item2 + ";" + info2.Item3 + ";" + info2.Item4);
                                }
                                NetWorkDeviceConnecting = false;
                            }
                        }
                    }
                    #endregion

                    // Listed once, so CloseEvent puts it into the saved ResourceNames that
                    // AutoConnectFoundDevices uses at the next start.
                    if (!idsOfConnectedDevices.Contains(dinfo.ResourceName))
                    {
                        idsOfConnectedDevices.Add(dinfo.ResourceName);
                    }

                    // SetCustomName runs after the entry is in ConnectedDevices and skips its own
                    // entry by resource name. The rename is announced only for a non-empty old
                    // name, and the event also reaches DeviceCustomNameColorChangedMethod in this
                    // class.
                    string oldName = dinfo.DeviceCustomName;
                    SetCustomName(dinfo);
                    string newName = dinfo.DeviceCustomName;
                    if (!string.IsNullOrEmpty(oldName))
                        eventAggregator.GetEvent<Events.DeviceCustomNameColorChanged>().Publish(new Tuple<string, string, Color, bool>(oldName, newName, dinfo.DeviceColor.Color, false));
                    if (ConnectedDevices.Count > 0)
                        eventAggregator.GetEvent<Events.EnableMonitoringTab>().Publish(true);
                }
            }
        }
        /// <summary>
        /// Item1 is the resource name, Item2 says whether to retry connecting, and Item3 whether a
        /// network device needs a key. The entry leaves ConnectedDevices. Non-serial entries return
        /// to FoundDevices, while serial ones are dropped and their port is found again by
        /// SearchCOMPorts. Finally the reconnect list gains or loses the name according to Item2.
        /// </summary>
        public void DisconnectedMethod(Tuple<string, bool, bool> connectionInfo)
        {
            DeviceInfo dinfo = null;
            foreach (DeviceInfo di in ConnectedDevices)
            {
                if (di.ResourceName.Equals(connectionInfo.Item1))
                {
                    // Disconnecting the selected device deselects it through an empty device
                    // change request and allows new devices to be connected.
                    if (di.IsSelected)
                    {
                        FireDeviceChangeRequest("");
                        ConnectNewDevices = true;
                    }

                    di.ShouldConnect = false;
                    di.IsSelected = false;
                    dinfo = di;
                    break;
                }
            }
            if (dinfo is not null && !dinfo.ResourceName.Contains("COM"))
            {
                ConnectedDevices.Remove(dinfo);
                if (dinfo.ResourceName.StartsWith("TCPIP"))
                {
                    dinfo.NeedsKey = connectionInfo.Item3;
                    //Update id
                    if (!dinfo.NeedsKey && dinfo.ResourceName.Contains("CRY_") && !dinfo.ResourceName.Contains("SOCKET"))
                    {
                        // The name is adjusted to the current key state, except for SOCKET names;
                        // without a key, "CRY_" is removed.
                        dinfo.ResourceName = dinfo.ResourceName.Replace("CRY_", "");
                    }
                    else if (dinfo.NeedsKey && !dinfo.ResourceName.Contains("CRY_") && !dinfo.ResourceName.Contains("SOCKET"))
                    {
                        // With a key, "CRY_" goes at the start of the third part. For
                        // TCPIP0::host::SN::INSTR, IndexOf("::", 8) finds the "::" after host, + 2
                        // points at SN, and the name becomes TCPIP0::host::CRY_SN::INSTR.
                        int index = dinfo.ResourceName.IndexOf("::", "TCPIP0::".Length) + 2;
                        dinfo.ResourceName = dinfo.ResourceName.Insert(index, "CRY_");
                    }
                }
                FoundDevices.Add(dinfo);
                SortFoundDevices(FoundDevices);
                // Sensor names without a known serial are cleared so the found entry shows no
                // stale text.
                if (string.IsNullOrEmpty(dinfo.SensorSerialNumber))
                    dinfo.SensorName = string.Empty;
                if (string.IsNullOrEmpty(dinfo.SensorSerialNumber2))
                    dinfo.SensorName2 = string.Empty;
                dinfo.ConnectionMessage = string.Empty;

                #region CheckIfDeviceWasLost
                /* This is our proof that a device got lost during our search. */
                int lostIndex = -1;
                // If LostMethod recorded this name while the device was connected, it is taken out
                // of lostdevices here, and the entry just re-added to FoundDevices is removed
                // again below.
                lock (locklostdevices)
                {
                    if (lostdevices.Count > 0)
                    {
                        for (int i = 0; i < lostdevices.Count; i++)
                        {
                            if (lostdevices[i].Equals(dinfo.ResourceName))
                            {
                                lostIndex = i;
                                break;
                            }
                        }
                        if (lostIndex != -1)
                            lostdevices.RemoveAt(lostIndex);
                    }
                }
                #endregion
                //remove from found list too
                if (lostIndex != -1)
                {
                    lostIndex = -1;
                    //check if disconnecting has stopped copmpletly to close device in the ui thread too, else we get an intentional ex at "this.IsSelected = false",
                    //because this wont exist in the UI Thread!
                    for (int i = 0; i < FoundDevices.Count; i++)
                    {
                        if (FoundDevices[i].ResourceName.Equals(dinfo.ResourceName))
                        {
                            FoundDevices[i].Disconnect();
                            lostIndex = i;
                            break;
                        }
                    }
                    FoundDevices.RemoveAt(lostIndex);
                    ConnectingUSBDevices = false;
                }
            }
            else if (dinfo is not null && dinfo.ResourceName.Contains("COM"))
            {
                ConnectedDevices.Remove(dinfo);
                dinfo.ConnectionMessage = string.Empty;
                // Searching again adds a fresh SerialDevInfo for the port, since the old entry is
                // not in FoundDevices.
                SearchCOMPorts();
            }

            if (connectionInfo != null && dinfo is not null)
            {
                // Item2 true queues a reconnect, which AddToReconnectMethod ignores for network
                // names; false cancels a pending one through the work queue.
                if (connectionInfo.Item2)
                {
                    AddToReconnectMethod(dinfo.ResourceName);
                }
                else
                {
                    RemoveToReconnect(dinfo.ResourceName);
                }
            }

            // With no device left, connecting new devices is allowed again.
            if (ConnectedDevices.Count == 0)
            {
                ConnectNewDevices = true;
            }

        }
        /// <summary>
        /// Mirrors the selected source into IsSelected. The matching connected entry is selected
        /// and takes the device's CustomName, and every other entry is deselected. If none matches,
        /// the first connected entry is selected instead, and a null source deselects everything.
        /// DeviceChangeEvent is raised in every case.
        /// </summary>
        public void DeviceChangeMethod(object newSource)
        {
            if (newSource != null)
            {
                DeviceInfo dinfo = null;
                IBaseDevice d = newSource as IBaseDevice;
                if(d is not null)
                {
                    foreach (DeviceInfo di in ConnectedDevices)
                    {
                        if (di.ResourceName.Equals(d.ResourceName))
                        {
                            dinfo = di;
                            dinfo.DeviceCustomName = d.CustomName;
                        }
                        else
                        {
                            di.IsSelected = false;
                        }
                    }
                    if (!(dinfo is null) && !dinfo.IsSelected)
                        dinfo.IsSelected = true; //change will first raise a device change request with ""
                    else if (dinfo is null)
                    {
                        foreach (DeviceInfo di in ConnectedDevices)
                        {
                            if (!di.ResourceName.Equals(d.ResourceName))
                            {
                                di.IsSelected = true;
                                break;
                            }
                        }
                    }
                }
                else
                    logger.SaveOnLogfile("New Source doesnt implement IBaseDevice interface.");
            }
            else
            {
                foreach (DeviceInfo di in ConnectedDevices)
                {
                    di.IsSelected = false;
                }
            }
            DeviceChangeEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Flags the change as finished for bindings and notifies DeviceChangeEndEvent subscribers.
        /// </summary>
        public void DeviceChangeEndMethod()
        {
            DeviceChanged = true;
            DeviceChangeEndEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Reports the end of a pulse mode change through the same DeviceChangeEndEvent.
        /// </summary>
        public void PulseModeChangeMethod(bool done)
        {
            DeviceChangeEndEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Returns false when another connected device already uses newName. Other devices are told
        /// apart by a custom name that differs from device's. With names [PM1, PM2], renaming PM1
        /// to PM2 fails, while renaming PM1 to PM1 succeeds.
        /// </summary>
        public bool ProofNewNameOfDevice(DeviceInfo device, string newName)
        {
            //we dont allow same names of course!
            foreach (DeviceInfo di in ConnectedDevices)
            {
                if (!di.DeviceCustomName.Equals(device.DeviceCustomName))
                {
                    if (di.DeviceCustomName.Equals(newName))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Renames the first connected entry called oldName and publishes the change, which
        /// DeviceCustomNameColorChangedMethod also receives.
        /// </summary>
        public void FireDeviceCustomNameChanged(string oldName, string newName, Color colorToChange, bool setNameOnDevice)
        {
            foreach (DeviceInfo di in ConnectedDevices)
            {
                if (oldName.Equals(di.DeviceCustomName))
                {
                    di.DeviceCustomName = newName;
                    break;
                }
            }
            eventAggregator.GetEvent<Events.DeviceCustomNameColorChanged>().Publish(new Tuple<string, string, Color, bool>(oldName, newName, colorToChange, setNameOnDevice));
        }
        /// <summary>
        /// Accepts an AutoConnectDevices object or a List&lt;object&gt;; from a list, the first
        /// item whose type is exactly AutoConnectDevices is applied. Derived types do not match.
        /// </summary>
        public void UpdateManagerSettings(object settings)
        {
            if (settings.GetType() == typeof(AutoConnectDevices))
            {
                AutoConnectDevices aCD = settings as AutoConnectDevices;
                ApplyNewSettings(aCD);
            }
            else
            {
                if (settings is List<object> newSettingsList)
                {
                    foreach (var setting in newSettingsList)
                    {
                        if (setting.GetType() == typeof(AutoConnectDevices))
                        {
                            AutoConnectDevices dev = setting as AutoConnectDevices;
                            ApplyNewSettings(dev);
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies a settings record into the owned one in place. The lists are cleared and
        /// refilled, saved resource names lose COM and CRY entries, and non-empty network and
        /// firmware addresses replace the view values. The search and auto-connect setters then
        /// run, and the network history is rebuilt from its ';' strings, skipping strings of fewer
        /// than four parts.
        /// </summary>
        public void ApplyNewSettings(AutoConnectDevices devicesIDs)
        {
            autoConnectDevices.ResourceNames.Clear();
            autoConnectDevices.EmptySerialConnections.Clear();
            autoConnectDevices.AllDevicesConnected.Clear();
            autoConnectDevices.LastUsedNetworkDevices.Clear();

            // An exception while copying these single values leaves the rest of this block unset,
            // but the list copies below still run.
            try
            {
                autoConnectDevices.DFUSelectedOnline = devicesIDs.DFUSelectedOnline;
                autoConnectDevices.DFUFileSelected = devicesIDs.DFUFileSelected;

                autoConnectDevices.LastConnectedIPorHostName = devicesIDs.LastConnectedIPorHostName;
                autoConnectDevices.LastConnectnetWorkPort = devicesIDs.LastConnectnetWorkPort;
                autoConnectDevices.LastConnectedDFUIPorHostName = devicesIDs.LastConnectedDFUIPorHostName;
                autoConnectDevices.LastConnectnetDFUWorkPort= devicesIDs.LastConnectnetDFUWorkPort;

                autoConnectDevices.SearchNetDevices = devicesIDs.SearchNetDevices;
                autoConnectDevices.SearchBluetoothDevices = devicesIDs.SearchBluetoothDevices;
                autoConnectDevices.SearchSerialDevices = devicesIDs.SearchSerialDevices;
                autoConnectDevices.EnableAutoConnect = devicesIDs.EnableAutoConnect;
            }
            catch
            { }
            
            for (int i = 0; i < devicesIDs.ResourceNames.Count; i++)
            {
                //filter networked & com devices
                if (!devicesIDs.ResourceNames[i].StartsWith("COM") && !devicesIDs.ResourceNames[i].Contains("CRY"))
                    autoConnectDevices.ResourceNames.Add(devicesIDs.ResourceNames[i]);
            }
            for (int i = 0; i < devicesIDs.EmptySerialConnections.Count; i++)
            {
                autoConnectDevices.EmptySerialConnections.Add(devicesIDs.EmptySerialConnections[i]);
            }
            for (int i = 0; i < devicesIDs.AllDevicesConnected.Count; i++)
            {
                autoConnectDevices.AllDevicesConnected.Add(devicesIDs.AllDevicesConnected[i]);
            }
            for (int i = 0; i < devicesIDs.LastUsedNetworkDevices.Count; i++)
            {
                autoConnectDevices.LastUsedNetworkDevices.Add(devicesIDs.LastUsedNetworkDevices[i]);
            }
            if (!string.IsNullOrEmpty(autoConnectDevices.LastConnectedIPorHostName))
                IPAddress = autoConnectDevices.LastConnectedIPorHostName;
            if (!string.IsNullOrEmpty(autoConnectDevices.LastConnectnetWorkPort))
                Port = autoConnectDevices.LastConnectnetWorkPort;
            if (!string.IsNullOrEmpty(autoConnectDevices.LastConnectedDFUIPorHostName))
                FirmwareIPAddress = autoConnectDevices.LastConnectedDFUIPorHostName;
            if (!string.IsNullOrEmpty(autoConnectDevices.LastConnectnetDFUWorkPort))
                FirmwarePort = autoConnectDevices.LastConnectnetDFUWorkPort;

            // Order matters: each setter may turn USBOnlySearch off, and the check below turns it
            // on when all three end up false.
            EnableEthSearch = autoConnectDevices.SearchNetDevices;
            EnableBthSearch = autoConnectDevices.SearchBluetoothDevices;
            EnableSerialSearch = autoConnectDevices.SearchSerialDevices;
            IsAutoConnect = autoConnectDevices.EnableAutoConnect;

            // force autoscan if all devices are disabled
            if (!EnableEthSearch && !EnableBthSearch && !EnableSerialSearch)
                USBOnlySearch = true;


            //store Networkdevices
            string[] delimeter = new string[] { ";" };
            LastUsedNetworkDevices.Clear();
            foreach (string dev in autoConnectDevices.LastUsedNetworkDevices)
            {
                string[] parts = dev.Split(delimeter, StringSplitOptions.None);
                if (parts.Length >= 4)
                {
                    LastUsedNetworkDevices.Add(new Tuple<string, string, string, string>(parts[0], parts[1], parts[2], parts[3]));
                }
            }
        }
        /// <summary>
        /// message is either "resource;error" or just a resource. The first found entry whose name
        /// contains the resource stops connecting and gets a localized failure text, chosen by
        /// resource keys or, for three error keys, by the error itself. The awaited connect ends
        /// when LastDeviceToConnect contains the resource.
        /// </summary>
        public void CantConnectDeviceEvent(string message)
        {
            string devID = string.Empty;
            string[] parts = message.Split(new char[] { ';' });
            if (parts.Length == 2) //id, error
            {
                foreach (DeviceInfo di in FoundDevices)
                {
                    if (di.ResourceName.Contains(parts[0]) || di.ResourceName.Equals(parts[0]))
                    {
                        devID = di.ResourceName;

                        di.ShouldConnect = false;
                        di.IsConnecting = false;                       

                        if (di.ResourceName.Contains("ASRL"))
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("BluetoothCantConnect");
                        }
                        else if (di.ResourceName.Contains("3001"))
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("Wavelength MeterCantConnect");
                        }
                        else if (di.ResourceName.Contains("80F8"))
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("TSP01CantConnect");
                        }
                        else if (di.ResourceName.Contains("8091"))
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("DeviceWrongDriverOrAlreadyOpen");
                        }
                        else
                        {
                            // Only the three listed keys are shown as their own texts; any other
                            // error falls back to DeviceCouldNotBeConnected.
                            if (parts[1] != null)
                            {
                                if (parts[1].Equals("NoSensorConnected") || parts[1].Equals("NoCOMConnected") || parts[1].Equals("NoIPDevice"))
                                    di.ConnectionMessage = LocalizationProvider.GetLocalizedValue(parts[1]);
                                else
                                    di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("DeviceCouldNotBeConnected");
                            }
                            else
                                di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("DeviceCouldNotBeConnected");
                        }


                        if (LastDeviceToConnect.Contains(parts[0]) || LastDeviceToConnect.Equals(parts[0]))
                        {
                            ConnectingUSBDevices = false; //needed!
                            LastDeviceToConnect = string.Empty;
                        }
                        break;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(message))
            {
                foreach (DeviceInfo di in FoundDevices)
                {
                    if (di.ResourceName.Contains(message) || di.ResourceName.Equals(message))
                    {
                        devID = di.ResourceName;

                        if (LastDeviceToConnect.Contains(message) || LastDeviceToConnect.Equals(message))
                        {
                            ConnectingUSBDevices = false;  //needed!
                            LastDeviceToConnect = string.Empty;
                        }
                        di.ShouldConnect = false;
                        di.IsConnecting = false;

                        if (di.ResourceName.Contains("ASRL"))
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("BluetoothCantConnect");
                        }
                        else if (di.ResourceName.Contains("80F8"))
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("TSP01CantConnect");
                        }
                        else
                        {
                            di.ConnectionMessage = LocalizationProvider.GetLocalizedValue("DeviceCouldNotBeConnected");
                        }
                        break;
                    }
                }
            }

            if (!String.IsNullOrEmpty(devID))
            {
                if (autoConnectDevices != null)
                {
                    //the autoconnect list need updating, when a connection search with an assigned port, returns a not connectable device! (PM16)
                    if (devID.Contains("COM"))
                    {
                        // For a serial name such as COM3::115200, port COM3 is added to
                        // EmptySerialConnections unless it is already there. In that case the
                        // method returns early, which also skips the TCPIP0 check at the end.
                        string[] idDevs = devID.Split(new string[] { "::" }, StringSplitOptions.None);
                        if (idDevs != null && idDevs.Length == 2)
                        {
                            string port = idDevs[0];
                            //but only the ports that are not yet in the list
                            foreach (var disabledDevice in autoConnectDevices.EmptySerialConnections)
                            {
                                if (port.Equals(disabledDevice))
                                    return;
                            }
                            autoConnectDevices.EmptySerialConnections.Add(port);
                        }
                    }
                }
            }
            // A failed network connect ends the pending network state.
            if (message.Contains("TCPIP0"))
                NetWorkDeviceConnecting = false;
        }
        /// <summary>
        /// Stops the watcher loop and replaces the saved ResourceNames with the non-COM, non-CRY
        /// names from idsOfConnectedDevices. It then publishes the whole settings record for
        /// saving.
        /// </summary>
        public void CloseEvent()
        {
            deviceReconnectRunning = false;

            autoConnectDevices.ResourceNames.Clear();
            for (int i = 0; i < idsOfConnectedDevices.Count; i++)
            {
                //filter networked and com devices
                if (!idsOfConnectedDevices[i].StartsWith("COM") && !idsOfConnectedDevices[i].Contains("CRY"))
                    autoConnectDevices.ResourceNames.Add(idsOfConnectedDevices[i]);
            }
            eventAggregator.GetEvent<Events.SaveSettings>().Publish(autoConnectDevices);
        }
        /// <summary>
        /// Hides the monitoring tab only when no device is connected.
        /// </summary>
        public void DisableMonitoring()
        {
            if (ConnectedDevices.Count == 0)
            {
                eventAggregator.GetEvent<Events.EnableMonitoringTab>().Publish(false);
            }
        }
        /// <summary>
        /// Renames the first connected entry with the old name. A transparent colour keeps the
        /// entry's current colour, and any other colour replaces it.
        /// </summary>
        public void DeviceCustomNameColorChangedMethod(Tuple<string, string, Color, bool> oldAndNewID)
        {
            foreach (DeviceInfo di in ConnectedDevices)
            {
                if (di.DeviceCustomName.Equals(oldAndNewID.Item1))
                {
                    di.DeviceCustomName = oldAndNewID.Item2;
                    if (oldAndNewID.Item3.Equals(Colors.Transparent))
                        break;
                    di.DeviceColor = new System.Windows.Media.SolidColorBrush(oldAndNewID.Item3);
                    break;
                }
            }
        }
        /// <summary>
        /// Each (custom name, charge) pair updates the first connected ThorlabsDeviceInfo with that
        /// custom name; pairs without a match are ignored.
        /// </summary>
        public void SendBatteryChargeMethod(List<Tuple<string, double>> devs)
        {
            //comes from a pollingthread, because of battery requests
            Common.FireActionOnUI(() =>
            {
                foreach (Tuple<string, double> t in devs)
                {
                    foreach (DeviceInfo d in ConnectedDevices)
                    {
                        if (d.DeviceCustomName.Equals(t.Item1) && d is ThorlabsDeviceInfo tInfo)
                        {
                            tInfo.BatteryCharge = t.Item2;
                            break;
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Adds a SerialDevInfo to FoundDevices for each serial port that has none yet. The display
        /// name is a WMI Win32_PnPEntity caption whose last "COM" is followed by the port's number,
        /// or else the bare port name. The list work runs synchronously on the dispatcher; with no
        /// current Application, nothing is added.
        /// </summary>
        public void SearchCOMPorts()
        {
            List<string> portsWithNames = [];
            try
            {
                // Collects the captions of every Plug and Play entity, not only ports; the number
                // match below picks the right one.
                ManagementObjectSearcher searcher = new("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");

                ManagementObjectCollection ports = searcher.Get();

                foreach (ManagementObject port in ports)
                {
                    if (port != null)
                    {
                        try
                        {
                            object caption = port["Caption"];
                            if (caption is null)
                                continue;

                            string cap = caption.ToString();
                            if (!string.IsNullOrEmpty(cap))
                            {
                                portsWithNames.Add(cap);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.SaveOnLogfile(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Exception : " + ex.ToString());
            }

            string[]? ports_avail = null;
            try
            {
                ports_avail = SerialPort.GetPortNames();
            }
            catch(Exception ex)
            {
                logger.SaveOnLogfile("Error on get Portnames: " + ex.ToString());
            }

            //to allow communication with main thread owned list FoundDevices, we need to dispatch to the main thread!
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if(ports_avail is not null)
                    {
                        for (int i = 0; i < ports_avail.Length; i++)
                        {
                            bool found = false;

                            //it is only ok to use the foudn devices list, because com devices are only found here
                            for (int j = 0; j < FoundDevices.Count; j++)
                            {
                                SerialDevInfo sdi = FoundDevices[j] as SerialDevInfo;
                                if(sdi != null && !string.IsNullOrEmpty(sdi.Port) && !string.IsNullOrEmpty(ports_avail[i]) && sdi.Port.Equals(ports_avail[i]))
                                {                                    
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                string portName = string.Empty;
                                try
                                {
                                    foreach (string caption in portsWithNames)
                                    {                                        
                                        string ser = ports_avail[i];
                                        // e.g. "USB Serial Port (COM3)"
                                        int idx = ser.LastIndexOf("COM");
                                        // Numbers are compared as integers, so port COM1 does not
                                        // match a caption ending in (COM10). A port name without
                                        // "COM" makes LastIndexOf return -1 and Substring throw;
                                        // the catch below then leaves portName empty, and the bare
                                        // port name is used.
                                        Match m = Regex.Match(ser.Substring(idx), @"\d+"); // for 10+ ports
                                        // Regex.Match returns a Match even without a hit, and its
                                        // empty Value then fails TryParse.
                                        if (m is not null)
                                        {
                                            string val = m.Value;
                                            int serPort = 0;
                                            // if we have a com port in the ser string we can compare
                                            if (Int32.TryParse(val, out serPort))
                                            {                                                
                                                string portStringFromUsb = caption;
                                                idx = portStringFromUsb.LastIndexOf("COM");
                                                if(idx >= 0)
                                                {
                                                    Match mUsb = Regex.Match(portStringFromUsb.Substring(idx), @"\d+"); // for 10+ ports
                                                    if (mUsb is not null)
                                                    {
                                                        string valUsb = mUsb.Value;
                                                        int usbPort = 0;
                                                        if (Int32.TryParse(valUsb, out usbPort))
                                                        {
                                                            if (serPort == usbPort)
                                                            {
                                                                portName = caption;
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            logger.SaveOnLogfile("Could not find number of COM port with name " + portStringFromUsb);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        logger.SaveOnLogfile("Could not find number with regex of COM port with name " + portStringFromUsb);
                                                    }
                                                }                                                
                                            }
                                            else
                                            {
                                                logger.SaveOnLogfile("Could not find number of COM port " + ser);
                                            }
                                            
                                        }
                                        else
                                        {
                                            logger.SaveOnLogfile("Could not find number with regex of COM port " + ser);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.SaveOnLogfile(ex.ToString());
                                    portName = string.Empty;
                                }

                                //if portName not found, use com port instead also needed for linux systems
                                if (string.IsNullOrEmpty(portName))
                                {
                                    portName = ports_avail[i];
                                }

                                // Serial entries are named "<port>::115200".
                                // CantConnectDeviceEvent relies on this two-part form, and
                                // ConnectedMethod relies on the "COM" text.
                                FoundDevices.Add(new SerialDevInfo()
                                {
                                    Port = ports_avail[i],
                                    ResourceName = ports_avail[i] + "::115200",
                                    DeviceCustomName = portName,
                                    DeviceUniqueIdentifier = ports_avail[i] + "::115200",
                                    Name = portName,
                                    DeviceClass = "Powermeter",
                                    DeviceTitle = "Serial Device",
                                    IsSelected = false,
                                    SupportSCPI = true
                                });
                            }
                        }
                    }
                    else
                    {
                        logger.SaveOnLogfile("Can't find portnames");
                    }
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Error on found devices : " + ex.ToString());
                }

            });
        }
        /// <summary>
        ///Shows all bluetooth devices in the windows bluetooth list, because windows decides if a device is connected or not.
        ///This feature is activated/deactivated via Auto Scan vs Com Scan.
        /// </summary>
        public void EnableWindowsSpecialBLESearch()
        {
            // Acts only while Bluetooth search is on, writing the DWORD AdvancedDiscoveryMode = 1
            // under the current user's Bluetooth key. OpenSubKey returns null for a missing key,
            // and the exception that follows is caught and logged like any access error.
            if (EnableBthSearch)
            {
                try
                {
                    RegistryKey myKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Bluetooth", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                    myKey.SetValue("AdvancedDiscoveryMode", 1, RegistryValueKind.DWord);
                    myKey.Close();
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(ex.ToString());//do not change bluetooth settings
                }
            }
        }

        /// <summary>
        /// Any property change on the localization dictionary re-reads the title; if the lookup
        /// throws, the untranslated title is used.
        /// </summary>
        private void LocalizeDictionaryChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                Title = LocalizationProvider.GetLocalizedValue("Measurement");
            }
            catch (Exception)
            {
                Title = "Measurement";
            }
        }

        /// <summary>
        /// Network names are never queued. With a WPF application running, the add is queued for
        /// the watcher task; otherwise it runs at once on the caller's thread.
        /// </summary>
        private void AddToReconnectMethod(string resrcName)
        {
            if (resrcName.StartsWith("TCPIP"))
                return;

            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                workQeueue.Enqueue(new Action(() =>
                {
                    AddToReconnect(resrcName);
                }));
            }
            else
            {
                AddToReconnect(resrcName);
            }
        }

        /// <summary>
        /// Adds a new entry with maxTimesToReconnect attempts. An entry already present keeps its
        /// remaining count, so a repeated disconnect does not restart the countdown.
        /// </summary>
        private void AddToReconnect(string resrcName)
        {
            KeyDouble keyDouble = null;
            for (int i = 0; i < devicesToReconnect.Count; i++)
            {
                if (devicesToReconnect[i].Key.Equals(resrcName))
                {
                    keyDouble = devicesToReconnect[i];
                    break;
                }
            }

            if (keyDouble == null)
            {
                keyDouble = new KeyDouble() { Key = resrcName, Value = maxTimesToReconnect };
                devicesToReconnect.Add(keyDouble);
            }
        }

        /// <summary>
        /// Always queued, so the removal happens on the watcher's next pass, in order with queued
        /// adds for the same name.
        /// </summary>
        private void RemoveToReconnect(string resrcName)
        {
            workQeueue.Enqueue(new Action(() =>
            {
                for (int i = 0; i < devicesToReconnect.Count; i++)
                {
                    if (devicesToReconnect[i].Key.Equals(resrcName))
                    {
                        devicesToReconnect.RemoveAt(i);
                        break;
                    }
                }
            }));
        }

        /// <summary>
        /// Makes the custom name unique among connected entries with another resource name by
        /// appending ConnectedDevices.Count + 1 and checking again. With three entries and a clash
        /// on "PM", the name becomes "PM4", and if "PM4" is also taken it becomes "PM44". Each
        /// round lengthens the name, so the recursion ends once no other entry shares it.
        /// </summary>
        private void SetCustomName(DeviceInfo device)
        {
            #region ProofSameName
            bool foundSameName = false;
            foreach (DeviceInfo di in ConnectedDevices)
            {
                if (!di.ResourceName.Equals(device.ResourceName))
                {
                    if (di.DeviceCustomName.Equals(device.DeviceCustomName))
                    {
                        device.DeviceCustomName += (ConnectedDevices.Count + 1);
                        foundSameName = true;
                        break;
                    }
                }
            }
            if (foundSameName)
            {
                SetCustomName(device);
            }
            #endregion
        }

        /// <summary>
        /// The message only switches LoggingStarted on.
        /// </summary>
        public void StartDataLogging(Tuple<object, string, string, bool, double> msg)
        {
            LoggingStarted = true;
        }

        public void StopDataLogging(object data)
        {
            LoggingStarted = false;
        }

        /// <summary>
        /// Opens a new firmware wizard in the "MainDialog" region with the connected resource
        /// names, the network history and the last firmware choices. An empty Item4 or Item5 falls
        /// back to FirmwareIPAddress or FirmwarePort. A previous wizard only loses this class's
        /// Closing handler, and errors are logged.
        /// </summary>
        public void StartFirmUpgreadeReqMethod(Tuple<string, string, string, string, string> data)
        {
            try
            {
                List<string> connectedDevices = [];
                foreach (var dev in ConnectedDevices)
                {
                    connectedDevices.Add(dev.ResourceName);
                }
                #region remove old events, create new wizard
                if (firmWzd is not null)
                {
                    firmWzd.Closing -= FirmWzdClosing;
                    firmWzd = null;
                }

                string ip = string.IsNullOrEmpty(data.Item4) ? FirmwareIPAddress : data.Item4;
                string port = string.IsNullOrEmpty(data.Item5) ? FirmwarePort : data.Item5;

                firmWzd = new(data.Item1,
                                   data.Item2,
                                   data.Item3,
                                   ip,
                                   port,
                                   LastUsedNetworkDevices.ToList(),
                                   connectedDevices, autoConnectDevices.DFUSelectedOnline, autoConnectDevices.DFUFileSelected,
                                   regionManager, eventAggregator, logger);

                regionManager.Regions["MainDialog"].Add(firmWzd);
                regionManager.Regions["MainDialog"].Activate(firmWzd);
                firmWzd.Closing += FirmWzdClosing;
                #endregion
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("StartFirmUpgreadeReqMethod : " + ex.ToString());
            }
        }

        /// <summary>
        /// Item1 is an address and Item2 "true" or "false", where anything unparsable counts as
        /// false. The first found network entry with that IPAddress gets NeedsKey updated on the UI
        /// thread.
        /// </summary>
        public void ConnectedDeviceChangeEncryptionMethod(Tuple<string, string> data)
        {
            bool isEncrypted = false;
            bool.TryParse(data.Item2, out isEncrypted);
            Common.FireActionOnUI(() =>
            {
                foreach (var dev in FoundDevices)
                {
                    if (dev.ResourceName.StartsWith("TCPIP") && !string.IsNullOrEmpty(dev.IPAddress) && dev.IPAddress.Equals(data.Item1))
                    {
                        dev.NeedsKey = isEncrypted;
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Switches NI-VISA use for USB searches in the device layer, so later scans follow it.
        /// </summary>
        public void SendNIVisaSupportMethod(bool support)
        {
            PMDevice.EnableDisableNIVisaSearchForUSBDevices(support);
        }

        /// <summary>
        /// IDriverSwitcher entry reached through the named pipe. It requests a disconnect for every
        /// connected entry whose Type equals dev and whose name contains serialnumber.
        /// </summary>
        public void Disconnect(string dev, string serialnumber)
        {
            foreach (var device in ConnectedDevices)
            {
                if (device.Type.Equals(dev) && device.ResourceName.Contains(serialnumber))
                {
                    logger.SaveOnLogfile("Driver Switcher will change the driver: " + dev + " : " + serialnumber);
                    eventAggregator.GetEvent<Events.DisconnectRequest>().Publish(new Tuple<string, bool>(device.ResourceName, false));
                }
            }
        }

        /// <summary>
        /// Runs once; later calls return while VirtualTypes has items. Item1 is parsed as
        /// "model&amp;x" and Item2 as "class;localized;update;sensors...". For "M&amp;x" and
        /// "C;L;True;S1;S2" it adds (C, L, true, virtual::0x1313::M::P000002::INSTR, [S1, S2]). An
        /// empty localized name gives no update support and no sensors, and entries that fail to
        /// parse, such as a non-boolean third field, are logged and skipped.
        /// </summary>
        public void LoadVirtualTypes()
        {
            if (VirtualTypes.Count > 0)
                return;

            var types = deviceManager.GetVirtualTypes();
            foreach (var type in types)
            {
                try
                {
                    // User Interface Name & Model Name
                    string[] a = type.Item1.Split(new char[] { '&' });
                    string[] parts = type.Item2.Split(new char[] { ';' });
                    string modelName = string.Empty;
                    string deviceClass = string.Empty;
                    string deviceClassName = string.Empty;
                    string deviceClassNameLocalized = string.Empty;
                    string identifiyFeature = string.Empty;
                    int numberOfSensors = 0;
                    List<string> sensorNames = [];
                    if (a is not null && a.Length == 2)
                    {
                        modelName = a[0];

                        string remoteDisplaySupport = a[1];

                        string virtualResourceString = "virtual::0x1313::" + modelName + "::P000002::INSTR";
                        bool updateSupport = false;
                        if (parts is not null && parts.Length >= 3)
                        {
                            deviceClassName = parts[0];
                            deviceClassNameLocalized = parts[1];

                            if (!string.IsNullOrEmpty(deviceClassNameLocalized))
                            {
                                updateSupport = Convert.ToBoolean(parts[2]);
                                numberOfSensors = parts.Length - 3;
                                for (int i = 3; i < numberOfSensors + 3; i++)
                                {
                                    sensorNames.Add(parts[i]);
                                }
                            }

                            VirtualTypes.Add(new Tuple<string, string, bool, string, List<string>>(deviceClassName, deviceClassNameLocalized, updateSupport, virtualResourceString, sensorNames));
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(type.Item1 + " : " + ex.ToString());
                }
            }
        }

        public IMessenger GetLogger()
        {
            return logger;
        }

        /// <summary>
        /// Writes only to the settings record; EnableEthSearch is left as it is.
        /// </summary>
        public void SaveSearchNetDevicesSetting(bool enable)
        {
            if (autoConnectDevices != null)
                autoConnectDevices.SearchNetDevices = enable;
        }

        /// <summary>
        /// Clears the shown history and the settings copy, so the next SaveSettings stores an empty
        /// history.
        /// </summary>
        public void ClearNetworkDevicesHistory()
        {
            LastUsedNetworkDevices.Clear();
            if (autoConnectDevices != null)
            {
                autoConnectDevices.LastUsedNetworkDevices.Clear();
            }
        }

        /// <summary>
        /// True if a connected entry of that class has a name containing both serialNumber and
        /// "BTHLE". Substring matching also accepts a serial that is part of a longer one.
        /// </summary>
        public bool CheckBLEConnectedDevices(string devClass, string serialNumber)
        {
            foreach (var device in ConnectedDevices)
            {
                if (device.DeviceClass.Equals(devClass) && device.ResourceName.Contains(serialNumber) && device.ResourceName.Contains("BTHLE"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as CheckBLEConnectedDevices, with "USB" in place of "BTHLE".
        /// </summary>
        public bool CheckUSBConnectedDevices(string devClass, string serialNumber)
        {
            foreach (var device in ConnectedDevices)
            {
                if (device.DeviceClass.Equals(devClass) && device.ResourceName.Contains(serialNumber) && device.ResourceName.Contains("USB"))
                {
                    return true;
                }
            }
            return false;
        }

        public IEventAggregator GetEventAggregator()
        {
            return eventAggregator;
        }
        #endregion

        #region Privates
        /// <summary>
        /// Reads the address, port and DFU choices back from the wizard into the view and the
        /// settings record, then saves them. Unless a rescan is already running or the wizard was
        /// cancelled, it rescans USB, and COM ports when enabled, on a background task.
        /// RescanStarted is true meanwhile, which also pauses the reconnect watcher.
        /// </summary>
        void FirmWzdClosing(object sender, EventArgs e)
        {
            //fetch the entered firmware upgrade values
            if (firmWzd is not null)
            {
                FirmwareIPAddress = firmWzd.GetIPAdress();
                FirmwarePort = firmWzd.GettPort();

                autoConnectDevices.DFUSelectedOnline = firmWzd.IsOnlineSelected();
                autoConnectDevices.DFUFileSelected = firmWzd.GetDFUFilePath();

                autoConnectDevices.LastConnectedDFUIPorHostName = FirmwareIPAddress;
                autoConnectDevices.LastConnectnetDFUWorkPort = FirmwarePort;

                eventAggregator?.GetEvent<Events.SaveSettings>()?.Publish(autoConnectDevices);

                if (RescanStarted)
                    return;

                if (firmWzd.Canceled)
                    return;

                Task.Run(() =>
                {
                    Common.FireActionOnUI(() =>
                    {
                        // Set on the UI thread before ScanUSB starts, so the watcher's next pass
                        // sees it.
                        RescanStarted = true;
                    });
                    ScanUSB(sort: true, onStart: true, deleteNotFoundDevices: true); //after update, the device should be in the foundDevicesList
                    if (EnableSerialSearch)
                    {
                        SearchCOMPorts();
                    }
                    Common.FireActionOnUI(() =>
                    {
                        RescanStarted = false;
                    });
                });
            }
        }
        #endregion
    }
}

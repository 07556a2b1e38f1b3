/*
 * Runs a firmware update from a DFU file inside a dialog region. A search builds a DFU_Process and
 * lists the devices it reports. An update then loads the file into each selected device in turn on
 * a background task. Status, progress and download results arrive through the process's events and
 * are passed through Common.FireActionOnUI. The updateRunning flag is set by UpdateDevices and
 * cleared by the task, and while it is set no new search, second update or close can start.
 * Closing disposes the process, removes the view from MainDialog and raises Closing, so the caller
 * can read back the address, port, online choice and file path.
 */
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.DFULib_32;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Devices.ViewModels;

namespace Thorlabs.EthFWUpdateLib
{
    /// <summary>
    /// Interaction logic for FirmwareWizard.xaml: the firmware update of a device, shown in the
    /// "MainDialog" region. The devices in DFU mode (or able to enter it) that fit the chosen DFU
    /// file are searched and loaded through DFU_Process. The network address and the online choice
    /// are kept as given and handed back to the caller on closing.
    /// </summary>
    public partial class FirmwareWizard : UserControl
    {
        private readonly string resourceName;
        private readonly string ipAddress;
        private readonly string port;
        private readonly bool onlineSelected;
        /// <summary>
        /// This is the caller's own list, not a copy, so the caller sees the device that the search
        /// removes from it.
        /// </summary>
        private readonly List<string> connectedDevices;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IMessenger logger;
        private readonly ObservableCollection<DFUDevInfo> devices = new ObservableCollection<DFUDevInfo>();
        private DFU_Process dfuProcess;
        /// <summary>
        /// The device the update task is loading now; DownloadStatusChanged marks this one as
        /// succeeded or failed.
        /// </summary>
        private DFUDevInfo deviceInUpdate;
        /// <summary>
        /// Volatile because the update task clears it while the UI handlers read it.
        /// </summary>
        private volatile bool updateRunning;

        public FirmwareWizard(string resourceName, string name, string firmware, string ipAddress, string port,
            List<Tuple<string, string, string, string>> lastUsedNetworkDevices, List<string> connectedDevices,
            bool onlineSelected, string dfuFile, IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            InitializeComponent();
            this.resourceName = resourceName;
            this.ipAddress = ipAddress;
            this.port = port;
            this.onlineSelected = onlineSelected;
            this.connectedDevices = connectedDevices;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            title.Text = "Firmware update " + name + " (firmware " + firmware + ")";
            // A null file path shows as an empty box, and the search passes the box's text to
            // DFU_Process as it is.
            dfuFilePath.Text = dfuFile ?? string.Empty;
            deviceList.ItemsSource = devices;
        }

        /// <summary>
        /// Raised when the wizard has closed; Canceled then tells whether an update was run.
        /// </summary>
        public event EventHandler Closing;

        /// <summary>
        /// Stays true until UpdateDevices starts an update; a search alone leaves it true.
        /// </summary>
        public bool Canceled { get; private set; } = true;

        public string GetIPAdress()
        {
            return ipAddress;
        }

        public string GettPort()
        {
            return port;
        }

        public bool IsOnlineSelected()
        {
            return onlineSelected;
        }

        /// <summary>
        /// Reads the text box, so it returns a file picked through BrowseFile or one typed in by
        /// hand.
        /// </summary>
        public string GetDFUFilePath()
        {
            return dfuFilePath.Text;
        }

        /// <summary>
        /// Status texts come from the DFU events and from the update task, so every change goes
        /// through Common.FireActionOnUI.
        /// </summary>
        private void ShowStatus(string text)
        {
            Common.FireActionOnUI(() => status.Text = text);
        }

        private void BrowseFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog() { Filter = "DFU files (*.dfu)|*.dfu" };
            // GetValueOrDefault treats a null dialog result like Cancel, which leaves the path
            // unchanged.
            if (dlg.ShowDialog().GetValueOrDefault())
                dfuFilePath.Text = dlg.FileName;
        }

        /// <summary>
        /// The device to update is disconnected first, so the DFU search can take it into DFU mode.
        /// Every device found is listed and selected.
        /// </summary>
        private void SearchDevices(object sender, RoutedEventArgs e)
        {
            if (updateRunning)
                return;
            devices.Clear();
            try
            {
                // The device is disconnected only if it is in the list, and it then leaves the
                // list, so a second search doesn't ask again.
                if (connectedDevices.Contains(resourceName))
                {
                    eventAggregator.GetEvent<DisconnectRequest>().Publish(new Tuple<string, bool>(resourceName, false));
                    connectedDevices.Remove(resourceName);
                }
                // An earlier search's process is disposed and replaced, so UpdateDevices always
                // uses the process of the latest search.
                dfuProcess?.Dispose();
                dfuProcess = new DFU_Process(dfuFilePath.Text);
                // A device without a name is listed by its product ID in four hex digits, e.g. PID
                // 0x8078 shows as "0x8078"; every device found starts out selected.
                dfuProcess.SearchDeviceFound += (s, args) => Common.FireActionOnUI(() => devices.Add(new DFUDevInfo()
                {
                    Product = args.Name ?? "0x" + args.PID.ToString("X4"),
                    Serialnumber = args.Serial,
                    Version = DFU_DeviceFoundEventArgs.VersionInfoBCDToString(args.VersBCD),
                    ResourceName = args.ResStr,
                    DFUDev = args,
                    Selected = true
                }));
                dfuProcess.SearchStatusChange += (s, args) => ShowStatus(args.ToString());
                dfuProcess.DownloadStatusChange += DownloadStatusChanged;
                dfuProcess.ProcessChange += (s, args) => Common.FireActionOnUI(() => progress.Value = args.ProgressPercentage);
                dfuProcess.ListDevices(new List<ThorlabsDescriptorEntry>());
            }
            catch (Exception ex)
            {
                ShowStatus(ex.Message);
                logger.SaveOnLogfile("Firmware update search: " + ex.ToString());
            }
        }

        /// <summary>
        /// Loads the file into the selected devices one after the other, once the search is over.
        /// </summary>
        private void UpdateDevices(object sender, RoutedEventArgs e)
        {
            // The selection is copied before the task starts, so ticking check boxes during an
            // update does not change which devices are loaded.
            List<DFUDevInfo> selected = devices.Where(d => d.Selected).ToList();
            if (dfuProcess == null || updateRunning || selected.Count == 0)
                return;
            updateRunning = true;
            Canceled = false;
            Task.Run(() =>
            {
                // A search that is still running is awaited in 100 ms steps before the first
                // download begins.
                while (dfuProcess.DeviceSearchRunning)
                    Thread.Sleep(100);
                foreach (DFUDevInfo dev in selected)
                {
                    try
                    {
                        // Set before the load, so that its status events mark this device.
                        deviceInUpdate = dev;
                        dfuProcess.LoadFileToDevice(dev.DFUDev);
                        // Devices are written one at a time: the next load starts only once
                        // DownloadRunning turns false.
                        while (dfuProcess.DownloadRunning)
                            Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        // A device that throws is marked and logged, and the loop goes on with the
                        // next one.
                        dev.Failed = true;
                        ShowStatus(ex.Message);
                        logger.SaveOnLogfile("Firmware update of " + dev.ResourceName + ": " + ex.ToString());
                    }
                }
                // Cleared only after the last device, which lets search, update and close run
                // again.
                updateRunning = false;
            });
        }

        private void DownloadStatusChanged(object sender, DFU_DownloadStatusEventArgs e)
        {
            ShowStatus(e.ToString());
            // Until the update task names a device, a status event only changes the text.
            if (deviceInUpdate == null)
                return;
            // COMPLETE marks success, ERROR and ABORT mark failure, and any other state leaves the
            // flags as they are.
            if (e.State == DFU_DownloadStatusEventArgs.DownloadState.COMPLETE)
                deviceInUpdate.Successfull = true;
            else if (e.State == DFU_DownloadStatusEventArgs.DownloadState.ERROR || e.State == DFU_DownloadStatusEventArgs.DownloadState.ABORT)
                deviceInUpdate.Failed = true;
        }

        /// <summary>
        /// Not while an update runs: a device left half-written would not start again.
        /// </summary>
        private void CloseWizard(object sender, RoutedEventArgs e)
        {
            if (updateRunning)
                return;
            // An unfinished search is stopped before its process is disposed.
            dfuProcess?.AbortDeviceSearch();
            dfuProcess?.Dispose();
            regionManager.Regions["MainDialog"].Remove(this);
            // Raised after the view has left the region; the caller then reads Canceled and the
            // getters.
            Closing?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Code-behind for the device list view: it scans for devices, connects the ticked ones, adds
 * virtual and network devices, and runs small command terminals for each device. Every handler
 * works through the view model passed to the constructor, which is also the DataContext for the
 * XAML bindings. Slow device I/O runs in Task.Run, and results come back to the UI thread through
 * the dispatcher. The fields actualTerminalDev and actualTerminalContentInList tie the enlarged
 * MainTerminal panel to one device and to that device's in-list transcript box. MaximizeTerminal
 * sets both fields, and MinimizeTerminal and CloseTerminal clear them. Resources that need a LAN
 * key get a modal password prompt, and a non-empty password is appended to the resource name after
 * ";".
 */
using MahApps.Metro.Controls;
using Powermeter;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.Devices.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using WavelengthMeter;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for DeviceInformation.xaml
    /// </summary>
    public partial class DeviceInformation : UserControl
    {
        /// <summary>
        /// One animation object is reused for every message fade. Label_TargetUpdated reconfigures
        /// it each time and detaches Completed before attaching it again, so the handler stays
        /// subscribed only once.
        /// </summary>
        DoubleAnimation disappearUserMessage = new DoubleAnimation();
        /// <summary>
        /// The device shown in the enlarged MainTerminal, or null while that panel is closed.
        /// MainTerminalKeyDown and MainTerminalPrevKeyDown act only while it is non-null.
        /// </summary>
        private DeviceInfo actualTerminalDev = null;
        /// <summary>
        /// Transcript TextBox of the maximized device inside the list. GetTerminalContent captures
        /// it so MinimizeTerminal can copy the main transcript back into it, and ClearMainTerminal
        /// can empty it as well.
        /// </summary>
        private TextBox actualTerminalContentInList = null;
        // if user has clicked on Terminal button of device in the list, this one will be changed
        //and will be show on MainTerminal control

        private readonly DevicesViewManager viewModel;

        /// <summary>
        /// Set after the first Loaded run, whether that run succeeded or failed. WPF can raise
        /// Loaded again when the control re-enters the visual tree, and this flag keeps WebView2
        /// setup from running twice.
        /// </summary>
        private bool loadedView = false;
        /// <summary>
        /// The null check runs before InitializeComponent, so no controls are built for a missing
        /// view model. The network connection popup starts collapsed, and
        /// ShowDeviceConnectionDialog makes it visible.
        /// </summary>
        public DeviceInformation(DevicesViewManager viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("IDevicesViewManager parameter has no valid object.");
            }

            InitializeComponent();
            this.DataContext = viewModel;
            this.viewModel = viewModel;

            NetworkDevsPopup.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region Methods
        /// <summary>
        /// Async void handler. It builds a WebView2 environment whose user data folder lives under
        /// roaming AppData, initializes webSCPI with it, and only then binds Source to
        /// SCPIDocument. Setting Source before initialization would start WebView2 implicitly with
        /// a default environment instead of this one.
        /// </summary>
        private async void DeviceInformationLoaded(object sender, RoutedEventArgs e)
        {
            // Later Loaded events return here, so the environment is created at most once per
            // control instance.
            if (loadedView)
                return;
            var envDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            envDir += @"\Thorlabs\Optical Parameter Monitor\CustomWebView2";
            try
            {
                // CreateDirectory does nothing when the folder already exists, so repeated runs
                // need no existence check.
                Directory.CreateDirectory(envDir);
                var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, envDir);
                await webSCPI.EnsureCoreWebView2Async(env);
                webSCPI.SetBinding(Microsoft.Web.WebView2.Wpf.WebView2.SourceProperty, new Binding("SCPIDocument"));
            }
            catch (Exception ex)
            {
                // A failure is only logged. webSCPI then stays uninitialized and unbound, and
                // terminal documentation pages cannot display.
                viewModel.GetLogger().SaveOnLogfile(ex.ToString());
            }
            // Set outside the try, so a failed setup is not retried during this control's
            // lifetime.
            loadedView = true;
        }

        /// <summary>
        /// Fills the netMasks combo with one "name: ip / mask" entry per IPv4 address. WMI's
        /// Win32_NetworkAdapterConfiguration supplies the address, subnet and connection metric,
        /// and NetworkInterface supplies the interface names. The two sources are joined on the IP
        /// text. When no pair is found or the lookup throws, the label, combo and info button are
        /// hidden.
        /// </summary>
        private void LoadNetMasks()
        {
            try
            {
                // Each WMI instance of this class describes one adapter configuration.
                ManagementClass adapters = new ManagementClass("Win32_NetworkAdapterConfiguration");

                ManagementObjectCollection networkAdapterConfigurations = adapters.GetInstances();
                // Each tuple holds (IPConnectionMetric, IP address, subnet mask) and is used for
                // sorting and display below.
                List<Tuple<ushort, string, string>> configs = new List<Tuple<ushort, string, string>>();
                // Cleared first because the method runs every time the dialog opens, and stale
                // entries would otherwise pile up.
                netMasks.Items.Clear();
                foreach (ManagementObject networkAdapterConfiguration in networkAdapterConfigurations)
                {
                    // The catch is inside the loop, so an adapter whose properties fail to read or
                    // parse is logged and skipped while the other adapters are still processed.
                    try
                    {
                        // Adapters without IP enabled contribute nothing, not even log lines.
                        if ((bool)networkAdapterConfiguration["IPEnabled"])
                        {
                            List<string> ips = new List<string>();
                            List<string> masks = new List<string>();
                            ushort priority = 0;
                            // Every property name and value is written to the log. Only IPAddress,
                            // IPSubnet and IPConnectionMetric feed the result.
                            foreach (PropertyData property in networkAdapterConfiguration.Properties)
                            {
                                if (property.Value != null)
                                {
                                    // IPAddress and IPSubnet arrive as string arrays, and the code
                                    // later pairs them by index. Any other string-array property
                                    // is only logged.
                                    if (property.Value is String[])
                                    {
                                        foreach (String adress in (property.Value as String[]))
                                        {
                                            if (property.Name.Equals("IPSubnet"))
                                            {
                                                masks.Add(adress);
                                            }
                                            else if (property.Name.Equals("IPAddress"))
                                            {
                                                ips.Add(adress);
                                            }
                                            viewModel.GetLogger().SaveOnLogfile(property.Name + " : " + adress);
                                        }
                                    }
                                    else
                                    {
                                        // The metric is parsed as ushort. Text that is not a
                                        // number in 0..65535 throws, and the adapter catch then
                                        // drops the whole adapter.
                                        if (property.Name.Equals("IPConnectionMetric") && property.Value != null)
                                        {
                                            priority = ushort.Parse(property.Value.ToString());
                                        }
                                        viewModel.GetLogger().SaveOnLogfile(property.Name + " : " + property.Value.ToString());
                                    }
                                }
                                else
                                {
                                    viewModel.GetLogger().SaveOnLogfile(property.Name + " : None");
                                }
                            }

                            for (int i = 0; i < ips.Count; i++)
                            {
                                if (i >= masks.Count)
                                    break;
                                string[] parts = ips[i].Split('.');
                                if (parts != null && parts.Length == 4)
                                {
                                    configs.Add(new Tuple<ushort, string, string>(priority, ips[i], masks[i]));
                                }
                            }

                            // Separator line in the log between adapters.
                            viewModel.GetLogger().SaveOnLogfile("###############################");
                        }
                    }
                    catch (Exception ex)
                    {
                        viewModel.GetLogger().SaveOnLogfile("Error on getting network info: " + ex.ToString());
                    }
                }

                //https://stackoverflow.com/questions/2674405/find-ip-address-and-mask-in-c-sharp
                List<Tuple<string, string>> ips_without_mask = new List<Tuple<string, string>>();

                // Second pass: this collects (interface name, IPv4 address) for wireless and
                // Ethernet interfaces only. Addresses on other interface types get no name prefix
                // below.
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var ipinterface in interfaces)
                {
                    if (ipinterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                        ipinterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        var properties = ipinterface.GetIPProperties();
                        foreach (var address in properties.UnicastAddresses)
                        {
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ips_without_mask.Add(new Tuple<string, string>(ipinterface.Name, address.Address.ToString()));
                            }
                        }
                    }
                }

                // With no usable IP/mask pair, all three network-mask controls are hidden instead
                // of showing an empty combo.
                if (configs.Count == 0)
                {
                    netMaskLabel.Visibility = System.Windows.Visibility.Collapsed;
                    netMasks.Visibility = System.Windows.Visibility.Collapsed;
                    netMaskbtn.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // Sorted ascending by IPConnectionMetric, so the lowest-metric adapter comes
                    // first. OrderBy is stable, so equal metrics keep their WMI order.
                    configs = configs.OrderBy(t => t.Item1).ToList();

                    foreach (Tuple<ushort, string, string> conf in configs)
                    {
                        string devConf = conf.Item2 + " / " + conf.Item3;
                        foreach (Tuple<string, string> ipTuple in ips_without_mask)
                        {
                            if (ipTuple.Item2.Equals(conf.Item2))
                            {
                                devConf = ipTuple.Item1 + ": " + devConf;
                                // The first interface owning the address supplies the name.
                                break;
                            }
                        }
                        netMasks.Items.Add(devConf);
                    }
                    // Preselects the lowest-metric entry.
                    netMasks.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-adapter catch, such as the WMI query or interface
                // enumeration throwing, hide the same controls as the empty case and log the
                // error.
                netMaskLabel.Visibility = System.Windows.Visibility.Collapsed;
                netMasks.Visibility = System.Windows.Visibility.Collapsed;
                netMaskbtn.Visibility = System.Windows.Visibility.Collapsed;
                viewModel.GetLogger().SaveOnLogfile("Error on getting network masks: " + ex.ToString());
            }


        }

        /// <summary>
        /// Requests sensor details for the device bound to the clicked button. It runs only when
        /// the button's DataContext is the specialised device-info type checked here.
        /// </summary>
        private void GetSensorInformation(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.DataContext != null && btn.DataContext is ThorlabsDeviceInfo)
            {
                var devInfo = btn.DataContext as ThorlabsDeviceInfo;
                if (devInfo != null)
                {
                    var resourceName = devInfo.ResourceName;
                    // Sensor names are blanked on channels with no serial number, and the status
                    // message is reset, before the request goes out.
                    if (string.IsNullOrEmpty(devInfo.SensorSerialNumber))
                    {
                        devInfo.SensorName = String.Empty;
                    }
                    if (string.IsNullOrEmpty(devInfo.SensorSerialNumber2))
                    {
                        devInfo.SensorName2 = String.Empty;
                    }
                    devInfo.ConnectionMessage = "";
                    if (devInfo.ResourceName.StartsWith("TCPIP") && devInfo.NeedsKey)
                    {
                        Tuple<string, bool> password = CreateLANEncryptionPasswordWindow();
                        string strPassword = password.Item1;
                        if (password.Item2) //canceled
                        {
                            return;
                        }
                        if (!string.IsNullOrEmpty(strPassword))
                        {
                            resourceName = resourceName + ";" + strPassword;
                        }
                    }
                    // The password travels only in this local string, and devInfo.ResourceName
                    // itself is not modified.
                    viewModel?.GetSensorInformation(devInfo, resourceName);
                }
            }
        }

        /// <summary>
        /// Sends a connect request for every ticked device that is not being identified. Nothing
        /// happens while a rescan is running. LastDeviceToConnect and ConnectingUSBDevices describe
        /// the batch to the view model, and counter tracks how many requests were actually fired so
        /// both values can be reset when none were.
        /// </summary>
        private void ConnectSelectedDevices(object sender, RoutedEventArgs e)
        {
            if (viewModel.RescanStarted)
                return;
            List<DeviceInfo> list = new List<DeviceInfo>();
            foreach (var devInfo in viewModel.FoundDevices)
            {
                // Devices that are being identified are left out of this batch even when ticked.
                if (devInfo.ShouldConnect && !devInfo.IsBeingIdentified)
                {
                    list.Add(devInfo);
                }
            }
            if (list.Count > 0)
            {
                //Handle case when last USB device is NOT ThorlabsDevice.
                viewModel.ConnectingUSBDevices = true;
                // The last collected entry is recorded even if that device is skipped later in the
                // loop.
                viewModel.LastDeviceToConnect = list[list.Count - 1].ResourceName;
            }
            else
            {
                viewModel.ConnectingUSBDevices = false;
                viewModel.LastDeviceToConnect = string.Empty;
            }
            int counter = 0;
            foreach (var devInfo in list)
            {
                if (string.IsNullOrEmpty(devInfo.SensorSerialNumber))
                {
                    devInfo.SensorName = String.Empty;
                }
                if (string.IsNullOrEmpty(devInfo.SensorSerialNumber2))
                {
                    devInfo.SensorName2 = String.Empty;
                }
                devInfo.ConnectionMessage = string.Empty;
                // IsConnecting is set before the password prompt. A cancel resets it and continues
                // with the next device, so one canceled prompt does not stop the rest of the
                // batch.
                devInfo.IsConnecting = true;
                var resourceName = devInfo.ResourceName;
                if (devInfo.ResourceName.StartsWith("TCPIP") && devInfo.NeedsKey)
                {
                    Tuple<string, bool> password = CreateLANEncryptionPasswordWindow();
                    string strPassword = password.Item1;
                    if (password.Item2) //canceled
                    {
                        devInfo.IsConnecting = false;
                        continue;
                    }
                    if (!string.IsNullOrEmpty(strPassword))
                    {
                        resourceName = resourceName + ";" + strPassword;
                    }
                }

                // A USB resource is connected only if the view model reports no BLE connection
                // with the same DeviceClass and SerialNumber. Otherwise the device is unticked and
                // shows a localized "already connected" message. The BTHLE branch below mirrors
                // this check against USB. All other resources are sent unconditionally.
                if (devInfo is ThorlabsDeviceInfo && devInfo.ResourceName.Contains("USB"))
                {
                    if (!viewModel.CheckBLEConnectedDevices(devInfo.DeviceClass, (devInfo as ThorlabsDeviceInfo).SerialNumber))
                    {
                        counter++;
                        viewModel.FireConnectRequest(resourceName, devInfo.DeviceClass);
                    }
                    else
                    {
                        devInfo.IsConnecting = false;
                        devInfo.ShouldConnect = false;
                        devInfo.ConnectionMessage = LocalizationProvider.GetLocalizedValue("AlreadyBLEConnected");
                    }
                }
                else if (devInfo is ThorlabsDeviceInfo && devInfo.ResourceName.Contains("BTHLE"))
                {
                    if (!viewModel.CheckUSBConnectedDevices(devInfo.DeviceClass, (devInfo as ThorlabsDeviceInfo).SerialNumber))
                    {
                        counter++;
                        viewModel.FireConnectRequest(resourceName, devInfo.DeviceClass);
                    }
                    else
                    {
                        devInfo.IsConnecting = false;
                        devInfo.ShouldConnect = false;
                        devInfo.ConnectionMessage = LocalizationProvider.GetLocalizedValue("AlreadyUSBConnected");
                    }
                }
                else
                {
                    counter++;
                    viewModel.FireConnectRequest(resourceName, devInfo.DeviceClass);
                }
            }
            // Zero requests, for example when every prompt was canceled or every device was
            // already connected another way, clears the batch state set above.
            if (counter == 0)
            {
                viewModel.ConnectingUSBDevices = false;
                viewModel.LastDeviceToConnect = string.Empty;
            }
            list.Clear();
        }

        /// <summary>
        /// Rescans on a thread-pool thread so the UI stays responsive. RescanStarted is switched on
        /// and off through Common.FireActionOnUI, and ConnectSelectedDevices and this handler both
        /// read it as their busy guard. The COM port search runs only when EnableSerialSearch is
        /// set.
        /// </summary>
        private void RescanUSB(object sender, RoutedEventArgs e)
        {
            if (viewModel.RescanStarted)
                return;
            Task.Run(() =>
            {
                Common.FireActionOnUI(() =>
                {
                    viewModel.RescanStarted = true;
                }, System.Windows.Threading.DispatcherPriority.Normal);
                viewModel.ScanUSB(true, true, true);
                if (viewModel.EnableSerialSearch)
                {
                    viewModel.SearchCOMPorts();
                }
                Common.FireActionOnUI(() =>
                {
                    viewModel.RescanStarted = false;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Each time the bound message text changes to something non-empty, the message restarts at
        /// full opacity and fades to 0 over 20 seconds. Clearing the running animation with null
        /// first drops any fade already in progress, so the local Opacity of 1.0 takes effect
        /// before the new animation starts.
        /// </summary>
        private void Label_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (!String.IsNullOrEmpty(MessageContainer.Text))
            {
                disappearUserMessage.Completed -= disappearUserMessage_Completed;
                MessageContainer.BeginAnimation(OpacityProperty, null);
                MessageContainer.Opacity = 1.0;
                disappearUserMessage.Completed += disappearUserMessage_Completed;
                disappearUserMessage.From = 1.0;
                disappearUserMessage.To = 0.0;
                disappearUserMessage.Duration = new Duration(TimeSpan.FromSeconds(20));
                // With FillBehavior.Stop, the property reverts to its base value when the
                // animation ends. The Completed handler therefore sets that base value to 0.
                disappearUserMessage.FillBehavior = FillBehavior.Stop;
                MessageContainer.BeginAnimation(OpacityProperty, disappearUserMessage, HandoffBehavior.SnapshotAndReplace);
            }
        }

        /// <summary>
        /// Without this, the message would jump back to full opacity once the finished animation
        /// releases the property.
        /// </summary>
        private void disappearUserMessage_Completed(object sender, EventArgs e)
        {
            MessageContainer.Opacity = 0;
        }

        /// <summary>
        /// Refreshes the list of virtual device types before opening the picker popup.
        /// </summary>
        private void CreateVirtualDev(object sender, RoutedEventArgs e)
        {
            viewModel.LoadVirtualTypes();
            VirtualDevsPopup.IsOpen = true;
        }

        /// <summary>
        /// Builds a virtual resource name. It takes Item4 of the selected type (the last one if
        /// several are selected) and appends "::" plus each selected sub item. For example, type
        /// Item4 "X" with sub items "A" and "B" gives "X::A::B". If nothing is selected, nothing is
        /// sent.
        /// </summary>
        private void VirtualDevsPopupOk(object sender, RoutedEventArgs e)
        {
            VirtualDevsPopup.IsOpen = false;
            string resourceName = string.Empty;
            foreach (var subItem in virtualList.SelectedItems)
            {
                resourceName = (subItem as Tuple<string, string, bool, string, List<string>>).Item4;
            }
            foreach (string subItemName in virtualSubItems.SelectedItems)
            {
                resourceName = resourceName + "::" + subItemName;
            }
            if (!string.IsNullOrEmpty(resourceName))
            {
                viewModel.FoundMethod(resourceName);
            }
        }

        private void VirtualDevsPopupCancel(object sender, RoutedEventArgs e)
        {
            VirtualDevsPopup.IsOpen = false;
        }

        /// <summary>
        /// Mask entries are reloaded on every opening, so adapter changes since the last opening
        /// show up.
        /// </summary>
        private void ShowDeviceConnectionDialog(object sender, RoutedEventArgs e)
        {
            NetworkDevsPopup.Visibility = System.Windows.Visibility.Visible;
            LoadNetMasks();
        }

        private void NetworkDevPopupOk(object sender, RoutedEventArgs e)
        {
            string strPassword = passwordBox.Password;
            if (showPassword.IsChecked.Value)
            {
                strPassword = passwordTextBox.Text;
                passwordBox.Password = passwordTextBox.Text;
            }
            else
            {
                strPassword = passwordBox.Password;
                passwordTextBox.Text = passwordBox.Password;
            }

            int p;
            if (!string.IsNullOrEmpty(viewModel.IPAddress) && int.TryParse(viewModel.Port, out p))
            {
                string resourceName = "TCPIP0::" + viewModel.IPAddress + "::" + viewModel.Port + "::SOCKET";
                if (!string.IsNullOrEmpty(strPassword))
                {
                    resourceName = resourceName + ";" + strPassword;
                }
                if (!string.IsNullOrEmpty(resourceName))
                {
                    // The device class is passed empty because a manually entered address carries
                    // no class information.
                    viewModel.FireConnectRequest(resourceName, string.Empty);
                }
            }

            passwordBox.Password = ""; //no need to keep password: need to remain here, and not only on cancel!
            passwordTextBox.Text = "";
            // The dialog closes even when the input was invalid and no request was sent.
            NetworkDevsPopup.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void CloseDeviceConnectionDialog(object sender, RoutedEventArgs e)
        {
            NetworkDevsPopup.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Connects to a history row on double click. The row is a four-string tuple whose Item1
        /// and Item2 are copied into the view model's IPAddress and Port. A numeric port gives a
        /// SOCKET resource. A non-numeric port gives "TCPIP0::ip::port::INSTR" with the port text
        /// left in place. If the IP is empty but the port is numeric, nothing is sent and the
        /// dialog stays open.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null && dataGrid.SelectedValue != null)
            {
                Tuple<string, string, string, string> selectedIP = dataGrid.SelectedValue as Tuple<string, string, string, string>;
                viewModel.IPAddress = selectedIP.Item1;
                viewModel.Port = selectedIP.Item2;
                int p;
                if (!string.IsNullOrEmpty(viewModel.IPAddress) && int.TryParse(viewModel.Port, out p))
                {
                    string resourceName = "TCPIP0::" + viewModel.IPAddress + "::" + viewModel.Port + "::SOCKET";
                    viewModel.FireConnectRequest(resourceName, string.Empty);
                    NetworkDevsPopup.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    if (!int.TryParse(viewModel.Port, out p))
                    {
                        string resourceName = "TCPIP0::" + viewModel.IPAddress + "::" + viewModel.Port + "::INSTR"; //"::INSTR" needed for local history entries, otherwise connection runs into a timeout delay
                        // A password prompt is shown only when the row's port text contains "CRY".
                        // A cancel leaves the dialog open without connecting.
                        if (viewModel.Port.Contains("CRY"))
                        {
                            Tuple<string, bool> password = CreateLANEncryptionPasswordWindow(); //only for encrypted history items
                            string strPassword = password.Item1;
                            if (password.Item2) //canceled
                            {
                                return;
                            }
                            if (!string.IsNullOrEmpty(strPassword))
                            {
                                resourceName = resourceName + ";" + strPassword;
                            }
                        }
                        viewModel.FireConnectRequest(resourceName, string.Empty);
                        NetworkDevsPopup.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Shows EthernetPassword in a modal, non-resizable MetroWindow centered on the main
        /// window. ShowDialog blocks until the window closes, and the result is (Password,
        /// Canceled). Every caller treats Item2 == true as an abort. FindResource throws if the
        /// window style key is missing.
        /// </summary>
        private Tuple<string, bool> CreateLANEncryptionPasswordWindow()
        {
            bool canceled = false;
            EthernetPassword ethernetPW = new EthernetPassword();
            MetroWindow metroWindow = new MetroWindow()
            {
                ResizeMode = System.Windows.ResizeMode.NoResize,
                WindowStyle = System.Windows.WindowStyle.ToolWindow,
                Owner = Application.Current?.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Title = "Thorlabs Optical Parameter Monitor",
                Content = ethernetPW,
                BorderBrush = new SolidColorBrush(Colors.Gray),
                BorderThickness = new Thickness(2.0),
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Style = Application.Current.FindResource("MyCleanWindowStyle") as Style,
                TitleCharacterCasing = CharacterCasing.Normal
            };
            metroWindow.ShowDialog();
            string password = ethernetPW.Password;
            canceled = ethernetPW.Canceled;
            return new Tuple<string, bool>(password, canceled);
        }

        /// <summary>
        /// Toggles a device terminal from either a Button or a MenuItem. A closed terminal is
        /// connected, after a password prompt for TCPIP resources that need a key. An open terminal
        /// is disconnected. Devices that are being identified are ignored.
        /// </summary>
        private void OpenTerminal(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            MenuItem menuItem = sender as MenuItem;
            if (btn != null || menuItem != null)
            {
                var devInfo = btn?.DataContext as DeviceInfo;
                if (devInfo == null)
                {
                    devInfo = menuItem?.DataContext as DeviceInfo;
                }
                if (devInfo != null)
                {
                    if (devInfo.IsBeingIdentified)
                        return;

                    var resourcename = devInfo.ResourceName;
                    if (devInfo.IsTerminalOpen == false && devInfo.ResourceName.StartsWith("TCPIP") && devInfo.NeedsKey)
                    {
                        Tuple<string, bool> password = CreateLANEncryptionPasswordWindow();
                        string strPassword = password.Item1;
                        if (password.Item2) //canceled
                        {
                            return;
                        }
                        if (!string.IsNullOrEmpty(strPassword))
                        {
                            resourcename = resourcename + ";" + strPassword;
                        }
                    }

                    // The device is unticked so that a later ConnectSelectedDevices does not send
                    // a second connect for it.
                    devInfo.ShouldConnect = false;
                    if (btn != null)
                    {
                        // The button stays disabled until the background Connect or Disconnect
                        // finishes, which blocks double toggles. The MenuItem path has no such
                        // lock.
                        btn.IsEnabled = false;
                    }
                    Task.Run(() =>
                    {
                        try
                        {
                            if (devInfo.IsTerminalOpen)
                                devInfo.Disconnect();
                            else
                                devInfo.Connect(resourcename, viewModel.GetLogger());
                        }
                        catch (Exception ex)
                        {
                            viewModel.GetLogger().SaveOnLogfile("Open terminal: " + ex.ToString());
                        }
                        // Dispatcher.Invoke is needed because WPF controls may only be touched on
                        // the UI thread. When Application.Current is null, as during shutdown, the
                        // UI follow-up is skipped.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            if (btn != null)
                            {
                                ClearTerminalContent(btn);
                                btn.IsEnabled = true;
                            }
                        });
                    });
                }
            }
        }
        /// <summary>
        /// On Enter in a list terminal, the command is echoed into the transcript with "≥ ", the
        /// input is cleared, and the command is written on a background thread. Commands containing
        /// "?" are treated as queries and followed by Read. For example, "*IDN?" adds "≥ *IDN?" and
        /// then "≤ " plus the reply, while a command without "?" adds only its echo.
        /// </summary>
        private void TerminalKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var txtBox = sender as TextBox;
                var devInfo = txtBox.DataContext as DeviceInfo;
                if (txtBox != null && (txtBox.Parent is StackPanel) && devInfo != null && devInfo.IsTerminalOpen)
                {
                    // Expects this layout: the input sits in a StackPanel whose parent StackPanel
                    // holds exactly two children, the first being the transcript TextBox. With any
                    // other layout, the key press does nothing.
                    var parent = (txtBox.Parent as StackPanel)?.Parent as StackPanel;
                    if (parent != null && parent.Children.Count == 2)
                    {
                        var readOnlyTxtBox = parent.Children[0] as TextBox;
                        if (readOnlyTxtBox != null)
                        {
                            var currentTxt = txtBox.Text;
                            if (!string.IsNullOrEmpty(currentTxt))
                            {
                                string outputChar = "≤ ";
                                string inputChar = "≥ ";
                                if (string.IsNullOrEmpty(readOnlyTxtBox.Text))
                                    readOnlyTxtBox.Text = inputChar + currentTxt;
                                else
                                    readOnlyTxtBox.Text = readOnlyTxtBox.Text + "\n" + inputChar + currentTxt;
                                txtBox.Text = "";
                                // The background task uses currentTxt captured before the input
                                // was cleared, so clearing the box does not affect what is sent.
                                Task.Run(() =>
                                {
                                    string message = "";
                                    try
                                    {
                                        if (devInfo.Write(currentTxt))
                                        {
                                            if (currentTxt.Contains("?"))
                                            {
                                                message = devInfo.Read();
                                            }
                                        }
                                        else
                                        {
                                            // A false return from Write gets a fixed hint instead
                                            // of an exception text.
                                            message = "Error sending command. Get more info with SYST:ERR?";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        viewModel.GetLogger().SaveOnLogfile("Error on command line " + ex.ToString());
                                        message = "Error sending command: " + ex.Message;
                                    }
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        if (!string.IsNullOrEmpty(message))
                                            readOnlyTxtBox.Text = readOnlyTxtBox.Text + "\n" + outputChar + message;
                                        // The transcript may have been collapsed by a clear, so it
                                        // is shown again when new output arrives.
                                        if (readOnlyTxtBox.Visibility == Visibility.Collapsed)
                                            readOnlyTxtBox.Visibility = Visibility.Visible;
                                        readOnlyTxtBox.ScrollToEnd();
                                    });

                                });
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Up and Down cycle through devInfo.LastUsedCommands using ActualCommandIndex, with
        /// wraparound. For example, with 3 entries, Up from index 2 gives 3, which wraps to 0, and
        /// Down from 0 gives -1, which wraps to 2. An empty entry leaves the input unchanged. The
        /// caret moves to the end so typing continues after the recalled command.
        /// </summary>
        private void TerminalPrevKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                var txtBox = sender as TextBox;
                var devInfo = txtBox.DataContext as DeviceInfo;
                if (txtBox != null && (txtBox.Parent is StackPanel) && devInfo != null && devInfo.IsTerminalOpen && devInfo.LastUsedCommands.Count > 0)
                {
                    if (e.Key == Key.Up)
                    {
                        devInfo.ActualCommandIndex = devInfo.ActualCommandIndex + 1;
                    }
                    else if (e.Key == Key.Down)
                    {
                        devInfo.ActualCommandIndex = devInfo.ActualCommandIndex - 1;
                    }
                    if (devInfo.ActualCommandIndex >= devInfo.LastUsedCommands.Count)
                    {
                        devInfo.ActualCommandIndex = 0;
                    }
                    else if (devInfo.ActualCommandIndex < 0)
                    {
                        devInfo.ActualCommandIndex = devInfo.LastUsedCommands.Count - 1;
                    }
                    if (devInfo.ActualCommandIndex >= 0)
                    {
                        var txt = devInfo.LastUsedCommands[devInfo.ActualCommandIndex];
                        if (!string.IsNullOrEmpty(txt))
                        {
                            txtBox.Text = txt;
                            txtBox.CaretIndex = txt.Length;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Button handler that forwards to ClearTerminalContent for the clicked terminal.
        /// </summary>
        private void ClearTerminal(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            ClearTerminalContent(btn);
        }

        /// <summary>
        /// Walks a fixed visual-tree path from the button: parent Grid, then Children[1] Grid, then
        /// its Children[1] Grid, then Children[0] StackPanel, then Children[0] TextBox, which is
        /// the transcript. Changing that XAML layout breaks the casts. GetTerminalContent follows
        /// the same path.
        /// </summary>
        private void ClearTerminalContent(Button btn)
        {
            Panel parentTerm = btn.Parent as Grid;
            parentTerm = (parentTerm.Children[1] as Grid).Children[1] as Grid;
            parentTerm = parentTerm.Children[0] as StackPanel;
            (parentTerm.Children[0] as TextBox).Text = "";
            (parentTerm.Children[0] as TextBox).Visibility = Visibility.Collapsed;
            // Focus goes to the main terminal input after a clear.
            mainTerminalInput.Focus();
        }

        /// <summary>
        /// Same path as ClearTerminalContent. It also stores the found transcript box in
        /// actualTerminalContentInList, which is how MaximizeTerminal learns where MinimizeTerminal
        /// should copy text back.
        /// </summary>
        private string GetTerminalContent(Button btn)
        {
            Panel parentTerm = btn.Parent as Grid;
            parentTerm = (parentTerm.Children[1] as Grid).Children[1] as Grid;
            parentTerm = parentTerm.Children[0] as StackPanel;
            actualTerminalContentInList = parentTerm.Children[0] as TextBox;
            return actualTerminalContentInList.Text;
        }

        /// <summary>
        /// Locates the input box through fixed child indexes: Children[0] StackPanel, then
        /// Children[1] StackPanel, then Children[1] TextBox. Focus is posted at Input priority, so
        /// it runs after the current mouse event has been processed.
        /// </summary>
        private void TerminalMouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid mainGrid = sender as Grid;
            StackPanel topP = mainGrid.Children[0] as StackPanel;
            StackPanel txtP = topP.Children[1] as StackPanel;
            TextBox txtBox = txtP.Children[1] as TextBox;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input,
    (Action)(() => { Keyboard.Focus(txtBox); }));
        }

        /// <summary>
        /// Focus is forced to the main terminal input on any mouse down inside that panel.
        /// </summary>
        private void MainTerminalMouseDown(object sender, MouseButtonEventArgs e)
        {
            //from List terinals btn, mouse doesn't work, need to use keyboard
            Keyboard.Focus(mainTerminalInput);
        }

        /// <summary>
        /// Opens the enlarged terminal for the clicked device. For non-USB resources and two listed
        /// Type values, the device type is read from the device when no documentation page is
        /// loaded. The type selects an SCPI document. When one is found, a three-column layout
        /// shows transcript, splitter and web view. Otherwise the columns are cleared. The in-list
        /// transcript is copied into mainTerminalContent.
        /// </summary>
        private void MaximizeTerminal(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var devInfo = btn?.DataContext as DeviceInfo;
                mainTerminalTitle.Text = "Terminal " + devInfo.TerminalName;
                if (!devInfo.ResourceName.StartsWith("USB")||devInfo.Type.Equals("PM6x") || devInfo.Type.Equals("PM100Dx"))
                {
                    // The Uri "about:blank" set by CloseTerminal has AbsolutePath "blank", so this
                    // branch means no documentation page is currently shown.
                    if (viewModel.SCPIDocument.AbsolutePath.Equals("blank"))
                    {
                        string type = devInfo.GetDeviceType();
                        if (!string.IsNullOrEmpty(type))
                        {
                            devInfo.Type = type;
                            viewModel.GetLogger().SaveOnLogfile("Save type of device for  " + devInfo.ResourceName + " : " + type);
                        }
                    }
                }
                viewModel.GetLogger().SaveOnLogfile("Maximize terminal of " + devInfo.Type);
                var path = GetSCPIDocument(devInfo.Type);

                if (!string.IsNullOrEmpty(path))
                {
                    viewModel.SCPIDocument = new Uri(path);
                    // Columns are added only when none exist, so maximizing repeatedly does not
                    // stack six columns. Left and right get equal star widths around a 5-pixel
                    // splitter.
                    if (MainTerminal.ColumnDefinitions.Count == 0)
                    {
                        MainTerminal.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });
                        MainTerminal.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Pixel) });
                        MainTerminal.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });
                    }
                    terminalSplitter.Visibility = Visibility.Visible;
                    webSCPI.Visibility = Visibility.Visible;
                    mainTerminalInfoBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    mainTerminalInfoBtn.Visibility = Visibility.Collapsed;
                    webSCPI.Visibility = Visibility.Collapsed;
                    terminalSplitter.Visibility = Visibility.Collapsed;
                    webSCPI.Visibility = Visibility.Collapsed;
                    MainTerminal.ColumnDefinitions.Clear();
                }

                // From here on, MainTerminalKeyDown and MainTerminalPrevKeyDown act on this
                // device.
                actualTerminalDev = devInfo;

                MainTerminal.Visibility = Visibility.Visible;
                mainTerminalContent.Text = GetTerminalContent(btn);
                if (!String.IsNullOrEmpty(mainTerminalContent.Text))
                {
                    mainTerminalContent.Visibility = Visibility.Visible;
                    mainTerminalContent.InvalidateVisual();
                    mainTerminalContent.ScrollToEnd();
                }
                Keyboard.Focus(mainTerminalInput);

            }
        }

        /// <summary>
        /// Hides the enlarged terminal but keeps the device connected. The main transcript is
        /// copied back into the list box first, so the history survives, and both tracking fields
        /// are then cleared.
        /// </summary>
        private void MinimizeTerminal(object sender, RoutedEventArgs e)
        {
            if (actualTerminalContentInList != null)
            {
                actualTerminalContentInList.Text = mainTerminalContent.Text;
                if (!String.IsNullOrEmpty(actualTerminalContentInList.Text))
                {
                    actualTerminalContentInList.Visibility = Visibility.Visible;
                    actualTerminalContentInList.InvalidateVisual();
                    actualTerminalContentInList.ScrollToEnd();
                }
            }
            MainTerminal.Visibility = Visibility.Collapsed;
            actualTerminalContentInList = null;
            actualTerminalDev = null;
        }

        /// <summary>
        /// Disconnects the maximized device on a background thread. Afterwards, on the UI thread,
        /// it empties both transcripts and resets SCPIDocument to about:blank, which makes
        /// MaximizeTerminal query the device type again next time. It then hides the panel and
        /// clears both tracking fields.
        /// </summary>
        private void CloseTerminal(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null && actualTerminalDev != null && actualTerminalDev != null)
            {
                actualTerminalDev.ShouldConnect = false;
                if (btn != null)
                {
                    btn.IsEnabled = false;
                }
                // The device is copied to a local before the task starts because other handlers
                // can null the field before the background work runs.
                var terminalDev = actualTerminalDev;
                Task.Run(() =>
                {
                    try
                    {
                        terminalDev.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        viewModel.GetLogger().SaveOnLogfile("Close terminal: " + ex.ToString());
                    }
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (btn != null)
                        {
                            if (actualTerminalContentInList != null)
                                actualTerminalContentInList.Text = "";
                            btn.IsEnabled = true;
                        }
                        viewModel.SCPIDocument = new Uri("about:blank");
                        mainTerminalContent.Text = "";
                        mainTerminalContent.Visibility = Visibility.Collapsed;
                        MainTerminal.Visibility = Visibility.Collapsed;
                        actualTerminalContentInList = null;
                        actualTerminalDev = null;
                    });
                });
            }
        }

        /// <summary>
        /// Enter handler for the enlarged terminal, with the same echo, write and read flow as
        /// TerminalKeyDown. The device comes from actualTerminalDev. The layout here is a
        /// StackPanel inside a two-child Grid whose first child is the transcript, and the Grid's
        /// parent ScrollViewer is also scrolled to the end after output.
        /// </summary>
        private void MainTerminalKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var txtBox = sender as TextBox;
                if (txtBox != null && (txtBox.Parent is StackPanel) && actualTerminalDev != null
                    && actualTerminalDev.IsTerminalOpen)
                {
                    var parent = (txtBox.Parent as StackPanel)?.Parent as Grid;
                    if (parent != null && parent.Children.Count == 2)
                    {
                        var scroller = parent.Parent as ScrollViewer;
                        var readOnlyTxtBox = parent.Children[0] as TextBox;
                        if (readOnlyTxtBox != null)
                        {
                            var currentTxt = txtBox.Text;
                            if (!string.IsNullOrEmpty(currentTxt))
                            {

                                string outputChar = "≤ ";
                                string inputChar = "≥ ";
                                if (string.IsNullOrEmpty(readOnlyTxtBox.Text))
                                    readOnlyTxtBox.Text = inputChar + currentTxt;
                                else
                                    readOnlyTxtBox.Text = readOnlyTxtBox.Text + "\n" + inputChar + currentTxt;
                                txtBox.Text = "";
                                Task.Run(() =>
                                {
                                    string message = "";
                                    try
                                    {
                                        if (actualTerminalDev.Write(currentTxt))
                                        {
                                            if (currentTxt.Contains("?"))
                                                message = actualTerminalDev.Read();
                                        }
                                        else
                                        {
                                            message = "Error sending command. Get more info with SYST:ERR?";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        viewModel.GetLogger().SaveOnLogfile("Error on command line " + ex.ToString());
                                        message = "Error sending command: " + ex.Message;
                                    }

                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        if (!string.IsNullOrEmpty(message))
                                            readOnlyTxtBox.Text = readOnlyTxtBox.Text + "\n" + outputChar + message;
                                        if (readOnlyTxtBox.Visibility == Visibility.Collapsed)
                                            readOnlyTxtBox.Visibility = Visibility.Visible;
                                        readOnlyTxtBox.ScrollToEnd();
                                        scroller.ScrollToEnd();
                                    });
                                });
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// History recall for the enlarged terminal, using the same wraparound arithmetic as
        /// TerminalPrevKeyDown on actualTerminalDev.
        /// </summary>
        private void MainTerminalPrevKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (actualTerminalDev != null)
                {
                    var txtBox = sender as TextBox;
                    if (txtBox != null && (txtBox.Parent is StackPanel) && actualTerminalDev.IsTerminalOpen && actualTerminalDev.LastUsedCommands.Count > 0)
                    {
                        if (e.Key == Key.Up)
                        {
                            actualTerminalDev.ActualCommandIndex = actualTerminalDev.ActualCommandIndex + 1;
                        }
                        else if (e.Key == Key.Down)
                        {
                            actualTerminalDev.ActualCommandIndex = actualTerminalDev.ActualCommandIndex - 1;
                        }
                        if (actualTerminalDev.ActualCommandIndex >= actualTerminalDev.LastUsedCommands.Count)
                        {
                            actualTerminalDev.ActualCommandIndex = 0;
                        }
                        else if (actualTerminalDev.ActualCommandIndex < 0)
                        {
                            actualTerminalDev.ActualCommandIndex = actualTerminalDev.LastUsedCommands.Count - 1;
                        }
                        if (actualTerminalDev.ActualCommandIndex >= 0)
                        {
                            var txt = actualTerminalDev.LastUsedCommands[actualTerminalDev.ActualCommandIndex];
                            if (!string.IsNullOrEmpty(txt))
                            {
                                txtBox.Text = txt;
                                txtBox.CaretIndex = txt.Length;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the documentation pane. Hiding clears all columns so the transcript spans the
        /// full width. Showing rebuilds the same three columns that MaximizeTerminal creates.
        /// </summary>
        private void OpenTerminalInfo(object sender, RoutedEventArgs e)
        {
            if (webSCPI.Visibility == Visibility.Visible)
            {
                terminalSplitter.Visibility = Visibility.Collapsed;
                webSCPI.Visibility = Visibility.Collapsed;
                MainTerminal.ColumnDefinitions.Clear();
            }
            else
            {
                terminalSplitter.Visibility = Visibility.Visible;
                webSCPI.Visibility = Visibility.Visible;
                MainTerminal.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });
                MainTerminal.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Pixel) });
                MainTerminal.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });
            }
        }

        /// <summary>
        /// Clears both the main transcript and the in-list transcript, so MinimizeTerminal does not
        /// restore text that was cleared here.
        /// </summary>
        private void ClearMainTerminal(object sender, RoutedEventArgs e)
        {
            mainTerminalContent.Text = "";
            mainTerminalContent.Visibility = Visibility.Collapsed;
            if (actualTerminalContentInList != null)
            {
                actualTerminalContentInList.Text = "";
                actualTerminalContentInList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies the hidden PasswordBox value into the plain TextBox when the show toggle is
        /// checked. The unchecked handler copies it back, so the password survives switching views.
        /// </summary>
        private void CheckedShowPassword(object sender, RoutedEventArgs e)
        {
            passwordTextBox.Text = passwordBox.Password;
        }

        private void UncheckedShowPassword(object sender, RoutedEventArgs e)
        {
            passwordBox.Password = passwordTextBox.Text;
        }

        /// <summary>
        /// Only sets USBOnlySearch to true. Nothing in this handler resets it.
        /// </summary>
        private void USBDeviceOnlyClicked(object sender, RoutedEventArgs e)
        {
            viewModel.USBOnlySearch = true;
        }

        /// <summary>
        /// Enables network search for both device families and then stores the setting. Calls run
        /// in order, so if one throws, the later ones, including saving the setting, are skipped
        /// and only a log entry remains. DisbaleNetSearch is the same with false.
        /// </summary>
        private void EnableNetSearch(object sender, RoutedEventArgs e)
        {
            try
            {
                PMDevice.EnableDisableSearchForNetDevices(true, viewModel.GetLogger());
                WavelengthMeter.WavelengthMeter.EnableDisableSearchForNetDevices(true, viewModel.GetLogger());
                viewModel.SaveSearchNetDevicesSetting(true);
            }
            catch (Exception ex)
            {
                viewModel.GetLogger().SaveOnLogfile(ex.ToString());
            }
        }

        private void DisbaleNetSearch(object sender, RoutedEventArgs e)
        {
            try
            {
                PMDevice.EnableDisableSearchForNetDevices(false, viewModel.GetLogger());
                WavelengthMeter.WavelengthMeter.EnableDisableSearchForNetDevices(false, viewModel.GetLogger());
                viewModel.SaveSearchNetDevicesSetting(false);
            }
            catch (Exception ex)
            {
                viewModel.GetLogger().SaveOnLogfile(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the popup that explains the network-mask choice.
        /// </summary>
        private void OpenNetMaskInfo(object sender, RoutedEventArgs e)
        {
            NetMaskInfo.IsOpen = true;
        }

        private void netMasks_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                string selectedMask = netMasks.SelectedValue.ToString();
                string netmask = selectedMask;
                if (selectedMask.Contains(":"))
                {
                    int indexFrom = selectedMask.IndexOf(":") + 1;
                    netmask = selectedMask.Substring(indexFrom, selectedMask.Length - indexFrom).Trim();
                }
                PMDevice.SetNetMaskSearchForNetDevices(netmask, viewModel.GetLogger());
            }
            catch (Exception ex)
            {
                viewModel.GetLogger().SaveOnLogfile(ex.ToString());
            }
        }

        private string GetSCPIDocument(string type)
        {
            string str = "";
            try
            {
                string str1 = type.ToLower();
                var files = Directory.GetFiles(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "//SCPI");
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        string filename = System.IO.Path.GetFileNameWithoutExtension(file).ToLower();
                        if (str1.StartsWith("erm") && filename.StartsWith("erm"))
                        {
                            str = file;
                            break;
                        }
                        if (str1.StartsWith("spcnt") && filename.StartsWith("spcnt"))
                        {
                            str = file;
                            break;
                        }
                        if (str1.StartsWith("pax") && filename.StartsWith("pax"))
                        {
                            str = file;
                            break;
                        }
                        // For the "pm1" and "pm6" families, the type must contain the whole file
                        // name, and 'e' must agree. A type containing 'e' matches only file names
                        // ending in 'e', and a type without 'e' matches only names that do not end
                        // in 'e'. For example, type "pm1xyz" matches file "pm1xy" but not
                        // "pm1xye".
                        if (str1.StartsWith("pm1") && filename.StartsWith("pm1"))
                        {
                            if (str1.Contains(filename))
                            {
                                if ((str1.Contains("e") && filename.EndsWith("e")) ||
                                (!str1.Contains("e") && !filename.EndsWith("e")))
                                {
                                    str = file;
                                    break;
                                }
                            }
                        }
                        if (str1.StartsWith("pm6") && filename.StartsWith("pm6"))
                        {
                            if (str1.Contains(filename))
                            {
                                if ((str1.Contains("e") && filename.EndsWith("e")) ||
                                (!str1.Contains("e") && !filename.EndsWith("e")))
                                {
                                    str = file;
                                    break;
                                }
                            }
                        }
                        if (str1.StartsWith("pm4") && filename.StartsWith("pm4"))
                        {
                            str = file;
                            break;
                        }
                        if (str1.StartsWith("pm5") && filename.ToLower().StartsWith("pm5"))
                        {
                            str = file;
                            break;
                        }
                       
                    }
                }
                // Backslashes become forward slashes so the path forms a valid file URI for the
                // Uri constructor in MaximizeTerminal.
                if (!String.IsNullOrEmpty(str))
                {
                    str = "file:///" + str;
                    str = str.Replace('\\', '/');
                }
            }
            catch (Exception ex)
            {
                viewModel.GetLogger().SaveOnLogfile("GetSCPIDocument : " + ex.ToString());
            }
            return str;
        }

        /// <summary>
        /// Forwards to the view model, which owns the network device history.
        /// </summary>
        private void ClearLastNetworkDevicesHistory(object sender, RoutedEventArgs e)
        {
            viewModel.ClearNetworkDevicesHistory();
        }

        /// <summary>
        /// Asks the view model to identify the bound device, only when CanIdentify is true. It uses
        /// the same password prompt and cancel rules as connecting.
        /// </summary>
        private void OnIdentify(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.DataContext != null && btn.DataContext is ThorlabsDeviceInfo)
            {
                var devInfo = btn.DataContext as ThorlabsDeviceInfo;
                if (devInfo != null && devInfo.CanIdentify)
                {
                    var resourceName = devInfo.ResourceName;
                    if (devInfo.ResourceName.StartsWith("TCPIP") && devInfo.NeedsKey)
                    {
                        Tuple<string, bool> password = CreateLANEncryptionPasswordWindow();
                        string strPassword = password.Item1;
                        if (password.Item2) //canceled
                        {
                            return;
                        }
                        if (!string.IsNullOrEmpty(strPassword))
                        {
                            resourceName = resourceName + ";" + strPassword;
                        }
                    }
                    viewModel?.IdentifyDevice(devInfo, resourceName);
                }
            }
        }
        #endregion

    }
}

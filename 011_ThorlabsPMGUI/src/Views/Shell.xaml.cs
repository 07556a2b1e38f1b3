using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using MahApps.Metro.Controls;
using Prism.Events;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Services;
using Thorlabs.PMGUI.ViewModels;

namespace Thorlabs.PMGUI.Views
{
    /// <summary>
    /// Interaction logic for Shell.xaml: the main window with the regions MainTabRegion and MainDialog.
    /// </summary>
    public partial class Shell : MetroWindow
    {
        private readonly ShellManager shellManager;
        private readonly IEventAggregator eventAggregator;
        private bool closeRequested = false;
        private bool closePermitted = false;

        public Shell(ShellManager shellManager, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            this.shellManager = shellManager;
            this.eventAggregator = eventAggregator;
            this.DataContext = shellManager;

            eventAggregator.GetEvent<UpdateSettings>().Subscribe(UpdateShellSettings);
            eventAggregator.GetEvent<ClosePermission>().Subscribe(ClosePermissionMethod);
            eventAggregator.GetEvent<EnableMonitoringTab>().Subscribe(EnableMonitoringTabMethod);
            eventAggregator.GetEvent<SelectMainTab>().Subscribe(SelectMainTabMethod);
        }

        /// <summary>
        /// Takes the ShellSettings out of a single setting or the whole loaded list, and applies its window size,
        /// position and state.
        /// </summary>
        public void UpdateShellSettings(object settings)
        {
            ShellSettings s = settings as ShellSettings;
            if (settings is List<object>)
            {
                foreach (object item in settings as List<object>)
                {
                    if (item is ShellSettings)
                    {
                        s = item as ShellSettings;
                        break;
                    }
                }
            }
            if (s == null)
                return;

            shellManager.settings = s;
            Height = s.WindowHeight;
            Width = s.WindowWidth;
            Top = s.WindowTop;
            Left = s.WindowLeft;
            WindowState = s.WindowState;
        }

        /// <summary>
        /// The tab of the Monitoring module is usable only while a device is connected.
        /// </summary>
        public void EnableMonitoringTabMethod(bool enable)
        {
            foreach (object view in MainTab.Items)
            {
                if (view.GetType().Name == "MonitoringMainView" && MainTab.ItemContainerGenerator.ContainerFromItem(view) is UIElement tab)
                    tab.IsEnabled = enable;
            }
        }

        /// <summary>
        /// The Monitoring tab's "add devices" button brings up the Devices tab, the first one.
        /// </summary>
        public void SelectMainTabMethod()
        {
            MainTab.SelectedIndex = 0;
        }

        /// <summary>
        /// The first close stores the window settings and asks the modules to close (CloseApplication); the
        /// window closes once the DeviceManager has closed the devices and grants ClosePermission.
        /// </summary>
        private void Shell_Closing(object sender, CancelEventArgs e)
        {
            if (closePermitted)
                return;
            e.Cancel = true;
            if (closeRequested)
                return;
            closeRequested = true;

            Rect bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            shellManager.settings.WindowHeight = bounds.Height;
            shellManager.settings.WindowWidth = bounds.Width;
            shellManager.settings.WindowTop = bounds.Top;
            shellManager.settings.WindowLeft = bounds.Left;
            shellManager.settings.WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
            eventAggregator.GetEvent<SaveSettings>().Publish(shellManager.settings);

            eventAggregator.GetEvent<CloseApplication>().Publish();
        }

        /// <summary>
        /// Published from the DeviceManager's loop task, so the window is closed on the UI thread.
        /// </summary>
        public void ClosePermissionMethod()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                shellManager.SaveApplicationSettings();
                closePermitted = true;
                Close();
            }));
        }

        /// <summary>
        /// USBEventManager registers the window for device notifications; plugged in and removed USB devices are
        /// published as Found and Lost with their resource name.
        /// </summary>
        private void Shell_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            USBEventManager.RegisterDeviceNotificationRecipient(source.Handle);
            source.AddHook(DeviceChanged);
        }

        private IntPtr DeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int eventID = wParam.ToInt32();
            if (msg == USBEventManager.DeviceChangedEventTypeID && lParam != IntPtr.Zero
                && (eventID == USBEventManager.DeviceArrivedEventID || eventID == USBEventManager.DeviceRemovedEventID))
            {
                USBEventManager.DevBroadcast broadcast = new USBEventManager.DevBroadcast();
                Marshal.PtrToStructure(lParam, broadcast);
                if (broadcast.DeviceType == USBEventManager.DeviceInterfaceID)
                {
                    USBEventManager.DevBroadcastDeviceinterface_1 deviceInterface = new USBEventManager.DevBroadcastDeviceinterface_1();
                    Marshal.PtrToStructure(lParam, deviceInterface);
                    string resrcName = ToResourceName(new string(deviceInterface.Name).Split('\0')[0]);
                    if (eventID == USBEventManager.DeviceArrivedEventID)
                        eventAggregator.GetEvent<Found>().Publish(resrcName);
                    else
                        eventAggregator.GetEvent<Lost>().Publish(resrcName);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// "\\?\USB#VID_1313&amp;PID_8078#P0001234#{guid}" gives "USB0::0x1313::0x8078::P0001234::INSTR", the
        /// form the device searchers give; any other name is passed on as it is.
        /// </summary>
        public static string ToResourceName(string devicePath)
        {
            string[] parts = devicePath.Split('#');
            if (parts.Length < 3)
                return devicePath;
            string[] ids = parts[1].Split('&');
            if (ids.Length < 2 || !ids[0].StartsWith("VID_", StringComparison.OrdinalIgnoreCase) || !ids[1].StartsWith("PID_", StringComparison.OrdinalIgnoreCase))
                return devicePath;
            return "USB0::0x" + ids[0].Substring(4) + "::0x" + ids[1].Substring(4) + "::" + parts[2] + "::INSTR";
        }
    }
}

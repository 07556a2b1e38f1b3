using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Thorlabs.PMGUI.Devices.ViewModels;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for DevicesListView.xaml: the list of connected devices, where a device is
    /// selected, renamed, switched between its sensors and disconnected.
    /// </summary>
    public partial class DevicesListView : UserControl
    {
        private readonly DevicesViewManager viewModel;

        public DevicesListView(DevicesViewManager viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
            viewModel.ConnectedDevices.CollectionChanged += ConnectedDevicesChanged;
        }

        /// <summary>
        /// A newly connected device takes its place in the order of the last run; the order is
        /// then kept for the next auto-connect. The move waits for the dispatcher, because the
        /// collection can't change inside its own change event.
        /// </summary>
        private void ConnectedDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                List<string> order = viewModel.ConnectedDevices.Select(d => d.ResourceName).ToList();
                viewModel.SortConnectedDevices(order);
                for (int i = 0; i < order.Count; i++)
                {
                    int from = viewModel.ConnectedDevices.ToList().FindIndex(d => d.ResourceName.Equals(order[i]));
                    if (from > i)
                        viewModel.ConnectedDevices.Move(from, i);
                }
                viewModel.SortAutoConnectedDevicesList();
            }));
        }

        private void ShowConnectionPanel(object sender, RoutedEventArgs e)
        {
            viewModel.ConnectNewDevices = true;
            viewModel.FireDeviceChangeRequest(string.Empty);
        }

        /// <summary>
        /// The button shows the device's IsSelected, which follows the device change; a click only
        /// asks for it. While a device change runs (until DeviceChangeEnd), further clicks are
        /// ignored.
        /// </summary>
        private void SelectDevice(object sender, RoutedEventArgs e)
        {
            var device = (sender as FrameworkElement)?.DataContext as DeviceInfo;
            (sender as ToggleButton)?.SetCurrentValue(ToggleButton.IsCheckedProperty, device?.IsSelected);
            if (device == null || viewModel.BlockAutoDevSelection)
                return;
            viewModel.BlockAutoDevSelection = true;
            viewModel.ConnectNewDevices = false;
            viewModel.FireDeviceChangeRequest(device.ResourceName);
        }

        private void SelectSensor1(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is DeviceInfo device)
                viewModel.FireSensorChangeRequest(new Tuple<string, string>(device.ResourceName, device.SensorSerialNumber));
        }

        private void SelectSensor2(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is DeviceInfo device)
                viewModel.FireSensorChangeRequest(new Tuple<string, string>(device.ResourceName, device.SensorSerialNumber2));
        }

        private void SelectDualSensor(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is DeviceInfo device)
                viewModel.FireDualSensorRequest(device.ResourceName);
        }

        private void DisconnectDevice(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is DeviceInfo device)
                viewModel.FireDisconnectRequest(device.ResourceName);
        }

        private void NameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                RenameDevice(sender as TextBox);
        }

        private void NameLostFocus(object sender, RoutedEventArgs e)
        {
            RenameDevice(sender as TextBox);
        }

        /// <summary>
        /// A new name that another connected device already has is refused and the old one shown
        /// again. A device that supports it also gets the name written to it.
        /// </summary>
        private void RenameDevice(TextBox nameBox)
        {
            var device = nameBox?.DataContext as DeviceInfo;
            if (device == null)
                return;
            string newName = nameBox.Text.Trim();
            if (string.IsNullOrEmpty(newName) || newName.Equals(device.DeviceCustomName) || !viewModel.ProofNewNameOfDevice(device, newName))
            {
                nameBox.Text = device.DeviceCustomName;
                return;
            }
            viewModel.FireDeviceCustomNameChanged(device.DeviceCustomName, newName, device.DeviceColor.Color, device.SupportSetName);
        }
    }
}

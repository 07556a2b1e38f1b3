using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.Monitoring.ViewModels;

namespace Thorlabs.PMGUI.Monitoring.Views
{
    /// <summary>
    /// Interaction logic for TableConfigurationView.xaml: the parameters of every connected device, to be picked
    /// for the table, and the device names, to be renamed.
    /// </summary>
    public partial class TableConfigurationView
    {
        private readonly Configurator viewModel;

        public TableConfigurationView(Configurator viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("Configurator parameter has no valid object.");
            }

            this.InitializeComponent();

            this.DataContext = viewModel;
            this.viewModel = viewModel;
        }

        /// <summary>
        /// A ticked parameter joins the table. While the configurator itself re-selects the parameters of the
        /// monitoring info, it publishes nothing.
        /// </summary>
        private void AddMeasurement(object sender, RoutedEventArgs e)
        {
            AvailableMeasurement measurement = (sender as CheckBox).DataContext as AvailableMeasurement;
            if (measurement != null)
            {
                this.viewModel.AddToTableData(measurement);
            }
        }

        /// <summary>
        /// An unticked parameter leaves the table; the configurator publishes the removal of the row that shows it.
        /// </summary>
        private void RemoveMeasurement(object sender, RoutedEventArgs e)
        {
            AvailableMeasurement measurement = (sender as CheckBox).DataContext as AvailableMeasurement;
            if (measurement != null)
            {
                this.viewModel.RemoveFromTableData(new DisplayedMeasurement
                {
                    DeviceName = measurement.DeviceName,
                    DeviceClass = measurement.DeviceClass,
                    DeviceMode = measurement.DeviceMode,
                    ParameterName = measurement.ParameterName,
                    Unit = measurement.Unit
                });
            }
        }

        /// <summary>
        /// A new name that another device already uses is refused and the box shows the old name again; any
        /// other new name goes to every view through the configurator.
        /// </summary>
        private void RenameDevice(object sender, RoutedEventArgs e)
        {
            TextBox nameBox = sender as TextBox;
            AvailableDevice device = nameBox.DataContext as AvailableDevice;
            if (device == null || nameBox.Text.Equals(device.DeviceName))
            {
                return;
            }

            if (this.viewModel.ProofNewNameOfDevice(device, nameBox.Text))
            {
                this.viewModel.FireDeviceCustomNameChanged(device.DeviceName, nameBox.Text);
            }
            else
            {
                nameBox.Text = device.DeviceName;
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.Monitoring.ViewModels;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring.Views
{
    /// <summary>
    /// Interaction logic for LoggingConfigurationView.xaml: starts and stops the long-term logging and holds its
    /// file, format, interval and stop-condition settings.
    /// </summary>
    public partial class LoggingConfigurationView
    {
        private readonly MeasurementLoggerManager viewModel;

        public LoggingConfigurationView(MeasurementLoggerManager viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("MeasurementLoggerManager parameter has no valid object.");
            }

            this.InitializeComponent();

            this.DataContext = viewModel;
            this.viewModel = viewModel;
        }

        private void StartLogging(object sender, RoutedEventArgs e)
        {
            this.viewModel.RequestToStartLoggingMethod(true);
        }

        /// <summary>
        /// Unblocking the monitoring info ends the logging loop after its current sample.
        /// </summary>
        private void StopLogging(object sender, RoutedEventArgs e)
        {
            this.viewModel.StopLTM();
        }

        private void ChooseFolder(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = this.viewModel.Settings.Folder })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.viewModel.Settings.Folder = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The chosen delimiter and decimal separator become the settings' own list entries and are sent to the
        /// other views; choosing the entry the settings already hold sends nothing.
        /// </summary>
        private void CSVFormatChanged(object sender, SelectionChangedEventArgs e)
        {
            StringKeyValue delimiter = this.DelimiterBox.SelectedItem as StringKeyValue;
            StringKeyValue decimalSeparator = this.DecimalSeparatorBox.SelectedItem as StringKeyValue;
            if (delimiter == null || decimalSeparator == null
                || (delimiter == this.viewModel.Settings.ChosenDelimiter && decimalSeparator == this.viewModel.Settings.DecimalSeparator))
            {
                return;
            }

            this.viewModel.Settings.ChosenDelimiter = delimiter;
            this.viewModel.Settings.DecimalSeparator = decimalSeparator;
            this.viewModel.SendNewCSVFormat();
        }
    }
}

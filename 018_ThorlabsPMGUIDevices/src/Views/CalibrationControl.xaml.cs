using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.BaseDevice;
using Prism.Events;
using Prism.Regions;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for CalibrationControl.xaml
    /// </summary>
    public partial class CalibrationControl : UserControl, ICleanControl
    {

        /// <summary>
        /// Viewmodel for Calibrationcontrol.
        /// </summary>
        private Powermeter.UserCalibration viewModel;

        /// <summary>
        /// Regionmanager for region support.
        /// </summary>
        private IRegionManager regionManager;

        /// <summary>
        /// Eventaggregator for WPF subscribe/publish events.
        /// </summary>
        private IEventAggregator eventAggregator;

        /// <summary>
        /// Logger for logging on file and application output.
        /// </summary>
        private IMessenger logger;

        /// <summary>
        /// The filter position to set for the new calibration data.
        /// </summary>
        private int filterPosition;

        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="viewModel">The viewmodel belonged to this view.</param>
        /// <param name="regionManager">The regionmanager which holds the region for this view.</param>
        /// <param name="eventAggregator">The eventaggregator to subscribe respective publish events.</param>
        /// <param name="logger">The logger, to send messages for the devicemonitor.</param>
        public CalibrationControl(object viewModel, IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            InitializeComponent();
            this.DataContext = viewModel;
            this.viewModel = viewModel as Powermeter.UserCalibration;
            // The filter position is copied once here, so a later change on the viewmodel is not
            // seen by this control.
            this.filterPosition = this.viewModel.FilterPosition;
            // The stored calibration type is used as a localization key, so the label shows its
            // translated text.
            DisplayType.Content = LocalizationProvider.GetLocalizedValue(this.viewModel.CalibrationType);
        }

        private void OpenCalDlg(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click creates a new panel bound to the same viewmodel; the panel removes
                // itself from the region when it closes.
                CalibrationPanel dlg = new CalibrationPanel(this.viewModel, regionManager, eventAggregator, logger);
                this.regionManager.Regions["MainDialog"].Add(dlg);
                this.regionManager.Regions["MainDialog"].Activate(dlg);
            }
            catch(Exception ex)
            {
                // Failures, such as a missing "MainDialog" region, are only logged and no panel
                // opens.
                logger?.SaveOnLogfile("OpenCalDlg : " + ex.ToString());
            }
        }

        /// <summary>
        /// Releases bindings and references so the control can be collected; it must not be used
        /// after this call.
        /// </summary>
        public void Free()
        {
            System.Windows.Data.BindingOperations.ClearAllBindings(this);
            this.viewModel = null;
            this.DataContext = null;
            this.regionManager = null;
            this.eventAggregator = null;
            this.logger = null;
        }
    }
}

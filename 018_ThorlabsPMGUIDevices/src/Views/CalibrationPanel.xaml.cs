/*
 * Lets the user switch the connected powermeter sensor between factory and user calibration, or
 * run the calibration wizard and store its measured steps as a new user calibration with a PDF
 * protocol. The constructor picks the stored calibration that matches the sensor and filter
 * position, sets up the chart for the sensor kind, subscribes to the Connected event and starts a
 * one-second timer. While the stopwatch is idle, each tick only checks for a disconnect;
 * ApplyClick or Save starts the stopwatch, and the panel then closes after the wait time or as
 * soon as the same sensor reconnects. ClosePanel is the shared teardown path for every exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.BaseDevice;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq.Expressions;
using System.Globalization;
using Prism.Events;
using Prism.Regions;
using System.IO;
using System.Windows.Interop;
using Thorlabs.PMGUI.SharedResources;
using System.Linq;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Interaction logic for CalibrationPanel.xaml
    /// </summary>
    public partial class CalibrationPanel : UserControl
    {
        #region - Member -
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
        /// Viemodel belonged to this view.
        /// </summary>
        private Powermeter.UserCalibration viewModel;

        /// <summary>
        /// Subscription token for powermeter disconnected event.
        /// </summary>
        private SubscriptionToken connectedToken;

        /// <summary>
        /// Timer which closes this panel (first after applying the selected calibration.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Counts the time for closing this panel.
        /// </summary>
        private Stopwatch watcher;

        /// <summary>
        /// The serial number of the connected sensor to this panel.
        /// </summary>
        private string sensorSerialNumber = string.Empty;

        /// <summary>
        /// Saves the current multiculture setting.
        /// </summary>
        private System.Globalization.CultureInfo currentCulture;

        /// <summary>
        /// The wavelength to be reset after the calibration.
        /// </summary>
        private double initialWavelength = 600;

        /// <summary>
        /// The seconds to wait for the completion of the Apply to Device.
        /// </summary>
        private int secondsToWaitAfterApplyCalibration = 30;

        /// <summary>
        /// The filter position to set for the new calibration data.
        /// </summary>
        private int filterPosition;
        #endregion
        #region - Constructor -
        /// <summary>
        /// Constructor of this class.
        /// </summary>
        /// <param name="viewModel">The viewmodel belonged to this view.</param>
        /// <param name="regionManager">The regionmanager which holds the region for this view.</param>
        /// <param name="eventAggregator">The eventaggregator to subscribe respective publish events.</param>
        /// <param name="logger">The logger, to send messages for the devicemonitor.</param>
        public CalibrationPanel(object viewModel, IRegionManager regionManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            InitializeComponent();
            this.DataContext = viewModel;
            this.viewModel = viewModel as Powermeter.UserCalibration;
            this.filterPosition = this.viewModel.FilterPosition;
            // The token is kept so ClosePanel can unsubscribe; without that, a later Connected
            // event could still run ClosePanel on a panel already removed from the region.
            this.connectedToken = this.eventAggregator.GetEvent<Contracts.Events.Connected>().Subscribe(this.ConnectedEvent);
            this.currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Save writes this wavelength back to the sensor before it stores the new calibration.
            this.initialWavelength = this.viewModel.PowerMeter.Sensor.Wavelength.Value;
            this.timer = new DispatcherTimer();
            this.timer.Tick += new EventHandler(this.DispatcherTimerTick);
            // The timer fires every 1000 ms, so the close delay is only accurate to a second; with
            // a 30-second wait the panel closes on the first tick at or after 30 s.
            this.timer.Interval = new System.TimeSpan(0, 0, 0, 0, 1000);
            this.watcher = new Stopwatch();

            // Only the first stored calibration with the same sensor serial number and filter
            // position is used, because of the break. It is copied into ActualUserCalibration. If
            // none matches, ActualUserCalibration keeps its earlier value.
            foreach (Powermeter.SensorCal itemCalibration in this.viewModel.UserCalibrations)
            {
                if ((itemCalibration.Serialnumber.Equals(this.viewModel.PowerMeter.Sensor.SerialNumber)) && (itemCalibration.FilterPosition == this.filterPosition))
                {
                    this.viewModel.ActualUserCalibration = new Powermeter.SensorCal(itemCalibration);
                    if (this.viewModel.ActualUserCalibration.State)
                    {
                        // An active stored calibration (State true) marks the sensor as running on
                        // user calibration, which decides the radio button below and the switch
                        // direction in ApplyClick.
                        this.viewModel.CalibrationType = Powermeter.UserCalibration.TypeUser;
                    }
                    break;
                }
            }
            // The radio buttons mirror CalibrationType; if it equals neither type constant, both
            // stay unchecked and ApplyClick will just close the panel.
            this.factoryChecked.IsChecked = this.viewModel.CalibrationType.Equals(Powermeter.UserCalibration.TypeFactory) ? true : false;
            this.userChecked.IsChecked = this.viewModel.CalibrationType.Equals(Powermeter.UserCalibration.TypeUser) ? true : false;

            // Both x axes are limited to the sensor's valid wavelength range, so either chart
            // variant shows the same span.
            this.xAxisPos.MinimumValue = this.viewModel.PowerMeter.Sensor.Wavelength.LowerBound;
            this.xAxisPos.MaximumValue = this.viewModel.PowerMeter.Sensor.Wavelength.UpperBound;
            this.xAxisPosAlgo.MinimumValue = this.viewModel.PowerMeter.Sensor.Wavelength.LowerBound;
            this.xAxisPosAlgo.MaximumValue = this.viewModel.PowerMeter.Sensor.Wavelength.UpperBound;

            // Thermopile, pyro and four-quadrant sensors show the algo series and its axis. All
            // other sensors show the normal series. In both branches exactly one series, with its
            // axis, labels and tooltip, is visible.
            if ((this.viewModel.PowerMeter.Sensor is Powermeter.Thermopile) || (this.viewModel.PowerMeter.Sensor is Powermeter.Pyro) || (this.viewModel.PowerMeter.Sensor is Powermeter.FourQuadrant))
            {
                this.normalSeries.Visibility = Visibility.Collapsed;
                this.xAxisPos.Visibility = Visibility.Collapsed;
                this.xAxisPos.LabelSettings.Visibility = Visibility.Collapsed;
                this.normalSeries.ShowDefaultTooltip = false;
                this.algoSeries.Visibility = Visibility.Visible;
                this.xAxisPosAlgo.Visibility = Visibility.Visible;
                this.xAxisPosAlgo.LabelSettings.Visibility = Visibility.Visible;
                this.algoSeries.ShowDefaultTooltip = true;
            }
            else
            {
                this.normalSeries.Visibility = Visibility.Visible;
                this.xAxisPos.Visibility = Visibility.Visible;
                this.xAxisPos.LabelSettings.Visibility = Visibility.Visible;
                this.normalSeries.ShowDefaultTooltip = true;
                this.algoSeries.Visibility = Visibility.Collapsed;
                this.xAxisPosAlgo.Visibility = Visibility.Collapsed;
                this.xAxisPosAlgo.LabelSettings.Visibility = Visibility.Collapsed;
                this.algoSeries.ShowDefaultTooltip = false;
            }
            this.calibrationWizard.SetLogger(logger);
            // The wizard's save event feeds Save. Its close event clears the wizard's logger first
            // and then runs the normal teardown.
            this.calibrationWizard.SaveEvent += new EventHandler((s, e) =>
            {
                this.Save();
            });
            this.calibrationWizard.CloseEvent += new EventHandler((s, e) =>
            {
                this.calibrationWizard?.ClearLogger();
                this.ClosePanel();
            });
            // The timer runs from the start, so a disconnect closes the panel even before anything
            // is applied.
            this.timer.Start();
        }
        #endregion
        #region - Methods -

        /// <summary>
        /// Timer tick event for this class.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            // The stopwatch picks the mode. Once Apply or Save has started it, only the elapsed
            // wait time counts and the disconnect check is skipped, because the device may drop
            // while it takes the new calibration.
            if (this.watcher.IsRunning)
            {
                if (this.watcher.Elapsed.TotalSeconds >= this.secondsToWaitAfterApplyCalibration)
                {
                    this.ClosePanel();
                }
            }
            else if (!this.viewModel.PowerMeter.IsConnected())
            {
                this.ClosePanel();
            }
        }

        /// <summary>
        /// Subscription handler for connected event.
        /// </summary>
        /// <param name="dev">Reconnected device.</param>
        private void ConnectedEvent(object dev)
        {
            // The work goes through Common.FireActionOnUI at normal dispatcher priority because
            // closing touches the panel and the region.
            Common.FireActionOnUI(() =>
            {
                Powermeter.PMDevice dev1 = dev as Powermeter.PMDevice;
                if (dev1 != null)
                {
                    // sensorSerialNumber is set only by ApplyClick and Save. A reconnect of that
                    // sensor's device therefore ends the wait early instead of waiting out the
                    // stopwatch.
                    if (dev1.Sensor.SerialNumber.Equals(this.sensorSerialNumber))
                    {
                        this.ClosePanel();
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Gets called when this panel should be closed.
        /// </summary>
        private void ClosePanel()
        {
            // Teardown order: stop live measurement, stop the timer, unsubscribe, leave the
            // region, then drop references. The empty catch keeps a failing step from escaping the
            // event handlers that call this. The null checks let a repeated call skip
            // unsubscribing and region removal.
            try
            {
                this.calibrationWizard?.StopLiveMeasurement();
                this.timer.Stop();
                if (this.connectedToken != null)
                {
                    this.eventAggregator?.GetEvent<Contracts.Events.Connected>().Unsubscribe(this.connectedToken);
                }
                if (this.regionManager != null)
                {
                    this.regionManager.Regions["MainDialog"].Remove(this);
                }
                this.connectedToken = null;
                this.DataContext = null;
                this.regionManager = null;
                this.eventAggregator = null;
                this.logger = null;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets called when 'APPLY TO DEVICE' is clicked.
        /// Applies the selected calibration to sensor and close this panel.
        /// </summary>
        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            // Apply only acts when the checked radio differs from the current type. For example,
            // CalibrationType is TypeFactory and userChecked is checked, so isValid is true and
            // SetSensorUserCalibration runs. Picking the type already in use, having no
            // ActualUserCalibration, or having an empty serial number just closes the panel.
            try
            {
                if ((this.viewModel.ActualUserCalibration != null) && !string.IsNullOrEmpty(this.viewModel.ActualUserCalibration.Serialnumber))
                {
                    bool isValid = false;
                    if (this.viewModel.CalibrationType.Equals(Powermeter.UserCalibration.TypeFactory))
                    {
                        if ((bool)this.userChecked.IsChecked)
                        {
                            isValid = true;
                        }
                    }
                    if (this.viewModel.CalibrationType.Equals(Powermeter.UserCalibration.TypeUser))
                    {
                        if ((bool)this.factoryChecked.IsChecked)
                        {
                            isValid = true;
                        }
                    }
                    if (isValid)
                    {
                        this.WaitPanel.Visibility = Visibility.Visible;
                        // A device named "PM103E" gets a 5-second wait and its own message. Any
                        // other device waits 30 seconds.
                        if (!string.IsNullOrEmpty(this.viewModel.PowerMeter.Name) && this.viewModel.PowerMeter.Name.Equals("PM103E"))
                        {
                            this.secondsToWaitAfterApplyCalibration = 5;
                            this.waitPanelMessage.Text = LocalizationProvider.GetLocalizedValue("CalibrationTypeChangedPM103E");
                        }
                        else
                        {
                            this.secondsToWaitAfterApplyCalibration = 30;
                            this.waitPanelMessage.Text = LocalizationProvider.GetLocalizedValue("CalibrationTypeChanged");
                        }

                        // The serial number is stored before the device is changed, so
                        // ConnectedEvent can recognise this sensor when it reconnects.
                        this.sensorSerialNumber = this.viewModel.PowerMeter.Sensor.SerialNumber;
                        if ((bool)this.factoryChecked.IsChecked)
                        {
                            this.viewModel.SetSensorFactoryCalibration(this.viewModel.ActualUserCalibration.Index);
                        }
                        else
                        {
                            this.viewModel.SetSensorUserCalibration(this.viewModel.ActualUserCalibration.Index);
                        }
                        // Starting the stopwatch switches DispatcherTimerTick into countdown mode.
                        this.watcher.Start();
                        this.timer.Start();
                    }
                    else
                    {
                        this.ClosePanel();
                    }
                }
                else
                {
                    this.ClosePanel();
                }
            }
            catch (Exception ex)
            {
                // On failure the wait overlay is hidden and the error is logged and shown. The
                // panel stays open, so the user can retry or cancel.
                this.WaitPanel.Visibility = Visibility.Collapsed;
                this.logger?.SaveOnLogfile("apply calibration failed: " + ex.Message);
                MessageBox.Show(System.Windows.Application.Current.MainWindow, ex.Message, "Optical Parameter Monitor", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Gets called when 'CLOSE' is clicked.
        /// Closes this panel.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.ClosePanel();
        }

        /// <summary>
        /// Gets called when start calibration button is pressed.
        /// </summary>
        private void PerformCalibration(object sender, RoutedEventArgs e)
        {
            // This opens the wizard, loads the stored user calibration data and starts live
            // measurement. ClosePanel stops that measurement again.
            if (this.viewModel != null)
            {
                this.calibrationWizard.Visibility = System.Windows.Visibility.Visible;
                this.calibrationWizard.LoadUserCalData();
                this.calibrationWizard.StartLiveMeasurement();
            }
        }

        /// <summary>
        /// Gets called when 'Save' is clicked.
        /// Saves calibration data on device and export the data to xml file.
        /// </summary>
        private void Save()
        {
            // isEmpty stays true unless some step has Item5 false. An empty list or all-excluded
            // steps therefore aborts with a message box before anything is changed.
            bool isEmpty = true;
            foreach (var step in this.calibrationWizard.StepsToSave)
            {
                if (!step.Item5)
                {
                    isEmpty = false;
                    break;
                }
            }
            if (isEmpty)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, "There is no valid data to save.", "Optical Parameter Monitor", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // DataContext is the object passed to the constructor, so uCal is the same view model
            // unless DataContext has already been cleared.
            if (this.DataContext is Powermeter.UserCalibration)
            {
                Powermeter.UserCalibration uCal = this.DataContext as Powermeter.UserCalibration;
                uCal.PowerMeter.Sensor.SetWavelength(this.initialWavelength);
                // The first selected stored calibration becomes the template, with its correction
                // list emptied. If none is selected, the ActualUserCalibration chosen in the
                // constructor stays in place.
                foreach (Powermeter.SensorCal calData in uCal.UserCalibrations)
                {
                    if ((calData != null) && calData.Selected)
                    {
                        uCal.ActualUserCalibration = new Powermeter.SensorCal(calData);
                        uCal.ActualUserCalibration.FilterPosition = (ushort)this.filterPosition;
                        uCal.ActualUserCalibration.WavelenghtCorrFcts.Clear();
                        break;
                    }
                }

                if ((uCal.PowerMeter.Settings != null) && (!string.IsNullOrEmpty(this.calibrationWizard.autorName.Text)))
                {
                    (uCal.PowerMeter.Settings as Powermeter.PowermeterSettings).Author = this.calibrationWizard.autorName.Text;
                }

                this.calibrationWizard.Visibility = Visibility.Collapsed;
                this.WaitPanel.Visibility = Visibility.Visible;

                this.sensorSerialNumber = uCal.PowerMeter.Sensor.SerialNumber;

                // Clearing the list and setting the filter position again covers the case where no
                // entry was selected above.
                uCal.ActualUserCalibration.WavelenghtCorrFcts.Clear();
                uCal.ActualUserCalibration.FilterPosition = (ushort)this.filterPosition;
                uCal.ActualUserCalibration.Author = this.calibrationWizard.autorName.Text;
                System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-US");
                // The en-US culture gives English month abbreviations in the day-month-year
                // format, whatever the UI culture is.
                uCal.ActualUserCalibration.Date = DateTime.Now.ToString("dd-MMM-yyyy", cultureInfo);

                foreach (var step in this.calibrationWizard.StepsToSave)
                {
                    if (!step.Item5)
                    {
                        // Each kept step becomes a tuple in the order Item1, Item4, Item3, Item2
                        // of the step. Steps flagged in Item5 are skipped.
                        uCal.ActualUserCalibration.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(step.Item1, step.Item4, step.Item3, step.Item2));
                    }
                }
                // The list is sorted ascending by the first tuple value. Steps entered as 800, 500
                // and 650 are stored as 500, 650, 800.
                uCal.ActualUserCalibration.WavelenghtCorrFcts = uCal.ActualUserCalibration.WavelenghtCorrFcts.OrderBy(i => i.Item1).ToList();
                this.logger.SaveOnLogfile("reorder caldata");
                foreach (var item in uCal.ActualUserCalibration.WavelenghtCorrFcts)
                {
                    this.logger.SaveOnLogfile("cal data : " + item.ToString());
                }
                // The assembled calibration, with its filter position, author and date, is handed
                // to the view model for storing.
                uCal.AddNewUserCalibration(uCal.ActualUserCalibration);
                try
                {
                    // The protocol PDF goes to a fixed file under the user's Personal folder, and
                    // any earlier file there is deleted first. Failures here are swallowed, so the
                    // save still goes ahead.
                    string configDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    string pdfFile = configDir + "//Thorlabs//Optical Parameter Monitor//LastUserCalibration.pdf";
                    if (File.Exists(pdfFile))
                    {
                        File.Delete(pdfFile);
                    }
                    ViewModels.ProtocolCreator.ExportDataAsPDF(uCal, pdfFile, logger);
                }
                catch
                {
                }
                // This export runs outside the try, so an exception from it reaches the wizard's
                // SaveEvent handler and the stopwatch below is not started.
                ViewModels.ProtocolCreator.ExportDataAsPDF(uCal, null, this.logger);

                // From here the timer closes the panel once secondsToWaitAfterApplyCalibration has
                // passed (30 seconds unless an earlier Apply set it to 5), or sooner when the
                // sensor reconnects.
                this.watcher.Start();
            }
        }

        /// <summary>
        /// This is a second close handler and behaves like CancelClick.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            this.ClosePanel();
        }
        #endregion
    }
}

/*
 * Code-behind for the photon counter's statistics tab. It hides the settings popup on visibility
 * changes and chart clicks, and tells the view model whether this tab is selected. It also saves
 * the histogram to a CSV file through a save dialog. The folder chosen there is stored in
 * SelectedDirectoryPath and becomes the default next time. A playing scope is paused while the
 * dialog is open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
using static System.String;

namespace Thorlabs.PMGUI.SPCNTStatistics.Views
{
    /// <summary>
    /// Interaction logic for SPCNTStatisticsView.xaml: the histogram and statistic cards of the
    /// selected photon counter, the SPCNT twin of WavelengthMeterStatisticsView.
    /// </summary>
    public partial class SPCNTStatisticsView : StatisticsScopeCommonControl
    {
        /// <summary>
        /// The title string
        /// </summary>
        private string titleString = "Statistics";

        public SPCNTStatisticsView(StatisticsScopeManagerInstanceSPCNT viewModel, IMessenger logger) :
            base(viewModel, logger)
        {
            InitializeComponent();
            Title = LocalizationProvider.GetLocalizedValue(titleString);
            // Hands the popup element to the inherited popupView field, then starts it hidden.
            popupView = PopupView;
            PopupView.Visibility = Visibility.Collapsed;

            // Re-localizes the title whenever the language dictionary changes.
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
            this.IsVisibleChanged += StatisticsViewIsVisibleChanged;
        }

        /// <summary>
        /// The settings popup is closed whenever visibility changes, and the view model is told
        /// whether this view is the selected tab of its parent TabControl.
        /// </summary>
        private void StatisticsViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closing an open popup also calls ComputeIntervalUpdate(false), as ChartMouseLeftDown
            // does.
            if (PopupView.Visibility == Visibility.Visible)
            {
                PopupView.Visibility = Visibility.Collapsed;
                viewModel?.ComputeIntervalUpdate(false);
            }

            // Only acts when the view is visible and hosted directly in a TabControl; the view
            // model is told whether this view is the selected item.
            if (Visibility == Visibility.Visible && Parent != null && Parent is TabControl)
            {
                viewModel.SelectStatView((Parent as TabControl).SelectedItem == this);
            }
        }

        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Title = LocalizationProvider.GetLocalizedValue(titleString);
        }

        /// <summary>
        /// Saves the histogram of the photon counter through CSVCreator.SaveHistogram; a running
        /// live histogram is paused while the dialog is open and resumed afterwards.
        /// </summary>
        private void SaveHistogramData(object sender, RoutedEventArgs e)
        {
            // Without a selected device there is nothing to save.
            if (viewModel.Source == null)
                return;
            var pause = false;
            try
            {
                // The pause only happens in Scope mode while playing; pause remembers it so the
                // end of the method can resume.
                if ((viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope) && viewModel.Playing)
                {
                    viewModel.Playing = false;
                    pause = true;
                }

                SaveFileDialog saveDialog = new SaveFileDialog();

                saveDialog.Filter = "Histogram files (*.csv)|*.csv";
                saveDialog.FileName = "sample";
                // Default folder is Documents\Thorlabs\Optical Parameter Monitor, replaced by the
                // last used folder when that folder still exists.
                var targetFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                                   "\\" + "Thorlabs" + "\\" + "Optical Parameter Monitor";

                if (!IsNullOrEmpty(viewModel.SelectedDirectoryPath))
                {
                    if (System.IO.Directory.Exists(viewModel.SelectedDirectoryPath))
                    {
                        targetFolder = viewModel.SelectedDirectoryPath;
                    }
                }

                // Created when missing so the dialog can open in it.
                if (!System.IO.Directory.Exists(targetFolder))
                    System.IO.Directory.CreateDirectory(targetFolder);

                // Stored before the dialog, so the folder is remembered even when the user
                // cancels.
                viewModel.SelectedDirectoryPath = targetFolder;

                saveDialog.InitialDirectory = targetFolder;

                if (saveDialog.ShowDialog() == true)
                {
                    // The folder of the chosen file becomes the default for the next save.
                    targetFolder = System.IO.Path.GetDirectoryName(saveDialog.FileName);
                    viewModel.SelectedDirectoryPath = targetFolder;
                    // The CSV format is only asked for when the settings are not hidden and no
                    // logging is running.
                    if (!viewModel.HideCSVsettings)
                    {
                        if (!viewModel.LoggingStarted)
                        {
                            SelectCSVFormat();
                        }
                    }

                    // Write errors are caught below and reported in a message box; the scope still
                    // resumes afterwards.
                    CSVCreator.SaveHistogram(saveDialog.FileName, viewModel, logger);
                }
            }
            catch (System.IO.PathTooLongException)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    LocalizationProvider.GetLocalizedValue("PathTooLong"),
                    LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    LocalizationProvider.GetLocalizedValue("CantWriteFile"),
                    LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Runs after success, cancel or a caught error; pause is only true if playback was
            // stopped above.
            if (viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope & pause)
                viewModel.Playing = pause;
        }

        /// <summary>
        /// Clicking the chart dismisses an open settings popup.
        /// </summary>
        private void ChartMouseLeftDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The same close step as on a visibility change.
            if (PopupView.Visibility == Visibility.Visible)
            {
                PopupView.Visibility = Visibility.Collapsed;
                viewModel?.ComputeIntervalUpdate(false);
            }
        }

        private void ClosePopUp(object sender, RoutedEventArgs e)
        {
            // Only hides the popup, without calling ComputeIntervalUpdate.
            PopupView.Visibility = Visibility.Collapsed;
        }
    }
}

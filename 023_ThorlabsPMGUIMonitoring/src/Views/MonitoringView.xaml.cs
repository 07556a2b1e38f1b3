/*
 * Code-behind for the monitoring table view: the constructor requires the MonitoringViewManager,
 * makes it the DataContext and hooks Loaded. The handlers request saved settings when the view
 * loads, save a table snapshot to a CSV file chosen in a dialog, open and close the TableSettings
 * popup, hide or show the full table by rearranging the enclosing grid, and snap font sizes after
 * a splitter drag, forwarding the work to the view model where it owns it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Thorlabs.PMGUI.Monitoring.ViewModels;

namespace Thorlabs.PMGUI.Monitoring.Views
{
    /// <summary>
    /// Class is used as interaction logic for MonitoringView.xaml.
    /// </summary>
    public partial class MonitoringView
    {
        #region Fields

        /// <summary>
        /// Used to hold the view model instance.
        /// </summary>
        private MonitoringViewManager viewModel;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor is used to load the components of this view.
        /// </summary>
        public MonitoringView(MonitoringViewManager viewModel)
        {
            // A null view model throws before InitializeComponent, so no controls are built.
            if (viewModel == null)
            {
                throw new ArgumentNullException("TablesViewManager parameter has no valid object.");
            }

            this.InitializeComponent();

            this.DataContext = viewModel;

            this.viewModel = viewModel;

            this.Loaded += this.MonitoringViewLoaded;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Used to initialize the view.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The received click event.</param>
        private void MonitoringViewLoaded(object sender, RoutedEventArgs e)
        {
            // StaysOpen on the TableSettings popup serves as a one-shot flag: saved settings are
            // requested only if it is still true when Loaded fires, and it is then cleared, so
            // later Loaded events skip the request.
            if (TableSettings.StaysOpen)
            {
                this.viewModel.RequestSavedSettings();
            }



            this.TableSettings.StaysOpen = false;

            // set width in model if window is not resized
            this.viewModel.WindowWidth = this.MaximalTable.ActualWidth;
            
        }

        private void SetWindowWidthInViewModel(object sender, RoutedEventArgs e)
        {
            // Same width copy as at load, keeping the view model's WindowWidth in step with
            // MaximalTable.
            this.viewModel.WindowWidth = this.MaximalTable.ActualWidth;
        }
        /// <summary>
        /// Used to save the table measurements shown in this view by clicking on the corresponding button.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The received click event.</param>
        public void SaveTableData(object sender, RoutedEventArgs e)
        {
            // The view model's snapshot step runs first; when it returns false no dialog is shown
            // and nothing is saved.
            if (!this.viewModel.SaveTableDataSnapshot())
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = "Table files (*.csv)|*.csv", FileName = "sample" };

            // The dialog starts in a subfolder of the user's Documents folder; CreateDirectory
            // builds any missing folders of that path, so InitialDirectory points at an existing
            // folder.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Thorlabs\\Optical Parameter Monitor";
            if (Directory.Exists(path))
            {
                saveFileDialog.InitialDirectory = path;
            }
            else
            {
                Directory.CreateDirectory(path);
                saveFileDialog.InitialDirectory = path;
            }

            // The file is written only when the user confirms the dialog.
            if ((bool)saveFileDialog.ShowDialog())
            {
                this.viewModel?.SaveTableDataSnapshotToCSVFile(saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// Handles the click on the configuration button.
        /// </summary>
        public void TableConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            this.TableSettings.IsOpen = true;
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            this.TableSettings.IsOpen = false;
        }

        /// <summary>
        /// Expects this view's parent to be a ContentControl inside a Grid with exactly four
        /// children in the order live view, splitter, configuration view, main content; with any
        /// other layout only MinimalTable is shown. Hiding narrows the live view to one column,
        /// hides the splitter and moves the configuration view to column 1 spanning two columns.
        /// </summary>
        private void HideTable(object sender, RoutedEventArgs e)
        {
            this.MinimalTable.Visibility = Visibility.Visible;
            // Grid lives inside this content control
            Grid parent = (this.Parent as ContentControl).Parent as Grid;
            if (parent != null && parent.Children.Count == 4)
            {
                ContentControl liveViewControl = parent.Children[0] as ContentControl;
                GridSplitter musContent = parent.Children[1] as GridSplitter;
                ContentControl confControl = parent.Children[2] as ContentControl;
                ContentControl mainCC = parent.Children[3] as ContentControl;
                Grid.SetColumnSpan(liveViewControl, 1);
                musContent.Visibility = Visibility.Hidden;
                Grid.SetColumn(confControl, 1);
                Grid.SetColumnSpan(confControl, 2);
            }
        }

        /// <summary>
        /// Reverses HideTable: the live view spans two columns again, the splitter is shown and the
        /// configuration view returns to column 2 with a span of one.
        /// </summary>
        private void ShowTable(object sender, RoutedEventArgs e)
        {
            this.MinimalTable.Visibility = Visibility.Hidden;

            Grid parent = (this.Parent as ContentControl).Parent as Grid;
            if (parent != null && parent.Children.Count == 4)
            {
                ContentControl liveViewControl = parent.Children[0] as ContentControl;
                GridSplitter musContent = parent.Children[1] as GridSplitter;
                ContentControl confControl = parent.Children[2] as ContentControl;
                ContentControl mainCC = parent.Children[3] as ContentControl;
                Grid.SetColumnSpan(liveViewControl, 2);
                musContent.Visibility = Visibility.Visible;
                Grid.SetColumn(confControl, 2);
                Grid.SetColumnSpan(confControl, 1);
            }
            if (this.viewModel != null)
            {
                // The four table column widths are reset to 130, 100, 80 and 60 units.
                this.viewModel.WidthColumnOne = new GridLength(130);
                this.viewModel.WidthColumnTwo = new GridLength(100);
                this.viewModel.WidthColumnThree = new GridLength(80);
                this.viewModel.WidthColumnFour = new GridLength(60);
            }


        }

        /// <summary>
        /// Turns a vertical splitter drag into a font-size step of one per 5 pixels, rounded down,
        /// then snaps the sum to 12, 18, 24 or 30. E.g. size 18 dragged 23 down: floor(4.6) = 4, 22
        /// is below 25, giving 24; size 18 dragged 12 up: floor(-2.4) = -3, 15 gives 18.
        /// </summary>
        private void dropSplitter(object sender, DragCompletedEventArgs e)
        {
            DisplayedMeasurement dm = (sender as GridSplitter).DataContext as DisplayedMeasurement;
            if (dm != null)
            {
                int change = (int)System.Math.Floor(e.VerticalChange / 5.0);
                int temp = dm.FontSize + change;
                if (temp < 14)
                {
                    dm.FontSize = 12;
                }
                else if (temp < 19)
                {
                    dm.FontSize = 18;
                }
                else if (temp < 25)
                {
                    dm.FontSize = 24;
                }
                else
                {
                    dm.FontSize = 30;
                }
            }

        }

        private void AddDevices(object sender, RoutedEventArgs e)
        {
            // Does nothing when there is no view model.
            this.viewModel?.OpenAddDevsSetup();
        }
        #endregion
    }
}

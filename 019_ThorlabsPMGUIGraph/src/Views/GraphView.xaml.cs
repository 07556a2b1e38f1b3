using System.Windows;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Graph.Views
{
    /// <summary>
    /// Interaction logic for GraphView.xaml
    /// </summary>
    public partial class GraphView : StatisticsScopeCommonControl
    {
        private string titleString = "Graph";

        public GraphView(StatisticsScopeManagerInstancePowermeter viewModel, IMessenger logger) :
            base(viewModel, logger)
        {
            InitializeComponent();
            this.Title = LocalizationProvider.GetLocalizedValue(titleString);
            this.IsVisibleChanged += GraphViewIsVisibleChanged;
            // Start, a new recording and Reset of the statistics tab (StatisticsScopeCommonControl) reset the zoom.
            this.viewModel.ResetChartZoom += (sender, e) => graphChart.WindowRect = new Rect(0, 0, 1, 1);
        }

        /// <summary>
        /// The manager fills CompressedData and CompressedDataPos only while the graph is selected,
        /// so the shown tab tells it so.
        /// </summary>
        private void GraphViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.viewModel.SelectGraphView((bool)e.NewValue);
        }

        /// <summary>
        /// Event to handle the Save button click: writes the graph trace as the statistics view writes its
        /// histogram, with the positions while a four-quadrant sensor shows positions.
        /// </summary>
        private void SaveScopeData(object sender, RoutedEventArgs e)
        {
            if (this.viewModel.Source == null)
                return;
            // The live graph is paused while saving and resumed afterwards.
            bool pause = this.viewModel.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope && this.viewModel.Playing;
            if (pause)
                this.viewModel.Playing = false;
            var saveDialog = new Microsoft.Win32.SaveFileDialog() { Filter = "CSV (*.csv)|*.csv", FileName = "sample" };
            if (System.IO.Directory.Exists(this.viewModel.SelectedDirectoryPath))
                saveDialog.InitialDirectory = this.viewModel.SelectedDirectoryPath;
            if (saveDialog.ShowDialog() == true)
            {
                this.viewModel.SelectedDirectoryPath = System.IO.Path.GetDirectoryName(saveDialog.FileName);
                if (!this.viewModel.HideCSVsettings && !this.viewModel.LoggingStarted)
                    SelectCSVFormat();
                if (this.viewModel.IsPositionDataDisplayed)
                    CSVCreator.Save4QScopeData(saveDialog.FileName, this.viewModel, this.logger);
                else
                    CSVCreator.SaveScopeData(saveDialog.FileName, this.viewModel, this.logger);
            }
            if (pause)
                this.viewModel.Playing = true;
        }
    }
}

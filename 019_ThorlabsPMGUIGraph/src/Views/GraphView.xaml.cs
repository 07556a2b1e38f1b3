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
    }
}

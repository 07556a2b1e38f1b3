using System.Windows;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.SPCNTGraph.Views
{
    /// <summary>
    /// Interaction logic for SPCNTGraphView.xaml: the photon counter's counts or frequency over
    /// time, the SPCNT twin of the power-meter GraphView.
    /// </summary>
    public partial class SPCNTGraphView : StatisticsScopeCommonControl
    {
        private string titleString = "Graph";

        public SPCNTGraphView(StatisticsScopeManagerInstanceSPCNT viewModel, IMessenger logger) :
            base(viewModel, logger)
        {
            InitializeComponent();
            this.Title = LocalizationProvider.GetLocalizedValue(titleString);
            this.IsVisibleChanged += GraphViewIsVisibleChanged;
            // Start, a new recording and Reset of the statistics tab (StatisticsScopeCommonControl) reset the zoom.
            this.viewModel.ResetChartZoom += (sender, e) => graphChart.WindowRect = new Rect(0, 0, 1, 1);
        }

        /// <summary>
        /// The manager fills CompressedData only while the graph is selected, so the shown tab
        /// tells it so.
        /// </summary>
        private void GraphViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.viewModel.SelectGraphView((bool)e.NewValue);
        }
    }
}

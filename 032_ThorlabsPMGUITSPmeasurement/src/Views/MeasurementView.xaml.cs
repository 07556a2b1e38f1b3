using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.TSPmeasurement.ViewModels;

namespace Thorlabs.PMGUI.TSPmeasurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementView.xaml
    /// </summary>
    public partial class MeasurementView : UserControl
    {
        private readonly TSPMeasurementManager viewModel;

        public MeasurementView(TSPMeasurementManager viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            this.viewModel = viewModel;
        }

        private void ResetMinMaxClicked(object sender, RoutedEventArgs e)
        {
            viewModel.ResetMinMax();
        }
    }
}

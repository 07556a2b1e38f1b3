using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.SPCNTMeasurement.ViewModels;

namespace Thorlabs.PMGUI.SPCNTMeasurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementView.xaml
    /// </summary>
    public partial class MeasurementView : UserControl
    {
        private readonly SPCNTMeasurementManager viewModel;

        public MeasurementView(SPCNTMeasurementManager viewModel)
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

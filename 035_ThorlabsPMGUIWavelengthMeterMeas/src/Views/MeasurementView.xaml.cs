using System.Windows.Controls;
using Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels;

namespace Thorlabs.PMGUI.WavelengthMeterMeasurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementView.xaml
    /// </summary>
    public partial class MeasurementView : UserControl
    {
        public MeasurementView(WavelengthMeterMeasurementManager viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}

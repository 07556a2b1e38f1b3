using System.Windows.Controls;
using Thorlabs.PMGUI.Measurement.ViewModels;

namespace Thorlabs.PMGUI.Measurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementView.xaml
    /// </summary>
    public partial class MeasurementView : UserControl
    {
        public MeasurementView(MeasurementViewManager viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}

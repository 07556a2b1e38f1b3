using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Thorlabs.PMGUI.TSPgraph.ViewModels;

namespace Thorlabs.PMGUI.TSPgraph.Views
{
    /// <summary>
    /// Interaction logic for GraphView.xaml: the TSP01 temperatures and humidity over the window
    /// the manager keeps in LastMeasurements.
    /// </summary>
    public partial class GraphView : UserControl
    {
        private readonly TSPGraphManager viewModel;

        public GraphView(TSPGraphManager viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            this.viewModel = viewModel;
        }

        private void ApplyClicked(object sender, RoutedEventArgs e)
        {
            viewModel.ComputeIntervalUpdate(false);
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            viewModel.ComputeIntervalUpdate(true);
        }

        private void SaveClicked(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" };
            if (dialog.ShowDialog() == true)
            {
                viewModel.SaveScopeData(dialog.FileName);
            }
        }
    }
}

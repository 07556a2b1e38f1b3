/*
 * Code-behind of the TSP graph tab. It gives the TSPGraphManager to the XAML as DataContext and
 * keeps the tab title in the current language. The Apply and Cancel buttons call the manager's
 * ComputeIntervalUpdate, and Save calls its SaveScopeData.
 */
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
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
        /// <summary>
        /// The header of the view's tab (the region's tabs show Content.Title).
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(GraphView));

        private readonly TSPGraphManager viewModel;

        public GraphView(TSPGraphManager viewModel)
        {
            // Set before InitializeComponent so the XAML bindings find the manager as soon as they
            // are created.
            DataContext = viewModel;
            InitializeComponent();
            this.viewModel = viewModel;
            Title = LocalizationProvider.GetLocalizedValue("Graph");
            // Any property change of the localization dictionary, such as a switch of culture,
            // reloads the title.
            LocalizeDictionary.Instance.PropertyChanged += (sender, e) => Title = LocalizationProvider.GetLocalizedValue("Graph");
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private void ApplyClicked(object sender, RoutedEventArgs e)
        {
            // Apply and Cancel differ only in this flag: false here, true in CancelClicked.
            viewModel.ComputeIntervalUpdate(false);
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            viewModel.ComputeIntervalUpdate(true);
        }

        private void SaveClicked(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" };
            // ShowDialog returns a nullable bool, and only true saves, so closing or cancelling
            // the dialog writes nothing.
            if (dialog.ShowDialog() == true)
            {
                viewModel.SaveScopeData(dialog.FileName);
            }
        }
    }
}

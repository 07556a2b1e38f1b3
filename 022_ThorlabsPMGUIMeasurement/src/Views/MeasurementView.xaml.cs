/*
 * Hosts the measurement view on a MeasurementViewManager, keeps its tab title localized as the
 * language changes, and passes the Info of a toggled measurement check box to the manager's
 * SelectMeasurement.
 */
using System.Windows;
using System.Windows.Controls;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
using Thorlabs.PMGUI.Measurement.ViewModels;

namespace Thorlabs.PMGUI.Measurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementView.xaml
    /// </summary>
    public partial class MeasurementView : UserControl
    {
        /// <summary>
        /// The header of the view's tab (the region's tabs show Content.Title).
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MeasurementView));

        private readonly MeasurementViewManager viewModel;

        public MeasurementView(MeasurementViewManager viewModel)
        {
            this.viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            Title = LocalizationProvider.GetLocalizedValue("Measurement");
            // Any property change of the shared localization dictionary, such as a new culture,
            // re-reads the title.
            LocalizeDictionary.Instance.PropertyChanged += (sender, e) => Title = LocalizationProvider.GetLocalizedValue("Measurement");
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private void MeasurementToggled(object sender, RoutedEventArgs e)
        {
            // The toggled element's DataContext is its measurement's Info; a sender without one
            // passes null, which SelectMeasurement ignores.
            viewModel.SelectMeasurement((sender as FrameworkElement)?.DataContext as Info);
        }
    }
}

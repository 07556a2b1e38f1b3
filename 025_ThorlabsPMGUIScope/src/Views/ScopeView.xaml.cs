/*
 * Hosts ScopeManager as its data context and passes the button, visibility and measurement-card
 * events on to it. The Title dependency property is localized when the view is built and again on
 * every property change of LocalizeDictionary, so it follows a change of language. Toggling or
 * moving a card first changes MeasurementsToShow and then calls the matching ScopeManager settings
 * method, so the device's saved KeyNames are updated together with the cards.
 */
namespace Thorlabs.PMGUI.Scope.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Thorlabs.PMGUI.Scope.ViewModels;
    using Thorlabs.PMGUI.SharedResources;
    using WPFLocalizeExtension.Engine;

    /// <summary>
    /// The scope tab of a power meter: the trace and energy area of ScopeManager, its cursors and
    /// the measurement cards.
    /// </summary>
    public partial class ScopeView : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so bound elements are notified each time
        /// InstancePropertyChanged writes a new localized text.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ScopeView));

        private readonly ScopeManager viewModel;

        /// <summary>
        /// Resource key of the title, looked up again on every language change.
        /// </summary>
        private readonly string titleString = "ScopeCap";

        public ScopeView(ScopeManager viewModel)
        {
            // Set before InitializeComponent, so the XAML bindings find ScopeManager as soon as
            // they are created.
            DataContext = this.viewModel = viewModel;

            InitializeComponent();

            Title = LocalizationProvider.GetLocalizedValue(titleString);
            // Any property change of the localization engine, such as its culture, reloads the
            // title.
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;

            IsVisibleChanged += ScopeViewIsVisibleChanged;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Title = LocalizationProvider.GetLocalizedValue(titleString);
        }

        /// <summary>
        /// The energy of a stored snapshot is recomputed only while this tab is shown.
        /// </summary>
        private void ScopeViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible already holds the new state here, so this is false while the tab is
            // hidden.
            viewModel.IsViewSelected = IsVisible;
        }

        private void ForceMeasurement(object sender, RoutedEventArgs e)
        {
            viewModel.ForceMeasurement();
        }

        /// <summary>
        /// The check box has already set IsSelected; the card list and the device's saved
        /// selection follow it.
        /// </summary>
        private void MeasurementToggled(object sender, RoutedEventArgs e)
        {
            // The check box and the card carry the Info as DataContext; any other sender is
            // ignored.
            Info measurement = (sender as FrameworkElement)?.DataContext as Info;
            if (measurement == null)
                return;

            // The Contains test keeps a repeated Checked event from adding a second card or a
            // second saved KeyName.
            if (measurement.IsSelected && !viewModel.MeasurementsToShow.Contains(measurement))
            {
                viewModel.MeasurementsToShow.Add(measurement);
                viewModel.AddMeasurementSettings(measurement.KeyName);
            }
            else if (!measurement.IsSelected && viewModel.MeasurementsToShow.Remove(measurement))
            {
                viewModel.RemoveMeasurementSettings(measurement.KeyName);
            }
        }

        private void MoveMeasurementLeft(object sender, RoutedEventArgs e)
        {
            Info measurement = (sender as FrameworkElement)?.DataContext as Info;
            // IndexOf gives -1 for a null or unknown Info and 0 for the first card; both fail the
            // test below, so nothing moves. A card at index 2 moves to index 1.
            int index = viewModel.MeasurementsToShow.IndexOf(measurement);
            if (index > 0)
            {
                viewModel.MeasurementsToShow.Move(index, index - 1);
                viewModel.SortMeasurementSettings();
            }
        }
    }
}

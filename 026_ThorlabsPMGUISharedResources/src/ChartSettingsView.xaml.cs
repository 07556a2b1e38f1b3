namespace Thorlabs.PMGUI.SharedResources
{
    using Infragistics.Controls.Editors;
    using MahApps.Metro.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ChartSettingsView.xaml
    /// </summary>
    public partial class ChartSettingsView : UserControl
    {
        #region Fields

        /// <summary>
        /// The view model
        /// </summary>
        private IChartSettingsManager viewModel;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSettingsView"/> class.
        /// </summary>
        public ChartSettingsView()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Sets the view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void SetViewModel(IChartSettingsManager viewModel)
        {
            // The XAML bindings resolve against the DataContext. The field is kept for the
            // code-behind handlers.
            this.DataContext = viewModel;
            this.viewModel = viewModel;
        }

        /// <summary>
        /// Disables the color pickers.
        /// </summary>
        public void DisableColorPickers()
        {
            // Every picker in both charts is closed, not just the open one.
            for (int i = 0; i < this.firstChartSettings.Items.Count; i++)
            {
                UIElement element = (UIElement)this.firstChartSettings.ItemContainerGenerator.ContainerFromIndex(i);
                if (element != null)
                {
                    // In an ItemsControl the default item container is a ContentPresenter whose
                    // Content is the bound item.
                    if (element is ContentPresenter)
                    {
                        ContentPresenter presenter = element as ContentPresenter;
                        if (presenter.Content != null && presenter.Content is ChartLine)
                        {
                            (presenter.Content as ChartLine).OpenColorSettings = false;
                        }
                    }
                }
            }

            for (int i = 0; i < this.parameterControl.Items.Count; i++)
            {
                UIElement element = (UIElement)this.parameterControl.ItemContainerGenerator.ContainerFromIndex(i);
                if (element != null)
                {
                    if (element is ContentPresenter)
                    {
                        ContentPresenter presenter = element as ContentPresenter;
                        if (presenter.Content != null && presenter.Content is ChartLine)
                        {
                            (presenter.Content as ChartLine).OpenColorSettings = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paramerters the selection changed chart one.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ParamerterSelectionChangedChartOne(object sender, SelectionChangedEventArgs e)
        {
            // The view model is null until SetViewModel runs. Selection changes before that are
            // ignored.
            this.viewModel?.UpdateParameterSelectionChartOne();
        }

        /// <summary>
        /// Paramerters the selection changed chart two.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ParamerterSelectionChangedChartTwo(object sender, SelectionChangedEventArgs e)
        {
            this.viewModel?.UpdateParameterSelectionChartTwo();
        }

        /// <summary>
        /// Enables the disable changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void EnableDisableChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and .Value throws if the switch ever reports null. The
            // switch must therefore be in a definite on or off state.
            bool isChecked = this.EnableDisableSlider.IsChecked.Value;
            this.viewModel?.SetVisibilityOfSecondChart(isChecked);
        }

        /// <summary>
        /// Grids the mouse down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // MouseDown bubbles, and this handler is attached at several nesting levels, so one
            // click can run it several times. Each run only sets flags to false, so repeats have
            // no further effect.
            this.DisableColorPickers();
        }

        // Sometimes, the Open state of a color picker stays open when it should close because another color picker is opened.
        // This event handler closes any other color pickers that are not the one that fired this event.
        private void XamColorPickerDropDownOpened(object sender, EventArgs e)
        {
            // The sender's row item is its DataContext. Any line whose Name equals that item's
            // Name is left open, including a same-named line in the other chart; every other line
            // is closed.
            var senderContext = (sender as XamColorPicker).DataContext as ChartLine;

            for (int i = 0; i < this.firstChartSettings.Items.Count; i++)
            {
                // ContainerFromIndex returns null for items whose container has not been generated
                // yet. Those items are skipped and keep their current state.
                UIElement element = (UIElement)this.firstChartSettings.ItemContainerGenerator.ContainerFromIndex(i);
                if (element != null)
                {
                    if (element is ContentPresenter)
                    {
                        ContentPresenter presenter = element as ContentPresenter;
                        // Clearing OpenColorSettings closes that picker through its TwoWay
                        // IsDropDownOpen binding.
                        if (presenter.Content != null && presenter.Content is ChartLine && !senderContext.Name.Equals((presenter.Content as ChartLine).Name))
                        {
                            (presenter.Content as ChartLine).OpenColorSettings = false;
                        }
                    }
                }
            }

            for (int i = 0; i < this.parameterControl.Items.Count; i++)
            {
                UIElement element = (UIElement)this.parameterControl.ItemContainerGenerator.ContainerFromIndex(i);
                if (element != null)
                {
                    if (element is ContentPresenter)
                    {
                        ContentPresenter presenter = element as ContentPresenter;
                        if (presenter.Content != null && presenter.Content is ChartLine && !senderContext.Name.Equals((presenter.Content as ChartLine).Name))
                        {
                            (presenter.Content as ChartLine).OpenColorSettings = false;
                        }
                    }
                }
            }
        }

        #endregion Methods
    }
}

/*
 * Code-behind for the full-screen measurement panel. It shows or hides its root grid from the view
 * model's FullScreenEnabled flag, and clears that flag to close itself. A toggle button switches
 * the panel between two colour schemes. The scheme change recolours nested grids, stack panels and
 * labels by walking the visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using Prism.Events;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.SharedResources.Converters;
using Thorlabs.PMGUI.WavelengthMeterMeasurement.ViewModels;

namespace Thorlabs.PMGUI.WavelengthMeterMeasurement.Views
{
    public partial class MeasurementFullScreenView : UserControl
    {
        private readonly WavelengthMeterMeasurementManager viewModel;

        public MeasurementFullScreenView(WavelengthMeterMeasurementManager viewModel, IEventAggregator eventAggregator)
        {
            // DataContext is assigned before InitializeComponent, so XAML bindings resolve against
            // the view model as soon as they are created.
            this.DataContext = viewModel;
            InitializeComponent();
            this.viewModel = viewModel;

            viewModel.DeviceChanged += ViewModelDeviceChanged;
            Binding maximizeBinding = new Binding("FullScreenEnabled") { Source = viewModel };
            // Starting unchecked matches the light scheme that SwitchColor applies when the button
            // is off.
            ColorSwitchButton.IsChecked = false;

            BoolToVisibilityConverter maximizeConverter = new BoolToVisibilityConverter() { TrueValue = Visibility.Visible, FalseValue = Visibility.Collapsed };
            maximizeBinding.Converter = maximizeConverter;
            // LayoutRoot is Visible while FullScreenEnabled is true and Collapsed (taking no
            // space) when it is false.
            BindingOperations.SetBinding(this.LayoutRoot, Grid.VisibilityProperty, maximizeBinding);
        }

        private void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if (this.viewModel != null)
            {
                Object src = viewModel.Source;
            }
        }

        private void CloseMaxView(object sender, RoutedEventArgs e)
        {
            // Clearing the flag hides the view through the visibility binding set up in the
            // constructor.
            viewModel.FullScreenEnabled = false;
        }
        private void SwitchColor(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; .Value assumes the button is never in the
            // indeterminate state.
            if (!ColorSwitchButton.IsChecked.Value)
            {
                SwitchColor(MeasurementWindow, "#F2F2F2", "#1F1F1F");
            }
            else
            {
                SwitchColor(MeasurementWindow, "#2B2B2B", "#FFFFFF");
            }
        }

        /// <summary>
        /// Paints the grid background, then handles each child by type. Labels get the text colour,
        /// stack panels are recoloured, and a Viewbox wrapping a Grid is recursed into. Every other
        /// control is left as it is.
        /// </summary>
        private void SwitchColor(Grid panel, string backcolor, string forecolor)
        {
            panel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backcolor));
            foreach (var child in panel.Children)
            {
                if (child is Label)
                    (child as Label).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(forecolor));
                if (child is StackPanel)
                    SwitchColor(child as StackPanel, backcolor, forecolor);     
                if (child is Viewbox && (child as Viewbox).Child is Grid)
                    SwitchColor((child as Viewbox).Child as Grid, backcolor, forecolor);
            }
        }

        /// <summary>
        /// Covers only one level: labels directly inside the stack panel are recoloured, but nested
        /// panels are not visited.
        /// </summary>
        private void SwitchColor(StackPanel panel, string backcolor, string forecolor)
        {
            panel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backcolor));
            foreach (var child in panel.Children)
            {
                if (child is Label)
                    (child as Label).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(forecolor));              
            }
        }
    }
}

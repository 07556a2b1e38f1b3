/*
 * Code-behind for the full-screen measurement view. The constructor sets the shared
 * SPCNTMeasurementManager as DataContext, subscribes to its DeviceChanged event, and binds
 * LayoutRoot's visibility to FullScreenEnabled. The close handler clears that flag, and the
 * binding then hides the layout. A toggle button switches between a light and a dark palette by
 * repainting panel backgrounds and label foregrounds through a pair of recursive helpers.
 */
using System;
using Thorlabs.PMGUI.SharedResources;
using System.Windows.Controls;
using Thorlabs.PMGUI.SPCNTMeasurement.ViewModels;
using System.Windows;
using Prism.Events;
using System.Windows.Data;
using Thorlabs.PMGUI.SharedResources.Converters;
using System.Windows.Controls.Primitives;
namespace Thorlabs.PMGUI.SPCNTMeasurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementFullScreenView.xaml
    /// </summary>
    public partial class MeasurementFullScreenView : UserControl
    {
        private readonly SPCNTMeasurementManager viewModel;

        public MeasurementFullScreenView(SPCNTMeasurementManager viewModel, IEventAggregator eventAggregator)
        {
            // DataContext is assigned before InitializeComponent, so bindings declared in the XAML
            // resolve against the manager as soon as they are created.
            DataContext = viewModel;
            InitializeComponent();
            this.viewModel = viewModel;
            viewModel.DeviceChanged += ViewModelDeviceChanged;
            Binding maxViewModelBinding = new Binding("FullScreenEnabled");
            maxViewModelBinding.Source = viewModel;
            // Unchecked corresponds to the light palette chosen in SwitchColor.
            ColorSwitchButton.IsChecked = false;

            BoolToVisibilityConverter OverallWindowVisibilityConverter = new BoolToVisibilityConverter();
            // False maps to Hidden rather than Collapsed, so the layout keeps its space while
            // invisible.
            OverallWindowVisibilityConverter.FalseValue = Visibility.Hidden;
            OverallWindowVisibilityConverter.TrueValue = Visibility.Visible;
            maxViewModelBinding.Converter = OverallWindowVisibilityConverter;
            BindingOperations.SetBinding(LayoutRoot, Control.VisibilityProperty, maxViewModelBinding);
        }

        void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if(viewModel != null)
            {
                _ = viewModel.Source;
            }
        }

        void CloseMaxView(object sender, RoutedEventArgs e)
        {
            // Through the binding set in the constructor, this turns LayoutRoot to Hidden.
            viewModel.FullScreenEnabled = false;
        }

        void SwitchColor(object sender, RoutedEventArgs e)
        {
            // Unchecked paints a light background (#F2F2F2) with dark text (#1F1F1F); checked
            // paints a dark background (#2B2B2B) with white text.
            if(!ColorSwitchButton.IsChecked.Value)
            {
                SwitchColor(MeasurementWindow, "#F2F2F2", "#1F1F1F");
            }
            else
            {
                SwitchColor(MeasurementWindow, "#2B2B2B", "#FFFFFF");
            }
        }

        /// <summary>
        /// Paints the grid's background, then sets the foreground of its direct Label children. It
        /// recurses into StackPanel children and into Viewbox children whose content is a Grid; any
        /// other element type is left unchanged. The colour strings are parsed again for every
        /// element painted.
        /// </summary>
        void SwitchColor(Grid panel, string backcolor, string forecolor)
        {
            panel.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backcolor));
            foreach (UIElement e in panel.Children)
            {
                if (e is Label)
                {
                    (e as Label).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }
                if (e is StackPanel)
                {
                    SwitchColor(e as StackPanel, backcolor, forecolor);
                }
                if (e is Viewbox)
                {
                    if ((e as Viewbox).Child is Grid)
                    {
                        SwitchColor((e as Viewbox).Child as Grid, backcolor, forecolor);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the Grid overload, this one repaints only direct Label children and does not
        /// descend into nested panels or viewboxes.
        /// </summary>
        void SwitchColor(StackPanel panel, string backcolor, string forecolor)
        {
            panel.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backcolor));
            foreach (UIElement e in panel.Children)
            {
                if (e is Label)
                {
                    (e as Label).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }
            }
        }
    }
}

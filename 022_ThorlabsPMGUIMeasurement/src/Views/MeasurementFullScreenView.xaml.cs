/*
 * Code-behind for a full-screen readout that shares the singleton view model. Its visibility
 * follows the model's FullScreenEnabled flag through a converter binding, and closing the view
 * clears that flag. When the model reports a device change, the X and Y position unit labels are
 * set to mm for PMAnalog or PM400 sources, or blanked when the sensor is a four-quadrant adapter.
 * A toggle button switches between a light and a dark palette by walking the panel trees and
 * recolouring backgrounds and label text.
 */
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Thorlabs.PMGUI.Measurement.ViewModels;
using Thorlabs.PMGUI.SharedResources.Converters;

namespace Thorlabs.PMGUI.Measurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementFullScreenView.xaml
    /// </summary>
    public partial class MeasurementFullScreenView : UserControl
    {
        private readonly MeasurementViewManager viewModel;

        /// <summary>
        /// DataContext is assigned before InitializeComponent so the XAML bindings find the model
        /// as soon as they are created.
        /// </summary>
        public MeasurementFullScreenView(MeasurementViewManager viewModel, IEventAggregator eventAggregator)
        {
            DataContext = viewModel;
            InitializeComponent();
            
            this.viewModel = viewModel;
            this.viewModel.DeviceChanged += ViewModelDeviceChanged;

            var binding = new Binding("FullScreenEnabled");
            binding.Source = viewModel;
            // The toggle starts unchecked, which SwitchColor reads as the day palette.
            this.ColorSwitchButton.IsChecked = false;
            // Maps true to Visible and false to Collapsed, so the hidden view takes no layout
            // space.
            var converter = new BoolToVisibilityConverter();
            converter.FalseValue = System.Windows.Visibility.Collapsed;
            converter.TrueValue = System.Windows.Visibility.Visible;
            binding.Converter = converter;

            ///
            /// Bind the visibility
            /// 
            BindingOperations.SetBinding(LayoutRoot, UserControl.VisibilityProperty, binding);
            
        }

        /// <summary>
        /// For device types other than PMAnalog and PM400, the unit labels keep whatever text they
        /// last held.
        /// </summary>
        private void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if (viewModel != null && viewModel.Source != null)
            {
                if (viewModel.Source is Powermeter.PMAnalog || viewModel.Source is Powermeter.PM400)
                {
                    // The as-cast relies on both accepted types deriving from PMDevice; a null
                    // Sensor fails both type checks below and falls through to mm.
                    var sensor = (viewModel.Source as Powermeter.PMDevice).Sensor;
                    if ((sensor?.GetType() == typeof(Powermeter.FourQuadrantAdapter)) ||
                        (sensor?.GetType() == typeof(Powermeter.FourQAdapterPM102)))
                    {
                        // Four-quadrant adapters get blank units, and the early return keeps the
                        // mm assignment below from overwriting them.
                        posXUnit.Content = string.Empty;
                        posYUnit.Content = string.Empty;
                        return;
                    }
                    posXUnit.Content = "mm";
                    posYUnit.Content = "mm";
                }
            } 
        }

        private void CloseMaxView(object sender, RoutedEventArgs e)
        {
            // Clearing the flag collapses the view through the visibility binding set up in the
            // constructor.
            viewModel.FullScreenEnabled = false;
        }

        private void SwitchColor(object sender, RoutedEventArgs e)
        {
            
            // Unchecked selects the day palette (light background, dark text) and checked selects
            // night. MainPanelPos only receives a background, and its children are not walked
            // here, unlike MainPanelPosX and MainPanelPosY.
            if (!ColorSwitchButton.IsChecked.Value)
            {
                ///day model 
                SwitchColor(MeasurementWindow, "#F2F2F2", "#1F1F1F");

                MainPanelPos.Background= new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F2F2F2"));
                SwitchColor(MainPanelPosX, "#F2F2F2", "#1F1F1F");
                SwitchColor(MainPanelPosY, "#F2F2F2", "#1F1F1F");


            }
            else
            {           
                ///night model                
                SwitchColor(MeasurementWindow, "#2B2B2B", "#FFFFFF");

                MainPanelPos.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2B2B2B"));
                SwitchColor(MainPanelPosX, "#2B2B2B", "#FFFFFF");
                SwitchColor(MainPanelPosY, "#2B2B2B", "#FFFFFF");
   
            }           
        }

        /// <summary>
        /// Labels take the text colour, nested StackPanels go to the overload below, and a Viewbox
        /// is followed only when its child is a Grid. Every other element type is left unchanged.
        /// </summary>
        private void SwitchColor(Grid panel, string backcolor, string forecolor)
        {
             // ConvertFromString returns object, so it is cast to Color; for example "#F2F2F2"
             // parses to an opaque colour with red, green and blue all 0xF2.
             panel.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backcolor));

            foreach (UIElement ele in panel.Children)
            {
                if (ele is Label)
                {
                    (ele as Label).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }
                if (ele is StackPanel)
                {
                    SwitchColor(ele as StackPanel, backcolor, forecolor);
                }

                if (ele is Viewbox)
                {
                    if ((ele as Viewbox).Child is Grid)

                        SwitchColor((ele as Viewbox).Child as Grid, backcolor, forecolor);
                }

            }
        }

        /// <summary>
        /// Does not recurse, so only labels directly inside the StackPanel are recoloured and
        /// deeper children keep their colours.
        /// </summary>
        private void SwitchColor(StackPanel panel, string backcolor, string forecolor)
        {
            panel.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backcolor));               

            foreach (UIElement ele in panel.Children)
            {
                if (ele is Label)
                {
                    (ele as Label).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }

            }
        }
    }
}

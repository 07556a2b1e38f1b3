/*
 * Code-behind for the VFL laser panel, bound to the shared view model, with its visibility
 * following VFLViewEnabled. Closing the panel switches the laser off before hiding it. The laser
 * is also switched off when a ShutDownLaserEvent arrives through the event aggregator and when the
 * device changes to a PM6x source. Radio buttons map to a blink frequency of 0, 1 or 3 Hz, and a
 * check box forwards its state to SetLaserState. A toggle recolours the whole panel tree for day
 * or night viewing.
 */
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Measurement.ViewModels;
using Thorlabs.PMGUI.SharedResources.Converters;

namespace Thorlabs.PMGUI.Measurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementVFLView.xaml
    /// </summary>
    public partial class MeasurementVFLView : UserControl
    {
        private readonly MeasurementViewManager viewModel;

        public MeasurementVFLView(MeasurementViewManager viewModel, IEventAggregator eventAggregator )
        {
            // DataContext is assigned before InitializeComponent so the XAML bindings resolve
            // against the model immediately.
            DataContext = viewModel;
            InitializeComponent();

            this.viewModel = viewModel;
            this.viewModel.DeviceChanged += ViewModelDeviceChanged;

            // Same pattern as the full-screen view: VFLViewEnabled true shows LayoutRoot, and
            // false collapses it.
            var binding = new Binding("VFLViewEnabled");
            binding.Source = viewModel;
            this.ColorSwitchButton.IsChecked = false;
            var converter = new BoolToVisibilityConverter();
            converter.FalseValue = System.Windows.Visibility.Collapsed;
            converter.TrueValue = System.Windows.Visibility.Visible;
            binding.Converter = converter;

            ///
            /// Bind the visibility
            /// 
            BindingOperations.SetBinding(LayoutRoot, UserControl.VisibilityProperty, binding);
            // With Prism's default thread option, ShutDownLaser runs on whichever thread publishes
            // the event.
            var stopLaserEvent = eventAggregator.GetEvent<ShutDownLaserEvent >();
            if( stopLaserEvent != null)
               stopLaserEvent.Subscribe(ShutDownLaser);

        }
        /// <summary>
        /// Only a switch to a PM6x source triggers shutdown; switching to any other device leaves
        /// the laser state as it was.
        /// </summary>
        private void ViewModelDeviceChanged(object sender, EventArgs e)
        {
            if (viewModel != null && viewModel.Source != null)
            {
                if (viewModel.Source is Powermeter.PM6x)
                ShutDownLaser();
            }
        }
        private void CloseMaxView(object sender, RoutedEventArgs e)
        {
            // The laser is switched off before the flag is cleared, so closing the panel from this
            // handler also turns the laser off.
            ShutDownLaser();
            viewModel.VFLViewEnabled = false; 
        }

        private void SwitchColor(object sender, RoutedEventArgs e)
        {
            
            // Only the root grid's background is set here; the recursive overload recolours
            // everything inside it.
            if (!ColorSwitchButton.IsChecked.Value)
            {
               
                //day mode
                this.MeasurementWindow.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F2F2F2"));
                this.SwitchColor(this.MeasurementWindow.Children, "#F2F2F2", "#1F1F1F");
                
            }
            else
            {
                //night mode
               this.MeasurementWindow.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2B2B2B"));
               this.SwitchColor(this.MeasurementWindow.Children, "#2B2B2B", "#FFFFFF"); 
                          
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Grids and StackPanels get the background and are descended
        /// into, and a Viewbox is descended into through its child, which is expected to be a Grid.
        /// Labels, RadioButtons and CheckBoxes get the text colour. Each element matches at most
        /// one branch of the chain.
        /// </summary>
        private void SwitchColor(UIElementCollection container, string backcolor, string forecolor)
        {
            foreach (UIElement ele in container)
            {
                if (ele is Grid)
                {
                    (ele as Grid).Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backcolor));
                    SwitchColor((ele as Grid).Children, backcolor, forecolor); 
                }
                else if (ele is StackPanel)
                {
                    (ele as StackPanel).Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backcolor));
                    SwitchColor((ele as StackPanel).Children, backcolor, forecolor);

                }
                else if (ele is Viewbox)
                {
                    SwitchColor(((ele as Viewbox).Child as Grid).Children, backcolor, forecolor);
                }
                else if (ele is Label)
                {
                    (ele as Label).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }
                else if (ele is RadioButton)
                {
                    (ele as RadioButton).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }
                else if (ele is CheckBox)
                {
                    (ele as CheckBox).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(forecolor));
                }              
            }
        }

        /// <summary>
        /// One handler serves the mode radio buttons, and the button's XAML name picks the
        /// frequency. RBLaserModeCW gives 0 (continuous), RBLaserModeBlink1Hz gives 1, and
        /// RBLaserModeBlink3Hz gives 3. Any other name changes nothing.
        /// </summary>
        private void RBLaserModeChecked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton != null && viewModel != null)
            {

                if (radioButton.Name=="RBLaserModeCW")
                {
                    viewModel.VFLaserBlinkFrequencyHz = 0;
                }

                if (radioButton.Name=="RBLaserModeBlink1Hz")
                {
                    viewModel.VFLaserBlinkFrequencyHz = 1;
                }

                if (radioButton.Name=="RBLaserModeBlink3Hz")
                {
                    viewModel.VFLaserBlinkFrequencyHz = 3;
                }

            }
        }

        private void LaserStateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (checkBox != null && viewModel != null)
            {
                // Forwards the box's current IsChecked value rather than assuming true, so an
                // unchecked box sends SetLaserState(false).
                bool state = checkBox.IsChecked.Value;
                viewModel.SetLaserState(state);
            }
        }

        /// <summary>
        /// Shared by the event subscription, the PM6x device change and the close button, so those
        /// shutdown paths all go through SetLaserState(false).
        /// </summary>
        private void ShutDownLaser()
        {
            viewModel.SetLaserState(false);
        }
    }
}

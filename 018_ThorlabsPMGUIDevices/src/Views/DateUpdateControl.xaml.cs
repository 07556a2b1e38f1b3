/*
 * A WPF user control that exposes a text value, a tooltip text and a warning flag as bindable
 * dependency properties, and re-raises an internal routed handler as its own Click event. It also
 * moves a label's left margin whenever an image's visibility changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// DateUpdateControl.xaml 的交互逻辑
    /// </summary>
    public partial class DateUpdateControl : UserControl
    {
        public string ShowValue
        {
            get { return (string)GetValue(ShowValueProperty); }
            set { SetValue(ShowValueProperty, value); }
        }
        /// <summary>
        /// The registered default is an empty string, so an unset value reads as "" rather than
        /// null.
        /// </summary>
        public static DependencyProperty ShowValueProperty =
                DependencyProperty.Register("ShowValue", typeof(string), typeof(DateUpdateControl), new FrameworkPropertyMetadata(""));

        public string ShowTooltip
        {
            get { return (string)GetValue(ShowTooltipProperty); }
            set { SetValue(ShowTooltipProperty, value); }
        }
        public static DependencyProperty ShowTooltipProperty =
                DependencyProperty.Register("ShowTooltip", typeof(string), typeof(DateUpdateControl), new FrameworkPropertyMetadata(""));

        public bool ShowWarning
        {
            get { return (bool)GetValue(ShowWarningProperty); }
            set { SetValue(ShowWarningProperty, value); }
        }
        /// <summary>
        /// Defaults to false until a value is set or bound.
        /// </summary>
        public static DependencyProperty ShowWarningProperty =
                DependencyProperty.Register("ShowWarning", typeof(bool), typeof(DateUpdateControl), new FrameworkPropertyMetadata(false));

        public DateUpdateControl()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Click;

        private void UpdateDate(object sender, RoutedEventArgs e)
        {
            // Re-raised with this control as sender, so subscribers never see the inner element;
            // with no subscribers nothing happens.
            Click?.Invoke(this, e);
        }

        private void Image_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Senders that are not an Image are ignored.
            if ((sender is Image ctrl))
            {
                if (ctrl.Visibility == Visibility.Visible)
                {
                    // A negative left margin of -20 pulls the label left while the image is
                    // visible; every other state uses 0.7.
                    label.Margin = new Thickness(-20 ,0.7,0,0.7);
                }
                else
                {
                    label.Margin = new Thickness(0.7, 0.7, 0, 0.7);
                }
            }
           

        }
    }
}

using System.Windows;
using System.Windows.Media;
using Infragistics.Controls.Editors;

namespace Thorlabs.PMGUI.Devices.Views
{
    /// <summary>
    /// Numeric input of a setting that marks a value the device has just changed by itself
    /// (IsUpdated) with an orange frame.
    /// </summary>
    public class UXamNumericInput : XamNumericInput
    {
        public static readonly DependencyProperty IsUpdatedProperty = DependencyProperty.Register("IsUpdated", typeof(bool), typeof(UXamNumericInput), new PropertyMetadata(false, OnIsUpdatedChanged));

        public bool IsUpdated
        {
            get { return (bool)GetValue(IsUpdatedProperty); }
            set { SetValue(IsUpdatedProperty, value); }
        }

        private static void OnIsUpdatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UXamNumericInput input = (UXamNumericInput)d;
            if ((bool)e.NewValue)
                input.BorderBrush = Brushes.Orange;
            else
                input.ClearValue(BorderBrushProperty);
        }
    }
}

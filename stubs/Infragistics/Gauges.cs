// Stand-in for the Infragistics.Controls.Gauges namespace of the Infragistics WPF controls: the radial
// gauge and its coloured ranges, holding the settings the project makes; it draws no gauge.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Controls.Gauges
{
    /// <summary>
    /// Radial gauge with its Ranges, the needle Value on the scale MinimumValue..MaximumValue, and the needle
    /// animation time TransitionDuration (ms).
    /// </summary>
    public class XamRadialGauge : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(XamRadialGauge), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MinimumValueProperty = DependencyProperty.Register(
            "MinimumValue", typeof(double), typeof(XamRadialGauge), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumValueProperty = DependencyProperty.Register(
            "MaximumValue", typeof(double), typeof(XamRadialGauge), new PropertyMetadata(100.0));

        public XamRadialGauge()
        {
            Ranges = new ObservableCollection<XamRadialGaugeRange>();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public ObservableCollection<XamRadialGaugeRange> Ranges { get; }

        public int TransitionDuration { get; set; }
    }

    /// <summary>
    /// A band of a radial gauge from StartValue to EndValue, between the inner and outer extents.
    /// </summary>
    public class XamRadialGaugeRange : DependencyObject
    {
        public static readonly DependencyProperty StartValueProperty = DependencyProperty.Register(
            "StartValue", typeof(double), typeof(XamRadialGaugeRange), new PropertyMetadata(0.0));

        public static readonly DependencyProperty EndValueProperty = DependencyProperty.Register(
            "EndValue", typeof(double), typeof(XamRadialGaugeRange), new PropertyMetadata(0.0));

        public double InnerStartExtent { get; set; }

        public double InnerEndExtent { get; set; }

        public double OuterStartExtent { get; set; }

        public double OuterEndExtent { get; set; }

        public Brush Brush { get; set; }
    }
}

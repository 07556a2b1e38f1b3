// Stand-in for the Infragistics.Controls namespace of the Infragistics WPF controls: the zoom bar
// (XamZoombar) with its Range and zoom events, and the chart interaction modes.
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Infragistics.Controls
{
    /// <summary>
    /// What a mouse drag does on a chart.
    /// </summary>
    public enum InteractionState
    {
        None,
        DragZoom,
        DragPan
    }

    /// <summary>
    /// A span from Minimum to Maximum in window units (0 to 1). It reports changes of its ends, so a
    /// zoom bar follows a Range edited in place.
    /// </summary>
    public class Range : INotifyPropertyChanged
    {
        private double minimum;
        private double maximum;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Minimum
        {
            get { return minimum; }
            set
            {
                if (minimum != value)
                {
                    minimum = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Minimum)));
                }
            }
        }

        public double Maximum
        {
            get { return maximum; }
            set
            {
                if (maximum != value)
                {
                    maximum = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Maximum)));
                }
            }
        }
    }

    /// <summary>
    /// Event data of a zoom change that is about to happen; setting Cancel rejects it.
    /// </summary>
    public class ZoomChangeEventArgs : CancelEventArgs
    {
        public ZoomChangeEventArgs(Range newRange)
        {
            NewRange = newRange;
        }

        public Range NewRange { get; }
    }

    /// <summary>
    /// Event data of a zoom change that has happened.
    /// </summary>
    public class ZoomChangedEventArgs : EventArgs
    {
        public ZoomChangedEventArgs(Range newRange)
        {
            NewRange = newRange;
        }

        public Range NewRange { get; }
    }

    /// <summary>
    /// Zoom bar: holds the visible Range (0 to 1 by default) and raises ZoomChanged whenever the Range
    /// is replaced or one of its ends is set. ZoomChanging belongs to dragging the bar's thumb, which
    /// this stand-in does not draw.
    /// </summary>
    public class XamZoombar : Control
    {
        private Range range;

        public XamZoombar()
        {
            Range = new Range { Minimum = 0.0, Maximum = 1.0 };
        }

        public event EventHandler<ZoomChangeEventArgs> ZoomChanging;

        public event EventHandler<ZoomChangedEventArgs> ZoomChanged;

        public Range Range
        {
            get { return range; }
            set
            {
                if (range != null)
                {
                    range.PropertyChanged -= RangePropertyChanged;
                }

                range = value;

                if (range != null)
                {
                    range.PropertyChanged += RangePropertyChanged;
                }

                RangePropertyChanged(range, null);
            }
        }

        private void RangePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ZoomChanged?.Invoke(this, new ZoomChangedEventArgs(range));
        }
    }
}

// Stand-in for the Infragistics namespace of the Infragistics WPF controls: MathUtil.Clamp and the
// event data of XamDataChart.WindowRectChanged.
using System;
using System.Windows;

namespace Infragistics
{
    /// <summary>
    /// Numeric helpers.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// Limits value to the range [minimum, maximum].
        /// </summary>
        public static double Clamp(double value, double minimum, double maximum)
        {
            return Math.Max(minimum, Math.Min(maximum, value));
        }
    }

    /// <summary>
    /// Event data of a changed rectangle: the rectangle before and after the change.
    /// </summary>
    public class RectChangedEventArgs : EventArgs
    {
        public RectChangedEventArgs(Rect oldRect, Rect newRect)
        {
            OldRect = oldRect;
            NewRect = newRect;
        }

        public Rect OldRect { get; }

        public Rect NewRect { get; }
    }
}

/*
 * Plain data point that holds a timestamp with X and Y values; the parameterless constructor
 * leaves DateTime.MinValue and zeros.
 */
using System; 

namespace Thorlabs.PMGUI.BaseDevice
{
    public class DatePoint
    {
        public DateTime Time { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public DatePoint()
        {
        }

        public DatePoint(DateTime time, double x, double y)
        {
            Time = time;
            X = x;
            Y = y;
        }
    }
}

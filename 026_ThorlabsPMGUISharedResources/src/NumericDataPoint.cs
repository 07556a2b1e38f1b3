/*
 * Two small point types: NumericDataPoint raises property-change notifications for its string X
 * and its Y and YPercent values, while DataPoint is a plain pair of doubles with no notification.
 */
using Prism.Mvvm;
using System;
using System.Windows;

namespace Thorlabs.PMGUI.SharedResources
{
    public class NumericDataPoint : BindableBase
    {
        private string x;
        public string X { 
            get { return x; } 
            set { if (x != null && x.Equals(value))
                    return;
                
                x = value;
                RaisePropertyChanged("X"); } 
        }
        private double y;
        public double Y
        {
            get { return y; }
            set
            {
                // Setting the same value raises nothing; NaN never equals itself, so assigning NaN
                // raises a notification every time.
                if (y == value)
                    return;

                y = value;
                RaisePropertyChanged("Y");
            }
        }

        private double yPercent;
        public double YPercent
        {
            get { return yPercent; }
            set
            {
                if (yPercent == value)
                    return;

                yPercent = value;
                RaisePropertyChanged("YPercent");
            }
        }

    }

    public class DataPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}

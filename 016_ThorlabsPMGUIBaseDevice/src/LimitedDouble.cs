/*
 * Bindable value with upper and lower bounds and an IsUsed flag that starts as true. Each setter
 * ignores an equal value and otherwise raises PropertyChanged with the property name; nothing here
 * clamps Value to the bounds.
 */
using Prism.Mvvm;

namespace Thorlabs.PMGUI.BaseDevice
{
    public class LimitedDouble : BindableBase
    {
        private double value;

        public double Value
        {
            get => this.value;
            set
            {
                // This is an exact comparison: NaN never equals itself, so assigning NaN raises
                // the event every time.
                if (this.value == value) return;
                this.value = value;
                RaisePropertyChanged("Value");
            }
        }

        private double upperBound;

        public double UpperBound
        {
            get => upperBound;
            set
            {
                if (upperBound == value) return;
                upperBound = value;
                RaisePropertyChanged("UpperBound");
            }
        }

        private double lowerBound;
        public double LowerBound
        {
            get => lowerBound;
            set
            {
                if (lowerBound == value) return;
                lowerBound = value;
                RaisePropertyChanged("LowerBound");
            }
        }

        private bool isUsed = true;
        public bool IsUsed
        {
            get => isUsed;
            set
            {
                if (isUsed == value) return;
                isUsed = value;
                RaisePropertyChanged("IsUsed");
            }
        }
    }

}

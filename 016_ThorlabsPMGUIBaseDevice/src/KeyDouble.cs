/*
 * Pairs a string key with a double. The bindable variant raises PropertyChanged for Key, but Value
 * is an auto-property, so changing only Value notifies no bound view.
 */
namespace Thorlabs.PMGUI.BaseDevice
{
    public class KeyDouble
    {
        public string Key { get; set; }
        public double Value { get; set; }
    }

#pragma warning disable SA1649 // File name must match first type name
    public class BindKeyDouble : Prism.Mvvm.BindableBase
#pragma warning restore SA1649 // File name must match first type name
    {
        private string key;
        public string Key
        {
            get => key;
            set
            {
                key = value;
                // Raised on every assignment, even when the new key equals the old one.
                RaisePropertyChanged("Key");
            }
        }

        public double Value { get; set; }

        public BindKeyDouble()
        {
        }

        public BindKeyDouble(string key, double inputValue)
        {
            this.Key = key;
            this.Value = inputValue;
        }
    }
}

/*
 * Holds a key with a US value and a custom value; only CustomValue notifies bindings when it
 * changes.
 */
using System;
using Prism.Mvvm;

namespace Thorlabs.PMGUI.SharedResources
{
    [Serializable]
    public class StringKeyValue : BindableBase
    {
        public String Key { get; set; }

        public String USValue { get; set; }

        private String customValue;
        public String CustomValue
        {
            get { return customValue; }
            set
            {
                // Assigning an equal string raises no PropertyChanged event.
                if (customValue != value)
                {
                    customValue = value;
                    RaisePropertyChanged("CustomValue");
                }
            }

        }
    }
}

using Prism.Mvvm;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// This class encapsulates a string and a unique key at the same time.
    /// Usecases: The key must be unique per usecase, e.g. combobox binded lists.
    /// </summary>
    public class KeyString : BindableBase
    {
        /// <summary>
        /// Key is not checked for uniqueness here; callers must keep it unique within a list.
        /// </summary>
        public int Key { get; set; }

        private string internValue = string.Empty;

        public string Value
        {
            get => internValue;
            set
            {
                // Skips the notification when the value is unchanged, so bindings are not
                // refreshed needlessly.
                if (this.internValue == value) return;
                this.internValue = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}

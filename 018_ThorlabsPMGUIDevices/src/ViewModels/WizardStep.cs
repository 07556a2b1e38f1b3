/*
 * Holds the bindable state of one wizard step: its name, validity, display brush, selection,
 * wavelength, power values and error state. Most setters skip unchanged values, but Name, Selected
 * and ErrorMessage notify on every assignment. Power, PowerUnit, Reference, PowerFactor,
 * PowerConverted, CorrectionFactor, Class, LastItem and Index are plain auto-properties that raise
 * no notification.
 */
namespace Thorlabs.PMGUI.Devices.ViewModels
{
    using Prism.Mvvm;
    using System.Windows.Media;

    public class WizardStep : BindableBase
    {
        #region Private Fields

        private bool isValid;
        private string name = string.Empty;
        private bool isUsed = true;
        /// <summary>
        /// Each instance creates its own DarkGray brush, so changing one step's brush object does
        /// not affect another step.
        /// </summary>
        private SolidColorBrush colorState = new SolidColorBrush(Colors.DarkGray);
        private bool selected;
        private double wavelength;
        /// <summary>
        /// This field is public, so assigning it directly changes Error without raising a
        /// notification.
        /// </summary>
        public bool error;
        private string errorMessage = "";

        #endregion Private Fields

        #region Public Properties

        public string Name
        {
            get => name;
            set
            {
                // No equality check, so assigning the same name still raises Name's notification.
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Class { get; set; } = "Standard";
        public bool LastItem { get; set; }

        public bool IsUSed
        {
            get
            {
                return isUsed;
            }
            set
            {
                if (isUsed == value)
                {
                    return;
                }
                isUsed = value;
                RaisePropertyChanged("IsUSed");
            }
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                if (isValid == value)
                {
                    return;
                }
                isValid = value;
                RaisePropertyChanged("IsValid");
            }
        }

        public SolidColorBrush ColorState
        {
            get => colorState;
            set
            {
                // Compares brush references, so a new brush of the same colour still counts as a
                // change and notifies.
                if (colorState == value)
                {
                    return;
                }
                colorState = value;
                RaisePropertyChanged("ColorState");
            }
        }

        public bool Selected
        {
            get => selected;
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public int Index { get; set; }
        public double Wavelength
        {
            get => wavelength;
            set
            {
                // Exact double equality decides whether Wavelength notifies.
                if (wavelength == value)
                {
                    return;
                }
                wavelength = value;
                RaisePropertyChanged("Wavelength");
            }
        }

        public double Power { get; set; }
        public string PowerUnit { get; set; } = "mW";
        public double Reference { get; set; } = 1.0;
        public double PowerFactor { get; set; } = 1000.0;
        public double PowerConverted { get; set; }
        public double CorrectionFactor { get; set; }
        public bool Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error == value)
                {
                    return;
                }
                error = value;
                RaisePropertyChanged("Error");
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                // Setting ErrorMessage leaves Error unchanged; the two are assigned and notified
                // separately.
                errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        #endregion Public Properties
    }
}

/*
 * Holds text fields describing a power meter, sensor and wavelength for a header, each starting as
 * an empty string; only the wavelength name raises a change notification.
 */
namespace Thorlabs.PMGUI.SharedResources
{
    public class HeaderInformation : Prism.Mvvm.BindableBase
    {
        private string wavelengthName = "";
        public string WavelengthName
        {
            get
            {
                return wavelengthName;
            }
            set
            {
                // The field is assigned before the notification, so bindings that re-read the
                // property see the new value.
                wavelengthName = value;
                RaisePropertyChanged(nameof(WavelengthName));
            }
        }
        public string CustomName { get; set; } = "";
        public string PowermeterType { get; set; } = "";
        public string PowermeterSerialNumber { get; set; } = "";
        public string Sensortype { get; set; } = "";
        public string SensorSerialnumber { get; set; } = "";
        public string Wavelength { get; set; } = "";
    }
}

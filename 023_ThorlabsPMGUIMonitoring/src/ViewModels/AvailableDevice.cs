using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace Thorlabs.PMGUI.Monitoring.ViewModels;

/// <summary>
/// A device entry holding the measurements that can be picked for it; only DeviceName raises change
/// notification here.
/// </summary>
public class AvailableDevice : BindableBase
{
    #region Fields
    private string deviceName;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets the name of the device.
    /// </summary>
    /// <value>
    /// The name of the device.
    /// </value>
    public string DeviceName
    {
        get
        {
            return deviceName;
        }

        set
        {
            if (deviceName == value) return;
            deviceName = value;
            RaisePropertyChanged(nameof(DeviceName));
        }
    }
    /// <summary>
    /// Gets or sets the measurements.
    /// </summary>
    /// <value>
    /// The measurements.
    /// </value>
    public ObservableCollection<AvailableMeasurement> Measurements { get; set; }
    #endregion

    #region Constructors

    public AvailableDevice()
    {
        // Created empty so bindings and callers can add items without a null check; replacing the
        // collection through the setter raises no notification.
        Measurements = new ObservableCollection<AvailableMeasurement>();
    }
    #endregion
}

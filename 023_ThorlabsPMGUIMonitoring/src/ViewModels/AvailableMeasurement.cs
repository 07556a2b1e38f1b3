using Prism.Mvvm;

namespace Thorlabs.PMGUI.Monitoring.ViewModels;

/// <summary>
/// One selectable measurement of a device; only DeviceName, NameShownInGUI and IsSelected notify
/// the view when changed.
/// </summary>
public class AvailableMeasurement : BindableBase
{
    #region Fields
    private string deviecName;
    private string nameShownInGUI;
    private bool isSelected;
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the name of the device class.
    /// </summary>
    /// <value>
    /// The name of the device class.
    /// </value>
    public string DeviceClass { get; set; }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <value>
    /// The unit.
    /// </value>
    public string Unit { get; set; }
    /// <summary>
    /// Gets or sets the name of the device mode.
    /// </summary>
    /// <value>
    /// The name of the device mode.
    /// </value>
    public string DeviceMode { get; set; }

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
            return deviecName;
        }

        set
        {
            // Skipping equal values avoids raising PropertyChanged when nothing changed; string
            // comparison here is by value, so null equals null.
            if (deviecName == value) return;
            deviecName = value;
            RaisePropertyChanged(nameof(DeviceName));
        }
    }
    /// <summary>
    /// Gets or sets the name of the parameter.
    /// </summary>
    /// <value>
    /// The name of the parameter.
    /// </value>
    public string ParameterName { get; set; }

    /// <summary>
    /// Gets or sets the name shown in GUI.
    /// </summary>
    /// <value>
    /// The name shown in GUI.
    /// </value>
    public string NameShownInGUI
    {
        get
        {
            return nameShownInGUI;
        }

        set
        {
            if (nameShownInGUI == value) return;
            nameShownInGUI = value;
            RaisePropertyChanged(nameof(NameShownInGUI));
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
    /// </value>
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
        set
        {
            // Re-setting the same selection state raises no event, so listeners see only real
            // toggles.
            if (isSelected == value) return;
            isSelected = value;
            RaisePropertyChanged(nameof(IsSelected));
        }
    }
    #endregion
}

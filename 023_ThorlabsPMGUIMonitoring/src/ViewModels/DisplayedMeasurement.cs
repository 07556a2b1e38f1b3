using Prism.Mvvm;
using System.Windows;

namespace Thorlabs.PMGUI.Monitoring.ViewModels;

/// <summary>
/// One reading shown on the monitoring screen, holding the raw text alongside the formatted and
/// engineering forms with their units.
/// </summary>
public class DisplayedMeasurement : BindableBase
{
    #region Fields
    private string deviceName;
    private string displayParameterName;
    /// <summary>
    /// Readings start at a font size of 16 until the setter changes it; no range check is applied,
    /// so zero or negative values pass through.
    /// </summary>
    int fontSize = 16;
    private string unit;
    private string convertedUnit;
    private string measurementValue;
    private string measurementValueEngineering;
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the name of the device class.
    /// </summary>
    /// <value>
    /// The device name.
    /// </value>
    public string DeviceClass { get; set; }

    /// <summary>
    /// Gets or sets the name of the device.
    /// </summary>
    /// <value>
    /// The device name.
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
    /// Gets or sets the name of the device mode.
    /// </summary>
    /// <value>
    /// The name of the device mode.
    /// </value>
    public string DeviceMode { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the parameter.
    /// </summary>
    /// <value>
    /// The name of the parameter.
    /// </value>
    public string ParameterName { get; set; }
    /// <summary>
    /// Gets or sets the display name of the parameter.
    /// </summary>
    /// <value>
    /// The name of the display parameter.
    /// </value>
    public string DisplayParameterName
    {
        get
        {
            return displayParameterName;
        }

        set
        {
            if (displayParameterName == value) return;
            displayParameterName = value;
            RaisePropertyChanged(nameof(DisplayParameterName));
        }
    }
    /// <summary>
    /// Gets or sets the size of the font.
    /// </summary>
    /// <value>
    /// The size of the font.
    /// </value>
    public int FontSize
    {
        get
        {
            return fontSize;
        }

        set
        {
            if (fontSize == value) return;
            fontSize = value;
            RaisePropertyChanged(nameof(FontSize));
        }
    }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <value>
    /// The unit.
    /// </value>
    public string Unit
    {
        get
        {
            return unit;
        }

        set
        {
            if (unit == value) return;
            unit = value;
            RaisePropertyChanged(nameof(Unit));
        }
    }

    /// <summary>
    /// Gets or sets the converted unit.
    /// </summary>
    /// <value>
    /// The converted unit.
    /// </value>
    public string ConvertedUnit
    {
        get
        {
            return convertedUnit;
        }

        set
        {
            // Kept apart from Unit so the engineering form can show its own unit while Unit stays
            // with the raw value.
            if (convertedUnit == value) return;
            convertedUnit = value;
            RaisePropertyChanged(nameof(ConvertedUnit));
        }
    }
    /// <summary>
    /// Gets or sets the measurement value.
    /// </summary>
    /// <value>
    /// The measurement value.
    /// </value>
    public string MeasurementValueRaw { get; set; }

    /// <summary>
    /// Gets or sets the measurement value.
    /// </summary>
    /// <value>
    /// The measurement value.
    /// </value>
    public string MeasurementValue
    {
        get
        {
            return measurementValue;
        }

        set
        {
            // Unchanged readings raise no PropertyChanged, so repeated identical samples cause no
            // redraw.
            if (measurementValue == value) return;
            measurementValue = value;
            RaisePropertyChanged(nameof(MeasurementValue));
        }
    }
    /// <summary>
    /// Gets or sets the measurement value enginerring.
    /// </summary>
    /// <value>
    /// The measurement value enginerring.
    /// </value>
    public string MeasurementValueEngineering
    {
        get
        {
            return measurementValueEngineering;
        }

        set
        {
            if (measurementValueEngineering == value) return;
            measurementValueEngineering = value;
            RaisePropertyChanged(nameof(MeasurementValueEngineering));
        }
    }
    #endregion
}

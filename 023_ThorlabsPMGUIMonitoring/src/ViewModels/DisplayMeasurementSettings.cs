using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// Identifies one displayed measurement by device name and parameter name, with the font size
    /// to show it in.
    /// </summary>
    [Serializable]
    public struct DisplayMeasurementSetting
    {
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public string Device { get; set; }

        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        public string Parameter { get; set; }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>
        /// The size of the font.
        /// </value>
        public int FontSize { get; set; }
    }

    /// <summary>
    /// The list of measurements chosen for display, kept with the other settings.
    /// </summary>
    [Serializable]
    public class DisplayMeasurementSettings : BaseSettings
    {
        #region Public Constructors

        public DisplayMeasurementSettings()
        {
            // Starts as an empty list rather than null, so callers can add entries to a new
            // instance without a null check.
            this.MeasurementsToDisplay = new List<DisplayMeasurementSetting>();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the measurements to display.
        /// </summary>
        /// <value>
        /// The measurements to display.
        /// </value>
        public List<DisplayMeasurementSetting> MeasurementsToDisplay { get; set; }
        #endregion Public Properties
    }
}

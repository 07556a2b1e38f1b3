namespace Thorlabs.PMGUI.Scope.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Thorlabs.PMGUI.BaseDevice;

    /// <summary>
    /// Saved settings of the scope view: one entry per device plus the export format.
    /// </summary>
    [Serializable]
    public class ScopeSettings : BaseSettings
    {
        public List<ScopeDeviceSettings> FoundDevices = new List<ScopeDeviceSettings>();

        public string SavePathFolder = String.Empty;

        public bool IsChartToolBarOpen = true;

        public string ColumnSeparator = String.Empty;

        public string DecimalSeparator;
    }

    /// <summary>
    /// Scope settings of one device, matched by its resource name.
    /// </summary>
    [Serializable]
    public class ScopeDeviceSettings
    {
        public string SourceID = String.Empty;

        public bool IsEnergyActive;

        public double X1Position;

        public double X2Position;

        public List<string> SelectedMeasurements = new List<string>();
    }
}

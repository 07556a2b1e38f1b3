/*
 * Serializable settings object that adds two boolean chart options to BaseSettings.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.LoadedData.ViewModels {
    [Serializable]
    public class LoadChartSettings : BaseSettings {
        public bool ActivateLegend { get; set; }
        public bool ActivateMarker { get; set; }
    }
}

/*
 * Serializable settings: a folder path plus one entry per found device holding its source ID,
 * acquisition mode, recording limits, optional lower and upper bounds with unit selections, and a
 * file name.
 */
using System.Collections.Generic;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.PassFail.ViewModels

{
    [System.Serializable]
    public class PassFailSettings : BaseSettings
    {
        public string Folder = ""; // File Path
        public List<PassFailDeviceSettings> FoundDevices = new List<PassFailDeviceSettings>();
    }

    [System.Serializable]
    public class PassFailDeviceSettings
    {
        public string SourceID = string.Empty;
        public int SelectedAcquisitionMode = 0;
        public int MaxRecordSeconds = 10;
        public int MaxRecordSamples = 100;
        public bool UseLowerBoundLimit = false;
        /// <summary>
        /// Both unit selections start at index 3; the bounds start disabled and span 0 to 1000.
        /// </summary>
        public int SelectedLimitMinUnit = 3;
        public double LowerBoundValue = 0.0;
        public int SelectedLimitMaxUnit = 3;
        public bool UseUpperBoundLimit = false;
        public double UpperBoundValue = 1000;
        public string FileName = "";
      
    }
}

namespace Thorlabs.PMGUI.SharedResources
{
    using System;
    using System.Collections.Generic;
    using BaseDevice;

    /// <summary>
    /// This is used as a way of saving the namelist for the statistics view
    /// </summary>
    [Serializable]
    public class StatisticsScopeSettings : BaseSettings
    {

        #region Properties
        
        /// <summary>
        /// the settings for each device
        /// </summary>
        public List<StatisticsScopeDeviceSettings> FoundDevices = new List<StatisticsScopeDeviceSettings>();

        /// <summary>
        /// the path where the files for csv dump are saved at
        /// </summary>
        public string SelectedDirectoryPath = String.Empty;

                
        /// <summary>
        /// These serializable public fields are what gets saved, so renaming one stops its saved
        /// value loading.
        /// </summary>
        public bool IsChartToolBarOpen = true;

        public string ColumnSeparator = String.Empty;

        /// <summary>
        /// Unlike ColumnSeparator this defaults to null, not empty.
        /// </summary>
        public string DecimalSeparator;

        public bool HideCSVsettings;

        #endregion        
    }

    
    /// <summary>
    /// This is used as a way of saving the settings of each device for the statistics view
    /// </summary>
    [Serializable]
    public class StatisticsScopeDeviceSettings
    {

        #region Properties

        /// <summary>
        /// the selected live mode for each device
        /// </summary>
        public int SelectLiveMode = 0;

        /// <summary>
        /// The int flags in this class use 0 as off; a fresh entry has everything off and the
        /// defaults of 100 samples and 10 seconds, for both live and record limits.
        /// </summary>
        public int Is1KsPerSec = 0;

        /// <summary>
        /// activates the max nr of samples for each device
        /// </summary>
        public int ActivateSamples;

        /// <summary>
        /// activates the record max nr of samples for each device
        /// </summary>
        public int ActivateRecordSamples;
        
        /// <summary>
        /// the unique id for the device
        /// </summary>
        public string SourceID = String.Empty;

        /// <summary>
        /// Saves the max nr of samples for each chart
        /// </summary>
        public int MaxSamples = 100;

        /// <summary>
        /// Saves the number of seconds that need to be plotted for each chart
        /// </summary>
        public int MaxSeconds = 10;

        /// <summary>
        /// Saves the max nr of samples for each chart, but for the record functionality
        /// </summary>
        public int MaxRecordSamples = 100;

        /// <summary>
        /// Saves the number of seconds that need to be plotted for each chart,but for the record functionality
        /// </summary>
        public int MaxRecordSeconds = 10;
 

        #endregion        
    }
}

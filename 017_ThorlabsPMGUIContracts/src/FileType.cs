namespace Thorlabs.PMGUI.Contracts
{
    /// <summary>
    /// Type of a measurement file.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// None is zero, so a default or unset FileType reads as no file type.
        /// </summary>
        None = 0,
        Monitoring = 1,
        MonitoringFolder = 2,
        GraphRecord = 3,
        GraphRecordPM5020 = 4,
        PM400 = 5,
        PM5020 = 6,
        PM100D = 7,
    }
}

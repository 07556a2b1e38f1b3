namespace Thorlabs.PMGUI.Monitoring
{
    /// <summary>
    /// Stop conditions of the long-term monitoring. Time stops after the set days, hours, minutes
    /// and seconds, LtMCapacity after the set megabytes, Samples after the set number of lines;
    /// the others run until logging is stopped by hand.
    /// </summary>
    public enum LtmStopCondition
    {
        AlwaysRunning = 0,
        IndefiniteMonitoring = 1,
        Manual = 2,
        Time = 3,
        LtMCapacity = 4,
        Samples = 5,
    }
}

using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{

    public enum PM103PhotoState
    {
        CW = 0,
        Scope = 1,
        PEAK = 2,
    }

    public enum BeamType
    {
        FlatTop = 0,
        Gaussian = 1,
        HotSpots = 2
    }

    /// <summary>
    /// Scope and pulse settings for devices that support them. Implementers raise
    /// ScopeSettingsChanged when these settings change.
    /// </summary>
    public interface IScopeDevice
    {
        LimitedDouble AveragingMS { get; set; }

        LimitedDouble TimeBase { get; set; }

        LimitedDouble HorizontalPosition { get; set; }

        SignalShapeType SignalShape { get; set; }

        double MeasFrequency { get; set; }

        bool IsTriggered { get; set; }

        bool SettingsChanged { get; set; }

        void SetStartAndEndTimes(float start, float end);

        bool getIsAutoTrigger();

        void ForcePulseSnapshotOnRun();
        void ForcePulseSnapshotOnStop();
        void SetPulseMode(PM103PhotoState state);
        event System.EventHandler ScopeSettingsChanged;
    }

    public enum TriggerType
    {
        Normal = 0,
        Auto = 1
    }
    public enum TriggerSourceType
    {
        Internal = 0,
        External = 1
    }

    public enum Bandwidth
    {
        low = 0,
        high = 1
    }

    public enum BeamShape : int
    {
        Circular = 0,
        Square = 1,
        Rectangular = 2
    }
    ///<summary>
    /// describes all possible sensor types
    ///</summary>
    public enum SensorType
    {
        /// The measurement input connector is voltage source/measurement input connector
        /// for photodiodes or exclusively for photodetectors 
        Photodiode = 0,
        /// pyrosensors and mikropyrosensors
        Pyrosensor = 1,
        /// thermopiles and microthermopiles
        Thermopile = 2,
        /// min mc6f
        PhotodiodeAdapter = 3,
        /// mc15f
        PyrosensorAdapter = 5,
        /// mc14f or mc16f
        ThermopileAdapter = 4,
        /// four quadrant
        FourQuadrant = 6,
        /// four quadrant adapter
        FourQuadrantAdapter = 7,
    }

    public enum SignalShapeType
    {
        Sine = 0,
        Rectangle = 1,
        Triangle = 2
    }

    public enum TemperatureUnit
    {
        Celsius = 0,
        Fahrenheit = 1,
        Kelvin = 2
    }
    /// <summary>
    /// Starts at 1, so default(S13xFilterState), which is 0, is not a named value.
    /// </summary>
    public enum S13xFilterState
    {
        WithoutFilter = 1,
        WithFilter = 2,
    }

    public interface ICustomName
    {
        void SetCustomName(string name);
    }
}

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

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

    /// <summary>
    /// Registers read through TLPMX.readRegister by PM400.
    /// </summary>
    public enum RegisterTyp : short
    {
        /// operation condition register; bit 0x200 is OpStatusRegister.SCPI_STATUS_READY_TO_FETCH
        RegisterStatus = TLPMConstants.RegOperCond,
        /// auxiliary condition register; bit 0 reports a plugged external NTC sensor
        RegisterExtNtcTempSensorPlugged = TLPMConstants.RegAuxCond,
    }

    /// <summary>
    /// Registers read through TLPMX.readRegister by PM5020.
    /// </summary>
    public enum CR_Register : short
    {
        /// operation condition register; bit 0x200 signals data ready to read
        IDLE_RTR = TLPMConstants.RegOperCond,
        /// auxiliary condition register; bits 4, 5 and 13 report the attached temperature probes
        ADAPTER_INFO = TLPMConstants.RegAuxCond,
    }

    /// <summary>
    /// Channel arguments of the PM5020 temperature and environment sensor measurements.
    /// </summary>
    public enum ChannelId : ushort
    {
        EXT_ONBOARD_NTC = TLPMConstants.Index1,
        EXT_ADAPTER_NTC = TLPMConstants.Index2,
        I2C_TEMEPRATURE_SENSOR = TLPMConstants.Index1,
        I2C_HUMIDITY_SENSOR = TLPMConstants.Index1,
    }

    /// <summary>
    /// Power units of TLPMX.setPowerUnit.
    /// </summary>
    public enum OPowerUnit : short
    {
        POW_Watt = TLPMConstants.PowerUnitWatt,
        POW_dBm = TLPMConstants.PowerUnitDbm,
    }

    /// <summary>
    /// Attribute values of TLPMX.getVoltageRange: the maximum of the set range and the lowest range.
    /// </summary>
    public enum TLPMX_RANGE_TYPES : short
    {
        TLPMX_RANGE_MAXIMUM = TLPMConstants.AttrSetVal,
        TLPMX_RANGE_MINIMUM = TLPMConstants.AttrMinVal,
    }

    /// <summary>
    /// Registers read through TLPMX.readRegister by the pyro sensors.
    /// </summary>
    public enum TLPMX_MEMORY_TYPES : short
    {
        /// operation condition register of the channel; bit 0x200 signals pulse data ready
        TLPMX_MEMORY_STATUS_CONDITION_CHANNELx = TLPMConstants.RegOperCond,
    }

    /// <summary>
    /// Attribute values of TLPMX.getPyrosensorResponsivity.
    /// </summary>
    public enum TLPMX_RESPONSIVITY_TYPES : short
    {
        TLPMX_RESPONSIVITY_TYPE_CURRENT = TLPMConstants.AttrSetVal,
    }

    /// <summary>
    /// Attribute values of TLPMX.getPeakThreshold.
    /// </summary>
    public enum TLPMX_THRESHOLD_ATTRIBUTES : short
    {
        TLPMX_THRESHOLD_LEVEL = TLPMConstants.AttrSetVal,
        TLPMX_THRESHOLD_MINIMUM = TLPMConstants.AttrMinVal,
        TLPMX_THRESHOLD_MAXIMUM = TLPMConstants.AttrMaxVal,
    }

    /// <summary>
    /// Status codes of the VISA reads the driver forwards.
    /// </summary>
    internal static class VisaNativeMethods
    {
        public const int VI_SUCCESS = 0;
    }

    /// <summary>
    /// Node names of the settings tree.
    /// </summary>
    internal static class Nodes
    {
        public const string Device = "Device";
        public const string Display = "Display";
    }
}

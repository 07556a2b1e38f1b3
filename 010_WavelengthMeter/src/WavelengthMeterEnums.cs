namespace WavelengthMeter
{
    using Thorlabs.WAVE_32.Interop;

    /// <summary>
    /// Values are the driver's codes (TLWAVEConstants), since they are cast to and from the
    /// device's unit, mode and source bytes.
    /// </summary>
    public enum WavelengthMeterMeasurementType
    {
        WavelengthAir = TLWAVEConstants.MeasUnitWavelengthAir,
        WavelengthVacuum = TLWAVEConstants.MeasUnitWavelengthVacuum,
        Frequency = TLWAVEConstants.MeasUnitFreqency,
        Wavenumber = TLWAVEConstants.MeasUnitWavenumber
    }

    public enum WavelengthMeterMeasurementMode
    {
        Normal = TLWAVEConstants.ModeSlow,
        FastSlow = TLWAVEConstants.ModeFast
    }

    public enum WavelengthMeterReferenceSource
    {
        Internal = TLWAVEConstants.SourceInternal,
        External = TLWAVEConstants.SourceExternal
    }
}

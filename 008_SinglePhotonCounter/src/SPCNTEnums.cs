/*
 * Enumerations for the counter's display brightness, its measurement mode and the kind of value it
 * reports.
 */
namespace SinglePhotonCounter
{
    public enum SPCNTBrightnessParams
    {
        Off = 0,
        On = 1,
        Dimmed = 2
    }

    public enum SPCNTMeasurementMode
    {
        InternalBinning = 0,
        Gated = 1
    }

    public enum SPCNTMeasurementValue
    {
        Frequency = 0,
        Counts = 1
    }
}

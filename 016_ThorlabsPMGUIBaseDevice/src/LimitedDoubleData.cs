namespace Thorlabs.PMGUI.BaseDevice
{
    // plain property version of the LimitedDouble class
    public class LimitedDoubleData
    {
        /// <summary>
        /// Holds the same three numbers without change notification, suitable for serialization or
        /// copying.
        /// </summary>
        public double Value { get; set; }

        public double UpperBound { get; set; }

        public double LowerBound { get; set; }
    }
}

/*
 * Holds the photon counter's own settings on top of the shared device settings, as plain settable
 * properties.
 */
namespace SinglePhotonCounter
{
    using System.Windows.Media;

    using Thorlabs.PMGUI.BaseDevice;

    public class SPCNTSettings : DeviceSettings
    {
        #region Constructors

        public SPCNTSettings()
        {
            // Every new settings object starts with a transparent device color.
            this.DeviceColor = Colors.Transparent;
        }

        #endregion Constructors

        #region Properties

        public SPCNTBrightnessParams Brightness { get; set; } = SPCNTBrightnessParams.On;

        public LimitedDouble BinLength { get; set; }

        public LimitedDouble DeadTime { get; set; }

        /// <summary>
        /// Left unset, MeasMode is InternalBinning and MeasValue is Frequency, the zero members of
        /// their enums.
        /// </summary>
        public SPCNTMeasurementMode MeasMode { get; set; }

        public SPCNTMeasurementValue MeasValue { get; set; }

        public LimitedDouble Threshold { get; set; }

        #endregion Properties
    }
}

/*
 * Holds the calibration details for the calibration with the filter, shown as four string
 * properties under the CalibrationWithFilter settings node at indices 18 to 21. The constructor
 * marks this variant with filter position 2.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class UserCalibrationWithFilter : UserCalibration
    {
        private string calibrationType = String.Empty;
        [Settings(Binding = "CalibrationType", ControlType = "CustomCalibration", Name = "Type", MethodToCall = "", Node = "CalibrationWithFilter", Index = 18)]
        public override string CalibrationType
        {
            get { return calibrationType; }
            set
            {
                // The setter returns early when the value is unchanged, so RaisePropertyChanged
                // fires only on a real change; the three properties below follow the same pattern.
                if (calibrationType == value)
                    return;
                calibrationType = value;
                RaisePropertyChanged("CalibrationType");
            }
        }

        private string pmCalibration = String.Empty;
        /// <summary>
        /// The warning attributes refer to NeedsCalibration and SensorNeedsCalibration by name. The
        /// CustomCalibration property below carries its warning text inline and refers to
        /// CustomCalibrationInvalid.
        /// </summary>
        [Settings(Binding = "PMCalibration", ControlType = "WarningLabel", Name = "Powermeter", MethodToCall = "", Node = "CalibrationWithFilter", Index = 19,
            PropertyType = typeof(string), Unit = "", WarningText = "CalibrationWarning", WarningVisible = "NeedsCalibration")]
        public override string PMCalibration
        {
            get { return pmCalibration; }
            set
            {
                if (pmCalibration == value)
                    return;
                pmCalibration = value;
                RaisePropertyChanged("PMCalibration");
            }
        }

        private string sensorCalibration = String.Empty;
        [Settings(Binding = "SensorCalibration", ControlType = "WarningLabel", Name = "Sensor", MethodToCall = "", Node = "CalibrationWithFilter", Index = 20,
            PropertyType = typeof(string), Unit = "", WarningText = "CalibrationWarning", WarningVisible = "SensorNeedsCalibration")]
        public override string SensorCalibration
        {
            get { return sensorCalibration; }
            set
            {
                if (sensorCalibration == value)
                    return;
                sensorCalibration = value;
                RaisePropertyChanged("SensorCalibration");
            }
        }

        private string customCalibration = String.Empty;
        /// <summary>
        /// This property shares the display Name "Sensor" with SensorCalibration and is kept apart
        /// from it by its Binding and Index.
        /// </summary>
        [Settings(Binding = "CustomCalibration", ControlType = "WarningLabel", Name = "Sensor", MethodToCall = "", Node = "CalibrationWithFilter", Index = 21,
    PropertyType = typeof(string), Unit = "", WarningText = "The user calibration is invalid, it is older than the factory calibration.", WarningVisible = "CustomCalibrationInvalid")]
        public override string CustomCalibration
        {
            get { return customCalibration; }
            set
            {
                if (customCalibration == value)
                    return;
                customCalibration = value;
                RaisePropertyChanged("CustomCalibration");
            }
        }

        public UserCalibrationWithFilter(PMDevice powerMeter, TLPMX device, ushort chan, IMessenger logger) : base(powerMeter, device, chan, logger)
        {
            // filterPositon 2 sets this class apart from UserCalibrationWithoutFilter, which uses
            // 1; the field is declared in UserCalibration.
            filterPositon = 2;
        }
    }
}

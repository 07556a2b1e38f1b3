/*
 * Calibration state of one sensor channel: it shows dates and warning flags for the powermeter and
 * sensor calibrations, and handles switching between factory and user calibrations or writing a
 * new one. Dates and the two need-calibration flags are set from the PMDevice in the constructor.
 * The device operations are queued on PowerMeter.actionQueue. Each queued action writes the
 * calibration setting, waits, reinitializes the sensor on this channel, waits again and closes the
 * PowerMeter, so the connection has to be opened again before new values can be read. Every
 * bindable property setter skips equal values and raises PropertyChanged only on a real change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
	public class UserCalibration : Prism.Mvvm.BindableBase
	{
        private IMessenger logger;
        /// <summary>
        /// Starts at 1 and is set to 1 again in the constructor; outside code can read it only
        /// through FilterPosition.
        /// </summary>
        protected int filterPositon = 1;


        /// <summary>
        /// Strings that name the two calibration kinds.
        /// </summary>
        public static string TypeFactory { get; } = "Factory";
        public static string TypeUser { get; } = "User";

        /// <summary>
        /// Default only; the constructor always replaces it with the channel passed in.
        /// </summary>
        private ushort channel = 1;
        /// <summary>
        /// Limits published to callers: 4 calibrations, up to 8 support points each, correction
        /// factors between 0.8 and 1.2.
        /// </summary>
        public int MaxCalibrations { get; } = 4;
        public int MaxSupportPointsOfCal { get; } = 8; // 1 ... 8
        public double MinCorrectionFactor { get; } = 0.8;
        public double MaxCorrectionFactor { get; } = 1.2;

        #region Data

        private TLPMX device;

        #endregion

        public PMDevice PowerMeter { get; }

        #region Proeperties

        public int FilterPosition { get { return filterPositon; } }

        private string calibrationType = string.Empty;
        /// <summary>
        /// The type of the calibration. Factory or User
        /// </summary>
        [Settings(Binding = "CalibrationType", 
            ControlType = "CustomCalibration", 
            Name = "CalibrationType", 
            MethodToCall = "", 
            Node = "CalibrationNode", 
            BindingEnable = "CalibrationTypeReady",
            Index = 14)]
        public virtual string CalibrationType
        {
            get { return calibrationType; }
            set
            {
                if (calibrationType == value)
                    return;
                calibrationType = value;
                RaisePropertyChanged("CalibrationType");
            }
        }

        /// <summary>
        /// Drives the enable state of the CalibrationType control, named in its attribute as
        /// BindingEnable.
        /// </summary>
        private bool calibrationTypeReady = false;
        public bool CalibrationTypeReady
        {
            get { return calibrationTypeReady; }
            set
            {
                if (calibrationTypeReady == value)
                    return;
                calibrationTypeReady = value;
                RaisePropertyChanged("CalibrationTypeReady");
            }
        }

        private string pmCalibration = string.Empty;
        /// <summary>
        /// The latest calibration date of the powermeter.
        /// </summary>
        [Settings(Binding = "PMCalibration", 
            ControlType = "WarningLabel", 
            Name = "Powermeter", 
            MethodToCall = "", 
            Node = "CalibrationNode",
            Index = 15,
            PropertyType = typeof(string),
            Unit = "",
            WarningText = "CalibrationWarning",
            WarningVisible = "NeedsCalibration"
            )]
        public virtual string PMCalibration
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

        /// <summary>
        /// Shown by the Powermeter warning label through its WarningVisible binding; computed from
        /// PowermeterDate in the constructor.
        /// </summary>
        private bool needsCalibration;
        public bool NeedsCalibration
        {
            get { return needsCalibration; }
            set
            {
                if (needsCalibration == value)
                    return;
                needsCalibration = value;
                RaisePropertyChanged("NeedsCalibration");
            }
        }

        private string sensorCalibration = string.Empty;
        /// <summary>
        /// The latest calibration date of the connected sensor
        /// </summary>
        [Settings(Binding = "SensorCalibration", 
            ControlType = "WarningLabel", 
            Name = "Sensor", 
            MethodToCall = "", 
            Node = "CalibrationNode",
            Index = 16,
            PropertyType = typeof(string),
            Unit = "",
            WarningText = "CalibrationWarning",
            WarningVisible = "SensorNeedsCalibration"
            )]
        public virtual string SensorCalibration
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

        /// <summary>
        /// Warning flag for the sensor label, computed from SensorDate in the constructor.
        /// </summary>
        private bool sensorNeedsCalibration;
        public bool SensorNeedsCalibration
        {
            get { return sensorNeedsCalibration; }
            set
            {
                if (sensorNeedsCalibration == value)
                    return;
                sensorNeedsCalibration = value;
                RaisePropertyChanged("SensorNeedsCalibration");
            }
        }

        private string customCalibration = string.Empty;
        [Settings(Binding = "CustomCalibration",
            ControlType = "WarningLabel",
            Name = "Sensor",
            MethodToCall = "",
            Node = "CalibrationNode",
            Index = 17,
            PropertyType = typeof(string),
            Unit = "",
            WarningText = @"The user calibration is invalid, it is older than the factory calibration.",
            WarningVisible = "CustomCalibrationInvalid"
            )]
        public virtual string CustomCalibration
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

        private bool customCalibrationInvalid;
        /// <summary>
        /// The user calibration is only valid if its newer than the factory calibration.
        /// </summary>
        public bool CustomCalibrationInvalid
        {
            get { return customCalibrationInvalid; }
            set
            {
                if (customCalibrationInvalid == value)
                    return;
                customCalibrationInvalid = value;
                RaisePropertyChanged("CustomCalibrationInvalid");
            }
        }

        /// <summary>
        /// Collection of user calibrations for binding; it starts empty and is not filled by the
        /// methods in this class.
        /// </summary>
        public ObservableCollection<SensorCal> UserCalibrations { get; set; }
        
        private SensorCal actualUserCalibration;
        /// <summary>
        /// The currently selected user calibration.
        /// </summary>
        public SensorCal ActualUserCalibration
        {
            get { return actualUserCalibration; }
            set
            {
                // Uses the == operator, so a SensorCal that is equal by that operator raises no
                // change.
                if (actualUserCalibration == value)
                {
                    return;
                }
                actualUserCalibration = value;
                RaisePropertyChanged(nameof(ActualUserCalibration));
            }
        }

        public string PowermeterDate { get; set; }

        public string SensorDate { get; set; }

        #endregion


        public UserCalibration(PMDevice powerMeter, TLPMX device, ushort chan, IMessenger logger)
        {
            this.PowerMeter = powerMeter;
            this.device = device;
            this.channel = chan;
            this.logger = logger;
            UserCalibrations = new ObservableCollection<SensorCal>();
            // Starts with an empty SensorCal so bindings never see a null selection.
            ActualUserCalibration = new SensorCal();

            // Both dates are taken from the PMDevice and its Sensor, and each one decides its
            // warning flag through PMDevice.IsNewCalibrationNecessary.
            PowermeterDate = powerMeter.Calibrated;
            SensorDate = powerMeter.Sensor.Calibration;

            NeedsCalibration = PMDevice.IsNewCalibrationNecessary(PowermeterDate);
            SensorNeedsCalibration = PMDevice.IsNewCalibrationNecessary(SensorDate);


            filterPositon = 1;
        }

        public void SetSensorUserCalibration(ushort index)
        {
            // The try covers only the log and the state switch; if it throws, the error is logged
            // and the sensor is still reinitialized and the PowerMeter closed.
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                try
                {
                    logger.SaveOnLogfile(PowerMeter.SerialNumber + " : activate user calibration " + index);
                    // Passing true enables the calibration stored at index for this channel.
                    device.setPowerCalibrationPointsState(index, true, channel);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Error on set user calibration " + index + " : " + ex.ToString());
                }
                // Waits 60 ms before reinitializing and 2 s before closing.
                Thread.Sleep(60);
                device.reinitSensor(channel);
                Thread.Sleep(2000);
                PowerMeter.Close();
            }));
        }

        public void SetSensorFactoryCalibration(ushort index)
        {
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                try
                {
                    logger.SaveOnLogfile(PowerMeter.SerialNumber + " : set factory calibration " + index);
                    // Passing false for the index switches this channel back to factory
                    // calibration.
                    device.setPowerCalibrationPointsState(index, false, channel);
                }
                catch (Exception ex) 
                {
                    logger.SaveOnLogfile(PowerMeter.SerialNumber + " : Error on set factory calibration: " + ex.ToString());
                }
                // The pause before reinitializing is 125 ms here, longer than in
                // SetSensorUserCalibration.
                Thread.Sleep(125);
                device.reinitSensor(channel);
                Thread.Sleep(2000);
                PowerMeter.Close();
            }));
        }


        /// <summary>
        /// Adds a new user calibration. The max count is defined.
        /// </summary>
        /// <param name="calData"></param>
        public void AddNewUserCalibration(SensorCal calData)
        {
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                logger.SaveOnLogfile(PowerMeter.SerialNumber + " : add user calibration index " + calData.Index);

                // Splits the (wavelength, factor) pairs into two parallel arrays in the same
                // order, e.g. pairs (633, 1.02) and (1064, 0.98) give wavelengths [633, 1064] and
                // factors [1.02, 0.98].
                double[] wavelengths =
                                  calData.WavelenghtCorrFcts.Select(i => i.Item1).ToArray<double>();
                double[] correctionFactors =
                    calData.WavelenghtCorrFcts.Select(i => i.Item2).ToArray<double>();

                logger.SaveOnLogfile(PowerMeter.SerialNumber + " : Author  " + calData.Author);
                logger.SaveOnLogfile(PowerMeter.SerialNumber + " : wavelenghts amount " + wavelengths.Length);
                logger.SaveOnLogfile(PowerMeter.SerialNumber + " : correctionFactors amount " + correctionFactors.Length);
                logger.SaveOnLogfile(PowerMeter.SerialNumber + " : FilterPosition  " + calData.FilterPosition);

                // Overwrites the caller's SupportPoints with the pair count, so the count sent
                // always matches the array lengths; two pairs give 2.
                calData.SupportPoints = (ushort)wavelengths.Length;
                // Writes the points first and only then enables that index, with a 125 ms pause
                // after each step.
                device.setPowerCalibrationPoints(calData.Index, calData.SupportPoints, wavelengths, correctionFactors, calData.Author, calData.FilterPosition, channel);
                Thread.Sleep(125);
                device.setPowerCalibrationPointsState(calData.Index, true, channel);
                Thread.Sleep(125);
                // No try here: an exception from the device calls ends the action before the
                // sensor is reinitialized and the PowerMeter closed.
                device.reinitSensor(channel);
                Thread.Sleep(2000);
                PowerMeter.Close();
            }));
        }

        /// <summary>
        /// Checks if the user calibration is active.
        /// </summary>
        /// <returns></returns>
        private bool IsUserCalibrationEmabled()
        {
            // Returns false when reading the register throws as well as when the bit is clear.
            short register = default(short);
            try
            {

                device.readRegister(18 + 1, out register); //19  is STAT:OPER register read 

                logger.SaveOnLogfile("Use Calibration enabled: " + register);
                //"Use Calibration" is State0 b3 in STAT:OPER register. Check for this state.
                if ((register & (1 << 3)) > 0)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
    }
}

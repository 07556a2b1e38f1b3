/*
 * Extends the base power meter with two jobs done between measurements: watching for an external
 * temperature sensor and reading the user calibration sets stored on the instrument.
 * InitializeSensor builds the calibration objects, with a second one for some sensors. From the
 * driver type and sensor kind, it decides whether calibration sets are read at all. Outside a
 * record, UpdateMeasurements then checks the external sensor at most once per second and reads one
 * more calibration set per call until the list holds MaxCalibrations entries. Most results reach
 * the sensor through asynchronous UI-thread calls, so its lists and flags change later than the
 * device reads that produced them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    public class PMAnalog : PMDevice
    {
        /// <summary>
        /// Created when register bit 0 is seen set and set back to null, on the UI thread, once the
        /// bit clears.
        /// </summary>
        public ExtNTCTemperatureSensor extTemperatureSensor { get; set; }    // The external temperature sensor will be treated as good as a new device.
        /// <summary>
        /// Restarted after every register read, so the interval counts from the last read.
        /// </summary>
        protected readonly Stopwatch watchTempSensorConnection;    // We need to check periodical if an external sensor was connected.
        protected const int tempSensorConnectionToWait = 1000;             // We want to check the connection status every 1000ms.

        /// <summary>
        /// Lets the first SearchUpdatetemperatureSensor call read the register without waiting for
        /// the stopwatch; cleared after that read.
        /// </summary>
        protected bool init = true;  // Flag used to check the ext. temperature sensor only once
        /// <summary>
        /// Only bit 0 is examined.
        /// </summary>
        protected short registerValue;  // Saves the register value. Register value tells us if the an external temperature is connected or not.

        /// <summary>
        /// Set to true on the UI thread just before OnReload when the external sensor appears;
        /// RemoveExtTempProperties is set the same way when it disappears.
        /// </summary>
        public bool AddExtTempProperties { get; set; } = false;
        public bool RemoveExtTempProperties { get; set; } = false;

        /// <summary>
        /// Both are set in InitializeSensor only when the base setup succeeds; together they decide
        /// whether UpdateMeasurements reads calibration sets.
        /// </summary>
        protected bool useTLDriver;
        protected bool isAdapaterPyroOr4Q;

        /// <summary>
        /// The stopwatch starts at construction, and init keeps the first check from waiting for
        /// it.
        /// </summary>
        public PMAnalog(IMessenger logger) : base(logger)
        {
            extTemperatureSensor = null;
            watchTempSensorConnection = new Stopwatch();
            watchTempSensorConnection.Start();
        }

        public override bool InitializeSensor(ushort channel = 1)
        {
            bool sensorInitialized = base.InitializeSensor(channel);

            if (sensorInitialized)
            {
                // Adapters, pyro and four-quadrant sensors are grouped because they skip the
                // calibration-set reading.
                isAdapaterPyroOr4Q = Sensor.IsAdapter || Sensor is Pyro || Sensor is FourQuadrant;
                useTLDriver = device.IsUsingTLPMDriver();

                // Sensors whose name contains S13, or that have a filter slider, get two
                // calibration objects: one built as UserCalibrationWithoutFilter and one as
                // UserCalibrationWithFilter. All others get a single UserCalibration, and
                // CalibrationDataSC13 is not assigned here.
                if ((!string.IsNullOrEmpty(Sensor.Name) && Sensor.Name.Contains("S13")) || Sensor.HasFilterSlider)
                {
                    Sensor.CalibrationData = new UserCalibrationWithoutFilter(this, device, channel, logger);
                    Sensor.CalibrationDataSC13 = new UserCalibrationWithFilter(this, device, channel, logger);
                }
                else
                {
                    Sensor.CalibrationData = new UserCalibration(this, device, channel, logger);
                }
                // With the driver and an ordinary sensor, the lists are emptied and set to the
                // factory type and marked not ready, so GetCalibrationType refills them starting
                // at index 1.
                if (useTLDriver && !isAdapaterPyroOr4Q)
                {
                    Common.FireAsyncActionOnUI(() =>
                    {
                        Sensor.CalibrationData.UserCalibrations.Clear();
                        Sensor.CalibrationData.CalibrationType = UserCalibration.TypeFactory;

                        if (Sensor.CalibrationDataSC13 != null)
                        {
                            Sensor.CalibrationDataSC13.UserCalibrations.Clear();
                            Sensor.CalibrationDataSC13.CalibrationType = UserCalibration.TypeFactory;
                        }
                        Sensor.CalibrationData.CalibrationTypeReady = false;
                    }, System.Windows.Threading.DispatcherPriority.Background);

                    // The meter and sensor calibration dates are copied into the calibration
                    // objects and then blanked, so from here on they are held only there.
                    Sensor.CalibrationData.PMCalibration = Calibrated;
                    Sensor.CalibrationData.SensorCalibration = Sensor.Calibration;
                    Sensor.CalibrationData.CustomCalibration = string.Empty;

                    if (Sensor.CalibrationDataSC13 != null)
                    {
                        Sensor.CalibrationDataSC13.PMCalibration = Calibrated;
                        Sensor.CalibrationDataSC13.SensorCalibration = Sensor.Calibration;
                        Sensor.CalibrationDataSC13.CustomCalibration = string.Empty;
                    }

                    Calibrated = string.Empty;
                    Sensor.Calibration = string.Empty;
                }
                else if (useTLDriver && isAdapaterPyroOr4Q)
                {
                    // Adapters, pyro and 4Q sensors get a blank calibration type and no set
                    // reading.
                    Sensor.CalibrationData.CalibrationType = string.Empty;

                    if (Sensor.CalibrationDataSC13 != null)
                        Sensor.CalibrationDataSC13.CalibrationType = string.Empty;
                }
                else
                {
                    // Without the driver, the calibration type is blanked and the analog output
                    // values are cleared, including the extra slope and voltage fields of both
                    // four-quadrant classes.
                    Sensor.CalibrationData.CalibrationType = string.Empty;

                    if (Sensor.CalibrationDataSC13 != null)
                        Sensor.CalibrationDataSC13.CalibrationType = string.Empty;

                    Sensor.AnalogVoltageValue = null;
                    Sensor.AnalogResponsivity = null;

                    if (Sensor is FourQPM102)
                    {
                        (Sensor as FourQPM102).PositonAnalogOutputSlope = null;
                        (Sensor as FourQPM102).PositonAnalogOutputSlopes = null;
                        (Sensor as FourQPM102).AnalogVoltageValue2 = null;
                        (Sensor as FourQPM102).AnalogVoltageValue3 = null;
                    }
                    else if (Sensor is FourQAdapterPM102)
                    {
                        (Sensor as FourQAdapterPM102).PositonAnalogOutputSlope = null;
                        (Sensor as FourQAdapterPM102).PositonAnalogOutputSlopes = null;
                        (Sensor as FourQAdapterPM102).AnalogVoltageValue2 = null;
                        (Sensor as FourQAdapterPM102).AnalogVoltageValue3 = null;
                    }
                }

                // Thanks to init, this first call reads the register at once rather than waiting a
                // full interval.
                SearchUpdatetemperatureSensor();

                if (Sensor is FourQuadrant)
                {
                    double beamDiameter = 0;
                    // The four-quadrant beam diameter is read from the device, stored on the
                    // sensor and logged with the serial number.
                    device.getBeamDia(2, out beamDiameter, Sensor.ChannelIndex);
                    (Sensor as FourQuadrant).Diameter = beamDiameter;
                    logger.SaveOnLogfile(SerialNumber + " : 4Q diameter is " + beamDiameter.ToString());
                }
            }
            return sensorInitialized;
        }

        public override void UpdateMeasurements()
        {
            base.UpdateMeasurements();

            // Both extra tasks are paused during a record; otherwise each call does at most one
            // register check and reads at most one calibration set.
            if (!IsRecording)
            {
                SearchUpdatetemperatureSensor();
                if (useTLDriver && !isAdapaterPyroOr4Q)
                    GetCalibrationType();
            }
        }
        public virtual void SearchUpdatetemperatureSensor()
        {
            // Reads at most once per tempSensorConnectionToWait ms; with calls every 200 ms, about
            // every fifth call reaches the device.
            if (watchTempSensorConnection.Elapsed.TotalMilliseconds >= tempSensorConnectionToWait || init)
            {
                // Serial devices get a 15 ms pause before the register read.
                if (IsSerialDevice)
                    Thread.Sleep(15);

                device.readRegister(19, out registerValue);
                watchTempSensorConnection.Restart();
                // Bit 0 set is treated as an attached external sensor.
                if ((registerValue & 1) > 0)
                {
                    if (extTemperatureSensor == null)
                    {
                        // A failed creation is swallowed and leaves the field null, so the next
                        // read tries again.
                        try
                        {
                            extTemperatureSensor = new ExtNTCTemperatureSensor(Sensor);
                            extTemperatureSensor.initializeTemperatureSensor();
                            Common.FireAsyncActionOnUI(() =>
                            {
                                AddExtTempProperties = true;
                                OnReload(EventArgs.Empty);
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                        catch { }
                    }
                    // The temperature is read on every check. Fahrenheit is derived as 9*C/5+32
                    // and both values are rounded to 3 decimals, e.g. 25.0 gives 77.0.
                    if (extTemperatureSensor != null)
                    {
                        try
                        {
                            device.measExtNtcTemperature(out double extNTCTemp, Sensor.ChannelIndex);
                            Common.FireAsyncActionOnUI(() =>
                                {
                                    extTemperatureSensor.ExtNtcTemperatureCelsius = Math.Round(extNTCTemp, 3);
                                    extTemperatureSensor.ExtNtcTemperatureFahrenheit = Math.Round(9.0 * extNTCTemp / 5.0 + 32.0, 3);
                                }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                        catch
                        {
                            // On a read error both values become NaN; these are set on the calling
                            // thread, not through the dispatcher.
                            extTemperatureSensor.ExtNtcTemperatureCelsius = double.NaN;
                            extTemperatureSensor.ExtNtcTemperatureFahrenheit = double.NaN;
                        }
                    }
                }
                // The field becomes null only when the UI action runs, so a check in between still
                // sees the old object.
                if ((registerValue & 1) == 0 && extTemperatureSensor != null)
                {
                    Common.FireAsyncActionOnUI(() =>
                        {
                            extTemperatureSensor = null;
                            RemoveExtTempProperties = true;
                            OnReload(EventArgs.Empty);
                        }, System.Windows.Threading.DispatcherPriority.Background);
                }
                init = false;
            }
        }

        protected void GetCalibrationType()
        {
            // Runs while the stored count differs from MaxCalibrations and reads the set at index
            // Count+1, e.g. set 3 when two are stored.
            if (Sensor.CalibrationData != null && Sensor.CalibrationData.UserCalibrations.Count != Sensor.CalibrationData.MaxCalibrations)
            {
                // PulseModeChangeDone is cleared while sets are still being read and set true
                // again in the else branch once the list is full.
                if (Sensor is PhotoPM103)
                {
                    // New user calibration should be determined again upcoming scans
                    Common.FireAsyncActionOnUI(() => (Sensor as PhotoPM103).PulseModeChangeDone = false, System.Windows.Threading.DispatcherPriority.Normal);
                }

                if (Sensor is PhotoPM103 && (Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK)
                {
                    // better would be to read status but PTR3 does not seems to work well with PM103
                    Thread.Sleep(125);
                }
                ushort index = (ushort)(Sensor.CalibrationData.UserCalibrations.Count + 1);
                // Acquisition is aborted, with a 60 ms pause, before the calibration queries.
                device.writeRaw("ABOR");
                Thread.Sleep(60);

                StringBuilder serialNItmp = new StringBuilder(256);
                StringBuilder dateTmp = new StringBuilder(256);
                ushort numPoints = 0;
                StringBuilder customerTmp = new StringBuilder(256);
                ushort filterTmp = 0;

                // en-US gives English month abbreviations in the converted date text.
                CultureInfo tempENCulture = new CultureInfo("en-US");
                uint count = 0;
                bool callIsAvailable = false;
                bool stateIsValid = false;

                try
                {
                    // The state query also tests whether the set exists. If it throws
                    // ExternalException, the error reply is logged, an empty preamble and a
                    // definition are written for this index, and the set is handled as
                    // unavailable.
                    try
                    {
                        StringBuilder calState = new StringBuilder(256);
                        device.writeRaw("SENSe1:CORRection:CSET" + index.ToString() + ":STATe?");
                        device.readRaw(calState, 256u, out count);
                        string tempST = calState.ToString();
                        if (!string.IsNullOrEmpty(tempST))
                        {
                            // Any reply containing 1 counts as an active set.
                            if (tempST.Equals("1") || tempST.Contains("1"))
                                stateIsValid = true;
                        }
                        callIsAvailable = true;
                    }
                    catch (System.Runtime.InteropServices.ExternalException)
                    {
                        StringBuilder answer = new StringBuilder(256);
                        try
                        {
                            device.writeRaw("SYST:ERR?");
                            device.readRaw(answer, 256u, out count);
                            logger.SaveOnLogfile(SerialNumber + " : First Cal Set answer: " + answer.ToString());
                        }
                        catch (Exception eC)
                        {
                            logger.SaveOnLogfile(SerialNumber + " : First Cal Set Error: " + eC.Message);
                        }

                        try
                        {
                            device.writeRaw("SENSe1:CORRection:CSET:PREamble \"\",\"\",\"\",1");
                            device.writeRaw("SENSe1:CORRection:CSET" + index.ToString() + ":DEFine");
                        }
                        catch (Exception eC)
                        {
                            logger.SaveOnLogfile(SerialNumber + " : Second Cal Set Error: " + eC.Message);
                        }

                        try
                        {
                            device.writeRaw("SYST:ERR?");
                            device.readRaw(answer, 256u, out count);
                            logger.SaveOnLogfile(SerialNumber + " : Third Cal Set answer: " + answer.ToString());
                        }
                        catch (Exception eC)
                        {
                            logger.SaveOnLogfile("Third Cal Set Error: " + eC.Message);
                        }
                        callIsAvailable = false;
                    }

                    logger.SaveOnLogfile(SerialNumber + " : Cal " + index.ToString() + " state " + stateIsValid.ToString());
                    string convertedDate = string.Empty;
                    if (callIsAvailable)
                    {
                        Thread.Sleep(125);
                        // Fills the set's serial number, date, point count, author and filter
                        // position for the sensor's channel.
                        device.getPowerCalibrationPointsInformation(index, serialNItmp, dateTmp, out numPoints, customerTmp, out filterTmp, Sensor.ChannelIndex);
                        logger.SaveOnLogfile(SerialNumber + " : Cal " + index.ToString() + " : " + serialNItmp.ToString() + " : has points " + numPoints.ToString() + " : " + customerTmp.ToString() + " : " + filterTmp.ToString() + ":" + stateIsValid.ToString());
                        string dateHelpString = dateTmp.ToString();
                        convertedDate = dateHelpString;

                        try
                        {
                            if (!string.IsNullOrEmpty(dateHelpString))
                            {
                                DateTime answerD;
                                // If the date cannot be parsed, the raw text from the device is
                                // kept.
                                if (DateTime.TryParse(dateTmp.ToString(), out answerD))
                                    convertedDate = answerD.ToString("dd-MMM-yyyy", tempENCulture);
                            }
                        }
                        catch { }

                        SensorCal cal = new SensorCal
                        {
                            Serialnumber = serialNItmp.ToString(),
                            Author = customerTmp.ToString(),
                            Date = convertedDate,
                            State = stateIsValid,
                            FilterPosition = filterTmp,
                            Index = index,
                            SupportPoints = numPoints,
                        };
                        callIsAvailable = !string.IsNullOrEmpty(cal.Serialnumber);

                        // The correction table is padded with a point 10 below the lower
                        // wavelength bound and one 10 above the upper bound, reusing the first and
                        // last factors, so 3 stored points give 5 entries.
                        if (numPoints > 0)
                        {
                            double[] corrwavelangth = new double[numPoints];
                            double[] corrFactors = new double[numPoints];
                            device.getPowerCalibrationPoints(index, numPoints, corrwavelangth, corrFactors, Sensor.ChannelIndex);
                            cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(Sensor.Wavelength.LowerBound - 10, corrFactors[0], "", ""));
                            for (int i = 0; i < numPoints; i++)
                                cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(corrwavelangth[i], corrFactors[i], "", ""));
                            cal.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(Sensor.Wavelength.UpperBound + 10, corrFactors[numPoints - 1], "", ""));
                        }
                        Thread.Sleep(60);

                        Common.FireAsyncActionOnUI(() =>
                        {
                            // Only an active set with a serial number can switch to the user type.
                            // The serial must match the sensor and the filter position must match
                            // that calibration object's. Then the factory dates are blanked and
                            // the set date sets CustomCalibrationInvalid.
                            if (!string.IsNullOrEmpty(serialNItmp.ToString()) & stateIsValid)
                            {
                                logger.SaveOnLogfile(serialNItmp.ToString() + " : Position filter from user calibration is " + filterTmp.ToString());
                                if (Sensor.SerialNumber.Equals(serialNItmp.ToString()) && filterTmp == Sensor.CalibrationData.FilterPosition)
                                {
                                    Sensor.CalibrationData.CalibrationType = UserCalibration.TypeUser;
                                    Sensor.CalibrationData.CustomCalibration = convertedDate;
                                    Sensor.CalibrationData.CustomCalibrationInvalid = PMDevice.IsCustomCalibrationOlder(convertedDate, Sensor.CalibrationData.SensorCalibration);
                                    Sensor.CalibrationData.PMCalibration = string.Empty;
                                    Sensor.CalibrationData.SensorCalibration = string.Empty;
                                }

                                if (Sensor.SerialNumber.Equals(serialNItmp.ToString()) && Sensor.CalibrationDataSC13 != null && filterTmp == Sensor.CalibrationDataSC13.FilterPosition)
                                {
                                    Sensor.CalibrationDataSC13.CalibrationType = UserCalibration.TypeUser;
                                    Sensor.CalibrationDataSC13.CustomCalibration = convertedDate;
                                    Sensor.CalibrationDataSC13.CustomCalibrationInvalid = PMDevice.IsCustomCalibrationOlder(convertedDate, Sensor.CalibrationData.SensorCalibration);
                                    Sensor.CalibrationDataSC13.PMCalibration = string.Empty;
                                    Sensor.CalibrationDataSC13.SensorCalibration = string.Empty;
                                }
                            }

                            // Every set read is added to each list whether active or not, so the
                            // count advances; reaching MaxCalibrations marks the type ready.
                            Sensor.CalibrationData.UserCalibrations.Add(cal);

                            if (Sensor.CalibrationDataSC13 != null)
                                Sensor.CalibrationDataSC13.UserCalibrations.Add(cal);

                            if (Sensor.CalibrationData.UserCalibrations.Count == Sensor.CalibrationData.MaxCalibrations)
                            {
                                Sensor.CalibrationData.CalibrationTypeReady = true;
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);

                    }
                    else
                    {
                        // An unavailable set is stored as an empty placeholder so the next call
                        // moves to the following index.
                        logger.SaveOnLogfile(SerialNumber + " : Cal " + index.ToString() + " has no valid user calibration.");
                        SensorCal cal = new SensorCal
                        {
                            Serialnumber = string.Empty,
                            Author = string.Empty,
                            Date = convertedDate,
                            State = stateIsValid,
                            FilterPosition = filterTmp,
                            Index = index,
                            SupportPoints = numPoints
                        };

                        Common.FireAsyncActionOnUI(() =>
                        {
                            Sensor.CalibrationData.UserCalibrations.Add(cal);

                            if (Sensor.CalibrationDataSC13 != null)
                                Sensor.CalibrationDataSC13.UserCalibrations.Add(cal);

                            if (Sensor.CalibrationData.UserCalibrations.Count == Sensor.CalibrationData.MaxCalibrations)
                            {
                                Sensor.CalibrationData.CalibrationTypeReady = true;
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }
                catch (Exception ex)
                {
                    // Nothing is added on this path, so the same index is read again on a later
                    // call, after a 500 ms pause here.
                    logger.SaveOnLogfile(SerialNumber + " : Error getting calibration data index " + index.ToString() + " : " + ex.ToString());
                    Thread.Sleep(500);
                }
                // Whatever the outcome, the error query is answered and the measurement restarted
                // as Current or Voltage, with 30 ms pauses between steps.
                StringBuilder answerTmp = new StringBuilder(256);
                device.writeRaw("SYST:ERR?");
                Thread.Sleep(30);
                device.readRaw(answerTmp, 256u, out count);
                Thread.Sleep(30);
                if (Sensor is Photodiode)
                    Sensor.RestartMeasurement("Current");
                else
                    Sensor.RestartMeasurement("Voltage");
                Thread.Sleep(30);
            }
            else
            {
                // Once all sets are read, a PhotoPM103 whose PulseModeChangeDone is false gets it
                // set back to true.
                if (Sensor.CalibrationData != null && Sensor is PhotoPM103 && !(Sensor as PhotoPM103).PulseModeChangeDone && (Sensor is PhotoPM103))
                {
                    Common.FireAsyncActionOnUI(() => (Sensor as PhotoPM103).PulseModeChangeDone = true, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
        }
    }
}

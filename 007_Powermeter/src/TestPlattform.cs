/*
 * Runs the measurement and recording loop for a meter registered by the Device attribute, on top
 * of PMAnalog. InitializeSensor sets per-sensor flags; AquireRecord configures the device before a
 * recording and sets measType, which the four-quadrant path of UpdateMeasurements reuses to
 * reconfigure after each position read. Each UpdateMeasurements call either adds samples to a
 * running recording — from fast arrays when isHighSampling is set, otherwise one SCPI read per
 * call — or, with no recording running, refreshes live sensor values, and it ends a recording when
 * time, sample count or IsRecording says so. Samples are buffered in helperListRecord and counted
 * in counterRecord and helperCounterRecord; fast-array batches are formatted later on
 * actionQueueRecord by SaveDataLogging.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// Provides the analog connection and only start, no measurement
    /// </summary>
    [Device(Name = "0x807F&" + "Test Plattform")]
    public class TestPlattform : PMAnalog
    {
        #region Fields

        /// <summary>
        /// Samples for fast logging
        /// </summary>
        protected const int helperSizeListFastLogging = 10;

        /// <summary>
        /// Help parameter for last timstamp
        /// </summary>
        private uint lastTimeStamp = 0;

        /// <summary>
        /// Help parameter for total milliseconds
        /// </summary>
        private float totalmilliseconds = 0;

        /// <summary>
        /// Measurement type
        /// </summary>
        private string measType = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TestPlattform"/> class.
        /// </summary>
        /// <param name="logger">The log instance of the GUI</param>
        public TestPlattform(IMessenger logger)
            : base(logger)
        {
        }

        #endregion

        #region Properties

        #region Base functions

        /// <summary>
        /// Initializes the sensor of the peripheral unit to work with this power meter.
        /// </summary>
        /// <param name="channel">The channel index to initialize</param>
        /// <returns>True if initialize was successful</returns>
        public override bool InitializeSensor(ushort channel = 1)
        {
            // The extra setup runs only when base initialization succeeded; its result is returned
            // unchanged.
            bool result = base.InitializeSensor(channel);
            if (result)
            {
                // These two flags decide whether UpdateMeasurements calls GetCalibrationType: it
                // runs only with the TL driver and for a sensor of none of the listed kinds.
                this.isAdapaterPyroOr4Q = this.Sensor is PhotoAdapter || this.Sensor is PhotoAdapterPM103 || this.Sensor is ThermoAdapter || this.Sensor is Pyro || this.Sensor is FourQuadrant;
                this.useTLDriver = device.IsUsingTLPMDriver();

                // Meter names containing "R" or "U" get the analog output value and responsivity
                // cleared, and for the two four-quadrant PM102 sensor types also the position
                // slope properties and the extra analog voltages.
                if (this.Name.Contains("R") ||
                    this.Name.Contains("U"))
                {
                    this.Sensor.AnalogVoltageValue = null;
                    this.Sensor.AnalogResponsivity = null;
                    if (this.Sensor != null)
                    {
                        if (this.Sensor is FourQPM102)
                        {
                            (this.Sensor as FourQPM102).PositonAnalogOutputSlope = null;
                            (this.Sensor as FourQPM102).PositonAnalogOutputSlopes = null;
                            (this.Sensor as FourQPM102).AnalogVoltageValue2 = null;
                            (this.Sensor as FourQPM102).AnalogVoltageValue3 = null;
                        }
                        else if (this.Sensor is FourQAdapterPM102)
                        {
                            (this.Sensor as FourQAdapterPM102).PositonAnalogOutputSlope = null;
                            (this.Sensor as FourQAdapterPM102).PositonAnalogOutputSlopes = null;
                            (this.Sensor as FourQAdapterPM102).AnalogVoltageValue2 = null;
                            (this.Sensor as FourQAdapterPM102).AnalogVoltageValue3 = null;
                        }
                    }
                }

                // Initialization leaves isHighSampling false, so while it stays false recordings
                // take the per-sample path here and the non-fast branch of AquireRecord.
                this.isHighSampling = false;
            }

            return result;
        }

        /// <summary>
        /// Updates the measurement data.
        /// </summary>
        public override void UpdateMeasurements()
        {
            // Queued commands are processed on every call, before the connection check.
            this.CommandLoop();

            if (!this.connected)
            {
                return;
            }

            if (this.watchRecord.IsRunning)
            {
                // A recording is in progress in seconds mode while watchRecord is below
                // secondsForLogging seconds, and in samples mode while counterRecord is below
                // samplesForRecord.
                bool recordInProgress = (this.useSecondsForRecord && this.watchRecord.Elapsed.TotalSeconds < this.secondsForLogging) || (!this.useSecondsForRecord && this.counterRecord < this.samplesForRecord);

                if (recordInProgress && this.isHighSampling)
                {
                    // high sampling fast measurement
                    uint[] timestamps = new uint[200];
                    // New arrays are allocated on each call because SaveDataLogging reads them
                    // later from its queue; only the first fastCount entries, at most 200, are
                    // filled.
                    float[] values = new float[200];
                    uint fastCount = 0;
                    this.Sensor.device.getNextFastArrayMeasurement(out fastCount, timestamps, values, this.Sensor.ChannelIndex);
                    this.SaveDataLogging((ushort)fastCount, timestamps, values);
                }
                else if (recordInProgress)
                {
                    // && binds before ||, so any Pyro sensor takes this path, while a PhotoPM103
                    // does so only in PEAK mode.
                    if (this.Sensor is Pyro || this.Sensor is PhotoPM103 && (this.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK)
                    {
                        short value = 0;
                        device.readRegister(4, out value);
                        // Bit 9 (mask 512) of register 4 gates the read; when it is clear nothing
                        // is recorded on this call and the next call polls again.
                        if ((512 & value) != 0)
                        {
                            this.device.writeRaw("FETC?");
                            StringBuilder messwertString = new StringBuilder(252);
                            uint count = 0;
                            this.device.readRaw(messwertString, 252, out count);
                            // The row time is milliseconds since the recording started, taken from
                            // watchRecord rather than from the device.
                            double unixZeit = this.watchRecord.Elapsed.TotalMilliseconds;
                            double messwert;
                            PMDevice.GetDoubleFromStringData(messwertString.ToString(), out messwert);
                            this.PassFailCalculator.AddMeasValue(messwert);
                            string neuerMesswert = this.FormatData(unixZeit, messwert.ToString("G5", System.Globalization.CultureInfo.InvariantCulture));

                            // In seconds mode a sample is kept while its elapsed milliseconds are
                            // at most secondsForLogging × tempSensorConnectionToWait; in samples
                            // mode while counterRecord is at most samplesForRecord.
                            if (this.useSecondsForRecord && unixZeit <= (this.secondsForLogging * tempSensorConnectionToWait))
                            {
                                this.helperListRecord.Append(neuerMesswert);
                                this.helperCounterRecord++;
                                this.counterRecord++;
                            }
                            else if (!this.useSecondsForRecord && this.counterRecord <= this.samplesForRecord)
                            {
                                this.helperListRecord.Append(neuerMesswert);
                                this.helperCounterRecord++;
                                this.counterRecord++;
                            }

                            // ABOR then INIT re-arms the device after each read so the next call
                            // can wait for a new value.
                            device.writeRaw("ABOR");
                            device.writeRaw("INIT");
                            this.Sensor.LastMeasurementValidValue = messwert; // write to lastvalidvalue for temp sensor connction to device when program started directly here
                        }
                    }
                    else
                    {
                        StringBuilder messWertString = new StringBuilder(252);
                        uint count = 0;
                        // "Read?" returns one value per call; it is formatted with G5 under the
                        // invariant culture, e.g. 0.000123456 becomes "0.00012346".
                        device.writeRaw("Read?");
                        this.device.readRaw(messWertString, 252, out count);
                        double messwert;
                        PMDevice.GetDoubleFromStringData(messWertString.ToString(), out messwert);
                        string messwertString = messwert.ToString("G5", System.Globalization.CultureInfo.InvariantCulture);
                        this.Sensor.LastMeasurementValidValue = messwert;
                        this.PassFailCalculator.AddMeasValue(messwert);

                        string newMeasValue = string.Empty;
                        double unixZeit = 0;
                        if (this.Sensor is FourQuadrant)
                        {
                            // The acquisition is aborted before positions are read, and afterwards
                            // aborted again and reconfigured with the measType chosen in
                            // AquireRecord.
                            device.writeRaw("ABORt");
                            double posXMM = 0;
                            double posYMM = 0;
                            device?.meas4QPositions(out posXMM, out posYMM, this.Sensor.ChannelIndex);
                            posXMM /= 1000; // µm - mm
                            posYMM /= 1000; // µm - mm

                            // Positions become NaN when the power value is NaN or infinite, so a
                            // row never pairs positions with an invalid power value; a valid 2500
                            // µm is written as "2.500" by the N3 format.
                            if (double.IsNaN(messwert) || double.IsInfinity(messwert))
                            {
                                posXMM = double.NaN;
                                posYMM = double.NaN;
                            }

                            unixZeit = this.watchRecord.Elapsed.TotalMilliseconds;
                            string newValue = messwertString + delimiterForRecord + posXMM.ToString("N3", System.Globalization.CultureInfo.InvariantCulture) + delimiterForRecord + posYMM.ToString("N3", System.Globalization.CultureInfo.InvariantCulture);
                            newMeasValue = this.FormatData(unixZeit, newValue);
                            device.writeRaw("ABORt");
                            device.writeRaw("CONF:" + this.measType);
                        }
                        else
                        {
                            unixZeit = this.watchRecord.Elapsed.TotalMilliseconds;
                            newMeasValue = this.FormatData(unixZeit, messwertString);
                        }

                        if (this.useSecondsForRecord && unixZeit <= (this.secondsForLogging * tempSensorConnectionToWait))
                        {
                            this.helperListRecord.Append(newMeasValue);
                            this.helperCounterRecord++;
                            this.counterRecord++;
                        }
                        else if (!this.useSecondsForRecord && this.counterRecord <= this.samplesForRecord)
                        {
                            this.helperListRecord.Append(newMeasValue);
                            this.helperCounterRecord++;
                            this.counterRecord++;
                        }
                    }

                    // The buffer is flushed to SaveRecordData in batches of
                    // tempSensorConnectionToWait samples, then cleared and its counter reset.
                    if (this.helperCounterRecord >= tempSensorConnectionToWait)
                    {
                        this.SaveRecordData(this.helperListRecord.ToString());
                        this.helperListRecord.Clear();
                        this.helperCounterRecord = 0;
                    }
                }
            }
            else
            {
                // Sensor active
                if (!this.Selected)
                {
                    // A meter that is not selected waits 750 ms per call, slowing its live
                    // polling.
                    Thread.Sleep(750);
                }

                this.Sensor.UpdateMeasurementValues();
                this.SearchUpdatetemperatureSensor();
                if (this.useTLDriver && !this.isAdapaterPyroOr4Q)
                {
                    this.GetCalibrationType();
                }
            }

            // The recording ends while watchRecord runs if high sampling or seconds mode has
            // passed secondsForLogging, samples mode has reached samplesForRecord, or IsRecording
            // has turned false.
            if (((this.watchRecord.IsRunning && this.isHighSampling && this.watchRecord.Elapsed.TotalSeconds > this.secondsForLogging) || (this.watchRecord.IsRunning && this.useSecondsForRecord && this.watchRecord.Elapsed.TotalSeconds > this.secondsForLogging)) ||
                ((this.watchRecord.IsRunning && !this.useSecondsForRecord && this.counterRecord >= this.samplesForRecord) || (this.watchRecord.IsRunning && !this.IsRecording)))
            {
                if (this.helperCounterRecord >= 0)
                {
                    // Lines still buffered are written before the stopwatch is reset, so the last
                    // partial batch reaches the record.
                    this.SaveRecordData(this.helperListRecord.ToString());
                }

                this.helperListRecord.Clear();
                this.helperCounterRecord = 0;
                this.watchRecord.Reset();

                if (this.Sensor is SensorWithPowerMeasurement)
                {
                    // Unit 0 is restored here, undoing the unit 1 that AquireRecord sets for
                    // PowerdBm.
                    device.setPowerUnit(0, this.Sensor.ChannelIndex);
                }

                this.SaveFrequencyForRecord();

                // set back to normal Sensorconfig
                if (this.Sensor is Photodiode)
                {
                    // Photodiodes restart in Current and Pyro or Thermopile sensors in Voltage;
                    // other sensor types are not restarted.
                    this.Sensor.RestartMeasurement("Current");
                }
                else if (this.Sensor is Pyro || this.Sensor is Thermopile)
                {
                    this.Sensor.RestartMeasurement("Voltage");
                }

                this.worker.Priority = ThreadPriority.Normal;
            }
        }

        /// <summary>
        /// Prepares the data aquisition for the slow sampling over threshhold.
        /// </summary>
        public override void AquireRecord()
        {
            if (this.isHighSampling)
            {
                // The fast array is reset, then configured by MeasurementType; a type matching
                // none of the branches configures nothing. The 100 ms pause comes before the first
                // fetch.
                this.Sensor.device.resetFastArrayMeasurement(this.Sensor.ChannelIndex);
                if (this.Sensor.MeasurementType.Equals("Power") || this.Sensor.MeasurementType.Equals("PowerdBm"))
                {
                    this.Sensor.device.confPowerFastArrayMeasurement(this.Sensor.ChannelIndex);
                }
                else if (this.Sensor.MeasurementType.Equals("Current"))
                {
                    this.Sensor.device.confCurrentFastArrayMeasurement(this.Sensor.ChannelIndex);
                }
                else if (this.Sensor.MeasurementType.Equals("Voltage"))
                {
                    this.Sensor.device.confVoltageFastArrayMeasurement(this.Sensor.ChannelIndex);
                }
                else if (this.Sensor.MeasurementType.Equals("Irradiance"))
                {
                    this.Sensor.device.confPDensityFastArrayMeasurement(this.Sensor.ChannelIndex);
                }
                else if (this.Sensor.MeasurementType.Equals("Fluence"))
                {
                    this.Sensor.device.confEDensityFastArrayMeasurement(this.Sensor.ChannelIndex);
                }
                else if (this.Sensor.MeasurementType.Equals("Energy"))
                {
                    this.Sensor.device.confEnergyFastArrayMeasurement(this.Sensor.ChannelIndex);
                }

                Thread.Sleep(100);
            }
            else
            {
                // slow sampling above threshhold
                device.writeRaw("ABORt");
                // Power maps to "Power" with unit 0, PowerdBm to "Power" with unit 1, Irradiance
                // to "PDENsity", Fluence to "EDENsity", others to their own name; an unmatched
                // type keeps the measType of the previous call, which starts empty.
                if (this.Sensor.MeasurementType.Equals("Power"))
                {
                    device.setPowerUnit(0, this.Sensor.ChannelIndex);
                    this.measType = "Power";
                }
                else if (this.Sensor.MeasurementType.Equals("PowerdBm"))
                {
                    device.setPowerUnit(1, this.Sensor.ChannelIndex);
                    this.measType = "Power";
                }
                else if (this.Sensor.MeasurementType.Equals("Current"))
                {
                    this.measType = "Current";
                }
                else if (this.Sensor.MeasurementType.Equals("Voltage"))
                {
                    this.measType = "Voltage";
                }
                else if (this.Sensor.MeasurementType.Equals("Irradiance"))
                {
                    this.measType = "PDENsity";
                }
                else if (this.Sensor.MeasurementType.Equals("Fluence"))
                {
                    this.measType = "EDENsity";
                }
                else if (this.Sensor.MeasurementType.Equals("Energy"))
                {
                    this.measType = "Energy";
                }

                // For example a Fluence measurement sends "CONF:EDENsity".
                device.writeRaw("CONF:" + this.measType);

                if (this.Sensor is Pyro || (this.Sensor is PhotoPM103 && (this.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                {
                    // Same sensors as the register-polling path in UpdateMeasurements; they wait
                    // helperSizeListFastLogging (10) ms, then ABORt and INIT arm the first value
                    // before polling starts.
                    Thread.Sleep(helperSizeListFastLogging);
                    device.writeRaw("ABORt");
                    device.writeRaw("INIT");
                }
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Saves the data from the logging aquisition
        /// </summary>
        /// <param name="count">The number of data</param>
        /// <param name="timestamps">The timestamps from logging</param>
        /// <param name="values">The measurement values from logging</param>
        public void SaveDataLogging(ushort count, uint[] timestamps, float[] values)
        {
            // The conversion runs later on actionQueueRecord; a batch arriving after samples mode
            // has reached its limit is dropped.
            this.actionQueueRecord.Enqueue(() =>
            {
                if (!this.useSecondsForRecord && this.counterRecord >= this.samplesForRecord)
                {
                    return;
                }

                StringBuilder sensorRecordData = new StringBuilder();

                // A zero lastTimeStamp is seeded with the first timestamp, giving the first sample
                // a delta of zero; lastTimeStamp and totalmilliseconds persist across batches, so
                // the running time continues from batch to batch.
                if (this.lastTimeStamp == 0)
                {
                    this.lastTimeStamp = timestamps[0];
                }

                double secondsSensorLogging = this.secondsForLogging * tempSensorConnectionToWait;
                int pos = 0;
                for (pos = 0; pos < count; pos++)
                {
                    // Each delta is (timestamp − lastTimeStamp) / 1000 added to the running total;
                    // e.g. last 1000 and next 3500 add 2.5, written as "2.500" followed by the
                    // delimiter and the G5 value. lastTimeStamp advances only for kept samples.
                    float deltaTime = (timestamps[pos] - this.lastTimeStamp) / 1000.0f;
                    this.totalmilliseconds += deltaTime;
                    string newEntry = this.totalmilliseconds.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + delimiterForRecord + values[pos].ToString("G5", System.Globalization.CultureInfo.InvariantCulture) + "\n";

                    // Samples mode stops right after counterRecord reaches samplesForRecord;
                    // seconds mode stops at the first sample whose running total exceeds
                    // secondsForLogging × tempSensorConnectionToWait, without writing that sample.
                    if (!this.useSecondsForRecord)
                    {
                        sensorRecordData.Append(newEntry);
                        this.lastTimeStamp = timestamps[pos];
                        this.counterRecord++;
                        if (this.counterRecord >= this.samplesForRecord)
                        {
                            break;
                        }
                    }
                    else if (this.useSecondsForRecord)
                    {
                        if (this.totalmilliseconds > secondsSensorLogging)
                        {
                            break;
                        }
                        else
                        {
                            sensorRecordData.Append(newEntry);
                            this.lastTimeStamp = timestamps[pos];
                            this.counterRecord++;
                        }
                    }

                    // The rest of the batch is skipped once recording has been stopped.
                    if (!this.IsRecording)
                    {
                        break;
                    }
                }

                // pos is where the loop stopped; the value at that index becomes
                // LastMeasurementValidValue when pos is above zero and inside the array.
                int newpos = pos;
                if (values.Length > newpos && values.Length != 0 && newpos > 0)
                {
                    this.Sensor.LastMeasurementValidValue = values[newpos];
                }

                // Only non-empty text is written to fileRecord.
                if (sensorRecordData.Length > 0)
                {
                    this.fileRecord.Write(sensorRecordData.ToString());
                }
            });
        }

        #endregion
        #endregion
    }
}

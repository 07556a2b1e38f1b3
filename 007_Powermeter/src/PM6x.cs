/*
 * Drives a power meter model whose records are taken by polling the instrument with raw text
 * commands. UpdateMeasurements first calls CommandLoop. While a record is active, it then reads
 * one value per call, feeds it to the pass/fail statistics and buffers formatted lines, writing
 * them out in blocks. Otherwise it lets the sensor update itself. AquireRecord configures the
 * instrument for the sensor's measurement type, and the stop path queues an action that flushes
 * the buffer and restores the unit and measurement. Laser commands are queued on actionQueue
 * rather than sent directly, and they share the LaserState and laserFrequency fields.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    [Device(Name = "0x80B4&PM6x")]
    public class PM6x : PMDevice
    {
        /// <summary>
        /// Blink frequency stored by SetLaserBlinkFrequencyHz; every later setLaserState call
        /// reuses it, so switching the laser on keeps the last chosen rate (0 until one is set).
        /// </summary>
        private uint laserFrequency { get; set; }

        /// <summary>
        /// Changed at once on the caller's thread by SetLaserState, but sent to the instrument only
        /// when the queued action runs; GetLaserState overwrites it with the instrument's reading.
        /// </summary>
        public bool LaserState { get; set; } = false;

        /// <summary>
        /// Suffix for the CONF command chosen by AquireRecord; it keeps its previous value when the
        /// measurement type matches none of the known names.
        /// </summary>
        private string measType = string.Empty;

        public PM6x(IMessenger logger) : base(logger) { }

        /// <summary>
        /// The photodiode frequency mode is set whenever a PhotoPM6x sensor object exists, even if
        /// the base setup returned false; the base result is passed back unchanged.
        /// </summary>
        public override bool InitializeSensor(ushort channel = 1)
        {
            bool sensorInitialized = base.InitializeSensor(channel);
            if (Sensor is PhotoPM6x)
                device?.setFreqMode((ushort)0, channel); // if the sensor is a photodiode the used frequency mode is CW.
            return sensorInitialized;
        }

        public override void UpdateMeasurements()
        {
            // CommandLoop is called before the connection check, so it runs even when disconnected
            // or without a sensor.
            CommandLoop();

            if (!connected || Sensor == null)
                return;

            // Record branch: the stopwatch must be running and the limit not yet reached, either
            // elapsed seconds below secondsForLogging in time mode or counterRecord below
            // samplesForRecord in sample mode.
            if (watchRecord.IsRunning && (useSecondsForRecord && watchRecord.Elapsed.TotalSeconds < secondsForLogging || (!useSecondsForRecord && counterRecord < samplesForRecord)))
            {
                StringBuilder measurements = new StringBuilder(252);
                uint n = 0;

                // One value per call: the query is written and up to 252 characters of reply are
                // read back.
                device.writeRaw("Read?");
                device.readRaw(measurements, 252u, out n);

                GetDoubleFromStringData(measurements.ToString(), out double tempValue);
                PassFailCalculator.AddMeasValue(tempValue);

                Sensor.LastMeasurementValidValue = tempValue;

                // G5 with the invariant culture gives five significant digits and a dot separator,
                // e.g. 0.000123456 becomes 0.00012346.
                string helper = tempValue.ToString("G5", System.Globalization.CultureInfo.InvariantCulture);

                string actMeasurement = string.Empty;
                double totElapsedMs = watchRecord.Elapsed.TotalMilliseconds;
                actMeasurement = FormatData(totElapsedMs, helper);

                // This check uses <= so the sample that reaches the limit is still stored; with
                // samplesForRecord 10, counterRecord 9 stores, becomes 10, and the next call skips
                // the record branch.
                if (((useSecondsForRecord && (totElapsedMs <= (secondsForLogging * 1000))) || (!useSecondsForRecord && (counterRecord <= samplesForRecord))))
                {
                    helperListRecord.Append(actMeasurement);
                    helperCounterRecord++;
                    counterRecord++;
                }

                // Buffered lines are written out in blocks of 1000 so the builder does not hold a
                // whole long record.
                if (helperCounterRecord >= 1000)
                {
                    SaveRecordData(helperListRecord.ToString());
                    helperListRecord.Clear();
                    helperCounterRecord = 0;
                }
            }
            else
            {
                // Outside a record, a device that is neither selected nor logging waits 750 ms per
                // update.
                if (!Selected && !IsLogging)
                    Thread.Sleep(750);

                Sensor.UpdateMeasurementValues();
            }

            // Stop condition: time limit exceeded (strictly greater), sample limit reached, or
            // IsRecording turned false while the stopwatch still runs.
            if ((watchRecord.IsRunning && ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > secondsForLogging) || (!useSecondsForRecord && counterRecord >= samplesForRecord))) || (watchRecord.IsRunning && !IsRecording))
            {
                // set stop record command to actionQueue
                actionQueue.Enqueue(() =>
                {
                    // Writes out whatever is left in the buffer before the buffer and stopwatch
                    // are reset.
                    if (helperCounterRecord >= 0)
                        SaveRecordData(helperListRecord.ToString());

                    helperListRecord.Clear();
                    helperCounterRecord = 0;
                    watchRecord.Stop();
                    watchRecord.Reset();

                    // Power unit 0 is the one AquireRecord uses for Power, so a record taken in
                    // dBm (unit 1) is returned to it.
                    if (Sensor is SensorWithPowerMeasurement)
                        device.setPowerUnit(0, Sensor.ChannelIndex);

                    SaveFrequencyForRecord();

                    // Measurement restarts as Current for photodiodes and as Voltage for all other
                    // sensors.
                    if (Sensor is Photodiode)
                        Sensor.RestartMeasurement("Current");
                    else
                        Sensor.RestartMeasurement("Voltage");
                });

                // The worker thread returns to normal priority when the stop condition is seen;
                // the stop itself happens later, when the queued action runs.
                worker.Priority = ThreadPriority.Normal;
            }
        }

        public override void AquireRecord()
        {
            // Any running acquisition is aborted before the instrument is reconfigured.
            device.writeRaw("ABORt");

            // Power and PowerdBm both configure Power and differ only in the unit set first (0 or
            // 1); Irradiance is sent as PDENsity.
            if (Sensor.MeasurementType.Equals("Power"))
            {
                device.setPowerUnit(0, Sensor.ChannelIndex);
                measType = "Power";
            }
            else if (Sensor.MeasurementType.Equals("PowerdBm"))
            {
                device.setPowerUnit(1, Sensor.ChannelIndex);
                measType = "Power";
            }
            else if (Sensor.MeasurementType.Equals("Current"))
            {
                measType = "Current";
            }
            else if (Sensor.MeasurementType.Equals("Voltage"))
            {
                measType = "Voltage";
            }
            else if (Sensor.MeasurementType.Equals("Irradiance"))
            {
                measType = "PDENsity";
            }

            device.writeRaw(string.Format("CONF:{0}", measType));
        }
        /// <summary>
        /// The new frequency is sent only if the laser is on; when off, it is applied by the next
        /// SetLaserState(true) through laserFrequency.
        /// </summary>
        public void SetLaserBlinkFrequencyHz(uint frequency)
        {
            laserFrequency = frequency;

            // Set command to actionQueue
            actionQueue.Enqueue(() =>
            {
                if (LaserState)
                    device.setLaserState(LaserState, laserFrequency, 65535);

                // IsBlinking is cleared on the UI thread after the queued action runs, whether or
                // not a command was sent.
                Common.FireAsyncActionOnUI(() => IsBlinking = false, System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// The queued action sends LaserState as it is when the action runs, not isOn, so several
        /// quick calls all send the latest value.
        /// </summary>
        public void SetLaserState(bool isOn)
        {
            LaserState = isOn;

            // Set command to actionQueue
            actionQueue.Enqueue(() =>
            {
                device.setLaserState(LaserState, laserFrequency, 65535);
                Common.FireAsyncActionOnUI(() => IsBlinking = false, System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        public void GetLaserState()
        {
            // Set command to actionQueue
            actionQueue.Enqueue(() =>
            {
                ushort result = 0;

                // Only a zero return code updates LaserState; a result of 1 counts as on and any
                // other value as off.
                if (0 == device.getLaserState(out result))
                    LaserState = (1 == result);
            });
        }
    }
}

/*
 * Drives a PM102 powermeter during live display and recording. InitializeSensor runs the base
 * setup and then clears analog output fields on some sensors. AquireRecord picks a measurement
 * type from the sensor, stores it in measType and sends the matching CONF command.
 * UpdateMeasurements is then called once per cycle. While a recording runs, it reads one value per
 * call, and for four-quadrant sensors also reads the beam position. It then uses measType to
 * switch the device back, so AquireRecord has to run before recording starts. When no recording is
 * running, it refreshes the sensor values instead.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Text;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
	[Device(Name = "0x8077&PM102")]
    public class PM102:PMAnalog
    {
        #region Fields
        /// <summary>
        /// Holds the CONF suffix chosen by AquireRecord. UpdateMeasurements reuses it to restore
        /// the measurement mode after a four-quadrant position read.
        /// </summary>
        private string measType = string.Empty;
        #endregion

        #region Constructor
        public PM102(IMessenger logger)
            : base(logger)
        {
        }
        #endregion

        #region Methods
		public override bool InitializeSensor(ushort channel = 1)
		{
			bool initialized = base.InitializeSensor(channel);

			if (initialized)
			{
				// Only names that contain "R" or "U" get their analog voltage, responsivity and
				// four-quadrant slope fields set to null. Other sensors keep the values the base
				// initialization gave them.
				if (Name.Contains("R") || Name.Contains("U"))
				{
                    Sensor.AnalogVoltageValue = null; //when this is not set by the formatter (old devices) it will be null
					Sensor.AnalogResponsivity = null;

                    if (Sensor != null && Sensor is FourQPM102)
                    {
                        (Sensor as FourQPM102).PositonAnalogOutputSlope = null;
                        (Sensor as FourQPM102).PositonAnalogOutputSlopes = null;
                        (Sensor as FourQPM102).AnalogVoltageValue2 = null;
                        (Sensor as FourQPM102).AnalogVoltageValue3 = null;
                        return initialized;
                    }
                    else if (Sensor != null && Sensor is FourQAdapterPM102)
                    {
                        (Sensor as FourQAdapterPM102).PositonAnalogOutputSlope = null;
                        (Sensor as FourQAdapterPM102).PositonAnalogOutputSlopes = null;
                        (Sensor as FourQAdapterPM102).AnalogVoltageValue2 = null;
                        (Sensor as FourQAdapterPM102).AnalogVoltageValue3 = null;
                    }
				}
			}

			return initialized;
		}

		public override void UpdateMeasurements()
        {
            CommandLoop();
            if (!connected)
                return;

			// A recording cycle runs while the stopwatch is running and the limit is not yet
			// reached. In time mode the limit is the elapsed seconds against secondsForLogging. In
			// sample mode it is counterRecord against samplesForRecord.
			if (watchRecord.IsRunning & (useSecondsForRecord ? watchRecord.Elapsed.TotalSeconds < secondsForLogging : true) && (useSecondsForRecord ? true : counterRecord < samplesForRecord))
            {
                // The buffer capacity matches the 252 byte length passed to readRaw below.
                StringBuilder buffer = new StringBuilder(252);
                uint readCount = 0;
                device.writeRaw("Read?");
                device.readRaw(buffer, 252u, out readCount);
                PMDevice.GetDoubleFromStringData(buffer.ToString(), out double read);
                Sensor.LastMeasurementValidValue = read;
                PassFailCalculator.AddMeasValue(read);
                string dataPower = read.ToString("G5", CultureInfo.InvariantCulture);
                string data = string.Empty;
                double elapsedtime = 0;

                if (Sensor is FourQuadrant) //if 4Q sensor
                {
                    // The running measurement is aborted before the position query, and again
                    // afterwards before the CONF command that restores measType.
                    device.writeRaw("ABORt");

                    double x = 0;
                    double y = 0;
                    device?.meas4QPositions(out x, out y, this.Sensor.ChannelIndex);
                    // Scales the raw positions down by 1000 before they are written with three
                    // decimals, so 1234 becomes 1.234.
                    x = x / 1000.0;
                    y = y / 1000.0;
                    // An invalid power reading marks both positions as NaN too, so the whole row
                    // shows as invalid.
                    if (Double.IsNaN(read) || Double.IsInfinity(read))
                    {
                        x = Double.NaN;
                        y = Double.NaN;
                    }
                    elapsedtime = watchRecord.Elapsed.TotalMilliseconds;
                    string dataString = dataPower +
                                        delimiterForRecord + x.ToString("N3", CultureInfo.InvariantCulture) +
                                        delimiterForRecord + y.ToString("N3", CultureInfo.InvariantCulture);
                    data = FormatData(elapsedtime, dataString);
                    device.writeRaw("ABORt");
                    device.writeRaw("CONF:" + measType);//disable 4Q
                }
                else
                {
                    elapsedtime = watchRecord.Elapsed.TotalMilliseconds;
                    data = FormatData(elapsedtime, dataPower);
                }

                // In time mode a row is only appended while the elapsed milliseconds stay within
                // secondsForLogging times tempSensorConnectionToWait. In sample mode a row is
                // appended while counterRecord has not passed samplesForRecord.
                if (useSecondsForRecord && elapsedtime <= secondsForLogging * tempSensorConnectionToWait)
                { // wait <secondsForLogging> until new connection if Sensor is only connected after start of the rec
                    helperListRecord.Append(data);
                    helperCounterRecord += 1;
                    counterRecord += 1;
                }
                else if (!useSecondsForRecord && counterRecord <= samplesForRecord)
                {
                    helperListRecord.Append(data);
                    helperCounterRecord += 1;
                    counterRecord += 1;
                }

                // Rows are written in batches. For example, if tempSensorConnectionToWait is 10,
                // the buffer is saved and cleared after every tenth appended row.
                if (helperCounterRecord >= tempSensorConnectionToWait)
                { // write the data to file
                    SaveRecordData(helperListRecord.ToString());
                    helperListRecord.Clear();
                    helperCounterRecord = 0;
                }
            }
            else // Aktuell: wenn Recording zu ende ist oder Device has been changed (aber vorher einmal ins else rein gehen)
            {
                if (!Selected && !IsLogging)
                {
                    // Slows polling when this device is neither selected nor logging.
                    Thread.Sleep(750);
                }
                
                Sensor.UpdateMeasurementValues();
                SearchUpdatetemperatureSensor();
                if (useTLDriver && !isAdapaterPyroOr4Q)
                    GetCalibrationType();
            }

			// A recording ends when its time or sample limit is reached or IsRecording turns
			// false. The remaining buffered rows are saved and the stopwatch is reset, which stops
			// further recording cycles. Then the power unit is restored, the measurement restarts
			// and the worker thread returns to normal priority.
			if (watchRecord.IsRunning && ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > secondsForLogging) || (!useSecondsForRecord && counterRecord >= samplesForRecord) || !IsRecording))
			{
				if (helperCounterRecord >= 0) // not working without it; when Device has been changed (thread runs back here)
				{
					SaveRecordData(helperListRecord.ToString());
				}
				helperListRecord.Clear();
				helperCounterRecord = 0;
				watchRecord.Reset();

                if (this.Sensor is SensorWithPowerMeasurement)
                    device.setPowerUnit(0, this.Sensor.ChannelIndex); //Change unit back to defalut after logging

                this.Sensor.RestartMeasurement("Voltage");//jump back to last meassurement mode

                worker.Priority = ThreadPriority.Normal;
			}
		}
		
		//AQUIRE
		public override void AquireRecord()
		{
            //save measTyp for check if 4Q in main thread
            device.writeRaw("ABORt");
            // Maps the sensor's measurement type to a CONF suffix. dBm power sets power unit 1 but
            // still uses "Power" as the suffix. Irradiance maps to PDENsity and fluence to
            // EDENsity. A type with no match leaves measType unchanged.
            if (Sensor.MeasurementType.Equals("Power"))
            {
                device.setPowerUnit(0, Sensor.ChannelIndex);
                measType = "Power";
            }
            else if(Sensor.MeasurementType.Equals("PowerdBm"))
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
            else if (Sensor.MeasurementType.Equals("Fluence"))
            {
                measType = "EDENsity";
            }
            else if (Sensor.MeasurementType.Equals("Energy"))
            {
                measType = "Energy";
            }
            device.writeRaw("CONF:" + measType);//display should be the same
        }
        #endregion
    }
}

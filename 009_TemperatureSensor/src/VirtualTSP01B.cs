/*
 * Simulates the TSP01B without hardware. Initialize fills the identity with fixed values, turns on
 * the CH1 and CH2 thermistors when the resource name holds those tokens, and starts a worker
 * thread like the base one but polling once a second. Each reading is random noise added to the
 * current offsets, so changing an offset through the setters shifts the simulated values. The
 * setters change only in-memory values, and no driver session is opened.
 */
using System;
using System.Linq;
using System.Threading;
using Thorlabs.PMGUI.BaseDevice;
using System.Windows.Threading;

namespace TemperatureSensor
{
    /// <summary>
    /// VirtualInformation carries the tokens CH1 and CH2, which are the substrings Initialize looks
    /// for in the resource name.
    /// </summary>
    [Device(Name = "0xV80FA&Virtual TSP01B", IsVirtual = true, VirtualInformation = "TSP01B;Thermistor;true;CH1;CH2"),]
    public class VirtualTSP01B : TSP01B
    {
        #region Fields
        /// <summary>
        /// Each simulated quantity has its own generator, created in both constructors.
        /// </summary>
        private Random tempRandom;
        private Random humRandom;
        private Random ch1Random;
        private Random ch2Random;
        /// <summary>
        /// Set in Initialize from the resource name and never cleared; they decide whether
        /// UpdateMeasurements creates each external thermistor.
        /// </summary>
        private bool hasCH1 ;
        private bool hasCH2 ;
        /// <summary>
        /// Simulated external offsets, added to random readings and changed by
        /// SetExtTemperatureOffset. Example: 5 + Next(1, 3), which is 1 or 2, + NextDouble() in [0,
        /// 1) gives 6 to under 8 °C.
        /// </summary>
        private double ch1TempOffset = 5d;
        private double ch2TempOffset = 2d;
        #endregion
        #region ctor

        public VirtualTSP01B() : base()
        {
            tempRandom = new Random();
            humRandom = new Random();
            ch1Random = new Random();
            ch2Random = new Random();
        }

        public VirtualTSP01B(IMessenger logger) : base(logger)
        {
            tempRandom = new Random();
            humRandom = new Random();
            ch1Random = new Random();
            ch2Random = new Random();
        }
        #endregion

        /// <summary>
        /// Does not call the base Initialize and never runs the firmware check, so SupportHeater
        /// stays false and the heater toggle stays hidden.
        /// </summary>
        public override Tuple<bool, string> Initialize(string resrcName)
        {
            try
            {
                logger.SaveOnLogfile("Initialize virtual  tsp01b");
                Name = "Virtual TSP01B";
                ResourceName = resrcName;
                SerialNumber = "virtual01";
                Firmware = "0.0.0.0";
                connected = true;
                // Example: a name containing "CH1;CH2" sets both flags; a name containing neither
                // leaves both false.
                if (resrcName.Contains("CH1"))
                    hasCH1 = true;
                if (resrcName.Contains("CH2"))
                    hasCH2 = true;
                UniqueIdentifier = "TSP01B-" + SerialNumber;
                CustomName = "TSP01B-" + SerialNumber;
                logger.SaveOnLogfile("Device initialized: " + UniqueIdentifier);


                (Settings as TempSensSettings).UniqueIdentifier = UniqueIdentifier;
                (Settings as TempSensSettings).CustomName = CustomName;

                checkDeviceSettings();
                UpdateMeasurements();

                var runWork = new ThreadStart(UpdateWorkerThread);
                Thread worker = new Thread(runWork);
                worker.Start();

                return new Tuple<bool, string>(true, string.Empty);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Exception on initialize device: " + resrcName + " - " + ex.Message);
                return new Tuple<bool, string>(false, string.Empty);
            }
        }

        /// <summary>
        /// Writes fixed offset values and bounds directly rather than through FireActionOnUI; the
        /// °F figures are scaled by 9/5 only, so 20 °C becomes 36 and 200 becomes 360.
        /// </summary>
        public override void checkDeviceSettings()
        {
            double max_sensor_offset_tmp = 20d;

            TemperatureOffsetC.Value = max_sensor_offset_tmp;
            TemperatureOffsetF.Value = max_sensor_offset_tmp * 9d / 5d;


            max_sensor_offset_tmp = 5d;
            TemperatureOffsetC.LowerBound = max_sensor_offset_tmp;
            TemperatureOffsetF.LowerBound = max_sensor_offset_tmp * 9d / 5d;


            max_sensor_offset_tmp = 200d;
            TemperatureOffsetC.UpperBound = max_sensor_offset_tmp;
            TemperatureOffsetF.UpperBound = max_sensor_offset_tmp * 9d / 5d;


            max_sensor_offset_tmp = 10d;
            HumidityOffset.Value = max_sensor_offset_tmp;
            
            max_sensor_offset_tmp = 1d;
            HumidityOffset.LowerBound = max_sensor_offset_tmp;

            max_sensor_offset_tmp = 60d;
            HumidityOffset.UpperBound = max_sensor_offset_tmp;
        }

        /// <summary>
        /// Same loop as the base worker, but it sleeps 1000 ms per pass and has no driver to
        /// dispose at the end.
        /// </summary>
        public override void UpdateWorkerThread()
        {
            while (connected)
            {
                try
                {
                    CommandLoop();
                    if (watchMeasurementUpdate.Elapsed.TotalMilliseconds > maxTimeToWait)
                    {
                        UpdateMeasurements();
                        watchMeasurementUpdate.Restart();
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(SerialNumber + " : Exception on update values:" + ex.Message
                        + "\n Help : " + ex.HelpLink
                        + "\n Source of Error : " + ex.Source);
                    connected = false;
                }
            }


            try
            {
                logger.SaveOnLogfile("Device closed: " + SerialNumber);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Exception on close device: " + SerialNumber + " - " + ex.Message);
            }
        }

        /// <summary>
        /// The internal temperature is the offset + Next(19, 21), which is 19 or 20, + [0, 1), so
        /// with the default offset of 20 it lies between 39 and under 41 °C. The humidity is the
        /// offset + 40 to 42 + [0, 1), which gives 50 to under 53 with the default of 10.
        /// </summary>
        public override void UpdateMeasurements()
        {
            try
            {

                double tmpTempVal = TemperatureOffsetC.Value + tempRandom.Next(19, 21) + tempRandom.NextDouble();
                double tmpHumidity = HumidityOffset.Value + humRandom.Next(40, 43) + humRandom.NextDouble();
                double tmpTempCh1Val = ch1TempOffset + ch1Random.Next(1, 3) + ch1Random.NextDouble();
                double tmpTempCh2Val = ch2TempOffset + ch2Random.Next(1, 3) + ch2Random.NextDouble();


                if (hasCH1)
                {
                    // The thermistor is created on the first pass with hasCH1 set, using fixed
                    // coefficients and bounds, and Reload is raised so the UI adds it.
                    if (extThermistor1 == null)
                    {
                        try
                        {
                            extThermistor1 = new ExtThermistor1(this, actionQueue);
                            extThermistor1.R0Coefficient.Value = 200d;
                            extThermistor1.BetaCoefficient.Value = 2300d;

                            extThermistor1.R0Coefficient.LowerBound = 100d;
                            extThermistor1.BetaCoefficient.LowerBound = 1000d;

                            extThermistor1.R0Coefficient.UpperBound = 10000d;
                            extThermistor1.BetaCoefficient.UpperBound = 9999d;

                            extThermistor1.TemperatureOffsetC.Value = ch1TempOffset;
                            extThermistor1.TemperatureOffsetF.Value = ch1TempOffset * 9d / 5d;

                            extThermistor1.TemperatureOffsetC.LowerBound = 0d;
                            extThermistor1.TemperatureOffsetF.LowerBound = 0d;

                            extThermistor1.TemperatureOffsetC.UpperBound = 10d;
                            // 18 is the 10 °C upper bound times 9/5.
                            extThermistor1.TemperatureOffsetF.UpperBound = 18d;

                            Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                        }
                        catch
                        {
                        }
                    }

                    if (extThermistor1 != null)
                    {
                        Common.FireActionOnUI(new Action(() => {
                            extThermistor1.TemperatureCelsius = (float)Math.Round(tmpTempCh1Val, 3);
                            extThermistor1.TemperatureFahrenheit = (float)Math.Round((9d * tmpTempCh1Val / 5d + 32d), 3);
                        }), DispatcherPriority.Normal);
                    }
                    
                }

                if (hasCH2)
                {
                    if (extThermistor2 == null)
                    {
                        try
                        {
                            extThermistor2 = new ExtThermistor2(this, actionQueue);
                            extThermistor2.R0Coefficient.Value = 120d;
                            extThermistor2.BetaCoefficient.Value = 3020d;

                            extThermistor2.R0Coefficient.LowerBound = 100d;
                            extThermistor2.BetaCoefficient.LowerBound = 1000d;

                            extThermistor2.R0Coefficient.UpperBound = 10000d;
                            extThermistor2.BetaCoefficient.UpperBound = 9999d;

                            extThermistor2.TemperatureOffsetC.Value = ch2TempOffset;
                            extThermistor2.TemperatureOffsetF.Value = ch2TempOffset * 9d / 5d;

                            extThermistor2.TemperatureOffsetC.LowerBound = 0d;
                            extThermistor2.TemperatureOffsetF.LowerBound = 0d;

                            extThermistor2.TemperatureOffsetC.UpperBound = 10d;
                            extThermistor2.TemperatureOffsetF.UpperBound = 18d;

                            // Reload is raised only when creation succeeded; an exception leaves
                            // extThermistor2 to be retried on a later pass only if it is still
                            // null.
                            Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                        }
                        catch
                        {
                        }
                    }
                    if (extThermistor2 != null)
                    {
                        Common.FireActionOnUI(new Action(() => {
                            extThermistor2.TemperatureCelsius = (float)Math.Round(tmpTempCh2Val, 3);
                            extThermistor2.TemperatureFahrenheit = (float)Math.Round((9d * tmpTempCh2Val / 5d + 32d), 3);
                        }), DispatcherPriority.Normal);
                    }
                }
                // The same Selected split as the base class: the properties are set on the UI
                // thread, otherwise the backing fields are written directly.
                if (Selected)
                {
                    Common.FireActionOnUI(new Action(() => {
                        TemperatureC = (float)tmpTempVal;
                        TemperatureF = (float)(9d * tmpTempVal / 5d) + 32f;
                        Humidity = (float)tmpHumidity;
                    }), DispatcherPriority.Normal);
                }
                else
                {
                    temperatureC = (float)tmpTempVal;
                    temperatureF = (float)(9d * tmpTempVal / 5d) + 32f;
                    humidity = (float)tmpHumidity;
                }
            }
            catch (Exception)
            {
                connected = false;
            }

        }
        public override event EventHandler Reload;

        /// <summary>
        /// Same unit handling as the base class but with no driver call; the new
        /// TemperatureOffsetC.Value feeds straight into the next simulated internal temperature.
        /// </summary>
        public override void SetTemperatureOffset(double offset)
        {
           
             actionQueue.Enqueue(new Action(() =>
            {
                double temp = offset;
                if (temperatureUnit.Contains("F"))
                {
                    temp = offset * (5d / 9d);
                    TemperatureOffsetC.Value = temp;
                    TemperatureOffsetF.Value = offset;
                }
                else
                {
                    TemperatureOffsetF.Value = offset * 1.8;
                    TemperatureOffsetC.Value = offset;
                }
            }));
        }

        public override void SetHumidityOffset(double offset)
        {
             actionQueue.Enqueue(new Action(() =>
            {
                HumidityOffset.Value = offset;
            }));
        }

        /// <summary>
        /// Channel 12 selects extThermistor1 and 13 selects extThermistor2, and any other channel
        /// is ignored. Only the simulated offset field changes, so the thermistor's own
        /// TemperatureOffsetC value stays as it was.
        /// </summary>
        public override void SetExtTemperatureOffset(ushort channel, double offset)
        {
            if (channel == 12)
            {
                if (extThermistor1 != null)
                {
                    ch1TempOffset = offset;
                }
            }
            else if (channel == 13)
            {
                if (extThermistor2 != null)
                {
                    ch2TempOffset = offset;
                }
            }
        }

        /// <summary>
        /// Changes only the bound value and has no effect on the simulated readings; it does
        /// nothing while that channel's thermistor does not exist.
        /// </summary>
        public override void SetR0Coefficient(ushort channel, double r0coefficient)
        {
            if (channel == 12)
            {
                if (extThermistor1 != null)
                {
                    extThermistor1.R0Coefficient.Value = r0coefficient;
                }
            }
            else if (channel == 13)
            {
                if (extThermistor2 != null)
                {
                    extThermistor2.R0Coefficient.Value = r0coefficient;
                }
            }
        }

        /// <summary>
        /// Follows the same channel mapping as SetR0Coefficient and, like it, leaves the simulated
        /// temperatures unaffected.
        /// </summary>
        public override void SetBeateCoefficient(ushort channel, double betacoefficient)
        {
            if (channel == 12)
            {
                if (extThermistor1 != null)
                {

                    extThermistor1.BetaCoefficient.Value = betacoefficient;
                }
            }
            else if (channel == 13)
            {
                if (extThermistor2 != null)
                {
                    extThermistor2.BetaCoefficient.Value = betacoefficient;
                }
            }
        }
    }
}

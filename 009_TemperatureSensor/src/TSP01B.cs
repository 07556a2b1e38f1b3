/*
 * Drives one temperature and humidity sensor through the TLTSPB interop driver. Initialize
 * normalises the resource name, opens the driver, reads identity and firmware, decides heater
 * support, copies offsets and limits into the bound settings, takes a first measurement and starts
 * a background thread. That thread runs UpdateWorkerThread, which alternates CommandLoop with
 * timed UpdateMeasurements calls until connected turns false, then disposes the driver. Most
 * setters queue their driver calls on actionQueue, and UI-bound values are written through
 * Common.FireActionOnUI. External thermistor objects are created or dropped on each measurement
 * pass, depending on whether their channels give a usable reading, and Reload is raised each time
 * that set changes.
 */
using Thorlabs.PMGUI.BaseDevice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using Thorlabs.TLTSP01B_32.Interop;
using System.Windows.Threading;

namespace TemperatureSensor
{
    /// <summary>
    /// DeviceInfo names the two external thermistor types as valid child types and lists °C, °F and
    /// % as the units the GUI may offer for this device.
    /// </summary>
    [Device(Name = "0x80FA&TSP01B")]
    [DeviceInfo(BaseKeys = new string[] { "80FA" }, DeviceClass = "Temperature Sensor",
        ValidTypes = new Type[] { typeof(ExtThermistor1), typeof(ExtThermistor2) },
        SupportedUnits = new string[] { "°C;Temperature", 
                                        "°F;Temperature" ,
                                        "%;Percent"},
        Region = "DevicesTabTSPRegion", HasSensor = false),]
    public class TSP01B : TSP01
    {
        #region Constants
        // FindResources keeps only driver resource names that split into exactly this many
        // '_'-separated parts, and it builds the VISA-style name from the third part.
        private const int MaxResourceSplitted = 3;
        #endregion

        #region Fields
        // Mirrors the heater state last read from the driver in checkDeviceSettings or set through
        // the bound toggle.
        protected bool heaterEnabled;
        // Set only by CheckSupportNewFeaturesVersion_1_1_0 from the firmware string; it gates both
        // the heater read in checkDeviceSettings and SetHeaterEnabled.
        private bool supportHeater;
        // The driver session is opened in Initialize and disposed by the worker thread when its
        // loop ends; until Initialize succeeds it is null, so methods that call it without ?.
        // throw.
        private TLTSPB device = null;
        #endregion

        #region property
        // Binds the toggle to HeaterEnabled, calls SetHeaterEnabled when the user flips it, and
        // shows it only while SupportHeater is true.
        [Settings(Binding = "HeaterEnabled", MethodToCall = "SetHeaterEnabled"
            , ControlType = "ToggleButtonOnOff", Name = "Heater", Node = "Device", BindingVisibility = "SupportHeater", Index = 6)]
        public virtual bool HeaterEnabled
        {
            get { return heaterEnabled; }
            set
            {
                // The early return on an unchanged value means no change notification is raised
                // when nothing changed.
                if (heaterEnabled == value) return;
                heaterEnabled = value;
                base.RaisePropertyChanged("HeaterEnabled");
            }
        }

        public bool SupportHeater
        {
            get { return supportHeater; }
            set
            {
                if (supportHeater == value) return;
                supportHeater = value;
                base.RaisePropertyChanged("SupportHeater");
            }
        }
        #endregion
        #region ctor
        public TSP01B() : base()
        {
        }

        public TSP01B(IMessenger logger) : base(logger)
        {
        }
        #endregion
        #region methods

        // Returns (true, empty) once the worker thread is started and (false, empty) on any
        // failure, so the message part is always empty; a name containing "::" that does not split
        // into exactly five parts fails before the driver is touched.
        public override Tuple<bool, string> Initialize(string resrcName)
        {
            string trueReSrcName = resrcName;
            if (resrcName.Contains("::"))
            {
                // Builds the text "0x80FA", which is compared with the third "::" field of the
                // resource name.
                string usb5deviceId = "0x" + ((uint)0x80fa).ToString("X");
                string[] items = resrcName.Split(new string[] { "::" }, StringSplitOptions.None);

                if (items != null && items.Length == 5)
                {
                    // Example: "USB0::0x1313::0x80FA::M001::INSTR" splits into five items and
                    // items[2] matches, so the driver is opened with "4883_33018_M001"; a
                    // five-part name with another id is passed to the driver unchanged.
                    if (items[2].Equals(usb5deviceId))                   // in case of USB5 or other devices new ResourceName schema
                    {
                        trueReSrcName = "4883_33018_" + items[3];
                    }

                }
                else
                    return new Tuple<bool, string>(false, string.Empty);
            }

            // Each buffer holds 1024 characters, and the driver writes one identification string
            // into it.
            StringBuilder modelName = new StringBuilder(1024);
            StringBuilder name = new StringBuilder(1024);
            StringBuilder serialNumber = new StringBuilder(1024);
            StringBuilder firmwareVer = new StringBuilder(1024);

            try
            {
                logger.SaveOnLogfile("Device initialized tsp01b");
                // If opening the session or the identity query throws, the catch below logs it and
                // reports failure, and no worker thread is started.
                device = new TLTSPB(trueReSrcName, false, false);
                device.identificationQuery(modelName, name, serialNumber, firmwareVer);
                Name = name.ToString();

                // The caller's string is stored, not the converted one, so it keeps the same form
                // FindResources returns.
                ResourceName = resrcName;
                SerialNumber = serialNumber.ToString();
                Firmware = firmwareVer.ToString();
                connected = true;
                UniqueIdentifier = "TSP01B-" + SerialNumber;
                CustomName = "TSP01B-" + SerialNumber;
                logger.SaveOnLogfile("Device initialized: " + UniqueIdentifier);
                
                
                (Settings as TempSensSettings).UniqueIdentifier = UniqueIdentifier;
                (Settings as TempSensSettings).CustomName = CustomName;


                // Order matters here: Firmware must be set before heater support is decided, and
                // SupportHeater must be known before checkDeviceSettings, which reads the heater
                // state only when it is true.
                CheckSupportNewFeaturesVersion_1_1_0();
                checkDeviceSettings();
                UpdateMeasurements();

                // The thread object is not kept; the worker stops only when connected becomes
                // false.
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
        /// Update methods of the device in a single thread
        /// </summary>
        public override void UpdateWorkerThread()
        {
            // Each pass runs CommandLoop, measures once watchMeasurementUpdate has passed
            // maxTimeToWait milliseconds, then sleeps 100 ms; any exception is logged and clears
            // connected, which ends the loop after that pass.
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
                    System.Threading.Thread.Sleep(100);
                }
                catch (ExternalException ex)
                {
                    // ExternalException is caught before the general handler so that its ErrorCode
                    // can be logged as well.
                    logger.SaveOnLogfile(SerialNumber + " : ExternalException on update values: " + ex.Message
                        + "\n Error Code : " + ex.ErrorCode.ToString()
                        + "\n Help : " + ex.HelpLink
                        + "\n Source of Error : " + ex.Source);
                    connected = false;

                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile(SerialNumber + " : Exception on update values:" + ex.Message
                        + "\n Help : " + ex.HelpLink
                        + "\n Source of Error : " + ex.Source);
                    connected = false;
                }
            }


            // This runs once the loop ends, whatever ended it, so the driver is closed on the
            // worker thread.
            try
            {
                device?.Dispose();
                logger.SaveOnLogfile("Device closed: " + SerialNumber);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Exception on close device: " + SerialNumber + " - " + ex.Message);
            }
        }


        // Reads the set, minimum and maximum values of the channel 11 temperature offset and of
        // the humidity offset on the calling thread, then posts them to the UI. The °F offsets are
        // scaled by 9/5 only, with no +32, because they are differences: a 2 °C offset becomes 3.6
        // °F.
        public override void checkDeviceSettings()
        {
            double temp_offset_tmp, min_temp_offset_tmp, max_temp_offset_tmp, hum_offset_tmp, min_hum_offset_tmp, max_hum_offset_tmp;
            device.getTempSensOffset(11, (short)TLTSPBConstants.TltspAttrSetVal, out temp_offset_tmp);
            device.getTempSensOffset(11, (short)TLTSPBConstants.TltspAttrMinVal, out min_temp_offset_tmp);
            device.getTempSensOffset(11, (short)TLTSPBConstants.TltspAttrMaxVal, out max_temp_offset_tmp);

            device.getHumSensOffset((short)TLTSPBConstants.TltspAttrSetVal, out hum_offset_tmp);
            device.getHumSensOffset((short)TLTSPBConstants.TltspAttrMinVal, out min_hum_offset_tmp);
            device.getHumSensOffset((short)TLTSPBConstants.TltspAttrMaxVal, out max_hum_offset_tmp);


            // All driver reads finish before this point, so the UI-thread lambda only copies the
            // captured locals.
            Common.FireActionOnUI(new Action(() => {
                TemperatureOffsetC.Value = temp_offset_tmp;
                TemperatureOffsetF.Value = temp_offset_tmp * 9d / 5d;
                TemperatureOffsetC.LowerBound = min_temp_offset_tmp;
                TemperatureOffsetF.LowerBound = min_temp_offset_tmp * 9d / 5d;
                TemperatureOffsetC.UpperBound = max_temp_offset_tmp;
                TemperatureOffsetF.UpperBound = max_temp_offset_tmp * 9d / 5d;


                HumidityOffset.Value = hum_offset_tmp;
                HumidityOffset.LowerBound = min_hum_offset_tmp;
                HumidityOffset.UpperBound = max_hum_offset_tmp;

            }), DispatcherPriority.Normal);

            // Firmware without heater support is never asked for the heater state, and
            // HeaterEnabled keeps its current value.
            if (SupportHeater)
            {
                bool enabled;
                device.isHeaterEnabled(out enabled);
                Common.FireActionOnUI(new Action(() => {

                    HeaterEnabled = enabled;

                }), DispatcherPriority.Normal);
            }
        }

        // Reads the internal temperature, the humidity and two external channels. A non-zero
        // status or an exception on the internal temperature or the humidity only sets its flag,
        // and a read that throws leaves that value at 0. connected is cleared when both of those
        // fail, or when an exception escapes the inner handlers.
        public override void UpdateMeasurements()
        {
            bool tempFailed = false;
            bool humFailed = false;

            try
            {
                double tmpTempCh1Val, tmpTempCh2Val;

                double tmpTempVal = 0;

                try
                {
                    if (device.getTemperatureData((ushort)TLTSPBConstants.TltspTemperChannel1, (short)TLTSPBConstants.TltspAttrSetVal, out tmpTempVal) != 0)
                    {
                        tempFailed = true;
                    }
                }
                catch
                {
                    tempFailed = true;
                }

                double tmpHumidity = 0;
                try
                {
                    if (device.getHumidityData((short)TLTSPBConstants.TltspAttrSetVal, out tmpHumidity) != 0)
                    {
                        humFailed = true;
                    }
                }
                catch
                {
                    humFailed = true;
                }



                try
                {
                    // A channel counts as present when the read returns a non-negative status and
                    // a finite value; otherwise an existing thermistor is disposed and the UI is
                    // told to reload. This test uses < 0, while the internal reads above treat any
                    // non-zero status as failure.
                    if (device.getTemperatureData((ushort)TLTSPBConstants.TltspTemperChannel2, (short)TLTSPBConstants.TltspAttrSetVal, out tmpTempCh1Val) < 0 || double.IsInfinity(tmpTempCh1Val))
                    {
                        if (extThermistor1 != null)
                        {
                            extThermistor1?.Dispose();
                            extThermistor1 = null;
                            Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        // The thermistor is created when the channel first gives a reading, and
                        // its limits come from InitializeThermistor; Reload is raised only if both
                        // steps succeed, and an exception from either is swallowed.
                        if (extThermistor1 == null)
                        {
                            try
                            {
                                extThermistor1 = new ExtThermistor1(this, actionQueue);
                                InitializeThermistor(extThermistor1, (ushort)TLTSPBConstants.TltspTemperChannel2);
                                Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                            }
                            catch
                            {
                            }
                        }
                        if (extThermistor1 != null)
                        {
                            Common.FireActionOnUI(new Action(() => 
                            {
                                // Example: 21.23456 °C is rounded to 21.235, and 9 × 21.23456 / 5
                                // + 32 = 70.222208 becomes 70.222 °F.
                                extThermistor1.TemperatureCelsius = (float)Math.Round(tmpTempCh1Val, 3);
                                extThermistor1.TemperatureFahrenheit = (float)Math.Round(9d * tmpTempCh1Val / 5d + 32d, 3);
                            }), DispatcherPriority.Normal);
                        }
                    }
                }
                catch
                {
                    // Any exception while reading this channel is treated like a missing sensor,
                    // so the thermistor is removed and the UI reloads.
                    if (extThermistor1 != null)
                    {
                        extThermistor1?.Dispose();
                        extThermistor1 = null;
                        Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                    }
                }

                try
                {
                    if (device.getTemperatureData((ushort)TLTSPBConstants.TltspTemperChannel3, (short)TLTSPBConstants.TltspAttrSetVal, out tmpTempCh2Val) < 0 || double.IsInfinity(tmpTempCh2Val))
                    {
                        if (extThermistor2 != null)
                        {
                            extThermistor2?.Dispose();
                            extThermistor2 = null;
                            Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        if (extThermistor2 == null)
                        {
                            try
                            {
                                extThermistor2 = new ExtThermistor2(this, actionQueue);
                                InitializeThermistor(extThermistor2, (ushort)TLTSPBConstants.TltspTemperChannel3);
                                Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                            }
                            catch
                            {
                            }
                        }
                        if (extThermistor2 != null)
                        {
                            Common.FireActionOnUI(new Action(() => {
                                // These values are cast to float without rounding to three
                                // decimals, unlike the extThermistor1 path.
                                extThermistor2.TemperatureCelsius = (float)tmpTempCh2Val;
                                extThermistor2.TemperatureFahrenheit = (float)(9d * tmpTempCh2Val / 5d) + 32f;
                            }), DispatcherPriority.Normal);
                        }
                    }
                }
                catch (Exception)
                {
                    if (extThermistor2 != null)
                    {
                        extThermistor2?.Dispose();
                        extThermistor2 = null;
                        Common.FireActionOnUI(new Action(() => { Reload?.Invoke(this, EventArgs.Empty); }), DispatcherPriority.Normal);
                    }
                }
                // When the device is Selected, the public properties are set on the UI thread;
                // otherwise only the backing fields are written, directly on this thread.
                if (Selected)
                {
                    Common.FireActionOnUI(new Action(() => {
                        TemperatureC = (float)tmpTempVal;
                        // Example: 25 °C gives 9 × 25 / 5 = 45, and 45 + 32 = 77 °F.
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

            // Losing only one of the two internal readings keeps the device connected; losing both
            // ends the worker loop.
            if (tempFailed && humFailed)
                connected = false;


        }
        #endregion

        // Raised on the UI thread each time an external thermistor is added or removed.
        public override event EventHandler Reload;
        // Enumerates driver resources through a TLTSPB built from an empty HandleRef, converts
        // names with three '_'-separated parts to the form Initialize accepts, then appends
        // whatever base.FindResources finds. A failure on one name is logged and skipped, and a
        // failure to enumerate is swallowed, leaving only the base list. Example:
        // "4883_33018_M001" becomes "USB0::0x1313::0x80FA::M001::INSTR".
        public override List<string> FindResources()
        {
            TLTSPB device_temp;
            List<string> devs = new List<string>();
            logger.SaveOnLogfile("Search TSP01B.");
            try
            {
                HandleRef handle = new HandleRef();
                device_temp = new TLTSPB(handle.Handle);
                UInt32 count = 0;
                device_temp.findRsrc(out count);
                logger.SaveOnLogfile("Search TSP01 found " + count.ToString());
                for (UInt32 i = 0; i < count; i++)
                {
                    StringBuilder resourceName = new StringBuilder(1024);
                    try
                    {
                        device_temp.getRsrcName(i, resourceName);
                        logger.SaveOnLogfile("TSP01B: " + resourceName.ToString());
                        string[] values = resourceName.ToString().Split("_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (values.Length == MaxResourceSplitted)
                        {
                            string inputName = "USB0::0x1313::0x80FA::" + values[2] + "::INSTR";
                            devs.Add(inputName);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile("Error searching Device.\nError : " + ex.Message + ".");
                    }
                }
                device_temp.Dispose();
            }
            catch
            {
            }

            List<string> devs1 = base.FindResources();
            if (devs1.Count > 0)
                devs.AddRange(devs1);
            return devs;
        }
        // The offset arrives in the current display unit and is queued, and the driver always
        // receives °C. Example: in °F, 9 becomes 5 °C; in °C, 5 sets the °F offset to 9. Both
        // bound values change inside the queued action.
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
                device.setTempSensOffset(11, temp);
            }));
        }

        // Queues the bound-value update and the driver write together, so both happen in the same
        // queued action.
        public override void SetHumidityOffset(double offset)
        {
            actionQueue.Enqueue(new Action(() =>
            {
                HumidityOffset.Value = offset;
                device.setHumSensOffset(offset);
            }));
        }

        // This calls the driver at once on the caller's thread instead of through actionQueue, and
        // does nothing while device is null.
        public override void SetExtTemperatureOffset(ushort channel, double offset)
        {
            device?.setTempSensOffset(channel, offset);
        }

        // Reads the channel's current three parameters and writes them back with only the first
        // one replaced, so the other two keep their values.
        public override void SetR0Coefficient(ushort channel, double r0coefficient)
        {
            double r_0Coeff, bwin, tref;
            device.getThermistorExpParams(channel, (short)TLTSPBConstants.TltspAttrSetVal, out r_0Coeff, out bwin, out tref);
            device?.setThermistorExpParams(channel, r0coefficient, bwin, tref);
        }

        // Reads the channel's current parameters and writes them back with betacoefficient in the
        // last position, where InitializeThermistor reads BetaCoefficient from.
        public override void SetBeateCoefficient(ushort channel, double betacoefficient)
        {
            double r_0Coeff, bwin, tref;
            device.getThermistorExpParams(channel, (short)TLTSPBConstants.TltspAttrSetVal, out r_0Coeff, out bwin, out tref);
            device?.setThermistorExpParams(channel, r_0Coeff, bwin, betacoefficient);
        }

        // Copies the set, minimum and maximum values of the channel's exponential parameters and
        // temperature offset into the thermistor's bound values, with the °F offsets scaled by
        // 9/5. It runs on the thread that calls UpdateMeasurements and writes these values
        // directly, not through FireActionOnUI.
        private void InitializeThermistor(ExtThermistor1 thermistor, ushort channel)
        {
            double r_0Coeff, bwin, tref;
            device.getThermistorExpParams(channel, (short)TLTSPBConstants.TltspAttrSetVal, out r_0Coeff, out bwin, out tref);
            thermistor.R0Coefficient.Value = r_0Coeff;
            thermistor.BetaCoefficient.Value = tref;

            device.getThermistorExpParams(channel, (short)TLTSPBConstants.TltspAttrMinVal, out r_0Coeff, out bwin, out tref);
            thermistor.R0Coefficient.LowerBound = r_0Coeff;
            thermistor.BetaCoefficient.LowerBound = tref;

            device.getThermistorExpParams(channel, (short)TLTSPBConstants.TltspAttrMaxVal, out r_0Coeff, out bwin, out tref);
            thermistor.R0Coefficient.UpperBound = r_0Coeff;
            thermistor.BetaCoefficient.UpperBound = tref;

            double offsetTemp;
            device.getTempSensOffset(channel, (short)TLTSPBConstants.TltspAttrSetVal, out offsetTemp);
            thermistor.TemperatureOffsetC.Value = offsetTemp;
            thermistor.TemperatureOffsetF.Value = offsetTemp * 9d / 5d;

            device.getTempSensOffset(channel, (short)TLTSPBConstants.TltspAttrMinVal, out offsetTemp);
            thermistor.TemperatureOffsetC.LowerBound = offsetTemp;
            thermistor.TemperatureOffsetF.LowerBound = offsetTemp * 9d / 5d;

            device.getTempSensOffset(channel, (short)TLTSPBConstants.TltspAttrMaxVal, out offsetTemp);
            thermistor.TemperatureOffsetC.UpperBound = offsetTemp;
            thermistor.TemperatureOffsetF.UpperBound = offsetTemp * 9d / 5d;
        }

        // Called through the Settings binding. It does nothing when the firmware lacks heater
        // support; otherwise it logs and queues the driver call, and it does not change
        // HeaterEnabled itself.
        public void SetHeaterEnabled(bool enabled)
        {
            if (SupportHeater == false)
                return;
            actionQueue.Enqueue(new Action(() =>
           {
               logger.SaveOnLogfile(UniqueIdentifier + " : enabled heater " + enabled.ToString());
               device?.enableHeater(enabled);
            }));
        }

        // Sets SupportHeater from Firmware read as dot-separated numbers; fewer than two parts, or
        // any exception, gives false, and a part TryParse rejects counts as 0. Example: "1.2.0"
        // gives major 1 and minor 2, so true; "1.0.0" and "0.9.5" give false.
        public void CheckSupportNewFeaturesVersion_1_1_0()
        {
            try
            {
                string[] vitems = Firmware.Split(new char[] { '.' });
                if (vitems.Length >= 2)
                {
                    int major;
                    int.TryParse(vitems[0], out major);
                    int minor;
                    int.TryParse(vitems[1], out minor);
                    int revision;
                    int.TryParse(vitems[2], out revision);
                    SupportHeater = major > 1 || (major == 1 && minor >= 1 && revision >= 0);
                    return;
                }
            }
            catch
            {
            }
            SupportHeater = false;
        }
    }
}

/*
 * Drives one wavelength meter through the TLWAVE driver wrapper and exposes its readings and
 * settings as bindable properties that Settings and Measurement attributes describe to the UI.
 * Initialize opens the session, reads identity and network settings, sets connected, and starts a
 * worker thread. That thread calls UpdateMeasurements until connected turns false, then calls
 * Close and disposes the session. UI-facing setters update local state at once and push device
 * writes into actionQueue; CommandLoop runs them at the start of each worker cycle, so after
 * start-up this class drives the device session only from the worker thread. Each cycle either
 * polls the live reading and, every ten seconds, the device settings, or while recording buffers
 * timed rows and flushes them to the record file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Threading;
using Prism.Logging;
using System.Threading;
using System.Diagnostics;
using WavelengthMeter.Strings;
using Thorlabs.WAVE_32.Interop;
using Thorlabs.PMGUI.BaseDevice;
using System.Globalization;
using WPFLocalizeExtension.Engine;
using System.IO;
using System.ComponentModel;
using System.Windows;

namespace WavelengthMeter
{
    /// <summary>
    /// Each SupportedUnits entry has the form "unit;quantity", for example "THz;Frequency"; the
    /// measurement properties further down report in nm, mW, mm, % and a unitless status code.
    /// </summary>
    [Device(Name = "0x3001&WLMETER")]
    [DeviceInfo(
        BaseKeys = new string[] { "3001" },
        DeviceClass = "Wavelength Meter",
        HasSensor = false,
        ValidTypes = new Type[0],
        SupportedUnits = new string[]
        {
            "THz;Frequency",
            "nm;Wavelength",
            "cm-1;Wavenumber",
            "mm;CoherenceLength",
            "mW;Power",
            "%;Signal"
        },
        Region = "DevicesTabWAVERegion"
    )]
    public class WavelengthMeter : RecordData, IBaseDevice
    {
        // Used without null checks by Initialize, FindResources and the worker loop, so it must be
        // supplied through the IMessenger constructor or SetLogger before those run. It is
        // volatile so the worker thread sees a logger replaced through SetLogger.
        protected volatile IMessenger logger;
        // Started by Initialize and running UpdateWorkerThread. ChangeWorkerThreadPriority raises
        // or lowers it, and UpdateMeasurements sets it back to Normal when a recording ends.
        protected Thread worker;
        // Wall-clock anchor for LastMeassurementsHelperList timestamps. It is set when the list
        // receives its first sample and again when the list is cleared.
        protected DateTime startTimer;
        // Restarted together with startTimer. Each timestamp is startTimer plus this stopwatch's
        // elapsed time, so timestamps in the helper list only increase. For example, with an
        // anchor of 12:00:00.000 and 250.5 ms elapsed, the timestamp is 12:00:00.2505.
        protected Stopwatch presicionTimer = new Stopwatch();
        protected Stopwatch watchMeasurementUpdate = new Stopwatch();
        private uint measurementPrecision;
        private TLWAVE device;
        // A resource name split on ':' into exactly this many non-empty parts is treated as a
        // local instrument whose fourth part carries a serial number.
        private const int MaxResourceSplitted = 5;
        // Part count that a TCPIP resource name must have to be listed by FindResources.
        private const int MaxNetResourceSplitted = 4;
        private const double SPEED_OF_LIGHT = 2.99792458e+08;
        // Even without the error bit in the status register, checkForWarning queries the
        // application error again once this many minutes have passed since its last successful
        // query.
        private const int ForceWarningRefreshMinutes = 1;
        // Register index passed to readRegister. Its result is tested against
        // SCPI_STATUS_READY_TO_FETCH and SCPI_STATUS_ERROR_READY_TO_FETCH.
        private const short WLM_SERIAL_STATE_REGISTER = 4;
        public double MeasurementValue { get; set; }

        // Set from Precision.Value after every accepted reading. PrecisionChanged fires only when
        // the number actually changes, so steady readings at 6 digits raise it once, not on every
        // sample.
        public uint MeasurementPrecision
        {
            get
            {
                return measurementPrecision;
            }
            set
            {
                if (measurementPrecision == value)
                    return;

                measurementPrecision = value;
                PrecisionChanged?.Invoke(this, new EventArgs());
            }
        }

        // Counts the readings accepted by ReadMeasurementFromDevice. It is incremented only after
        // a successful measWavelength, so skipped polls do not count.
        public int MeasurementNumber { get; set; }

        public event EventHandler PrecisionChanged;

        // Pairs of (timestamp, value already converted to MeasType), appended while Selected is
        // true. The worker writes to it under LockHelperList. It is cleared on deselection and on
        // a unit change.
        public List<Tuple<DateTime, double>> LastMeassurementsHelperList { get; set; }

        public string UniqueIdentifier { get; set; }

        private string customName;
        // Keeps the Settings object's CustomName in step, so Close and SetSettings round-trip the
        // name. An unchanged value neither writes nor raises PropertyChanged.
        public string CustomName
        {
            get
            {
                return customName;
            }
            set
            {
                if (customName == value)
                    return;
                customName = value;
                if (this.Settings != null)
                {
                    (this.Settings as WavelengthMeterSettings).CustomName = customName;
                }
                RaisePropertyChanged();
            }
        }

        public String ResourceName { get; set; }
        public Color DeviceColor { get; set; } = Colors.Transparent;
        public bool UseBattery { get; set; }
        public double BatteryCharge { get; set; }
        public bool IsLogging { get; set; }
        public bool IsNIVisa { get; set; }

        // Filled by readDeviceSettings with the number reported by getDFUPort; it stays "" if that
        // read is never reached.
        public string DFUPort { get; set; } = "";

        // Set by a successful SetEncryption. For a TCPIP resource without "CRY" in its name,
        // readDeviceSettings uses this value as the encryption state.
        public bool IsCommunicationEncrypted { get; set; }
        public object Settings { get; set; }
        public bool Selected { get; set; }
        public bool DisplayMode { get; set; }
        // Set by errorCodeToMessage from bit 0x10 of the application error code. That bit adds no
        // text to WarningMessage.
        public bool CoherenceLengthLongerThanOPD { get; set; }
        // -1 until the first successful OPD read in ReadMeasurementFromDevice.
        public double LastOPD { get; set; } = -1;

        // Builds the settings object and the option lists that the combo boxes read through their
        // Source attribute names, and ties the string resources' culture to the localization
        // engine. Device state stays empty until Initialize.
        public WavelengthMeter()
        {
            LastMeassurementsHelperList = new List<Tuple<DateTime, double>>();
            // The settings type is recorded as "Namespace.Type,AssemblyName", i.e. its full name
            // and assembly name joined by a comma.
            Settings = new WavelengthMeterSettings();
            ((BaseSettings)(this.Settings as WavelengthMeterSettings)).FullClassNameWithDll = typeof(WavelengthMeterSettings).ToString() + "," + typeof(WavelengthMeterSettings).Assembly.GetName().Name;

            MeasTypeList = new List<WavelengthMeterMeasurementType>();
            MeasTypeList.Add(WavelengthMeterMeasurementType.WavelengthAir);
            MeasTypeList.Add(WavelengthMeterMeasurementType.WavelengthVacuum);
            MeasTypeList.Add(WavelengthMeterMeasurementType.Frequency);
            MeasTypeList.Add(WavelengthMeterMeasurementType.Wavenumber);

            MeasModeList = new List<WavelengthMeterMeasurementMode>();
            MeasModeList.Add(WavelengthMeterMeasurementMode.Normal);
            MeasModeList.Add(WavelengthMeterMeasurementMode.FastSlow);

            ReferenceSourceList = new List<WavelengthMeterReferenceSource>();
            ReferenceSourceList.Add(WavelengthMeterReferenceSource.Internal);
            ReferenceSourceList.Add(WavelengthMeterReferenceSource.External);

            // Culture is copied now and again on every LocalizeDictionary property change, so
            // texts produced by errorCodeToMessage follow the current UI language.
            global::WavelengthMeter.Strings.Strings.Culture = LocalizeDictionary.Instance.Culture;
            LocalizeDictionary.Instance.PropertyChanged += Instance_PropertyChanged;

            IsNIVisa = false;
            watchMeasurementUpdate.Start();
        }

        // Preferred constructor, because most methods log through logger without checking it for
        // null.
        public WavelengthMeter(IMessenger logger) : this()
        {
            this.logger = logger;
        }

        // Reacts to any property change of the localization engine, not just Culture, by copying
        // the current culture again.
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            global::WavelengthMeter.Strings.Strings.Culture = LocalizeDictionary.Instance.Culture;
        }

        // Copies the delegate to a local before invoking, so a handler removed concurrently cannot
        // cause a null call between the check and the call.
        protected void OnReload(EventArgs e)
        {
            EventHandler handler = Reload;
            handler?.Invoke(this, e);
        }

        public event EventHandler Reload;

        // Copies the identity, name, color and measurement type into Settings so they can be
        // saved, then clears connected. The worker loop tests that flag, so it stops and disposes
        // the session. Calling Close a second time repeats the same copies.
        public void Close()
        {
            StopRecording();
            var settings = Settings as WavelengthMeterSettings;
            if (settings != null)
            {
                ((BaseSettings)settings).UniqueIdentifier = UniqueIdentifier;
                settings.CustomName = CustomName;
                settings.DeviceColor = DeviceColor;
                settings.MeasType = MeasType;
            }
            // This is the only shutdown signal for UpdateWorkerThread and CommandLoop; both stop
            // after their current step once it is false.
            connected = false;
        }

        // Uses a TLWAVE built on a default HandleRef, whose handle is zero, to switch network
        // device search on or off. It opens no instrument session.
        public static void EnableDisableSearchForNetDevices(bool enable, IMessenger logger)
        {
            var handleRef = new HandleRef();
            using (TLWAVE tlwave = new TLWAVE(handleRef.Handle))
            {
                tlwave.setEnableNetSearch(enable);
            }
        }

        // Lists the resource names the driver reports that match either the five-part local form
        // with a numeric serial or the four-part TCPIP form. Any other name is logged and skipped.
        // A failure on one index is logged and the search goes on. A failure of the whole search
        // is swallowed, and the names collected so far are returned.
        public virtual List<string> FindResources()
        {
            List<string> resourceList = new List<string>();

            try
            {
                var HR = new HandleRef();
                using (TLWAVE tlwave = new TLWAVE(HR.Handle))
                {
                    uint numberOfResources = 0;
                    tlwave.findRsrc(out numberOfResources);

                    for (uint i = 0; i < numberOfResources; i++)
                    {
                        StringBuilder resources = new StringBuilder(1024);
                        try
                        {
                            tlwave.getRsrcName(i, resources);

                            string resourceName = resources.ToString();
                            // Splitting on the characters of "::" splits at every ':' and drops
                            // the empty pieces. For example, "A::B::C::X123::D" gives five parts:
                            // A, B, C, X123, D.
                            string[] resourceParts = resourceName.Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                            int number = 0;
                            // The serial part must end in digits that parse as Int32. With the
                            // parts above, the right-to-left match on "X123" yields "123". A part
                            // without digits gives an empty match, which fails TryParse, so that
                            // name is neither listed nor logged.
                            if (resourceParts.Length == MaxResourceSplitted)
                            {
                                int serialIndex = 3;
                                string serial = System.Text.RegularExpressions.Regex.Match(resourceParts[serialIndex], @"\d+", System.Text.RegularExpressions.RegexOptions.RightToLeft).Value;
                                if (serial != null && Int32.TryParse(serial, out number))
                                {
                                    resourceList.Add(resourceName);
                                }
                            }
                            else if (resourceName.StartsWith("TCPIP") && resourceParts.Length == MaxNetResourceSplitted)
                            {
                                // Network resources are listed without a serial check; the part
                                // count and the "TCPIP" prefix are the only tests.
                                resourceList.Add(resourceName);
                            }
                            else
                            {
                                logger.SaveOnLogfile("Found wl meter not avaliable " + resources?.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.SaveOnLogfile("Error searching Device.\nError : " + ex.Message + ".");
                        }


                    }
                }
            }
            catch
            {
            }

            // Empty when the driver finds nothing or the search throws before the first name.
            return resourceList;
        }

        // Opens a temporary session, sends "*IDN?", and returns the second comma-separated field
        // of the reply. A reply "A,B,C,D" returns "B". An empty reply, one with fewer than three
        // fields, or any exception gives an empty string. The session is always disposed.
        public static string ConnectToGetTypeAndClose(String resourceName)
        {
            TLWAVE deviceNSV = null;
            string manufacturer = String.Empty;
            try
            {
                // Anything after the first ';' is dropped before opening. With "X;Y", the session
                // opens on "X".
                if (resourceName.Contains(";"))
                {
                    string[] resourceParts = resourceName.Split(';');
                    resourceName = resourceParts[0];
                    string resourceSerial = resourceParts[1];
                }
                deviceNSV = new TLWAVE(resourceName, false, false);

                deviceNSV.writeRaw("*IDN?");

                StringBuilder reply = new StringBuilder(1024);
                uint bytesReadNum = 0;
                // Reads at most the builder's capacity, 1024 characters, as one raw reply.
                deviceNSV.readRaw(reply, (uint)reply.Capacity, out bytesReadNum);

                string idnResult = reply.ToString();

                if (!string.IsNullOrEmpty(idnResult))
                {
                    string[] itemsInResonse = idnResult.Split(',');
                    if (itemsInResonse != null && itemsInResonse.Length > 2)
                    {
                        manufacturer = itemsInResonse[1];
                    }
                }
            }
            catch (Exception)
            {
                manufacturer = String.Empty;
            }
            finally
            {
                deviceNSV?.Dispose();
                deviceNSV = null;
            }
            return manufacturer;
        }

        // Bit in the readRegister status that marks a new measurement ready to be fetched.
        private static readonly short SCPI_STATUS_READY_TO_FETCH = 0x200;
        // Bit in the same status that makes checkForWarning fetch the application error right
        // away.
        private static readonly short SCPI_STATUS_ERROR_READY_TO_FETCH = 0x400;

        // Last time ReadMeasurementFromDevice fetched a wavelength. Once the interval below has
        // passed, the next poll fetches even if the ready bit is clear.
        private DateTime _lastWavelengthRead = DateTime.MinValue;
        private readonly TimeSpan _wavelengthReadInterval = TimeSpan.FromSeconds(2);
        // Last time ReadSettingsFromDevice ran. It is set before the reads, so a failed read waits
        // the full ten seconds for its retry.
        private DateTime _lastSettingsRead = DateTime.MinValue;
        private readonly TimeSpan _settingsReadInterval = TimeSpan.FromSeconds(10);
        // UTC time of the last successful getApplicationError call. It starts at MinValue, so the
        // first check always queries.
        private DateTime _lastWarningUpdate = DateTime.MinValue;

        // Text built by errorCodeToMessage; it is cleared when the device reports error 0.
        public String WarningMessage { get; set; } = String.Empty;
        public bool HasWarningMessage { get; set; }

        // The returned Tuple's first item tells whether the session opened; the second is always
        // empty. On success connected is true and the worker thread is running. On failure the
        // exception message is only logged.
        public Tuple<bool, string> Initialize(string resrcName)
        {

            StringBuilder idn = new StringBuilder(1024);
            StringBuilder vendor = new StringBuilder(1024);
            StringBuilder serial = new StringBuilder(1024);
            StringBuilder drvrRevStr = new StringBuilder(1024);
            StringBuilder fwRevStr = new StringBuilder(1024);

            try
            {
                logger.SaveOnLogfile("Device initialized wavelength Meter");
                // Both flags are passed as false. The session object stays in device for the
                // lifetime of the worker.
                device = new TLWAVE(resrcName, false, false);
                device.identificationQuery(idn, vendor, serial, fwRevStr);
                Name = vendor.ToString();
                ResourceName = resrcName;
                SerialNumber = serial.ToString();
                // revision_query fills fwRevStr again, so Firmware holds the revision query's
                // value, not the identification query's.
                device.revision_query(drvrRevStr, fwRevStr);
                Firmware = fwRevStr.ToString();

                // Must be set before the worker starts, because UpdateWorkerThread exits at once
                // while connected is false.
                connected = true;
                // Serial "123" gives the identifier and default name "WAVE-123"; both are mirrored
                // into Settings right after.
                UniqueIdentifier = "WAVE-" + SerialNumber;
                CustomName = "WAVE-" + SerialNumber;
                logger.SaveOnLogfile("Device initialized: " + UniqueIdentifier);
                ((BaseSettings)(this.Settings as WavelengthMeterSettings)).UniqueIdentifier = UniqueIdentifier;
                (this.Settings as WavelengthMeterSettings).CustomName = CustomName;
                // Runs on the calling thread before the worker exists, so these reads cannot
                // interleave with polling.
                readDeviceSettings(resrcName);

                // From here on, the worker thread alone drives the session through
                // UpdateMeasurements and the queued actions.
                ThreadStart job = new ThreadStart(UpdateWorkerThread);
                worker = new Thread(job);
                worker.Start();

                return new Tuple<bool, string>(true, String.Empty);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Exception on initialize device: " + resrcName + " - " + ex.Message);
                return new Tuple<bool, string>(false, String.Empty);
            }
        }

        public double LastMeasurementValidValue { get; set; }

        // Reads IP address, mask, MAC, DFU port, LAN propagation and encryption state. All reads
        // share one try, so the first failure skips the rest and is only logged. String replies
        // are trimmed of surrounding quotes and newlines.
        public virtual void readDeviceSettings(string resrcName)
        {
            bool eanbled = false;
            try
            {
                StringBuilder returnvalue = new StringBuilder(256);
                device.getIPAddress(returnvalue);
                string result = returnvalue.ToString();

                if (!string.IsNullOrEmpty(result))
                {
                    IPAddress = result.Trim(new char[] { '\"', '\n', });
                }

                StringBuilder returnvalueMask = new StringBuilder(256);
                device.getIPMask(returnvalueMask);
                string mask = returnvalueMask.ToString();

                if (!string.IsNullOrEmpty(mask))
                {
                    NetMask = mask.Trim(new char[] { '\"', '\n' });
                }

                StringBuilder returnvalueMac = new StringBuilder(256);
                device.getMACAddress(returnvalueMac);
                string mac = returnvalueMac.ToString();

                if (!string.IsNullOrEmpty(mac))
                {
                    MACAddress = mac.Trim(new char[] { '\"', '\n' });
                }

                uint port = 0;
                device.getDFUPort(out port);
                DFUPort = port.ToString();

                eanbled = false;
                device.getLANPropagation(out eanbled);
                // Bound properties are set through the UI dispatcher at Background priority, so
                // the value appears after this method has returned.
                Common.FireActionOnUI(() => EnableLANProp = eanbled.ToString(), DispatcherPriority.Background);

                // A local connection asks the device for its encryption state and password. A
                // TCPIP connection takes the state from its resource name instead.
                if (!resrcName.StartsWith("TCPIP"))
                {
                    StringBuilder returnrvalue = new StringBuilder(252);
                    bool isEncrypted = false;
                    device.getEncryption(returnrvalue, out isEncrypted);
                    Common.FireActionOnUI(() => EnableEncryption = isEncrypted.ToString(), DispatcherPriority.Background);
                    PasswordEncryption = returnrvalue.ToString();
                    PasswordEncryption = PasswordEncryption.Trim(new char[] { '\"' });
                }
                else if (resrcName.StartsWith("TCPIP"))
                {
                    /* when connecting via lan, message about potential encryption is included in the resource name */

                    bool isEncrypted = resrcName.Contains("CRY");
                    // A name without "CRY" falls back to IsCommunicationEncrypted. That is false
                    // unless SetEncryption has succeeded on this instance.
                    if (!isEncrypted)
                    {
                        isEncrypted = IsCommunicationEncrypted;
                    }
                    Common.FireActionOnUI(() => EnableEncryption = isEncrypted.ToString(), DispatcherPriority.Background);
                }

            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error searching Device.\nError : " + ex.Message + ".");
            }
        }

        public bool IsConnected()
        {
            return connected;
        }

        // Always true, whatever the connection state.
        public bool ShouldReconnect()
        {
            return true;
        }

        // Runs on the worker thread. It repeats UpdateMeasurements while connected, and any
        // exception clears connected and ends the loop. Close and then disposal of the session
        // always follow, each in its own try, so a failing Close still lets the session be
        // disposed and the status bar report it.
        public virtual void UpdateWorkerThread()
        {
            while (connected)
            {
                try
                {
                    UpdateMeasurements();

                }
                catch (ExternalException ex)
                {
                    // ExternalException carries a driver error code, which is logged here together
                    // with the help link and source.
                    logger.SaveOnLogfile(SerialNumber + " : ExternalException on update values: " + ex.Message + "\n Error Code : " + ex.ErrorCode + "\n Help : " + ex.HelpLink + "\n Source of Error : " + ex.Source);
                    connected = false;
                    break;
                }
                catch (Exception mess)
                {
                    logger.SaveOnLogfile(SerialNumber + " : Exception on update values:" + mess.Message + "\n Help : " + mess.HelpLink + "\n Source of Error : " + mess.Source);
                    connected = false;
                    break;
                }

            }

            try
            {
                Close();
            }
            catch (Exception exCatch)
            {
                logger.SaveOnLogfile("Error calling Close and end of worker thread: " + exCatch.ToString());
            }

            // The null-conditional guards the case where Initialize failed before the session was
            // assigned.
            try
            {
                device?.Dispose();
                logger.DisplayOnStatusBar("DeviceClosed", Category.Info, new string[] { SerialNumber });
                logger.SaveOnLogfile("Device closed: " + SerialNumber);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Exception on close device: " + SerialNumber + " - " + ex.Message);
            }
        }

        // Drains actionQueue on the worker thread. Each action runs in its own try, so one failing
        // command is logged and the others still run. The loop stops early once connected turns
        // false, so actions queued after a Close stay in the queue.
        protected void CommandLoop()
        {
            if (actionQueue.Count > 0)
            {
                while ( actionQueue.Count > 0 )
                {
                    try
                    {
                        Action action;
                        // A dequeue that fails or yields a null action is skipped without logging.
                        if (actionQueue.TryDequeue(out action) && action != null)
                        {
                            action();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.SaveOnLogfile(SerialNumber + "- Error On Command Loop: " + ex.Message + "\n" + ex.StackTrace);
                    }
                    if ( IsConnected() != true )
                    {
                        break;
                    }
                }
            }
        }

        // Called on every worker cycle. Queued commands run first, then either a recording read or
        // a normal read. A recording read happens while the recording stopwatch runs and the
        // second or sample limit is not reached. When a recording has ended, a flush of the
        // buffered rows is queued for the next cycle's CommandLoop.
        public virtual void UpdateMeasurements()
        {
            CommandLoop();

            // A queued action such as Close or a TCPIP encryption change may have disconnected the
            // session, so no further reads are tried.
            if (!connected)
                return;

            // Recording is bounded either by time or by sample count. With useSecondsForRecord and
            // secondsForLogging 10, rows are taken until 10 s have elapsed. Otherwise they are
            // taken until counterRecord reaches samplesForRecord.
            if (watchRecord.IsRunning &&
                ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds < secondsForLogging) ||
                 (!useSecondsForRecord && counterRecord < samplesForRecord)))
            {
                RecordMeasurementValues();
            }
            else
            {
                /* normal settings */
                ReadMeasurementFromDevice();
                // Runs only outside recording and itself returns early unless ten seconds have
                // passed.
                ReadSettingsFromDevice();
            }

            // Ends a recording once a limit is passed. It also flushes rows left in the buffer
            // after IsRecording was turned off.
            if ((watchRecord.IsRunning &&
                 ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds > secondsForLogging) ||
                  (!useSecondsForRecord && counterRecord >= samplesForRecord))) ||
                (!IsRecording && (helperListRecord.Length > 0)))
            {
                // Queued rather than run here, so the final save, the buffer reset and the
                // stopwatch reset happen at the start of the next cycle. Because that cycle drains
                // the queue before this test, the flush is not queued twice.
                actionQueue.Enqueue(() =>
                {
                    if (helperCounterRecord >= 0)
                    {
                        SaveRecordData(helperListRecord.ToString());
                    }
                    helperListRecord.Clear();
                    helperCounterRecord = 0;

                    watchRecord.Stop();
                    watchRecord.Reset();
                });
                // Puts the worker back to Normal priority, which ChangeWorkerThreadPriority may
                // have changed for the recording.
                worker.Priority = ThreadPriority.Normal;
            }
        }

        // Builds a space-separated text from a bit mask, using one localized string per bit from
        // 0x01 to 0x200 except 0x10. Bit 0x10 only sets CoherenceLengthLongerThanOPD. For example,
        // 0x05 gives the signal-low and reference-low texts, 0x10 alone gives "", and 0x400 gives
        // the header text followed by 1024.
        private string errorCodeToMessage(short errorCode)
        {
            string result = "";
            if ((errorCode & 0x01) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.StatusSignalLow + " ";
            }
            if ((errorCode & 0x02) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.StatusSignalHigh + " ";
            }
            if ((errorCode & 0x04) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.StatusRefLow + " ";
            }
            if ((errorCode & 0x08) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.StatusRefHigh + " ";
            }
            // Assigned on every call, so a code without bit 0x10 clears the flag again.
            if ((errorCode & 0x10) != 0)
            {
                CoherenceLengthLongerThanOPD = true;
            }
            else
            {
                CoherenceLengthLongerThanOPD = false;
            }
            if ((errorCode & 0x20) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.WarningMultimode + " ";
            }
            if ((errorCode & 0x40) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.ErrorSaving + " ";
            }
            if ((errorCode & 0x80) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.ErrorSDCardFull + " ";
            }
            if ((errorCode & 0x100) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.ErrorInvalidConfig + " ";
            }
            if ((errorCode & 0x200) != 0)
            {
                result += global::WavelengthMeter.Strings.Strings.ErrorFatalInternal + " ";
            }
            // Covers nonzero codes with no mapped bits, such as 0x400 or 0x410, by showing the
            // header text and the decimal number. Code 0x10 alone is excluded and yields no text.
            if (errorCode != 0 && result == "" && errorCode != 0x10)
            {
                result += global::WavelengthMeter.Strings.Strings.ErrorMessageHeader + " " + errorCode;
            }
            return result;
        }

        // Refractive index of air from a dispersion formula in the vacuum wavenumber sigma in
        // 1/µm. Inputs below 185 nm use the 185 nm value. At 1000 nm, sigma squared is 1, and the
        // result is 1 + 1e-8 × (8060.51 + 18899.3 + 455.4), about 1.00027415.
        private static double GetRefractiveIndexOfAir_PeckAndReeder(double wavelengthVacNm)
        {
            if (wavelengthVacNm < 185.0)
            {
                return (GetRefractiveIndexOfAir_PeckAndReeder(185.0));
            }
            double wavelength_vac_umInc = 0.001 * wavelengthVacNm;
            double sigma1 = 1 / wavelength_vac_umInc;
            double sigma2 = sigma1 * sigma1;
            // The denominators 132.274 - sigma² and 39.32957 - sigma² stay positive for
            // wavelengths above about 87 nm and 159 nm, and the 185 nm clamp keeps inputs above
            // both.
            return (1 + 1e-8 * (8060.51 + 2.48099e6 / (132.274 - sigma2) + 17455.7 / (39.32957 - sigma2)));
        }

        // Divides by the index. 1000 nm in vacuum becomes about 999.726 nm in air.
        private static double ConvertNmVacToNmAir(double wavelengthVacNm)
        {
            double refrInd = GetRefractiveIndexOfAir_PeckAndReeder(wavelengthVacNm);
            return wavelengthVacNm / refrInd;
        }

        // 299792.458 is the speed of light in km/s. It turns vacuum nm straight into THz: 1000 nm
        // gives 299.792 THz. An input of 0 gives infinity, and -1 gives a negative value.
        private static double ConvertNmVacToTHz(double wavelengthVacNm)
        {
            return 299792.458 / wavelengthVacNm;
        }

        // 1e7 nm per cm: 1000 nm gives 10000 cm-1.
        private static double ConvertNmVacToInverseCm(double wavelengthVacNm)
        {
            return 1e7 / wavelengthVacNm;
        }

        // The index is evaluated at the air wavelength given, so converting air back to vacuum
        // does not exactly reverse ConvertNmVacToNmAir.
        private static double ConvertNmAirToNmVac(double wavelengthAirNm)
        {
            double refrInd = GetRefractiveIndexOfAir_PeckAndReeder(wavelengthAirNm);
            return wavelengthAirNm * refrInd;
        }

        // Takes a vacuum wavelength in nm and returns it in the unit of the given type.
        // WavelengthVacuum passes the value through unchanged. A type with no case returns -1, the
        // same value the callers keep as the no-reading mark.
        private static double ConvertSingleMeasurement(double measValue, WavelengthMeterMeasurementType newUnit)
        {
            switch (newUnit)
            {
                case WavelengthMeterMeasurementType.WavelengthAir:
                    measValue = ConvertNmVacToNmAir(measValue);
                    break;
                case WavelengthMeterMeasurementType.Frequency:
                    measValue = ConvertNmVacToTHz(measValue);
                    break;
                case WavelengthMeterMeasurementType.Wavenumber:
                    measValue = ConvertNmVacToInverseCm(measValue);
                    break;
                case WavelengthMeterMeasurementType.WavelengthVacuum:
                    break;
                default:
                    measValue = -1;
                    break;
            }
            return measValue;
        }

        // Polls one live reading. The status register is read and warnings are checked on every
        // call. A new wavelength is fetched when the ready bit is set, or unconditionally every
        // two seconds. Power, coherence length, reference signal and OPD follow, and each failure
        // stops the remaining reads for this cycle.
        private void ReadMeasurementFromDevice()
        {
            short status;
            int measureStatus = device.readRegister(WLM_SERIAL_STATE_REGISTER, out status);
            checkForWarning(status);

            bool needsData = false;
            /* if this is a long call from the update function, always call measWavelength */
            if ((DateTime.Now - _lastWavelengthRead) > _wavelengthReadInterval)
            {
                // After a quiet period of more than two seconds, the fetch proceeds regardless of
                // the status, so the display does not freeze on a missed ready bit.
                needsData = true;
            }
            /* if the request for update is frequently called - according to the SCPI documentation from here on already,
             * check is status changes.
             * */
            if (!needsData)
            {
                /* if status update says new value or invalid, check wavelength */
                if ((measureStatus != 0) || ((status & SCPI_STATUS_READY_TO_FETCH) != SCPI_STATUS_READY_TO_FETCH))
                {
                    /* if no new data return */
                    Thread.Sleep(10);
                    // The 10 ms pause is the only throttle on the worker loop when no data is
                    // ready.
                    return;
                }
            }

            // Stamped before the fetch, so a failed measWavelength still delays the next forced
            // read by two seconds.
            _lastWavelengthRead = DateTime.Now;

            double wavelength_value = 0;

            uint measNum = (uint)3;
            measureStatus = device.measWavelength(out wavelength_value, out measNum);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Wavelength" + measureStatus);
                return;
            }

            // -1 is kept as is, so a no-reading mark is never passed through the unit conversion.
            if (wavelength_value != -1)
            {
                wavelength_value = ConvertSingleMeasurement(wavelength_value, MeasType);
            }

            LastMeasurementValidValue = wavelength_value;
            MeasurementValue = wavelength_value;
            // Precision.Value is a double from 1 to 10; Convert.ToUInt32 rounds it to the nearest
            // whole digit count, e.g. 6.4 gives 6.
            MeasurementPrecision = Convert.ToUInt32(Precision.Value);
            MeasurementNumber = MeasurementNumber + 1;
            if (Selected)
            {
                lock (LockHelperList)
                {
                    // The first sample of a new series sets the time anchor, so that sample's
                    // timestamp equals the anchor.
                    if (LastMeassurementsHelperList.Count == 0)
                    {
                        startTimer = DateTime.Now;
                        presicionTimer.Restart();
                    }
                    LastMeassurementsHelperList.Add(new Tuple<DateTime, double>(startTimer.AddMilliseconds(presicionTimer.Elapsed.TotalMilliseconds), wavelength_value));
                }
            }
            else if (LastMeassurementsHelperList.Count > 0)
            {
                // Deselection drops the series and re-anchors the timer, so a later selection
                // starts a new time axis.
                lock (LockHelperList)
                {
                    LastMeassurementsHelperList.Clear();
                    startTimer = DateTime.Now;
                    presicionTimer.Restart();
                }
            }

            // The bound monitor value raises PropertyChanged only when the converted reading
            // differs from the previous one.
            WavelengthMonitor = wavelength_value;

            double powerOutput = 0;
            // Each of the following reads returns on a nonzero status, leaving that value and all
            // later ones at their previous values for this cycle.
            measureStatus = device.measPower(out powerOutput);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Power" + measureStatus);
                return;
            }

            Power = powerOutput;

            double coherenceLength = 0;
            measureStatus = device.measCoherenceLength(out coherenceLength);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Coherence Length" + measureStatus);
                return;
            }

            CoherenceLength = coherenceLength;

            double referenceSignal = 0;
            measureStatus = device.measReferenceSignal(out referenceSignal);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Reference Signal" + measureStatus);
                return;
            }

            ReferenceSignal = referenceSignal;

            double opd = 0;
            measureStatus = device.measOpticalPathDifference(out opd);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get OPD" + measureStatus);
                return;
            }

            LastOPD = opd;
        }

        // Mirrors device-side settings into the UI through the Device_Set* methods, which update
        // properties without queuing writes back to the device. It runs at most once per ten
        // seconds, and the first failing read skips the remaining ones until the next interval.
        private void ReadSettingsFromDevice()
        {
            /* we only want to read settings every few seconds, otherwise just quit */
            if (DateTime.Now - _lastSettingsRead < _settingsReadInterval)
            {
                return;
            }
            _lastSettingsRead = DateTime.Now;


            /* fast slow mode, which is only written to AND read from the device. */
            ushort fastslowmode = 0;
            int measureStatus = device.getMode(out fastslowmode);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Fastslowmode" + measureStatus);
                return;
            }
            System.Console.WriteLine("Got Fastslowmode:" + fastslowmode);

            // The ushort mode is narrowed through byte before becoming the enum, the reverse of
            // the cast used in ChangeMeasMode.
            Device_SetMeasMode((WavelengthMeterMeasurementMode)(byte)fastslowmode);

            byte referencesource = 0;
            measureStatus = device.getReferenceSource(out referencesource);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get ReferenceSource" + measureStatus);
                return;
            }
            System.Console.WriteLine("Got ReferenceSource:" + referencesource);

            Device_SetReferenceSource((WavelengthMeterReferenceSource)referencesource);

            double setReferenceWavelength = 0;
            measureStatus = device.getReferenceWavelength(out setReferenceWavelength);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get RefWavelength" + measureStatus);
                return;
            }
            System.Console.WriteLine("Got RefWavelength:" + setReferenceWavelength);

            Device_SetReferenceWavelength(setReferenceWavelength);

            byte analogOutputState = 0;
            measureStatus = device.getAnalogOutputState(out analogOutputState);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err getAnalogOutputState" + measureStatus);
                return;
            }
            // Any nonzero byte maps to true and 0 to false.
            bool analogOutput = Convert.ToBoolean(analogOutputState);
            System.Console.WriteLine("Got getAnalogOutputState:" + analogOutput);

            Device_SetAnalogOutputOnOFF(analogOutput);

            double analogCenter = 0;
            measureStatus = device.getAnalogOutputCenter(out analogCenter);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err getAnalogOutputCenter" + measureStatus);
                return;
            }

            Device_SetCenterWavelengthNM(analogCenter);

            double analogSlope = 0;
            measureStatus = device.getAnalogOutputSlope(out analogSlope);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err getAnalogOutputSlope" + measureStatus);
                return;
            }

            Device_SetSlopeNM(analogSlope);

            short calibrationState = 0;
            measureStatus = device.getCalibrationState(out calibrationState);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err getCalibrationTimestamp" + measureStatus);
                return;
            }

            // Running this every ten seconds is what re-enables the calibration button after
            // StartWavelengthCalibration hid it, once the state leaves Init or Running.
            Device_SetCalibrationState(calibrationState);

            long calibrationStamp = 0;
            measureStatus = device.getCalibrationTimestamp(out calibrationStamp);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err getCalibrationTimestamp" + measureStatus);
                return;
            }

            // The timestamp is interpreted as Unix seconds by Device_setLastCalibrationDate.
            Device_setLastCalibrationDate(calibrationStamp);

            double calibrationWavelength = 0;
            measureStatus = device.getCalibrationWavelength(out calibrationWavelength);
            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err getCalibrationWavelength" + measureStatus);
                return;
            }

            Device_SetLastCalibrationWavelength(calibrationWavelength);

        }

        // Queries the application error when the status has the error bit or the one-minute
        // refresh is due. Error 0 clears the warning. Any other code rebuilds WarningMessage
        // through errorCodeToMessage. A failed query leaves everything unchanged and keeps the
        // refresh due, so the next call tries again.
        private void checkForWarning(short regValue)
        {
            bool forceUpdate = (DateTime.UtcNow - _lastWarningUpdate) > TimeSpan.FromMinutes(ForceWarningRefreshMinutes);
            if (((regValue & SCPI_STATUS_ERROR_READY_TO_FETCH) == SCPI_STATUS_ERROR_READY_TO_FETCH) || forceUpdate)
            {
                short error;
                int warningReturnStatus = device.getApplicationError(out error);
                if (warningReturnStatus == 0)
                {
                    _lastWarningUpdate = DateTime.UtcNow;
                    WavemeterStatusCode = error;
                    // Code 0x10 alone does not change HasWarningMessage and produces an empty
                    // WarningMessage; other nonzero codes set the flag to true.
                    if (error == 0)
                    {
                        HasWarningMessage = false;
                        WarningMessage = string.Empty;
                        return;
                    }
                    else if (error != 0x10)
                    {
                        HasWarningMessage = true;
                    }
                    WarningMessage = errorCodeToMessage(error);
                    return;
                }
            }
        }

        // One recording step. It proceeds only when the ready bit is set, with no two-second
        // forced read, and appends a row of elapsed milliseconds and the raw wavelength while the
        // time or sample limit holds. It updates the monitor with the converted value and saves
        // the buffer every 1000 rows. Power and coherence length follow; the reference signal and
        // OPD are not read here.
        private void RecordMeasurementValues()
        {
            short status;
            int measureStatus = device.readRegister(WLM_SERIAL_STATE_REGISTER, out status);
            if ((measureStatus != 0) || ((status & SCPI_STATUS_READY_TO_FETCH) != SCPI_STATUS_READY_TO_FETCH))
            {
                // if no new data return
                Thread.Sleep(10);
                return;
            }

            // Warnings are checked only after the ready test passes, unlike the normal read path.
            checkForWarning(status);

            double wavelength_value = 0;

            uint measNum = (uint)3;
            measureStatus = device.measWavelength(out wavelength_value, out measNum);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Wavelength" + measureStatus);
                return;
            }

            // Elapsed time comes from the recording stopwatch, so the rows start near zero when
            // recording starts.
            double elapsedMillisecond = watchRecord.Elapsed.TotalMilliseconds;
            System.Console.WriteLine("Record Elapsed Time: " + elapsedMillisecond);
            // The row holds the value returned by measWavelength before conversion. With delimiter
            // ";", 1234.56789 ms and 1550.12345 give "1234.568;1550.1", since G5 keeps five
            // significant digits. Invariant culture keeps '.' as the decimal mark.
            var rowData =
                elapsedMillisecond.ToString("F3", CultureInfo.InvariantCulture) +
                delimiterForRecord +
                wavelength_value.ToString("G5", CultureInfo.InvariantCulture) +
                "\n";

            // A time-bounded recording accepts rows up to and including secondsForLogging × 1000
            // ms. A count-bounded one accepts rows while counterRecord is at most
            // samplesForRecord.
            if (useSecondsForRecord && (elapsedMillisecond <= secondsForLogging * 1000))
            {
                helperListRecord.Append(rowData);
                helperCounterRecord++;
                counterRecord++;
            }
            else if (!useSecondsForRecord && (counterRecord <= samplesForRecord))
            {
                helperListRecord.Append(rowData);
                helperCounterRecord++;
                counterRecord++;
            }

            // Conversion happens after the row is built, so only the monitor values use MeasType.
            if (wavelength_value != -1)
            {
                wavelength_value = ConvertSingleMeasurement(wavelength_value, MeasType);
            }

            WavelengthMonitor = wavelength_value;
            LastMeasurementValidValue = wavelength_value;

            /* once the buffer holds 1000 rows, save the data to file */
            if (helperCounterRecord >= 1000)
            {
                // Saving in blocks of 1000 rows bounds the buffer during long recordings; the
                // remainder is saved by the flush queued in UpdateMeasurements.
                SaveRecordData(helperListRecord.ToString());
                helperListRecord.Clear();
                helperCounterRecord = 0;
            }

            double powerOutput = 0;
            measureStatus = device.measPower(out powerOutput);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Power" + measureStatus);
                return;
            }

            Power = powerOutput;

            double coherenceLength = 0;
            measureStatus = device.measCoherenceLength(out coherenceLength);

            if (measureStatus != 0)
            {
                System.Console.WriteLine("Err Get Coherence Length" + measureStatus);
                return;
            }

            CoherenceLength = coherenceLength;
        }

        // Throws if Initialize has not created the worker yet.
        public override void ChangeWorkerThreadPriority(ThreadPriority threadPriority)
        {
            worker.Priority = threadPriority;
        }

        public void SetLogger(IMessenger logger)
        {
            this.logger = logger;
        }

        public void SetLoggingInterval(double intervalSeconds)
        {

        }

        public void SetSelectionState(bool selected)
        {
            Selected = selected;
        }

        // Accepts only an object whose runtime type is exactly WavelengthMeterSettings; subclasses
        // and null return false, null through the caught exception. Identity, name, color and
        // measurement type are copied. The type change itself is queued, so MeasType switches on
        // the worker's next cycle.
        public bool SetSettings(object sendedSettings)
        {
            try
            {
                if (sendedSettings.GetType() == typeof(WavelengthMeterSettings))
                {
                    var setts = sendedSettings as WavelengthMeterSettings;
                    ((BaseSettings)(this.Settings as WavelengthMeterSettings)).UniqueIdentifier = ((BaseSettings)setts).UniqueIdentifier;
                    (this.Settings as WavelengthMeterSettings).CustomName = setts.CustomName;
                    CustomName = setts.CustomName;
                    (this.Settings as WavelengthMeterSettings).DeviceColor = setts.DeviceColor;
                    DeviceColor = setts.DeviceColor;

                    (this.Settings as WavelengthMeterSettings).MeasType = setts.MeasType;
                    ChangeMeasType(setts.MeasType);

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Error on set settings for wavelength meter " + SerialNumber + " : " + ex.Message);
            }
            return false;
        }

        // Writes the header of a record file: the program's product name and version if its
        // executable can be read, then device name, serial, mode, the start time, and the column
        // titles.
        public override void WriteRecordHeader()
        {
            try
            {
                // Any failure reading the version information is ignored, and the header simply
                // starts with an empty line.
                string DirectoryPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                FileVersionInfo versionInfo3 = FileVersionInfo.GetVersionInfo(DirectoryPath + "\\Thorlabs Optical Parameter Monitor.exe");
                string ProdName = versionInfo3.ProductName;
                string VersionNumber = versionInfo3.FileVersion;
                fileRecord.WriteLine(ProdName + " " + VersionNumber);
            }
            catch
            {
            }

            fileRecord.WriteLine("");
            fileRecord.WriteLine("Wavelength Meter;" + Name);
            fileRecord.WriteLine("Serial Number;" + SerialNumber);
            fileRecord.WriteLine("");
            fileRecord.WriteLine("");
            fileRecord.WriteLine("Mode;" + MeasType.ToString());
            string date = "";
            // Takes the date part of the "en" culture text, which ends at the first space, and
            // appends the 24-hour time. If the text has no space, Substring throws and the current
            // culture's full date-time string is used instead.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en");
            DateTime now = DateTime.Now;
            try
            {
                date = now.ToString(culture);
                date = date.Substring(0, date.IndexOf(" "));
                date += now.ToString(" HH:mm:ss");
            }
            catch (Exception)
            {
                date = now.ToString();
            }
            fileRecord.WriteLine("Start of Measurement ; " + date);
            // The second column title uses MeasType and MeasurementUnit, e.g. "WavelengthVacuum
            // (nm)".
            fileRecord.WriteLine("Time (ms);" + MeasType.ToString() + " (" + MeasurementUnit + ")");
        }

        #region Device Infos

        // Read-only label rows in the "Wavelength Meter" node; Index orders them in the settings
        // view.
        [Settings(Index = 0, Name = "Type", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "Name", MethodToCall = "", Unit = "", ControlType = "Label")]
        public string Name { get; set; }

        [Settings(Index = 1, Name = "SerialNumber", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "SerialNumber", MethodToCall = "", Unit = "", ControlType = "Label")]
        public string SerialNumber { get; set; }

        private string firmware = "";

        // The firmware row shows the warning text while NeedsFirmwareUpdate is true, because
        // WarningVisible names that property.
        [Settings(Index = 2, Name = "FirmwareRevision", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "Firmware", MethodToCall = "", Unit = "", ControlType = "FirmUpdateControl", WarningText = "FirmwareUpdateInfo", WarningVisible = nameof(NeedsFirmwareUpdate))]
        public string Firmware
        {
            get
            {
                return firmware;
            }
            set
            {
                if (firmware == value)
                    return;
                firmware = value;
                RaisePropertyChanged();
            }
        }


        public bool SupportsFirmwareUpdate { get; set; } = true;

        private bool needsFirmwareUpdate;

        // Raises PropertyChanged only on change, which is what toggles the firmware warning's
        // visibility.
        public bool NeedsFirmwareUpdate
        {
            get 
            { 
                return needsFirmwareUpdate; 
            }
            set 
            { 
                if(needsFirmwareUpdate == value)
                    return;
                
                needsFirmwareUpdate = value;
                RaisePropertyChanged();
            }
        }

        [Settings(Index = 3, Name = "IPAddress", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "IPAddress", MethodToCall = "", Unit = "", ControlType = "Label")]
        public virtual string IPAddress { get; set; } = "";

        [Settings(Index = 4, Name = "NetMask", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "NetMask", MethodToCall = "", Unit = "", ControlType = "Label")]
        public string NetMask { get; set; } = "";

        [Settings(Index = 5, Name = "MACAddress", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "MACAddress", MethodToCall = "", Unit = "", ControlType = "Label")]
        public string MACAddress { get; set; } = "";

        #endregion

        #region Ethernet & Password

        private string enableLANProp = "";
        // Holds "True" or "False" as text from bool.ToString, and "" until the first read. The
        // toggle calls SetLanPropagation.
        [Settings(Index = 6, Name = "EnabledLANProp", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "EnableLANProp", MethodToCall = "SetLanPropagation", Unit = "", ControlType = "ToggleButtonInfo", WarningText = "EnableLANPropWarning")]
        public string EnableLANProp
        {
            get
            {
                return enableLANProp;
            }
            set
            {
                if (enableLANProp == value)
                    return;
                enableLANProp = value;
                RaisePropertyChanged();
            }
        }

        // Queues the device write. If it throws, the flag is inverted, so the log and the toggle
        // show the opposite of the request, i.e. the state assumed to still hold.
        public void SetLanPropagation(bool enable)
        {
            actionQueue.Enqueue(() =>
            {
                try
                {
                    device.setLANPropagation(enable);
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile(exp.ToString());
                    enable = !enable;
                }

                logger.SaveOnLogfile("Device " + SerialNumber + " set lan propagation to " + enable);
                Common.FireActionOnUI(() => EnableLANProp = enable.ToString(), DispatcherPriority.Background);
            });
        }

        private string enableEncryption = "";
        // Like EnableLANProp, holds "True", "False" or "". SetPassword parses it to keep the
        // encryption flag when changing the password.
        [Settings(Index = 7, Name = "EnableEncryption", Node = "Wavelength Meter", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "EnableEncryption", MethodToCall = "SetEncryption", Unit = "", ControlType = "ToggleButtonInfoSpecial", MethodEnableCheckSettings = "SetPassword")]
        public string EnableEncryption
        {
            get
            {
                return enableEncryption;
            }
            set
            {
                if (enableEncryption == value)
                    return;
                enableEncryption = value;
                RaisePropertyChanged();
            }
        }

        private int encryptionChangeResult = 0;

        // Set to 1 after a successful encryption or password change and -1 after a failed one. The
        // setter raises PropertyChanged only on change, so a second result with the same value
        // raises nothing.
        public int EncryptionChangeResult
        {
            get
            {
                return encryptionChangeResult;
            }
            set
            {
                if (encryptionChangeResult == value)
                    return;
                encryptionChangeResult = value;
                RaisePropertyChanged();
            }
        }

        // Doubles embedded quotes and removes CR and LF, so the value stays one quoted SCPI string
        // argument. ab"c becomes ab""c. Null and empty are returned unchanged, and string.Format
        // then writes null as nothing.
        private static string EscapeScpiString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\"", "\"\"").Replace("\r", "").Replace("\n", "");
        }

        // Queued. It sends SYST:PASS with the password as both arguments and the flag, then reads
        // SYST:ERR?. An exception in that error query is ignored and leaves ret at 0. On success
        // it stores the password and flag and reports 1, and a TCPIP connection is closed, which
        // ends the worker. On failure it reports -1 and inverts the flag shown in the toggle.
        public void SetEncryption(string password, bool enable)
        {
            actionQueue.Enqueue(() =>
            {
                int ret = 0;
                try
                {
                    /* also set the encryption setting on the device */
                    string enableEncryptionString = enable ? "1" : "0";
                    string escapedPassword = EscapeScpiString(password);
                    // For password pw and enable true the command is SYST:PASS "pw", "pw", 1.
                    string command = string.Format("SYST:PASS \"{0}\", \"{1}\", {2}", escapedPassword, escapedPassword, enableEncryptionString);
                    device.writeRaw(command );

                    try
                    {
                        device.writeRaw("SYST:ERR?");
                        StringBuilder reply = new StringBuilder(256);
                        uint bytesReadNum = 0;
                        ret = device.readRaw(reply, (uint)reply.Capacity, out bytesReadNum);
                        // A reply without "no error" in any letter case counts as failure only if
                        // the read itself returned 0, so a nonzero read status is kept as the
                        // result.
                        if (!reply.ToString().ToLower().Contains("no error") && ret == 0)
                        {
                            ret = -1;
                        }
                    }
                    catch
                    {
                    }

                    if (ret == 0)
                    {
                        PasswordEncryption = password;
                        IsCommunicationEncrypted = enable;

                        Common.FireActionOnUI(() => EncryptionChangeResult = 1, DispatcherPriority.Background);

                        // Close only clears connected. The worker then leaves its loop and
                        // disposes the session, and CommandLoop skips any actions still queued.
                        if (ResourceName.StartsWith("TCPIP"))
                        {
                            logger.SaveOnLogfile(CustomName + " was closed due to encryption settings changed.");
                            Close();
                        }
                    }
                    else
                    {
                        Common.FireActionOnUI(() => EncryptionChangeResult = -1, DispatcherPriority.Background);

                        enable = !enable;
                    }
                }
                catch (Exception exp)
                {
                    Common.FireActionOnUI(() => EncryptionChangeResult = -1, DispatcherPriority.Background);

                    logger.SaveOnLogfile(exp.ToString());

                    enable = !enable;
                }

                logger.SaveOnLogfile("Device " + SerialNumber + " set encrpytion to " + enable + " : " + ret);
                Common.FireActionOnUI(() => EnableEncryption = enable.ToString(), DispatcherPriority.Background);
            });
        }
        public string PasswordEncryption { get; set; } = "";

        // Queued. It sends SYST:PASS with the old and new password and the current encryption
        // flag, so the device keeps its encryption state. It checks SYST:ERR? the same way as
        // SetEncryption. On success a TCPIP connection is closed only while encryption is on.
        public void SetPassword(string oldPassword, string newPassword)
        {
            actionQueue.Enqueue(() =>
            {
                int ret = 0;
                try
                {
                    /* on change of password, also set the device to remember encryption status */
                    bool currEncStatus = false;
                    // An EnableEncryption text that does not parse, such as "", counts as false
                    // and sends 0.
                    bool.TryParse(EnableEncryption, out currEncStatus);
                    string currEncString = currEncStatus ? "1" : "0";
                    string command = string.Format("SYST:PASS \"{0}\", \"{1}\", {2}", EscapeScpiString(oldPassword), EscapeScpiString(newPassword), currEncString);
                    device.writeRaw(command);
                    try
                    {
                        device.writeRaw("SYST:ERR?");
                        StringBuilder reply = new StringBuilder(256);
                        uint bytesReadNum = 0;
                        ret = device.readRaw(reply, (uint)reply.Capacity, out bytesReadNum);
                        if (!reply.ToString().ToLower().Contains("no error") && ret == 0)
                        {
                            ret = -1;
                        }
                    }
                    catch
                    {
                    }

                    if (ret == 0)
                    {
                        PasswordEncryption = newPassword;
                        Common.FireActionOnUI(() => EncryptionChangeResult = 1, DispatcherPriority.Background);

                        if (ResourceName.StartsWith("TCPIP") & currEncStatus)
                        {
                            logger.SaveOnLogfile(CustomName + " was closed due to encryption settings changed.");
                            Close();
                        }
                    }
                    else
                    {
                        Common.FireActionOnUI(() => EncryptionChangeResult = -1, DispatcherPriority.Background);

                    }
                }
                catch (Exception exp)
                {
                    Common.FireActionOnUI(() => EncryptionChangeResult = -1, DispatcherPriority.Background);
                    logger.SaveOnLogfile(exp.ToString());
                }

                logger.SaveOnLogfile("Device " + SerialNumber + " password changed " + ret);
            });
        }

        #endregion

        #region Wavelength Meter Display

        public List<WavelengthMeterMeasurementType> MeasTypeList { get; set; }

        protected WavelengthMeterMeasurementType displayMeasType = WavelengthMeterMeasurementType.WavelengthVacuum;
        // The setter has no equality check, so every assignment writes to Settings and raises
        // PropertyChanged. The ComboBox changes it through ChangeMeasType.
        [Settings(Index = 0, Name = "MeasType", Node = "Display", EnableDisabling = true, Binding = "MeasType", Saved = true, Source = "MeasTypeList", MethodToCall = "ChangeMeasType", ControlType = "ComboBox")]
        public WavelengthMeterMeasurementType MeasType
        {
            get
            {
                return displayMeasType;
            }
            set
            {
                displayMeasType = value;
                if (this.Settings != null && this.Settings is WavelengthMeterSettings)
                {
                    (this.Settings as WavelengthMeterSettings).MeasType = displayMeasType;
                }
                RaisePropertyChanged();
            }
        }
        // Queued, so the unit and MeasType switch on the worker between two readings. The helper
        // list is cleared so the series never mixes units. WavelengthAir and WavelengthVacuum both
        // use "nm". A value with no case keeps the previous unit.
        public virtual void ChangeMeasType(WavelengthMeterMeasurementType value)
        {
            actionQueue.Enqueue(() =>
            {
                MeasType = value;
                switch (MeasType)
                {
                    case WavelengthMeterMeasurementType.WavelengthAir:
                        MeasurementUnit = "nm";
                        break;
                    case WavelengthMeterMeasurementType.WavelengthVacuum:
                        MeasurementUnit = "nm";
                        break;
                    case WavelengthMeterMeasurementType.Frequency:
                        MeasurementUnit = "THz";
                        break;
                    case WavelengthMeterMeasurementType.Wavenumber:
                        MeasurementUnit = "cm-1";
                        break;
                }

                try
                {
                    LastMeassurementsHelperList.Clear();
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + exp.Message + ".");
                }
            });
        }

        // Number of displayed digits, clamped to 1–10 by SetPrecision and the setter's bounds,
        // starting at 6.
        private LimitedDouble precision = new LimitedDouble() { LowerBound = 1, Value = 6, UpperBound = 10 };
        [Settings(Index = 1, Name = "Digits", Node = "Display", Binding = "Precision", Saved = true, MethodToCall = nameof(SetPrecision), Mask = "nnnnn", ControlType = "NumericInput")]
        public LimitedDouble Precision
        {
            get
            {
                return precision;
            }
            set
            {
                // Compares references. Assigning another instance copies only its Value into the
                // existing object and restores bounds 1 and 10.
                if (this.precision == value)
                    return;

                precision.Value = value.Value;
                precision.LowerBound = 1;
                precision.UpperBound = 10;
                RaisePropertyChanged();
            }
        }

        // Clamps and stores locally without a device call. For example, 0 becomes 1, 12 becomes
        // 10, and 7.5 stays 7.5.
        public void SetPrecision(double avrg)
        {
            if (avrg < Precision.LowerBound)
            {
                avrg = Precision.LowerBound;
            }
            else if (avrg > Precision.UpperBound)
            {
                avrg = Precision.UpperBound;
            }
            Precision.Value = avrg;
        }

        #endregion

        #region Wavelength Meter Acquisition

        public List<WavelengthMeterMeasurementMode> MeasModeList { get; set; }

        protected WavelengthMeterMeasurementMode displayMeasMode = WavelengthMeterMeasurementMode.Normal;
        // Mirrored into Settings on every assignment, from either ChangeMeasMode or the ten-second
        // device read.
        [Settings(Index = 1, Name = "MeasMode", Node = "Acquisition", EnableDisabling = true, Binding = "MeasMode", Saved = true, Source = "MeasModeList", MethodToCall = "ChangeMeasMode", ControlType = "ComboBox")]
        public WavelengthMeterMeasurementMode MeasMode
        {
            get
            {
                return displayMeasMode;
            }
            set
            {
                displayMeasMode = value;
                if (this.Settings != null && this.Settings is WavelengthMeterSettings)
                {
                    (this.Settings as WavelengthMeterSettings).MeasMode = displayMeasMode;
                }
                RaisePropertyChanged();
            }
        }

        // The property changes when the queued action runs, and then the device write follows. A
        // failing write is logged, but MeasMode keeps the new value until the next settings read
        // reports the device's mode.
        public virtual void ChangeMeasMode(WavelengthMeterMeasurementMode value)
        {
            actionQueue.Enqueue(() =>
            {
                MeasMode = value;
                try
                {
                    device.setMode((ushort)(byte)value);
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error ChangeMeasMode.\nError : " + exp.Message + ".");
                }
            });
        }

        // Used by ReadSettingsFromDevice to show the device's mode without writing it back.
        public virtual void Device_SetMeasMode(WavelengthMeterMeasurementMode value)
        {
            MeasMode = value;
        }

        public List<WavelengthMeterReferenceSource> ReferenceSourceList { get; set; }

        protected WavelengthMeterReferenceSource displayReferenceSource = WavelengthMeterReferenceSource.Internal;
        [Settings(Index = 4, Name = "ReferenceSource", Node = "ReferenceLaser", EnableDisabling = true, Binding = "ReferenceSource", Saved = true, Source = "ReferenceSourceList", MethodToCall = "ChangeReferenceSource", ControlType = "ComboBox")]
        public WavelengthMeterReferenceSource ReferenceSource
        {
            get
            {
                return displayReferenceSource;
            }
            set
            {
                displayReferenceSource = value;
                if (this.Settings != null && this.Settings is WavelengthMeterSettings)
                {
                    (this.Settings as WavelengthMeterSettings).ReferenceSource = displayReferenceSource;
                }
                RaisePropertyChanged();
            }
        }

        // Same pattern as ChangeMeasMode. The enum is written to the device as a byte, and a
        // failed write is corrected by the next settings read.
        public virtual void ChangeReferenceSource(WavelengthMeterReferenceSource value)
        {
            actionQueue.Enqueue(() =>
            {
                ReferenceSource = value;
                try
                {
                    device.setReferenceSource((byte)value);
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error setting reference mode on device.\nError : " + exp.Message + ".");
                }
            });
        }

        public virtual void Device_SetReferenceSource(WavelengthMeterReferenceSource value)
        {
            ReferenceSource = value;
        }


        // Last value set by the user or reported by the device. Device_SetReferenceWavelength
        // compares against it so an unchanged report does not touch the display.
        private double referenceLaserWavelength_setvalue=0.0f;

        // Reference laser wavelength in nm, bounded to 1510–1590 by SetRLWavelength and the
        // setter.
        private LimitedDouble referenceLaserWavelength = new LimitedDouble() { LowerBound = 1510, Value = 1, UpperBound = 1590 };
        [Settings(Index = 5, Name = "RLWavelength", Node = "ReferenceLaser", Binding = "RLWavelength", Saved = true, MethodToCall = nameof(SetRLWavelength), Mask = "nnnnn.nnnn", ControlType = "NumericInput")]
        public LimitedDouble RLWavelength
        {
            get
            {
                return referenceLaserWavelength;
            }
            set
            {
                if (this.referenceLaserWavelength == value)
                    return;

                referenceLaserWavelength.Value = value.Value;
                referenceLaserWavelength.LowerBound = 1510;
                referenceLaserWavelength.UpperBound = 1590;
                RaisePropertyChanged();
            }
        }

        // Clamps, updates the display and the remembered value immediately, and queues the device
        // write. 1600 becomes 1590 and 1500 becomes 1510. The queued lambda captures the clamped
        // value.
        public void SetRLWavelength(double avrg)
        {
            if (avrg < RLWavelength.LowerBound)
            {
                avrg = RLWavelength.LowerBound;
            }
            else if (avrg > RLWavelength.UpperBound)
            {
                avrg = RLWavelength.UpperBound;
            }

            RLWavelength.Value = avrg;
            referenceLaserWavelength_setvalue = avrg;

            actionQueue.Enqueue(() =>
            {
                try
                {
                    device.setReferenceWavelength(avrg);
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error setting reference wavelength on device.\nError : " + exp.Message + ".");
                }
            });
        }

        // Only a report that differs from the remembered value updates the display. It stores the
        // device value as reported, without the clamp applied by SetRLWavelength, and without
        // raising PropertyChanged on RLWavelength.
        public virtual void Device_SetReferenceWavelength(double value)
        {
            if (referenceLaserWavelength_setvalue != value)
            {
                referenceLaserWavelength.Value = value;
                referenceLaserWavelength_setvalue = value;
            }
        }

        protected bool analogOutputState = false;
        [Settings(Index = 7, Name = "AnalogOutput", Node = "AnalogOutput", Binding = "AnalogOutputOnOFF", MethodToCall = nameof(SetAnalogOutputOnOFF), ControlType = "ToggleButtonOnOff")]
        public bool AnalogOutputOnOFF
        {
            get
            {
                return analogOutputState;
            }
            set
            {
                if (analogOutputState == value)
                    return;
                analogOutputState = value;
                RaisePropertyChanged();
            }
        }

        // Assigns the field and raises PropertyChanged itself, so the UI is notified even when the
        // value is unchanged. The queued write sends 1 for on and 0 for off.
        public void SetAnalogOutputOnOFF(bool onoff)
        {
            analogOutputState = onoff;
            RaisePropertyChanged(nameof(AnalogOutputOnOFF));

            actionQueue.Enqueue(() =>
            {
                try
                {
                    device.setAnalogOutputState(Convert.ToByte(onoff));
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error setting setAnalogOutputState on device.\nError : " + exp.Message + ".");
                }
            });
        }

        // Mirrors the device's state into the toggle without queuing a write.
        public virtual void Device_SetAnalogOutputOnOFF(bool value)
        {
            analogOutputState = value;
            RaisePropertyChanged(nameof(AnalogOutputOnOFF));
        }

        private double centerWavelengthNM_setvalue = 0.0f;

        // Analog-output center wavelength in nm, bounded to 0–2000.
        private LimitedDouble centerWavelengthNM = new LimitedDouble() { LowerBound = 0, Value = 1500, UpperBound = 2000 };
        [Settings(Index = 8, Name = "CenterWavelengthNM", Node = "AnalogOutput", Binding = "CenterWavelengthNM", Saved = true, MethodToCall = nameof(SetCenterWavelengthNM), Mask = "nnnnn.nnnn", ControlType = "NumericInput")]
        public LimitedDouble CenterWavelengthNM
        {
            get
            {
                return centerWavelengthNM;
            }
            set
            {
                if (this.centerWavelengthNM == value)
                    return;

                centerWavelengthNM.Value = value.Value;
                centerWavelengthNM.LowerBound = 0;
                centerWavelengthNM.UpperBound = 2000;
                RaisePropertyChanged();
            }
        }

        // Clamps to 0–2000, updates the display and the remembered value, and queues the device
        // write. 2500 becomes 2000 and -5 becomes 0.
        public void SetCenterWavelengthNM(double avrg)
        {
            if (avrg < CenterWavelengthNM.LowerBound)
            {
                avrg = CenterWavelengthNM.LowerBound;
            }
            else if (avrg > CenterWavelengthNM.UpperBound)
            {
                avrg = CenterWavelengthNM.UpperBound;
            }

            CenterWavelengthNM.Value = avrg;
            centerWavelengthNM_setvalue = avrg;

            actionQueue.Enqueue(() =>
            {
                try
                {
                    device.setAnalogOutputCenter(avrg);
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error setting analogoutput center wavelength on device.\nError : " + exp.Message + ".");
                }
            });
        }

        // Same rule as Device_SetReferenceWavelength: only a report that differs from the
        // remembered value overwrites the display.
        public virtual void Device_SetCenterWavelengthNM(double value)
        {
            if (centerWavelengthNM_setvalue != value)
            {
                CenterWavelengthNM.Value = value;
                centerWavelengthNM_setvalue = value;
            }
        }

        private double slopeNM_setvalue = 0.0f;

        // Analog-output slope, bounded to 0–2000 like the center wavelength.
        private LimitedDouble slopeNM = new LimitedDouble() { LowerBound = 0, Value = 1, UpperBound = 2000 };
        [Settings(Index = 9, Name = "SlopeNM", Node = "AnalogOutput", Binding = "SlopeNM", Saved = true, MethodToCall = nameof(SetSlopeNM), Mask = "nnnnn.nnnn", ControlType = "NumericInput")]
        public LimitedDouble SlopeNM
        {
            get
            {
                return slopeNM;
            }
            set
            {
                if (this.slopeNM == value)
                    return;

                slopeNM.Value = value.Value;
                slopeNM.LowerBound = 0;
                slopeNM.UpperBound = 2000;
                RaisePropertyChanged();
            }
        }

        // Clamps to 0–2000 and queues the write. The UI and the remembered value change before the
        // device does.
        public void SetSlopeNM(double avrg)
        {
            if (avrg < SlopeNM.LowerBound)
            {
                avrg = SlopeNM.LowerBound;
            }
            else if (avrg > SlopeNM.UpperBound)
            {
                avrg = SlopeNM.UpperBound;
            }

            SlopeNM.Value = avrg;
            slopeNM_setvalue = avrg;
            actionQueue.Enqueue(() =>
            {
                try
                {
                    device.setAnalogOutputSlope(avrg);
                }
                catch (Exception exp)
                {
                    logger.SaveOnLogfile("Error setting analogoutput slopewavelength on device.\nError : " + exp.Message + ".");
                }
            });
        }

        // Updates the display only when the device reports a slope that differs from the
        // remembered value.
        public virtual void Device_SetSlopeNM(double value)
        {
            if (slopeNM_setvalue != value)
            {
                SlopeNM.Value = value;
                slopeNM_setvalue = value;
            }
        }

        #endregion
        #region Wavemeter Calibration
        [Settings(Index = 10, Name = "WMLastCalibrationDate", Node = "WavelengthCalibration", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "LastCalibrationDate", MethodToCall = "", Unit = "", ControlType = "InfoTextBox")]
        public string LastCalibrationDate { get; set; }

        // A nonzero value is read as Unix seconds and shown in yyyy-MM-dd HH:mm:ss form. 86400
        // gives 1970-01-02 00:00:00. Zero shows "never".
        public virtual void Device_setLastCalibrationDate(long timestamp)
        {
            if (timestamp != 0)
            {
                DateTime dt = DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime;
                LastCalibrationDate = dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                LastCalibrationDate = "never";
            }
            RaisePropertyChanged(nameof(LastCalibrationDate));
        }

        public string LastCalibrationWavelength { get; set; }

        // Four decimals in the current culture, e.g. 1550.12 gives 1550.1200.
        public virtual void Device_SetLastCalibrationWavelength(double value)
        {
            LastCalibrationWavelength = value.ToString("F4");
            RaisePropertyChanged(nameof(LastCalibrationWavelength));
        }

        // Wavelength used by the next calibration, bounded to 400–1600 nm. It is never written to
        // the device except through StartWavelengthCalibration.
        private LimitedDouble calibrationwavelengthNM = new LimitedDouble() {LowerBound = 400, Value = 1500, UpperBound = 1600 };
        [Settings(Index = 12, Name = "Calibrationwavelengthnm_vac", Node = "WavelengthCalibration", Binding = "CalibrationwavelengthNM", Saved = true, MethodToCall = nameof(SetCalibrationwavelengthNM), Mask = "nnnnnn.nnnnnn", ControlType = "NumericInput")]
        public LimitedDouble CalibrationwavelengthNM
        {
            get
            {
                return calibrationwavelengthNM;
            }
            set
            {
                if (this.calibrationwavelengthNM == value)
                    return;

                calibrationwavelengthNM.Value = value.Value;
                calibrationwavelengthNM.LowerBound = 400;
                calibrationwavelengthNM.UpperBound = 1600;
                RaisePropertyChanged();
            }
        }

        // Clamps and stores locally. 300 becomes 400 and 1700 becomes 1600.
        public void SetCalibrationwavelengthNM(double avrg)
        {
            if (avrg < calibrationwavelengthNM.LowerBound)
            {
                avrg = calibrationwavelengthNM.LowerBound;
            }
            else if (avrg > calibrationwavelengthNM.UpperBound)
            {
                avrg = calibrationwavelengthNM.UpperBound;
            }

            calibrationwavelengthNM.Value = avrg;
        }


        [Settings(Index = 13, Name = "State", Node = "WavelengthCalibration", PropertyType = typeof(string), ClassType = typeof(WavelengthMeter), Binding = "CalibrationState", MethodToCall = "", Unit = "", ControlType = "InfoTextBox")]
        public string CalibrationState { get; set; }

        // Maps the device state to a text and enables the calibration button for Error (-1), OK
        // (0) and unknown codes. Init (1) and Running (2) disable it. An unknown code is shown
        // with four decimals, e.g. 5 as 5.0000.
        public virtual void Device_SetCalibrationState(short value)
        {
            if (value == -1)
            {
                CalibrationState = "Error";
                AllowRunCalibration = true;
            }
            else if (value == 0)
            {
                CalibrationState = "OK";
                AllowRunCalibration = true;
            }
            else if (value == 1)
            {
                CalibrationState = "Init";
                AllowRunCalibration = false;
            }
            else if (value == 2)
            {
                CalibrationState = "Running";
                AllowRunCalibration = false;
            }
            else
            {
                CalibrationState = value.ToString("F4");
                AllowRunCalibration = true;
            }

            RaisePropertyChanged(nameof(CalibrationState));
        }


        // The button is shown only while AllowRunCalibration is true, because BindingVisibility
        // names the same property.
        [Settings(Index = 14, Name = "RunCalibrationWavelengthmeter", Node = "WavelengthCalibration", Binding = "AllowRunCalibration", MethodToCall = nameof(StartWavelengthCalibration), ControlType = "Button", BindingVisibility = nameof(AllowRunCalibration))]
        public bool AllowRunCalibration
        {
            get
            {
                return allowRunCalibration;
            }
            set
            {
                if (allowRunCalibration == value)
                    return;
                allowRunCalibration = value;
                RaisePropertyChanged();
            }
        }
        private bool allowRunCalibration = true;

        // Asks for confirmation with a modal message box on the calling thread. On Yes it hides
        // the button and queues the calibration start. The queued action reads
        // calibrationwavelengthNM when it runs, so a change made before the next worker cycle is
        // used.
        public void StartWavelengthCalibration()
        {
            string text = String.Format("Are you sure you want to run calibration?\nThis will clear any existing calibration.\n\nLast calibration date: {0}\nLast calibration wavelength: {1} nm(vac)\n\nThis calibration wavelength: {2} nm(vac)", LastCalibrationDate, LastCalibrationWavelength, this.CalibrationwavelengthNM.Value);
            MessageBoxResult result = MessageBox.Show(text, "Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if(result == MessageBoxResult.Yes)
            {
                AllowRunCalibration = false;
                actionQueue.Enqueue(() =>
                {
                    try
                    {
                        device.startWavelengthCalibration(this.calibrationwavelengthNM.Value);
                    }
                    catch (Exception exp)
                    {
                        logger.SaveOnLogfile("Error starting wavelength calibration.\nError : " + exp.Message + ".");
                    }
                });
            }
        }

        #endregion

        #region Meas
        // The measurement values below are written by the worker and raise PropertyChanged only
        // when the value actually changes.
        protected double wavelengthMonitor;


        [Measurement(Name = nameof(WavelengthMonitor), Binding = nameof(WavelengthMonitor), Unit = "nm", PropertyType = typeof(double), ClassType = typeof(WavelengthMeter), UseForMonitoring = true)]
        public double WavelengthMonitor
        {
            get
            {
                return wavelengthMonitor;
            }

            set
            {
                if (wavelengthMonitor == value) return;
                wavelengthMonitor = value;
                RaisePropertyChanged();
            }
        }

        protected double power;
        [Measurement(Name = nameof(Power), Binding = nameof(Power), Unit = "mW", PropertyType = typeof(double), ClassType = typeof(WavelengthMeter), UseForMonitoring = true)]
        public double Power
        {
            get
            {
                return power;
            }
            set
            {
                if (power == value) return;
                power = value;
                RaisePropertyChanged();
            }
        }

        protected double coherenceLength;
        [Measurement(Name = "WMCoherenceLength", Binding = nameof(CoherenceLength), Unit = "mm", PropertyType = typeof(double), ClassType = typeof(WavelengthMeter), UseForMonitoring = true)]
        public double CoherenceLength
        {
            get
            {
                return coherenceLength;
            }
            set
            {
                if (coherenceLength == value) return;
                coherenceLength = value;
                RaisePropertyChanged();
            }
        }

        protected double referenceSignal;
        [Measurement(Name = "WMReferenceSignal", Binding = nameof(ReferenceSignal), Unit = "%", PropertyType = typeof(double), ClassType = typeof(WavelengthMeter), UseForMonitoring = true)]
        public double ReferenceSignal
        {
            get
            {
                return referenceSignal;
            }
            set
            {
                if (referenceSignal == value) return;
                referenceSignal = value;
                RaisePropertyChanged();
            }
        }

        protected double wavemeterStatusCode;
        // Holds the last application error code from checkForWarning as a number, e.g. 0x05 as 5.
        [Measurement(Name = "Status code", Binding = nameof(WavemeterStatusCode), Unit = "", PropertyType = typeof(double), ClassType = typeof(WavelengthMeter), UseForMonitoring = true)]
        public double WavemeterStatusCode
        {
            get
            {
                return wavemeterStatusCode;
            }
            set
            {
                if (wavemeterStatusCode == value) return;
                wavemeterStatusCode = value;
                RaisePropertyChanged();
            }
        }

        // Unit text used in the record header's second column. ChangeMeasType sets it; it starts
        // as "nm".
        public string MeasurementUnit
        {
            get
            {
                return measurementUnit;
            }
            set
            {
                if (measurementUnit == value)
                    return;
                measurementUnit = value;
                RaisePropertyChanged();
            }
        }

        protected string measurementUnit = "nm";
        #endregion

        #region IBaseDevice
        // Explicit interface member mapped onto the IsRecording property that UpdateMeasurements
        // reads.
        bool IBaseDevice.IsRecording { get { return IsRecording; } set { IsRecording = value; } }
        #endregion
    }
}

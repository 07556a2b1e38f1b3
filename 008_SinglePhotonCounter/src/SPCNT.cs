/*
 * Drives a single photon counter through the TLSPCNT driver wrapper and exposes its settings and
 * readings as bindable properties. Initialize opens a driver session, reads identity and current
 * settings, then starts a worker thread that runs UpdateMeasurements for as long as the connected
 * flag stays true. Each pass first drains the shared action queue, where the Change, Reset and
 * zero-adjust methods put their device calls. It then either writes bins to the record buffer or
 * reads bins for the live display. Bin counts become min, max and live values in counts or Hz and,
 * while the device is selected, timestamped points in LastMeassurementsHelperList under
 * LockHelperList. Current settings are mirrored into an SPCNTSettings object that Close fills and
 * SetSettings applies back, and when the loop ends the worker calls Close and disposes the driver.
 */
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.SPCNT_32.Interop;
using WPFLocalizeExtension.Engine;

namespace SinglePhotonCounter
{
    /// <summary>
    /// Most device calls are wrapped in actions on the shared queue so they run on the worker
    /// thread between reads. Initialize, readDeviceSettings and the MeasValue setter call the
    /// driver on their caller's thread, and ChangeDisplayBrightness hands its driver call on to the
    /// UI thread.
    /// </summary>
    [Device(Name = "0x8091&SPCNT")]
    [DeviceInfo(BaseKeys = new string[] { "8091" }, DeviceClass = "Single Photon Counter", HasSensor = false, SupportedUnits = new string[] { "Hz;Frequency", ";Count", "s;Bin Width" }, ValidTypes = new Type[] { }, Region = "DevicesTabSPCNTRegion")]
    public class SPCNT : RecordData, IBaseDevice
    {
        #region private fields
        // Count of the first bin from the latest successful read; the live value, min and max are
        // all derived from it.
        private int countValue;
        // Raw-count extremes; the opposite sentinels make the first reading after a reset become
        // both the minimum and the maximum, and ResetMinMax restores them.
        private int minCounter = int.MaxValue;
        private int maxCounter = int.MinValue;
        // FindResources accepts a resource name only if splitting it on ':' leaves exactly this
        // many parts.
        private const int MaxResourceSplitted = 5;
        // Used by almost every path, FindResources and Initialize included, so it has to be set
        // through the constructor or SetLogger before either is called.
        protected volatile IMessenger logger;
        // Driver session opened by Initialize and disposed by the worker thread after its loop
        // ends; the queued actions call it without a null check.
        private TLSPCNT device;
        protected Thread worker;

        // Together with startTimer this forms the time base of LastMeassurementsHelperList:
        // startTimer holds the wall-clock time when the list is (re)started and the stopwatch
        // supplies the elapsed part, so later points are not taken from the clock again.
        protected Stopwatch presicionTimer = new Stopwatch();
        protected DateTime startTimer;

        private string customName;

        private bool needsFirmwareUpdate;
        #endregion

        #region public properties
        public Color DeviceColor { get; set; } = System.Windows.Media.Colors.Transparent;

        public bool DisplayMode { get; set; }

        // Timestamped bins in the current display unit, appended by the worker only while Selected
        // and cleared once deselected; access it under LockHelperList.
        public List<Tuple<DateTime, double>> LastMeassurementsHelperList { get; set; }

        [Settings(Binding = "Name", ClassType = typeof(SPCNT), ControlType = "Label", Index = 0, MethodToCall = "", Name = "Name", Node = "Single Photon Counter", PropertyType = typeof(string), Unit = "")]
        public string Name
        {
            get;
            set;
        }

        public string UniqueIdentifier
        {
            get;
            set;
        }

        public string CustomName
        {
            get
            {
                return customName;
            }
            // Equal values return early so no change event fires; otherwise the name is mirrored
            // into the settings object as well.
            set
            {
                if (customName == value)
                {
                    return;
                }
                customName = value;
                if (Settings != null)
                {
                    ((SPCNTSettings)Settings).CustomName = customName;
                }
                RaisePropertyChanged("CustomName");
            }
        }

        public string ResourceName
        {
            get;
            set;
        }

        public bool UseBattery
        {
            get;
            set;
        }

        public double BatteryCharge
        {
            get;
            set;
        }

        public bool IsLogging
        {
            get;
            set;
        }

        public bool IsCommunicationEncrypted
        {
            get;
            set;
        }

        public bool IsNIVisa
        {
            get;
            set;
        }

        public object Settings
        {
            get;
            set;
        }

        public bool Selected
        {
            get;
            set;
        }

        [Settings(Binding = "SerialNumber", ClassType = typeof(SPCNT), ControlType = "Label", Index = 1, MethodToCall = "", Name = "SerialNumber", Node = "Single Photon Counter", PropertyType = typeof(string), Unit = "")]
        public string SerialNumber
        {
            get;
            set;
        }

        private string firmware = "";
        [Settings(Binding = "Firmware", ClassType = typeof(SPCNT), ControlType = "FirmUpdateControl", Index = 2, MethodToCall = "", Name = "FirmwareRevision", Node = "Single Photon Counter", PropertyType = typeof(string), Unit = "", WarningText = "FirmwareUpdateInfo", WarningVisible = "NeedsFirmwareUpdate")]
        public string Firmware
        {
            get { return firmware; }
            set
            {
                if (firmware == value)
                {
                    return;
                }
                firmware = value;
                RaisePropertyChanged("Firmware");
            }
        }

        public bool NeedsFirmwareUpdate
        {
            get { return needsFirmwareUpdate; }
            set
            {
                if (needsFirmwareUpdate == value)
                {
                    return;
                }
                needsFirmwareUpdate = value;
                RaisePropertyChanged("NeedsFirmwareUpdate");
            }
        }

        public bool SupportsFirmwareUpdate { get; set; } = true;

        public virtual string IPAddress { get; set; } = "";

        public string DFUPort { get; set; } = "";

        public event EventHandler Reload;

        protected void OnReload(EventArgs e)
        {
            Reload?.Invoke(this, e);
        }

        // Stops recording, copies the current state into the settings object and clears connected,
        // which makes UpdateWorkerThread leave its loop after the current pass. That loop then
        // calls Close a second time and disposes the driver, so Close itself never disposes the
        // session.
        public void Close()
        {
            StopRecording();

            if (Settings is SPCNTSettings settings)
            {
                settings.UniqueIdentifier = UniqueIdentifier;
                settings.CustomName = CustomName;
                settings.DeviceColor = DeviceColor;
                settings.Brightness = Brightness;
                settings.MeasValue = MeasValue;
                settings.MeasMode = MeasMode;
                settings.BinLength = BinLength;
                settings.DeadTime = DeadTime;
                settings.Threshold = Threshold;
            }

            connected = false;
        }


        /// <summary>
        /// returns the resource names of the connected devices
        /// </summary>
        /// <returns></returns>
        public virtual List<string> FindResources()
        {
            // A throwaway driver instance on a default HandleRef is used only to enumerate
            // resources; the session used for measuring is opened later by Initialize.
            List<string> activeResources = new List<string>();
            try
            {
                HandleRef hRef = new HandleRef();
                TLSPCNT tempDevice = new TLSPCNT(hRef.Handle);

                uint resourceCount = 0;
                tempDevice.findRsrc(out resourceCount);

                for (uint foundResource = 0; foundResource < resourceCount; foundResource++)
                {
                    StringBuilder resourceName = new StringBuilder(1024);

                    try
                    {
                        tempDevice.getRsrcName(foundResource, resourceName);
                        // Splitting on the characters of "::" treats every ':' as a separator, and
                        // RemoveEmptyEntries drops the gaps, so a double colon yields no empty
                        // parts.
                        string[] resourceNameSplitted = resourceName.ToString().Split("::".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        int comPort = 0;
                        if (resourceNameSplitted.Length == MaxResourceSplitted)
                        {
                            int j = 3;
                            // RightToLeft makes the match the last run of digits in the fourth
                            // part; the name is kept only if that run parses as an int, and the
                            // parsed number itself is not used afterwards.
                            string portValue = Regex.Match(resourceNameSplitted[j], @"\d+", RegexOptions.RightToLeft).Value;
                            if (!(portValue is null) && int.TryParse(portValue, out comPort))
                            {
                                activeResources.Add(resourceName.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one resource is logged and the loop moves on to the next
                        // index.
                        logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                    }
                }

                tempDevice.Dispose();
            }
            catch
            {

            }
            // The outer catch discards any enumeration failure, so the caller gets the names
            // collected up to that point, possibly none.
            return activeResources;
        }

        public virtual Tuple<bool, string> Initialize(string resrcName)
        {
            // The driver writes its strings into these builders, so each is given a capacity of
            // 1024 characters before the calls.
            StringBuilder manufactorName = new StringBuilder(1024);
            StringBuilder instrumentName = new StringBuilder(1024);
            StringBuilder serialNumber = new StringBuilder(1024);
            StringBuilder driverRevision = new StringBuilder(1024);
            StringBuilder firmwareRevision = new StringBuilder(1024);
            try {
                logger.SaveOnLogfile("Device initialized spcnt");
                // Opens the measurement session on the chosen resource; identification and
                // revision are read before connected is set.
                device = new TLSPCNT(resrcName, true, false);
                device.identification_query(manufactorName, instrumentName, serialNumber);
                Name = instrumentName.ToString();
                ResourceName = resrcName;
                SerialNumber = serialNumber.ToString();

                device.revision_query(driverRevision, firmwareRevision);
                Firmware = firmwareRevision.ToString();

                // connected goes true before the settings are read and the worker starts, because
                // the worker loop only runs while it is true.
                connected = true;
                // UniqueIdentifier and the default CustomName both come from the serial number; a
                // stored custom name can later replace the default through SetSettings.
                UniqueIdentifier = "SPCNT-" + SerialNumber;
                CustomName = "SPCNT-" + SerialNumber;
                logger.SaveOnLogfile("Device initialized: " + UniqueIdentifier);
                (Settings as SPCNTSettings).UniqueIdentifier = UniqueIdentifier;
                ((SPCNTSettings)Settings).CustomName = CustomName;
                // readDeviceSettings zeroes BinWidth, so the ChangeBinWidth queued next always
                // passes its inequality check and writes the bin length back to the device. That
                // action sets BinWidth only when the driver accepts the width, and from then on
                // counts can be converted to Hz.
                readDeviceSettings();
                ChangeBinWidth(BinLength.Value);
                // The worker is started last, and its first pass drains the queued bin-width
                // action before any read.
                ThreadStart start = new ThreadStart(UpdateWorkerThread);
                worker = new Thread(start);
                worker.Start();
                return new Tuple<bool, string>(true, string.Empty);
            }
            catch (Exception e)
            {
                // Every failure returns false with an empty message; the second tuple item is
                // empty on success as well.
                logger.SaveOnLogfile("Exception on initialize device: " + resrcName + " - " + e.Message);
                return new Tuple<bool, string>(false, string.Empty);
            }
        }
        public bool IsConnected()
        {
            return connected;
        }

        public void SetLogger(IMessenger logger)
        {
            this.logger = logger;
        }

        public void SetLoggingInterval(double intervalSeconds) { }

        public void SetSelectionState(bool selected)
        {
            Selected = selected;
        }

        protected string measurementUnit = "Hz";
        public string MeasurementUnit
        {
            get
            {
                return measurementUnit;
            }
            set
            {
                if (measurementUnit == value)
                {
                    return;
                }
                measurementUnit = value;
                RaisePropertyChanged("MeasurementUnit");
            }
        }

        // Display maximum, replaced by calculateMeasurementValues with each new peak in counts or
        // Hz.
        protected double measurementValueMax = 1000;
        public double MeasurementValueMax
        {
            get
            {
                return measurementValueMax;
            }
            set
            {
                if (measurementValueMax == value)
                {
                    return;
                }
                measurementValueMax = value;
                RaisePropertyChanged("MeasurementValueMax");
            }
        }

        public List<SPCNTMeasurementValue> MeasValueList { get; set; }
        protected SPCNTMeasurementValue displayMeasValue;

        [Settings(Binding = "MeasValue", ControlType = "ComboBox", Name = "MeasValue", Node = "Display", EnableDisabling = true, Source = "MeasValueList", MethodToCall = "ChangeMeasValue", Index = 0, Saved = true)]
        public SPCNTMeasurementValue MeasValue
        {
            get
            {
                return displayMeasValue;
            }
            // Unlike most setters here, it stores the value without an equality check, so each
            // assignment re-reads the zero value and raises MeasValue. The driver is called
            // directly on the assigning thread, not through the queue. A null device is skipped,
            // and a driver failure is logged while tempToSet stays 0.
            set
            {
                displayMeasValue = value;
                if (Settings != null && Settings is SPCNTSettings)
                {
                    ((SPCNTSettings)Settings).MeasValue = displayMeasValue;
                }
                // Only Counts has no unit; Frequency and any other value use Hz.
                switch (displayMeasValue)
                {
                    case SPCNTMeasurementValue.Frequency:
                        MeasurementUnit = "Hz";
                        break;
                    case SPCNTMeasurementValue.Counts:
                        MeasurementUnit = "";
                        break;
                    default:
                        MeasurementUnit = "Hz";
                        break;
                }

                double tempToSet = 0;
                try
                {
                    device?.getZeroValue(out tempToSet);
                }
                catch (Exception)
                {
                    logger.SaveOnLogfile("Exception get zero adjust value");
                }
                if (MeasValue == SPCNTMeasurementValue.Frequency)
                {
                    if (tempToSet != 0)
                    {
                        // Frequency mode shows the zero offset as a rate by dividing the count by
                        // the bin length in seconds, e.g. 50 counts with a 500 ms bin gives 50 /
                        // 0.5 = 100 Hz; a zero reading skips the division.
                        tempToSet /= BinLength.Value / 1000.0f;
                    }
                    string unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(tempToSet, MeasurementUnit);
                    double factor = MathRanges.GetFactorFromPrefix(unitPrefix);
                    // The rate is scaled by the prefix factor, rounded to three decimals and
                    // printed in the UI culture, followed by the prefixed unit.
                    string zeroAdjustValue = Math.Round(tempToSet * factor, 3).ToString(LocalizeDictionary.Instance.Culture) + " " + unitPrefix + MeasurementUnit;
                    ZeroAdjust = zeroAdjustValue;
                }
                else
                {
                    // Counts mode shows the raw zero count rounded to a whole number.
                    ZeroAdjust = Math.Round(tempToSet, 0).ToString(LocalizeDictionary.Instance.Culture);
                }

                RaisePropertyChanged("MeasValue");
            }
        }

        public void ChangeMeasValue(SPCNTMeasurementValue value)
        {
            // The property is set on the UI thread from within a queued action. ResetMinMax then
            // queues another action, which CommandLoop runs in the same drain because it loops
            // until the queue is empty, so extremes stored in the old unit are discarded.
            actionQueue.Enqueue(() =>
            {
                //to enable command from external application

                Common.FireActionOnUI(() =>
                       {
                           MeasValue = value;
                       }, DispatcherPriority.Normal);
                ResetMinMax();
            }
            );
        }

        public List<SPCNTMeasurementMode> MeasModeList { get; set; }
        protected SPCNTMeasurementMode displayMeasMode;

        [Settings(Binding = "MeasMode", ControlType = "ComboBox", Name = "MeasMode", Node = "Device", EnableDisabling = true, Source = "MeasModeList", MethodToCall = "ChangeMeasMode", Index = 1, Saved = true)]
        public SPCNTMeasurementMode MeasMode
        {
            get
            {
                return displayMeasMode;
            }
            set
            {
                displayMeasMode = value;
                if (Settings != null && Settings is SPCNTSettings)
                {
                    ((SPCNTSettings)Settings).MeasMode = displayMeasMode;
                }
                RaisePropertyChanged("MeasMode");
            }
        }

        public virtual void ChangeMeasMode(SPCNTMeasurementMode value)
        {
            actionQueue.Enqueue(() =>
            {
                MeasMode = value;
                // Bin length and dead time are only editable in internal binning, and any other
                // mode sends a bin width of 0 to the device. BinWidth is left unchanged, so
                // count-to-Hz conversion keeps using the last width that was set.
                BinLength.IsUsed = MeasMode == SPCNTMeasurementMode.InternalBinning;
                DeadTime.IsUsed = MeasMode == SPCNTMeasurementMode.InternalBinning;
                try
                {
                    device.setBinWidth(MeasMode == SPCNTMeasurementMode.InternalBinning ? (uint)BinLength.Value : 0);
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                }
                if (SPCNTMeasurementMode.Gated == MeasMode)
                {
                    // Gated mode starts from a live value of zero.
                    MeasurementValue = 0;
                }
                ResetMinMax();
            });
        }

        public double BinWidth { get; set; }

        // ChangeBinWidth derives the array length from this duration, so that one read of the bin
        // array covers at least about this long.
        private double singleMeasurementBinLimit = 100; // bin length [msec]

        // Bin length in ms, limited to 1..6000, with 500 as both the default and the reset value.
        protected LimitedDouble binLength = new LimitedDouble() { LowerBound = 1, Value = 500, UpperBound = 6000, IsUsed = true };

        [Settings(Binding = "BinLength", ControlType = "NumericInput", Name = "BinLength", EnableDisabling = true, ToolTip = "BinLengthToolTip", Node = "Device", Mask = "nnnn", MethodToCall = "ChangeBinWidth", Index = 2, Saved = true)]
        public LimitedDouble BinLength
        {
            get
            {
                return binLength;
            }
            set
            {
                // Copies value and bounds into the existing LimitedDouble instead of replacing it,
                // so anything already holding binLength keeps seeing the current values.
                binLength.Value = value.Value;
                binLength.LowerBound = value.LowerBound;
                binLength.UpperBound = value.UpperBound;
            }
        }

        public virtual void ChangeBinWidth(double value)
        {
            actionQueue.Enqueue(() =>
            {
                // BinWidth holds the last width the device accepted. A request equal to it is
                // ignored entirely, including the array length and the zero-value refresh.
                if (BinWidth != value)
                {
                    BinLength.Value = value;

                    // Array length is floor(100 / bin length) + 1: 10 ms bins give 11 bins or 110
                    // ms per read, 500 ms bins give 1, and the 1 ms lower bound gives 101, inside
                    // the 1..1000 check.
                    uint calculatedArrayLength = (uint)(singleMeasurementBinLimit / BinLength.Value + 1);
                    if ((calculatedArrayLength >= 1) && (calculatedArrayLength <= 1000))
                    {
                        // ChangeArrayLength queues its own action, which runs after this one
                        // within the same drain of the queue.
                        ChangeArrayLength(value: calculatedArrayLength);
                    }
                    else
                    {
                        logger.SaveOnLogfile("Calculated Array Length " + calculatedArrayLength + " is outside the valid range");
                    }
                    try
                    {
                        // BinLength.Value is already updated, but BinWidth follows only when the
                        // driver returns 0. A rejected width therefore leaves conversion on the
                        // previous width, and a later request with the same value is tried again.
                        if (device.setBinWidth((uint)BinLength.Value) == 0)
                        {
                            this.BinWidth = value;
                        }
                    }
                    catch (Exception e)
                    {
                        logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                    }
                    // The zero value shown in Hz depends on the bin length, so it is refreshed
                    // here and after each dead-time change.
                    GetZeroValue();
                }
            });
        }

        public virtual void ResetMinMax()
        {
            actionQueue.Enqueue(() =>
            {
                try
                {
                    // Device statistics and the local sentinels are reset together; if the driver
                    // call throws, the local extremes are kept.
                    device.resetStatistics();
                    minCounter = int.MaxValue;
                    maxCounter = int.MinValue;
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                }
            });
        }


        // Dead time, 0..6000 with default 0; it is sent to the device truncated to a whole number.
        protected LimitedDouble deadTime = new LimitedDouble() { LowerBound = 0, Value = 0, UpperBound = 6000, IsUsed = true };
        [Settings(Binding = "DeadTime", ControlType = "NumericInput", Name = "DeadTime", EnableDisabling = true, ToolTip = "DeadTimeToolTip", Node = "Device", Mask = "nnnn", MethodToCall = "ChangeDeadtime", Index = 3, Saved = true)]
        public LimitedDouble DeadTime
        {
            get
            {
                return deadTime;
            }
            set
            {
                deadTime.Value = value.Value;
                deadTime.LowerBound = value.LowerBound;
                deadTime.UpperBound = value.UpperBound;
            }
        }

        /// <summary>
        /// length of bin array, values between 1 and 1000
        /// </summary>
        private uint binsArrayLength;
        // getBins writes the backing field directly, bypassing this setter, so after each read it
        // holds the number of bins actually returned.
        public uint BinsArrayLength
        {
            get
            {
                return binsArrayLength;
            }
            set
            {
                binsArrayLength = value;
            }
        }

        public virtual void ChangeArrayLength(uint value)
        {
            actionQueue.Enqueue(() =>
            {
                // The local length is stored before the driver call, so it is kept even when the
                // call fails.
                BinsArrayLength = value;
                try
                {
                    device.setArrayLength(value);
                    logger.SaveOnLogfile("Calculated Array Length " + value);
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                }
            });
        }

        public virtual void ChangeDeadtime(double value)
        {
            actionQueue.Enqueue(() =>
            {
                // The value is stored locally first and cast to uint for the driver, which
                // truncates any fraction, e.g. 12.7 becomes 12.
                DeadTime.Value = value;
                try
                {
                    device.setDeadtime((uint)value);
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                }

                GetZeroValue();
            });
        }

        // Formatted zero offset shown in the UI, written by GetZeroValue and the MeasValue setter
        // either as a rounded count or as a rate with unit.
        private string zeroAdjust;
        [Settings(Binding = "ZeroAdjust", BindingEnable = "ZeroAdjustNotRunning", ControlType = "ZeroAdjustControl", EnableDisabling = true, MethodToCall = "StartZeroAdjust", Index = 5, Name = "ZeroAdjust", Node = "Device", PropertyType = typeof(string))]
        public virtual string ZeroAdjust
        {
            get { return zeroAdjust; }
            set
            {
                if (zeroAdjust == value)
                {
                    return;
                }
                zeroAdjust = value;
                RaisePropertyChanged("ZeroAdjust");
            }
        }

        // Enable flag for the zero-adjust control. StartZeroAdjust clears it on its caller's
        // thread, and the queued procedure sets it again on the UI thread when it ends, whatever
        // the outcome.
        private bool zeroAdjustNotRunning = true;
        public bool ZeroAdjustNotRunning
        {
            get { return zeroAdjustNotRunning; }
            set
            {
                if (zeroAdjustNotRunning == value)
                {
                    return;
                }
                zeroAdjustNotRunning = value;
                RaisePropertyChanged("ZeroAdjustNotRunning");
            }
        }

        public virtual void StartZeroAdjust()
        {
            ZeroAdjustNotRunning = false;
            actionQueue.Enqueue(() =>
            {
                // Log and status messages name the device by its custom name, or by the serial
                // number when the name is empty.
                string identifier = (string.IsNullOrEmpty(CustomName) ? SerialNumber : CustomName);
                logger.SaveOnLogfile(identifier + " starting zero adjustment.");

                // An infinite live value skips zeroing entirely and only posts a status-bar
                // message.
                if (!double.IsInfinity(MeasurementValue))
                {
                    try
                    {
                        // The whole procedure blocks the worker for about 2.5 to 7.5 seconds (2.2
                        // s wait, up to five 1 s polls, 250 ms settle), and no bins are read
                        // meanwhile.
                        double oldValue = 0.0f;
                        device.getZeroValue(out oldValue);

                        device.startZeroing();
                        Thread.Sleep(2200); //device blocks zero state in first 2 seconds --> wait before

                        bool zeroed = false;
                        bool failed = false;

                        //get current zero state
                        for (int repeat = 0; repeat < 5; repeat++)
                        {
                            // Polls the zero state up to five times, one second apart; the first
                            // false reading sets failed and ends the polling.
                            device.getZeroState(out zeroed);
                            if (!zeroed)
                            {
                                failed = true;
                                break;
                            }
                            else
                            {
                                Thread.Sleep(1000);
                            }
                        }

                        //fox spcnt there is no zero stae, zero value should change, so check this before claim it as invalid
                        device.getZeroValue(out double newValue);
                        // After a further 250 ms the state is read once more, and a false reading
                        // here also sets failed.
                        Thread.Sleep(250);
                        device.getZeroState(out zeroed);
                        if (!zeroed)
                        {
                            failed = true;
                        }
                        if (!failed && newValue == oldValue) // no response of device yet
                        {
                            // Zeroing is aborted only when no false state was seen and the value
                            // stayed the same. The exception thrown here is caught just below and
                            // ends in the same warning box as a driver error; when failed is set,
                            // the new value is simply displayed.
                            device.abortZeroing();
                            throw new ExternalException();
                        }

                        GetZeroValue();
                    }
                    catch (Exception)
                    {
                        logger.SaveOnLogfile("Exception start zero adjust");
                        logger.DisplayOnMessageBox("ZeroAdjustFail1", false, Category.Warn);
                    }
                }
                else
                {
                    logger.DisplayOnStatusBar("ZeroAdjustFail2", Category.Info, new string[] { identifier });
                }
                // The flag is bound to the control's enable state, so it is restored on the UI
                // thread in every branch.
                Thorlabs.PMGUI.BaseDevice.Common.FireActionOnUI(() => { ZeroAdjustNotRunning = true; }, DispatcherPriority.Background);
            });
        }

        // No exception handling here, so a driver failure propagates to the queued action or to
        // readDeviceSettings. Unlike the MeasValue setter, it also divides a zero reading, which
        // stays 0 for any positive bin length.
        private void GetZeroValue()
        {
            double value;
            device.getZeroValue(out value);
            if (MeasValue == SPCNTMeasurementValue.Frequency)
            {
                value /= BinLength.Value / 1000.0f;

                string unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(value, MeasurementUnit);
                double factor = MathRanges.GetFactorFromPrefix(unitPrefix);
                string zeroAdjustValue = Math.Round(value * factor, 3).ToString(LocalizeDictionary.Instance.Culture) + " " + unitPrefix + MeasurementUnit;
                ZeroAdjust = zeroAdjustValue;
            }
            else
            {
                ZeroAdjust = Math.Round(value, 0).ToString(LocalizeDictionary.Instance.Culture);
            }
        }

        public virtual void ResetZeroAdjust()
        {
            actionQueue.Enqueue(() =>
            {
                try
                {
                    // Writes a zero offset to the device and shows the result; this is the
                    // zero-adjust step of StartResetSettings.
                    device.setZeroValue(0);
                    GetZeroValue();
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                }
            });
        }

        // Threshold range 0..100 with default 0; StartResetSettings sets it to 40.
        protected LimitedDouble threshold = new LimitedDouble() { LowerBound = 0, Value = 0, UpperBound = 100, IsUsed = true };
        [Settings(Binding = "Threshold", ControlType = "NumericInput", Name = "Threshold", EnableDisabling = true, ToolTip = "ThresholdToolTip", Node = "Device", Mask = "nnn", MethodToCall = "ChangeThreshold", Index = 6, Saved = true)]
        public LimitedDouble Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold.Value = value.Value;
                threshold.LowerBound = value.LowerBound;
                threshold.UpperBound = value.UpperBound;
            }
        }

        public virtual void ChangeThreshold(double value)
        {
            actionQueue.Enqueue(() =>
            {
                Threshold.Value = value;
                try
                {
                    // The cast to ushort truncates any fraction before the value is sent.
                    device.setFrequencyCountThreshold((ushort)value);
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                }
            });
        }

        public List<SPCNTBrightnessParams> BrightnessList { get; set; }
        protected SPCNTBrightnessParams displayBrightness = SPCNTBrightnessParams.On;
        [Settings(Binding = "Brightness", ControlType = "ComboBox", Name = "Brightness", EnableDisabling = true, ToolTip = "BrightnessToolTip", Node = "Device", Source = "BrightnessList", MethodToCall = "ChangeDisplayBrightness", Index = 7, Saved = true)]
        public SPCNTBrightnessParams Brightness
        {
            get
            {
                return displayBrightness;
            }
            set
            {
                displayBrightness = value;
                if (Settings != null && Settings is SPCNTSettings)
                {
                    ((SPCNTSettings)Settings).Brightness = displayBrightness;
                }
                RaisePropertyChanged("Brightness");
            }
        }

        public void ChangeDisplayBrightness(SPCNTBrightnessParams value)
        {
            actionQueue.Enqueue(() =>
            {
                // The queued action only hands the work to the UI thread, so both the property
                // update and the driver call run there; the enum is sent to the device as its
                // underlying number.
                Common.FireActionOnUI(() =>
                    {
                        Brightness = value;
                        try
                        {
                            device.setDisplayBrightness((ushort)value);
                        }
                        catch (Exception e)
                        {
                            logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
                        }
                    }, DispatcherPriority.Normal);
            });
        }

        private string resetSettings;
        [Settings(Binding = "ResetSettings", BindingEnable = "ResetSettingsAvailable", ControlType = "ResetSettingsControl", MethodToCall = "StartResetSettings", Index = 8, Name = "ResetSettings", EnableDisabling = true, ToolTip = "ResetSettingsToolTip", Node = "Device", PropertyType = typeof(string))]
        public virtual string ResetSettings
        {
            get { return resetSettings; }
            set
            {
                if (resetSettings == value)
                {
                    return;
                }
                resetSettings = value;
                RaisePropertyChanged("ResetSettings");
            }
        }
        public virtual void StartResetSettings()
        {
            // Each Change call queues its action in this order, so the mode is set before the bin
            // width and the zero value is cleared before the threshold. ResetSettingsAvailable is
            // set back as soon as everything is queued, before the actions run.
            // ChangeBinWidth(500) does nothing if the device already uses 500 ms bins.
            ResetSettingsAvailable = false;
            ChangeMeasMode(SPCNTMeasurementMode.InternalBinning);
            ChangeBinWidth(500);
            ChangeDeadtime(0);
            ResetZeroAdjust();
            ChangeThreshold(40);
            ResetSettingsAvailable = true;
        }

        private bool resetSettingsAvailable = true;
        public bool ResetSettingsAvailable
        {
            get { return resetSettingsAvailable; }
            set
            {
                if (resetSettingsAvailable == value)
                {
                    return;
                }
                resetSettingsAvailable = value;
                RaisePropertyChanged("ResetSettingsAvailable");
            }
        }

        public virtual void readDeviceSettings()
        {
            try
            {
                // Each getter returns 0 on success. A failed getter leaves its property unchanged
                // and the next one is still tried, while an exception stops the remaining reads
                // and is logged.
                if (device.getBinWidth(out uint value) == 0)
                {
                    BinLength.Value = value;
                    // Cleared so that the equality guard in ChangeBinWidth cannot skip the width
                    // Initialize requests right after this.
                    BinWidth = 0;
                }
                if (device.getDeadtime(out uint deadtimeValue) == 0)
                {
                    DeadTime.Value = deadtimeValue;
                }
                if (device.getArrayLength(out uint arrayLenghtValue) == 0)
                {
                    BinsArrayLength = arrayLenghtValue;
                }
                if (device.getFrequencyCountThreshold(out ushort thresholdValue) == 0)
                {
                    Threshold.Value = thresholdValue;
                }
                GetZeroValue();
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Error searching Device.\nError : " + e.Message + ".");
            }
        }

        public bool SetSettings(object sendedSettings)
        {
            try
            {
                // Only an object of exactly SPCNTSettings passes; any other type, a subclass
                // included, returns false without changes.
                if (sendedSettings.GetType() == typeof(SPCNTSettings))
                {
                    SPCNTSettings tempSettings = sendedSettings as SPCNTSettings;
                    (Settings as SPCNTSettings).UniqueIdentifier = tempSettings.UniqueIdentifier;
                    (Settings as SPCNTSettings).CustomName = tempSettings.CustomName;
                    CustomName = tempSettings.CustomName;
                    (Settings as SPCNTSettings).DeviceColor = tempSettings.DeviceColor;
                    DeviceColor = tempSettings.DeviceColor;
                    // A null limited value is skipped and keeps the current setting. Otherwise it
                    // is copied into both the settings object and the property, and the device
                    // update is queued.
                    if (tempSettings.BinLength != null)
                    {
                        (Settings as SPCNTSettings).BinLength = tempSettings.BinLength;
                        BinLength = tempSettings.BinLength;
                        ChangeBinWidth(BinLength.Value);
                    }
                    if (tempSettings.DeadTime != null)
                    {
                        (Settings as SPCNTSettings).DeadTime = tempSettings.DeadTime;
                        DeadTime = tempSettings.DeadTime;
                        ChangeDeadtime(DeadTime.Value);
                    }
                    if (tempSettings.Threshold != null)
                    {
                        (Settings as SPCNTSettings).Threshold = tempSettings.Threshold;
                        Threshold = tempSettings.Threshold;
                        ChangeThreshold(Threshold.Value);
                    }
                    (Settings as SPCNTSettings).MeasValue = tempSettings.MeasValue;
                    // MeasValue is applied directly on this thread, while mode and brightness are
                    // queued behind the bin length, dead time and threshold actions.
                    MeasValue = tempSettings.MeasValue;
                    (Settings as SPCNTSettings).MeasMode = tempSettings.MeasMode;
                    ChangeMeasMode(tempSettings.MeasMode);
                    (Settings as SPCNTSettings).Brightness = tempSettings.Brightness;
                    ChangeDisplayBrightness(tempSettings.Brightness);
                    return true;
                }
            }
            catch (Exception e)
            {
                // A failure partway through leaves the settings applied so far in place and
                // returns false.
                logger.SaveOnLogfile("Error on set settings for tsp01 " + SerialNumber + " : " + e.Message);
            }
            return false;
        }

        public bool ShouldReconnect()
        {
            return true;
        }

        #region Update Thread

        public virtual void UpdateWorkerThread()
        {
            // Any exception from a pass clears connected and ends the loop; for an
            // ExternalException the error code is logged as well.
            while (connected)
            {
                try
                {
                    UpdateMeasurements();
                }
                catch (ExternalException e)
                {
                    logger.SaveOnLogfile(SerialNumber + " : ExternalException on update values: " + e.Message
                        + "\n Error Code : " + e.ErrorCode + "\n Help : " + e.HelpLink + "\n Source of Error : " + e.Source);
                    connected = false;
                }
                catch (Exception e)
                {
                    logger.SaveOnLogfile(SerialNumber + " : Exception on update values:" + e.Message
                        + "\n Help : " + e.HelpLink + "\n Source of Error : " + e.Source);
                    connected = false;
                }
            }

            try
            {
                // Close runs here even if an outside caller already ran it, and the driver is
                // disposed only after it.
                Close();
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Error calling Close and end of worker thread: " + e.ToString());
            }
            try
            {
                device?.Dispose();
                logger.DisplayOnStatusBar("DeviceClosed", Category.Info, new string[] { SerialNumber });
                logger.SaveOnLogfile("Device closed: " + SerialNumber);
            }
            catch (Exception e)
            {
                logger.SaveOnLogfile("Exception on close device: " + SerialNumber + " - " + e.Message);
            }
        }

        protected void CommandLoop()
        {
            if (actionQueue.Count > 0)
            {
                // Actions queued while draining, such as the ChangeArrayLength call inside a
                // bin-width change, are picked up in the same pass. A throwing action is logged
                // and the rest still run, but a lost connection stops the drain and leaves the
                // remaining actions queued.
                while (actionQueue.Count > 0)
                {
                    try
                    {
                        if (actionQueue.TryDequeue(out Action action))
                        {
                            action?.Invoke();
                        }
                    }
                        catch (Exception e)
                    {
                        logger.SaveOnLogfile(SerialNumber + "- Error On Command Loop: " + e.Message + "\n" + e.StackTrace);
                    }
                    if (!IsConnected())
                    {
                        break;
                    }
                }
            }
        }

        // Live value in the current display unit: the first bin's count, or its rate in Hz.
        public double MeasurementValue { get; set; }

        protected double minFrequency;
        [MeasurementAttribute(Name = "MinFrequency", Binding = "MinFrequency", Unit = "Hz", PropertyType = typeof(double), ClassType = typeof(SPCNT), UseForMonitoring = false)]
        public double MinFrequency
        {
            get
            {
                return minFrequency;
            }
            set
            {
                if (minFrequency == value)
                {
                    return;
                }
                minFrequency = value;
                RaisePropertyChanged("MinFrequency");
            }
        }

        protected double maxFrequency;
        [MeasurementAttribute(Name = "MaxFrequency", Binding = "MaxFrequency", Unit = "Hz", PropertyType = typeof(double), ClassType = typeof(SPCNT), UseForMonitoring = false)]
        public double MaxFrequency
        {
            get
            {
                return maxFrequency;
            }
            set
            {
                if (maxFrequency == value)
                {
                    return;
                }
                maxFrequency = value;
                RaisePropertyChanged("MaxFrequency");
            }
        }

        protected double freqCounts;
        [MeasurementAttribute(Name = "FreqCounts", Binding = "FreqCounts", Unit = "", PropertyType = typeof(double), ClassType = typeof(SPCNT))]
        public double FreqCounts
        {
            get
            {
                return freqCounts;
            }
            set
            {
                if (freqCounts == value)
                {
                    return;
                }
                freqCounts = value;
                RaisePropertyChanged("FreqCounts");
            }
        }

        protected double freqValue;
        [MeasurementAttribute(Name = "FreqValue", Binding = "FreqValue", Unit = "Hz", PropertyType = typeof(double), ClassType = typeof(SPCNT))]
        public double FreqValue
        {
            get
            {
                return freqValue;
            }
            set
            {
                if (freqValue == value)
                {
                    return;
                }
                freqValue = value;
                RaisePropertyChanged("FreqValue");
            }
        }

        protected double measTime;
        [MeasurementAttribute(Name = "MeasTime", Binding = "MeasTime", Unit = "s", PropertyType = typeof(double), ClassType = typeof(SPCNT), UseForMonitoring = false)]
        public double MeasTime
        {
            get
            {
                return measTime;
            }
            set
            {
                if (measTime == value)
                {
                    return;
                }
                measTime = value;
                RaisePropertyChanged("MeasTime");
            }
        }

        // Converts a bin count to Hz using BinWidth in ms. Example: 250 counts in a 500 ms bin
        // gives 250 × 1000 / 500 = 500 Hz. BinWidth is set to 0 by readDeviceSettings and is only
        // updated after a successful ChangeBinWidth, which Initialize queues before the first read.
        private double convertCountToFrequency(int countVal)
        {
            return (double)countVal * 1000.0f / BinWidth;
        }

        private int binReadCount = 0;
        private void calculateMeasurementValues()
        {
            // MeasTime is only updated when the driver's time read returns 0.
            if (device.getTime(out double time) == 0)
            {
                this.MeasTime = time;
            }

            // Extremes are tracked in raw counts and converted when a new extreme appears. A
            // 400-count peak with a 500 ms BinWidth, for example, shows as 800 Hz in Frequency
            // mode and as 400 in Counts mode.
            if (countValue < minCounter)
            {
                minCounter = countValue;
                if (SPCNTMeasurementValue.Counts == MeasValue)
                {
                    MinFrequency = minCounter;
                }
                else
                {
                    MinFrequency = convertCountToFrequency(minCounter);
                }
            }
            if (countValue > maxCounter)
            {
                maxCounter = countValue;
                if (SPCNTMeasurementValue.Counts == MeasValue)
                {
                    MeasurementValueMax = maxCounter;
                    MaxFrequency = maxCounter;
                }
                else
                {
                    MeasurementValueMax = convertCountToFrequency(maxCounter);
                    MaxFrequency = MeasurementValueMax;
                }
            }

            // A selected device updates through the properties and raises change events. An
            // unselected one writes the backing fields directly, so its values stay current
            // without notifications.
            if (Selected)
            {
                FreqCounts = countValue;
                FreqValue = convertCountToFrequency(countValue);
            }
            else
            {
                freqCounts = countValue;
                freqValue = convertCountToFrequency(countValue);
            }

            // freqValue is read from the field, which both branches above have just set.
            if (SPCNTMeasurementValue.Counts == MeasValue)
            {
                MeasurementValue = countValue;
            }
            else
            {
                MeasurementValue = freqValue;
            }
        }
        // Register index and bit mask that both read paths use to test for a complete bin array
        // before fetching it.
        private const int SPCNT_STATUS_BITS_BAS_IDX = 4;
        private const int SPCNT_STATUS_BITS_BAS_bm = 0x0800;

        protected Stopwatch watchMeasurementUpdate = new Stopwatch();
        protected double maxTimeToWait = 1000;
        private int[] binsArray = new int[1000];// "static array with the max length of 1000 elements
        private void ReadCountArrayFromDevice()
        {
            binReadCount++;
            ushort statusBits;
            // A failed register read or a clear bit means no complete array yet; the pass returns
            // and UpdateMeasurements polls again on its next loop.
            int result = device.readRegister(SPCNT_STATUS_BITS_BAS_IDX, out statusBits);

            // Process new data available only of bin array full bit set
            if ((result != 0) || (statusBits & SPCNT_STATUS_BITS_BAS_bm) != SPCNT_STATUS_BITS_BAS_bm)
            {
                return;
            }

            // getBins fills binsArray and writes the returned count straight into binsArrayLength.
            result = device.getBins(binsArray, out binsArrayLength);

            if (result != 0)
            {
                Console.WriteLine("Err Get Bins" + result);
                return;
            }

            // Only the first bin feeds the live value and min/max; the other bins of the array
            // reach only the helper list.
            countValue = binsArray[0];
            calculateMeasurementValues();

            //added helperList for the spcnt
            if (this.Selected)
            {
                lock (LockHelperList)
                {
                    // An empty list restarts the time base from the current time.
                    if (LastMeassurementsHelperList.Count == 0)
                    {
                        startTimer = DateTime.Now;
                        presicionTimer.Restart();
                    }
                    
                    var currentTime_minusCalculated = startTimer.AddMilliseconds(presicionTimer.Elapsed.TotalMilliseconds);
                    // The newest read is taken to end now, so the first bin is back-dated by
                    // length × BinWidth and bin i sits i × BinWidth later. For example, 11 bins of
                    // 10 ms read at time t span t − 110 ms to t − 10 ms.
                    var firsTime = currentTime_minusCalculated.AddMilliseconds(-this.binsArrayLength * this.BinWidth);
                    double valueToAdd = 0;
                    for (int i = 0; i < this.binsArrayLength; i++)
                    {
                        if (this.MeasValue == SPCNTMeasurementValue.Frequency)
                        {
                            valueToAdd = convertCountToFrequency(binsArray[i]);
                        }
                        else
                        {
                            valueToAdd = Convert.ToDouble(binsArray[i]);
                        }
                        LastMeassurementsHelperList.Add(new Tuple<DateTime, double>(firsTime.AddMilliseconds(i * this.BinWidth), valueToAdd));
                    }
                }
            }
            else
            {
                // Deselection clears the list once and re-anchors the timers; the count is checked
                // before locking, so an already empty list skips the lock.
                if (LastMeassurementsHelperList.Count > 0)
                {
                    lock (LockHelperList)
                    {
                        LastMeassurementsHelperList.Clear();
                        startTimer = DateTime.Now;
                        presicionTimer.Restart();
                    }
                }
            }
        }
        #endregion

        #region Recording
        public double LastMeasurementValidValue { get; set; }
        private void RecordMeasurementValues()
        {
            ushort statusBits;
            int result = device.readRegister(SPCNT_STATUS_BITS_BAS_IDX, out statusBits);

            // Process new data available only of bin array full bit set
            if ((result != 0) || (statusBits & SPCNT_STATUS_BITS_BAS_bm) != SPCNT_STATUS_BITS_BAS_bm)
            {
                return;
            }

            binReadCount++;
            result = device.getBins(binsArray, out binsArrayLength);
            
            if (result != 0)
            {
                Console.WriteLine("Err Get Bins" + result);
                return;
            }
            // Each bin becomes one line of time in ms and value. The first bin is stamped with the
            // record stopwatch's elapsed time and each next one BinWidth later, e.g. elapsed
            // 1200.0 with 10 ms bins gives 1200.000, 1210.000 and so on.
            var eslapsed = watchRecord.Elapsed.TotalMilliseconds;
            Console.WriteLine("Record Elapsed Time: " + eslapsed);
            double currentTime = eslapsed;
            var valueToAdd = 0.0;
            for (int i = 0; i < this.binsArrayLength; i++)
            {
                if (this.MeasValue == SPCNTMeasurementValue.Frequency)
                {
                    valueToAdd = convertCountToFrequency(binsArray[i]);
                }
                else
                {
                    valueToAdd = Convert.ToDouble(binsArray[i]);
                }
                // Invariant culture keeps the decimal point independent of the UI language; values
                // keep up to five significant digits.
                string currentLine = currentTime.ToString("F3", CultureInfo.InvariantCulture) + delimiterForRecord + valueToAdd.ToString("G5", CultureInfo.InvariantCulture) + "\n";
                // Bins past the time or sample limit are not written, but the loop still runs to
                // the end and sets LastMeasurementValidValue.
                if (useSecondsForRecord && currentTime <= secondsForLogging * 1000)
                {
                    helperListRecord.Append(currentLine);
                    helperCounterRecord++;
                    counterRecord++;
                }
                else if (!useSecondsForRecord && counterRecord <= samplesForRecord)
                {
                    helperListRecord.Append(currentLine);
                    helperCounterRecord++;
                    counterRecord++;
                }

                currentTime += this.BinWidth;
            }
            // Holds the last bin of this read in the display unit, or 0 when the read returned no
            // bins.
            LastMeasurementValidValue = valueToAdd;

            // Buffered lines are handed to SaveRecordData once at least 1000 have built up; the
            // rest waits for the next read or for the final save.
            if (helperCounterRecord >= 1000)
            {
                base.SaveRecordData(helperListRecord.ToString());
                helperListRecord.Clear();
                helperCounterRecord = 0;
            }
        }
        #endregion

        public virtual void UpdateMeasurements()
        {
            // Actions queued since the last pass take effect before the next read.
            CommandLoop();

            if (!connected) return;
            // Recording takes over while the record stopwatch runs and its limit, in seconds or in
            // samples, has not been reached; otherwise the live read runs.
            if (this.watchRecord.IsRunning && (useSecondsForRecord && this.watchRecord.Elapsed.TotalSeconds < secondsForLogging || !useSecondsForRecord && this.counterRecord < samplesForRecord))
            {
                RecordMeasurementValues();
            }
            else
            {
                if ((!Selected) && (!IsLogging))
                {
                    // An unselected device that is not logging is polled only about every 750 ms
                    // plus the read time.
                    Thread.Sleep(750);
                }
                ReadCountArrayFromDevice();
            }
            // Save all data at the end of the record
            if (watchRecord.IsRunning && ((useSecondsForRecord && this.watchRecord.Elapsed.TotalSeconds > secondsForLogging)
                || (!useSecondsForRecord && this.counterRecord >= samplesForRecord)) || (!IsRecording && (helperListRecord.Length > 0)))
            {
                //trigger a save action and reset the
                this.actionQueue.Enqueue(() =>
                {
                    // The final save runs inside CommandLoop at the start of the next pass.
                    // Stopping and resetting the record stopwatch there makes the triggering
                    // condition false, so it is queued once per recording, and it also flushes
                    // lines left over when recording stopped early.
                    if (this.helperCounterRecord >= 0)
                    {
                        base.SaveRecordData(this.helperListRecord.ToString());
                    }
                    this.helperListRecord.Clear();
                    this.helperCounterRecord = 0;
                    watchRecord.Stop();
                    watchRecord.Reset();
                });
                // Worker priority returns to Normal as soon as the final save is queued.
                this.worker.Priority = ThreadPriority.Normal;
            }
        }
        #endregion

        #region Constructors

        public SPCNT() : base()
        {
            LastMeassurementsHelperList = new List<Tuple<DateTime, double>>();
            // The settings object stores its own type name and assembly name as "type,assembly" in
            // FullClassNameWithDll.
            Settings = new SPCNTSettings();
            (Settings as SPCNTSettings).FullClassNameWithDll = typeof(SPCNTSettings).ToString() + "," + typeof(SPCNTSettings).Assembly.GetName().Name;

            // Each list is the source of a settings combo box, and its order is the order of the
            // choices offered there.
            BrightnessList = new List<SPCNTBrightnessParams>();
            BrightnessList.Add(SPCNTBrightnessParams.Off);
            BrightnessList.Add(SPCNTBrightnessParams.On);
            BrightnessList.Add(SPCNTBrightnessParams.Dimmed);

            MeasValueList = new List<SPCNTMeasurementValue>();
            MeasValueList.Add(SPCNTMeasurementValue.Frequency);
            MeasValueList.Add(SPCNTMeasurementValue.Counts);

            MeasModeList = new List<SPCNTMeasurementMode>();
            MeasModeList.Add(SPCNTMeasurementMode.InternalBinning);
            MeasModeList.Add(SPCNTMeasurementMode.Gated);

            IsNIVisa = false;
            watchMeasurementUpdate.Start();
        }

        public SPCNT(IMessenger logger) : this()
        {
            // Sets the logger that the default constructor leaves unset.
            this.logger = logger;
        }

        #endregion

        #region Recording
        public override void ChangeWorkerThreadPriority(ThreadPriority threadPriority)
        {
            // The worker exists only after Initialize has run, so this can only be used from then
            // on.
            worker.Priority = threadPriority;
        }

        public override void AquireRecord()
        {

        }
        public override void WriteRecordHeader()
        {
            // software version:
            try
            {
                // Product name and version are read from an executable in the entry assembly's
                // folder; any failure drops this line silently.
                string tempAssemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string productName = FileVersionInfo.GetVersionInfo(tempAssemblyPath + "\\Thorlabs Optical Parameter Monitor.exe").ProductName;
                string productVersion = FileVersionInfo.GetVersionInfo(tempAssemblyPath + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                fileRecord.WriteLine(productName + " " + productVersion);
            }
            catch
            {
            }

            fileRecord.WriteLine("");
            // The device description follows as label;value pairs written from the current
            // property values.
            fileRecord.WriteLine("Single Photon Counter" + ";" + this.Name);
            fileRecord.WriteLine("Serial Number" + ";" + this.SerialNumber);
            fileRecord.WriteLine("Custom Name" + ";" + this.CustomName);

            fileRecord.WriteLine("Bin Length" + ";" + this.BinLength.Value);
            fileRecord.WriteLine("Dead Time" + ";" + this.DeadTime.Value);
            fileRecord.WriteLine("Zero Adjust" + ";" + this.ZeroAdjust);
            fileRecord.WriteLine("Mode" + ";" + this.MeasValue);

            string startOfMeasurementDateOnly = "";
            CultureInfo enUS = new CultureInfo("en");
            DateTime starttime = DateTime.Now;
            try
            {
                // The "en" culture's default string is cut at its first space to keep only the
                // date, and the 24-hour time is appended. A string without a space makes Substring
                // throw, and the full string in the default culture is used instead.
                startOfMeasurementDateOnly = starttime.ToString(enUS);
                startOfMeasurementDateOnly = startOfMeasurementDateOnly.Substring(0, startOfMeasurementDateOnly.IndexOf(" "));
                startOfMeasurementDateOnly += starttime.ToString(" HH:mm:ss");
            }
            catch (Exception)
            {
                startOfMeasurementDateOnly = starttime.ToString();
            }

            fileRecord.WriteLine("Start of Measurement" + " ; " + startOfMeasurementDateOnly);
            // The last header line names the columns written by RecordMeasurementValues: time in
            // ms, then the value with its unit.
            fileRecord.WriteLine("Time (ms)" + ";" + this.MeasValue.ToString() + " (" + this.MeasurementUnit + ")");
        }

        public string FormatMeasurementValue(double measValue, string unit, out string unitPrefix)
        {
            // Picks a prefix, then scales and rounds to a whole mantissa. If rounding pushes the
            // mantissa to 1000 or more, prefix and factor are recomputed from the rounded
            // magnitude and the mantissa is scaled again.
            unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(measValue, unit);
            double factor = MathRanges.GetFactorFromPrefix(unitPrefix);
            double mantisse = Math.Round(measValue * factor, 0);
            if (mantisse >= 1000)
            {
                unitPrefix = MathRanges.ComputeMeasurementUnitPrefix(mantisse / factor, unit);
                factor = MathRanges.GetFactorFromPrefix(unitPrefix);
                mantisse = Math.Round(measValue * factor, 0);
            }
            return FormatMeasValueToString(measValue, mantisse, factor);
        }

        private string FormatMeasValueToString(double value, double mantisse, double factor)
        {
            string retVal;
            // Below 999.99 in magnitude, the scaled value is shown as a whole number. Otherwise
            // decimals shrink as the mantissa grows: three under 9.999, two under 99.99, else one.
            // With a factor of 0.001, for example, 1234 gives mantissa 1 and prints as 1.234 in
            // the UI culture.
            if (Math.Abs(value) < 999.99)
            {
                retVal = Math.Round(value * factor, 0).ToString(LocalizeDictionary.Instance.Culture);
            }
            else
            {
                if (Math.Abs(mantisse) < 9.999)
                {
                    retVal = Math.Round(value * factor, 3).ToString("F3", LocalizeDictionary.Instance.Culture);
                }
                else if (Math.Abs(mantisse) < 99.99)
                {
                    retVal = Math.Round(value * factor, 2).ToString("F2", LocalizeDictionary.Instance.Culture);
                }
                else
                {
                    retVal = Math.Round(value * factor, 1).ToString("F1", LocalizeDictionary.Instance.Culture);
                }
            }
            return retVal;
        }

        // The explicit interface implementation forwards IsRecording to the base property.
        bool IBaseDevice.IsRecording { get => base.IsRecording; set => base.IsRecording = value; }
        #endregion

    }
}

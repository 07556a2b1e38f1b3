/*
 * Models one measurement channel of a power meter. It keeps the GUI-bound settings (wavelength,
 * averaging, range, attenuation, beam geometry, analog output) as change-notifying properties and
 * mirrors them to and from a TLPMX device. Most user-facing setters clamp or store a value, then
 * enqueue a lambda on the parent PMDevice's actionQueue; that lambda writes the device and calls
 * updateSettings, which reads every setting back through a chain of update methods and ORs their
 * "changed" results. Read-back values reach bound properties through Common.FireActionOnUI or
 * FireAsyncActionOnUI when the power meter is selected, and are written straight into fields
 * otherwise. Measured values go into two timestamped helper lists governed by volatile flags, and
 * UpdateOverallMaxMin keeps running extremes and a ratio. Beam inputs are converted between
 * circle, square and rectangle areas and a single device diameter scaled by beam type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;
using Prism.Mvvm;

namespace Powermeter
{

    /// <summary>Main class responsible for sensor behavior.</summary>
    public class Sensor : BindableBase
    {
        #region PublicMembers
        /// <summary>Holds the reference to the controller.</summary>
        public TLPMX device;

        /// <summary>Holds the reference to the logging interface.</summary>
        protected IMessenger logger;

        /// <summary>Keeps reference to the powermeter which is the parent of this sensor</summary>
        protected PMDevice PowerMeter;

        /// <summary> Flag to state which helper list is active to allow lock-less data storage </summary>
        public volatile bool useMainHelperList;

        /// <summary> Flag to state whether any of the helper lists should be deleted  </summary>
        public volatile bool areHelperListValid = true;

        /// <summary> Flag to state whether the desired helper list was used in the last iteration  </summary>
        public volatile bool justUsedMainHelperList;

        /// <summary> Timer for presicion timing  </summary>
        protected Stopwatch presicionTimer = new Stopwatch();

        /// <summary> Timer for timeout control </summary>
        protected DateTime startTimer;
        #endregion

        #region Privates
        // timer according to which graph will be too quickly updated
        protected Stopwatch watchValidValue = new Stopwatch();
        // flag for checking whether sending parameters to the powermeter
        protected volatile bool shouldCheckSettings = true;
        // used to quantize the time between log entries
        protected double secondsToUpdateForLogging = 1;
        // flag showing whether sensor calibration is required
        private bool needsCalibration;
        // this value maintains a record of the actual (not the displayed one) overall maximum measured value
        protected double realoverallMaximum = double.NegativeInfinity;
        // this value maintains a record of the actual (not the displayed one) overall minimum measured value
        protected double realoverallMinimum = double.PositiveInfinity;
        // this value maintains a record of the displayed overall maximum measured value
        private double overallMaximum = double.NegativeInfinity;
        // this value maintains a record of the displayed overall minimum measured value
        private double overallMinimum = double.PositiveInfinity;
        // private member holding wavelength
        protected LimitedDouble wavelength;
        // holds the watts to dBm quotient of the overall maximum
        private string overallRatio;
        // holds the text describing the chosen measurement type
        protected string measurementType = null;
        // holds the text describing the chosen measurement unit
        protected string measurementUnit = "W";
        // holds the last measured value
        protected double measurementValue;
        // holds the range for the measurement currently selected in GUI
        protected KeyDouble realMeasurementValueRange;

        // holds the range for the measurement currently selected in GUI
        protected KeyDouble measurementValueRange;

        // holds the min value reachable in the measurement
        protected double measurementValueMin;

        // holds the max value reachable in the measurement
        protected double measurementValueMax;
        /// <summary>
        /// Request flag for UpdateOverallMaxMin: when true, the next call resets the real extremes
        /// to ±infinity and clears the flag. ChangeMeasurementType sets the field directly from the
        /// queue thread, bypassing the property and its notification; it is volatile so the UI-side
        /// reader sees the write.
        /// </summary>
        protected volatile bool resetSensorMinMax;
        /// <summary>
        /// Initial averaging object. The Averaging setter copies values into this instance instead
        /// of replacing it, so the same object stays bound for the sensor's lifetime.
        /// </summary>
        private LimitedDouble averaging = new LimitedDouble { LowerBound = 1.0, Value = 1.0, UpperBound = 1000.0 };
        /// <summary>
        /// Holds one of the Resolutions strings; GetOverallRatioResolution maps it to a decimal
        /// count for OverallRatio.
        /// </summary>
        protected string resolution;
        /// <summary>
        /// Backing field for AnalogResponsivity, filled from the device by updateAnalogResp and
        /// from user input by SetAnalogResponsivity; its property setter raises no change
        /// notification.
        /// </summary>
        protected BindKeyDouble analogResponsivity;
        /// <summary>
        /// Selected cross-section; it decides which of BeamDiameter, BeamSize or
        /// BeamSizeX/BeamSizeY supplies the area sent to the device as a diameter.
        /// </summary>
        private BeamShape beamShape;
        /// <summary>
        /// Selected profile; DetermineBeamDiameterWithTypeConsideration scales the geometric
        /// diameter by a factor chosen by this value before it is written to the device.
        /// </summary>
        private BeamType beamType;

        /// <summary>
        /// Circle diameter shown for the Circular shape. The BeamDiameter setter copies value and
        /// bounds into this instance, so it is never swapped out.
        /// </summary>
        private LimitedDouble beamDiameter = new LimitedDouble { LowerBound = 0.001, Value = 0.010, UpperBound = 1000.0 };

        /// <summary>
        /// Rectangle width shown for the Rectangular shape; also overwritten by SetBeamDiameter and
        /// recomputed as area divided by height in RecalculateBeamSizeX....
        /// </summary>
        private LimitedDouble beamSizeX = new LimitedDouble { LowerBound = 0.001, Value = 0.010, UpperBound = 1000.0 };

        /// <summary>
        /// Rectangle height; unlike X, the BeamSizeY setter replaces this instance.
        /// </summary>
        private LimitedDouble beamSizeY = new LimitedDouble { LowerBound = 0.001, Value = 1.0, UpperBound = 1000.0 };

        /// <summary>
        /// Square side shown for the Square shape; its setter replaces the instance as well.
        /// </summary>
        private LimitedDouble beamSize = new LimitedDouble { LowerBound = 0.001, Value = 1.0, UpperBound = 1000.0 };

        /// <summary>
        /// Current attenuation in dB. updateAttenuation assigns a fresh LimitedDouble on every
        /// read-back, and setRangeFor* divide by 10^(Value/10) when scaling ranges.
        /// </summary>
        private LimitedDouble attenuation;
        private bool supportsBurstMode;
        /// <summary>
        /// Measurement type last applied by the queued part of ChangeMeasurementType. It starts
        /// empty, so the first request with any non-empty type is applied.
        /// </summary>
        protected string oldMeasurementType = string.Empty;

        #endregion

        #region Properties
        /// <summary>
        /// Named by the Range field of the Measurement attribute on Saturation, so the display
        /// reads its scale from this property.
        /// </summary>
        public double SaturationRange { get; set; } = 100;
        public bool IsAdapter { get; set; }
        public bool HasFilterSlider { get; set; }

        /// <summary>Type of the sensor.</summary>
        public SensorType SensorType { get; set; }

        /// <summary>
        /// Channel number passed to every channel-specific driver call. When the power meter has
        /// more than one channel it is also appended to raw commands, e.g. "ABOR2" or
        /// "CONF2:Current".
        /// </summary>
        public ushort ChannelIndex { get; set; }

        #region Settings
        #region InformationPanel
        /// <summary>Sensor name.</summary>
        [Settings(Binding = "Name", ControlType = "Label", Index = 5, MethodToCall = "", Name = "Name", Node = "Sensor", PropertyType = typeof(string))]
        public virtual string Name { get; set; }

        /// <summary>Serial number of the sensor.</summary>
        [Settings(Binding = "SerialNumber", ControlType = "Label", Index = 6, MethodToCall = "", Name = "SerialNumber", Node = "Sensor", PropertyType = typeof(string))]
        public virtual string SerialNumber { get; set; }

        /// <summary>String containing information about last sensor calibration.</summary>
        [Settings(Binding = "Calibration", ControlType = "WarningLabel", Index = 7, MethodToCall = "", Name = "Calibration", Node = "Sensor", PropertyType = typeof(string), WarningText = "CalibrationWarning", WarningVisible = "NeedsCalibration")]
        public virtual string Calibration { get; set; }

        /// <summary>
        /// Drives the warning on the Calibration label through WarningVisible = "NeedsCalibration"
        /// in that property's Settings attribute.
        /// </summary>
        public bool NeedsCalibration
        {
            get => needsCalibration;
            set
            {
                // Notification is raised only on an actual change, so repeated assignments of the
                // same flag do not refresh the warning.
                if (needsCalibration == value) return;
                needsCalibration = value;
                RaisePropertyChanged("NeedsCalibration");
            }
        }

        /// <summary>Sensor type. (PD200C, S120C etc.)</summary>
        [Settings(Binding = "SType", ClassType = typeof(Sensor), ControlType = "Label", Index = 8, MethodToCall = "", Name = "Type", Node = "Sensor", PropertyType = typeof(string))]
        public virtual string SType { get; set; }


        /// <summary>Display of wavelength range that can be set.</summary>
        [Settings(Binding = "WavelengthRange", ControlType = "Label", Index = 9, MethodToCall = "", Name = "WavelengthRange", Node = "Sensor", PropertyType = typeof(string))]
        public virtual string WavelengthRange { get; set; }

        #endregion
        #region DevicePanel
        /// <summary>Current light wavelength.</summary>
        [Settings(Binding = "Wavelength", ControlType = "SpecialControl", MethodToCall = "SetWavelength", Index = 1, Name = "Wavelength", Node = "Device", Unit = "nm", Source = "Wavelengths", Mask = "-nnnnnn", PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
        public virtual LimitedDouble Wavelength
        {
            // Reads the field directly; updateWavelengthOrResponsivity writes that field without
            // notification when the power meter is not selected.
            get => wavelength;
            set
            {
                // Unlike most setters here, there is no equality check: each assignment raises the
                // notification. updateWavelengthOrResponsivity always assigns a new instance, so
                // bindings pick up the new bounds.
                wavelength = value;
                RaisePropertyChanged("Wavelength");
            }
        }

        /// <summary>
        /// Quick-pick wavelength list. UpdateWavelengthSource fills it only while it is empty, so
        /// it is built once per sensor.
        /// </summary>
        public ObservableCollection<LimitedDouble> Wavelengths { get; set; }

        /// <summary>
        /// Multiplier in the setRangeFor* methods that turns a display-unit range into a current or
        /// voltage range. It starts at 0 in the constructor, and while it is 0 every adjusted range
        /// computes to 0.
        /// </summary>
        public double currentlySetResponsivity { get; set; }


        /// <summary>Averaging property.</summary>
        [Settings(Binding = "Averaging", ControlType = "NumericInput", Name = "Averaging", Node = "Device", MethodToCall = "SetAveraging", Index = 20, Mask = "nnnnn", Saved = true)]
        public LimitedDouble Averaging
        {
            // Returns the single instance created at field initialisation; the setter below keeps
            // it in place.
            get => averaging;
            set
            {
                // Reference comparison: assigning the same object returns early, while any other
                // object has its Value copied in.
                if (averaging == value) return;
                averaging.Value = value.Value;
                // Bounds are forced to 1..1000 whatever the incoming object carries, so only its
                // Value is taken over.
                averaging.LowerBound = 1;
                averaging.UpperBound = 1000;
                RaisePropertyChanged("Averaging");
            }
        }

        /// <summary>Display resolution for numeric values.</summary>
        [Settings(Binding = "Resolution", ControlType = "ComboBox", Name = "Resolution", Node = "Display", Source = "Resolutions", MethodToCall = "ChangeResolution", Index = 8, Saved = true)]
        public string Resolution
        {
            // Read by GetOverallRatioResolution; null or an unknown string falls back to 3
            // decimals.
            get => resolution;
            set
            {
                // Raises notification on every assignment, including the queued one from
                // ChangeResolution.
                resolution = value;
                RaisePropertyChanged("Resolution");
            }
        }

        /// <summary>
        /// Choices offered by the Resolution combo box; the constructor fills Low, Medium and High,
        /// which are the three strings GetOverallRatioResolution recognises.
        /// </summary>
        public List<string> Resolutions { get; set; }
        #endregion

        /// <summary>Flag showing whether a particular sensor is in the (Current&Voltage Detector) display mode or not.</summary>
        public virtual bool DisplayMode { get; set; }

        /// <summary>Indicated in which mode a PM103P is working.</summary>
        public virtual PM103PhotoState PulsedMode { get; set; }

        /// <summary>
        /// Adapter choices for the GUI, created empty in the constructor.
        /// </summary>
        public ObservableCollection<KeyDouble> AdapterTypes { get; set; }

        /// <summary>
        /// User calibration data, held here for other parts of the program; this class only stores
        /// it.
        /// </summary>
        public UserCalibration CalibrationData { get; set; }
        public UserCalibration CalibrationDataSC13 { get; set; }


        /// <summary>
        /// When null, both updateAnalogResp and SetAnalogResponsivity do nothing, so only sensors
        /// that assign it take part in analog-output handling.
        /// </summary>
        public virtual LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// Plain get/set without notification; updateAnalogResp assigns it inside a UI action and
        /// then reads its Key and Value to extend AnalogResponsivities.
        /// </summary>
        public virtual BindKeyDouble AnalogResponsivity
        {
            get => analogResponsivity;
            set => analogResponsivity = value;
        }

        /// <summary>
        /// Selectable responsivities. updateAnalogResp appends the device's current value when no
        /// entry lies within 1e-7 of it.
        /// </summary>
        public ObservableCollection<BindKeyDouble> AnalogResponsivities { get; set; }
        public ObservableCollection<Tuple<string, double>> AnalogResponsivityUnits { get; set; }

        /// <summary>
        /// Analog voltage range, defaulting to 9999 until assigned elsewhere.
        /// </summary>
        public double AnalogVoltageRange { get; set; } = 9999;

        /// <summary>
        /// Area π·(d/2)² of the device-side diameter, e.g. d = 1.0 gives 0.7854.
        /// setRangeForPhotodiode, setRangeForThermopile and setRangeForPyrosensor multiply
        /// Irradiance or Fluence ranges by BeamArea/100.
        /// </summary>
        public double BeamArea { get; set; }

        /// <summary>
        /// Device-side diameter with its device bounds. Its bounds clamp every beam input in
        /// CalculateCircleArea, CalculateSquareArea, CalculateRectangleArea and
        /// CalculateDiameterForGivenArea....
        /// </summary>
        public LimitedDouble BeamDiameterWithTypeConsideration { get; set; }

        /// <summary>Beam diameter value.</summary>
        [Settings(Binding = "BeamDiameter", ControlType = "NumericInput", MethodToCall = "SetBeamDiameter", Name = "Diameter", Node = "BeamParameters", Index = 21)]
        public virtual LimitedDouble BeamDiameter
        {
            // Setter copies value and bounds into the existing instance and raises no
            // notification, so bound controls keep the same object.
            get => beamDiameter;
            set
            {
                beamDiameter.Value = value.Value;
                beamDiameter.LowerBound = value.LowerBound;
                beamDiameter.UpperBound = value.UpperBound;
            }
        }

        /// <summary>BeamSize X value.</summary>
        [Settings(Binding = "BeamSizeX", ControlType = "NumericInput", MethodToCall = "SetBeamX", Name = "SizeX", Node = "BeamParameters", Index = 22)]
        public virtual LimitedDouble BeamSizeX
        {
            // Same copy-in pattern as BeamDiameter: the instance stays and no notification is
            // raised.
            get => beamSizeX;
            set
            {
                beamSizeX.Value = value.Value;
                beamSizeX.LowerBound = value.LowerBound;
                beamSizeX.UpperBound = value.UpperBound;
            }
        }

        /// <summary>BeamSize Y value.</summary>
        [Settings(Binding = "BeamSizeY", ControlType = "NumericInput", MethodToCall = "SetBeamY", Name = "SizeY", Node = "BeamParameters", Index = 23)]
        public virtual LimitedDouble BeamSizeY
        {
            // Replaces the instance and raises notification when a different object is assigned.
            get => beamSizeY;
            set
            {
                if (beamSizeY == value) return;
                beamSizeY = value;
                RaisePropertyChanged("BeamSizeY");
            }
        }

        /// <summary>Beam Size value.</summary>
        [Settings(Binding = "BeamSize", ControlType = "NumericInput", MethodToCall = "SetBeam", Name = "Side", Node = "BeamParameters", Index = 23)]
        public virtual LimitedDouble BeamSize
        {
            // Replaces the instance on change; BeamSize is the square side used when BeamShape is
            // Square.
            get => beamSize;
            set
            {
                if (beamSize == value) return;
                beamSize = value;
                RaisePropertyChanged("BeamSize");
            }
        }

        /// <summary> Beam cross-section. </summary>
        [Settings(Binding = "BeamShape", ControlType = "ComboBox", MethodToCall = "SetBeamShape", Name = "Shape", Node = "BeamParameters", Source = "BeamShapes", Index = 20)]
        public virtual BeamShape BeamShape
        {
            // Change-checked; SetBeamShape assigns it on the UI dispatcher, and the queued part of
            // SetBeamShape later reads the backing field.
            get => beamShape;
            set
            {
                if (beamShape == value) return;
                beamShape = value;
                RaisePropertyChanged("BeamShape");
            }
        }

        /// <summary>
        /// Shape choices; the constructor lists Circular, Square and Rectangular, the three cases
        /// handled in the Set and Calculate methods.
        /// </summary>
        public List<BeamShape> BeamShapes { get; set; }

        /// <summary> Beam profile. </summary>
        [Settings(Binding = "BeamType", ControlType = "ComboBox", MethodToCall = "SetBeamType", Name = "Profile", Node = "BeamParameters", Source = "BeamTypes", Index = 24)]
        public virtual BeamType BeamType
        {
            // Change-checked; SetBeamType assigns it before queueing, so the queued recalculation
            // already sees the new profile.
            get => beamType;
            set
            {
                if (beamType == value) return;
                beamType = value;
                RaisePropertyChanged("BeamType");
            }
        }

        /// <summary>
        /// Profile choices; the constructor lists Gaussian, FlatTop and HotSpots, matching the
        /// three factors in the DetermineBeamDiameter... pair.
        /// </summary>
        public List<BeamType> BeamTypes { get; set; }



        /// <summary>Attenuation setter and getter</summary>
        [Settings(Binding = "Attenuation", ControlType = "SpecialControl", MethodToCall = "SetAttenuation",
            Name = "Attenuation", Unit = "dB", Mask = "-nnnnnn.nn", Source = "Attenuations", Node = "Device",
            Index = 19, EnableDisabling = false)]
        public virtual LimitedDouble Attenuation
        {
            // No equality check; updateAttenuation assigns a new LimitedDouble on each read-back,
            // so every read-back raises the notification.
            get => attenuation;
            set
            {
                attenuation = value;
                RaisePropertyChanged("Attenuation");
            }
        }

        /// <summary>
        /// Quick-pick attenuations, filled on first read-back in updateAttenuation with 3 dB, 10 dB
        /// and, if different, the current value.
        /// </summary>
        public ObservableCollection<LimitedDouble> Attenuations { get; set; }

        /// <summary> Flag to check wheter temperature measurement is possible</summary>
        public bool CanMeasTemperature { get; set; }

        /// <summary>
        /// Burst-mode capability flag with change-checked notification; not set anywhere in this
        /// class.
        /// </summary>
        public bool SupportsBurstMode
        {
            get => supportsBurstMode;
            set
            {
                if (supportsBurstMode == value) return;
                supportsBurstMode = value;
                RaisePropertyChanged("SupportsBurstMode");
            }
        }
        #endregion

        #region MeasurementValuesProperties
        /// <summary>Overall maximum measurement.</summary>
        [MeasurementAttribute(Name = "Max", Binding = "OverallMaximum", Unit = "", PropertyType = typeof(double), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public double OverallMaximum
        {
            // Display copy of realoverallMaximum. UpdateOverallMaxMin assigns it only when a new
            // maximum is seen.
            get => overallMaximum;
            set
            {
                // Exact comparison; NaN never equals itself, so assigning NaN would notify on
                // every call.
                if (overallMaximum == value) return;
                overallMaximum = value;
                RaisePropertyChanged("OverallMaximum");
            }
        }

        /// <summary>Overall minimum measurement.</summary>
        [MeasurementAttribute(Name = "Min", Binding = "OverallMinimum", Unit = "", PropertyType = typeof(double), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public double OverallMinimum
        {
            // Display copy of realoverallMinimum, updated only when a new minimum is seen.
            get => overallMinimum;
            set
            {
                if (overallMinimum == value) return;
                overallMinimum = value;
                RaisePropertyChanged("OverallMinimum");
            }
        }

        /// <summary>Ratio between minimum and maximum when measuring power in dBm.</summary>
        [MeasurementAttribute(Name = "Ratio", Binding = "OverallRatio", Unit = "", PropertyType = typeof(string), ClassType = typeof(Sensor), UseForMonitoring = false)]
        public string OverallRatio
        {
            // Text such as "5.000 : 1", a dB difference, or "---", written by UpdateOverallMaxMin.
            get => overallRatio;
            set
            {
                if (overallRatio == value) return;
                overallRatio = value;
                RaisePropertyChanged("OverallRatio");
            }
        }

        /// <summary>
        /// Set by setMainMeasurementValue; an auto-property, so it raises no notification of its
        /// own.
        /// </summary>
        [Measurement(Name = "Saturation", Binding = "Saturation", Unit = "%", Range = "SaturationRange", PropertyType = typeof(double), ClassType = typeof(Sensor))]
        public virtual double Saturation { get; set; }

        /// <summary>
        /// Trigger level holder; assigned outside this class.
        /// </summary>
        public virtual LimitedDouble TriggerLevel { get; set; }


        /// <summary> This list keeps a record of the measured values and their timestamps for graph plotting. Main </summary>
        public List<Tuple<DateTime, double>> MainHelperList { get; set; }

        /// <summary> This list keeps a record of the measured values and their timestamps for graph plotting. Sub </summary>
        public List<Tuple<DateTime, double>> SubHelperList { get; set; }

        /// <summary>Current parameter type to measure.</summary>
        [Settings(Binding = "MeasurementType", ControlType = "ComboBox", Name = "Parameter",
            MethodToCall = "ChangeMeasurementType", Node = "Display", Source = "MeasurementTypes", Index = -1, DisplayPath = "", Saved = true)]
        public string MeasurementType
        {
            // Returns the backing field that ChangeMeasurementType sets through this setter on the
            // UI dispatcher.
            get => measurementType;
            set
            {
                // Null is ignored, so the type can never be cleared once set; an equal string is
                // ignored as well.
                if (value == null) return;
                if (value != null && value.Equals(measurementType))
                {
                    return;
                }
                measurementType = value;
                RaisePropertyChanged("MeasurementType");
            }
        }

        /// <summary>
        /// Options for the Parameter combo box; its entries are expected to be keys of
        /// measurementTypesAndUnits, because ChangeMeasurementType looks them up there.
        /// </summary>
        public List<string> MeasurementTypes { get; set; }

        /// <summary>
        /// Unit text shown next to the value, taken from measurementTypesAndUnits or
        /// setMainMeasurementValue; the setter raises no notification.
        /// </summary>
        public string MeasurementUnit
        {
            get => measurementUnit;
            set
            {
                if (measurementUnit == value) return;
                measurementUnit = value;
            }
        }

        /// <summary>Last taken measurement value.</summary>
        public double MeasurementValue
        {
            // Last value passed in by setMainMeasurementValue; the setter raises no notification.
            get => measurementValue;
            set
            {
                if (measurementValue == value) return;
                measurementValue = value;
            }
        }

        /// <summary>
        /// Last valid measured value, kept for other code.
        /// </summary>
        public double LastMeasurementValidValue { get; set; }

        /// <summary>Current measurement range value. (and name for dispkaying)</summary>
        [Settings(Binding = "MeasurementValueRange", MethodToCall = "SetMeasurementValueRange", ControlType = "ComboBox", Name = "Range", Node = "Device", Source = "MeasurementValueRanges", DisplayPath = "Key", Index = 4)]
        public virtual KeyDouble MeasurementValueRange
        {
            // Backing field for the selected range entry.
            get => measurementValueRange;
            set
            {
                // Null is ignored, so a combo box clearing its selection does not clear the stored
                // range.
                if (measurementValueRange == value || value == null) return;
                measurementValueRange = value;
                RaisePropertyChanged("MeasurementValueRange");
            }
        }

        /// <summary>
        /// Range entries shown in the Range combo box.
        /// </summary>
        public ObservableCollection<KeyDouble> MeasurementValueRanges { get; set; }

        /// <summary>
        /// Numeric range list for the current unit and scaling. It is cleared whenever type,
        /// wavelength, attenuation or beam size (for Irradiance/Fluence) change.
        /// SetMeasurementValueRange compares against its first element to choose the "range min"
        /// command.
        /// </summary>
        public List<KeyDouble> MeasurementValueRangesForCompute { get; set; }

        /// <summary>
        /// Lower bound of the current display value, set by setMainMeasurementValue without
        /// notification.
        /// </summary>
        public double MeasurementValueMin
        {
            get => measurementValueMin;
            set
            {
                if (measurementValueMin == value) return;
                measurementValueMin = value;
            }
        }

        /// <summary>
        /// Upper bound of the current display value, set by setMainMeasurementValue without
        /// notification.
        /// </summary>
        public double MeasurementValueMax
        {
            get => measurementValueMax;
            set
            {
                if (measurementValueMax == value) return;
                measurementValueMax = value;
            }
        }

        /// <summary>
        /// UpdateOverallMaxMin reads this and sets it back to false after resetting the extremes,
        /// which raises notification on the UI side.
        /// </summary>
        public bool ResetSensorMinMax
        {
            get => resetSensorMinMax;
            set
            {
                if (value == resetSensorMinMax) return;
                resetSensorMinMax = value;
                RaisePropertyChanged("ResetSensorMinMax");
            }
        }
        #endregion

        #region ArrayMeasurementProperties

        /// <summary>
        /// Channel-index/value pairs for array measurements, created empty in the constructor.
        /// </summary>
        public List<Tuple<ushort, double>> ArrayMeassurementsHelperList { get; set; }

        #endregion
        #endregion

        #region Constructor
        /// <summary>Sensor class constructor call.</summary>
        /// <param name="powerMeter"></param>
        /// <param name="device">Reference to the device controlling the sensor.</param>
        /// <param name="chIndex"></param>
        public Sensor(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
        {
            // Parent power meter: supplies actionQueue, Channels, Selected and the
            // serial/Bluetooth flags used to choose delays and command prefixes.
            this.PowerMeter = powerMeter;
            // Driver handle used for all reads and writes; some calls guard it with ?. and others
            // call it directly.
            this.device = device;
            this.ChannelIndex = chIndex;
            this.logger = logger;

            // Empty wavelength until updateWavelengthOrResponsivity reads the device values.
            Wavelength = new LimitedDouble();
            // A new object differs by reference from the field's instance, so the setter copies
            // Value 1 into it and forces bounds 1..1000.
            Averaging = new LimitedDouble { LowerBound = 1.0, Value = 1.0, UpperBound = 1000.0 };
            MeasurementTypes = new List<string>();
            Wavelengths = new ObservableCollection<LimitedDouble>();
            // Two lists so samples can be added to one while the other is consumed;
            // useMainHelperList picks the target.
            MainHelperList = new List<Tuple<DateTime, double>>();
            SubHelperList = new List<Tuple<DateTime, double>>();
            // Samples go to MainHelperList first.
            useMainHelperList = true;
            justUsedMainHelperList = false;
            MeasurementValueRanges = new ObservableCollection<KeyDouble>();
            MeasurementValueRangesForCompute = new List<KeyDouble>();
            AdapterTypes = new ObservableCollection<KeyDouble>();
            ArrayMeassurementsHelperList = new List<Tuple<ushort, double>>();
            AnalogResponsivities = new ObservableCollection<BindKeyDouble>();
            AnalogResponsivityUnits = new ObservableCollection<Tuple<string, double>>();
            // Placeholder with bounds -100..-100; the first updateAttenuation replaces it with
            // device values.
            Attenuation = new LimitedDouble { LowerBound = -100.0, Value = -100.0, UpperBound = -100.0 };
            Attenuations = new ObservableCollection<LimitedDouble>();
            BeamTypes = new List<BeamType>
            {
                BeamType.Gaussian,
                BeamType.FlatTop,
                BeamType.HotSpots
            };
            BeamShapes = new List<BeamShape>
            {
                BeamShape.Circular,
                BeamShape.Square,
                BeamShape.Rectangular
            };

            // Device-side diameter placeholder; its 0.010..1000 bounds clamp beam inputs until
            // UpdateBeamDiameter copies the device bounds.
            BeamDiameterWithTypeConsideration = new LimitedDouble { LowerBound = 0.010, Value = 0.010, UpperBound = 1000.0 };
            // Goes through the copy-in setter: the field instance keeps its identity but takes
            // Value 1.0 and LowerBound 0.010.
            BeamDiameter = new LimitedDouble { LowerBound = 0.010, Value = 1.0, UpperBound = 1000.0 };
            BeamSize = new LimitedDouble { LowerBound = 0.001, Value = 1.0, UpperBound = 1000.0 };
            BeamSizeX = new LimitedDouble { LowerBound = 0.001, Value = 1.0, UpperBound = 1000.0 };
            BeamSizeY = new LimitedDouble { LowerBound = 0.001, Value = 1.0, UpperBound = 1000.0 };
            // FlatTop with Circular is the starting combination, so only BeamDiameter is marked
            // IsUsed below.
            BeamType = BeamType.FlatTop;
            BeamShape = BeamShape.Circular;
            BeamDiameter.IsUsed = true;
            BeamSize.IsUsed = false;
            BeamSizeX.IsUsed = false;
            BeamSizeY.IsUsed = false;
            // Placeholder area until UpdateBeamDiameter or a Set... beam method computes it from
            // the device diameter.
            BeamArea = 1.0;
            currentlySetResponsivity = 0;
            // startTimer plus presicionTimer form the timestamp base for helper-list samples;
            // AddDataToHelperList restarts both when the lists start empty.
            startTimer = DateTime.Now;
            presicionTimer.Start();
            // Started here and never read in this class.
            watchValidValue.Start();
            Resolutions = new List<string> { "Low", "Medium", "High" };
            // Medium gives 3 decimals in OverallRatio.
            Resolution = "Medium";
            shouldCheckSettings = true;
        }
        #endregion


        #region ChangeSettings
        /// <summary>Function responsible for changing the measurement type.</summary>
        /// <param name="measurementType">Measurement type string.</param>
        public virtual void ChangeMeasurementType(string measurementType)
        {
            // Everything runs later on the power meter's action queue. The comparison with
            // oldMeasurementType happens when the lambda runs, so a queued request for the already
            // active type does nothing.
            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    if (oldMeasurementType != measurementType)
                    {
                        // Unit and type go to the UI dispatcher. The dictionary indexer throws
                        // KeyNotFoundException for a type that is not in measurementTypesAndUnits.
                        Common.FireActionOnUI(() =>
                        {
                            MeasurementUnit = measurementTypesAndUnits[measurementType];
                            MeasurementType = measurementType;
                        }, DispatcherPriority.Normal);
                        // Range values depend on the unit, so the compute list is emptied for a
                        // later read-back to refill it.
                        MeasurementValueRangesForCompute.Clear();
                        oldMeasurementType = measurementType;

                        // Every type outside the six pyro variants is cast to
                        // SensorWithPowerMeasurement to reset its zero offset, so those types must
                        // derive from it; otherwise the as-cast yields null.
                        if (!GetType().Equals(typeof(Pyro)) && !GetType().Equals(typeof(PyroAdapter)) && !GetType().Equals(typeof(PyroPM103)) && !GetType().Equals(typeof(PyroAdapterPM103))
                        && !GetType().Equals(typeof(PyroPM5020)) && !GetType().Equals(typeof(PyroAdapterPM5020)))
                        {
                          (this as SensorWithPowerMeasurement).zeroOffsetValue = double.NegativeInfinity;
                        }
                        // Both flags take effect lazily: min/max are reset on the next
                        // UpdateOverallMaxMin, and both helper lists are cleared on the next
                        // AddDataToHelperList.
                        resetSensorMinMax = true;
                        areHelperListValid = false;
                        // Re-reads all device settings after the type switch, still on the queue
                        // thread.
                        updateSettings();
                    }
                });
        }

        public void ChangeResolution(string resolution)
        {
            // Assignment is queued so it is ordered with other pending device actions instead of
            // running at once.
            PowerMeter.actionQueue.Enqueue(
           () =>
           {
               Resolution = resolution;
           });
        }

        public virtual void UpdateWavelengthSource()
        {
            // Runs on the UI dispatcher because Wavelengths is a bound ObservableCollection.
            Common.FireActionOnUI(() =>
            {
                // Built once: a non-empty list is left alone.
                if (Wavelengths.Count == 0)
                {
                    // Three preset points, each added only if it lies within the current bounds.
                    // Example: bounds 400..1100 and value 800 give 633 and 1064, then 800 is
                    // appended.
                    List<double> WavelengthGUIPoints = new List<double>();
                    WavelengthGUIPoints.Add(633.0);
                    WavelengthGUIPoints.Add(1064.0);
                    WavelengthGUIPoints.Add(1550.0);
                    bool wlValueIsNoteInGUIPoints = false;

                    foreach (double wlAtGUIPoint in WavelengthGUIPoints)
                    {
                        if (wlAtGUIPoint >= Wavelength.LowerBound && wlAtGUIPoint <= Wavelength.UpperBound)
                        {
                            LimitedDouble newStandard = new LimitedDouble
                            {
                                Value = wlAtGUIPoint,
                                LowerBound = Wavelength.LowerBound,
                                UpperBound = Wavelength.UpperBound
                            };
                            Wavelengths.Add(newStandard);
                        }
                        // The flag becomes true whenever the value equals a preset, even a preset
                        // outside the bounds. With value 1550 and upper bound 1100, nothing is
                        // added for the current value.
                        if (wlAtGUIPoint == Wavelength.Value)
                        {
                            wlValueIsNoteInGUIPoints = true;
                        }
                    }
                    // Appends the current value when it matched no preset, so the list always
                    // offers it unless that out-of-bounds case applies.
                    if (!wlValueIsNoteInGUIPoints)
                    {
                        LimitedDouble currentInWavelengths = new LimitedDouble
                        {
                            Value = Wavelength.Value,
                            LowerBound = Wavelength.LowerBound,
                            UpperBound = Wavelength.UpperBound
                        };
                        Wavelengths.Add(currentInWavelengths);
                    }
                }
            }, DispatcherPriority.Normal);
        }

        public void UpdateOverallMaxMin()
        {
            // Runs asynchronously on the UI dispatcher at Background priority, reading the value
            // from GetActualValue (0 in this class).
            Thorlabs.PMGUI.BaseDevice.Common.FireAsyncActionOnUI(() =>
            {
                var value = GetActualValue();

                // Reset requested by ChangeMeasurementType or a GUI binding: the extremes go back
                // to ±infinity, so the next value becomes both minimum and maximum.
                if (ResetSensorMinMax)
                {
                    realoverallMinimum = double.PositiveInfinity;
                    realoverallMaximum = double.NegativeInfinity;
                    ResetSensorMinMax = false;
                }
                var localMin = realoverallMinimum;
                var localMax = realoverallMaximum;
                if (!double.IsPositiveInfinity(realoverallMinimum))
                    localMin = realoverallMinimum;
                if (!double.IsNegativeInfinity(realoverallMaximum))
                    localMax = realoverallMaximum;
                // With the minimum at +infinity any finite value is lower. Example: values 2, 5, 1
                // give minimum 1 and maximum 5; the display copies change only when an extreme
                // moves.
                if (localMin > value)
                {
                    realoverallMinimum = value;
                    OverallMinimum = realoverallMinimum;
                }
                if (localMax < value)
                {
                    realoverallMaximum = value;
                    OverallMaximum = realoverallMaximum;
                }

                // Low 2, Medium 3, High 4 decimals.
                var resolution = GetOverallRatioResolution();
                // In dBm mode the ratio is the difference in dB. Example: max -3 and min -13 give
                // "10.000" at Medium; either extreme still infinite gives "---".
                if (!string.IsNullOrEmpty(measurementType) && measurementType.Contains("dBm"))
                {
                    OverallRatio = (double.IsInfinity(OverallMinimum) || double.IsInfinity(OverallMaximum))
                        ? "---"
                        : (OverallMaximum - OverallMinimum).ToString("F" + resolution.ToString());
                }
                else
                {
                    // Linear units give a quotient. Example: max 5 and min 1 give "5.000 : 1"; a
                    // minimum of zero or below gives "---", which avoids dividing by zero or a
                    // negative.
                    OverallRatio = (double.IsInfinity(OverallMinimum) || double.IsInfinity(OverallMaximum) || OverallMinimum <= 0.0)
                        ? "---" :
                        (OverallMaximum / OverallMinimum).ToString("F" + resolution.ToString()) + " : 1";
                }

            }, DispatcherPriority.Background);
        }

        public virtual void UpdateMeasurementValues()
        {
            // No work in this class; types that override it supply value updates.
            return;
        }



        /// <summary>Collects value and limits for the curerntly set wavelength.</summary>
        /// <param name="sendSettingsToGUI">Flag showing whether the the obtained parameters should be sent to the GUI.</param>
        public virtual bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool retVal = false;
            // The PM5020 over a serial link gets a 15 ms pause before the three queries below.
            if (PowerMeter is PM5020 && PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }
            double wavelength = 0;
            // Reads set value, minimum and maximum. With no device, all three stay 0 and the
            // bounds check below passes.
            device?.getWavelength((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL, out wavelength, ChannelIndex);
            double wavelengthLowerBound = 0;
            device?.getWavelength((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_MIN_VAL, out wavelengthLowerBound, ChannelIndex);
            double wavelengthUpperBound = 0;
            device?.getWavelength((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_MAX_VAL, out wavelengthUpperBound, ChannelIndex);

            // Out-of-range or NaN wavelength is forced to the lower bound in the device and
            // locally. Example: 200 with bounds 400..1100 writes 400.
            if (wavelength < wavelengthLowerBound || wavelength > wavelengthUpperBound || Double.IsNaN(wavelength))
            {
                device.setWavelength(wavelengthLowerBound, ChannelIndex);
                wavelength = wavelengthLowerBound;
            }

            // Returns false only when value and both bounds match the held Wavelength exactly; any
            // difference returns true, even when the GUI is not updated.
            if (Wavelength.Value == wavelength && Wavelength.LowerBound == wavelengthLowerBound && Wavelength.UpperBound == wavelengthUpperBound) return retVal;
            retVal = true;
            if (!sendSettingsToGUI) return retVal;
            // A selected meter gets a new instance through the notifying setter on the UI
            // dispatcher; otherwise the field is written directly without notification.
            if (PowerMeter.Selected)
            {
                Common.FireAsyncActionOnUI(() =>
                {
                    Wavelength = new LimitedDouble { Value = wavelength, LowerBound = wavelengthLowerBound, UpperBound = wavelengthUpperBound };
                }, DispatcherPriority.Normal);
            }
            else
            {
                this.wavelength = new LimitedDouble { Value = wavelength, LowerBound = wavelengthLowerBound, UpperBound = wavelengthUpperBound };

            }

            return retVal;
        }


        /// <summary>Calls the set measurement value function to store the measurement range value in the mesurement class.</summary>
        /// <param name="range"></param>
        public virtual void SetMeasurementValueRange(KeyDouble keyRange)
        {
            // The numeric value is taken now; the command work runs later on the queue.
            double range = keyRange.Value;
            PowerMeter.actionQueue.Enqueue(() =>
            {
                var ch = "";
                if (PowerMeter.Channels > 1)
                {
                    ch = ChannelIndex.ToString();

                }
                // Current mode: abort, then either the "range min" command when the request equals
                // the first compute entry, or setCurrentRange at 99.9% of the value. Example:
                // 0.001 is written as 0.000999.
                if (measurementType.Equals("Current"))
                {
                    device.writeRaw("ABOR" + ch);

                    // With an empty compute list no range command is sent, but the measurement is
                    // still reconfigured.
                    if (MeasurementValueRangesForCompute.Count > 0)
                    {
                        if (MeasurementValueRangesForCompute[0].Value == range)
                        {
                            device.writeRaw("sens" + ch + ":current:range min");
                        }
                        else
                        {
                            device?.setCurrentRange(range * 999 / 1000.0, ChannelIndex);
                        }
                    }




                    RestartMeasurement("Current");
                }
                else if (measurementType.Equals("Voltage"))
                {
                    // Voltage follows the same pattern as Current, with setVoltageRange and
                    // ":voltage:range min".
                    device.writeRaw("ABOR" + ch);

                    if (MeasurementValueRangesForCompute.Count > 0)
                    {
                        if (MeasurementValueRangesForCompute[0].Value == range)
                        {
                            device.writeRaw("sens" + ch + ":voltage:range min");
                        }
                        else
                        {
                            device?.setVoltageRange(range * 999 / 1000.0, ChannelIndex);
                        }
                    }


                    RestartMeasurement("Voltage");
                }
                else if (PowerMeter.Sensor is Photodiode)
                {
                    setRangeForPhotodiode(range);
                }
                else if (PowerMeter.Sensor is Thermopile)
                {
                    setRangeForThermopile(range);
                }
                else if (PowerMeter.Sensor is Pyro)
                {
                    setRangeForPyrosensor(range);
                }
                
                // Looks up the entry matching the range rounded to 9 decimals.
                realMeasurementValueRange = MathRanges.FindRespectiveListElement(MeasurementValueRangesForCompute, Math.Round(range, 9));

                // A PM103 photodiode leaves triggered mode after a range change.
                if (this is PhotoPM103)
                {
                    (this as PhotoPM103).IsTriggered = false;
                }
                // Re-reads every setting so the GUI reflects what the device accepted.
                updateSettings();
            });
        }

        public virtual void setRangeForPhotodiode(double range)
        {
            // The range becomes range × responsivity × 0.99, divided by 10^(attenuation/10) except
            // on PM16X. Example: range 0.01, responsivity 0.5 and 3 dB give 0.01 × 0.5 / 1.995 ×
            // 0.99 ≈ 0.002481.
            double adjRange;

            if(this.PowerMeter.GetType() == typeof(PM16X))
            {
                adjRange = range * currentlySetResponsivity * 99 / 100;
            }
            else
            {
                adjRange = range * currentlySetResponsivity / Math.Pow(10, Attenuation.Value / 10) * 99 / 100;
            }

            // dBm ranges are first converted to linear with 10^(range/10)/1000. Example: 10 dBm
            // gives 0.01, then the same responsivity and attenuation scaling applies.
            if (measurementType.Equals("PowerdBm"))
            {
                if (this.PowerMeter.GetType() == typeof(PM16X))
                {
                    adjRange = Math.Pow(10, range / 10) / 1000 * currentlySetResponsivity * 99 / 100;
                }
                else
                {
                    adjRange = Math.Pow(10, range / 10) / 1000 * currentlySetResponsivity / Math.Pow(10,
                        Attenuation.Value / 10) * 99 / 100;
                }
            }
            else if (measurementType.Equals("Irradiance"))
            {
                adjRange = adjRange * BeamArea / 100;
            }

            var ch = "";
            if (PowerMeter.Channels > 1)
            {
                ch = ChannelIndex.ToString();
            }
            // Aborts the running measurement before the range write; serial devices get a 15 ms
            // pause in between.
            device.writeRaw("ABOR" + ch);


            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }
            device?.setCurrentRange(adjRange, ChannelIndex);


            // Reconfigures the measurement as current after the new range.
            RestartMeasurement("Current");
        }

        public virtual void setRangeForThermopile(double range)
        {
            // Same scaling as setRangeForPhotodiode, written as a voltage range.
            double adjRange;

            if (this.PowerMeter.GetType() == typeof(PM16X))
            {
                adjRange = range * currentlySetResponsivity * 99 / 100;
            }
            else
            {
                adjRange = range * currentlySetResponsivity / Math.Pow(10, Attenuation.Value / 10) * 99 / 100;
            }

            // dBm goes to linear via 10^(range/10)/1000 before the responsivity and attenuation
            // scaling.
            if (measurementType.Equals("PowerdBm"))
            {
                if (this.PowerMeter.GetType() == typeof(PM16X))
                {
                    adjRange = Math.Pow(10, range / 10) / 1000 * currentlySetResponsivity * 99 / 100;
                }
                else
                {
                    adjRange = Math.Pow(10, range / 10) / 1000 * currentlySetResponsivity / Math.Pow(10,
                        Attenuation.Value / 10) * 99 / 100;
                }
                
            }
            else if (measurementType.Equals("Irradiance"))
            {
                adjRange = adjRange * BeamArea / 100;
            }

            var ch = "";
            if (PowerMeter.Channels > 1)
            {
                ch = ChannelIndex.ToString();
            }
            device.writeRaw("ABOR" + ch);

            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }
            device?.setVoltageRange(adjRange, ChannelIndex);
            // Restarts as a voltage measurement; for a Thermopile that is not a FourQuadrant,
            // RestartMeasurement also re-arms with ABOR/INIT.
            RestartMeasurement("Voltage");
        }

        public virtual void setRangeForPyrosensor(double range)
        {
            var ch = "";
            if (PowerMeter.Channels > 1)
            {
                ch = ChannelIndex.ToString();
            }

            // Attenuation is always applied here, also on PM16X, unlike the photodiode and
            // thermopile helpers.
            double adjRange = range * currentlySetResponsivity / Math.Pow(10, Attenuation.Value / 10) * 99 / 100;
            // Only Fluence on non-PM16X meters is scaled by BeamArea/100.
            if (measurementType.Equals("Fluence") && !(PowerMeter is PM16X))
            {
                adjRange = adjRange * BeamArea / 100;
            }
            device.writeRaw("ABOR" + ch);
            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);
            }
            device?.setVoltageRange(adjRange, ChannelIndex);
            RestartMeasurement("Voltage");
        }

        public virtual bool updateSettings(bool sendSettingsToGUI = true)
        {
            // Each update call is evaluated before the final OR, so every read-back runs even
            // after an earlier one reports a change. Attenuation is skipped on PM16X.
            var attenuationUpdated = false;
            if (!PowerMeter.GetType().Equals(typeof(PM16X)))
            {
                attenuationUpdated = updateAttenuation(sendSettingsToGUI);
            }
            // Beam diameter is read before the range update so that BeamArea is current when
            // ranges are recomputed.
            var beamDiameterUpdated = UpdateBeamDiameter(sendSettingsToGUI);
            var wavelengthUpdated = updateWavelengthOrResponsivity(sendSettingsToGUI);
            var bandWidthUpdated = updateBandWidth(sendSettingsToGUI);
            var accUpdated = updateThermopileAcceleration(sendSettingsToGUI);
            var zeroingValueUpdated = updateZeroingValue(sendSettingsToGUI);
            var measranUpdated = updateMeasurementRanges(sendSettingsToGUI);
            // On a PM200 with auto-range active, range changes do not count as a settings change.
            if (PowerMeter is PM200 && this is SensorWithPowerMeasurement && measranUpdated && (this as SensorWithPowerMeasurement).AutoRange)
            {
                measranUpdated = false;
            }
            var triggerSourceUpdated = updateTriggerSource(sendSettingsToGUI);
            var triggerLevelUpdated = updateTriggerLevel(sendSettingsToGUI);
            var analogRespUpdated = false;
            // Analog responsivity is read only for the listed analog model names and for PM5020.
            // PM5020 over serial and PM100Dx over Bluetooth first wait 35 ms.
            if (PowerMeter is PMAnalog)
            {
                if (PowerMeter.Name.Equals("PM101A") ||
                    PowerMeter.Name.Equals("PM101") ||
                    PowerMeter.Name.Equals("PM102") ||
                    PowerMeter.Name.Equals("PM102A") ||
                    PowerMeter.Name.Equals("PM103") ||
                    PowerMeter.Name.Equals("PM103A") ||
                    PowerMeter.Name.Equals("PM103E") ||
                    PowerMeter is PM5020)
                {
                    if(PowerMeter is PM5020 && PowerMeter.IsSerialDevice || PowerMeter is PM100Dx && PowerMeter.IsBluetoothDevice)
                    {
                        Thread.Sleep(35);
                    }
                    analogRespUpdated = updateAnalogResp();
                    
                }
            }

            // Position output slope for PM102 four-quadrant sensors; FourQPM102 takes the first
            // branch.
            var analogRespPosOneUpdated = false;
            if (PowerMeter is PMAnalog)
            {
                if (PowerMeter.Name.Equals("PM102") || PowerMeter.Name.Equals("PM102A"))
                {
                    if (this is FourQPM102)
                    {
                        analogRespPosOneUpdated = (this as FourQPM102).updatePosAnalogOutputSlope();
                    }
                }
            }

            if (PowerMeter is PMAnalog)
            {
                if (PowerMeter.Name.Equals("PM102") || PowerMeter.Name.Equals("PM102A"))
                {
                    // Excludes FourQPM102, so a sensor matching both types reads its slope once.
                    if (this is FourQAdapterPM102 && !(this is FourQPM102))
                    {
                        analogRespPosOneUpdated = (this as FourQAdapterPM102).updatePosAnalogOutputSlope();
                    }
                }
            }


            var analogFuncPmUpdated = false;
            var analogSlopePmUpdate = false;
            var rangedbmUpdated = false;
            var dynamicRangedbUpdated = false;
            var analogxslopeUpdated = false;
            var analogyslopeUpdated = false;

            // Analog output function, slope and log range for PM100Dx, except over NI-VISA; Pro
            // versions also read the X and Y slopes.
            if (PowerMeter is PM100Dx && !PowerMeter.IsNIVisa)
            {
                analogFuncPmUpdated = updateAnalogFunction();
                analogSlopePmUpdate = updateAnalogSlope();
                rangedbmUpdated = updateAnalogMaxRangdBm();
                dynamicRangedbUpdated = updateAnalogDynRangdB();
                if (PowerMeter is PM100Dx && (PowerMeter as PM100Dx).IsProVersion)
                {
                    analogxslopeUpdated = updateAnalogXSlope();
                    analogyslopeUpdated = updateAnalogYSlope();
                }
            }



            // True if any read-back reported a difference from the GUI state.
            return (accUpdated || attenuationUpdated || beamDiameterUpdated || wavelengthUpdated ||
                       bandWidthUpdated || zeroingValueUpdated || measranUpdated || triggerSourceUpdated ||
                       triggerLevelUpdated || analogRespUpdated || analogRespPosOneUpdated || analogFuncPmUpdated ||
                       analogSlopePmUpdate || rangedbmUpdated || dynamicRangedbUpdated || analogxslopeUpdated ||
                       analogyslopeUpdated);
        }

        /// <summary>
        /// This class reports no change; updateSettings calls the lower-case updateAttenuation
        /// below.
        /// </summary>
        public virtual bool UpdateAttenuation(bool sendSettingsToGUI = true)
        {
            return false;
        }

        /// <summary>
        /// The bandwidth, acceleration, zeroing, range and trigger hooks below all return false
        /// here, so a type without that setting contributes nothing to updateSettings.
        /// </summary>
        public virtual bool updateBandWidth(bool sendSettingsToGUI = true)
        {
            return false;
        }

        public virtual bool updateThermopileAcceleration(bool sendSettingsToGUI = true)
        {
            return false;
        }

        public virtual bool updateZeroingValue(bool sendSettingsToGUI = true)
        {
            return false;
        }

        public virtual bool updateMeasurementRanges(bool sendSettingsToGUI = true)
        {
            return false;
        }
        public virtual bool updateTriggerSource(bool sendSettingsToGUI = true)
        {
            return false;
        }

        public virtual bool updateTriggerLevel(bool sendSettingsToGUI = true)
        {
            return false;
        }
        /// <summary>
        /// Reads the analog output of this channel (6 for channel 2, otherwise 2) and mirrors its
        /// slope and voltage limits into the UI. The result is always false, so a change here never
        /// marks the settings as changed.
        /// </summary>
        public virtual bool updateAnalogResp()
        {
            if (device.IsUsingTLPMDriver())
            {
                if (AnalogVoltageValue != null)
                {


                    double analogresp;
                    // Channel 2 uses output 6; every other channel uses output 2.
                    ushort outputid = (ushort)(this.ChannelIndex == 2 ? 6 : 2);
                    device.getAnalogOutputSlope((short)PowermeterFunctionLibrary.analogRespIdentifiers.TLPM_ATTR_SET_VAL, out analogresp, outputid);
                    double min;
                    double max;
                    device.getAnalogOutputVoltageRange(out min, out max, outputid);

                    Common.FireActionOnUI(() =>
                    {
                        AnalogVoltageValue.LowerBound = min;
                        AnalogVoltageValue.UpperBound = max;
                        AnalogResponsivity = GetAnalogRespStringFromValue(analogresp);
                        // Compares with a 1e-7 tolerance. A device value missing from the list is
                        // appended, so the combo box can show it.
                        bool found = false;
                        foreach (BindKeyDouble resp in AnalogResponsivities)
                        {
                            if (Math.Abs(resp.Value - analogresp) < 0.0000001)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            AnalogResponsivities.Add(new BindKeyDouble(AnalogResponsivity.Key, AnalogResponsivity.Value));
                        }
                    }, DispatcherPriority.Normal);

                    return false;
                }
            }
            return false;
        }

        public virtual bool updateAnalogFunction()
        {
            // Output 2's route text is read into a 256-character buffer. Its prefix picks the
            // function: "PU" raw signal, "GE" W or J, "GDB" dBm; other prefixes change nothing.
            bool retVal = false;
            if (device.IsUsingTLPMDriver())
            {
                if (PowerMeter is PM100Dx)
                {
                    var source = new System.Text.StringBuilder(256);
                    device.getAnalogOutputRoute(source, (ushort)2);

                    var valStr = source.ToString();

                    // Change is reported when the GUI function differs from what the route
                    // implies, or when no function is shown yet. Example: route "GDB…" with
                    // function "W" returns true.
                    if (!String.IsNullOrEmpty((PowerMeter as PM100Dx).ANOUTFunction))
                    {
                        if (valStr.StartsWith("PU"))
                        {
                            retVal = !(((PowerMeter as PM100Dx).ANOUTFunction).Equals("RawSignal"));
                        }
                        else if (valStr.StartsWith("GE"))
                        {
                            if (this is Pyro)
                                retVal = !(((PowerMeter as PM100Dx).ANOUTFunction).Equals("J"));
                            else
                                retVal = !(((PowerMeter as PM100Dx).ANOUTFunction).Equals("W"));
                        }
                        else if (valStr.StartsWith("GDB"))
                        {
                            retVal = !(((PowerMeter as PM100Dx).ANOUTFunction).Equals("dBm"));
                        }

                    }
                    else
                    {
                        retVal = true;
                    }


                    // Mirrors the route into the GUI: slope input only in W/J mode, dBm range
                    // inputs only in dBm mode.
                    Common.FireActionOnUI(() =>
                    {
                        if (valStr.StartsWith("PU"))
                        {
                            (PowerMeter as PM100Dx).ANOUTFunction = "RawSignal";
                            (PowerMeter as PM100Dx).AnalogSlopeEnabled = false;
                            (PowerMeter as PM100Dx).MaxRangdBm.IsUsed = false;
                            (PowerMeter as PM100Dx).DynRangedB.IsUsed = false;
                        }
                        else if (valStr.StartsWith("GE"))
                        {
                            if (this is Pyro)
                                (PowerMeter as PM100Dx).ANOUTFunction = "J";
                            else
                                (PowerMeter as PM100Dx).ANOUTFunction = "W";
                            (PowerMeter as PM100Dx).AnalogSlopeEnabled = true;
                            (PowerMeter as PM100Dx).MaxRangdBm.IsUsed = false;
                            (PowerMeter as PM100Dx).DynRangedB.IsUsed = false;
                        }
                        else if (valStr.StartsWith("GDB"))
                        {
                            (PowerMeter as PM100Dx).ANOUTFunction = "dBm";
                            (PowerMeter as PM100Dx).AnalogSlopeEnabled = false;
                            (PowerMeter as PM100Dx).MaxRangdBm.IsUsed = true;
                            (PowerMeter as PM100Dx).DynRangedB.IsUsed = true;
                        }
                    }, DispatcherPriority.Normal);
                }
            }
            return retVal;
        }

        public virtual bool updateAnalogSlope()
        {
            // Reads output 2's slope and mirrors it into AnalogSlopes the same way
            // updateAnalogResp does; returns false in every path.
            if (device.IsUsingTLPMDriver())
            {
                if (PowerMeter is PM100Dx)
                {
                    double analogslope;
                    device.getAnalogOutputSlope((short)PowermeterFunctionLibrary.analogRespIdentifiers.TLPM_ATTR_SET_VAL, out analogslope, (ushort)2);

                    Common.FireActionOnUI(() =>
                    {
                        (PowerMeter as PM100Dx).AnalogSlope = GetAnalogRespStringFromValue(analogslope);
                        bool found = false;
                        foreach (BindKeyDouble resp in (PowerMeter as PM100Dx).AnalogSlopes)
                        {
                            if (Math.Abs(resp.Value - analogslope) < 0.0000001)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            (PowerMeter as PM100Dx).AnalogSlopes.Add(new BindKeyDouble((PowerMeter as PM100Dx).AnalogSlope.Key, (PowerMeter as PM100Dx).AnalogSlope.Value));
                        }


                    }, DispatcherPriority.Normal);
                    return false;
                }

            }
            return false;
        }

        public virtual bool updateAnalogMaxRangdBm()
        {
            // Reports a change when the device's log maximum differs exactly from the GUI value,
            // then copies it in on the UI dispatcher.
            bool retVal = false;
            if (device.IsUsingTLPMDriver())
            {
                if (PowerMeter is PM100Dx)
                {
                    double max_rng;
                    double dyn_rng;
                    device.getAnalogLogConf(out max_rng, out dyn_rng, (ushort)2);
                    retVal = !((PowerMeter as PM100Dx).MaxRangdBm.Value == max_rng);

                    Common.FireActionOnUI(() =>
                    {
                        (PowerMeter as PM100Dx).MaxRangdBm.Value = max_rng;

                    }, DispatcherPriority.Normal);
                }

            }
            return retVal;
        }
        public virtual bool updateAnalogDynRangdB()
        {
            // Same as updateAnalogMaxRangdBm, but for the dynamic range value of the same log
            // configuration read.
            bool retVal = false;
            if (device.IsUsingTLPMDriver())
            {
                if (PowerMeter is PM100Dx)
                {
                    double max_rng;
                    double dyn_rng;
                    device.getAnalogLogConf(out max_rng, out dyn_rng, (ushort)2);
                    retVal = !((PowerMeter as PM100Dx).DynRangedB.Value == dyn_rng);

                    Common.FireActionOnUI(() =>
                    {
                        (PowerMeter as PM100Dx).DynRangedB.Value = dyn_rng;

                    }, DispatcherPriority.Normal);
                }
            }
            return retVal;
        }
        public virtual bool updateAnalogXSlope()
        {
            // Reads output 3 and shows it times 1000, e.g. 0.002 becomes 2; returns false in every
            // path.
            if (device.IsUsingTLPMDriver())
            {
                if (PowerMeter is PM100Dx && (PowerMeter as PM100Dx).IsProVersion)
                {
                    double analogslope;
                    device.getAnalogOutputSlope((short)PowermeterFunctionLibrary.analogRespIdentifiers.TLPM_ATTR_SET_VAL, out analogslope, (ushort)3);

                    Common.FireActionOnUI(() =>
                    {
                        (PowerMeter as PM100Dx).AnalogXSlope.Value = analogslope * 1000.0;
                    }, DispatcherPriority.Normal);

                }

            }
            return false;
        }

        public virtual bool updateAnalogYSlope()
        {
            // Output 4, with the same ×1000 display scaling as the X slope.
            if (device.IsUsingTLPMDriver())
            {
                if (PowerMeter is PM100Dx && (PowerMeter as PM100Dx).IsProVersion)
                {
                    double analogslope;
                    device.getAnalogOutputSlope((short)PowermeterFunctionLibrary.analogRespIdentifiers.TLPM_ATTR_SET_VAL, out analogslope, (ushort)4);

                    Common.FireActionOnUI(() =>
                    {
                        (PowerMeter as PM100Dx).AnalogYSlope.Value = analogslope * 1000.0;
                    }, DispatcherPriority.Normal);

                }

            }
            return false;
        }

        /// <summary> Function calling the callback function.</summary>
        /// <param name="wl">Wavelength value to be stored in the wavelength class.</param>
        public virtual void SetWavelength(double wl)
        {
            // Write, range-list clearing and full read-back all run later on the action queue; the
            // channel index comes from the power meter's Sensor.
            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    device.setWavelength(wl, PowerMeter.Sensor.ChannelIndex);
                    MeasurementValueRangesForCompute.Clear();
                    updateSettings();

                });
        }

        public void SetAveraging(double avrg)
        {

            // Clamps to the bounds, e.g. 0 becomes 1 and 5000 becomes 1000. Only the GUI value
            // changes: no device call and no notification.
            if (avrg < Averaging.LowerBound)
            {
                avrg = Averaging.LowerBound;
            }
            if (avrg > Averaging.UpperBound)
            {
                avrg = Averaging.UpperBound;
            }

            this.Averaging.Value = avrg;

        }

        public void SetAnalogResponsivity(double responsivity, string respAsString)
        {
            if (device.IsUsingTLPMDriver())
            {
                if (AnalogVoltageValue != null)
                {
                    // The GUI value is set at once; logging, the device write and the read-back
                    // are queued.
                    AnalogResponsivity = new BindKeyDouble(respAsString, responsivity);
                    PowerMeter.actionQueue.Enqueue(() =>
                    {
                        if (this is Pyro)
                        {
                            logger.SaveOnLogfile(SerialNumber + " : Set Analog Responsivity to " + respAsString + " : " + responsivity.ToString() + " V/J");
                        }
                        else
                        {
                            logger.SaveOnLogfile(SerialNumber + " : Set Analog Responsivity to " + respAsString + " : " + responsivity.ToString() + " V/W");
                        }

    
                        // Channel 2 writes output 6; channel 1 and any other channel write output
                        // 2.
                        ushort outputid = 2;

                        if (this.ChannelIndex == 1)
                        {
                            outputid = 2;
                        }
                        else if (this.ChannelIndex == 2)
                        {
                            outputid = 6;
                        }

                        device.setAnalogOutputSlope(responsivity, outputid);
                        updateSettings();
                    });
                }
            }
        }
        #endregion

        public void EnableCheckSettings()
        {
            // Enable is queued, but DisableCheckSettings acts at once, so after a disable and then
            // an enable, checks stay off until the queue reaches the enable.
            PowerMeter.actionQueue.Enqueue(() =>
            {
                shouldCheckSettings = true;
            });
        }

        public void DisableCheckSettings()
        {
            shouldCheckSettings = false;
        }



        /// <summary>
        /// Reports the flag set by the two methods above.
        /// </summary>
        public bool CheckSettings()
        {
            return shouldCheckSettings;
        }

        #region AdvancedFunctions
        /// <summary>
        /// Decimal count for OverallRatio: Low 2, Medium 3, High 4; null, empty or any other string
        /// gives 3.
        /// </summary>
        protected int GetOverallRatioResolution()
        {
            if (string.IsNullOrEmpty(Resolution))
                return 3;
            if (Resolution.Equals("Low"))
                return 2;
            if (Resolution.Equals("Medium"))
                return 3;
            if (Resolution.Equals("High"))
                return 4;
            return 3;
        }

        /// <summary>Sends a reading request to the sensor and returns the measured value.</summary>
        /// <returns></returns>
        public double getLastSeenMeasurementValue()
        {
            // Sends "Read?" ("Read2?" on multi-channel meters) and parses the reply of up to 252
            // characters; PM5020 over serial waits 60 ms first.
            var ch = "";
            if (PowerMeter.Channels > 1)
            {
                ch = ChannelIndex.ToString();
            }
            var valueString = "Read" + ch + "?";
            if (PowerMeter is PM5020 && PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(60);

            }
            device?.writeRaw(valueString);
            var source = new System.Text.StringBuilder(252);
            uint responseLength;
            device?.readRaw(source, (uint)252, out responseLength);
            var valStr = source.ToString();
            return PowermeterFunctionLibrary.getMeasurementFromResponse(valStr);
        }

        /// <summary>Sets the main display measurement value.</summary>
        /// <param name="currentlySelectedMeasurement">Measurement value to display.</param>
        /// <param name="currentlySelectedUnit">Measurement unit.</param>
        /// <param name="currentSaturationValue">Sensor saturation value.</param>
        public void setMainMeasurementValue(LimitedDoubleData currentlySelectedMeasurement, string currentlySelectedUnit,double currentSaturationValue)
        {
            // Only a selected power meter updates these values; the setters raise no
            // notifications.
            if (PowerMeter.Selected)
            {
                MeasurementValue = currentlySelectedMeasurement.Value;
                MeasurementValueMin = currentlySelectedMeasurement.LowerBound;
                MeasurementValueMax = currentlySelectedMeasurement.UpperBound;
                MeasurementUnit = currentlySelectedUnit;
                Saturation = currentSaturationValue;
            }
        }

        /// <summary>Aborts the running measurement and configures it for the given measurement type.</summary>
        /// <param name="measurementType">Measurement type to format.</param>
        public virtual void RestartMeasurement(string measurementType)
        {
            // Writes ABOR and CONF, e.g. "CONF2:Current". Precedence makes the condition Pyro, or
            // Thermopile that is not FourQuadrant; those wait 10 ms, then abort again and INIT.
            var ch = "";
            if (PowerMeter.Channels > 1)
            {
                ch = ChannelIndex.ToString();
            }

            device?.writeRaw("ABOR" + ch);
            device?.writeRaw("CONF" + ch + ":" + measurementType);
            if (this is Pyro || this is Thermopile && !(this is FourQuadrant))
            {
                Thread.Sleep(10);
                device.writeRaw("ABOR" + ch);
                device.writeRaw("INIT" + ch);
            }
        }
        #endregion AdvancedFunctions

        #region Events
        public event System.EventHandler PulseModeChanged;

        public event System.EventHandler AfterPulseModeChanged;

        /// <summary>
        /// PulseModeChanged fires first, then AfterPulseModeChanged, with the same arguments.
        /// </summary>
        protected void OnPulseModeChanged(System.EventArgs e)
        {
            PulseModeChanged?.Invoke(this, e);
            AfterPulseModeChanged?.Invoke(this, e);

        }
        #endregion

        /// <summary>
        /// Reports the parent power meter's AreSensorsEqual flag.
        /// </summary>
        public bool GetPowerMeterSensorsEquality()
        {
            return this.PowerMeter.AreSensorsEqual;
        }


        /// <summary>
        /// Stores the logging interval in seconds; the field defaults to 1.
        /// </summary>
        public void SetSecondsToUpdateForLogging(double seconds)
        {
            secondsToUpdateForLogging = seconds;
        }

        /// <summary>
        /// Array measurement event; the payload is an unsigned integer, a float and three float
        /// arrays.
        /// </summary>
        public event System.EventHandler<Tuple<uint, float, float[], float[], float[]>> UpdateArrayMeasurement;

        protected void OnUpdateArrayMeasurement(Tuple<uint, float, float[], float[], float[]> e)
        {
            UpdateArrayMeasurement?.Invoke(this, e);
        }

        /// <summary>
        /// Value for UpdateOverallMaxMin; here it is 0, so a type that does not override it records
        /// 0 as both extremes.
        /// </summary>
        protected virtual double GetActualValue()
        {
            return 0;
        }

        /// <summary>
        /// Gives other code the same queue that the setters here enqueue on.
        /// </summary>
        public ConcurrentQueue<Action> GetActionQueue()
        {
            return this.PowerMeter.actionQueue;
        }


        /// <summary>
        /// Type-to-unit map shared by all sensors; ChangeMeasurementType uses its indexer, so only
        /// these seven types are accepted there.
        /// </summary>
        protected readonly static Dictionary<string, string> measurementTypesAndUnits = new Dictionary<string, string>
        {
            {"Current", "A"},
            {"Voltage", "V"},
            {"Power", "W"},
            {"PowerdBm", "dBm"},
            {"Energy", "J"},
            {"Irradiance", "W/cm²"},
            {"Fluence", "J/cm²"}
        };


        /// <summary>
        /// Formats a responsivity with three decimals and a prefix. Examples: 0.0005 gives "500.000
        /// µV/W", 0.25 "250.000 mV/W", 5 "5.000 V/W", 2500 "2.500 KV/W", 50000 "0.050 MKV/W"; Pyro
        /// uses J, and negative values fall into the µV branch.
        /// </summary>
        private BindKeyDouble GetAnalogRespStringFromValue(double localAnalogResp)
        {
            String val = "";
            string Unit = "W";

            if (this is Pyro)
            {
                Unit = "J";
            }

            if (localAnalogResp < 0.001)
            {
                val = (localAnalogResp / 0.000001).ToString("F3") + " µV/" + Unit;
            }
            else if (localAnalogResp < 1)
            {
                val = (localAnalogResp / 0.001).ToString("F3") + " mV/" + Unit;
            }
            else if (localAnalogResp < 100)
            {
                val = (localAnalogResp).ToString("F3") + " V/" + Unit;
            }
            else if (localAnalogResp < 10000)
            {
                val = (localAnalogResp / 1000.0).ToString("F3") + " KV/" + Unit;
            }
            else
            {
                val = (localAnalogResp / 1000000.0).ToString("F3") + " MKV/" + Unit;
            }

            return new BindKeyDouble(val, localAnalogResp);
        }




        /// <summary>Updates the beam diameter considering the beamType as well as the beamShape and the respective Measurements.</summary>
        /// <param name="sendSettingsToGUI"></param>
        /// <returns></returns>
        public bool UpdateBeamDiameter(bool sendSettingsToGUI = true)
        {

            bool retVal = false;

            if (PowerMeter is PM5020 && PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);

            }
            // The same set/min/max identifiers used for wavelength select the three diameter
            // values.
            var beamDiameter = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
            var beamDiameterLowerBound = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_MIN_VAL);
            var beamDiameterUpperBound = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_MAX_VAL);

            // Area of the largest circle. Example: upper bound 10 gives 78.54, so a square side is
            // capped at its root, 8.862.
            var area = Math.Pow(beamDiameterUpperBound / 2, 2) * Math.PI;

            // The bound of the active shape's input goes through the UI dispatcher when selected
            // and is written directly otherwise.
            if (PowerMeter.Selected)
            {
                Common.FireActionOnUI(() =>
                {
                    if (BeamShape == BeamShape.Circular)
                    {
                        BeamDiameter.UpperBound = beamDiameterUpperBound;
                    }
                    else if (BeamShape == BeamShape.Square)
                    {
                        BeamSize.UpperBound = Math.Sqrt(area);
                    }
                    else
                    {
                        BeamSizeX.UpperBound = beamDiameterUpperBound;
                        BeamSizeY.UpperBound = beamDiameterUpperBound;
                    }
                }, DispatcherPriority.Background);
            }
            else
            {
                if (BeamShape == BeamShape.Circular)
                {
                    BeamDiameter.UpperBound = beamDiameterUpperBound;
                }
                else if (BeamShape == BeamShape.Square)
                {
                    BeamSize.UpperBound = Math.Sqrt(area);
                }
                else
                {
                    BeamSizeX.UpperBound = beamDiameterUpperBound;
                    BeamSizeY.UpperBound = beamDiameterUpperBound;
                }
            }

            // NaN, infinite or zero diameters are logged, replaced by 1.0 in the device, and read
            // back.
            if (double.IsNaN(beamDiameter) || double.IsInfinity(beamDiameter) || beamDiameter == 0)
            {
                logger.DisplayOnStatusBar("BeamDiameterNaN", Prism.Logging.Category.Info);
                logger.SaveOnLogfile(PowerMeter.CustomName + " : beam diameter is not valid, set to 1.0." + beamDiameter.ToString());
                device?.setBeamDia(1.0, ChannelIndex);
                beamDiameter = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
            }
            // BeamArea is refreshed on every call, even when the result below reports no change.
            BeamArea = Math.Pow(beamDiameter / 2, 2) * Math.PI;
            // No change when both bounds match exactly and the value matches to 2 decimals; e.g.
            // 1.004 and 1.001 both round to 1.00.
            if (BeamDiameterWithTypeConsideration.LowerBound == beamDiameterLowerBound && BeamDiameterWithTypeConsideration.UpperBound == beamDiameterUpperBound && Math.Round(BeamDiameterWithTypeConsideration.Value, 2) == Math.Round(beamDiameter, 2)) return retVal; //Is beamDiameter valid?
            retVal = true;
            if (!sendSettingsToGUI) return retVal;


            BeamDiameterWithTypeConsideration.LowerBound = beamDiameterLowerBound;
            if (BeamDiameterWithTypeConsideration.UpperBound != beamDiameterUpperBound)
            {
                BeamDiameterWithTypeConsideration.UpperBound = beamDiameterUpperBound;
            }
            // A new device value is converted back through the beam type, and the active shape's
            // GUI field is updated before the value is stored.
            if (BeamDiameterWithTypeConsideration.Value != beamDiameter)
            {

                var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(beamDiameter, BeamType);
                RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(beamDiameterWithoutTypeConsideration);

                BeamDiameterWithTypeConsideration.Value = beamDiameter;
            }




            return retVal;//Yes
        }



        public void RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(
            double beamDiameter)
        {
            // Area from the geometric diameter. Example: d = 2 gives π ≈ 3.1416, so a square side
            // of 1.7725, or with BeamSizeY 1 a width of 3.1416.
            var area = Math.Pow(beamDiameter / 2, 2) * Math.PI; // area as calculated by using the beam diameter out of the device and extrapolating in the middle using the beam type.
            double newBeamSizeX = 0;
            if (BeamShape == BeamShape.Circular)
            {
                Common.FireActionOnUI(() =>
                {
                    BeamDiameter.Value = beamDiameter;
                }, DispatcherPriority.Background);

            }
            else if (BeamShape == BeamShape.Square)
            {
                newBeamSizeX = Math.Sqrt(area);
                Common.FireActionOnUI(() =>
                {
                    BeamSize.Value = newBeamSizeX;
                }, DispatcherPriority.Background);
            }
            else
            {
                // Rectangles keep their height and take width = area / height, so BeamSizeY.Value
                // must not be 0.
                newBeamSizeX = area / BeamSizeY.Value;
                Common.FireActionOnUI(() =>
                {
                    BeamSizeX.Value = newBeamSizeX;
                }, DispatcherPriority.Background);
            }


        }

        /// <summary>Updates the beam type in the power meter and calls the UpdateBeamDiameter() and updateMeasurementValueRange() functions.</summary>
        /// <param name="type">Possible types: Gaussian, FlatTop, HotSpots.</param>
        public void SetBeamType(BeamType type)
        {

            // Set at once, so the queued lambda below and CalculateBeamDiamWithTypeConsideration
            // already use the new type.
            this.BeamType = type;
            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    logger.SaveOnLogfile(SerialNumber + " : Set Beam Type to " + type.ToString());
                    var newBeamDiameter = 0.0;
                    if (beamShape == BeamShape.Circular)
                    {
                        newBeamDiameter = CalculateBeamDiamWithTypeConsideration(type, this.beamShape, this.BeamDiameter.Value, double.NaN);
                    }
                    else if (beamShape == BeamShape.Square)
                    {
                        newBeamDiameter = CalculateBeamDiamWithTypeConsideration(type, this.beamShape, this.BeamSize.Value, double.NaN);
                    }
                    else if (beamShape == BeamShape.Rectangular)
                    {
                        newBeamDiameter = CalculateBeamDiamWithTypeConsideration(type, this.beamShape, this.BeamSizeX.Value, this.BeamSizeY.Value);
                    }
                    // Writes the type-scaled diameter, then reads the stored value back so area
                    // and GUI reflect what the device accepted.
                    SetBeamDiameterInDevice(newBeamDiameter);

                    BeamDiameterWithTypeConsideration.Value = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
                    BeamArea = Math.Pow(BeamDiameterWithTypeConsideration.Value / 2, 2) * Math.PI;
                    var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(BeamDiameterWithTypeConsideration.Value, BeamType);
                    RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(beamDiameterWithoutTypeConsideration);
                    // Irradiance and Fluence ranges scale with BeamArea, so their compute list is
                    // emptied before the read-back.
                    if((MeasurementType.Equals("Irradiance")) || (MeasurementType.Equals("Fluence")))
                    {
                        MeasurementValueRangesForCompute.Clear();
                    }
                    updateSettings();

                });
        }

        /// <summary>Updates the beam shape in the power meter and calls the UpdateBeamDiameter() and updateMeasurementValueRange() functions.</summary>
        /// <param name="shape">Possible shapes: Circular, Square, Rectangular.</param>
        public void SetBeamShape(BeamShape shape)
        {
            // IsUsed flags show only the active shape's inputs. The shape itself is assigned
            // inside this UI action.
            Common.FireActionOnUI(() =>
           {
               if (shape == BeamShape.Circular)
               {
                   BeamDiameter.IsUsed = true;
                   BeamSize.IsUsed = false;
                   BeamSizeX.IsUsed = false;
                   BeamSizeY.IsUsed = false;
               }
               else if (shape == BeamShape.Square)
               {
                   BeamDiameter.IsUsed = false;
                   BeamSize.IsUsed = true;
                   BeamSizeX.IsUsed = false;
                   BeamSizeY.IsUsed = false;
               }
               else
               {
                   BeamDiameter.IsUsed = false;
                   BeamSize.IsUsed = false;
                   BeamSizeX.IsUsed = true;
                   BeamSizeY.IsUsed = true;
               }
               BeamShape = shape;
           }, DispatcherPriority.Background);
            // The queued lambda reads the beamShape field, so it computes the diameter for
            // whichever shape is stored when it runs.
            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    logger.SaveOnLogfile(SerialNumber + " : Set Beam Shape to " + shape.ToString() + " : " + BeamSizeX.Value.ToString());
                    var newBeamDiameter = 0.0;
                    if (beamShape == BeamShape.Circular)
                    {
                        newBeamDiameter = CalculateBeamDiamWithTypeConsideration(this.beamType, this.beamShape, this.BeamDiameter.Value, double.NaN);
                    }
                    else if (beamShape == BeamShape.Square)
                    {
                        newBeamDiameter = CalculateBeamDiamWithTypeConsideration(this.beamType, this.beamShape, this.BeamSize.Value, double.NaN);
                    }
                    else if (beamShape == BeamShape.Rectangular)
                    {
                        newBeamDiameter = CalculateBeamDiamWithTypeConsideration(this.beamType, this.beamShape, this.BeamSizeX.Value, this.BeamSizeY.Value);
                    }
                    logger.SaveOnLogfile(SerialNumber + " : Set Beam Shape to diam " + newBeamDiameter.ToString());
                    SetBeamDiameterInDevice(newBeamDiameter);
                    BeamDiameterWithTypeConsideration.Value = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
                    BeamArea = Math.Pow(BeamDiameterWithTypeConsideration.Value / 2, 2) * Math.PI;
                    var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(BeamDiameterWithTypeConsideration.Value, BeamType);
                    RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(beamDiameterWithoutTypeConsideration);
                    if ((MeasurementType.Equals("Irradiance")) || (MeasurementType.Equals("Fluence")))
                    {
                        MeasurementValueRangesForCompute.Clear();
                    }
                    updateSettings();
                });
        }





        public void SetBeamDiameter(double d)
        {
            // Clamps to BeamDiameter's bounds before storing; the device work is queued.
            if (d < BeamDiameter.LowerBound)
            {
                d = BeamDiameter.LowerBound;
            }
            if (d > BeamDiameter.UpperBound)
            {
                d = BeamDiameter.UpperBound;
            }
            BeamDiameter.Value = d;
            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    logger.SaveOnLogfile(SerialNumber + " : Set BeamDiameter to " + BeamDiameter.Value.ToString());
                    var newBeamDiameter = CalculateBeamDiamWithTypeConsideration(this.beamType, this.beamShape, this.BeamDiameter.Value, double.NaN);
                    SetBeamDiameterInDevice(newBeamDiameter);

                    BeamDiameterWithTypeConsideration.Value = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
                    BeamArea = Math.Pow(BeamDiameterWithTypeConsideration.Value / 2, 2) * Math.PI;
                    var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(BeamDiameterWithTypeConsideration.Value, BeamType);
                    RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(beamDiameterWithoutTypeConsideration);
                    // Copies the diameter into BeamSizeX.Value directly, outside the UI
                    // dispatcher.
                    BeamSizeX.Value = BeamDiameter.Value;
                    if ((MeasurementType.Equals("Irradiance")) || (MeasurementType.Equals("Fluence")))
                    {
                        MeasurementValueRangesForCompute.Clear();
                    }
                    updateSettings();
                });
        }
        public void SetBeam(double x)
        {
            if (x < BeamSize.LowerBound)
            {
                x = BeamSize.LowerBound;
            }
            if (x > BeamSize.UpperBound)
            {
                x = BeamSize.UpperBound;
            }
            BeamSize.Value = x;

            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    logger.SaveOnLogfile(SerialNumber + " : Set Beam X square to " + BeamSize.Value.ToString());
                    // The square side goes to an area, then to an equivalent circle diameter, then
                    // to a type scale. Example: side 1 with FlatTop gives 1.1284; with Gaussian
                    // 0.7979.
                    var area = CalculateSquareArea(BeamSize.Value);
                    double diameter = double.NaN;
                    diameter = CalculateDiameterForGivenAreaThatDoesNotIncludeTypeConsideration(area, beamType);
                    var newBeamDiameter = DetermineBeamDiameterWithTypeConsideration(diameter, beamType);
                    SetBeamDiameterInDevice(newBeamDiameter);

                    BeamDiameterWithTypeConsideration.Value = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
                    BeamArea = Math.Pow(BeamDiameterWithTypeConsideration.Value / 2, 2) * Math.PI;
                    var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(BeamDiameterWithTypeConsideration.Value, BeamType);

                    // The device value is converted back to a side: sqrt(π·(d/2)²) returns 1 for d
                    // = 1.1284.
                    area = Math.Pow(beamDiameterWithoutTypeConsideration / 2, 2) * Math.PI;
                    double newBeamSizeX = Math.Sqrt(area); ;
                    Common.FireActionOnUI(() =>
                    {
                        BeamSize.Value = newBeamSizeX;
                    }, DispatcherPriority.Background);

                    if ((MeasurementType.Equals("Irradiance")) || (MeasurementType.Equals("Fluence")))
                    {
                        MeasurementValueRangesForCompute.Clear();
                    }
                    updateSettings();
                });
        }
        public void SetBeamX(double x)
        {
            if (x < BeamSizeX.LowerBound)
            {
                x = BeamSizeX.LowerBound;
            }
            if (x > BeamSizeX.UpperBound)
            {
                x = BeamSizeX.UpperBound;
            }
            BeamSizeX.Value = x;


            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    logger.SaveOnLogfile(SerialNumber + " : Set Beam X to " + BeamSizeX.Value.ToString());

                    // Both rectangle sides go into the area, so changing X alone changes the
                    // device diameter.
                    var newBeamDiameter = CalculateBeamDiamWithTypeConsideration(this.beamType, this.beamShape, this.BeamSizeX.Value, this.BeamSizeY.Value);
                    SetBeamDiameterInDevice(newBeamDiameter);

                    BeamDiameterWithTypeConsideration.Value = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
                    BeamArea = Math.Pow(BeamDiameterWithTypeConsideration.Value / 2, 2) * Math.PI;
                    var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(BeamDiameterWithTypeConsideration.Value, BeamType);
                    RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(beamDiameterWithoutTypeConsideration);
                    if ((MeasurementType.Equals("Irradiance")) || (MeasurementType.Equals("Fluence")))
                    {
                        MeasurementValueRangesForCompute.Clear();
                    }
                    updateSettings();
                });
        }

        public void SetBeamY(double y)
        {
            if (y < BeamSizeY.LowerBound)
            {
                y = BeamSizeY.LowerBound;
            }
            if (y > BeamSizeY.UpperBound)
            {
                y = BeamSizeY.UpperBound;
            }
            BeamSizeY.Value = y;
            PowerMeter.actionQueue.Enqueue(
                () =>

                {
                    logger.SaveOnLogfile(SerialNumber + " : Set Beam Y to " + y.ToString());
                    // Uses the current X with the new Y; the log entry records the clamped y.
                    var newBeamDiameter = CalculateBeamDiamWithTypeConsideration(this.beamType, this.beamShape, this.BeamSizeX.Value, this.BeamSizeY.Value);
                    SetBeamDiameterInDevice(newBeamDiameter);

                    BeamDiameterWithTypeConsideration.Value = GetBeamDiameterFromDevice((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL);
                    BeamArea = Math.Pow(BeamDiameterWithTypeConsideration.Value / 2, 2) * Math.PI;
                    var beamDiameterWithoutTypeConsideration = DetermineBeamDiameterWithoutTypeConsideration(BeamDiameterWithTypeConsideration.Value, BeamType);
                    RecalculateBeamSizeXGivenBeamDiameterWithoutTypeConsiderationForGUI(beamDiameterWithoutTypeConsideration);
                    updateSettings();

                });
        }
        /// <summary>
        /// Area by shape (1.0 if no shape matches), then the diameter of an equal-area circle, then
        /// scaling by BeamType. Example: circle d = 2 with Gaussian gives 1.4142.
        /// </summary>
        public double CalculateBeamDiamWithTypeConsideration(BeamType type, BeamShape shape, double beamX, double beamY)
        {
            double diameter = double.NaN;
            var area = 1.0;

            if (shape == BeamShape.Circular)
            {
                area = CalculateCircleArea(beamX);
            }
            else if (shape == BeamShape.Square)
            {
                area = CalculateSquareArea(beamX);
            }
            else if (shape == BeamShape.Rectangular)
            {
                area = CalculateRectangleArea(beamX, beamY);
            }
            diameter = CalculateDiameterForGivenAreaThatDoesNotIncludeTypeConsideration(area, beamType);
            return DetermineBeamDiameterWithTypeConsideration(diameter, this.BeamType);
        }


        public double CalculateCircleArea(double diameter)
        {
            // Clamps to the device diameter bounds. Example: bounds 0.01..10 and input 20 give 10
            // and area 78.54; a changed value is pushed to the GUI.
            if (diameter < BeamDiameterWithTypeConsideration.LowerBound)
            {
                diameter = BeamDiameterWithTypeConsideration.LowerBound;
            }
            else if (diameter > BeamDiameterWithTypeConsideration.UpperBound)
            {
                diameter = BeamDiameterWithTypeConsideration.UpperBound;
            }

            if (BeamDiameter.Value != diameter)
            {
                Common.FireActionOnUI(() =>
                {
                    BeamDiameter.Value = diameter;
                }, DispatcherPriority.Background);
            }

            return Math.PI * Math.Pow((diameter / 2.0), 2);
        }

        public double CalculateSquareArea(double side)
        {
            // Side limits are squares with the area of the min/max circles, side = d·√π/2; e.g. a
            // maximum of 10 allows 8.862.
            var minSide = Math.Sqrt(Math.Pow(BeamDiameterWithTypeConsideration.LowerBound / 2, 2) * Math.PI);
            var maxSide = Math.Sqrt(Math.Pow(BeamDiameterWithTypeConsideration.UpperBound / 2, 2) * Math.PI);
            if (side < minSide)
            {
                side = minSide;
            }
            else if (side > maxSide)
            {
                side = maxSide;
            }

            if (BeamSize.Value != side)
            {
                Common.FireActionOnUI(() =>
                {
                    BeamSize.Value = side;
                }, DispatcherPriority.Background);
            }
            // BeamSize.Value is also set directly, so the value is current before the UI action
            // runs.
            BeamSize.Value = side;
            return Math.Pow(side, 2);
        }

        public double CalculateRectangleArea(double sideX, double sideY)
        {
            // Each side is clamped separately to the diameter bounds.
            if (sideX < BeamDiameterWithTypeConsideration.LowerBound)
            {
                sideX = BeamDiameterWithTypeConsideration.LowerBound;
            }
            else if (sideX > BeamDiameterWithTypeConsideration.UpperBound)
            {
                sideX = BeamDiameterWithTypeConsideration.UpperBound;
            }
            if (sideY < BeamDiameterWithTypeConsideration.LowerBound)
            {
                sideY = BeamDiameterWithTypeConsideration.LowerBound;
            }
            else if (sideY > BeamDiameterWithTypeConsideration.UpperBound)
            {
                sideY = BeamDiameterWithTypeConsideration.UpperBound;
            }
            if (BeamSizeX.Value != sideX)
            {
                Common.FireActionOnUI(() =>
                {
                    BeamSizeX.Value = sideX;
                }, DispatcherPriority.Background);
            }
            if (BeamSizeY.Value != sideY)
            {
                Common.FireActionOnUI(() =>
                {
                    // The UI action sets BeamSizeY's lower bound to 0 before storing the clamped
                    // height.
                    BeamSizeY.LowerBound = 0;
                    BeamSizeY.Value = sideY;
                }, DispatcherPriority.Background);
            }

            BeamSizeX.Value = sideX;
            BeamSizeY.Value = sideY;
            return sideX * sideY;
        }

        /// <summary>Calculates the diameter given the area.</summary>
        /// <param name="area">Considered area in cm^2.</param>
        /// <param name="beamtype">respective beam type (flat top, gauss, hot spots)</param>
        /// <returns></returns>
        public double CalculateDiameterForGivenAreaThatDoesNotIncludeTypeConsideration(double area, BeamType beamtype)
        {
            // Diameter of a circle with the given area: area 1 gives 1.1284. Values at or below
            // the lower bound come back as that bound plus 1e-6.
            var beamDiameter = 2 * Math.Sqrt(area / Math.PI);
            if (beamDiameter > BeamDiameterWithTypeConsideration.UpperBound)
            {
                return BeamDiameterWithTypeConsideration.UpperBound;
            }
            if (beamDiameter <= BeamDiameterWithTypeConsideration.LowerBound)
            {
                return BeamDiameterWithTypeConsideration.LowerBound + 0.000001;
            }

            return beamDiameter;
        }

        public virtual void SetBeamDiameterInDevice(double beamDiameter)
        {
            double currentDiameter;
            device.getBeamDia((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL, out currentDiameter, ChannelIndex);
            // Skips the write when the device already holds the value within 1e-6, so re-applying
            // the same diameter sends nothing.
            if (Math.Abs(currentDiameter - beamDiameter) > 0.000001)
                device.setBeamDia(beamDiameter, ChannelIndex);
        }
        public virtual double GetBeamDiameterFromDevice(short parameterIdentifier)
        {
            // With no device, 0 is returned, which UpdateBeamDiameter treats as invalid.
            double beamDiameter = 0;
            device?.getBeamDia(parameterIdentifier, out beamDiameter, ChannelIndex);
            return beamDiameter;
        }
        public double DetermineBeamDiameterWithoutTypeConsideration(double beamDiameterWithTypeConsideration, BeamType type)
        {

            // Inverse of the scaling below. Example: Gaussian 1.4142 / 0.7071 = 2.0; FlatTop is
            // unchanged, and an unknown type gives NaN.
            if (type == BeamType.FlatTop)
            {
                return beamDiameterWithTypeConsideration;
            }
            if (type == BeamType.Gaussian)
            {
                return beamDiameterWithTypeConsideration / 0.7071;
            }
            if (type == BeamType.HotSpots)
            {
                return beamDiameterWithTypeConsideration / 0.5774;
            }
            return double.NaN;
        }
        /// <summary>
        /// Multiplies by the profile factor, e.g. 2.0 Gaussian gives 1.4142, 2.0 HotSpots gives
        /// 1.1548; an unknown type gives NaN.
        /// </summary>
        public double DetermineBeamDiameterWithTypeConsideration(double beamDiameterWithoutTypeConsideration, BeamType type)
        {
            if (type == BeamType.FlatTop)
            {
                return beamDiameterWithoutTypeConsideration;
            }
            if (type == BeamType.Gaussian)
            {
                return beamDiameterWithoutTypeConsideration * 0.7071;
            }
            if (type == BeamType.HotSpots)
            {
                return beamDiameterWithoutTypeConsideration * 0.5774;
            }
            return double.NaN;
        }

        /// <summary>Sets and receives attenuation data from the powermeter.</summary>
        /// <param name="sendSettingsToGUI">Flag showing wether the obtained parameter should be sent to the GUI.</param>
        /// <returns></returns>
        public virtual bool updateAttenuation(bool sendSettingsToGUI = true)
        {
            var retVal = false;
            double attenuation = 0;
            double attenuationLowerBound = 0;
            double attenuationUpperBound = 0;
            // Serial devices pause 15 ms before the three queries; with no device all values stay
            // 0.
            if (PowerMeter.IsSerialDevice)
            {
                Thread.Sleep(15);

            }
            device?.getAttenuation((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_SET_VAL, out attenuation, ChannelIndex);
            device?.getAttenuation((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_MIN_VAL, out attenuationLowerBound, ChannelIndex);
            device?.getAttenuation((short)PowermeterFunctionLibrary.wavelengthIdentifier.TLPM_ATTR_MAX_VAL, out attenuationUpperBound, ChannelIndex);

            // Posts the read-back to the UI before the comparison below, so the comparison may
            // already see the new values.
            Common.FireActionOnUI(() =>
            {
                Attenuation = new LimitedDouble
                {
                    LowerBound = attenuationLowerBound,
                    UpperBound = attenuationUpperBound,
                    Value = attenuation
                };
            }, DispatcherPriority.Normal);

            // No change when value and bounds match and the quick list already has entries; an
            // empty list always counts as a change.
            if (Attenuation.LowerBound == attenuationLowerBound && Attenuation.UpperBound == attenuationUpperBound && Attenuation.Value == attenuation && Attenuations.Count > 0) return retVal;
            retVal = true;

            if (!sendSettingsToGUI) return retVal;
            // First fill: 3 and 10 dB presets plus the current value if it is neither. Example:
            // current 0 gives [3, 10, 0]; current 3 gives [3, 10].
            if (Attenuations.Count == 0)
            {
                var valueInAttenuationsExists = false;
                var Attenuation3 = new LimitedDouble
                {
                    LowerBound = attenuationLowerBound,
                    UpperBound = attenuationUpperBound,
                    Value = 3
                };
                if (Attenuation3.Value == Attenuation.Value)
                {
                    valueInAttenuationsExists = true;
                }
                var Attenuation10 = new LimitedDouble
                {
                    LowerBound = attenuationLowerBound,
                    UpperBound = attenuationUpperBound,
                    Value = 10
                };
                if (Attenuation10.Value == Attenuation.Value)
                {
                    valueInAttenuationsExists = true;
                }
                if (!valueInAttenuationsExists)
                {
                    Common.FireActionOnUI(() =>
                    {
                        var AttenuationValue = new LimitedDouble
                        {
                            LowerBound = attenuationLowerBound,
                            UpperBound = attenuationUpperBound,
                            Value = Attenuation.Value
                        };
                        Attenuations.Clear();
                        Attenuations.Add(Attenuation3);
                        Attenuations.Add(Attenuation10);
                        Attenuations.Add(AttenuationValue);
                    }, DispatcherPriority.Normal);
                }
                else
                {
                    Common.FireActionOnUI(() =>
                    {
                        Attenuations.Clear();
                        Attenuations.Add(Attenuation3);
                        Attenuations.Add(Attenuation10);
                    }, DispatcherPriority.Normal);
                }

            }

            // The read-back is posted again after the list is built.
            Common.FireActionOnUI(() =>
            {
                Attenuation = new LimitedDouble
                {
                    LowerBound = attenuationLowerBound,
                    UpperBound = attenuationUpperBound,
                    Value = attenuation
                };
            }, DispatcherPriority.Normal);

            return retVal;
        }

        /// <summary>Called by the Attenuation setter. Sets the current attenuation of the sensor.</summary>
        /// <param name="attenuation">Attenuation value that should be set.</param>
        public virtual void SetAttenuation(double attenuation)
        {
            // The device write is queued and addresses this sensor's ChannelIndex.
            Attenuation.Value = attenuation;
            // Compute ranges scale with attenuation, so the queued lambda clears them before
            // writing and re-reading.
            PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    logger.SaveOnLogfile("Set attenuation: " + attenuation.ToString());
                    MeasurementValueRangesForCompute.Clear();
                    device?.setAttenuation(attenuation, ChannelIndex);
                    updateSettings();
                });
        }
        #region HELPERS

    

        protected virtual void AddDataToHelperList(double measVal)
        {
            // An invalidation clears both lists and drops the incoming sample; the flag is reset
            // so the next sample is stored.
            if (!areHelperListValid)
            {
                MainHelperList.Clear();
                SubHelperList.Clear();
                areHelperListValid = true;
                return;
            }

            // While selected and collecting, a sample's timestamp is startTimer plus stopwatch
            // time; e.g. 1500.25 ms elapsed gives startTimer + 1.50025 s.
            if (PowerMeter.Selected && PowerMeter.CollectData)
            {
                // When both lists are empty, the time base restarts, so the first sample sits at
                // offset zero.
                if (MainHelperList.Count == 0 && SubHelperList.Count == 0)
                {
                    startTimer = DateTime.Now;
                    presicionTimer.Restart();
                }
                // The volatile flag chooses the target list for each sample.
                if (useMainHelperList)
                {
                    MainHelperList.Add(new Tuple<DateTime, double>(startTimer.AddMilliseconds(presicionTimer.Elapsed.TotalMilliseconds), measVal));
                }
                else
                {
                    SubHelperList.Add(new Tuple<DateTime, double>(startTimer.AddMilliseconds(presicionTimer.Elapsed.TotalMilliseconds), measVal));
                }
                return;
            }
            // When not collecting, leftover samples are cleared once and the time base reset;
            // later calls find both lists empty and do nothing.
            if (MainHelperList.Count > 0 || SubHelperList.Count > 0)
            {
                MainHelperList.Clear();
                SubHelperList.Clear();
                startTimer = DateTime.Now;
                presicionTimer.Restart();
            }
        }

        public void ClearHelperLists()
        {

            // Only the flag is queued; the lists are emptied by the next AddDataToHelperList.
            PowerMeter.actionQueue.Enqueue(() =>
            {
               areHelperListValid = false;
            });

        }

        /// <summary>
        /// Reports whether pending invalidation has already been processed.
        /// </summary>
        public bool GetHelperListsValidity()
        {
            return areHelperListValid;
        }
        #endregion


        /// <summary>
        /// Rounds to 6 decimals: 0.12345678 becomes 123456.78, then 123457, then 0.123457.
        /// Math.Round's default sends exact ties to the even integer.
        /// </summary>
        protected double CoerceFloat(double measVal)
        {
            measVal = measVal * 1000000;
            //step 2: round to the next integral value
            measVal = Math.Round(measVal);
            //step 3: divide the result by 1000000
            return measVal / 1000000;
        }
    }
}

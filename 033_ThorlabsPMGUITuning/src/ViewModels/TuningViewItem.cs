/*
 * Holds the display state for one power meter's tuning view and refreshes it from the device's
 * sensor each time Update is called. The constructor uses the sensor's type to choose whether the
 * side readout shows a wavelength or a responsivity. Update then sets the title and measurement
 * name, and switches delta mode off when the measurement type or display mode changes. It passes
 * the reading to ComputeMeasurementUnit, either directly or through ComputeDeltaMode.
 * ComputeMeasurementUnit scales values by the unit prefix factor, formats the reading text, and
 * clamps the needle, Min and Max into the gauge range; in delta-percent mode these become
 * percentages of a stored reference. For four-quadrant sensors Update also keeps a short trail of
 * beam positions mapped onto a 1024-unit grid, and every output goes through BindableBase change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Windows.Media;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.SharedResources.Converters;

namespace Thorlabs.PMGUI.Tuning.ViewModels {
    /// <summary>
    /// One instance serves one power meter; Update and ComputeWavelengthOrResponsivityForView are
    /// called repeatedly to refresh it. State carried between calls (delta reference, running
    /// extremes, previous type and display mode) decides what each later call does.
    /// </summary>
    public class TuningViewItem : BindableBase {
        /// <summary>
        /// Set only in the constructor. It is true when the sensor is none of the listed adapter
        /// types, and then ComputeWavelengthOrResponsivityForView shows the wavelength instead of a
        /// responsivity.
        /// </summary>
        private bool isWavelength;
        private double unitNumber;
        /// <summary>
        /// Height of the trace grid; Update subtracts the scaled Y from it so larger Y positions
        /// land nearer the top.
        /// </summary>
        private const int maxSize = 1024;
        /// <summary>
        /// Non-null only while the device's sensor is a FourQuadrant. Update re-checks this on
        /// every call, and the position trail code runs only when it is set.
        /// </summary>
        private Powermeter.FourQuadrant fourQSensor = null;
        /// <summary>
        /// Half-width of the position window: 6 normally and 1 when zoomed in. Positions are
        /// clamped to plus or minus this value before they are mapped to the grid.
        /// </summary>
        int maxPixelPos;
        /// <summary>
        /// Sensor DisplayMode seen last; when Update finds a different one, delta mode is switched
        /// off.
        /// </summary>
        bool oldIDisplayMode;

      

        #region Fields

        private object source;
        private SolidColorBrush deviceColor;
        private double min;
        private double max;
        private double secondMaxValueForGUI;
        private double secondMinValueForGUI;
        private double minRange;

        private string measurementName;
        private string measurement;
        private double measurementNeedle;
        private string unitPrefix;

        private string wavelengthOrRespValue;

        private bool zoomIn = false;
        private bool deltaModeActive = false;
        private bool deltaModePercentActive;

        private string referenceValue;

        private string measurementPosX;
        private string measurementPosY;

        private bool enableTrace;
        private double orientation;

        /// <summary>
        /// Unit text appended to the side readout. The constructor sets it from the sensor type,
        /// and ComputeWavelengthOrResponsivityForView may overwrite it, e.g. with V/J for pyro
        /// adapters.
        /// </summary>
        private string wavelengthorRespUnit = "nm";
        private string triggerValueConverted;

        /// <summary>
        /// Double.MinValue marks that no reference has been captured. Update stores the first
        /// reading after delta mode turns on and restores the marker when delta mode goes off.
        /// </summary>
        private double deltaReferenceValue = Double.MinValue;
        /// <summary>
        /// Running minimum and maximum of reading minus reference. They are seeded inverted so the
        /// first delta sample replaces both, and ComputeDeltaMode only widens them.
        /// </summary>
        private double deltaReferenceMin = Double.MaxValue;
        private double deltaReferenceMax = Double.MinValue;
        /// <summary>
        /// Measurement type seen on the previous Update; a change switches both delta modes off.
        /// </summary>
        private string oldMeasurementType = string.Empty;
        #endregion

        /// <summary>
        /// Normally the PMDevice given to the constructor; Update does nothing while it holds
        /// anything else.
        /// </summary>
        public object Source {
            get { return source; }
            set {
                if (source == value)
                    return;
                source = value;
                RaisePropertyChanged("source");
            }
        }

        /// <summary>
        /// Brush built from the device's colour in the constructor.
        /// </summary>
        public SolidColorBrush DeviceColor {
            get { return deviceColor; }
            set {
                if (deviceColor == value)
                    return;
                deviceColor = value;
                RaisePropertyChanged("DeviceColor");
            }
        }

        public double Min {
            get { return min; }
            set {
                if (min == value)
                    return;
                min = value;
                RaisePropertyChanged("Min");
                // The lower padded bound is derived from Min, so its notification is raised as
                // well.
                RaisePropertyChanged("SecondMinValueForGUI");
            }
        }

        public double Max {
            get {
                return max;
            }
            set {
                if (max == value)
                    return;
                max = value;
                RaisePropertyChanged("Max");
                RaisePropertyChanged("SecondMaxValueForGUI");
            }
        }

        /// <summary>
        /// Derived from Max plus one seventy-fifth of the gauge span. Example: Max 8 with MinRange
        /// 0 and MaxRange 10 gives 8 + 10/75 ≈ 8.133.
        /// </summary>
        public double SecondMaxValueForGUI {
            get {
                return Max + (MaxRange - MinRange) / (double)75;
            }
            set {
                if (secondMaxValueForGUI == value)
                    return;
                secondMaxValueForGUI = value;
                RaisePropertyChanged("SecondMaxValueForGUI");
            }
        }

        /// <summary>
        /// Mirrors SecondMaxValueForGUI below Min: Min 2 on a 0 to 10 range gives 2 − 0.133 ≈
        /// 1.867.
        /// </summary>
        public double SecondMinValueForGUI {
            get {
                return Min - (MaxRange - MinRange) / (double)75;
            }
            set {
                if (secondMinValueForGUI == value)
                    return;
                secondMinValueForGUI = value;
                RaisePropertyChanged("SecondMinValueForGUI");
            }
        }

        /// <summary>
        /// Lower end of the gauge scale. A change here also notifies both padded bounds, because
        /// they depend on the span.
        /// </summary>
        public double MinRange {
            get { return minRange; }
            set {
                if (minRange == value)
                    return;
                minRange = value;
                RaisePropertyChanged("MinRange");
                RaisePropertyChanged("SecondMaxValueForGUI");
                RaisePropertyChanged("SecondMinValueForGUI");
            }
        }

        /// <summary>
        /// Starts at 10 so the gauge has a non-zero span before ComputeMeasurementUnit first runs.
        /// </summary>
        private double maxRange = 10;

        public double MaxRange {
            get { return maxRange; }
            set {
                if (maxRange == value)
                    return;
                maxRange = value;
                RaisePropertyChanged("MaxRange");
                RaisePropertyChanged("SecondMaxValueForGUI");
                RaisePropertyChanged("SecondMinValueForGUI");
            }
        }
        public string MeasurementName {
            get { return measurementName; }
            set {
                if (measurementName == value)
                    return;
                measurementName = value;
                RaisePropertyChanged("MeasurementName");
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment raises a notification even when the text
        /// is unchanged.
        /// </summary>
        public string Measurement {
            get { return measurement; }
            set {
                measurement = value;
                RaisePropertyChanged("Measurement");
            }
        }

        private int measurementSize = 36;

        public int MeasurementSize {
            get { return measurementSize; }
            set {
                if (measurementSize == value)
                    return;
                measurementSize = value;
                RaisePropertyChanged("MeasurementSize");
            }
        }

        public double MeasurementNeedle {
            get { return measurementNeedle; }
            set {
                if (measurementNeedle == value)
                    return;
                measurementNeedle = value;
                RaisePropertyChanged("MeasurementNeedle");
            }
        }

        /// <summary>
        /// Like Measurement, this notifies on every assignment.
        /// </summary>
        public string UnitPrefix {
            get { return unitPrefix; }
            set {
                unitPrefix = value;
                RaisePropertyChanged("UnitPrefix");
            }
        }

        private string unit = "W";

        public string Unit {
            get { return unit; }
            set {
                if (unit == value)
                    return;
                unit = value;
                RaisePropertyChanged("Unit");
            }
        }

        public string WavelengthOrRespValue {
            get { return this.wavelengthOrRespValue; }
            set {
                if (this.wavelengthOrRespValue == value)
                    return;
                this.wavelengthOrRespValue = value;
                this.RaisePropertyChanged("WavelengthOrRespValue");
            }
        }

        private string wavelengthOrRespTitle = "Wavelength:";

        public string WavelengthOrRespTitle {
            get { return this.wavelengthOrRespTitle; }
            set {
                if (this.wavelengthOrRespTitle == value)
                    return;
                this.wavelengthOrRespTitle = value;
                this.RaisePropertyChanged("WavelengthOrRespTitle");
            }
        }


        /// <summary>
        /// Besides the view, Update also sets this: on when a delta reference is captured and off
        /// when delta mode ends. It picks Update's display path and the size of the position
        /// window.
        /// </summary>
        public bool ZoomIn {
            get { return zoomIn; }
            set {
                if (zoomIn == value)
                    return;
                zoomIn = value;
                RaisePropertyChanged("ZoomIn");
            }
        }

        /// <summary>
        /// Turning delta mode on is refused when the source is a PMDevice whose current reading is
        /// NaN or infinite, because Update would take that reading as the reference. The field then
        /// stays false, but a notification is still raised so bindings re-read false. Turning the
        /// mode off, or any source that is not a PMDevice, is accepted as given.
        /// </summary>
        public bool DeltaModeActive {
            get {
                return this.deltaModeActive;
            }
            set {
                if (this.deltaModeActive == value) {
                    return;
                }
                if (value && this.Source != null && this.Source is Powermeter.PMDevice) {
                    double value_dbl = (this.Source as Powermeter.PMDevice).Sensor.MeasurementValue;
                    if (Double.IsNaN(value_dbl) || Double.IsInfinity(value_dbl)) {
                        this.deltaModeActive = false;
                    }
                    else {
                        this.deltaModeActive = value;
                    }
                }
                else {
                    this.deltaModeActive = value;
                }
                RaisePropertyChanged("DeltaModeActive");
            }
        }

        /// <summary>
        /// Matters only while delta mode is on. Update forces it off for PowerdBm readings and
        /// whenever the measurement type changes.
        /// </summary>
        public bool DeltaModePercentActive {
            get { return deltaModePercentActive; }
            set {
                if (deltaModePercentActive == value)
                    return;
                deltaModePercentActive = value;
                RaisePropertyChanged("DeltaModePercentActive");
            }
        }

        /// <summary>
        /// Set from outside to ask Update to clear the running delta minimum and maximum. Update
        /// clears the flag itself and skips the rest of that cycle.
        /// </summary>
        public bool ResetDeltaMode {
            get;
            set;
        }

        /// <summary>
        /// Text form of the captured delta reference; Update writes it only at the moment of
        /// capture.
        /// </summary>
        public string ReferenceValue {
            get { return referenceValue; }
            set {
                if (referenceValue == value)
                    return;
                referenceValue = value;
                RaisePropertyChanged("ReferenceValue");
            }
        }

        private bool deltaModeInPercentEnable = true;

        /// <summary>
        /// Recomputed on every Update: false for PowerdBm and true for any other type.
        /// </summary>
        public bool DeltaModeInPercentEnable {
            get { return deltaModeInPercentEnable; }
            set {
                if (deltaModeInPercentEnable == value)
                    return;
                deltaModeInPercentEnable = value;
                RaisePropertyChanged("DeltaModeInPercentEnable");
            }
        }


        /// <summary>
        /// Equals is used only when the stored value is non-null, so the first assignment always
        /// notifies.
        /// </summary>
        public string MeasurementPosX {
            get {
                return measurementPosX;
            }
            set {
                if (measurementPosX != null && measurementPosX.Equals(value)) {
                    return;
                }
                measurementPosX = value;
                RaisePropertyChanged("MeasurementPosX");
            }
        }

        public string MeasurementPosY {
            get {
                return measurementPosY;
            }
            set {
                if (measurementPosY != null && measurementPosY.Equals(value)) {
                    return;
                }
                measurementPosY = value;
                RaisePropertyChanged("MeasurementPosY");
            }
        }


        /// <summary>
        /// Trail of mapped beam positions, oldest first, which Update caps at 35 entries. Only the
        /// contents change; the list instance is created once in the constructor.
        /// </summary>
        public List<Tuple<int, int>> Positions {
            get;
        }

        /// <summary>
        /// Request flag: the next Update with a four-quadrant sensor clears Positions and resets
        /// this flag.
        /// </summary>
        public bool ResetTrace {
            get;
            set;
        }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool EnableTrace {
            get {
                return this.enableTrace;
            }
            set {
                this.enableTrace = value;
                this.RaisePropertyChanged("EnableTrace");
            }
        }

        /// <summary>
        /// Angle from FourQuadrant.GetOrientationAngle for the sensor's orientation, refreshed on
        /// each four-quadrant Update.
        /// </summary>
        public double Orientation {
            get {
                return orientation;
            }
            set {
                if (orientation == value) {
                    return;
                }
                orientation = value;
                RaisePropertyChanged("Orientation");
            }
        }

        /// <summary>
        /// Written only for PhotoPM103 sensors in Scope pulsed mode: the trigger level percentage
        /// applied to the maximum measurement value and then scaled by the unit prefix.
        /// </summary>
        public string TriggerValueConverted {
            get {
                return triggerValueConverted;
            }
            set {
                if (triggerValueConverted == value) {
                    return;
                }
                triggerValueConverted = value;
                RaisePropertyChanged("TriggerValueConverted");
            }
        }

        /// <summary>
        /// When this is false and the sensor is a PhotoPM103, Update looks up the pulse variants of
        /// the measurement-name resource keys.
        /// </summary>
        public Boolean CWModeIsActive { get; set; } = true;
        /// <summary>
        /// Culture used to format Measurement and TriggerValueConverted. The en-US default ignores
        /// user overrides, so the decimal separator is a point.
        /// </summary>
        public CultureInfo ActualCulture { get; set; } = new CultureInfo("en-US", false);

        /// <summary>
        /// A null power meter leaves colour, title, Source and units at their defaults, and Update
        /// then returns at once until Source is set. Otherwise the title defaults to responsivity
        /// and switches to wavelength, with unit nm, only when the sensor is none of the eight
        /// adapter types.
        /// </summary>
        public TuningViewItem(Powermeter.PMDevice powerMeter) {
            Positions = new List<Tuple<int, int>>();
            fourQSensor = null;
            if (powerMeter != null) {
                this.DeviceColor = new SolidColorBrush(powerMeter.DeviceColor);
                this.isWavelength = false;
                this.WavelengthOrRespTitle = LocalizationProvider.GetLocalizedValue("Responsivity") + ":";

                if (!(powerMeter.Sensor is Powermeter.PhotoAdapter) &&
                    !(powerMeter.Sensor is Powermeter.PhotoAdapterPM103) &&
                    !(powerMeter.Sensor is Powermeter.PyroAdapter) &&
                    !(powerMeter.Sensor is Powermeter.PyroAnalogAdapter) &&
                    !(powerMeter.Sensor is Powermeter.PyroAdapterPM103) &&
                    !(powerMeter.Sensor is Powermeter.ThermoAdapter) &&
                    !(powerMeter.Sensor is Powermeter.ThermoAdapterPM5020) &&
                    !(powerMeter.Sensor is Powermeter.FourQuadrantAdapter)) {
                    this.WavelengthOrRespTitle = LocalizationProvider.GetLocalizedValue("Wavelength") + ":";
                    this.wavelengthorRespUnit = "nm";
                    this.isWavelength = true;
                }
                else {
                    // Adapters report a responsivity whose unit depends on the adapter family:
                    // photo in mA/W, pyro in mV/J, and thermal or four-quadrant in mV/W.
                    // ComputeWavelengthOrResponsivityForView may replace this later.
                    if ((powerMeter.Sensor is Powermeter.PhotoAdapter) || (powerMeter.Sensor is Powermeter.PhotoAdapterPM103)) {
                        this.wavelengthorRespUnit = "mA/W";
                    }
                    else if ((powerMeter.Sensor is Powermeter.PyroAdapter) || (powerMeter.Sensor is Powermeter.PyroAnalogAdapter || powerMeter.Sensor is Powermeter.PyroAdapterPM103)) {
                        this.wavelengthorRespUnit = "mV/J";
                    }
                    else if ((powerMeter.Sensor is Powermeter.ThermoAdapter) ||
                             (powerMeter.Sensor is Powermeter.ThermoAdapterPM5020) ||
                             (powerMeter.Sensor is Powermeter.FourQuadrantAdapter)) {
                        this.wavelengthorRespUnit = "mV/W";
                    }
                }
                this.Source = powerMeter;
                // The display mode is captured here so the first Update does not treat it as a
                // change and drop delta mode.
                if (powerMeter.Sensor is Powermeter.FourQuadrant) {
                    fourQSensor = powerMeter.Sensor as Powermeter.FourQuadrant;
                    maxPixelPos = 6;
                    if (this.ZoomIn) {
                        maxPixelPos = 1;
                    }
                    this.oldIDisplayMode = powerMeter.Sensor.DisplayMode;
                }
            }
        }
        /// <summary>
        /// Expected to run once per refresh cycle. It returns early when a delta reference is
        /// captured, when that reference is rejected, or when ResetDeltaMode is pending; in those
        /// cycles neither the reading nor the position trail is refreshed.
        /// </summary>
        public void Update() {
            if (!(Source is Powermeter.PMDevice powerMeter)) {
                return;
            }
            if (powerMeter.Sensor is Powermeter.FourQuadrant) {
                // When a different four-quadrant sensor object appears, its display mode is
                // adopted without a reset, so swapping sensors does not on its own turn delta mode
                // off.
                if (fourQSensor != powerMeter.Sensor) {
                    this.oldIDisplayMode = powerMeter.Sensor.DisplayMode;
                }
                fourQSensor = powerMeter.Sensor as Powermeter.FourQuadrant;
                maxPixelPos = 6;
                if (this.ZoomIn) {
                    maxPixelPos = 1;
                }
            }
            else {
                fourQSensor = null;
            }
            // The title is recomputed on every call, defaulting to wavelength and switching to
            // responsivity for adapters. This follows sensor swaps, unlike isWavelength, which is
            // set only in the constructor.
            this.WavelengthOrRespTitle = LocalizationProvider.GetLocalizedValue("Wavelength") + ":";
            if ((Source != null) &&
            (Source is Powermeter.PMDevice) &&
            ((Source as Powermeter.PMDevice).Sensor is Powermeter.PhotoAdapter
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.PhotoAdapterPM103
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.PyroAdapter
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.PyroAnalogAdapter
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.PyroAdapterPM103
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.ThermoAdapter
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.ThermoAdapterPM5020
            || (Source as Powermeter.PMDevice).Sensor is Powermeter.FourQuadrantAdapter)) {
                this.WavelengthOrRespTitle = LocalizationProvider.GetLocalizedValue("Responsivity") + ":";
            }
            // Resource keys are built by prefixing the measurement type, e.g. PowerdBm becomes
            // DeltaPowerdBm in delta mode. A PhotoPM103 outside CW mode uses PulsePowerdBm or
            // DeltaPulsePowerdBm instead.
            if (!deltaModeActive) {
                if ((powerMeter is object) && powerMeter.Sensor is Powermeter.PhotoPM103 && !CWModeIsActive) {
                    MeasurementName = LocalizationProvider.GetLocalizedValue("Pulse" + powerMeter.Sensor.MeasurementType);
                }
                else {
                    MeasurementName = LocalizationProvider.GetLocalizedValue(powerMeter.Sensor.MeasurementType);
                }
            }
            else {
                if ((powerMeter is object) && powerMeter.Sensor is Powermeter.PhotoPM103 && !CWModeIsActive) {
                    MeasurementName = LocalizationProvider.GetLocalizedValue("DeltaPulse" + powerMeter.Sensor.MeasurementType);
                }
                else {
                    MeasurementName = LocalizationProvider.GetLocalizedValue("Delta" + powerMeter.Sensor.MeasurementType);
                }
            }

            double measurementValue = powerMeter.Sensor.MeasurementValue;
            // Factor for the prefix chosen from the sensor's maximum value and unit; here it is
            // used to show the delta reference in the same prefixed unit as the gauge.
            double needleFactor = MathRanges.GetFactorFromPrefix(MathRanges.ComputeMeasurementUnitPrefix(powerMeter.Sensor.MeasurementValueMax, powerMeter.Sensor.MeasurementUnit));

            // The stored reference was taken in the old quantity, so both delta flags are cleared
            // before anything else reads them.
            if (oldMeasurementType != powerMeter.Sensor.MeasurementType) {
                this.DeltaModeActive = false;
                this.DeltaModePercentActive = false;
                oldMeasurementType = powerMeter.Sensor.MeasurementType;
            }
            // Percent deltas are not offered for dBm readings, and for any other type the option
            // is re-enabled.
            if (powerMeter.Sensor.MeasurementType.Equals("PowerdBm")) {
                DeltaModePercentActive = false;
                DeltaModeInPercentEnable = false;
            }
            else {
                DeltaModeInPercentEnable = true;
            }
            if (powerMeter.Sensor.DisplayMode != oldIDisplayMode) {
                oldIDisplayMode = powerMeter.Sensor.DisplayMode;
                this.DeltaModeActive = false;
            }
            // First cycle after delta mode turns on: the current reading becomes the reference,
            // and zoom is forced on so later cycles take the ComputeDeltaMode path. Example:
            // reference 0.0025 with factor 1000 and Unit mW is shown as 2.50 mW in the current
            // culture's number format.
            if (deltaModeActive && deltaReferenceValue == Double.MinValue) {
                deltaReferenceValue = powerMeter.Sensor.MeasurementValue;
                // A non-finite reference is rejected by switching delta mode off and ending the
                // cycle. On the next Update the reference no longer equals the marker, so it is
                // reset there.
                if (Double.IsNaN(deltaReferenceValue) || Double.IsInfinity(deltaReferenceValue)) {
                    this.DeltaModeActive = false;
                    return;
                }
                ReferenceValue = (deltaReferenceValue * needleFactor).ToString("0.00") + " " + unit;
                ZoomIn = true;
                return;
            }
            else if (!deltaModeActive && deltaReferenceValue != Double.MinValue) {
                // Delta mode ended after a reference was taken, so the markers and the inverted
                // extremes are restored and zoom is turned off.
                deltaReferenceValue = Double.MinValue;
                deltaReferenceMin = Double.MaxValue;
                deltaReferenceMax = Double.MinValue;
                ZoomIn = false;
            }

            // A reset keeps the reference but restarts the min/max tracking; the cycle ends so the
            // next call begins filling them afresh.
            if (ResetDeltaMode && deltaModeActive) {
                deltaReferenceMin = Double.MaxValue;
                deltaReferenceMax = Double.MinValue;
                ResetDeltaMode = false;
                return;
            }

            unitNumber = powerMeter.Sensor.MeasurementValueMax * needleFactor;

            // There are three display paths. Zoomed normal mode scales to the sensor's
            // OverallMinimum and OverallMaximum. Zoomed delta mode goes through ComputeDeltaMode.
            // Otherwise the scale uses MeasurementValueMin and MeasurementValueMax, with the
            // overall extremes as the Min/Max marks. Delta mode without zoom also takes this last
            // path, and percent mode still divides by the reference there.
            if (this.zoomIn && !this.deltaModeActive) {
                ComputeMeasurementUnit(powerMeter, powerMeter.Sensor.OverallMaximum, measurementValue, powerMeter.Sensor.OverallMinimum, powerMeter.Sensor.OverallMaximum, powerMeter.Sensor.OverallMinimum, powerMeter.Sensor.OverallMaximum);
            }
            else if (this.zoomIn && deltaModeActive) {
                ComputeDeltaMode(powerMeter, measurementValue);
            }
            else {
                ComputeMeasurementUnit(powerMeter, powerMeter.Sensor.MeasurementValueMax, measurementValue, powerMeter.Sensor.MeasurementValueMin, powerMeter.Sensor.MeasurementValueMax, powerMeter.Sensor.OverallMinimum, powerMeter.Sensor.OverallMaximum);
            }
            if (fourQSensor != null) {
                // Both position readouts are rounded and printed with the same number of decimals,
                // e.g. 2 decimals turn 0.1234 into 0.12.
                int resolution = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, 99, 3);
                var PosX = fourQSensor.PosXMeasurementValue.Value;
                var PosY = fourQSensor.PosYMeasurementValue.Value;

                MeasurementPosX = Math.Round(PosX, resolution).ToString("F" + resolution);
                MeasurementPosY = Math.Round(PosY, resolution).ToString("F" + resolution);
                // A zoom change rescales the window, so points recorded at the old scale are
                // dropped.
                if (ZoomIn && maxPixelPos != 1) {
                    maxPixelPos = 1;
                    Positions.Clear();
                }
                else if (!ZoomIn && maxPixelPos == 1) {
                    maxPixelPos = 6;
                    Positions.Clear();
                }

                if (ResetTrace) {
                    Positions.Clear();
                    ResetTrace = false;
                }


                // Positions are clamped to plus or minus maxPixelPos so points outside the window
                // stick to its edge instead of leaving the grid.
                if (PosX > maxPixelPos) {
                    PosX = maxPixelPos;
                }

                if (PosY > maxPixelPos) {
                    PosY = maxPixelPos;
                }
                if (PosX < maxPixelPos * (-1)) {
                    PosX = maxPixelPos * (-1);
                }
                if (PosY < maxPixelPos * (-1)) {
                    PosY = maxPixelPos * (-1);
                }

                // Maps −maxPixelPos..+maxPixelPos onto 0..1024 and flips Y. With maxPixelPos 6,
                // PosX 3 gives (3+6)/12·1024 = 768, and PosY 3 gives 1024 − 768 = 256.
                var x = (int)(Normalize(PosX, maxPixelPos * (-1), maxPixelPos) * 1024);
                var yNormalized = Normalize(PosY, maxPixelPos * (-1), maxPixelPos);
                var y = maxSize - (int)(yNormalized * 1024);

                Positions.Add(new Tuple<int, int>(x, y));
                // Keeps only the 35 newest points, dropping the oldest first.
                if (Positions.Count > 35)
                    Positions.RemoveAt(0);

                Orientation = Powermeter.FourQuadrant.GetOrientationAngle(fourQSensor.Orientation);
            }
        }

        /// <summary>
        /// Returns the fraction of the way from min to max. With Update's clamping and min below
        /// max, the result stays within 0 to 1.
        /// </summary>
        private static double Normalize(double value, double min, double max) {
            return Math.Abs((value - min) / (max - min));
        }

        /// <summary>
        /// Takes values in base units. It chooses a prefix from the sensor's maximum, multiplies
        /// every input by that prefix's factor, and writes Measurement, the needle, Min, Max,
        /// MinRange, MaxRange and Unit. It is also called through ComputeDeltaMode, where
        /// actualValue already has the reference subtracted.
        /// </summary>
        public void ComputeMeasurementUnit(Powermeter.PMDevice powerMeter, double referenceUnitValue, double actualValue, double minRange, double maxRange, double actualMin, double actualMax) {
            this.UnitPrefix = MathRanges.ComputeMeasurementUnitPrefix(powerMeter.Sensor.MeasurementValueMax, powerMeter.Sensor.MeasurementUnit);
            double factor = MathRanges.GetFactorFromPrefix(this.UnitPrefix);
            double needleValue = 0;
            // Non-finite readings put the needle at an end of the scale: +∞ at the maximum, and −∞
            // or NaN at the minimum. The reading text still uses the raw value and goes through
            // InfinityToOutOfRange.
            if (Double.IsPositiveInfinity(actualValue)) {
                needleValue = powerMeter.Sensor.MeasurementValueMax * factor;
            }
            else if (Double.IsNegativeInfinity(actualValue)) {
                needleValue = powerMeter.Sensor.MeasurementValueMin * factor;
            }
            else if (Double.IsNaN(actualValue)) {
                needleValue = powerMeter.Sensor.MeasurementValueMin * factor;
            }
            else {
                needleValue = actualValue * factor;
            }

            double factorizedMeasurement = actualValue * factor;
            // Infinite bounds fall back to the sensor's measurement limits, so the scale always
            // has finite ends.
            minRange = Double.IsInfinity(minRange) ? powerMeter.Sensor.MeasurementValueMin * factor : minRange * factor;
            maxRange = Double.IsInfinity(maxRange) ? powerMeter.Sensor.MeasurementValueMax * factor : maxRange * factor;
            actualMin = Double.IsInfinity(actualMin) ? powerMeter.Sensor.MeasurementValueMin * factor : actualMin * factor;
            actualMax = Double.IsInfinity(actualMax) ? powerMeter.Sensor.MeasurementValueMax * factor : actualMax * factor;
            string korrectUnit = this.UnitPrefix + powerMeter.Sensor.MeasurementUnit;

            // Percent view: each value becomes value × 100 / reference. Example: a scaled reading
            // of 3 against a scaled reference of 2 gives 150.
            if (deltaModeActive && deltaModePercentActive) {
                // Defaults to three decimals, refined from the numeric part of the range key
                // before its first space when that part parses. Any failure keeps three.
                int resolution = 3;
                try {
                    double tmpValue = 0;
                    if (powerMeter.Sensor.MeasurementValueRange is not null && !string.IsNullOrEmpty(powerMeter.Sensor.MeasurementValueRange.Key)) {
                        string[] splitMeasurmentValueRangeKey = powerMeter.Sensor.MeasurementValueRange.Key.Split(' ');
                        if (splitMeasurmentValueRangeKey is not null && double.TryParse(splitMeasurmentValueRangeKey[0], out tmpValue)) {
                            resolution = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, tmpValue, 3);
                        }
                    }
                } catch { }

                // The reference is scaled by the same factor, so the percentage does not depend on
                // the prefix.
                double deltaMeasRefValue = this.deltaReferenceValue * factor;

                double tmpMeasVal = 0;
                try {
                    // A zero reference gives an infinite or NaN quotient, not an exception, and
                    // that result goes through InfinityToOutOfRange.
                    tmpMeasVal = Math.Round((factorizedMeasurement * 100) / deltaMeasRefValue, resolution);
                    this.Measurement = OutOfRangeConverter.InfinityToOutOfRange(tmpMeasVal.ToString("F" + resolution, ActualCulture));
                }
                catch { 
                    tmpMeasVal = Math.Round((factorizedMeasurement * 100) / double.Epsilon, resolution);
                    this.Measurement = OutOfRangeConverter.InfinityToOutOfRange(tmpMeasVal.ToString("F" + resolution, ActualCulture));
                }
                // Scope mode also shows the trigger threshold: TriggerLevel is a percentage of the
                // maximum, so 50 with maximum 0.002 gives 0.001 before prefix scaling.
                if (powerMeter.Sensor is Powermeter.PhotoPM103 && (powerMeter.Sensor as Powermeter.PhotoPM103).PulsedMode == Powermeter.PM103PhotoState.Scope) {
                    var temp = (powerMeter.Sensor as Powermeter.PhotoPM103);
                     double TriggerValueConvertedVal = temp.MeasurementValueMax * (temp.TriggerLevel.Value/100);
                     tmpMeasVal = Math.Round((TriggerValueConvertedVal * factor), resolution);
                     TriggerValueConverted = OutOfRangeConverter.InfinityToOutOfRange(tmpMeasVal.ToString("F" + resolution, ActualCulture));
                }

                // The needle is clamped to the range before conversion. Clamped ends use Ceiling
                // or Floor, matching MinRange and MaxRange below, so a clamped value lands exactly
                // on a scale end.
                if (needleValue <= maxRange && needleValue >= minRange) {
                    MeasurementNeedle = Math.Round((needleValue*100) / deltaMeasRefValue,  2);
                }
                else if (needleValue > maxRange) {
                    MeasurementNeedle = Math.Ceiling((maxRange*100) / deltaMeasRefValue);
                }
                else {
                    MeasurementNeedle = Math.Floor((minRange*100) / deltaMeasRefValue);
                }
                // Min and Max follow the same clamp rule as the needle, and values inside the
                // range keep full precision.
                if (actualMin <= maxRange && actualMin >= minRange) {
                    Min = (actualMin * 100) / deltaMeasRefValue;
                }
                else if (actualMin > maxRange) {
                    Min = Math.Ceiling((maxRange*100) / deltaMeasRefValue);
                }
                else {
                    Min = Math.Floor((minRange*100) / deltaMeasRefValue);
                }
                if (actualMax <= maxRange && actualMax >= minRange) {
                    Max = (actualMax*100) / deltaMeasRefValue;
                }
                else if (actualMax > maxRange) {
                    Max = Math.Ceiling((maxRange*100) / deltaMeasRefValue);
                }
                else {
                    Max = Math.Floor((minRange*100) / deltaMeasRefValue);
                }
                // Scale ends are rounded outward to whole percents, e.g. 97.3..104.6 becomes
                // 97..105.
                this.MinRange = Math.Floor((minRange * 100) / deltaMeasRefValue);
                this.MaxRange = Math.Ceiling((maxRange * 100) / deltaMeasRefValue);
                this.Unit = "%";
            }
            else
            {
                // Same resolution lookup as in the percent branch.
                int resolution = 3;
                try {
                    double tmpValue = 0;
                    if (powerMeter.Sensor.MeasurementValueRange is not null && !string.IsNullOrEmpty(powerMeter.Sensor.MeasurementValueRange.Key)) {
                        string[] splitMeasurmentValueRangeKey = powerMeter.Sensor.MeasurementValueRange.Key.Split(' ');
                        if (splitMeasurmentValueRangeKey is not null && double.TryParse(splitMeasurmentValueRangeKey[0], out tmpValue)) {
                            resolution = ResolutionConverter.GetResolution(powerMeter.Sensor.Resolution, tmpValue, 3);
                        }
                    }
                } catch { }
                // Normal view: the scaled reading is rounded to the resolution and printed in
                // ActualCulture, e.g. 4.2 with three decimals becomes 4.200.
                double tmpMeasVal = Math.Round(factorizedMeasurement, resolution);
                this.Measurement = OutOfRangeConverter.InfinityToOutOfRange(tmpMeasVal.ToString("F" + resolution, ActualCulture));
                if (powerMeter.Sensor is Powermeter.PhotoPM103 && (powerMeter.Sensor as Powermeter.PhotoPM103).PulsedMode == Powermeter.PM103PhotoState.Scope) {
                    var temp = (powerMeter.Sensor as Powermeter.PhotoPM103);
                    double TriggerValueConvertedVal = temp.MeasurementValueMax * (temp.TriggerLevel.Value / 100);
                    tmpMeasVal = Math.Round((TriggerValueConvertedVal * factor), resolution);
                    TriggerValueConverted = OutOfRangeConverter.InfinityToOutOfRange(tmpMeasVal.ToString("F" + resolution, ActualCulture));
                }

                // The needle stays at two decimals inside the range; outside it, the needle snaps
                // to the outward-rounded scale end.
                if (needleValue <= maxRange && needleValue >= minRange) {
                    MeasurementNeedle = Math.Round(needleValue, 2);
                }
                else if (needleValue > maxRange) {
                    MeasurementNeedle = Math.Ceiling(maxRange);
                }
                else {
                    MeasurementNeedle = Math.Floor(minRange);
                }
                // Min and Max keep their exact scaled value when inside the range, or snap to the
                // rounded scale end otherwise.
                if (actualMin <= maxRange && actualMin >= minRange) {
                    Min = actualMin;
                }
                else if (actualMin > maxRange) {
                    Min = Math.Ceiling(maxRange);
                }
                else {
                    Min = Math.Floor(minRange);
                }
                if (actualMax <= maxRange && actualMax >= minRange) {
                    Max = actualMax;
                }
                else if (actualMax > maxRange) {
                    Max = Math.Ceiling(maxRange);
                }
                else {
                    Max = Math.Floor(minRange);
                }
                // Scale ends become whole numbers rounded outward, e.g. 0.4..9.6 becomes 0..10.
                this.MinRange = Math.Floor(minRange);
                this.MaxRange = Math.Ceiling(maxRange);
                // A dBm difference is a ratio, so delta mode relabels dBm as dB; any other unit is
                // shown as prefix plus sensor unit.
                this.Unit = (korrectUnit.Equals("dBm") && this.deltaModeActive) ? "dB" : korrectUnit;
            }
        }



        /// <summary>
        /// Subtracts the reference and tracks the extreme deltas seen, then gives
        /// ComputeMeasurementUnit a range symmetric about zero, sized by the larger absolute
        /// extreme. Example: deltas of −0.3 and then +0.2 keep min −0.3 and max +0.2, so the range
        /// becomes −0.3..+0.3. When delta mode is off, both range bounds stay 0.
        /// </summary>
        public void ComputeDeltaMode(Powermeter.PMDevice powerMeter, double actualValue) {
            double currentMinRange = 0;
            double currentMaxRange = 0;
            if (deltaModeActive) {
                actualValue -= deltaReferenceValue;
                if (deltaReferenceMin > actualValue) {
                    deltaReferenceMin = actualValue;
                }
                if (deltaReferenceMax < actualValue) {
                    deltaReferenceMax = actualValue;
                }
                if (Math.Abs(deltaReferenceMin) >= Math.Abs(deltaReferenceMax)) {
                    currentMaxRange = Math.Abs(deltaReferenceMin);
                    currentMinRange = Math.Abs(deltaReferenceMin) * (-1);
                }
                else {
                    currentMaxRange = Math.Abs(deltaReferenceMax);
                    currentMinRange = Math.Abs(deltaReferenceMax) * (-1);
                }
            }
            ComputeMeasurementUnit(powerMeter, currentMaxRange, actualValue, currentMinRange, currentMaxRange, deltaReferenceMin, deltaReferenceMax);
        }

        /// <summary>
        /// Fills the side readout. Wavelength sensors show a whole number in nm. Adapters show
        /// their stored responsivity: photo and thermal values are multiplied by 1000 into mA/W or
        /// mV/W, and pyro values stay unscaled in V/J. A wavelength sensor with a null Wavelength
        /// falls through to the adapter checks.
        /// </summary>
        public void ComputeWavelengthOrResponsivityForView(Powermeter.PMDevice powerMeter) {
            if (isWavelength && powerMeter.Sensor.Wavelength != null) {
                var converter = powerMeter.Sensor.Wavelength.Value;
                WavelengthOrRespValue = converter.ToString("0") + " " + wavelengthorRespUnit;
            }
            else {
                // When no branch matches, the readout shows 0.0 with whichever unit the field last
                // held.
                var wavelengthValue = "0.0";
                if (powerMeter.Sensor is Powermeter.PhotoAdapter &&
                    (powerMeter.Sensor as Powermeter.PhotoAdapter).PhotodiodeResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.PhotoAdapter).PhotodiodeResponsivity.Value * 1000;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "mA/W";
                }
                else if (powerMeter.Sensor is Powermeter.PhotoAdapterPM103 &&
                         (powerMeter.Sensor as Powermeter.PhotoAdapterPM103).PhotodiodeResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.PhotoAdapterPM103).PhotodiodeResponsivity.Value * 1000;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "mA/W";
                }
                else if (powerMeter.Sensor is Powermeter.PyroAdapter &&
                         (powerMeter.Sensor as Powermeter.PyroAdapter).PyrosensorResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.PyroAdapter).PyrosensorResponsivity.Value;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "V/J";
                }
                else if (powerMeter.Sensor is Powermeter.PyroAnalogAdapter &&
                         (powerMeter.Sensor as Powermeter.PyroAnalogAdapter).PyrosensorResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.PyroAnalogAdapter).PyrosensorResponsivity.Value;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "V/J";
                }
                else if (powerMeter.Sensor is Powermeter.PyroAdapterPM103 &&
                         (powerMeter.Sensor as Powermeter.PyroAdapterPM103).PyrosensorResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.PyroAdapterPM103).PyrosensorResponsivity.Value;
                    // PyroAdapterPM103 is the only case printed with two decimals.
                    wavelengthValue = converter.ToString($"0.00");
                    this.wavelengthorRespUnit = "V/J";
                }
                else if (powerMeter.Sensor is Powermeter.ThermoAdapter &&
                         (powerMeter.Sensor as Powermeter.ThermoAdapter).ThermopileResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.ThermoAdapter).ThermopileResponsivity.Value * 1000;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "mV/W";
                }
                else if (powerMeter.Sensor is Powermeter.ThermoAdapterPM5020 &&
                         (powerMeter.Sensor as Powermeter.ThermoAdapterPM5020).ThermopileResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.ThermoAdapterPM5020).ThermopileResponsivity.Value * 1000;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "mV/W";
                }
                else if (powerMeter.Sensor is Powermeter.FourQuadrantAdapter &&
                        (powerMeter.Sensor as Powermeter.FourQuadrantAdapter).ThermopileResponsivity != null) {
                    var converter = (powerMeter.Sensor as Powermeter.FourQuadrantAdapter).ThermopileResponsivity.Value * 1000;
                    wavelengthValue = converter.ToString($"0.0");
                    this.wavelengthorRespUnit = "mV/W";
                }
                // The unit is read from the field, so a matched branch's unit takes effect here
                // and stays for later calls.
                WavelengthOrRespValue = wavelengthValue + " " + wavelengthorRespUnit;
            }
        }
    }
}

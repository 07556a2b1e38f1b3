/*
 * Converts optical quantities for a calculator view. MathRanges picks an SI prefix letter for a
 * magnitude and maps a prefix letter back to a scale factor. UnitConverterViewModel exposes
 * bindable values that raise change notifications only when a value actually changes. Its two
 * run-calculation methods parse the text fields with '.' as decimal separator, clamp and reformat
 * oversized input, and convert between optical power and photons per second using the wavelength
 * in nanometres, Planck's constant and the speed of light. The photon-to-power direction uses
 * MathRanges to choose the power unit it selects.
 */
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Thorlabs.LaserCalculator.ViewModels
{
    public static class MathRanges
    {
        /// <summary>
        /// Each value is the reciprocal of the prefix's scale, so multiplying a base-unit value by
        /// it gives the prefixed amount: 0.002 W × 1e3 (Milli) = 2 mW.
        /// </summary>
        public static Dictionary<string, double> UnitPrefixes = new Dictionary<string, double>()
        { {"Giga",1e-9},{"Mega",1e-6},{"Kilo",1e-3},{"None",1},{"Milli",1e3},{"Micro",1e6},{"Nano",1e9},{"Pico",1e12}};

        public static readonly string GigaPrefix = "G";
        public static readonly string MegaPrefix = "M";
        public static readonly string KiloPrefix = "k";
        public static readonly string MilliPrefix = "m";
        public static readonly string MicroPrefix = "\u00B5"; //µ
        public static readonly string NanoPrefix = "n";
        public static readonly string PicoPrefix = "p";

        /// <summary>
        /// Returns no prefix for dBm, %, anything containing a.u., and mm, all compared after
        /// lowercasing, so MM also matches; unit must not be null. Otherwise the prefix comes from
        /// the magnitude, and each band includes its lower bound: 1000 gives k, 999.9 gives none,
        /// and -0.005 gives m.
        /// </summary>
        public static string ComputeMeasurementUnitPrefix(double referenceUnitValue, string unit)
        {
            if (unit.ToLower().Equals("dbm") || unit.ToLower().Equals("%") || unit.ToLower().Equals("a.u.") || unit.ToLower().Contains("a.u.") || unit.ToLower().Equals("mm"))
            {
                return string.Empty;
            }
            double absValue = Math.Abs(referenceUnitValue);

            if (double.IsInfinity(absValue))
            {
                return string.Empty;
            }

            if (absValue >= 1E9)
            {
                return GigaPrefix;
            }
            if (absValue < 1E9 && absValue >= 1E6)
            {
                return MegaPrefix;
            }
            if (absValue < 1E6 && absValue >= 1E3)
            {
                return KiloPrefix;
            }
            if (absValue < 1E3 && absValue >= 1)
            {
                return string.Empty;
            }
            if (absValue < 1 && absValue >= 1E-3)
            {
                return MilliPrefix;
            }
            if (absValue < 1E-3 && absValue >= 1E-6)
            {
                return MicroPrefix;
            }
            if (absValue < 1E-6 && absValue >= 1E-9)
            {
                return NanoPrefix;
            }
            // Zero misses every band, and so does NaN because every comparison with NaN is false;
            // both fall through to an empty prefix.
            if (absValue < 1E-9 && absValue > 0)
            {
                return PicoPrefix;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only scales down. Magnitudes of 1 or more get no prefix, and everything below 1e-6 stops
        /// at nano, so 5e-12 still yields n. Infinity, zero and NaN give an empty string.
        /// </summary>
        public static string ComputeMeasurementUnitPrefixFromUnitToNano(double referenceUnitValue)
        {
            double absValue = Math.Abs(referenceUnitValue);

            if (double.IsInfinity(absValue))
            {
                return string.Empty;
            }

            if (absValue >= 1)
            {
                return string.Empty;
            }
            if (absValue < 1 && absValue >= 1E-3)
            {
                return MilliPrefix;
            }
            if (absValue < 1E-3 && absValue >= 1E-6)
            {
                return MicroPrefix;
            }
            if (absValue < 1E-6 && absValue > 0)
            {
                return NanoPrefix;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same bands as the nano variant and adds pico below 1e-9.
        /// RunCalculationPhotonFluxToPower uses it to choose a power unit.
        /// </summary>
        public static string ComputeMeasurementUnitPrefixFromUnitToPico(double referenceUnitValue)
        {
            double absValue = Math.Abs(referenceUnitValue);

            if (double.IsInfinity(absValue))
            {
                return string.Empty;
            }

            if (absValue >= 1)
            {
                return string.Empty;
            }
            if (absValue < 1 && absValue >= 1E-3)
            {
                return MilliPrefix;
            }
            if (absValue < 1E-3 && absValue >= 1E-6)
            {
                return MicroPrefix;
            }
            if (absValue < 1E-6 && absValue >= 1E-9)
            {
                return NanoPrefix;
            }
            if (absValue < 1E-9 && absValue > 0)
            {
                return PicoPrefix;
            }
            return string.Empty;
        }

        /// <summary>
        /// Inverse of the prefix methods. Matching is ordinal and case-sensitive, so m is milli and
        /// M is mega; null, empty and unknown letters such as K all give 1.
        /// </summary>
        public static double GetFactorFromPrefix(string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                return UnitPrefixes["None"];
            }

            if (prefix.Equals(GigaPrefix))
            {
                return UnitPrefixes["Giga"];
            }
            if (prefix.Equals(MegaPrefix))
            {
                return UnitPrefixes["Mega"];
            }
            if (prefix.Equals(KiloPrefix))
            {
                return UnitPrefixes["Kilo"];
            }
            if (prefix.Equals(MilliPrefix))
            {
                return UnitPrefixes["Milli"];
            }
            if (prefix.Equals(MicroPrefix))
            {
                return UnitPrefixes["Micro"];
            }
            if (prefix.Equals(NanoPrefix))
            {
                return UnitPrefixes["Nano"];
            }
            if (prefix.Equals(PicoPrefix))
            {
                return UnitPrefixes["Pico"];
            }

            return UnitPrefixes["None"];
        }
    }

    public class UnitConverterViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Parsing always expects '.' whatever the current culture. NumberStyles.Float does not
        /// allow thousands separators, so TryParse fails on "1,5" and the parse methods return 0.
        /// </summary>
        private NumberFormatInfo numbInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

        private ILoggerFacade logger;
        /// <summary>
        /// 1 cm is 1e7 nm, so a wavenumber in cm⁻¹ equals 1e7 divided by the wavelength in nm.
        /// </summary>
        public double NanometerInCentimeter = 1E7; //cm / nm
        /// <summary>
        /// Equals c divided by 1e12 Hz, which is the vacuum wavelength in metres of a 1 THz wave.
        /// </summary>
        public double OneTeraherztInMeter { get; } = 0.000299792458; //m;
        public double OneTeraherztIneV { get; } = 0.004135665538536; //eV
        public double NanoFactor { get; } = 1E9;
        public double ConstantC { get; } = 2.99792458e8; //m/s
        public double ConstantH { get; } = 6.62607015E-34; //Js
        public List<Tuple<String, Double>> PowerUnits { get; } = new List<Tuple<string, double>>()
        { new Tuple<string, double>("pW", 1e-12),new Tuple<string, double>("nW", 1e-9),new Tuple<string, double>("µW", 1e-6),new Tuple<string, double>("mW", 1e-3),new Tuple<string, double>("W", 1.0) };
        /// <summary>
        /// Each pair is a label and the watts in one unit. SelectedPowerIndex2 indexes this list
        /// when parsing and is set from it in the reverse calculation, so the order matters and
        /// each label must be a prefix letter plus W.
        /// </summary>
        public List<Tuple<String, Double>> PowerUnits2 { get; } = new List<Tuple<string, double>>()
        { new Tuple<string, double>("pW", 1e-12),new Tuple<string, double>("nW", 1e-9),new Tuple<string, double>("µW", 1e-6),new Tuple<string, double>("mW", 1e-3),new Tuple<string, double>("W", 1.0) };

        private int selectedPowerIndex = 3; //mW
        private int selectedPowerIndex2 = 4; //W
        private double powerInWatt;
        private double powerIndBm;
        private double wavelengthNanometer;
        private double wavelengthMicrometer;
        private double wavelengthCentimeterInvert;
        private double wavelengthTerahertz;
        private double wavelengthElectronVolt;
        /// <summary>
        /// "0.0e10" parses to 0, and the calculations write it back as their reset text.
        /// </summary>
        private string powerWatt2Input = "0.0e10";
        private string photonFluxInput = "0.0e10";
        private double wavelengthNano;

        public bool LastChangedPower2 { get; set; } = true;

        /// <summary>
        /// Each setter returns early on an equal value, so bindings only hear real changes. With
        /// doubles, NaN never equals itself, so assigning NaN always notifies.
        /// </summary>
        public int SelectedPowerIndex
        {
            get { return selectedPowerIndex; }
            set
            {
                if (selectedPowerIndex == value)
                { return; }
                selectedPowerIndex = value;
                RaisePropertyChanged(nameof(SelectedPowerIndex));
            }
        }

        public double PowerInWatt
        {
            get { return powerInWatt; }
            set
            {
                if (powerInWatt == value)
                { return; }
                powerInWatt = value;
                RaisePropertyChanged(nameof(PowerInWatt));
            }
        }

        public double PowerIndBm
        {
            get { return powerIndBm; }
            set
            {
                if (powerIndBm == value)
                { return; }
                powerIndBm = value;
                RaisePropertyChanged(nameof(PowerIndBm));
            }
        }

        public double WavelengthNanometer
        {
            get { return wavelengthNanometer; }
            set
            {
                if (wavelengthNanometer == value)
                { return; }
                wavelengthNanometer = value;
                RaisePropertyChanged(nameof(WavelengthNanometer));
            }
        }

        public double WavelengthMicrometer
        {
            get { return wavelengthMicrometer; }
            set
            {
                if (wavelengthMicrometer == value)
                { return; }
                wavelengthMicrometer = value;
                RaisePropertyChanged(nameof(WavelengthMicrometer));
            }
        }

        public double WavelengthCentimeterInvert
        {
            get { return wavelengthCentimeterInvert; }
            set
            {
                if (wavelengthCentimeterInvert == value)
                { return; }
                wavelengthCentimeterInvert = value;
                RaisePropertyChanged(nameof(WavelengthCentimeterInvert));
            }
        }

        public double WavelengthTerahertz
        {
            get { return wavelengthTerahertz; }
            set
            {
                if (wavelengthTerahertz == value)
                { return; }
                wavelengthTerahertz = value;
                RaisePropertyChanged(nameof(WavelengthTerahertz));
            }
        }

        public double WavelengthElectronVolt
        {
            get { return wavelengthElectronVolt; }
            set
            {
                if (wavelengthElectronVolt == value)
                { return; }
                wavelengthElectronVolt = value;
                RaisePropertyChanged(nameof(WavelengthElectronVolt));
            }
        }

        /// <summary>
        /// Used unchecked as an index into PowerUnits2, so it must stay between 0 and 4 or parsing
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public int SelectedPowerIndex2
        {
            get { return selectedPowerIndex2; }
            set
            {
                if (selectedPowerIndex2 == value)
                { return; }
                selectedPowerIndex2 = value;
                RaisePropertyChanged(nameof(SelectedPowerIndex2));
            }
        }

        /// <summary>
        /// Wavelength in nanometres, read by both calculations; SetWavelengthvaluesToZero leaves it
        /// unchanged.
        /// </summary>
        public double WavelengthNano
        {
            get { return wavelengthNano; }
            set
            {
                if (wavelengthNano == value)
                { return; }
                wavelengthNano = value;
                RaisePropertyChanged(nameof(WavelengthNano));
            }
        }

        /// <summary>
        /// Power text in the unit chosen by SelectedPowerIndex2; ParsePowerInput may rewrite it.
        /// </summary>
        public string PowerWatt2Input
        {
            get { return powerWatt2Input; }
            set
            {
                if (powerWatt2Input == value)
                { return; }
                powerWatt2Input = value;
                RaisePropertyChanged(nameof(PowerWatt2Input));
            }
        }

        public string PhotonFluxInput
        {
            get { return photonFluxInput; }
            set
            {
                if (photonFluxInput == value)
                { return; }
                photonFluxInput = value;
                RaisePropertyChanged(nameof(PhotonFluxInput));
            }
        }

        public UnitConverterViewModel(ILoggerFacade logger)
        {
            this.logger = logger;
        }

        public void SetWavelengthvaluesToZero()
        {
            WavelengthNanometer = 0;
            WavelengthMicrometer = 0;
            WavelengthCentimeterInvert = 0;
            WavelengthTerahertz = 0;
            WavelengthElectronVolt = 0;
        }

        /// <summary>
        /// Reads PowerWatt2Input and returns watts. Unparsable text yields 0 and stays as typed.
        /// Text over 15 characters is rewritten in G5, and values beyond ±1e33 are clamped and
        /// rewritten, each change raising a notification during the calculation. Example: "2.5"
        /// with index 3 gives 2.5 × 1e-3 = 0.0025 W.
        /// </summary>
        private double ParsePowerInput()
        {
            double value = 0;
            int length = 15;
            double max = 1e33;
            double min = -1e33;

            if (!double.TryParse(powerWatt2Input, System.Globalization.NumberStyles.Float, numbInfo, out value))
            {
                return 0;
            }
            // Only the displayed text is shortened, and the parsed value keeps full precision for
            // this run: "0.123456789012345" shows as 0.12346.
            if (powerWatt2Input.Length > length)
            {
                PowerWatt2Input = value.ToString("G5", numbInfo);
            }
            // For example, 5e40 becomes 1e33 and the field shows 1E+33.
            if (value > max)
            {
                value = max;
                PowerWatt2Input = value.ToString("G5", numbInfo);
            }
            if (value < min)
            {
                value = min;
                PowerWatt2Input = value.ToString("G5", numbInfo);
            }
            return value * PowerUnits2[SelectedPowerIndex2].Item2;
        }

        /// <summary>
        /// Same parsing, limits and rewriting as ParsePowerInput, but the value is photons per
        /// second with no unit scaling.
        /// </summary>
        private double ParsePhotonFluxInput()
        {
            double value = 0;
            int length = 15;
            double max = 1e33;
            double min = -1e33;

            if (!double.TryParse(photonFluxInput, System.Globalization.NumberStyles.Float, numbInfo, out value))
            {
                return 0;
            }
            if (photonFluxInput.Length > length)
            {
                PhotonFluxInput = value.ToString("G5", numbInfo);
            }
            if (value > max)
            {
                value = max;
                PhotonFluxInput = value.ToString("G5", numbInfo);
            }
            if (value < min)
            {
                value = min;
                PhotonFluxInput = value.ToString("G5", numbInfo);
            }
            return value;
        }

        /// <summary>
        /// Photon rate = P·λ/(h·c), where the local holds WavelengthNano divided by 1e9, that is,
        /// metres. Example: 1 mW at 532 nm gives 1e-3 × 5.32e-7 / (2.99792458e8 × 6.62607015e-34) ≈
        /// 2.6782E+15. Invariant formatting also uses '.', so ParsePhotonFluxInput can read the
        /// text back.
        /// </summary>
        public void RunCalculationPowerToPhotonFlux()
        {
            double wavelengthMicrometer = WavelengthNano / NanoFactor;
            double runningCal = (ParsePowerInput() * wavelengthMicrometer) / (ConstantC * ConstantH);
            // A non-finite wavelength makes the result NaN or infinite, so the field is reset
            // instead. A zero wavelength simply gives 0.
            if (double.IsNaN(runningCal) || double.IsInfinity(runningCal))
            {
                PhotonFluxInput = "0.0e10";
            }
            else
            {
                PhotonFluxInput = runningCal.ToString("G5", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Power = N·h·c/λ, computed only for a positive wavelength. The magnitude picks a prefix,
        /// and the matching PowerUnits2 label sets both the text and SelectedPowerIndex2. Example:
        /// 1e15 photons/s at 500 nm gives 3.9729e-4 W, prefix µ, unit µW at index 2, and text
        /// 397.29. At 1 W or more, and at zero, the prefix is empty and W is chosen.
        /// </summary>
        public void RunCalculationPhotonFluxToPower()
        {
            double wavelengthMicrometer = WavelengthNano / NanoFactor;
            double runningCal = ParsePhotonFluxInput();
            if (!double.IsNaN(wavelengthMicrometer) && wavelengthMicrometer > 0)
            {
                double newtonPower = ((runningCal * ConstantH * ConstantC) / wavelengthMicrometer);
                var prefix = MathRanges.ComputeMeasurementUnitPrefixFromUnitToPico(newtonPower);
                var unit = prefix + "W";
                int i = 0;
                // If no label equals the built unit, the loop finishes without changing the text
                // or the index.
                foreach (var item in PowerUnits2)
                {
                    if (item.Item1.Equals(unit))
                    {
                        PowerWatt2Input = (newtonPower / item.Item2).ToString("G5", CultureInfo.InvariantCulture);
                        SelectedPowerIndex2 = i;
                        break;
                    }
                    i++;
                }
            }
            else
            {
                // A zero, negative or NaN wavelength resets the power text but keeps the selected
                // unit.
                PowerWatt2Input = "0.0e10";
            }
        }
    }
}

/*
 * Formats measurement values with engineering prefixes and snaps them to decade steps for range
 * lists. ComputeMeasurementUnitPrefix picks a prefix from the magnitude of a value,
 * GetFactorFromPrefix turns that prefix back into a multiplier, and ComputeDoubleRangeToString and
 * ComputeDoubleRange use both to scale a value and trim its digits. ComputeRange builds decade
 * steps with these labels and returns the entry nearest a requested value through
 * FindRespectiveListElement. The factor tables convert a base-unit value into the prefixed unit by
 * multiplication.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Thorlabs.PMGUI.BaseDevice
{
    public static class MathRanges
    {
        public static double MaxPossibleMeasuredValue = 1E+11;
        public static double MinPossibleMeasuredValue = -1E+11;

        /// <summary>
        /// Translation table for prefixes
        /// </summary>
        public static Dictionary<string, double> UnitPrefixes = new Dictionary<string, double>()
        {
            {"Giga", 1E-9},
            {"Mega", 1E-6 },
            {"Kilo", 1E-3 },
            {"None", 1 },
            {"Milli", 1E+3 },
            {"Micro", 1E+6 },
            {"Nano", 1E+9 },
            {"Pico", 1E+12 },
        };
        /// <summary>
        /// Member order matters: PassFailCalculator casts plain ints to this enum, so 0 is
        /// GigaPrefix, 4 is MilliPrefix and 7 is PicoPrefix.
        /// </summary>
        public enum PrefixCollection
        {
            GigaPrefix,
            MegaPrefix,
            KiloPrefix,
            NonePrefix,
            MilliPrefix,
            MicroPrefix,
            NanoPrefix,
            PicoPrefix
        }
        /// <summary>
        /// Symbols are case-sensitive: "M" is Mega and "m" is Milli.
        /// </summary>
        public static readonly string GigaPrefix = "G";
        public static readonly string MegaPrefix = "M";
        public static readonly string KiloPrefix = "k";
        public static readonly string NonePrefix = "";
        public static readonly string MilliPrefix = "m";
        public static readonly string MicroPrefix = "µ";
        public static readonly string NanoPrefix = "n";
        public static readonly string PicoPrefix = "p";

        public static Dictionary<PrefixCollection, string> PrefixesAbbreviations = new Dictionary<PrefixCollection, string>()
        {
            { PrefixCollection.GigaPrefix, GigaPrefix },
            { PrefixCollection.MegaPrefix, MegaPrefix },
            { PrefixCollection.KiloPrefix, KiloPrefix },
            { PrefixCollection.NonePrefix, NonePrefix },
            { PrefixCollection.MilliPrefix, MilliPrefix },
            { PrefixCollection.MicroPrefix, MicroPrefix },
            { PrefixCollection.NanoPrefix, NanoPrefix },
            { PrefixCollection.PicoPrefix, PicoPrefix }
        };
        /// <summary>
        /// Multiplying a base-unit value by a factor expresses it in the prefixed unit, for example
        /// 0.005 W × 1E+3 = 5 mW; dividing by the factor converts back.
        /// </summary>
        public static Dictionary<PrefixCollection, double> PrefixBaseUnitFactor = new Dictionary<PrefixCollection, double>()
        {
            { PrefixCollection.GigaPrefix, 1E-9 },
            { PrefixCollection.MegaPrefix, 1E-6 },
            { PrefixCollection.KiloPrefix, 1E-3 },
            { PrefixCollection.NonePrefix, 1 },
            { PrefixCollection.MilliPrefix, 1E+3 },
            { PrefixCollection.MicroPrefix, 1E+6 },
            { PrefixCollection.NanoPrefix, 1E+9 },
            { PrefixCollection.PicoPrefix, 1E+12 }
        };
        /// <summary>
        /// Compute the prefix associated to the given measure-reference-Unit-value.
        /// </summary>
        /// <param name="referenceUnitValue">value. Unit to get prefix for (W,...)..</param>
        /// <param name="unit">W,....</param>
        public static string ComputeMeasurementUnitPrefix(double referenceUnitValue, string unit)
        {
            // The listed units never get a prefix. Matching ignores case because the unit is
            // lower-cased first, so unit must not be null.
            if (unit.ToLower().Equals("dbm") || unit.ToLower().Equals("db") || unit.ToLower().Equals("%") ||
                unit.ToLower().Equals("a.u.") || unit.ToLower().Contains("a.u.") || unit.ToLower().Equals("mm") ||
                unit.ToLower().Equals("nm") || unit.ToLower().Equals("thz") || unit.ToLower().Equals("µm"))
                return string.Empty;

            double abs_value = Math.Abs(referenceUnitValue);

            if (double.IsInfinity(abs_value))
                return string.Empty;

            // Each band is a factor of 1000 wide, and its lower edge is inclusive: 999.9 gives "",
            // 1000 gives "k", and 0.0005 gives "µ".
            if (abs_value >= 1E09)
                return GigaPrefix;

            if (abs_value < 1E09 && abs_value >= 1E06)
                return MegaPrefix;

            if (abs_value < 1E06 && abs_value >= 1E03)
                return KiloPrefix;

            if (abs_value < 1E03 && abs_value >= 1E-00)
                return string.Empty;

            if (abs_value < 1E-00 && abs_value >= 1E-03)
                return MilliPrefix;

            if (abs_value < 1E-03 && abs_value >= 1E-06)
                return MicroPrefix;

            if (abs_value < 1E-06 && abs_value >= 1E-09)
                return NanoPrefix;

            if (abs_value < 1E-09 && abs_value > 0)
                return PicoPrefix;

            // Only zero and NaN reach this point, because NaN fails every comparison above.
            return string.Empty;
        }

        /// <summary>
        /// Scale factor based on the give prefix-string
        /// </summary>
        /// <param name="prefix">string that should contain a valid prefix string</param>
        /// <returns>double value. scale factor based prefix</returns>
        public static double GetFactorFromPrefix(string prefix)
        {
            // Null, empty and unrecognised symbols all give the factor 1, so the value is left
            // unscaled.
            if (string.IsNullOrEmpty(prefix))
                return UnitPrefixes["None"];
            if (prefix.Equals(GigaPrefix))
                return UnitPrefixes["Giga"];
            if (prefix.Equals(MegaPrefix))
                return UnitPrefixes["Mega"];
            if (prefix.Equals(KiloPrefix))
                return UnitPrefixes["Kilo"];
            if (prefix.Equals(MilliPrefix))
                return UnitPrefixes["Milli"];
            if (prefix.Equals(MicroPrefix))
                return UnitPrefixes["Micro"];
            if (prefix.Equals(NanoPrefix))
                return UnitPrefixes["Nano"];
            if (prefix.Equals(PicoPrefix))
                return UnitPrefixes["Pico"];

            return UnitPrefixes["None"];
        }

        /// <summary>
        /// Builds a label such as "2.5 mW". The prefix is chosen from the raw value and the
        /// magnitude is multiplied by its factor. The result keeps at most one decimal below 10,
        /// becomes a whole number from 10 to 100, and is cut down to a multiple of ten above 100.
        /// Then the sign, a space, the prefix and the unit are joined, using the invariant culture.
        /// </summary>
        public static string ComputeDoubleRangeToString(double range, string unit)
        {
            string resultPrefix = ComputeMeasurementUnitPrefix(range, unit);
            double factor = GetFactorFromPrefix(resultPrefix);

            double tempRangeValue = Math.Abs(range);
            // Zero counts as non-negative and gets no minus sign.
            string perfix = "-";
            if (range >= 0)
                perfix = "";

            double mod = tempRangeValue * factor;
            // Trace for 0.0025 W: the prefix is "m" and mod is 2.5, which ×10 and truncated gives
            // 25; 25 % 10 is 5, so the result is 2.5. For 0.002 W the value 20 has no remainder
            // and becomes 2, printed as "2 mW".
            if (mod < 10)
            {
                mod = Math.Round(mod, 1);
                mod = Math.Truncate(10 * mod);
                if (mod % 10 != 0) //"round" last rational digit, 0,19999->0,2
                {
                    mod /= 10;
                }
                else //cut off last rational digit if it is a 0, 0,20000->0,2
                {
                    mod = Math.Truncate(mod / 10);
                }
            }
            else if (mod >= 10 && mod <= 100)
            {
                mod = Math.Round(mod, 1);
                mod = Math.Truncate(mod);
            }
            else if (mod > 100)
            {
                mod = Math.Round(mod, 1);
                mod = Math.Truncate(mod);
                double xx = mod % 10;
                mod = mod - xx;
            }
            return perfix + mod.ToString(CultureInfo.InvariantCulture) + " " + resultPrefix + unit;
        }

        /// <summary>
        /// Numeric form of the label that returns the trimmed magnitude in the prefixed unit with
        /// its sign, so the prefix itself is lost. For example, 0.0025 gives 2.5 and -45670 gives
        /// -45 on the kilo scale.
        /// </summary>
        public static double ComputeDoubleRange(double range)
        {
            string resultPrefix = ComputeMeasurementUnitPrefix(range, "");
            double factor = GetFactorFromPrefix(resultPrefix);

            double tempRangeValue = Math.Abs(range);
            double sign = -1f;
            if (range >= 0)
                sign = 1f;

            double mod = tempRangeValue * factor;
            if (mod < 10)
            {
                // Digits after the first decimal are cut off here, not rounded: 2.57 becomes 25
                // and then 2.5.
                mod = Math.Truncate(10 * mod);
                if (mod % 10 != 0) //"round" last rational digit, 0,19999->0,2
                {
                    mod /= 10;
                }
                else //cut off last rational digit if it is a 0, 0,20000->0,2
                {
                    mod = Math.Truncate(mod / 10);
                }
            }
            else if (mod >= 10 && mod <= 100)
            {
                mod = Math.Truncate(mod);

            }
            else if (mod > 100)
            {
                mod = Math.Truncate(mod);
                double xx = mod % 10;
                mod = mod - xx;
            }
            return mod * sign;
        }
        /// <summary>
        /// Get closest succeeding range value
        /// </summary>
        /// <param name="listOfEntries">list of double-key-entries</param>
        /// <returns>the next KeyDouble Entry</returns>
        public static KeyDouble FindRespectiveListElement(List<KeyDouble> listOfEntries, double entry)
        {
            // An empty list returns a new KeyDouble with a null Key and Value 0; a null list
            // throws.
            if (listOfEntries.Count == 0)
                return new KeyDouble();

            // A linear scan for the smallest absolute difference. The strict < keeps the earliest
            // entry on ties, and a NaN entry matches nothing, so index 0 is returned.
            double minAbsDifference = Double.PositiveInfinity;
            int indexer = 0;
            for (int i = 0; i < listOfEntries.Count; i++)
            {
                double helper = Math.Abs(listOfEntries[i].Value - entry);
                if (helper < minAbsDifference)
                {
                    minAbsDifference = helper;
                    indexer = i;
                }
            }
            return listOfEntries[indexer];
        }

        /// <summary>
        /// Get closest succeeding range value
        /// </summary>
        /// <param name="listOfEntries">list of double-entries</param>
        /// <returns>the next Tuple Entry</returns>
        public static Tuple<double, double> FindRespectiveListElement(List<Tuple<double, double>> listOfEntries, double entry)
        {
            if (listOfEntries.Count == 0)
                return new Tuple<double, double>(0, 0);


            double minAbsDifference = Double.PositiveInfinity;
            int indexer = 0;
            for (int i = 0; i < listOfEntries.Count; i++)
            {
                // Distance is measured on Item2, the raw value, while ComputeRange returns Item1
                // of the entry that wins.
                double helper = Math.Abs(listOfEntries[i].Item2 - entry);
                if (helper < minAbsDifference)
                {
                    minAbsDifference = helper;
                    indexer = i;
                }
            }
            return listOfEntries[indexer];
        }

        /// <summary>
        /// Calculate a range from min*10^0 to min*10^maxSteps.
        /// </summary>
        /// <param name="min">Starting point.</param>
        /// <param name="maxSteps">Number of rows.</param>
        public static KeyDouble ComputeRange(double min, double divisor, double maxSteps, double valueToSet, List<KeyDouble> rangesList, string unit, double zeroOffset= 0)
        {
            // Adds maxSteps decade steps, starting at (min + zeroOffset) / divisor, to the
            // caller's rangesList; the list is not cleared, so entries already in it also compete.
            // Example: min 1, divisor 1000, maxSteps 3 and unit "W" add "1 mW", "10 mW" and "100
            // mW", and valueToSet 0.02 returns "10 mW".
            double step = 10;
            for (int i = 0; i < maxSteps; i++)
            {
                //zeroOffset-Compensation: 10^{-9}=1nW is the zero offset noise.
                double currentRange = (min + zeroOffset) * Math.Pow(step, i) / divisor;

                // The match on "dBm" is exact and case-sensitive. Watts are converted with
                // 10·log10(1000·P), so 0.001 becomes 0 and 0.01 becomes 10.
                if (unit.Equals("dBm"))
                    currentRange = (10f * Math.Log10(1000*currentRange) );

                string valueString = ComputeDoubleRangeToString(currentRange ,unit);
                // Values are rounded to nine decimal places, so a step of 4E-10 is stored as 0.
                rangesList.Add(new KeyDouble() { Key = valueString, Value = Math.Round(currentRange, 9) });
            }

            return FindRespectiveListElement(rangesList, valueToSet);
        }

        /// <summary>
        /// Keeps its own list and pairs the trimmed prefixed magnitude of each step with its raw
        /// value. The raw value nearest to valueToSet wins, and its Item1 is returned: min 1,
        /// divisor 1000, maxSteps 3 and valueToSet 0.02 return 10. If maxSteps is 0 or less, the
        /// result is 0.
        /// </summary>
        public static double ComputeRange(double min, double divisor, double maxSteps, double valueToSet)
        {
            double step = 10;
            List<Tuple<double, double>> rangesList = new List<Tuple<double, double>>();

            for (int i = 0; i < maxSteps; i++)
            {
                double currentRange = (min * Math.Pow(step, i)) / divisor;
                double currentUiRange = ComputeDoubleRange(currentRange);
                rangesList.Add(new Tuple<double, double>(currentUiRange, Math.Round(currentRange, 9)));
            }
            Tuple<double, double> closestRespectiveListElement = FindRespectiveListElement(rangesList, valueToSet);
            return closestRespectiveListElement.Item1;
        }
    }
}

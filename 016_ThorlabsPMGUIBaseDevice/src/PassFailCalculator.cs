/*
 * Tracks the running minimum and maximum of measured values and judges them against optional lower
 * and upper limits held in base units. ResetMeasurement must run before each series: it sets the
 * three results to RecordingNotStarted, zeroes the count and converts both limits from prefixed
 * units. AddMeasValue then widens the extremes and updates the results, and RecordData can append
 * PassFailResult to each line it formats.
 */
namespace Thorlabs.PMGUI.BaseDevice
{
    public enum PassFailResults
    {
        RecordingNotStarted,
        Failed,
        Passed
    }

    public class PassFailCalculator
    {
        public bool UseLowerBoundLimit { get; set; }
        public bool UseUpperBoundLimit { get; set; }
        public double MinMeasValue { get; set; }
        public double MaxMeasValue { get; set; }
        public int MeasurementCount { get; set; }
        public double LimitMinBaseUnit { get; set; }
        public double LimitMaxBaseUnit { get; set; }


        public PassFailResults PassFailResult;
        public PassFailResults PassFailResultMin;
        public PassFailResults PassFailResultMax;

        public void ResetMeasurement(int selectedLimitMinUnit, int selectedLimitMaxUnit, double lowerBoundValue, double upperBoundValue)
        {
            PassFailResult = PassFailResults.RecordingNotStarted;
            PassFailResultMin = PassFailResults.RecordingNotStarted;
            PassFailResultMax = PassFailResults.RecordingNotStarted;
            MeasurementCount = 0;

            double unitFactor;
            // The ints are cast to PrefixCollection, so 4 (Milli) with the value 5 gives 0.005. An
            // int outside the enum leaves the previous limit unchanged.
            if (MathRanges.PrefixBaseUnitFactor.TryGetValue((MathRanges.PrefixCollection)selectedLimitMinUnit, out unitFactor))
                LimitMinBaseUnit = lowerBoundValue / unitFactor;
            if (MathRanges.PrefixBaseUnitFactor.TryGetValue((MathRanges.PrefixCollection)selectedLimitMaxUnit, out unitFactor))
                LimitMaxBaseUnit = upperBoundValue / unitFactor;
        }

        public void AddMeasValue(double value)
        {
            MeasurementCount++;

            // The first value only seeds the extremes and sets every result to Passed; limits are
            // checked from the second value on.
            if (PassFailResult == PassFailResults.RecordingNotStarted)
            {
                PassFailResult = PassFailResults.Passed;
                PassFailResultMin = PassFailResults.Passed;
                PassFailResultMax = PassFailResults.Passed;
                MinMeasValue = value;
                MaxMeasValue = value;
                return;
            }

            if (value < MinMeasValue)
                MinMeasValue = value;
            if (value > MaxMeasValue)
                MaxMeasValue = value;


            // Once a result is Failed it stays Failed until the next reset, because the extremes
            // only widen and nothing here sets Passed again.
            if ((UseLowerBoundLimit && MinMeasValue < LimitMinBaseUnit) ||
                (UseUpperBoundLimit && MaxMeasValue > LimitMaxBaseUnit))
            {
                PassFailResult = PassFailResults.Failed;
            }

            if (UseLowerBoundLimit && MinMeasValue < LimitMinBaseUnit)
                PassFailResultMin = PassFailResults.Failed;

            if (UseUpperBoundLimit && MaxMeasValue > LimitMaxBaseUnit)
                PassFailResultMax = PassFailResults.Failed;   
        }
    }
}

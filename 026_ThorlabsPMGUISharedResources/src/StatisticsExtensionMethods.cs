/*
 * Helpers for a running statistics view. They trim the measurement window by sample count or by
 * age, pick numeric format strings, accumulate squared deviations and histogram counts from parsed
 * text lines, and publish histogram buckets and limits. CalculateBucketLimits fills the 11 limits
 * that AddData and ComputeDeviationAndBuckets index into for ten buckets. CalculateBucketsContent
 * turns the resulting counts into percentage points on the manager's HistogramCalculator. That
 * method changes the collections silently and raises their change notifications later, inside an
 * action run through FireActionOnUI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Extension methods used for the computation of the statistics
    /// </summary>
    public static class StatisticsExtensionMethods
    {
        /// <summary>
        /// Computes the count of the items to remove from the 'measurements' list
        /// </summary>
        /// <param name="measurements">Measurement list</param>
        /// <param name="tmpListHelper">The tmp list containing the new readed data</param>
        /// <param name="collectOnSamples">If the sampling is set based on samples</param>
        /// <param name="samplesToCollect">Amount of samples to collect</param>
        /// <param name="milisecondsToCollect">Amount of miliseconds to collect</param>
        public static int GetDataToRemove(this List<Tuple<DateTime, double>> measurements, List<Tuple<DateTime, double>> tmpListHelper, bool collectOnSamples, int samplesToCollect, int milisecondsToCollect)
        {
            int measurementsToRemove = 0;

            // With the values in the comment below, 20 + 47 - 50 gives 17 old entries to drop.
            // When the total stays under the target the result is zero or negative, and nothing
            // here clamps it.
            if (collectOnSamples)
            {
                // examples of containing values
                // measurements 20
                // tmpListHelper 47
                // samplesToCollect 50

                measurementsToRemove = measurements.Count + tmpListHelper.Count - samplesToCollect;
            }
            else
            {
                // With no new data the time branch returns 0, because there is no latest timestamp
                // to measure from.
                if (tmpListHelper.Count > 0)
                {
                    Tuple<DateTime, double> latestMeasurement = tmpListHelper[tmpListHelper.Count - 1];

                    // Counting runs from the front and stops at the first entry inside the window,
                    // which relies on measurements being in ascending time order. With a 1000 ms
                    // window, a latest reading at 5000 and entries at 3500, 3900 and 4200, the
                    // first two are 1500 and 1100 ms old, so the result is 2.
                    foreach (Tuple<DateTime, double> measurement in measurements)
                    {
                        if ((latestMeasurement.Item1 - measurement.Item1).TotalMilliseconds > milisecondsToCollect)
                        {
                            measurementsToRemove++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return measurementsToRemove;
        }

        /// <summary>
        /// Computes the count of the items to remove from the 'measurements' list
        /// </summary>
        /// <param name="measurements">Measurement list</param>
        /// <param name="tmpListHelper">The tmp list containing the new readed data</param>
        /// <param name="collectOnSamples">If the sampling is set based on samples</param>
        /// <param name="samplesToCollect">Amount of samples to collect</param>
        /// <param name="milisecondsToCollect">Amount of miliseconds to collect</param>
        public static int GetDataToRemove(this List<Tuple<DateTime, double, float, float>> measurements, List<Tuple<DateTime, double, float, float>> tmpListHelper, bool collectOnSamples, int samplesToCollect, int milisecondsToCollect)
        {
            // Same rules as the overload above, for tuples that carry two extra floats. Only the
            // timestamp in Item1 is compared.
            int measurementsToRemove = 0;

            if (collectOnSamples)
            {
                // examples of containing values
                // measurements 20
                // tmpListHelper 47
                // samplesToCollect 50

                measurementsToRemove = measurements.Count + tmpListHelper.Count - samplesToCollect;
            }
            else
            {
                if (tmpListHelper.Count > 0)
                {
                    Tuple<DateTime, double, float, float> latestMeasurement = tmpListHelper[tmpListHelper.Count - 1];

                    foreach (var measurement in measurements)
                    {
                        if ((latestMeasurement.Item1 - measurement.Item1).TotalMilliseconds > milisecondsToCollect)
                        {
                            measurementsToRemove++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return measurementsToRemove;
        }

        /// <summary>
        /// Returns the measurement value resolution string
        /// </summary>
        public static string ComputeMeasurementValueResolution(double roundFactorMeasurement)
        {
            // Values 0 to 4 select a composite format with that many fixed decimals and a leading
            // space. Any other value falls back to zero decimals, including 2.5 or -1, since exact
            // double equality is used.
            if (roundFactorMeasurement == 0)
            {
                return " {0:F0}";
            }
            else if (roundFactorMeasurement == 1)
            {
                return " {0:F1}";
            }
            else if (roundFactorMeasurement == 2)
            {
                return " {0:F2}";
            }
            else if (roundFactorMeasurement == 3)
            {
                return " {0:F3}";
            }
            else if (roundFactorMeasurement == 4)
            {
                return " {0:F4}";
            }
            else
            {
                return " {0:F0}";
            }
        }

        /// <summary>
        /// Returns text with amount of after comma digits
        /// </summary>
        public static string GetAfterCommaDigits(double unitNumber)
        {
            // Larger numbers get fewer decimals: 0.5 gives "0.0000", 5 gives "0.000", 100 gives
            // "0.00" (100 is inclusive), 500 gives "0.0" and 2000 gives "0". Negative values take
            // the first branch. NaN fails every comparison and returns "0".
            if (unitNumber < 1)
            {
                return "0.0000";
            }
            else if (unitNumber >= 1 && unitNumber < 10)
            {
                return "0.000";
            }
            else if (unitNumber >= 10 && unitNumber <= 100)
            {
                return "0.00";
            }
            else if (unitNumber <= 1000 && unitNumber > 100)
            {
                return "0.0";
            }
            return "0";
        }

        /// <summary>
        /// Computes the deviation and the bucket for a data value
        /// </summary>
        /// <param name="data">Value data</param>
        /// <param name="histovalues">Histovalue bucket</param>
        /// <param name="limits">Limits bucket</param>
        /// <param name="bucketsLimit">The restriction of buckets applied</param>
        /// <param name="mean">Mean value</param>
        /// <param name="maximum">Maximum value</param>
        /// <param name="tmpDeviation">Deviation value</param>
        public static void ComputeDeviationAndBuckets(double data, double[] histovalues, double[] limits, int bucketsLimit, double mean, double maximum, ref double tmpDeviation)
        {
            // NaN readings are skipped entirely, adding nothing to the deviation sum or to any
            // bucket.
            if (!Double.IsNaN(data))
            {
                var difference = data - mean;
                // The squared difference from the mean is only summed into the ref total here. Any
                // division or square root happens outside this method.
                tmpDeviation = tmpDeviation + (difference * difference);

                double tmp = data;
                // Buckets are half-open, [limits[i], limits[i+1]), except when the value equals
                // maximum. In that case the upper bound is inclusive, so the top reading still
                // lands in the last bucket. With limits 0,1,...,10 and maximum 10, a value of 3
                // goes to bucket 3 and 10 goes to bucket 9. A value outside every limit is counted
                // nowhere. limits needs at least bucketsLimit + 1 entries.
                for (int index = 0; index < bucketsLimit; index++)
                {
                    if (tmp != maximum)
                    {
                        if (limits[index] <= tmp && tmp < limits[index + 1])
                        {
                            histovalues[index] = histovalues[index] + 1;
                            break;
                        }
                    }
                    else
                    {
                        if (limits[index] <= tmp && tmp <= limits[index + 1])
                        {
                            histovalues[index] = histovalues[index] + 1;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the bucket for a data value
        /// </summary>
        public static void ComputeDeviationAndBuckets(double data, double[] histovalues, double[] limits, int bucketsLimit)
        {
            if (!Double.IsNaN(data))
            {
                double tmp = data;
                // Every interval is closed here, so a value exactly on an inner limit goes to the
                // lower bucket, the first one tested. With limits 0,1,2 a value of 1 lands in
                // bucket 0.
                for (int index = 0; index < bucketsLimit; index++)
                {
                    if (limits[index] <= tmp && tmp <= limits[index + 1])
                    {
                        histovalues[index]++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a bucket to the histogram 
        /// </summary>
        public static void AddBucket(Histogram histo, double[] limitsXY, double[] histoValues, int index, double ypercent)
        {
            // The bucket label is its lower limit, formatted "N3" in the invariant culture, so
            // 1234.5 always reads "1,234.500" whatever the UI culture.
            histo.Buckets.AddItemWithOutNotifiy(new NumericDataPoint()
            {
                X = limitsXY[index].ToString("N3", CultureInfo.InvariantCulture),
                Y = histoValues[index],
                YPercent = ypercent
            });
        }

        /// <summary>
        /// Splits the range into ten equal steps and writes 11 limits, so limits must hold at least
        /// 11 entries. The manager argument is not read. Example: min 0 and max 50 give step 5 and
        /// limits 0, 5, ..., 50.
        /// </summary>
        public static void CalculateBucketLimits(StatisticsScopeManager manager, double[] limits, double minimum, double maximum, out double step, out double bucketsMin)
        {
            double min = minimum;
            double max = maximum;

            bucketsMin = min;
            /////////////////////////////////////////////////////////////////////////
            // number of value limits dataY---------------------------------------
            /////////////////////////////////////////////////////////////////////////
            step = (max - min) / 10;
            // Both ends infinite, or min at MaxValue with max at MinValue, marks a range with no
            // usable extent. Limits, step and bucketsMin then all collapse to 0, instead of NaN or
            // a negative step reaching the chart.
            if ((Double.IsInfinity(min) && Double.IsInfinity(max)) || (min == Double.MaxValue && max == Double.MinValue))
            {
                min = 0;
                step = 0;
                bucketsMin = 0;
            }
            for (int index = 0; index < 11; index++)
            {
                limits[index] = min + (index * step);
            }
        }

        public static void CalculateBucketsContent(StatisticsScopeManager manager, double[] histovalues, double[] limits, double min, double max, double step, int maximalPointsRead)
        {
            double maximalitemYValue = Double.MinValue;

            bool updateLimits = true;

            // Stored limits are kept when there are 11 of them and both the first value and the
            // step match exactly. In that case the axis is republished only when the range
            // changed. This check uses min before the zero normalization below.
            if (manager.HistogramCalculator.Limits.Count == 11)
            {
                if ((manager.HistogramCalculator.Limits.Last().Item1 - manager.HistogramCalculator.Limits.First().Item1) / 10 == step &&
                    min == manager.HistogramCalculator.Limits.First().Item1)
                {
                    updateLimits = false;
                }
            }

            if (updateLimits)
            {
                manager.HistogramCalculator.Limits.ClearWithoutNotify();
            }
            // Buckets, unlike limits, are rebuilt on every call.
            manager.HistogramCalculator.Buckets.ClearWithoutNotify();

            // Applies the same empty-range rule as CalculateBucketLimits, so regenerated limits
            // start at 0.
            if ((double.IsInfinity(min) && double.IsInfinity(max)) || (min == double.MaxValue && max == double.MinValue))
            {
                min = 0;
            }

            if (updateLimits)
            {
                for (int index = 0; index < 11; ++index)
                {
                    Tuple<double, double> item = new Tuple<double, double>(min + (index * step), 0);
                    manager.HistogramCalculator.Limits.AddItemWithOutNotifiy(item);
                }
            }

            for (int index = 0; index < 10; ++index)
            {
                // Each count becomes a share of maximalPointsRead: 25 of 200 gives 12.5. The
                // arithmetic is double, so a zero maximalPointsRead yields infinity or NaN rather
                // than an exception.
                double ypercent = histovalues[index] * 100 / maximalPointsRead;
                NumericDataPoint point = new NumericDataPoint()
                {
                    X = limits[index].ToString("N3", CultureInfo.InvariantCulture),
                    Y = histovalues[index],
                    YPercent = ypercent
                };
                manager.HistogramCalculator.Buckets.AddItemWithOutNotifiy(point);
                // The tallest percentage sets the chart's upper bound below.
                if (maximalitemYValue < ypercent)
                {
                    maximalitemYValue = ypercent;
                }
            }

            // Adds 10 points of headroom above the tallest bar, rounded up: 12.5 becomes 23.
            var newPossibleMaximum = Math.Ceiling(maximalitemYValue + 10);
            // Change notifications and the chart maximum are raised only inside this action,
            // passed to FireActionOnUI at Normal priority, after both collections were filled
            // silently.
            Common.FireActionOnUI(() =>
            {
                if (updateLimits)
                {
                    manager.HistogramCalculator.Limits.NotifiyChange();
                }

                manager.HistogramCalculator.Buckets.NotifiyChange();

                // The maximum moves only on a clear change. With a current value of 50, 56
                // replaces it but 54 does not. Going down, 45 replaces it (49.5 < 50) but 46 does
                // not (50.6).
                if (newPossibleMaximum > manager.HistogramCalculator.MaximumChart + 5
                    || newPossibleMaximum * 1.1 < manager.HistogramCalculator.MaximumChart)
                {
                    manager.HistogramCalculator.MaximumChart = newPossibleMaximum
                    ;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Field 0 is parsed strictly and returned, so a bad value throws FormatException before
        /// anything is recorded. dataSplitted needs at least two fields.
        /// </summary>
        public static float AddData(List<Tuple<float, double>> helperMeasurements, string[] dataSplitted, double[] histovalues, double[] limits, System.Globalization.NumberFormatInfo formatProvider, double mean, double max, ref double tmpDeviation)
        {
            var handleResult = Convert.ToSingle(dataSplitted[0], formatProvider);

            var peakValue = double.NaN;
            // TryParse leaves 0 in the out value on failure, so NaN is restored explicitly. An
            // unreadable peak is then stored but kept out of deviation and buckets, rather than
            // counted as zero.
            if (!double.TryParse(dataSplitted[1], System.Globalization.NumberStyles.Float, formatProvider, out peakValue))
            {
                peakValue = double.NaN;
            }

            // Ten buckets are used, so limits must hold at least 11 values.
            StatisticsExtensionMethods.ComputeDeviationAndBuckets(peakValue, histovalues, limits, 10, mean, max, ref tmpDeviation);

            helperMeasurements.Add(new Tuple<float, double>(handleResult, peakValue));
            return handleResult;
        }

        /// <summary>
        /// Needs four fields. Fields 2 and 3 are parsed strictly before the peak, so a bad one
        /// throws before the deviation sum, the buckets or the list are touched.
        /// </summary>
        public static float AddData(List<Tuple<float, double, float, float>> helperMeasurements, string[] dataSplitted, double[] histovalues, double[] limits, System.Globalization.NumberFormatInfo formatProvider, double mean, double max, ref double tmpDeviation)
        {
            var handleResult = Convert.ToSingle(dataSplitted[0], formatProvider);

            var arg = Convert.ToSingle(dataSplitted[2], formatProvider);
            var avg = Convert.ToSingle(dataSplitted[3], formatProvider);
            var peakValue = double.NaN;
            if (!double.TryParse(dataSplitted[1], System.Globalization.NumberStyles.Float, formatProvider, out peakValue))
            {
                peakValue = double.NaN;
            }
            StatisticsExtensionMethods.ComputeDeviationAndBuckets(peakValue, histovalues, limits, 10, mean, max, ref tmpDeviation);

            helperMeasurements.Add(new Tuple<float, double, float, float>(handleResult, peakValue, arg, avg));
            return handleResult;
        }




    }
}

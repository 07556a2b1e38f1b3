/*
 * Covers the statistics helpers that the views share. Stored samples are trimmed by count or by
 * age, and a value is sorted into histogram buckets while its squared distance from the mean is
 * summed. String pairs are parsed into stored tuples, and a decimal format is chosen by magnitude.
 * Every fact builds its own lists and buckets, so the facts are independent, though within one
 * fact the ref deviation accumulates across calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Thorlabs.PMGUI.SharedResources;
using Xunit;

namespace PMGUI.Tests
{
    // 026: the statistics rules the power-meter, SPCNT and wavelength-meter statistics views share.
    public class StatisticsTests
    {
        [Fact]
        public void OldDataIsRemovedBeyondTheSampleCountOrTheTimeWindow()
        {
            var start = new DateTime(2024, 3, 14, 9, 0, 0);
            var stored = Enumerable.Range(0, 20).Select(i => Tuple.Create(start, (double)i)).ToList();
            var fresh = Enumerable.Range(0, 47).Select(i => Tuple.Create(start, (double)i)).ToList();
            // Count mode with a limit of 50: 20 stored plus 47 new makes 67, so 17 old samples
            // must go.
            Assert.Equal(17, stored.GetDataToRemove(fresh, true, 50, 0));

            var timed = new[] { 3.5, 4.2, 4.8 }.Select(s => Tuple.Create(start.AddSeconds(s), 0.0)).ToList();
            var newest = new List<Tuple<DateTime, double>> { Tuple.Create(start.AddSeconds(5), 0.0) };
            // Time mode with 1000 ms measured back from the newest new sample at 5 s: only 3.5 s
            // is older than 4 s, so one is removed. With no new data, nothing is removed.
            Assert.Equal(1, timed.GetDataToRemove(newest, false, 0, 1000));
            Assert.Equal(0, timed.GetDataToRemove(new List<Tuple<DateTime, double>>(), false, 0, 1000));
        }

        [Fact]
        public void BucketsAreHalfOpenExceptForTheMaximumAndNaNCountsNowhere()
        {
            double[] limits = Enumerable.Range(0, 11).Select(i => (double)i).ToArray();
            var buckets = new double[10];
            double deviation = 0;
            foreach (double value in new[] { 0, 1, 10, 11, double.NaN })
            {
                StatisticsExtensionMethods.ComputeDeviationAndBuckets(value, buckets, limits, 10, 5, 10, ref deviation);
            }
            // 0 and 1 fill the first two buckets, and 10 equals the top limit yet still lands in
            // the last bucket; 11 is above every bucket and NaN is skipped.
            Assert.Equal(new double[] { 1, 1, 0, 0, 0, 0, 0, 0, 0, 1 }, buckets);
            // 102 is the sum of squared distances from 5: 25 + 16 + 25 + 36 for 0, 1, 10 and 11,
            // so 11 counts here despite having no bucket.
            Assert.Equal(102, deviation);
        }

        [Fact]
        public void AddedDataIsParsedBucketedAndStoredWithNaNForAnUnreadablePeak()
        {
            double[] limits = Enumerable.Range(0, 11).Select(i => (double)i).ToArray();
            var buckets = new double[10];
            double deviation = 0;
            var stored = new List<Tuple<float, double>>();
            var format = NumberFormatInfo.InvariantInfo;

            // The first field comes back as a float; the second, 3.5, goes to bucket 3 and adds
            // (3.5 − 5)² = 2.25 to the deviation.
            Assert.Equal(1.5f, StatisticsExtensionMethods.AddData(stored, new[] { "1.5", "3.5" }, buckets, limits, format, 5, 10, ref deviation));
            // An unreadable second field is stored as NaN and adds to neither the buckets nor the
            // deviation.
            StatisticsExtensionMethods.AddData(stored, new[] { "2", "x" }, buckets, limits, format, 5, 10, ref deviation);
            // An unreadable first field throws, and the assertions that follow show nothing was
            // stored for it.
            Assert.Throws<FormatException>(() => StatisticsExtensionMethods.AddData(stored, new[] { "x", "4" }, buckets, limits, format, 5, 10, ref deviation));

            Assert.Equal(new[] { Tuple.Create(1.5f, 3.5), Tuple.Create(2f, double.NaN) }, stored);
            Assert.Equal(1, buckets[3]);
            Assert.Equal(1, buckets.Sum());
            Assert.Equal(2.25, deviation);
        }

        [Fact]
        public void DigitsAfterTheCommaShrinkAsTheNumberGrows()
        {
            // Negatives and values below 1 get four digits. 100 keeps two but 100.5 gets one, and
            // 1000 keeps one but 1001 gets none, so each upper bound is inclusive; NaN gets no
            // digits.
            Assert.Equal(new[] { "0.0000", "0.0000", "0.000", "0.00", "0.00", "0.0", "0.0", "0", "0" },
                new[] { -5, 0.5, 1, 10, 100, 100.5, 1000, 1001, double.NaN }.Select(StatisticsExtensionMethods.GetAfterCommaDigits));
        }
    }
}

/*
 * Checks the shared helpers that localized text, charts and loaded measurement files rely on.
 * These are resource lookup with a key fallback, in-place compression of time-stamped rows, axis
 * range recalculation, parsing of separated data lines within a time window, the compression
 * factor for a time span, and resolution lookup by band. Each fact calls static members with fixed
 * inputs, so no state is shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Thorlabs.PMGUI.SharedResources;
using Xunit;

namespace PMGUI.Tests
{
    // 026: texts, chart compression and the measurement-file parsing that the charts and loaded data rest on.
    public class SharedResourcesTests
    {
        [Fact]
        public void LocalizedTextComesFromTheStringsResourceOrFallsBackToTheKey()
        {
            Assert.Equal("The path is too long.", LocalizationProvider.GetLocalizedValue("PathTooLong"));
            Assert.Equal("NoSuchKey", LocalizationProvider.GetLocalizedValueUS("NoSuchKey"));
        }

        [Fact]
        public void CompressionKeepsMinimumAndMaximumOfEachGroupInTimeOrder()
        {
            DateTime start = new DateTime(2020, 1, 2, 10, 0, 0);
            // Ten rows one second apart hold the values 9 down to 0, so each group's minimum and
            // maximum are easy to trace.
            var rows = Enumerable.Range(0, 10).Select(i => Tuple.Create(start.AddSeconds(i), new List<double> { 9 - i })).ToList();
            // A factor of 5 gives two groups, 9..5 and 4..0, and each keeps its maximum and
            // minimum in time order. That yields 9, 5, 4, 0, written back into the same list.
            ChartManager.CompressList(rows, 5);
            Assert.Equal(new double[] { 9, 5, 4, 0 }, rows.Select(r => r.Item2[0]));
            Assert.True(rows[0].Item1 < rows[1].Item1);

            var flat = new List<Tuple<DateTime, List<double>>> { Tuple.Create(start, new List<double> { 5.0 }), Tuple.Create(start, new List<double> { 5.0 }) };
            // When all values are equal, the range is widened by 0.1 on each side, turning 5 into
            // 4.9 to 5.1, so the axis does not collapse to zero height.
            Tuple<double, double> range = ChartManager.RecalculateMinimumMaximum(flat, new List<int> { 0 });
            Assert.Equal(4.9, range.Item1, 9);
            Assert.Equal(5.1, range.Item2, 9);
        }

        [Fact]
        public void DataLinesAreParsedInsideTheTimeWindowOnly()
        {
            var from = new DateTime(2020, 1, 2, 9, 0, 0);
            var to = new DateTime(2020, 1, 2, 11, 0, 0);
            // Fields are index, date, time, then the values; 10:00 lies inside the 9:00 to 11:00
            // window, so a row comes back.
            var row = MeasurementFileLoader.ParseDataString("1;01/02/2020;10:00:00;1.5;2.5", ';', NumberFormatInfo.InvariantInfo, from, to, true);
            Assert.Equal(new DateTime(2020, 1, 2, 10, 0, 0), row.Item1);
            Assert.Equal(new[] { 1.5, 2.5 }, row.Item2);
            // 12:00 is after the window end, so null is returned instead of a row.
            Assert.Null(MeasurementFileLoader.ParseDataString("1;01/02/2020;12:00:00;1.5", ';', NumberFormatInfo.InvariantInfo, from, to, true));
        }

        [Fact]
        public void CompressionFactorFitsTheRangeIntoHalfTheArray()
        {
            var start = new DateTime(2020, 1, 2, 10, 0, 0);
            // 1000 s at one sample per second is 1000 samples; half of an array of 100 is 50, and
            // 1000 / 50 = 20. Half a second gives fewer than 50 samples, so the factor stays 1.
            Assert.Equal(20, MeasurementFileLoader.DetermineCompressionFactor(start, start.AddSeconds(1000), 1, 100));
            Assert.Equal(1, MeasurementFileLoader.DetermineCompressionFactor(start, start.AddMilliseconds(500), 1, 100));
        }

        [Fact]
        public void ResolutionDependsOnTheRangeBand()
        {
            // 50 and 500 fall in different bands, giving 3 and 2 digits; with a null name the
            // third argument, 7, is returned.
            Assert.Equal(3, ResolutionConverter.GetResolution("High", 50));
            Assert.Equal(2, ResolutionConverter.GetResolution("High", 500));
            Assert.Equal(7, ResolutionConverter.GetResolution(null, 500, 7));
        }
    }
}

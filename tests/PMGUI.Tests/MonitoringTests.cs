/*
 * Tests the monitoring logger: how the chosen delimiter and decimal separator shape the header,
 * how a missing device appears in data lines, the three stop conditions with their progress, and
 * the pruning of devices absent from the lookup table. Logger builds a MeasurementLogger from
 * settings and a default header. Written runs a write action against an in-memory StreamWriter and
 * returns the text split into lines. Stop-condition checks set private counters through
 * reflection, so those field names must match the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Prism.Events;
using Thorlabs.PMGUI.Monitoring;
using Thorlabs.PMGUI.Monitoring.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using Xunit;

namespace PMGUI.Tests
{
    // 023: the monitoring log file's delimiter, its data lines, the stop conditions and the devices a log keeps.
    public class MonitoringTests
    {
        private static MeasurementLogger Logger(string delimiter, string decimalSeparator, MeasurementLoggerSettings settings = null, MonitoringInfo info = null)
        {
            settings = settings ?? new MeasurementLoggerSettings();
            settings.ChosenDelimiter = new StringKeyValue { Key = delimiter };
            settings.DecimalSeparator = new StringKeyValue { Key = decimalSeparator };
            info = info ?? new MonitoringInfo { HeaderData = { "PM1", "Type, PM400" } };
            return new MeasurementLogger(null, info, settings, new EventAggregator(), new Messenger());
        }

        /// <summary>
        /// UTF-8 without a BOM keeps the first line free of a marker. Splitting on NewLine leaves
        /// an empty last element after the final line break.
        /// </summary>
        private static string[] Written(Action<StreamWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void TabIsKeptOtherwiseTheDecimalSeparatorChoosesTheDelimiter()
        {
            // Tab is kept as chosen. ',' with a ',' decimal separator becomes ';'. ';' with a '.'
            // decimal separator becomes ','. The 0.5 s interval is written with the chosen decimal
            // separator.
            foreach (var choice in new[] { Tuple.Create("Tab", ",", "Delimiter Used: \t 'tab'", "Sample Interval \t 0,5 s"),
                                           Tuple.Create(",", ",", "Delimiter Used: ; ';'", "Sample Interval ; 0,5 s"),
                                           Tuple.Create(";", ".", "Delimiter Used: , ','", "Sample Interval , 0.5 s") })
            {
                var logger = Logger(choice.Item1, choice.Item2);
                string[] lines = Written(writer => logger.WriteFileHeader(writer, true, false, new DateTime(2024, 3, 14, 9, 5, 7), new DateTime(), 0.5));
                Assert.Contains(choice.Item3, lines);
                Assert.Contains(choice.Item4, lines);
            }
        }

        [Fact]
        public void AMissingDeviceIsWrittenWithTheChosenDelimiterAndStaysMissingForThreeSamples()
        {
            // PM2 comes first in the element list but is absent from the first table.
            var info = new MonitoringInfo { HeaderData = { "PM1", "Type, PM400" } };
            info.MonitoringElements.Add(new DeviceParameterPair { Device = "PM2", Parameter = "Power" });
            info.MonitoringElements.Add(new DeviceParameterPair { Device = "PM1", Parameter = "Power" });
            var logger = Logger(";", ".", new MeasurementLoggerSettings { IntervalSeconds = 1 }, info);
            var time = new DateTime(2024, 3, 14, 9, 5, 7);
            var pm1 = new LookUpTableItem { DeviceName = "PM1", ParameterName = "Power", RawValue = 1.5E-05, Unit = "W" };
            var pm2 = new LookUpTableItem { DeviceName = "PM2", ParameterName = "Power", RawValue = 2.5E-05, Unit = "W" };
            var en = new CultureInfo("en");

            string[] lines = Written(writer =>
            {
                logger.writeLineToFileAndSendMeasurementToCommunicationChannel(writer, CultureInfo.InvariantCulture, en, time, new List<LookUpTableItem> { pm1 });
                logger.writeLineToFileAndSendMeasurementToCommunicationChannel(writer, CultureInfo.InvariantCulture, en, time, new List<LookUpTableItem> { pm1, pm2 });
            });
            Assert.Equal("0, 3/14/2024, 09:05:07.000, No device found,1.5E-05", lines[0]);
            Assert.Equal("0, 3/14/2024, 09:05:07.000, No device found,1.5E-05", lines[1]);
            Assert.Equal(2, info.MonitoringElements[0].Lost);
        }

        [Fact]
        public void LoggingStopsAtTheSampleCountTheMegabytesOrTheDuration()
        {
            var settings = new MeasurementLoggerSettings { StopCondition = LtmStopCondition.Samples, SavingTimes = 4 };
            var logger = Logger(",", ".", settings);
            var start = new DateTime(2024, 3, 14, 9, 0, 0);
            logger.StartTime = start;
            // 2 of 4 samples gives 50 percent progress. Reaching 4 fulfils the condition.
            logger.SamplesSaved = 2;
            Assert.False(logger.IsStopConditionFulfilled(start.AddSeconds(2)));
            Assert.Equal(50, settings.ActualProgress);
            logger.SamplesSaved = 4;
            Assert.True(logger.IsStopConditionFulfilled(start.AddSeconds(4)));

            FieldInfo bytesCounter = typeof(MeasurementLogger).GetField("bytesCounter", BindingFlags.NonPublic | BindingFlags.Instance);
            logger.SamplesSaved = 0;
            settings.StopCondition = LtmStopCondition.LtMCapacity;
            settings.StopLtMCapacity = 10;
            // With a 10 MB limit, 2,500,000 bytes gives 25 percent, so one megabyte counts as
            // 1,000,000 bytes here. 10,000,000 bytes fulfils the condition.
            bytesCounter.SetValue(logger, 2500000);
            Assert.False(logger.IsStopConditionFulfilled(start.AddSeconds(4)));
            Assert.Equal(25, settings.ActualProgress);
            bytesCounter.SetValue(logger, 10000000);
            Assert.True(logger.IsStopConditionFulfilled(start.AddSeconds(4)));

            // 60 s is required. 30 s after StartTime the progress is 50 percent and ElapsedTime is
            // 30 s, and at 60 s the condition is fulfilled.
            typeof(MeasurementLogger).GetField("totalSecondsNeededForStopCondition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(logger, 60);
            settings.StopCondition = LtmStopCondition.Time;
            Assert.False(logger.IsStopConditionFulfilled(start.AddSeconds(30)));
            Assert.Equal(50, settings.ActualProgress);
            Assert.Equal(TimeSpan.FromSeconds(30), logger.ElapsedTime);
            Assert.True(logger.IsStopConditionFulfilled(start.AddSeconds(60)));
        }

        [Fact]
        public void EveryElementOfADeviceMissingFromTheTableIsDropped()
        {
            var info = new MonitoringInfo();
            // The elements are A, B, A, C, B, and the table knows only C and A.
            foreach (var element in new[] { "A/Power", "B/Power", "A/Temperature", "C/Power", "B/Temperature" })
            {
                info.MonitoringElements.Add(new DeviceParameterPair { Device = element.Split('/')[0], Parameter = element.Split('/')[1] });
            }
            var table = new List<LookUpTableItem> { new LookUpTableItem { DeviceName = "C" }, new LookUpTableItem { DeviceName = "A" } };

            // The found devices follow their first appearance among the elements, not the table
            // order. Every B element is removed, and the survivors keep their order.
            Assert.Equal(new[] { "A", "C" }, MeasurementLoggerHelper.PopulateFoundvicesWithoutObsoleteOnes(table, info));
            Assert.Equal(new[] { "A/Power", "A/Temperature", "C/Power" }, info.MonitoringElements.Select(e => e.Device + "/" + e.Parameter));
        }
    }
}

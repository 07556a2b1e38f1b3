/*
 * Tests the measurement file loader on two formats: a monitoring CSV and a semicolon-separated
 * graph-record file. For both it checks the header metadata, the delimiter, and the decimal
 * separator derived from that delimiter. For the monitoring file it also checks row parsing,
 * per-column min/max, and compressed reading. WriteFile registers each temporary file, and Dispose
 * deletes them once the test has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.SharedResources;
using Xunit;

namespace PMGUI.Tests
{
    // 021 LoadedData's file rules (026 MeasurementFileLoader): a monitoring CSV as 023's MeasurementLogger writes it and a graph-record file.
    public class LoadedDataTests : IDisposable
    {
        private readonly List<string> files = new List<string>();

        public void Dispose()
        {
            files.ForEach(File.Delete);
        }

        private string WriteFile(string name, params string[] lines)
        {
            // The GUID keeps parallel tests apart, and the given name stays as the suffix.
            string path = Path.Combine(Path.GetTempPath(), "pmgui-" + Guid.NewGuid().ToString("N") + "-" + name);
            files.Add(path);
            File.WriteAllLines(path, lines);
            return path;
        }

        private string MonitoringCsv()
        {
            // Title, version and delimiter lines come first, then the start time and interval.
            // Device block lines follow. Then comes a row naming the device of each data column,
            // the column headers, and three samples one second apart.
            return WriteFile("monitor.csv",
                "Thorlabs Optical Parameter Monitor", "1.0.0.0", "Delimiter Used: , ','", "",
                "Start of Measurement , 3/14/2024 09:05:07", "Sample Interval , 1 s",
                ", PM400-1", "Type, PM400", "Serialnumber, M00123", "Sensor, S120C", "SensorSerialnumber, 456", "Wavelength / Responsivity, 532 nm", "",
                ",,,PM400-1, PM400-1, ",
                "Samples ,Date (MM/dd/yyyy) ,Time of day (hh:mm:ss) ,Power (W),Temperature (°C),",
                "0, 3/14/2024, 09:05:07.000,1.5E-05,23.5",
                "1, 3/14/2024, 09:05:08.000,2.5E-05,23.75",
                "2, 3/14/2024, 09:05:09.000,0.5E-05,24");
        }

        [Fact]
        public void MonitoringCsvHeaderGivesDelimiterStartIntervalDeviceAndOneMeasurementPerColumn()
        {
            // The separator passed in is ",", and the loader overwrites it. With ',' as the file's
            // delimiter it must become ".".
            var format = new NumberFormatInfo { NumberDecimalSeparator = "," };
            var meta = MeasurementFileLoader.DetermineMeasurementMetaInformation(MonitoringCsv(), true, format);

            // Values keep the space that follows the delimiter in the file.
            Assert.Equal(" 3/14/2024 09:05:07", meta.Item1);
            Assert.Equal(" 1 s", meta.Item3);
            Assert.Equal(',', meta.Item6);
            Assert.Equal(".", format.NumberDecimalSeparator);
            var head = Assert.Single(meta.Item4);
            Assert.Equal("PM400-1", head.CustomName);
            Assert.Equal("M00123", head.PowermeterSerialNumber);
            Assert.Equal("532 nm", head.Wavelength);
            // Each column header "Parameter (Unit)" is split into parameter and unit and paired
            // with the device named above it.
            Assert.Equal(new[] { "PM400-1|Power|W", "PM400-1|Temperature|°C" }, meta.Item5.Select(m => m.Item1 + "|" + m.Item2 + "|" + m.Item3));
        }

        [Fact]
        public void MonitoringCsvRowsAreReadWholeOrAsMinMaxPairs()
        {
            string path = MonitoringCsv();
            var format = new NumberFormatInfo { NumberDecimalSeparator = "." };
            var rows = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
            int count;
            // A window from DateTime.MinValue to now with factor 1 reads every row unchanged.
            MeasurementFileLoader.ReadDataFromSingleFile(path, ',', format, DateTime.MinValue, DateTime.Now, 1, rows, null, out count, true, FileType.Monitoring);

            Assert.Equal(3, count);
            // The date and time columns are combined into one DateTime, so row 1 is 09:05:08.
            Assert.Equal(new DateTime(2024, 3, 14, 9, 5, 8), rows[1].Item1);
            Assert.Equal(new List<double> { 2.5E-05, 23.75 }, rows[1].Item2);

            var min = MeasurementFileLoader.DetermineMinAndMaxIncludingTheirTimestamps(rows.ToList());
            Assert.Equal(new List<double> { 0.5E-05, 23.5 }, min.Item1.Item2);
            Assert.Equal(new List<double> { 2.5E-05, 24 }, min.Item2.Item2);
            // The minima come from different rows: power from the third row, temperature from the
            // first. The expected timestamps are the times of the first and last rows, not of each
            // extreme.
            Assert.Equal(new DateTime(2024, 3, 14, 9, 5, 7), min.Item1.Item1);
            Assert.Equal(new DateTime(2024, 3, 14, 9, 5, 9), min.Item2.Item1);

            var compressed = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
            var helper = new List<Tuple<DateTime, List<double>>>();
            // With factor 3 all three rows still count, but they come out as two entries, and the
            // helper list is left empty afterwards.
            MeasurementFileLoader.ReadDataFromSingleFile(path, ',', format, DateTime.MinValue, DateTime.Now, 3, compressed, helper, out count, true, FileType.Monitoring);
            Assert.Equal(3, count);
            Assert.Equal(2, compressed.Count);
            Assert.Empty(helper);
        }

        [Fact]
        public void GraphRecordHeaderGivesDeviceSensorStartAndDecimalPoint()
        {
            // Header lines here are key;value pairs. The start time is followed by the point
            // count, the "Graph" marker, column headers and rows.
            string path = WriteFile("graph.csv",
                "Thorlabs Optical Parameter Monitor 1.0.0.0", "", "Power Meter;PM100USB", "Power Meter SN;P1001", "Sensor;S120C", "Sensor SN;S2002",
                "Sensor Type;Photodiode", "Wavelength;532 nm", "Range;Auto", "", "Start of Measurement ; 3/14/2024 09:05:07", "", "Points read;3",
                "Graph", "Time (ms);Power (W)", "0;1.5E-05", "1;2.5E-05", "2;0.5E-05");
            var format = new NumberFormatInfo { NumberDecimalSeparator = "," };
            var meta = MeasurementFileLoader.DetermineMeasurementMetaInformationGraphRecordFile(path, format);

            // The start time here has no leading space, unlike the monitoring header above.
            Assert.Equal("3/14/2024 09:05:07", meta.Item1);
            Assert.Equal("3", meta.Item2);
            Assert.Equal(';', meta.Item6);
            // The ';' delimiter sets the decimal separator to ".", replacing the "," passed in.
            Assert.Equal(".", format.NumberDecimalSeparator);
            // No per-column measurement entries are expected from this header.
            Assert.Empty(meta.Item5);
            var head = Assert.Single(meta.Item4);
            Assert.Equal("PM100USB", head.PowermeterType);
            Assert.Equal("P1001", head.PowermeterSerialNumber);
            Assert.Equal("S120C", head.Sensortype);
            Assert.Equal("S2002", head.SensorSerialnumber);
            Assert.Equal("Wavelength", head.WavelengthName);
        }
    }
}

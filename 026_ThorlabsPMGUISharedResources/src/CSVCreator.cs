/*
 * Writes measurement exports as delimited text files for three device kinds: power meters
 * (including four-quadrant position sensors), single photon counters and wavelength meters. Each
 * public save method reads its data and settings from a StatisticsScopeManager, which holds the
 * column and decimal separator choices, the sample lists, the statistics and the histogram
 * buckets. A file is built in a fixed order: a device header, then statistics, then graph rows or
 * histogram rows, depending on the export. SaveScopeData and SaveHistogram choose the
 * device-specific writer from the runtime type of manager.Source. Write errors are caught and sent
 * to the logger, so callers never see an exception.
 */
using Powermeter;
using WavelengthMeter;
using SinglePhotonCounter;
using System;
using Thorlabs.PMGUI.BaseDevice;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Has no fields and keeps no state between calls; every method gets the stream or path, the
    /// manager and the logger as arguments.
    /// </summary>
    public static class CSVCreator
    {
        #region Privated Methods
        /// <summary>
        /// Writes the power meter header: application version, device and sensor identity, the
        /// responsivity or wavelength, the range, the start time, elapsed time and sample count.
        /// cultureInfo formats only the start date, while cultureNunber formats the responsivity
        /// numbers.
        /// </summary>
        static void WritePowermeterHeader(StreamWriter outStream, PMDevice powerMeter, StatisticsScopeManager manager, CultureInfo cultureInfo, CultureInfo cultureNunber)
        {
            // Maps the column-separator setting to a character. "Tab" gives a tab. "CSV" gives ";"
            // when the decimal separator is "," and "," otherwise, so numbers like 1,5 never split
            // a column. Any other key is used as the separator text itself.
            string separator = manager.ColumnSeparator.Key; 
            if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
            else if (manager.ColumnSeparator.Key.Equals("CSV"))
            {
                if (manager.DecimalSeparator.Key.Equals(","))
                    separator = ";";
                else
                    separator = ",";
            }
            // Reads product name and file version from the executable next to the entry assembly;
            // if that file or the entry assembly can't be read, the catch writes a fixed
            // placeholder line instead.
            try
            {
                // GetEntryAssembly can be null when the process was not started from a managed
                // executable; the resulting exception falls into the catch below.
                var assemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                var productName = FileVersionInfo.GetVersionInfo(assemblyPath + @"\Thorlabs Optical Parameter Monitor.exe").ProductName;
                var version = FileVersionInfo.GetVersionInfo(assemblyPath + @"\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                outStream.WriteLine(productName + " " + version);
            }
            catch
            {
                // Placeholder title used whenever the version lookup fails, so the header always
                // starts with one title line.
                outStream.WriteLine("Optical Parameter Monitor Vx.x.x.x");
            }
            outStream.WriteLine("");
            // Each header row is "label<separator>value", so a spreadsheet shows labels in the
            // first column and values in the second.
            outStream.WriteLine("Power Meter" + separator + powerMeter.Name);
            outStream.WriteLine("Power Meter SN" + separator +  powerMeter.SerialNumber);
            outStream.WriteLine("Sensor" + separator + powerMeter.Sensor.Name);
            outStream.WriteLine("Sensor SN" + separator + powerMeter.Sensor.SerialNumber);
            outStream.WriteLine("Sensor Type" + separator + powerMeter.Sensor.SType);

            // Type checks run in order and the first match wins. Photodiode adapters print A/W,
            // thermopile and four-quadrant adapters V/W, and pyro adapters V/J, each with five
            // significant digits in the number culture. A sensor matching none of them gets a
            // "Wavelength" row instead, rounded to whole nanometres (632.8 prints as 633).
            if (powerMeter.Sensor is PhotoAdapter)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as PhotoAdapter).PhotodiodeResponsivity.Value.ToString("G5", cultureNunber) + " A/W");
            else if (powerMeter.Sensor is PhotoAdapterPM103)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as PhotoAdapterPM103).PhotodiodeResponsivity.Value.ToString("G5", cultureNunber) + " A/W");
            else if (powerMeter.Sensor is ThermoAdapter)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as ThermoAdapter).ThermopileResponsivity.Value.ToString("G5", cultureNunber) + " V/W");
            else if (powerMeter.Sensor is ThermoAdapterPM5020)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as ThermoAdapterPM5020).ThermopileResponsivity.Value.ToString("G5", cultureNunber) + " V/W");
            else if (powerMeter.Sensor is PyroAdapter)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as PyroAdapter).PyrosensorResponsivity.Value.ToString("G5", cultureNunber) + " V/J");
            else if (powerMeter.Sensor is PyroAnalogAdapter)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as PyroAnalogAdapter).PyrosensorResponsivity.Value.ToString("G5", cultureNunber) + " V/J");
            else if (powerMeter.Sensor is PyroAdapterPM103)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as PyroAdapterPM103).PyrosensorResponsivity.Value.ToString("G5", cultureNunber) + " V/J");
            else if (powerMeter.Sensor is FourQuadrantAdapter)
                outStream.WriteLine("Responsivity" + separator + (powerMeter.Sensor as FourQuadrantAdapter).ThermopileResponsivity.Value.ToString("G5", cultureNunber) + " V/W");
            else
                outStream.WriteLine("Wavelength" + separator + powerMeter.Sensor.Wavelength.Value.ToString("F0") + " nm");

            // Only PM103 photodiode sensors get a Mode row: PEAK when PulsedMode is PEAK and CW
            // for every other state.
            if (powerMeter.Sensor is PhotoPM103)
                outStream.WriteLine("Mode" + separator + ((powerMeter.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK ? "PEAK" : "CW"));

            // A null range skips all range logic and writes the fixed "Range;None" row.
            if (powerMeter.Sensor.MeasurementValueRange != null)
            {
                // With auto-ranging on, the row says "Auto" plus a third column noting that the
                // range could change during the run, since no single range key applies.
                if (powerMeter.Sensor is SensorWithPowerMeasurement && (powerMeter.Sensor as SensorWithPowerMeasurement).AutoRange)
                {
                    outStream.WriteLine("Range" + separator + "Auto" + separator + "range changed during the measurement.");
                }
                else if (manager.RangeChangeInLiveMode && (manager.SelectedChartMode == (int)StatisticsScopeManager.StatisticsScopeChartMode.Scope))
                {
                    // Scope mode with live range changes writes the sensor's current range key,
                    // the same text as the fallback branch below.
                    outStream.WriteLine("Range" + separator + powerMeter.Sensor.MeasurementValueRange.Key);

                }
                else
                {
                    outStream.WriteLine("Range" + separator + powerMeter.Sensor.MeasurementValueRange.Key);
                }
            }
            else
            {
                // This row uses a literal ";" and not the computed separator.
                outStream.WriteLine("Range;None");
            }

            // The start time comes from the first scope sample, or else the first position sample,
            // or else the current clock when both lists are empty.
            string date = "";
            var firstRecord = DateTime.Now;
            if (manager.LastMeasurements.Count > 0)
                firstRecord = manager.LastMeasurements.First().Item1;
            else if (manager.LastMeasAndPositions.Count > 0)
                firstRecord = manager.LastMeasAndPositions.First().Item1;
            // Builds the date part from the culture's general format and the time part from a
            // fixed 24-hour pattern, so the time never carries an AM/PM suffix.
            try
            {
                date = firstRecord.ToString(cultureInfo);
                // Keeps only the text before the first space, which in the general format is the
                // date. If there is no space, IndexOf gives -1, Substring throws, and the catch
                // falls back to the fixed pattern.
                date = date.Substring(0, date.IndexOf(" "));
                date += firstRecord.ToString(" HH:mm:ss");
            }
            catch
            {
                // Culture-independent fallback with year, month, day and 24-hour time.
                date = firstRecord.ToString("yyyy-MM-dd HH:mm:ss");
            }
            outStream.WriteLine("");
            outStream.WriteLine("Start of Measurement" + separator + date);
            // Elapsed time is written as hours:minutes:seconds:milliseconds; for example, 1 h 2
            // min 3.456 s prints as 01:02:03:456.
            outStream.WriteLine("Elapsed Time" + separator + manager.EllapsedTime.ToString(@"hh\:mm\:ss\:fff"));
            // Samples is also the divisor for the histogram percentages written later in the same
            // file.
            outStream.WriteLine("Samples" + separator + manager.Samples.ToString());
            outStream.WriteLine("");
        }

        /// <summary>
        /// Same layout as the power meter header: separator mapping, version line and trailing
        /// timing block. The device rows list the photon counter's name, custom name, serial
        /// number, bin length, dead time, zero value and measurement mode.
        /// </summary>
        static void WriteSPCNTHeader(StreamWriter outStream, SPCNT spcnt, StatisticsScopeManager manager, CultureInfo cultureInfo, CultureInfo cultureNunber)
        {
            string separator = manager.ColumnSeparator.Key; 
            if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
            else if (manager.ColumnSeparator.Key.Equals("CSV"))
            {
                if (manager.DecimalSeparator.Key.Equals(","))
                    separator = ";";
                else
                    separator = ",";
            }
            try
            {
                var assemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                var productName = FileVersionInfo.GetVersionInfo(assemblyPath + @"\Thorlabs Optical Parameter Monitor.exe").ProductName;
                var version = FileVersionInfo.GetVersionInfo(assemblyPath + @"\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                outStream.WriteLine(productName + " " + version);
            }
            catch
            {
                outStream.WriteLine("Optical Parameter Monitor Vx.x.x.x");
            }
            outStream.WriteLine("");
            outStream.WriteLine("Single Photon Counter" + separator + spcnt.Name);
            outStream.WriteLine("Custom Name" + separator + spcnt.CustomName);
            outStream.WriteLine("Serial Number" + separator + spcnt.SerialNumber);
            // Bin length, dead time, zero value and mode use plain ToString or concatenation, not
            // cultureNunber, so their decimal mark follows the process culture.
            outStream.WriteLine("Bin Length" + separator + spcnt.BinWidth.ToString());
            outStream.WriteLine("Dead Time" + separator + spcnt.DeadTime.Value.ToString());
            outStream.WriteLine("Zero Value" + separator + spcnt.ZeroAdjust);
            outStream.WriteLine("Measurement Mode" + separator + spcnt.MeasMode.ToString());

            // Start time is taken the same way as in the power meter header: first scope sample,
            // then first position sample, then now, with a fixed-pattern fallback.
            string date = "";
            var firstRecord = DateTime.Now;
            if (manager.LastMeasurements.Count > 0)
                firstRecord = manager.LastMeasurements.First().Item1;
            else if (manager.LastMeasAndPositions.Count > 0)
                firstRecord = manager.LastMeasAndPositions.First().Item1;
            try
            {
                date = firstRecord.ToString(cultureInfo);
                date = date.Substring(0, date.IndexOf(" "));
                date += firstRecord.ToString(" HH:mm:ss");
            }
            catch
            {
                date = firstRecord.ToString("yyyy-MM-dd HH:mm:ss");
            }
            outStream.WriteLine("");
            outStream.WriteLine("Start of Measurement" + separator + date);
            outStream.WriteLine("Elapsed Time" + separator + manager.EllapsedTime.ToString(@"hh\:mm\:ss\:fff"));
            outStream.WriteLine("Samples" + separator + manager.Samples.ToString());
            outStream.WriteLine("");
        }
        
        /// <summary>
        /// Wavelength meter header with the same version line and timing block as the other
        /// headers, but only four device rows (name, custom name, serial number, measurement mode).
        /// </summary>
        static void WriteWavelengthMeterHeader(StreamWriter outStream, WavelengthMeter.WavelengthMeter wlMeter, StatisticsScopeManager manager, CultureInfo cultureInfo, CultureInfo cultureNunber)
        {
            string separator = manager.ColumnSeparator.Key;
            if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
            else if (manager.ColumnSeparator.Key.Equals("CSV"))
            {
                if (manager.DecimalSeparator.Key.Equals(","))
                    separator = ";";
                else
                    separator = ",";
            }
            try
            {
                var assemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                var productName = FileVersionInfo.GetVersionInfo(assemblyPath + @"\Thorlabs Optical Parameter Monitor.exe").ProductName;
                var version = FileVersionInfo.GetVersionInfo(assemblyPath + @"\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                outStream.WriteLine(productName + " " + version);
            }
            catch
            {
                outStream.WriteLine("Optical Parameter Monitor Vx.x.x.x");
            }
            outStream.WriteLine("");
            // The device rows carry no responsivity or range, unlike the power meter header.
            outStream.WriteLine("Wavelength Meter" + separator + wlMeter.Name);
            outStream.WriteLine("Custom Name" + separator + wlMeter.CustomName);
            outStream.WriteLine("Serial Number" + separator + wlMeter.SerialNumber);
            outStream.WriteLine("Measurement Mode" + separator + wlMeter.MeasMode.ToString());

            // Start time is taken the same way as in the other two headers.
            string date = "";
            var firstRecord = DateTime.Now;
            if (manager.LastMeasurements.Count > 0)
                firstRecord = manager.LastMeasurements.First().Item1;
            else if (manager.LastMeasAndPositions.Count > 0)
                firstRecord = manager.LastMeasAndPositions.First().Item1;
            try
            {
                date = firstRecord.ToString(cultureInfo);
                date = date.Substring(0, date.IndexOf(" "));
                date += firstRecord.ToString(" HH:mm:ss");
            }
            catch
            {
                date = firstRecord.ToString("yyyy-MM-dd HH:mm:ss");
            }
            outStream.WriteLine("");
            outStream.WriteLine("Start of Measurement" + separator + date);
            outStream.WriteLine("Elapsed Time" + separator + manager.EllapsedTime.ToString(@"hh\:mm\:ss\:fff"));
            outStream.WriteLine("Samples" + separator + manager.Samples.ToString());
            outStream.WriteLine("");
        }
        
#endregion

        #region Public Methods

        /// <summary>
        /// Writes the "--Statistics--" block: minimum, maximum, mean, standard deviation and ratio.
        /// Numbers use five significant digits in cultInfo, which callers pass as the number
        /// culture, so the decimal mark matches the separator choice.
        /// </summary>
        public static void WriteStatisticsGraphData(StreamWriter outStream, string measUnit, StatisticsScopeManager manager, CultureInfo cultInfo )
        {
            // Recomputes the separator with the same mapping as the headers, because this method
            // is public and gets no separator argument.
            string separator = manager.ColumnSeparator.Key;
            if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
            else if (manager.ColumnSeparator.Key.Equals("CSV"))
            {
                if (manager.DecimalSeparator.Key.Equals(","))
                    separator = ";";
                else
                    separator = ",";
            }
            outStream.WriteLine("--Statistics--");
            // When the on-display minimum is NaN or infinite, that value is printed (for example
            // "NaN"). Otherwise the method prints Minimum, not MinimumOnDisplay.
            if (double.IsNaN(manager.MinimumOnDisplay) || double.IsInfinity(manager.MinimumOnDisplay))
            {
                outStream.WriteLine("Minimum [" + measUnit + "]" + separator + manager.MinimumOnDisplay.ToString("G5", cultInfo));
            }
            else
            {
                outStream.WriteLine("Minimum [" + measUnit + "]" + separator + manager.Minimum.ToString("G5", cultInfo));
            }
            // Same rule for the maximum: a non-finite on-display value is printed as is; otherwise
            // Maximum is used.
            if (double.IsNaN(manager.MaximumOnDisplay) || double.IsInfinity(manager.MaximumOnDisplay))
            {
                outStream.WriteLine("Maximum [" + measUnit + "]" + separator + manager.MaximumOnDisplay.ToString("G5", cultInfo));
            }
            else
            {
                outStream.WriteLine("Maximum [" + measUnit + "]" + separator + manager.Maximum.ToString("G5", cultInfo));
            }
            // The mean is printed as it is, even when it is NaN.
            outStream.WriteLine("Mean [" + measUnit + "]" + separator + manager.MeanValue.ToString("G5", cultInfo));
            // A NaN standard deviation, such as from too few samples, prints " --- " instead of
            // the text NaN.
            if (double.IsNaN(manager.StdDevValue))
            {
                outStream.WriteLine("Standard Deviation [" + measUnit + "]" + separator + " --- ");
            }
            else
            {
                outStream.WriteLine("Standard Deviation [" + measUnit + "]" + separator + manager.StdDevValue.ToString("G5", cultInfo));
            }
            // Ratio is already a string, so its decimal mark is swapped to match the chosen
            // decimal separator; with "." selected, "1,25" becomes "1.25". When DecimalSeparator
            // is null, no swap happens.
            string ratio = manager.Ratio; //correct the decimal shown in the value as CSV requeriment
            if (manager.Ratio.Contains(",") && manager.DecimalSeparator!=null && manager.DecimalSeparator.Key.Equals("."))
                ratio = manager.Ratio.Replace(',', '.');
            else if (manager.Ratio.Contains(".") && manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                ratio = manager.Ratio.Replace('.', ',');

            // A blank line follows, ending the statistics block before the next section.
            outStream.WriteLine("Ratio" + separator + ratio);
            outStream.WriteLine("");
        }
        
        /// <summary>
        /// Writes a power meter scope export: header, statistics, then one row per sample with
        /// milliseconds since the first sample and the measured value. An existing file at path is
        /// overwritten.
        /// </summary>
        static void SavePowermeterScopeData(PMDevice powerMeter, string path, StatisticsScopeManager manager, IMessenger logger)
        {
            // Nothing is written, and no file is created, when there is no device or no scope
            // sample.
            if ((powerMeter == null) || (manager.LastMeasurements.Count == 0))
                return;

            try
            {
                // Every time value is measured from this first sample, so the first row always
                // shows 0.000.
                DateTime firstTime = manager.LastMeasurements.First().Item1;
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }
                
                // append is false, so any existing file is replaced. Encoding.UTF8 makes
                // StreamWriter write a byte-order mark at the start.
                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    // cultInfo ("en") is used only for the start date. cultNumber is invariant
                    // (decimal point) unless the user chose ",", in which case German formatting
                    // supplies a decimal comma.
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    // The header goes first, then the statistics, then the graph data; the data
                    // rows reuse the separator computed above.
                    WritePowermeterHeader(w, powerMeter, manager, cultInfo, cultNumber);
                    WriteStatisticsGraphData(w, powerMeter.Sensor.MeasurementUnit, manager, cultNumber);
                    w.WriteLine("--Graph Data--");
                    // The value column title combines the sensor's measurement type and unit, for
                    // example "Power (W)" when those are the sensor's texts.
                    w.WriteLine("Time (ms)" + separator + powerMeter.Sensor.MeasurementType + " (" + powerMeter.Sensor.MeasurementUnit + ")");
                    // Pyro sensors and PM103 photodiodes in PEAK mode skip NaN samples; all other
                    // sensors write every sample, including NaN values.
                    if ((powerMeter.Sensor is Pyro) || ((powerMeter.Sensor is PhotoPM103) && (powerMeter.Sensor as PhotoPM103).PulsedMode == PM103PhotoState.PEAK))
                    {
                        foreach (var line in manager.LastMeasurements)
                        {
                            if (double.IsNaN(line.Item2))
                                continue;
                            // Time since the first sample in milliseconds with three decimals; a
                            // sample taken 2.5 s later prints 2500.000, or 2500,000 in German
                            // formatting.
                            double timeSpan = (line.Item1 - firstTime).TotalMilliseconds;
                            // G5 keeps five significant digits; for example 0.000123456 becomes
                            // 0.00012346.
                            w.WriteLine(timeSpan.ToString("F3", cultNumber) + separator + line.Item2.ToString("G5", cultNumber));
                        }
                    }
                    else
                    {
                        // This loop writes every sample in LastMeasurements, NaN values included.
                        foreach (var line in manager.LastMeasurements)
                        {
                            double timeSpan = (line.Item1 - firstTime).TotalMilliseconds;
                            w.WriteLine(timeSpan.ToString("F3", cultNumber) + separator + line.Item2.ToString("G5", cultNumber));
                        }
                    }
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the separator, opening or writing the file is logged
                // with its message and not rethrown.
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Photon counter version of the scope export: same guard, file handling, section order and
        /// row format as the power meter export, with no NaN filtering.
        /// </summary>
        static void SaveSPCNTScopeData(SPCNT spcnt, string path, StatisticsScopeManager manager, IMessenger logger)
        {
            if ((spcnt == null) || (manager.LastMeasurements.Count == 0))
                return;

            try
            {
                DateTime firstTime = manager.LastMeasurements.First().Item1;
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }

                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    WriteSPCNTHeader(w, spcnt, manager, cultInfo, cultNumber);
                    WriteStatisticsGraphData(w, spcnt.MeasurementUnit, manager, cultNumber);
                    w.WriteLine("--Graph Data--");
                    // The value column is titled with the counter's measurement value and unit
                    // instead of a sensor measurement type.
                    w.WriteLine("Time (ms)" + separator + spcnt.MeasValue.ToString() + " (" + spcnt.MeasurementUnit + ")");
                    foreach (var line in manager.LastMeasurements)
                    {
                        double timeSpan = (line.Item1 - firstTime).TotalMilliseconds;
                        w.WriteLine(timeSpan.ToString("F3", cultNumber) + separator + line.Item2.ToString("G5", cultNumber));
                    }
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Wavelength meter version of the scope export, with the same guard, section order and row
        /// format as the power meter export.
        /// </summary>
        static void SaveWavelengthMeterScopeData(WavelengthMeter.WavelengthMeter wlMeter, string path, StatisticsScopeManager manager, IMessenger logger)
        {
            if ((wlMeter == null) || (manager.LastMeasurements.Count == 0))
                return;

            try
            {
                DateTime firstTime = manager.LastMeasurements.First().Item1;
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }

                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    WriteWavelengthMeterHeader(w, wlMeter, manager, cultInfo, cultNumber);
                    WriteStatisticsGraphData(w, wlMeter.MeasurementUnit, manager, cultNumber);
                    w.WriteLine("--Graph Data--");
                    // The value column title holds only the unit in parentheses, with no
                    // measurement name.
                    w.WriteLine("Time (ms)" + separator + " (" + wlMeter.MeasurementUnit + ")");
                    foreach (var line in manager.LastMeasurements)
                    {
                        double timeSpan = (line.Item1 - firstTime).TotalMilliseconds;
                        w.WriteLine(timeSpan.ToString("F3", cultNumber) + separator + line.Item2.ToString("G5", cultNumber));
                    }
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Chooses the scope writer from manager.Source's runtime type. The three checks are
        /// independent, not else-if, and a source matching none of them writes nothing.
        /// </summary>
        public static void SaveScopeData(string path, StatisticsScopeManager manager, IMessenger logger)
        {
            // A power meter source goes to the power meter scope writer, which returns early when
            // there is no scope sample.
            PMDevice powerMeter = manager.Source as PMDevice;
            if (powerMeter != null)
                SavePowermeterScopeData(powerMeter,path, manager, logger);

            SPCNT spcnt = manager.Source as SPCNT;
            if (spcnt != null)
                SaveSPCNTScopeData(spcnt, path, manager, logger);

            WavelengthMeter.WavelengthMeter wlMeter = manager.Source as WavelengthMeter.WavelengthMeter;
            if (wlMeter != null)
                SaveWavelengthMeterScopeData(wlMeter, path, manager, logger);
        }
        
        /// <summary>
        /// Writes the power meter scope export with two position columns from LastMeasAndPositions,
        /// where Item1 is the time, Item2 the value, and Item3 and Item4 the X and Y positions.
        /// </summary>
        public static void Save4QScopeData(string path, StatisticsScopeManager manager, IMessenger logger )
        {
            PMDevice powerMeter = manager.Source as PMDevice;
            // Returns silently when the source is not a power meter or no position sample exists;
            // LastMeasurements is not consulted.
            if ((powerMeter == null) || (manager.LastMeasAndPositions.Count == 0))
                return;

            try
            {
                // Times are relative to the first position sample, not the first plain scope
                // sample.
                DateTime firstTime = manager.LastMeasAndPositions.First().Item1;
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }
                
                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    WritePowermeterHeader(w, powerMeter, manager, cultInfo, cultNumber);
                    WriteStatisticsGraphData(w, powerMeter.Sensor.MeasurementUnit, manager, cultNumber);
                    w.WriteLine("--Graph Data--");
                    // FourQuadrantAdapter sensors report positions in arbitrary units; every other
                    // sensor is labelled in millimetres.
                    if (powerMeter.Sensor is FourQuadrantAdapter)
                        w.WriteLine("Time (ms)" + separator + powerMeter.Sensor.MeasurementType + " (" + powerMeter.Sensor.MeasurementUnit + ")" + separator + "Position X (a.u.)" + separator + "Position Y (a.u.)");
                    else
                        w.WriteLine("Time(ms)" + separator + powerMeter.Sensor.MeasurementType + " (" + powerMeter.Sensor.MeasurementUnit + ")" + separator + "Position X (mm)" + separator + "Position Y (mm)");
                    foreach (var line in manager.LastMeasAndPositions)
                    {
                        double timeSpan = (line.Item1 - firstTime).TotalMilliseconds;
                        // Positions use N3, which adds group separators: 1234.5678 prints
                        // 1,234.568 invariantly and 1.234,568 in German formatting.
                        string lineToWrite = timeSpan.ToString("F3", cultNumber) + separator + line.Item2.ToString("G5", cultNumber)
                            + separator + line.Item3.ToString("N3", cultNumber) + separator + line.Item4.ToString("N3", cultNumber);
                        w.WriteLine(lineToWrite);
                    }
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a power meter histogram export: header, measurement type, column titles, one row
        /// per bucket, then statistics. Unlike the scope exports, there is no empty-data guard
        /// here.
        /// </summary>
        public static void SavePowermeterHistogram(PMDevice powerMeter, string path, StatisticsScopeManager manager, IMessenger logger)
        {
            try
            {
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }
                
                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    // Here the histogram comes before the statistics block, the reverse of the
                    // scope export order.
                    WritePowermeterHeader(w, powerMeter, manager, cultInfo, cultNumber);
                    w.WriteLine(powerMeter.Sensor.MeasurementType);
                    w.WriteLine("Min.(" + powerMeter.Sensor.MeasurementUnit + ")" + separator
                        + "Max.(" + powerMeter.Sensor.MeasurementUnit + ")" + separator + "Percentage(%)" + separator + "Count");
                    w.WriteLine("");
                    // Each row needs Limits[j] and Limits[j + 1], so Limits must have at least one
                    // more entry than Buckets; otherwise the index error is caught and logged with
                    // the file partly written.
                    for (int j = 0; j < manager.HistogramCalculator.Buckets.Count; j++)
                    {
                        // The percentage is the bucket count times 100 divided by the sample
                        // count, with one decimal; 25 of 200 samples gives 12.5. The division is
                        // floating point, so zero samples prints infinity or NaN text instead of
                        // throwing.
                        w.WriteLine(manager.HistogramCalculator.Limits[j].Item1.ToString("G5", cultNumber) + separator + manager.HistogramCalculator.Limits[j + 1].Item1.ToString("G5", cultNumber)
                        + separator + (manager.HistogramCalculator.Buckets[j].Y * 100.0 / manager.Samples).ToString("N1", cultNumber) + separator + manager.HistogramCalculator.Buckets[j].Y.ToString());
                    }
                    w.WriteLine("");
                    // Statistics close the file, after a blank line that separates them from the
                    // bucket rows.
                    WriteStatisticsGraphData(w, powerMeter.Sensor.MeasurementUnit, manager, cultNumber);
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Photon counter histogram export, with the same layout, bucket-limit rule and percentage
        /// formula as the power meter histogram.
        /// </summary>
        public static void SaveSPCNTHistogram(SPCNT spcnt, string path, StatisticsScopeManager manager, IMessenger logger)
        {
            try
            {
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }
                
                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    WriteSPCNTHeader(w, spcnt, manager, cultInfo, cultNumber);
                    // The counter's measurement value is written on its own line, in the same
                    // place the power meter export puts the measurement type.
                    w.WriteLine(spcnt.MeasValue);
                    w.WriteLine("Min.(" + spcnt.MeasurementUnit + ")" + separator
                        + "Max.(" + spcnt.MeasurementUnit + ")" + separator + "Percentage(%)" + separator + "Count");
                    w.WriteLine("");
                    for (int j = 0; j < manager.HistogramCalculator.Buckets.Count; j++)
                    {
                        w.WriteLine(manager.HistogramCalculator.Limits[j].Item1.ToString("G5", cultNumber) + separator + manager.HistogramCalculator.Limits[j + 1].Item1.ToString("G5", cultNumber)
                        + separator + (manager.HistogramCalculator.Buckets[j].Y * 100.0 / manager.Samples).ToString("N1", cultNumber) + separator + manager.HistogramCalculator.Buckets[j].Y.ToString());
                    }
                    w.WriteLine("");
                    WriteStatisticsGraphData(w, spcnt.MeasurementUnit, manager, cultNumber);
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Wavelength meter histogram export, with the same bucket rows and trailing statistics as
        /// the other histogram writers.
        /// </summary>
        public static void SaveWavelengthMeterHistogram(WavelengthMeter.WavelengthMeter wlMeter, string path, StatisticsScopeManager manager, IMessenger logger)
        {
            try
            {
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }
                
                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    WriteWavelengthMeterHeader(w, wlMeter, manager, cultInfo, cultNumber);
                    // Column titles follow the header directly; no measurement-name line is
                    // written before them.
                    w.WriteLine("Min.(" + wlMeter.MeasurementUnit + ")" + separator
                        + "Max.(" + wlMeter.MeasurementUnit + ")" + separator + "Percentage(%)" + separator + "Count");
                    w.WriteLine("");
                    for (int j = 0; j < manager.HistogramCalculator.Buckets.Count; j++)
                    {
                        w.WriteLine(manager.HistogramCalculator.Limits[j].Item1.ToString("G5", cultNumber) + separator + manager.HistogramCalculator.Limits[j + 1].Item1.ToString("G5", cultNumber)
                        + separator + (manager.HistogramCalculator.Buckets[j].Y * 100.0 / manager.Samples).ToString("N1", cultNumber) + separator + manager.HistogramCalculator.Buckets[j].Y.ToString());
                    }
                    w.WriteLine("");
                    WriteStatisticsGraphData(w, wlMeter.MeasurementUnit, manager, cultNumber);
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }
        
        /// <summary>
        /// Chooses the histogram writer from manager.Source's runtime type through three
        /// independent checks; a source matching none of them writes nothing.
        /// </summary>
        public static void SaveHistogram(string path, StatisticsScopeManager manager, IMessenger logger)
        {
            PMDevice powerMeter = manager.Source as PMDevice;
            if (powerMeter != null)
                SavePowermeterHistogram(powerMeter, path, manager, logger);

            SPCNT spcnt = manager.Source as SPCNT;
            if (spcnt != null)
                SaveSPCNTHistogram(spcnt, path, manager, logger);

            WavelengthMeter.WavelengthMeter wlMeter = manager.Source as WavelengthMeter.WavelengthMeter;
            if (wlMeter != null)
                SaveWavelengthMeterHistogram(wlMeter, path, manager, logger);
        }
        
        /// <summary>
        /// Writes the four-quadrant export: header, sensor orientation, X and Y position
        /// histograms, statistics, then the full time/value/position data. Returns silently without
        /// a power meter source or without position samples.
        /// </summary>
        public static void Save4QHistogram(string path, StatisticsScopeManager manager, IMessenger logger)
        {
            PMDevice powerMeter = manager.Source as PMDevice;
            if ((powerMeter == null) || (manager.LastMeasAndPositions.Count == 0))
                return;

            // fourQ is null when the sensor is not a FourQuadrant. Reading Orientation then
            // throws, and the catch logs it, leaving only the header in the file.
            FourQuadrant fourQ = powerMeter.Sensor as FourQuadrant;
            try
            {
                DateTime firstTime = manager.LastMeasAndPositions.First().Item1;
                string separator = manager.ColumnSeparator.Key;
                if (manager.ColumnSeparator.Key.Equals("Tab")) separator = "\t";
                else if (manager.ColumnSeparator.Key.Equals("CSV"))
                {
                    if (manager.DecimalSeparator.Key.Equals(","))
                        separator = ";";
                    else
                        separator = ",";
                }
                
                using (StreamWriter w = new StreamWriter(path, false, Encoding.UTF8))
                {
                    CultureInfo cultInfo = new CultureInfo("en");
                    CultureInfo cultNumber = CultureInfo.InvariantCulture;
                    if (manager.DecimalSeparator != null && manager.DecimalSeparator.Key.Equals(","))
                        cultNumber = new CultureInfo("de");
                    WritePowermeterHeader(w, powerMeter, manager, cultInfo, cultNumber);
                    // The orientation row comes right after the shared power meter header.
                    w.WriteLine("Sensor orientation" + separator + fourQ.Orientation);
                    w.WriteLine("");
                    w.WriteLine("X position histogram");
                    // Both FourQuadrantAdapter and FourQAdapterPM102 sensors are labelled in
                    // arbitrary units; every other sensor is labelled in millimetres.
                    if ((powerMeter.Sensor is FourQuadrantAdapter) || (powerMeter.Sensor is FourQAdapterPM102))
                        w.WriteLine("Min.(a.u.)" + separator + "Max.(a.u.)" + separator + "Percentage(%)" + separator + "Count");
                    else
                        w.WriteLine("Min.(mm)" + separator + "Max.(mm)" + separator + "Percentage(%)" + separator + "Count");
                    w.WriteLine("");
                    // X buckets take their bounds from HistogramPosLimits, formatted with N3, and
                    // need at least Count + 1 limits. Percentages divide by the total sample
                    // count.
                    for (int j = 0; j < manager.HistogramPosX.Buckets.Count; j++)
                    {
                        w.WriteLine(manager.HistogramPosLimits[j].Item1.ToString("N3", cultNumber) + separator +
                            manager.HistogramPosLimits[j + 1].Item1.ToString("N3", cultNumber) + separator +
                            (manager.HistogramPosX.Buckets[j].Y * 100.0 / manager.Samples).ToString("N1", cultNumber) + separator +
                            manager.HistogramPosX.Buckets[j].Y.ToString());
                    }
                    w.WriteLine("");
                    w.WriteLine("Y position histogram");
                    if ((powerMeter.Sensor is FourQuadrantAdapter) || (powerMeter.Sensor is FourQAdapterPM102))
                        w.WriteLine("Min.(a.u.)" + separator + " Max.(a.u.)" + separator + " Percentage(%)" + separator + " Count");
                    else
                        w.WriteLine("Min.(mm)" + separator + " Max.(mm)" + separator + " Percentage(%)" + separator + " Count");
                    w.WriteLine("");
                    // The Y histogram reuses the same HistogramPosLimits as X, so both axes share
                    // bucket boundaries. Its column titles above carry a leading space after each
                    // separator.
                    for (int j = 0; j < manager.HistogramPosY.Buckets.Count; j++)
                    {
                        w.WriteLine(manager.HistogramPosLimits[j].Item1.ToString("N3", cultNumber) + separator +
                            manager.HistogramPosLimits[j + 1].Item1.ToString("N3", cultNumber) + separator +
                            (manager.HistogramPosY.Buckets[j].Y * 100.0 / manager.Samples).ToString("N1", cultNumber) + separator +
                            manager.HistogramPosY.Buckets[j].Y.ToString());
                    }
                    w.WriteLine("");
                    // After the histograms come the statistics and then the same time, value, X
                    // and Y rows that Save4QScopeData writes.
                    WriteStatisticsGraphData(w, powerMeter.Sensor.MeasurementUnit, manager, cultNumber);
                    w.WriteLine("--Graph Data--");
                    if ((powerMeter.Sensor is FourQuadrantAdapter) || (powerMeter.Sensor is FourQAdapterPM102))
                        w.WriteLine("Time(ms)" + separator + powerMeter.Sensor.MeasurementType + " (" + powerMeter.Sensor.MeasurementUnit + ")" + separator + "Position X (a.u.)" + separator + "Position Y (a.u.)");
                    else
                        w.WriteLine("Time(ms)" + separator + powerMeter.Sensor.MeasurementType + " (" + powerMeter.Sensor.MeasurementUnit + ")" + separator + "Position X (mm)" + separator + "Position Y (mm)");
                    // Each row is time since the first position sample, the value with five
                    // significant digits, and the X and Y positions in N3 format.
                    foreach (var line in manager.LastMeasAndPositions)
                    {
                        double timeSpan = (line.Item1 - firstTime).TotalMilliseconds;
                        string lineToWrite = timeSpan.ToString("F3", cultNumber) + separator + line.Item2.ToString("G5", cultNumber)
                            + separator + line.Item3.ToString("N3", cultNumber) + separator + line.Item4.ToString("N3", cultNumber);
                        w.WriteLine(lineToWrite);
                    }
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; a file that was already opened keeps
                // whatever was written before the failure.
                logger.SaveOnLogfile("Couldnt save file : " + ex.Message);
            }
        }

        #endregion
    }
}

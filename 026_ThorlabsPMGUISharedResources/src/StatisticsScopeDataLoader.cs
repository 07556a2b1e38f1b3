using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// The implementation of the BaseGraphRecordLoader for the statistics and scope views. It
    /// loads a capture file, as RecordData.StartRecord writes it, into the measurement lists of a
    /// StatisticsScopeManager and computes its statistics.
    /// </summary>
    /// <seealso cref="Thorlabs.PMGUI.SharedResources.BaseGraphRecordLoader" />
    public class StatisticsScopeDataLoader : BaseGraphRecordLoader
    {
        /// <summary>
        /// The work queue of the manager that owns this loader.
        /// </summary>
        private readonly ConcurrentQueue<Action> actionQueue;

        /// <summary>
        /// The is busy
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsScopeDataLoader"/> class.
        /// </summary>
        /// <param name="actionQueue">The work queue of the manager.</param>
        /// <param name="logger">The logger.</param>
        public StatisticsScopeDataLoader(ConcurrentQueue<Action> actionQueue, IMessenger logger) : base(logger)
        {
            this.actionQueue = actionQueue;
        }

        /// <summary>
        /// Gets the captures loaded so far as (device identifier, file path), in load order.
        /// </summary>
        public List<Tuple<string, string>> FilesRecorded { get; } = new List<Tuple<string, string>>();

        /// <summary>
        /// Gets or sets a value indicating whether a capture is being loaded.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Gets the folder the captures are recorded to; it is created when missing.
        /// </summary>
        public string TempFolder
        {
            get
            {
                string folder = Path.Combine(Path.GetTempPath(), "Thorlabs", "Optical Parameter Monitor", "Captures");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return folder;
            }
        }

        /// <summary>
        /// Determines whether a capture file is open.
        /// </summary>
        public bool IsLoaded()
        {
            return reader != null;
        }

        /// <summary>
        /// Closes the loaded capture and deletes all captures of the temp folder.
        /// </summary>
        public void ClearTempFolder()
        {
            CloseLoadedFile();
            FilesRecorded.Clear();

            foreach (string capture in Directory.GetFiles(TempFolder, "cap_*"))
            {
                // A capture still held by another process stays; the next clear removes it.
                try
                {
                    File.Delete(capture);
                }
                catch (Exception ex)
                {
                    logger.SaveOnLogfile("Can't delete capture " + capture + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads a capture file into the manager and computes its statistics.
        /// </summary>
        /// <param name="manager">The statistics scope manager to fill.</param>
        /// <param name="filePath">The capture file path.</param>
        /// <param name="culture">The culture the statistics texts are formatted with.</param>
        public void LoadData(StatisticsScopeManager manager, string filePath, CultureInfo culture)
        {
            if (!File.Exists(filePath))
            {
                logger.SaveOnLogfile("Can't load file: " + filePath);
                return;
            }

            CloseLoadedFile();
            ResetInitParams();

            file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader = new StreamReader(file);

            // The header ends with the column titles "Time (ms);Type (unit)", followed by the two
            // position columns for four-quadrant sensors. The start time is written in "en" format.
            DateTime startTime = DateTime.Now;
            string measurementType = string.Empty;
            string measurementUnit = string.Empty;
            string line;
            headerSize = 0;
            while ((line = reader.ReadLine()) != null)
            {
                headerSize++;
                string[] parts = line.Split(separator);
                if (line.StartsWith("Start of Measurement") && parts.Length > 1)
                {
                    DateTime parsedTime;
                    if (DateTime.TryParse(parts[1].Trim(), new CultureInfo("en"), DateTimeStyles.None, out parsedTime))
                    {
                        startTime = parsedTime;
                    }
                }
                else if (line.StartsWith("Mode") && parts.Length > 1)
                {
                    isPulsedData = parts[1].Trim().Equals("PEAK");
                }
                else if (line.StartsWith("Time (ms)"))
                {
                    if (parts.Length >= 2)
                    {
                        string[] typeAndUnit = parts[1].Split('(');
                        measurementType = typeAndUnit[0].Trim();
                        measurementUnit = typeAndUnit.Length > 1 ? typeAndUnit[1].TrimEnd(')') : string.Empty;
                    }

                    if (parts.Length >= 4)
                    {
                        hasPositionData = true;
                        positionsUnit = parts[2].Contains("mm") ? "mm" : string.Empty;
                    }

                    break;
                }
            }

            // Each row holds the milliseconds since the start and the value, both in invariant
            // format, then the positions when present. Rows that don't parse are skipped.
            List<Tuple<DateTime, double>> measurements = new List<Tuple<DateTime, double>>();
            List<Tuple<DateTime, double, float, float>> measAndPositions = new List<Tuple<DateTime, double, float, float>>();
            while ((line = reader.ReadLine()) != null)
            {
                string[] parts = line.Split(separator);
                float milliseconds;
                if (parts.Length < 2 || !float.TryParse(parts[0], NumberStyles.Float, formatProvider, out milliseconds))
                {
                    continue;
                }

                lastMilliseconds = milliseconds;
                if (float.IsNaN(firstMilliseconds))
                {
                    firstMilliseconds = milliseconds;
                }

                double value;
                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out value))
                {
                    value = double.NaN;
                }

                DateTime time = startTime.AddMilliseconds(milliseconds);
                float posX;
                float posY;
                if (hasPositionData && parts.Length >= 4
                    && float.TryParse(parts[2], NumberStyles.Float, formatProvider, out posX)
                    && float.TryParse(parts[3], NumberStyles.Float, formatProvider, out posY))
                {
                    measAndPositions.Add(new Tuple<DateTime, double, float, float>(time, value, posX, posY));
                }
                else
                {
                    measurements.Add(new Tuple<DateTime, double>(time, value));
                }

                maximalPointsRead++;
            }

            // The statistics are computed the same way as for live data.
            double factor;
            int samples;
            if (measAndPositions.Count > 0)
            {
                manager.LastMeasAndPositions.Clear();
                manager.LastMeasAndPositions.AddRange(measAndPositions);
                manager.ComputeMinMaxMean(manager.LastMeasAndPositions, true);
                factor = manager.GetFactorFromUnitPrefix(manager.Maximum, measurementUnit, manager.Maximum);
                manager.ComputeHistograms(manager.LastMeasAndPositions, factor);
                samples = measAndPositions.Count;
            }
            else
            {
                manager.LastMeasurements.Clear();
                manager.LastMeasurements.AddRange(measurements);
                manager.ComputeMinMaxMean(manager.LastMeasurements, true);
                factor = manager.GetFactorFromUnitPrefix(manager.Maximum, measurementUnit, manager.Maximum);
                manager.ComputeHistogram(manager.LastMeasurements, factor);
                samples = measurements.Count;
            }

            Common.FireActionOnUI(() =>
            {
                manager.Samples = samples;
                // Above MaxSamplesDisplay the count is shown in thousands, e.g. 123456 as "123" ks.
                manager.SamplesDisplay = samples > StatisticsScopeManager.MaxSamplesDisplay ? (samples / 1000).ToString("F0") : samples.ToString();
                manager.SamplesUnit = samples > StatisticsScopeManager.MaxSamplesDisplay ? "ks" : string.Empty;
                manager.StartTimeDisplay = startTime;
                manager.EllapsedTime = TimeSpan.FromMilliseconds(float.IsNaN(firstMilliseconds) ? 0 : lastMilliseconds - firstMilliseconds);
                manager.EllapsedTimeDisplay = manager.EllapsedTime.ToString(@"hh\:mm\:ss");

                manager.Unit = manager.UnitPrefix + measurementUnit;
                manager.YAxisTitle = LocalizationProvider.GetLocalizedValue(measurementType) + " (" + manager.Unit + ")";
                manager.XAxisTitle = LocalizationProvider.GetLocalizedValue("Time") + " (s)";

                // Shown with three decimals in the prefixed unit; a NaN or infinite extreme blanks
                // the statistics as the live view does.
                bool invalidNbrFormat = double.IsInfinity(manager.MinimumOnDisplay) || double.IsInfinity(manager.MaximumOnDisplay) || double.IsNaN(manager.MinimumOnDisplay);
                manager.MeanValue = invalidNbrFormat ? double.NaN : manager.Mean;
                manager.Mean = invalidNbrFormat ? double.NaN : Math.Round(manager.Mean * factor, 3);
                manager.StandardDeviation = invalidNbrFormat ? "---" : Math.Round(manager.LocalstandardDeviation * factor, 3).ToString("F3", culture);
                manager.StdDevValue = invalidNbrFormat ? double.NaN : manager.LocalstandardDeviation;
                manager.Ratio = invalidNbrFormat || manager.Minimum <= 0 ? "---" : (manager.Maximum / manager.Minimum).ToString("F3", culture) + " : 1";
                manager.MinimumOnDisplay = Math.Round(manager.MinimumOnDisplay * factor, 3);
                manager.MaximumOnDisplay = Math.Round(manager.MaximumOnDisplay * factor, 3);
            });
        }
    }
}

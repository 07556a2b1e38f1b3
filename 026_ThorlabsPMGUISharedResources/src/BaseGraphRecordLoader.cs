using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// The class used to read log files
    /// and load there content into the data containers.
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    public class BaseGraphRecordLoader :
        BindableBase
    {
        /// <summary>
        /// The scale factor of the scrollbar
        /// </summary>
        public double RealScrollbarX { get; set; }

        /// <summary>
        /// The scaling width factor of the scrollbar.
        /// Used when compression is occurring
        /// </summary>
        public double RealScrollbarWidth { get; set; } = 1.0;

        /// <summary>
        /// The minimal previous scale factor of the scrollbar
        /// </summary>
        public const double MinimalScrollBarWidth = 0.04;

        /// <summary>
        /// The maximal compress rate used when compression is enabled
        /// </summary>
        public int MaximalCompressRate { get; set; } = 1;

        /// <summary>
        /// The maximal amount of points (data points) drawn in single graph,
        /// when compression is enabled.
        /// </summary>
        public const int AmountToCompress = 5000;

        /// <summary>
        /// The messenger logger to record exception, information and warning
        /// </summary>
        protected readonly IMessenger logger;

        /// <summary>
        /// The maximal measurement value without infinity values
        /// </summary>
        protected double maximalValueWithoutInf;

        /// <summary>
        /// The minimal measurement value without infinity values
        /// </summary>
        protected double minimalValueWithoutInf;

        /// <summary>
        /// Gets the loaded data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public ObservableCollectionFast<Tuple<double, double>> Data { get; }

        /// <summary>
        /// Gets the loaded data for CHx log files.
        /// </summary>
        /// <value>
        /// The data CHs.
        /// </value>
        public ObservableCollectionFast<Tuple<double, double, double>> DataCHs { get; }

        /// <summary>
        /// Gets the loaded data for dispersion log files.
        /// </summary>
        /// <value>
        /// The data with position.
        /// </value>
        public ObservableCollectionFast<Tuple<double, double, float, float>> DataWithPos { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the data will plot maximal zoom out instead of fine details.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [maximal zoom out]; otherwise, <c>false</c>.
        /// </value>
        public bool DataMaxZoomOut { get; set; }

        /// <summary>
        /// The holder variable for the first time stamp in log file
        /// </summary>
        protected float firstMilliseconds = float.NaN;

        /// <summary>
        /// The holder variable for the first deep zoom able time stamp in log file.
        /// </summary>
        protected double firstTimeMaxZoomOut = double.NaN;

        /// <summary>
        /// The holder variable for the last time stamp in log file
        /// </summary>
        protected float lastMilliseconds;

        /// <summary>
        /// The holder variable for the last deep zoom able time stamp in log file
        /// </summary>
        protected double lastTimeMaxZoomOut = double.NaN;

        /// <summary>
        /// The holder variable for the sample rate string from the log file
        /// </summary>
        protected string samplerate = string.Empty;

        /// <summary>
        /// The holder variable for the position unit string from the log file
        /// </summary>
        protected string positionsUnit = string.Empty;

        /// <summary>
        /// The counter used to compute compression rate when panning left.
        /// </summary>
        protected int panLeftCounter;

        /// <summary>
        /// The counter used to compute compression rate when panning right.
        /// </summary>
        protected int panRightCounter;

        /// <summary>
        /// The holder variable for min Y axis in data containers
        /// </summary>
        protected double minScopeYAxis = double.MaxValue;

        /// <summary>
        /// The holder variable for max Y axis in data containers
        /// </summary>
        protected double maxScopeYAxis = double.MinValue;

        /// <summary>
        /// The holder variable for min Y axis in data container
        /// </summary>
        protected double minScopeYAxisPos = double.MaxValue;

        /// <summary>
        /// The holder variable for max Y axis in dta container
        /// </summary>
        protected double maxScopeYAxisPos = double.MinValue;

        /// <summary>
        /// The header size of the loaded log file
        /// </summary>
        protected int headerSize;

        /// <summary>
        /// The maximal data points read from the log file
        /// </summary>
        protected int maximalPointsRead;

        /// <summary>
        /// Flag if log contains pulsed data points
        /// </summary>
        protected bool isPulsedData = false;

        /// <summary>
        /// Flag if log contains position data points
        /// </summary>
        protected bool hasPositionData = false;

        /// <summary>
        /// Flag if log contains two channel data points
        /// </summary>
        protected bool hasTwoChannelsData = false;

        /// <summary>
        /// Holder variable for data received to be addded to the data containers later
        /// </summary>
        protected readonly List<Tuple<double, double>> helpList = new List<Tuple<double, double>>();

        /// <summary>
        /// Holder variable for data received to be addded to the data channel containers later
        /// </summary>
        protected readonly List<Tuple<double, double, double>> helpListChs = new List<Tuple<double, double, double>>();

        /// <summary>
        /// Holder variable for data received to be addded to the data dispersion data containers later
        /// </summary>
        protected readonly List<Tuple<double, double, float, float>> helpListWithPos =
            new List<Tuple<double, double, float, float>>();

        /// <summary>
        /// The number format information in which the log file was saved
        /// </summary>
        protected NumberFormatInfo formatProvider = new NumberFormatInfo() {NumberDecimalSeparator = "."};

        /// <summary>
        /// Separator of data in the log file. Only record with ';' would be processed.
        /// </summary>
        protected char[] separator = new char[]{ ';' };

        /// <summary>
        /// The file handler for log file
        /// </summary>
        protected FileStream file;

        /// <summary>
        /// The text stream handler for the log file
        /// </summary>
        protected StreamReader reader;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseGraphRecordLoader"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public BaseGraphRecordLoader(IMessenger logger)
        {
            // The collections are created once and exposed get-only, so bindings keep the same
            // instance for the loader's lifetime.
            this.logger = logger;

            Data = new ObservableCollectionFast<Tuple<double, double>>();
            DataCHs = new ObservableCollectionFast<Tuple<double, double, double>>();
            DataWithPos = new ObservableCollectionFast<Tuple<double, double, float, float>>();
        }

        /// <summary>
        /// Reloads the logging data by zooming in.
        /// </summary>
        /// <param name="xPos">The x position.</param>
        /// <param name="xWidth">Width of the x.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns>
        /// Was report successful or was aborted
        /// </returns>
        public bool ReloadLoggingDataZoomIn(double xPos, double xWidth, out double minTime, out double maxTime)
        {
            // The out values stay NaN on every early exit, so callers cannot use them unless true
            // is returned.
            minTime = double.NaN;
            maxTime = double.NaN;

            // Logs of at most 2 * AmountToCompress lines are already fully loaded, so zooming
            // needs no reload. A count of zero does not trigger this exit.
            if (maximalPointsRead > 0 && maximalPointsRead <= AmountToCompress * 2)
            {
                return false;
            }

            if(Data.Count == 0 && DataCHs.Count == 0 && DataWithPos.Count == 0)
            {
                return false;
            }

            double firstTime = double.NaN;
            double secondTime = double.NaN;

            // The currently loaded span is read from whichever collection holds data, checked in
            // the order single-channel, two-channel, then position.
            if (Data.Count > 0)
            {
                firstTime = Data.First().Item1;
                secondTime = Data.Last().Item1;
            }
            else if (DataCHs.Count > 0)
            {
                firstTime = DataCHs.First().Item1;
                secondTime = DataCHs.Last().Item1;
            }
            else if (DataWithPos.Count > 0)
            {
                firstTime = DataWithPos.First().Item1;
                secondTime = DataWithPos.Last().Item1;
            }

            var tmpTotalTime = secondTime - firstTime;

            // xPos and xWidth are fractions of the loaded span, floored to whole milliseconds. For
            // example, a span of 1000..3000 with xPos 0.25 and xWidth 0.5 gives 1500..2500.
            var convertRealTime = (long)Math.Floor(tmpTotalTime * xPos);
            double start = firstTime + convertRealTime;

            convertRealTime = (long)Math.Floor(tmpTotalTime * (xPos + xWidth));
            double end = firstTime + convertRealTime;

            minTime = start;
            maxTime = end;

            // The result is clamped to the file's first and last timestamps. While
            // firstMilliseconds is NaN the comparison is false and nothing is clamped.
            if (minTime < firstMilliseconds)
            {
                minTime = firstMilliseconds;
            }

            if (maxTime > lastMilliseconds)
            {
                maxTime = lastMilliseconds;
            }

            // True only when both ends could be derived.
            return !double.IsNaN(minTime) && !double.IsNaN(maxTime);
        }

        /// <summary>
        /// Reloads the logging data by zooming out.
        /// </summary>
        /// <param name="xPos">The x position.</param>
        /// <param name="xWidth">Width of the x.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns>
        /// Was report successful or was aborted
        /// </returns>
        public bool ReloadLoggingDataZoomOut(double xPos, double xWidth, out double minTime, out double maxTime)
        {
            minTime = double.NaN;
            maxTime = double.NaN;

            if (maximalPointsRead > 0 && maximalPointsRead <= AmountToCompress * 2)
            {
                return false;
            }

            if (Data.Count == 0 && DataCHs.Count == 0 && DataWithPos.Count == 0)
            {
                return false;
            }

            double firstTime = double.NaN;
            double secondTime = double.NaN;

            if (Data.Count > 0)
            {
                firstTime = Data.First().Item1;
                secondTime = Data.Last().Item1;
            }
            else if (DataCHs.Count > 0)
            {
                firstTime = DataCHs.First().Item1;
                secondTime = DataCHs.Last().Item1;
            }
            else if (DataWithPos.Count > 0)
            {
                firstTime = DataWithPos.First().Item1;
                secondTime = DataWithPos.Last().Item1;
            }

            // Nothing to reload when the whole file is already shown.
            if(firstTime == firstMilliseconds && secondTime == lastMilliseconds)
            {
                return false;
            }

            var tmpTotalTime = secondTime - firstTime;
            // Zooming out widens the loaded span by 10% on each side. For example, 1000..3000
            // becomes 800..3200 before clamping.
            var tmpTime10Percent = tmpTotalTime * 0.1;

            double start = firstTime - tmpTime10Percent;
            double end = secondTime + tmpTime10Percent;

            minTime = start;
            maxTime = end;

            // A full-width selection at position zero jumps straight to the whole file instead of
            // widening in steps.
            if (xPos == 0 && xWidth == 1)
            {
                minTime = firstMilliseconds;
                maxTime = lastMilliseconds;
            }

            if (minTime < firstMilliseconds)
            {
                minTime = firstMilliseconds;
            }

            if (maxTime > lastMilliseconds)
            {
                maxTime = lastMilliseconds;
            }

            return !double.IsNaN(minTime) && !double.IsNaN(maxTime);
        }

        /// <summary>
        /// Reloads the logging data by panning left.
        /// </summary>
        /// <param name="factor">The factor.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns>
        /// Was report successful or was aborted
        /// </returns>
        public bool ReloadLoggingDataPanningLeft(double factor, out double minTime, out double maxTime)
        {
            minTime = double.NaN;
            maxTime = double.NaN;

            if (maximalPointsRead > 0 && maximalPointsRead <= AmountToCompress * 2)
            {
                return false;
            }

            // After more than three pans in the same direction no further reload is made.
            if((Data.Count == 0 && DataCHs.Count == 0 && DataWithPos.Count == 0) || panLeftCounter > 3)
            {
                return false;
            }

            double firstTime = double.NaN;
            double secondTime = double.NaN;

            if (Data.Count > 0)
            {
                firstTime = Data.First().Item1;
                secondTime = Data.Last().Item1;
            }
            else if (DataCHs.Count > 0)
            {
                firstTime = DataCHs.First().Item1;
                secondTime = DataCHs.Last().Item1;
            }
            else if (DataWithPos.Count > 0)
            {
                firstTime = DataWithPos.First().Item1;
                secondTime = DataWithPos.Last().Item1;
            }

            // No reload once the start already reaches the file start or the zoom-out start. A NaN
            // zoom-out start never stops it here.
            if(firstTime <= firstTimeMaxZoomOut || firstTime <= firstMilliseconds)
            {
                return false;
            }

            var tmpTotalTime = secondTime - firstTime;
            // The shift grows tenfold per counter step, up to a thousand times the factor. For
            // example, with a span of 2000 and factor 0.1, counter 0 shifts by 200 and counter 1
            // by 2000.
            if (panLeftCounter > 2)
            {
                factor *= 1000;
            }
            else if(panLeftCounter > 1)
            {
                factor *= 100;
            }
            else if (panLeftCounter > 0)
            {
                factor *= 10;
            }

            var tmpTime10Percent = tmpTotalTime * factor;
            // Very small shifts are raised to 1.5 ms so a pan always moves past the current first
            // timestamp.
            if(tmpTime10Percent <= 1.2)
            {
                tmpTime10Percent = 1.5;
            }

            // Both ends move by the same amount, so the span width is kept unless clamping cuts
            // it.
            double start = firstTime - tmpTime10Percent;
            double end = secondTime - tmpTime10Percent;

            minTime = start;
            maxTime = end;

            if (minTime < firstMilliseconds)
            {
                minTime = firstMilliseconds;
            }

            if (maxTime > lastMilliseconds)
            {
                maxTime = lastMilliseconds;
            }

            return !double.IsNaN(minTime) && !double.IsNaN(maxTime);
        }

        /// <summary>
        /// Reloads the logging data by panning right
        /// </summary>
        /// <param name="factor">The factor.</param>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <returns>
        /// Was report successful or was aborted
        /// </returns>
        public bool ReloadLoggingDataPanningRight(double factor, out double minTime, out double maxTime)
        {
            // Mirror of panning left: the same counter scaling and minimum shift, moving both ends
            // later.
            minTime = double.NaN;
            maxTime = double.NaN;

            if (maximalPointsRead > 0 && maximalPointsRead <= AmountToCompress * 2)
            {
                return false;
            }

            if ((Data.Count == 0 && DataCHs.Count == 0 && DataWithPos.Count == 0) || panRightCounter > 3)
            {
                return false;
            }

            double firstTime = double.NaN;
            double secondTime = double.NaN;

            if (Data.Count > 0)
            {
                firstTime = Data.First().Item1;
                secondTime = Data.Last().Item1;
            }
            else if (DataCHs.Count > 0)
            {
                firstTime = DataCHs.First().Item1;
                secondTime = DataCHs.Last().Item1;
            }
            else if (DataWithPos.Count > 0)
            {
                firstTime = DataWithPos.First().Item1;
                secondTime = DataWithPos.Last().Item1;
            }

            // No reload once the end already reaches the file end or the zoom-out end. A NaN
            // zoom-out end never stops it here.
            if (secondTime >= lastTimeMaxZoomOut || secondTime >= lastMilliseconds)
            {
                return false;
            }

            var tmpTotalTime = secondTime - firstTime;
            if (panRightCounter > 2)
            {
                factor *= 1000;
            }
            else if (panRightCounter > 1)
            {
                factor *= 100;
            }
            else if (panRightCounter > 0)
            {
                factor *= 10;
            }

            var tmpTime10Percent = tmpTotalTime * factor;
            if (tmpTime10Percent <= 1.2)
            {
                tmpTime10Percent = 1.5;
            }

            // Both ends move later by the same amount, and the end is clamped to the last
            // timestamp.
            double start = firstTime + tmpTime10Percent;
            double end = secondTime + tmpTime10Percent;

            minTime = start;
            maxTime = end;

            if (minTime < firstMilliseconds)
            {
                minTime = firstMilliseconds;
            }

            if (maxTime > lastMilliseconds)
            {
                maxTime = lastMilliseconds;
            }

            return !double.IsNaN(minTime) && !double.IsNaN(maxTime);
        }

        /// <summary>
        /// Closes the loaded log file.
        /// </summary>
        public void CloseLoadedFile()
        {
            // Disposing the reader also closes its underlying stream. Setting the reader to null
            // lets repeated calls do nothing.
            reader?.Dispose();
            reader = null;
        }

        /// <summary>
        /// Gets the two valid data points.
        /// </summary>
        /// <param name="compressPoint">The compress point.</param>
        /// <param name="lastReadMilliseconds">The last read milliseconds.</param>
        /// <param name="readingFile">if set to <c>true</c> [reading file].</param>
        /// <returns>
        /// Two pair of data points. Will be skipped if any of the parameter was set to NaN. 
        /// Actual end will be the data point collected first.
        /// </returns>
        protected Tuple<Tuple<double, double>, Tuple<double, double>> GetTwoValidDataPoints(int compressPoint, out double lastReadMilliseconds, out bool readingFile)
        {
            // Reads up to compressPoint lines and reduces them to two points, the minimum and the
            // maximum, returned in the order they occurred. Timestamps are parsed as single
            // precision.
            double firstReadmeasurement = 0;
            double secondReadmeasurement = 0;

            // Starting from the extreme opposite values means the first finite sample sets both
            // the minimum and the maximum.
            double localmin = double.MaxValue;
            double localmax = double.MinValue;

            int minIter = -1, maxIter = -1;

            string line = string.Empty;

            List<double> tmpHelperTimes = new List<double>();
            List<double> tmpHelperMeasurement = new List<double>();

            bool hasInfinityData = false;

            lastReadMilliseconds = double.NaN;

            readingFile = true;

            // The loop index counts every line read, including skipped ones. The helper lists only
            // hold lines that were kept.
            for (int i = 0; i < compressPoint; i++)
            {
                line = reader.ReadLine();

                // An empty line or the end of the file ends the group early and tells the caller
                // to stop reading.
                if (string.IsNullOrEmpty(line))
                {
                    readingFile = false;

                    break;
                }

                string[] parts = line.Split(separator);
                if (parts != null)
                {
                    // Single-measurement files may carry a third column, which is ignored.
                    if (parts.Length != 3 && parts.Length != 2)
                    {
                        continue;
                    }
                }

                // A timestamp that is not a number throws out of the method. A measurement that
                // fails to parse becomes NaN instead.
                lastReadMilliseconds = Convert.ToSingle(parts[0], formatProvider);

                double readmeasurement = double.NaN;
                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out readmeasurement))
                {
                    readmeasurement = double.NaN;
                }

                // NaN passes this check but never wins a comparison, so it is stored in the helper
                // list without becoming the minimum or maximum.
                if (!double.IsInfinity(readmeasurement))
                {
                    if (localmin > readmeasurement)
                    {
                        firstReadmeasurement = lastReadMilliseconds;
                        localmin = readmeasurement;
                        minIter = i;
                    }

                    if (localmax < readmeasurement)
                    {
                        secondReadmeasurement = lastReadMilliseconds;
                        localmax = readmeasurement;
                        maxIter = i;
                    }

                    tmpHelperMeasurement.Add(readmeasurement);
                }
                else
                {
                    tmpHelperMeasurement.Add(double.NaN);
                    hasInfinityData = true;
                }

                tmpHelperTimes.Add(lastReadMilliseconds);
            }

            // No finite sample in a group of two or more lines: both ends take the first and last
            // timestamps with NaN values, so the chart shows a gap over that span.
            if (minIter == -1 && maxIter == -1 && tmpHelperTimes.Count > 1)
            {
                firstReadmeasurement = tmpHelperTimes[0];
                localmin = double.NaN;
                secondReadmeasurement = tmpHelperTimes[tmpHelperTimes.Count - 1];
                localmax = double.NaN;
            }
            else if (minIter == maxIter && tmpHelperTimes.Count > 1)
            {
                // Minimum and maximum fall on one line when there was a single finite sample or
                // all values were equal. The missing end is filled from the first or the last
                // line, and it becomes NaN if the group held an infinite value.
                if (minIter == (tmpHelperTimes.Count - 1))
                {
                    firstReadmeasurement = tmpHelperTimes[0];
                    localmin = hasInfinityData ? double.NaN : tmpHelperMeasurement[0];
                }
                else
                {
                    secondReadmeasurement = tmpHelperTimes[tmpHelperTimes.Count - 1];
                    localmax = hasInfinityData ? double.NaN : tmpHelperMeasurement[tmpHelperTimes.Count - 1];
                }
            }
            else if (minIter > maxIter && tmpHelperTimes.Count > 1)
            {
                //Swap
                double tmpVal = firstReadmeasurement;
                // When the minimum came after the maximum, the pair is swapped so the returned
                // points stay in time order.
                double tmpVal2 = localmin;

                firstReadmeasurement = secondReadmeasurement;
                localmin = localmax;

                secondReadmeasurement = tmpVal;
                localmax = tmpVal2;
            }
            else if (tmpHelperTimes.Count <= 1)
            {
                // Zero or one kept line yields two nulls. The caller treats that as nothing to
                // add.
                return new Tuple<Tuple<double, double>, Tuple<double, double>>(null, null);
            }

            return new Tuple<Tuple<double, double>, Tuple<double, double>>(
                new Tuple<double, double>(firstReadmeasurement, localmin), 
                new Tuple<double, double>(secondReadmeasurement, localmax));
        }

        /// <summary>
        /// Gets the three valid data points.
        /// </summary>
        /// <param name="compressPoint">The compress point.</param>
        /// <param name="lastReadMilliseconds">The last read milliseconds.</param>
        /// <param name="readingFile">if set to <c>true</c> [reading file].</param>
        /// <returns>
        /// Two pair of three valid data points. Each pair will be skipped if any of the parameter was set to NaN. 
        /// Actual end will be the data point collected first.
        /// </returns>
        protected Tuple<Tuple<double, double, double>, Tuple<double, double, double>> GetChsValidDataPoints(int compressPoint, out double lastReadMilliseconds, out bool readingFile)
        {
            // Two-channel version of the min/max reduction. Only three-column lines are used.
            double firstReadmeasurement = 0;
            double secondReadmeasurement = 0;
            double firstReadmeasurementCh2 = 0;
            double secondReadmeasurementCh2 = 0;

            double localmin = double.MaxValue;
            double localmax = double.MinValue;
            double localmin2 = double.MaxValue;
            double localmax2 = double.MinValue;

            int minIter = -1, maxIter = -1;
            int minIter2 = -1, maxIter2 = -1;

            string line = string.Empty;

            List<double> tmpHelperTimes = new List<double>();
            List<double> tmpHelperMeasurement = new List<double>();
            List<double> tmpHelperMeasurementCh2 = new List<double>();

            bool hasInfinityData = false;
            bool hasInfinityData2 = false;

            lastReadMilliseconds = double.NaN;

            readingFile = true;

            for (int i = 0; i < compressPoint; i++)
            {
                line = reader.ReadLine();

                if (string.IsNullOrEmpty(line))
                {
                    readingFile = false;

                    break;
                }

                string[] parts = line.Split(separator);

                if (parts == null)
                {
                    continue;
                }

                // Lines with any other column count are skipped, so single-channel or position
                // lines never enter a two-channel group.
                if (parts.Length != 3)
                {
                    continue;
                }

                lastReadMilliseconds = Convert.ToSingle(parts[0], formatProvider);

                double readmeasurement = double.NaN;
                double readmeasurement2 = double.NaN;

                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out readmeasurement))
                {
                    readmeasurement = double.NaN;
                }

                if (!double.TryParse(parts[2], NumberStyles.Float, formatProvider, out readmeasurement2))
                {
                    readmeasurement2 = double.NaN;
                }

                if (!double.IsInfinity(readmeasurement))
                {
                    if (localmin > readmeasurement)
                    {
                        firstReadmeasurement = lastReadMilliseconds;
                        localmin = readmeasurement;
                        minIter = i;
                    }

                    if (localmax < readmeasurement)
                    {
                        secondReadmeasurement = lastReadMilliseconds;
                        localmax = readmeasurement;
                        maxIter = i;
                    }

                    tmpHelperMeasurement.Add(readmeasurement);
                }
                else
                {
                    tmpHelperMeasurement.Add(double.NaN);
                    hasInfinityData = true;
                }

                if (!double.IsInfinity(readmeasurement2))
                {
                    if (localmin2 > readmeasurement2)
                    {
                        firstReadmeasurementCh2 = lastReadMilliseconds;
                        localmin2 = readmeasurement2;
                        minIter2 = i;
                    }

                    if (localmax2 < readmeasurement2)
                    {
                        secondReadmeasurementCh2 = lastReadMilliseconds;
                        localmax2 = readmeasurement2;
                        maxIter2 = i;
                    }

                    tmpHelperMeasurementCh2.Add(readmeasurement2);
                }
                else
                {
                    tmpHelperMeasurementCh2.Add(double.NaN);
                    hasInfinityData2 = true;
                }

                tmpHelperTimes.Add(lastReadMilliseconds);
            }

            // The group-size check runs first here, so fewer than two kept lines always returns
            // nulls.
            if(tmpHelperTimes.Count <= 1)
            {
                return new Tuple<Tuple<double, double, double>, Tuple<double, double, double>>(null, null);
            }
            else
            {
                if (minIter == -1 && maxIter == -1 && tmpHelperTimes.Count > 1)
                {
                    firstReadmeasurement = tmpHelperTimes[0];
                    localmin = double.NaN;

                    secondReadmeasurement = tmpHelperTimes[tmpHelperTimes.Count - 1];
                    localmax = double.NaN;
                }
                else if (minIter == maxIter && tmpHelperTimes.Count > 1)
                {
                    if (minIter == (tmpHelperTimes.Count - 1))
                    {
                        firstReadmeasurement = tmpHelperTimes[0];
                        localmin = hasInfinityData ? double.NaN : tmpHelperMeasurement[0];
                    }
                    else
                    {
                        secondReadmeasurement = tmpHelperTimes[tmpHelperMeasurement.Count - 1];
                        localmax = hasInfinityData ? double.NaN : tmpHelperMeasurement[tmpHelperMeasurement.Count - 1];
                    }
                }
                else if (minIter > maxIter && tmpHelperTimes.Count > 1)
                {
                    //Swap
                    double tmpVal = firstReadmeasurement;
                    double tmpVal2 = localmin;

                    firstReadmeasurement = secondReadmeasurement;
                    localmin = localmax;

                    secondReadmeasurement = tmpVal;
                    localmax = tmpVal2;
                }

                if (minIter2 == -1 && minIter2 == -1 && tmpHelperTimes.Count > 1)
                {
                    firstReadmeasurement = tmpHelperTimes[0];
                    localmin2 = double.NaN;

                    secondReadmeasurement = tmpHelperTimes[tmpHelperTimes.Count - 1];
                    localmax2 = double.NaN;
                }
                else if (minIter2 == maxIter2 && tmpHelperTimes.Count > 1 )
                {
                    if (minIter2 == (tmpHelperTimes.Count - 1))
                    {
                        firstReadmeasurementCh2 = tmpHelperTimes[0];
                        localmin2 = hasInfinityData2 ? double.NaN : tmpHelperMeasurementCh2[0];
                    }
                    else
                    {
                        secondReadmeasurementCh2 = tmpHelperTimes[tmpHelperMeasurementCh2.Count - 1];
                        localmax2 = hasInfinityData2 ? double.NaN : tmpHelperMeasurementCh2[tmpHelperMeasurementCh2.Count - 1];
                    }
                }
                else if (minIter2 > maxIter2 && tmpHelperTimes.Count > 1 )
                {
                    //Swap
                    double tmpVal = firstReadmeasurementCh2;
                    double tmpVal2 = localmin2;

                    firstReadmeasurementCh2 = secondReadmeasurementCh2;
                    localmin2 = localmax2;

                    secondReadmeasurementCh2 = tmpVal;
                    localmax2 = tmpVal2;
                }
            }

            // Timestamps follow channel 1's extremes. Channel 2's minimum and maximum are placed
            // by their own ordering, so one returned point can combine values from different
            // lines.
            return new Tuple<Tuple<double, double, double>, Tuple<double, double, double>>(
                new Tuple<double, double, double>(firstReadmeasurement, localmin, localmin2),
                new Tuple<double, double, double>(secondReadmeasurement, localmax, localmax2));
        }

        /// <summary>
        /// Gets the two position relevant valid data points.
        /// </summary>
        /// <param name="compressPoint">The compress point.</param>
        /// <param name="lastReadMilliseconds">The last read milliseconds.</param>
        /// <param name="readingFile">if set to <c>true</c> [reading file].</param>
        /// <returns>
        /// Two pair of position relevant data points. Will be skipped if any of the parameter was set to NaN. 
        /// Actual end will be the data point collected first.
        /// </returns>
        protected Tuple<Tuple<double, double, float, float>, Tuple<double, double, float, float>> GetTwoValidDataPointsPos(int compressPoint, out double lastReadMilliseconds, out bool readingFile)
        {
            // Position version of the min/max reduction. The X and Y positions are taken from the
            // same line as the chosen extreme.
            double firstReadmeasurement = 0;
            double secondReadmeasurement = 0;

            double localmin = double.MaxValue;
            double localmax = double.MinValue;

            float posX = 0;
            float posY = 0;
            float posXMax = 0;
            float posYMax = 0;
            
            int minIter = -1, maxIter = -1;

            string line = string.Empty;

            List<double> tmpHelperTimes = new List<double>();
            List<double> tmpHelperMeasurement = new List<double>();
            List<float> tmpHelperMeasurementX = new List<float>();
            List<float> tmpHelperMeasurementY = new List<float>();

            bool hasInfinityData = false;

            lastReadMilliseconds = double.NaN;

            readingFile = true;

            for (int i = 0; i < compressPoint; i++)
            {
                line = reader.ReadLine();

                if (string.IsNullOrEmpty(line))
                {
                    readingFile = false;

                    break;
                }

                string[] parts = line.Split(separator);

                if (parts == null)
                {
                    continue;
                }

                // Only four-column lines are used: time, measurement, X and Y.
                if (parts.Length != 4)
                {
                    continue;
                }

                lastReadMilliseconds = Convert.ToSingle(parts[0], formatProvider);

                double readmeasurement = double.NaN;
                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out readmeasurement))
                {
                    readmeasurement = double.NaN;
                }

                // Positions are converted with Convert.ToSingle, so a non-numeric position throws
                // instead of becoming NaN.
                float readPosX = Convert.ToSingle(parts[2], formatProvider);
                float readPosY = Convert.ToSingle(parts[3], formatProvider);

                if (!double.IsInfinity(readmeasurement))
                {
                    if (localmin > readmeasurement)
                    {
                        firstReadmeasurement = lastReadMilliseconds;
                        localmin = readmeasurement;

                        posX = readPosX;
                        posY = readPosY;

                        minIter = i;
                    }

                    if (localmax < readmeasurement)
                    {
                        secondReadmeasurement = lastReadMilliseconds;
                        localmax = readmeasurement;

                        posXMax = readPosX;
                        posYMax = readPosY;

                        maxIter = i;
                    }

                    tmpHelperMeasurement.Add(readmeasurement);
                    tmpHelperMeasurementX.Add(readPosX);
                    tmpHelperMeasurementY.Add(readPosY);
                }
                else
                {
                    // An infinite measurement also blanks its position in the helper lists, so a
                    // filled-in end never pairs a position with an unusable value.
                    hasInfinityData = true;

                    tmpHelperMeasurement.Add(double.NaN);
                    tmpHelperMeasurementX.Add(float.NaN);
                    tmpHelperMeasurementY.Add(float.NaN);
                }

                tmpHelperTimes.Add(lastReadMilliseconds);
            }

            // With no finite measurement, both ends carry NaN values and NaN positions at the
            // first and last timestamps.
            if (minIter == -1 && maxIter == -1 && tmpHelperTimes.Count > 1)
            {
                firstReadmeasurement = tmpHelperTimes[0];
                localmin = double.NaN;
                posX = float.NaN;
                posY = float.NaN;

                secondReadmeasurement = tmpHelperTimes[tmpHelperTimes.Count - 1];
                localmax = double.NaN;
                posXMax = float.NaN;
                posYMax = float.NaN;
            }
            else if (minIter == maxIter && tmpHelperTimes.Count > 1)
            {
                if (minIter == (tmpHelperTimes.Count - 1))
                {
                    firstReadmeasurement = tmpHelperTimes[0];
                    localmin = hasInfinityData ? double.NaN : tmpHelperMeasurement[0];
                    posX = hasInfinityData ? float.NaN : tmpHelperMeasurementX[0];
                    posY = hasInfinityData ? float.NaN : tmpHelperMeasurementY[0];
                }
                else
                {
                    secondReadmeasurement = tmpHelperTimes[tmpHelperMeasurement.Count - 1];
                    localmax = hasInfinityData ? double.NaN : tmpHelperMeasurement[tmpHelperMeasurement.Count - 1];
                    posXMax = hasInfinityData ? float.NaN : tmpHelperMeasurementX[tmpHelperMeasurementX.Count - 1];
                    posYMax = hasInfinityData ? float.NaN : tmpHelperMeasurementY[tmpHelperMeasurementY.Count - 1];
                }
            }
            else if (minIter > maxIter && tmpHelperTimes.Count > 1)
            {
                //Swap
                double tmpVal = firstReadmeasurement;
                double tmpVal2 = localmin;
                float tmpValX = posX;
                float tmpValY = posY;

                firstReadmeasurement = secondReadmeasurement;
                localmin = localmax;
                posX = posXMax;
                posY = posYMax;

                secondReadmeasurement = tmpVal;
                localmax = tmpVal2;
                posXMax = tmpValX;
                posYMax = tmpValY;
            }
            else if (tmpHelperTimes.Count <= 1)
            {
                // Zero or one kept line yields two nulls, as in the single-measurement version.
                return new Tuple<Tuple<double, double, float, float>, Tuple<double, double, float, float>>(null, null);
            }

            return new Tuple<Tuple<double, double, float, float>, Tuple<double, double, float, float>>(
                new Tuple<double, double, float, float>(firstReadmeasurement, localmin, posX, posY),
                new Tuple<double, double, float, float>(secondReadmeasurement, localmax, posXMax, posYMax));
        }
        
        /// <summary>
        /// Resets the initialize parameters in order to read log file from beginning.
        /// </summary>
        protected void ResetInitParams()
        {
            // firstMilliseconds goes back to NaN, which turns every clamp against it in the reload
            // methods into a no-op until it is set again.
            firstMilliseconds = float.NaN;
            lastMilliseconds = 0;

            isPulsedData = false;
            hasPositionData = false;
            hasTwoChannelsData = false;

            // A zero count keeps the "already fully loaded" exits in the reload methods from
            // firing.
            maximalPointsRead = 0;

            panLeftCounter = 0;
            panRightCounter = 0;

            minScopeYAxis = double.MaxValue;
            maxScopeYAxis = double.MinValue;
            minScopeYAxisPos = double.MaxValue;
            maxScopeYAxisPos = double.MinValue;

            // The scrollbar returns to showing the whole file.
            RealScrollbarX = 0;
            RealScrollbarWidth = 1.0;

            helpList.Clear();
            helpListChs.Clear();
            helpListWithPos.Clear();
        }

        /// <summary>
        /// Adds the averaged data point.
        /// Compute the minimal and maximal values for each data container.
        /// </summary>
        /// <param name="newParsedMeasurement">The new parsed measurement.</param>
        /// <param name="newParsedMeasurementChs">The new parsed measurement chs.</param>
        /// <param name="newParsedMeasurementPos">The new parsed measurement position.</param>
        /// <returns>Was adding operation successful</returns>
        protected bool AddAvgdDataPointAndComputeMinMaxYAxis(
            Tuple<double, double> newParsedMeasurement, Tuple<double, double, double> newParsedMeasurementChs, Tuple<double, double, float, float> newParsedMeasurementPos)
        {
            // Only the first non-null argument is used. Callers pass exactly one filled tuple for
            // the current file type.
            if (newParsedMeasurement != null)
            {
                // NaN and infinite values are still stored as points, but they never widen the Y
                // range. If nothing finite arrives, the range stays at MaxValue/MinValue with the
                // minimum above the maximum.
                if (!double.IsNaN(newParsedMeasurement.Item2) && 
                    !double.IsInfinity(newParsedMeasurement.Item2))
                {
                    if (newParsedMeasurement.Item2 < minScopeYAxis)
                    {
                        minScopeYAxis = newParsedMeasurement.Item2;
                    }

                    if (newParsedMeasurement.Item2 > maxScopeYAxis)
                    {
                        maxScopeYAxis = newParsedMeasurement.Item2;
                    }
                }

                // Pulsed points get zero-valued neighbours 0.0001 ms on either side, so each pulse
                // is drawn as a spike from zero. For example, (500, 3.2) is stored as (499.9999,
                // 0), (500, 3.2) and (500.0001, 0).
                if (isPulsedData)
                {
                    //To streamline and not have constant visual updates in graph
                    helpList.Add(new Tuple<double, double>(newParsedMeasurement.Item1 - 0.0001, 0));
                    helpList.Add(newParsedMeasurement);
                    helpList.Add(new Tuple<double, double>(newParsedMeasurement.Item1 + 0.0001, 0));
                }
                else
                {
                    helpList.Add(newParsedMeasurement);
                }

                return true;
            }
            else if (newParsedMeasurementChs != null)
            {
                if (!double.IsNaN(newParsedMeasurementChs.Item2) &&
                    !double.IsInfinity(newParsedMeasurementChs.Item2))
                {
                    if (newParsedMeasurementChs.Item2 < minScopeYAxis)
                    {
                        minScopeYAxis = newParsedMeasurementChs.Item2;
                    }

                    if (newParsedMeasurementChs.Item2 > maxScopeYAxis)
                    {
                        maxScopeYAxis = newParsedMeasurementChs.Item2;
                    }
                }

                // Both channels share one Y range so they can be drawn against the same axis.
                if (!double.IsNaN(newParsedMeasurementChs.Item3) &&
                    !double.IsInfinity(newParsedMeasurementChs.Item3))
                {
                    if (newParsedMeasurementChs.Item3 < minScopeYAxis)
                    {
                        minScopeYAxis = newParsedMeasurementChs.Item3;
                    }

                    if (newParsedMeasurementChs.Item3 > maxScopeYAxis)
                    {
                        maxScopeYAxis = newParsedMeasurementChs.Item3;
                    }
                }

                helpListChs.Add(newParsedMeasurementChs);

                return true;
            }
            else if (newParsedMeasurementPos != null)
            {
                if (!double.IsNaN(newParsedMeasurementPos.Item2) &&
                    !double.IsInfinity(newParsedMeasurementPos.Item2))
                {
                    if (newParsedMeasurementPos.Item2 < minScopeYAxis)
                    {
                        minScopeYAxis = newParsedMeasurementPos.Item2;
                    }

                    if (newParsedMeasurementPos.Item2 > maxScopeYAxis)
                    {
                        maxScopeYAxis = newParsedMeasurementPos.Item2;
                    }
                }

                // X and Y positions share their own range apart from the measurement, and they
                // only update it when both are numbers.
                if (!double.IsNaN(newParsedMeasurementPos.Item3) &&
                    !double.IsNaN(newParsedMeasurementPos.Item4))
                {
                    if (newParsedMeasurementPos.Item3 < minScopeYAxisPos)
                    {
                        minScopeYAxisPos = newParsedMeasurementPos.Item3;
                    }

                    if (newParsedMeasurementPos.Item3 > maxScopeYAxisPos)
                    {
                        maxScopeYAxisPos = newParsedMeasurementPos.Item3;
                    }

                    if (newParsedMeasurementPos.Item4 < minScopeYAxisPos)
                    {
                        minScopeYAxisPos = newParsedMeasurementPos.Item4;
                    }

                    if (newParsedMeasurementPos.Item4 > maxScopeYAxisPos)
                    {
                        maxScopeYAxisPos = newParsedMeasurementPos.Item4;
                    }
                }

                helpListWithPos.Add(newParsedMeasurementPos);

                return true;
            }

            // All nulls returns false, and the read loop takes that as the signal to stop.
            return false;
        }

        /// <summary>
        /// Loads the data between timestamps. 
        /// Will be initiated when the log file is visually zoomed in.
        /// Will scroll perfectly through all data points.
        /// </summary>
        /// <param name="firstTime">The first time.</param>
        /// <param name="secondTime">The second time.</param>
        /// <param name="moveLeft">if set to <c>true</c> [move left].</param>
        /// <param name="moveRight">if set to <c>true</c> [move right].</param>
        protected void LoadDataBetweenTimestamps(double firstTime, double secondTime, bool moveLeft = false, bool moveRight = false)
        {
            // The order matters. The scan needs a rewound reader to count lines in the range, the
            // count decides the group size, and only then is the reader rewound again to the first
            // line to plot.
            ResetDataToLoadDataBtwnTimestamps();

            // The first pass starts right after the header so its line index is relative to the
            // first data line.
            SkipHeaderAndOffset(0);

            int dataCounter = 0;
            // The end time can move later here, so the requested range is padded with lines beyond
            // it when it holds fewer than AmountToCompress lines.
            int lineStartCounter = GetLineIndexToStartRead(firstTime, ref secondTime, moveLeft, moveRight, out dataCounter);

            int compressPoint = 0;
            int compressPointWithExtra = 0;
            int pointsWithExtraCompressPoint = 0;
            ComputeCompressionFactor(dataCounter, out compressPoint, out compressPointWithExtra, out pointsWithExtraCompressPoint);

            // The second pass skips the header plus the computed start offset, so reading begins
            // at the chosen first line.
            SkipHeaderAndOffset(lineStartCounter);

            // Set before reading so the flag reflects whether the requested range spans the whole
            // file.
            DataMaxZoomOut = firstTime <= firstMilliseconds && secondTime >= lastMilliseconds;
            ReadDataLineByLine(compressPoint, compressPointWithExtra, pointsWithExtraCompressPoint, secondTime);
        }

        /// <summary>
        /// Resets the data to load data btwn timestamps.
        /// </summary>
        void ResetDataToLoadDataBtwnTimestamps()
        {
            helpList.Clear();
            helpListChs.Clear();
            helpListWithPos.Clear();

            minScopeYAxis = double.MaxValue;
            maxScopeYAxis = double.MinValue;
            minScopeYAxisPos = double.MaxValue;
            maxScopeYAxisPos = double.MinValue;
        }

        /// <summary>
        /// Skips the header and offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        protected void SkipHeaderAndOffset(int offset = 0)
        {
            // Buffered text must be dropped after seeking the base stream. Otherwise ReadLine
            // would keep returning text from the old position.
            reader.DiscardBufferedData();
            reader.BaseStream.Seek(0, SeekOrigin.Begin);

            // Lines are skipped by reading, since line lengths vary and there is no byte offset to
            // seek to. Past the end of the file, ReadLine returns null without throwing.
            for (int i = 0; i < (headerSize + offset); i++)
            {
                reader.ReadLine();
            }
        }

        /// <summary>
        /// Gets the line index to start read.
        /// </summary>
        /// <param name="firstTime">The first time.</param>
        /// <param name="secondTime">The second time.</param>
        /// <param name="moveLeft">if set to <c>true</c> [move left].</param>
        /// <param name="moveRight">if set to <c>true</c> [move right].</param>
        /// <param name="dataCounter">The data counter.</param>
        /// <returns>Offset number of lines to start for continuous loading of log file.</returns>
        int GetLineIndexToStartRead(double firstTime, ref double secondTime, bool moveLeft, bool moveRight, out int dataCounter)
        {
            int lineStartCounter = -1;
            int i = 0;

            string line = string.Empty;
            double lessFirstTime = double.NaN;
            double greaterSecTime = double.NaN;
            double greaterFirstTime = double.NaN;

            dataCounter = 0;

            // One scan finds the first line inside the range, counts the lines to plot, and stops
            // early once enough lines past the range have been counted.
            while ((line = reader.ReadLine()) != null)
            {
                string[] parts = line.Split(separator);
                if (parts != null)
                {
                    // Lines with fewer than two columns are skipped without advancing the line
                    // index.
                    if (parts.Length < 2)
                    {
                        continue;
                    }
                }

                // A timestamp that is not a number throws here instead of being skipped.
                var currentTimestamp = Convert.ToSingle(parts[0], formatProvider);

                // Both bounds are exclusive, so a line stamped exactly at firstTime or secondTime
                // is not counted as inside the range.
                if (currentTimestamp > firstTime && currentTimestamp < secondTime)
                {
                    if (lineStartCounter < 0)
                    {
                        //First stamp
                        lineStartCounter = i;
                    }

                    dataCounter++;

                    if (moveRight && double.IsNaN(greaterFirstTime))
                    {
                        greaterFirstTime = currentTimestamp;
                    }
                }
                else if (currentTimestamp > secondTime && dataCounter < AmountToCompress)
                {
                    // Lines after the range are still counted while the total is below
                    // AmountToCompress. For example, a window holding 1200 lines pulls in 3800
                    // more, and the end time moves to the last of them.
                    dataCounter++;

                    greaterSecTime = currentTimestamp;
                }
                else if (dataCounter > 0)
                {
                    // Reached for the first line after the range once padding is complete, or for
                    // a line at or before the start after counting began. The scan stops there.
                    break;
                }
                else if (moveLeft)
                {
                    // While panning left, the timestamp of the last line before the range is
                    // remembered so the start can reach back past it.
                    lessFirstTime = currentTimestamp;
                }

                i++;
            }

            if (moveLeft && !double.IsNaN(lessFirstTime))
            {
                firstTime = lessFirstTime;

                // Panning left starts reading earlier than the first line in range. It goes back
                // 20 lines when uncompressed, otherwise two groups plus 10 lines. For example, a
                // group size of 3 gives 16 lines.
                if (MaximalCompressRate == 1)
                {
                    lineStartCounter -= 20;
                }
                else
                {
                    lineStartCounter -= (MaximalCompressRate * 2) + 10;
                }
                

                // If no line lay in the range the index is still -1 here. Clamping to zero then
                // starts reading at the first data line.
                if (lineStartCounter < 0)
                {
                    lineStartCounter = 0;
                }
            }
            else if (moveRight && !double.IsNaN(greaterFirstTime))
            {
                firstTime = greaterFirstTime;

                if (MaximalCompressRate == 1)
                {
                    // Panning right starts reading later than the first line in range by the same
                    // margin used for panning left.
                    lineStartCounter += 20;
                }
                else
                {
                    lineStartCounter += (MaximalCompressRate * 2) + 10;
                }
                

                if (lineStartCounter < 0)
                {
                    lineStartCounter = 0;
                }
            }
            else
            {
                // Without panning, reading starts one line before the first line in range, so the
                // line just before the start is included. A range with no lines ends up at zero.
                lineStartCounter -= 1;
                if (lineStartCounter < 0)
                {
                    lineStartCounter = 0;
                }
            }

            // The padded end time is handed back through the ref parameter. The caller reads up to
            // it, not to the originally requested end.
            if (!double.IsNaN(greaterSecTime))
            {
                secondTime = greaterSecTime;
            }

            return lineStartCounter;
        }

        /// <summary>
        /// Gets the compress point.
        /// </summary>
        /// <param name="maxDataSize">Size of the maximum data.</param>
        /// <param name="compressPoint">The compress point.</param>
        /// <param name="compressPointExtra">The compress point extra.</param>
        /// <param name="pointsWithExtraCompressPoint">The points with extra compress point.</param>
        void ComputeCompressionFactor(int maxDataSize, out int compressPoint, out int compressPointExtra, out int pointsWithExtraCompressPoint)
        {
            // Integer division sets how many log lines fold into one min/max pair so that at most
            // AmountToCompress groups are read. For example, 12345 lines give 2 lines per group
            // with 2345 left over.
            compressPoint = maxDataSize / AmountToCompress;
            compressPointExtra = 0;
            pointsWithExtraCompressPoint = 0;

            if (compressPoint >= 1)
            {
                // The leftover lines are spread by making the first groups one line longer. For
                // 12345 lines, 2345 groups take 3 lines and the other 2655 take 2. That is 7035 +
                // 5310 = 12345 lines in exactly 5000 groups.
                pointsWithExtraCompressPoint = maxDataSize - (AmountToCompress * compressPoint);
                MaximalCompressRate = compressPoint;

                if (pointsWithExtraCompressPoint > 0)
                {
                    compressPointExtra = compressPoint + 1;
                    // MaximalCompressRate records the largest group size actually used.
                    // Line-offset padding elsewhere scales with it.
                    MaximalCompressRate = compressPointExtra;
                }
            }
            else
            {
                // Fewer than AmountToCompress lines, including zero, means one line per point and
                // no grouping.
                compressPoint = 1; //No Compression
                MaximalCompressRate = compressPoint;
            }
        }

        /// <summary>
        /// Reads the data line by line.
        /// </summary>
        /// <param name="compressPoint">The compress point.</param>
        /// <param name="compressPointExtra">The compress point extra.</param>
        /// <param name="pointsWithExtraCompressPoint">The points with extra compress point.</param>
        /// <param name="secondTime">The second time.</param>
        void ReadDataLineByLine(int compressPoint, int compressPointExtra, int pointsWithExtraCompressPoint, double secondTime)
        {
            int remainingpointsWithExtraCompressPoint = 0;
            double localMilliseconds = 0;
            string line = string.Empty;
            bool readingFile = true;

            // Each pass yields one point per plain line, or two points per group: the group's
            // minimum and maximum in time order. With 5000 groups at most 10000 points are added,
            // which is why 2 * AmountToCompress is the threshold for treating a log as compressed.
            while (readingFile)
            {
                //First dataholder
                Tuple<double, double> localMeasurement = null;
                Tuple<double, double, double> localMeasurementChs = null;
                Tuple<double, double, float, float> localMeasurementPos = null;

                //Second dataholder
                Tuple<double, double> localMeasurementEnd = null;
                Tuple<double, double, double> localMeasurementChsEnd = null;
                Tuple<double, double, float, float> localMeasurementPosEnd = null;

                //New solution (Vector array spikes with min/max)
                if (pointsWithExtraCompressPoint > 0 && remainingpointsWithExtraCompressPoint < pointsWithExtraCompressPoint)
                {
                    if (hasPositionData)
                    {
                        var resultPos = GetTwoValidDataPointsPos(compressPointExtra, out localMilliseconds, out readingFile);

                        localMeasurementPos = resultPos.Item1;
                        localMeasurementPosEnd = resultPos.Item2;

                        // A group that returned nulls (one or no usable lines) does not count
                        // toward the longer groups, so the next group is also read at the longer
                        // size.
                        if (localMeasurementPos != null)
                        {
                            remainingpointsWithExtraCompressPoint++;
                        }
                    }
                    else if (hasTwoChannelsData)
                    {
                        var resultChs = GetChsValidDataPoints(compressPointExtra, out localMilliseconds, out readingFile);

                        localMeasurementChs = resultChs.Item1;
                        localMeasurementChsEnd = resultChs.Item2;

                        if(localMeasurementChs != null)
                        {
                            remainingpointsWithExtraCompressPoint++;
                        }
                    }
                    else
                    {
                        var result = GetTwoValidDataPoints(compressPointExtra, out localMilliseconds, out readingFile);

                        localMeasurement = result.Item1;
                        localMeasurementEnd = result.Item2;

                        if (localMeasurement != null)
                        {
                            remainingpointsWithExtraCompressPoint++;
                        }
                    }
                }
                else if (compressPoint > 1)
                {
                    // A group size of exactly 1 skips this branch and reads one line per point
                    // below. Then every recorded line reaches the chart unchanged.
                    if (hasPositionData)
                    {
                        var resultPos = GetTwoValidDataPointsPos(compressPoint, out localMilliseconds, out readingFile);

                        localMeasurementPos = resultPos.Item1;
                        localMeasurementPosEnd = resultPos.Item2;
                    }
                    else if (hasTwoChannelsData)
                    {
                        var resultChs = GetChsValidDataPoints(compressPoint, out localMilliseconds, out readingFile);

                        localMeasurementChs = resultChs.Item1;
                        localMeasurementChsEnd = resultChs.Item2;
                    }
                    else
                    {
                        var result = GetTwoValidDataPoints(compressPoint, out localMilliseconds, out readingFile);

                        localMeasurement = result.Item1;
                        localMeasurementEnd = result.Item2;
                    }
                }
                else
                {
                    //Old solution (one data point per line)
                    line = reader.ReadLine();

                    // An empty line ends reading here just as the end of the file does.
                    if (!string.IsNullOrEmpty(line))
                    {
                        string[] parts = line.Split(separator);

                        if (parts != null)
                        {
                            // The channel flag decides what a three-column line means. Without
                            // two-channel data the third column is ignored and the line is plotted
                            // as a single measurement.
                            if ((parts.Length == 3 || parts.Length == 2) && !hasTwoChannelsData)
                            {
                                localMilliseconds = Convert.ToSingle(parts[0], formatProvider);

                                double readmeasurement = double.NaN;
                                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out readmeasurement))
                                {
                                    readmeasurement = double.NaN;
                                }

                                if (double.IsInfinity(readmeasurement))
                                {
                                    readmeasurement = double.NaN;
                                }

                                localMeasurement = new Tuple<double, double>(localMilliseconds, readmeasurement);
                            }
                            else if (parts.Length == 3)
                            {
                                localMilliseconds = Convert.ToSingle(parts[0], formatProvider);

                                double readmeasurement = double.NaN;
                                double readmeasurement2 = double.NaN;
                                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out readmeasurement))
                                {
                                    readmeasurement = double.NaN;
                                }

                                if (!double.TryParse(parts[2], NumberStyles.Float, formatProvider, out readmeasurement2))
                                {
                                    readmeasurement2 = double.NaN;
                                }

                                if (double.IsInfinity(readmeasurement))
                                {
                                    readmeasurement = double.NaN;
                                }

                                if (double.IsInfinity(readmeasurement2))
                                {
                                    readmeasurement2 = double.NaN;
                                }

                                localMeasurementChs = new Tuple<double, double, double>(localMilliseconds, readmeasurement, readmeasurement2);
                            }
                            else if (parts.Length == 4)
                            {
                                localMilliseconds = Convert.ToSingle(parts[0], formatProvider);

                                double readmeasurement = double.NaN;
                                if (!double.TryParse(parts[1], NumberStyles.Float, formatProvider, out readmeasurement))
                                {
                                    readmeasurement = double.NaN;
                                }

                                float posX = Convert.ToSingle(parts[2], formatProvider);
                                float posY = Convert.ToSingle(parts[3], formatProvider);

                                // A position is only kept when its measurement is a finite number.
                                // This keeps position points in step with the measurement they
                                // belong to.
                                if (double.IsNaN(readmeasurement) || double.IsInfinity(readmeasurement))
                                {
                                    posX = float.NaN;
                                    posY = float.NaN;
                                }

                                // Infinite measurements become NaN so they never reach the axis
                                // range or the chart as real values.
                                if (double.IsInfinity(readmeasurement))
                                {
                                    readmeasurement = double.NaN;
                                }

                                localMeasurementPos = new Tuple<double, double, float, float>(localMilliseconds, readmeasurement, posX, posY);
                            }
                        }
                    }
                    else
                    {
                        readingFile = false;
                    }
                }

                // Once a line or group ends after the requested end time, it is not added, so the
                // last thing plotted lies within the range.
                if (localMilliseconds > secondTime)
                {
                    //Exit loop
                    readingFile = false;
                }

                // When a group hit the end of the file, that partial group is dropped along with
                // its points.
                if (!readingFile)
                {
                    break;
                }

                //Add new Point and compute minimal and maximal values
                readingFile = AddAvgdDataPointAndComputeMinMaxYAxis(localMeasurement, localMeasurementChs, localMeasurementPos);

                //Add second range
                if (localMeasurementEnd != null || localMeasurementChsEnd != null || localMeasurementPosEnd != null)
                {
                    // The second point of a group replaces the result of the first add. A group
                    // therefore always contributes both of its points or stops the loop on the
                    // second.
                    readingFile = AddAvgdDataPointAndComputeMinMaxYAxis(localMeasurementEnd, localMeasurementChsEnd, localMeasurementPosEnd);
                }
            }
        }

        /// <summary>
        /// Gets the total amount of data.
        /// </summary>
        /// <returns></returns>
        public int GetTotalAmountOfData()
        {
            // This is the number of points read from the file, not the number currently plotted.
            return maximalPointsRead;
        }

        /// <summary>
        /// Determines whether the data in the log file is compressed.
        /// </summary>
        /// <returns>
        /// Is the data in log file compressed
        /// </returns>
        public bool IsDataCompressed()
        {
            // Uses the same threshold as the reload methods: above 2 * AmountToCompress, the chart
            // holds min/max pairs instead of every line.
            return maximalPointsRead > AmountToCompress * 2;
        }

        /// <summary>
        /// Computes the rectangle of selected time spans.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <param name="x">The x.</param>
        /// <param name="width">The width.</param>
        public void ComputeRectOfSelectedTimeSpans(double start, double end, double t1, double t2, out double x, out double width)
        {
            // Maps a time span to fractions of start..end. For example, 0..1000 with t1 250 and t2
            // 750 gives x 0.25 and width 0.5. Equal start and end yield NaN or infinity, not an
            // exception.
            var totalRange = end - start;

            x = (t1 - start) / totalRange;
            width = ((t2 - start) / totalRange) - x;
        }

        /// <summary>
        /// Computes the range of selected time spans.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        public void ComputeRangeOfSelectedTimeSpans(double start, double end, out double minimum, out double maximum)
        {
            // Fractions are taken relative to the whole file. For example, a file spanning
            // 0..10000 with start 2000 and end 5000 gives 0.2 and 0.5.
            var totalRange = lastMilliseconds - firstMilliseconds;

            minimum = (start - firstMilliseconds) / totalRange;
            maximum = (end - firstMilliseconds) / totalRange;
        }

        /// <summary>
        /// Computes the time spans of selected range.
        /// </summary>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public void ComputeTimeSpansOfSelectedRange(double minimum, double maximum, out double start, out double end)
        {
            // Maps fractions back to times between the file start and the zoom-out end. A NaN
            // zoom-out end makes both results NaN.
            var totalRange = lastTimeMaxZoomOut - firstMilliseconds;

            start = firstMilliseconds + (totalRange * minimum);
            end = firstMilliseconds + (totalRange * maximum);
        }

        /// <summary>
        /// Computes the time spans of selected range.
        /// </summary>
        /// <param name="minTime">The minimum time.</param>
        /// <param name="maxTime">The maximum time.</param>
        /// <param name="mimRange">The mim range.</param>
        /// <param name="maxRange">The maximum range.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public void ComputeTimeSpansOfSelectedRange(double minTime, double maxTime, double mimRange, double maxRange, out double start, out double end)
        {
            // Maps fractions onto the given span. For example, 1000..3000 with 0.25..0.75 gives
            // 1500..2500.
            double totalTime = maxTime - minTime;

            start = minTime + (totalTime * mimRange);
            end = minTime + (totalTime * maxRange);
        }

        /// <summary>
        /// Gets the data points.
        /// For each time range find the maximal and minimal y-axis
        /// for each log file and computes a vector array with those
        /// spike values. These values are then updated in the charts.
        /// </summary>
        /// <param name="helperMeasurements">The helper measurements.</param>
        /// <param name="localMilliseconds">The local milliseconds.</param>
        /// <param name="localMillisecondsMax">The local milliseconds maximum.</param>
        /// <param name="measurement">The measurement.</param>
        /// <param name="measurementMax">The measurement maximum.</param>
        public static void GetDataPoints(
            List<Tuple<float, double>> helperMeasurements,
            out float localMilliseconds,
            out float localMillisecondsMax,
            out double measurement,
            out double measurementMax)
        {
            // The list must not be empty. If it holds no finite value, its first and last entries
            // are read by index.
            int minIter = -1;
            int maxIter = -1;
            bool hasInfData = false;

            localMilliseconds = 0;
            localMillisecondsMax = 0;

            measurement = double.MaxValue;
            measurementMax = double.MinValue;

            for (int i = 0; i < helperMeasurements.Count; i++)
            {
                if (!double.IsInfinity(helperMeasurements[i].Item2))
                {
                    if (helperMeasurements[i].Item2 < measurement)
                    {
                        localMilliseconds = helperMeasurements[i].Item1;
                        measurement = helperMeasurements[i].Item2;
                        minIter = i;
                    }

                    if (helperMeasurements[i].Item2 > measurementMax)
                    {
                        localMillisecondsMax = helperMeasurements[i].Item1;
                        measurementMax = helperMeasurements[i].Item2;
                        maxIter = i;
                    }
                }
                else
                {
                    hasInfData = true;
                }
            }

            // No finite value: the first and last timestamps are returned with NaN values, as in
            // the reader versions.
            if (minIter == -1 && maxIter == -1)
            {
                localMilliseconds = helperMeasurements[0].Item1;
                measurement = double.NaN;

                localMillisecondsMax = helperMeasurements[helperMeasurements.Count - 1].Item1;
                measurementMax = double.NaN;
            }
            else if (minIter == maxIter)
            {
                // The maximum slot takes the first sample at another index, which may lie before
                // the minimum. With a single sample nothing else is found, and both outputs stay
                // on that sample.
                for (int i = 0; i < helperMeasurements.Count; i++)
                {
                    if (i != minIter)
                    {
                        localMillisecondsMax = helperMeasurements[i].Item1;
                        measurementMax = hasInfData ? double.NaN : helperMeasurements[i].Item2;
                        
                        break;
                    }
                }
            }
            else if (minIter > maxIter)
            {
                //Swap
                float tmpVal = localMilliseconds;
                // Swapping keeps the earlier extreme in the first slot, so points are added in
                // time order.
                double tmpVal2 = measurement;

                localMilliseconds = localMillisecondsMax;
                measurement = measurementMax;

                localMillisecondsMax = tmpVal;
                measurementMax = tmpVal2;
            }
        }


        /// <summary>
        /// Gets the data points.
        /// For each time range find the maximal and minimal y-axis
        /// for each log file and computes a vector array with those
        /// spike values. These values are then updated in the charts.
        /// </summary>
        /// <param name="helperMeasurements">The helper measurements.</param>
        /// <param name="localMilliseconds">The local milliseconds.</param>
        /// <param name="localMillisecondsMax">The local milliseconds maximum.</param>
        /// <param name="measCH1">The meas ch1.</param>
        /// <param name="measCH1Max">The meas ch1 maximum.</param>
        /// <param name="measCH2">The meas ch2.</param>
        /// <param name="measCH2Max">The meas ch2 maximum.</param>
        public static void GetChsDataPoints(
            List<Tuple<float, double, double>> helperMeasurements, 
            out float localMilliseconds, 
            out float localMillisecondsMax,
            out double measCH1, out double measCH1Max,
            out double measCH2, out double measCH2Max)
        {
            int minIter = -1;
            int maxIter = -1;
            bool hasInfData = false;

            localMilliseconds = 0;
            localMillisecondsMax = 0;

            measCH1 = double.MaxValue;
            measCH1Max = double.MinValue;

            measCH2 = double.MaxValue;
            measCH2Max = double.MinValue;

            for (int i = 0; i < helperMeasurements.Count; i++)
            {
                // A row counts only when both channels are finite. Minimum and maximum are chosen
                // by channel 1, and channel 2 is carried from the same row, not taken from its own
                // extremes.
                if (!double.IsInfinity(helperMeasurements[i].Item2) &&
                    !double.IsInfinity(helperMeasurements[i].Item3))
                {
                    if (helperMeasurements[i].Item2 < measCH1)
                    {
                        localMilliseconds = helperMeasurements[i].Item1;
                        measCH1 = helperMeasurements[i].Item2;
                        measCH2 = helperMeasurements[i].Item3;
                        minIter = i;
                    }

                    if (helperMeasurements[i].Item2 > measCH1Max)
                    {
                        localMillisecondsMax = helperMeasurements[i].Item1;
                        measCH1Max = helperMeasurements[i].Item2;
                        measCH2Max = helperMeasurements[i].Item3;
                        maxIter = i;
                    }
                }
                else
                {
                    hasInfData = true;
                }
            }

            if (minIter == -1 && maxIter == -1)
            {
                localMilliseconds = helperMeasurements[0].Item1;
                measCH1 = double.NaN;
                measCH2 = double.NaN;

                localMillisecondsMax = helperMeasurements[helperMeasurements.Count - 1].Item1;
                measCH1Max = double.NaN;
                measCH2Max = double.NaN;
            }
            else if (minIter == maxIter)
            {
                for (int i = 0; i < helperMeasurements.Count; i++)
                {
                    if (i != minIter)
                    {
                        localMillisecondsMax = helperMeasurements[i].Item1;
                        measCH1Max = hasInfData ? double.NaN : helperMeasurements[i].Item2;
                        measCH2Max = hasInfData ? double.NaN : helperMeasurements[i].Item3;
                        break;
                    }
                }
            }
            else if (minIter > maxIter)
            {
                //Swap
                float tmpVal = localMilliseconds;
                double tmpVal2 = measCH1;
                double tmpVal3 = measCH2;

                localMilliseconds = localMillisecondsMax;
                measCH1 = measCH1Max;
                measCH2 = measCH2Max;

                localMillisecondsMax = tmpVal;
                measCH1Max = tmpVal2;
                measCH2Max = tmpVal3;
            }
        }

        /// <summary>
        /// Gets the position data points.
        /// For each time range find the maximal and minimal y-axis
        /// for each log file and computes a vector array with those
        /// spike values. These values are then updated in the charts.
        /// </summary>
        /// <param name="helperMeasurementsPos">The helper measurements position.</param>
        /// <param name="localMilliseconds">The local milliseconds.</param>
        /// <param name="localMillisecondsMax">The local milliseconds maximum.</param>
        /// <param name="measurement">The measurement.</param>
        /// <param name="measurementMax">The measurement maximum.</param>
        /// <param name="posX">The position x.</param>
        /// <param name="posY">The position y.</param>
        /// <param name="posXMax">The position x maximum.</param>
        /// <param name="posYMax">The position y maximum.</param>
        public static void GetPositionDataPoints(
            List<Tuple<float, double, float, float>> helperMeasurementsPos,
            out float localMilliseconds,
            out float localMillisecondsMax,
            out double measurement,
            out double measurementMax,
            out float posX,
            out float posY,
            out float posXMax,
            out float posYMax)
        {
            int minIter = -1;
            int maxIter = -1;
            bool hasInfData = false;

            localMilliseconds = 0;
            localMillisecondsMax = 0;

            measurement = double.MaxValue;
            measurementMax = double.MinValue;
            posX = float.NaN;
            posY = float.NaN;
            posXMax = float.NaN;
            posYMax = float.NaN;

            for (int i = 0; i < helperMeasurementsPos.Count; i++)
            {
                // Positions start as NaN and are taken from the row holding each extreme, so they
                // always match their measurement.
                if (!double.IsInfinity(helperMeasurementsPos[i].Item2))
                {
                    if (helperMeasurementsPos[i].Item2 < measurement)
                    {
                        localMilliseconds = helperMeasurementsPos[i].Item1;
                        measurement = helperMeasurementsPos[i].Item2;
                        posX = helperMeasurementsPos[i].Item3;
                        posY = helperMeasurementsPos[i].Item4;
                        minIter = i;
                    }

                    if (helperMeasurementsPos[i].Item2 > measurementMax)
                    {
                        localMillisecondsMax = helperMeasurementsPos[i].Item1;
                        measurementMax = helperMeasurementsPos[i].Item2;
                        posXMax = helperMeasurementsPos[i].Item3;
                        posYMax = helperMeasurementsPos[i].Item4;
                        maxIter = i;
                    }
                }
                else
                {
                    hasInfData = true;
                }
            }

            if(minIter == -1 && maxIter == -1)
            {
                localMilliseconds = helperMeasurementsPos[0].Item1;
                measurement = double.NaN;
                posX = float.NaN;
                posY = float.NaN;

                localMillisecondsMax = helperMeasurementsPos[helperMeasurementsPos.Count - 1].Item1;
                measurementMax = double.NaN;
                posXMax = float.NaN;
                posYMax = float.NaN;
            }
            else if (minIter == maxIter)
            {
                for (int i = 0; i < helperMeasurementsPos.Count; i++)
                {
                    if (i != minIter)
                    {
                        localMillisecondsMax = helperMeasurementsPos[i].Item1;
                        measurementMax = hasInfData ? double.NaN : helperMeasurementsPos[i].Item2;
                        posXMax = hasInfData ? float.NaN : helperMeasurementsPos[i].Item3;
                        posYMax = hasInfData ? float.NaN : helperMeasurementsPos[i].Item4;

                        break;
                    }
                }
            }
            else if (minIter > maxIter)
            {
                //Swap
                float tmpVal = localMilliseconds;
                double tmpVal2 = measurement;
                float tmpXPos = posX;
                float tmpYPos = posY;

                localMilliseconds = localMillisecondsMax;
                measurement = measurementMax;
                posX = posXMax;
                posY = posYMax;

                localMillisecondsMax = tmpVal;
                measurementMax = tmpVal2;
                posXMax = tmpXPos;
                posYMax = tmpYPos;
            }
        }
    }
}

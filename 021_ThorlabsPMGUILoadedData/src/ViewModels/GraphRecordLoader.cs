/*
 * Loads a recorded measurement file into chart series and works out the axis limits, titles and
 * timing summary that a LoadedDataManager shows. LoadData first parses one of two header layouts,
 * which sets the separator, decimal mark, channel flags, header size and point count. It then
 * reads the data rows and reduces them in groups, so a file with more than 5000 rows becomes 5000
 * groups. Last, it fills the manager on the UI dispatcher. LoadDataBetweenTwoTimeStamps does
 * nothing until LoadData has set the reader; it has the base class reload a time window, then
 * recomputes the same axis limits and the pan counters. Both methods share the inherited reader,
 * help lists, series and scope limits.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Threading;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.SharedResources;

#endregion

namespace Thorlabs.PMGUI.LoadedData.ViewModels
{
    /// <summary>
    /// The implementation of the BaseGraphRecordLoader for the LoadedData.
    /// </summary>
    /// <seealso cref="Thorlabs.PMGUI.SharedResources.BaseGraphRecordLoader" />
    public class GraphRecordLoader : BaseGraphRecordLoader
    {
        #region Fields

        /// <summary>
        /// The file type
        /// </summary>
        private FileType fileType;

        /// <summary>
        /// The measurement type
        /// </summary>
        /// <value>
        /// The type of the measurement.
        /// </value>
        public string MeasurementType { get; set; } = string.Empty;

        /// <summary>
        /// The measurement unit
        /// </summary>
        /// <value>
        /// The measurement unit.
        /// </value>
        public string MeasurementUnit { get; set; } = string.Empty;

        /// <summary>
        /// The minimum x axis
        /// </summary>
        /// <value>
        /// The minimum x axis.
        /// </value>
        public double MinXAxis { get; set; }

        /// <summary>
        /// The maximum x axis
        /// </summary>
        /// <value>
        /// The maximum x axis.
        /// </value>
        public double MaxXAxis { get; set; }

        /// <summary>
        /// The minimum x axis display
        /// </summary>
        private double minXAxisDisplay;

        /// <summary>
        /// The maximum x axis display
        /// </summary>
        private double maxXAxisDisplay = 10;

        /// <summary>
        /// The data loaded property
        /// </summary>
        private bool dataLoaded = false;

        /// <summary>
        /// Gets or sets the minimum x axis display.
        /// </summary>
        /// <value>
        /// The minimum x axis display.
        /// </value>
        public double MinXAxisDisplay
        {
            get => minXAxisDisplay;
            // Equal values return early, so listeners are notified only on a real change; MinXAxis
            // and MaxXAxis above raise no notification at all, unlike these display values,
            // DataLoaded and TimeTitle.
            set
            {
                if (minXAxisDisplay == value)
                    return;

                minXAxisDisplay = value;
                RaisePropertyChanged(nameof(MinXAxisDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the maximum x axis display.
        /// </summary>
        /// <value>
        /// The maximum x axis display.
        /// </value>
        public double MaxXAxisDisplay
        {
            get => maxXAxisDisplay;
            // Holds 10 until a load assigns a value; the comparison is exact, so even a tiny
            // floating-point difference counts as a change and raises a notification.
            set
            {
                if (maxXAxisDisplay == value)
                    return;

                maxXAxisDisplay = value;
                RaisePropertyChanged(nameof(MaxXAxisDisplay));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [data loaded].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [data loaded]; otherwise, <c>false</c>.
        /// </value>
        public bool DataLoaded
        {
            get => dataLoaded;
            set
            {
                // The notification fires only when the flag actually flips, so setting the same
                // value twice stays silent.
                if (dataLoaded == value)
                    return;

                dataLoaded = value;
                RaisePropertyChanged(nameof(DataLoaded));
            }
        }

        /// <summary>
        /// The time title
        /// </summary>
        private string timeTitle = "";

        /// <summary>
        /// Gets or sets the time title.
        /// </summary>
        /// <value>
        /// The time title.
        /// </value>
        public string TimeTitle
        {
            get => timeTitle;
            // LoadData sets this to the localized milliseconds or microseconds label, depending on
            // the file layout it loaded.
            set
            {
                if (timeTitle == value)
                    return;

                timeTitle = value;
                RaisePropertyChanged(nameof(TimeTitle));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphRecordLoader"/> class.
        /// </summary>
        /// <param name="logger">The messenger instance.</param>
        public GraphRecordLoader(IMessenger logger) : base(logger)
        {
        }

        #endregion

        #region Load Data

        /// <summary>
        /// Loads the data between two time stamps.
        /// </summary>
        /// <param name="manager">The loaded data manager instance.</param>
        /// <param name="firstTime">The first time.</param>
        /// <param name="secondTime">The second time.</param>
        /// <param name="moveLeft">if set to <c>true</c> [move left].</param>
        /// <param name="moveRight">if set to <c>true</c> [move right].</param>
        public void LoadDataBetweenTwoTimeStamps(LoadedDataManager manager, double firstTime, double secondTime, bool moveLeft = false, bool moveRight = false)
        {
            // Files whose header reported 1 to 10000 points are never reloaded by window; a count
            // of 0 or one above 10000 goes on to the reader check below.
            if (maximalPointsRead > 0 && maximalPointsRead <= 10000)
                return;

            try
            {
                // reader is assigned by LoadData; while it is null the call loads nothing and
                // leaves every value as it was.
                if (reader != null)
                {
                    // Asks the base class to load the window between the two timestamps; the UI
                    // step below then takes the points from whichever help list is non-empty,
                    // together with the current scope limits.
                    base.LoadDataBetweenTimestamps(firstTime, secondTime, moveLeft, moveRight);

                    // Updates of the manager and the bound series are handed to
                    // Common.FireActionOnUI with DispatcherPriority.Normal, so they run on the UI
                    // dispatcher and not on the calling thread.
                    Common.FireActionOnUI(() =>
                    {
                        // If no valid point was seen, the scope limits still hold their sentinel
                        // start values; these are replaced by a default span of 0 to 1 for the
                        // main chart and -1 to 1 for the position chart, so the arithmetic below
                        // stays finite.
                        if (maxScopeYAxis == double.MinValue)
                            maxScopeYAxis = 1;

                        if (minScopeYAxis == double.MaxValue)
                            minScopeYAxis = 0;

                        if (maxScopeYAxisPos == double.MinValue)
                            maxScopeYAxisPos = 1;

                        if (minScopeYAxisPos == double.MaxValue)
                            minScopeYAxisPos = -1;

                        // A margin of 5% of the value span is added below and above. Example: min
                        // 2 and max 12 give rescale 0.5, so the raw limits become 1.5 and 12.5
                        // before rounding.
                        double rescale = ((maxScopeYAxis - minScopeYAxis) * 5) / 100;

                        // Pulsed data with only positive values starts the axis at zero instead of
                        // at the minimum lowered by the margin.
                        if (minScopeYAxis > 0 && isPulsedData)
                        {
                            manager.FirstMinimumY = 0;
                        }
                        else
                        {
                            manager.FirstMinimumY = minScopeYAxis - rescale;
                        }

                        manager.FirstMaximumY = maxScopeYAxis + rescale;

                        // Both limits are multiplied by the factor for the chart's unit prefix,
                        // rounded in that scaled unit and later divided back, so the rounding acts
                        // on the numbers as displayed.
                        double factor = MathRanges.GetFactorFromPrefix(manager.PrefixFirstChart);

                        double minYRound = (manager.FirstMinimumY) * (factor);
                        double maxYRound = (manager.FirstMaximumY) * (factor);

                        // A minimum of exactly zero is kept as it is; only a non-zero minimum is
                        // rounded.
                        if (manager.FirstMinimumY != 0)
                        {
                            // If the minimum lies below its lower multiple of ten, it moves down
                            // by the whole distance plus one. After that, values in (0,5) snap to
                            // 0, negatives are rounded down to a whole number, and other values
                            // drop to a multiple of 5. For example 23.7 becomes 20.
                            double tmpMinY = Math.Floor(minYRound / 10.0) * 10.0;
                            if (minYRound < tmpMinY)
                            {
                                double tmpMod = Math.Floor(tmpMinY - minYRound) + 1.0;
                                minYRound = tmpMinY - tmpMod;
                            }

                            double tmp = 0;


                            if (minYRound < 5 && minYRound > 0)
                            {
                                tmp = 0;
                            }
                            else if (minYRound < 0)
                            {
                                tmp = Math.Floor(minYRound);
                            }
                            else
                            {
                                // The int casts truncate before the modulo, so only the whole part
                                // counts: 17.9 becomes 17, minus 17 % 5 = 2, giving 15.
                                double mod = ((int)minYRound % 5);
                                tmp = (int)minYRound - mod;
                            }

                            // (int)tmp keeps a whole number in the scaled unit, and dividing by
                            // factor brings it back to the manager's unit.
                            manager.FirstMinimumY = (int)tmp / (factor);
                        }

                        // The maximum is pushed up to the next whole number unless it sits on a
                        // multiple of ten. Example: 47.3 has tmpMaxY 40 and distance 7.3, so it
                        // becomes 40 + 8 = 48; 47.0 also becomes 48, 50.0 stays 50, and -3.2 gives
                        // -10 + 7 = -3.
                        double tmpMaxY = Math.Floor(maxYRound / 10.0) * 10.0;
                        if (maxYRound > tmpMaxY)
                        {
                            double tmpMod = Math.Floor(maxYRound - tmpMaxY) + 1.0;
                            maxYRound = tmpMaxY + tmpMod;
                        }

                        manager.FirstMaximumY = (int)(maxYRound) / factor;

                        // If rounding put both limits on the same value, the maximum is doubled to
                        // give the axis some extent, e.g. 5 and 5 become 5 and 10.
                        if (manager.FirstMinimumY == manager.FirstMaximumY)
                        {
                            manager.FirstMaximumY = manager.FirstMaximumY * 2;
                        }

                        // localMin and localMax keep the first and last times of the series as it
                        // was before this reload, so the pan logic below can tell whether a window
                        // edge moved.
                        double localMin = 0;
                        double localMax = 0;

                        // Only one kind of series is refreshed, chosen by the first non-empty help
                        // list in this order: single channel, two channels, position data. The
                        // series is cleared without notification and refilled with AddRange, and
                        // MinXAxis and MaxXAxis take the first and last time of the new points.
                        if (helpList.Count > 0)
                        {
                            // First and Last need the series to hold points already, as it does
                            // after LoadData filled it from the whole file.
                            localMin = Data.First().Item1;
                            localMax = Data.Last().Item1;
                            Data.ClearWithoutNotify();
                            Data.AddRange(helpList);
                            MinXAxis = helpList.First().Item1;
                            MaxXAxis = helpList.Last().Item1;

                        }
                        else if (helpListChs.Count > 0)
                        {
                            localMin = DataCHs.First().Item1;
                            localMax = DataCHs.Last().Item1;
                            DataCHs.ClearWithoutNotify();
                            DataCHs.AddRange(helpListChs);
                            MinXAxis = helpListChs.First().Item1;
                            MaxXAxis = helpListChs.Last().Item1;
                        }
                        else if (helpListWithPos.Count > 0)
                        {
                            localMin = DataWithPos.First().Item1;
                            localMax = DataWithPos.Last().Item1;

                            // The position chart gets its own 5% margin around the position scope
                            // limits and, unlike the main chart, no rounding.
                            double rescalePos = ((maxScopeYAxisPos - minScopeYAxisPos) * 5) / 100;
                            manager.SecondMinimumY = minScopeYAxisPos - rescalePos;
                            manager.SecondMaximumY = maxScopeYAxisPos + rescalePos;
                            DataWithPos.ClearWithoutNotify();
                            DataWithPos.AddRange(helpListWithPos);
                            MinXAxis = helpListWithPos.First().Item1;
                            MaxXAxis = helpListWithPos.Last().Item1;
                        }

                        // The pan counters count pans in a row that left that edge unchanged. A
                        // left pan with an unchanged first time increments panLeftCounter, any
                        // change of an edge resets its counter, a call that is not a pan resets
                        // both, and a pan one way resets the other counter. Example: three left
                        // pans that each keep the same first time leave panLeftCounter at 3 and
                        // panRightCounter at 0.
                        if (localMin == MinXAxis && moveLeft)
                            panLeftCounter++;

                        if (localMax == MaxXAxis && moveRight)
                            panRightCounter++;

                        if (localMin != MinXAxis)
                            panLeftCounter = 0;

                        if (localMax != MaxXAxis)
                            panRightCounter = 0;

                        if (!moveLeft && !moveRight)
                        {
                            panLeftCounter = 0;
                            panRightCounter = 0;
                        }

                        if (moveLeft)
                            panRightCounter = 0;

                        if (moveRight)
                            panLeftCounter = 0;

                        // The fraction of MinXAxis is rounded up to the next tenth: 3.21 gives mod
                        // 21 and tmp 20, and since 21 > 20 the display minimum becomes 3.3; a
                        // fraction already on a tenth, such as 3.2, stays. MinXAxis itself keeps
                        // its exact value.
                        double tmpMinX = Math.Floor(MinXAxis);

                        if (MinXAxis > tmpMinX)
                        {
                            double mod = ((MinXAxis - tmpMinX) * 100);
                            double tmp = Math.Floor(mod / 10.0) * 10.0;
                            if (mod > tmp)
                            {
                                mod = (tmp + 10) / 100.0;
                            }
                            else
                            {
                                mod = mod / 100.0;
                            }

                            tmpMinX += mod;
                        }

                        // && binds tighter than ||, so the display minimum becomes 0 when the full
                        // file is shown and the data starts below 0.05, or whenever the requested
                        // first time is not positive.
                        if (DataMaxZoomOut && MinXAxis < 0.05 || firstTime <= 0)
                            MinXAxisDisplay = 0;
                        else
                            MinXAxisDisplay = tmpMinX;

                        // The display maximum gets the same round-up to the next tenth, e.g. 12.34
                        // becomes 12.4.
                        double tmpMaxX = Math.Floor(MaxXAxis);

                        if (MaxXAxis > tmpMaxX)
                        {
                            double mod = ((MaxXAxis - tmpMaxX) * 100);
                            double tmp = Math.Floor(mod / 10.0) * 10.0;
                            if (mod > tmp)
                            {
                                mod = (tmp + 10) / 100.0;
                            }
                            else
                            {
                                mod = mod / 100.0;
                            }

                            tmpMaxX += mod;
                        }

                        MaxXAxisDisplay = tmpMaxX;
                    }, DispatcherPriority.Normal);
                    // The single-channel and position buffers are emptied after the UI step; the
                    // copy into Data and DataWithPos inside that step reads them, so the clears
                    // must stay after it.
                    helpList.Clear();
                    helpListWithPos.Clear();
                }
            }
            catch (Exception ex)
            {
                // Exceptions caught here are written to the log and not rethrown to the caller.
                logger.SaveOnLogfile(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="manager">The loaded data manager instance.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileType">Type of the file.</param>
        public void LoadData(LoadedDataManager manager, string filePath, FileType fileType)
        {
            string line = string.Empty;
            // loadReadCount counts the groups that took the extra row, and it decides when that
            // first phase ends.
            int loadReadCount = 0;

            // Each row layout has one buffer that collects the rows of the current group; a buffer
            // is emptied once its group is reduced.
            List<Tuple<float, double>> timeValuePairs = new List<Tuple<float, double>>();
            List<Tuple<float, double, double>> timeValue2Pairs = new List<Tuple<float, double, double>>();
            List<Tuple<float, double, float, float>> timeValuePosPairs = new List<Tuple<float, double, float, float>>();

            // filePointsRead turns false when ReadLine returns an empty or null line, which ends
            // the read loop, so a blank line in the data ends loading as well.
            bool filePointsRead = true;

            // For a path that does not exist the call is only logged; nothing has been closed or
            // reset yet, so the loaded data stays as it was.
            if (!File.Exists(filePath))
            {
                logger.SaveOnLogfile("Can't load file: " + filePath);
                return;
            }

            // The type is stored in the fileType field because the UI step at the end reads it to
            // choose the time axis title and the logging interval.
            this.fileType = fileType;

            // Closing and resetting come before the header is parsed, because the parse writes
            // into the same inherited fields: separator, header size, point count and channel
            // flags.
            CloseLoadedFile();
            ResetInitParams();

            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader = new StreamReader(file);

            // startTime keeps DateTime.Now for any file type other than the two header layouts,
            // since no header is parsed for it.
            DateTime startTime = DateTime.Now;
            if (fileType == FileType.GraphRecord)
            {
                // When the header is rejected the method returns after logging; the new reader is
                // already assigned and no points are loaded.
                if (!LoadDataHeader(reader, out startTime))
                {
                    logger.SaveOnLogfile("Can't load header from file: " + filePath);
                    return;
                }
            }
            else if (fileType == FileType.GraphRecordPM5020)
            {
                if (!LoadDataHeaderPM5020(reader, out startTime))
                {
                    logger.SaveOnLogfile("Can't load header from file: " + filePath);
                    return;
                }
            }

            // Runs once the header parse has set headerSize; for the PM5020 layout the reader is
            // at the end of the stream at this point, because that parse counted the remaining
            // lines.
            SkipHeaderAndOffset();

            // compressDivisor is how many rows share one group when 5000 groups cover the file.
            // Example: 12000 points give divisor 2 and restToRead 2000, so the first 2000 groups
            // take forCounter = 3 rows (6000 rows) and the other 3000 groups take 2 rows (6000
            // rows), 5000 groups in all; MaximalCompressRate becomes 3.
            int compressDivisor = maximalPointsRead / 5000;
            int restToRead = 0;

            int forCounter = 0;

            // With 5000 to 9999 points the divisor is 1. Example: 7000 points give restToRead 2000
            // and forCounter 2, so 2000 groups of 2 rows come first, then 3000 single rows through
            // the uncompressed branch, since that branch is used once the divisor is not above 1.
            if (compressDivisor >= 1)
            {
                restToRead = maximalPointsRead - 5000 * compressDivisor;

                MaximalCompressRate = compressDivisor;

                if (restToRead > 0)
                {
                    forCounter = compressDivisor + 1;
                    MaximalCompressRate = forCounter;
                }
            }
            else
            {
                // Below 5000 points the divisor comes out 0 and is raised to 1, so every row
                // becomes its own chart point.
                compressDivisor = 1;
                MaximalCompressRate = compressDivisor;
            }

            while (true)
            {
                // A pass yields up to two points. The first set receives the values read into minV
                // and the second set those read into maxV; the uncompressed branch fills only the
                // first set.
                Tuple<double, double> avgTimeValuePair = null;
                Tuple<double, double, double> avgTimeValue2Pair = null;
                Tuple<double, double, float, float> avgTimeValuePosPair = null;

                Tuple<double, double> avgTimeValuePair2 = null;
                Tuple<double, double, double> avgTimeValue2Pair2 = null;
                Tuple<double, double, float, float> avgTimeValuePosPair2 = null;
                // min & max y values for graph scaling
                double minV = double.MaxValue;
                double maxV = double.MinValue;

                // The first restToRead groups take one extra row each; loadReadCount goes up only
                // when such a group produced rows.
                if (restToRead > 0 && loadReadCount < restToRead)
                {
                    // paint the rest points
                    for (int i = 0; i < forCounter; i++)
                    {
                        line = reader.ReadLine();
                        if (string.IsNullOrEmpty(line))
                        {
                            filePointsRead = false;
                            break;
                        }

                        // Rows are routed by field count and the header flags: 2 or 3 fields are
                        // single channel unless the file is two-channel, 3 fields with two
                        // channels are a channel pair, and 4 fields with position data are a value
                        // plus X and Y. A row matching none is skipped but still uses one slot of
                        // its group.
                        string[] results = line.Split(separator);
                        if (results != null)
                        {
                            if ((results.Length == 2 || results.Length == 3) &&
                                !hasTwoChannelsData)
                            {
                                // A malformed timestamp makes Convert.ToSingle throw, and nothing
                                // in LoadData catches it, so the exception ends the load and
                                // reaches the caller.
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                // firstMilliseconds takes the first timestamp read while it is
                                // still NaN.
                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val = Double.NaN;
                                // A value that does not parse becomes NaN instead of failing, so
                                // the row still adds its time to the group.
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val))
                                {
                                    val = Double.NaN;
                                }

                                timeValuePairs.Add(new Tuple<float, double>(lastMilliseconds, val));
                            }
                            else if (results.Length == 3 && hasTwoChannelsData)
                            {
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val1 = Double.NaN;
                                double val2 = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val1))
                                {
                                    val1 = Double.NaN;
                                }
                                if (!Double.TryParse(results[2], System.Globalization.NumberStyles.Float, formatProvider, out val2))
                                {
                                    val2 = Double.NaN;
                                }

                                timeValue2Pairs.Add(new Tuple<float, double, double>(lastMilliseconds, val1, val2));
                            }
                            else if (results.Length == 4 && hasPositionData)
                            {
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val1 = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val1))
                                {
                                    val1 = Double.NaN;
                                }
                                // Positions are converted with Convert.ToSingle, so a malformed
                                // position throws just as a bad timestamp does.
                                float posX_mm = Convert.ToSingle(results[2], formatProvider);
                                float posY_mm = Convert.ToSingle(results[3], formatProvider);

                                // A reading that is NaN or infinite also blanks both positions, so
                                // no position is kept for a sample without a valid value.
                                if (Double.IsNaN(val1) || Double.IsInfinity(val1))
                                {
                                    posX_mm = float.NaN;
                                    posY_mm = float.NaN;
                                }

                                timeValuePosPairs.Add(new Tuple<float, double, float, float>(lastMilliseconds, val1, posX_mm, posY_mm));
                            }

                            if (float.IsNaN(firstMilliseconds))
                            {
                                firstMilliseconds = lastMilliseconds;
                            }
                        }
                    }

                    // GetDataPoints reduces the group; the results written into minV and maxV
                    // become two points, each with its own time from that call, so every group
                    // adds two chart points.
                    if (timeValuePairs.Count > 0)
                    {
                        float secondTime = 0;
                        float secondTimeAvgd = 0;

                        GetDataPoints(timeValuePairs, out secondTime, out secondTimeAvgd, out minV, out maxV);

                        avgTimeValuePair = new Tuple<double, double>(secondTime, minV);
                        avgTimeValuePair2 = new Tuple<double, double>(secondTimeAvgd, maxV);

                        timeValuePairs.Clear();

                        loadReadCount++;
                    }
                    else if (timeValue2Pairs.Count > 0)
                    {
                        float secondTime = 0;
                        float secondTimeAvgd = 0;

                        double minV2 = double.MaxValue;
                        double minV3 = double.MaxValue;
                        double maxV2 = double.MinValue;
                        double maxV3 = double.MinValue;

                        // Two-channel groups are reduced the same way: the first tuple carries the
                        // first outputs for both channels and the second tuple the other two.
                        GetChsDataPoints(timeValue2Pairs, out secondTime, out secondTimeAvgd, out minV2, out maxV2, out minV3, out maxV3);

                        avgTimeValue2Pair = new Tuple<double, double, double>(secondTime, minV2, minV3);
                        avgTimeValue2Pair2 = new Tuple<double, double, double>(secondTimeAvgd, maxV2, maxV3);

                        timeValue2Pairs.Clear();

                        loadReadCount++;
                    }
                    else if (timeValuePosPairs.Count > 0)
                    {
                        float secondTime = 0;
                        float secondTimeAvgd = 0;

                        float minPosX = float.MaxValue;
                        float minPosY = float.MaxValue;
                        float maxPosX = float.MinValue;
                        float maxPosY = float.MinValue;

                        // Position groups carry the value extremes plus the minimum and maximum X
                        // and Y positions that GetPositionDataPoints returns.
                        GetPositionDataPoints(timeValuePosPairs, out secondTime, out secondTimeAvgd, out minV, out maxV, out minPosX, out minPosY, out maxPosX, out maxPosY);

                        avgTimeValuePosPair = new Tuple<double, double, float, float>(secondTime, minV, minPosX, minPosY);
                        avgTimeValuePosPair2 = new Tuple<double, double, float, float>(secondTimeAvgd, maxV, maxPosX, maxPosY);

                        timeValuePosPairs.Clear();

                        loadReadCount++;
                    }
                }
                else if (compressDivisor > 1)
                {
                    // use compressDivisor
                    for (int i = 0; i < compressDivisor; i++)
                    {
                        // After the extra-row groups, each group holds exactly compressDivisor
                        // rows; this branch parses as the one above, except that loadReadCount is
                        // not advanced.
                        line = reader.ReadLine();
                        if (string.IsNullOrEmpty(line))
                        {
                            filePointsRead = false;
                            break;
                        }

                        string[] results = line.Split(separator);
                        if (results != null)
                        {
                            if ((results.Length == 2 || results.Length == 3) &&
                                !hasTwoChannelsData)
                            {
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val))
                                {
                                    val = Double.NaN;
                                }

                                timeValuePairs.Add(new Tuple<float, double>(lastMilliseconds, val));
                            }
                            else if (results.Length == 3 && hasTwoChannelsData)
                            {
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val1 = Double.NaN;
                                double val2 = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val1))
                                {
                                    val1 = Double.NaN;
                                }
                                if (!Double.TryParse(results[2], System.Globalization.NumberStyles.Float, formatProvider, out val2))
                                {
                                    val2 = Double.NaN;
                                }

                                timeValue2Pairs.Add(new Tuple<float, double, double>(lastMilliseconds, val1, val2));
                            }
                            else if (results.Length == 4 && hasPositionData)
                            {
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val1 = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val1))
                                {
                                    val1 = Double.NaN;
                                }
                                float posX_mm = Convert.ToSingle(results[2], formatProvider);
                                float posY_mm = Convert.ToSingle(results[3], formatProvider);

                                if (Double.IsNaN(val1) || Double.IsInfinity(val1))
                                {
                                    posX_mm = float.NaN;
                                    posY_mm = float.NaN;
                                }

                                timeValuePosPairs.Add(new Tuple<float, double, float, float>(lastMilliseconds, val1, posX_mm, posY_mm));
                            }

                            if (float.IsNaN(firstMilliseconds))
                            {
                                firstMilliseconds = lastMilliseconds;
                            }
                        }
                    }

                    if (timeValuePairs.Count > 0)
                    {
                        float secondTime = 0;
                        float secondTimeAvgd = 0;

                        GetDataPoints(timeValuePairs, out secondTime, out secondTimeAvgd, out minV, out maxV);

                        avgTimeValuePair = new Tuple<double, double>(secondTime, minV);
                        avgTimeValuePair2 = new Tuple<double, double>(secondTimeAvgd, maxV);

                        timeValuePairs.Clear();
                    }
                    else if (timeValue2Pairs.Count > 0)
                    {
                        float secondTime = 0;
                        float secondTimeAvgd = 0;

                        double minV2 = double.MaxValue;
                        double minV3 = double.MaxValue;
                        double maxV2 = double.MinValue;
                        double maxV3 = double.MinValue;

                        GetChsDataPoints(timeValue2Pairs, out secondTime, out secondTimeAvgd, out minV2, out maxV2, out minV3, out maxV3);

                        avgTimeValue2Pair = new Tuple<double, double, double>(secondTime, minV2, minV3);
                        avgTimeValue2Pair2 = new Tuple<double, double, double>(secondTimeAvgd, maxV2, maxV3);

                        timeValue2Pairs.Clear();
                    }
                    else if (timeValuePosPairs.Count > 0)
                    {
                        float secondTime = 0;
                        float secondTimeAvgd = 0;

                        float minPosX = float.MaxValue;
                        float minPosY = float.MaxValue;
                        float maxPosX = float.MinValue;
                        float maxPosY = float.MinValue;

                        GetPositionDataPoints(timeValuePosPairs, out secondTime, out secondTimeAvgd, out minV, out maxV, out minPosX, out minPosY, out maxPosX, out maxPosY);

                        avgTimeValuePosPair = new Tuple<double, double, float, float>(secondTime, minV, minPosX, minPosY);
                        avgTimeValuePosPair2 = new Tuple<double, double, float, float>(secondTimeAvgd, maxV, maxPosX, maxPosY);

                        timeValuePosPairs.Clear();
                    }
                }
                else
                {
                    // no compression

                    line = reader.ReadLine();
                    // Without compression each row maps directly to one point, and an empty or
                    // null line ends the file.
                    if (!string.IsNullOrEmpty(line))
                    {
                        string[] results = line.Split(separator);
                        if (results != null)
                        {
                            if ((results.Length == 2 || results.Length == 3) &&
                                !hasTwoChannelsData)
                            {
                                float timeStamp = Convert.ToSingle(results[0], formatProvider);

                                lastMilliseconds = timeStamp;

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                minV = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out minV))
                                {
                                    minV = Double.NaN;
                                }

                                // An infinite single-channel reading is stored as NaN.
                                if (Double.IsInfinity(minV))
                                {
                                    minV = Double.NaN;
                                }

                                avgTimeValuePair = new Tuple<double, double>(timeStamp, minV);
                            }
                            else if (results.Length == 3 && hasTwoChannelsData)
                            {
                                lastMilliseconds = Convert.ToSingle(results[0], formatProvider);

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                double val1 = Double.NaN;
                                double val2 = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out val1))
                                {
                                    val1 = Double.NaN;
                                }
                                if (!Double.TryParse(results[2], System.Globalization.NumberStyles.Float, formatProvider, out val2))
                                {
                                    val2 = Double.NaN;
                                }

                                // As in the other uncompressed cases, each two-channel row becomes
                                // one chart point in this branch.
                                avgTimeValue2Pair = new Tuple<double, double, double>(lastMilliseconds, val1, val2);
                            }
                            else if (results.Length == 4 && hasPositionData)
                            {
                                float timeStamp = Convert.ToSingle(results[0], formatProvider);
                                lastMilliseconds = timeStamp;

                                if (float.IsNaN(firstMilliseconds))
                                {
                                    firstMilliseconds = lastMilliseconds;
                                }

                                minV = Double.NaN;
                                if (!Double.TryParse(results[1], System.Globalization.NumberStyles.Float, formatProvider, out minV))
                                {
                                    minV = Double.NaN;
                                }
                                float posX_mm = Convert.ToSingle(results[2], formatProvider);
                                float posY_mm = Convert.ToSingle(results[3], formatProvider);

                                if (Double.IsNaN(minV) || Double.IsInfinity(minV))
                                {
                                    posX_mm = float.NaN;
                                    posY_mm = float.NaN;
                                }

                                if (Double.IsInfinity(minV))
                                {
                                    minV = Double.NaN;
                                }

                                avgTimeValuePosPair = new Tuple<double, double, float, float>(timeStamp, minV, posX_mm, posY_mm);
                            }
                        }
                    }
                    else
                    {
                        filePointsRead = false;
                    }
                }

                // Breaking before the points are added drops a partly filled last group: with
                // groups of 3 rows and only 2 rows left, those 2 rows are never charted.
                if (!filePointsRead)
                {
                    break;
                }

                // AddAvgdDataPointAndComputeMinMaxYAxis is given the first point set and then, if
                // there is one, the second; the loop goes on only while the last call returned
                // true.
                filePointsRead = AddAvgdDataPointAndComputeMinMaxYAxis(avgTimeValuePair, avgTimeValue2Pair, avgTimeValuePosPair);

                if (avgTimeValuePair2 != null || avgTimeValue2Pair2 != null || avgTimeValuePosPair2 != null)
                {
                    filePointsRead = AddAvgdDataPointAndComputeMinMaxYAxis(avgTimeValuePair2, avgTimeValue2Pair2, avgTimeValuePosPair2);
                }

                if (!filePointsRead)
                {
                    break;
                }
            }

            // Final UI step: the unit prefix is chosen from maxScopeYAxis, then the axis limit
            // rules of LoadDataBetweenTwoTimeStamps are applied again and the titles, times and
            // rate are filled in on the manager.
            Common.FireActionOnUI(() =>
            {
                manager.PrefixFirstChart = MathRanges.ComputeMeasurementUnitPrefix(maxScopeYAxis, MeasurementUnit);
                // The second chart's prefix is always set to the string None.
                manager.PrefixSecondChart = "None";

                // metric joins the chosen prefix and the unit, and becomes the unit part of the
                // first chart's Y title.
                string metric = manager.PrefixFirstChart + MeasurementUnit;

                if (maxScopeYAxis == double.MinValue)
                    maxScopeYAxis = 1;

                if (minScopeYAxis == double.MaxValue)
                    minScopeYAxis = 0;

                if (maxScopeYAxisPos == double.MinValue)
                    maxScopeYAxisPos = 1;

                if (minScopeYAxisPos == double.MaxValue)
                    minScopeYAxisPos = -1;

                double rescale = ((maxScopeYAxis - minScopeYAxis) * 5) / 100;

                if (minScopeYAxis > 0 && isPulsedData)
                {
                    manager.FirstMinimumY = 0;
                }
                else
                {
                    manager.FirstMinimumY = minScopeYAxis - rescale;
                }

                manager.FirstMaximumY = maxScopeYAxis + rescale;

                double factor = MathRanges.GetFactorFromPrefix(manager.PrefixFirstChart);

                // Same scaled rounding as in the window reload. Example: a scaled minimum of -2.4
                // gives tmpMinY -10, so it is not moved; being negative, it floors to -3.
                double minYRound = (manager.FirstMinimumY) * (factor);
                double maxYRound = (manager.FirstMaximumY) * (factor);

                if (manager.FirstMinimumY != 0)
                {
                    double tmpMinY = Math.Floor(minYRound / 10.0) * 10.0;
                    if (minYRound < tmpMinY)
                    {
                        double tmpMod = Math.Floor(tmpMinY - minYRound) + 1.0;
                        minYRound = tmpMinY - tmpMod;
                    }


                    double tmp1 = 0;

                    if (minYRound < 5 && minYRound > 0)
                    {
                        tmp1 = 0;
                    }
                    else if (minYRound < 0)
                    {
                        tmp1 = Math.Floor(minYRound);
                    }
                    else
                    {
                        double mod = ((int)minYRound % 5);
                        tmp1 = (int)minYRound - mod;
                    }

                    manager.FirstMinimumY = (int)tmp1 / (factor);
                }

                double tmpMaxY = Math.Floor(maxYRound / 10.0) * 10.0;
                if (maxYRound > tmpMaxY)
                {
                    double tmpMod = Math.Floor(maxYRound - tmpMaxY) + 1.0;
                    maxYRound = tmpMaxY + tmpMod;
                }

                // The (int) cast loses nothing, because the step above already put the maximum on
                // a whole number.
                manager.FirstMaximumY = (int)(maxYRound) / factor;

                if (manager.FirstMinimumY == manager.FirstMaximumY)
                {
                    manager.FirstMaximumY = manager.FirstMaximumY * 2;
                }

                // The filled help list is copied into its series, and its first and last times
                // become both the current axis range and the full zoom-out range kept in
                // firstTimeMaxZoomOut and lastTimeMaxZoomOut.
                if (helpList.Count > 0)
                {
                    Data.ClearWithoutNotify();
                    Data.AddRange(helpList);
                    MinXAxis = Data.First().Item1;
                    MaxXAxis = Data.Last().Item1;
                    firstTimeMaxZoomOut = Data.First().Item1;
                    lastTimeMaxZoomOut = Data.Last().Item1;

                }
                else if (helpListChs.Count > 0)
                {
                    DataCHs.ClearWithoutNotify();
                    DataCHs.AddRange(helpListChs);
                    MinXAxis = DataCHs.First().Item1;
                    MaxXAxis = DataCHs.Last().Item1;
                    firstTimeMaxZoomOut = DataCHs.First().Item1;
                    lastTimeMaxZoomOut = DataCHs.Last().Item1;
                }
                else if (helpListWithPos.Count > 0)
                {
                    double rescalePos = ((maxScopeYAxisPos - minScopeYAxisPos) * 5) / 100;
                    manager.SecondMinimumY = minScopeYAxisPos - rescalePos;
                    manager.SecondMaximumY = maxScopeYAxisPos + rescalePos;

                    DataWithPos.ClearWithoutNotify();
                    DataWithPos.AddRange(helpListWithPos);
                    MinXAxis = DataWithPos.First().Item1;
                    MaxXAxis = DataWithPos.Last().Item1;
                    firstTimeMaxZoomOut = DataWithPos.First().Item1;
                    lastTimeMaxZoomOut = DataWithPos.Last().Item1;
                }

                string yAxisTitle = string.Empty;
                // A dBm file gets the localized Power text; any other file uses its measurement
                // type string itself as the localization key.
                if (!string.IsNullOrEmpty(MeasurementType) && MeasurementType.Contains("dBm"))
                {
                    yAxisTitle = LocalizationProvider.GetLocalizedValue("Power");
                }
                else
                {
                    yAxisTitle = LocalizationProvider.GetLocalizedValue(MeasurementType);
                }

                manager.YAxisFirstChartTitle = yAxisTitle + " (" + metric + ")";
                // The position title falls back to a.u. when the header did not give mm for both X
                // and Y.
                manager.YAxisSecondChartTitle = LocalizationProvider.GetLocalizedValue("PositionsTitle") + " (" + (string.IsNullOrEmpty(positionsUnit) ? "a.u." : positionsUnit) + ")";

                // Start and end times are written as the date part of the en culture text,
                // followed by a 24-hour time with milliseconds. If that text has no space, IndexOf
                // returns -1, Substring throws, and the catch uses the default format instead.
                CultureInfo ci = new CultureInfo("en");

                string display = "";
                try
                {
                    display = startTime.ToString(ci);
                    display = display.Substring(0, display.IndexOf(" "));
                    display += startTime.ToString(" HH:mm:ss.fff");
                }
                catch
                {
                    display = startTime.ToString();
                }

                manager.StartTimeString = display;

                // GraphRecord timestamps are milliseconds; PM5020 timestamps are divided by 1000
                // first, so 2500000 gives 2500 ms. The int cast drops any part below a
                // millisecond.
                DateTime endTime = startTime.AddMilliseconds((int)lastMilliseconds);

                if (fileType == FileType.GraphRecordPM5020)
                {
                    endTime = startTime.AddMilliseconds((int)(lastMilliseconds / 1000.0));
                }


                try
                {
                    display = endTime.ToString(ci);
                    display = display.Substring(0, display.IndexOf(" "));
                    display += endTime.ToString(" HH:mm:ss.fff");
                }
                catch
                {
                    display = endTime.ToString();
                }

                manager.EndTimeString = display;
                // ElapsedTime is the end minus the start time, so it equals the last timestamp,
                // not the last minus the first.
                manager.ElapsedTime = endTime.Subtract(startTime);

                // SamplesSaved is the header's point count (for PM5020 the number of lines after
                // the header), not the number of charted points.
                manager.SamplesSaved = maximalPointsRead;

                if (this.fileType == FileType.GraphRecord)
                {
                    TimeTitle = LocalizationProvider.GetLocalizedValue("TimeMilliseconds");
                    // The interval in seconds comes from the last timestamp and the sample count:
                    // 60000 ms over 600 samples gives 100 ms, which is 0.1 s.
                    manager.LoggingInterval = (lastMilliseconds / maximalPointsRead) / 1000.0;
                }
                else
                {
                    TimeTitle = LocalizationProvider.GetLocalizedValue("TimeMicroseconds");
                    // PM5020 files get a fixed interval of one microsecond.
                    manager.LoggingInterval = 1e-6;
                }

                // Decimal places follow the size: below 1 ms six (1e-6 prints 0.000001), below 1 s
                // three (0.1 prints 0.100), otherwise two; InvariantCulture keeps the dot as the
                // decimal mark.
                if (manager.LoggingInterval < 0.001)
                {
                    manager.LoggingIntervalString = manager.LoggingInterval.ToString("F6", CultureInfo.InvariantCulture);
                }
                else if (manager.LoggingInterval < 1)
                {
                    manager.LoggingIntervalString = manager.LoggingInterval.ToString("F3", CultureInfo.InvariantCulture);
                }
                else
                {
                    manager.LoggingIntervalString = manager.LoggingInterval.ToString("F2", CultureInfo.InvariantCulture);
                }

                // After a full load the display minimum is floored and set to 0 when it comes out
                // at 1 or less: 1.9 floors to 1 and becomes 0, while 2.7 shows as 2.
                MinXAxisDisplay = Math.Floor(MinXAxis);

                if (MinXAxisDisplay <= 1.5)
                    MinXAxisDisplay = 0;

                // The display maximum rounds its fraction up to the next tenth, as in the window
                // reload.
                double tmpMaxX = Math.Floor(MaxXAxis);

                if (MaxXAxis > tmpMaxX)
                {
                    double mod = ((MaxXAxis - tmpMaxX) * 100);
                    double tmp = Math.Floor(mod / 10.0) * 10.0;
                    if (mod > tmp)
                    {
                        mod = (tmp + 10) / 100.0;
                    }
                    else
                    {
                        mod = mod / 100.0;
                    }

                    tmpMaxX += mod;
                }

                MaxXAxisDisplay = tmpMaxX;
            }, DispatcherPriority.Normal);
            // These buffers are cleared only after the UI step above has copied from them.
            helpList.Clear();
            helpListWithPos.Clear();
        }

        /// <summary>
        /// Loads the data header.
        /// </summary>
        /// <param name="reader">The stream reader.</param>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        private bool LoadDataHeader(StreamReader reader, out DateTime date)
        {
            // date is set first because an out parameter must be assigned on every path, the catch
            // included.
            date = DateTime.Now;
            try
            {
                // The en-US culture is used only to parse the start time.
                CultureInfo cultureInfo = new CultureInfo("en-US"); ;

                // The separator starts as ';' and changes to tab or ',' when the third header line
                // contains one; tab wins if both appear.
                separator = new char[] { ';' };

                date = DateTime.Now;

                reader.ReadLine();
                reader.ReadLine();

                // If the file runs out early, ReadLine returns null and Contains throws; the catch
                // logs this and the method returns false.
                string datePm = reader.ReadLine();
                if (datePm.Contains("\t"))
                {
                    separator = new char[] { '\t' };
                }
                else if (datePm.Contains(","))
                {
                    separator = new char[] { ',' };
                }

                reader.ReadLine();
                reader.ReadLine();
                reader.ReadLine();

                string wlPm = reader.ReadLine();
                reader.ReadLine();

                string deviceIdPm = string.Empty;
                string samplerateSPm = reader.ReadLine();
                if (samplerateSPm.Contains("Sample rate"))
                {
                    deviceIdPm = reader.ReadLine();
                    samplerateSPm = reader.ReadLine();
                }

                // A non-empty line here takes one more line with it, and the header size grows by
                // one.
                string chartLabels2Pm = reader.ReadLine();
                if (!string.IsNullOrEmpty(chartLabels2Pm))
                {
                    reader.ReadLine();
                }

                // Next come the start time line, one skipped line and the line holding the number
                // of points read.
                string startTimePm = reader.ReadLine();

                reader.ReadLine();

                string pointsReadPm = reader.ReadLine();

                // Without a device line the 13 are: 9 fixed lines, the label slot, the start time,
                // the skipped line and the points line.
                headerSize = string.IsNullOrEmpty(deviceIdPm) ? 13 : 15;

                if (!string.IsNullOrEmpty(chartLabels2Pm))
                {
                    headerSize++;
                }

                // set graph readed - find line
                string graphLine = string.Empty;
                // Lines up to and including the first one containing Graph are added to
                // headerSize; their content is not used.
                while ((graphLine = reader.ReadLine()) != null)
                {
                    headerSize++;
                    if (graphLine.Contains("Graph"))
                    {
                        break;
                    }
                }

                // Reaching the end of the file without a Graph line rejects the header.
                if (string.IsNullOrEmpty(graphLine) || !graphLine.Contains("Graph"))
                {
                    return false;
                }

                // The label line after Graph is counted into headerSize; the limit line after it
                // is read but not counted, and serves only to detect the decimal mark.
                string chartLabelPm = reader.ReadLine();
                headerSize++;
                string chartLimitPm = reader.ReadLine();

                // A limit line with ',' but no '.' switches numbers to a comma decimal mark, as in
                // 0,0012; otherwise '.' is used. formatProvider is then used by every Convert and
                // TryParse call in the data loop.
                if (!chartLimitPm.Contains(".") &&
                    chartLimitPm.Contains(","))
                {
                    formatProvider.NumberDecimalSeparator = ",";
                }
                else
                {
                    formatProvider.NumberDecimalSeparator = ".";
                }

                string measurementTypePm = string.Empty;
                string measurementMetricPm = string.Empty;

                // The second label field has the form type(unit): the text before '(' becomes the
                // type, and the text after it with ')' trimmed becomes the unit, so Power (mW)
                // gives unit mW. A field without exactly one '(' leaves both empty, which fails
                // the checks below.
                string[] chartLabelSplit = chartLabelPm.Split(separator);
                if (chartLabelSplit.Length >= 2)
                {
                    string[] strSplit = chartLabelSplit[1].Split('(');
                    if (strSplit.Length == 2)
                    {
                        measurementTypePm = strSplit[0];
                        measurementMetricPm = strSplit[1].TrimEnd(')');
                    }

                    // Four label fields mark X and Y position data; the positions unit is mm only
                    // when both labels mention mm, otherwise it is empty.
                    if (chartLabelSplit.Length == 4) // hasPositionsMeasurement
                    {
                        string posX = chartLabelSplit[2];
                        string posY = chartLabelSplit[3];

                        positionsUnit = (posX.Contains("mm") && posY.Contains("mm")) ? "mm" : string.Empty;

                        hasPositionData = true;
                    }
                }

                isPulsedData = (!string.IsNullOrEmpty(deviceIdPm) && deviceIdPm.Contains("PEA")) || wlPm.ToLower().Contains("pyro");

                // The start time, type, unit and point count must all be present, or the header is
                // rejected.
                if (string.IsNullOrEmpty(startTimePm))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(measurementTypePm))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(measurementMetricPm))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(pointsReadPm))
                {
                    return false;
                }

                // MeasurementType and MeasurementUnit are assigned only after these checks pass.
                MeasurementType = measurementTypePm;
                MeasurementUnit = measurementMetricPm;

                // The point count is the second field of its line, and a non-number or zero
                // rejects the header. A line that does not split into exactly two fields leaves
                // maximalPointsRead at its earlier value.
                string[] numReadSplit = pointsReadPm.Split(separator);
                if (numReadSplit != null && numReadSplit.Length == 2)
                {
                    int res = 0;
                    if (!int.TryParse(numReadSplit[1], out res))
                    {
                        return false;
                    }

                    maximalPointsRead = res;
                    if (maximalPointsRead == 0)
                    {
                        return false;
                    }
                }

                // Success also needs the start time line to have exactly two fields; a date that
                // does not parse still counts as success but falls back to the current time.
                string[] startTimePmSplit = startTimePm.Split(separator);
                if (startTimePmSplit != null && startTimePmSplit.Length == 2)
                {
                    if (!DateTime.TryParse(startTimePmSplit[1], cultureInfo, DateTimeStyles.None, out date))
                    {
                        date = DateTime.Now;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as one from a null line, is logged and turned into a false
                // result.
                logger.SaveOnLogfile(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Loads the data header PM5020.
        /// </summary>
        /// <param name="reader">The stream reader.</param>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        private bool LoadDataHeaderPM5020(StreamReader reader, out DateTime date)
        {
            date = DateTime.Now;
            try
            {
                // This layout fixes ';' and '.' and never has position or pulsed data; a second
                // channel is detected below.
                separator = new char[] { ';' };
                formatProvider.NumberDecimalSeparator = ".";
                hasPositionData = false;
                isPulsedData = false;

                reader.ReadLine(); // first line ignored

                string[] firstLine = reader.ReadLine().Split(separator);

                reader.ReadLine();
                reader.ReadLine();

                string[] lastHeaderLine = reader.ReadLine().Split(separator);

                string channel2Pm = reader.ReadLine();
                // lines starts with the six header lines read up to this point.
                int lines = 1 + 1 + 1 + 1 + 1 + 1; // coded number of header lines

                // A non-empty sixth line means a second channel; one more line is consumed for it
                // and hasTwoChannelsData is set.
                if (!string.IsNullOrEmpty(channel2Pm))
                {
                    reader.ReadLine(); lines++; hasTwoChannelsData = true;
                }

                // A blank line follows, so headerSize ends up 7 for one channel or 8 for two.
                reader.ReadLine(); lines++; // empty line

                headerSize = lines;

                if (firstLine != null && firstLine.Length > 3)
                {
                    // The date is parsed with RoundtripKind, so an ISO 8601 text ending in an
                    // offset or Z keeps its kind; a malformed date throws and the header fails
                    // through the catch.
                    date = DateTime.Parse(firstLine[3], null, System.Globalization.DateTimeStyles.RoundtripKind);
                }

                MeasurementUnit = lastHeaderLine[7].Trim();
                if (MeasurementUnit == "W")
                {
                    MeasurementType = "Power";
                }
                else if (MeasurementUnit == "dBm")
                {
                    MeasurementType = "Power";
                }
                else if (MeasurementUnit == "V")
                {
                    MeasurementType = "Voltage";
                }
                else if (MeasurementUnit == "A")
                {
                    MeasurementType = "Current";
                }

                string pointsReadPm = string.Empty;

                // The point count is every line left after the header, blank lines included, and
                // the reader then sits at the end of the stream; the data loop in LoadData stops
                // at the first blank line instead.
                int lineCounter = 0;
                while ((pointsReadPm = reader.ReadLine()) != null)
                {
                    lineCounter++;
                }

                maximalPointsRead = lineCounter;

                return true;
            }
            catch (Exception ex)
            {
                // Any parse or read exception is logged and the method returns false.
                logger.SaveOnLogfile(ex.ToString());
            }

            return false;
        }
        #endregion
    }
}

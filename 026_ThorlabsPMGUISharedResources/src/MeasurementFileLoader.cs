using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Thorlabs.PMGUI.Contracts;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Static helpers that read the headers and rows of recorded power meter files in several
    /// formats and reduce runs of samples to min/max pairs for plotting. Each row becomes a
    /// timestamp plus one value per measurement column.
    /// </summary>
    public static class MeasurementFileLoader
    {
        #region Public Methods

        /// <summary>
        /// This method determines whether the value is added to the collection (itemList) that will be drawn in the intensity graph or the value is added to the helper list that will be further compressed (using <see cref="DetermineMinAndMaxIncludingTheirTimestamps(List{Tuple{DateTime, List{double}}})"/>) together with other values before the actual compressed values get added to the collection (itemList).
        /// </summary>
        /// <param name="itemList">This is the collection that has to be extended with the <paramref name="valueToAdd"/> or the <paramref name="amountOfValuesToCompress"/> many values that the <paramref name="uncompressedValues"/> list contains.</param>
        /// <param name="uncompressedValues">Method will add the <paramref name="valueToAdd"/> or the which of the two has to be added to the <paramref name="itemList"/>.</param>
        /// <param name="valueToAdd">Value that is to be added to either the <paramref name="itemList"/> or the <paramref name="uncompressedValues"/> list.</param>
        /// <param name="amountOfValuesToCompress">Amount of measurements that have to fill the <paramref name="uncompressedValues"/> list to convert them to two extremes that will be added to the <paramref name="itemList"/>. If equal to 1 than the <paramref name="valueToAdd"/> will be added to the <paramref name="itemList"/> and the <paramref name="uncompressedValues"/> list will not be modified.</param>
        public static void AddNewItemToEitherListOrHelperList(ObservableCollection<Tuple<DateTime, List<double>>> itemList, List<Tuple<DateTime, List<double>>> uncompressedValues, Tuple<DateTime, List<double>> valueToAdd, int amountOfValuesToCompress)
        {
            ///Do standard procedure and add it to the list if compression is not required
            if (amountOfValuesToCompress == 1)
            {
                itemList.Add(valueToAdd);
                return;
            }

            ///Else we have to add it to the uncompressedList and we have to check if enough values are contained to convert them into two extrema and add them to the itemList
            uncompressedValues.Add(valueToAdd);

            ///Do nothing, not enough values are contained to create an extremum
            if (uncompressedValues.Count < amountOfValuesToCompress)
                return;

            ///Create two extremes for positions 1 up to n-1 (position 0 and n are included in both extremes).
            Tuple<Tuple<DateTime, List<double>>, Tuple<DateTime, List<double>>> extremes = DetermineMinAndMaxIncludingTheirTimestamps(uncompressedValues);
            Tuple<DateTime, List<double>> min = extremes.Item1;
            Tuple<DateTime, List<double>> max = extremes.Item2;

            ///Add values in a sorted way so the drawing does look remotely correct. If min is first add it first, otherwise add the max first
            if (min.Item1 < max.Item1)
            {
                itemList.Add(min);
                itemList.Add(max);
            }
            else
            {
                itemList.Add(max);
                itemList.Add(min);
            }

            ///After adding the two extremes everything that's currently stored in the uncompressed list is obsolet and is not to be used anymore by the compression algorithm. It has to be cleared.
            uncompressedValues.Clear();
        }

        /// <summary>
        /// This method determines whether the value is added to the collection (itemList) that will be drawn in the intensity graph or the value is added to the helper list that will be further compressed (using <see cref="DetermineMinAndMaxIncludingTheirTimestamps(List{Tuple{DateTime, List{double}}})"/>) together with other values before the actual compressed values get added to the collection (itemList).
        /// This is the overload method doing the exact same thing the other method does but using a list instead of an ObservableCollection.
        /// </summary>
        /// <param name="itemList">This is the collection that has to be extended with the <paramref name="valueToAdd"/> or the <paramref name="amountOfValuesToCompress"/> many values that the <paramref name="uncompressedValues"/> list contains.</param>
        /// <param name="uncompressedValues">Method will add the <paramref name="valueToAdd"/> or the which of the two has to be added to the <paramref name="itemList"/>.</param>
        /// <param name="valueToAdd">Value that is to be added to either the <paramref name="itemList"/> or the <paramref name="uncompressedValues"/> list.</param>
        /// <param name="amountOfValuesToCompress">Amount of measurements that have to fill the <paramref name="uncompressedValues"/> list to convert them to two extremes that will be added to the <paramref name="itemList"/>. If equal to 1 than the <paramref name="valueToAdd"/> will be added to the <paramref name="itemList"/> and the <paramref name="uncompressedValues"/> list will not be modified.</param>
        public static void AddNewItemToEitherListOrHelperList(List<Tuple<DateTime, List<double>>> itemList, List<Tuple<DateTime, List<double>>> uncompressedValues, Tuple<DateTime, List<double>> valueToAdd, int amountOfValuesToCompress)
        {
            ///Do standard procedure and add it to the list if compression is not required
            if (amountOfValuesToCompress == 1)
            {
                itemList.Add(valueToAdd);
                return;
            }

            ///Else we have to add it to the uncompressedList and we have to check if enough values are contained to convert them into two extrema and add them to the itemList
            uncompressedValues.Add(valueToAdd);

            ///Do nothing, not enough values are contained to create an extremum
            if (uncompressedValues.Count < amountOfValuesToCompress)
                return;

            ///Create two extremes for positions 1 up to n-1 (position 0 and n are included in both extremes).
            Tuple<Tuple<DateTime, List<double>>, Tuple<DateTime, List<double>>> extremes = DetermineMinAndMaxIncludingTheirTimestamps(uncompressedValues);
            Tuple<DateTime, List<double>> min = extremes.Item1;
            Tuple<DateTime, List<double>> max = extremes.Item2;

            ///Add values in a sorted way so the drawing does look remotely correct. If min is first add it first, otherwise add the max first
            if (min.Item1 < max.Item1)
            {
                itemList.Add(min);
                itemList.Add(max);
            }
            else
            {
                itemList.Add(max);
                itemList.Add(min);
            }

            ///After adding the two extremes everything that's currently stored in the uncompressed list is obsolet and is not to be used anymore by the compression algorithm. It has to be cleared.
            uncompressedValues.Clear();
        }

        /// <summary>
        /// This method takes a list of values (which has to be created in the AddNewItemToEitherListOrHelperList() method) and creates two extremes from it. The first value holds all minumum values each with its corresponding timestamp and the second value holds all maximum values each with its corresponding timestamp.
        /// </summary>
        /// <param name="listToCompress">List of values that have to be compressed into two single values. These two values contain the extremes of the measurements.</param>
        /// <returns>Returns two tuples one holds the minimum extremes (i.e. the min value for each header component) and the other one holds the maximum extremes (i.e. the max value for each header component).</returns>
        public static Tuple<Tuple<DateTime, List<double>>, Tuple<DateTime, List<double>>> DetermineMinAndMaxIncludingTheirTimestamps(List<Tuple<DateTime, List<double>>> listToCompress)
        {
            // The list must not be empty, since First throws on an empty sequence. Every entry
            // needs at least as many values as the first.
            int amountOfMeasurementComponents = listToCompress.First().Item2.Count;
            Tuple<DateTime, double>[] min = new Tuple<DateTime, double>[amountOfMeasurementComponents];
            Tuple<DateTime, double>[] max = new Tuple<DateTime, double>[amountOfMeasurementComponents];
            Tuple<DateTime, List<double>> firstValue = listToCompress.First();

            for (int i = 0; i < amountOfMeasurementComponents; i++)
            {
                Tuple<DateTime, double> temp = new Tuple<DateTime, double>(firstValue.Item1, firstValue.Item2[i]);
                min[i] = temp;
                max[i] = temp;
            }

            // Each component is tracked on its own, so one returned entry may combine values from
            // different samples. The comparisons are strict, so ties keep the earliest sample and
            // a NaN never replaces a number. If the first sample holds NaN for a component, that
            // component stays NaN.
            foreach (Tuple<DateTime, List<double>> tuple in listToCompress)
            {
                for (int i = 0; i < amountOfMeasurementComponents; i++)
                {
                    if (min[i].Item2 > tuple.Item2[i])
                    {
                        Tuple<DateTime, double> temp = new Tuple<DateTime, double>(tuple.Item1, tuple.Item2[i]);
                        min[i] = temp;
                    }

                    if (max[i].Item2 < tuple.Item2[i])
                    {
                        Tuple<DateTime, double> temp = new Tuple<DateTime, double>(tuple.Item1, tuple.Item2[i]);
                        max[i] = temp;
                    }
                }
            }

            List<double> minValues = new List<double>(amountOfMeasurementComponents);
            List<double> maxValues = new List<double>(amountOfMeasurementComponents);

            for (int i = 0; i < amountOfMeasurementComponents; i++)
            {
                minValues.Add(min[i].Item2);
                maxValues.Add(max[i].Item2);
            }

            // Both returned entries take their timestamp from the middle component: index 1 of 3,
            // index 2 of 4, index 0 of 1. The extremes of the other components may come from other
            // samples and times.
            int timeStampIndex = amountOfMeasurementComponents / 2;
            if (timeStampIndex >= amountOfMeasurementComponents)
            {
                timeStampIndex = amountOfMeasurementComponents - 1;
            }

            //? Use the timestamps of min/max in the middle of the tuples
            DateTime minDateTime = min[timeStampIndex].Item1;
            DateTime maxDateTime = max[timeStampIndex].Item1;

            Tuple<DateTime, List<double>> retMin = new Tuple<DateTime, List<double>>(minDateTime, minValues);
            Tuple<DateTime, List<double>> retMax = new Tuple<DateTime, List<double>>(maxDateTime, maxValues);

            return new Tuple<Tuple<DateTime, List<double>>, Tuple<DateTime, List<double>>>(retMin, retMax);
        }

        /// <summary>
        /// This method takes the TimeSpan of the measurement and caclulates the exact point in time that is requested depending on the relative position in the measurement. This means 50% means that the actual point in time, the logged value is needed of is the time right in the middle of the measurement. The quality of this/these outputs depend completely on how many logged values are included or excluded and therefore how the values have been compressed with the <see cref="AddNewItemToEitherListOrHelperList(List{Tuple{DateTime, List{double}}}, List{Tuple{DateTime, List{double}}}, Tuple{DateTime, List{double}}, int)"/> method.
        /// </summary>
        public static DateTime DetermineTimeValueGivenARelativePointInTime(ObservableCollection<Tuple<DateTime, List<double>>> dataBeforeZoom, double position)
        {
            // A single entry has no span to interpolate. The collection must not be empty, since
            // First and Last throw on an empty sequence.
            if (dataBeforeZoom.Count == 1)
                return dataBeforeZoom[0].Item1;

            // position is a fraction of the span. For entries from 10:00:00 to 10:00:10, 0.25
            // gives 10:00:02.5. Floor rounds to the earlier tick. Values outside 0 to 1 land
            // outside the span.
            long deltaTime = (long)Math.Floor((double)(dataBeforeZoom.Last().Item1.Ticks - dataBeforeZoom.First().Item1.Ticks) * (double)position);

            return dataBeforeZoom.First().Item1.AddTicks(deltaTime);
        }

        /// <summary>
        /// This methods takes the start- and endtime that has to be calculated and takes the amount of still allowed data points DataPointsInGraph. It then calulates the amount of datapoints between the two times DataPointsInRange. The result that gets returned is the quotient of the division of these two. That way it's possible to calculate the amount of measurements that have to be added together to get them drawn.
        /// </summary>
        /// <param name="startTime">Start time until where data are to be considered.</param>
        /// <param name="endTime">End time until where data are to be considered.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Time between measurements in seconds.</param>
        /// <param name="targetArraySize">Power Graph has allowed <paramref name="targetArraySize"/> / 2 measurements allowed.</param>
        /// <returns>Returns the amount of measurements to compress factor has to be calulated.</returns>
        public static int DetermineCompressionFactor(DateTime startTime, DateTime endTime, double timeBetweenMeasurementsInSeconds, int targetArraySize)
        {
            //Compare both times without their millisecond part
            DateTime startTimeWithoutMilliseconds = startTime.AddMilliseconds(-startTime.Millisecond);
            DateTime endTimeWithoutMilliseconds = endTime.AddMilliseconds(-endTime.Millisecond);
            // Times that differ only in their millisecond part count as no span, so no compression
            // is needed.
            if (startTimeWithoutMilliseconds.Equals(endTimeWithoutMilliseconds))
                return 1;

            //Calculate the times in TimeSpans => difference between the two times
            TimeSpan differenceInSeconds = (endTime - startTime);
            //Calculate how many datapoints should be stored between these two points in time
            double datapointsInRange = Math.Ceiling(differenceInSeconds.TotalSeconds / timeBetweenMeasurementsInSeconds);

            //No compression required
            if (datapointsInRange <= targetArraySize)
                return 1;

            // Power Graph has allowed (targetArraySize / 2) measurements allowed 
            // => Take bigger equal to datapointsInRange / (targetArraySize / 2) so that Power Graph gets drawn included the first measurement
            return (int)Math.Ceiling(datapointsInRange / (targetArraySize / 2));
        }

        /// <summary>
        /// This method analyzes which of the raw data files in the folder have to be opened in order to display the data between <paramref name="startTime"/> and <paramref name="endTime"/>.
        /// </summary>
        /// <param name="folderPath">Path to the folder that holds all logged measurement data.</param>
        /// <param name="startTime">Start Time of the visible data. Only data files within that range are to be opened.</param>
        /// <param name="overallStartTime">Already known start time of the measurement. Used to speed up the calculations.</param>
        /// <param name="endTime">End Time of the visible data. Only data files within that range are to be opened.</param>
        /// <param name="measurementsStoredInASingleFile">Amount of measurements stored in a single file. Used to speed up the calculations.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Time between two measurements in seconds.</param>
        /// <returns>Returns a list of files that are to be opened for this purpose.</returns>
        public static List<string> DetermineWhichFilesHaveToBeOpened(string folderPath, DateTime startTime, DateTime endTime, DateTime overallStartTime, double timeBetweenMeasurementsInSeconds, int measurementsStoredInASingleFile)
        {
            List<string> retList = new List<string>();
            // A zero sample interval or file size would give every file an empty time range, so an
            // empty list is returned instead.
            if ((string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath)) || timeBetweenMeasurementsInSeconds == default || measurementsStoredInASingleFile == default)
                return retList;

            DirectoryInfo directory = new DirectoryInfo(folderPath);

            //* Correct the pathing
            if (folderPath[folderPath.Length - 1].Equals('.'))
            {
                folderPath.Remove(folderPath.Length - 2, 1);
            }

            // Only names containing "_Raw" count. The test runs on FullName, so the folder part of
            // the path takes part as well.
            List<FileInfo> files = directory.GetFiles().ToList();
            files.RemoveAll((FileInfo file) => {
                return !file.FullName.Contains("_Raw");
            });
            // The sorted position i is taken as the file's sequence number in the recording. Names
            // must therefore sort in recording order, and every file before the last must hold
            // exactly measurementsStoredInASingleFile samples.
            files = files.OrderBy((FileInfo fileInfo) => fileInfo.FullName).ToList();

            if (files.Count == 0)
                return retList;

            // A single raw file is returned without checking its time range.
            if (files.Count == 1)
            {
                retList.Add(files[0].FullName);
                return retList;
            }

            // Example: 0.5 s between samples and 1000 samples per file give 500 s per file, so
            // file index 2 covers 1000 s to 1500 s after overallStartTime.
            double timePerFileInSeconds = timeBetweenMeasurementsInSeconds * measurementsStoredInASingleFile;

            for (int i = 0; i < files.Count; i++)
            {
                DateTime currentFilesStartTime = overallStartTime;
                DateTime currentFilesEndTime = currentFilesStartTime;

                //* Define start and end time of the current file
                currentFilesStartTime = currentFilesStartTime.AddSeconds(i * timePerFileInSeconds);
                currentFilesEndTime = currentFilesStartTime.AddSeconds(timePerFileInSeconds);

                //* Check if the current files start and end time (= time range of the datapoints inside the current file) violate zoomed in times or not
                if (endTime >= currentFilesStartTime && startTime <= currentFilesEndTime)
                {
                    retList.Add(files[i].FullName);
                }
            }

            return retList;
        }

        /// <summary>
        /// Opens all files that are contained in the <paramref name="filePaths"/> list and reads all contained data into the measurementsValues list. For more details on how to call this method in order to read the correct data look at <see cref="ReadDataFromSingleFile(string, char, NumberFormatInfo, DateTime, DateTime, int, ObservableCollectionFast{Tuple{DateTime, List{double}}}, List{Tuple{DateTime, List{double}}}, out int, bool, FileType, DateTime)"/>.
        /// </summary>
        /// <returns>Returns both collections namely the compressedMeasurementValues and the uncompressedMeasurementValues of all the files contained in the <paramref name="filePaths"/>.</returns>
        public static Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>> ReadDataFromFiles(List<string> filePaths, char delimiter, NumberFormatInfo formatProvider, DateTime startTime, DateTime endTime, int amountOfMeasurementsToCompress)
        {
            ObservableCollectionFast<Tuple<DateTime, List<double>>> measurementValues = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
            List<Tuple<DateTime, List<double>>> uncompressedValues = new List<Tuple<DateTime, List<double>>>();
            Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>> collections = new Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>>(measurementValues, uncompressedValues);
            // Per-file row counts are not needed here.
            int ignorePrior;

            // The helper list is passed from one file to the next, so a compression group can
            // start in one file and end in the next. Samples left over after the last file stay in
            // Item2 and are not in Item1.
            foreach (string filePath in filePaths)
            {
                // The sample column is assumed and fileType is left at its default for every file.
                collections = ReadDataFromSingleFile(filePath, delimiter, formatProvider, startTime, endTime, amountOfMeasurementsToCompress, collections.Item1, collections.Item2, out ignorePrior);
            }

            return collections;
        }

        /// <summary>
        /// This method reads a single file and stores all contained values into the collection or helper list.
        /// </summary>
        /// <param name="filePath">File path of the file that is to be read of all measurement data.</param>
        /// <param name="delimiter">Delimiter that is used to seperate all measurement values in a string.</param>
        /// <param name="formatProvider">Format Provider is responsible to determine how theXML file defines its floating point numberations. Some are using a '.' some ara using a ','.</param>
        /// <param name="startTime">Timestamp of the data is to be checked if it is bigger than or equal than the <paramref name="startTime"/>.</param>
        /// <param name="endTime">Timestamp of the data is to be checked if it is smaller than or equal than the <paramref name="endTime"/>.</param>
        /// <param name="amountOfMeasurementsToCompress">Amount of measurements to compress is a indicator that determines whether many measurements (in the worst case all) are to be stored in the two extrema of the measurements (<paramref name="amountOfMeasurementsToCompress"/> is equal to 2) or if only all measurements are to be stored that are contained in a quotient calculated in <see cref="DetermineCompressionFactor(DateTime, DateTime, double, int)"/> (<paramref name="amountOfMeasurementsToCompress"/> is > 2).</param>
        /// <param name="targetCollection">Collection that all measurement values are stored in or could be stored.</param>
        /// <param name="compressionHelperList">This list will be used if and only if <paramref name="amountOfMeasurementsToCompress"/> is bigger than 2 in which case <paramref name="amountOfMeasurementsToCompress"/> many values are collected before <see cref="DetermineMinAndMaxIncludingTheirTimestamps(List{Tuple{DateTime, List{double}}})"/> gets called to form extremes of all values in these list. The extremes are added to the <paramref name="targetCollection"/>.</param>
        /// <param name="overallMeasurementStartTime">This defines the beginning time for the currently requested measurement. It has to be set if the <paramref name="fileType"/> is 'PM100D', 'PM400' or 'PM5020'. It does not have any impact otherwise.</param>
        /// <returns>Returns both collections <paramref name="targetCollection"/> and <paramref name="compressionHelperList"/>.</returns>
        public static Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>> ReadDataFromSingleFile(string filePath, char delimiter, NumberFormatInfo formatProvider, DateTime startTime, DateTime endTime, int amountOfMeasurementsToCompress, ObservableCollectionFast<Tuple<DateTime, List<double>>> targetCollection, List<Tuple<DateTime, List<double>>> compressionHelperList, out int amountOfData, bool fileHasSampleColumn = true, FileType fileType = default, DateTime overallMeasurementStartTime = new DateTime())
        {
            // The returned tuple holds the same collection instances that were passed in.
            Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>> collections = new Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>>(targetCollection, compressionHelperList);
            amountOfData = 0;
            // A missing file leaves both collections untouched and reports zero rows.
            if (!File.Exists(filePath))
                return collections;
            StreamReader stream = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

            string DataString = string.Empty;

            // Every format starts with two header lines. PM5020 and PM100D files have further
            // header lines, skipped below. Skipping one line too many would lose the first sample.
            stream.ReadLine();
            stream.ReadLine();

            bool CH2 = false;
            bool CH1Pos = false;
            bool CH2Pos = false;
            int temperatures = 0;
            if (fileType == FileType.PM5020)
            {
                stream.ReadLine();
                stream.ReadLine();
                stream.ReadLine();
                // DetermineMeasurementMetaInformationPM5020File reads this same line as its
                // second-channel line. Here it counts as a second channel only when it starts with
                // "1;", and that channel has one more header line after it.
                string ch2test = stream.ReadLine();
                if (ch2test.StartsWith("1;"))
                    CH2 = true;
                if (CH2)
                    stream.ReadLine();

                // This is the column-title line. The flags and count found here fix the PM5020 row
                // layout. Each of "head 1", "head 2", "NTC 1", "NTC 2" and "I2C" adds one
                // temperature column.
                string xytest = stream.ReadLine();
                if (xytest.Contains("1 X"))
                    CH1Pos = true;
                if (xytest.Contains("2 X"))
                    CH2Pos = true;

                if (xytest.Contains("head 1"))
                    temperatures++;
                if (xytest.Contains("head 2"))
                    temperatures++;
                if (xytest.Contains("NTC 1"))
                    temperatures++;
                if (xytest.Contains("NTC 2"))
                    temperatures++;
                if (xytest.Contains("I2C"))
                    temperatures++;
            }
            else if (fileType == FileType.PM100D)
            {
                // PM100D files have four header lines in all, the same four
                // DetermineMeasurementMetaInformationPM100DFile reads before its first data row.
                stream.ReadLine();
                stream.ReadLine();
            }
            int amountOfMeasurementData = 0;

            // Blank lines are ignored. A null from the parser means unparsable or outside the time
            // window, and such a row is neither stored nor counted.
            while ((DataString = stream.ReadLine()) != null)
            {
                if (!DataString.Trim().Equals(""))
                {
                    Tuple<DateTime, List<double>> measurement = null;

                    if (fileType == FileType.PM400)
                    {
                        measurement = ParseDataStringPM400File(DataString, delimiter, formatProvider, startTime, endTime, overallMeasurementStartTime);
                    }
                    else if (fileType == FileType.PM100D)
                    {
                        measurement = ParseDataStringPM100DFile(DataString, delimiter, formatProvider, startTime, endTime, overallMeasurementStartTime);
                    }
                    else if (fileType == FileType.PM5020)
                    {
                        measurement = ParseDataStringPM5020File(DataString, delimiter, formatProvider, startTime, endTime, overallMeasurementStartTime, CH2, CH1Pos, CH2Pos, temperatures);
                    }
                    else
                    {
                        measurement = ParseDataString(DataString, delimiter, formatProvider, startTime, endTime, fileHasSampleColumn);
                    }

                    if (measurement != null)
                    {
                        AddNewItemToEitherListOrHelperList(targetCollection, compressionHelperList, measurement, amountOfMeasurementsToCompress);
                        amountOfMeasurementData++;
                    }
                }
            }

            // amountOfData counts rows accepted inside the time window. It is not the number of
            // entries added to targetCollection, which is smaller once compression applies.
            amountOfData = amountOfMeasurementData;

            stream.Close();
            return collections;
        }

        /// <summary>
        /// Parses a single data string and stores all contained data in a Tuple.
        /// </summary>
        /// <param name="dataLine">Data String containing the measurement prior written into the file. First column is an integer number defining the sample number, second column and the one after store the time in the format hh;mm;ss, the columns following are containing measurement data only limited by the amount of measurements that are a meta data of the file.</param>
        /// <param name="delimiter">Delimiter that is used to seperate all measurement values in a string.</param>
        /// <param name="formatProvider">Format Provider is responsible to determine how the XML file defines its floating point numberations. Some are using a '.' some ara using a ','.</param>
        /// <param name="startTime">Timestamp of the data is to be checked if it is bigger than or equal than the <paramref name="startTime"/>.</param>
        /// <param name="endTime">Timestamp of the data is to be checked if it is smaller than or equal than the <paramref name="endTime"/>.</param>
        /// <param name="fileHasSampleColumn">Parser should check if a new column (the first column) is inserted after some time holding the sample number. In any version <1.2.3 this column did not exist.</param>
        /// <returns>Returns a tuple holding the timestamp of the data point and a list of double containing the data string data.</returns>
        public static Tuple<DateTime, List<double>> ParseDataString(string dataLine, char delimiter, NumberFormatInfo formatProvider, DateTime startTime, DateTime endTime, bool fileHasSampleColumn)
        {
            // The layout is an optional sample number, then date, then time, then one value per
            // measurement column.
            string[] txtValues = dataLine.Split(delimiter);

            DateTime time = new DateTime();
            List<double> measurementValues = new List<double>();

            int timebaseIndex = 0;
            if (fileHasSampleColumn)
                timebaseIndex = 1;

            // More than two fields guarantees that both the date and the time cell exist, even
            // with a sample column.
            if (txtValues.Length > 2)
            {
                // Date and time are parsed with en-US rules whatever formatProvider says.
                // formatProvider governs only the measurement numbers.
                if (!DateTime.TryParse(txtValues[timebaseIndex] + " " + txtValues[timebaseIndex + 1], cultureInfoUS, DateTimeStyles.None, out time))
                    return null;

                // Both window bounds are inclusive. A row outside the window returns null, just
                // like an unparsable row.
                if (time >= startTime && time <= endTime)
                {
                    //Parse string to numeric value
                    for (int i = timebaseIndex + 2; i < txtValues.Length; i++)
                        AddValueAsStringToDoubleList(txtValues[i], formatProvider, measurementValues);

                    return new Tuple<DateTime, List<double>>(time, measurementValues);
                }
            }
            return null;
        }

        /// <summary>
        /// This method is used to parse values as strings to double values and add them to the provided valueList.
        /// </summary>
        /// <param name="value">Value that is to be parsed to a numeric value.</param>
        /// <param name="formatProvider">Format Provider is responsible to determine how the XML file defines its floating point numberations. Some are using a '.' some ara using a ','.</param>
        /// <param name="valueList">List where the measured value that is split into an amount of single measurement values is added.</param>
        /// <param name="multiplicator">The value is cast into a double and then multiplied with the <paramref name="multiplicator"/>.</param>
        public static void AddValueAsStringToDoubleList(string value, NumberFormatInfo formatProvider, List<double> valueList, double multiplicator = 1)
        {
            string toParse = value;
            // With '.' as separator, commas become dots, so "1,5" parses as 1.5. With ',' the text
            // is passed unchanged. NumberStyles.Float allows no group separators, so "1,234.5"
            // fails and becomes NaN.
            if (formatProvider.NumberDecimalSeparator.Equals("."))
                toParse = value.Replace(',', '.');
            double number = double.NaN;

            // TryParse sets 0 on failure, so the value is reset to NaN to keep failed cells apart
            // from real zeros.
            if (!double.TryParse(toParse, NumberStyles.Float, formatProvider, out number))
            {
                number = double.NaN;
            }

            // Text that overflows a double ends up NaN either way, whether parsing fails or yields
            // infinity.
            if (double.IsInfinity(number))
                number = double.NaN;

            // Exactly one entry is always appended, even for a bad cell, so column positions stay
            // aligned. NaN stays NaN after scaling.
            valueList.Add((number * multiplicator));
        }

        /// <summary>
        /// Opens the specified measurement file and parses all the meta information. This includes the powermeter details, used sensor details, units of measurements.
        /// </summary>
        /// <param name="filePath">Path to the file that is to be opened and analyzed</param>
        /// <param name="formatProvider">Sets the current culture of the application to the one used to define the binary when the corresponding file has been created. If both are not matching then we're going to encounter exceptions when parsing the data as strings into floating point numbers.</param>
        /// <returns>Returns a tuple holding in the given order the first timestamp, the sample rate, the localized date, the header informations, the measurement informations and the delimiter of the file.</returns>
        public static Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char> DetermineMeasurementMetaInformation(string filePath, bool isCSV, NumberFormatInfo formatProvider)
        {
            List<HeaderInformation> headerInformations = new List<HeaderInformation>();
            List<Tuple<string, string, string>> measurementInformations= new List<Tuple<string, string, string>>();
            string delim = string.Empty;
            char delimChar = ' ';
            string firstTimestamp = string.Empty;
            string sampleRate = string.Empty;
            string dateLocalized = string.Empty;

            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
               
                string textVal = string.Empty;
                // The header must contain a line starting with "Delimiter" that includes a colon.
                // Without one, textVal ends up null and the Split below throws.
                while (textVal != null && !(textVal.StartsWith("Delimiter")))
                    textVal = sr.ReadLine();

                delim = textVal.Split(':')[1].Trim();
               
                // The line after the delimiter line is skipped.
                textVal = sr.ReadLine();

                //Check for Delimiter
                delimChar = ';';
                // The order of checks matters. "tab" in any case wins, then any one-character
                // value is used as is, so a lone "," never reaches the comma branch. Anything
                // unmatched falls back to ';'.
                if (delim.ToLower().Contains("tab"))
                    delimChar = "\t".ToCharArray()[0];
                else if (delim.Length == 1)
                    delimChar = delim[0];
                else if (delim.Contains("¶"))
                    delimChar = '¶';
                else if (delim.Contains(","))
                    delimChar = ',';
                else
                    delimChar = ';';

                // From here the header lines follow a fixed order, each with a label in column 0
                // and values from column 1. CSV files have no sample-rate line.
                firstTimestamp = sr.ReadLine().Split(delimChar)[1];
                if (!isCSV)
                    sampleRate = sr.ReadLine().Split(delimChar)[1];
                dateLocalized = sr.ReadLine().Split(delimChar)[1];
                string[] customHeadlines = sr.ReadLine().Split(delimChar);

                string[] powermeterModels = sr.ReadLine().Split(delimChar);
                string[] powermeterSerialNumbers = sr.ReadLine().Split(delimChar);
                
                string[] sensorTypes = sr.ReadLine().Split(delimChar);
                string[] sensorSerialNumbers = sr.ReadLine().Split(delimChar);
                string[] sensorWavelength = sr.ReadLine().Split(delimChar);
                
                textVal = sr.ReadLine();
                string[] measurementValues = sr.ReadLine().Split(delimChar);
                string[] measurementParameters = sr.ReadLine().Split(delimChar);
                
                string numberDecimalSeparator = sr.ReadLine();
                // The separator switches to ',' only when the line has a comma and no dot.
                // formatProvider is changed in place, so the caller's instance must be writable,
                // and later parsing with it uses the new separator.
                if (!(numberDecimalSeparator.Contains(".")) && numberDecimalSeparator.Contains(","))
                    formatProvider.NumberDecimalSeparator = ",";
                else
                    formatProvider.NumberDecimalSeparator = ".";
                
                sr.Close();

                int extendForCSV = -1;
                if (isCSV)
                    extendForCSV = 0;

                // One header is built per column from column 1, so every header row needs at least
                // as many columns as the custom headline row.
                for (int i = 1; i < customHeadlines.Length; i++)
                {
                    HeaderInformation head = new HeaderInformation();

                    head.CustomName = customHeadlines[i].Trim();
                    head.PowermeterType = powermeterModels[i].Trim();
                    head.PowermeterSerialNumber = powermeterSerialNumbers[i].Trim();
                    head.Sensortype = sensorTypes[i].Trim();
                    head.SensorSerialnumber = sensorSerialNumbers[i].Trim();
                    head.Wavelength = sensorWavelength[i].Trim();
                    // Only this reader localizes the wavelength name. The other readers store the
                    // plain "Wavelength" or "Responsivity".
                    head.WavelengthName = head.Wavelength.Contains("nm") ? LocalizationProvider.GetLocalizedValue("Wavelength") : LocalizationProvider.GetLocalizedValue("Responsivity");

                    headerInformations.Add(head);
                }
                // Measurement columns start at index 3 and the last column is left out. In non-CSV
                // files each parameter cell sits one column left of its value cell.
                for (int i = 3; i < measurementValues.Length - 1; i++)
                {
                    if (!(string.IsNullOrEmpty(measurementValues[i])) || !(string.IsNullOrEmpty(measurementParameters[i + extendForCSV])))
                    {
                        // A parameter cell must read "Name (unit)". Without an opening parenthesis
                        // the unit lookup throws. A "dBm" unit gets the parameter name "PowerdBm".
                        string[] extractedUnit = measurementParameters[i + extendForCSV].Split('(');

                        string devSerial = measurementValues[i].Trim();
                        string param = extractedUnit[0].Trim();
                        string supportedUnit = extractedUnit[1].Replace(")", "").Trim();

                        if (supportedUnit.Equals("dBm"))
                        {
                            param = "PowerdBm";
                        }
                        Tuple<string, string, string> tmp = new Tuple<string, string, string>(devSerial, param, supportedUnit);

                        measurementInformations.Add(tmp);
                    }
                }
            }

            // Order: first timestamp, sample rate, localized date. A missing file gives empty
            // strings, empty lists and a space as delimiter.
            return new Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char>(firstTimestamp, sampleRate, dateLocalized, headerInformations, measurementInformations, delimChar);
        }

        /// <summary>
        /// The PM400 header is either one ';'-separated line of at least 11 fields, or a 3-field
        /// line followed by a second line whose fields from index 1 on fill slots 3 onward. Slots
        /// used: 1 sensor serial, 2 sensor type, 3 sample rate, 4 wavelength, 7 unit key, 9
        /// temperature unit, 10 first timestamp.
        /// </summary>
        public static Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char> DetermineMeasurementMetaInformationPM400File(string filePath)
        {
            List<HeaderInformation> headerInformations = new List<HeaderInformation>();
            List<Tuple<string, string, string>> measurementInformations = new List<Tuple<string, string, string>>();
            string firstTimestamp = string.Empty;
            string dateLocalized = string.Empty;
            string sampleRate = string.Empty;
            char delimChar;

            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                string textVal = string.Empty;
                textVal = sr.ReadLine();

                if (textVal != null)
                {
                    string[] measurementInformation = new string[11];
                    string[] firstLine = textVal.Split(';');
                    if (firstLine.Length == 3)
                    {
                        for (int i = 0; i < firstLine.Length; i++)
                        {
                            measurementInformation[i] = firstLine[i];
                        }
                        textVal = sr.ReadLine();
                        string[] secondLine = textVal.Split(';');
                        // Example: a second line of 9 fields fills slots 3 to 10. Its field 0 is
                        // not used.
                        for (int i = 1; i < secondLine.Length; i++)
                        {
                            measurementInformation[2 + i] = secondLine[i];
                        }
                    }
                    else
                    {
                        measurementInformation = firstLine;
                    }
                    HeaderInformation head = new HeaderInformation();
                    head.CustomName = "PM400";
                    head.PowermeterType = "PM400";
                    head.PowermeterSerialNumber = string.Empty;
                    head.Sensortype = measurementInformation[2].Trim();
                    head.SensorSerialnumber = measurementInformation[1].Trim();
                    head.Wavelength = measurementInformation[4].Trim();
                    head.WavelengthName = head.Wavelength.Contains("nm") ? "Wavelength" : "Responsivity";
                    headerInformations.Add(head);

                    string devSerial = measurementInformation[7].Trim();
                    // Only the second character of slot 9 is kept, behind a degree sign, so a cell
                    // whose second character is C gives "°C".
                    string supportedUnit = "°" + measurementInformation[9].Trim()[1];

                    // getting unit and translating it
                    string param = DeviceManager.GetSupportedUnit(string.Empty, devSerial);
                    param = (param == string.Empty) ? "Param" : LocalizationProvider.GetLocalizedValue(param);
                    // The first measurement entry carries the unit key as both its second and its
                    // third item.
                    Tuple<string, string, string> tmp2 = new Tuple<string, string, string>("PM400", devSerial, devSerial);
                    measurementInformations.Add(tmp2);
                    Tuple<string, string, string> tmp3 = new Tuple<string, string, string>("PM400", "Temperature", supportedUnit);
                    measurementInformations.Add(tmp3);
                    // 4Q sensors add X and Y entries in mm, matching the five-field rows of
                    // ParseDataStringPM400File.
                    if (head.Sensortype.Contains("4Q"))
                    {
                        Tuple<string, string, string> tmp4 = new Tuple<string, string, string>("PM400", "PositionX", "mm");
                        measurementInformations.Add(tmp4);
                        Tuple<string, string, string> tmp5 = new Tuple<string, string, string>("PM400", "PositionY", "mm");
                        measurementInformations.Add(tmp5);
                    }

                    firstTimestamp = measurementInformation[10];
                    sampleRate = measurementInformation[3];
                   
                    //Sample rate is set to (0 ms) for sensors starting with "ES"
                    if (head.Sensortype.StartsWith("ES"))
                        sampleRate = "0 ms";
                }
                sr.Close();
            }
            delimChar = ';';
            // Unlike DetermineMeasurementMetaInformation, the second item is the empty localized
            // date and the third the sample rate, the same order as the PM5020 and PM100D readers.
            // The delimiter is always ';'.
            return new Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char>(firstTimestamp, dateLocalized, sampleRate, headerInformations, measurementInformations, delimChar);
        }

        public static Tuple<DateTime, List<double>> ParseDataStringPM400File(string dataLine, char delimiter, NumberFormatInfo formatProvider, DateTime DisplayDataStartTime, DateTime DisplayDataEndTime, DateTime MeasurementStartTime)
        {
            string[] txtValues = dataLine.Split(delimiter);

            DateTime time = new DateTime();
            List<double> measurementValues = new List<double>();

            // Rows starting with "[" are header text. Three fields hold the millisecond offset,
            // power and temperature; five fields add X and Y. Any other field count returns null.
            if (txtValues.Length == 3 && (!txtValues[0].StartsWith("[")))
            {
                try
                {
                    // The offset is an Int32 count of milliseconds from MeasurementStartTime,
                    // which caps the span at 2,147,483,647 ms, about 24.8 days.
                    time = MeasurementStartTime.AddMilliseconds(Convert.ToInt32(txtValues[0]));
                }
                catch (FormatException)
                {
                    return null;
                }

                // Temperature cells are scaled by 1/10, so 253 becomes 25.3.
                if (time >= DisplayDataStartTime && time <= DisplayDataEndTime)
                {
                    //Parse string to numeric value
                    AddValueAsStringToDoubleList(txtValues[1], formatProvider, measurementValues, 1);

                    //Temperature has to be converted because the Powermeter returns values in centigrade
                    AddValueAsStringToDoubleList(txtValues[2], formatProvider, measurementValues, 1d / 10d);

                    return new Tuple<DateTime, List<double>>(time, measurementValues);
                }
            }
            // Positions are divided by 1000 to give the mm named in the header, so 2500 becomes
            // 2.5.
            if (txtValues.Length == 5 && (!txtValues[0].StartsWith("[")))
            {
                try
                {
                    time = MeasurementStartTime.AddMilliseconds(Convert.ToInt32(txtValues[0]));
                }
                catch (FormatException)
                {
                    return null;
                }

                if (time >= DisplayDataStartTime && time <= DisplayDataEndTime)
                {
                    //Parse string to numeric value
                    AddValueAsStringToDoubleList(txtValues[1], formatProvider, measurementValues, 1);

                    //Temperature has to be converted because the Powermeter returns values in centigrade
                    AddValueAsStringToDoubleList(txtValues[2], formatProvider, measurementValues, 1d / 10d);

                    AddValueAsStringToDoubleList(txtValues[3], formatProvider, measurementValues, 1d / 1000d);
                    AddValueAsStringToDoubleList(txtValues[4], formatProvider, measurementValues, 1d / 1000d);

                    return new Tuple<DateTime, List<double>>(time, measurementValues);
                }
            }
            return null;
        }

        /// <summary>
        /// Rows hold the value first and the millisecond offset second, the reverse of the PM400
        /// order. Only rows of exactly two fields count.
        /// </summary>
        public static Tuple<DateTime, List<double>> ParseDataStringPM100DFile(string dataLine, char delimiter, NumberFormatInfo formatProvider, DateTime DisplayDataStartTime, DateTime DisplayDataEndTime, DateTime MeasurementStartTime)
        {
            string[] txtValues = dataLine.Split(delimiter);

            DateTime time = new DateTime();
            List<double> measurementValues = new List<double>();

            if (txtValues.Length == 2)
            {
                try
                {
                    time = MeasurementStartTime.AddMilliseconds(Convert.ToInt32(txtValues[1]));
                }
                catch (FormatException)
                {
                    return null;
                }
                if (time >= DisplayDataStartTime && time <= DisplayDataEndTime)
                {
                    //Parse string to numeric value
                    AddValueAsStringToDoubleList(txtValues[0], formatProvider, measurementValues, 1);
                    return new Tuple<DateTime, List<double>>(time, measurementValues);
                }
            }

            return null;
        }

        /// <summary>
        /// Rows hold the millisecond offset, then channel 1, channel 2 when present, channel 1 X
        /// and Y, channel 2 X and Y, and last the temperatures. Values are paired with the
        /// measurement entries of DetermineMeasurementMetaInformationPM5020File by position, so
        /// both orders must match.
        /// </summary>
        public static Tuple<DateTime, List<double>> ParseDataStringPM5020File(string dataLine, char delimiter, NumberFormatInfo formatProvider, DateTime DisplayDataStartTime, DateTime DisplayDataEndTime, DateTime MeasurementStartTime, bool hasCH2, bool hasCH1Pos, bool hasCH2Pos, int temperatures)
        {
            string[] txtValues = dataLine.Split(delimiter);

            DateTime time = new DateTime();
            List<double> measurementValues = new List<double>();

            if (!txtValues[0].StartsWith("#"))
            {
                int cntr = 0;
                try
                {
                    time = MeasurementStartTime.AddMilliseconds(Convert.ToInt32(txtValues[cntr]));
                }
                catch (FormatException)
                {
                    return null;
                }

                if (time >= DisplayDataStartTime && time <= DisplayDataEndTime)
                {
                    //time
                    cntr += 1;
                    //Parse string to numeric value
                    AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1);
                    if (hasCH2)
                    {
                        cntr += 1;
                        AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1);
                    }
                    if (hasCH1Pos)
                    {
                        cntr += 1;

                        // Positions are divided by 1000 and are labelled "mm" in the header, so a
                        // raw 1500 becomes 1.5.
                        AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1d / 1000d);
                        cntr += 1;
                        AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1d / 1000d);
                    }
                    if (hasCH2Pos)
                    {
                        cntr += 1;
                        AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1d / 1000d);
                        cntr += 1;
                        AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1d / 1000d);
                    }

                    // Only the temperature cells are checked against the row length. A row with
                    // fewer temperature cells than counted yields a shorter value list and is
                    // still kept.
                    for (int i = 0; i < temperatures; i++)
                    {
                        cntr += 1;
                        if (txtValues.Length <= cntr)
                            break;

                        AddValueAsStringToDoubleList(txtValues[cntr], formatProvider, measurementValues, 1);
                    }
                    return new Tuple<DateTime, List<double>>(time, measurementValues);
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the specified measurement file and parses all the meta information. This includes the powermeter details and used sensor details.
        /// </summary>
        /// <param name="filePath">Path to the file that is to be opened and analyzed</param>
        /// <param name="formatProvider">Sets the current culture of the application to the one used to define the binary when the corresponding file has been created. If both are not matching then we're going to encounter exceptions when parsing the data as strings into floating point numbers.</param>
        /// <returns>Returns a tuple holding in the given order the first timestamp, the sample rate, an empty string, the header informations, the measurement informations and the delimiter. Returns null if the file holds no graph.</returns>
        public static Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char> DetermineMeasurementMetaInformationGraphRecordFile(string filePath, NumberFormatInfo formatProvider)
        {
            char[] delimiter = ";".ToCharArray();
            List<HeaderInformation> headerInformations = new List<HeaderInformation>();
            List<Tuple<string, string, string>> measurementInformations = new List<Tuple<string, string, string>>();
            string firstTimestamp = string.Empty;
            string sampleRate = string.Empty;
            string dateLocalized = string.Empty;
            
            char delimChar;

            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                //zero line
                sr.ReadLine();

                //Powermeter Header
                sr.ReadLine();

                //measurement vals
                string customHeadline = sr.ReadLine();
                string powermeterSerialNumbers = sr.ReadLine();
                string sensorTypes = sr.ReadLine();
                string sensorSerialNumbers = sr.ReadLine();

                //readline 
                sr.ReadLine();

                string sensorWavelength = sr.ReadLine();
                string numberDescription = sr.ReadLine();
                // The delimiter found here applies only to these header fields. The returned
                // delimiter is always ';'.
                if (customHeadline.Contains("\t"))
                {
                    delimiter = "\t".ToCharArray();
                }
                else if (customHeadline.Contains(","))
                {
                    delimiter =",".ToCharArray();
                }
                // When this line is the sample-rate label, the next line is skipped and the number
                // description is read from the line after it.
                if (numberDescription.Contains("Sample rate"))
                {
                    sr.ReadLine();
                    numberDescription = sr.ReadLine();
                }
                // should be a line about autosave, however has been deprecated. To prevent crash on update, just always expect the line nevertheless.
                string line = sr.ReadLine();
                // A non-empty line here means one more line has to be skipped before the timestamp
                // line.
                if (!string.IsNullOrEmpty(line))
                {
                    sr.ReadLine();
                }
                string timestamp = sr.ReadLine();
                sr.ReadLine();
                string sampleRateLine = sr.ReadLine();
                // search for the first occurance of a graph, as there are two graphs with multiple headers it will otherwise not be identified correctly.
                string lastLine = string.Empty;
                // The first line containing "Graph" marks the spot; the decimal separator line
                // lies two lines below it. Without such a line the method returns null.
                while((lastLine = sr.ReadLine()) != null)
                {
                    if(lastLine.Contains("Graph"))
                    {
                        break;
                    }
                }
               
                if(string.IsNullOrEmpty(lastLine) || !lastLine.Contains("Graph"))
                {
                    return null;
                }
                sr.ReadLine();
                string numberDecimalSeparator = sr.ReadLine();
               
                if (!(numberDecimalSeparator.Contains(".")) && numberDecimalSeparator.Contains(","))
                    formatProvider.NumberDecimalSeparator = ",";
                else
                    formatProvider.NumberDecimalSeparator = ".";

                HeaderInformation head = new HeaderInformation();
                // Custom name and power meter type both come from field 1 of the headline.
                // measurementInformations stays empty for this format.
                head.CustomName = customHeadline.Split(delimiter)[1].Trim();
                head.PowermeterType = customHeadline.Split(delimiter)[1].Trim();
                head.PowermeterSerialNumber = powermeterSerialNumbers.Split(delimiter)[1].Trim();
                head.Sensortype = sensorTypes.Split(delimiter)[1].Trim();
                head.SensorSerialnumber = sensorSerialNumbers.Split(delimiter)[1].Trim();
                head.Wavelength = sensorWavelength.Split(delimiter)[1].Trim();
                head.WavelengthName = head.Wavelength.Contains("nm") ? "Wavelength" : "Responsivity";
                headerInformations.Add(head);

                firstTimestamp = timestamp.Split(delimiter)[1].Trim();
                sampleRate = sampleRateLine.Split(delimiter)[1].Trim();
              
                sr.Close();
            }
            delimChar = ';';
            return new Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char>(firstTimestamp, sampleRate, dateLocalized, headerInformations, measurementInformations, delimChar);
        }

        /// <summary>
        /// Opens the specified measurement file and parses all the meta information. This includes the powermeter details, used sensor details, units of measurements.
        /// </summary>
        /// <param name="filePath">Path to the file that is to be opened and analyzed</param>
        /// <returns>Returns a tuple holding in the given order the first timestamp, an empty string, the sample rate, the header informations, the measurement informations and the delimiter.</returns>
        public static Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char> DetermineMeasurementMetaInformationPM5020File(string filePath)
        {
            List<HeaderInformation> headerInformations = new List<HeaderInformation>();
            List<Tuple<string, string, string>> measurementInformations = new List<Tuple<string, string, string>>();
            string firstTimestamp = string.Empty;
            string sampleRate = string.Empty;
            string dateLocalized = string.Empty;
            char delimChar;
            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                //zero line
                sr.ReadLine();

                //Powermeter Header
                string powerMeterLabelsString = sr.ReadLine();
                string TempUnit = "";
                // Fields of the first label line: 1 model, 2 sample rate, 3 first timestamp, 6
                // temperature unit. Missing fields leave the defaults.
                string[] powerMeterLabels = powerMeterLabelsString.Split(';');
                if (powerMeterLabels != null)
                {
                    if (powerMeterLabels.Length > 2)
                    {
                        sampleRate = powerMeterLabels[2].Trim();
                    }
                    if (powerMeterLabels.Length > 3)
                    {
                        firstTimestamp = powerMeterLabels[3].Trim();
                    }
                    if (powerMeterLabels.Length > 6)
                    {
                        TempUnit = powerMeterLabels[6].Trim();
                        // Only "C" and "F" get a degree sign. Other units pass unchanged.
                        if (TempUnit == "C" || TempUnit == "F")
                        {
                            TempUnit = "°" + TempUnit;
                        }
                    }
                }
                sr.ReadLine();
                sr.ReadLine();

                //measurement vals
                string customHeadline = sr.ReadLine();
                // This is the second-channel line. When it is non-empty, one more line follows
                // that is skipped.
                string digital = sr.ReadLine();
                if (!string.IsNullOrEmpty(digital))
                {
                    sr.ReadLine();
                }
                string sensorDetails = sr.ReadLine();
                if (!string.IsNullOrEmpty(customHeadline))
                {
                    string[] customHeadlineSplits = customHeadline.Split(';');
                    string[] digitalSplits = null;
                    HeaderInformation head = new HeaderInformation();
                    string pmName = "PM5020";
                    // Models containing "PM6" use their own name instead of "PM5020" in every
                    // label below.
                    if (powerMeterLabels[1].Contains("PM6"))
                    {
                        pmName = powerMeterLabels[1].Trim();
                    }
                    head.CustomName = pmName + " " + customHeadlineSplits[2].Trim();
                    head.PowermeterType = pmName;
                    head.PowermeterSerialNumber = string.Empty;
                    head.Sensortype = customHeadlineSplits[3].Trim();
                    head.SensorSerialnumber = customHeadlineSplits[2].Trim();
                    head.Wavelength = customHeadlineSplits[4].Trim();
                    head.WavelengthName = head.Wavelength.Contains("nm") ? "Wavelength" : "Responsivity";
                    headerInformations.Add(head);

                    if (!string.IsNullOrEmpty(digital))
                    {
                        digitalSplits = digital.Split(';');
                        HeaderInformation head2 = new HeaderInformation();
                        head2.CustomName = pmName + " " + digitalSplits[2].Trim();
                        head2.PowermeterType = pmName;
                        head2.PowermeterSerialNumber = string.Empty;
                        head2.Sensortype = digitalSplits[3].Trim();
                        head2.SensorSerialnumber = digitalSplits[2].Trim();
                        head2.Wavelength = digitalSplits[4].Trim();
                        head2.WavelengthName = head2.Wavelength.Contains("nm") ? "Wavelength" : "Responsivity";
                        headerInformations.Add(head2);
                    }
                    //Sample rate is set to 0 for sensors starting with "ES"
                    if (head.Sensortype.StartsWith("ES"))
                        sampleRate = "0";

                    // Field 7 of the channel line is the unit key. When DeviceManager returns an
                    // empty string, the key itself becomes the parameter name.
                    string devSerial = customHeadlineSplits[7].Trim();
                    string supportedUnit = DeviceManager.GetSupportedUnit(string.Empty, devSerial);
                    string param = (supportedUnit == string.Empty) ? devSerial : LocalizationProvider.GetLocalizedValue(supportedUnit);
                    Tuple<string, string, string> tmp = new Tuple<string, string, string>(pmName + " " + head.SensorSerialnumber, param, devSerial);
                    measurementInformations.Add(tmp);

                    if (digitalSplits != null)
                    {
                        // The second channel reuses the first channel's parameter name and unit
                        // key.
                        Tuple<string, string, string> tmp2 = new Tuple<string, string, string>(pmName + " " + digitalSplits[2].Trim(), param, devSerial);
                        measurementInformations.Add(tmp2);
                    }
                    // These entries must be added in the order ParseDataStringPM5020File reads its
                    // columns: channel 1, channel 2, channel 1 X and Y, channel 2 X and Y, then
                    // the temperatures in the fixed order below.
                    if (sensorDetails.Contains("1 X"))
                    {
                        Tuple<string, string, string> tmp3 = new Tuple<string, string, string>(pmName + " " + head.SensorSerialnumber, "PositionX", "mm");
                        measurementInformations.Add(tmp3);
                        Tuple<string, string, string> tmp4 = new Tuple<string, string, string>(pmName + " " + head.SensorSerialnumber, "PositionY", "mm");
                        measurementInformations.Add(tmp4);
                    }
                    if (sensorDetails.Contains("2 X"))
                    {
                        // Position 2 is labelled with the second channel's serial when that
                        // channel exists, otherwise with the first channel's.
                        string serialNrOfChannelUsed = head.SensorSerialnumber;
                        if (digitalSplits != null)
                        {
                            serialNrOfChannelUsed = digitalSplits[2].Trim();
                        }
                        Tuple<string, string, string> tmp5 = new Tuple<string, string, string>(pmName + " " + serialNrOfChannelUsed, "PositionX", "mm");
                        measurementInformations.Add(tmp5);
                        Tuple<string, string, string> tmp6 = new Tuple<string, string, string>(pmName + " " + serialNrOfChannelUsed, "PositionY", "mm");
                        measurementInformations.Add(tmp6);
                    }

                    // Each temperature name found adds one entry. ReadDataFromSingleFile counts
                    // the same names to know how many temperature cells to read per row.
                    if (sensorDetails.Contains("head 1"))
                    {
                        Tuple<string, string, string> tmp7 = new Tuple<string, string, string>(pmName, "T head 1", TempUnit);
                        measurementInformations.Add(tmp7);
                    }
                    if (sensorDetails.Contains("head 2"))
                    {
                        Tuple<string, string, string> tmp8 = new Tuple<string, string, string>(pmName, "T head 2", TempUnit);
                        measurementInformations.Add(tmp8);
                    }
                    if (sensorDetails.Contains("NTC 1"))
                    {
                        Tuple<string, string, string> tmp9 = new Tuple<string, string, string>(pmName, "T NTC 1", TempUnit);
                        measurementInformations.Add(tmp9);
                    }
                    if (sensorDetails.Contains("NTC 2"))
                    {
                        Tuple<string, string, string> tmp10 = new Tuple<string, string, string>(pmName, "T NTC 2", TempUnit);
                        measurementInformations.Add(tmp10);
                    }
                    if (sensorDetails.Contains("I2C"))
                    {
                        Tuple<string, string, string> tmp11 = new Tuple<string, string, string>(pmName, "T I2C", TempUnit);
                        measurementInformations.Add(tmp11);
                    }
                }
                sr.Close();
            }
            delimChar = ';';
            return new Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char>(firstTimestamp, dateLocalized, sampleRate, headerInformations, measurementInformations, delimChar);
        }

        /// <summary>
        /// Opens the specified measurement file and parses all the meta information. This includes the powermeter details, used sensor details, units of measurements.
        /// </summary>
        /// <param name="filePath">Path to the file that is to be opened and analyzed</param>
        /// <returns>Returns a tuple holding in the given order the first timestamp, an empty string, the sample rate, the header informations, the measurement informations and the delimiter.</returns>
        public static Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char> DetermineMeasurementMetaInformationPM100DFile(string filePath)
        {
            List<HeaderInformation> headerInformations = new List<HeaderInformation>();
            List<Tuple<string, string, string>> measurementInformations = new List<Tuple<string, string, string>>();
            string firstTimestamp = string.Empty;
            string sampleRate = string.Empty;
            string dateLocalized = string.Empty;
            char delimChar;

            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                string textVal = string.Empty;
                //Powermeter Header
                textVal = sr.ReadLine();

                if (textVal != null)
                {
                    // Fields are tab-separated. The first line gives the sensor type in field 0
                    // and the first timestamp in field 1.
                    string[] powerMeterLabels = textVal.Split('\t');
                    //Powermeter Values
                    textVal = sr.ReadLine();
                    //Label measurement values
                    string[] measurementLabel = textVal.Split('\t');
                    textVal = sr.ReadLine();
                    string[] measurementValues = textVal.Split('\t');

                    //zero
                    textVal = sr.ReadLine();
                    HeaderInformation head = new HeaderInformation();
                    head.CustomName = "PM100D";
                    head.PowermeterType = "PM100D";
                    head.PowermeterSerialNumber = string.Empty;
                    head.Sensortype = powerMeterLabels[0].Trim();
                    head.SensorSerialnumber = "";
                    head.Wavelength = measurementValues[1];
                    head.WavelengthName = head.Wavelength.Contains("nm") ? "Wavelength" : "Responsivity";
                    headerInformations.Add(head);

                    // The unit key is the third space-separated word of the first label, with
                    // square brackets stripped. A label of fewer than three words throws.
                    string devSerial = measurementLabel[0].Trim().Split(' ')[2];
                    devSerial = devSerial.Trim(new char[] { '[', ']' });
                    string supportedUnit = DeviceManager.GetSupportedUnit(string.Empty, devSerial);
                    string param = (supportedUnit == string.Empty) ? "Param" : LocalizationProvider.GetLocalizedValue(supportedUnit);
                    Tuple<string, string, string> tmp = new Tuple<string, string, string>("PM100D", param, devSerial);
                    measurementInformations.Add(tmp);

                    firstTimestamp = powerMeterLabels[1];

                    //measurement vals
                    textVal = sr.ReadLine();
                    string[] measurementRow = textVal.Split('\t');
                    textVal = sr.ReadLine();
                    string[] measurementRowTwo = textVal.Split('\t');
                    //zero
                    textVal = sr.ReadLine();

                    int firstValue = Int32.Parse(measurementRow[1]);
                    int secondValue = Int32.Parse(measurementRowTwo[1]);
                    // The sample rate is the offset difference in ms, as text: offsets 1000 and
                    // 1100 give "100". Both offsets must be integers or Int32.Parse throws.
                    sampleRate = ((secondValue - firstValue).ToString());

                    //Sample rate is set to 0 for sensors starting with "ES"
                    if (head.Sensortype.StartsWith("ES"))
                        sampleRate = "0";
                }
                sr.Close();
            }
            delimChar  = '\t';
            return new Tuple<string, string, string, List<HeaderInformation>, List<Tuple<string, string, string>>, char>(firstTimestamp, dateLocalized, sampleRate, headerInformations, measurementInformations, delimChar);
        }

        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// Used for the date and time columns in ParseDataString, so that parse does not depend on
        /// the machine's culture.
        /// </summary>
        private static CultureInfo cultureInfoUS = new CultureInfo("en-US");

        #endregion Private Fields
    }
}

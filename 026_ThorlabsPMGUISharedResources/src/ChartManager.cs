using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;

namespace Thorlabs.PMGUI.SharedResources
{

    /// <summary>
    /// Provides methods for managing charts.
    /// </summary>
    public static class ChartManager
    {

        #region Public Methods

        /// <summary>
        /// Does the zoom out by setting the data on the chart to the correct data. This method is supposed to be called, when the user does a zoom reset. 
        /// And when the user zooms out initially after opening the pm400 manager. 
        /// </summary>
        /// <param name="data">See: <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="dataZoomedOut">See: <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="helperList">See: <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Represents the amount of items which are represented as one on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValueZoomedOutData">The items which are represented as one on the chart, which contains the data zoomed out.</param>
        /// <param name="isZoomedIn">Determines if the user is viewing zoomed in data.</param>
        /// <param name="keepUpdatingData">Determines if the chart should be updated with new data.</param>
        public static void ResetZoom(ObservableCollectionFast<Tuple<DateTime, List<double>>> data, List<Tuple<DateTime, List<double>>> dataZoomedOut, List<Tuple<DateTime, List<double>>> helperList,
            List<Tuple<DateTime, List<double>>> helperListZoomedOutData, ref int amountOfItemsToCompressBeforeAddingANewValue, int amountOfItemsToCompressBeforeAddingANewValueZoomedOutData,
            ref bool isZoomedIn, ref bool keepUpdatingData)
        {
            // The shown data is replaced on the UI thread. The helper list and the flags are set
            // on the calling thread.
            Common.FireActionOnUI(() =>
            {
                data.Clear();
                data.AddRange(dataZoomedOut);
            }); // We need this because the ObservableCollectionFast does not recognize the change when we clear it and the Count happens to stay the same.
            // Readings that are not yet grouped must continue from the zoomed-out state, so the
            // matching helper data is restored with the display data.
            helperList.Clear();
            helperList.AddRange(helperListZoomedOutData);
            // New readings are grouped again with the zoomed-out factor, matching the data now
            // shown.
            amountOfItemsToCompressBeforeAddingANewValue = amountOfItemsToCompressBeforeAddingANewValueZoomedOutData;
            isZoomedIn = false;
            // The zoomed-out view includes the newest data, so live readings are appended again.
            keepUpdatingData = true;
        }

        /// <summary>
        /// Compresses data form the given list.
        /// </summary>
        /// <param name="itemCollection">Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="helperList">List to store temporary values for minimum and maximum determination. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="amountOfItemsToCompressToTwo">Amount of items to compress into two items.</param>
        public static void CompressList(ObservableCollectionFast<Tuple<DateTime, List<double>>> itemCollection, List<Tuple<DateTime, List<double>>> helperList, int amountOfItemsToCompressToTwo)
        {
            // The groups are taken from a copy. The shown collection is emptied and refilled only
            // once, with the finished pairs.
            List<Tuple<DateTime, List<double>>> itemsCopy = itemCollection.ToList();
            Common.FireActionOnUI(() => itemCollection.Clear());
            helperList.Clear();
            // Every full group of amountOfItemsToCompressToTwo items becomes two items. 12 items
            // with a group size of 4 give 3 groups and 6 items.
            while (itemsCopy.Count >= amountOfItemsToCompressToTwo) // Eventually we end up with a list which has not exactly the compression rate
            {                                                       // We simply use the remaining items as they are.
                List<Tuple<DateTime, List<double>>> oldValues = itemsCopy.GetRange(0, amountOfItemsToCompressToTwo);
                itemsCopy.RemoveRange(0, amountOfItemsToCompressToTwo);
                var newValues = MeasurementFileLoader.DetermineMinAndMaxIncludingTheirTimestamps(oldValues);
                var minimum = newValues.Item1;
                var maximum = newValues.Item2;
                // The minimum and maximum are added in time order because the chart needs
                // ascending timestamps. If both come from the same item, the maximum is added
                // first.
                if (minimum.Item1 < maximum.Item1)
                {
                    helperList.Add(minimum);
                    helperList.Add(maximum);
                }
                else
                {
                    helperList.Add(maximum);
                    helperList.Add(minimum);
                }
            }
            // The collection is refilled only when at least one group was compressed.
            if(helperList.Count > 0) Common.FireActionOnUI(() => itemCollection.AddRange(helperList));
            helperList.Clear();
        }

        /// <summary>
        /// Compresses data form the given list.
        /// </summary>
        /// <param name="itemCollection">List to process. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="amountOfItemsToCompressToTwo">Amount of items to compress into two items.</param>
        public static void CompressList(List<Tuple<DateTime, List<double>>> itemCollection, int amountOfItemsToCompressToTwo)
        {
            List<Tuple<DateTime, List<double>>> itemsCopy = itemCollection.ToList();
            itemCollection.Clear();
            // Same grouping as the other overload, but done directly on the list without the UI
            // thread.
            while (itemsCopy.Count >= amountOfItemsToCompressToTwo) // Eventually we end up with a list which has not exactly the compression rate
            {                                                       // We simply use the remaining items as they are.
                List<Tuple<DateTime, List<double>>> oldValues = itemsCopy.GetRange(0, amountOfItemsToCompressToTwo);
                itemsCopy.RemoveRange(0, amountOfItemsToCompressToTwo);
                var newValues = MeasurementFileLoader.DetermineMinAndMaxIncludingTheirTimestamps(oldValues);
                var minimum = newValues.Item1;
                var maximum = newValues.Item2;
                // The pair is added in time order so the list stays sorted by timestamp.
                if (minimum.Item1 < maximum.Item1)
                {
                    itemCollection.Add(minimum);
                    itemCollection.Add(maximum);
                }
                else
                {
                    itemCollection.Add(maximum);
                    itemCollection.Add(minimum);
                }
            }
        }

        /// <summary>
        /// Determines in which list the new item has to be stored and adds it to that list.
        /// </summary>
        /// <param name="itemList">The list, which contains the data which is displayed on the chart. Instance of <see cref="ObservableCollection{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="uncompressedValues">The list, which contains all new data until it can be compressed or added to <paramref name="itemList"/>. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="valueToAdd">The new value, which is used to insert new data on the chart. Instance of <see cref="Tuple{DateTime, List{double}}"/>.</param>
        /// <param name="amountOfValuesToCompress">Determines how many items from the chart will be represented as one on the chart.</param>
        /// <param name="arraySize">The maximum amount of values which are definitively displayed on the chart.</param>
        /// <param name="sendInformationToGUI">Determines if the system should send the new items to the GUI to display them on the chart.</param>
        /// <param name="isZoomedIn">Determines if we are zoomed in instead of zoomed out of the data.</param>
        /// <param name="keepUpdatingData">Determines if the chart should be updated with new data.</param>
        public static void AddNewItemToEitherListOrHelperList(ObservableCollection<Tuple<DateTime, List<double>>> itemList, List<Tuple<DateTime, List<double>>> uncompressedValues, Tuple<DateTime, List<double>> valueToAdd, int amountOfValuesToCompress, int arraySize, bool sendInformationToGUI, bool isZoomedIn, bool keepUpdatingData)
        {
            // The replacement happens in place on valueToAdd.Item2, so the caller's list also
            // holds NaN afterwards.
            for (int i = 0; i < valueToAdd.Item2.Count; i++) // Change positive and negative infinity to NaN. Sending this value to the WPF Toolkit seems to crash (randomly?) the application.
            {                                                // With the "double.MaxValue", we got a flickering, since this value is used to move something to +infinity or -infinity.
                if (double.IsInfinity(valueToAdd.Item2[i]))
                {
                    valueToAdd.Item2[i] = double.NaN;
                }
            }
            // In this case grouping and storing are left to MeasurementFileLoader, and the
            // arraySize, isZoomedIn and keepUpdatingData arguments are not used.
            if (!sendInformationToGUI) // This is false usually, if the chart is zoomed in. We need this to compress the data and therefore save memory.
            {                          // This is also used, if the system zooms out.
                MeasurementFileLoader.AddNewItemToEitherListOrHelperList(itemList, uncompressedValues, valueToAdd, amountOfValuesToCompress);
                return;
            }
            if (amountOfValuesToCompress == 1)
            {
                Common.FireActionOnUI(() =>
                {
                    itemList.Add(valueToAdd);
                    // Adding one item and removing the oldest keeps the number of shown items
                    // constant while the view scrolls.
                    if ((isZoomedIn) && (keepUpdatingData) && (itemList.Count > 0)) // We want the graphs to move to the right.
                    {
                        itemList.RemoveAt(0);
                    }
                });
            }
            else
            {
                // Readings collect here until amountOfValuesToCompress of them exist. Only then
                // are they turned into a single min/max pair.
                uncompressedValues.Add(valueToAdd);
                if (uncompressedValues.Count < amountOfValuesToCompress)
                {
                    return;
                }
                else
                {
                    var minimumAndMaximum = MeasurementFileLoader.DetermineMinAndMaxIncludingTheirTimestamps(uncompressedValues);
                    var minimumToAdd = minimumAndMaximum.Item1;
                    var maximumToAdd = minimumAndMaximum.Item2;
                    // The UI action captures only the two tuples, not the buffer, so clearing
                    // uncompressedValues afterwards does not change what is added.
                    Common.FireActionOnUI(() =>
                    {
                        // The pair is added in time order so the x axis keeps increasing. When
                        // both have the same timestamp, the maximum goes first.
                        if (minimumToAdd.Item1 < maximumToAdd.Item1)
                        {
                            itemList.Add(minimumToAdd);
                            itemList.Add(maximumToAdd);
                        }
                        else
                        {
                            itemList.Add(maximumToAdd);
                            itemList.Add(minimumToAdd);
                        }
                        // Two items are removed because every step adds a pair. This keeps the
                        // scrolling window at the same size.
                        if ((isZoomedIn) && (keepUpdatingData) && (itemList.Count >= arraySize))
                        {
                            itemList.RemoveAt(0);
                            if (itemList.Count > 0)
                            {
                                itemList.RemoveAt(0);
                            }
                        }
                    });
                    uncompressedValues.Clear();
                }
            }

        }

        /// <summary>
        /// Determines in which list the new item has to be stored and adds it to that list.
        /// </summary>
        /// <param name="itemList">The list, which contains the data which is displayed on the chart. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="uncompressedValues">The list, which contains all new data until it can be compressed or added to <paramref name="itemList"/>. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="valueToAdd">The new value, which is used to insert new data on the chart. Instance of <see cref="Tuple{DateTime, List{double}}"/>.</param>
        /// <param name="amountOfValuesToCompress">Determines how many items from the chart will be represented as one on the chart.</param>
        /// <param name="arraySize">The maximum amount of values which are definitively displayed on the chart.</param>
        /// <param name="sendInformationToGUI">Determines if the system should send the new items to the GUI to display them on the chart.</param>
        /// <param name="isZoomedIn">Determines if we are zoomed in instead of zoomed out of the data.</param>
        /// <param name="keepUpdatingData">Determines if the chart should be updated with new data.</param>
        public static void AddNewItemToEitherListOrHelperList(List<Tuple<DateTime, List<double>>> itemList, List<Tuple<DateTime, List<double>>> uncompressedValues, Tuple<DateTime, List<double>> valueToAdd, int amountOfValuesToCompress, int arraySize, bool sendInformationToGUI, bool isZoomedIn, bool keepUpdatingData)
        {
            for (int i = 0; i < valueToAdd.Item2.Count; i++) // Change positive and negative infinity to NaN. Sending this value to the WPF Toolkit seems to crash (randomly?) the application.
            {                                                // With the "double.MaxValue", we got a flickering, since this value is used to move something to +infinity or -infinity.
                if (double.IsInfinity(valueToAdd.Item2[i]))
                {
                    valueToAdd.Item2[i] = double.NaN;
                }
            }
            // Same delegation as the other overload. The remaining flags only matter when the GUI
            // is updated.
            if (!sendInformationToGUI) // This is false usually, if the chart is zoomed in. We need this to compress the data and therefore save memory.
            {                          // This is also used, if the system zooms out.
                MeasurementFileLoader.AddNewItemToEitherListOrHelperList(itemList, uncompressedValues, valueToAdd, amountOfValuesToCompress);
                return;
            }
            if (amountOfValuesToCompress == 1) // The user zoomed in as max as possible or the Measurement has to few measurements.
            {
                Common.FireActionOnUI(() =>
                {
                    itemList.Add(valueToAdd); 
                    if ((isZoomedIn) && (keepUpdatingData) && (itemList.Count > 0)) // We want the graphs to move to the right.
                    {
                        itemList.RemoveAt(0);
                    }
                });
            }
            else
            {
                uncompressedValues.Add(valueToAdd);
                if (uncompressedValues.Count < amountOfValuesToCompress)
                {
                    return;
                }
                else
                {
                    var minimumAndMaximum = MeasurementFileLoader.DetermineMinAndMaxIncludingTheirTimestamps(uncompressedValues);
                    var minimumToAdd = minimumAndMaximum.Item1;
                    var maximumToAdd = minimumAndMaximum.Item2;
                    // The pair is added in time order so the timestamps of the chart stay
                    // ascending.
                    if (minimumToAdd.Item1 < maximumToAdd.Item1)
                    {
                        itemList.Add(minimumToAdd);
                        itemList.Add(maximumToAdd);
                    }
                    else
                    {
                        itemList.Add(maximumToAdd);
                        itemList.Add(minimumToAdd);
                    }
                    // Removing a whole pair keeps the scrolling window at the same size.
                    if ((isZoomedIn) && (keepUpdatingData) && (itemList.Count >= arraySize))
                    {
                        itemList.RemoveAt(0);
                        if (itemList.Count > 0)
                        {
                            itemList.RemoveAt(0);
                        }
                    }
                    // The buffer must be empty before the next group starts, or readings would be
                    // counted twice.
                    uncompressedValues.Clear();
                }
            }

        }

        /// <summary>
        /// Inserts the given new measurement to the data which is displayed on the chart. Compresses data, if the chart is full before insertion. Returns a new compression/number of items raised to the power of two (amount of already compressed items).
        /// </summary>
        /// <param name="wholeList">The list which contains all items on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="currentHelperList">The list which is used to store uncompressed values until compression. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="newMeasurement">The new measurement which contains new values on the chart. Instance of <see cref="Tuple{DateTime, List{double}}"/>.</param>
        /// <param name="itemsToCompressPerNewCompression">Amount of items which are measurements before the last compression. Is the amount of items, which are represented as one previously.</param>
        /// <param name="currentCompression">The amount of measurements which are consolidated on the chart at the moment.</param>
        /// <param name="arraySize">The capacity of items fitting on the chart.</param>
        /// <param name="isZoomedIn">Determines if we are zoomed in instead of zoomed out of the data.</param>
        /// <param name="keepUpdatingData">Determines if the chart should be updated with new data.</param>
        /// <returns>Returns a new compression/number of items raised to the power of two (amount of already compressed items).</returns>
        public static int InsertNewItemToListAndReturnNewCompressionLevel(ObservableCollectionFast<Tuple<DateTime, List<double>>> wholeList, List<Tuple<DateTime, List<double>>> currentHelperList, Tuple<DateTime, List<double>> newMeasurement, int itemsToCompressPerNewCompression, int currentCompression, int arraySize, bool isZoomedIn, bool keepUpdatingData)
        {
            AddNewItemToEitherListOrHelperList(wholeList, currentHelperList, newMeasurement, currentCompression, arraySize, true, isZoomedIn, keepUpdatingData);
            if (wholeList.Count >= arraySize) // If we reach the maximum capacity, we need to compress ther data.
            {
                CompressList(wholeList, currentHelperList, itemsToCompressPerNewCompression);
                // Each group of itemsToCompressPerNewCompression chart items becomes one min/max
                // pair, so one chart item now stands for k/2 times as many measurements.
                // Multiplying before dividing keeps odd factors exact: 2 * 4 / 2 = 4, and 3 * 3 /
                // 2 = 4 where 3 * (3 / 2) would give 3.
                currentCompression = currentCompression * itemsToCompressPerNewCompression / 2; // We do this because we already compressed the data of the previous compression.
            }
            return currentCompression;
        }

        /// <summary>
        /// Inserts the given new measurement to the data which is displayed on the chart. Compresses data, if the chart is full before insertion. Returns a new compression/number of items raised to the power of two (amount of already compressed items).
        /// </summary>
        /// <param name="wholeList">The list which contains all items on the chart. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="currentHelperList">The list which is used to store uncompressed values until compression. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="newMeasurement">The new measurement which contains new values on the chart. Instance of <see cref="Tuple{DateTime, List{double}}"/>.</param>
        /// <param name="itemsToCompressPerNewCompression">Amount of items which are measurements before the last compression. Is the amount of items, which are represented as one previously.</param>
        /// <param name="currentCompression">The amount of measurements which are consolidated on the chart at the moment.</param>
        /// <param name="arraySize">The capacity of items fitting on the chart.</param>
        /// <param name="isZoomedIn">Determines if we are zoomed in instead of zoomed out of the data.</param>
        /// <param name="keepUpdatingData">Determines if the chart should be updated with new data.</param>
        /// <returns>Returns a new compression/number of items raised to the power of two (amount of already compressed items).</returns>
        public static int InsertNewItemToListAndReturnNewCompressionLevel(List<Tuple<DateTime, List<double>>> wholeList, List<Tuple<DateTime, List<double>>> currentHelperList, Tuple<DateTime, List<double>> newMeasurement, int itemsToCompressPerNewCompression, int currentCompression, int arraySize, bool isZoomedIn, bool keepUpdatingData)
        {
            AddNewItemToEitherListOrHelperList(wholeList, currentHelperList, newMeasurement, currentCompression, arraySize, true, isZoomedIn, keepUpdatingData);
            if (wholeList.Count >= arraySize) // If we reach the maximum capacity, we need to compress ther data.
            {
                CompressList(wholeList, itemsToCompressPerNewCompression);
                // Same scaling as the other overload: with a current compression of 8 and a group
                // size of 4, the result is 8 * 4 / 2 = 16 measurements per chart item.
                currentCompression = currentCompression * itemsToCompressPerNewCompression / 2; // We do this because we already compressed the data of the previous compression.
            }
            return currentCompression;
        }

        /// <summary>
        /// Recalculates the minimum and the maximum value with the actual column indizees.
        /// </summary>
        /// <param name="allData">Contains the data of the chart. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="columnIndizeesCurrentMeasurementType">Contains the column indizees of the data which is shown on the chart. Instance of <see cref="List{int}"/>.</param>
        public static Tuple<double, double> RecalculateMinimumMaximum(List<Tuple<DateTime, List<double>>> allData, List<int> columnIndizeesCurrentMeasurementType)
        {
            // The seeds are the extreme opposite values. With empty data, or no finite value in
            // the listed columns, the result is (double.MaxValue, double.MinValue), so the minimum
            // is larger than the maximum.
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;
            foreach (var element in allData)
            {
                // DetermineMinMaxValue already widens a flat range on the first value. Later equal
                // values keep the 0.2 gap, so the range is widened only once.
                var minMaxValue = DetermineMinMaxValue(element.Item2, columnIndizeesCurrentMeasurementType, maxValue, minValue);
                minValue = minMaxValue.Item1;
                maxValue = minMaxValue.Item2;
            }
            // A flat series above 1 would give the axis zero height. It is widened by 0.1 on each
            // side, for example 5.0 and 5.0 become 4.9 and 5.1. Values at or below 1 are not
            // widened.
            if ((maxValue > 1) && (minValue > 1) && ((Math.Abs((maxValue - minValue)) < 0.00000000001)))
            {
                maxValue += 0.1;
                minValue -= 0.1;
            }
            return new Tuple<double, double>(minValue, maxValue);
        }

        /// <summary>
        /// Determines the new minimum and maximum for the passed values.
        /// </summary>
        /// <param name="valuesOnDisplay">Contains the data which represents one item on the chart. Instance of <see cref="List{double}"/>.</param>
        /// <param name="columnIndizees"> The indizees of the columns whihc should be displayed on the chart. Instance of <see cref="List{int}"/>.</param>
        /// <param name="maxValue">The current maximum value.</param>
        /// <param name="minValue">The current minimum value.</param>
        public static Tuple<double, double> DetermineMinMaxValue(List<double> valuesOnDisplay, List<int> columnIndizees, double maxValue, double minValue)
        {
            double newMaxValue = maxValue;
            double newMinValue = minValue;
            foreach (var index in columnIndizees)
            {
                // Rows may hold fewer values than the highest column index. Missing columns are
                // skipped instead of throwing.
                if (index < valuesOnDisplay.Count)
                {
                    double valueAtIndex = valuesOnDisplay[index];
                    // Infinities and NaN are ignored. AddNewItemToEitherListOrHelperList stores
                    // infinite readings as NaN, so those never stretch the axis.
                    if ((!double.IsInfinity(valueAtIndex)) && (!double.IsNaN(valueAtIndex)))
                    {
                        if (valueAtIndex > newMaxValue)
                        {
                            newMaxValue = valueAtIndex;
                        }
                        if (valueAtIndex < newMinValue)
                        {
                            newMinValue = valueAtIndex;
                        }
                    }
                }
            }
            if ((newMaxValue > 1) && (newMinValue > 1) && ((Math.Abs((newMaxValue - newMinValue)) < 0.00000000001))) // Fix for EMI-26488, EMI-26489, EMI-26490
            {
                newMaxValue += 0.1;
                newMinValue -= 0.1;
            }
            return new Tuple<double, double>(newMinValue, newMaxValue);
        }

        /// <summary>
        /// Calculates the data of the chart zoomed out.
        /// </summary>
        /// <param name="data">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="dataZoomedOut">Data which will be displayed zoomed out. <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="helperList">List used for storing new data when zooming in.</param>
        /// <param name="helperListZoomedOutData">List used for storing data when zooming out</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValueZoomedOutData">Amount of items which are used for one item on the chart when zoomed out as max as possible.</param>
        /// <param name="maxMeasurementsPerFile">Maximum measurements per file on the harddrive.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Determines how much time is between two measurements.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="actualSettings">The settings which are used and are saved on the harddisk.</param>
        /// <param name="startTime">Time of the creation of the first measurement.</param>
        /// <param name="lastMeasurementTime">Time of the creation of the latest measurement.</param>
        /// <param name="isZoomedIn">Determines if the data is zoomed in.</param>
        /// <param name="keepUpdatingData">Determines if the data should be updated.</param>
        /// <param name="x">Determines the relative beginning of the time frame which will be shown on the chart.</param>
        /// <param name="width">Determines the relative end of the time frame which will be shown on the chart.</param>
        /// <param name="usedDelimiter">Determins which delimiter is used in the .csv files.</param>
        /// <param name="formatProvider">Determins which DecimalSeparator is used in the .csv files.</param>
        /// <param name="fileType">Determins the filetype of the file - .csv or .bin.</param>
        /// <param name="isSingleFile">Determins if a single file is loaded or a folder which contains many measurements.</param>
        /// <param name="pm400FilePath">The path of the .csv or .bin file.</param>
        /// <param name="pm400MonitoringStartTime">The start time of the measurement.</param>
        public static void CalculateAndSetDataZoomedOut(ObservableCollectionFast<Tuple<DateTime, List<double>>> data, List<Tuple<DateTime, List<double>>> dataZoomedOut, List<Tuple<DateTime, List<double>>> helperList, List<Tuple<DateTime, List<double>>> helperListZoomedOutData,
            int amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, int maxMeasurementsPerFile, double timeBetweenMeasurementsInSeconds, int arraySize, ref int amountOfItemsToCompressBeforeAddingANewValue, ChartSettings actualSettings, DateTime startTime, DateTime lastMeasurementTime,
            ref bool isZoomedIn, ref bool keepUpdatingData, double x, double width, char usedDelimiter, NumberFormatInfo formatProvider, FileType fileType, bool isSingleFile, string pm400FilePath, DateTime pm400MonitoringStartTime)
        {
            DateTime beginningOfZoomedInTime = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(data, x); // Do not slice the data here! We need the data for zooming out.
            DateTime endOfZoomedInTime = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(data, x + width);
            helperList.Clear();
            var timeDifference = endOfZoomedInTime - beginningOfZoomedInTime; 
            // Load a little bit more data before the zoomed in time borders to calculate in which direction we can move.
            DateTime newBegin = beginningOfZoomedInTime - TimeSpan.FromTicks(timeDifference.Ticks * 2);
            // Near the start of the recording the window is pushed right instead of shortened, so
            // it still spans five zoom spans when enough data exists.
            if (newBegin < startTime)
            {
                newBegin = startTime;
            }
            DateTime newEnd = newBegin + TimeSpan.FromTicks(timeDifference.Ticks * 5);
            if (newEnd >= lastMeasurementTime)
            {
                newEnd = lastMeasurementTime;
                // The window reaches the newest measurement, so live readings are appended again
                // from here on.
                keepUpdatingData = true; // If we keep updating the data, the data on the chart is not moved to the left anymore.
                // Shifting the begin back keeps the five-span width when the window hits the
                // newest measurement.
                if (newEnd - TimeSpan.FromTicks(timeDifference.Ticks * 5) > startTime)
                {
                    newBegin = newEnd - TimeSpan.FromTicks(timeDifference.Ticks * 5);
                }
                else // The only data which is shown is the data which is zoomed out and fits into the given space. We can use this data now.
                {
                    Common.FireActionOnUI(() =>
                    {
                        data.Clear();
                        data.AddRange(dataZoomedOut);
                    }); // We need this because the ObservableCollectionFast does not recognize the change when we clear it and the Count happens to stay the same.
                    amountOfItemsToCompressBeforeAddingANewValue = amountOfItemsToCompressBeforeAddingANewValueZoomedOutData;
                    return;
                }
            }
            int newCompressionFactor = MeasurementFileLoader.DetermineCompressionFactor(newBegin, newEnd, timeBetweenMeasurementsInSeconds, arraySize);
            // A factor at or above the zoomed-out one would show no more detail than the
            // precomputed data, so no files are read.
            if (newCompressionFactor >= amountOfItemsToCompressBeforeAddingANewValueZoomedOutData) // No need to load data for zooming in (More or as less items per chart item than the default zoom out). The first <arraySize /4> items are compressed to the same compression grade but 4 times the time range is compressed now.
            {
                Common.FireActionOnUI(() =>
                {
                    data.Clear(); // Use the precalculated zoomed out data to display. We do not need to load and process more data.
                    data.AddRange(dataZoomedOut);
                }); // We need this because the ObservableCollectionFast does not recognize the change when we clear it and the Count happens to stay the same.

                amountOfItemsToCompressBeforeAddingANewValue = amountOfItemsToCompressBeforeAddingANewValueZoomedOutData;
                return;
            }
            string folderOfCurrentData = actualSettings.Path;
            int measurementsPerFile = maxMeasurementsPerFile;
            var newDataToDisplay = new Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>>(null, null);
            // These file types are read from pm400FilePath exactly as given, together with their
            // file type. Plain single files get the extension below, and folders are searched file
            // by file.
            if ((fileType == FileType.PM400) || (fileType == FileType.PM100D) || (fileType == FileType.PM5020))
            {
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                newDataToDisplay = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newBegin, newEnd, newCompressionFactor, temporaryLoadedData, helperList, out amountOfAllItems, false, fileType, pm400MonitoringStartTime);
            }
            else if (isSingleFile)
            {
                // Only the local copy of the path gets the extension; the caller's string is not
                // changed.
                pm400FilePath += ".csv";
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                newDataToDisplay = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newBegin, newEnd, newCompressionFactor, temporaryLoadedData, helperList, out amountOfAllItems, true, FileType.None, pm400MonitoringStartTime);
            }
            else
            {
                List<string> fileNames = MeasurementFileLoader.DetermineWhichFilesHaveToBeOpened(folderOfCurrentData, newBegin, newEnd, pm400MonitoringStartTime, timeBetweenMeasurementsInSeconds, measurementsPerFile);

                // An empty file list means no stored file covers the requested time range. This
                // ends the operation with an exception before the chart is touched.
                if (fileNames.Count == 0)
                {
                    throw new Exception("No files found.");
                }
                ObservableCollection<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollection<Tuple<DateTime, List<double>>>();
                newDataToDisplay = MeasurementFileLoader.ReadDataFromFiles(fileNames, usedDelimiter, formatProvider, newBegin, newEnd, newCompressionFactor);
            }
            Common.FireActionOnUI(() => 
            {
                data.Clear();
                data.AddRange(newDataToDisplay.Item1);
            }); // We need this because the ObservableCollectionFast does not recognize the change when we clear it and the Count happens to stay the same.
            helperList.Clear();
            helperList.AddRange(newDataToDisplay.Item2);
            // Live readings that arrive from now on are grouped with this factor, so it must match
            // the density of the data just loaded.
            amountOfItemsToCompressBeforeAddingANewValue = newCompressionFactor;
        }

        /// <summary>
        /// Calculates the data of the chart panning right.
        /// </summary>
        /// <param name="data">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="helperList">List used for storing new data when zooming in.</param>
        /// <param name="maxMeasurementsPerFile">Maximum measurements per file on the harddrive.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Determines how much time is between two measurements.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="actualSettings">The settings which are used and are saved on the harddisk.</param>
        /// <param name="lastMeasurementTime">Time of the creation of the latest measurement.</param>
        /// <param name="keepUpdatingData">Determines if the data should be updated.</param>
        /// <param name="usedDelimiter">Determins which delimiter is used in the .csv files.</param>
        /// <param name="formatProvider">Determins which DecimalSeparator is used in the .csv files.</param>
        /// <param name="fileType">Determins the filetype of the file - .csv or .bin.</param>
        /// <param name="isSingleFile">Determins if a single file is loaded or a folder which contains many measurements.</param>
        /// <param name="pm400FilePath">The path of the .csv or .bin file.</param>
        /// <param name="pm400MonitoringStartTime">The start time of the measurement.</param>
        public static void CalculateAndSetDataPanningRight(ObservableCollectionFast<Tuple<DateTime, List<double>>> data, List<Tuple<DateTime, List<double>>> helperList, int maxMeasurementsPerFile, double timeBetweenMeasurementsInSeconds, int arraySize,
            int amountOfItemsToCompressBeforeAddingANewValue, ChartSettings actualSettings, DateTime lastMeasurementTime, ref bool keepUpdatingData, char usedDelimiter, NumberFormatInfo formatProvider, FileType fileType, bool isSingleFile, string pm400FilePath, DateTime pm400MonitoringStartTime)
        {
            int newCompression = amountOfItemsToCompressBeforeAddingANewValue;
            helperList.Clear();
            // data must not be empty: Last() throws InvalidOperationException on an empty
            // sequence.
            DateTime newBeginDateTime = data.Last().Item1; // If the last items are not loaded into memory, the method can not load the data, because it does not know which newBeginDateTime it should use.
            // The last timestamp is cut to a whole second and the start is moved one second past
            // it (see below). Samples from the second that is already on the chart are therefore
            // not read again.
            newBeginDateTime = newBeginDateTime.AddMilliseconds(-newBeginDateTime.Millisecond);
            // A pan moves the view by a tenth of the chart capacity in chart items, for example
            // 100 items for an arraySize of 1000.
            int amountOfInitiallyDisplayItemsChanged = arraySize / 10;
            int numberOfItemsInDataWhichIsLoaded;
            if (newCompression == 1)
            {
                numberOfItemsInDataWhichIsLoaded = amountOfInitiallyDisplayItemsChanged;
            }
            else
            {
                // When compressed, every chart item belongs to a min/max pair covering
                // newCompression measurements, so half the item step is multiplied by the
                // compression. With an arraySize of 1000 and a compression of 8, this is 50 * 8 =
                // 400 measurements. At 0.5 s each, that is a 200 s step; uncompressed, it is 100
                // measurements, or 50 s.
                numberOfItemsInDataWhichIsLoaded = ((int)Math.Ceiling((double)amountOfInitiallyDisplayItemsChanged / 2)) * newCompression; // Division because the system will always count the first part of the chart.
            }
            // The TimeSpan(h, m, s) constructor takes whole seconds, so the step is rounded up to
            // the next second. A step of 0.3 s becomes 1 s.
            TimeSpan time = new TimeSpan(0, 0, (int)Math.Ceiling(numberOfItemsInDataWhichIsLoaded * timeBetweenMeasurementsInSeconds));
            TimeSpan oneSecond = new TimeSpan(0, 0, 1);
            DateTime newEndDateTime = newBeginDateTime + time;
            newBeginDateTime += oneSecond;
            DateTime fileEndTime = lastMeasurementTime; 
            // Panning reached the newest measurement, so the view continues with live readings
            // from here on.
            if (newEndDateTime >= fileEndTime)
            {
                newEndDateTime = fileEndTime;
                keepUpdatingData = true;
            }
            string folderOfCurrentData = actualSettings.Path;
            int measurementsPerFile = maxMeasurementsPerFile;
            var newDataToDisplay = new Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>>(null, null);
            if ((fileType == FileType.PM400) || (fileType == FileType.PM100D) || (fileType == FileType.PM5020))
            {
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                newDataToDisplay = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newBeginDateTime, newEndDateTime, newCompression, temporaryLoadedData, helperList, out amountOfAllItems, false, fileType, pm400MonitoringStartTime);
            }
            else if (isSingleFile)
            {
                pm400FilePath += ".csv";
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                newDataToDisplay = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newBeginDateTime, newEndDateTime, newCompression, temporaryLoadedData, helperList, out amountOfAllItems, true, FileType.None, pm400MonitoringStartTime);
            }
            else
            {
                List<string> fileNames = MeasurementFileLoader.DetermineWhichFilesHaveToBeOpened(folderOfCurrentData, newBeginDateTime, newEndDateTime, pm400MonitoringStartTime, timeBetweenMeasurementsInSeconds, measurementsPerFile);

                if (fileNames.Count == 0)
                {
                    throw new Exception("No files found.");
                }
                newDataToDisplay = MeasurementFileLoader.ReadDataFromFiles(fileNames, usedDelimiter, formatProvider, newBeginDateTime, newEndDateTime, newCompression);
            }

            List<Tuple<DateTime, List<double>>> tempList = data.ToList();

            // Only when the chart would overflow are as many of the oldest items dropped as were
            // loaded. 1000 shown items plus 100 loaded, with an arraySize of 1000, leaves the
            // newest 900 before appending.
            if ((tempList.Count + newDataToDisplay.Item1.Count) > arraySize)
            {
                if (tempList.Count > newDataToDisplay.Item1.Count)
                {
                    tempList.RemoveRange(0, newDataToDisplay.Item1.Count);
                }
                else
                {
                    tempList.Clear();
                }
            }
            // The loaded data is later in time, so it goes after the shown items.
            List<Tuple<DateTime, List<double>>> newTempList = tempList.Concat(newDataToDisplay.Item1).ToList();
            Common.FireActionOnUI(() =>
            {
                data.Clear();
                data.AddRange(newTempList);
            });
            helperList.Clear();
        }

        /// <summary>
        /// Calculates the data of the chart panning left.
        /// </summary>
        /// <param name="data">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="helperList">List used for storing new data when zooming in.</param>
        /// <param name="maxMeasurementsPerFile">Maximum measurements per file on the harddrive.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Determines how much time is between two measurements.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="actualSettings">The settings which are used and are saved on the harddisk.</param>
        /// <param name="FileStartTime">The time of the creation of the first measurement.</param>
        /// <param name="keepUpdatingData">Determines if the data should be updated.</param>
        /// <param name="usedDelimiter">Determins which delimiter is used in the .csv files.</param>
        /// <param name="formatProvider">Determins which DecimalSeparator is used in the .csv files.</param>
        /// <param name="fileType">Determins the filetype of the file - .csv or .bin.</param>
        /// <param name="isSingleFile">Determins if a single file is loaded or a folder which contains many measurements.</param>
        /// <param name="pm400FilePath">The path of the .csv or .bin file.</param>
        /// <param name="pm400MonitoringStartTime">The start time of the measurement.</param>
        public static void CalculateAndSetDataPanningLeft(ObservableCollectionFast<Tuple<DateTime, List<double>>> data, List<Tuple<DateTime, List<double>>> helperList, int maxMeasurementsPerFile, double timeBetweenMeasurementsInSeconds, int arraySize,
            int amountOfItemsToCompressBeforeAddingANewValue, ChartSettings actualSettings, DateTime FileStartTime, ref bool keepUpdatingData, char usedDelimiter, NumberFormatInfo formatProvider, FileType fileType, bool isSingleFile, string pm400FilePath, DateTime pm400MonitoringStartTime)
        {
            int newCompression = amountOfItemsToCompressBeforeAddingANewValue;
            helperList.Clear();

            // In this method newBeginDateTime is the later, right-hand bound and newEndDateTime is
            // the earlier one. Every read call below passes newEndDateTime as the start and
            // newBeginDateTime as the end.
            DateTime newBeginDateTime = data[0].Item1;         // This is how we always calculate the bounrdries.
            int amountOfInitiallyDisplayItemsChanged = arraySize / 10;
            int numberOfItemsInDataWhichIsLoaded;
            if (newCompression == 1)
            {
                numberOfItemsInDataWhichIsLoaded = amountOfInitiallyDisplayItemsChanged;
            }
            else
            {
                numberOfItemsInDataWhichIsLoaded = ((int)Math.Ceiling((double)amountOfInitiallyDisplayItemsChanged / 2)) * newCompression; // Division because the system will always count the first part of the chart.
            }
            TimeSpan time = new TimeSpan(0, 0, (int)Math.Ceiling((double)numberOfItemsInDataWhichIsLoaded * timeBetweenMeasurementsInSeconds));
            newBeginDateTime = newBeginDateTime.AddMilliseconds(-newBeginDateTime.Millisecond);
            // Steps back from the first shown second by the same amount IsPanningLeftPossible
            // computes. Both calculations have to stay identical, or the button state and the
            // loaded range disagree.
            DateTime newEndDateTime = newBeginDateTime - time;
            TimeSpan oneSecond = new TimeSpan(0, 0, 1);
            newBeginDateTime -= oneSecond;
            // The step is clamped so it never reaches before the first measurement of the file.
            if (FileStartTime >= newEndDateTime)
            {
                newEndDateTime = FileStartTime;
            }
            string folderOfCurrentData = actualSettings.Path;
            int measurementsPerFile = maxMeasurementsPerFile;
            var newDataToDisplay = new Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>>(null, null);
            if ((fileType == FileType.PM400) || (fileType == FileType.PM100D) || (fileType == FileType.PM5020))
            {
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                newDataToDisplay = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newEndDateTime, newBeginDateTime, newCompression, temporaryLoadedData, helperList, out amountOfAllItems, false, fileType, pm400MonitoringStartTime);
            }
            else if (isSingleFile)
            {
                pm400FilePath += ".csv";
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                newDataToDisplay = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newEndDateTime, newBeginDateTime, newCompression, temporaryLoadedData, helperList, out amountOfAllItems, true, FileType.None, pm400MonitoringStartTime);
            }
            else
            {
                List<string> fileNames = MeasurementFileLoader.DetermineWhichFilesHaveToBeOpened(folderOfCurrentData, newEndDateTime, newBeginDateTime, FileStartTime, timeBetweenMeasurementsInSeconds, measurementsPerFile);

                if (fileNames.Count == 0)
                {
                    throw new Exception("No files found.");
                }
                newDataToDisplay = MeasurementFileLoader.ReadDataFromFiles(fileNames, usedDelimiter, formatProvider, newEndDateTime, newBeginDateTime, newCompression);
            }

            // Nothing is changed when the read returns no data, so the current view stays as it
            // is.
            if (newDataToDisplay != null && newDataToDisplay.Item1 != null && newDataToDisplay.Item1.Count > 0)
            {
                List<Tuple<DateTime, List<double>>> tempList = data.ToList();
                if ((tempList.Count + newDataToDisplay.Item1.Count) > arraySize)
                {
                    // The same number of items as were loaded is dropped from the newest end, so
                    // the window shifts left instead of growing.
                    tempList.RemoveRange(tempList.Count - newDataToDisplay.Item1.Count, newDataToDisplay.Item1.Count);
                }
                // The new, older items go in front so the timestamps stay ascending.
                List<Tuple<DateTime, List<double>>> newTempList = newDataToDisplay.Item1.Concat(tempList).ToList();
                Common.FireActionOnUI(() =>
                {
                    data.Clear();
                    data.AddRange(newTempList);
                });
            }
            helperList.Clear();

            // After panning left the chart no longer shows the live end, so new readings must not
            // scroll it.
            keepUpdatingData = false;
        }

        /// <summary>
        /// Calculates the data of the chart when zooming the chart.
        /// </summary>
        /// <param name="Data">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="helperList">List used for storing new data when zooming in.</param>
        /// <param name="maxMeasurementsPerFile">Maximum measurements per file on the harddrive.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Determines how much time is between two measurements.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="actualSettings">The settings which are used and are saved on the harddisk.</param>
        /// <param name="xPosition">Determines the relative beginning of the time frame which will be shown on the chart.</param>
        /// <param name="rectangleWidthZoom">Determines the relative end of the time frame which will be shown on the chart.</param>
        /// <param name="keepUpdatingData">Determines if the data should be updated.</param>
        /// <param name="usedDelimiter">Determins which delimiter is used in the .csv files.</param>
        /// <param name="formatProvider">Determins which DecimalSeparator is used in the .csv files.</param>
        /// <param name="fileType">Determins the filetype of the file - .csv or .bin.</param>
        /// <param name="isSingleFile">Determins if a single file is loaded or a folder which contains many measurements.</param>
        /// <param name="pm400FilePath">The path of the .csv or .bin file.</param>
        /// <param name="pm400MonitoringStartTime">The start time of the measurement.</param>
        public static void CalculateAndSetDataZoomIn(ObservableCollectionFast<Tuple<DateTime, List<double>>> Data, List<Tuple<DateTime, List<double>>> helperList, int maxMeasurementsPerFile, double timeBetweenMeasurementsInSeconds, int arraySize,
            ref int amountOfItemsToCompressBeforeAddingANewValue, ChartSettings actualSettings, ref bool keepUpdatingData, double xPosition, double rectangleWidthZoom, char usedDelimiter, NumberFormatInfo formatProvider, FileType fileType, bool isSingleFile, string pm400FilePath, DateTime pm400MonitoringStartTime)
        {
            // The zoom rectangle is given in relative chart positions and is turned into times
            // from the shown data.
            DateTime newBeginDateTime = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(Data, xPosition);
            DateTime newEndDate = MeasurementFileLoader.DetermineTimeValueGivenARelativePointInTime(Data, xPosition + rectangleWidthZoom);
            int numberOfMeasurementsToLoad = arraySize;
            // Zooming in leaves the live end, so new readings must not scroll the view.
            keepUpdatingData = false;
            helperList.Clear();
            // The factor is chosen so that the selected time range fills about arraySize chart
            // items.
            int newCompressionFactor = MeasurementFileLoader.DetermineCompressionFactor(newBeginDateTime, newEndDate, timeBetweenMeasurementsInSeconds, numberOfMeasurementsToLoad);
            string folderOfCurrentData = actualSettings.Path;
            int measurementsPerFile = maxMeasurementsPerFile;
            var zoomedInData = new Tuple<ObservableCollectionFast<Tuple<DateTime, List<double>>>, List<Tuple<DateTime, List<double>>>>(null, null);
            if ((fileType == FileType.PM400) || (fileType == FileType.PM100D) || (fileType == FileType.PM5020))
            {
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                zoomedInData = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newBeginDateTime, newEndDate, newCompressionFactor, temporaryLoadedData, helperList, out amountOfAllItems, false, fileType, pm400MonitoringStartTime);
            }
            else if (isSingleFile)
            {
                pm400FilePath += ".csv";
                ObservableCollectionFast<Tuple<DateTime, List<double>>> temporaryLoadedData = new ObservableCollectionFast<Tuple<DateTime, List<double>>>();
                int amountOfAllItems;
                zoomedInData = MeasurementFileLoader.ReadDataFromSingleFile(pm400FilePath, usedDelimiter, formatProvider, newBeginDateTime, newEndDate, newCompressionFactor, temporaryLoadedData, helperList, out amountOfAllItems, true, FileType.None, pm400MonitoringStartTime);
            }
            else
            {
                List<string> fileNames = MeasurementFileLoader.DetermineWhichFilesHaveToBeOpened(folderOfCurrentData, newBeginDateTime, newEndDate, pm400MonitoringStartTime, timeBetweenMeasurementsInSeconds, measurementsPerFile);

                if (fileNames.Count == 0)
                {
                    throw new Exception("No files found.");
                }
                zoomedInData = MeasurementFileLoader.ReadDataFromFiles(fileNames, usedDelimiter, formatProvider, newBeginDateTime, newEndDate, newCompressionFactor);
            }
            Common.FireActionOnUI(() =>
            {
                Data.Clear();
                Data.AddRange(zoomedInData.Item1);
            }); // We need thisbecause the ObservableCollectionFast does not recognize the change when we clear it and the Count happens to stay the same.
            helperList.Clear();
            foreach (var item in zoomedInData.Item2) // If we are zoomed in, we calculate the values on the zoomed in values.
            {
                helperList.Add(item); // We need this because Linq.ToList() returns a list which can not be changed.

            }
            // Readings arriving after the zoom are grouped with this same factor, so they match
            // the loaded data.
            amountOfItemsToCompressBeforeAddingANewValue = newCompressionFactor;
        }

        /// <summary>
        /// Checks, if the user is allowed to zoom in.
        /// </summary>
        /// <param name="sata">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="dataZoomedOut">Data which is shown on the chart zoomed out. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <returns>True if it is possible to zoom in, else false.</returns>
        public static bool IsZoomInPossible(ObservableCollectionFast<Tuple<DateTime, List<double>>> sata, List<Tuple<DateTime, List<double>>> dataZoomedOut,
            int amountOfItemsToCompressBeforeAddingANewValue, int arraySize)
        {
            /* In this method we calculate, if it is possible to zoom in. If data is loaded or the amount of single items as data is one, we deactivate the zoom in button. */
            if ((dataZoomedOut == null) || (dataZoomedOut.Count == 0) || (amountOfItemsToCompressBeforeAddingANewValue == 1) || (sata.Count < (arraySize / 4)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks, if the user is allowed to pan left.
        /// </summary>
        /// <param name="Data">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/>.</param>
        /// <param name="dataZoomedOut">Data which is shown on the chart zoomed out. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValueZoomedOutData">Amount of items which are displayed as one on the chart when zoomed out as max as possible.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <param name="monitoringStartTime">The start time of the monitoring.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Determines how much time is between two measurements.</param>
        /// <returns>True if it is possible to pan left, else false.</returns>
        public static bool IsPanningLeftPossible(ObservableCollectionFast<Tuple<DateTime, List<double>>> Data, List<Tuple<DateTime, List<double>>> dataZoomedOut, 
            int amountOfItemsToCompressBeforeAddingANewValue, int amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, int arraySize, DateTime monitoringStartTime, double timeBetweenMeasurementsInSeconds)
        {
            /* In this method we calculate, if it is possible to pan the chart to the left. Same principle for zooming in.*/
            if ((Data == null) || (Data.Count == 0))
            {
                return false;
            }
            DateTime dateOfFirstItemInChart = Data[0].Item1;
            // At the zoomed-out compression the whole recording is already visible, so there is
            // nothing to the left.
            if ((dataZoomedOut == null) || (dataZoomedOut.Count == 0) || (amountOfItemsToCompressBeforeAddingANewValue == amountOfItemsToCompressBeforeAddingANewValueZoomedOutData) || (dateOfFirstItemInChart.Equals(monitoringStartTime))) // We can not move left if the created measurement file does not exist. Therefore we need to check for "(dateOfFirstItemInChart.Equals(monitoringStartTime))"
            {
                return false;
            }
            int compression = amountOfItemsToCompressBeforeAddingANewValue;

            if (monitoringStartTime >= dateOfFirstItemInChart)
            {
                return false;
            }
            // This mirrors the step calculation in CalculateAndSetDataPanningLeft and has to stay
            // identical to it.
            int amountOfInitiallyDisplayItemsChanged = arraySize / 10;
            int numberOfItemsInDataWhichIsLoaded;
            if (compression == 1)
            {
                numberOfItemsInDataWhichIsLoaded = amountOfInitiallyDisplayItemsChanged;
            }
            else
            {
                numberOfItemsInDataWhichIsLoaded = ((int)Math.Ceiling((double)amountOfInitiallyDisplayItemsChanged / 2)) * compression; // Division because the system will always count the first part of the chart.
            }
            TimeSpan time = new TimeSpan(0, 0, (int)Math.Ceiling(numberOfItemsInDataWhichIsLoaded * timeBetweenMeasurementsInSeconds));
            dateOfFirstItemInChart = dateOfFirstItemInChart.AddMilliseconds(-dateOfFirstItemInChart.Millisecond);
            DateTime newEndDateTime = dateOfFirstItemInChart - time;
            TimeSpan oneSecond = new TimeSpan(0, 0, 1);
            dateOfFirstItemInChart -= oneSecond;
            if (monitoringStartTime >= newEndDateTime)
            {
                // Near the start, panning is only allowed if at least one chart item's worth of
                // time remains. With a compression of 4 and 0.5 s between measurements, that is 2
                // s.
                if ((dateOfFirstItemInChart - monitoringStartTime).TotalSeconds < compression * timeBetweenMeasurementsInSeconds) // When scrolling to the left we need to check, if it is possible to move to the left.
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Checks, if the user is allowed to pan right.
        /// </summary>
        /// <param name="data">Data which is shown on the chart. Instance of <see cref="ObservableCollectionFast{T}"/></param>
        /// <param name="dataZoomedOut">Data which is shown on the chart zoomed out. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValue">Amount of items which are displayed as one on the chart.</param>
        /// <param name="amountOfItemsToCompressBeforeAddingANewValueZoomedOutData">Amount of items which are displayed as one on the chart when zoomed out as max as possible.</param>
        /// <param name="arraySize">The fixed array size used to display values on the chart.</param>
        /// <param name="lastMeasurementTime">Time of the creation of the latest measurement.</param>
        /// <param name="timeBetweenMeasurementsInSeconds">Determines how much time is between two measurements.</param>
        /// <param name="keepUpdatingData">Determines if the data should be updated.</param>
        /// <returns>True if it is possible to pan right, else false.</returns>
        public static bool IsPanningRightPossible(ObservableCollectionFast<Tuple<DateTime, List<double>>> data, List<Tuple<DateTime, List<double>>> dataZoomedOut, 
            int amountOfItemsToCompressBeforeAddingANewValue, int amountOfItemsToCompressBeforeAddingANewValueZoomedOutData, int arraySize, DateTime lastMeasurementTime, 
            double timeBetweenMeasurementsInSeconds, bool keepUpdatingData)
        {
            /* In this method we calculate, if it is possible to pan the chart to the right.*/
            if ((dataZoomedOut == null) || (dataZoomedOut.Count == 0) || (keepUpdatingData))
            {
                return false;
            }
            int compression = amountOfItemsToCompressBeforeAddingANewValue;
            // data must not be empty here, because Last() throws on an empty collection.
            DateTime lastDateTimeInZoomedInChart = data.Last().Item1;
            lastDateTimeInZoomedInChart = lastDateTimeInZoomedInChart.AddMilliseconds(-lastDateTimeInZoomedInChart.Millisecond);

            // This mirrors the step calculation in CalculateAndSetDataPanningRight.
            int amountOfInitiallyDisplayItemsChanged = arraySize / 10;
            int numberOfItemsInDataWhichIsLoaded;
            if (compression == 1)
            {
                numberOfItemsInDataWhichIsLoaded = amountOfInitiallyDisplayItemsChanged;
            }
            else
            {
                numberOfItemsInDataWhichIsLoaded = ((int)Math.Ceiling((double)amountOfInitiallyDisplayItemsChanged / 2)) * compression; // Division because the system will always count the first part of the chart.
            }
            TimeSpan time = new TimeSpan(0, 0, (int)Math.Ceiling(numberOfItemsInDataWhichIsLoaded * timeBetweenMeasurementsInSeconds));
            DateTime endDateTime = lastDateTimeInZoomedInChart + time;
            DateTime fileEndTime = lastMeasurementTime;
            // When each chart item is a single measurement, panning right stays allowed even if
            // the step passes the newest measurement.
            if ((endDateTime >= fileEndTime) && (compression != 1)) // Maybe we load too much data. 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks, if the user is allowed to zoom out.
        /// </summary>
        /// <param name="keepUpdatingData">Determines if the data should be updated.</param>
        /// <param name="isZoomedIn">Determines if the data is zoomed in.</param>
        /// <returns>True if it is possible to zoom out, else false.</returns>
        public static bool IsZoomOutPossible(bool keepUpdatingData, bool isZoomedIn = true)
        {
            // Zooming out is only offered while zoomed in on stored data, not while live readings
            // scroll the chart.
            if ((keepUpdatingData) || (!isZoomedIn))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calculates and returns the relative position on the chart depending on the timestamps which are in the chart.
        /// </summary>
        /// <param name="entryList">Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="dateTime">The DateTime which has to be processed.</param>
        public static double GetRelativPositionOfATimestamp(List<Tuple<DateTime, List<double>>> entryList, DateTime dateTime)
        {
            // With fewer than two entries no position can be computed, so the left edge is
            // returned.
            if ((entryList == null) || (entryList.Count <= 1))
            {
                return 0;
            }
            // Entries must be sorted by ascending time. Index 0 is never checked, so a time at or
            // before the second entry gives 1/Count, not 0.
            for (int i = 1; i < entryList.Count; i++)
            {
                if ((entryList[i].Item1 - dateTime).TotalSeconds >= 0) // dateTime is within the range of entryList[i].Item1. Than we can calculate the relative position.
                {
                    // The position is based on the item index, not on time. With 4 entries and a
                    // time between entries 1 and 2, the result is 2 / 4 = 0.5.
                    return 1.0 / entryList.Count * i ; 
                }
            }
            return 1; // The dateTime extends the maximum datetime of the chart.
        }

        /// <summary>
        /// Calculates the new borders for the chart depending on the actual data.
        /// </summary>
        /// <param name="list">Data which is shown on the chart. Instance of <see cref="List{Tuple{DateTime, List{double}}}"/>.</param>
        /// <param name="timeStampLeftBorder">Determins the beginning of the new chart.</param>
        /// <param name="timestampRightBorder">Determins the end of the new chart.</param>
        /// <returns>The new borders for the chart depending on the actual data.</returns>
        public static Tuple<double, double> GetNewStartPositionAndNewRectangleWidth(List<Tuple<DateTime, List<double>>> list, DateTime timeStampLeftBorder, DateTime timestampRightBorder)
        {
            // Invalid input gives the full chart: start 0, width 1.
            if ((list == null) || (list.Count <= 1) || (timestampRightBorder <= timeStampLeftBorder))
            {
                return new Tuple<double, double>(0, 1);
            }
            double newStartPosition = GetRelativPositionOfATimestamp(list, timeStampLeftBorder);
            // The width is the difference of the two relative positions and cannot be negative on
            // a sorted list, because the right border is later.
            double newRectangleWidth = GetRelativPositionOfATimestamp(list, timestampRightBorder) - newStartPosition;
            return new Tuple<double, double>(newStartPosition, newRectangleWidth); // New Start Position and new width of the rectangle.
        }

        /// <summary>
        /// Determines if the user changed units and if any sensors were removed.
        /// </summary>
        /// <param name="actualSettings">The settings which are in use.</param>
        /// <param name="settingsToSet">The settings which are read from the files.</param>
        /// <returns>For each chart, whether its parameters or sensors changed.</returns>
        public static Tuple<Boolean, Boolean> ChartSettingsChangedParametersOrDevice(ChartSettings actualSettings, ChartSettings settingsToSet)
        {
            bool changedParametersFirstChart = false;
            bool changedParametersSecondChart = false;
            // If any settings object is missing, no change is reported for either chart.
            if ((actualSettings != null) && (settingsToSet != null) && (actualSettings.SubSettingsFirstChart != null) && (actualSettings.SubSettingsSecondChart != null) && (settingsToSet.SubSettingsFirstChart != null) && (settingsToSet.SubSettingsSecondChart != null))
            {
                // Without device parameters in the first chart, no comparison is made and no
                // change is reported, even for the second chart.
                if (actualSettings.SubSettingsFirstChart.DeviceParameters.Count == 0) // The actual settings can not be used.
                {
                    return new Tuple<bool, bool>(false, false);
                }
                if (!actualSettings.SubSettingsFirstChart.Parameter.UnitKey.Equals(settingsToSet.SubSettingsFirstChart.Parameter.UnitKey)) // Settings changed.
                {
                    changedParametersFirstChart = true;
                }
                // A different number of lines means sensors were added or removed.
                if (actualSettings.SubSettingsFirstChart.Lines.Count != settingsToSet.SubSettingsFirstChart.Lines.Count) // Change due to removed or added sensors.
                {
                    changedParametersFirstChart = true;
                }
                // The second chart is only compared when the incoming settings show it.
                if (settingsToSet.IsSecondChartVisible)
                {
                    if (!actualSettings.SubSettingsSecondChart.Parameter.UnitKey.Equals(settingsToSet.SubSettingsSecondChart.Parameter.UnitKey)) // Settings changed.
                    {
                        changedParametersSecondChart = true;
                    }
                    if (actualSettings.SubSettingsSecondChart.Lines.Count != settingsToSet.SubSettingsSecondChart.Lines.Count) // Change due to removed or added sensors.
                    {
                        changedParametersSecondChart = true;
                    }
                }
            }
            return new Tuple<bool, bool>(changedParametersFirstChart, changedParametersSecondChart);
        }
        #endregion
    }
}

/*
 * Turns a loaded list of device/parameter pairs into chart settings for a two-chart view.
 * LoadSettingsInfo keeps a copy of the pairs and groups them by unit into selectable parameters.
 * It then picks a parameter for each chart and builds one coloured ChartLine per matching pair
 * before publishing the result as ActualSettings. The per-chart update methods rebuild a chart's
 * lines from the stored pairs when its selected parameter changes. The second chart's line indices
 * continue after the first chart's selected lines, so the first chart must be rebuilt before the
 * second.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.LoadedData.ViewModels
{
    public class DataChartSettingsManager : BindableBase, IChartSettingsManager
    {
        /// <summary>
        /// Holds the pairs from the last LoadSettingsInfo call with a non-null list; while it is
        /// null, the update methods leave every setting unchanged.
        /// </summary>
        private DataInfo dataInfo;
        private bool settingsLoading;
        private readonly IMessenger logger;
        private const int MaxLinesOnChart = 8;
        /// <summary>
        /// Ten colours in preference order; each new line takes the first one not already shown on
        /// its own chart.
        /// </summary>
        private readonly List<Color> colorPalette;
        private ChartSettings actualSettings;

        public ChartSettings ActualSettings
        {
            get => actualSettings;
            set
            {
                // Assigning the same object again raises no change notification.
                if (actualSettings == value)
                    return;

                actualSettings = value;
                RaisePropertyChanged(nameof(ActualSettings));
            }
        }

        public DataChartSettingsManager(IMessenger logger)
        {
            this.logger = logger;
            // Gives bindings a settings object before any data is loaded.
            ActualSettings = new ChartSettings();
            colorPalette = new List<Color>();
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#C50F1F"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#CA5010"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#EAA300"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#A4CF0C"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#13A10E"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#00B294"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#0099BC"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#0063B1"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#0037DA"));
            colorPalette.Add((Color)ColorConverter.ConvertFromString("#735BC1"));
        }

        public void UpdateParameterSelectionChartOne()
        {
            // Rebuilds the first chart's lines inside ActualSettings; it does nothing before data
            // is loaded or while settingsLoading is true.
            if (dataInfo != null && !settingsLoading)
                UpdateDevicesForParameter1(ActualSettings);
        }

        public void UpdateParameterSelectionChartTwo()
        {
            // Same guard as for the first chart; only the second chart's lines are rebuilt.
            if (dataInfo != null && !settingsLoading)
                UpdateDevicesForParameter2(ActualSettings);
        }

        public void SetVisibilityOfSecondChart(bool isVisible)
        {
            // Changes the current settings object in place; a later LoadSettingsInfo publishes a
            // new ChartSettings and does not carry this value over.
            ActualSettings.IsSecondChartVisible = isVisible;
        }

        /// <summary>
        /// Creates ChartLines from the data info for the currently selected parameter on the first chart.
        /// </summary>
        public void UpdateDevicesForParameter1(ChartSettings setting)
        {
            if (setting == null)
                return;

            // With no parameter chosen for this chart, the existing lines are kept untouched.
            if (dataInfo != null && setting.SubSettingsFirstChart.Parameter != null)
            {
                // Lines are rebuilt from scratch, so selection and colour changes made on the old
                // lines are lost.
                setting.SubSettingsFirstChart.Lines.Clear();
                // ArrayIndex counts lines already marked Selected when added. Only the line for
                // pair 0 is marked in the loop, so units W, W, mW with parameter W give ArrayIndex
                // 0 and 1, while units mW, W, W give ArrayIndex 0 for both W lines.
                int tempArrayLines = 0;
                for (int i = 0; i < dataInfo.MonitoringElements.Count; i++)
                {
                    DeviceParameterPair temp = dataInfo.MonitoringElements[i];
                    // Only pairs whose unit equals the chart's unit key get a line; FileIndex
                    // keeps the pair's position in the loaded list.
                    if (temp.Unit.Equals(setting.SubSettingsFirstChart.Parameter.UnitKey))
                    {
                        string parameterName = LocalizationProvider.GetLocalizedValue(temp.Parameter);
                        // Cuts the localized name at its first '(', so "Power (W)" becomes "Power
                        // " with the trailing space kept.
                        if (parameterName.Contains("("))
                            parameterName = parameterName.Substring(0, parameterName.IndexOf('('));
                        ChartLine addition = new ChartLine()
                        {
                            DeviceParameter = temp.Device + "-" + parameterName,
                            Name = "1line" + i,
                            ArrayIndex = tempArrayLines,
                            FileIndex = i
                        };
                        //Default selection is going to be the first line that gets added
                        if (i == 0)
                        {
                            // Only pair 0 of the whole list is selected here, and only when its
                            // unit belongs to this chart.
                            addition.SetSelected = true;
                            addition.Selected = true;
                        }
                        //Default color is blue
                        Color color = Colors.Blue;
                        // Once all ten palette colours are on this chart, the eleventh line keeps
                        // the blue default.
                        foreach (Color tempColor in colorPalette)
                        {
                            bool colorAlreadyInList = false;
                            foreach (ChartLine tempLine in setting.SubSettingsFirstChart.Lines)
                            {
                                if (tempLine.LineColorCurrentlyDisplayed.Color.Equals(tempColor))
                                {
                                    colorAlreadyInList = true;
                                    break;
                                }
                            }
                            if (!colorAlreadyInList)
                            {
                                color = tempColor;
                                break;
                            }
                        }
                        //static backcupColorBrush
                        addition.LineColor = new SolidColorBrush(color);
                        //changeable brush
                        addition.LineColorCurrentlyDisplayed = new SolidColorBrush(color);
                        setting.SubSettingsFirstChart.Lines.Add(addition);
                        // This counter feeds the ArrayIndex of the next line added.
                        if (addition.Selected)
                            tempArrayLines++;
                    }
                }
                // Whatever line matched first ends up selected, so a chart with any lines always
                // has one selected, even when pair 0 has another unit.
                if (setting.SubSettingsFirstChart.Lines.Count > 0)
                {
                    setting.SubSettingsFirstChart.Lines[0].SetSelected = true;
                    setting.SubSettingsFirstChart.Lines[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Creates ChartLines from the data info for the currently selected parameter on the second chart.
        /// </summary>
        public void UpdateDevicesForParameter2(ChartSettings setting)
        {
            if (setting == null)
                return;

            if (dataInfo != null && setting.SubSettingsSecondChart.Parameter != null)
            {
                setting.SubSettingsSecondChart.Lines.Clear();
                int tempLines = 0;
                // Starts this chart's indices after the first chart's selected lines. With units
                // W, W, mW, the first chart has one selected line, so the mW line gets ArrayIndex
                // 1.
                foreach (ChartLine line in setting.SubSettingsFirstChart.Lines)
                {
                    if (line.Selected)
                        tempLines++;
                }
                for (int i = 0; i < dataInfo.MonitoringElements.Count; i++)
                {
                    DeviceParameterPair temp = dataInfo.MonitoringElements[i];
                    // Same unit filter as the first chart; pair 0 is selected in the loop only if
                    // it shares this chart's unit.
                    if (temp.Unit.Equals(setting.SubSettingsSecondChart.Parameter.UnitKey))
                    {
                        string parameterName = LocalizationProvider.GetLocalizedValue(temp.Parameter);
                        if (parameterName.Contains("("))
                            parameterName = parameterName.Substring(0, parameterName.IndexOf('('));
                        ChartLine addition = new ChartLine()
                        {
                            DeviceParameter = temp.Device + "-" + parameterName,
                            Name = "2line" + i,
                            ArrayIndex = tempLines,
                            FileIndex = i
                        };
                        //Default selection is going to be the first line that gets added
                        if (i == 0)
                        {
                            addition.SetSelected = true;
                            addition.Selected = true;
                        }
                        //Default color is blue
                        Color color = Colors.Blue;
                        //Get the color from the palette that is not already used on this chart
                        foreach (Color tempColor in colorPalette)
                        {
                            bool colorAlreadyInList = false;
                            foreach (ChartLine tempLine in setting.SubSettingsSecondChart.Lines)
                            {
                                if (tempLine.LineColorCurrentlyDisplayed.Color.Equals(tempColor))
                                {
                                    colorAlreadyInList = true;
                                    break;
                                }
                            }
                            if (!colorAlreadyInList)
                            {
                                color = tempColor;
                                break;
                            }
                        }
                        //static backcupColorBrush
                        addition.LineColor = new SolidColorBrush(color);
                        //changeable brush
                        addition.LineColorCurrentlyDisplayed = new SolidColorBrush(color);
                        setting.SubSettingsSecondChart.Lines.Add(addition);
                        // Only the line for pair 0 can be selected at this point, so at most one
                        // increment happens inside the loop.
                        if (addition.Selected)
                            tempLines++;
                    }
                }
                // Guarantees a selected line on this chart whenever it has lines.
                if (setting.SubSettingsSecondChart.Lines.Count > 0)
                {
                    setting.SubSettingsSecondChart.Lines[0].SetSelected = true;
                    setting.SubSettingsSecondChart.Lines[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Load a list of device /parameter pairs. Pairs with the same unit will be merged to a displayable parameter and the list for device chart lines will be initialised.
        /// </summary>
        public ChartSettings LoadSettingsInfo(List<DeviceParameterPair> info)
        {
            if (info != null)
            {
                // Creates a new DataInfo on each load; its list is separate from the caller's but
                // holds the same pair objects.
                dataInfo = new DataInfo();
                foreach (DeviceParameterPair temp in info)
                {
                    dataInfo.MonitoringElements.Add(temp);
                }
                var newSettings = new ChartSettings();
                // Ensures the parameter list holds only units from this load.
                newSettings.Parameters.Clear();
                for (int i = 0; i < info.Count; i++)
                {
                    var pair = info[i];
                    bool unitInList = false;
                    // A linear search by unit key keeps units in first-seen order and skips
                    // repeated units.
                    for (int j = 0; j < newSettings.Parameters.Count; j++)
                    {
                        if (newSettings.Parameters[j].UnitKey.Equals(pair.Unit))
                        {
                            unitInList = true;
                            break;
                        }
                    }
                    if (!unitInList)
                    {
                        // A unit the device manager reports as empty is shown as "Param";
                        // otherwise its localized text is used.
                        string unit = DeviceManager.GetSupportedUnit(pair.DeviceClass, pair.Unit);
                        unit = unit == string.Empty ? "Param" : LocalizationProvider.GetLocalizedValue(unit);
                        DisplayString newParameter = new DisplayString
                        {
                            UnitKey = string.Copy(pair.Unit),
                            UnitName = unit,
                            DisplayUnit = unit,
                        };
                        // A name that does not already contain the key gets it appended, e.g.
                        // "Power" with key "mW" becomes "Power (mW)".
                        if (!newParameter.DisplayUnit.Contains(pair.Unit))
                            newParameter.DisplayUnit = newParameter.UnitName + " (" + pair.Unit + ")";
                        newSettings.Parameters.Add(newParameter);
                    }
                }
                // With a single unit both charts show it; with none, neither parameter is assigned
                // here.
                if (newSettings.Parameters.Count == 1)
                {
                    newSettings.SubSettingsFirstChart.Parameter = newSettings.Parameters[0];
                    newSettings.SubSettingsSecondChart.Parameter = newSettings.Parameters[0];
                }
                else if (newSettings.Parameters.Count > 1)
                {
                    newSettings.SubSettingsFirstChart.Parameter = newSettings.Parameters[0];
                    // With two or more units, the charts start on the first two distinct units in
                    // load order.
                    newSettings.SubSettingsSecondChart.Parameter = newSettings.Parameters[1];
                }

                // This order matters, because the second chart's indices are counted from the
                // first chart's selected lines.
                UpdateDevicesForParameter1(newSettings);
                UpdateDevicesForParameter2(newSettings);

                // The settings are published only after they are fully built, so bindings never
                // see a half-filled object.
                ActualSettings = newSettings;
            }
            // With a null list, nothing changes and the previous settings are returned.
            return actualSettings;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Prism.Events;
using Prism.Mvvm;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;

using Color = System.Windows.Media.Color;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// Specialized version of the BaseSettings class for settings of the live chart.
    /// </summary>
    [Serializable]
    public class LiveChartSettings : BaseSettings
    {
        public bool ActivateLegend { get; set; }
        public bool ActivateMarker { get; set; }
    }

    /// <summary>
    /// Class for the management of the settings, used by the live chart.
    /// </summary>
    public class LiveChartSettingsManager : BindableBase, IChartSettingsManager
    {
        /// <summary>
        /// Event subscription manager of prism.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Logtool of Monitoring
        /// </summary>
        private readonly IMessenger logger;

        /// <summary>
        /// List of color that are provided for the lines.
        /// </summary>
        private readonly List<Color> colorPalette;

        /// <summary>
        /// List of all selected items for quick access.
        /// </summary>
        private readonly List<Color> selectedColors;

        /// <summary>
        /// Defines how many lines on the chart will be displayed before they are removed
        /// </summary>
        private const int MaxLinesOnChart = 8;

        /// <summary>
        /// Is set true, if currently settings are loaded.
        /// </summary>
        private bool settingsLoading;

        /// <summary>
        /// The monitoring information that shall be displayed.
        /// </summary>
        private MonitoringInfo monitoringInfo;

        /// <summary>
        /// Get or set the actual chart settings.
        /// </summary>
        public ChartSettings ActualSettings
        {
            get => actualSettings;
            set
            {
                if (actualSettings == value)
                    return;

                // The equality check means reassigning the same instance raises no
                // PropertyChanged, so bound views refresh only when a different settings object is
                // set.
                actualSettings = value;
                RaisePropertyChanged(nameof(ActualSettings));
            }
        }

        /// <summary>
        /// The actual settings used for the display of the chart.
        /// </summary>
        private ChartSettings actualSettings;

        /// <summary>
        /// Constructor of the chart settings manager using dependency injection.
        /// </summary>
        /// <param name="eventAggregator">Event subscription manager of prism</param>
        /// <param name="logger">Logtool of Monitoring</param>
        public LiveChartSettingsManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            // Raise exceptions, if there are no valid object available.
            if (eventAggregator == null)
            {
                // The single string argument is taken as the parameter name, so the message text
                // ends up in ParamName rather than Message.
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("Logger parameter has no valid object.");
            }

            this.eventAggregator = eventAggregator;
            this.logger = logger;

            // Create the subscription for the StartLtmEvent and connect a function to it.
            StartDataLoggingEvent startLtmEvent = eventAggregator.GetEvent<StartDataLoggingEvent>();
            // The null-conditional means a missing event leaves the manager without updates;
            // ActualSettings then stays an empty ChartSettings until something else replaces it.
            startLtmEvent?.Subscribe(StartLtmEventMethod);

            // Create the instance of the settings that are actually available.
            ActualSettings = new ChartSettings();

            // Create the lists.
            colorPalette = new List<Color>();
            // Ten palette colours are tried in this order; a line takes the first one not already
            // shown on the same panel, so the order decides which colours appear first.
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

            selectedColors = new List<Color>();
        }

        public void UpdateParameterSelectionChartOne()
        {
            // While StartLtmEventMethod swaps in new settings, bindings may report a parameter
            // change; the flag stops that from rebuilding lines that were just built and merged.
            if (monitoringInfo != null && !settingsLoading) // To avoid changing while loading settings
            {
                UpdateDevicesForParameter1(ActualSettings);
            }
        }

        public void UpdateParameterSelectionChartTwo()
        {
            if (monitoringInfo != null && !settingsLoading) // To avoid changing while loading settings
            {
                UpdateDevicesForParameter2(ActualSettings);
            }
        }

        public void SetVisibilityOfSecondChart(bool isVisible)
        {
            // This writes straight to the current settings object and raises no change
            // notification here and no ChartSettingsChanged event.
            ActualSettings.IsSecondChartVisible = isVisible;
        }

        /// <summary>
        /// Updates the lines of the chart according to the chosen options in the parameter selection of the chart (first line).
        /// </summary>
        /// <param name="setting">The chart settings.</param>
        public void UpdateDevicesForParameter1(ChartSettings setting)
        {
            if (setting == null) return;

            // Only, if the monitoring information has already been loaded.
            if (monitoringInfo != null && setting.SubSettingsFirstChart.Parameter != null)
            {
                // Remove all old lines
                setting.SubSettingsFirstChart.Lines.Clear();
                
                // Running index for the list
                int runningIndex = 0;

                // Create the new lines, depending on the selected parameter.
                for (int i = 0; i < monitoringInfo.MonitoringElements.Count; i++)
                {
                    // The loop index i is the element's position in MonitoringElements and becomes
                    // FileIndex, so it must follow the same order as the logged file columns.
                    DeviceParameterPair monitoringElement = monitoringInfo.MonitoringElements[i];

                    // Lines are grouped by unit, not by parameter name, so every device measuring
                    // this panel's unit gets a line.
                    if (monitoringElement.Unit.Equals(setting.SubSettingsFirstChart.Parameter.UnitKey))
                    {
                        // Find an unselected color, if possible. If there are no unused colors, the default color is used.
                        Color color = Colors.Blue; // Default color

                        // Add a new line

                        string localizedParameter = LocalizationProvider.GetLocalizedValue(monitoringElement.Parameter);
                        // Cutting at the bracket keeps "Name (x)" as "Name " with its trailing
                        // space. A string starting with "(" becomes empty.
                        if (localizedParameter.Contains("(")) // Takes only the part until the bracket. For Power detectors, this part of the name contains the wavelength and is to long.
                        {
                            localizedParameter = localizedParameter.Substring(0, localizedParameter.IndexOf('('));
                        }

                        ChartLine newLine = new ChartLine
                        {
                            DeviceParameter = monitoringElement.Device + "-" + localizedParameter,
                            Name = "1line" + i.ToString(),
                            ArrayIndex = runningIndex,
                            FileIndex = i
                        };

                        // Only element 0 of the whole list is preselected here, so if it has a
                        // different unit no line is selected until the check after the loop.
                        if (i == 0) // Default value to have a line.
                        {
                            newLine.SetSelected = true;
                            newLine.Selected = true;
                        }



                        // Find one unselected color, if possible.
                        foreach (Color col in colorPalette)
                        {
                            bool colorSelected = false;

                            // Only lines already added to this panel are checked, so both panels
                            // draw from the full palette independently. With more than ten
                            // matching devices, every later line falls back to blue.
                            foreach (var line in setting.SubSettingsFirstChart.Lines)
                            {
                                if (line.LineColorCurrentlyDisplayed.Color.Equals(col))
                                {
                                    colorSelected = true;
                                    break;
                                }
                            }

                            if (!colorSelected) // This color is selected the first time
                            {
                                color = col;
                                break;
                            }
                        }

                        newLine.LineColor = new SolidColorBrush(color);
                        newLine.LineColorCurrentlyDisplayed = new SolidColorBrush(color);

                        // Add a new line 
                        setting.SubSettingsFirstChart.Lines.Add(newLine);

                        // The running index of the file in a list has to be incremented, if the line is selected. If the line is deselected, do not increment.
                        if (newLine.Selected)
                        {
                            // ArrayIndex counts only selected lines before this one. Example:
                            // lines for elements 0, 2 and 5 where only element 0 is selected get
                            // ArrayIndex 0, 1, 1.
                            runningIndex++;
                        }
                    }
                }

                // Just a last check: If no parameter of the first chart is selected initially, the first selection will not work due to miss-indexing. Therefore, select the first element as well.
                if (setting.SubSettingsFirstChart.Lines.Count > 0)
                {
                    // Selecting the first line after the loop does not recompute ArrayIndex values
                    // already given to later lines.
                    setting.SubSettingsFirstChart.Lines[0].SetSelected = true;
                    setting.SubSettingsFirstChart.Lines[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Updates the lines of the chart according to the chosen options in the parameter selection of the chart (second line).
        /// </summary>
        /// <param name="setting">The chart settings.</param>
        public void UpdateDevicesForParameter2(ChartSettings setting)
        {
            if (setting == null) return;

            // Only, if the monitoring information has already been loaded.
            if (monitoringInfo != null && setting.SubSettingsSecondChart.Parameter != null)
            {
                // Remove all old lines
                setting.SubSettingsSecondChart.Lines.Clear();

                // Running index for the list
                int runningIndex = 0;
                // The second panel's ArrayIndex values continue after the selected lines of the
                // first panel, so the first panel must be built before this one. Example: two
                // selected lines on panel one make this panel start at 2.
                foreach (var line in setting.SubSettingsFirstChart.Lines)
                {
                    if (line.Selected)
                        runningIndex++;
                }
                
                // Create the new lines, depending on the selected parameter.
                for (int i = 0; i < monitoringInfo.MonitoringElements.Count; i++)
                {
                    DeviceParameterPair monitoringElement = monitoringInfo.MonitoringElements[i];

                    if (monitoringElement.Unit.Equals(setting.SubSettingsSecondChart.Parameter.UnitKey))
                    {
                        // Find an unselected color, if possible. If there are no unused colors, the default color is used.
                        Color color = Colors.Blue; // Default color

                        // Add a new line

                        // The same code like above.
                        string localizedParameter = LocalizationProvider.GetLocalizedValue(monitoringElement.Parameter);
                        if (localizedParameter.Contains(
                                "(")) // Takes only the part until the bracket. For Power detectors, this part of the name contains the wavelength and is to long.
                        {
                            localizedParameter = localizedParameter.Substring(0, localizedParameter.IndexOf('('));
                        }

                        ChartLine newLine = new ChartLine
                        {
                            DeviceParameter = monitoringElement.Device + "-" + localizedParameter,
                            Name = "2line" + i.ToString(),
                            ArrayIndex = runningIndex,
                            FileIndex = i
                        };

                        if (i == 0) // Default value to have a line.
                        {
                            newLine.SetSelected = true;
                            newLine.Selected = true;
                        }

                        // Find one unselected color, if possible.
                        foreach (Color col in colorPalette)
                        {
                            bool colorSelected = false;
                            
                            foreach (var line in setting.SubSettingsSecondChart.Lines)
                            {
                                if (line.LineColorCurrentlyDisplayed.Color.Equals(col))
                                {
                                    colorSelected = true;
                                    break;
                                }
                            }

                            if (!colorSelected) // This color is selected the first time
                            {
                                color = col;
                                break;
                            }
                        }

                        newLine.LineColor = new SolidColorBrush(color);
                        newLine.LineColorCurrentlyDisplayed = new SolidColorBrush(color);

                        // Add a new line 
                        setting.SubSettingsSecondChart.Lines.Add(newLine);

                        // The running index of the file in a list has to be incremented, if the line is selected. If the line is deselected, do not increment.
                        if (newLine.Selected)
                        {
                            runningIndex++;
                        }
                    }
                }

                // Just a last check: If no parameter of the first chart is selected initially, the first selection will not work due to miss-indexing. Therefore, select the first element as well.
                if (setting.SubSettingsSecondChart.Lines.Count > 0)
                {
                    setting.SubSettingsSecondChart.Lines[0].SetSelected = true;
                    setting.SubSettingsSecondChart.Lines[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Handles the event StartLtmEvent and updates all necessary values.
        /// </summary>
        /// <param name="message">Contains the events values.</param>
        public void StartLtmEventMethod(Tuple<object, string, string, bool, double> message)
        {
            // Check the message value.
            if (message.Item1 == null) return;
            // Item2 is only checked for null; its value is not used below.
            if (message.Item2 == null) return;

            // Get the monitoring information
            MonitoringInfo info = message.Item1 as MonitoringInfo;

            // Create the monitoring information.
            monitoringInfo = new MonitoringInfo(info);

            // Create a new instance of relevant data.
            ChartSettings settings = new ChartSettings();

            // Add the relevant data to the new instance.
            // Add the path.
            settings.Path = monitoringInfo.FolderPath;

            // Create the list of scan parameters from the monitoring information.
            settings.Parameters.Clear();

            for (int i = 0; i < monitoringInfo.MonitoringElements.Count; i++)
            {
                DeviceParameterPair monitoringElement = monitoringInfo.MonitoringElements[i];
                bool isAlreadyInList = false;

                for (int j = 0; j < settings.Parameters.Count; j++)
                {
                    if (settings.Parameters[j].UnitKey.Equals(monitoringElement.Unit))
                    {
                        isAlreadyInList = true;
                        break;
                    }
                }

                // Add the parameter only, if it is not allready in the list.
                if (!isAlreadyInList)
                {
                    // An empty result from GetSupportedUnit makes the display text "Param".
                    string deviceUnit = DeviceManager.GetSupportedUnit(monitoringElement.DeviceClass, monitoringElement.Unit); // Get the localized base class unit name string to show.

                    DisplayString parameter = new DisplayString
                    {
                        UnitKey = string.Copy(monitoringElement.Unit),
                        UnitName = deviceUnit,
                        DisplayUnit = deviceUnit == string.Empty ? "Param" : LocalizationProvider.GetLocalizedValue(deviceUnit)
                    };

                    // If the display text lacks the raw unit key, it is replaced by the base unit
                    // name plus the key in brackets, e.g. "Power (W)" style text built from
                    // UnitName and Unit.
                    if (!parameter.DisplayUnit.Contains(monitoringElement.Unit))
                    {
                        parameter.DisplayUnit = parameter.UnitName + " (" + monitoringElement.Unit + ")";
                    }

                    settings.Parameters.Add(parameter);
                }
            }

            // Choose the right parameter for the chart setting depending on the selection on other parts of the system and che number of chart units.
            if (settings.Parameters.Count == 1) // Only one unit ... select it initially
            {
                // With one unit, both panels show the same unit.
                settings.SubSettingsFirstChart.Parameter = settings.Parameters[0];
                settings.SubSettingsSecondChart.Parameter = settings.Parameters[0];
            }
            else if (settings.Parameters.Count > 1) // Multiple units, select the right ones
            {
                int firstIndex = 0;
                // Without earlier choices, the first two distinct units go to panels one and two
                // in order of first appearance.
                int secondIndex = 1;

                // Earlier unit choices are kept only when both panels had one. If a unit is no
                // longer logged, that panel keeps its default index.
                if (ActualSettings?.SubSettingsFirstChart?.Parameter != null)
                {
                    if (ActualSettings?.SubSettingsSecondChart?.Parameter != null)
                    {
                        for (int i = 0; i < settings.Parameters.Count; i++)
                        {
                            if (settings.Parameters[i].UnitKey.Equals(ActualSettings.SubSettingsFirstChart.Parameter.UnitKey))
                            {
                                firstIndex = i;
                            }

                            if (settings.Parameters[i].UnitKey.Equals(ActualSettings.SubSettingsSecondChart.Parameter.UnitKey))
                            {
                                secondIndex = i;
                            }
                        }
                    }
                }
                settings.SubSettingsFirstChart.Parameter = settings.Parameters[firstIndex];
                settings.SubSettingsSecondChart.Parameter = settings.Parameters[secondIndex];
            }

            // Update both charts.
            if (ActualSettings != null)
            {
                // Visibility is copied before the lines are rebuilt so the announced settings keep
                // the user's panel layout.
                settings.IsSecondChartVisible = ActualSettings.IsSecondChartVisible;

                UpdateDevicesForParameter1(settings);
                UpdateDevicesForParameter2(settings);

                // Copy selection state and color from old settings
                foreach (var oldLine in ActualSettings.SubSettingsFirstChart.Lines)
                {
                    foreach (var line in settings.SubSettingsFirstChart.Lines)
                    {
                        // Lines are matched by the "device-parameter" text. A match copies
                        // SetSelected into Selected, so the last explicit choice wins over the
                        // defaults set while building. ArrayIndex is not recomputed afterwards.
                        if (oldLine.DeviceParameter.Equals(line.DeviceParameter))
                        {
                            line.Selected = oldLine.SetSelected;
                            line.SetSelected = oldLine.SetSelected;
                            // New brushes are made from the old colour so the new settings share
                            // no brush objects with the old ones.
                            line.LineColor = new SolidColorBrush(oldLine.LineColor.Color);
                            line.LineColorCurrentlyDisplayed = new SolidColorBrush(oldLine.LineColor.Color);
                        }
                    }
                }

                foreach (var oldLine in ActualSettings.SubSettingsSecondChart.Lines)
                {
                    foreach (var line in settings.SubSettingsSecondChart.Lines)
                    {
                        if (oldLine.DeviceParameter.Equals(line.DeviceParameter))
                        {
                            line.Selected = oldLine.SetSelected;
                            line.SetSelected = oldLine.SetSelected;
                            line.LineColor = new SolidColorBrush(oldLine.LineColor.Color);
                            line.LineColorCurrentlyDisplayed = new SolidColorBrush(oldLine.LineColor.Color);
                        }
                    }
                }
            }
            else
            {
                UpdateDevicesForParameter1(settings);
                UpdateDevicesForParameter2(settings);
            }

            // Set the new settings.
            settingsLoading = true;
            // The flag stays set only during this assignment, which is when bindings react to the
            // new settings.
            ActualSettings = settings;
            settingsLoading = false;

            // The false in the tuple is sent along with the new settings object to subscribers of
            // ChartSettingsChanged.
            eventAggregator.GetEvent<ChartSettingsChanged>().Publish(new Tuple<object, bool>(settings, false));
        }
    }
}

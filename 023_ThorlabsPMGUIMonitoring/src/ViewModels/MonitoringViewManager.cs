/*
 * Keeps a bindable table of selected device readings in step with the look-up table that
 * InformationManager supplies. A 125 ms DispatcherTimer refreshes each row's values and labels and
 * refits the four column widths to WindowWidth. Event-aggregator events rebuild the rows from
 * ActualMonitoringInfo.MonitoringElements, add or remove selections, rename devices, and load or
 * save per-row font sizes through one DisplayMeasurementSettings instance. Edits flow both ways:
 * rows are rebuilt from the selection, and UpdateTableData writes rows back into it.
 * SaveTableDataSnapshot must run before SaveTableDataSnapshotToCSVFile, because the export reads
 * only Snapshot and never the live table.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Contracts;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;
using Thorlabs.PMGUI.SharedResources.Converters;
using Prism.Events;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Threading;
using System.Globalization;
using System.ComponentModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Controls;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// View model for the monitoring table; every bindable property raises PropertyChanged only
    /// when the new value differs from the stored one.
    /// </summary>
    public class MonitoringViewManager : BindableBase
    {

        #region Variables

        /// <summary>
        /// Source of the live look-up table and of per-device information; read by the timer, by
        /// rebuilds, by the snapshot and by the CSV export.
        /// </summary>
        private readonly InformationManager informationManager;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Receives exception text from the timer tick and from the snapshot, which otherwise fail
        /// silently.
        /// </summary>
        private readonly IMessenger logger;
        /// <summary>
        /// RemakeDisplayMeasurements stops this timer while it clears and refills
        /// DisplayedMeasurements, then restarts it.
        /// </summary>
        private readonly DispatcherTimer timer;

        /// <summary>
        /// The one settings object this class publishes for loading and saving; ApplyNewSettings
        /// and SaveSettings refill its MeasurementsToDisplay list in place instead of replacing the
        /// object.
        /// </summary>
        private DisplayMeasurementSettings settings;

        private MonitoringInfo actualMonitoringInfo;

        /// <summary>
        /// Formats converted values and engineering fallbacks; only de-DE or en-US is ever chosen,
        /// so any other UI language gets a point as decimal separator.
        /// </summary>
        private CultureInfo actualCulture = new CultureInfo("en-US", false);

        /// <summary>
        /// Default 40 with font size 14 matches TextSize.Normal in Resize.
        /// </summary>
        private double lineHeight = 40;

        public double LineHeight { get { return lineHeight; } set { if (lineHeight == value) { return; } lineHeight = value; RaisePropertyChanged("LineHeight"); } }

        private double fontSize = 14;
        public double FontSize { get { return fontSize; } set { if (fontSize == value) { return; } fontSize = value; RaisePropertyChanged("FontSize"); } }

        /// <summary>
        /// Stays null until a MonitoringChange payload arrives or DisplayMeasurementChangedMethod
        /// creates one; the rebuild paths test it before doing anything.
        /// </summary>
        public MonitoringInfo ActualMonitoringInfo { get { return actualMonitoringInfo; } set { if (actualMonitoringInfo == value) { return; } actualMonitoringInfo = value; RaisePropertyChanged("ActualMonitoringInfo"); } }

        /// <summary>
        /// The four column widths are rewritten by HandlePossibleTableResize on every tick once
        /// WindowWidth is above zero.
        /// </summary>
        private GridLength widthColumnOne;
        public GridLength WidthColumnOne { get { return widthColumnOne; } set { if (widthColumnOne == value) { return; } widthColumnOne = value; RaisePropertyChanged("WidthColumnOne"); } }

        private GridLength widthColumnTwo;
        public GridLength WidthColumnTwo { get { return widthColumnTwo; } set { if (widthColumnTwo == value) { return; } widthColumnTwo = value; RaisePropertyChanged("WidthColumnTwo"); } }

        private GridLength widthColumnThree;
        public GridLength WidthColumnThree { get { return widthColumnThree; } set { if (widthColumnThree == value) { return; } widthColumnThree = value; RaisePropertyChanged("WidthColumnThree"); } }

        private GridLength widthColumnFour;
        public GridLength WidthColumnFour { get { return widthColumnFour; } set { if (widthColumnFour == value) { return; } widthColumnFour = value; RaisePropertyChanged("WidthColumnFour"); } }

        /// <summary>
        /// Set from the view; while it stays at its default of zero, the resize logic does nothing.
        /// </summary>
        private double windowWidth;
        public double WindowWidth { get { return windowWidth; } set { if (windowWidth == value) { return; } windowWidth = value; RaisePropertyChanged("WindowWidth"); } }

        /// <summary>
        /// Upper bounds for the columns, recomputed each tick from the window width minus the other
        /// three columns.
        /// </summary>
        private double maxWidthColumnOne;
        public double MaxWidthColumnOne { get { return maxWidthColumnOne; } set { if (maxWidthColumnOne == value) { return; } maxWidthColumnOne = value; RaisePropertyChanged("MaxWidthColumnOne"); } }

        private double maxWidthColumnTwo;
        public double MaxWidthColumnTwo { get { return maxWidthColumnTwo; } set { if (maxWidthColumnTwo == value) { return; } maxWidthColumnTwo = value; RaisePropertyChanged("MaxWidthColumnTwo"); } }

        private double maxWidthColumnThree;
        public double MaxWidthColumnThree { get { return maxWidthColumnThree; } set { if (maxWidthColumnThree == value) { return; } maxWidthColumnThree = value; RaisePropertyChanged("MaxWidthColumnThree"); } }

        private double maxWidthColumnFour;
        public double MaxWidthColumnFour { get { return maxWidthColumnFour; } set { if (maxWidthColumnFour == value) { return; } maxWidthColumnFour = value; RaisePropertyChanged("MaxWidthColumnFour"); } }

        /// <summary>
        /// Floor for every column; when the space left for a column falls below it, that column is
        /// forced to exactly this width.
        /// </summary>
        private double minColumnWidth = 50;
        public double MinColumnWidth { get { return minColumnWidth; } set { if (minColumnWidth == value) { return; } minColumnWidth = value; RaisePropertyChanged("MinColumnWidth"); } }

        /// <summary>
        /// Only stored and announced here; each tick fills both the raw and the engineering value
        /// strings whatever this flag holds.
        /// </summary>
        private bool isEngineeringNotation;
        public bool IsEngineeringNotation { get { return isEngineeringNotation; } set { if (isEngineeringNotation == value) { return; } isEngineeringNotation = value; RaisePropertyChanged("IsEngineeringNotation"); } }

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Subscriptions are registered before UpdateSettingRequest is published, so a synchronous
        /// reply that arrives through UpdateSettings reaches UpdateManagerSettings. The timer
        /// starts before the default widths are set, but its first tick cannot run before the
        /// constructor returns.
        /// </summary>
        public MonitoringViewManager(InformationManager informationManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            if (informationManager == null)
            { throw new ArgumentNullException("InformationManager parameter has no valid object."); }
            if (eventAggregator == null)
            { throw new ArgumentNullException("EventAggregator parameter has no valid object."); }
            if (logger == null)
            { throw new ArgumentNullException("Logger parameter has no valid object."); }

            this.informationManager = informationManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            this.settings = new DisplayMeasurementSettings();
            // Produces the type's full name, a comma, then the assembly's simple name, with no
            // space between them.
            this.settings.FullClassNameWithDll = typeof(DisplayMeasurementSettings).ToString() + "," + typeof(DisplayMeasurementSettings).Assembly.GetName().Name;
            this.settings.UniqueIdentifier = "None";

            // Both collections exist before any handler is subscribed, because every handler reads
            // DisplayedMeasurements.
            DisplayedMeasurements = new ObservableCollection<DisplayedMeasurement>();
            Snapshot = new List<DisplayedMeasurement>();

            //Register monitoring parameter type (power meter, ratio meter...) change event handler
            this.eventAggregator.GetEvent<MonitoringChange>()?.Subscribe(MonitoringChangeMethod);
            //Handle for information container changed event
            this.eventAggregator.GetEvent<InformationChanged>()?.Subscribe(InformationChangedMethod);
            //Register display measurement change event handler
            this.eventAggregator.GetEvent<DisplayMeasurementChanged>()?.Subscribe(DisplayMeasurementChangedMethod);
            //Register display device name color change event handler
            this.eventAggregator.GetEvent<DeviceCustomNameColorChanged>()?.Subscribe(DeviceCustomNameChangedMethod);
            //Register event that indicate update display settings
            this.eventAggregator.GetEvent<UpdateSettings>()?.Subscribe(UpdateManagerSettings);
            //Register event that indicate that main view has been created
            this.eventAggregator.GetEvent<ReadyWithDisplayMonitoringSettings>()?.Subscribe(ReadyWidthDisplay);
            //Register event for application closing
            this.eventAggregator.GetEvent<CloseApplication>()?.Subscribe(CloseEvent);

            // Any property change on the localization engine relabels all rows and re-picks
            // actualCulture.
            LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
            this.eventAggregator.GetEvent<UpdateSettingRequest>().Publish(settings);
            // Exact name comparison: only "de-DE" selects German formatting; a language such as
            // "de-AT" falls back to en-US.
            actualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);

            timer = new DispatcherTimer();
            timer.Tick += DispatcherTimerTick;
            // 125 ms gives eight refreshes per second.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 125); 
            timer.Start();

            //Default values
            MaxWidthColumnOne = 180;
            MaxWidthColumnTwo = 140;
            MaxWidthColumnThree = 120;
            MaxWidthColumnFour = 80;
            // These start widths sum to 480; the first resize pass trims or widens them to fit the
            // window.
            WidthColumnOne = new GridLength(160);
            WidthColumnTwo = new GridLength(120);
            WidthColumnThree = new GridLength(120);
            WidthColumnFour = new GridLength(80);
        }

        /// <summary>
        /// Each tick fetches the look-up table and matches every displayed row to the first entry
        /// with the same device and parameter name. It refreshes mode, label, the three value
        /// strings and units, then refits the columns. The inner catch drops matching errors
        /// without logging, so the resize step still runs; anything else is logged by the outer
        /// catch.
        /// </summary>
        public void DispatcherTimerTick(Object sender, EventArgs e)
        {
            try
            {
                List<LookUpTableItem> measurements = informationManager.GetLookUpTable();

                // No table means the whole tick is skipped, including the resize.
                if (measurements == null)
                {
                    return;
                }

                // Set when any label was rebuilt, so InformationNamesChanged is published at most
                // once per tick, carrying the whole table.
                bool informationNamesChanged = false;

                try
                {
                    for (int i = 0; i < DisplayedMeasurements.Count; i++)
                    {
                        for (int j = 0; j < measurements.Count; j++)
                        {
                            if ((DisplayedMeasurements[i].DeviceName.Equals(measurements[j].DeviceName)) && 
                                (DisplayedMeasurements[i].ParameterName.Equals(measurements[j].ParameterName)))
                            {
                                // Null modes become "" on both sides, so the Equals comparison
                                // below has an object to call on and null matches empty.
                                if(String.IsNullOrEmpty(DisplayedMeasurements[i].DeviceMode))
                                    DisplayedMeasurements[i].DeviceMode = "";
                                if (string.IsNullOrEmpty(measurements[j].DeviceMode))
                                    measurements[j].DeviceMode = "";

                                // Relabels when the mode changed, or when a label contains "CH"
                                // but index 3 is not a space. For example, "CH1X" has 'X' at index
                                // 3, so it is rebuilt; "CH1 X" is left alone.
                                if (!DisplayedMeasurements[i].DeviceMode.Equals(measurements[j].DeviceMode) ||
                                    (DisplayedMeasurements[i].DisplayParameterName.Contains("CH") && (DisplayedMeasurements[i].DisplayParameterName[3] != ' ')))
                                {
                                    DisplayedMeasurements[i].DeviceMode = measurements[j].DeviceMode;

                                    string parameterName = measurements[j].ParameterName;

                                    // The first three characters are kept as a channel prefix, and
                                    // only the rest is localized with the mode in front. With
                                    // ParameterName "CH2X" and mode "M", the label becomes "CH2 "
                                    // plus the localized value for "MX".
                                    if (parameterName.Contains("CH"))
                                    {
                                        parameterName = parameterName.Substring(3);
                                        string channel = measurements[j].ParameterName.Substring(0, 3);
                                        DisplayedMeasurements[i].DisplayParameterName = channel + " " + LocalizationProvider.GetLocalizedValue(measurements[j].DeviceMode + parameterName);
                                    }
                                    else
                                    {
                                        DisplayedMeasurements[i].DisplayParameterName = LocalizationProvider.GetLocalizedValue(measurements[j].DeviceMode + parameterName);
                                    }

                                    informationNamesChanged = true;
                                }

                                // G2 keeps two significant digits under the thread culture:
                                // 0.012345 gives "0.012", and 12345 gives "1.2E+04".
                                DisplayedMeasurements[i].MeasurementValueRaw = measurements[j].RawValue.ToString("G2");
                                // Three decimals of an exponent that is a multiple of three, for
                                // example 12345 gives "12.345E+03".
                                DisplayedMeasurements[i].MeasurementValueEngineering = FormatDoubleIntoEngineeringNotation(measurements[j].RawValue, 3);
                                // "0.000" has no group separator, so 1234.5 gives "1234.500" in
                                // en-US and "1234,500" in de-DE; infinite values are then mapped
                                // by OutOfRangeConverter.
                                DisplayedMeasurements[i].MeasurementValue = OutOfRangeConverter.InfinityToOutOfRange(measurements[j].ConvertedValue.ToString("0.000", actualCulture));
                                DisplayedMeasurements[i].Unit = measurements[j].Unit;
                                DisplayedMeasurements[i].ConvertedUnit = measurements[j].ConvertedUnit;

                                // Stops at the first table entry for this device and parameter;
                                // any later duplicates are ignored.
                                break;
                            }
                        }
                    }
                }
                catch (Exception) 
                {
                }

                if (informationNamesChanged)
                    eventAggregator.GetEvent<InformationNamesChanged>().Publish(measurements);


                // Runs on every tick, so a change to WindowWidth is applied within about 125 ms.
                HandlePossibleTableResize();
            }
            catch(Exception exp)
            {
                logger.SaveOnLogfile("Error on monitoring view manager dispatcher : " + exp.ToString());
            }
        }
            
        #endregion Constructors


        #region Events

        /// <summary>
        /// Payloads of any other type are ignored; a new selection always triggers a rebuild from a
        /// freshly fetched table.
        /// </summary>
        public void MonitoringChangeMethod(object monitoringChange)
        {
            if (monitoringChange != null)
            {
                if(monitoringChange is MonitoringInfo)
                {
                    ActualMonitoringInfo = monitoringChange as MonitoringInfo;
                    RemakeDisplayMeasurements(informationManager.GetLookUpTable());
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows in MonitoringElements order, one per element that has a matching table
        /// entry. Elements without a match are collected and then removed from the selection,
        /// unless the selection is blocked. If either the selection or the table is null, the
        /// method leaves everything, including the timer, untouched.
        /// </summary>
        public void RemakeDisplayMeasurements(List<LookUpTableItem> information)
        {
            if (ActualMonitoringInfo != null && information != null)
            {
                timer.Stop();
                DisplayedMeasurements.Clear();

                List<LookUpTableItem> measurements = information;
                List<Tuple<string, string>> removedMonitoringElements = new List<Tuple<string, string>>();

                for (int i = 0; i < ActualMonitoringInfo.MonitoringElements.Count; i++)
                {
                    DeviceParameterPair en = ActualMonitoringInfo.MonitoringElements[i];
                    bool hasFound = false;

                    for (int j = 0; j < measurements.Count; j++)
                    {
                        if (en.Device.Equals(measurements[j].DeviceName) && en.Parameter.Equals(measurements[j].ParameterName))
                        {
                            // The label is localized here without splitting off a channel prefix;
                            // if the result contains "CH" without a space at index 3, the next
                            // tick rebuilds it.
                            string newParamater = LocalizationProvider.GetLocalizedValue(en.DeviceMode + en.Parameter);
                            // New rows start at font size 16; ReadyWidthDisplay later overwrites
                            // this from saved settings. MeasurementValueEngineering is not set
                            // here, so it stays empty until the next tick.
                            DisplayedMeasurement displayedMeasurement = new DisplayedMeasurement
                            {
                                DeviceClass = en.DeviceClass,
                                DeviceName = en.Device,
                                DeviceMode = en.DeviceMode,
                                ParameterName = en.Parameter,
                                DisplayParameterName = newParamater,
                                MeasurementValue = OutOfRangeConverter.InfinityToOutOfRange(measurements[j].ConvertedValue.ToString("0.000", actualCulture)),
                                MeasurementValueRaw = measurements[j].RawValue.ToString("G2"),
                                Unit = measurements[j].Unit,
                                ConvertedUnit = measurements[j].ConvertedUnit,
                                FontSize = 16
                            };

                            DisplayedMeasurements.Add(displayedMeasurement);

                            hasFound = true;
                            break;
                        }
                    }

                    // Records the device and parameter of a selection that has no live reading.
                    if (!hasFound)
                    {
                        removedMonitoringElements.Add(new Tuple<string, string>(en.Device, en.Parameter));
                    }
                }

                // A blocked selection keeps elements whose device is currently absent, so they
                // reappear once the device returns.
                if (!ActualMonitoringInfo.IsBlocked)
                {
                    foreach (Tuple<string, string> pair in removedMonitoringElements)
                    {
                        for (int i = 0; i < ActualMonitoringInfo.MonitoringElements.Count; i++)
                        {
                            DeviceParameterPair en_ = ActualMonitoringInfo.MonitoringElements[i];

                            if (pair.Item1.Equals(en_.Device) && (pair.Item2.Equals(en_.Parameter)))
                            {
                                // Removes only the first match per recorded pair. If the selection
                                // holds the same pair twice, both copies were recorded as missing,
                                // so both get removed.
                                ActualMonitoringInfo.MonitoringElements.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }

                removedMonitoringElements.Clear();
                timer.Start();
            }
        }

        /// <summary>
        /// Each size step adds 10 to the line height and 2 to the font size; an unlisted value
        /// leaves both unchanged.
        /// </summary>
        public void Resize(TextSize size)
        {
            switch (size)
            {
                case TextSize.Small:
                    LineHeight = 30;
                    FontSize = 12;
                    break;

                case TextSize.Normal:
                    LineHeight = 40;
                    FontSize = 14;
                    break;

                case TextSize.Big:
                    LineHeight = 50;
                    FontSize = 16;
                    break;

                case TextSize.Biggest:
                    LineHeight = 60;
                    FontSize = 18;
                    break;
            }
        }

        /// <summary>
        /// Update of Settings when deleting an item in UI
        /// </summary>
        public void UpdateTableData()
        {
            // Rewrites the selection from the current rows in their displayed order and resets
            // Lost to 0. DeviceClass is not copied from the rows.
            if (ActualMonitoringInfo != null)
            {
                ActualMonitoringInfo.MonitoringElements.Clear();

                foreach (var displayedMeasurement in DisplayedMeasurements)
                {
                    DeviceParameterPair deviceParameter = new DeviceParameterPair()
                    {
                        Device = displayedMeasurement.DeviceName,
                        DeviceMode = displayedMeasurement.DeviceMode,
                        Parameter = displayedMeasurement.ParameterName,
                        Unit = displayedMeasurement.Unit,
                        Lost = 0
                    };
                    ActualMonitoringInfo.MonitoringElements.Add(deviceParameter);
                }
            }
        }

        /// <summary>
        /// Track changes in ConnectionControl to take back monitoring selections
        /// </summary>
        /// <param name="information"></param>
        public void InformationChangedMethod(object information)
        {
            // Rebuilds from the list carried by the event rather than from a fresh fetch; nothing
            // happens before a selection exists or when the payload is of another type.
            if (ActualMonitoringInfo != null)
            {
                if (information is List<LookUpTableItem>)
                {
                    RemakeDisplayMeasurements(information as List<LookUpTableItem>);
                }
            }
        }

        /// <summary>
        /// Track display measurements change to update display measurements collection
        /// </summary>
        /// <param name="change">True if add device to display, false otherwise</param>
        public void DisplayMeasurementChangedMethod(Tuple<bool, string, string, string, string, string> change)
        {
            // Tuple layout: Item1 selects add or remove, Item2 is the device, Item3 the device
            // class, Item4 the mode, Item5 the parameter and Item6 the unit. A missing selection
            // is created here, so the first add works before any MonitoringChange arrives.
            if (ActualMonitoringInfo == null)
            {
                ActualMonitoringInfo = new MonitoringInfo();
            }

            if (change.Item1)
            {
                DeviceParameterPair deviceParameter = null;

                // There is no break, so the last element with that device and parameter is kept;
                // any match at all prevents a duplicate from being added.
                for (int i = 0; i < ActualMonitoringInfo.MonitoringElements.Count; i++)
                {
                    if (ActualMonitoringInfo.MonitoringElements[i].Device.Equals(change.Item2) && (ActualMonitoringInfo.MonitoringElements[i].Parameter.Equals(change.Item5)))
                    {
                        deviceParameter = ActualMonitoringInfo.MonitoringElements[i];
                    }
                }

                if (deviceParameter == null)
                {
                    deviceParameter = new DeviceParameterPair();
                    deviceParameter.Device = change.Item2;
                    deviceParameter.DeviceClass = change.Item3;
                    deviceParameter.DeviceMode = change.Item4;
                    deviceParameter.Parameter = change.Item5;
                    deviceParameter.Unit = change.Item6;

                    ActualMonitoringInfo.MonitoringElements.Add(deviceParameter);
                }
            }
            else
            {
                // Only the first matching element is removed.
                int index = -1;

                for (int i = 0; i < ActualMonitoringInfo.MonitoringElements.Count; i++)
                {
                    if (ActualMonitoringInfo.MonitoringElements[i].Device.Equals(change.Item2) && (ActualMonitoringInfo.MonitoringElements[i].Parameter.Equals(change.Item5)))
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    ActualMonitoringInfo.MonitoringElements.RemoveAt(index);
                }
            }

            // This class is itself subscribed to MonitoringChange, so the publish also reaches
            // MonitoringChangeMethod, which rebuilds from the look-up table too.
            eventAggregator.GetEvent<MonitoringChange>().Publish(ActualMonitoringInfo);
            RemakeDisplayMeasurements(informationManager.GetLookUpTable());
        }

        /// <summary>
        /// Item1 is the old device name and Item2 the new one; the color and flag are not used
        /// here. Rows and selection are both renamed because every later match is by device name.
        /// </summary>
        public void DeviceCustomNameChangedMethod(Tuple<string, string, System.Windows.Media.Color, bool> oldAndNewID)
        {
            for (int i = 0; i < DisplayedMeasurements.Count; i++)
            {
                if (DisplayedMeasurements[i].DeviceName.Equals(oldAndNewID.Item1))
                {
                    DisplayedMeasurements[i].DeviceName = oldAndNewID.Item2;
                }
            }

            if (ActualMonitoringInfo != null)
            {
                for (int i = 0; i < ActualMonitoringInfo.MonitoringElements.Count; i++)
                {
                    if (ActualMonitoringInfo.MonitoringElements[i].Device.Equals(oldAndNewID.Item1))
                    {
                        ActualMonitoringInfo.MonitoringElements[i].Device = oldAndNewID.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Handler for when settings updated by other sources AFTER start-up
        /// </summary>
        /// <param name="settings"></param>
        public void UpdateManagerSettings(object settings)
        {
            // Accepts either a settings object or a list of objects; the exact type comparison
            // skips subclasses, and from a list only the first settings object is applied.
            DisplayMeasurementSettings s;

            if (settings.GetType() == typeof(DisplayMeasurementSettings))
            {
                s = settings as DisplayMeasurementSettings;
                ApplyNewSettings(s);
            }
            else if (settings is List<object>) 
            {
                foreach (object item in settings as List<object>)
                {
                    if (item.GetType() == typeof(DisplayMeasurementSettings))
                    {
                        s = item as DisplayMeasurementSettings;
                        ApplyNewSettings(s);
                        break;
                    }
                }
            }
        }

        public void ApplyNewSettings(DisplayMeasurementSettings settingsReceived)
        {
            // Copies the entries into the existing list, so the instance published at construction
            // stays the one this class saves.
            settings.MeasurementsToDisplay.Clear();

            foreach (var mes in settingsReceived.MeasurementsToDisplay)
                settings.MeasurementsToDisplay.Add(mes);
        }

        /// <summary>
        /// The payload is ignored; each saved entry's font size goes to the first row with the same
        /// device and parameter, and rows without an entry keep their current size.
        /// </summary>
        public void ReadyWidthDisplay(object package)
        {
            foreach (var mesToDis in settings.MeasurementsToDisplay)
            {
                foreach (var disMes in DisplayedMeasurements)
                {
                    if (mesToDis.Device.Equals(disMes.DeviceName) && mesToDis.Parameter.Equals(disMes.ParameterName))
                    {
                        disMes.FontSize = mesToDis.FontSize;
                        break; 
                    }
                }
            }
        }

        public void CloseEvent()
        {
            SaveSettings();
        }


        /// <summary>
        /// Replaces the saved entries with one per current row in row order, keeping device,
        /// parameter and font size, then publishes the settings for saving; ReadyWidthDisplay
        /// consumes these sizes.
        /// </summary>
        public void SaveSettings()
        {
          settings.MeasurementsToDisplay.Clear();
          foreach (var disMes in DisplayedMeasurements)
          {
            settings.MeasurementsToDisplay.Add(new DisplayMeasurementSetting
            { Device = disMes.DeviceName, Parameter = disMes.ParameterName, FontSize = disMes.FontSize });
          }
          eventAggregator.GetEvent<SaveSettings>().Publish(settings);
        }

        public void RequestSavedSettings()
        {
            // The payload carries no data; only the event itself is the request.
            eventAggregator.GetEvent<RequestDisplayMonitoringSettings>().Publish(new object());
        }

        /// <summary>
        /// Copies the current reading of every displayed row that has a table entry into Snapshot.
        /// It returns true only if at least one row matched. It returns false when nothing matched
        /// or when an exception was logged; after an exception, Snapshot keeps the rows added
        /// before it.
        /// </summary>
        public bool SaveTableDataSnapshot()
        {
            Snapshot.Clear();

            try
            {
                List<LookUpTableItem> measurements = informationManager.GetLookUpTable();
                for (int i = 0; i < DisplayedMeasurements.Count; i++)
                {
                    for (int j = 0; j < measurements.Count; j++)
                    {
                        if (DisplayedMeasurements[i].DeviceName.Equals(measurements[j].DeviceName) && (DisplayedMeasurements[i].ParameterName.Equals(measurements[j].ParameterName)))
                        {
                            DisplayedMeasurement disMeas = new DisplayedMeasurement();

                            disMeas.DeviceName = measurements[j].DeviceName;
                            disMeas.ParameterName = measurements[j].ParameterName;
                            // G3 keeps one more significant digit than the on-screen raw value:
                            // 0.0123456 gives "0.0123".
                            disMeas.MeasurementValueRaw = measurements[j].RawValue.ToString("G3");
                            disMeas.Unit = measurements[j].Unit;
                            Snapshot.Add(disMeas);                          
                            break;
                        }
                    }
                }

                if (Snapshot.Count == 0)
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                logger.SaveOnLogfile("Error on SaveTableDataSnapshot : " + exp.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the file as UTF-8 in this order: product name and version, a blank row, six
        /// device-information rows, another blank row, then rows for device names, parameter names
        /// with units, and raw values. Cells are separated by semicolons.
        /// </summary>
        public void SaveTableDataSnapshotToCSVFile(string path)
        {
            StreamWriter file = new StreamWriter(path, false, Encoding.UTF8);
            file.AutoFlush = true;

            #region Write productname and version to the first row :

            try
            {
                // Failures in the version lookup are swallowed, which drops both lines; the blank
                // row below is written in any case.
                string workingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                String VersionOfPMGUI = FileVersionInfo.GetVersionInfo(workingDirectory + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                String ProductName = FileVersionInfo.GetVersionInfo(workingDirectory + "\\Thorlabs Optical Parameter Monitor.exe").ProductName;

                file.WriteLine(ProductName);
                file.WriteLine(VersionOfPMGUI);
            }
            catch (Exception )
            {
               
            }

            file.WriteLine("");

            #endregion

            #region write devicenames and parameternames in the heads of the csv columns.

            string DeviceRow = string.Empty;
            string ParameterRow = string.Empty;
            string measurementValueRow = string.Empty;
            string customNamesRow = string.Empty;

            // Distinct device names in the order they first occur in Snapshot.
            List<string> minimalDeviceNames = new List<string>();


            foreach (var measurement in Snapshot)
            {
                if (!minimalDeviceNames.Contains(measurement.DeviceName))
                {
                    minimalDeviceNames.Add(measurement.DeviceName);
                }
            }

            List<string[]> deviceInfos = new List<string[]>();

            foreach (var name in minimalDeviceNames)
            {
                // Devices whose information is null or empty get no header column.
                string[] info = informationManager.GetDeviceInformation(name);
                if (info != null && (info.Length > 0))
                {
                    deviceInfos.Add(info);
                }
            }

            // Each header row starts with its label cell, and every device adds "; " plus its
            // value, so a cell may begin with a space.
            char colSeparator = ';';

            // The name row has an empty label, so its first cell is blank and the device names
            // line up under the other rows' values.
            string nameColumn = "";

            string typeColumn = "Type";
            string serialNumberColumn = "Serialnumber";
            string sensorColumn = "Sensor";
            string sensorSNColumn = "SensorSerialnumber";
            string wavelengthResponsivityColumn = "Wavelength / Responsivity";

            // Index layout used here: 0 is the name, 1 the type, 2 the serial number, 3 and 4 the
            // sensor and its serial number, and 5 the wavelength or responsivity. Indices 6 to 8
            // hold the same sensor fields for a second channel, so every entry needs at least six
            // fields.
            foreach (var info in deviceInfos)
            {
                // A PM5020 with at least nine information fields gets a second header column for
                // its second channel.
                bool isPM5020 = info[1].Equals("PM5020") && info.Length >= 9;

                nameColumn += (colSeparator.ToString() + " " + info[0]);
                if (isPM5020)
                    nameColumn += " - CH1";

                typeColumn += (colSeparator.ToString() + " " + info[1]);
                serialNumberColumn += (colSeparator.ToString() + " " + info[2]);
                sensorColumn += (colSeparator.ToString() + " " + info[3]);
                sensorSNColumn += (colSeparator.ToString() + " " + info[4]);
                wavelengthResponsivityColumn += (colSeparator.ToString() + " " + info[5]);

                // The second-channel column repeats the name, type and serial number, and takes
                // its sensor fields from indices 6 to 8.
                if (isPM5020)
                {
                    nameColumn += (colSeparator.ToString() + " " + info[0] + " - CH2");
                    typeColumn += (colSeparator.ToString() + " " + info[1]);
                    serialNumberColumn += (colSeparator.ToString() + " " + info[2]);
                    sensorColumn += (colSeparator.ToString() + " " + info[6]);
                    sensorSNColumn += (colSeparator.ToString() + " " + info[7]);
                    wavelengthResponsivityColumn += (colSeparator.ToString() + " " + info[8]);
                }
            }

            file.WriteLine(nameColumn);
            file.WriteLine(typeColumn);
            file.WriteLine(serialNumberColumn);
            file.WriteLine(sensorColumn);
            file.WriteLine(sensorSNColumn);
            file.WriteLine(wavelengthResponsivityColumn);
          
            file.WriteLine(""); // empty row


            // Unlike the header rows, these rows have no label cell, and each snapshot item adds a
            // cell ending in ";", so every row ends with a separator. The parameter is localized
            // without the mode prefix, and falls back to the raw name on a null lookup.
            foreach (var measurement in Snapshot)
            {
                DeviceRow += (measurement.DeviceName + ";");
                string localizedParameterName = LocalizationProvider.GetLocalizedValue(measurement.ParameterName);
                if(localizedParameterName == null) 
                  localizedParameterName = measurement.ParameterName; // Fallback mit de ParameterName
                ParameterRow += (localizedParameterName + " (" + measurement.Unit + ");");
                // These strings were formatted with G3 under the thread culture, so with a German
                // culture the decimal comma does not collide with the semicolon separator.
                measurementValueRow += (measurement.MeasurementValueRaw + ";");
            }
            file.WriteLine(DeviceRow);
            file.WriteLine(ParameterRow);
            file.WriteLine(measurementValueRow);

            #endregion

            // Disposing the writer flushes any remaining text and closes the file.
            file.Dispose();
        }


        public void OpenAddDevsSetup()
        {
            // Publishes the tab-selection event without a payload.
            eventAggregator.GetEvent<SelectMainTab>().Publish();
        }

        #endregion Events
        #region helperFunctions

        /// <summary>
        /// Writes the value in scientific form, then lowers the exponent one step at a time,
        /// multiplying the mantissa by ten, until the exponent is a multiple of three. For example,
        /// 12345 with precision 3 becomes "1.235E+004", giving mantissa 1.235 and exponent 4, and
        /// ends as "12.350E+03". For 0.00042, "4.200E-004" shifts twice to "420.000E-06".
        /// </summary>
        private string FormatDoubleIntoEngineeringNotation(double value, int precision)
        {
            // Double.nan tests !
            if (!double.IsInfinity(value) && !double.IsNaN(value))
            {
                // to get siPrefix out of scientific notation :
                string engFormat = string.Format("{0:E" + precision.ToString() + "}", value);

                // Calc Index of "E" in engFormat
                int seIndx = engFormat.ToLower().IndexOf('e');

                // If there is no exponent marker, or nothing follows it, the plain
                // culture-formatted value is returned.
                if ((seIndx < 0) || (seIndx == engFormat.Length - 1))
                    return value.ToString(actualCulture);

                // Both this parse and the final String.Format use the thread culture, so the
                // decimal separator reads and writes consistently.
                decimal m = Convert.ToDecimal(engFormat.Substring(0, seIndx)); // get the number left of the "e"

                int exp = Convert.ToInt32(engFormat.Substring(seIndx + 1)); // get the exponent right of the "e".
                while (exp % 3 != 0)
                {
                    exp--;
                    m *= (decimal)10.0;
                }

                return String.Format("{0:F" + precision.ToString() + "}E{1}{2:D2}", m, (exp < 0) ? "-" : "+", Math.Abs(exp));
            }

            // Infinity and NaN skip the shifting and go through OutOfRangeConverter.
            return OutOfRangeConverter.InfinityToOutOfRange(value.ToString(actualCulture));
        }

        /// <summary>
        /// This function resizes the table-columns if the window size change
        /// </summary>
        private void HandlePossibleTableResize()
        {
            // Column bounds are settled from right to left: four, three, two, one. Each column's
            // maximum is the window width minus 25 minus the other three columns. If that is below
            // MinColumnWidth, both the maximum and the width are set to the minimum; otherwise an
            // oversized width is clamped to the maximum.
            if (windowWidth > 0)
            {
                //Decrement from ordered columns
                double newWidth = windowWidth - 25 - WidthColumnOne.Value - WidthColumnTwo.Value - WidthColumnThree.Value;
                // For example, a window of 400 with widths 160/120/120/80 leaves 375. Column four
                // gets -25, so it becomes 50; column three gets 45, so it becomes 50; column two
                // is clamped to 115. Column one stays at 160, for a total of 375.
                if (newWidth < MinColumnWidth)
                {
                    MaxWidthColumnFour = MinColumnWidth;
                    WidthColumnFour = new GridLength(MinColumnWidth);
                }
                else
                {
                    MaxWidthColumnFour = newWidth;
                }

                if (WidthColumnFour.Value > MaxWidthColumnFour)
                {
                    WidthColumnFour = new GridLength(MaxWidthColumnFour);
                }

                newWidth = windowWidth - 25 - WidthColumnOne.Value - WidthColumnTwo.Value - WidthColumnFour.Value;
                if(newWidth < MinColumnWidth)
                {
                    MaxWidthColumnThree = MinColumnWidth;
                    WidthColumnThree = new GridLength(MinColumnWidth);
                }
                else
                {
                    MaxWidthColumnThree = newWidth;
                }

                if (WidthColumnThree.Value > MaxWidthColumnThree)
                {
                    WidthColumnThree = new GridLength(MaxWidthColumnThree);
                }

                newWidth = windowWidth - 25 - WidthColumnOne.Value - WidthColumnThree.Value - WidthColumnFour.Value;
                if(newWidth < MinColumnWidth)
                {
                    MaxWidthColumnTwo = MinColumnWidth;
                    WidthColumnTwo = new GridLength(MinColumnWidth);
                }
                else
                {
                    MaxWidthColumnTwo = newWidth;
                }

                if (WidthColumnTwo.Value > MaxWidthColumnTwo)
                {
                    WidthColumnTwo = new GridLength(MaxWidthColumnTwo);
                }

                newWidth = windowWidth - 25 - WidthColumnTwo.Value - WidthColumnThree.Value - WidthColumnFour.Value;
                if(newWidth < MinColumnWidth)
                {
                    MaxWidthColumnOne = MinColumnWidth;
                    WidthColumnOne = new GridLength(MinColumnWidth);
                }
                else
                {
                    MaxWidthColumnOne = newWidth;
                }

                if (WidthColumnOne.Value > MaxWidthColumnOne)
                {
                    WidthColumnOne = new GridLength(MaxWidthColumnOne);
                }

                //Expand columns to fit full available width
                double totalWidth = WidthColumnOne.Value + WidthColumnTwo.Value + WidthColumnThree.Value + WidthColumnFour.Value;
                // Any leftover space is shared equally among the four columns. For example, a
                // window of 600 leaves 575 against a total of 480, so each column grows by 23.75
                // to 183.75/143.75/143.75/103.75.
                if(totalWidth < (windowWidth - 25))
                {
                    double difference = (windowWidth - 25) - totalWidth;
                    WidthColumnOne = new GridLength(WidthColumnOne.Value + difference / 4);
                    WidthColumnTwo = new GridLength(WidthColumnTwo.Value + difference / 4);
                    WidthColumnThree = new GridLength(WidthColumnThree.Value + difference / 4);
                    WidthColumnFour = new GridLength(WidthColumnFour.Value + difference / 4);
                }
            }
        }

        /// <summary>
        /// Rebuilds every row's label whenever any localization property changes, using the same
        /// channel-prefix split as the timer. It falls back to the raw parameter name when the
        /// lookup is empty or throws. Rows are only relabeled once a selection exists, but
        /// actualCulture is refreshed either way.
        /// </summary>
        void InstancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (actualMonitoringInfo != null)
                {
                    foreach (var displayMeasure in DisplayedMeasurements)
                    {
                        try
                        {
                            string parameterName = displayMeasure.ParameterName;
                            if (parameterName.Contains("CH"))
                            {
                                // The three-character prefix is taken from the start of the name
                                // even when "CH" appears later in it.
                                parameterName = parameterName.Substring(3);
                                string channel = displayMeasure.ParameterName.Substring(0, 3);
                                displayMeasure.DisplayParameterName = channel + " " + LocalizationProvider.GetLocalizedValue(displayMeasure.DeviceMode + parameterName);
                            }
                            else
                            {
                                displayMeasure.DisplayParameterName = LocalizationProvider.GetLocalizedValue(displayMeasure.DeviceMode + displayMeasure.ParameterName);
                                if (String.IsNullOrEmpty(displayMeasure.DisplayParameterName))
                                {
                                    displayMeasure.DisplayParameterName = displayMeasure.ParameterName;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            displayMeasure.DisplayParameterName = displayMeasure.ParameterName;
                        }
                    }
                }

                actualCulture = LocalizeDictionary.Instance.Culture.Name.Equals("de-DE") ? new CultureInfo("de-DE", false) : new CultureInfo("en-US", false);
            }
            catch
            {

            }
        }

        #endregion helperFunctions
        #region Properties

        /// <summary>
        /// Rows bound to the table, kept in selection order by RemakeDisplayMeasurements and
        /// refreshed in place by the timer.
        /// </summary>
        public ObservableCollection<DisplayedMeasurement> DisplayedMeasurements { get; set; }

        /// <summary>
        /// Filled only by SaveTableDataSnapshot and read only by SaveTableDataSnapshotToCSVFile;
        /// each entry holds device, parameter, raw value and unit.
        /// </summary>
        public List<DisplayedMeasurement> Snapshot;

        #endregion Properties
    }
}

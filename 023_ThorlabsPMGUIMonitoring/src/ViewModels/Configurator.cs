/*
 * Keeps the per-device list of measurements that the monitoring table can show, building it from
 * LookUpTableItem lists published over the Prism event aggregator and keeping each measurement's
 * IsSelected flag and localized display name in step with the current MonitoringInfo. The
 * constructor subscribes the handlers: InformationChangedMethod rebuilds AvailableDevices and then
 * calls GetTableInfoMeasurements, which also runs on every MonitoringChange and marks the
 * measurements listed in ActualMonitoringInfo while holding actualizeInfo false. AddToTableData
 * and RemoveFromTableData publish DisplayMeasurementChanged only while that flag is true. Saved
 * DisplayMeasurementSettings arrive through UpdateManagerSettings and are replayed by
 * RequestedSettings, which ends by publishing ReadyWithDisplayMonitoringSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Media;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    /// <summary>
    /// Class is used to store the available data sources and to communicate with the device managers.
    /// </summary>
    public class Configurator : BindableBase
    {
        /// <summary>
        /// Used to hold the values.
        /// </summary>
        private readonly InformationManager informationManager;

        /// <summary>
        /// Used to hold the event aggregator.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Used to hold the logger object.
        /// </summary>
        private readonly IMessenger logger;


        /// <summary>
        /// Used to hold the display measurement settings.
        /// </summary>
        private DisplayMeasurementSettings settings;

        /// <summary>
        /// Gets or sets the available devices with their measurements.
        /// </summary>
        public ObservableCollection<AvailableDevice> AvailableDevices
        {
            get;
            set;
        }

        /// <summary>
        /// Used to hold the monitor information for storing and retrieving settings
        /// </summary>
        private MonitoringInfo actualMonitoringInfo;

        /// <summary>
        /// Gets or sets the monitoring info.
        /// </summary>
        public MonitoringInfo ActualMonitoringInfo
        {
            get
            {
                return actualMonitoringInfo;
            }
            set
            {
                // Assigning a value that compares equal to the current one returns early, so
                // RaisePropertyChanged fires only on a real change.
                if (actualMonitoringInfo == value)
                {
                    return;
                }
                else
                {
                    actualMonitoringInfo = value;
                }
                this.RaisePropertyChanged("ActualMonitoringInfo");
            }
        }


        /// <summary>
        /// Gate for AddToTableData and RemoveFromTableData; it starts true and is set false only
        /// for the duration of GetTableInfoMeasurements, so while that method rewrites IsSelected
        /// those two methods publish nothing.
        /// </summary>
        private bool actualizeInfo = true;
        /// <summary>
        /// Constructor is used to get the necessary information.
        /// </summary>
        public Configurator(InformationManager informationManager, IEventAggregator eventAggregator, IMessenger logger)
        {
            // All three dependencies are required; a null argument stops construction before any
            // event subscription is made.
            if (informationManager == null)
            {
                throw new ArgumentNullException("InformationManager parameter has no valid object.");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("EventAggregator parameter has no valid object.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("Logger parameter has no valid object.");
            }

            this.informationManager = informationManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            settings = new DisplayMeasurementSettings();
            // Type.ToString gives the namespace-qualified type name, so this stores the form
            // "<full type name>,<assembly name>".
            settings.FullClassNameWithDll = typeof(DisplayMeasurementSettings).ToString() + "," + typeof(DisplayMeasurementSettings).Assembly.GetName().Name;
            settings.UniqueIdentifier = "None";

            // The collection instance is created once here; later handlers Clear and refill it
            // rather than replacing it.
            this.AvailableDevices = new ObservableCollection<AvailableDevice>();

            // Each event is looked up and, when GetEvent returns one, subscribed with Prism's
            // default options, so the handler runs on the publishing thread.
            var monChange = eventAggregator.GetEvent<MonitoringChange>();
            if (monChange != null)
            {
                monChange.Subscribe(this.MonitoringInfoChanged);
            }

            var infChanged = eventAggregator.GetEvent<InformationChanged>();
            if (infChanged != null)
            {
                infChanged.Subscribe(this.InformationChangedMethod);

            }

            var infNameChanged = eventAggregator.GetEvent<InformationNamesChanged>();
            if (infChanged != null)
            {
                infNameChanged.Subscribe(this.InformationNamesChangedMethod);
            }

            var devNameChanged = eventAggregator.GetEvent<DeviceCustomNameColorChanged>();
            if (devNameChanged != null)
            {
                devNameChanged.Subscribe(this.DeviceCustomNameChangedMethod);
            }


            var managerSetUp = eventAggregator.GetEvent<UpdateSettings>();
            if (managerSetUp != null)
            {
                managerSetUp.Subscribe(this.UpdateManagerSettings);
            }

            var requestSettings = eventAggregator.GetEvent<RequestDisplayMonitoringSettings>();
            if (requestSettings != null)
            {
                requestSettings.Subscribe(this.RequestedSettings);
            }


            // Any property change on the localization engine's singleton, such as a culture
            // switch, re-runs the display-name rebuild in InstancePropertyChanged.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged += InstancePropertyChanged;
        }

        /// <summary>
        /// Used to check which measurements are selected.
        /// </summary>
        /// <param name="newMonitorInfo">If cast to MonitorInfo, this method is actually called.</param>
        public void MonitoringInfoChanged(Object newMonitorInfo)
        {
            // Payloads of any other type, and null, are ignored; a MonitoringInfo replaces the
            // current one and its element list is then applied to the selection flags.
            if (newMonitorInfo != null && newMonitorInfo is MonitoringInfo)
            {
                ActualMonitoringInfo = newMonitorInfo as MonitoringInfo;
                this.GetTableInfoMeasurements();
            }
        }


        /// <summary>
        /// Used to check the information of the available measurements.
        /// </summary>
        /// <param name="information">If cast to list of LookUpTableItem, this method is actually called.</param>
        public void InformationChangedMethod(Object information)
        {
            // Rebuilds the device list from scratch; non-list payloads leave it untouched. Items
            // are grouped by DeviceName in arrival order: the first item for a name creates the
            // AvailableDevice, later items append to it. For example items (A, Power), (A,
            // Energy), (B, CH1Power) give two devices, A with two measurements and B with one.
            // Every new measurement starts unselected; the selection is re-applied from
            // ActualMonitoringInfo at the end.
            if (information is List<LookUpTableItem>)
            {
                this.AvailableDevices.Clear();

                List<LookUpTableItem> settings = information as List<LookUpTableItem>;
                for (int i = 0; i < settings.Count; i++)
                {
                    AvailableDevice availableMeasurement = null;
                    // The first existing device with exactly the same name (ordinal,
                    // case-sensitive comparison) is reused.
                    foreach (AvailableDevice elem in this.AvailableDevices)
                    {
                        if (elem.DeviceName.Equals(settings[i].DeviceName))
                        {
                            availableMeasurement = elem;
                            break;
                        }
                    }

                    if (availableMeasurement == null)
                    {
                        availableMeasurement = new AvailableDevice();
                        availableMeasurement.DeviceName = settings[i].DeviceName;

                        string parameter = settings[i].ParameterName;
                        string nameShown = "";
                        // Display-name rule used throughout this class: when ParameterName
                        // contains "CH" and the device name does not contain "TSP", the first
                        // three characters are kept as a prefix and the localization key is
                        // DeviceMode plus the rest; e.g. mode "" and "CH1Power" give "CH1 " plus
                        // the localized "Power". Substring(3) needs at least three characters.
                        if (parameter.Contains("CH") && !availableMeasurement.DeviceName.Contains("TSP"))
                        {
                            parameter = settings[i].ParameterName.Substring(3);
                            nameShown = settings[i].ParameterName.Substring(0, 3) + " " + LocalizationProvider.GetLocalizedValue(settings[i].DeviceMode + parameter);
                        }
                        else
                        {
                            nameShown = LocalizationProvider.GetLocalizedValue(settings[i].DeviceMode + settings[i].ParameterName);
                            // Only this branch falls back to the raw ParameterName when the
                            // localized text is null or empty.
                            if (string.IsNullOrEmpty(nameShown))
                            {
                                nameShown = settings[i].ParameterName;
                            }
                        }
                        string unit = settings[i].Unit;
                        availableMeasurement.Measurements.Add(new AvailableMeasurement()
                        {
                            DeviceClass = settings[i].DeviceClass,
                            DeviceName = availableMeasurement.DeviceName,
                            ParameterName = settings[i].ParameterName,
                            NameShownInGUI = nameShown,
                            DeviceMode = settings[i].DeviceMode,
                            Unit = unit,
                            IsSelected = false
                        });
                        // The device is added to the collection only after its first measurement
                        // is attached.
                        this.AvailableDevices.Add(availableMeasurement);
                    }
                    else
                    {
                        // Same naming rule as for a new device; here the measurement is appended
                        // to the device found above.
                        string parameter = settings[i].ParameterName;
                        string nameShownInGUI = "";

                        if (parameter.Contains("CH") && !availableMeasurement.DeviceName.Contains("TSP"))
                        {
                            parameter = settings[i].ParameterName.Substring(3);
                            nameShownInGUI = settings[i].ParameterName.Substring(0, 3) + " " + LocalizationProvider.GetLocalizedValue(settings[i].DeviceMode + parameter);
                        }
                        else
                        {
                            nameShownInGUI = LocalizationProvider.GetLocalizedValue(settings[i].DeviceMode + settings[i].ParameterName);
                            if (string.IsNullOrEmpty(nameShownInGUI))
                            {
                                nameShownInGUI = settings[i].ParameterName;
                            }
                        }
                        string unit = settings[i].Unit;
                        availableMeasurement.Measurements.Add(new AvailableMeasurement()
                        {
                            DeviceClass = settings[i].DeviceClass,
                            DeviceName = availableMeasurement.DeviceName,
                            ParameterName = settings[i].ParameterName,
                            NameShownInGUI = nameShownInGUI,
                            DeviceMode = settings[i].DeviceMode,
                            Unit = unit,
                            IsSelected = false
                        });
                    }
                }


                // Rebuilt measurements all start unselected, so the selection from the current
                // MonitoringInfo is applied again; this does nothing when no MonitoringInfo has
                // arrived yet.
                this.GetTableInfoMeasurements();
            }
        }

        /// <summary>
        /// Updates the DeviceMode and display name of existing measurements without rebuilding the
        /// list; the payload is expected to be a List&lt;LookUpTableItem&gt;. For each measurement
        /// only the first item with the same device and parameter name is considered, and if its
        /// mode equals the stored one nothing changes.
        /// </summary>
        public void InformationNamesChangedMethod(Object information)
        {
            List<LookUpTableItem> regNames = information as List<LookUpTableItem>;

            foreach (AvailableDevice avdev in AvailableDevices)
            {
                foreach (AvailableMeasurement availMeasurm in avdev.Measurements)
                {
                    for (int i = 0; i < regNames.Count; i++)
                    {
                        if (availMeasurm.DeviceName.Equals(regNames[i].DeviceName) && availMeasurm.ParameterName.Equals(regNames[i].ParameterName))
                        {
                            // A null mode is normalized to "" so Equals below can be called on it;
                            // an empty mode in the item then counts as unchanged.
                            if (string.IsNullOrEmpty(availMeasurm.DeviceMode))
                                availMeasurm.DeviceMode = "";

                            if (availMeasurm.DeviceMode.Equals(regNames[i].DeviceMode))
                            {
                                break;
                            }
                            else
                            {
                                // The new mode is stored before the name is rebuilt, because it
                                // forms the front of the localization key.
                                availMeasurm.DeviceMode = regNames[i].DeviceMode;
                                string parameter = regNames[i].ParameterName;
                                if (parameter.Contains("CH") && !availMeasurm.DeviceName.Contains("TSP"))
                                {
                                    availMeasurm.NameShownInGUI = parameter.Substring(0, 3) + " " + LocalizationProvider.GetLocalizedValue(regNames[i].DeviceMode + parameter.Substring(3));
                                }
                                else
                                {
                                    availMeasurm.NameShownInGUI = LocalizationProvider.GetLocalizedValue(regNames[i].DeviceMode + parameter);
                                    if (string.IsNullOrEmpty(availMeasurm.NameShownInGUI))
                                    {
                                        availMeasurm.NameShownInGUI = parameter;
                                    }
                                }
                            }
                            // Whether or not the mode changed, the search for this measurement
                            // stops at the first matching item.
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Used to inform the manager about the selected measurements.
        /// </summary>
        public void GetTableInfoMeasurements()
        {
            // Without a MonitoringInfo the method does nothing, leaving names and selection flags
            // as they are.
            if (this.ActualMonitoringInfo != null)
            {
                // Two passes follow: the first refreshes every display name and clears every
                // IsSelected, the second sets IsSelected for each (Device, Parameter) pair in
                // MonitoringElements. Clearing first means pairs no longer in the MonitoringInfo
                // end up unselected.
                this.actualizeInfo = false;

                foreach (AvailableDevice availableDevice in this.AvailableDevices)
                {
                    foreach (AvailableMeasurement availableMeasurement in availableDevice.Measurements)
                    {
                        string parameter = availableMeasurement.ParameterName;
                        string testNameShownInGUI = "";

                        if (parameter.Contains("CH") && !availableMeasurement.DeviceName.Contains("TSP"))
                        {
                            parameter = availableMeasurement.ParameterName.Substring(3);
                            testNameShownInGUI = availableMeasurement.ParameterName.Substring(0, 3) + " " + LocalizationProvider.GetLocalizedValue(availableMeasurement.DeviceMode + parameter);
                        }
                        else
                        {
                            testNameShownInGUI = LocalizationProvider.GetLocalizedValue(availableMeasurement.DeviceMode + availableMeasurement.ParameterName);
                            if (string.IsNullOrEmpty(testNameShownInGUI))
                            {
                                testNameShownInGUI = availableMeasurement.ParameterName;
                            }
                        }

                        availableMeasurement.NameShownInGUI = testNameShownInGUI;

                        availableMeasurement.IsSelected = false;
                    }
                }

                // For each pair only the first device with a matching name is searched (break
                // below), but every measurement of it with that ParameterName is selected.
                for (int i = 0; i < this.ActualMonitoringInfo.MonitoringElements.Count; i++)
                {
                    DeviceParameterPair elem = this.ActualMonitoringInfo.MonitoringElements[i];
                    foreach (AvailableDevice availableDevice in this.AvailableDevices)
                    {
                        if (availableDevice.DeviceName.Equals(elem.Device))
                        {
                            foreach (AvailableMeasurement availableMeasurement in availableDevice.Measurements)
                            {
                                if (availableMeasurement.ParameterName.Equals(elem.Parameter))
                                {
                                    string testpar = availableMeasurement.ParameterName;
                                    string testnameShown = "";
                                    if (testpar.Contains("CH") && !availableMeasurement.DeviceName.Contains("TSP"))
                                    {
                                        testpar = availableMeasurement.ParameterName.Substring(3);
                                        testnameShown = availableMeasurement.ParameterName.Substring(0, 3) + " " + LocalizationProvider.GetLocalizedValue(availableMeasurement.DeviceMode + testpar);
                                    }
                                    else
                                    {
                                        testnameShown = LocalizationProvider.GetLocalizedValue(availableMeasurement.DeviceMode + availableMeasurement.ParameterName);
                                        if (string.IsNullOrEmpty(testnameShown))
                                        {
                                            testnameShown = availableMeasurement.ParameterName;
                                        }
                                    }
                                    availableMeasurement.NameShownInGUI = testnameShown;
                                    availableMeasurement.IsSelected = true;
                                }
                            }
                            break;
                        }
                    }
                }
                // Re-enables publishing by AddToTableData and RemoveFromTableData.
                this.actualizeInfo = true;
            }
        }

        /// <summary>
        /// Used to inform the manager about the selected data.
        /// </summary>
        /// <param name="data">The selected data is contained.</param>
        public void AddToTableData(AvailableMeasurement data)
        {
            // Publishes an add request: the tuple's first item true means add, followed by device
            // name, class, mode, parameter and unit, the same order RemoveFromTableData and
            // RequestedSettings use.
            if (this.actualizeInfo)
            {
                this.eventAggregator.GetEvent<Contracts.Events.DisplayMeasurementChanged>().Publish(new Tuple<bool, string, string, string, string, string>(true, data.DeviceName, data.DeviceClass, data.DeviceMode, data.ParameterName, data.Unit));
            }
        }

        /// <summary>
        /// Used to inform the manager about the deselected data.
        /// </summary>
        /// <param name="data">The deselected data is contained.</param>
        public void RemoveFromTableData(DisplayedMeasurement data)
        {
            // Removal is published only when a MonitoringInfo exists and GetTableInfoMeasurements
            // is not running; the first tuple item false marks it as a removal.
            if (this.ActualMonitoringInfo != null && this.actualizeInfo)
            {
                this.eventAggregator.GetEvent<Contracts.Events.DisplayMeasurementChanged>().Publish(new Tuple<bool, string, string, string, string, string>(false, data.DeviceName, data.DeviceClass, data.DeviceMode, data.ParameterName, data.Unit));
            }
        }


        /// <summary>
        /// Item1 is the old and Item2 the new device name; the colour and flag are not read here.
        /// Every device whose name equals Item1 is renamed together with all its measurements.
        /// Because the constructor subscribes this method to DeviceCustomNameColorChanged, renames
        /// published by FireDeviceCustomNameChanged also reach it.
        /// </summary>
        public void DeviceCustomNameChangedMethod(Tuple<string, string, Color, bool> oldAndNewID)
        {
            foreach (AvailableDevice availableDevice in this.AvailableDevices)
            {
                if (availableDevice.DeviceName.Equals(oldAndNewID.Item1))
                {
                    availableDevice.DeviceName = oldAndNewID.Item2;
                    foreach (AvailableMeasurement availableMeasurement in availableDevice.Measurements)
                    {
                        availableMeasurement.DeviceName = oldAndNewID.Item2;
                    }

                }
            }
        }

        public void UpdateManagerSettings(object settings)
        {
            // Accepts a DisplayMeasurementSettings of exactly that type (GetType comparison, so
            // subclasses are not taken), or a List<object> from which only the first element of
            // exactly that type is applied; any other payload is ignored.
            if (settings.GetType() == typeof(DisplayMeasurementSettings))
            {
                DisplayMeasurementSettings newSettings = settings as DisplayMeasurementSettings;
                ApplyNewSettings(newSettings);
            }
            else if (settings is List<object>)
            {
                foreach (object elem in settings as List<object>)
                {
                    if (elem.GetType() == typeof(DisplayMeasurementSettings))
                    {
                        DisplayMeasurementSettings newSettings = elem as DisplayMeasurementSettings;
                        ApplyNewSettings(newSettings);
                        break;
                    }
                }
            }
        }


        public void ApplyNewSettings(DisplayMeasurementSettings settingsReceived)
        {
            // Entries are copied into the settings object made in the constructor instead of
            // replacing it, so its FullClassNameWithDll and UniqueIdentifier stay as set there.
            this.settings.MeasurementsToDisplay.Clear();
            foreach (DisplayMeasurementSetting measSet in settingsReceived.MeasurementsToDisplay)
            {
                this.settings.MeasurementsToDisplay.Add(measSet);
            }

        }

        /// <summary>
        /// Replays the saved display settings; the package argument is not read. For each saved
        /// entry the first device with the same name and its first measurement with the same
        /// parameter is selected and published as an add. If nothing is saved or no entry matches a
        /// present device, every Power or Energy measurement of every device is selected and
        /// published instead; e.g. a single saved entry for an absent device yields these defaults.
        /// </summary>
        public void RequestedSettings(object package)
        {
            bool addedAnElement = false;
            foreach (DisplayMeasurementSetting meas in settings.MeasurementsToDisplay)
            {
                bool addedThis = false;
                foreach (AvailableDevice availDev in this.AvailableDevices)
                {
                    if (availDev.DeviceName.Equals(meas.Device))
                    {
                        foreach (AvailableMeasurement availMeas in availDev.Measurements)
                        {
                            if (availMeas.ParameterName.Equals(meas.Parameter))
                            {
                                availMeas.IsSelected = true;
                                this.eventAggregator.GetEvent<Contracts.Events.DisplayMeasurementChanged>().Publish(
                                    new Tuple<bool, string, string, string, string, string>(true, availDev.DeviceName, availMeas.DeviceClass, availMeas.DeviceMode, availMeas.ParameterName, availMeas.Unit));
                                addedAnElement = true;
                                // Once an entry is matched, addedThis ends the device loop as
                                // well, so one saved entry selects at most one measurement.
                                addedThis = true; break;
                            }
                        }
                    }

                    if (addedThis)
                        break;
                }
            }

            // Defaults apply only when no saved entry matched at all; a single match suppresses
            // them.
            if (settings.MeasurementsToDisplay.Count == 0 || !addedAnElement)
            {
                foreach (AvailableDevice availDev in AvailableDevices)
                {
                    foreach (AvailableMeasurement availMeas in availDev.Measurements)
                    {
                        if (availMeas.ParameterName.Equals("Power") || availMeas.ParameterName.Equals("Energy"))
                        {
                            availMeas.IsSelected = true;
                            this.eventAggregator.GetEvent<Contracts.Events.DisplayMeasurementChanged>().Publish(
                                new Tuple<bool, string, string, string, string, string>(true, availDev.DeviceName, availMeas.DeviceClass, availMeas.DeviceMode, availMeas.ParameterName, availMeas.Unit));
                        }
                    }
                }
            }
            // Published in every case, after all add requests, to signal that the replay is
            // finished.
            this.eventAggregator.GetEvent<ReadyWithDisplayMonitoringSettings>().Publish(new object());
        }


        /// <summary>
        /// Returns false only when some other device (one whose name differs from deviceToRename's)
        /// already uses newName; keeping the current name returns true. Names are compared
        /// ordinally and case-sensitively, so "pm1" and "PM1" count as different.
        /// </summary>
        public bool ProofNewNameOfDevice(AvailableDevice deviceToRename, String newName)
        {
            foreach (AvailableDevice elem in AvailableDevices)
            {
                if ((!elem.DeviceName.Equals(deviceToRename.DeviceName)) && elem.DeviceName.Equals(newName))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Used to inform the live charts about the device name change.
        /// </summary>
        /// <param name="oldName">The previous device name.</param>
        /// <param name="newName">The new device name.</param>
        public void FireDeviceCustomNameChanged(string oldName, string newName)
        {
            // Subscribers, including DeviceCustomNameChangedMethod of this class, receive the old
            // and new name; Transparent and false fill the colour and flag items, which that
            // method ignores.
            this.eventAggregator.GetEvent<DeviceCustomNameColorChanged>().Publish(new Tuple<string, string, Color, bool>(oldName, newName, Colors.Transparent, false));
        }


        /// <summary>
        /// Rebuilds every display name with the naming rule used above when the localization engine
        /// reports a change, but only once a MonitoringInfo has arrived; selection flags are not
        /// touched.
        /// </summary>
        private void InstancePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.actualMonitoringInfo != null)
            {
                foreach (AvailableDevice availableDevice in this.AvailableDevices)
                {
                    foreach (AvailableMeasurement availableMeasurement in availableDevice.Measurements)
                    {
                        // Any exception while building one name, such as Substring on a name
                        // shorter than three characters, leaves that measurement showing its raw
                        // ParameterName, and the loop continues with the next one.
                        try
                        {

                            string parameter = availableMeasurement.ParameterName;

                            if (parameter.Contains("CH") && !availableMeasurement.DeviceName.Contains("TSP"))
                            {
                                parameter = availableMeasurement.ParameterName.Substring(3);
                                string prefix = availableMeasurement.ParameterName.Substring(0, 3);
                                availableMeasurement.NameShownInGUI = prefix + " " + LocalizationProvider.GetLocalizedValue(availableMeasurement.DeviceMode + parameter);
                            }
                            else
                            {
                                availableMeasurement.NameShownInGUI = LocalizationProvider.GetLocalizedValue(availableMeasurement.DeviceMode + availableMeasurement.ParameterName);
                                if (availableMeasurement.NameShownInGUI == null)
                                {
                                    availableMeasurement.NameShownInGUI = availableMeasurement.ParameterName;
                                }
                            }

                        }
                        catch (Exception)
                        {
                            availableMeasurement.NameShownInGUI = availableMeasurement.ParameterName;
                        }
                    }
                }
            }
        }
    }
}

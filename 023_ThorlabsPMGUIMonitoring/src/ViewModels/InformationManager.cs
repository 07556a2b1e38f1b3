/*
 * Tracks connected measurement devices and keeps a lock-guarded lookup table of the measurable
 * parameters each one exposes, publishing copies of that table through the event aggregator.
 * Connect, disconnect, rename and close events arrive on the publisher's thread. When a WPF
 * application is running, they are queued and later run by the background loop that StartThread
 * starts; that loop empties the queue and then calls dispatcherTimerTick about every 20 ms. Table
 * entries come from reflecting over properties marked with MeasurementAttribute, paired with
 * entries in the properties tuple list that link each parameter to its source object and
 * PropertyInfo. Optional plug-in sensors on PM400, PMAnalog and TSP01 devices are added to or
 * removed from the table by the HandlePossible methods.
 */
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts;
using Events = Thorlabs.PMGUI.Contracts.Events;
using ExtinctionRatioMeter;
using Powermeter;
using SinglePhotonCounter;
using TemperatureSensor;

namespace Thorlabs.PMGUI.Monitoring.ViewModels
{
    public partial class InformationManager
    {
        #region Private Fields

        /// <summary>
        /// Used to receive device and application events and to publish InformationChanged with
        /// table snapshots.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        private readonly IMessenger logger;

        /// <summary>
        /// Static, so every instance shares this one lock. It guards lookUpTablePropertiesValues
        /// wherever that list is changed or copied for callers.
        /// </summary>
        private static readonly object lockTable = new object();

        /// <summary>
        /// One entry per measurable parameter: device custom name, the object that holds the value,
        /// the attribute's PropertyType, Name, Binding and Unit, and the reflected PropertyInfo.
        /// Removal code finds entries by Item1 (custom name) together with Item4 (attribute name).
        /// This list is changed without taking lockTable.
        /// </summary>
        private List<Tuple<string, object, Type, string, string, string, PropertyInfo>> properties;

        /// <summary>
        /// Only objects that implement IBaseDevice are added here (see Connect), so the casts in
        /// Disconnect and PopulateAvailableMeasurementsList rely on that.
        /// </summary>
        private List<object> connectedDevices;

        /// <summary>
        /// Scratch array that each Add/Remove sensor method overwrites with the property list it is
        /// scanning. The 16-element array set in the constructor is replaced before it is ever read
        /// here.
        /// </summary>
        private PropertyInfo[] listOfTempProperties;

        /// <summary>
        /// Loop flag: StartThread sets it, CloseAppMethod clears it, and the background loop exits
        /// once it reads false.
        /// </summary>
        private bool run;

        /// <summary>
        /// Work queued by the event handlers so that device and table changes run on the background
        /// loop's thread, one at a time, between calls to dispatcherTimerTick.
        /// </summary>
        private readonly ConcurrentQueue<Action> actionQueue;

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// Each item holds one parameter's raw and converted value and units. New items start as
        /// NaN until filled in. Outside code should read it through GetLookUpTable, which copies it
        /// under the lock.
        /// </summary>
        public List<LookUpTableItem> lookUpTablePropertiesValues;

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// initializes a new instance of the <see cref="InformationManager"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">The logger.</param>
        public InformationManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            // Create empty list
            this.connectedDevices = new List<object>();

            // Concurrent because event handlers enqueue from their own threads while the
            // background loop dequeues.
            this.actionQueue = new ConcurrentQueue<Action>();

            this.properties = new List<Tuple<string, object, Type, string, string, string, PropertyInfo>>();
            this.listOfTempProperties = new PropertyInfo[16];
            // Starts empty, so GetLookUpTable returns null until some device adds a parameter.
            this.lookUpTablePropertiesValues = new List<LookUpTableItem>();

            // Subscribe for devices connecting and disconnecting
            eventAggregator.GetEvent<Events.Connected>()?.Subscribe(this.ConnectedMethod);
            // The ?. calls skip a subscription when GetEvent returns null. All four handlers route
            // their work through actionQueue when a WPF application exists.
            eventAggregator.GetEvent<Events.Disconnected>()?.Subscribe(this.DisconnectedMethod);
            eventAggregator.GetEvent<Events.DeviceCustomNameColorChanged>()?.Subscribe(this.DeviceCustomNameChangedMethod);

            eventAggregator.GetEvent<Events.CloseApplication>()?.Subscribe(this.CloseAppMethod);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// When the dispatcher exists, the stop is queued behind any pending connect or disconnect
        /// work, so that work still runs before the loop ends. Otherwise the flag is cleared at
        /// once.
        /// </summary>
        public void CloseAppMethod()
        {
            if (System.Windows.Application.Current?.Dispatcher != null)
            {
                this.actionQueue.Enqueue(() =>
                {
                    this.run = false;
                });
            }
            else
            {
                this.run = false;
            }
        }

        /// <summary>
        /// Repeated calls while the loop is running do nothing because of the early return. After
        /// CloseAppMethod has cleared run, a later call can start a new loop.
        /// </summary>
        public void StartThread()
        {
            if (this.run)
                return;

            this.run = true;

            // The loop runs on a thread-pool thread. Each pass empties actionQueue, then calls
            // dispatcherTimerTick once, then sleeps 20 ms, which caps it at roughly 50 passes per
            // second.
            Task.Run(() =>
            {
                while(this.run)
                {
                    try
                    {
                        if(this.actionQueue.Count > 0)
                        {
                            // Keeps dequeuing until the queue is empty, so actions enqueued while
                            // earlier ones run are handled in the same pass.
                            while(this.actionQueue.Count > 0)
                            {
                                // A failing action is caught on its own, so later queued actions
                                // still run. The exception is dropped without logging.
                                try
                                {
                                    if(this.actionQueue.TryDequeue(out Action action))
                                    {
                                        // Runs the queued handler call, such as Connect or
                                        // Disconnect, on this loop's thread.
                                        action?.Invoke();
                                    }
                                }
                                catch
                                {

                                }                                
                            }
                        }

                        // A queued CloseAppMethod action may have just cleared run. Checking here
                        // skips the final tick and leaves the loop at once.
                        if(!this.run)
                            break;

                        // Any exception from the tick is caught by the outer catch, so the loop
                        // keeps running until run is false.
                        this.dispatcherTimerTick();
                    }
                    catch
                    {

                    }

                    Thread.Sleep(20);
                }
            });
        }

        /// <summary>
        /// Gets the look up table.
        /// </summary>
        /// <returns></returns>
        public List<LookUpTableItem> GetLookUpTable()
        {
            // Stays null when the table is empty, so callers must handle null rather than an empty
            // list.
            List<LookUpTableItem> result = null;

            // The copy is made under the shared lock, so it cannot see a half-done Add, Remove or
            // Clear made under that lock.
            lock(lockTable)
            {
                if(this.lookUpTablePropertiesValues != null && this.lookUpTablePropertiesValues.Any())
                {
                    // Builds new items from the ten listed fields, so callers can change the
                    // result without touching the live table.
                    result = new List<LookUpTableItem>();

                    foreach(LookUpTableItem item in this.lookUpTablePropertiesValues)
                    {
                        result.Add(
                            new LookUpTableItem()
                            {
                                DeviceClass = item.DeviceClass,
                                DeviceMode = item.DeviceMode,
                                ConvertedUnit = item.ConvertedUnit,
                                CountValidItems = item.CountValidItems,
                                ConvertedValue = item.ConvertedValue,
                                RawValue = item.RawValue,
                                ValueNumber = item.ValueNumber,
                                DeviceName = item.DeviceName,
                                ParameterName = item.ParameterName,
                                Unit = item.Unit,
                            });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Connecteds the method.
        /// </summary>
        /// <param name="device">The device.</param>
        public void ConnectedMethod(object device)
        {
            // With a WPF dispatcher, the connect is deferred to the background loop. Without one,
            // Connect runs at once on the publisher's thread, and nothing serializes it with other
            // work.
            if(System.Windows.Application.Current?.Dispatcher != null)
            {
                this.actionQueue.Enqueue(() =>
                {
                    this.Connect(device);
                });
            }
            else
            {
                this.Connect(device);
            }
        }

        /// <summary>
        /// Disconnecteds the method.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        public void DisconnectedMethod(Tuple<string, bool, bool> connectionInfo)
        {
            // The Tuple's Item1 is matched against each device's ResourceName in Disconnect. Item2
            // and Item3 are not read in this class.
            if(System.Windows.Application.Current?.Dispatcher != null)
            {
                this.actionQueue.Enqueue(() =>
                {
                    this.Disconnect(connectionInfo);
                });
            }
            else
            {
                this.Disconnect(connectionInfo);
            }
        }

        /// <summary>
        /// Populates the available measurements list.
        /// </summary>
        public void PopulateAvailableMeasurementsList()
        {
            // Only the clear is done under the lock. The rebuild that follows adds entries through
            // GetPropertiesofObject.
            lock(lockTable)
            {
                this.lookUpTablePropertiesValues.Clear();
            }
            // Emptied in step with the table, because the rebuild re-adds one tuple for each
            // parameter it finds.
            this.properties.Clear();
            // Sleeps 125 ms before the rebuild. When this runs as a queued action, the background
            // loop is blocked for that time.
            Thread.Sleep(125);

            // Any exception stops the rebuild for the remaining devices and is dropped, so the
            // table can end up holding only the devices handled before the failure.
            try
            {
                foreach(object device in this.connectedDevices)
                {
                    // Each entry in connectedDevices is an IBaseDevice, so both arguments refer to
                    // the same object.
                    this.GetPropertiesofObject(device as IBaseDevice, device);
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Devices the custom name changed method.
        /// </summary>
        /// <param name="oldAndNewID">The old and new ID.</param>
        public void DeviceCustomNameChangedMethod(Tuple<string, string, System.Windows.Media.Color, bool> oldAndNewID)
        {
            // The tuple's contents are ignored: any rename or color change rebuilds the whole
            // table from connectedDevices, so entries keyed by the old custom name are dropped.
            if(System.Windows.Application.Current?.Dispatcher != null)
            {
                this.actionQueue.Enqueue(() =>
                {
                    this.PopulateAvailableMeasurementsList();
                });
            }
            else
            {
                this.PopulateAvailableMeasurementsList();
            }
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <returns></returns>
        public string[] GetDeviceInformation(string deviceName)
        {
            // The returned array starts with custom name, model name and serial number, then
            // per-sensor or fixed text. It is empty when no supported device has this custom name.
            List<string> information = new List<string>();

            // Throws NullReferenceException if deviceName is null and a supported device is
            // connected, because deviceName.Equals is called on it. Each match ends with break, so
            // the first device with that custom name wins.
            foreach(object item in this.connectedDevices)
            {
                if(item is PMDevice)
                {
                    PMDevice device = item as PMDevice;
                    if(deviceName.Equals(device.CustomName))
                    {
                        information.Add(device.CustomName);
                        information.Add(device.Name);
                        information.Add(device.SerialNumber);

                        // A power meter adds three strings per sensor, or four for a
                        // FourQuadrantAdapter. For example, one PhotoAdapter with responsivity 0.5
                        // gives custom name, name, serial, sensor name, an empty string, and "0.5
                        // A/W".
                        foreach(Powermeter.Sensor sensor in device.SensorList)
                        {
                            // Fill sensor name if it is empty
                            if(string.IsNullOrEmpty(device.Sensor.Name))
                            {
                                // The check reads device.Sensor.Name rather than the loop's
                                // sensor, so when the device's current Sensor has no name,
                                // device.SensorName is listed for every sensor in SensorList.
                                information.Add(device.SensorName);
                            }
                            else
                            {
                                information.Add(sensor.Name);
                            }

                            // Set the wavelength and responsivity information
                            if(sensor is PhotoAdapter)
                            {
                                // The empty string takes the place used for a serial number in the
                                // fallback branch, so the responsivity stays in the same position.
                                information.Add(string.Empty);
                                information.Add(((sensor as PhotoAdapter).PhotodiodeResponsivity.Value).ToString("0.0") + " A/W");
                            }
                            else if(sensor is PhotoAdapterPM103)
                            {
                                information.Add(string.Empty);
                                information.Add(((sensor as PhotoAdapterPM103).PhotodiodeResponsivity.Value).ToString("0.0") + " A/W");
                            }
                            else if(sensor is ThermoAdapter)
                            {
                                information.Add(string.Empty);
                                information.Add(((sensor as ThermoAdapter).ThermopileResponsivity.Value).ToString("0.0") + " V/W");
                            }
                            else if(sensor is ThermoAdapterPM5020)
                            {
                                information.Add(string.Empty);
                                information.Add(((sensor as ThermoAdapterPM5020).ThermopileResponsivity.Value).ToString("0.0") + " V/W");
                            }
                            else if(sensor is FourQuadrantAdapter)
                            {
                                information.Add(string.Empty);
                                information.Add(((sensor as FourQuadrantAdapter).ThermopileResponsivity.Value).ToString("0.0") + " V/W");
                                // Adds the same ThermopileResponsivity value twice, so this sensor
                                // type adds one more element than the others.
                                information.Add(((sensor as FourQuadrantAdapter).ThermopileResponsivity.Value).ToString("0.0") + " V/W");
                            }
                            else if(sensor is PyroAdapter)
                            {
                                information.Add(string.Empty);
                                information.Add(((sensor as PyroAdapter).PyrosensorResponsivity.Value).ToString("0.0") + " V/J");
                            }
                            else if(sensor is PyroAnalogAdapter)
                            {
                                information.Add(string.Empty);
                                // Uses two decimals ("0.00"), while the other adapters use one.
                                // ToString follows the current culture, so the decimal separator
                                // may be a comma.
                                information.Add(((sensor as PyroAnalogAdapter).PyrosensorResponsivity.Value).ToString("0.00") + " V/J");
                            }
                            else if(sensor is PyroAdapterPM103)
                            {
                                information.Add(string.Empty);
                                information.Add(((sensor as PyroAdapterPM103).PyrosensorResponsivity.Value).ToString("0.00") + " V/J");
                            }
                            else
                            {
                                // Uses the device serial number when the sensor has no name,
                                // otherwise the sensor's own serial number, followed by the
                                // wavelength rounded to whole nanometres.
                                if(string.IsNullOrEmpty(sensor.Name))
                                {
                                    information.Add(device.SerialNumber);
                                }
                                else
                                {
                                    information.Add(sensor.SerialNumber);
                                }
                                information.Add((sensor.Wavelength.Value).ToString("0") + " nm");
                            }
                        }
                        // Ends the device search after the first matching power meter, even when
                        // its SensorList is empty.
                        break;
                    }
                }
                else if(item is SPCNT)
                { 
                    SPCNT device = item as SPCNT;

                    // For the other device types, a non-matching custom name skips to the next
                    // device. These types add three fixed entries after the name, model and
                    // serial.
                    if(!deviceName.Equals(device.CustomName))
                        continue;

                    information.Add(device.CustomName);
                    information.Add(device.Name);
                    information.Add(device.SerialNumber);

                    // Fill sensor name, photodiode responsivity and wavelength
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    break;
                }
                else if(item is ERM200)
                {
                    ERM200 device = item as ERM200;

                    if(!deviceName.Equals(device.CustomName))
                        continue;

                    information.Add(device.CustomName);
                    information.Add(device.Name);
                    information.Add(device.SerialNumber);

                    // Fill sensor name, photodiode responsivity and wavelength
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    // Only this type reports a wavelength in the third fixed slot, formatted with
                    // the default ToString rather than a fixed number of decimals.
                    information.Add(device.Wavelength.Value.ToString() + " nm");
                    break;
                }
                else if(item is WavelengthMeter.WavelengthMeter)
                {
                    WavelengthMeter.WavelengthMeter device = item as WavelengthMeter.WavelengthMeter;

                    if(!deviceName.Equals(device.CustomName))
                        continue;

                    information.Add(device.CustomName);
                    information.Add(device.Name);
                    information.Add(device.SerialNumber);

                    // Fill sensor name, photodiode responsivity and wavelength
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    break;
                }
                else if(item is TSP01)
                {
                    TSP01 device = item as TSP01;

                    if(!deviceName.Equals(device.CustomName))
                        continue;

                    information.Add(device.CustomName);
                    information.Add(device.Name);
                    information.Add(device.SerialNumber);

                    // Fill sensor name, photodiode responsivity and wavelength
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    information.Add(string.Empty);
                    break;
                }
            }
            return information.ToArray();
        }

        #endregion Public Methods

        #region Private Methods        

        /// <summary>
        /// Gets the look up table without lock.
        /// </summary>
        /// <returns></returns>
        private List<LookUpTableItem> GetLookUpTableWithoutLock()
        {
            // Shallow copy taken without the lock. The new list shares the same LookUpTableItem
            // objects, so later changes to those objects show through, but Add and Remove on the
            // table do not.
            return this.lookUpTablePropertiesValues.ToList();
        }

        /// <summary>
        /// Reached through ConnectedMethod. It registers the device, adds its parameters, then
        /// publishes a snapshot of the table.
        /// </summary>
        private void Connect(object device)
        {
            // Objects that are not IBaseDevice are not kept, but they are still passed to
            // GetPropertiesofObject below, with a null first argument.
            if(device is IBaseDevice)
            {
                this.connectedDevices.Add(device);
            }
            // The table is filled under the shared lock while GetPropertiesofObject runs.
            lock(lockTable)
            {
                this.GetPropertiesofObject(device as IBaseDevice, device);
            }
            // The snapshot is taken now, so subscribers get the table as it was right after this
            // connect, even if the publish runs later on the UI thread.
            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
            Common.FireAsyncActionOnUI(() =>
            {
                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
            });
        }

        /// <summary>
        /// Removes the first device whose ResourceName equals Item1, then rebuilds the table from
        /// the devices that remain and publishes it.
        /// </summary>
        private void Disconnect(Tuple<string, bool, bool> connectionInfo)
        {
            // Remove the device from connected devices
            for(int i = 0, iMax = this.connectedDevices.Count; i < iMax; i++)
            {
                // The cast relies on connectedDevices holding only IBaseDevice objects. A device
                // with a null ResourceName would throw here.
                if((this.connectedDevices[i] as IBaseDevice).ResourceName.Equals(connectionInfo.Item1))
                {
                    this.connectedDevices.RemoveAt(i);
                    // Stopping right after RemoveAt keeps the loop from indexing past the
                    // shortened list, since iMax was captured before the loop started. Only one
                    // entry is removed even if more match.
                    break;
                }
            }

            // Need to update the look up table to remove the measurements attached to the deleted device
            this.PopulateAvailableMeasurementsList();

            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
            Common.FireAsyncActionOnUI(() =>
            {
                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
            });
        }

        /// <summary>
        /// Brings the table in line with the external temperature sensor: its entries are added
        /// when the sensor is present and missing, and removed when it is gone but still listed. In
        /// the other two cases nothing changes.
        /// </summary>
        private void HandlePossibleTemperatureSensor(PM400 device)
        {
            bool foundItem = false;

            // Check to see if it is already in the lookup table
            lock(lockTable)
            {
                foreach(LookUpTableItem lookup in this.lookUpTablePropertiesValues)
                {
                    if(lookup.DeviceName.Equals(device.CustomName))
                    {
                        // The sensor counts as listed if either the Celsius or the Fahrenheit
                        // entry exists for this device's custom name.
                        if(lookup.ParameterName.Equals("ExtNTCTempCelsius") || lookup.ParameterName.Equals("ExtNTCTempFahrenheit"))
                        {
                            foundItem = true;
                            break;
                        }
                    }
                }
            }

            // Add if it is connected and not in the lookup table
            if(device.extTemperatureSensor != null && !foundItem)
                this.AddTemperatureSensor(device);

            // Remove if it is not connected and is in the lookup table
            if(device.extTemperatureSensor == null && foundItem)
                this.RemoveTemperatureSensor(device);
        }

        /// <summary>
        /// Same check as the PM400 overload, using PMAnalog's extTemperatureSensor.
        /// </summary>
        private void HandlePossibleTemperatureSensor(PMAnalog device)
        {
            bool foundItem = false;

            // Check to see if it is already in the lookup table
            lock(lockTable)
            {
                foreach(LookUpTableItem lookup in this.lookUpTablePropertiesValues)
                {
                    if(lookup.DeviceName.Equals(device.CustomName))
                    {
                        if(lookup.ParameterName.Equals("ExtNTCTempCelsius") || lookup.ParameterName.Equals("ExtNTCTempFahrenheit"))
                        {
                            foundItem = true;
                            break;
                        }
                    }
                }
            }

            // Add if it is connected and not in the lookup table
            if(device.extTemperatureSensor != null && !foundItem)
                this.AddTemperatureSensor(device);

            // Remove if it is not connected and is in the lookup table
            if(device.extTemperatureSensor == null && foundItem)
                this.RemoveTemperatureSensor(device);
        }

        /// <summary>
        /// Adds the temperature sensor.
        /// </summary>
        private void AddTemperatureSensor(PM400 device)
        {
            // Reflects over the sensor's runtime type, so only the MeasurementAttribute properties
            // declared on the attached sensor become parameters.
            this.listOfTempProperties = device.extTemperatureSensor.GetType().GetProperties();
            foreach(PropertyInfo property in this.listOfTempProperties)
            {
                foreach(object attribute in property.GetCustomAttributes(true))
                {
                    if(attribute is MeasurementAttribute)
                    {
                        MeasurementAttribute tempAttribute = attribute as MeasurementAttribute;
                        if(tempAttribute != null)
                        {
                            // Links the parameter name to the sensor instance and its
                            // PropertyInfo, so the value can later be read from that object.
                            Tuple<string, object, Type, string, string, string, PropertyInfo> item =
                                new Tuple<string, object, Type, string, string, string, PropertyInfo>(
                                    device.CustomName, device.extTemperatureSensor, tempAttribute.PropertyType, tempAttribute.Name, tempAttribute.Binding, tempAttribute.Unit, property);
                            this.properties.Add(item);

                            // Values start as NaN until a reading is stored, and the converted
                            // unit starts equal to the raw unit.
                            LookUpTableItem lUItem = new LookUpTableItem()
                                {
                                    DeviceName = device.CustomName,
                                    ParameterName = tempAttribute.Name,
                                    RawValue = double.NaN,
                                    Unit = tempAttribute.Unit,
                                    ConvertedValue = double.NaN,
                                    ConvertedUnit = tempAttribute.Unit
                                };

                            lock(lockTable)
                            {
                                this.lookUpTablePropertiesValues.Add(lUItem);
                            }

                            // A snapshot is published after each added entry, so a sensor with two
                            // measurement properties fires InformationChanged twice.
                            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
                            Common.FireAsyncActionOnUI(() =>
                            {
                                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the temperature sensor.
        /// </summary>
        private void RemoveTemperatureSensor(PM400 device)
        {
            // Reflects over the ExtNTCTemperatureSensor type instead of an instance, because this
            // runs when extTemperatureSensor is already null.
            this.listOfTempProperties = typeof(ExtNTCTemperatureSensor).GetProperties();
            foreach(PropertyInfo prop in this.listOfTempProperties)
            {
                if(prop == null)
                    continue;

                object[] attributes = prop.GetCustomAttributes(true);
                if(attributes == null)
                {
                    continue;
                }

                foreach(object attribute in attributes)
                {
                    if(attribute is MeasurementAttribute)
                    {
                        MeasurementAttribute tempAttribute = attribute as MeasurementAttribute;
                        if(tempAttribute != null)
                        {
                            // Matches by custom name and attribute name, so only this device's
                            // entry is removed. Find returns null when none exists, and that case
                            // is skipped.
                            Tuple<string, object, Type, string, string, string, PropertyInfo> prop2 =
                                    this.properties.Find(item => { return item.Item1.Equals(device.CustomName) && item.Item4.Equals(tempAttribute.Name); });

                            if(prop2 != null)
                            {
                                this.properties.Remove(prop2);
                            }

                            // Removes at most one table entry per attribute name, namely the first
                            // match in list order.
                            lock(lockTable)
                            {
                                LookUpTableItem lookItem = this.lookUpTablePropertiesValues.Find(item => { return item.DeviceName.Equals(device.CustomName) && item.ParameterName.Equals(tempAttribute.Name); });
                                if(lookItem != null)
                                {
                                    this.lookUpTablePropertiesValues.Remove(lookItem);
                                }
                            }
                        }
                    }
                }
            }
            // One snapshot is published after all entries are removed, unlike the add path, which
            // publishes per entry.
            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
            Common.FireAsyncActionOnUI(() =>
            {
                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
            });
        }

        /// <summary>
        /// Adds the temperature sensor.
        /// </summary>
        private void AddTemperatureSensor(PMAnalog device)
        {
            // Same as the PM400 add path, but reads PMAnalog's attached sensor.
            this.listOfTempProperties = device.extTemperatureSensor.GetType().GetProperties();
            foreach(PropertyInfo property in this.listOfTempProperties)
            {
                foreach(object attribute in property.GetCustomAttributes(true))
                {
                    if(attribute is MeasurementAttribute)
                    {
                        MeasurementAttribute tempAttribute = attribute as MeasurementAttribute;
                        if(tempAttribute != null)
                        {
                            Tuple<string, object, Type, string, string, string, PropertyInfo> item =
                                new Tuple<string, object, Type, string, string, string, PropertyInfo>(
                                    device.CustomName, device.extTemperatureSensor, tempAttribute.PropertyType, tempAttribute.Name, tempAttribute.Binding, tempAttribute.Unit, property);
                            this.properties.Add(item);

                            LookUpTableItem lUItem = new LookUpTableItem()
                            {
                                DeviceName = device.CustomName,
                                ParameterName = tempAttribute.Name,
                                RawValue = double.NaN,
                                Unit = tempAttribute.Unit,
                                ConvertedValue = double.NaN,
                                ConvertedUnit = tempAttribute.Unit
                            };

                            lock(lockTable)
                            {
                                this.lookUpTablePropertiesValues.Add(lUItem);
                            }

                            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
                            Common.FireAsyncActionOnUI(() =>
                            {
                                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the temperature sensor.
        /// </summary>
        private void RemoveTemperatureSensor(PMAnalog device)
        {
            // Same removal as the PM400 overload, matched by this PMAnalog's custom name.
            this.listOfTempProperties = typeof(ExtNTCTemperatureSensor).GetProperties();
            foreach(PropertyInfo prop in this.listOfTempProperties)
            {
                if(prop == null)
                    continue;

                object[] attributes = prop.GetCustomAttributes(true);
                if(attributes == null)
                {
                    continue;
                }

                foreach(object attribute in attributes)
                {
                    if(attribute is MeasurementAttribute)
                    {
                        MeasurementAttribute tempAttribute = attribute as MeasurementAttribute;
                        if(tempAttribute != null)
                        {
                            Tuple<string, object, Type, string, string, string, PropertyInfo> prop2 =
                                    this.properties.Find(item => { return item.Item1.Equals(device.CustomName) && item.Item4.Equals(tempAttribute.Name); });

                            if(prop2 != null)
                            {
                                this.properties.Remove(prop2);
                            }

                            lock(lockTable)
                            {
                                LookUpTableItem lookItem = this.lookUpTablePropertiesValues.Find(item => { return item.DeviceName.Equals(device.CustomName) && item.ParameterName.Equals(tempAttribute.Name); });
                                if(lookItem != null)
                                {
                                    this.lookUpTablePropertiesValues.Remove(lookItem);
                                }
                            }
                        }
                    }
                }
            }
            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
            Common.FireAsyncActionOnUI(() =>
            {
                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
            });
        }

        /// <summary>
        /// Handles the two thermistor channels separately. Each uses its own Celsius and Fahrenheit
        /// parameter names to decide whether that channel is already listed.
        /// </summary>
        private void HandlePossibleThermistor(TSP01 device)
        {
            bool foundItem = false;

            // Check to see if it is already in the lookup table
            lock(lockTable)
            {
                foreach(LookUpTableItem lookup in this.lookUpTablePropertiesValues)
                {
                    if(lookup.DeviceName.Equals(device.CustomName))
                    {
                        if(lookup.ParameterName.Equals("ThermistorCH1C") || lookup.ParameterName.Equals("ThermistorCH1F"))
                        {
                            foundItem = true;
                            break;
                        }
                    }
                }
            }

            // Add if it is connected and not in the lookup table
            if(device.extThermistor1 != null && !foundItem)
                this.AddThermistor(device, device.extThermistor1);

            // Remove if it is not connected and is in the lookup table
            if(device.extThermistor1 == null && foundItem)
                this.RemoveThermistor(device, true);

            // Reset so the channel-2 search does not inherit channel 1's result.
            foundItem = false;

            // Check to see if it is already in the lookup table
            lock(lockTable)
            {
                foreach(LookUpTableItem lookup in this.lookUpTablePropertiesValues)
                {
                    if(lookup.DeviceName.Equals(device.CustomName))
                    {
                        if(lookup.ParameterName.Equals("ThermistorCH2C") || lookup.ParameterName.Equals("ThermistorCH2F"))
                        {
                            foundItem = true;
                            break;
                        }
                    }
                }
            }

            // Add if it is connected and not in the lookup table
            if(device.extThermistor2 != null && !foundItem)
                this.AddThermistor(device, device.extThermistor2);

            // Remove if it is not connected and is in the lookup table
            if(device.extThermistor2 == null && foundItem)
                this.RemoveThermistor(device, false);
        }

        /// <summary>
        /// Used for both channels. The parameters come from reflecting over the thermistor's
        /// runtime type, and each tuple stores this thermistor instance as the value source.
        /// </summary>
        private void AddThermistor(TSP01 device, ExtThermistor1 thermistor)
        {
            // Overwrites the shared scratch array. Any method that reads listOfTempProperties
            // afterwards sees this thermistor's properties.
            this.listOfTempProperties = thermistor.GetType().GetProperties();
            foreach(PropertyInfo property in this.listOfTempProperties)
            {
                foreach(object attribute in property.GetCustomAttributes(true))
                {
                    if(attribute is MeasurementAttribute)
                    {
                        MeasurementAttribute tempAttribute = attribute as MeasurementAttribute;
                        if(tempAttribute != null)
                        {
                            Tuple<string, object, Type, string, string, string, PropertyInfo> item =
                                new Tuple<string, object, Type, string, string, string, PropertyInfo>(
                                    device.CustomName, thermistor, tempAttribute.PropertyType, tempAttribute.Name, tempAttribute.Binding, tempAttribute.Unit, property);
                            this.properties.Add(item);

                            LookUpTableItem lUItem = new LookUpTableItem()
                            {
                                DeviceName = device.CustomName,
                                ParameterName = tempAttribute.Name,
                                RawValue = double.NaN,
                                Unit = tempAttribute.Unit,
                                ConvertedValue = double.NaN,
                                ConvertedUnit = tempAttribute.Unit
                            };

                            lock(lockTable)
                            {
                                this.lookUpTablePropertiesValues.Add(lUItem);
                            }

                            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
                            Common.FireAsyncActionOnUI(() =>
                            {
                                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the thermistor.
        /// </summary>
        private void RemoveThermistor(TSP01 device, bool isThermistor1)
        {
            // Chooses the channel-1 or channel-2 type by flag. The thermistor instance is already
            // null here, so the declared type is used for reflection.
            this.listOfTempProperties = isThermistor1 ? typeof(ExtThermistor1).GetProperties() : typeof(ExtThermistor2).GetProperties();
            if(this.listOfTempProperties != null)
            {
                foreach(PropertyInfo prop in this.listOfTempProperties)
                {
                    if(prop == null)
                        continue;

                    object[] attributes = prop.GetCustomAttributes(true);
                    if(attributes == null)
                    {
                        continue;
                    }

                    foreach(object attribute in attributes)
                    {
                        if(attribute is MeasurementAttribute)
                        {
                            MeasurementAttribute tempAttribute = attribute as MeasurementAttribute;
                            if(tempAttribute != null)
                            {
                                Tuple<string, object, Type, string, string, string, PropertyInfo> prop2 =
                                        this.properties.Find(item => { return item.Item1.Equals(device.CustomName) && item.Item4.Equals(tempAttribute.Name); });

                                // Find returns null when no tuple matches. List.Remove(null) then
                                // finds nothing and returns false, so nothing is removed.
                                this.properties.Remove(prop2);

                                lock(lockTable)
                                {
                                    // The same holds here: when no table entry matches, Remove is
                                    // passed null and the table is left unchanged.
                                    LookUpTableItem lookItem = this.lookUpTablePropertiesValues.Find(item => { return item.DeviceName.Equals(device.CustomName) && item.ParameterName.Equals(tempAttribute.Name); });
                                    this.lookUpTablePropertiesValues.Remove(lookItem);
                                }
                            }
                        }
                    }
                }
            }
            // Publishes one snapshot after both the tuple list and the table have been pruned for
            // this channel.
            List<LookUpTableItem> items = this.GetLookUpTableWithoutLock();
            Common.FireAsyncActionOnUI(() =>
            {
                this.eventAggregator.GetEvent<Events.InformationChanged>().Publish(items);
            });
        }

        #endregion Private Methods
    }
}

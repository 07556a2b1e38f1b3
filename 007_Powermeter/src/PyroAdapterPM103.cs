/*
 * Models an adapter on a pyro-type base sensor: responsivity is set instead of wavelength, and the
 * input adapter type can be switched. The constructor fills AdapterTypes from the meter model and
 * may pick a default. The settings attributes name SetResponsivity, SetInputAdapterType and
 * SetAdapterType as the methods for the bound controls. Device writes go through the meter's
 * actionQueue. UpdateWavelengthSource builds the responsivity choices from the bounds that
 * updateWavelengthOrResponsivity reads.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    public class PyroAdapterPM103 : PyroPM103
    {
        [Settings(Binding = "PyrosensorResponsivityRange", ClassType = typeof(PyroAdapterPM103), ControlType = "Label", Index = 9, Name = "ResponsivityRange", Node = "PowerMeter", PropertyType = typeof(string))]
        public string PyrosensorResponsivityRange { get; set; }

        private LimitedDouble pyrosensorResponsivity;

        /// <summary>
        /// Replaced as a whole object by updateWavelengthOrResponsivity, so one change notification
        /// carries the value and both bounds together.
        /// </summary>
        [Settings(Binding = "PyrosensorResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity", Index = 1, Mask = "nnnnn.nn", Source = "Wavelengths", Name = "Responsivity", Unit = "V/J", Node = "Device", PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
        public LimitedDouble PyrosensorResponsivity
        {
            get { return pyrosensorResponsivity; }
            set
            {
                pyrosensorResponsivity = value;
                RaisePropertyChanged("PyrosensorResponsivity");
            }
        }

        public override string WavelengthRange { get; set; }

        public override LimitedDouble Wavelength { get; set; }

        private KeyDouble adapterType;
        [Settings(Binding = "AdapterType", MethodToCall = "SetInputAdapterType", ControlType = "ComboBoxMessage", Name = "AdapterType", Node = "Device", Source = "AdapterTypes", DisplayPath = "Key", MessageBoxText = "AdapterTypeMessage", CalledMethodOnCancel = "SetAdapterType", OldValue = "OldAdapterType", Index = 0)]
        public KeyDouble AdapterType
        {
            get { return adapterType; }
            // A type with the same Value as the current one is ignored and raises no change
            // notification.
            set
            {
                if (adapterType != null && adapterType.Value == value.Value)
                    return;

                adapterType = value;
                RaisePropertyChanged("AdapterType");
            }
        }
        /// <summary>
        /// Key of the default type, named as OldValue in the settings attribute; it stays empty for
        /// a PM102, where no default is chosen.
        /// </summary>
        public string OldAdapterType { get; set; } = string.Empty;

        public PyroAdapterPM103(PMDevice powerMeter, Thorlabs.TLPMX_32.Interop.TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // PM102 offers Thermopile, plus Thermal 4Q with the driver, and selects nothing. PM103
            // offers Photodiode and Pyro and selects Pyro. Other meters offer Photodiode and
            // Thermopile; unless they are PM100A or PM101 they also get Pyro, which is selected,
            // and Thermal 4Q for PM400 or PM100D3 with the driver.
            if (powerMeter is PM102)
            {
                AdapterTypes.Add(new KeyDouble { Key = "Thermopile", Value = 2 });

                if (device.IsUsingTLPMDriver())
                    AdapterTypes.Add(new KeyDouble { Key = "Thermal 4Q", Value = 4 });
            }
            else if (powerMeter is PM103)
            {
                AdapterTypes.Add(new KeyDouble { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble { Key = "Pyro", Value = 3 });
                AdapterType = AdapterTypes[1];
                OldAdapterType = AdapterType.Key;
            }
            else
            {
                AdapterTypes.Add(new KeyDouble { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble { Key = "Thermopile", Value = 2 });

                if (!(powerMeter is PM100A) && !(powerMeter is PM101))
                {
                    AdapterTypes.Add(new KeyDouble { Key = "Pyro", Value = 3 });
                    AdapterType = AdapterTypes[2];
                    OldAdapterType = AdapterType.Key;

                    if ((powerMeter is PM400 || powerMeter.Name.Equals("PM100D3")) && device.IsUsingTLPMDriver())
                        AdapterTypes.Add(new KeyDouble { Key = "Thermal 4Q", Value = 4 });
                }
            }

            PyrosensorResponsivity = new LimitedDouble();
            Wavelength = new LimitedDouble();
        }

        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();
        }

        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool settingsChanged = false;

            device.getPyrosensorResponsivity(0, out double rspDefault, ChannelIndex);
            device.getPyrosensorResponsivity(1, out double lBound, ChannelIndex);
            device.getPyrosensorResponsivity(2, out double uBound, ChannelIndex);

            // The lower bound is raised to at least 0.001, so a reported 0 becomes 0.001; the
            // default passes through CoerceFloat before the comparison.
            lBound = lBound < 0.001 ? 0.001 : lBound;
            rspDefault = CoerceFloat(rspDefault);

            // When the value and both bounds are unchanged, false is returned and nothing is
            // replaced.
            if (PyrosensorResponsivity.LowerBound == lBound && PyrosensorResponsivity.Value == rspDefault && PyrosensorResponsivity.UpperBound == uBound)
                return settingsChanged;

            settingsChanged = true;

            // With sendSettingsToGUI false the change is reported as true but not applied.
            if (!sendSettingsToGUI)
                return settingsChanged;

            PyrosensorResponsivity = new LimitedDouble { Value = rspDefault, LowerBound = lBound, UpperBound = uBound };
            currentlySetResponsivity = PyrosensorResponsivity.Value;

            return settingsChanged;
        }

        public override void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(() =>
            {
                if (Wavelengths.Count == 0)
                {
                    bool isValueSet = false;
                    // An empty list gets three evenly spaced entries from the lower bound up;
                    // bounds 0.001 and 3.001 give 0.001, 1.001 and 2.001. The upper bound itself
                    // is not included, and the current value is appended if it matches none of
                    // them.
                    double range = (PyrosensorResponsivity.UpperBound - PyrosensorResponsivity.LowerBound) / 3;

                    for (int i = 0; i < 3; i++)
                    {
                        LimitedDouble wl = new LimitedDouble { Value = PyrosensorResponsivity.LowerBound + (range * i), LowerBound = PyrosensorResponsivity.LowerBound, UpperBound = PyrosensorResponsivity.UpperBound };
                        Wavelengths.Add(wl);

                        if (wl.Value == PyrosensorResponsivity.Value)
                            isValueSet = true;
                    }

                    if (!isValueSet)
                    {
                        LimitedDouble wl = new LimitedDouble { Value = PyrosensorResponsivity.Value, LowerBound = PyrosensorResponsivity.LowerBound, UpperBound = PyrosensorResponsivity.UpperBound };
                        Wavelengths.Add(wl);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void SetResponsivity(double rsp)
        {
            // set command to actionQueue
            PowerMeter.actionQueue.Enqueue(() =>
            {
                // On the worker: writes the responsivity, clears the cached value ranges and
                // rereads all settings.
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set pyro responsivity: " + rsp.ToString());
                device.setPyrosensorResponsivity(rsp, ChannelIndex);
                MeasurementValueRangesForCompute.Clear();
                updateSettings(true);
            });
        }

        public void SetInputAdapterType(KeyDouble inputRange)
        {
            // Types with a Value of 0 or less are ignored.
            if (inputRange.Value <= 0)
                return;

            // set command to actionQueue
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key.ToString());
                // The type Value is sent as a short, e.g. 3 for Pyro.
                device.setInputAdapterType((short)inputRange.Value, ChannelIndex);
                // Wait for restart of device
                System.Threading.Thread.Sleep(1500);
                // Close and restart communication
                PowerMeter.Close();
            });
        }
        
        public void SetAdapterType()
        {
            // Reads the type back from the device and selects the entry with the same Value on the
            // UI thread; if none matches, AdapterType keeps its current value.
            PowerMeter.actionQueue.Enqueue(() =>
            {
                short inputType = 0;
                device.getInputAdapterType(out inputType, ChannelIndex);

                Common.FireAsyncActionOnUI(() =>
                {
                    foreach (var type in AdapterTypes)
                    {
                        if (type.Value == inputType)
                        {
                            AdapterType = type;
                            break;
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            });
        }
    }
}

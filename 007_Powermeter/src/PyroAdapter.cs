/*
 * Adapts a pyroelectric sensor channel of a TLPMX-driven power meter to a settings UI. The
 * constructor fills AdapterTypes with choices that depend on the meter model and, on some models,
 * on IsUsingTLPMDriver, and may preselect Pyro. updateWavelengthOrResponsivity reads the
 * responsivity and its bounds from the device into PyrosensorResponsivity. UpdateWavelengthSource
 * then turns those bounds into preset entries in the Wavelengths list on the UI thread. The Set
 * methods put their device writes on PowerMeter.actionQueue instead of calling the device
 * directly. The Settings attributes tie properties to controls by name and name the methods a
 * control calls.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using System.Threading;
using Prism.Mvvm;
using System.Windows.Threading;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class PyroAdapter : Pyro
    {
        private LimitedDouble pyrosensorResponsivity;

        [Settings(Binding = "PyrosensorResponsivityRange", ClassType = typeof(PyroAdapter), ControlType = "Label", Index = 9, Name = "ResponsivityRange", Node = "PowerMeter", PropertyType = typeof(string))]
        public string PyrosensorResponsivityRange { get; set; }

        /// <summary>
        /// The control offers the entries of Wavelengths, which this class fills with responsivity
        /// presets rather than wavelengths, and a chosen value goes to SetResponsivity.
        /// </summary>
        [Settings(Binding = "PyrosensorResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity",
            Index = 1, Mask = "-nnnn.n", Source = "Wavelengths", Name = "Responsivity", Unit = "mV/J", Node = "Device", PropertyType = typeof(LimitedDouble),
            EnableDisabling = true)]
        public LimitedDouble PyrosensorResponsivity
        {
            get { return this.pyrosensorResponsivity; }
            set
            {
                this.pyrosensorResponsivity = value;
                this.RaisePropertyChanged("PyrosensorResponsivity");
            }
        }
        public override string WavelengthRange { get; set; }
        public override LimitedDouble Wavelength { get; set; }

        private KeyDouble adapterType;
        [Settings(Binding = "AdapterType", MethodToCall = "SetInputAdapterType", ControlType = "ComboBoxMessage",
            Name = "AdapterType", Node = "Device", Source = "AdapterTypes",
            DisplayPath = "Key", MessageBoxText = "AdapterTypeMessage", CalledMethodOnCancel = "SetAdapterType", OldValue = "OldAdapterType", Index = 0)]
        public KeyDouble AdapterType
        {
            get { return this.adapterType; }
            set
            {
                // Assigning an entry with the same Value as the current one is ignored, so no
                // PropertyChanged is raised and the ComboBox handler is not triggered again.
                if (this.adapterType != null && this.adapterType.Value == value.Value)
                {
                    return;
                }
                this.adapterType = value;
                this.RaisePropertyChanged("AdapterType");
            }
        }

        public string OldAdapterType { get; set; } = string.Empty;

        public PyroAdapter(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Each branch adds its own list of types; the numeric Value is what
            // SetInputAdapterType later sends to the device as a short.
            if (powerMeter is PM102)
            {
                AdapterTypes.Add(new KeyDouble { Key = "Thermopile", Value = 2 });
                if (device.IsUsingTLPMDriver())
                {
                    AdapterTypes.Add(new KeyDouble { Key = "Thermal 4Q", Value = 4 });
                }
            }
            else if (powerMeter is PM103)
            {
                AdapterTypes.Add(new KeyDouble { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble { Key = "Pyro", Value = 3 });
                // On PM103 index 1 is Pyro, so Pyro starts out selected.
                AdapterType = AdapterTypes[1];
                OldAdapterType = AdapterType.Key;
            }
            else
            {
                AdapterTypes.Add(new KeyDouble { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble { Key = "Thermopile", Value = 2 });
                // PM100A and PM101 get only Photodiode and Thermopile, and no type is preselected.
                if (!(powerMeter is PM100A || powerMeter is PM101))
                {
                    AdapterTypes.Add(new KeyDouble { Key = "Pyro", Value = 3 });
                    // Index 2 is Pyro in this branch, because Photodiode and Thermopile were added
                    // first.
                    AdapterType = AdapterTypes[2];
                    OldAdapterType = AdapterType.Key;
                    if (powerMeter is PM400 || powerMeter is PM5020)
                    {
                        if (device.IsUsingTLPMDriver())
                        {
                            AdapterTypes.Add(new KeyDouble { Key = "Thermal 4Q", Value = 4 });
                        }
                    }
                }
            }
            this.PyrosensorResponsivity = new LimitedDouble();
            this.Wavelength = new LimitedDouble();
            // AdapterType may be set by one of the branches above; for PM102, PM100A and PM101
            // nothing here assigns it, so it stays null and OldAdapterType stays empty.
            OldAdapterType = AdapterType?.Key ?? string.Empty;
        }

        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool settingsChanged = false;
            double tempResponsivity;
            // The device is read three times with different unit selectors to get the current
            // value, the minimum and the maximum.
            device.getPyrosensorResponsivity((short)TLPMX.PyrosensorResponsivityUnits.ResponsivityIsJ, out tempResponsivity, ChannelIndex);

            double tempMin;
            device.getPyrosensorResponsivity((short)TLPMX.PyrosensorResponsivityUnits.MinResponsivity, out tempMin, ChannelIndex);
            double tempMax;
            device.getPyrosensorResponsivity((short)TLPMX.PyrosensorResponsivityUnits.MaxResponsivity, out tempMax, ChannelIndex);
            // A minimum below 0.001 is raised to 0.001, so a reported minimum of 0 becomes 0.001.
            tempMin = tempMin < 0.001 ? 0.001 : tempMin;
            tempResponsivity = CoerceFloat(tempResponsivity);
            // The method returns false only when the bounds and the value all equal the stored
            // ones.
            if (this.PyrosensorResponsivity.LowerBound == tempMin
                && this.PyrosensorResponsivity.Value == tempResponsivity
                && this.PyrosensorResponsivity.UpperBound == tempMax)
            {
                return settingsChanged;
            }
            settingsChanged = true;
            // When sendSettingsToGUI is false, it reports the change but leaves the property and
            // currentlySetResponsivity untouched, so a later call with true still sees the
            // difference.
            if (!sendSettingsToGUI)
            {
                return settingsChanged;
            }
            this.PyrosensorResponsivity = new LimitedDouble { Value = tempResponsivity, LowerBound = tempMin, UpperBound = tempMax };
            this.currentlySetResponsivity = this.PyrosensorResponsivity.Value;
            return settingsChanged;
        }

        public override void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(() =>
            {
                // Presets are built only while the list is empty, so they keep the bounds that
                // were current when the list was first filled.
                if (this.Wavelengths.Count == 0)
                {
                    bool rspExists = false;
                    // The range is split into three steps, and the loop adds only the starting
                    // points. For bounds 0.001 to 3.001 the step is 1, which gives 0.001, 1.001
                    // and 2.001; the upper bound itself is never added.
                    var step = (this.PyrosensorResponsivity.UpperBound - this.PyrosensorResponsivity.LowerBound) / 3;

                    for (int i = 0; i < 3; i++)
                    {
                        var rspFactory = new LimitedDouble
                        {
                            Value = this.PyrosensorResponsivity.LowerBound + step * i,
                            LowerBound = PyrosensorResponsivity.LowerBound,
                            UpperBound = PyrosensorResponsivity.UpperBound
                        };
                        this.Wavelengths.Add(rspFactory);
                        if (rspFactory.Value == this.PyrosensorResponsivity.Value)
                        {
                            rspExists = true;
                        }
                    }
                    // If the current value matches no preset exactly, for example 1.5 in that
                    // range, it is added as a fourth entry so the control can show it.
                    if (!rspExists)
                    {
                        var rspFinal = new LimitedDouble { Value = this.PyrosensorResponsivity.Value, LowerBound = PyrosensorResponsivity.LowerBound, UpperBound = PyrosensorResponsivity.UpperBound };
                        this.Wavelengths.Add(rspFinal);
                    }
                }
            }, DispatcherPriority.Normal);
        }

        public void SetResponsivity(double rsp)
        {
            PowerMeter.actionQueue.Enqueue(delegate
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set pyro responsivity: " + rsp.ToString());
                this.device.setPyrosensorResponsivity(rsp, this.ChannelIndex);
                // The cached ranges are cleared before updateSettings(true), so they are computed
                // again under the new responsivity.
                MeasurementValueRangesForCompute.Clear();
                this.updateSettings(true);
            });
        }

        public void SetInputAdapterType(KeyDouble inputRange)
        {
            // A Value of zero or below is ignored and nothing is queued.
            if (inputRange.Value <= 0)
            {
                return;
            }
            PowerMeter.actionQueue.Enqueue(delegate
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key.ToString());
                this.device.setInputAdapterType((short)inputRange.Value, this.ChannelIndex);
                // After the write, the queued action pauses for 1.5 s on the queue's thread and
                // then calls PowerMeter.Close(), so changing the adapter type ends with the meter
                // closed.
                Thread.Sleep(1500);
                PowerMeter.Close();
            });
        }

        /// <summary>
        /// The attribute uses this as the method to call on cancel. It reads the type that is
        /// really set on the device and selects the matching entry on the UI thread; if no entry
        /// matches, AdapterType stays as it is.
        /// </summary>
        public void SetAdapterType()
        {
            PowerMeter.actionQueue.Enqueue(delegate
            {
                short inputType = 0;
                this.device.getInputAdapterType(out inputType, this.ChannelIndex);
                Common.FireAsyncActionOnUI(() =>
                {
                    foreach (var item in this.AdapterTypes)
                    {
                        if (item.Value == inputType)
                        {
                            this.AdapterType = item;
                            break;
                        }
                    }
                }, DispatcherPriority.Normal);
            });
        }
    }
}

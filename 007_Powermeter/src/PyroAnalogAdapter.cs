/*
 * Extends the pyro channel for use behind an input adapter. Beyond the analog voltage and
 * responsivity settings, it exposes a pyrosensor responsivity bounded by device-reported limits
 * and a choice of adapter type. The constructor builds the adapter choices per power meter class
 * and preselects Pyro where it is offered. updateWavelengthOrResponsivity reads the typical,
 * minimum and maximum responsivity from the device, and UpdateWavelengthSource turns those bounds
 * into the picklist kept in Wavelengths. The setting methods queue their device calls on
 * PowerMeter.actionQueue. Changing the adapter type closes the power meter, and SetAdapterType,
 * named as the cancel method, reads the device's type back to restore the selection.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class PyroAnalogAdapter : Pyro
    {
        [Measurement(
            Name = "AnalogVoltage",
            Binding = "AnalogVoltageValue",
            Unit = "V",
            Range = "AnalogVoltageRange",
            PropertyType = typeof(LimitedDoubleData),
            ClassType = typeof(PhotoAnalog),
            UseForMonitoring = false
        )]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }
        [Settings(
            Binding = "AnalogResponsivity",
            ControlType = "AnalogRespControl",
            MethodToCall = "SetAnalogResponsivity",
            Name = "AnalogResponsivity",
            Unit = "",
            Node = "Device",
            Source = "AnalogResponsivities",
            TitleKey = "EditAnalogResponsivity",
            UnitsSource = "AnalogResponsivityUnits",
            Index = 30
        )]
        public override BindKeyDouble AnalogResponsivity
        {
            get => analogResponsivity;
            set
            {
                analogResponsivity = value;
            }
        }
        private LimitedDouble pyrosensorResponsivity;
        private KeyDouble adapterType;
        #region Properties
        [Settings(
            Binding = "PyrosensorResponsivityRange",
            ClassType = typeof(PyroAdapter),
            ControlType = "Label",
            Index = 9,
            Name = "ResponsivityRange",
            Node = "PowerMeter",
            PropertyType = typeof(string)
        )]
        public string PyrosensorResponsivityRange { get; set; }

        [Settings(
            Binding = "PyrosensorResponsivity",
            ControlType = "SpecialControl",
            MethodToCall = "SetResponsivity",
            Index = 1,
            Mask = "-nnnn.n",
            Source = "Wavelengths",
            Name = "Responsivity",
            Unit = "mV/J",
            Node = "Device",
            PropertyType = typeof(LimitedDouble),
            EnableDisabling = true
        )]
        public LimitedDouble PyrosensorResponsivity
        {
            get => pyrosensorResponsivity;
            // Raises the change notification on every assignment, including the same instance,
            // which is why updateWavelengthOrResponsivity builds a new object.
            set
            {
                pyrosensorResponsivity = value;
                RaisePropertyChanged(nameof(PyrosensorResponsivity));
            }
        }

        [Settings(
            Binding = "AdapterType",
            MethodToCall = "SetInputAdapterType",
            ControlType = "ComboBoxMessage",
            Name = "AdapterType",
            Node = "Device",
            Source = "AdapterTypes",
            DisplayPath = "Key",
            MessageBoxText = "AdapterTypeMessage",
            CalledMethodOnCancel = "SetAdapterType",
            OldValue = "OldAdapterType",
            Index = 0
        )]
        public KeyDouble AdapterType
        {
            get => adapterType;
            set
            {
                // Skips an assignment whose Value matches the current one, so no notification
                // fires. The first assignment, while adapterType is null, always goes through.
                if (adapterType != null && adapterType.Value == value.Value)
                {
                    return;
                }
                adapterType = value;
                RaisePropertyChanged(nameof(AdapterType));
            }
        }
        #endregion
        public PyroAnalogAdapter(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Same TLPM-only setup as the plain analog pyro: a 0–100 V voltage range, three
            // responsivity presets and six unit factors from 1e-6 to 1e9 V/J.
            if (device.IsUsingTLPMDriver())
            {
                AnalogVoltageValue = new LimitedDoubleData
                {
                    LowerBound = 0,
                    Value = 0,
                    UpperBound = 100
                };
                AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/J", 0.001));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 V/J", 1));
                AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/J", 1000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/J", 0.000001));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/J", 0.001));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("V/J", 1));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/J", 1000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/J", 1000000));
                AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/J", 1000000000));
            }

            // The Value of each adapter entry is the code later cast to short and sent by
            // SetInputAdapterType.
            if (powerMeter is PM102)
            {
                // PM102 gets Thermopile, plus Thermal 4Q under the TLPM driver, and no entry is
                // preselected.
                AdapterTypes.Add(new KeyDouble { Key = "Thermopile", Value = 2 });
                if (device.IsUsingTLPMDriver())
                {
                    AdapterTypes.Add(new KeyDouble { Key = "Thermal 4Q", Value = 4 });
                }
            }
            else if (powerMeter is PM103)
            {
                // PM103 lists Photodiode and Pyro, and index 1 selects Pyro.
                AdapterTypes.Add(new KeyDouble { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble { Key = "Pyro", Value = 3 });
                AdapterType = AdapterTypes[1];
                OldAdapterType = AdapterType.Key;
            }
            else
            {
                // Every other meter starts with Photodiode and Thermopile; PM100A and PM101 get
                // nothing more.
                AdapterTypes.Add(new KeyDouble { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble { Key = "Thermopile", Value = 2 });
                if (!(powerMeter is PM100A || powerMeter is PM101))
                {
                    // Pyro lands at index 2 here, so AdapterTypes[2] selects it.
                    AdapterTypes.Add(new KeyDouble { Key = "Pyro", Value = 3 });
                    AdapterType = AdapterTypes[2];
                    OldAdapterType = AdapterType.Key;
                    // Only PM400, PM5020 or a meter whose Name is exactly "PM100D3" adds Thermal
                    // 4Q, and only under the TLPM driver.
                    if (powerMeter is PM400 || powerMeter is PM5020 || powerMeter.Name.Equals("PM100D3"))
                    {
                        if (device.IsUsingTLPMDriver())
                        {
                            AdapterTypes.Add(new KeyDouble { Key = "Thermal 4Q", Value = 4 });
                        }
                    }
                }
            }
            // Gives updateWavelengthOrResponsivity a non-null instance for its first bound
            // comparison.
            PyrosensorResponsivity = new LimitedDouble();
            Wavelength = new LimitedDouble();
            // AdapterType is null for PM102, PM100A and PM101, so OldAdapterType stays empty.
            OldAdapterType = AdapterType?.Key ?? string.Empty;
        }
        public string OldAdapterType { get; set; } = string.Empty;
        public override string WavelengthRange { get; set; }

        public override LimitedDouble Wavelength { get; set; }

        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool updated = false;
            // Three reads of the same channel fetch the typical, minimum and maximum responsivity
            // that make up the new bounds.
            device.getPyrosensorResponsivity((short)TLPMX.ResponsivitySetting.Typical, out double nominal, ChannelIndex);
            device.getPyrosensorResponsivity((short)TLPMX.ResponsivitySetting.Minimum, out double min, ChannelIndex);
            device.getPyrosensorResponsivity((short)TLPMX.ResponsivitySetting.Maximum, out double max, ChannelIndex);
            // Floors the minimum at 0.001; a reported minimum of 0 becomes 0.001 before the
            // comparison below.
            min = (min < 0.001) ? 0.001 : min;
            nominal = CoerceFloat(nominal);
            // Returns false when the device values match the current bounds and value exactly.
            if (PyrosensorResponsivity.LowerBound == min && PyrosensorResponsivity.Value == nominal && PyrosensorResponsivity.UpperBound == max)
            {
                return updated;
            }
            updated = true;

            // Reports a change (true) while leaving PyrosensorResponsivity as it is.
            if (!sendSettingsToGUI)
            {  //responsivity was already updates by the set result value function
                return updated;
            }

            // Assigns a fresh object so the setter notifies the GUI of all three numbers together.
            PyrosensorResponsivity = new LimitedDouble
            {
                Value = nominal,
                LowerBound = min,
                UpperBound = max
            };
            currentlySetResponsivity = PyrosensorResponsivity.Value; // update value. The sent value from GUI is not being read back from the device 
            return updated;
        }

        public override void UpdateWavelengthSource()
        {
            // Runs on the UI thread because Wavelengths is the bound source of the responsivity
            // control.
            Common.FireActionOnUI(() =>
            {

                // The list is built once; while it has entries, later bound changes do not rebuild
                // it.
                if (Wavelengths.Count > 0)
                {
                    return;
                }
                bool existingResponsivness = false;

                // Gives three evenly spaced entries starting at the lower bound, never reaching
                // the upper one. For example, bounds 0.001..3.001 give a step of 1.0 and entries
                // 0.001, 1.001 and 2.001.
                double stepSize = (PyrosensorResponsivity.UpperBound - PyrosensorResponsivity.LowerBound) / 3;
                for (int j = 0; j < 3; j++)
                {

                    LimitedDouble responsivityLimited = new LimitedDouble
                    {
                        Value = PyrosensorResponsivity.LowerBound + stepSize * j,
                        LowerBound = PyrosensorResponsivity.LowerBound,
                        UpperBound = PyrosensorResponsivity.UpperBound
                    };
                    Wavelengths.Add(responsivityLimited);
                    // Exact double equality, so the current value counts as present only if it
                    // equals a step exactly.
                    if (responsivityLimited.Value == PyrosensorResponsivity.Value)
                    {
                        existingResponsivness = true;
                    }
                }
                // Appends the current responsivity as a fourth entry so the picklist can show the
                // selected value.
                if (!existingResponsivness)
                {
                    LimitedDouble newResponsivity = new LimitedDouble
                    {
                        Value = PyrosensorResponsivity.Value,
                        LowerBound = PyrosensorResponsivity.LowerBound,
                        UpperBound = PyrosensorResponsivity.UpperBound
                    };
                    Wavelengths.Add(newResponsivity);
                }
            }, DispatcherPriority.Normal);
        }

        #region InvokedMethods
        /// <summary>
        /// Called with the chosen responsivity; the device write and the refresh run later on the
        /// action queue, in order with other device work.
        /// </summary>
        public void SetResponsivity(double rsp)
        {
            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set pyro responsivity: " + rsp);
                device.setPyrosensorResponsivity(rsp, ChannelIndex);
                // Clears the cached ranges so updateSettings recomputes them with the new
                // responsivity.
                MeasurementValueRangesForCompute.Clear();
                updateSettings(true);
            });
        }

        public void SetInputAdapterType(KeyDouble inputRange)
        {
            if (inputRange.Value <= 0)
            {
                //exit early, since there is an update step that sets the range to -1. The device returns an error if setting - 1 as adapter type.
                return;
            }

            PowerMeter.actionQueue.Enqueue(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key);
                // Sends the entry's Value as the adapter code: 1 Photodiode, 2 Thermopile, 3 Pyro,
                // 4 Thermal 4Q.
                device.setInputAdapterType((short)inputRange.Value, ChannelIndex);
                System.Threading.Thread.Sleep(1500); //this is needed to give the hardware some time to reset before closing
                // The connection is closed after every adapter change, so the channel does not
                // keep measuring with the old type.
                PowerMeter.Close();
            });
        }

        /// <summary>
        /// Restores the selection from the device, for example after the adapter-type message is
        /// cancelled.
        /// </summary>
        public void SetAdapterType()
        {
            PowerMeter.actionQueue.Enqueue(() =>
            {
                short inputType = 0;
                // The type is read on the action queue thread, and only the selection update is
                // posted to the UI.
                device.getInputAdapterType(out inputType, ChannelIndex);
                Common.FireAsyncActionOnUI(() =>
                {
                    // Selects the first entry whose Value matches the device code; if none
                    // matches, AdapterType keeps its current value.
                    foreach (KeyDouble inputAdpype in AdapterTypes)
                    {
                        if (inputAdpype.Value == inputType)
                        {
                            AdapterType = inputAdpype;
                            return;
                        }
                    }
                }, DispatcherPriority.Normal);
            });
        }
        #endregion
    }

}

/*
 * Represents a thermopile input channel whose adapter type and responsivity are read from and
 * written to the device through the TLPMX interop object. The constructor fills AdapterTypes with
 * the choices for the power meter model and selects a default. updateWavelengthOrResponsivity
 * pulls the responsivity and its bounds from the device, and UpdateWavelengthSource turns those
 * bounds into a list of preset values on the UI thread. Writes go through PowerMeter.actionQueue:
 * SetResponsivity writes and then refreshes the settings, SetInputAdapterType writes and then
 * closes the meter, and SetAdapterType reads the device back to reselect the matching entry.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;



namespace Powermeter
{
    /// <summary>
    /// Class for the W2, P2, ... Power Meter
    /// </summary>
    public class ThermoAdapter : ThermopileWithAccelerationTau
    {
        #region Members
        /// <summary>
        /// Backing field for ThermopileResponsivity; it holds the value together with the lower and
        /// upper bounds reported by the device.
        /// </summary>
        private LimitedDouble thermopileResponsivity;

        [Settings(Binding = "ThermopileResponsivityRange", ControlType = "Label", Index = 9,
            Name = "ResponsivityRange", Node = "PowerMeter", PropertyType = typeof(string), ClassType = typeof(ThermoAdapter))]
        public string ThermopileResponsivityRange { get; set; }

        [Settings(Binding = "ThermopileResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity", Index = 1,
            Name = "Responsivity", Unit = "mV/W", Mask = "-nnnn.n", Source = "Wavelengths", Node = "Device", PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
        public LimitedDouble ThermopileResponsivity
        {
            get { return thermopileResponsivity; }
            set
            {
                thermopileResponsivity = value;
                RaisePropertyChanged("ThermopileResponsivity");
            }
        }


        /// <summary>
        /// Wavelength and WavelengthRange are plain auto-properties here; the constructor sets
        /// Wavelength to an empty LimitedDouble.
        /// </summary>
        public override string WavelengthRange { get; set; }
        public override LimitedDouble Wavelength { get; set; }



        private KeyDouble adapterType;
        /// <summary>
        /// Adapter type key and value
        /// Key: Adapter type string
        /// Value: 1 = photodiode, 2 = thermopile, 3 = pyro, 4 = 4quadrant
        /// </summary>
        [Settings(Binding = "AdapterType", MethodToCall = "SetInputAdapterType", ControlType = "ComboBoxMessage", Name = "AdapterType",
            Node = "Device", Source = "AdapterTypes", DisplayPath = "Key", MessageBoxText = "AdapterTypeMessage",
            CalledMethodOnCancel = "SetAdapterType", OldValue = "OldAdapterType", Index = 0)]
        public KeyDouble AdapterType
        {
            get { return adapterType; }
            set
            {
                // An entry with the same numeric Value as the current selection is ignored, so
                // reselecting the same adapter type raises no change notification.
                if (adapterType != null && adapterType.Value == value.Value)
                    return;

                adapterType = value;
                RaisePropertyChanged("AdapterType");
            }
        }

        /// <summary>
        /// Key of the adapter type selected when the constructor finishes, or empty when none was
        /// selected; the AdapterType attribute names this property as OldValue.
        /// </summary>
        public string OldAdapterType { get; set; } = string.Empty;
        #endregion Members



        #region Constructor
        public ThermoAdapter(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Entry order matters because the default is picked by index: the Thermopile entry
            // must stay at index 0 for PM102 and at index 1 for the other models.
            if (powerMeter is PM102)
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                if(device.IsUsingTLPMDriver())
                    AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                AdapterType = AdapterTypes[0];
            }
            else if (powerMeter is PM103)
            {
                // PM103 gets no default selection here, so AdapterType stays null until
                // SetAdapterType or the user sets it, and OldAdapterType stays empty.
                AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
            }
            else
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                // PM100A and PM101 get only Photodiode and Thermopile. The other models add Pyro,
                // and PM400, PM5020 and the model named PM100D3 also add Thermal 4Q when the TLPM
                // driver is in use.
                if (!(powerMeter is PM100A || powerMeter is PM101))
                {
                    AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
                    if (powerMeter is PM400 || powerMeter is PM5020 || powerMeter.Name.Equals("PM100D3"))
                    {
                        if (device.IsUsingTLPMDriver())
                            AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                    }
                }
                AdapterType = AdapterTypes[1];
            }

            ThermopileResponsivity = new LimitedDouble();
            Wavelength = new LimitedDouble();
            // The null-conditional keeps this an empty string for PM103, where no default is
            // selected.
            OldAdapterType = AdapterType?.Key ?? string.Empty;
        }
        #endregion Constructor

        #region Methods
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool hasChanged = false;
            // Serial devices get a 15 ms pause before the three queries.
            if (PowerMeter.IsSerialDevice)
            {
                System.Threading.Thread.Sleep(15);
            }

            // The first argument picks what is read: 0, 1 and 2 fill resp, respMin and respMax,
            // which are used below as the value, the lower bound and the upper bound.
            double resp;
            device.getThermopileResponsivity(0, out resp, (ushort)ChannelIndex);

            double respMin;
            device.getThermopileResponsivity(1, out respMin, (ushort)ChannelIndex);
            // The lower bound is floored at 0.001, so a reported 0 becomes 0.001.
            respMin = respMin < 0.001 ? 0.001 : respMin;

            double respMax;
            device.getThermopileResponsivity(2, out respMax, (ushort)ChannelIndex);

            resp = CoerceFloat(resp);

            #region Responsivity
            // The comparison is exact, and false is returned only when all three numbers match the
            // stored ones.
            if (ThermopileResponsivity.LowerBound == respMin && ThermopileResponsivity.Value == resp
                && ThermopileResponsivity.UpperBound == respMax)
            {
                // nothing changed
                return hasChanged;
            }

            hasChanged = true;
            // With sendSettingsToGUI false, the change is reported but the property is left as it
            // is, so a later call still sees the difference and returns true again.
            if (!sendSettingsToGUI)
                return hasChanged;

            // new responsivity
            ThermopileResponsivity = new LimitedDouble()
            {
                Value = resp,
                LowerBound = respMin,
                UpperBound = respMax
            };
            // currentlySetResponsivity follows the value just read from the device.
            currentlySetResponsivity = ThermopileResponsivity.Value;
            #endregion Responsivity

            return hasChanged;
        }

        public override void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(new Action(() =>
            {
              
                bool valueInSource = false;

                // Presets are generated only while the list is empty, so later changes to the
                // bounds do not rebuild them.
                if (Wavelengths.Count == 0)
                {
                    
                    // This makes three presets at lower, lower+step and lower+2*step, where step
                    // is a third of the span. Bounds 0 to 30 give 0, 10 and 20, so the upper bound
                    // itself is never a preset.
                    double steps = (ThermopileResponsivity.UpperBound - ThermopileResponsivity.LowerBound) / 3;

                    for (int i = 0; i < 3; i++)
                    {
                        #region Generate Responsivity
                        LimitedDouble wave = new LimitedDouble()
                        {
                            Value = ThermopileResponsivity.LowerBound + (steps * i),
                            LowerBound = ThermopileResponsivity.LowerBound,
                            UpperBound = ThermopileResponsivity.UpperBound
                        };
                        #endregion Generate Responsivity
                        Wavelengths.Add(wave);
                        if (wave.Value == ThermopileResponsivity.Value) valueInSource = true;
                    }
                    // If the current responsivity is not one of the presets, it is appended as a
                    // fourth entry. With bounds 0 to 30 and a value of 12, the list becomes 0, 10,
                    // 20, 12.
                    if (!valueInSource)
                    {
                        LimitedDouble wave = new LimitedDouble()
                        {
                            Value = ThermopileResponsivity.Value,
                            LowerBound = ThermopileResponsivity.LowerBound,
                            UpperBound = ThermopileResponsivity.UpperBound
                        };
                        Wavelengths.Add(wave);
                    }
                }
                
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Sets the thermopile responsivity
        /// </summary>
        /// <param name="rsp">thermopile responsivity</param>
        public void SetResponsivity(double rsp)
        {
            // The write, the clearing of MeasurementValueRangesForCompute and the settings refresh
            // run in this order on the meter's action queue, after any actions already queued.
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set thermopile responsivity: " + rsp.ToString());
                device.setThermopileResponsivity(rsp, (ushort)ChannelIndex);
                MeasurementValueRangesForCompute.Clear();
                updateSettings(sendSettingsToGUI: true);
            }));
        }

        public void SetInputAdapterType(KeyDouble inputRange)
        {

            // Entries with a Value of 0 or less are ignored, and nothing is queued for them.
            if (inputRange.Value <= 0)
                return;

            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key.ToString());
                device.setInputAdapterType((short)(inputRange.Value), (ushort)ChannelIndex);
                // After the write, the queued action waits 1.5 s and then closes the power meter,
                // holding the queue for that time.
                System.Threading.Thread.Sleep(1500);
                PowerMeter.Close();
            }));
        }

        /// <summary>
        /// Reads the adapter type from the device on the action queue, then selects the
        /// AdapterTypes entry with the same Value on the UI thread; the AdapterType attribute names
        /// this method as CalledMethodOnCancel.
        /// </summary>
        public void SetAdapterType()
        {
            PowerMeter.actionQueue.Enqueue(new Action(() =>
            {
                short inputType = 0;
                device.getInputAdapterType(out inputType, (ushort)ChannelIndex);

                Common.FireAsyncActionOnUI(new Action(() =>
                {
                    foreach (KeyDouble item in AdapterTypes)
                    {
                        // If no entry matches the value from the device, AdapterType keeps its
                        // current selection.
                        if (item.Value == inputType)
                        {
                            AdapterType = item;
                            return;
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }));
        }
        #endregion Methods
    }
}

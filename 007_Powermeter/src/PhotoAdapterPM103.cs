/*
 * A PhotoPM103 channel that adds photodiode responsivity handling and an adapter-type choice. It
 * uses the same pattern as the four-quadrant adapter, but measurement is left entirely to the base
 * class. The constructor builds AdapterTypes for the meter model and selects its first entry.
 * Responsivity is read back from the device with bounds. Responsivity presets are filled on the UI
 * thread, and adapter and responsivity changes are queued on PowerMeter.actionQueue.
 */
using System;
using System.Threading;
using System.Windows.Threading;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    public class PhotoAdapterPM103 : PhotoPM103
    {
        private LimitedDouble photodiodeResponsivity;
        [SettingsAttribute(Binding = "PhotodiodeResponsivityRange", ClassType = typeof(PhotoAdapterPM103), ControlType = "Label", Index = 9, Name = "ResponsivityRange", Node = "PowerMeter", PropertyType = typeof(string))]
        public string PhotodiodeResponsivityRange { get; set; }

        /// <summary>
        /// Edited through SetResponsivity. Its preset list, Wavelengths, holds responsivity values
        /// in mA/W.
        /// </summary>
        [SettingsAttribute(Binding = "PhotodiodeResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity", Index = 1, Mask = "-nnnn.n", Source = "Wavelengths", Name = "Responsivity", Unit = "mA/W", Node = "Device", PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
        public LimitedDouble PhotodiodeResponsivity
        {
            get { return photodiodeResponsivity; }
            set
            {
                photodiodeResponsivity = value;
                RaisePropertyChanged("PhotodiodeResponsivity");
            }
        }
        public override string WavelengthRange { get; set; }
        public override LimitedDouble Wavelength { get; set; }
        /// <summary>
        /// Named as OldValue in the AdapterType settings attribute. The constructor sets it to the
        /// key of the first adapter entry.
        /// </summary>
        public string OldAdapterType { get; set; } = string.Empty;

        private KeyDouble adapterType;
        [SettingsAttribute(Binding = "AdapterType", MethodToCall = "SetInputAdapterType", ControlType = "ComboBoxMessage", Name = "AdapterType", Node = "Device", Source = "AdapterTypes", DisplayPath = "Key", MessageBoxText = "AdapterTypeMessage", CalledMethodOnCancel = "SetAdapterType", OldValue = "OldAdapterType", Index = 0)]
        public KeyDouble AdapterType
        {
            get { return adapterType; }
            set
            {
                // A value with the same numeric code as the current one is ignored. The first
                // assignment always goes through.
                if (adapterType != null) if (adapterType.Value == value.Value) return;
                adapterType = value;
                RaisePropertyChanged("AdapterType");
            }
        }

        public PhotoAdapterPM103(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // Every branch adds at least one entry, so AdapterTypes[0] below always exists.
            if (powerMeter is PM102)
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                if (device.IsUsingTLPMDriver())
                {
                    AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                }
            }
            else if (powerMeter is PM103)
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
            }
            else
            {
                AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                if (!(powerMeter is PM100A || powerMeter is PM101))
                {
                    AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
                    if (powerMeter is PM400 || powerMeter is PM5020 || powerMeter.Name.Equals("PM100D3"))
                    {
                        if (device.IsUsingTLPMDriver())
                            AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                    }
                }
            }
            PhotodiodeResponsivity = new LimitedDouble();
            Wavelength = new LimitedDouble();

            // Always the first entry: Thermopile on a PM102 and Photodiode otherwise, provided
            // AdapterTypes started empty.
            AdapterType = AdapterTypes[0];

            OldAdapterType = AdapterType.Key;
        }

        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();
        }

        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool updated = false;
            if (PowerMeter.IsSerialDevice)
                Thread.Sleep(15);
            device.getPhotodiodeResponsivity(0, out double aResponsivityValue, ChannelIndex);
            device.getPhotodiodeResponsivity(1, out double aPhotoMinResponsivityAllowed, ChannelIndex);
            device.getPhotodiodeResponsivity(2, out double aPhotoMaxResponsivityAllowed, ChannelIndex);
            // The minimum is raised to at least 0.001, for example from 0 to 0.001.
            aPhotoMinResponsivityAllowed = aPhotoMinResponsivityAllowed < 0.001 ? 0.001 : aPhotoMinResponsivityAllowed;
            aResponsivityValue = CoerceFloat(aResponsivityValue);
            
            // When the value and bounds are unchanged, it returns false.
            if (PhotodiodeResponsivity.LowerBound == aPhotoMinResponsivityAllowed && PhotodiodeResponsivity.Value == aResponsivityValue && PhotodiodeResponsivity.UpperBound == aPhotoMaxResponsivityAllowed)
                return updated;

            updated = true;
            // When the GUI is not updated, it still returns true and leaves the property
            // unchanged, so a later call reports the change again.
            if (!sendSettingsToGUI)
                return updated;

            PhotodiodeResponsivity = new LimitedDouble() { Value = aResponsivityValue, LowerBound = aPhotoMinResponsivityAllowed, UpperBound = aPhotoMaxResponsivityAllowed };
            currentlySetResponsivity = PhotodiodeResponsivity.Value;

            return updated;
        }

        public override void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(delegate
            {
                if (Wavelengths.Count == 0)
                {
                    bool openModeResponcivityInList = false;
                    // The only fixed preset is 0.5, with the bounds of the current responsivity.
                    LimitedDouble typicalResponsivity = new LimitedDouble
                    {
                        Value = 0.5,
                        LowerBound = PhotodiodeResponsivity.LowerBound,
                        UpperBound = PhotodiodeResponsivity.UpperBound
                    };
                    Wavelengths.Add(typicalResponsivity);
                    if (typicalResponsivity.Value == PhotodiodeResponsivity.Value)
                        openModeResponcivityInList = true;

                    // The current value is appended if it differs from 0.5. For example, a current
                    // value of 0.45 gives the presets [0.5, 0.45].
                    if (!openModeResponcivityInList)
                    {
                        LimitedDouble newResponsivity = new LimitedDouble
                        {
                            Value = PhotodiodeResponsivity.Value,
                            LowerBound = PhotodiodeResponsivity.LowerBound,
                            UpperBound = PhotodiodeResponsivity.UpperBound
                        };
                        Wavelengths.Add(newResponsivity);
                    }
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Queued. Clearing the compute ranges forces a range refresh on the next measurement
        /// update.
        /// </summary>
        public void SetResponsivity(double rsp)
        {
            PowerMeter.actionQueue.Enqueue(
                new Action(() =>
                {
                    logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set photodiode responsivity: " + rsp.ToString());
                    device.setPhotodiodeResponsivity(rsp, ChannelIndex);
                    MeasurementValueRangesForCompute.Clear();
                    updateSettings(true);
                }));
        }

        public void SetInputAdapterType(KeyDouble inputRange)
        {
            // Entries with a value of zero or less are ignored.
            if (inputRange.Value <= 0)
                return;

            PowerMeter.actionQueue.Enqueue(
                new Action(() =>
                {
                    logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key.ToString());
                    device.setInputAdapterType((short)inputRange.Value, ChannelIndex);
                    Thread.Sleep(1500);
                    // The meter is closed 1.5 s after the type is written. AdapterType is not
                    // changed here.
                    PowerMeter.Close();
                }));
        }

        /// <summary>
        /// Reads the device's adapter type and selects the matching entry on the UI thread, leaving
        /// the selection unchanged if none matches.
        /// </summary>
        public void SetAdapterType()
        {
            PowerMeter.actionQueue.Enqueue(
                new Action(() =>
                {
                    short inputType = 0;
                    device.getInputAdapterType(out inputType, ChannelIndex);
                    Common.FireAsyncActionOnUI(delegate
                    {
                        foreach (var o in AdapterTypes)
                        {
                            if (o.Value == inputType)
                            {
                                AdapterType = o;
                                break;
                            }
                        }
                    }, DispatcherPriority.Normal);
                }));
        }
    }
}

/*
 * Manages the adapter settings of one power-meter input channel: which adapter types a given meter
 * model offers, the photodiode responsivity with its bounds, and wavelength entries derived from
 * that responsivity. The constructor picks the adapter list by meter model and selects its first
 * entry. Device writes and reads are enqueued on the power meter's actionQueue. Work on the bound
 * list or the selected adapter is handed to the UI through the Common helpers.
 * UpdateWavelengthSource builds its entries from whatever PhotodiodeResponsivity holds, such as
 * the values the last updateWavelengthOrResponsivity stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Xml.Serialization;
using Thorlabs.PMGUI.BaseDevice;
using System.Windows.Threading;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter
{
    /// <summary>
    /// This class holds the general Photdiode adapter
    /// </summary>
    public class PhotoAdapter : PhotodiodeWithInputFilterState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoAdapter"/> class.
        /// </summary>
        /// <param name="powerMeter">The power meter.</param>
        /// <param name="device">The device.</param>
        /// <param name="chIndex">Index of the ch.</param>
        /// <param name="logger">The logger.</param>
        public PhotoAdapter(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
          : base(powerMeter, device, chIndex, logger)
        {
            // The list depends on the meter model. A PM102 offers Thermopile (2), plus Thermal 4Q
            // (4) with the TLPM driver. A PM103 offers Photodiode (1) and Pyro (3). Every other
            // model starts with Photodiode and Thermopile.
            if (powerMeter is PM102)
            {
                this.AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                if (device.IsUsingTLPMDriver())
                {
                    this.AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                }
            }
            else if (powerMeter is PM103)
            {
                this.AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                this.AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
            }
            else
            {
                this.AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
                this.AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
                // PM100A and PM101 stop at two entries. Other models also get Pyro, and they get
                // Thermal 4Q only if they are a PM400 or named exactly PM100D3 and use the TLPM
                // driver. Example: a PM400 on the TLPM driver ends with values 1, 2, 3, 4.
                if (!(powerMeter is PM100A) && !(powerMeter is PM101))
                {
                    this.AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
                    if (powerMeter is PM400 || powerMeter.Name.Equals("PM100D3"))
                    {
                        if (device.IsUsingTLPMDriver())
                        {
                            this.AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
                        }
                    }
                }
            }

            // updateWavelengthOrResponsivity and UpdateWavelengthSource read this object's fields
            // without a null check, so it must exist before the first device query.
            this.PhotodiodeResponsivity = new LimitedDouble();
            this.Wavelength = new LimitedDouble();
            // Every branch adds at least one entry, so index 0 exists. That entry becomes the
            // default, e.g. Thermopile on a PM102, and its Key seeds OldAdapterType, which the
            // AdapterType setting names as its old value.
            this.AdapterType = this.AdapterTypes[0];
            this.OldAdapterType = this.AdapterType.Key;
        }


        /// <summary>
        /// The photodiode responsivity
        /// </summary>
        private LimitedDouble photodiodeResponsivity;

        /// <summary>
        /// Gets or sets the Photodiode Response range.
        /// </summary>
        /// <value>The Photodiode Response range.</value>
        [Settings(Binding = "PhotodiodeResponsivityRange", ClassType = typeof(PhotoAdapter), ControlType = "Label", Index = 9,
          Name = "ResponsivityRange", Node = "PowerMeter", PropertyType = typeof(string))]
        public string PhotodiodeResponsivityRange { get; set; }
        /// <summary>
        /// Gets or sets the Photodiode responsivity value.
        /// </summary>
        /// <value>The Photodiode responsivity.</value>
        [Settings(Binding = "PhotodiodeResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity", Index = 1,
          Mask = "-nnnn.n", Source = "Wavelengths", Name = "Responsivity", Unit = "mA/W", Node = "Device",
          PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
        public LimitedDouble PhotodiodeResponsivity
        {
            get => this.photodiodeResponsivity;

            // The setter raises the notification on every assignment, including a reassignment of
            // the same object.
            set
            {
                this.photodiodeResponsivity = value;
                this.RaisePropertyChanged("PhotodiodeResponsivity");
            }
        }

        #region WavelengthAndResponsivity

        /// <summary>
        /// Gets or sets the wavelength range.
        /// </summary>
        /// <value>The wavelength range.</value>
        public override string WavelengthRange { get; set; }

        /// <summary>
        /// Gets or sets the wavelength.
        /// </summary>
        /// <value>The wavelength.</value>
        public override LimitedDouble Wavelength { get; set; }

        /// <summary>
        /// Gets or sets the adapter type.
        /// </summary>
        /// <value>The adapter type.</value>
        [Settings(Binding = "AdapterType", MethodToCall = "SetInputAdapterType", ControlType = "ComboBoxMessage", Name = "AdapterType",
          Node = "Device", Source = "AdapterTypes", DisplayPath = "Key", MessageBoxText = "AdapterTypeMessage", CalledMethodOnCancel = "SetAdapterType",
          OldValue = "OldAdapterType", Index = 0)]
        public KeyDouble AdapterType
        {
            get => this.adapterType;

            set
            {

                // The first assignment always goes through. Later ones compare by numeric Value,
                // so choosing an entry with the current number changes nothing and raises no
                // notification.
                if (this.adapterType != null)
                {
                    if (this.adapterType.Value == value.Value)
                    {
                        return;
                    }
                }

                this.adapterType = value;
                this.RaisePropertyChanged("AdapterType");
            }
        }

        /// <summary>
        /// Gets or sets the old adapter type.
        /// </summary>
        /// <value>The old adapter type.</value>
        public string OldAdapterType { get; set; } = string.Empty;

        /// <summary>
        /// The adapter type
        /// </summary>
        private KeyDouble adapterType;

        #endregion WavelengthAndResponsivity

        /// <summary>
        /// Updates the measurement values.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();
        }

        /// <summary>
        /// Reads the photodiode responsivity and its limits from the device.
        /// </summary>
        /// <param name="sendSettingsToGUI">if set to <c>true</c> [send settings to GUI].</param>
        public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
        {
            bool result = false;

            // Serial devices get a 15 ms pause before the three queries; other devices are queried
            // at once.
            if (this.PowerMeter.IsSerialDevice)
            {
                System.Threading.Thread.Sleep(15);
            }

            // Attributes 0, 1 and 2 fill rspMin, rspRes and rspMax. These are stored below as
            // Value, LowerBound and UpperBound, and the comparison checks the same pairing.
            this.device.getPhotodiodeResponsivity(0, out double rspMin, this.ChannelIndex);
            this.device.getPhotodiodeResponsivity(1, out double rspRes, this.ChannelIndex);
            this.device.getPhotodiodeResponsivity(2, out double rspMax, this.ChannelIndex);
            // The second reading is floored at 0.001 before comparing or storing, e.g. 0.0004
            // becomes 0.001.
            rspRes = rspRes < 0.001 ? 0.001 : rspRes;
            rspMin = this.CoerceFloat(rspMin);
            // Any differing field reports a change. The flag is returned even when
            // sendSettingsToGUI is false; then nothing is stored, so the next call sees the same
            // difference again.
            if (this.PhotodiodeResponsivity.LowerBound != rspRes ||
                this.PhotodiodeResponsivity.Value != rspMin ||
                this.PhotodiodeResponsivity.UpperBound != rspMax)
            {
                result = true;

                if (sendSettingsToGUI)
                {
                    // A new object is assigned, rather than the old fields being edited, so that
                    // the property setter raises its change notification.
                    this.PhotodiodeResponsivity = new LimitedDouble()
                    {
                        Value = rspMin,
                        LowerBound = rspRes,
                        UpperBound = rspMax
                    };

                    // currentlySetResponsivity follows the value only when it was actually stored.
                    this.currentlySetResponsivity = this.PhotodiodeResponsivity.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the wavelength source from the photodiode responsivity when it is empty.
        /// </summary>
        public override void UpdateWavelengthSource()
        {
            Common.FireActionOnUI(
             (Action)(() =>
             {
                 // Entries are added only when the list is empty, so later responsivity changes
                 // leave existing entries as they are.
                 if (this.Wavelengths.Count == 0)
                 {
                     bool isAssigned = false;

                     // The first entry always has value 0.5 with the responsivity bounds. A second
                     // entry with the current responsivity value is added only when that value
                     // differs, e.g. 0.3 gives entries 0.5 and 0.3, while 0.5 gives just 0.5.
                     LimitedDouble wl = new LimitedDouble()
                     {
                         Value = 0.5,
                         LowerBound = this.PhotodiodeResponsivity.LowerBound,
                         UpperBound = this.PhotodiodeResponsivity.UpperBound
                     };

                     this.Wavelengths.Add(wl);

                     if (wl.Value == this.PhotodiodeResponsivity.Value)
                     {
                         isAssigned = true;
                     }

                     if (!isAssigned)
                     {
                         LimitedDouble wla = new LimitedDouble()
                         {
                             Value = this.PhotodiodeResponsivity.Value,
                             LowerBound = this.PhotodiodeResponsivity.LowerBound,
                             UpperBound = this.PhotodiodeResponsivity.UpperBound
                         };
                         this.Wavelengths.Add(wla);
                     }
                 }
             }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Sets the responsivity.
        /// </summary>
        /// <param name="rsp">The RESP.</param>
        public void SetResponsivity(double rsp)
        {
            // Logging, the device write, the range reset and the settings refresh run later, in
            // this order, inside one queued action. The caller returns before the device is
            // touched.
            this.PowerMeter.actionQueue.Enqueue((Action)(() =>
            {
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : set photodiode responsivity: " + rsp.ToString());
                this.device.setPhotodiodeResponsivity(rsp, this.ChannelIndex);
                // The ranges are cleared after the write and before updateSettings(true), so the
                // refresh starts with an empty MeasurementValueRangesForCompute.
                this.MeasurementValueRangesForCompute.Clear();
                this.updateSettings(true);
            }));
        }

        /// <summary>
        /// Sets the input adapter type.
        /// </summary>
        /// <param name="inputRange">The input range.</param>
        public void SetInputAdapterType(KeyDouble inputRange)
        {
            // Values of zero or below are dropped without queuing anything. Every entry the
            // constructor creates is between 1 and 4, so all of them pass.
            if (inputRange.Value <= 0)
            {
                return;
            }

            this.PowerMeter.actionQueue.Enqueue((Action)(() =>
            {
                this.logger.SaveOnLogfile(this.PowerMeter.UniqueIdentifier + " : set input adapter type : " + inputRange.Key.ToString());
                // The Value is cast to short for the device call, e.g. 3.0 becomes 3.
                this.device.setInputAdapterType((short)inputRange.Value, this.ChannelIndex);
                // After the write, the action blocks the queue for 1.5 seconds and then closes the
                // power meter.
                System.Threading.Thread.Sleep(1500);
                this.PowerMeter.Close();
            }));
        }

        /// <summary>
        /// Sets the adapter type via a callback from the message box
        /// </summary>
        public void SetAdapterType()
        {
            // This is the cancel callback named by the AdapterType setting. It reads the type back
            // from the device on the queue and reselects the matching entry, so the selection
            // follows the device again.
            this.PowerMeter.actionQueue.Enqueue((Action)(() =>
            {
                short inputType = 0;
                this.device.getInputAdapterType(out inputType, this.ChannelIndex);
                // The lookup runs asynchronously on the UI; the queued action does not wait for
                // it.
                Common.FireAsyncActionOnUI(
                     (Action)(() =>
                     {
                         // The first entry whose Value equals the device's number is selected. If
                         // none matches, e.g. a device reports 3 while a PM102 lists only 2 and 4,
                         // AdapterType stays unchanged.
                         foreach (var item in this.AdapterTypes)
                         {
                             if (item.Value == inputType)
                             {
                                 this.AdapterType = item;
                                 return;
                             }
                         }
                     }), DispatcherPriority.Normal);
            }));
        }
    }
}

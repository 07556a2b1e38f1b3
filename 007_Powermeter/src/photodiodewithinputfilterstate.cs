/*
 * Photodiode channel whose input filter is exposed as a two-value Bandwidth choice. For PM103 and
 * PM5020 meters, the constructor first sends a command setting the sense frequency mode to CW.
 * SetInputFilterState queues the driver call followed by a settings refresh. updateBandWidth reads
 * the filter flag back into InputFilterState. Both bindable properties raise change notifications
 * only when their value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Thorlabs.TLPMX_32.Interop;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    public class PhotodiodeWithInputFilterState : Photodiode
    {
        private Bandwidth inputFilterState;

        /// <summary>
        /// The combo box lists InputFilterStateTypes, is enabled through InputFilterStateEnabled,
        /// and calls SetInputFilterState on selection.
        /// </summary>
        [SettingsAttribute(ControlType = "ComboBox",
        Name = "Bandwidth",
        Node = "Device",
        Source = "InputFilterStateTypes",
        Binding = "InputFilterState",
        BindingEnable = "InputFilterStateEnabled",
        MethodToCall = "SetInputFilterState",
        Index = 2)]
        public Bandwidth InputFilterState
        {
            get
            {
                return this.inputFilterState;
            }
            set
            {
                if (this.inputFilterState != value)
                {
                    this.inputFilterState = value;
                    RaisePropertyChanged(nameof(InputFilterState));
                }
            }
        }      

        private bool inputFilterStateEnabled = true;
        public bool InputFilterStateEnabled
        {
            get
            {
                return this.inputFilterStateEnabled;
            }
            set
            {
                if (this.inputFilterStateEnabled != value)
                {
                    this.inputFilterStateEnabled = value;
                    RaisePropertyChanged(nameof(InputFilterStateEnabled));
                }
            }
        }

        public List<Bandwidth> InputFilterStateTypes { get; set; }

        public PhotodiodeWithInputFilterState(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
            // This order (low, then high) is the order the combo box shows.
            this.InputFilterStateTypes = new List<Bandwidth>() { Bandwidth.low, Bandwidth.high };

            if (powerMeter != null)
            {
                // Other meter types get no frequency-mode command.
                if (powerMeter is PM103 || powerMeter is PM5020)
                {
                    string ch = "";
                    // Single-channel meters send plain SENS; otherwise the channel number is
                    // appended, e.g. "SENS2:FREQ:MODE CW".
                    if (powerMeter.Channels > 1)
                    {
                        ch = this.ChannelIndex.ToString();
                    }
                    // With a null device the command is skipped by the null-conditional call.
                    device?.writeRaw("SENS" + ch + ":FREQ:MODE CW");
                }
            }
        }
        public virtual void SetInputFilterState(Bandwidth state)
        {
            this.PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    // Low bandwidth means the filter is switched on (true), and high means off;
                    // any other value skips the driver call but still refreshes.
                    if (state == Bandwidth.low)
                        this.device.setInputFilterState(true, ChannelIndex);
                    else if (state == Bandwidth.high)
                        this.device.setInputFilterState(false, ChannelIndex);

                    updateSettings(true);
                });
        }
        /// <summary>
        /// Only forwards to the base; it adds no behavior.
        /// </summary>
        public override void UpdateMeasurementValues()
        {
            base.UpdateMeasurementValues();
        }

        public override bool updateBandWidth(bool sendSettingsToGUI = true)
        {
            bool updated = false;

            bool filter;
            this.device.getInputFilterState(out filter, ChannelIndex);
            // A true filter flag reads back as Bandwidth.low, mirroring the mapping used when
            // writing.
            Bandwidth bandwidth = filter ? Bandwidth.low : Bandwidth.high;

            if (this.InputFilterState == bandwidth)
            {
                return updated;
            }

            updated = true;

            // The change is reported without updating the property, so the GUI keeps its old
            // choice.
            if (!sendSettingsToGUI)
            {
                return updated;
            }

            this.InputFilterState = bandwidth;

            return updated;
        }
    }
}

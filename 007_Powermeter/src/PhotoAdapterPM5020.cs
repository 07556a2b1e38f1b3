/*
 * Adds an analog-output (XOUT) voltage-range setting to the PM103 adapter for a PM5020 channel,
 * read and written with raw text commands to the instrument. The constructor builds four KeyDouble
 * entries for the GUI combo box. Choosing one calls SetXMaxOutput, which queues a range write and
 * then a full settings refresh. updateSettings chains the base refresh with updateXMaxOutput,
 * which queries the range code and maps it back to a list entry. Channel index 1 uses command
 * prefix SOUR2, index 2 uses SOUR6, and any other index sends plain SOUR.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Thorlabs.TLPMX_32.Interop;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    public class PhotoAdapterPM5020 : PhotoAdapterPM103
    {      
      [MeasurementAttribute(Name = "XOUT",
                         Binding = "AnalogVoltageValue",
                         Unit = "V",
                         Range = "AnalogVoltageRange",
                         PropertyType = typeof(LimitedDoubleData),
                         ClassType = typeof(PhotoAdapterPM5020),
                         UseForMonitoring = false)]
        public override LimitedDoubleData AnalogVoltageValue { get; set; }

        /// <summary>
        /// The attribute makes SetAnalogResponsivity the change handler with AnalogResponsivities
        /// as the source; the accessors only pass through to the inherited analogResponsivity
        /// field.
        /// </summary>
        [SettingsAttribute(ControlType = "AnalogRespControl",
                      Name = "XOUT",
                      Unit = "",
                      Node = "Device",
                      Source = "AnalogResponsivities",
                      Binding = "AnalogResponsivity",
                      TitleKey = "EditAnalogResponsivity",
                      UnitsSource = "AnalogResponsivityUnits",
                      MethodToCall = "SetAnalogResponsivity",
                      Index = 30)]
        public override BindKeyDouble AnalogResponsivity
        {
            get { return this.analogResponsivity; }
            set { this.analogResponsivity = value; }
        }

        /// <summary>
        /// Stays null until updateXMaxOutput runs with sendSettingsToGUI true and finds an entry
        /// matching the device's range code.
        /// </summary>
        private KeyDouble xMaxOutput;
        [SettingsAttribute(ControlType = "ComboBox",
                     Name = "XMaxOutput",
                     Unit = "",
                     Node = "Device",
                     Source = "XMaxOutputSource",
                     DisplayPath = "Key",
                     Binding = "XMaxOutput",
                     MethodToCall = "SetXMaxOutput",
                     Index = 31)]
        public KeyDouble XMaxOutput
        {
            get
            {
                return this.xMaxOutput;
            }
            set
            {
                this.xMaxOutput = value;
            }
        }

        /// <summary>
        /// Key is the text shown through DisplayPath; Value is the integer code sent to and
        /// returned by the device.
        /// </summary>
        public ObservableCollection<KeyDouble> XMaxOutputSource { get; set; }

        public PhotoAdapterPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {

            // Example: picking "+2 V" on channel index 1 sends "SOUR2:VOLT:RANG 2", and a reply of
            // 2 maps back to this entry.
            this.XMaxOutputSource = new ObservableCollection<KeyDouble>
            {
                new KeyDouble { Key = "+10 V", Value = 0 },
                new KeyDouble { Key = "+4 V",  Value = 1 },
                new KeyDouble { Key = "+2 V",  Value = 2 },
                new KeyDouble { Key = "+1 V", Value =  3 },
            };
        }

        /// <summary>
        /// The single | is not short-circuiting, so updateXMaxOutput always queries the device even
        /// when the base refresh already reported a change.
        /// </summary>
        public override bool updateSettings(bool sendSettingsToGUI = true)
        {
            bool updated = base.updateSettings(sendSettingsToGUI);

            bool added = this.updateXMaxOutput(sendSettingsToGUI);

            return updated | added;
        }

        public void SetXMaxOutput(KeyDouble keyRange)
        {
            // The code is taken out before queuing, so the queued write uses the value selected
            // now.
            var range = keyRange.Value;
            // The write happens when the power meter processes its action queue, not during this
            // call.
            this.PowerMeter.actionQueue.Enqueue(
                () =>
                {
                    string ch = "";
                    if (ChannelIndex == 1)
                    {
                        ch = "2";
                    }
                    else if (ChannelIndex == 2)
                    {
                        ch = "6";
                    }

                    device.writeRaw("SOUR" + ch + ":VOLT:RANG " + range.ToString());

                    // Rereading settings afterwards makes the GUI show the range the device
                    // actually holds.
                    updateSettings(true);
                });
        }

        public bool updateXMaxOutput(bool sendSettingsToGUI = true)
        {
            bool updated = false;

            string ch = "";
            if (ChannelIndex == 1)
            {
                ch = "2";
            }
            else if (ChannelIndex == 2)
            {
                ch = "6";
            }

            // The query must be written before readRaw, which collects its reply.
            device.writeRaw("SOUR" + ch + ":VOLT:RANG?");
            // The buffer capacity matches the 252-character limit passed to readRaw.
            StringBuilder rangeAnalogOut = new StringBuilder(252);
            uint count;
            device.readRaw(rangeAnalogOut, 252, out count);

            // int.Parse accepts surrounding whitespace but throws if the reply is not an integer.
            int AnalogOutputRange = int.Parse(rangeAnalogOut.ToString());
            if (this.XMaxOutput != null && this.XMaxOutput.Value == AnalogOutputRange)
            {
                return updated;
            }

            updated = true;

            // A change is reported but XMaxOutput is left alone, so the next call reports the same
            // difference again.
            if (!sendSettingsToGUI)
            {
                return updated;
            }

            // An unknown code such as 7 matches no entry, so XMaxOutput keeps its old value while
            // true is still returned.
            foreach (var Range in XMaxOutputSource)
            {
                if (Range.Value == AnalogOutputRange)
                {
                    this.XMaxOutput = Range;
                    break;
                }
            }

            return updated;
        }
    }
}

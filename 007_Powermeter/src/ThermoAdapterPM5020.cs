/*
 * Channel model for a thermal sensor behind an input adapter, built on ThermoScope, adding the
 * XOUT output range, a thermopile responsivity and the adapter type selection. Each public Set
 * method works through PowerMeter.actionQueue. The queued action either writes to the device and
 * refreshes with updateSettings, or closes the PowerMeter after an adapter change, or reads the
 * adapter type and selects it on the UI thread. The update methods compare device values with the
 * cached ones and return true on a difference. They replace the cached property only when
 * sendSettingsToGUI is true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;
using static Powermeter.PowermeterFunctionLibrary;

namespace Powermeter
{
	public class ThermoAdapterPM5020 : ThermoScope
	{
		/// <summary>
		/// Backing fields; xMaxOutput always points at an entry of XMaxOutputSource once
		/// updateXMaxOutput has found a match.
		/// </summary>
		KeyDouble xMaxOutput;
		LimitedDouble thermopileResponsivity;
		KeyDouble adapterType;


		/// <summary>
		/// Key of the adapter type in effect, named as OldValue in the AdapterType settings
		/// attribute.
		/// </summary>
		public string OldAdapterType { get; set; } = string.Empty;

        public ThermoAdapterPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, Thorlabs.PMGUI.BaseDevice.IMessenger logger) : base(powerMeter, device, chIndex, logger)
        {
			// The Value of each entry is the code sent to and read back from the device; Key is
			// only the display text.
			XMaxOutputSource = new ObservableCollection<KeyDouble>
			{
				new KeyDouble(){Key = "+10 V", Value = 0},
				new KeyDouble(){Key = "+4 V",Value = 1},
				new KeyDouble(){Key = "+2 V",Value = 2},
				new KeyDouble(){Key = "+1 V",Value = 3}
			};

			// Four adapter types with device codes 1 to 4; SetInputAdapterType refuses codes of 0
			// or below.
			AdapterTypes.Add(new KeyDouble() { Key = "Photodiode", Value = 1 });
			AdapterTypes.Add(new KeyDouble() { Key = "Thermopile", Value = 2 });
			AdapterTypes.Add(new KeyDouble() { Key = "Pyro", Value = 3 });
			AdapterTypes.Add(new KeyDouble() { Key = "Thermal 4Q", Value = 4 });
			// adapterType is still null here, so the setter's equality check is skipped and this
			// first selection is always stored and announced.
			AdapterType = AdapterTypes[1];

			ThermopileResponsivity = new LimitedDouble();
            Wavelength = new LimitedDouble();

			// Must run after AdapterType is assigned so it records that initial key.
			OldAdapterType = AdapterType.Key;
        }

        /// <summary>
        /// The override only redeclares the property so this class can carry its own Settings
        /// attribute; storage stays in the base field.
        /// </summary>
        [Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", 
            MethodToCall = "SetAnalogResponsivity", Name = "XOUT", Unit = "", 
            Node = "Device", Source = "AnalogResponsivities", 
            TitleKey = "EditAnalogResponsivity", UnitsSource = "AnalogResponsivityUnits",
            Index = 30)]
        public override BindKeyDouble AnalogResponsivity
        {
            get { return analogResponsivity; }
            set { analogResponsivity = value; }
        }

        [Settings(Binding = "XMaxOutput", ControlType = "ComboBox", MethodToCall = "SetXMaxOutput", Name = "XMaxOutput", Unit = "", Node = "Device", Source = "XMaxOutputSource", DisplayPath = "Key", Index = 31)]
        public KeyDouble XMaxOutput
		{
			get { return xMaxOutput; }
			set { xMaxOutput = value; }
		}

		[MeasurementAttribute(
			Name = "XOUT", 
			Binding = "AnalogVoltageValue", 
			Unit = "V",
			Range = "AnalogVoltageRange",
			PropertyType = typeof(LimitedDoubleData), 
			ClassType = typeof(ThermoAdapterPM5020),
			UseForMonitoring = false
		)]
		public override LimitedDoubleData AnalogVoltageValue { get; set; }

		[Settings(
			Binding = "ThermopileResponsivityRange",
			ClassType = typeof(ThermoAdapter),
			ControlType = "Label",
			Index = 9,
			Name = "ResponsivityRange",
			Node = "PowerMeter",
			PropertyType = typeof(string)
		)]
		public string ThermopileResponsivityRange { get; set; }

		/// <summary>
		/// Setting a new instance raises PropertyChanged; updateWavelengthOrResponsivity relies on
		/// this by replacing the whole LimitedDouble rather than editing its fields.
		/// </summary>
		[Settings(Binding = "ThermopileResponsivity", ControlType = "SpecialControl", MethodToCall = "SetResponsivity", Index = 1, Mask = "-nnnn.n", Source = "Wavelengths", Name = "Responsivity", Unit = "mV/W", Node = "Device", PropertyType = typeof(LimitedDouble), EnableDisabling = true)]
		public LimitedDouble ThermopileResponsivity
		{
			get { return thermopileResponsivity; }
			set
			{
				thermopileResponsivity = value;
				RaisePropertyChanged("ThermopileResponsivity");
			}
		}

		public override string WavelengthRange { get; set; }

		public override LimitedDouble Wavelength { get; set; }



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
            get { return adapterType; }
            // Compares by Value, not by reference, so assigning a different KeyDouble with the
            // same device code raises no change.
            set
			{
				if (adapterType != null && adapterType.Value == value.Value) return;
				adapterType = value; 
				RaisePropertyChanged("AdapterType");
			}
        }

		/// <summary>
		/// The single bar evaluates both sides, so the XOUT range is queried even when the base
		/// refresh already reported a change.
		/// </summary>
		public override bool updateSettings(bool sendSettingsToGUI = true)
		{
			bool retVal = base.updateSettings(sendSettingsToGUI);
			bool retVal2 = updateXMaxOutput(sendSettingsToGUI);
			return retVal | retVal2;
		}

		public ObservableCollection<KeyDouble> XMaxOutputSource { get; set; }

		public void SetXMaxOutput(KeyDouble keyRange)
		{
			// Reads the code now, before queuing, so the action uses the value chosen at call
			// time.
			double range = keyRange.Value;
			PowerMeter.actionQueue.Enqueue(new Action(() =>
			{
				string channelText = "";
				// Channel index 1 maps to suffix "2", index 2 to "6", any other index to no
				// suffix; e.g. index 1 with code 1 sends "SOUR2:VOLT:RANG 1".
				if (ChannelIndex == 1) channelText = "2";
				else if (ChannelIndex == 2) channelText = "6";
				device.writeRaw("SOUR" + channelText + ":VOLT:RANG " + range.ToString());
				// Re-reads all settings so the cached XMaxOutput follows what the device actually
				// accepted.
				updateSettings();
			}));
		}

		public bool updateXMaxOutput(bool sendSettingsToGUI = true)
		{
			bool retVal = false;

			string channelText = "";
			if (ChannelIndex == 1) channelText = "2";
			else if (ChannelIndex == 2) channelText = "6";

			// Raw query and read form one exchange; the reply is parsed as an integer code
			// matching the Values in XMaxOutputSource.
			device.writeRaw("SOUR" + channelText + ":VOLT:RANG?");
			StringBuilder messageBuffer = new StringBuilder(252);
			uint bytesRead;
			device.readRaw(messageBuffer, 252, out bytesRead);

			int outputOption = int.Parse(messageBuffer.ToString());


			// Unchanged code: returns false and leaves everything as is.
			if (XMaxOutput != null && XMaxOutput.Value == outputOption) return retVal;
			retVal = true;

			if (!sendSettingsToGUI)
			{
				return retVal;
			} 

			// Looks up the entry whose Value equals the code; if none matches, XMaxOutput keeps
			// its old entry but the method still returns true.
			foreach(KeyDouble key in XMaxOutputSource)
			{
				if (key.Value == outputOption)
				{
					XMaxOutput = key;
					break;
				}
			}

			return retVal;
		}

		public override bool updateWavelengthOrResponsivity(bool sendSettingsToGUI = true)
		{
			bool retVal = false;

			// Prevent I/o at U3140 error -2147221488 (8004020C)
			if (PowerMeter.IsSerialDevice) Thread.Sleep(15);

			// The three reads fill the current, lower and upper responsivity for this channel.
			device.getThermopileResponsivity( 0, out double tempRsp, ChannelIndex);
			device.getThermopileResponsivity(1, out double minRsp, ChannelIndex);
			device.getThermopileResponsivity(2, out double maxRsp, ChannelIndex);

			// Floors the lower bound at 0.001, e.g. a reported 0 becomes 0.001.
			minRsp = minRsp < 0.001 ? 0.001 : minRsp;

			tempRsp = CoerceFloat(tempRsp);

			// Exact comparison of all three numbers; any difference counts as a change.
			if (ThermopileResponsivity.LowerBound == minRsp && ThermopileResponsivity.Value == tempRsp &&
				ThermopileResponsivity.UpperBound == maxRsp) return retVal;
			retVal = true;

			if (!sendSettingsToGUI)
			{
				return retVal;
			}

			ThermopileResponsivity = new LimitedDouble {Value = tempRsp, LowerBound = minRsp, UpperBound = maxRsp};
			// Keeps currentlySetResponsivity in step with the value just shown.
			currentlySetResponsivity = ThermopileResponsivity.Value;

			return retVal;
		}

		public override void UpdateWavelengthSource()
		{
			// Runs on the UI thread because Wavelengths is bound there; here that list holds
			// responsivity presets, and it is filled only while empty.
			Common.FireActionOnUI(() =>
			{
				bool valueFound = false;
				if (Wavelengths.Count == 0)
				{
					// Three even steps from the lower bound, never reaching the upper one: bounds
					// 1 and 100 give gap 33 and presets 1, 34 and 67.
					double gap = (ThermopileResponsivity.UpperBound - ThermopileResponsivity.LowerBound) / 3;
					for (int i = 0; i < 3; i++)
					{
						LimitedDouble ld = new LimitedDouble{ Value = ThermopileResponsivity.LowerBound + gap * i, LowerBound = ThermopileResponsivity.LowerBound, UpperBound = ThermopileResponsivity.UpperBound };
						Wavelengths.Add(ld);
						if (ld.Value == ThermopileResponsivity.Value)
							valueFound = true;
					}

					// Adds the current responsivity as a fourth preset when it did not exactly
					// match a generated one, so the list ends with 3 or 4 entries.
					if (!valueFound)
                    {
						LimitedDouble ld = new LimitedDouble { Value = ThermopileResponsivity.Value, LowerBound = ThermopileResponsivity.LowerBound, UpperBound = ThermopileResponsivity.UpperBound };
						Wavelengths.Add(ld);
					}
				}
			}, DispatcherPriority.Normal);
		}

		public void SetResponsivity(double rsp)
		{
			PowerMeter.actionQueue.Enqueue(new Action(() =>
			{
				logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : " + "set thermopile responsivity: " + rsp);

				device.setThermopileResponsivity(rsp, ChannelIndex);
				// Clears the cached compute ranges, since a new responsivity changes the measured
				// values, then refreshes settings.
				MeasurementValueRangesForCompute.Clear();
				updateSettings();
			}));
		}

		public void SetInputAdapterType(KeyDouble inputRange)
		{
			// Codes of zero or below are ignored without touching the device.
			if (inputRange.Value <= 0) return;
			PowerMeter.actionQueue.Enqueue(new Action(() =>
			{
				logger.SaveOnLogfile(PowerMeter.UniqueIdentifier + " : " + "set input adapter type : " + inputRange.Key);

				device.setInputAdapterType((short)inputRange.Value, ChannelIndex);
				// Waits 1500 ms after the change and then closes the PowerMeter; nothing is
				// refreshed on this channel afterwards.
				Thread.Sleep(1500);
                PowerMeter.Close();
            }));
		}

		/// <summary>
		/// Reads the current input adapter type from the device and selects it.
		/// </summary>
		public void SetAdapterType()
		{
			// The device read happens on the queue; the selection is then posted to the UI thread,
			// and if no entry matches the code AdapterType stays unchanged.
			PowerMeter.actionQueue.Enqueue(new Action(() =>
			{
				short inputType = 0;
				device.getInputAdapterType(out inputType, ChannelIndex);

				Common.FireAsyncActionOnUI(() =>
				{
					foreach (KeyDouble inputRange in AdapterTypes)
					{
						if (inputRange.Value == inputType)
						{
							this.AdapterType = inputRange;
							break;
						}
					}
				}, DispatcherPriority.Normal);
			}));
		}
	}
}

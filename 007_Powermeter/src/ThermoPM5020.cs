/*
 * Channel model for a thermal sensor, built on ThermoScope, that adds selection of the XOUT analog
 * output range. SetXMaxOutput queues a raw write on PowerMeter.actionQueue and then calls
 * updateSettings. updateSettings runs the base refresh and then a raw range query, and returns
 * true if either one found a change.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;
using static Powermeter.PowermeterFunctionLibrary;

namespace Powermeter
{
    public class ThermoPM5020 : ThermoScope
	{
		KeyDouble xMaxOutput;

		public ThermoPM5020(PMDevice powerMeter, TLPMX device, ushort chIndex, Thorlabs.PMGUI.BaseDevice.IMessenger logger) : base(powerMeter, device, chIndex, logger)
		{
			// Display text in Key, device range code 0 to 3 in Value.
			XMaxOutputSource = new ObservableCollection<KeyDouble>
			{
				new KeyDouble(){Key = "+10 V", Value = 0},
				new KeyDouble(){Key = "+4 V",Value = 1},
				new KeyDouble(){Key = "+2 V",Value = 2},
				new KeyDouble(){Key = "+1 V",Value = 3}
			};
		}

		/// <summary>
		/// The override only attaches this class's Settings attribute; storage stays in the base
		/// field.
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
			ClassType = typeof(ThermoPM5020),
			UseForMonitoring = false
		)]
		public override LimitedDoubleData AnalogVoltageValue { get; set; }

		public override bool updateSettings(bool sendSettingsToGUI = true)
		{
			bool retVal = base.updateSettings(sendSettingsToGUI);
			// The single bar runs both refreshes even when the first reports a change.
			bool retVal2 = updateXMaxOutput(sendSettingsToGUI);
			return retVal | retVal2;
		}

		public ObservableCollection<KeyDouble> XMaxOutputSource { get; set; }

		public void SetXMaxOutput(KeyDouble keyRange)
		{
			double range = keyRange.Value;
			PowerMeter.actionQueue.Enqueue(new Action(() =>
			{
				string channelText = "";
				// Index 1 gives suffix "2", index 2 gives "6", other indexes none; e.g. index 2
				// with code 3 sends "SOUR6:VOLT:RANG 3".
				if (ChannelIndex == 1) channelText = "2";
				else if (ChannelIndex == 2) channelText = "6";
				device.writeRaw("SOUR" + channelText + ":VOLT:RANG " + range.ToString());
				updateSettings();
			}));
		}

		public bool updateXMaxOutput(bool sendSettingsToGUI = true)
		{
			bool retVal = false;

			string channelText = "";
			if (ChannelIndex == 1) channelText = "2";
			else if (ChannelIndex == 2) channelText = "6";

			// The query and the following raw read form one exchange; the reply is parsed as the
			// integer range code.
			device.writeRaw("SOUR" + channelText + ":VOLT:RANG?");
			StringBuilder messageBuffer = new StringBuilder(252);
			uint bytesRead;
			device.readRaw(messageBuffer, 252, out bytesRead);

			int outputOption = int.Parse(messageBuffer.ToString());


			// Returns false when the cached entry already has this code.
			if (XMaxOutput != null && XMaxOutput.Value == outputOption) return retVal;
			retVal = true;

			// Reports the change without touching XMaxOutput, so a later call with
			// sendSettingsToGUI true still finds the difference.
			if (!sendSettingsToGUI)
			{
				return retVal;
			} 

			// If no entry carries the code, XMaxOutput keeps its old entry while the method
			// returns true.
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
	}
}

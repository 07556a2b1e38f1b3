/*
 * Configures a four-quadrant adapter channel for analog output. It adds two voltage measurements
 * for the X and Y position outputs, plus preset lists for analog responsivity and position slope
 * that the settings attributes refer to by name. The responsivity presets, their units and the 0
 * to 100 V range of the first analog voltage are set only when the device reports that it uses the
 * TLPM driver. The position slope lists are rebuilt on every construction with a.u. labels.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter {
	public class FourQAdapterPM102 : FourQuadrantAdapter {

		[Measurement(Name = "AnalogVoltage1", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQAdapterPM102), UseForMonitoring = false)]
		public override LimitedDoubleData AnalogVoltageValue { get; set; }

		/// <summary>
		/// Re-declared only to carry this class's settings attribute; both accessors forward to the
		/// inherited analogResponsivity field.
		/// </summary>
		[Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "AnalogResponsivity1", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity1", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
		public override BindKeyDouble AnalogResponsivity {
			get { return analogResponsivity; }
			set { analogResponsivity = value; }
		}

		/// <summary>
		/// AnalogVoltageValue2 and AnalogVoltageValue3 share the AnalogVoltageRange range name with
		/// the first voltage, but the constructor gives them ±2.5 V bounds.
		/// </summary>
		[Measurement(Name = "AnalogVoltage2", Binding = "AnalogVoltageValue2", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQAdapterPM102), UseForMonitoring = false)]
		public LimitedDoubleData AnalogVoltageValue2 { get; set; }

		[Measurement(Name = "AnalogVoltage3", Binding = "AnalogVoltageValue3", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQAdapterPM102), UseForMonitoring = false)]
		public LimitedDoubleData AnalogVoltageValue3 { get; set; }

		[Settings(Binding = "PositonAnalogOutputSlope", ControlType = "AnalogRespControl", MethodToCall = "SetPositonAnalogOutputSlope", Name = "PositonAnalogOutputSlope", Unit = "", Node = "Device", Source = "PositonAnalogOutputSlopes", TitleKey = "EditPositionSlope", UnitsSource = "PositionSlopeUnits", Index = 33)]
		public override BindKeyDouble PositonAnalogOutputSlope {
			get { return positonAnalogOutputSlope; }
			set { positonAnalogOutputSlope = value; }
		}

		/// <summary>
		/// With a non-TLPM driver, AnalogVoltageValue is not assigned here and nothing is added to
		/// AnalogResponsivities or AnalogResponsivityUnits.
		/// </summary>
		public FourQAdapterPM102(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
			: base(powerMeter, device, chIndex, logger) {
			if (device.IsUsingTLPMDriver()) {
				AnalogVoltageValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
				AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/W", 0.001));
				AnalogResponsivities.Add(new BindKeyDouble("1.0 V/W", 1));
				AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/W", 1000));

				// Each unit tuple pairs a label with its factor relative to V/W, so "mV/W" scales
				// by 0.001 and "GV/W" by 1e9.
				AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/W", 0.000001));
				AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/W", 0.001));
				AnalogResponsivityUnits.Add(new Tuple<string, double>("V/W", 1.0));
				AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/W", 1000.0));
				AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/W", 1000000.0));
				AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/W", 1000000000.0));
			}

			AnalogVoltageValue2 = new LimitedDoubleData() { LowerBound = -2.5, Value = 0, UpperBound = 2.5 };
			AnalogVoltageValue3 = new LimitedDoubleData() { LowerBound = -2.5, Value = 0, UpperBound = 2.5 };

			// New collections replace any slope lists the base constructor filled. Values are in
			// kV/a.u., so the "1.0 V/a.u." preset holds 0.001. GetPosAnalogSlopeStringFromValue in
			// FourQuadrant checks for this class to format device slopes with these same a.u.
			// labels.
			PositonAnalogOutputSlopes = new System.Collections.ObjectModel.ObservableCollection<BindKeyDouble>();
			PositonAnalogOutputSlopes.Add(new BindKeyDouble("1.0 kV/a.u.", 1));
			PositonAnalogOutputSlopes.Add(new BindKeyDouble("1.0 V/a.u.", 0.001));
			PositionSlopeUnits = new System.Collections.ObjectModel.ObservableCollection<Tuple<string, double>>();
			PositionSlopeUnits.Add(new Tuple<string, double>("kV/a.u.", 1.0));
			PositionSlopeUnits.Add(new Tuple<string, double>("V/a.u.", 0.001));
		}
	}
}

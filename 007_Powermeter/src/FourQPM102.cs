/*
 * Sets up a FourQuadrant channel with three analog output voltages: one for power, bounded 0 to
 * 100 V, and two for X and Y position, bounded ±2.5 V. FourQuadrant.UpdateMeasurementValues checks
 * for this type before it writes clamped position voltages into AnalogVoltageValue2 and
 * AnalogVoltageValue3, so these bounds set the output range. The position slope lists are
 * inherited from FourQuadrant unchanged.
 */
using System;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.TLPMX_32.Interop;

namespace Powermeter {
	public class FourQPM102 : FourQuadrant {

		/// <summary>
		/// The overrides attach measurement and settings attributes that name this class. The slope
		/// and responsivity accessors read and write the inherited protected fields.
		/// </summary>
		[Measurement(Name = "AnalogVoltage1", Binding = "AnalogVoltageValue", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQPM102), UseForMonitoring = false)]
		public override LimitedDoubleData AnalogVoltageValue { get; set; }

		[Settings(Binding = "AnalogResponsivity", ControlType = "AnalogRespControl", MethodToCall = "SetAnalogResponsivity", Name = "AnalogResponsivity1", Unit = "", Node = "Device", Source = "AnalogResponsivities", TitleKey = "EditAnalogResponsivity1", UnitsSource = "AnalogResponsivityUnits", Index = 30)]
		public override BindKeyDouble AnalogResponsivity {
			get { return analogResponsivity; }
			set { analogResponsivity = value; }
		}

		[Measurement(Name = "AnalogVoltage2", Binding = "AnalogVoltageValue2", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQPM102), UseForMonitoring = false)]
		public LimitedDoubleData AnalogVoltageValue2 { get; set; }

		[Measurement(Name = "AnalogVoltage3", Binding = "AnalogVoltageValue3", Unit = "V", Range = "AnalogVoltageRange", PropertyType = typeof(LimitedDoubleData), ClassType = typeof(FourQPM102), UseForMonitoring = false)]
		public LimitedDoubleData AnalogVoltageValue3 { get; set; }

		[Settings(Binding = "PositonAnalogOutputSlope", ControlType = "AnalogRespControl", MethodToCall = "SetPositonAnalogOutputSlope", Name = "PositonAnalogOutputSlope", Unit = "", Node = "Device", Source = "PositonAnalogOutputSlopes", TitleKey = "EditPositionSlope", UnitsSource = "PositionSlopeUnits", Index = 33)]
		public override BindKeyDouble PositonAnalogOutputSlope {
			get { return positonAnalogOutputSlope; }
			set { positonAnalogOutputSlope = value; }
		}

		/// <summary>
		/// Unlike FourQAdapterPM102, every range and preset here is set whatever driver the device
		/// uses.
		/// </summary>
		public FourQPM102(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
			: base(powerMeter, device, chIndex, logger) {
			AnalogVoltageValue = new LimitedDoubleData() { LowerBound = 0, Value = 0, UpperBound = 100 };
			// With the default slope of 1 V/µm, a position of 0.002 mm maps to 0.002 × 1 × 1000 =
			// 2 V, inside ±2.5. A position of 0.004 mm would give 4 V and be clamped to 2.5.
			AnalogVoltageValue2 = new LimitedDoubleData() { LowerBound = -2.5, Value = 0, UpperBound = 2.5 };
			AnalogVoltageValue3 = new LimitedDoubleData() { LowerBound = -2.5, Value = 0, UpperBound = 2.5 };

			// Responsivity preset values are in V/W: "1.0 mV/W" holds 0.001 and "1.0 KV/W" holds
			// 1000.
			AnalogResponsivities.Add(new BindKeyDouble("1.0 mV/W", 0.001));
			AnalogResponsivities.Add(new BindKeyDouble("1.0 V/W", 1));
			AnalogResponsivities.Add(new BindKeyDouble("1.0 KV/W", 1000));

			AnalogResponsivityUnits.Add(new Tuple<string, double>("µV/W", 0.000001));
			AnalogResponsivityUnits.Add(new Tuple<string, double>("mV/W", 0.001));
			AnalogResponsivityUnits.Add(new Tuple<string, double>("V/W", 1.0));
			AnalogResponsivityUnits.Add(new Tuple<string, double>("KV/W", 1000.0));
			AnalogResponsivityUnits.Add(new Tuple<string, double>("MV/W", 1000000.0));
			AnalogResponsivityUnits.Add(new Tuple<string, double>("GV/W", 1000000000.0));
		}
	}
}

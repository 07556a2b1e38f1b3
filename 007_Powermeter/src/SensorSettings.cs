/*
 * Serializable per-sensor settings record keyed by UniqueIdentifier: wavelength and attenuation
 * lists, measurement and beam options, trigger level, and lists of analog responsivities and
 * slopes. The constructor gives every list and LimitedDouble property a new empty instance, so a
 * freshly built record has no null collections for a serializer or caller to trip over.
 */
using System;
using System.Collections.Generic;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
	[Serializable]
	public class SensorSettings
	{
		public string UniqueIdentifier { get; set; }

		public List<double> Wavelenghts { get; set; }

		public List<double> Attenuations { get; set; }

		public string MeasurementType { get; set; }

		public string Resolution { get; set; }

		public string Orientation { get; set; }

		public LimitedDouble BeamDiameter { get; set; }

		public LimitedDouble BeamSize { get; set; }

		public LimitedDouble BeamSizeX { get; set; }

		public LimitedDouble BeamSizeY { get; set; }

		public BeamShape BeamShape { get; set; }

		public BeamType BeamType { get; set; }

		public LimitedDouble TriggerLevel { get; set; }

		public List<BindKeyDouble> AnalogResponsivities { get; set; }

		public List<BindKeyDouble> PosAnalogSlopes { get; set; }

		public double UsedWavelength { get; set; }

		/// <summary>
		/// Averaging, timing and trigger defaults come from initializers; the constructor sets
		/// TriggerType to Auto a second time, which leaves the same value.
		/// </summary>
		public double Averaging { get; set; } = 1;
		public double AveragingMS { get; set; } = 1;
		public double TimeBase { get; set; } = 100;
		public double HorizontalPosition { get; set; } = 1;
		public TriggerType TriggerType { get; set; } = TriggerType.Auto;

        public SensorSettings()
		{
			Wavelenghts = new List<double>();
			Attenuations = new List<double>();
			BeamDiameter = new LimitedDouble();
			BeamSize = new LimitedDouble();
			BeamSizeX = new LimitedDouble();
			BeamSizeY = new LimitedDouble();
			TriggerLevel = new LimitedDouble();
			AnalogResponsivities = new List<BindKeyDouble>();
			PosAnalogSlopes = new List<BindKeyDouble>();
            TriggerType = TriggerType.Auto;
        }
	}
}

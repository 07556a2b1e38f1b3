/*
 * PM6x sensor built on the filter-state photodiode, with all beam-geometry properties fixed. Each
 * LimitedDouble getter returns a new empty object, the shape and type getters return constants,
 * and every setter discards its value. The constructor drops Irradiance from MeasurementTypes, and
 * the irradiance attribute keeps it out of the measurement view and monitoring.
 */
using System;
using System.Collections.Generic;
using Thorlabs.TLPMX_32.Interop;
using Thorlabs.PMGUI.BaseDevice;

namespace Powermeter
{
    public class PhotoPM6x : PhotodiodeWithInputFilterState
    {
        /// <summary>
        /// These auto-properties replace the base implementations and just store what is assigned.
        /// </summary>
        public override string Name { get; set; }
        public override string SerialNumber { get; set; }
        public override string Calibration { get; set; }
        public override string SType { get; set; }

        /// <summary>
        /// Shown with a Label control and an empty MethodToCall, so no handler is named for
        /// changes.
        /// </summary>
        [SettingsAttribute(Name = "WavelengthRange",
         Binding = "WavelengthRange",
         ControlType = "Label",
         MethodToCall = "",
         Node = "PowerMeter",
         PropertyType = typeof(string),
         Index = 9)]
        public override string WavelengthRange { get; set; }

        /// <summary>
        /// ClassType names Photodiode rather than this class.
        /// </summary>
        [MeasurementAttribute(Name = "Irradiance",
                               Unit = "W/cm" + "\u00B2",
                               Range = "IrradianceRange",                               
                               Binding = "IrradianceMeasurementValue",
                               PropertyType = typeof(LimitedDoubleData),
                               ClassType = typeof(Photodiode),
                               UseForMeasurementView = false,
                               UseForMonitoring = false)]
        public override LimitedDoubleData IrradianceMeasurementValue { get; set; }

        /// <summary>
        /// A fresh object comes back on each read, so changes made to it are lost.
        /// </summary>
        public override LimitedDouble BeamDiameter 
        {
            get
            {
                return new LimitedDouble() { };
            }

            set 
            { 
            }
        }

        /// <summary>
        /// Always reports Circular; assignments have no effect.
        /// </summary>
        public override BeamShape BeamShape
        {
            get
            {
                return BeamShape.Circular;
            }
            set
            {
            }
        }

        /// <summary>
        /// Always reports Gaussian regardless of any value set.
        /// </summary>
        public override BeamType BeamType
        {
            get
            {
                return BeamType.Gaussian;
            }
            set
            {
            }
        }

        /// <summary>
        /// Like BeamDiameter, each read yields a new empty LimitedDouble and writes are ignored.
        /// </summary>
        public override LimitedDouble BeamSizeX
        {
            get
            {
                return new LimitedDouble() { };
            }
            set
            {
            }
        }

        public override LimitedDouble BeamSizeY
        {
            get
            {
                return new LimitedDouble() { };
            }
            set
            {
            }
        }

        public override LimitedDouble BeamSize
        {
            get
            {
                return new LimitedDouble() { };
            }
            set
            {
            }
        }

        public PhotoPM6x(PMDevice powerMeter, TLPMX device, ushort chIndex, IMessenger logger)
            : base(powerMeter, device, chIndex, logger)
        {
            // Irradiance is removed from the measurement types offered for this sensor only when
            // present.
            if (this.MeasurementTypes.Contains("Irradiance"))
            {
                this.MeasurementTypes.Remove("Irradiance");
            }
        }                
    }
}

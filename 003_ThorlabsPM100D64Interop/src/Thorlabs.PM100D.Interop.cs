using System;
#pragma warning disable 1591

namespace Thorlabs.PM100D_64.Interop
{
    /// <summary>
    /// Every member is a compile-time const, so its value is copied into any assembly that uses it.
    /// Changing a value here has no effect on already-built callers until they are recompiled
    /// against this class.
    /// </summary>
    public class PM100DConstants
    {
        /// <summary>
        /// The Reg* selectors share one numbering space from 0 to 23 with no gaps and no
        /// duplicates. The hex ones fill the middle: 0x10 to 0x12 is 16 to 18, and 0x15 to 0x17 is
        /// 21 to 23. Any new selector needs a value outside 0 to 23, or it becomes
        /// indistinguishable from an existing register.
        /// </summary>
        public const System.Int16 RegSre = 1;
        /// <summary>
        /// Mask for sum bit at the standard event status enable register.
        /// </summary>
        public const System.Int16 RegEse = 3;
        /// <summary>
        /// Mask for measurement enable
        /// </summary>
        public const System.Int16 RegMeasEnab = 0x10;
        /// <summary>
        /// Mask for measurement pointer
        /// </summary>
        public const System.Int16 RegMeasPtr = 0x11;
        /// <summary>
        /// Mask for measurement transition
        /// </summary>
        public const System.Int16 RegMeasNtr = 0x12;
       /// <summary>
        /// Mask for operation status enable.
        /// </summary>
        public const System.Int16 RegOperEnab = 6;
       /// <summary>
        /// Mask for operation status positive transition.
        /// </summary>
        public const System.Int16 RegOperPtr = 7;
       /// <summary>
        /// Mask for operation status negative transition.
        /// </summary>
        public const System.Int16 RegOperNtr = 8;
       /// <summary>
        /// Mask for questionable status enable.
        /// </summary>
        public const System.Int16 RegQuesEnab = 11;
       /// <summary>
        /// Mask for questionable status positive transition
        /// </summary>
        public const System.Int16 RegQuesPtr = 12;
       /// <summary>
        /// Mask for questionable status negative transition
        /// </summary>
        public const System.Int16 RegQuesNtr = 13;
        /// <summary>
        /// Mask for auxiliary status enable 
        /// </summary>
        public const System.Int16 RegAuxEnab = 0x15;
        /// <summary>
        /// Mask for auxiliary status positive transition
        /// </summary>
        public const System.Int16 RegAuxPtr = 0x16;
        /// <summary>
        /// Mask for auxiliary status negative transition
        /// </summary>
        public const System.Int16 RegAuxNtr = 0x17;
        /// <summary>
        /// RegStb and RegEsb take 0 and 2, the two slots left between RegSre (1) and RegEse (3).
        /// They are declared here, apart from their neighbours, so the numeric order of the
        /// selectors does not follow their order in the source.
        /// </summary>
        public const System.Int16 RegStb = 0;
        /// <summary>
        /// All selectors are Int16, unlike LineFreq50 and LineFreq60, which are double. A value
        /// meant for a frequency cannot be passed where a register, attribute, sensor or unit
        /// selector is expected without an explicit conversion.
        /// </summary>
        public const System.Int16 RegEsb = 2;
        /// <summary>
        /// Mask for accumulated measurement condition.
        /// </summary>
        public const System.Int16 RegMeasCond = 14;
        /// <summary>
        /// Mask for accumulated measurement event.
        /// </summary>
        public const System.Int16 RegMeasEvent = 15;
        /// <summary>
        /// Mask for accumulated operation condition.
        /// </summary>
        public const System.Int16 RegOperCond = 4;
        /// <summary>
        /// Mask for accumulated operation event.
        /// </summary>
        public const System.Int16 RegOperEvent = 5;
        /// <summary>
        /// Mask for accumulated questionable condition.
        /// </summary>
        public const System.Int16 RegQuesCond = 9;
        /// <summary>
        /// Mask for accumulated questionable event.
        /// </summary>
        public const System.Int16 RegQuesEvent = 10;
        /// <summary>
        /// Mask for accumulated auxiliary condition.
        /// </summary>
        public const System.Int16 RegAuxCond = 19;
        /// <summary>
        /// Mask for accumulated auxiliary event.
        /// </summary>
        public const System.Int16 RegAuxEvent = 20;
        /// <summary>
        /// Mask for 50Hz line frequency.
        /// </summary>
        public const double LineFreq50 = 50.0;
        /// <summary>
        /// Mask for 60Hz line frequency.
        /// </summary>
        public const double LineFreq60 = 60.0;
        /// <summary>
        /// Current Value.
        /// </summary>
        public const System.Int16 AttrSetVal = 0;
        /// <summary>
        /// Minimum Value.
        /// </summary>
        public const System.Int16 AttrMinVal = 1;
        /// <summary>
        /// Maximum Value.
        /// </summary>
        public const System.Int16 AttrMaxVal = 2;
        /// <summary>
        /// Default Value.
        /// </summary>
        public const System.Int16 AttrDfltVal = 3;
        /// <summary>
        /// Photodiode.
        /// </summary>
        public const System.Int16 SensorTypePdSingle = 1;
        /// <summary>
        /// Thermopile.
        /// </summary>
        public const System.Int16 SensorTypeThermo = 2;
        /// <summary>
        /// Pyro.
        /// </summary>
        public const System.Int16 SensorTypePyro = 3;
        /// <summary>
        /// Watt.
        /// </summary>
        public const System.Int16 PowerUnitWatt = 0;
        /// <summary>
        /// dBm.
        /// </summary>
        public const System.Int16 PowerUnitDbm = 1;
    }
}
#pragma warning restore 1591

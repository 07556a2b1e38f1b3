/*
 * Holds short integer codes in three groups (status register selectors, attribute selectors and
 * measurement kinds), all as compile-time constants.
 */
using System;

namespace Thorlabs.TSP
{
	/// <summary> Gets the constants defined by the ITLTSP core component. </summary>
	public class TLTSPConstants
	{
		/// <summary> Status Registers </summary>
		public const short RegSre = 1;
		/// <summary>
		/// Together the register codes cover 0 through 23, each value used once, so declaration
		/// order does not follow numeric order and a new register needs an unused number.
		/// </summary>
		public const short RegEse = 3;
		public const short RegMeasEnab = 16;
		public const short RegMeasPtr = 17;
		public const short RegMeasNtr = 18;
		public const short RegOperEnab = 6;
		public const short RegOperPtr = 7;
		public const short RegOperNtr = 8;
		public const short RegQuesEnab = 11;
		public const short RegQuesPtr = 12;
		public const short RegQuesNtr = 13;
		public const short RegAuxEnab = 21;
		public const short RegAuxPtr = 22;
		public const short RegAuxNtr = 23;
		public const short RegStb = 0;
		public const short RegEsb = 2;
		public const short RegMeasCond = 14;
		public const short RegMeasEvent = 15;
		public const short RegOperCond = 4;
		public const short RegOperEvent = 5;
		public const short RegQuesCond = 9;
		public const short RegQuesEvent = 10;
		public const short RegAuxCond = 19;
		public const short RegAuxEvent = 20;

		/// <summary> Attribute constants </summary>
		public const short AttrSetVal = 0;
		/// <summary>
		/// These codes, 0 to 3, overlap the register and measurement values, so a number alone does
		/// not show which group it came from.
		/// </summary>
		public const short AttrMinVal = 1;
		public const short AttrMaxVal = 2;
		public const short AttrDfltVal = 3;
        
		/// <summary> Interpretation of the measurements </summary>
		public const short MeasTemp = 0;
		public const short MeasHum = 1;
		public const short MeasTempExt1 = 2;
		public const short MeasTempExt2 = 3;
	}
}

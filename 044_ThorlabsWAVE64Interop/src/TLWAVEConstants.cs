/*
 * Named numeric codes grouped by prefix: register selectors as short, measurement-unit, source and
 * gain-control choices as byte, and modes as ushort. Codes repeat across groups, so a value is
 * meaningful only within its own group.
 */
using System.Security;

namespace Thorlabs.WAVE_64.Interop
{
	public class TLWAVEConstants
	{
		/// <summary>
		/// Each register code from 0x0 to 0x17 belongs to exactly one constant here, so a new
		/// register needs a value outside that range.
		/// </summary>
		public const short RegSre = 0x1;
		public const short RegEse = 0x3;
		public const short RegMeasEnab = 0x10;
		public const short RegMeasPtr = 0x11;
		public const short RegMeasNtr = 0x12;
		public const short RegOperEnab = 0x6;
		public const short RegOperPtr = 0x7;
		public const short RegOperNtr = 0x8;
		public const short RegQuesEnab = 0xB;
		public const short RegQuesPtr = 0xC;
		public const short RegQuesNtr = 0xD;
		public const short RegAuxEnab = 0x15;
		public const short RegAuxPtr = 0x16;
		public const short RegAuxNtr = 0x17;
		public const short RegStb = 0x0;
		public const short RegEsb = 0x2;
		public const short RegMeasCond = 0xE;
		public const short RegMeasEvent = 0xF;
		public const short RegOperCond = 0x4;
		public const short RegOperEvent = 0x5;
		public const short RegQuesCond = 0x9;
		public const short RegQuesEvent = 0xA;
		public const short RegAuxCond = 0x13;
		public const short RegAuxEvent = 0x14;
		/// <summary>
		/// These four unit codes run 0 to 3 in order.
		/// </summary>
		public const byte MeasUnitWavelengthAir = 0x0;
		public const byte MeasUnitWavelengthVacuum = 0x1;
		public const byte MeasUnitFreqency = 0x2;
		public const byte MeasUnitWavenumber = 0x3;
		/// <summary>
		/// Unlike the neighbouring selectors, the mode codes are ushort.
		/// </summary>
		public const ushort ModeSlow = 0x0;
		public const ushort ModeFast = 0x1;
		/// <summary>
		/// Source and gain-control codes each pair 0 with an internal or automatic choice and 1
		/// with an external or manual one.
		/// </summary>
		public const byte SourceInternal = 0x0;
		public const byte SourceExternal = 0x1;
		public const byte GainControlAuto = 0x0;
		public const byte GainControlManual = 0x1;
    }
}

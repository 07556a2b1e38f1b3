/*
 * Named numeric constants: the short values are register IDs for readRegister and writeRegister,
 * and the ushort values are display settings.
 */
namespace Thorlabs.SPCNT_64.Interop
{
	public class TLSPCNTConstants
	{
		public const short SpcntRegSre = 1;
		public const short SpcntRegEse = 3;
		public const short SpcntRegOperEvent = 5;
		public const short SpcntRegOperCond = 4;
		public const short SpcntRegOperEnab = 6;
		public const short SpcntRegOperPtr = 7;
		public const short SpcntRegOperNtr = 8;

		public const short SpcntRegQuesEvent = 10;
		public const short SpcntRegQuesCond = 9;
		public const short SpcntRegQuesEnab = 11;
		public const short SpcntRegQuesPtr = 12;
		public const short SpcntRegQuesNtr = 13;

		/// <summary>
		/// Display values, typed ushort.
		/// </summary>
		public const ushort SpcntDispOff = 0;
		public const ushort SpcntDispOn = 1;
		public const ushort SpcntDispDimmed = 2;
	}
}

/*
 * Values for the Channel arguments of the temperature methods, and selector values 0 to 3 for
 * their Attribute arguments.
 */
namespace Thorlabs.TLTSP01B_32.Interop {
	using System;
	
	public class TLTSPBConstants {
		public const UInt16 TltspTemperChannel1 = 0x000B;
		public const UInt16 TltspTemperChannel2 = 0x000C;
		public const UInt16 TltspTemperChannel3 = 0x000D;

		public const short TltspAttrSetVal = 0;
		public const short TltspAttrMinVal = 1;
		public const short TltspAttrMaxVal = 2;
		public const short TltspAttrDfltVal = 3;
	}
}

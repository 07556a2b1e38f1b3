/*
 * Turns native status codes into exceptions and names constant values for calls into the
 * power-meter library. Both nested invoke classes check status the same way: a negative code goes
 * with the handle to errorMessage, which fills a 256-character buffer whose text becomes an
 * ExternalException carrying that code. NativeMethods wraps kernel32 module loading and freeing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.TLPM_32.Interop
{
	public partial class TLPM : IDisposable
	{
		#region PInvokeTLPM

		private partial class PInvokeTLPM
		{
			public static int TestForError(HandleRef handle, int status)
			{
				// Only negative codes are errors; zero or any positive status is returned so
				// callers can still read it.
				if (status < 0)
				{
					ThrowError(handle, status);
				}
				return status;
			}

			public static int ThrowError(HandleRef handle, int code)
			{
				StringBuilder message = new StringBuilder(256);
				errorMessage(handle, code, message);
				// Always throws, so the declared int return is never reached; the exception's
				// ErrorCode keeps the native code, so -5 stays -5.
				throw new ExternalException(message.ToString(), code);
			}
		}

		#endregion

		#region PInvokePM100D

		private partial class PInvokePM100D
		{
			/// <summary>
			/// Same rule as the TLPM version: a negative status throws and anything else is
			/// returned unchanged.
			/// </summary>
			public static int TestForError(HandleRef handle, int status)
			{
				if (status < 0)
				{
					ThrowError(handle, status);
				}
				return status;
			}

			public static int ThrowError(HandleRef handle, int code)
			{
				StringBuilder message = new StringBuilder(256);
				errorMessage(handle, code, message);
				throw new ExternalException(message.ToString(), code);
			}
		}

		#endregion

		#region NativeMethods
		private static class NativeMethods
		{
			/// <summary>
			/// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error
			/// when LoadLibrary returns IntPtr.Zero.
			/// </summary>
			[DllImport("kernel32.dll", SetLastError = true)]
			public static extern IntPtr LoadLibrary(String dllToLoad);

			[DllImport("kernel32.dll")]
			public static extern bool FreeLibrary(IntPtr hModule);
		} 
		#endregion
	}

	public class TLPMConstants
	{
		// constants for registern bits
		public const Int16 RegSre = 1;
		/// <summary>
		/// The register numbers are not listed in value order; together the 24 Reg values cover 0
		/// through 23 with no repeats.
		/// </summary>
		public const Int16 RegEse = 3;
		public const Int16 RegMeasEnab = 16;
		public const Int16 RegMeasPtr = 17;
		public const Int16 RegMeasNtr = 18;
		public const Int16 RegOperEnab = 6;
		public const Int16 RegOperPtr = 7;
		public const Int16 RegOperNtr = 8;
		public const Int16 RegQuesEnab = 11;
		public const Int16 RegQuesPtr = 12;
		public const Int16 RegQuesNtr = 13;
		public const Int16 RegAuxEnab = 21;
		public const Int16 RegAuxPtr = 22;
		public const Int16 RegAuxNtr = 23;
		public const Int16 RegStb = 0;
		public const Int16 RegEsb = 2;
		public const Int16 RegMeasCond = 14;
		public const Int16 RegMeasEvent = 15;
		public const Int16 RegOperCond = 4;
		public const Int16 RegOperEvent = 5;
		public const Int16 RegQuesCond = 9;
		public const Int16 RegQuesEvent = 10;
		public const Int16 RegAuxCond = 19;
		public const Int16 RegAuxEvent = 20;

		// constants for line frequency
		public const Int16 LineFreq50 = 50;
		public const Int16 LineFreq60 = 60;

		// constants for attribute
		public const Int16 AttrSetVal = 0; // set value
		public const Int16 AttrMinVal = 1; // minimum value
		public const Int16 AttrMaxVal = 2; // maximum value
		public const Int16 AttrDfltVal = 3; // default value

		// constants for sensor type
		public const Int16 SensorTypePdSingle = 1;
		public const Int16 SensorTypeThermo = 2;
		public const Int16 SensorTypePyro = 3;
		public const Int16 SensorType4q = 4;

		// constants for frequency mode
		public const UInt16 FreqModeCw = 0;
		public const UInt16 FreqModePeak = 1;

		// constants for power unit
		public const Int16 PowerUnitWatt = 0;
		public const Int16 PowerUnitDbm = 1;

		// constants for index
		public const UInt16 Index1 = 1;
		public const UInt16 Index2 = 2;
		public const UInt16 Index3 = 3;
		public const UInt16 Index4 = 4;
		public const UInt16 Index5 = 5;

		// constants for sensor position
		public const UInt16 SensorSwitchPos1 = 1;
		public const UInt16 SensorSwitchPos2 = 2;

		// constants for attenuator setting display
		public const UInt16 ViOn = 1;
		public const UInt16 ViOff = 0;
	}
}

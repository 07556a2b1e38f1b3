/*
 * Turns negative status codes from native driver calls into exceptions that carry the driver's own
 * error text, and declares kernel32 imports for loading and freeing native libraries at run time.
 * Both nested classes work the same way: TestForError hands non-negative statuses back unchanged,
 * while ThrowError fills a 256-character buffer through errorMessage and throws ExternalException
 * with that text and code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.TLPMX_32.Interop
{
	// Wrapper Class PM100D
	// Version for 32-Bit Systems

	public partial class TLPMX : IDisposable
	{
		#region Wrapper class for native functions

		private partial class PInvokeTLPM
		{
			// TLPM Functions

			public static int TestForError(HandleRef handle, int status)
			{
				// Only negative statuses count as errors; zero and positive values return
				// unchanged.
				if (status < 0) ThrowError(handle, status);
				return status;
			}

			public static int ThrowError(HandleRef handle, int code)
			{
				StringBuilder description = new StringBuilder(256);
				errorMessage(handle, code, description);
				// The driver status becomes the exception's ErrorCode.
				throw new ExternalException(description.ToString(), code);
			}
		}

		private partial class PInvokePM100D
		{
			// pm100D Functions

			public static int TestForError(HandleRef handle, int status)
			{
				if (status < 0) ThrowError(handle, status);
				return status;
			}

			public static int ThrowError(HandleRef handle, int code)
			{
				StringBuilder description = new StringBuilder(256);
				errorMessage(handle, code, description);
				throw new ExternalException(description.ToString(), code);
			}
		}
		
		#endregion

		#region Wrapper class for kernel32 (load dynamic libraries)

		private static class NativeMethods
		{
			/// <summary>
			/// SetLastError lets callers read Marshal.GetLastWin32Error when LoadLibrary returns
			/// IntPtr.Zero.
			/// </summary>
			[DllImport("kernel32.dll", SetLastError = true)]
			public static extern IntPtr LoadLibrary(string dllToLoad);

			[DllImport("kernel32.dll")]
			public static extern bool FreeLibrary(IntPtr hModule);
		}

		#endregion

	}
}

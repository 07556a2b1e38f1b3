/*
 * Exposes a counting instrument's native driver, TLSPCNT_64.dll, as a .NET object through platform
 * invoke. Each public method forwards the instance's handle and arguments to the matching TLSPCNT_
 * export in the nested PInvoke class. It then passes the returned status to TestForError and hands
 * that status back to the caller. A negative status becomes an ExternalException whose message is
 * looked up through error_message, while zero and positive statuses are returned unchanged. The
 * handle comes either from init or from the caller, and Dispose or the finalizer passes it to
 * close once.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.SPCNT_64.Interop
{
	public class TLSPCNT : IDisposable
	{
		/// <summary>
		/// Wrapping the raw pointer in a HandleRef that refers to this object keeps the wrapper
		/// reachable for the length of each native call. Without it, the finalizer could run and
		/// close the handle while a call is still using it.
		/// </summary>
		private HandleRef _handle;
		/// <summary>
		/// The finalizer takes the same path as Dispose, so a wrapper that was never disposed still
		/// has its handle passed to close during garbage collection.
		/// </summary>
		~TLSPCNT() { Dispose(false); }
		/// <summary>
		/// Starts as true and is cleared only at the end of each constructor. If init fails and
		/// TestForError throws, the finalizer still runs on the half-built object, but
		/// Dispose(false) then skips close for the handle that failed.
		/// </summary>
		private bool _disposed = true;

		/// <summary>
		/// Adopts a handle opened elsewhere without checking it. From here on, this wrapper passes
		/// that handle to close on Dispose or finalization, so the caller should not close it
		/// separately.
		/// </summary>
		public TLSPCNT(IntPtr Instrument_Handle) {
			_handle = new System.Runtime.InteropServices.HandleRef(this, Instrument_Handle);
			_disposed = false;
		}

		/// <summary>
		/// Opens a session by resource name through init. On a negative status the constructor
		/// throws, and no usable object is returned.
		/// </summary>
		public TLSPCNT(string Resource_Name, bool ID_Query, bool Reset_Device)
		{
			IntPtr tmpHandle;
			// The two flags are marshalled as 16-bit integers, so Convert.ToUInt16 turns true into
			// 1 and false into 0 for the native call.
			int tmpReturn = PInvoke.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out tmpHandle);
			// The handle is wrapped before the status check because TestForError passes it to
			// error_message to read the failure text.
			_handle = new System.Runtime.InteropServices.HandleRef(this,tmpHandle);
			PInvoke.TestForError(_handle,tmpReturn);
			_disposed = false;
		}
		/// <summary>
		/// Returns the raw native pointer. After Dispose this is IntPtr.Zero, because Dispose
		/// replaces the stored HandleRef.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return _handle.Handle;
			}
		}

		/// <summary>
		/// Like every other wrapper method, this runs on the instance's own handle. It can
		/// therefore only be called on an object that a constructor has already built.
		/// </summary>
		public int findRsrc(out uint Resource_Count)
		{
			int returnValue = PInvoke.findRsrc(_handle, out Resource_Count);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// The native side writes the name into the caller's StringBuilder. The caller must give it
		/// enough capacity before the call, because no buffer length is passed.
		/// </summary>
		public int getRsrcName(uint Index, System.Text.StringBuilder Resource_Name)
		{
			int returnValue = PInvoke.getRsrcName(_handle, Index, Resource_Name);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// The three StringBuilders are filled in place by the native call, with the same capacity
		/// rule as getRsrcName. The availability flag comes back as a ushort and is turned into a
		/// bool here.
		/// </summary>
		public int getRsrcInfo(uint Index, System.Text.StringBuilder Model_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Manufacturer, out bool Resource_Available)
		{
			ushort CS_Resource_Available;
			int returnValue = PInvoke.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out CS_Resource_Available);
			// Convert.ToBoolean maps any nonzero value to true, so 1 and 2 both read as available.
			// The conversion happens before the status check, and if that check throws, the caller
			// never sees the value.
			Resource_Available = Convert.ToBoolean(CS_Resource_Available);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Reads an error code and its text from the driver into Error_Message, which the caller
		/// allocates. This differs from ThrowError, which looks up the text for a status code that
		/// is already known.
		/// </summary>
		public int error_query(out int Error_Code, System.Text.StringBuilder Error_Message)
		{
			int returnValue = PInvoke.error_query(_handle, out Error_Code, Error_Message);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int reset()
		{
			int returnValue = PInvoke.reset(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Self_Test_Result is a signed 16-bit value. The message text lands in the caller's
		/// StringBuilder.
		/// </summary>
		public int self_test(out short Self_Test_Result, System.Text.StringBuilder Self_Test_Message)
		{
			int returnValue = PInvoke.self_test(_handle, out Self_Test_Result, Self_Test_Message);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Both revision strings are written into StringBuilders that the caller supplies.
		/// </summary>
		public int revision_query(System.Text.StringBuilder Instrument_Driver_Revision, System.Text.StringBuilder Firmware_Revision)
		{
			int returnValue = PInvoke.revision_query(_handle, Instrument_Driver_Revision, Firmware_Revision);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// The parameter names match the native signature. All three strings are written into
		/// buffers that the caller supplies.
		/// </summary>
		public int identification_query(System.Text.StringBuilder Manunfacturer, System.Text.StringBuilder Device_Name, System.Text.StringBuilder Serial_Number)
		{
			int returnValue = PInvoke.identification_query(_handle, Manunfacturer, Device_Name, Serial_Number);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getCalibrationMessage(System.Text.StringBuilder Calibration_Message)
		{
			int returnValue = PInvoke.getCalibrationMessage(_handle, Calibration_Message);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Register_ID takes the short register numbers defined in TLSPCNTConstants. The value is a
		/// raw 16-bit word that is passed on unchanged.
		/// </summary>
		public int writeRegister(short Register_ID, ushort Value)
		{
			int returnValue = PInvoke.writeRegister(_handle, Register_ID, Value);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Reads the register selected by Register_ID, using the same IDs as writeRegister, into
		/// the out parameter.
		/// </summary>
		public int readRegister(short Register_ID, out ushort Value)
		{
			int returnValue = PInvoke.readRegister(_handle, Register_ID, out Value);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int presetRegister()
		{
			int returnValue = PInvoke.presetRegister(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int setDisplayBrightness(ushort Brightness)
		{
			int returnValue = PInvoke.setDisplayBrightness(_handle, Brightness);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getDisplayBrightness(out ushort Brightness)
		{
			int returnValue = PInvoke.getDisplayBrightness(_handle, out Brightness);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int startZeroing()
		{
			int returnValue = PInvoke.startZeroing(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int abortZeroing()
		{
			int returnValue = PInvoke.abortZeroing(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// The native state flag is a ushort. Any nonzero value is reported as true.
		/// </summary>
		public int getZeroState(out bool State)
		{
			ushort CS_State;
			int returnValue = PInvoke.getZeroState(_handle, out CS_State);
			State = Convert.ToBoolean(CS_State);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// The double goes through by value, with no range check in this layer, so any limits are
		/// enforced only by the native driver's status.
		/// </summary>
		public int setZeroValue(double Zero_Value)
		{
			int returnValue = PInvoke.setZeroValue(_handle, Zero_Value);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getZeroValue(out double Zero_Value)
		{
			int returnValue = PInvoke.getZeroValue(_handle, out Zero_Value);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int setFrequencyCountThreshold(ushort Threshold)
		{
			int returnValue = PInvoke.setFrequencyCountThreshold(_handle, Threshold);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getFrequencyCountThreshold(out ushort Threshold)
		{
			int returnValue = PInvoke.getFrequencyCountThreshold(_handle, out Threshold);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int startFrequencyCounting()
		{
			int returnValue = PInvoke.startFrequencyCounting(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int stopFrequencyCounting()
		{
			int returnValue = PInvoke.stopFrequencyCounting(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Like getZeroState, this turns the native ushort into a bool, with nonzero meaning
		/// active.
		/// </summary>
		public int getFrequencyCountingState(out bool Active)
		{
			ushort CS_Active;
			int returnValue = PInvoke.getFrequencyCountingState(_handle, out CS_Active);
			Active = Convert.ToBoolean(CS_Active);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// No range check is done here; an out-of-range length shows up only as a negative status,
		/// which becomes an exception.
		/// </summary>
		public int setArrayLength(uint Length)
		{
			int returnValue = PInvoke.setArrayLength(_handle, Length);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getArrayLength(out uint Length)
		{
			int returnValue = PInvoke.getArrayLength(_handle, out Length);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int setBinWidth(uint Width)
		{
			int returnValue = PInvoke.setBinWidth(_handle, Width);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getBinWidth(out uint Width)
		{
			int returnValue = PInvoke.getBinWidth(_handle, out Width);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int setDeadtime(uint Time)
		{
			int returnValue = PInvoke.setDeadtime(_handle, Time);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getDeadtime(out uint Time)
		{
			int returnValue = PInvoke.getDeadtime(_handle, out Time);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int setAverageCount(ushort Average_Count)
		{
			int returnValue = PInvoke.setAverageCount(_handle, Average_Count);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getAverageCount(out ushort Average_Count)
		{
			int returnValue = PInvoke.getAverageCount(_handle, out Average_Count);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int resetStatistics()
		{
			int returnValue = PInvoke.resetStatistics(_handle);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// A single native call fills all four doubles, so the current, minimum, maximum and
		/// average values come from the same read.
		/// </summary>
		public int getFrequency(out double Frequency, out double Min_Value, out double Max_Value, out double Average_Value)
		{
			int returnValue = PInvoke.getFrequency(_handle, out Frequency, out Min_Value, out Max_Value, out Average_Value);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getCount(out int Count)
		{
			int returnValue = PInvoke.getCount(_handle, out Count);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		public int getTime(out double Time)
		{
			int returnValue = PInvoke.getTime(_handle, out Time);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// Bins is marshalled [In, Out], so the native side writes straight into the caller's
		/// array, and Len reports how many entries it produced. No array length is passed, so the
		/// caller must allocate Bins large enough for whatever the driver writes.
		/// </summary>
		public int getBins(Int32[] Bins, out uint Len)
		{
			int returnValue = PInvoke.getBins(_handle, Bins, out Len);
			PInvoke.TestForError(_handle,returnValue);
			return returnValue;
		}
		/// <summary>
		/// After disposing, the finalizer is suppressed, because the handle has already been closed
		/// and a second close is not wanted.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The disposing flag does not change anything: explicit disposal and finalization both
		/// close the handle. The _disposed guard makes a repeat call do nothing, so calling Dispose
		/// twice closes only once.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				PInvoke.close(_handle);
				// Clearing the HandleRef means Handle reports IntPtr.Zero afterward, and the
				// HandleRef no longer holds a reference to this object.
				_handle = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
			}
			_disposed = true;
		}


		/// <summary>
		/// Holds the raw DllImport declarations. Every one uses the StdCall convention and returns
		/// an int status, and every one except init takes the instance handle as its first
		/// argument.
		/// </summary>
		private class PInvoke
		{
			/// <summary>
			/// This is the only export that takes no handle. It hands back a new handle through the
			/// out parameter, even when the status it returns is negative.
			/// </summary>
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_init", CallingConvention = CallingConvention.StdCall)]
			public extern static int init(string Resource_Name, ushort ID_Query, ushort Reset_Device, out IntPtr Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_findRsrc", CallingConvention = CallingConvention.StdCall)]
			public extern static int findRsrc(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Resource_Count);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getRsrcName", CallingConvention = CallingConvention.StdCall)]
			public extern static int getRsrcName(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Index, System.Text.StringBuilder Resource_Name);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getRsrcInfo", CallingConvention = CallingConvention.StdCall)]
			public extern static int getRsrcInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Index, System.Text.StringBuilder Model_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Manufacturer, out ushort Resource_Available);

			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_error_query", CallingConvention = CallingConvention.StdCall)]
			public extern static int error_query(System.Runtime.InteropServices.HandleRef Instrument_Handle, out int Error_Code, System.Text.StringBuilder Error_Message);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_reset", CallingConvention = CallingConvention.StdCall)]
			public extern static int reset(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_self_test", CallingConvention = CallingConvention.StdCall)]
			public extern static int self_test(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Self_Test_Result, System.Text.StringBuilder Self_Test_Message);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_revision_query", CallingConvention = CallingConvention.StdCall)]
			public extern static int revision_query(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Instrument_Driver_Revision, System.Text.StringBuilder Firmware_Revision);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_identification_query", CallingConvention = CallingConvention.StdCall)]
			public extern static int identification_query(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Manunfacturer, System.Text.StringBuilder Device_Name, System.Text.StringBuilder Serial_Number);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getCalibrationMessage", CallingConvention = CallingConvention.StdCall)]
			public extern static int getCalibrationMessage(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Calibration_Message);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_writeRegister", CallingConvention = CallingConvention.StdCall)]
			public extern static int writeRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Register_ID, ushort Value);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_readRegister", CallingConvention = CallingConvention.StdCall)]
			public extern static int readRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Register_ID, out ushort Value);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_presetRegister", CallingConvention = CallingConvention.StdCall)]
			public extern static int presetRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setDisplayBrightness", CallingConvention = CallingConvention.StdCall)]
			public extern static int setDisplayBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Brightness);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getDisplayBrightness", CallingConvention = CallingConvention.StdCall)]
			public extern static int getDisplayBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Brightness);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_startZeroing", CallingConvention = CallingConvention.StdCall)]
			public extern static int startZeroing(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_abortZeroing", CallingConvention = CallingConvention.StdCall)]
			public extern static int abortZeroing(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getZeroState", CallingConvention = CallingConvention.StdCall)]
			public extern static int getZeroState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort State);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setZeroValue", CallingConvention = CallingConvention.StdCall)]
			public extern static int setZeroValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Zero_Value);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getZeroValue", CallingConvention = CallingConvention.StdCall)]
			public extern static int getZeroValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Zero_Value);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setFrequencyCountThreshold", CallingConvention = CallingConvention.StdCall)]
			public extern static int setFrequencyCountThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Threshold);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getFrequencyCountThreshold", CallingConvention = CallingConvention.StdCall)]
			public extern static int getFrequencyCountThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Threshold);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_startFrequencyCounting", CallingConvention = CallingConvention.StdCall)]
			public extern static int startFrequencyCounting(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_stopFrequencyCounting", CallingConvention = CallingConvention.StdCall)]
			public extern static int stopFrequencyCounting(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getFrequencyCountingState", CallingConvention = CallingConvention.StdCall)]
			public extern static int getFrequencyCountingState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Active);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setArrayLength", CallingConvention = CallingConvention.StdCall)]
			public extern static int setArrayLength(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Length);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getArrayLength", CallingConvention = CallingConvention.StdCall)]
			public extern static int getArrayLength(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Length);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setBinWidth", CallingConvention = CallingConvention.StdCall)]
			public extern static int setBinWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Width);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getBinWidth", CallingConvention = CallingConvention.StdCall)]
			public extern static int getBinWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Width);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setDeadtime", CallingConvention = CallingConvention.StdCall)]
			public extern static int setDeadtime(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Time);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getDeadtime", CallingConvention = CallingConvention.StdCall)]
			public extern static int getDeadtime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Time);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_setAverageCount", CallingConvention = CallingConvention.StdCall)]
			public extern static int setAverageCount(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Average_Count);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getAverageCount", CallingConvention = CallingConvention.StdCall)]
			public extern static int getAverageCount(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Average_Count);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_resetStatistics", CallingConvention = CallingConvention.StdCall)]
			public extern static int resetStatistics(System.Runtime.InteropServices.HandleRef Instrument_Handle);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getFrequency", CallingConvention = CallingConvention.StdCall)]
			public extern static int getFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Frequency, out double Min_Value, out double Max_Value, out double Average_Value);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getCount", CallingConvention = CallingConvention.StdCall)]
			public extern static int getCount(System.Runtime.InteropServices.HandleRef Instrument_Handle, out int Count);
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getTime", CallingConvention = CallingConvention.StdCall)]
			public extern static int getTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Time);
			/// <summary>
			/// The [In, Out] attribute makes the marshaller copy the native writes back into the
			/// managed array.
			/// </summary>
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_getBins", CallingConvention = CallingConvention.StdCall)]
			public extern static int getBins(System.Runtime.InteropServices.HandleRef Instrument_Handle, [In, Out] Int32[] Bins, out uint Len);

			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_close", CallingConvention = CallingConvention.StdCall)]
			public extern static int close(System.Runtime.InteropServices.HandleRef Instrument_Handle);

			/// <summary>
			/// Writes the text for a given status code into a caller-supplied buffer. It is used
			/// only by ThrowError, and its own return status is not examined.
			/// </summary>
			[DllImport("TLSPCNT_64.dll", EntryPoint = "TLSPCNT_error_message", CallingConvention = CallingConvention.StdCall)]
			public extern static int error_message(System.Runtime.InteropServices.HandleRef Instrument_Handle, int Error_Code, System.Text.StringBuilder Error_Message_2);
			/// <summary>
			/// A status below zero throws, while zero and positive values are returned unchanged.
			/// For example, status 0 returns 0, and status -1 goes to ThrowError and never comes
			/// back.
			/// </summary>
			public static int TestForError(System.Runtime.InteropServices.HandleRef handle, int status)
			{
				if (status < 0)
				{
					ThrowError(handle, status);
				}
				return status;
			}
			/// <summary>
			/// Always ends in a throw, so the declared int return value is never produced. The
			/// ExternalException carries the driver's message text, and the original status is
			/// stored in its ErrorCode.
			/// </summary>
			public static int ThrowError(System.Runtime.InteropServices.HandleRef handle, int code)
			{
				// Fixes the message buffer at 256 characters of capacity, since error_message
				// receives no length argument.
				const int BUFFER_SIZE = 256;
				System.Text.StringBuilder errMessage = new System.Text.StringBuilder(BUFFER_SIZE);
				error_message(handle, code, errMessage);
				throw new ExternalException(errMessage.ToString(), code);
			}
		}
	}
}

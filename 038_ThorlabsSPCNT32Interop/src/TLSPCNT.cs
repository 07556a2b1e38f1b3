/*
 * Wraps the native TLSPCNT_32.dll driver in a disposable .NET object that owns one instrument
 * handle. A nested class declares the StdCall exports. Every wrapper method from findRsrc to
 * getBins forwards its arguments along with the stored handle. It then passes the returned status
 * to TestForError, which turns a negative status into an ExternalException carrying the driver's
 * error text. Non-negative statuses, including positive ones, go back to the caller unchanged.
 * Native ushort flags are converted to and from bool here, and the handle is closed once, by
 * Dispose or by the finalizer.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace Thorlabs.SPCNT_32.Interop
{
    /// TLSPCNT declarations	
    public class TLSPCNT: IDisposable
    {
    #region PInvoke
    	/// <summary>
    	/// Holds the raw DllImport declarations and the status helpers; being private, it is
    	/// reachable only through the instance methods, which always supply _handle.
    	/// </summary>
    	private class PInvoke
    	{
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_init (string Resource_Name, ushort ID_Query, ushort Reset_Device, out IntPtr Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_findRsrc (HandleRef Instrument_Handle, out uint Resource_Count);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getRsrcName (HandleRef Instrument_Handle, uint Index, StringBuilder Resource_Name);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getRsrcInfo (HandleRef Instrument_Handle, uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out ushort Resource_Available);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_error_query (HandleRef Instrument_Handle, out int Error_Code, StringBuilder Error_Message);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_reset (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_self_test (HandleRef Instrument_Handle, out short Self_Test_Result, StringBuilder Self_Test_Message);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_revision_query (HandleRef Instrument_Handle, StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_identification_query (HandleRef Instrument_Handle, StringBuilder Manunfacturer, StringBuilder Device_Name, StringBuilder Serial_Number);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getCalibrationMessage (HandleRef Instrument_Handle, StringBuilder Calibration_Message);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_writeRegister (HandleRef Instrument_Handle, short Register_ID, ushort Value);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_readRegister (HandleRef Instrument_Handle, short Register_ID, out ushort Value);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_presetRegister (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setDisplayBrightness (HandleRef Instrument_Handle, ushort Brightness);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getDisplayBrightness (HandleRef Instrument_Handle, out ushort Brightness);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_startZeroing (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_abortZeroing (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getZeroState (HandleRef Instrument_Handle, out ushort State);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setZeroValue (HandleRef Instrument_Handle, double Zero_Value);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getZeroValue (HandleRef Instrument_Handle, out double Zero_Value);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setFrequencyCountThreshold (HandleRef Instrument_Handle, ushort Threshold);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getFrequencyCountThreshold (HandleRef Instrument_Handle, out ushort Threshold);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_startFrequencyCounting (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_stopFrequencyCounting (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getFrequencyCountingState (HandleRef Instrument_Handle, out ushort Active);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setArrayLength (HandleRef Instrument_Handle, uint Length);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getArrayLength (HandleRef Instrument_Handle, out uint Length);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setBinWidth (HandleRef Instrument_Handle, uint Width);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getBinWidth (HandleRef Instrument_Handle, out uint Width);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setDeadtime (HandleRef Instrument_Handle, uint Time);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getDeadtime (HandleRef Instrument_Handle, out uint Time);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_setAverageCount (HandleRef Instrument_Handle, ushort Average_Count);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getAverageCount (HandleRef Instrument_Handle, out ushort Average_Count);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_resetStatistics (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getFrequency (HandleRef Instrument_Handle, out double Frequency, out double Min_Value, out double Max_Value, out double Average_Value);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getCount (HandleRef Instrument_Handle, out int Count);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getTime (HandleRef Instrument_Handle, out double Time);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_getBins (HandleRef Instrument_Handle, [Out] [In] int[] Bins, out uint Len);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_close (HandleRef Instrument_Handle);
    		//************************************************************************
    		[DllImport ("TLSPCNT_32.dll",CallingConvention = CallingConvention.StdCall)]
    		public static extern int TLSPCNT_error_message (HandleRef Instrument_Handle, int Error_Code, StringBuilder Error_Message_2);
    		//************************************************************************
    
    		public static int TestForError (HandleRef handle, int status)
    		{
    			// Only negative values count as errors. For example, status -5 throws, while 0 or
    			// 3 is returned as is, so a caller can still inspect a positive status.
    			if (status < 0)
    			{
    				// ThrowError always throws, so for a negative status its int result is never
    				// produced and the return below is never reached.
    				ThrowError(handle, status);
    			}
    			return status;
    		}
    
    		public static int ThrowError (HandleRef handle, int code)
    		{
    			// The driver writes the message text into this buffer; 256 characters is the
    			// capacity offered to it.
    			StringBuilder message = new StringBuilder(256);
    			// The status of this lookup is not itself checked, so the exception below carries
    			// whatever text ended up in the buffer.
    			TLSPCNT_error_message(handle, code, message);
    			// The failing status becomes the exception's ErrorCode, so callers can catch
    			// ExternalException and branch on the numeric code.
    			throw new ExternalException(message.ToString(), code);
    		}
    	}
    #endregion
    
    #region Constructors and Destructor
    	/// <summary>
    	/// HandleRef ties the native handle to this object, keeping the wrapper reachable so its
    	/// finalizer cannot close the handle while a P/Invoke call using it is still running.
    	/// </summary>
    	private HandleRef	_handle;
    	/// <summary>
    	/// Finalizer path for instances that were never disposed; it closes the handle through
    	/// Dispose(false).
    	/// </summary>
    	~TLSPCNT()
    	{
    		Dispose(false);
    	}
    
    	/// <summary>
    	/// Starts true so that, if the opening constructor throws before its last line, the
    	/// finalizer sees nothing to close and skips TLSPCNT_close on a handle that never opened.
    	/// </summary>
    	private bool _disposed = true;
    
    	/// <summary>
    	/// Adopts a handle opened elsewhere, without calling init or checking it; from then on this
    	/// instance owns it, and Dispose or the finalizer will call TLSPCNT_close on it.
    	/// </summary>
    	public TLSPCNT (IntPtr Instrument_Handle)
    	{
    		_handle = new HandleRef(this, Instrument_Handle);
    		_disposed = false;
    	}
    
    	public TLSPCNT (string Resource_Name, bool ID_Query, bool Reset_Device)
    	{
    		IntPtr instrument_handle;
    		// Convert.ToUInt16 maps true to 1 and false to 0 for the driver's ushort flag
    		// parameters.
    		int status = PInvoke.TLSPCNT_init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out instrument_handle);
    		// The handle is stored before the status check so ThrowError can pass it to
    		// TLSPCNT_error_message when init fails.
    		_handle = new HandleRef(this, instrument_handle);
    		// On a negative status this throws while _disposed is still true, so the half-built
    		// object is never closed by its finalizer.
    		PInvoke.TestForError(_handle, status);
    		_disposed = false;
    	}
    #endregion
    
    	/// <summary>
    	/// Reads IntPtr.Zero once Dispose has run, because Dispose replaces _handle.
    	/// </summary>
    	public IntPtr Handle {get {return _handle.Handle;}}
    
    #region Methods
    	/// <summary>
    	/// Pattern shared by every wrapper below: call the export with _handle, throw on a negative
    	/// status, otherwise return that same status.
    	/// </summary>
    	public int findRsrc (out uint Resource_Count)
    	{
    		int result = PInvoke.TLSPCNT_findRsrc(_handle, out Resource_Count);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Resource_Name must be a StringBuilder whose capacity fits the name; the marshaler hands
    	/// its buffer to the driver and copies the written text back into it.
    	/// </summary>
    	public int getRsrcName (uint Index, StringBuilder Resource_Name)
    	{
    		int result = PInvoke.TLSPCNT_getRsrcName(_handle, Index, Resource_Name);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// The strings are filled as in getRsrcName, and Resource_Available arrives as a ushort
    	/// that is turned into a bool.
    	/// </summary>
    	public int getRsrcInfo (uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out bool Resource_Available)
    	{
    		ushort __Resource_Available;
    		int result = PInvoke.TLSPCNT_getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out __Resource_Available);
    		// Converted before the status check, so nonzero reads as true and zero as false;
    		// getZeroState and getFrequencyCountingState use the same order.
    		Resource_Available = Convert.ToBoolean(__Resource_Available);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Error_Code and Error_Message are filled by the driver; a negative return from this query
    	/// itself still throws through TestForError.
    	/// </summary>
    	public int error_query (out int Error_Code, StringBuilder Error_Message)
    	{
    		int result = PInvoke.TLSPCNT_error_query(_handle, out Error_Code, Error_Message);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Like the other no-argument commands, this sends only the handle and keeps no state of
    	/// its own to reset.
    	/// </summary>
    	public int reset ()
    	{
    		int result = PInvoke.TLSPCNT_reset(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int self_test (out short Self_Test_Result, StringBuilder Self_Test_Message)
    	{
    		int result = PInvoke.TLSPCNT_self_test(_handle, out Self_Test_Result, Self_Test_Message);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Both buffers are filled by one call, and each needs its own StringBuilder with its
    	/// capacity set by the caller.
    	/// </summary>
    	public int revision_query (StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision)
    	{
    		int result = PInvoke.TLSPCNT_revision_query(_handle, Instrument_Driver_Revision, Firmware_Revision);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int identification_query (StringBuilder Manunfacturer, StringBuilder Device_Name, StringBuilder Serial_Number)
    	{
    		int result = PInvoke.TLSPCNT_identification_query(_handle, Manunfacturer, Device_Name, Serial_Number);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getCalibrationMessage (StringBuilder Calibration_Message)
    	{
    		int result = PInvoke.TLSPCNT_getCalibrationMessage(_handle, Calibration_Message);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Register_ID is a short, the same type as the SpcntReg constants in TLSPCNTConstants;
    	/// Value is written unchanged.
    	/// </summary>
    	public int writeRegister (short Register_ID, ushort Value)
    	{
    		int result = PInvoke.TLSPCNT_writeRegister(_handle, Register_ID, Value);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Value receives the register contents through the out parameter.
    	/// </summary>
    	public int readRegister (short Register_ID, out ushort Value)
    	{
    		int result = PInvoke.TLSPCNT_readRegister(_handle, Register_ID, out Value);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int presetRegister ()
    	{
    		int result = PInvoke.TLSPCNT_presetRegister(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// This wrapper caches none of the settings below; every getter asks the driver again, so a
    	/// value read back is whatever the driver now reports.
    	/// </summary>
    	public int setDisplayBrightness (ushort Brightness)
    	{
    		int result = PInvoke.TLSPCNT_setDisplayBrightness(_handle, Brightness);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getDisplayBrightness (out ushort Brightness)
    	{
    		int result = PInvoke.TLSPCNT_getDisplayBrightness(_handle, out Brightness);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Starting, aborting and polling zeroing are separate calls; this class records nothing
    	/// between them, so the order of calls is left entirely to the caller.
    	/// </summary>
    	public int startZeroing ()
    	{
    		int result = PInvoke.TLSPCNT_startZeroing(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int abortZeroing ()
    	{
    		int result = PInvoke.TLSPCNT_abortZeroing(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getZeroState (out bool State)
    	{
    		ushort __State;
    		int result = PInvoke.TLSPCNT_getZeroState(_handle, out __State);
    		State = Convert.ToBoolean(__State);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// No range check happens in this wrapper; if the driver returns a negative status for the
    	/// value, it surfaces as an ExternalException.
    	/// </summary>
    	public int setZeroValue (double Zero_Value)
    	{
    		int result = PInvoke.TLSPCNT_setZeroValue(_handle, Zero_Value);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getZeroValue (out double Zero_Value)
    	{
    		int result = PInvoke.TLSPCNT_getZeroValue(_handle, out Zero_Value);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int setFrequencyCountThreshold (ushort Threshold)
    	{
    		int result = PInvoke.TLSPCNT_setFrequencyCountThreshold(_handle, Threshold);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getFrequencyCountThreshold (out ushort Threshold)
    	{
    		int result = PInvoke.TLSPCNT_getFrequencyCountThreshold(_handle, out Threshold);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// This class does not track whether counting is running, so repeated start or stop calls
    	/// are forwarded as they are; getFrequencyCountingState reports the driver's view.
    	/// </summary>
    	public int startFrequencyCounting ()
    	{
    		int result = PInvoke.TLSPCNT_startFrequencyCounting(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int stopFrequencyCounting ()
    	{
    		int result = PInvoke.TLSPCNT_stopFrequencyCounting(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getFrequencyCountingState (out bool Active)
    	{
    		ushort __Active;
    		int result = PInvoke.TLSPCNT_getFrequencyCountingState(_handle, out __Active);
    		Active = Convert.ToBoolean(__Active);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// Length, and the bin width and deadtime below, are unsigned, so negative values cannot be
    	/// expressed at this boundary.
    	/// </summary>
    	public int setArrayLength (uint Length)
    	{
    		int result = PInvoke.TLSPCNT_setArrayLength(_handle, Length);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getArrayLength (out uint Length)
    	{
    		int result = PInvoke.TLSPCNT_getArrayLength(_handle, out Length);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int setBinWidth (uint Width)
    	{
    		int result = PInvoke.TLSPCNT_setBinWidth(_handle, Width);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getBinWidth (out uint Width)
    	{
    		int result = PInvoke.TLSPCNT_getBinWidth(_handle, out Width);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int setDeadtime (uint Time)
    	{
    		int result = PInvoke.TLSPCNT_setDeadtime(_handle, Time);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getDeadtime (out uint Time)
    	{
    		int result = PInvoke.TLSPCNT_getDeadtime(_handle, out Time);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int setAverageCount (ushort Average_Count)
    	{
    		int result = PInvoke.TLSPCNT_setAverageCount(_handle, Average_Count);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getAverageCount (out ushort Average_Count)
    	{
    		int result = PInvoke.TLSPCNT_getAverageCount(_handle, out Average_Count);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int resetStatistics ()
    	{
    		int result = PInvoke.TLSPCNT_resetStatistics(_handle);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// A single call fills all four doubles, the frequency together with its minimum, maximum
    	/// and average.
    	/// </summary>
    	public int getFrequency (out double Frequency, out double Min_Value, out double Max_Value, out double Average_Value)
    	{
    		int result = PInvoke.TLSPCNT_getFrequency(_handle, out Frequency, out Min_Value, out Max_Value, out Average_Value);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getCount (out int Count)
    	{
    		int result = PInvoke.TLSPCNT_getCount(_handle, out Count);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	public int getTime (out double Time)
    	{
    		int result = PInvoke.TLSPCNT_getTime(_handle, out Time);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    	/// <summary>
    	/// The caller allocates Bins, which is marshaled in both directions, so values the driver
    	/// writes appear in the same array; Len receives a length from the driver.
    	/// </summary>
    	public int getBins (int[] Bins, out uint Len)
    	{
    		int result = PInvoke.TLSPCNT_getBins(_handle, Bins, out Len);
    		PInvoke.TestForError(_handle, result);
    		return result;
    	}
    
    
    #endregion
    
    #region IDisposable Members
    	/// <summary>
    	/// Closes the handle now and removes the object from the finalization queue, since the
    	/// finalizer would have nothing left to do.
    	/// </summary>
    	public void Dispose()
    	{
    		Dispose(true);
    		GC.SuppressFinalize(this);
    	}
    
    	/// <summary>
    	/// disposing is not consulted: both paths only close the native handle, because the class
    	/// holds no managed resources beyond the HandleRef and the flag.
    	/// </summary>
    	private void Dispose(bool disposing)
    	{
    		// After the first pass _disposed is true, so repeated Dispose calls and a later
    		// finalizer run do nothing.
    		if(!_disposed)
    		{
    			// The close status is not passed to TestForError, so disposal does not throw when
    			// the close fails.
    			PInvoke.TLSPCNT_close(_handle);
    			// Clearing the handle means any later wrapper call passes IntPtr.Zero rather than
    			// the closed handle.
    			_handle = new HandleRef(null, IntPtr.Zero);
    		}
    		// Set outside the if, so the flag ends up true on both paths.
    		_disposed = true;
    	}
    #endregion
    }
}

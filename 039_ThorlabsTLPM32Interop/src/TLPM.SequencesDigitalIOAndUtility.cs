/*
 * Wraps the native power-meter driver calls for pulse, fast-array and sequence measurements,
 * digital I/O and utility queries. Each public method either works only under the TLPM driver,
 * throwing a plain Exception before any native call otherwise, or picks PInvokeTLPM or
 * PInvokePM100D from isTLPMdriver and passes that driver's handle. The status code then goes
 * through a check tied to the same driver, and the raw code is returned only if that check does
 * not throw. A static, lock-guarded probe records once per process whether the PM100D library can
 * be loaded, and Dispose closes the open handles once.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Thorlabs.TLPM_32.Interop
{
	public partial class TLPM : IDisposable
	{
		/// <summary>
		/// Three-state cache of the PM100D probe: 0 means not yet probed, 1 means both files were
		/// found and the library loaded, and 2 means unavailable, including when the probe threw.
		/// </summary>
		private static int isPM100DDriverSupported = 0;

		/// <summary>
		/// The int is boxed once when the field is initialized, and that single object serves only
		/// as the lock for the probe.
		/// </summary>
		private static object PM100DDriverSupportLock = 0;

		/// <summary>
		/// The TLPM-only methods share this shape: guard on isTLPMdriver, make one native call,
		/// check the status, return the status. When the guard throws, no native call is made.
		/// </summary>
		public int measPosPulseWidth(out double Positive_Pulse_Width)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("measPosPulseWidth is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.measPosPulseWidth(_handle, out Positive_Pulse_Width);
			// The guard has already passed, so TestForError takes its TLPM branch here. A failing
			// status throws from there, and the return below is reached only on success.
			TestForError(num);
			return num;
		}

		public int measNegDutyCycle(out double Negative_Duty_Cycle)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("measNegDutyCycle is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.measNegDutyCycle(_handle, out Negative_Duty_Cycle);
			TestForError(num);
			return num;
		}

		public int measPosDutyCycle(out double Positive_Duty_Cycle)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("measPosDutyCycle is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.measPosDutyCycle(_handle, out Positive_Duty_Cycle);
			TestForError(num);
			return num;
		}

		public int resetFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("resetFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.resetFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// The six conf*FastArrayMeasurement methods differ only in which native entry point they
		/// call. None of them takes arguments beyond the handle.
		/// </summary>
		public int confPowerFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confPowerFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confPowerFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		public int confCurrentFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confCurrentFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confCurrentFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		public int confVoltageFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confVoltageFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confVoltageFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		public int confPDensityFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confPDensityFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confPDensityFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		public int confEnergyFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confEnergyFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confEnergyFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		public int confEDensityFastArrayMeasurement()
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confEDensityFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confEDensityFastArrayMeasurement(_handle);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// Both arrays go straight to the native call with no length check here. Their sizes must
		/// cover whatever the native side writes, and count comes back from the same call.
		/// </summary>
		public int getNextFastArrayMeasurement(out ushort count, uint[] timestamps, float[] values)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getNextFastArrayMeasurement is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.getNextFastArrayMeasurement(_handle, out count, timestamps, values);
			TestForError(num);
			return num;
		}

		public int getFastMaxSamplerate(out uint maxSampleRate)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getFastMaxSamplerate is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.getFastMaxSamplerate(_handle, out maxSampleRate);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// averagingLimit is passed through unchanged, with no range check at this layer.
		/// </summary>
		public int confPowerMeasurementSequence(uint averagingLimit)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confPowerMeasurementSequence is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confPowerMeasurementSequence(_handle, averagingLimit);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// Same as the non-triggered variant, plus triggerHorizontalPosition, which is also passed
		/// through untouched.
		/// </summary>
		public int confPowerMeasurementSequenceHWTrigger(uint averagingLimit, uint triggerHorizontalPosition)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confPowerMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confPowerMeasurementSequenceHWTrigger(_handle, averagingLimit, triggerHorizontalPosition);
			TestForError(num);
			return num;
		}

		public int confCurrentMeasurementSequence(uint averagingLimit)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confCurrentMeasurementSequence is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confCurrentMeasurementSequence(_handle, averagingLimit);
			TestForError(num);
			return num;
		}

		public int confCurrentMeasurementSequenceHWTrigger(uint averagingLimit, uint triggerHorizontalPosition)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("confCurrentMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.confCurrentMeasurementSequenceHWTrigger(_handle, averagingLimit, triggerHorizontalPosition);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// The native side reports the forced-trigger flag as a ushort, which is converted here to
		/// the bool the caller sees.
		/// </summary>
		public int startMeasurementSequence(uint AutoTriggerDelay, out bool TriggerForced)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("startMeasurementSequence is not supported by PM100D_32.dll");
			}
			ushort TriggerForced2;
			int num = PInvokeTLPM.startMeasurementSequence(_handle, AutoTriggerDelay, out TriggerForced2);
			// Convert.ToBoolean maps 0 to false and any nonzero value to true, so a returned 2
			// still reads as true. The out parameter is assigned before the status check, because
			// C# requires it on every normal return.
			TriggerForced = Convert.ToBoolean(TriggerForced2);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// The caller allocates the timestamp and value arrays, and the native call fills them.
		/// baseTime is forwarded unchanged.
		/// </summary>
		public int getMeasurementSequence(uint baseTime, float[] timeStamps, float[] values)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getMeasurementSequence is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.getMeasurementSequence(_handle, baseTime, timeStamps, values);
			TestForError(num);
			return num;
		}

		public int getMeasurementSequenceHWTrigger(uint baseTime, float[] timeStamps, float[] values)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.getMeasurementSequenceHWTrigger(_handle, baseTime, timeStamps, values);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// Works under either driver. Each bool becomes 1 or 0, so (true, false, false, true) is
		/// sent as 1, 0, 0, 1.
		/// </summary>
		public int setDigIoDirection(bool IO_0, bool IO_1, bool IO_2, bool IO_3)
		{
			int num = (isTLPMdriver ? PInvokeTLPM.setDigIoDirection(_handle, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3)) : PInvokePM100D.setDigIoDirection(_handlePM100D, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3)));
			TestForError(num);
			return num;
		}

		public int getDigIoDirection(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
		{
			ushort IO_5;
			ushort IO_6;
			ushort IO_7;
			ushort IO_8;
			// The condition is written negated compared with the setters, but it still picks
			// PInvokeTLPM when isTLPMdriver is true.
			int num = ((!isTLPMdriver) ? PInvokePM100D.getDigIoDirection(_handlePM100D, out IO_5, out IO_6, out IO_7, out IO_8) : PInvokeTLPM.getDigIoDirection(_handle, out IO_5, out IO_6, out IO_7, out IO_8));
			// Any nonzero pin value from the driver reads as true.
			IO_0 = Convert.ToBoolean(IO_5);
			IO_1 = Convert.ToBoolean(IO_6);
			IO_2 = Convert.ToBoolean(IO_7);
			IO_3 = Convert.ToBoolean(IO_8);
			TestForError(num);
			return num;
		}

		public int setDigIoOutput(bool IO_0, bool IO_1, bool IO_2, bool IO_3)
		{
			int num = (isTLPMdriver ? PInvokeTLPM.setDigIoOutput(_handle, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3)) : PInvokePM100D.setDigIoOutput(_handlePM100D, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3)));
			TestForError(num);
			return num;
		}

		public int getDigIoOutput(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
		{
			ushort IO_5;
			ushort IO_6;
			ushort IO_7;
			ushort IO_8;
			// Reads back the four output levels through whichever driver is active, converting
			// them the same way as getDigIoDirection.
			int num = ((!isTLPMdriver) ? PInvokePM100D.getDigIoOutput(_handlePM100D, out IO_5, out IO_6, out IO_7, out IO_8) : PInvokeTLPM.getDigIoOutput(_handle, out IO_5, out IO_6, out IO_7, out IO_8));
			IO_0 = Convert.ToBoolean(IO_5);
			IO_1 = Convert.ToBoolean(IO_6);
			IO_2 = Convert.ToBoolean(IO_7);
			IO_3 = Convert.ToBoolean(IO_8);
			TestForError(num);
			return num;
		}

		public int getDigIoPort(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
		{
			ushort IO_5;
			ushort IO_6;
			ushort IO_7;
			ushort IO_8;
			// Same dispatch and conversion as the other readers, but this call reads the port
			// state.
			int num = ((!isTLPMdriver) ? PInvokePM100D.getDigIoPort(_handlePM100D, out IO_5, out IO_6, out IO_7, out IO_8) : PInvokeTLPM.getDigIoPort(_handle, out IO_5, out IO_6, out IO_7, out IO_8));
			IO_0 = Convert.ToBoolean(IO_5);
			IO_1 = Convert.ToBoolean(IO_6);
			IO_2 = Convert.ToBoolean(IO_7);
			IO_3 = Convert.ToBoolean(IO_8);
			TestForError(num);
			return num;
		}

		/// <summary>
		/// Checks status with PInvokeTLPM.TestForError directly instead of the instance helper.
		/// Past the guard the two behave the same. Pin_Number and Pin_Mode are not range-checked
		/// here.
		/// </summary>
		public int setDigIoPinMode(short Pin_Number, ushort Pin_Mode)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("setDigIoPinMode is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.setDigIoPinMode(_handle, Pin_Number, Pin_Mode);
			PInvokeTLPM.TestForError(_handle, num);
			return num;
		}

		public int getDigIoPinMode(short Pin_Number, out ushort Pin_Mode)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getDigIoPinMode is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.getDigIoPinMode(_handle, Pin_Number, out Pin_Mode);
			PInvokeTLPM.TestForError(_handle, num);
			return num;
		}

		/// <summary>
		/// TLPM-only counterpart of setDigIoOutput, with the same 1/0 encoding of each bool.
		/// </summary>
		public int setDigIoPinOutput(bool IO_0, bool IO_1, bool IO_2, bool IO_3)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("setDigIoPinOutput is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.setDigIoPinOutput(_handle, Convert.ToUInt16(IO_0), Convert.ToUInt16(IO_1), Convert.ToUInt16(IO_2), Convert.ToUInt16(IO_3));
			PInvokeTLPM.TestForError(_handle, num);
			return num;
		}

		public int getDigIoPinOutput(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getDigIoPinOutput is not supported by PM100D_32.dll");
			}
			ushort IO_5;
			ushort IO_6;
			ushort IO_7;
			ushort IO_8;
			// Converts the four values to bools first, then checks the status, so the out
			// parameters are assigned on every path that returns.
			int digIoPinOutput = PInvokeTLPM.getDigIoPinOutput(_handle, out IO_5, out IO_6, out IO_7, out IO_8);
			IO_0 = Convert.ToBoolean(IO_5);
			IO_1 = Convert.ToBoolean(IO_6);
			IO_2 = Convert.ToBoolean(IO_7);
			IO_3 = Convert.ToBoolean(IO_8);
			PInvokeTLPM.TestForError(_handle, digIoPinOutput);
			return digIoPinOutput;
		}

		public int getDigIoPinInput(out bool IO_0, out bool IO_1, out bool IO_2, out bool IO_3)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getDigIoPinInput is not supported by PM100D_32.dll");
			}
			ushort IO_5;
			ushort IO_6;
			ushort IO_7;
			ushort IO_8;
			// Same pattern as getDigIoPinOutput, but reading input levels.
			int digIoPinInput = PInvokeTLPM.getDigIoPinInput(_handle, out IO_5, out IO_6, out IO_7, out IO_8);
			IO_0 = Convert.ToBoolean(IO_5);
			IO_1 = Convert.ToBoolean(IO_6);
			IO_2 = Convert.ToBoolean(IO_7);
			IO_3 = Convert.ToBoolean(IO_8);
			PInvokeTLPM.TestForError(_handle, digIoPinInput);
			return digIoPinInput;
		}

		/// <summary>
		/// The caller provides the StringBuilder. Standard P/Invoke marshaling gives the native
		/// side a buffer sized by its capacity to write the message into.
		/// </summary>
		public int errorQuery(out int Error_Number, StringBuilder Error_Message)
		{
			int num = (isTLPMdriver ? PInvokeTLPM.errorQuery(_handle, out Error_Number, Error_Message) : PInvokePM100D.errorQuery(_handlePM100D, out Error_Number, Error_Message));
			TestForError(num);
			return num;
		}

		public int reset()
		{
			// Dispatches to the active driver's reset, then checks status like every other call
			// here.
			int num = (isTLPMdriver ? PInvokeTLPM.reset(_handle) : PInvokePM100D.reset(_handlePM100D));
			TestForError(num);
			return num;
		}

		public int selfTest(out short Self_Test_Result, StringBuilder Description)
		{
			// Self_Test_Result and Description are filled by the active driver. The message
			// capacity is the caller's StringBuilder capacity.
			int num = (isTLPMdriver ? PInvokeTLPM.selfTest(_handle, out Self_Test_Result, Description) : PInvokePM100D.selfTest(_handlePM100D, out Self_Test_Result, Description));
			TestForError(num);
			return num;
		}

		public int revisionQuery(StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision)
		{
			int num = (isTLPMdriver ? PInvokeTLPM.revisionQuery(_handle, Instrument_Driver_Revision, Firmware_Revision) : PInvokePM100D.revisionQuery(_handlePM100D, Instrument_Driver_Revision, Firmware_Revision));
			TestForError(num);
			return num;
		}

		public int identificationQuery(StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision)
		{
			// All four StringBuilders go to the same native call, so each needs enough capacity
			// before the call.
			int num = (isTLPMdriver ? PInvokeTLPM.identificationQuery(_handle, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision) : PInvokePM100D.identificationQuery(_handlePM100D, Manufacturer_Name, Device_Name, Serial_Number, Firmware_Revision));
			TestForError(num);
			return num;
		}

		public int getCalibrationMsg(StringBuilder Message)
		{
			int num = (isTLPMdriver ? PInvokeTLPM.getCalibrationMsg(_handle, Message) : PInvokePM100D.getCalibrationMsg(_handlePM100D, Message));
			TestForError(num);
			return num;
		}

		/// <summary>
		/// Only the TLPM driver has a display-name call, so PM100D sessions throw here.
		/// </summary>
		public int setDisplayName(string Name)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("setDisplayName is not supported by PM100D_32.dll");
			}
			int num = PInvokeTLPM.setDisplayName(_handle, Name);
			TestForError(num);
			return num;
		}

		public int getDisplayName(StringBuilder Name)
		{
			if (!isTLPMdriver)
			{
				throw new Exception("getDisplayName is not supported by PM100D_32.dll");
			}
			int displayName = PInvokeTLPM.getDisplayName(_handle, Name);
			TestForError(displayName);
			return displayName;
		}

		public int getSensorInfo(StringBuilder Sensor_Name, StringBuilder Sensor_Serial_Number, StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out short Sensor_Flags)
		{
			// Three text buffers and three short outputs are filled in a single native call under
			// either driver.
			int num = (isTLPMdriver ? PInvokeTLPM.getSensorInfo(_handle, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags) : PInvokePM100D.getSensorInfo(_handlePM100D, Sensor_Name, Sensor_Serial_Number, Sensor_Calibration_Message, out Sensor_Type, out Sensor_Subtype, out Sensor_Flags));
			TestForError(num);
			return num;
		}

		public int errorQueryMode(bool Mode)
		{
			// The bool becomes 1 for true and 0 for false before it is sent.
			int num = (isTLPMdriver ? PInvokeTLPM.errorQueryMode(_handle, Convert.ToUInt16(Mode)) : PInvokePM100D.errorQueryMode(_handlePM100D, Convert.ToUInt16(Mode)));
			TestForError(num);
			return num;
		}

		public int writeRaw(string Command)
		{
			// The command string is sent unchanged. Nothing is appended or validated here.
			int num = (isTLPMdriver ? PInvokeTLPM.writeRaw(_handle, Command) : PInvokePM100D.writeRaw(_handlePM100D, Command));
			TestForError(num);
			return num;
		}

		public int readRaw(StringBuilder Buffer, uint Size, out uint Return_Count)
		{
			// Size is passed as given and is not checked against Buffer.Capacity here.
			// Return_Count comes back from the native call.
			int num = (isTLPMdriver ? PInvokeTLPM.readRaw(_handle, Buffer, Size, out Return_Count) : PInvokePM100D.readRaw(_handlePM100D, Buffer, Size, out Return_Count));
			TestForError(num);
			return num;
		}

		public int setTimeoutValue(uint Value)
		{
			// Value is forwarded unchanged to the active driver's timeout setter.
			int num = (isTLPMdriver ? PInvokeTLPM.setTimeoutValue(_handle, Value) : PInvokePM100D.setTimeoutValue(_handlePM100D, Value));
			TestForError(num);
			return num;
		}

		public int getTimeoutValue(out uint Value)
		{
			int num = (isTLPMdriver ? PInvokeTLPM.getTimeoutValue(_handle, out Value) : PInvokePM100D.getTimeoutValue(_handlePM100D, out Value));
			TestForError(num);
			return num;
		}

		public bool IsUsingTLPMDriver()
		{
			// Reports which native driver this instance dispatches to. Callers can use it to avoid
			// the TLPM-only methods that throw.
			return isTLPMdriver;
		}

		public void Dispose()
		{
			// Standard dispose pattern: release native handles now, and suppress the finalizer,
			// which would have nothing left to do.
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		public static bool GetPM100DriverSupport()
		{
			// Runs the probe on first use. After the probe the state is 1 or 2, so this returns
			// true only when the library loaded.
			ValidatePM100DDriverSupport();
			return isPM100DDriverSupported != 2;
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// Closes the handle of the active driver only.
				if (isTLPMdriver)
				{
					PInvokeTLPM.close(_handle);
				}
				else
				{
					PInvokePM100D.close(_handlePM100D);
					// Rebuilding the HandleRef with a null wrapper makes the Wrapper check below
					// false, so this handle is not closed a second time.
					_handlePM100D = new HandleRef(null, IntPtr.Zero);
				}
				// Cleared on both branches so no later call can reuse a closed TLPM handle.
				_handle = new HandleRef(null, IntPtr.Zero);
				try
				{
					// In the TLPM branch, this also closes a PM100D handle that still has a
					// wrapper, but only when the probe recorded the library as loadable. Any
					// exception is swallowed so disposal finishes.
					if (_handlePM100D.Wrapper != null && isPM100DDriverSupported == 1)
					{
						PInvokePM100D.close(_handlePM100D);
						_handlePM100D = new HandleRef(null, IntPtr.Zero);
					}
				}
				catch
				{
				}
			}
			// Set unconditionally. Later calls skip the whole close block, so Dispose can be
			// called more than once.
			_disposed = true;
		}

		/// <summary>
		/// Routes the status to the error check of the driver in use, paired with that driver's
		/// handle.
		/// </summary>
		private void TestForError(int status)
		{
			if (isTLPMdriver)
			{
				PInvokeTLPM.TestForError(_handle, status);
			}
			else
			{
				PInvokePM100D.TestForError(_handlePM100D, status);
			}
		}

		private static void ValidatePM100DDriverSupport()
		{
			// Returns without locking once any result is cached. The probe itself runs under
			// PM100DDriverSupportLock.
			if (isPM100DDriverSupported != 0)
			{
				return;
			}
			lock (PM100DDriverSupportLock)
			{
				try
				{
					// Both the system-directory instrsup.dll and the library named by dllPM100D,
					// next to the executing assembly, must exist before a load is tried.
					string path = Environment.SystemDirectory + "\\instrsup.dll";
					string text = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), dllPM100D);
					if (System.IO.File.Exists(path) && System.IO.File.Exists(text))
					{
						// A trial LoadLibrary decides the state: a non-zero handle records 1, and
						// zero records 2.
						IntPtr nativeHandle = NativeMethods.LoadLibrary(text);
						if (nativeHandle == IntPtr.Zero)
						{
							isPM100DDriverSupported = 2;
						}
						else
						{
							isPM100DDriverSupported = 1;
						}
						// The library is loaded only to test it and is released right away. Later
						// calls go through the P/Invoke wrappers.
						NativeMethods.FreeLibrary(nativeHandle);
					}
					else
					{
						isPM100DDriverSupported = 2;
					}
				}
				catch
				{
					// Any failure in the path lookup, file checks or loading counts as
					// unsupported, so the probe never leaves the state at 0.
					isPM100DDriverSupported = 2;
				}
			}
		}
	}
}

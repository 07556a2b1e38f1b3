/*
 * Declares the native functions that the enclosing TLPMX class uses to drive a measurement
 * instrument through the 32-bit native library. Each function is bound with DllImport, the stdcall
 * convention and an explicit EntryPoint that maps the lower-case managed name to the prefixed
 * export. A session starts with init, which returns a raw handle; every other function receives
 * that handle as a HandleRef, and close is the call that ends the session. Every function returns
 * an int status code, which errorMessage can turn into text, and results come back through out
 * parameters or caller-allocated StringBuilder buffers. No managed state is kept here. The library
 * is loaded on the first call, so a missing file raises DllNotFoundException and a missing export
 * raises EntryPointNotFoundException at call time, not at startup.
 */
namespace Thorlabs.TLPMX_32.Interop
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public partial class TLPMX : IDisposable
    {
        private partial class PInvokePM100D
        {
            /// <summary>
            /// Resource_Name is marshaled as an ANSI string, because ANSI is the DllImport default
            /// when no CharSet is given, and the native side writes the new session handle into
            /// Instrument_Handle. This is the only function here that does not take a HandleRef,
            /// because it is the one that produces the handle. Callers wrap the returned IntPtr in
            /// a HandleRef before any other call, and should use it only after checking the
            /// returned status.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_init", CallingConvention=CallingConvention.StdCall)]
            public static extern int init(string Resource_Name, ushort ID_Query, ushort Reset_Device, out IntPtr Instrument_Handle);
            /// <summary>
            /// A HandleRef passes only its IntPtr to native code, but it keeps its wrapper object
            /// reachable until the call returns, so the garbage collector cannot finalize the owner
            /// partway through a call. findRsrc reports a count through Resource_Count. getRsrcName
            /// and getRsrcInfo then take a uint Index with the same handle.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_findRsrc", CallingConvention=CallingConvention.StdCall)]
            public static extern int findRsrc(HandleRef Instrument_Handle, out uint Resource_Count);
            /// <summary>
            /// Resource_Name is an output buffer that the caller allocates. The marshaler gives
            /// native code a buffer sized from the StringBuilder's Capacity and copies the
            /// null-terminated text back once the call returns. No length goes with the buffer, so
            /// its Capacity must already cover the longest string the native side can write.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getRsrcName", CallingConvention=CallingConvention.StdCall)]
            public static extern int getRsrcName(HandleRef Instrument_Handle, uint Index, StringBuilder Resource_Name);
            /// <summary>
            /// Fills three StringBuilder buffers in one call, each under the same capacity rule as
            /// getRsrcName, and returns availability as a 16-bit ushort through Device_Available.
            /// The managed strings change only after the native call returns.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getRsrcInfo", CallingConvention=CallingConvention.StdCall)]
            public static extern int getRsrcInfo(HandleRef Instrument_Handle, uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out ushort Device_Available);
            /// <summary>
            /// Register_ID and Value are signed 16-bit shorts. A register content above 32767 reads
            /// back as a negative number, so a caller that treats register values as bit masks must
            /// reinterpret them as ushort.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_writeRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int writeRegister(HandleRef Instrument_Handle, short Register_ID, short Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_readRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int readRegister(HandleRef Instrument_Handle, short Register_ID, out short Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_presetRegister", CallingConvention=CallingConvention.StdCall)]
            public static extern int presetRegister(HandleRef Instrument_Handle);
            /// <summary>
            /// Date and time cross the boundary as six separate shorts in the order year, month,
            /// day, hour, minute and second. getTime returns them in the same order through out
            /// parameters. Neither function uses DateTime, so the caller does any conversion or
            /// range check.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setTime", CallingConvention=CallingConvention.StdCall)]
            public static extern int setTime(HandleRef Instrument_Handle, short Year, short Month, short Day, short Hour, short Minute, short Second);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getTime", CallingConvention=CallingConvention.StdCall)]
            public static extern int getTime(HandleRef Instrument_Handle, out short Year, out short Month, out short Day, out short Hour, out short Minute, out short Second);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setLineFrequency", CallingConvention=CallingConvention.StdCall)]
            public static extern int setLineFrequency(HandleRef Instrument_Handle, double Line_Frequency);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getLineFrequency", CallingConvention=CallingConvention.StdCall)]
            public static extern int getLineFrequency(HandleRef Instrument_Handle, out short Line_Frequency);
            /// <summary>
            /// Scalar readings come back through out double parameters. The marshaler passes the
            /// address of a slot, native code stores the value there, and the caller sees it only
            /// after the call returns.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getBatteryVoltage", CallingConvention=CallingConvention.StdCall)]
            public static extern int getBatteryVoltage(HandleRef Instrument_Handle, out double Voltage);
            /// <summary>
            /// Brightness and contrast each have a setter and a getter with the same double type,
            /// so a value read by the getter can be passed back to the setter unchanged.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setDispBrightness", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDispBrightness(HandleRef Instrument_Handle, double Brightness);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDispBrightness", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDispBrightness(HandleRef Instrument_Handle, out double Brightness);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setDispContrast", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDispContrast(HandleRef Instrument_Handle, double Contrast);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDispContrast", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDispContrast(HandleRef Instrument_Handle, out double Contrast);
            /// <summary>
            /// State and mode settings in this part are passed as ushort rather than bool. No bool
            /// marshaling conversion happens, and the caller supplies the 16-bit value the native
            /// library expects.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setInputFilterState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setInputFilterState(HandleRef Instrument_Handle, ushort Photodiode_Input_Filter_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getInputFilterState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getInputFilterState(HandleRef Instrument_Handle, out ushort Photodiode_Input_Filter_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setAccelState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAccelState(HandleRef Instrument_Handle, ushort Thermopile_Accelerator_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getAccelState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAccelState(HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setAccelMode", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAccelMode(HandleRef Instrument_Handle, ushort Thermopile_Accelerator_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getAccelMode", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAccelMode(HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setAccelTau", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAccelTau(HandleRef Instrument_Handle, double Thermopile_Accelerator_Tau);
            /// <summary>
            /// Unlike setAccelTau, this getter takes an extra short Attribute before its out value.
            /// The same shape recurs in the getters for averaging time, attenuation, beam diameter,
            /// wavelength, the three responsivities, the ranges, the references, the peak threshold
            /// and the NTC parameters. Attribute is passed to native code unchanged, and the native
            /// library defines which values it accepts.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getAccelTau", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAccelTau(HandleRef Instrument_Handle, short Attribute, out double Thermopile_Accelerator_Tau);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setInputAdapterType", CallingConvention=CallingConvention.StdCall)]
            public static extern int setInputAdapterType(HandleRef Instrument_Handle, short Custom_Sensor_Type);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getInputAdapterType", CallingConvention=CallingConvention.StdCall)]
            public static extern int getInputAdapterType(HandleRef Instrument_Handle, out short Custom_Sensor_Type);
            /// <summary>
            /// Averaging is set either as a time, given as a double here, or as a count through
            /// setAvgCnt. The count is a signed short, so it can never exceed 32767.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setAvgTime", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAvgTime(HandleRef Instrument_Handle, double Average_Time);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getAvgTime", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAvgTime(HandleRef Instrument_Handle, short Attribute, out double Average_Time);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setAvgCnt", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAvgCnt(HandleRef Instrument_Handle, short Average_Count);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getAvgCnt", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAvgCnt(HandleRef Instrument_Handle, out short Average_Count);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setAttenuation", CallingConvention=CallingConvention.StdCall)]
            public static extern int setAttenuation(HandleRef Instrument_Handle, double Attenuation);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getAttenuation", CallingConvention=CallingConvention.StdCall)]
            public static extern int getAttenuation(HandleRef Instrument_Handle, short Attribute, out double Attenuation);
            /// <summary>
            /// startDarkAdjust, cancelDarkAdjust, getDarkAdjustState and getDarkOffset are separate
            /// calls that share only the handle. Nothing on the managed side connects them, so the
            /// caller keeps any start, poll and read order and does any waiting between calls.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_startDarkAdjust", CallingConvention=CallingConvention.StdCall)]
            public static extern int startDarkAdjust(HandleRef Instrument_Handle);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_cancelDarkAdjust", CallingConvention=CallingConvention.StdCall)]
            public static extern int cancelDarkAdjust(HandleRef Instrument_Handle);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDarkAdjustState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDarkAdjustState(HandleRef Instrument_Handle, out short State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDarkOffset", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDarkOffset(HandleRef Instrument_Handle, out double Dark_Offset);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setBeamDia", CallingConvention=CallingConvention.StdCall)]
            public static extern int setBeamDia(HandleRef Instrument_Handle, double Beam_Diameter);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getBeamDia", CallingConvention=CallingConvention.StdCall)]
            public static extern int getBeamDia(HandleRef Instrument_Handle, short Attribute, out double Beam_Diameter);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setWavelength", CallingConvention=CallingConvention.StdCall)]
            public static extern int setWavelength(HandleRef Instrument_Handle, double Wavelength);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getWavelength", CallingConvention=CallingConvention.StdCall)]
            public static extern int getWavelength(HandleRef Instrument_Handle, short Attribute, out double Wavelength);
            /// <summary>
            /// The photodiode, thermopile and pyrosensor responsivities each have their own pair of
            /// functions. Each setter takes one double, and each getter takes an Attribute plus an
            /// out double.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPhotodiodeResponsivity", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPhotodiodeResponsivity(HandleRef Instrument_Handle, double Response);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPhotodiodeResponsivity", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPhotodiodeResponsivity(HandleRef Instrument_Handle, short Attribute, out double Responsivity);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setThermopileResponsivity", CallingConvention=CallingConvention.StdCall)]
            public static extern int setThermopileResponsivity(HandleRef Instrument_Handle, double Response);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getThermopileResponsivity", CallingConvention=CallingConvention.StdCall)]
            public static extern int getThermopileResponsivity(HandleRef Instrument_Handle, short Attribute, out double Responsivity);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPyrosensorResponsivity", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPyrosensorResponsivity(HandleRef Instrument_Handle, double Response);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPyrosensorResponsivity", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPyrosensorResponsivity(HandleRef Instrument_Handle, short Attribute, out double Responsivity);
            /// <summary>
            /// EntryPoint strings must match the exports exactly, including case. The
            /// capitalization of PM100D_setCurrentAutoRange differs from
            /// PM100D_getCurrentAutorange, and the power and voltage pairs below differ the same
            /// way. Making either name look consistent would raise EntryPointNotFoundException on
            /// the first call.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setCurrentAutoRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setCurrentAutoRange(HandleRef Instrument_Handle, ushort Current_Autorange_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getCurrentAutorange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCurrentAutorange(HandleRef Instrument_Handle, out ushort Current_Autorange_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setCurrentRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setCurrentRange(HandleRef Instrument_Handle, double Current_to_Measure);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getCurrentRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCurrentRange(HandleRef Instrument_Handle, short Attribute, out double Current_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setCurrentRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int setCurrentRef(HandleRef Instrument_Handle, double Current_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getCurrentRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCurrentRef(HandleRef Instrument_Handle, short Attribute, out double Current_Reference_Value);
            /// <summary>
            /// The current, energy, power and voltage groups share one parameter shape: a double
            /// setter, a getter that adds an Attribute, and a pair that sets and reads a ushort
            /// state. A change to one group's signatures lines up with the other three only if it
            /// is repeated there.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setCurrentRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setCurrentRefState(HandleRef Instrument_Handle, ushort Current_Reference_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getCurrentRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCurrentRefState(HandleRef Instrument_Handle, out ushort Current_Reference_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setEnergyRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setEnergyRange(HandleRef Instrument_Handle, double Energy_to_Measure);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getEnergyRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getEnergyRange(HandleRef Instrument_Handle, short Attribute, out double Energy_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setEnergyRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int setEnergyRef(HandleRef Instrument_Handle, double Energy_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getEnergyRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int getEnergyRef(HandleRef Instrument_Handle, short Attribute, out double Energy_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setEnergyRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setEnergyRefState(HandleRef Instrument_Handle, ushort Energy_Reference_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getEnergyRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getEnergyRefState(HandleRef Instrument_Handle, out ushort Energy_Reference_State);
            /// <summary>
            /// Returns both ends of the frequency range in one call through two out doubles. No
            /// setter is declared for it.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getFreqRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getFreqRange(HandleRef Instrument_Handle, out double Lower_Frequency, out double Upper_Frequency);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPowerAutoRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerAutoRange(HandleRef Instrument_Handle, ushort Power_Autorange_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPowerAutorange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerAutorange(HandleRef Instrument_Handle, out ushort Power_Autorange_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPowerRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerRange(HandleRef Instrument_Handle, double Power_to_Measure);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPowerRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerRange(HandleRef Instrument_Handle, short Attribute, out double Power_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPowerRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerRef(HandleRef Instrument_Handle, double Power_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPowerRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerRef(HandleRef Instrument_Handle, short Attribute, out double Power_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPowerRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerRefState(HandleRef Instrument_Handle, ushort Power_Reference_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPowerRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerRefState(HandleRef Instrument_Handle, out ushort Power_Reference_State);
            /// <summary>
            /// The power unit is a short in both directions, and its values are defined by the
            /// native library rather than by any enum here.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPowerUnit", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPowerUnit(HandleRef Instrument_Handle, short Power_Unit);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPowerUnit", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPowerUnit(HandleRef Instrument_Handle, out short Power_Unit);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setVoltageAutoRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setVoltageAutoRange(HandleRef Instrument_Handle, ushort Voltage_Autorange_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getVoltageAutorange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getVoltageAutorange(HandleRef Instrument_Handle, out ushort Voltage_Autorange_Mode);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setVoltageRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int setVoltageRange(HandleRef Instrument_Handle, double Voltage_to_Measure);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getVoltageRange", CallingConvention=CallingConvention.StdCall)]
            public static extern int getVoltageRange(HandleRef Instrument_Handle, short Attribute, out double Voltage_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setVoltageRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int setVoltageRef(HandleRef Instrument_Handle, double Voltage_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getVoltageRef", CallingConvention=CallingConvention.StdCall)]
            public static extern int getVoltageRef(HandleRef Instrument_Handle, short Attribute, out double Voltage_Reference_Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setVoltageRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int setVoltageRefState(HandleRef Instrument_Handle, ushort Voltage_Reference_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getVoltageRefState", CallingConvention=CallingConvention.StdCall)]
            public static extern int getVoltageRefState(HandleRef Instrument_Handle, out ushort Voltage_Reference_State);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setPeakThreshold", CallingConvention=CallingConvention.StdCall)]
            public static extern int setPeakThreshold(HandleRef Instrument_Handle, double Peak_Detector_Threshold);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getPeakThreshold", CallingConvention=CallingConvention.StdCall)]
            public static extern int getPeakThreshold(HandleRef Instrument_Handle, short Attribute, out double Peak_Detector_Threshold);
            /// <summary>
            /// The two coefficients are written together in one call and read back together. The
            /// getter places Attribute before its two out doubles, so the R0 and Beta values it
            /// returns always come from the same native call.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setExtNtcParameter", CallingConvention=CallingConvention.StdCall)]
            public static extern int setExtNtcParameter(HandleRef Instrument_Handle, double R0_Coefficient, double Beta_Coefficient);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getExtNtcParameter", CallingConvention=CallingConvention.StdCall)]
            public static extern int getExtNtcParameter(HandleRef Instrument_Handle, short Attribute, out double R0_Coefficient, out double Beta_Coefficient);
            /// <summary>
            /// Each meas function takes only the handle and returns one reading through an out
            /// double. SetLastError is not enabled on these imports, so the int result is the only
            /// failure signal and should be checked before the reading is used.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measCurrent", CallingConvention=CallingConvention.StdCall)]
            public static extern int measCurrent(HandleRef Instrument_Handle, out double Current);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measVoltage", CallingConvention=CallingConvention.StdCall)]
            public static extern int measVoltage(HandleRef Instrument_Handle, out double Voltage);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measPower", CallingConvention=CallingConvention.StdCall)]
            public static extern int measPower(HandleRef Instrument_Handle, out double Power);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measEnergy", CallingConvention=CallingConvention.StdCall)]
            public static extern int measEnergy(HandleRef Instrument_Handle, out double Energy);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measPowerDens", CallingConvention=CallingConvention.StdCall)]
            public static extern int measPowerDens(HandleRef Instrument_Handle, out double Power_Density);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measEnergyDens", CallingConvention=CallingConvention.StdCall)]
            public static extern int measEnergyDens(HandleRef Instrument_Handle, out double Energy_Density);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measFreq", CallingConvention=CallingConvention.StdCall)]
            public static extern int measFreq(HandleRef Instrument_Handle, out double Frequency);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measAuxAD0", CallingConvention=CallingConvention.StdCall)]
            public static extern int measAuxAD0(HandleRef Instrument_Handle, out double Voltage);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measAuxAD1", CallingConvention=CallingConvention.StdCall)]
            public static extern int measAuxAD1(HandleRef Instrument_Handle, out double Voltage);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measEmmHumidity", CallingConvention=CallingConvention.StdCall)]
            public static extern int measEmmHumidity(HandleRef Instrument_Handle, out double Humidity);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measEmmTemperature", CallingConvention=CallingConvention.StdCall)]
            public static extern int measEmmTemperature(HandleRef Instrument_Handle, out double Temperature);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measExtNtcTemperature", CallingConvention=CallingConvention.StdCall)]
            public static extern int measExtNtcTemperature(HandleRef Instrument_Handle, out double Temperature);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_measExtNtcResistance", CallingConvention=CallingConvention.StdCall)]
            public static extern int measExtNtcResistance(HandleRef Instrument_Handle, out double Resistance);
            /// <summary>
            /// The four digital lines are passed as four separate ushort arguments, IO_0 through
            /// IO_3, not as a bit mask. The three getters below return them in the same order
            /// through four out parameters.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setDigIoDirection", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDigIoDirection(HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDigIoDirection", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDigIoDirection(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setDigIoOutput", CallingConvention=CallingConvention.StdCall)]
            public static extern int setDigIoOutput(HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDigIoOutput", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDigIoOutput(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);
            /// <summary>
            /// getDigIoPort has no matching setter, so of the three digital line blocks only
            /// direction and output can be written.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getDigIoPort", CallingConvention=CallingConvention.StdCall)]
            public static extern int getDigIoPort(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);
            /// <summary>
            /// Error_Number comes back through an out int. The message text goes into a
            /// StringBuilder that has no length argument, so the same capacity rule as for the
            /// resource-name calls applies.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_errorQuery", CallingConvention=CallingConvention.StdCall)]
            public static extern int errorQuery(HandleRef Instrument_Handle, out int Error_Number, StringBuilder Error_Message);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_reset", CallingConvention=CallingConvention.StdCall)]
            public static extern int reset(HandleRef Instrument_Handle);
            /// <summary>
            /// Returns a short result code and a description buffer in one call. The caller must
            /// allocate the buffer before the call.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_selfTest", CallingConvention=CallingConvention.StdCall)]
            public static extern int selfTest(HandleRef Instrument_Handle, out short Self_Test_Result, StringBuilder Description);
            /// <summary>
            /// One native call fills two separate buffers, one for the driver revision and one for
            /// the firmware revision. Both are written only after the call returns, so neither can
            /// be read partway through.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_revisionQuery", CallingConvention=CallingConvention.StdCall)]
            public static extern int revisionQuery(HandleRef Instrument_Handle, StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);
            /// <summary>
            /// Fills four caller-allocated buffers at once. Each must be large enough on its own,
            /// because none of them has a length argument.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_identificationQuery", CallingConvention=CallingConvention.StdCall)]
            public static extern int identificationQuery(HandleRef Instrument_Handle, StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getCalibrationMsg", CallingConvention=CallingConvention.StdCall)]
            public static extern int getCalibrationMsg(HandleRef Instrument_Handle, StringBuilder Message);
            /// <summary>
            /// Combines three string buffers with three out shorts. The marshaler copies all six
            /// values back after the native call, so a failed status leaves their contents to
            /// whatever native code wrote.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getSensorInfo", CallingConvention=CallingConvention.StdCall)]
            public static extern int getSensorInfo(HandleRef Instrument_Handle, StringBuilder Sensor_Name, StringBuilder Sensor_Serial_Number, StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out short Sensor_Flags);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_errorQueryMode", CallingConvention=CallingConvention.StdCall)]
            public static extern int errorQueryMode(HandleRef Instrument_Handle, ushort Mode);
            /// <summary>
            /// Command is a plain string, so it goes in as a read-only ANSI copy. Characters
            /// outside the current ANSI code page may be changed during conversion before native
            /// code sees them.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_writeRaw", CallingConvention=CallingConvention.StdCall)]
            public static extern int writeRaw(HandleRef Instrument_Handle, string Command);
            /// <summary>
            /// This is the only buffer function here that carries its own length. Size tells native
            /// code how many characters it may write into Buffer, and Return_Count reports how many
            /// it wrote. Size must not exceed the StringBuilder's Capacity. For example, a builder
            /// created with capacity 256 allows a Size of at most 256, and the marshaler adds room
            /// for the terminator.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_readRaw", CallingConvention=CallingConvention.StdCall)]
            public static extern int readRaw(HandleRef Instrument_Handle, StringBuilder Buffer, uint Size, out uint Return_Count);
            /// <summary>
            /// The timeout is an unsigned 32-bit value, set and read for each session. Its unit is
            /// defined by the native library.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_setTimeoutValue", CallingConvention=CallingConvention.StdCall)]
            public static extern int setTimeoutValue(HandleRef Instrument_Handle, uint Value);
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_getTimeoutValue", CallingConvention=CallingConvention.StdCall)]
            public static extern int getTimeoutValue(HandleRef Instrument_Handle, out uint Value);
            /// <summary>
            /// Ends the session the handle refers to. The HandleRef keeps its wrapper alive only
            /// for the duration of this call, so the raw IntPtr from init should not be passed to
            /// any function after close returns.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_close", CallingConvention=CallingConvention.StdCall)]
            public static extern int close(HandleRef Instrument_Handle);
            /// <summary>
            /// Status_Code takes the int returned by any other function here, and the matching
            /// description is written into a StringBuilder that the caller allocates, under the
            /// same capacity rule as the other text buffers.
            /// </summary>
            [DllImport("PM100D_32.dll", EntryPoint="PM100D_errorMessage", CallingConvention=CallingConvention.StdCall)]
            public static extern int errorMessage(HandleRef Instrument_Handle, int Status_Code, StringBuilder Description);
        }
    }
}

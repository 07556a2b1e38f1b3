/*
 * Declares the native entry points of the instrument driver so that the enclosing TLPM class can
 * call them through platform invoke. Control starts at init, which yields a raw IntPtr session
 * handle. Every later import takes that handle wrapped in a HandleRef, and close ends the session.
 * Each import returns an int status and hands back results through out parameters,
 * caller-allocated StringBuilder buffers or caller-allocated arrays. The class is private and
 * nested, so only TLPM can reach these methods, and TLPM owns the handle and the order of calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.TLPM_32.Interop
{
	public partial class TLPM : IDisposable
	{
		/// <summary>
		/// Native functions of TLPM_32.dll.
		/// </summary>
		private partial class PInvokeTLPM
		{
			/// <summary>
			/// init is the only import here that takes no HandleRef. It writes the new session
			/// handle into Instrument_Handle, and the caller must keep that value to build the
			/// HandleRef every other import needs. No CharSet is set on any attribute in this
			/// class, so Resource_Name and every other string parameter marshal as ANSI,
			/// null-terminated char pointers. The argument order must match the native signature
			/// exactly, because marshaling is positional.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_init", CallingConvention = CallingConvention.StdCall)]
			public static extern int init(string Resource_Name, ushort ID_Query, ushort Reset_Device, out IntPtr Instrument_Handle);

			/// <summary>
			/// findRsrc reports a number through Resource_Count. getRsrcName and getRsrcInfo then
			/// take an Index that selects one of the resources that were counted, so a caller runs
			/// findRsrc before either of them. PreserveSig defaults to true, so a failing status
			/// comes back as a plain int and never as an exception.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_findRsrc", CallingConvention = CallingConvention.StdCall)]
			public static extern int findRsrc(HandleRef Instrument_Handle, out uint Resource_Count);

			/// <summary>
			/// A StringBuilder argument is marshaled as a native ANSI buffer whose size comes from
			/// the builder's Capacity, and the text is copied back after the call. The library
			/// receives no length, so the caller must set a Capacity that covers the longest name
			/// it can write. A default-constructed StringBuilder has a capacity of only 16.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getRsrcName", CallingConvention = CallingConvention.StdCall)]
			public static extern int getRsrcName(HandleRef Instrument_Handle, uint Index, StringBuilder Resource_Name);

			/// <summary>
			/// getRsrcInfo fills three separate text buffers, and each needs its own Capacity large
			/// enough for its field. Device_Available is written through a pointer to a 16-bit
			/// unsigned value. Setting Capacity on only one builder does not protect the other two.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getRsrcInfo", CallingConvention = CallingConvention.StdCall)]
			public static extern int getRsrcInfo(HandleRef Instrument_Handle, uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out ushort Device_Available);

			/// <summary>
			/// Both register imports use short for Register_ID and Value, so any value must fit the
			/// Int16 range from -32768 to 32767. A larger unsigned pattern has to be cast
			/// explicitly, which turns it negative on the managed side. readRegister returns its
			/// value through a pointer to a 16-bit slot.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_writeRegister", CallingConvention = CallingConvention.StdCall)]
			public static extern int writeRegister(HandleRef Instrument_Handle, short Register_ID, short Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_readRegister", CallingConvention = CallingConvention.StdCall)]
			public static extern int readRegister(HandleRef Instrument_Handle, short Register_ID, out short Value);

			/// <summary>
			/// presetRegister takes only the handle and returns a status.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_presetRegister", CallingConvention = CallingConvention.StdCall)]
			public static extern int presetRegister(HandleRef Instrument_Handle);

			/// <summary>
			/// setTime passes six shorts by value in the order Year, Month, Day, Hour, Minute,
			/// Second. getTime writes them back through six pointers in the same order. Swapping
			/// two parameters compiles without complaint but sends the fields to the wrong native
			/// slots.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setTime", CallingConvention = CallingConvention.StdCall)]
			public static extern int setTime(HandleRef Instrument_Handle, short Year, short Month, short Day, short Hour, short Minute, short Second);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getTime", CallingConvention = CallingConvention.StdCall)]
			public static extern int getTime(HandleRef Instrument_Handle, out short Year, out short Month, out short Day, out short Hour, out short Minute, out short Second);

			/// <summary>
			/// The line frequency travels as a short in both directions, passed by value when set
			/// and through a pointer when read.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setLineFrequency", CallingConvention = CallingConvention.StdCall)]
			public static extern int setLineFrequency(HandleRef Instrument_Handle, short Line_Frequency);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getLineFrequency", CallingConvention = CallingConvention.StdCall)]
			public static extern int getLineFrequency(HandleRef Instrument_Handle, out short Line_Frequency);

			/// <summary>
			/// getBatteryVoltage writes a single 8-byte double.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getBatteryVoltage", CallingConvention = CallingConvention.StdCall)]
			public static extern int getBatteryVoltage(HandleRef Instrument_Handle, out double Voltage);

			/// <summary>
			/// The brightness and contrast imports are set/get pairs of doubles with no Attribute
			/// selector, so a getter returns the one stored value.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDispBrightness", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDispBrightness(HandleRef Instrument_Handle, double Brightness);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDispBrightness", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDispBrightness(HandleRef Instrument_Handle, out double Brightness);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setDispContrast", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDispContrast(HandleRef Instrument_Handle, double Contrast);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDispContrast", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDispContrast(HandleRef Instrument_Handle, out double Contrast);

			/// <summary>
			/// A managed string passed here is copied into a temporary ANSI buffer, and the
			/// marshaler frees that buffer after the call returns. The native side may therefore
			/// use the pointer only for the duration of the call. Characters outside the system
			/// ANSI code page are converted lossily.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setIPAddress", CallingConvention = CallingConvention.StdCall)]
			public static extern int setIPAddress(HandleRef Instrument_Handle, string IP_Address);

			/// <summary>
			/// The getters in this network group write into caller-sized StringBuilder buffers. For
			/// each one, Capacity must be set beforehand to hold the full text the library returns.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getIPAddress", CallingConvention = CallingConvention.StdCall)]
			public static extern int getIPAddress(HandleRef Instrument_Handle, StringBuilder IP_Address);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setIPMask", CallingConvention = CallingConvention.StdCall)]
			public static extern int setIPMask(HandleRef Instrument_Handle, string IP_Mask);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getIPMask", CallingConvention = CallingConvention.StdCall)]
			public static extern int getIPMask(HandleRef Instrument_Handle, StringBuilder IP_Mask);

			/// <summary>
			/// getMACAddress is read-only. No setter for it is declared among these imports.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getMACAddress", CallingConvention = CallingConvention.StdCall)]
			public static extern int getMACAddress(HandleRef Instrument_Handle, StringBuilder MAC_Address);

			/// <summary>
			/// DHCP is exchanged as text in both directions, a string when set and a StringBuilder
			/// when read, rather than as a numeric flag like the enable imports below.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDHCP", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDHCP(HandleRef Instrument_Handle, string DHCP);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDHCP", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDHCP(HandleRef Instrument_Handle, StringBuilder DHCP);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setHostname", CallingConvention = CallingConvention.StdCall)]
			public static extern int setHostname(HandleRef Instrument_Handle, string Hostname);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getHostname", CallingConvention = CallingConvention.StdCall)]
			public static extern int getHostname(HandleRef Instrument_Handle, StringBuilder Hostname);

			/// <summary>
			/// Port numbers are uint, which is unsigned 32-bit. The web, SCPI and DFU port pairs
			/// share the same shape: the setter passes by value and the getter writes through a
			/// pointer.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setWebPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int setWebPort(HandleRef Instrument_Handle, uint Port);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getWebPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int getWebPort(HandleRef Instrument_Handle, out uint Port);

			/// <summary>
			/// setEncryption sends both password strings as ANSI text together with a 16-bit
			/// encryption flag. getEncryption returns the password into a StringBuilder, which
			/// falls under the same Capacity rule as the other text outputs.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setEncryption", CallingConvention = CallingConvention.StdCall)]
			public static extern int setEncryption(HandleRef Instrument_Handle, string oldPassword, string newPassword, ushort encryption);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getEncryption", CallingConvention = CallingConvention.StdCall)]
			public static extern int getEncryption(HandleRef Instrument_Handle, StringBuilder password, out ushort encryption);

			/// <summary>
			/// This pair has the same shape as the web port pair: a uint is passed by value to set
			/// and written through a pointer to read.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setSCPIPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int setSCPIPort(HandleRef Instrument_Handle, uint Port);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getSCPIPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int getSCPIPort(HandleRef Instrument_Handle, out uint Port);

			/// <summary>
			/// This pair has the same uint set/get shape as the other port imports.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDFUPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDFUPort(HandleRef Instrument_Handle, uint Port);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDFUPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDFUPort(HandleRef Instrument_Handle, out uint Port);

			/// <summary>
			/// The enable flags in this class are declared ushort, so callers convert from bool
			/// themselves. A bool parameter would marshal as a 4-byte Win32 BOOL by default, which
			/// is a different size from this 16-bit slot.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setLANPropagation", CallingConvention = CallingConvention.StdCall)]
			public static extern int setLANPropagation(HandleRef Instrument_Handle, ushort enable);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getLANPropagation", CallingConvention = CallingConvention.StdCall)]
			public static extern int getLANPropagation(HandleRef Instrument_Handle, out ushort enable);

			/// <summary>
			/// This pair uses the same 16-bit enable flag as the LAN propagation pair.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setEnableNetSearch", CallingConvention = CallingConvention.StdCall)]
			public static extern int setEnableNetSearch(HandleRef Instrument_Handle, ushort enable);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getEnableNetSearch", CallingConvention = CallingConvention.StdCall)]
			public static extern int getEnableNetSearch(HandleRef Instrument_Handle, out ushort enable);

			/// <summary>
			/// setNetSearchMask is a setter only, and it passes the mask as an ANSI string.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setNetSearchMask", CallingConvention = CallingConvention.StdCall)]
			public static extern int setNetSearchMask(HandleRef Instrument_Handle, string netMask);

			/// <summary>
			/// The input filter state is a 16-bit flag, set by value and read through a pointer.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setInputFilterState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setInputFilterState(HandleRef Instrument_Handle, ushort Photodiode_Input_Filter_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getInputFilterState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getInputFilterState(HandleRef Instrument_Handle, out ushort Photodiode_Input_Filter_State);

			/// <summary>
			/// The accelerator state and mode pairs use ushort values with no Attribute selector.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setAccelState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAccelState(HandleRef Instrument_Handle, ushort Thermopile_Accelerator_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAccelState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAccelState(HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setAccelMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAccelMode(HandleRef Instrument_Handle, ushort Thermopile_Accelerator_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAccelMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAccelMode(HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_Mode);

			/// <summary>
			/// setAccelTau takes just a value, but getAccelTau also takes a short Attribute that
			/// selects which stored value is read back. The native library defines the meaning of
			/// each Attribute value. The same asymmetric pattern repeats for average time,
			/// attenuation, beam diameter, wavelength, responsivities, ranges, references,
			/// thresholds and analog slopes.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setAccelTau", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAccelTau(HandleRef Instrument_Handle, double Thermopile_Accelerator_Tau);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAccelTau", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAccelTau(HandleRef Instrument_Handle, short Attribute, out double Thermopile_Accelerator_Tau);

			/// <summary>
			/// The input adapter type is exchanged as a short and has no Attribute selector.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setInputAdapterType", CallingConvention = CallingConvention.StdCall)]
			public static extern int setInputAdapterType(HandleRef Instrument_Handle, short Custom_Sensor_Type);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getInputAdapterType", CallingConvention = CallingConvention.StdCall)]
			public static extern int getInputAdapterType(HandleRef Instrument_Handle, out short Custom_Sensor_Type);

			/// <summary>
			/// Average time follows the Attribute pattern on read. The average count below it is a
			/// plain short pair.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setAvgTime", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAvgTime(HandleRef Instrument_Handle, double Average_Time);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAvgTime", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAvgTime(HandleRef Instrument_Handle, short Attribute, out double Average_Time);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setAvgCnt", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAvgCnt(HandleRef Instrument_Handle, short Average_Count);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAvgCnt", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAvgCnt(HandleRef Instrument_Handle, out short Average_Count);

			/// <summary>
			/// Attenuation is a double, and its getter takes an Attribute selector.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setAttenuation", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAttenuation(HandleRef Instrument_Handle, double Attenuation);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAttenuation", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAttenuation(HandleRef Instrument_Handle, short Attribute, out double Attenuation);

			/// <summary>
			/// Dark adjustment is split into imports to start it, cancel it, read its state and
			/// read the resulting offset. A caller can therefore start it, poll getDarkAdjustState,
			/// and read getDarkOffset separately. Each of these calls returns its own status.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_startDarkAdjust", CallingConvention = CallingConvention.StdCall)]
			public static extern int startDarkAdjust(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_cancelDarkAdjust", CallingConvention = CallingConvention.StdCall)]
			public static extern int cancelDarkAdjust(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDarkAdjustState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDarkAdjustState(HandleRef Instrument_Handle, out short State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDarkOffset", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDarkOffset(HandleRef Instrument_Handle, out double Dark_Offset);

			/// <summary>
			/// The zero-position imports address a 16-bit Channel. In setZeroPos and getZeroPos the
			/// Channel comes last, after the X and Y values, unlike the Attribute-first getters.
			/// Positional marshaling makes that order binding.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_startZeroPos", CallingConvention = CallingConvention.StdCall)]
			public static extern int startZeroPos(HandleRef Instrument_Handle, ushort Channel);

			[DllImport(dllTLPM, EntryPoint = "TLPM_cancelZeroPos", CallingConvention = CallingConvention.StdCall)]
			public static extern int cancelZeroPos(HandleRef Instrument_Handle, ushort Channel);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setZeroPos", CallingConvention = CallingConvention.StdCall)]
			public static extern int setZeroPos(HandleRef Instrument_Handle, double Zero_X, double Zero_Y, ushort Channel);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getZeroPos", CallingConvention = CallingConvention.StdCall)]
			public static extern int getZeroPos(HandleRef Instrument_Handle, out double pZeroX, out double pZeroY, ushort Channel);

			/// <summary>
			/// Beam diameter uses the value setter and Attribute getter pattern.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setBeamDia", CallingConvention = CallingConvention.StdCall)]
			public static extern int setBeamDia(HandleRef Instrument_Handle, double Beam_Diameter);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getBeamDia", CallingConvention = CallingConvention.StdCall)]
			public static extern int getBeamDia(HandleRef Instrument_Handle, short Attribute, out double Beam_Diameter);

			/// <summary>
			/// Wavelength uses the same value setter and Attribute getter pattern.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setWavelength", CallingConvention = CallingConvention.StdCall)]
			public static extern int setWavelength(HandleRef Instrument_Handle, double Wavelength);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getWavelength", CallingConvention = CallingConvention.StdCall)]
			public static extern int getWavelength(HandleRef Instrument_Handle, short Attribute, out double Wavelength);

			/// <summary>
			/// The photodiode, thermopile and pyrosensor responsivity pairs have identical shapes.
			/// The setter's double is named Response and the getter's output is named Responsivity,
			/// and each getter takes an Attribute selector.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setPhotodiodeResponsivity", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPhotodiodeResponsivity(HandleRef Instrument_Handle, double Response);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPhotodiodeResponsivity", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPhotodiodeResponsivity(HandleRef Instrument_Handle, short Attribute, out double Responsivity);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setThermopileResponsivity", CallingConvention = CallingConvention.StdCall)]
			public static extern int setThermopileResponsivity(HandleRef Instrument_Handle, double Response);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getThermopileResponsivity", CallingConvention = CallingConvention.StdCall)]
			public static extern int getThermopileResponsivity(HandleRef Instrument_Handle, short Attribute, out double Responsivity);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPyrosensorResponsivity", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPyrosensorResponsivity(HandleRef Instrument_Handle, double Response);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPyrosensorResponsivity", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPyrosensorResponsivity(HandleRef Instrument_Handle, short Attribute, out double Responsivity);

			/// <summary>
			/// Entry point names are matched exactly, and this setter spells "AutoRange" while its
			/// getter spells "Autorange". Resolution happens lazily, so a name that does not match
			/// the exported symbol raises EntryPointNotFoundException only on the first call, not
			/// at load. The C# method name can change freely, because EntryPoint is what binds.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setCurrentAutoRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setCurrentAutoRange(HandleRef Instrument_Handle, ushort Current_Autorange_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getCurrentAutorange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getCurrentAutorange(HandleRef Instrument_Handle, out ushort Current_Autorange_Mode);

			/// <summary>
			/// setCurrentRange passes the current to be measured as a double.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setCurrentRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setCurrentRange(HandleRef Instrument_Handle, double Current_to_Measure);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getCurrentRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getCurrentRange(HandleRef Instrument_Handle, short Attribute, out double Current_Value);

			/// <summary>
			/// double is blittable, so the array is pinned and the native code writes straight into
			/// it. No capacity is passed, so the caller must allocate enough elements in advance.
			/// Range_Count then reports how many were filled; for example, with an array of 10 and
			/// a returned count of 3, only indices 0 to 2 hold ranges.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getCurrentRanges", CallingConvention = CallingConvention.StdCall)]
			public static extern int getCurrentRanges(HandleRef Instrument_Handle, [In, Out] double[] Current_Values, out ushort Range_Count);

			/// <summary>
			/// The current reference uses the value and Attribute pattern. Its on/off state is a
			/// separate ushort pair.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setCurrentRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int setCurrentRef(HandleRef Instrument_Handle, double Current_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getCurrentRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int getCurrentRef(HandleRef Instrument_Handle, short Attribute, out double Current_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setCurrentRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setCurrentRefState(HandleRef Instrument_Handle, ushort Current_Reference_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getCurrentRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getCurrentRefState(HandleRef Instrument_Handle, out ushort Current_Reference_State);

			/// <summary>
			/// The energy range, reference and reference state imports mirror the current group,
			/// with doubles for values and a ushort for the state.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setEnergyRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setEnergyRange(HandleRef Instrument_Handle, double Energy_to_Measure);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getEnergyRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getEnergyRange(HandleRef Instrument_Handle, short Attribute, out double Energy_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setEnergyRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int setEnergyRef(HandleRef Instrument_Handle, double Energy_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getEnergyRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int getEnergyRef(HandleRef Instrument_Handle, short Attribute, out double Energy_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setEnergyRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setEnergyRefState(HandleRef Instrument_Handle, ushort Energy_Reference_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getEnergyRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getEnergyRefState(HandleRef Instrument_Handle, out ushort Energy_Reference_State);

			/// <summary>
			/// getFreqRange writes two doubles, lower first and then upper.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getFreqRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getFreqRange(HandleRef Instrument_Handle, out double Lower_Frequency, out double Upper_Frequency);

			/// <summary>
			/// The frequency mode is a 16-bit value in both directions.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setFreqMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int setFreqMode(HandleRef Instrument_Handle, ushort Frequency_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getFreqMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int getFreqMode(HandleRef Instrument_Handle, out ushort Frequency_Mode);

			/// <summary>
			/// The power group mirrors the current group: auto-range flag, range, reference and
			/// reference state. The getter's EntryPoint again spells "Autorange" differently from
			/// the setter.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerAutoRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerAutoRange(HandleRef Instrument_Handle, ushort Power_Autorange_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerAutorange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerAutorange(HandleRef Instrument_Handle, out ushort Power_Autorange_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerRange(HandleRef Instrument_Handle, double Power_to_Measure);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerRange(HandleRef Instrument_Handle, short Attribute, out double Power_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerRef(HandleRef Instrument_Handle, double Power_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerRef(HandleRef Instrument_Handle, short Attribute, out double Power_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerRefState(HandleRef Instrument_Handle, ushort Power_Reference_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerRefState(HandleRef Instrument_Handle, out ushort Power_Reference_State);

			/// <summary>
			/// The power unit is a short code in both directions; its values are defined by the
			/// native library.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerUnit", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerUnit(HandleRef Instrument_Handle, short Power_Unit);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerUnit", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerUnit(HandleRef Instrument_Handle, out short Power_Unit);

			/// <summary>
			/// Index selects a calibration slot. Serial_Number, Calibration_Date and Author are
			/// three caller-sized buffers, and each needs enough Capacity. Calibration_Points_Count
			/// is a natural length for the arrays and the Point_Counts argument of
			/// getPowerCalibrationPoints for the same Index.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerCalibrationPointsInformation", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerCalibrationPointsInformation(HandleRef Instrument_Handle, ushort Index, StringBuilder Serial_Number, StringBuilder Calibration_Date, out ushort Calibration_Points_Count, StringBuilder Author, out ushort Sensor_Position);

			/// <summary>
			/// The state of each calibration slot is a ushort, read and written per Index.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerCalibrationPointsState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerCalibrationPointsState(HandleRef Instrument_Handle, ushort Index, out ushort State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerCalibrationPointsState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerCalibrationPointsState(HandleRef Instrument_Handle, ushort Index, ushort State);

			/// <summary>
			/// Point_Counts tells the native side how many pairs to write, so both arrays need at
			/// least that many elements. With Point_Counts 5, each array needs length 5 or more,
			/// and Wavelengths[i] pairs with Power_Correction_Factors[i] for i from 0 to 4.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getPowerCalibrationPoints", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPowerCalibrationPoints(HandleRef Instrument_Handle, ushort Index, ushort Point_Counts, [In, Out] double[] Wavelengths, [In, Out] double[] Power_Correction_Factors);

			/// <summary>
			/// These arrays carry no [In, Out] attribute, but blittable double arrays are pinned
			/// anyway, so the native code reads the caller's memory directly. Point_Counts must not
			/// exceed either array's length. Author marshals as an ANSI string.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setPowerCalibrationPoints", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPowerCalibrationPoints(HandleRef Instrument_Handle, ushort Index, ushort Point_Counts, double[] Wavelengths, double[] Powers_Correction_Factors, string Author, ushort Sensor_Position);

			/// <summary>
			/// reinitSensor takes only the handle.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_reinitSensor", CallingConvention = CallingConvention.StdCall)]
			public static extern int reinitSensor(HandleRef Instrument_Handle);

			/// <summary>
			/// The voltage group mirrors the current group, and its getter's EntryPoint spells
			/// "Autorange" with a lowercase r.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setVoltageAutoRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setVoltageAutoRange(HandleRef Instrument_Handle, ushort Voltage_Autorange_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getVoltageAutorange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getVoltageAutorange(HandleRef Instrument_Handle, out ushort Voltage_Autorange_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setVoltageRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int setVoltageRange(HandleRef Instrument_Handle, double Voltage_to_Measure);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getVoltageRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getVoltageRange(HandleRef Instrument_Handle, short Attribute, out double Voltage_Value);

			/// <summary>
			/// getVoltageRanges has the same contract as getCurrentRanges: a preallocated pinned
			/// array, and a Range_Count that tells how many entries are valid.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getVoltageRanges", CallingConvention = CallingConvention.StdCall)]
			public static extern int getVoltageRanges(HandleRef Instrument_Handle, [In, Out] double[] Voltage_Values, out ushort Range_Count);

			/// <summary>
			/// The voltage reference and reference state follow the same value, Attribute and
			/// ushort pattern.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setVoltageRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int setVoltageRef(HandleRef Instrument_Handle, double Voltage_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getVoltageRef", CallingConvention = CallingConvention.StdCall)]
			public static extern int getVoltageRef(HandleRef Instrument_Handle, short Attribute, out double Voltage_Reference_Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setVoltageRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int setVoltageRefState(HandleRef Instrument_Handle, ushort Voltage_Reference_State);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getVoltageRefState", CallingConvention = CallingConvention.StdCall)]
			public static extern int getVoltageRefState(HandleRef Instrument_Handle, out ushort Voltage_Reference_State);

			/// <summary>
			/// The peak threshold uses the Attribute getter. Separate imports start the peak
			/// detector and report through Is_Running whether it is running, which lets a caller
			/// poll after starting.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setPeakThreshold", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPeakThreshold(HandleRef Instrument_Handle, double Peak_Detector_Threshold);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPeakThreshold", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPeakThreshold(HandleRef Instrument_Handle, short Attribute, out double Peak_Detector_Threshold);

			[DllImport(dllTLPM, EntryPoint = "TLPM_startPeakDetector", CallingConvention = CallingConvention.StdCall)]
			public static extern int startPeakDetector(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_isPeakDetectorRunning", CallingConvention = CallingConvention.StdCall)]
			public static extern int isPeakDetectorRunning(HandleRef Instrument_Handle, out ushort Is_Running);

			/// <summary>
			/// The peak filter is a short in both directions.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setPeakFilter", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPeakFilter(HandleRef Instrument_Handle, short Filter);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPeakFilter", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPeakFilter(HandleRef Instrument_Handle, out short Filter);

			/// <summary>
			/// The two external NTC coefficients are always set together in one call. The getter
			/// returns both, in the order R0 then Beta, for the chosen Attribute.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setExtNtcParameter", CallingConvention = CallingConvention.StdCall)]
			public static extern int setExtNtcParameter(HandleRef Instrument_Handle, double R0_Coefficient, double Beta_Coefficient);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getExtNtcParameter", CallingConvention = CallingConvention.StdCall)]
			public static extern int getExtNtcParameter(HandleRef Instrument_Handle, short Attribute, out double R0_Coefficient, out double Beta_Coefficient);

			/// <summary>
			/// The filter position and the auto-position-detection flag are plain ushort set/get
			/// pairs.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setFilterPosition", CallingConvention = CallingConvention.StdCall)]
			public static extern int setFilterPosition(HandleRef Instrument_Handle, ushort Filter_Position);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getFilterPosition", CallingConvention = CallingConvention.StdCall)]
			public static extern int getFilterPosition(HandleRef Instrument_Handle, out ushort Filter_Position);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setFilterAutoMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int setFilterAutoMode(HandleRef Instrument_Handle, ushort Filter_Auto_Position_Detection);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getFilterAutoMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int getFilterAutoMode(HandleRef Instrument_Handle, out ushort Filter_Auto_Position_Detection);

			/// <summary>
			/// getAnalogOutputSlopeRange returns the minimum and then the maximum, which lets a
			/// caller check a slope against these bounds before calling setAnalogOutputSlope.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getAnalogOutputSlopeRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAnalogOutputSlopeRange(HandleRef Instrument_Handle, out double Min_Slope, out double Max_Slope);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAnalogOutputSlope(HandleRef Instrument_Handle, double Slope);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAnalogOutputSlope(HandleRef Instrument_Handle, short Attribute, out double Slope);

			/// <summary>
			/// The voltage range returns a minimum and a maximum, while the voltage itself is read
			/// with an Attribute selector.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getAnalogOutputVoltageRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAnalogOutputVoltageRange(HandleRef Instrument_Handle, out double Min_Voltage, out double Max_Voltage);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getAnalogOutputVoltage", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAnalogOutputVoltage(HandleRef Instrument_Handle, short Attribute, out double Voltage);

			/// <summary>
			/// The position analog output imports mirror the analog output ones.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getPositionAnalogOutputSlopeRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputSlopeRange(HandleRef Instrument_Handle, out double Min_Slope, out double Max_Slope);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPositionAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPositionAnalogOutputSlope(HandleRef Instrument_Handle, double Slope);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPositionAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputSlope(HandleRef Instrument_Handle, short Attribute, out double Slope);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getPositionAnalogOutputVoltageRange", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputVoltageRange(HandleRef Instrument_Handle, out double Min_Voltage, out double Max_Voltage);

			/// <summary>
			/// getPositionAnalogOutputVoltage returns two values, X then Y, instead of one.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getPositionAnalogOutputVoltage", CallingConvention = CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputVoltage(HandleRef Instrument_Handle, short Attribute, out double Voltage_X, out double Voltage_Y);

			/// <summary>
			/// The pulse-width and duty-cycle imports are setters only. The meas* imports further
			/// down read the measured counterparts.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setNegativePulseWidth", CallingConvention = CallingConvention.StdCall)]
			public static extern int setNegativePulseWidth(HandleRef Instrument_Handle, double Pulse_Duration);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPositivePulseWidth", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPositivePulseWidth(HandleRef Instrument_Handle, double Pulse_Duration);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setNegativeDutyCycle", CallingConvention = CallingConvention.StdCall)]
			public static extern int setNegativeDutyCycle(HandleRef Instrument_Handle, double Duty_Cycle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setPositiveDutyCycle", CallingConvention = CallingConvention.StdCall)]
			public static extern int setPositiveDutyCycle(HandleRef Instrument_Handle, double Duty_Cycle);

			/// <summary>
			/// Each meas* import takes the handle and writes one double through a pointer,
			/// alongside the int status. The output is only worth using when that status reports
			/// success.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_measCurrent", CallingConvention = CallingConvention.StdCall)]
			public static extern int measCurrent(HandleRef Instrument_Handle, out double Current);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measVoltage", CallingConvention = CallingConvention.StdCall)]
			public static extern int measVoltage(HandleRef Instrument_Handle, out double Voltage);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measPower", CallingConvention = CallingConvention.StdCall)]
			public static extern int measPower(HandleRef Instrument_Handle, out double Power);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measEnergy", CallingConvention = CallingConvention.StdCall)]
			public static extern int measEnergy(HandleRef Instrument_Handle, out double Energy);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measPowerDens", CallingConvention = CallingConvention.StdCall)]
			public static extern int measPowerDens(HandleRef Instrument_Handle, out double Power_Density);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measEnergyDens", CallingConvention = CallingConvention.StdCall)]
			public static extern int measEnergyDens(HandleRef Instrument_Handle, out double Energy_Density);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measFreq", CallingConvention = CallingConvention.StdCall)]
			public static extern int measFreq(HandleRef Instrument_Handle, out double Frequency);

			/// <summary>
			/// The humidity and temperature readings follow the same single-double pattern.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_measEmmHumidity", CallingConvention = CallingConvention.StdCall)]
			public static extern int measEmmHumidity(HandleRef Instrument_Handle, out double Humidity);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measEmmTemperature", CallingConvention = CallingConvention.StdCall)]
			public static extern int measEmmTemperature(HandleRef Instrument_Handle, out double Temperature);

			/// <summary>
			/// The external NTC temperature and resistance are read through separate calls, each
			/// filling one double.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_measExtNtcTemperature", CallingConvention = CallingConvention.StdCall)]
			public static extern int measExtNtcTemperature(HandleRef Instrument_Handle, out double Temperature);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measExtNtcResistance", CallingConvention = CallingConvention.StdCall)]
			public static extern int measExtNtcResistance(HandleRef Instrument_Handle, out double Resistance);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measHeadTemperature", CallingConvention = CallingConvention.StdCall)]
			public static extern int measHeadTemperature(HandleRef Instrument_Handle, out double Temperature);

			/// <summary>
			/// meas4QPositions writes X and then Y. meas4QVoltages writes four doubles in
			/// positional order 1 to 4, so the order of out arguments decides which local receives
			/// which value.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_meas4QPositions", CallingConvention = CallingConvention.StdCall)]
			public static extern int meas4QPositions(HandleRef Instrument_Handle, out double X_Position, out double Y_Position);

			[DllImport(dllTLPM, EntryPoint = "TLPM_meas4QVoltages", CallingConvention = CallingConvention.StdCall)]
			public static extern int meas4QVoltages(HandleRef Instrument_Handle, out double Voltage_1, out double Voltage_2, out double Voltage_3, out double Voltage_4);

			/// <summary>
			/// The positive and negative pulse width and duty cycle are each read through their own
			/// single-double import.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_measNegPulseWidth", CallingConvention = CallingConvention.StdCall)]
			public static extern int measNegPulseWidth(HandleRef Instrument_Handle, out double Negative_Pulse_Width);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measPosPulseWidth", CallingConvention = CallingConvention.StdCall)]
			public static extern int measPosPulseWidth(HandleRef Instrument_Handle, out double Positive_Pulse_Width);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measNegDutyCycle", CallingConvention = CallingConvention.StdCall)]
			public static extern int measNegDutyCycle(HandleRef Instrument_Handle, out double Negative_Duty_Cycle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measPosDutyCycle", CallingConvention = CallingConvention.StdCall)]
			public static extern int measPosDutyCycle(HandleRef Instrument_Handle, out double Positive_Duty_Cycle);

			/// <summary>
			/// The fast array group consists of a reset, several conf imports that each choose the
			/// measured quantity, and getNextFastArrayMeasurement to fetch samples, so the
			/// configuration calls come before fetching.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_resetFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int resetFastArrayMeasurement(HandleRef Instrument_Handle);

			/// <summary>
			/// Each conf import takes only the handle. The quantity to measure is chosen by which
			/// entry point is called, not by a parameter.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_confPowerFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int confPowerFastArrayMeasurement(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confCurrentFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int confCurrentFastArrayMeasurement(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confVoltageFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int confVoltageFastArrayMeasurement(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confPDensityFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int confPDensityFastArrayMeasurement(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confEnergyFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int confEnergyFastArrayMeasurement(HandleRef Instrument_Handle);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confEDensityFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int confEDensityFastArrayMeasurement(HandleRef Instrument_Handle);

			/// <summary>
			/// count is an out-only parameter, so the native side decides how many samples it
			/// writes, and no capacity is passed in. Both arrays must therefore be preallocated
			/// large enough. They are parallel, timestamps[i] belonging to values[i], and the
			/// values are 4-byte float, not double.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getNextFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
			public static extern int getNextFastArrayMeasurement(HandleRef Instrument_Handle, out ushort count, [In, Out] uint[] timestamps, [In, Out] float[] values);

			/// <summary>
			/// The maximum sample rate is returned as an unsigned 32-bit integer.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getFastMaxSamplerate", CallingConvention = CallingConvention.StdCall)]
			public static extern int getFastMaxSamplerate(HandleRef Instrument_Handle, out uint Max_Samplerate);

			/// <summary>
			/// The power and current sequence configurations each come in a timed form taking
			/// BaseTime and a hardware-trigger form taking averagingLimit and
			/// triggerHorizontalPosition.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_confPowerMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
			public static extern int confPowerMeasurementSequence(HandleRef Instrument_Handle, uint BaseTime);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confPowerMeasurementSequenceHWTrigger", CallingConvention = CallingConvention.StdCall)]
			public static extern int confPowerMeasurementSequenceHWTrigger(HandleRef Instrument_Handle, uint averagingLimit, uint triggerHorizontalPosition);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confCurrentMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
			public static extern int confCurrentMeasurementSequence(HandleRef Instrument_Handle, uint BaseTime);

			[DllImport(dllTLPM, EntryPoint = "TLPM_confCurrentMeasurementSequenceHWTrigger", CallingConvention = CallingConvention.StdCall)]
			public static extern int confCurrentMeasurementSequenceHWTrigger(HandleRef Instrument_Handle, uint averagingLimit, uint triggerHorizontalPosition);

			/// <summary>
			/// startMeasurementSequence passes AutoTriggerDelay by value and reports through
			/// TriggerForced, a ushort written by the native side.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_startMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
			public static extern int startMeasurementSequence(HandleRef Instrument_Handle, uint AutoTriggerDelay, out ushort TriggerForced);

			/// <summary>
			/// No length and no count travel with these arrays, so both float arrays must already
			/// be long enough for everything the native side writes for the given baseTime. The
			/// caller and the library have to agree on that size outside this signature.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
			public static extern int getMeasurementSequence(HandleRef Instrument_Handle, uint baseTime, [In, Out] float[] timeStamps, [In, Out] float[] values);

			/// <summary>
			/// The four digital IO lines are passed as four separate ushort arguments, IO_0 to IO_3
			/// in order. The getters write them back through four pointers in the same order.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDigIoDirection", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDigIoDirection(HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDigIoDirection", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDigIoDirection(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setDigIoOutput", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDigIoOutput(HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDigIoOutput", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDigIoOutput(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			/// <summary>
			/// getDigIoPort reads all four lines at once, in the same fixed order.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getDigIoPort", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDigIoPort(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			/// <summary>
			/// The pin mode imports address one pin through a short Pin_Number rather than four
			/// fixed arguments.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDigIoPinMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDigIoPinMode(HandleRef Instrument_Handle, short Pin_Number, ushort Pin_Mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDigIoPinMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDigIoPinMode(HandleRef Instrument_Handle, short Pin_Number, out ushort Pin_Mode);

			/// <summary>
			/// The pin output setter and getter, and the pin input getter, again carry four ushort
			/// values in IO_0 to IO_3 order.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDigIoPinOutput", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDigIoPinOutput(HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDigIoPinOutput", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDigIoPinOutput(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDigIoPinInput", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDigIoPinInput(HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			/// <summary>
			/// errorQuery returns an int code through a pointer and its text into a caller-sized
			/// buffer. Message Capacity must cover the longest text the library may write.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_errorQuery", CallingConvention = CallingConvention.StdCall)]
			public static extern int errorQuery(HandleRef Instrument_Handle, out int Error_Code, StringBuilder Error_Message);

			/// <summary>
			/// errorQueryMode passes a 16-bit mode by value.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_errorQueryMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int errorQueryMode(HandleRef Instrument_Handle, ushort Mode);

			/// <summary>
			/// reset takes only the handle.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_reset", CallingConvention = CallingConvention.StdCall)]
			public static extern int reset(HandleRef Instrument_Handle);

			/// <summary>
			/// selfTest writes a short result and fills a message buffer, which needs enough
			/// Capacity.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_selfTest", CallingConvention = CallingConvention.StdCall)]
			public static extern int selfTest(HandleRef Instrument_Handle, out short Test_Result, StringBuilder Test_Message);

			/// <summary>
			/// revisionQuery fills two buffers, and each needs its own Capacity.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_revisionQuery", CallingConvention = CallingConvention.StdCall)]
			public static extern int revisionQuery(HandleRef Instrument_Handle, StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);

			/// <summary>
			/// identificationQuery fills four independent buffers, and each must be sized before
			/// the call.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_identificationQuery", CallingConvention = CallingConvention.StdCall)]
			public static extern int identificationQuery(HandleRef Instrument_Handle, StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision);

			/// <summary>
			/// getCalibrationMsg writes into one caller-sized buffer.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getCalibrationMsg", CallingConvention = CallingConvention.StdCall)]
			public static extern int getCalibrationMsg(HandleRef Instrument_Handle, StringBuilder Message);

			/// <summary>
			/// getSensorInfo fills three text buffers and three short outputs. The meaning of the
			/// type, subtype and flag codes comes from the native library.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getSensorInfo", CallingConvention = CallingConvention.StdCall)]
			public static extern int getSensorInfo(HandleRef Instrument_Handle, StringBuilder Sensor_Name, StringBuilder Sensor_Serial_Number, StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out short Sensor_Flags);

			/// <summary>
			/// The search-info flag is another 16-bit enable pair.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setLookForInfoOnSearch", CallingConvention = CallingConvention.StdCall)]
			public static extern int setLookForInfoOnSearch(HandleRef Instrument_Handle, ushort enable);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getLookForInfoOnSearch", CallingConvention = CallingConvention.StdCall)]
			public static extern int getLookForInfoOnSearch(HandleRef Instrument_Handle, out ushort enable);

			/// <summary>
			/// writeRaw sends Command as an ANSI null-terminated string.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_writeRaw", CallingConvention = CallingConvention.StdCall)]
			public static extern int writeRaw(HandleRef Instrument_Handle, string Command);

			/// <summary>
			/// Size is the buffer length the native code trusts, so it must not exceed the
			/// StringBuilder's Capacity. For example, use Capacity 256 with Size 256. Return_Count
			/// reports how much was read.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_readRaw", CallingConvention = CallingConvention.StdCall)]
			public static extern int readRaw(HandleRef Instrument_Handle, StringBuilder Buffer, uint Size, out uint Return_Count);

			/// <summary>
			/// The timeout is an unsigned 32-bit value in both directions.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setTimeoutValue", CallingConvention = CallingConvention.StdCall)]
			public static extern int setTimeoutValue(HandleRef Instrument_Handle, uint Value);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getTimeoutValue", CallingConvention = CallingConvention.StdCall)]
			public static extern int getTimeoutValue(HandleRef Instrument_Handle, out uint Value);

			/// <summary>
			/// The display name is sent as an ANSI string and read back into a caller-sized buffer.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_setDisplayName", CallingConvention = CallingConvention.StdCall)]
			public static extern int setDisplayName(HandleRef Instrument_Handle, string Name);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getDisplayName", CallingConvention = CallingConvention.StdCall)]
			public static extern int getDisplayName(HandleRef Instrument_Handle, StringBuilder Name);

			/// <summary>
			/// close takes the HandleRef, which keeps its wrapper object from being collected until
			/// the call returns. After close, the same handle value is not passed to any other
			/// import here.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_close", CallingConvention = CallingConvention.StdCall)]
			public static extern int close(HandleRef Instrument_Handle);

			/// <summary>
			/// The analog output hub voltage is a plain double get/set pair without an Attribute
			/// selector.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getAnalogOutputHub", CallingConvention = CallingConvention.StdCall)]
			public static extern int getAnalogOutputHub(HandleRef Instrument_Handle, out double Voltage);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setAnalogOutputHub", CallingConvention = CallingConvention.StdCall)]
			public static extern int setAnalogOutputHub(HandleRef Instrument_Handle, double Voltage);

			/// <summary>
			/// The measurement pin mode is read-only. The power and energy levels for that pin are
			/// double get/set pairs.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getMeasPinMode", CallingConvention = CallingConvention.StdCall)]
			public static extern int getMeasPinMode(HandleRef Instrument_Handle, out ushort mode);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getMeasPinPowerLevel", CallingConvention = CallingConvention.StdCall)]
			public static extern int getMeasPinPowerLevel(HandleRef Instrument_Handle, out double Level);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setMeasPinPowerLevel", CallingConvention = CallingConvention.StdCall)]
			public static extern int setMeasPinPowerLevel(HandleRef Instrument_Handle, double Level);

			[DllImport(dllTLPM, EntryPoint = "TLPM_getMeasPinEnergyLevel", CallingConvention = CallingConvention.StdCall)]
			public static extern int getMeasPinEnergyLevel(HandleRef Instrument_Handle, out double Level);

			[DllImport(dllTLPM, EntryPoint = "TLPM_setMeasPinEnergyLevel", CallingConvention = CallingConvention.StdCall)]
			public static extern int setMeasPinEnergyLevel(HandleRef Instrument_Handle, double Level);

			/// <summary>
			/// The two auxiliary AD readings each write one double.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_measAuxAD0", CallingConvention = CallingConvention.StdCall)]
			public static extern int measAuxAD0(HandleRef Instrument_Handle, out double Voltage);

			[DllImport(dllTLPM, EntryPoint = "TLPM_measAuxAD1", CallingConvention = CallingConvention.StdCall)]
			public static extern int measAuxAD1(HandleRef Instrument_Handle, out double Voltage);

			/// <summary>
			/// This has the same contract as getMeasurementSequence: preallocated float arrays with
			/// no length or count passed.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_getMeasurementSequenceHWTrigger", CallingConvention = CallingConvention.StdCall)]
			public static extern int getMeasurementSequenceHWTrigger(HandleRef Instrument_Handle, uint baseTime, [In, Out] float[] timeStamps, [In, Out] float[] values);

			/// <summary>
			/// errorMessage takes an int status code, the same type every import in this class
			/// returns, and writes the matching text into Message. Message must have enough
			/// Capacity for it.
			/// </summary>
			[DllImport(dllTLPM, EntryPoint = "TLPM_errorMessage", CallingConvention = CallingConvention.StdCall)]
			public static extern int errorMessage(HandleRef Instrument_Handle, int Status_Code, StringBuilder Message);
		}
	}
}

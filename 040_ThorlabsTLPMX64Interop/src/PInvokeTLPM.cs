/*
 * Binds the exported functions of the native TLPMX_32.dll to static extern methods, kept in a
 * private nested class so that only the enclosing TLPMX class can call them. A session starts with
 * init or initWithEncryption, which hand back a raw IntPtr. Every later call passes that handle
 * wrapped in a HandleRef, and close ends the session. Each entry point returns an int status,
 * which errorMessage can turn into text. Text results come back through StringBuilder buffers and
 * bulk data through arrays, both sized by the caller, because the marshaler passes only pointers
 * and no lengths.
 */
namespace Thorlabs.TLPMX_32.Interop
{
	using System;

	public partial class TLPMX : IDisposable
	{
		private partial class PInvokeTLPM
		{
			/// <summary>
			/// Opens a session on the resource named by Resource_Name. StdCall matters on 32-bit
			/// x86, where the callee pops its own arguments and a mismatched convention would
			/// corrupt the stack; on x64 the setting is ignored. Instrument_Handle is a plain out
			/// IntPtr rather than a HandleRef because no wrapper object exists yet. Check the
			/// returned status before storing or using the handle.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_init", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int init(string Resource_Name, ushort ID_Query, ushort Reset_Device, out IntPtr Instrument_Handle);

			/// <summary>
			/// Same shape as init, with an extra password parameter placed before the out handle.
			/// With no CharSet given, DllImport marshals every string in this class as ANSI, so the
			/// password is converted to the system code page before it crosses into native code.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_initWithEncryption", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int initWithEncryption(string Resource_Name, ushort ID_Query, ushort Reset_Device, string password, out IntPtr Instrument_Handle);

			/// <summary>
			/// Takes the handle as a HandleRef. A HandleRef keeps its wrapper object reachable
			/// until the native call returns, so the garbage collector cannot finalize the owner
			/// while the raw pointer is in use. Resource_Count reports how many entries the search
			/// found, so this call must come before getRsrcName and getRsrcInfo.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_findRsrc", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int findRsrc(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Resource_Count);

			/// <summary>
			/// Index picks one of the entries counted by findRsrc. The native side gets only a
			/// pointer to a buffer sized from the StringBuilder's Capacity, with no length
			/// argument. Set the capacity large enough before the call, or the native write has
			/// nowhere safe to go.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getRsrcName", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getRsrcName(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Index, System.Text.StringBuilder Resource_Name);

			/// <summary>
			/// Three separate StringBuilder buffers are filled in one call, and each needs its own
			/// capacity set beforehand. Device_Available comes back as a ushort flag rather than a
			/// bool, so the caller compares it against zero itself.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getRsrcInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getRsrcInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Index, System.Text.StringBuilder Model_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Manufacturer, out ushort Device_Available);

			/// <summary>
			/// Both Register_ID and Value are signed 16-bit. A register pattern above 32767 has to
			/// be passed as its two's-complement negative, for example 0xFFFF as -1 or 0x8000 as
			/// -32768.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_writeRegister", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int writeRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Register_ID, short Value);

			/// <summary>
			/// Value arrives as a signed short. A caller that wants the raw bit pattern casts it to
			/// ushort, so -1 reads as 65535.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_readRegister", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int readRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Register_ID, out short Value);

			/// <summary>
			/// Takes nothing but the handle, so whatever register preset it applies is chosen
			/// entirely on the native side.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_presetRegister", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int presetRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle);

			/// <summary>
			/// Time_Zone is a signed short, so negative offsets are representable. IP_Address
			/// travels as an ANSI string, and the native side parses it, not this declaration.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_sendNTPRequest", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int sendNTPRequest(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Time_Mode, short Time_Zone, string IP_Address);

			/// <summary>
			/// All six date and time fields share the type short and are positional. The compiler
			/// therefore cannot catch a swapped pair such as Month and Day; keep the order year,
			/// month, day, hour, minute, second.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setTime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Year, short Month, short Day, short Hour, short Minute, short Second);

			/// <summary>
			/// Returns the six fields through out parameters in the same order that setTime takes
			/// them, so a value read here can be passed straight back without reordering.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getTime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Year, out short Month, out short Day, out short Hour, out short Minute, out short Second);

			/// <summary>
			/// Time_Mode is the same ushort type used by sendNTPRequest, and it is passed through
			/// unchanged.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setSummertime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setSummertime(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Time_Mode);

			/// <summary>
			/// The getter names its output Summertime while the setter names its input Time_Mode.
			/// Both are ushort, so a value read here can be passed back to setSummertime.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getSummertime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getSummertime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Summertime);

			/// <summary>
			/// Line_Frequency is a short. Its valid values are decided by the native side, not
			/// checked here.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setLineFrequency", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setLineFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Line_Frequency);

			/// <summary>
			/// Reads back the same short that setLineFrequency takes, so the two round-trip without
			/// conversion.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getLineFrequency", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getLineFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Line_Frequency);

			/// <summary>
			/// Read-only; no matching setter exists for the battery voltage, which is returned as a
			/// double.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getBatteryVoltage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getBatteryVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage);

			/// <summary>
			/// Brightness is a double passed by value. No range check happens on the managed side
			/// before the call.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDispBrightness", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDispBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Brightness);

			/// <summary>
			/// Returns Brightness through an out double that mirrors setDispBrightness.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDispBrightness", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDispBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Brightness);

			/// <summary>
			/// Contrast follows the same double-valued set/get pattern as brightness.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDispContrast", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDispContrast(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Contrast);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDispContrast", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDispContrast(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Contrast);

			/// <summary>
			/// Takes only the handle and returns a status; nothing comes back beyond the int.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_beep", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int beep(System.Runtime.InteropServices.HandleRef Instrument_Handle);

			/// <summary>
			/// The network setters in this block take their address text as an ANSI string, and
			/// parsing or validation of the dotted form happens natively.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setIPAddress", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setIPAddress(System.Runtime.InteropServices.HandleRef Instrument_Handle, string IP_Address);

			/// <summary>
			/// The network getters in this block write into a StringBuilder with no size argument.
			/// Give the builder enough Capacity for the longest address text before calling.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getIPAddress", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getIPAddress(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder IP_Address);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setIPMask", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setIPMask(System.Runtime.InteropServices.HandleRef Instrument_Handle, string IP_Mask);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getIPMask", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getIPMask(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder IP_Mask);

			/// <summary>
			/// The MAC address is read-only here and comes back as text in a caller-sized
			/// StringBuilder, not as a byte array.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getMACAddress", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getMACAddress(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder MAC_Address);

			/// <summary>
			/// Gateway follows the same string-in, StringBuilder-out pattern as the IP address and
			/// mask.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setGateway", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setGateway(System.Runtime.InteropServices.HandleRef Instrument_Handle, string Gateway);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getGateway", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getGateway(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Gateway);

			/// <summary>
			/// DHCP is a ushort flag, so enabling or disabling it is expressed as a number rather
			/// than a bool.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDHCP", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDHCP(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort DHCP);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDHCP", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDHCP(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort DHCP);

			/// <summary>
			/// Hostname is marshaled as ANSI text, so characters outside the system code page do
			/// not reach the native side unchanged.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setHostname", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setHostname(System.Runtime.InteropServices.HandleRef Instrument_Handle, string Hostname);

			/// <summary>
			/// Uses a caller-sized StringBuilder like the other text getters.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getHostname", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getHostname(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Hostname);

			/// <summary>
			/// The port setters in this block take a 32-bit unsigned value; any narrowing to a real
			/// port range is left to the native side.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setWebPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setWebPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Port);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getWebPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getWebPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Port);

			/// <summary>
			/// Takes the old and new passwords plus a ushort encryption flag in one call, and all
			/// three are passed through as given.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEncryption", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEncryption(System.Runtime.InteropServices.HandleRef Instrument_Handle, string oldPassword, string newPassword, ushort encryption);

			/// <summary>
			/// Fills password into a caller-sized StringBuilder and returns the encryption flag as
			/// a ushort.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEncryption", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEncryption(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder password, out ushort encryption);

			/// <summary>
			/// SCPI port uses the same uint set/get pattern as the web port.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setSCPIPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setSCPIPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Port);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getSCPIPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getSCPIPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Port);

			/// <summary>
			/// DFU port follows the same uint pattern, with a separate entry point for each
			/// direction.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDFUPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDFUPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Port);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDFUPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDFUPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Port);

			/// <summary>
			/// The enable switches in this block are ushort flags with matching getters that return
			/// the same type.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setLANPropagation", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setLANPropagation(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort enable);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getLANPropagation", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getLANPropagation(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort enable);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEnableNetSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEnableNetSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort enable);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEnableNetSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEnableNetSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort enable);

			/// <summary>
			/// netMask is passed as an ANSI string, like the other address-style inputs.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setNetSearchMask", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setNetSearchMask(System.Runtime.InteropServices.HandleRef Instrument_Handle, string netMask);

			/// <summary>
			/// Bluetooth search uses the same ushort enable-flag pattern as the network search
			/// switch.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEnableBthSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEnableBthSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort enable);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEnableBthSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEnableBthSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort enable);

			/// <summary>
			/// Device and driver baud rates go through separate entry points, and both are uint.
			/// Setting one does nothing to the other through this declaration.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDeviceBaudrate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDeviceBaudrate(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Baudrate);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDeviceBaudrate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDeviceBaudrate(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Baudrate);

			/// <summary>
			/// The driver-side baud rate, set independently of setDeviceBaudrate.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDriverBaudrate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDriverBaudrate(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Baudrate);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDriverBaudrate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDriverBaudrate(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Baudrate);

			/// <summary>
			/// From here most declarations take a trailing ushort Channel that selects which sensor
			/// input the call applies to. For getters, the out value comes before Channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setInputFilterState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setInputFilterState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Photodiode_Input_Filter_State, ushort Channel);

			/// <summary>
			/// Channel stays an input even though it follows the out parameter. Argument order must
			/// match the native signature exactly, because C# names play no part in marshaling.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getInputFilterState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getInputFilterState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Photodiode_Input_Filter_State, ushort Channel);

			/// <summary>
			/// The thermopile accelerator state is a ushort per channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAccelState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAccelState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Thermopile_Accelerator_State, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAccelState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAccelState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_State, ushort Channel);

			/// <summary>
			/// The accelerator mode is a separate ushort from the state and has its own getter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAccelMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAccelMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Thermopile_Accelerator_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAccelMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAccelMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_Mode, ushort Channel);

			/// <summary>
			/// Tau is a double that the setter takes without any Attribute argument.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAccelTau", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAccelTau(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Thermopile_Accelerator_Tau, ushort Channel);

			/// <summary>
			/// Unlike setAccelTau, the getter takes a short Attribute before the out value. Setters
			/// and getters in this class therefore do not always have the same argument count; the
			/// values Attribute accepts are defined natively.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAccelTau", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAccelTau(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Thermopile_Accelerator_Tau, ushort Channel);

			/// <summary>
			/// Custom_Sensor_Type is a signed short here, while many other mode values are ushort,
			/// so the two kinds are not interchangeable without a cast.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setInputAdapterType", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setInputAdapterType(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Custom_Sensor_Type, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getInputAdapterType", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getInputAdapterType(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Custom_Sensor_Type, ushort Channel);

			/// <summary>
			/// Enable is a ushort flag for the pulse integrator on the given channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setThermopilePulseIntegrator", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setThermopilePulseIntegrator(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Enable, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getThermopilePulseIntegrator", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getThermopilePulseIntegrator(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Enable, ushort Channel);

			/// <summary>
			/// Average_Time is a double; its getter adds an Attribute selector.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAvgTime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAvgTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Average_Time, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAvgTime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAvgTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Average_Time, ushort Channel);

			/// <summary>
			/// Average_Count is a signed short, so counts above 32767 cannot be expressed through
			/// this signature.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAvgCnt", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAvgCnt(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Average_Count, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAvgCnt", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAvgCnt(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Average_Count, ushort Channel);

			/// <summary>
			/// Attenuation is a double set per channel and read back with an Attribute selector.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAttenuation", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAttenuation(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Attenuation, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAttenuation", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAttenuation(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Attenuation, ushort Channel);

			/// <summary>
			/// Starts an asynchronous-looking procedure identified only by channel.
			/// getDarkAdjustState reports progress and cancelDarkAdjust stops it, so callers poll
			/// rather than wait on this call.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_startDarkAdjust", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int startDarkAdjust(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_cancelDarkAdjust", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int cancelDarkAdjust(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// State is a signed short polled after startDarkAdjust.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDarkAdjustState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDarkAdjustState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short State, ushort Channel);

			/// <summary>
			/// Lets the caller write the dark offset directly as a double instead of running
			/// startDarkAdjust.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDarkOffset", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDarkOffset(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Dark_Offset, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDarkOffset", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDarkOffset(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Dark_Offset, ushort Channel);

			/// <summary>
			/// The zero-position procedure follows the same start, cancel and set pattern as dark
			/// adjustment.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_startZeroPos", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int startZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_cancelZeroPos", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int cancelZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// Zero_X and Zero_Y are passed together in one call, so both coordinates are set at
			/// once.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setZeroPos", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Zero_X, double Zero_Y, ushort Channel);

			/// <summary>
			/// Returns both coordinates through two out doubles in X then Y order, matching
			/// setZeroPos.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getZeroPos", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double pZeroX, out double pZeroY, ushort Channel);

			/// <summary>
			/// Beam_Diameter is a double per channel; its getter takes the Attribute selector.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setBeamDia", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setBeamDia(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Beam_Diameter, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getBeamDia", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getBeamDia(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Beam_Diameter, ushort Channel);

			/// <summary>
			/// Wavelength is a double; the getter below adds Attribute before the out value.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setWavelength", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Wavelength, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getWavelength", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Wavelength, ushort Channel);

			/// <summary>
			/// The photodiode, thermopile and pyro responsivities each have their own pair of entry
			/// points. Writing one leaves the others alone as far as this declaration shows.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPhotodiodeResponsivity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPhotodiodeResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Response, ushort Channel);

			/// <summary>
			/// Attribute again precedes the out double, matching the pattern of the other
			/// range-checked getters.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPhotodiodeResponsivity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPhotodiodeResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Responsivity, ushort Channel);

			/// <summary>
			/// Thermopile responsivity shares the Response/Responsivity shape with the photodiode
			/// pair.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setThermopileResponsivity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setThermopileResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Response, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getThermopileResponsivity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getThermopileResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Responsivity, ushort Channel);

			/// <summary>
			/// Pyro sensor responsivity uses the same double-valued shape.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPyrosensorResponsivity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPyrosensorResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Response, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPyrosensorResponsivity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPyrosensorResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Responsivity, ushort Channel);

			/// <summary>
			/// The setter is spelled AutoRange and the getter Autorange in both the C# name and the
			/// native entry point. Both spellings have to stay as written for the EntryPoint
			/// strings to resolve.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setCurrentAutoRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setCurrentAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Current_Autorange_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getCurrentAutorange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getCurrentAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Current_Autorange_Mode, ushort Channel);

			/// <summary>
			/// Current_to_Measure is the expected current, passed as a double. The range actually
			/// chosen can be read back through getCurrentRange.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setCurrentRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setCurrentRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Current_to_Measure, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getCurrentRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getCurrentRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Current_Value, ushort Channel);

			/// <summary>
			/// The Current_Values array goes to native code as a bare pointer with no length, so
			/// the caller must allocate it before the call with room for every range. [In, Out]
			/// copies the written values back, and Range_Count reports how many entries were
			/// filled.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getCurrentRanges", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getCurrentRanges(System.Runtime.InteropServices.HandleRef Instrument_Handle, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] Current_Values, out ushort Range_Count, ushort Channel);

			/// <summary>
			/// Takes only the channel and triggers a range search; any result is read afterwards
			/// through the range getters.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setCurrentRangeSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setCurrentRangeSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// The current reference value and its on/off state have separate setters, so both are
			/// needed to apply a reference.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setCurrentRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setCurrentRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Current_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getCurrentRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getCurrentRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Current_Reference_Value, ushort Channel);

			/// <summary>
			/// Current_Reference_State is the ushort switch for the reference set by setCurrentRef.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setCurrentRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setCurrentRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Current_Reference_State, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getCurrentRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getCurrentRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Current_Reference_State, ushort Channel);

			/// <summary>
			/// The energy range entry points mirror the current ones, including the
			/// AutoRange/Autorange spelling split.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEnergyAutoRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEnergyAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Energy_Autorange_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEnergyAutorange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEnergyAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Energy_Autorange_Mode, ushort Channel);

			/// <summary>
			/// Energy_to_Measure is a double; the resulting range is read back through
			/// getEnergyRange with an Attribute.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEnergyRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEnergyRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Energy_to_Measure, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEnergyRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEnergyRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Energy_Value, ushort Channel);

			/// <summary>
			/// The energy reference value and state form the same two-call pair as for current.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEnergyRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEnergyRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Energy_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEnergyRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEnergyRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Energy_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setEnergyRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setEnergyRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Energy_Reference_State, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getEnergyRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getEnergyRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Energy_Reference_State, ushort Channel);

			/// <summary>
			/// Returns the lower and upper bounds together as two out doubles, with no setter for
			/// either.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFreqRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFreqRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Lower_Frequency, out double Upper_Frequency, ushort Channel);

			/// <summary>
			/// Frequency_Mode is a ushort per channel, read back through getFreqMode.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFreqMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFreqMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Frequency_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFreqMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFreqMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Frequency_Mode, ushort Channel);

			/// <summary>
			/// The power range entry points follow the same autorange, range, search and reference
			/// layout as current and energy.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerAutoRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Power_Autorange_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerAutorange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Power_Autorange_Mode, ushort Channel);

			/// <summary>
			/// Power_to_Measure is the expected power as a double, used the same way as
			/// Current_to_Measure.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Power_to_Measure, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Power_Value, ushort Channel);

			/// <summary>
			/// Triggers a power range search on the channel, like setCurrentRangeSearch.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerRangeSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerRangeSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Power_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Power_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Power_Reference_State, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Power_Reference_State, ushort Channel);

			/// <summary>
			/// Power_Unit is a signed short; its values are defined natively.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerUnit", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Power_Unit, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerUnit", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Power_Unit, ushort Channel);

			/// <summary>
			/// Index selects which calibration slot to describe. Calibration_Points_Count tells the
			/// caller how large to make the arrays for getPowerCalibrationPoints, so this call
			/// comes first. Serial_Number, Calibration_Date and Author need StringBuilders with
			/// capacity set beforehand.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerCalibrationPointsInformation", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerCalibrationPointsInformation(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Index, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Calibration_Date, out ushort Calibration_Points_Count, System.Text.StringBuilder Author, out ushort Sensor_Position, ushort Channel);

			/// <summary>
			/// Index picks the calibration slot and State is returned as a ushort for that slot on
			/// that channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerCalibrationPointsState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerCalibrationPointsState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Index, out ushort State, ushort Channel);

			/// <summary>
			/// Writes the ushort State for one calibration slot, mirroring
			/// getPowerCalibrationPointsState.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerCalibrationPointsState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerCalibrationPointsState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Index, ushort State, ushort Channel);

			/// <summary>
			/// Point_Counts tells the native side how many entries to write, and nothing else tells
			/// it the array lengths. With Point_Counts 5, both Wavelengths and
			/// Power_Correction_Factors must be at least double[5]. [In, Out] copies the results
			/// back into those arrays.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPowerCalibrationPoints", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPowerCalibrationPoints(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Index, ushort Point_Counts, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] Wavelengths, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] Power_Correction_Factors, ushort Channel);

			/// <summary>
			/// The two arrays are only read here, so they carry no [In, Out]. Keep them at least
			/// Point_Counts long, since only the pointer crosses over. Author and Sensor_Position
			/// are stored alongside the points for the chosen Index.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPowerCalibrationPoints", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPowerCalibrationPoints(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Index, ushort Point_Counts, double[] Wavelengths, double[] Powers_Correction_Factors, string Author, ushort Sensor_Position, ushort Channel);

			/// <summary>
			/// Takes only the channel; any sensor state is re-read natively after this returns.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_reinitSensor", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int reinitSensor(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// The voltage range entry points repeat the current-range layout, including the
			/// AutoRange/Autorange spelling split.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setVoltageAutoRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setVoltageAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Voltage_Autorange_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getVoltageAutorange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getVoltageAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Voltage_Autorange_Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setVoltageRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Voltage_to_Measure, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getVoltageRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Voltage_Value, ushort Channel);

			/// <summary>
			/// As with getCurrentRanges, Voltage_Values goes over as a bare pointer. The array must
			/// be allocated beforehand with room for every range, and Range_Count says how many
			/// were written.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getVoltageRanges", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getVoltageRanges(System.Runtime.InteropServices.HandleRef Instrument_Handle, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] double[] Voltage_Values, out ushort Range_Count, ushort Channel);

			/// <summary>
			/// Starts a voltage range search with only the channel as input.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setVoltageRangeSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setVoltageRangeSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// The voltage reference value and state follow the same two-call pattern as current,
			/// energy and power.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setVoltageRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setVoltageRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Voltage_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getVoltageRef", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getVoltageRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Voltage_Reference_Value, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setVoltageRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setVoltageRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Voltage_Reference_State, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getVoltageRefState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getVoltageRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Voltage_Reference_State, ushort Channel);

			/// <summary>
			/// Peak_Detector_Threshold is a double; its getter takes an Attribute selector.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPeakThreshold", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPeakThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Peak_Detector_Threshold, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPeakThreshold", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPeakThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Peak_Detector_Threshold, ushort Channel);

			/// <summary>
			/// Starts the peak detector; isPeakDetectorRunning is the way to poll whether it has
			/// finished.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_startPeakDetector", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int startPeakDetector(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// Is_Running is a ushort flag to be polled after startPeakDetector.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_isPeakDetectorRunning", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int isPeakDetectorRunning(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Is_Running, ushort Channel);

			/// <summary>
			/// Filter is a signed short per channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPeakFilter", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPeakFilter(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Filter, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPeakFilter", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPeakFilter(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Filter, ushort Channel);

			/// <summary>
			/// Both NTC coefficients are set in one call, R0 first and Beta second.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setExtNtcParameter", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setExtNtcParameter(System.Runtime.InteropServices.HandleRef Instrument_Handle, double R0_Coefficient, double Beta_Coefficient, ushort Channel);

			/// <summary>
			/// Attribute precedes both out coefficients, which come back in the same R0-then-Beta
			/// order as the setter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getExtNtcParameter", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getExtNtcParameter(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double R0_Coefficient, out double Beta_Coefficient, ushort Channel);

			/// <summary>
			/// The filter position and auto-detection calls take no Channel, so they act on the
			/// instrument as a whole.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFilterPosition", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFilterPosition(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Filter_Position);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFilterPosition", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFilterPosition(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Filter_Position);

			/// <summary>
			/// Filter_Auto_Position_Detection is a ushort flag with a matching getter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFilterAutoMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFilterAutoMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Filter_Auto_Position_Detection);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFilterAutoMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFilterAutoMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Filter_Auto_Position_Detection);

			/// <summary>
			/// The analog output calls in this group use a trailing Pin instead of Channel, but it
			/// is still the last argument. Min_Slope and Max_Slope give the bounds to respect when
			/// calling setAnalogOutputSlope.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogOutputSlopeRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogOutputSlopeRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Min_Slope, out double Max_Slope, ushort Pin);

			/// <summary>
			/// Slope is a double per Pin and should fall within the bounds reported by
			/// getAnalogOutputSlopeRange.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAnalogOutputSlope", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Slope, ushort Pin);

			/// <summary>
			/// Attribute precedes the out Slope, as with the other selector-style getters.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogOutputSlope", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Slope, ushort Pin);

			/// <summary>
			/// Returns the minimum and maximum output voltage for the pin, both as out doubles.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogOutputVoltageRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogOutputVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Min_Voltage, out double Max_Voltage, ushort Pin);

			/// <summary>
			/// Voltage is read with an Attribute selector and is per Pin.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogOutputVoltage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogOutputVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Voltage, ushort Pin);

			/// <summary>
			/// Voltage_Range_Index is a signed short and is indexed by Channel, not Pin, unlike the
			/// neighbouring analog output calls.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogOutputConfig", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogOutputConfig(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Voltage_Range_Index, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAnalogOutputConfig", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAnalogOutputConfig(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Voltage_Range_Index, ushort Channel);

			/// <summary>
			/// Maximum and Dynamic_Range are set together in one call.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAnalogLogConf", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAnalogLogConf(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Maximum, double Dynamic_Range, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogLogConf", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogLogConf(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Maximum, out double Dynamic_Range, ushort Channel);

			/// <summary>
			/// Route_Name is returned as text in a caller-sized StringBuilder, while
			/// setAnalogOutputRoute takes a numeric Route_Strategy. A read value therefore cannot
			/// be passed straight back to the setter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getAnalogOutputRoute", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getAnalogOutputRoute(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Route_Name, ushort Channel);

			/// <summary>
			/// Route_Strategy is a ushort; the readable counterpart returns a name instead.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setAnalogOutputRoute", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setAnalogOutputRoute(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Route_Strategy, ushort Channel);

			/// <summary>
			/// The position analog output group mirrors the plain analog output calls but is keyed
			/// by Channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPositionAnalogOutputSlopeRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputSlopeRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Min_Slope, out double Max_Slope, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPositionAnalogOutputSlope", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPositionAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Slope, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPositionAnalogOutputSlope", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Slope, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPositionAnalogOutputVoltageRange", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Min_Voltage, out double Max_Voltage, ushort Channel);

			/// <summary>
			/// Returns X and Y voltages together after the Attribute selector.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPositionAnalogOutputVoltage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPositionAnalogOutputVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Voltage_X, out double Voltage_Y, ushort Channel);

			/// <summary>
			/// State is a ushort per channel for the pass/fail check.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPassFailState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPassFailState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort State, ushort Channel);

			/// <summary>
			/// The power window is returned as a lower and upper pair in that order.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPassFailPowerWindow", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPassFailPowerWindow(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Lower_Power_Limit, out double Upper_Power_Limit, ushort Channel);

			/// <summary>
			/// Sets the lower and upper power limits in one call, in the same order as the getter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPassFailPowerWindow", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPassFailPowerWindow(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Lower_Power_Limit, double Upper_Power_Limit, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getPassFailEnergyWindow", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getPassFailEnergyWindow(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Lower_Energy_Limit, out double Upper_Energy_Limit, ushort Channel);

			/// <summary>
			/// The energy window uses the same lower-then-upper ordering as the power window.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPassFailEnergyWindow", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPassFailEnergyWindow(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Lower_Energy_Limit, double Upper_Energy_Limit, ushort Channel);

			/// <summary>
			/// The four pulse width and duty cycle setters each take one double per channel and
			/// have their own entry point.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setNegativePulseWidth", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setNegativePulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Pulse_Duration, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPositivePulseWidth", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPositivePulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Pulse_Duration, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setNegativeDutyCycle", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setNegativeDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Duty_Cycle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setPositiveDutyCycle", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setPositiveDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Duty_Cycle, ushort Channel);

			/// <summary>
			/// The single-value measurements in this group each return one out double for the given
			/// channel, and the status must be checked before the value is trusted.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measCurrent", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measCurrent(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Current, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measVoltage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measPower", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measPower(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Power, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measEnergy", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measEnergy(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Energy, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measPowerDens", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measPowerDens(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Power_Density, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measEnergyDens", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measEnergyDens(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Energy_Density, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measFreq", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measFreq(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Frequency, ushort Channel);

			/// <summary>
			/// Takes no Channel; Measurement selects what to measure, and the two results come back
			/// as separate out doubles for channel 1 and channel 2.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measDualChannelSimultaneous", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measDualChannelSimultaneous(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Measurement, out double Result_Channel_1, out double Result_Channel_2);

			/// <summary>
			/// Returns the auxiliary analog input as a Voltage double per channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measAuxAnalogInput", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measAuxAnalogInput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage, ushort Channel);

			/// <summary>
			/// Humidity and the following temperature reads return one double each.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measEmmHumidity", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measEmmHumidity(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Humidity, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measEmmTemperature", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measEmmTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Temperature, ushort Channel);

			/// <summary>
			/// The external NTC temperature and resistance come from separate calls, each returning
			/// one double.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measExtNtcTemperature", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measExtNtcTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Temperature, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measExtNtcResistance", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measExtNtcResistance(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Resistance, ushort Channel);

			/// <summary>
			/// Head resistance and head temperature also come from separate calls.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measHeadResistance", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measHeadResistance(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Resistance, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measHeadTemperature", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measHeadTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Temperature, ushort Channel);

			/// <summary>
			/// Returns the X and Y positions together as two out doubles.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_meas4QPositions", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int meas4QPositions(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double X_Position, out double Y_Position, ushort Channel);

			/// <summary>
			/// Returns four voltages in one call, in the order Voltage_1 to Voltage_4.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_meas4QVoltages", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int meas4QVoltages(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage_1, out double Voltage_2, out double Voltage_3, out double Voltage_4, ushort Channel);

			/// <summary>
			/// The four pulse and duty measurements mirror the setters above and return one double
			/// each.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measNegPulseWidth", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measNegPulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Negative_Pulse_Width, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measPosPulseWidth", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measPosPulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Positive_Pulse_Width, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measNegDutyCycle", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measNegDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Negative_Duty_Cycle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measPosDutyCycle", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measPosDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Positive_Duty_Cycle, ushort Channel);

			/// <summary>
			/// BaseTime is a uint passed with the channel. The HWTrigger variant below adds
			/// Trigger_Horizontal_Position.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measPowerMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measPowerMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			/// <summary>
			/// Takes the same BaseTime plus a Trigger_Horizontal_Position, both uint.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measPowerMeasurementSequenceHWTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measPowerMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, uint Trigger_Horizontal_Position, ushort Channel);

			/// <summary>
			/// The current and voltage sequence calls use the prefix measure rather than meas in
			/// both the C# name and the EntryPoint; keep the names as written.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measureCurrentMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measureCurrentMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measureCurrentMeasurementSequenceHWTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measureCurrentMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, uint Trigger_Horizontal_Position, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measureVoltageMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measureVoltageMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_measureVoltageMeasurementSequenceHWTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int measureVoltageMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, uint Trigger_Horizontal_Position, ushort Channel);

			/// <summary>
			/// State is a ushort per channel to poll before calling blockFetch.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFetchState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFetchState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort State, ushort Channel);

			/// <summary>
			/// Timeout is a uint and Result comes back as one double, read only when the status
			/// reports success.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_blockFetch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int blockFetch(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Timeout, out double Result, ushort Channel);

			/// <summary>
			/// Resets the fast array measurement for the channel before it is reconfigured.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_resetFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int resetFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// Measurement picks the quantity generically, while the conf...FastArrayMeasurement
			/// calls below each fix one quantity.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Measurement, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confPowerFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confPowerFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confCurrentFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confCurrentFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confVoltageFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confVoltageFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confPDensityFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confPDensityFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confEnergyFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confEnergyFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confEDensityFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confEDensityFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// Count comes back through an out parameter, but Timestamps and Meas_Data are
			/// allocated by the caller beforehand. The marshaler copies into the existing arrays
			/// and cannot grow them.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getNextFastArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getNextFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Count, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] uint[] Timestamps, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] Meas_Data, ushort Channel);

			/// <summary>
			/// Same buffers and Count as getNextFastArrayMeasurement but a separate entry point,
			/// with uint timestamps and float data.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getNextFastArrayMeasurementRelativeTime", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getNextFastArrayMeasurementRelativeTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Count, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] uint[] Timestamps, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] Meas_Data, ushort Channel);

			/// <summary>
			/// Max_Samplerate is a uint per channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFastMaxSamplerate", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFastMaxSamplerate(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Max_Samplerate, ushort Channel);

			/// <summary>
			/// The sequence configuration calls take BaseTime and channel; the HWTrigger variants
			/// add a leading trigSrc.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confPowerMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confPowerMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			/// <summary>
			/// trigSrc comes before BaseTime and Trigger_Horizontal_Position. The meas...HWTrigger
			/// calls above have no trigSrc, so the two families differ in argument count.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confPowerMeasurementSequenceHWTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confPowerMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort trigSrc, uint BaseTime, uint Trigger_Horizontal_Position, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confCurrentMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confCurrentMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confCurrentMeasurementSequenceHWTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confCurrentMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort trigSrc, uint BaseTime, uint Trigger_Horizontal_Position, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confVoltageMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confVoltageMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confVoltageMeasurementSequenceHWTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confVoltageMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort trigSrc, uint BaseTime, uint Trigger_Horizontal_Position, ushort Channel);

			/// <summary>
			/// The PDEN variant has only the plain BaseTime form.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confPDENMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confPDENMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint BaseTime, ushort Channel);

			/// <summary>
			/// Takes no Channel. AutoTriggerDelay is a uint, and TriggerForced returns a ushort
			/// flag from the start.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_startMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int startMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint AutoTriggerDelay, out ushort TriggerForced);

			/// <summary>
			/// Three float arrays are passed as bare pointers, with no channel and no explicit
			/// count beyond Base_Time. The caller must size all three before the call, and [In,
			/// Out] copies the results back.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getMeasurementSequence", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Base_Time, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] Time_Stamps, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] Values, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] Values_2);

			/// <summary>
			/// The three burst channel configurations each take only a channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confBurstArrayMeasPowerChannel", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confBurstArrayMeasPowerChannel(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confBurstArrayMeasCurrentChannel", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confBurstArrayMeasCurrentChannel(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confBurstArrayMeasVoltageChannel", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confBurstArrayMeasVoltageChannel(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// trgSource, initDelay, burstCount and averaging are all uint and apply to the burst
			/// as a whole, with no channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_confBurstArrayMeasTrigger", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int confBurstArrayMeasTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint trgSource, uint initDelay, uint burstCount, uint averaging);

			/// <summary>
			/// Takes only the handle and starts the burst configured by the preceding conf calls.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_startBurstArrayMeasurement", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int startBurstArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

			/// <summary>
			/// samplesCount and Burst_Buffer_Size come from separate calls and are the values to
			/// size the arrays for getBurstArraySamples.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getBurstArraySamplesCount", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getBurstArraySamplesCount(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint samplesCount);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getBurstArraySize", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getBurstArraySize(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Burst_Buffer_Size);

			/// <summary>
			/// Reads sampleCount entries starting at startIndex, so large bursts can be fetched in
			/// pages. Each of timeStamps, values and values2 needs room for at least sampleCount
			/// elements, since only pointers reach native code.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getBurstArraySamples", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getBurstArraySamples(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint startIndex, uint sampleCount, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] uint[] timeStamps, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] values, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] float[] values2);

			/// <summary>
			/// Removes the channel from the array measurement.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_disableArrayMeasurementChannel", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int disableArrayMeasurementChannel(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Channel);

			/// <summary>
			/// The digital I/O group passes four ushorts, one per line IO_0 to IO_3, always in that
			/// order.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDigIoDirection", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDigIoDirection(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDigIoDirection", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDigIoDirection(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDigIoOutput", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDigIoOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);

			/// <summary>
			/// Returns the four output states through out ushorts in IO_0 to IO_3 order.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDigIoOutput", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDigIoOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			/// <summary>
			/// getDigIoPort reads all four lines with the same four-out layout.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDigIoPort", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDigIoPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			/// <summary>
			/// Pin_Number is a signed short while Pin_Mode is ushort, so the two cannot be swapped
			/// without a cast.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDigIoPinMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDigIoPinMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Pin_Number, ushort Pin_Mode);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDigIoPinMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDigIoPinMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Pin_Number, out ushort Pin_Mode);

			/// <summary>
			/// Despite the per-pin name, this takes all four lines at once like setDigIoOutput.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDigIoPinOutput", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDigIoPinOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDigIoPinOutput", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDigIoPinOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDigIoPinInput", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDigIoPinInput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);

			/// <summary>
			/// Interlock_State is read-only here and returned as a ushort.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getShutterInterlock", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getShutterInterlock(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Interlock_State);

			/// <summary>
			/// Position is a ushort with a matching getter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setShutterPosition", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setShutterPosition(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Position);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getShutterPosition", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getShutterPosition(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Position);

			/// <summary>
			/// Mode is a ushort and is independent of the fan Mode below.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setI2CMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setI2CMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Mode);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getI2CMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getI2CMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Mode);

			/// <summary>
			/// Count is a uint, but ReadData is a single 32-bit out value, so the read result
			/// arrives packed in one uint.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_I2CRead", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int I2CRead(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Address, uint Count, out uint ReadData);

			/// <summary>
			/// HexData is passed as an ANSI string, so the bytes to send are spelled out as text
			/// for the native side to parse.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_I2CWrite", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int I2CWrite(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Address, string HexData);

			/// <summary>
			/// Combines a write of HexSendData with a read of Count, returning the read result in
			/// one uint like I2CRead.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_I2CWriteRead", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int I2CWriteRead(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Address, string HexSendData, uint Count, out uint ReadData);

			/// <summary>
			/// Is_Running is a ushort flag per channel, matching the shape of
			/// isPeakDetectorRunning.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFanState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFanState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Is_Running, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFanMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFanMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Mode, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFanMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFanMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Mode, ushort Channel);

			/// <summary>
			/// Voltage is a double per channel for the fan.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFanVoltage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFanVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Voltage, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFanVoltage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFanVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage, ushort Channel);

			/// <summary>
			/// Max_RPM and Target_RPM are set together in that order. getActFanRpm separately
			/// reports the measured speed.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFanRpm", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFanRpm(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Max_RPM, double Target_RPM, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFanRpm", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFanRpm(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Max_RPM, out double Target_RPM, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getActFanRpm", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getActFanRpm(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double RPM, ushort Channel);

			/// <summary>
			/// Source is a ushort per channel and selects the temperature input for the fan.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFanTemperatureSource", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFanTemperatureSource(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Source, ushort Channel);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFanTemperatureSource", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFanTemperatureSource(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Source, ushort Channel);

			/// <summary>
			/// Four doubles in the order Voltage_Min, Voltage_Max, Temperature_Min,
			/// Temperature_Max. All are the same type, so an ordering slip compiles silently.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setFanAdjustParameters", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setFanAdjustParameters(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Voltage_Min, double Voltage_Max, double Temperature_Min, double Temperature_Max, ushort Channel);

			/// <summary>
			/// Returns the four fan parameters in the same order that setFanAdjustParameters takes
			/// them.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getFanAdjustParameters", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getFanAdjustParameters(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage_Min, out double Voltage_Max, out double Temperature_Min, out double Temperature_Max, ushort Channel);

			/// <summary>
			/// Takes no channel; state is ushort, while frequency and duration are uint.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setLaserState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setLaserState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort state, uint frequency, uint duration);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getLaserState", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getLaserState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort state);

			/// <summary>
			/// Error_Code comes back as an int alongside text in a caller-sized StringBuilder.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_errorQuery", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int errorQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, out int Error_Code, System.Text.StringBuilder Error_Message);

			/// <summary>
			/// Mode is a ushort passed unchanged.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_errorQueryMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int errorQueryMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Mode);

			/// <summary>
			/// Count is the number of queued errors as a uint, which can be used to decide how many
			/// times to call errorQuery.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_errorCount", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int errorCount(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Count);

			/// <summary>
			/// Takes only the handle and returns a status.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_reset", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int reset(System.Runtime.InteropServices.HandleRef Instrument_Handle);

			/// <summary>
			/// Test_Result is a signed short and Test_Message needs a pre-sized StringBuilder.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_selfTest", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int selfTest(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Test_Result, System.Text.StringBuilder Test_Message);

			/// <summary>
			/// Two text outputs, driver revision then firmware revision, each with its own buffer.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_revisionQuery", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int revisionQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Instrument_Driver_Revision, System.Text.StringBuilder Firmware_Revision);

			/// <summary>
			/// Four StringBuilders in the order manufacturer, device, serial, firmware, each sized
			/// before the call.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_identificationQuery", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int identificationQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Manufacturer_Name, System.Text.StringBuilder Device_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Firmware_Revision);

			/// <summary>
			/// Message is written into a caller-sized buffer for the given channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getCalibrationMsg", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getCalibrationMsg(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Message, ushort Channel);

			/// <summary>
			/// Here Channel is an out ushort that receives a value. Elsewhere Channel is a trailing
			/// input selecting which input to address.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getChannels", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getChannels(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Channel);

			/// <summary>
			/// Connection_Flag is a ushort per channel.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_isSensorConnected", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int isSensorConnected(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Connection_Flag, ushort Channel);

			/// <summary>
			/// Takes no channel, unlike the sensor and NTC connection checks around it.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_isEmmConnected", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int isEmmConnected(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Connection_Flag);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_isExtNtcConnected", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int isExtNtcConnected(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Connection_Flag, ushort Channel);

			/// <summary>
			/// Three text buffers plus type, subtype and a short Sensor_Flags.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getSensorInfo", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getSensorInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Sensor_Name, System.Text.StringBuilder Sensor_Serial_Number, System.Text.StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out short Sensor_Flags, ushort Channel);

			/// <summary>
			/// Identical to getSensorInfo except that Sensor_Flags is an int, so flags beyond 16
			/// bits are only available through this call.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getSensorInfoExt", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getSensorInfoExt(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Sensor_Name, System.Text.StringBuilder Sensor_Serial_Number, System.Text.StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out int Sensor_Flags, ushort Channel);

			/// <summary>
			/// settings is marshaled as ANSI, so JSON containing characters outside the system code
			/// page does not reach the native side unchanged.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_importSettingsFromJson", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int importSettingsFromJson(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort adapt, string settings);

			/// <summary>
			/// settingsSize is passed alongside the buffer so the native side knows its length.
			/// Keep it no larger than the StringBuilder's Capacity.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_exportSettingsAsJson", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int exportSettingsAsJson(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder settings, uint settingsSize);

			/// <summary>
			/// enable is a ushort flag with a matching getter.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setLookForInfoOnSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setLookForInfoOnSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort enable);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getLookForInfoOnSearch", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getLookForInfoOnSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort enable);

			/// <summary>
			/// Command is sent as ANSI text; any terminator the instrument expects is up to the
			/// caller.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_writeRaw", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int writeRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, string Command);

			/// <summary>
			/// Size tells the native side how much room the buffer has, and Return_Count reports
			/// how much was written. The StringBuilder's Capacity must be at least Size.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_readRaw", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int readRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Buffer, uint Size, out uint Return_Count);

			/// <summary>
			/// Binds the same TLPMX_readRaw export as the StringBuilder overload but receives raw
			/// bytes, avoiding ANSI-to-string conversion. buf must hold at least cnt bytes, and
			/// retCnt reports how many were filled.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_readRaw", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int readRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] byte[] buf, uint cnt, out uint retCnt);

			/// <summary>
			/// Value is a uint and is read back unchanged through getTimeoutValue.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setTimeoutValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setTimeoutValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Value);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getTimeoutValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getTimeoutValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Value);

			/// <summary>
			/// Name is marshaled as ANSI text.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_setDisplayName", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int setDisplayName(System.Runtime.InteropServices.HandleRef Instrument_Handle, string Name);

			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_getDisplayName", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int getDisplayName(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Name);

			/// <summary>
			/// Ends the session. The HandleRef only keeps the wrapper alive during this call; it
			/// does not clear the stored handle, so the owner must stop using it afterwards.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_close", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int close(System.Runtime.InteropServices.HandleRef Instrument_Handle);

			/// <summary>
			/// Status_Code is an int, the same type every declaration here returns, so any status
			/// from these calls can be passed in. The text lands in a pre-sized StringBuilder.
			/// </summary>
			[System.Runtime.InteropServices.DllImport("TLPMX_32.dll", EntryPoint = "TLPMX_errorMessage", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
			public static extern int errorMessage(System.Runtime.InteropServices.HandleRef Instrument_Handle, int Status_Code, System.Text.StringBuilder Message);
		}
	}
}

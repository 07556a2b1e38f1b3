/*
 * Adds to the TLPMX wrapper the calls that read and write a power meter channel's measurement
 * settings, such as dark and zero adjustment, wavelength, responsivities, ranges, references,
 * calibration points, peak detection and filter handling. Each method chooses one of two native
 * binding classes from the shared isTLPMdriver flag. PInvokeTLPM receives the Channel argument,
 * while PInvokePM100D takes none, so Channel is ignored on that path. Calls that have no PM100D
 * counterpart throw a plain System.Exception when the flag is false, before any native call.
 * Otherwise the integer status goes with the shared _handle to an error check and is then returned
 * unchanged, with 0 meaning no error. Bool arguments cross the boundary as UInt16 values and are
 * converted in both directions.
 */
using System;
using System.Text;

namespace Thorlabs.TLPMX_32.Interop
{
/// <summary>
/// Main class for TLPMX (IVI) Instrument Driver
/// </summary>
public partial class TLPMX : IDisposable
{
	/// <summary>
	/// Attribute values of getPyrosensorResponsivity (TLPMConstants.AttrSetVal, AttrMinVal, AttrMaxVal)
	/// </summary>
	public enum ResponsivitySetting : short
	{
		/// <summary>
		/// Each member takes its value from a TLPMConstants attribute constant, and the enum's
		/// underlying type is short. Casting a member to Int16, as in
		/// (Int16)ResponsivitySetting.Minimum, therefore gives the Attribute number that
		/// getPyrosensorResponsivity and the other attribute getters below expect.
		/// </summary>
		Typical = TLPMConstants.AttrSetVal,
		Minimum = TLPMConstants.AttrMinVal,
		Maximum = TLPMConstants.AttrMaxVal
	}

	/// <summary>
	/// Carries the same three constant values as ResponsivitySetting, so a member of either enum
	/// gives the same Attribute number after a cast to Int16.
	/// </summary>
	public enum PyrosensorResponsivityUnits : short
	{
		ResponsivityIsJ = TLPMConstants.AttrSetVal,
		MinResponsivity = TLPMConstants.AttrMinVal,
		MaxResponsivity = TLPMConstants.AttrMaxVal
	}

	/// <summary>
	/// Attribute values of getPeakThreshold
	/// </summary>
	public enum TriggerSetting : short
	{
		/// <summary>
		/// Only the set-value constant has a member here. The getters take a plain Int16 Attribute,
		/// though, so this enum does not limit what a caller can pass.
		/// </summary>
		Typical = TLPMConstants.AttrSetVal
	}

	/// <summary>
	/// Attribute values of getVoltageRange
	/// </summary>
	public enum VoltageRanges : short
	{
		/// <summary>
		/// Like TriggerSetting, this names only the set-value constant, for use as the Attribute of
		/// getVoltageRange after a cast to Int16.
		/// </summary>
		Typical = TLPMConstants.AttrSetVal
	}

	/// <summary>
	/// returns the current attenuation of the connected device
	/// </summary>
	/// <param name="Attribute">selects an attribut that is to be returned value</param>
	/// <param name="Attenuation">value read out</param>
	/// <param name="Channel">selects the channel</param>
	/// <returns>error code of PMD functions (0=no error)</returns>
	public int getAttenuation(Int16 Attribute, out double Attenuation, UInt16 Channel)
	{
		// This is the dispatch pattern used throughout. When isTLPMdriver is true, the TLPM
		// binding gets Channel as its last argument. Otherwise the PM100D binding is called
		// without it, so any Channel value behaves the same there. The status is checked with
		// TestForError and then returned as is.
		int result = isTLPMdriver ? PInvokeTLPM.getAttenuation(_handle, Attribute, out Attenuation, Channel) : PInvokePM100D.getAttenuation(_handle, Attribute, out Attenuation);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// startDarkAdjust, cancelDarkAdjust and getDarkAdjustState all work with both bindings and
	/// share the same dispatch, with Channel dropped on the PM100D path.
	/// </summary>
	public int startDarkAdjust(UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.startDarkAdjust(_handle, Channel) : PInvokePM100D.startDarkAdjust(_handle);
		TestForError(_handle, result);
		return result;
	}

	public int cancelDarkAdjust(UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.cancelDarkAdjust(_handle, Channel) : PInvokePM100D.cancelDarkAdjust(_handle);
		TestForError(_handle, result);
		return result;
	}

	public int getDarkAdjustState(out Int16 State, UInt16 Channel)
	{
		// State is passed through as the raw Int16 the binding reports, with no mapping to bool or
		// named values, unlike the UInt16 flags that the other getters turn into bool.
		int result = isTLPMdriver ? PInvokeTLPM.getDarkAdjustState(_handle, out State, Channel) : PInvokePM100D.getDarkAdjustState(_handle, out State);
		TestForError(_handle, result);
		return result;
	}

	public int setDarkOffset(double Dark_Offset, UInt16 Channel)
	{
		// Writing the offset exists only in the TLPM binding, so the PM100D path throws without a
		// native call. The matching getDarkOffset below reads the offset through either binding.
		if ( isTLPMdriver)
		{
			int result = PInvokeTLPM.setDarkOffset(_handle, Dark_Offset, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("setDarkOffset is not supported by PM100D_32.dll");       
	}

	public int getDarkOffset(out double Dark_Offset, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getDarkOffset(_handle, out Dark_Offset, Channel) : PInvokePM100D.getDarkOffset(_handle , out Dark_Offset);
		TestForError(_handle, result);
		return result;
	}

	public int startZeroPos(UInt16 Channel)
	{
		// startZeroPos, cancelZeroPos, setZeroPos and getZeroPos are all TLPM-only. On the PM100D
		// path they signal failure by exception rather than by a nonzero status, so callers there
		// need a try/catch.
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.startZeroPos(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("startZeroPos is not supported by PM100D_32.dll");       
	}

	public int cancelZeroPos(UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.cancelZeroPos(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("cancelZeroPos is not supported by PM100D_32.dll");       
	}

	public int setZeroPos(double Zero_X, double Zero_Y, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			// Both coordinates go to the binding in a single call, so X and Y are set together and
			// never one at a time.
			int result = PInvokeTLPM.setZeroPos(_handle, Zero_X, Zero_Y, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("setZeroPos is not supported by PM100D_32.dll");       
	}

	public int getZeroPos(out double Zero_X, out double Zero_Y, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			// Both out coordinates are assigned only here. The other path leaves the method by
			// throwing, which lets it compile without assigning them.
			int result = PInvokeTLPM.getZeroPos(_handle, out Zero_X, out Zero_Y, Channel);
			TestForError(_handle, result);
			return result;    
		}
		throw new Exception("getZeroPos is not supported by PM100D_32.dll");
	}

	public int setBeamDia(double Beam_Diameter, UInt16 Channel)
	{
		// The beam diameter is set as given and read back through getBeamDia with an Attribute
		// selector. Wavelength, the responsivities, the ranges, the references and the peak
		// threshold use the same set and get-with-attribute pairing.
		int result = isTLPMdriver ? PInvokeTLPM.setBeamDia(_handle, Beam_Diameter, Channel) : PInvokePM100D.setBeamDia(_handle, Beam_Diameter);
		TestForError(_handle, result);
		return result;
	}

	public int getBeamDia(Int16 Attribute, out double Beam_Diameter, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getBeamDia(_handle, Attribute, out Beam_Diameter, Channel) : PInvokePM100D.getBeamDia(_handle, Attribute, out Beam_Diameter);
		TestForError(_handle, result);
		return result;
	}

	public int setWavelength(double Wavelength, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setWavelength(_handle, Wavelength, Channel) : PInvokePM100D.setWavelength(_handle, Wavelength);
		TestForError(_handle, result);
		return result;
	}

	public int getWavelength(Int16 Attribute, out double Wavelength, UInt16 Channel)
	{
		// Attribute is forwarded untouched as Int16 to either binding. Its value, for example one
		// of the TLPMConstants values behind the enums above, chooses which of the stored values
		// is returned.
		int result = isTLPMdriver ? PInvokeTLPM.getWavelength(_handle, Attribute, out Wavelength, Channel) : PInvokePM100D.getWavelength(_handle, Attribute, out Wavelength);
		TestForError(_handle, result);
		return result;
	}

	public int setPhotodiodeResponsivity(double Response, UInt16 Channel)
	{
		// The three responsivity setters differ only in the native entry they call. Each pairs
		// with a getter for the same sensor kind, and all six work with both bindings.
		int result = isTLPMdriver ? PInvokeTLPM.setPhotodiodeResponsivity(_handle, Response, Channel) : PInvokePM100D.setPhotodiodeResponsivity(_handle, Response);
		TestForError(_handle, result);
		return result;
	}

	public int getPhotodiodeResponsivity(Int16 Attribute, out double Responsivity, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getPhotodiodeResponsivity(_handle, Attribute, out Responsivity, Channel) : PInvokePM100D.getPhotodiodeResponsivity(_handle, Attribute, out Responsivity);
		TestForError(_handle, result);
		return result;
	}

	public int setThermopileResponsivity(double Response, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setThermopileResponsivity(_handle, Response, Channel) : PInvokePM100D.setThermopileResponsivity(_handle, Response);
		TestForError(_handle, result);
		return result;
	}

	public int getThermopileResponsivity(Int16 Attribute, out double Responsivity, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getThermopileResponsivity(_handle, Attribute, out Responsivity, Channel) : PInvokePM100D.getThermopileResponsivity(_handle, Attribute, out Responsivity);
		TestForError(_handle, result);
		return result;
	}

	public int setPyrosensorResponsivity(double Response, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setPyrosensorResponsivity(_handle, Response, Channel) : PInvokePM100D.setPyrosensorResponsivity(_handle, Response);	
		TestForError(_handle, result);
		return result;
	}

	public int getPyrosensorResponsivity(Int16 Attribute, out double Responsivity, UInt16 Channel)
	{
		// A ResponsivitySetting or PyrosensorResponsivityUnits member cast to Int16 can be passed
		// as Attribute here.
		int result = isTLPMdriver ? PInvokeTLPM.getPyrosensorResponsivity(_handle, Attribute, out Responsivity, Channel) : PInvokePM100D.getPyrosensorResponsivity(_handle, Attribute, out Responsivity);
		TestForError(_handle, result);
		return result;
	}

	public int setCurrentAutoRange(bool Current_Autorange_Mode, UInt16 Channel)
	{
		// Convert.ToUInt16 turns true into 1 and false into 0 before the value crosses into native
		// code. Every bool setter in this class does the same.
		int result = isTLPMdriver ? PInvokeTLPM.setCurrentAutoRange(_handle, Convert.ToUInt16(Current_Autorange_Mode), Channel) : PInvokePM100D.setCurrentAutoRange(_handle, Convert.ToUInt16(Current_Autorange_Mode));
		TestForError(_handle, result);
		return result;
	}

	public int getCurrentAutorange(out bool Current_Autorange_Mode, UInt16 Channel)
	{
		// The binding writes a UInt16 into this temporary, because the public signature exposes
		// the flag as bool.
		UInt16 _Current_Autorange_Mode;
		int result = isTLPMdriver ? PInvokeTLPM.getCurrentAutorange(_handle, out _Current_Autorange_Mode, Channel) : PInvokePM100D.getCurrentAutorange(_handle, out _Current_Autorange_Mode);
		// Convert.ToBoolean maps 0 to false and any other value, for example 1 or 2, to true. The
		// conversion runs before TestForError, so the out parameter is assigned before the status
		// is examined.
		Current_Autorange_Mode = Convert.ToBoolean(_Current_Autorange_Mode);
		TestForError(_handle, result);
		return result;
	}

	public int setCurrentRange(double Current_to_Measure, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setCurrentRange(_handle, Current_to_Measure, Channel) : PInvokePM100D.setCurrentRange(_handle, Current_to_Measure);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// short and ushort are the same types as the Int16 and UInt16 used in the other signatures.
	/// They are just spelled with the C# aliases here.
	/// </summary>
	public int getCurrentRange(short Attribute, out double Current_Value, ushort Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getCurrentRange(_handle, Attribute, out Current_Value, Channel) : PInvokePM100D.getCurrentRange(_handle, Attribute, out Current_Value);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// Current_Values is allocated by the caller and passed to the binding as is. Range_Count comes
	/// back from the same call alongside the filled array.
	/// </summary>
	public int getCurrentRanges(double[] Current_Values, out UInt16 Range_Count, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getCurrentRanges(_handle, Current_Values, out Range_Count, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("getCurrentRanges is not supported by PM100D_32.dll");
	}

	/// <summary>
	/// Only the channel is passed, with no target value, and the call exists only in the TLPM
	/// binding.
	/// </summary>
	public int setCurrentRangeSearch(UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setCurrentRangeSearch(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("setCurrentRangeSearch is not supported by PM100D_32.dll");
	}

	public int setCurrentRef(double Current_Reference_Value, UInt16 Channel)
	{
		// The reference value, the reference state and their getters form one group each for
		// current, energy, power and voltage. Only the state goes through the bool to UInt16
		// conversion.
		int result = isTLPMdriver ? PInvokeTLPM.setCurrentRef(_handle, Current_Reference_Value, Channel) : PInvokePM100D.setCurrentRef(_handle, Current_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int getCurrentRef(Int16 Attribute, out double Current_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getCurrentRef(_handle, Attribute, out Current_Reference_Value, Channel) : PInvokePM100D.getCurrentRef(_handle, Attribute, out Current_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int setCurrentRefState(bool Current_Reference_State, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setCurrentRefState(_handle, Convert.ToUInt16(Current_Reference_State), Channel) : PInvokePM100D.setCurrentRefState(_handle, Convert.ToUInt16(Current_Reference_State));
		TestForError(_handle, result);
		return result;
	}

	public int getCurrentRefState(out bool Current_Reference_State, UInt16 Channel)
	{
		UInt16 _Current_Reference_State;
		int result = isTLPMdriver ? PInvokeTLPM.getCurrentRefState(_handle, out _Current_Reference_State, Channel) : PInvokePM100D.getCurrentRefState(_handle, out _Current_Reference_State);
		Current_Reference_State = Convert.ToBoolean(_Current_Reference_State);
		TestForError(_handle, result);
		return result;
	}

	public int setEnergyAutoRange(bool Energy_Autorange_Mode, UInt16 Channel)
	{
		// Energy autorange is TLPM-only, while setEnergyRange, getEnergyRange and the energy
		// reference calls below work with both bindings.
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setEnergyAutoRange(_handle, Convert.ToUInt16(Energy_Autorange_Mode), Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("setEnergyAutoRange is not supported by PM100D_32.dll");
	}

	public int getEnergyAutorange(out bool Energy_Autorange_Mode, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			// The UInt16 temporary is declared inside the TLPM branch, because the other branch
			// throws and needs no value.
			UInt16 _Energy_Autorange_Mode;
			int result = PInvokeTLPM.getEnergyAutorange(_handle, out _Energy_Autorange_Mode, Channel);
			Energy_Autorange_Mode = Convert.ToBoolean(_Energy_Autorange_Mode);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("getEnergyAutorange is not supported by PM100D_32.dll");

	}

	public int setEnergyRange(double Energy_to_Measure, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setEnergyRange(_handle, Energy_to_Measure, Channel) : PInvokePM100D.setEnergyRange(_handle, Energy_to_Measure);
		TestForError(_handle, result);
		return result;
	}

	public int getEnergyRange(Int16 Attribute, out double Energy_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getEnergyRange(_handle, Attribute, out Energy_Value, Channel) : PInvokePM100D.getEnergyRange(_handle, Attribute, out Energy_Value);
		TestForError(_handle, result);
		return result;
	}

	public int setEnergyRef(double Energy_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setEnergyRef(_handle, Energy_Reference_Value, Channel) : PInvokePM100D.setEnergyRef(_handle, Energy_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int getEnergyRef(Int16 Attribute, out double Energy_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getEnergyRef(_handle, Attribute, out Energy_Reference_Value, Channel) : PInvokePM100D.getEnergyRef(_handle, Attribute, out Energy_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int setEnergyRefState(bool Energy_Reference_State, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setEnergyRefState(_handle, Convert.ToUInt16(Energy_Reference_State), Channel) : PInvokePM100D.setEnergyRefState(_handle, Convert.ToUInt16(Energy_Reference_State));
		TestForError(_handle, result);
		return result;
	}

	public int getEnergyRefState(out bool Energy_Reference_State, UInt16 Channel)
	{
		UInt16 _Energy_Reference_State;
		int result = isTLPMdriver ? PInvokeTLPM.getEnergyRefState(_handle, out _Energy_Reference_State, Channel) : PInvokePM100D.getEnergyRefState(_handle, out _Energy_Reference_State);
		Energy_Reference_State = Convert.ToBoolean(_Energy_Reference_State);
		TestForError(_handle, result);
		return result;
	}

	public int getFreqRange(out double Lower_Frequency, out double Upper_Frequency, UInt16 Channel)
	{

		// Both frequency bounds come back from one call through either binding. Only the TLPM
		// binding receives Channel.
		int result = isTLPMdriver ? PInvokeTLPM.getFreqRange(_handle, out Lower_Frequency, out Upper_Frequency, Channel) : PInvokePM100D.getFreqRange(_handle, out Lower_Frequency, out Upper_Frequency);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// Frequency mode is TLPM-only, and Frequency_Mode is forwarded as a raw UInt16 with no mapping
	/// to named values.
	/// </summary>
	public int setFreqMode(UInt16 Frequency_Mode, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setFreqMode(_handle, Frequency_Mode, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("setFreqMode is not supported by PM100D_32.dll");
	}

	public int getFreqMode(out UInt16 Frequency_Mode, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getFreqMode(_handle, out Frequency_Mode, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("getFreqMode is not supported by PM100D_32.dll");
	}

	public int setPowerAutoRange(bool Power_Autorange_Mode, UInt16 Channel)
	{
		// Power autorange, unlike energy autorange, is available through both bindings, with the
		// same bool to UInt16 conversion.
		int result = isTLPMdriver ? PInvokeTLPM.setPowerAutoRange(_handle, Convert.ToUInt16(Power_Autorange_Mode), Channel) : PInvokePM100D.setPowerAutoRange(_handle, Convert.ToUInt16(Power_Autorange_Mode));
		TestForError(_handle, result);
		return result;
	}

	public int getPowerAutorange(out bool Power_Autorange_Mode, UInt16 Channel)
	{
		UInt16 _Power_Autorange_Mode;
		int result = isTLPMdriver ? PInvokeTLPM.getPowerAutorange(_handle, out _Power_Autorange_Mode, Channel) : PInvokePM100D.getPowerAutorange(_handle, out _Power_Autorange_Mode);
		Power_Autorange_Mode = Convert.ToBoolean(_Power_Autorange_Mode);
		TestForError(_handle, result);
		return result;
	}

	public int setPowerRange(double Power_to_Measure, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setPowerRange(_handle, Power_to_Measure, Channel) : PInvokePM100D.setPowerRange(_handle, Power_to_Measure);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// The Attribute selector works here the same way as in the other range getters, and the result
	/// is written to Power_Value.
	/// </summary>
	public int getPowerRange(Int16 Attribute, out double Power_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getPowerRange(_handle, Attribute, out Power_Value, Channel) : PInvokePM100D.getPowerRange(_handle, Attribute, out Power_Value);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// As with the current and voltage versions, only the channel reaches the TLPM binding, and the
	/// PM100D path throws.
	/// </summary>
	public int setPowerRangeSearch(UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setPowerRangeSearch(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("setPowerRangeSearch is not supported by PM100D_32.dll");
	}

	public int setPowerRef(double Power_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setPowerRef(_handle, Power_Reference_Value, Channel) : PInvokePM100D.setPowerRef(_handle, Power_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int getPowerRef(Int16 Attribute, out double Power_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getPowerRef(_handle, Attribute, out Power_Reference_Value, Channel) : PInvokePM100D.getPowerRef(_handle, Attribute, out Power_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int setPowerRefState(bool Power_Reference_State, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setPowerRefState(_handle, Convert.ToUInt16(Power_Reference_State), Channel) : PInvokePM100D.setPowerRefState(_handle, Convert.ToUInt16(Power_Reference_State));
		TestForError(_handle, result);
		return result;
	}

	public int getPowerRefState(out bool Power_Reference_State, UInt16 Channel)
	{
		UInt16 _Power_Reference_State;
		int result = isTLPMdriver ? PInvokeTLPM.getPowerRefState(_handle, out _Power_Reference_State, Channel) : PInvokePM100D.getPowerRefState(_handle, out _Power_Reference_State);
		Power_Reference_State = Convert.ToBoolean(_Power_Reference_State);
		TestForError(_handle, result);
		return result;
	}

	public int setPowerUnit(Int16 Power_Unit, UInt16 Channel)
	{
		// Power_Unit is a raw Int16 passed through in both directions. getPowerUnit returns
		// whatever number the binding reports, without any mapping.
		int result = isTLPMdriver ? PInvokeTLPM.setPowerUnit(_handle, Power_Unit, Channel) : PInvokePM100D.setPowerUnit(_handle, Power_Unit);
		TestForError(_handle, result);
		return result;
	}

	public int getPowerUnit(out Int16 Power_Unit, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getPowerUnit(_handle, out Power_Unit, Channel) : PInvokePM100D.getPowerUnit(_handle, out Power_Unit);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// Serialnumber, CalibrationDate and Author are StringBuilders the native side writes into.
	/// With standard marshalling, each builder's Capacity sets the buffer size, so set it before
	/// the call. Index is forwarded as is.
	/// </summary>
	public int getPowerCalibrationPointsInformation(UInt16 Index, StringBuilder Serialnumber, StringBuilder CalibrationDate, out UInt16 Calibration_Points_Count, StringBuilder Author, out UInt16 Sensor_Position, UInt16 Channel)
	{

		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getPowerCalibrationPointsInformation(_handle, Index, Serialnumber, CalibrationDate, out Calibration_Points_Count, Author, out Sensor_Position, Channel);
			TestForError(_handle, result);
			return result;
		}
		
		throw new Exception("getPowerCalibrationPointsInformation is not supported by PM100D_32.dll");	
	}

	public int getPowerCalibrationPointsState(UInt16 Index, out bool State, UInt16 Channel)
	{

		if (isTLPMdriver)
		{
			UInt16 _State;
			// The state crosses as a UInt16 and becomes a bool, with any nonzero value reading as
			// true.
			int result = PInvokeTLPM.getPowerCalibrationPointsState(_handle, Index, out _State, Channel);
			State = Convert.ToBoolean(_State);
			TestForError(_handle, result);
			return result;
		}
		
		throw new Exception("getPowerCalibrationPointsState is not supported by PM100D_32.dll");
		
	}

	/// <summary>
	/// The bool State is sent as 1 or 0 for the calibration slot given by Index.
	/// </summary>
	public int setPowerCalibrationPointsState(UInt16 Index, bool State, UInt16 Channel)
	{

		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setPowerCalibrationPointsState(_handle, Index, Convert.ToUInt16(State), Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("setPowerCalibrationPointsState is not supported by PM100D_32.dll");      
	}

	/// <summary>
	/// Point_Counts and both caller-allocated arrays are forwarded without comparing their lengths.
	/// Keeping the arrays consistent with Point_Counts is up to the caller.
	/// </summary>
	public int getPowerCalibrationPoints(UInt16 Index, UInt16 Point_Counts, double[] Wavelengths, double[] Power_Correction_Factors, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getPowerCalibrationPoints(_handle, Index, Point_Counts, Wavelengths, Power_Correction_Factors, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("getPowerCalibrationPoints is not supported by PM100D_32.dll");
	}

	/// <summary>
	/// Besides the two arrays and Point_Counts, the write also sends an Author string and a
	/// Sensor_Position number. Both are forwarded untouched in a single TLPM call.
	/// </summary>
	public int setPowerCalibrationPoints(UInt16 Index, UInt16 Point_Counts, double[] Wavelengths, double[] Powers_Correction_Factors, string Author, UInt16 Sensor_Position, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setPowerCalibrationPoints(_handle, Index, Point_Counts, Wavelengths, Powers_Correction_Factors, Author, Sensor_Position, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("setPowerCalibrationPoints is not supported by PM100D_32.dll");
	}

	/// <summary>
	/// This is TLPM-only and takes nothing but the channel. Like every other TLPM-only call here,
	/// it throws on the PM100D path.
	/// </summary>
	public int reinitSensor(UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.reinitSensor(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("reinitSensor is not supported by PM100D_32.dll");
	}

	public int setVoltageAutoRange(bool Voltage_Autorange_Mode, UInt16 Channel)
	{
		// Voltage autorange and the voltage range, reference and reference-state calls mirror the
		// current versions and work with both bindings.
		int result = isTLPMdriver ? PInvokeTLPM.setVoltageAutoRange(_handle, Convert.ToUInt16(Voltage_Autorange_Mode), Channel) : PInvokePM100D.setVoltageAutoRange(_handle, Convert.ToUInt16(Voltage_Autorange_Mode));
		TestForError(_handle, result);
		return result;
	}

	public int getVoltageAutorange(out bool Voltage_Autorange_Mode, UInt16 Channel)
	{
		UInt16 _Voltage_Autorange_Mode;
		int result = isTLPMdriver ? PInvokeTLPM.getVoltageAutorange(_handle, out _Voltage_Autorange_Mode, Channel) : PInvokePM100D.getVoltageAutorange(_handle, out _Voltage_Autorange_Mode);
		Voltage_Autorange_Mode = Convert.ToBoolean(_Voltage_Autorange_Mode);
		TestForError(_handle, result);
		return result;
	}

	public int setVoltageRange(double Voltage_to_Measure, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setVoltageRange(_handle, Voltage_to_Measure, Channel) : PInvokePM100D.setVoltageRange(_handle, Voltage_to_Measure);
		TestForError(_handle, result);
		return result;
	}

	public int getVoltageRange(short Attribute, out double Voltage_Value, ushort Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getVoltageRange(_handle, Attribute, out Voltage_Value, Channel) : PInvokePM100D.getVoltageRange(_handle, Attribute, out Voltage_Value);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// This works like getCurrentRanges. The caller supplies the array, Range_Count comes back from
	/// the binding, and only the TLPM binding provides it.
	/// </summary>
	public int getVoltageRanges(double[] Voltage_Values, out ushort Range_Count, ushort Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getVoltageRanges(_handle, Voltage_Values, out Range_Count, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("getVoltageRanges is not supported by PM100D_32.dll");
	}

	public int setVoltageRangeSearch(UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setVoltageRangeSearch(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("setVoltageRangeSearch is not supported by PM100D_32.dll");
	}

	public int setVoltageRef(double Voltage_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setVoltageRef(_handle, Voltage_Reference_Value, Channel) : PInvokePM100D.setVoltageRef(_handle, Voltage_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int getVoltageRef(short Attribute, out double Voltage_Reference_Value, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getVoltageRef(_handle, Attribute, out Voltage_Reference_Value, Channel) : PInvokePM100D.getVoltageRef(_handle, Attribute, out Voltage_Reference_Value);
		TestForError(_handle, result);
		return result;
	}

	public int setVoltageRefState(bool Voltage_Reference_State, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.setVoltageRefState(_handle, Convert.ToUInt16(Voltage_Reference_State), Channel) : PInvokePM100D.setVoltageRefState(_handle, Convert.ToUInt16(Voltage_Reference_State));
		TestForError(_handle, result);
		return result;
	}

	public int getVoltageRefState(out bool Voltage_Reference_State, UInt16 Channel)
	{
		UInt16 _Voltage_Reference_State;
		int result = isTLPMdriver ? PInvokeTLPM.getVoltageRefState(_handle, out _Voltage_Reference_State, Channel) : PInvokePM100D.getVoltageRefState(_handle, out _Voltage_Reference_State);
		Voltage_Reference_State = Convert.ToBoolean(_Voltage_Reference_State);
		TestForError(_handle, result);
		return result;
	}

	public int setPeakThreshold(double Peak_Detector_Threshold, UInt16 Channel)
	{
		// The threshold setter and getter work with both bindings. The peak detector start, its
		// running check and the filter calls below are TLPM-only.
		int result = isTLPMdriver ? PInvokeTLPM.setPeakThreshold(_handle, Peak_Detector_Threshold, Channel) : PInvokePM100D.setPeakThreshold(_handle, Peak_Detector_Threshold); 
		TestForError(_handle, result);
		return result;
	}

	public int getPeakThreshold(Int16 Attribute, out double Peak_Detector_Threshold, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getPeakThreshold(_handle, Attribute, out Peak_Detector_Threshold, Channel) : PInvokePM100D.getPeakThreshold(_handle, Attribute, out Peak_Detector_Threshold);
		TestForError(_handle, result);
		return result;
	}

	public int startPeakDetector(UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.startPeakDetector(_handle, Channel);
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("startPeakDetector is not supported by PM100D_32.dll");
	}

	/// <summary>
	/// The UInt16 running flag is converted to bool, with any nonzero value reading as true, before
	/// the status check.
	/// </summary>
	public int isPeakDetectorRunning(out bool Is_Running, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			UInt16 _Is_Running;
			int result = PInvokeTLPM.isPeakDetectorRunning(_handle, out _Is_Running, Channel);
			Is_Running = Convert.ToBoolean(_Is_Running);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("isPeakDetectorRunning is not supported by PM100D_32.dll");
	}

	public int setPeakFilter(Int16 Filter, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setPeakFilter(_handle, Filter, Channel);
			// Here the status check goes through PInvokeTLPM.TestForError with the same handle and
			// result, rather than the TestForError that the other methods in this class call.
			PInvokeTLPM.TestForError(_handle, result);
			return result;
		}
		throw new Exception("setPeakFilter is not supported by PM100D_32.dll");
	}

	public int getPeakFilter(out Int16 Filter, UInt16 Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getPeakFilter(_handle, out Filter, Channel);
			// This uses the same PInvokeTLPM.TestForError check as setPeakFilter. The Filter value
			// is returned as the raw Int16 from the binding.
			PInvokeTLPM.TestForError(_handle, result);
			return result;
		}
		throw new Exception("getPeakFilter is not supported by PM100D_32.dll");
	}

	public int setExtNtcParameter(double R0_Coefficient, double Beta_Coefficient, UInt16 Channel)
	{
		// Both coefficients go to the binding in one call, and getExtNtcParameter returns them
		// together, chosen by one Attribute.
		int result = isTLPMdriver ? PInvokeTLPM.setExtNtcParameter(_handle, R0_Coefficient, Beta_Coefficient, Channel) : PInvokePM100D.setExtNtcParameter(_handle, R0_Coefficient, Beta_Coefficient); 
		TestForError(_handle, result);
		return result;
	}

	public int getExtNtcParameter(Int16 Attribute, out double R0_Coefficient, out double Beta_Coefficient, UInt16 Channel)
	{
		int result = isTLPMdriver ? PInvokeTLPM.getExtNtcParameter(_handle, Attribute, out R0_Coefficient, out Beta_Coefficient , Channel)  : PInvokePM100D.getExtNtcParameter(_handle, Attribute, out R0_Coefficient, out Beta_Coefficient);
		TestForError(_handle, result);
		return result;
	}

	/// <summary>
	/// The filter calls take no Channel parameter. Only the handle and the flag, converted to 1 or
	/// 0, reach the TLPM binding.
	/// </summary>
	public int setFilterPosition(bool Filter_Position)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setFilterPosition(_handle, Convert.ToUInt16(Filter_Position));
			TestForError(_handle, result);
			return result;
		}

		throw new Exception("setFilterPosition is not supported by PM100D_32.dll");
	}

	public int getFilterPosition(out bool Filter_Position)
	{
		if (isTLPMdriver)
		{
			UInt16 _Filter_Position;
			int result = PInvokeTLPM.getFilterPosition(_handle, out _Filter_Position);
			Filter_Position = Convert.ToBoolean(_Filter_Position);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("getFilterPosition is not supported by PM100D_32.dll");

	}

	/// <summary>
	/// The auto mode flag follows the same bool to UInt16 round trip as setFilterPosition and
	/// getFilterPosition.
	/// </summary>
	public int setFilterAutoMode(bool Filter_Auto_Position_Detection)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.setFilterAutoMode(_handle, Convert.ToUInt16(Filter_Auto_Position_Detection));
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("setFilterAutoMode is not supported by PM100D_32.dll");
	}

	public int getFilterAutoMode(out bool Filter_Auto_Position_Detection)
	{
		if (isTLPMdriver)
		{
			UInt16 _Filter_Auto_Position_Detection;
			int result = PInvokeTLPM.getFilterAutoMode(_handle, out _Filter_Auto_Position_Detection);
			Filter_Auto_Position_Detection = Convert.ToBoolean(_Filter_Auto_Position_Detection);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("getFilterAutoMode is not supported by PM100D_32.dll");

	}

	/// <summary>
	/// Both slope limits come back from one TLPM call for the given channel. As with the other
	/// TLPM-only calls, the PM100D path throws.
	/// </summary>
	public int getAnalogOutputSlopeRange(out double Min_Slope, out double Max_Slope, ushort Channel)
	{
		if (isTLPMdriver)
		{
			int result = PInvokeTLPM.getAnalogOutputSlopeRange(_handle, out Min_Slope, out Max_Slope, Channel);
			TestForError(_handle, result);
			return result;
		}
		throw new Exception("getAnalogOutputSlopeRange is not supported by PM100D_32.dll");
	}

}
}

/*
 * Forwards power meter settings, readings and calibration calls to one of two native function
 * sets. Each method checks the shared isTLPMdriver flag, which is set elsewhere in the class. When
 * the flag is true, the method calls PInvokeTLPM with _handle; otherwise it calls PInvokePM100D
 * with _handlePM100D. Operations that only PInvokeTLPM offers throw a plain Exception on the other
 * binding before any native call is made. After the native call, the integer status is passed to
 * an error check and then returned unchanged, and on/off values cross the boundary as UInt16 0 or
 * 1.
 */
using System;
using System.Text;

namespace Thorlabs.TLPM_32.Interop
{
    public partial class TLPM : IDisposable
    {
        /// <summary>
        /// Passes the reference value through unconverted to whichever binding isTLPMdriver
        /// selects, so any range checking of the value is left to the native side.
        /// </summary>
        public int setCurrentRef(double Current_Reference_Value)
        {
            // The zero start value is overwritten by the native status in both branches, so the
            // method returns the code the native call produced and never this default.
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setCurrentRef(_handle, Current_Reference_Value);
            else
                result = PInvokePM100D.setCurrentRef(_handlePM100D, Current_Reference_Value);
            // The status goes through TestForError before it is returned, so whatever that check
            // does with a failing code happens before the caller sees the integer.
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute is forwarded unchanged and chooses which stored reference value the native
        /// call writes into Current_Reference_Value; this wrapper does not interpret it.
        /// </summary>
        public int getCurrentRef(Int16 Attribute, out double Current_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getCurrentRef(_handle, Attribute, out Current_Reference_Value);
            else
                result = PInvokePM100D.getCurrentRef(_handlePM100D, Attribute, out Current_Reference_Value);
            // The out value has already been written by the native call at this point, so it is
            // filled in even when the returned status signals a failure.
            TestForError(result);
            return result;
        }

        public int setCurrentRefState(bool Current_Reference_State)
        {
            int result = 0;
            // Convert.ToUInt16 turns true into 1 and false into 0, which is how both bindings take
            // on/off states.
            if (isTLPMdriver)
                result = PInvokeTLPM.setCurrentRefState(_handle, Convert.ToUInt16(Current_Reference_State));
            else
                result = PInvokePM100D.setCurrentRefState(_handlePM100D, Convert.ToUInt16(Current_Reference_State));
            TestForError(result);
            return result;
        }

        public int getCurrentRefState(out bool Current_Reference_State)
        {
            // Holds the native UInt16 state because the native call writes a UInt16, not the bool
            // the caller receives.
            UInt16 State;
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getCurrentRefState(_handle, out State);
            else
                result = PInvokePM100D.getCurrentRefState(_handlePM100D, out State);
            // Convert.ToBoolean reads 0 as false and any nonzero value as true, so a native 1 or 2
            // both become true. This conversion runs before the status check, so the out flag is
            // assigned even when TestForError reacts to a failing code.
            Current_Reference_State = Convert.ToBoolean(State);
            TestForError(result);
            return result;
        }   

        /// <summary>
        /// Passes the expected energy value straight through; the native side decides how the range
        /// is chosen from it.
        /// </summary>
        public int setEnergyRange(double Energy_to_Measure)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setEnergyRange(_handle, Energy_to_Measure);
            else
                result = PInvokePM100D.setEnergyRange(_handlePM100D, Energy_to_Measure);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Follows the same query pattern as getCurrentRef: Attribute selects which energy range
        /// value is reported, and Energy_Value holds whatever the native call wrote.
        /// </summary>
        public int getEnergyRange(Int16 Attribute, out double Energy_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getEnergyRange(_handle, Attribute, out Energy_Value);
            else
                result = PInvokePM100D.getEnergyRange(_handlePM100D, Attribute, out Energy_Value);

            TestForError(result);
            return result;
        }

        /// <summary>
        /// Sets the energy reference value, which has no effect on readings by itself;
        /// setEnergyRefState below switches the reference on or off.
        /// </summary>
        public int setEnergyRef(double Energy_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setEnergyRef(_handle, Energy_Reference_Value);
            else
                result = PInvokePM100D.setEnergyRef(_handlePM100D, Energy_Reference_Value);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute is forwarded unchanged to select which stored energy reference value is
        /// returned.
        /// </summary>
        public int getEnergyRef(Int16 Attribute, out double Energy_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getEnergyRef(_handle, Attribute, out Energy_Reference_Value);
            else
                result = PInvokePM100D.getEnergyRef(_handlePM100D, Attribute, out Energy_Reference_Value);

            TestForError(result);
            return result;
        }

        public int setEnergyRefState(bool Energy_Reference_State)
        {
            int result = 0;
            // The bool is mapped to UInt16 1 or 0 before the call, as in the other state setters.
            if (isTLPMdriver)
                result = PInvokeTLPM.setEnergyRefState(_handle, Convert.ToUInt16(Energy_Reference_State));
            else
                result = PInvokePM100D.setEnergyRefState(_handlePM100D, Convert.ToUInt16(Energy_Reference_State));
            TestForError(result);
            return result;
        }

        public int getEnergyRefState(out bool Energy_Reference_State)
        {
            // Receives the raw UInt16 that is converted to the bool out parameter after the native
            // call.
            UInt16 State;
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getEnergyRefState(_handle, out State);
            else
                result = PInvokePM100D.getEnergyRefState(_handlePM100D,out State);
            // Any nonzero native value counts as enabled. The out flag is set before the status is
            // checked.
            Energy_Reference_State = Convert.ToBoolean(State);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// A single native call returns both bounds, so they come from one query rather than two
        /// separate reads.
        /// </summary>
        public int getFreqRange(out double Lower_Frequency, out double Upper_Frequency)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getFreqRange(_handle, out Lower_Frequency, out Upper_Frequency);
            else
                result = PInvokePM100D.getFreqRange(_handlePM100D, out Lower_Frequency, out Upper_Frequency);

            TestForError(result);
            return result;
        }

        /// <summary>
        /// Unlike most setters here, the PInvokePM100D path throws instead of calling native code.
        /// On that binding no status exists, and TestForError is never reached.
        /// </summary>
        public int setFreqMode(UInt16 Frequency_Mode)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setFreqMode(_handle, Frequency_Mode);
            else
                throw new Exception("setFreqMode is not supported by PM100D_32.dll");
            // Only reached on the PInvokeTLPM path, so the returned code is always the native
            // status from that call.
            TestForError(result);
            return result;
        }

        /// <summary>
        /// On the PInvokePM100D path the exception leaves Frequency_Mode unassigned. A normal
        /// return is possible only through the PInvokeTLPM branch.
        /// </summary>
        public int getFreqMode(out UInt16 Frequency_Mode)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getFreqMode(_handle, out Frequency_Mode);
            else
                throw new Exception("getFreqMode is not supported by PM100D_32.dll");
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Maps true to 1 and false to 0 for the native autorange switch.
        /// </summary>
        public int setPowerAutoRange(bool Power_Autorange_Mode)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setPowerAutoRange(_handle, Convert.ToUInt16(Power_Autorange_Mode));
            else
                result = PInvokePM100D.setPowerAutoRange(_handlePM100D, Convert.ToUInt16(Power_Autorange_Mode));

            TestForError(result);
            return result;
        }

        /// <summary>
        /// The native autorange state arrives as UInt16 and is reported as true for any nonzero
        /// value.
        /// </summary>
        public int getPowerAutorange(out bool Power_Autorange_Mode)
        {
            UInt16 State;
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getPowerAutorange(_handle, out State);
            else
                result = PInvokePM100D.getPowerAutorange(_handlePM100D, out State);
            // This conversion runs before the status check, so the out flag always holds the
            // converted native value, even on a failing call.
            Power_Autorange_Mode = Convert.ToBoolean(State);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Forwards the expected power unchanged; the native side chooses the range from it.
        /// </summary>
        public int setPowerRange(double Power_to_Measure)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setPowerRange(_handle, Power_to_Measure);
            else
                result = PInvokePM100D.setPowerRange(_handlePM100D, Power_to_Measure);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute selects which power range value is reported; the wrapper neither checks nor
        /// translates it.
        /// </summary>
        public int getPowerRange(Int16 Attribute, out double Power_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getPowerRange(_handle, Attribute, out Power_Value);
            else
                result = PInvokePM100D.getPowerRange(_handlePM100D, Attribute, out Power_Value);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Stores the power reference value; setPowerRefState controls whether it is in use.
        /// </summary>
        public int setPowerRef(double Power_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setPowerRef(_handle, Power_Reference_Value);
            else
                result = PInvokePM100D.setPowerRef(_handlePM100D, Power_Reference_Value);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute is passed through unchanged to pick which stored power reference value is
        /// read.
        /// </summary>
        public int getPowerRef(Int16 Attribute, out double Power_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getPowerRef(_handle, Attribute, out Power_Reference_Value);
            else
                result = PInvokePM100D.getPowerRef(_handlePM100D, Attribute, out Power_Reference_Value);
            TestForError(result);
            return result;
        }

        public int setPowerRefState(bool Power_Reference_State)
        {
            int result = 0;
            // The reference switch is sent as UInt16 1 for true and 0 for false.
            if (isTLPMdriver)
                result = PInvokeTLPM.setPowerRefState(_handle, Convert.ToUInt16(Power_Reference_State));
            else
                result = PInvokePM100D.setPowerRefState(_handlePM100D, Convert.ToUInt16(Power_Reference_State));
            TestForError(result);
            return result;
        }

        public int getPowerRefState(out bool Power_Reference_State)
        {
            // Holds the raw UInt16 state that becomes the bool out parameter.
            UInt16 State;
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getPowerRefState(_handle, out State);
            else
                result = PInvokePM100D.getPowerRefState(_handlePM100D, out State);
            // Nonzero means enabled. The conversion happens before TestForError sees the status.
            Power_Reference_State = Convert.ToBoolean(State);
            TestForError(result);
            return result;
        }


        /// <summary>
        /// Power_Unit is an Int16 code forwarded unchanged; its meaning is set by the native side,
        /// not here.
        /// </summary>
        public int setPowerUnit(Int16 Power_Unit)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setPowerUnit(_handle, Power_Unit);
            else
                result = PInvokePM100D.setPowerUnit(_handlePM100D, Power_Unit);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Returns the same Int16 unit code form that setPowerUnit accepts, with no translation in
        /// between.
        /// </summary>
        public int getPowerUnit(out Int16 Power_Unit)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getPowerUnit(_handle, out Power_Unit);
            else
                result = PInvokePM100D.getPowerUnit(_handlePM100D, out Power_Unit);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPowerCalibrationPointsInformation(
            UInt16 Index,
            StringBuilder Serialnumber,
            StringBuilder CalibrationDate,
            out UInt16 Calibration_Points_Count,
            StringBuilder Author,
            out UInt16 Sensor_Position)
        {
            // The guard runs before anything else, so on the PInvokePM100D binding the method
            // throws with no native call and no status check.
            if (isTLPMdriver == false)
                throw new Exception("getPowerCalibrationPointsInformation is not supported by PM100D_32.dll");
            int result = 0;
            // Serialnumber, CalibrationDate and Author are caller-owned StringBuilder buffers that
            // the native function writes into, so their capacity at call time bounds the text
            // returned. Index selects which calibration record is read, and the point count and
            // sensor position come back as out values.
            result = PInvokeTLPM.getPowerCalibrationPointsInformation(_handle, Index, Serialnumber, CalibrationDate, out Calibration_Points_Count, Author, out Sensor_Position);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPowerCalibrationPointsState(UInt16 Index, out bool State)
        {
            // Throws before any native call when isTLPMdriver is false.
            if (isTLPMdriver == false)
                throw new Exception("getPowerCalibrationPointsState is not supported by PM100D_32.dll");

            // Receives the native UInt16 state of the calibration points selected by Index.
            UInt16 pointState;
            int result = 0;
            result = PInvokeTLPM.getPowerCalibrationPointsState(_handle, Index, out pointState);
            // Any nonzero value reads as true, and the out flag is assigned before the status is
            // checked.
            State = Convert.ToBoolean(pointState);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setPowerCalibrationPointsState(UInt16 Index, bool State)
        {
            if (isTLPMdriver == false)
                throw new Exception("setPowerCalibrationPointsState is not supported by PM100D_32.dll");

            int result = 0;
            // Index picks the calibration record, and the bool is sent as UInt16 1 or 0.
            result = PInvokeTLPM.setPowerCalibrationPointsState(_handle, Index, Convert.ToUInt16(State));
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPowerCalibrationPoints(
            UInt16 Index,
            UInt16 Point_Counts,
            double[] Wavelengths,
            double[] Power_Correction_Factors)
        {
            if (isTLPMdriver == false)
                throw new Exception("getPowerCalibrationPoints is not supported by PM100D_32.dll");

            int result = 0;
            // The native call writes into Wavelengths and Power_Correction_Factors. Nothing here
            // compares their lengths with Point_Counts; the arrays are handed over as they are.
            result = PInvokeTLPM.getPowerCalibrationPoints(_handle, Index, Point_Counts, Wavelengths, Power_Correction_Factors);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setPowerCalibrationPoints(
            UInt16 Index,
            UInt16 Point_Counts,
            double[] Wavelengths,
            double[] Powers_Correction_Factors,
            string Author,
            UInt16 Sensor_Position)
        {
            if (isTLPMdriver == false)
                throw new Exception("setPowerCalibrationPoints is not supported by PM100D_32.dll");

            int result = 0;
            // Sends the wavelength and correction factor arrays together with Point_Counts, the
            // Author text and Sensor_Position in one native call for the record chosen by Index.
            // Array lengths are not checked against Point_Counts here.
            result = PInvokeTLPM.setPowerCalibrationPoints(_handle, Index, Point_Counts, Wavelengths, Powers_Correction_Factors, Author, Sensor_Position);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int reinitSensor()
        {
            // Throws before any native call when isTLPMdriver is false, so reinitialisation is
            // possible only through PInvokeTLPM.
            if (isTLPMdriver == false)
                throw new Exception("reinitSensor is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.reinitSensor(_handle);
            TestForError(result);
            return result;
        }

        public int setVoltageAutoRange(bool Voltage_Autorange_Mode)
        {
            int result = 0;
            // Maps the voltage autorange flag to UInt16 1 or 0 for either binding.
            if (isTLPMdriver)
                result = PInvokeTLPM.setVoltageAutoRange(_handle, Convert.ToUInt16(Voltage_Autorange_Mode));
            else
                result = PInvokePM100D.setVoltageAutoRange(_handlePM100D, Convert.ToUInt16(Voltage_Autorange_Mode));
            TestForError(result);
            return result;
        }

        public int getVoltageAutorange(out bool Voltage_Autorange_Mode)
        {
            // Holds the raw UInt16 that becomes the voltage autorange flag.
            UInt16 State;
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getVoltageAutorange(_handle, out State);
            else
                result = PInvokePM100D.getVoltageAutorange(_handlePM100D, out State);
            // Nonzero reads as true, and the flag is set before the status is checked.
            Voltage_Autorange_Mode = Convert.ToBoolean(State);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Forwards the expected voltage unchanged; the native side picks the range.
        /// </summary>
        public int setVoltageRange(double Voltage_to_Measure)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setVoltageRange(_handle, Voltage_to_Measure);
            else
                result = PInvokePM100D.setVoltageRange(_handlePM100D, Voltage_to_Measure);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute chooses which voltage range value is reported and is forwarded without checks.
        /// </summary>
        public int getVoltageRange(Int16 Attribute, out double Voltage_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getVoltageRange(_handle, Attribute, out Voltage_Value);
            else
                result = PInvokePM100D.getVoltageRange(_handlePM100D, Attribute, out Voltage_Value);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getVoltageRanges(double[] Voltage_Values, out UInt16 Range_Count)
        {
            // Throws on the PInvokePM100D binding before any native call.
            if (isTLPMdriver == false)
                throw new Exception("getVoltageRanges is not supported by PM100D_32.dll");

            int result = 0;
            // The native call fills Voltage_Values and reports through Range_Count how many ranges
            // it returned. Only the array is passed, not its length, so its size at the call
            // determines how many entries it can hold.
            result = PInvokeTLPM.getVoltageRanges(_handle, Voltage_Values, out Range_Count);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Stores the voltage reference value; setVoltageRefState turns its use on or off.
        /// </summary>
        public int setVoltageRef(double Voltage_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setVoltageRef(_handle, Voltage_Reference_Value);
            else
                result = PInvokePM100D.setVoltageRef(_handlePM100D, Voltage_Reference_Value);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute is passed through to pick which stored voltage reference value is read.
        /// </summary>
        public int getVoltageRef(Int16 Attribute, out double Voltage_Reference_Value)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getVoltageRef(_handle, Attribute, out Voltage_Reference_Value);
            else
                result = PInvokePM100D.getVoltageRef(_handlePM100D, Attribute, out Voltage_Reference_Value);
            TestForError(result);
            return result;
        }

        public int setVoltageRefState(bool Voltage_Reference_State)
        {
            int result = 0;
            // The switch is sent as UInt16 1 for true and 0 for false.
            if (isTLPMdriver)
                result = PInvokeTLPM.setVoltageRefState(_handle, Convert.ToUInt16(Voltage_Reference_State));
            else
                result = PInvokePM100D.setVoltageRefState(_handlePM100D, Convert.ToUInt16(Voltage_Reference_State));
            TestForError(result);
            return result;
        }

        public int getVoltageRefState(out bool Voltage_Reference_State)
        {
            // Receives the raw UInt16 voltage reference state.
            UInt16 State;
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getVoltageRefState(_handle, out State);
            else
                result = PInvokePM100D.getVoltageRefState(_handlePM100D, out State);
            // Nonzero means enabled, and the conversion precedes the status check.
            Voltage_Reference_State = Convert.ToBoolean(State);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Forwards the detector threshold unchanged to either binding.
        /// </summary>
        public int setPeakThreshold(double Peak_Detector_Threshold)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setPeakThreshold(_handle, Peak_Detector_Threshold);
            else
                result = PInvokePM100D.setPeakThreshold(_handlePM100D, Peak_Detector_Threshold);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute selects which threshold value the native call reports.
        /// </summary>
        public int getPeakThreshold(Int16 Attribute, out double Peak_Detector_Threshold)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getPeakThreshold(_handle, Attribute, out Peak_Detector_Threshold);
            else
                result = PInvokePM100D.getPeakThreshold(_handlePM100D, Attribute, out Peak_Detector_Threshold);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int startPeakDetector()
        {
            // Throws before any native call when isTLPMdriver is false.
            if (isTLPMdriver == false)
                throw new Exception("startPeakDetector is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.startPeakDetector(_handle);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int isPeakDetectorRunning(out bool Is_Running)
        {
            if (isTLPMdriver == false)
                throw new Exception("isPeakDetectorRunning is not supported by PM100D_32.dll");

            // Holds the native UInt16 running flag.
            UInt16 Running;
            int result = 0;
            result = PInvokeTLPM.isPeakDetectorRunning(_handle, out Running);
            // Any nonzero native value reads as running. Is_Running is set before the status is
            // checked.
            Is_Running = Convert.ToBoolean(Running);
            TestForError(result);
            return result;
        }

        public int setPeakFilter(Int16 Filter)
        {
            // Follows the same PInvokeTLPM-only guard as the methods marked unavailable, throwing
            // before any native call.
            if (isTLPMdriver == false)
                throw new Exception("setPeakFilter is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.setPeakFilter(_handle, Filter);
            // Checks the status with PInvokeTLPM.TestForError on _handle instead of the instance
            // TestForError(result) used by most methods. Because this point is reached only on the
            // PInvokeTLPM path, _handle is the handle that was just used.
            PInvokeTLPM.TestForError(_handle, result);
            return result;
        }

        public int getPeakFilter(out Int16 Filter)
        {
            // Throws on the PInvokePM100D binding, so the filter value can be read only through
            // PInvokeTLPM.
            if (isTLPMdriver == false)
                throw new Exception("getPeakFilter is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.getPeakFilter(_handle, out Filter);
            // Like setPeakFilter, checks the status with PInvokeTLPM.TestForError on _handle
            // rather than the instance TestForError.
            PInvokeTLPM.TestForError(_handle, result);
            return result;
        }

        /// <summary>
        /// Sends both coefficients in one native call, so they are set together rather than one at
        /// a time.
        /// </summary>
        public int setExtNtcParameter(double R0_Coefficient, double Beta_Coefficient)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.setExtNtcParameter(_handle, R0_Coefficient, Beta_Coefficient);
            else
                result = PInvokePM100D.setExtNtcParameter(_handlePM100D,R0_Coefficient,Beta_Coefficient);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Attribute selects which coefficient pair is reported, and both values come back from a
        /// single call.
        /// </summary>
        public int getExtNtcParameter(Int16 Attribute, out double R0_Coefficient, out double Beta_Coefficient)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.getExtNtcParameter(_handle, Attribute, out R0_Coefficient, out Beta_Coefficient);
            else
                result = PInvokePM100D.getExtNtcParameter(_handlePM100D, Attribute, out R0_Coefficient, out Beta_Coefficient);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setFilterPosition(bool Filter_Position)
        {
            // The filter position is a two-state value sent as UInt16 1 for true and 0 for false.
            if (isTLPMdriver == false)
                throw new Exception("setFilterPosition is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.setFilterPosition(_handle, Convert.ToUInt16(Filter_Position));
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getFilterPosition(out bool Filter_Position)
        {
            if (isTLPMdriver == false)
                throw new Exception("getFilterPosition is not supported by PM100D_32.dll");

            // Holds the raw UInt16 position before it is converted to bool.
            UInt16 position;
            int result = 0;
            result = PInvokeTLPM.getFilterPosition(_handle, out position);
            // Nonzero reads as true, and the out value is set before the status check.
            Filter_Position = Convert.ToBoolean(position);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setFilterAutoMode(bool Filter_Auto_Position_Detection)
        {
            if (isTLPMdriver == false)
                throw new Exception("setFilterAutoMode is not supported by PM100D_32.dll");

            int result = 0;
            // The auto-detection switch is sent as UInt16 1 or 0.
            result = PInvokeTLPM.setFilterAutoMode(_handle, Convert.ToUInt16(Filter_Auto_Position_Detection));
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getFilterAutoMode(out bool Filter_Auto_Position_Detection)
        {
            if (isTLPMdriver == false)
                throw new Exception("getFilterAutoMode is not supported by PM100D_32.dll");

            UInt16 positionDetection;
            int result = 0;
            result = PInvokeTLPM.getFilterAutoMode(_handle, out positionDetection);
            // Any nonzero native value means auto-detection is reported as on.
            Filter_Auto_Position_Detection = Convert.ToBoolean(positionDetection);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getAnalogOutputSlopeRange(out double Min_Slope, out double Max_Slope)
        {
            // Throws before any native call when isTLPMdriver is false.
            if (isTLPMdriver == false)
                throw new Exception("getAnalogOutputSlopeRange is not supported by PM100D_32.dll");

            int result = 0;
            // Both slope bounds come from one native query.
            result = PInvokeTLPM.getAnalogOutputSlopeRange(_handle, out Min_Slope, out Max_Slope);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setAnalogOutputSlope(double Slope)
        {
            if (isTLPMdriver == false)
                throw new Exception("setAnalogOutputSlope is not supported by PM100D_32.dll");

            int result = 0;
            // Forwards the slope unchanged; whether it lies within the range from
            // getAnalogOutputSlopeRange is left to the native side.
            result = PInvokeTLPM.setAnalogOutputSlope(_handle, Slope);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getAnalogOutputSlope(Int16 Attribute, out double Slope)
        {
            if (isTLPMdriver == false)
                throw new Exception("getAnalogOutputSlope is not supported by PM100D_32.dll");

            int result = 0;
            // Attribute selects which slope value is reported.
            result = PInvokeTLPM.getAnalogOutputSlope(_handle, Attribute, out Slope);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getAnalogOutputVoltageRange(out double Min_Voltage, out double Max_Voltage)
        {
            if (isTLPMdriver == false)
                throw new Exception("getAnalogOutputVoltageRange is not supported by PM100D_32.dll");

            int result = 0;
            // Both voltage bounds are returned by a single native call.
            result = PInvokeTLPM.getAnalogOutputVoltageRange(_handle, out Min_Voltage, out Max_Voltage);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getAnalogOutputVoltage(Int16 Attribute, out double Voltage)
        {
            if (isTLPMdriver == false)
                throw new Exception("getAnalogOutputVoltage is not supported by PM100D_32.dll");

            int result = 0;
            // Attribute is forwarded unchanged to choose which output voltage value is read.
            result = PInvokeTLPM.getAnalogOutputVoltage(_handle, Attribute, out Voltage);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getAnalogOutputHub(out double Voltage)
        {
            if (isTLPMdriver == false)
                throw new Exception("getAnalogOutputHub is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.getAnalogOutputHub(_handle, out Voltage);
            // Checks the status with PInvokeTLPM.TestForError on _handle directly, the same form
            // used by the peak filter methods.
            PInvokeTLPM.TestForError(_handle, result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setAnalogOutputHub(double Voltage)
        {
            if (isTLPMdriver == false)
                throw new Exception("setAnalogOutputHub is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.setAnalogOutputHub(_handle, Voltage);
            // Uses the same direct PInvokeTLPM.TestForError check on _handle as
            // getAnalogOutputHub.
            PInvokeTLPM.TestForError(_handle, result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPositionAnalogOutputSlopeRange(out double Min_Slope, out double Max_Slope)
        {
            if (isTLPMdriver == false)
                throw new Exception("getPositionAnalogOutputSlopeRange is not supported by PM100D_32.dll");

            int result = 0;
            // Returns both slope bounds for the position output in one call.
            result = PInvokeTLPM.getPositionAnalogOutputSlopeRange(_handle, out Min_Slope, out Max_Slope);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setPositionAnalogOutputSlope(double Slope)
        {
            if (isTLPMdriver == false)
                throw new Exception("setPositionAnalogOutputSlope is not supported by PM100D_32.dll");

            int result = 0;
            // Forwards the position output slope unchanged to the native side.
            result = PInvokeTLPM.setPositionAnalogOutputSlope(_handle, Slope);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPositionAnalogOutputSlope(Int16 Attribute, out double Slope)
        {
            if (isTLPMdriver == false)
                throw new Exception("getPositionAnalogOutputSlope is not supported by PM100D_32.dll");

            int result = 0;
            // Attribute selects which position output slope value is reported.
            result = PInvokeTLPM.getPositionAnalogOutputSlope(_handle, Attribute, out Slope);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPositionAnalogOutputVoltageRange(out double Min_Voltage, out double Max_Voltage)
        {
            if (isTLPMdriver == false)
                throw new Exception("getPositionAnalogOutputVoltageRange is not supported by PM100D_32.dll");

            int result = 0;
            // Both bounds of the position output voltage come from one native query.
            result = PInvokeTLPM.getPositionAnalogOutputVoltageRange(_handle, out Min_Voltage, out Max_Voltage);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getPositionAnalogOutputVoltage(Int16 Attribute, out double VoltageX, out double VoltageY)
        {
            if (isTLPMdriver == false)
                throw new Exception("getPositionAnalogOutputVoltage is not supported by PM100D_32.dll");

            int result = 0;
            // Returns the X and Y voltages together from a single call, for the value chosen by
            // Attribute.
            result = PInvokeTLPM.getPositionAnalogOutputVoltage(_handle, Attribute, out VoltageX, out VoltageY);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getMeasPinMode(out bool State)
        {
            if (isTLPMdriver == false)
                throw new Exception("getMeasPinMode is not supported by PM100D_32.dll");

            // Receives the native UInt16 pin mode.
            UInt16 mode;
            int result = 0;
            result = PInvokeTLPM.getMeasPinMode(_handle, out mode);
            // The mode is reduced to a bool, so any nonzero native mode reads as true. It is
            // converted before the status check.
            State = Convert.ToBoolean(mode);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getMeasPinPowerLevel(out double Level)
        {
            if (isTLPMdriver == false)
                throw new Exception("getMeasPinPowerLevel is not supported by PM100D_32.dll");

            int result = 0;
            // Reads the power level for the pin as a double straight from the native call.
            result = PInvokeTLPM.getMeasPinPowerLevel(_handle, out Level);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setMeasPinPowerLevel(double Level)
        {
            if (isTLPMdriver == false)
                throw new Exception("setMeasPinPowerLevel is not supported by PM100D_32.dll");

            int result = 0;
            // Forwards the power level unchanged; no bounds are checked here.
            result = PInvokeTLPM.setMeasPinPowerLevel(_handle, Level);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int getMeasPinEnergyLevel(out double Level)
        {
            if (isTLPMdriver == false)
                throw new Exception("getMeasPinEnergyLevel is not supported by PM100D_32.dll");

            int result = 0;
            // Reads the energy level for the pin directly from the native call.
            result = PInvokeTLPM.getMeasPinEnergyLevel(_handle, out Level);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setMeasPinEnergyLevel(double Level)
        {
            if (isTLPMdriver == false)
                throw new Exception("setMeasPinEnergyLevel is not supported by PM100D_32.dll");

            int result = 0;
            // Forwards the energy level unchanged to the native side.
            result = PInvokeTLPM.setMeasPinEnergyLevel(_handle, Level);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setNegativePulseWidth(double Pulse_Duration)
        {
            if (isTLPMdriver == false)
                throw new Exception("setNegativePulseWidth is not supported by PM100D_32.dll");

            int result = 0;
            // Passes the duration through unchanged; its unit and limits are defined by the native
            // function.
            result = PInvokeTLPM.setNegativePulseWidth(_handle, Pulse_Duration);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setPositivePulseWidth(double Pulse_Duration)
        {
            if (isTLPMdriver == false)
                throw new Exception("setPositivePulseWidth is not supported by PM100D_32.dll");

            int result = 0;
            // Passes the positive pulse duration through unchanged.
            result = PInvokeTLPM.setPositivePulseWidth(_handle, Pulse_Duration);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setNegativeDutyCycle(double Duty_Cycle)
        {
            if (isTLPMdriver == false)
                throw new Exception("setNegativeDutyCycle is not supported by PM100D_32.dll");

            int result = 0;
            // Forwards the duty cycle value without scaling or range checks.
            result = PInvokeTLPM.setNegativeDutyCycle(_handle, Duty_Cycle);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int setPositiveDutyCycle(double Duty_Cycle)
        {
            if (isTLPMdriver == false)
                throw new Exception("setPositiveDutyCycle is not supported by PM100D_32.dll");

            int result = 0;
            // Forwards the positive duty cycle value unchanged.
            result = PInvokeTLPM.setPositiveDutyCycle(_handle, Duty_Cycle);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Each measurement method below takes one reading per call from the selected binding. The
        /// out value is written by the native call before the status is checked.
        /// </summary>
        public int measCurrent(out double Current)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measCurrent(_handle, out Current);
            else
                result = PInvokePM100D.measCurrent(_handlePM100D, out Current);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Reads a single voltage value through whichever binding isTLPMdriver selects.
        /// </summary>
        public int measVoltage(out double Voltage)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measVoltage(_handle, out Voltage);
            else
                result = PInvokePM100D.measVoltage(_handlePM100D, out Voltage);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Returns one power reading; its unit follows what setPowerUnit configured on the native
        /// side.
        /// </summary>
        public int measPower(out double Power)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measPower(_handle, out Power);
            else
                result = PInvokePM100D.measPower(_handlePM100D, out Power);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Returns one energy reading from the selected binding.
        /// </summary>
        public int measEnergy(out double Energy)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measEnergy(_handle, out Energy);
            else
                result = PInvokePM100D.measEnergy(_handlePM100D, out Energy);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Returns one power density reading, with any conversion done natively.
        /// </summary>
        public int measPowerDens(out double Power_Density)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measPowerDens(_handle, out Power_Density);
            else
                result = PInvokePM100D.measPowerDens(_handlePM100D, out Power_Density);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Returns one energy density reading from the selected binding.
        /// </summary>
        public int measEnergyDens(out double Energy_Density)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measEnergyDens(_handle, out Energy_Density);
            else
                result = PInvokePM100D.measEnergyDens(_handlePM100D, out Energy_Density);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Reads the measured frequency as one value; getFreqRange reports the bounds separately.
        /// </summary>
        public int measFreq(out double Frequency)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measFreq(_handle, out Frequency);
            else
                result = PInvokePM100D.measFreq(_handlePM100D, out Frequency);

            TestForError(result);
            return result;
        }

        /// <summary>
        /// Reads auxiliary input 0 as a voltage through either binding.
        /// </summary>
        public int measAuxAD0(out double Voltage)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measAuxAD0(_handle, out Voltage);
            else
                result = PInvokePM100D.measAuxAD0(_handlePM100D, out Voltage);

            TestForError(result);
            return result;
        }

        /// <summary>
        /// Reads auxiliary input 1 as a voltage, mirroring measAuxAD0.
        /// </summary>
        public int measAuxAD1(out double Voltage)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measAuxAD1(_handle, out Voltage);
            else
                result = PInvokePM100D.measAuxAD1(_handlePM100D, out Voltage);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int measHeadTemperature(out double Temperature)
        {
            // Throws before any native call when isTLPMdriver is false, so head temperature is
            // available only through PInvokeTLPM.
            if (isTLPMdriver == false)
                throw new Exception("measHeadTemperature is not supported by PM100D_32.dll");

            int result = 0;
            result = PInvokeTLPM.measHeadTemperature(_handle, out Temperature);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Supported by both bindings, so it dispatches rather than throwing.
        /// </summary>
        public int measEmmHumidity(out double Humidity)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measEmmHumidity(_handle, out Humidity);
            else
                result = PInvokePM100D.measEmmHumidity(_handlePM100D, out Humidity);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Reads one temperature value through whichever binding is active.
        /// </summary>
        public int measEmmTemperature(out double Temperature)
        {
            int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measEmmTemperature(_handle, out Temperature);
            else
                result = PInvokePM100D.measEmmTemperature(_handlePM100D, out Temperature);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Reads the temperature derived natively from the external NTC; the coefficients come from
        /// setExtNtcParameter on the native side.
        /// </summary>
        public int measExtNtcTemperature(out double Temperature)
        {int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measExtNtcTemperature(_handle, out Temperature);
            else
                result = PInvokePM100D.measExtNtcTemperature(_handlePM100D, out Temperature);
            TestForError(result);
            return result;
        }

        /// <summary>
        /// Returns the raw NTC resistance reading from either binding.
        /// </summary>
        public int measExtNtcResistance(out double Resistance)
        { int result = 0;
            if (isTLPMdriver)
                result = PInvokeTLPM.measExtNtcResistance(_handle, out Resistance);
            else
                result = PInvokePM100D.measExtNtcResistance(_handlePM100D, out Resistance);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int meas4QPositions(out double xPosition, out double yPosition)
        {
            // Throws on the PInvokePM100D binding before any native call.
            if (isTLPMdriver == false)
                throw new Exception("meas4QPositions is not supported by PM100D_32.dll");

            int result = 0;
            // Both coordinates come from one native call, so they belong to the same reading.
            result = PInvokeTLPM.meas4QPositions(_handle, out xPosition, out yPosition);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int meas4QVoltages(out double voltage1, out double voltage2, out double voltage3, out double voltage4)
        {
            if (isTLPMdriver == false)
                throw new Exception("meas4QVoltages is not supported by PM100D_32.dll");

            int result = 0;
            // All four voltages are returned together from a single native call.
            result = PInvokeTLPM.meas4QVoltages(_handle, out voltage1, out voltage2, out voltage3, out voltage4);
            TestForError(result);
            return result;
        }

        //This method is not available in PM100D_32.dll.
        public int measNegPulseWidth(out double Negative_Pulse_Width)
        {
            // Throws before any native call when isTLPMdriver is false.
            if (isTLPMdriver == false)
                throw new Exception("measNegPulseWidth is not supported by PM100D_32.dll");

            int result = 0;
            // Reads the negative pulse width as one value from PInvokeTLPM.
            result = PInvokeTLPM.measNegPulseWidth(_handle, out Negative_Pulse_Width);
            TestForError(result);
            return result;
        }
    }
}

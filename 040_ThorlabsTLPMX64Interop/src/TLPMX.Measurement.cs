using System;
using System.Text;

namespace Thorlabs.TLPMX_32.Interop
{
	/// <summary>
	/// .NET wrapper class for NET_TLPM.dll
	/// </summary>
	public partial class TLPMX : IDisposable
	{
        #region TLPM specific functions


        /// <summary>
        /// Sets the output slope for an analog voltage output
        /// </summary>
        /// <param name="Slope">Slope of output scale</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setAnalogOutputSlope(double Slope, UInt16 Channel)
        {
            // Checked before any native call, so with the older driver loaded the device is never
            // touched and the caller gets an exception instead of a status code.
            if (!isTLPMdriver) throw new Exception("setAnalogOutputSlope is not supported by PM100D_32.dll");

            int ret;

			// Slope is passed through unvalidated; range limits are left to the driver and show up
			// only as an error status.
			ret = PInvokeTLPM.setAnalogOutputSlope(_handle, Slope, Channel);

			// Every wrapper checks the status right after the native call and still returns the
			// raw code, so callers that catch nothing receive it unchanged.
			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output slope for an analog voltage output
        /// </summary>
        /// <param name="Attribute">Selects desired attribute</param>							       
        /// <param name="Slope">Slope of output scale</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getAnalogOutputSlope(Int16 Attribute, out double Slope, UInt16 Channel)
        {
            // Attribute selects which value the driver reports; it is forwarded as given.
            if (!isTLPMdriver) throw new Exception("getAnalogOutputSlope is not supported by PM100D_32.dll");

            int ret;

			// Slope is assigned by the native call itself, so it is set whether or not the status
			// indicates an error.
			ret = PInvokeTLPM.getAnalogOutputSlope(_handle, Attribute, out Slope, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output voltage range for an analog voltage output
        /// </summary>
        /// <param name="Min_Voltage">Minimum output voltage</param>							       
        /// <param name="Max_Voltage">Maximum output voltage</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getAnalogOutputVoltageRange(out double Min_Voltage, out double Max_Voltage, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputVoltageRange is not supported by PM100D_32.dll");

            int ret;

			// Both limits are written by the driver in one call, so they describe the same channel
			// state.
			ret = PInvokeTLPM.getAnalogOutputVoltageRange(_handle, out Min_Voltage, out Max_Voltage, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output voltage for an analog voltage output
        /// </summary>
        /// <param name="Attribute">Selects desired attribute</param>							       
        /// <param name="Voltage">Ouput voltage</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getAnalogOutputVoltage(Int16 Attribute, out double Voltage, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputVoltage is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.getAnalogOutputVoltage(_handle, Attribute, out Voltage, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output configuration
        /// </summary>
        /// <param name="Voltage_Range_Index">Desired output voltage range setting</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getAnalogOutputConfig(out Int16 Voltage_Range_Index, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputConfig is not supported by PM100D_32.dll");

            int ret;

            // Voltage_Range_Index is an index into the driver's range settings, not a voltage.
            ret = PInvokeTLPM.getAnalogOutputConfig(_handle, out Voltage_Range_Index, Channel);

			// This group checks errors through PInvokeTLPM.TestForError rather than the class's
			// own TestForError.
			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Sets the output configuration
        /// </summary>
        /// <param name="Voltage_Range_Index">Desired output voltage range setting</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setAnalogOutputConfig(Int16 Voltage_Range_Index, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("setAnalogOutputConfig is not supported by PM100D_32.dll");

            int ret;

            // The index is forwarded as given; an unsupported index surfaces only through the
            // status check.
            ret = PInvokeTLPM.setAnalogOutputConfig(_handle, Voltage_Range_Index, Channel);

			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Configures the logarithmic output
        /// </summary>
        /// <param name="Maximum">Set maximum reference</param>							       
        /// <param name="Dynamic_Range">Set dynamic range</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setAnalogLogConf(double Maximum, double Dynamic_Range, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("setAnalogLogConf is not supported by PM100D_32.dll");

            int ret;

			// Maximum and Dynamic_Range are set together in one native call so the log output
			// never sees one without the other.
			ret = PInvokeTLPM.setAnalogLogConf(_handle, Maximum, Dynamic_Range, Channel);

			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Queries the logarithmic output configuration
        /// </summary>
        /// <param name="Maximum">Query maximum reference</param>							       
        /// <param name="Dynamic_Range">Query dynamic range</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getAnalogLogConf(out double Maximum, out double Dynamic_Range, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogLogConf is not supported by PM100D_32.dll");

            int ret;

			// Both log output values come back from a single native query.
			ret = PInvokeTLPM.getAnalogLogConf(_handle, out Maximum, out Dynamic_Range, Channel);

			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Returns the name of the current Routing Strategy for the Power Routing
        /// </summary>
        /// <param name="Route_Name">Name of the current Power Routing Strategy</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getAnalogOutputRoute(StringBuilder Route_Name, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getAnalogOutputRoute is not supported by PM100D_32.dll");

            int ret;

			// The driver writes the route name into Route_Name, so the caller must give it enough
			// capacity before the call; the wrapper does not set or check it.
			ret = PInvokeTLPM.getAnalogOutputRoute(_handle, Route_Name, Channel);

			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Sets the strategy for power routing
        /// </summary>
        /// <param name="Route_Strategy">Routing strategy</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setAnalogOutputRoute(UInt16 Route_Strategy, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("setAnalogOutputRoute is not supported by PM100D_32.dll");

            int ret;

			// Route_Strategy is forwarded as a raw number; its meaning comes from the driver.
			ret = PInvokeTLPM.setAnalogOutputRoute(_handle, Route_Strategy, Channel);

			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Returns the minimum and the maximum programmable range for the output slope of the Driver's X Y Position Output
        /// </summary>
        /// <param name="Min_Slope">Minimum possible slope value</param>							       
        /// <param name="Max_Slope">Maximum possible slope value</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPositionAnalogOutputSlopeRange(out double Min_Slope, out double Max_Slope, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputSlopeRange is not supported by PM100D_32.dll");

            int ret;

			// Query this range before setPositionAnalogOutputSlope, since out-of-range slopes are
			// only rejected by the driver.
			ret = PInvokeTLPM.getPositionAnalogOutputSlopeRange(_handle, out Min_Slope, out Max_Slope, Channel);

			TestForError(_handle, ret);

            return ret;
        }



        /// <summary>
        /// Sets the output slope for the X Y position analog output
        /// </summary>
        /// <param name="Slope">Slope of output scale</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setPositionAnalogOutputSlope(double Slope, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("setPositionAnalogOutputSlope is not supported by PM100D_32.dll");

            int ret;

			// No range check here; use getPositionAnalogOutputSlopeRange to find the accepted
			// bounds.
			ret = PInvokeTLPM.setPositionAnalogOutputSlope(_handle, Slope, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output slope for the X Y position analog output
        /// </summary>
        /// <param name="Attribute">Selects desired attribute</param>							       
        /// <param name="Slope">Slope of output scale</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPositionAnalogOutputSlope(Int16 Attribute, out double Slope, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputSlope is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.getPositionAnalogOutputSlope(_handle, Attribute, out Slope, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output voltage range for the X Y position analog output
        /// </summary>
        /// <param name="Min_Voltage">Minimum output voltage</param>							       
        /// <param name="Max_Voltage">Maximum output voltage</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPositionAnalogOutputVoltageRange(out double Min_Voltage, out double Max_Voltage, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputVoltageRange is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.getPositionAnalogOutputVoltageRange(_handle, out Min_Voltage, out Max_Voltage, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets the output voltages for the X Y position analog output
        /// </summary>
        /// <param name="Attribute">Selects desired attribute</param>							       
        /// <param name="Voltage_X">X voltage value</param>							       
        /// <param name="Voltage_Y">Y voltage value</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPositionAnalogOutputVoltage(Int16 Attribute, out double Voltage_X, out double Voltage_Y, UInt16 Channel)
        {            
            if (!isTLPMdriver) throw new Exception("getPositionAnalogOutputVoltage is not supported by PM100D_32.dll");

            int ret;

			// X and Y voltages come from one native call, so they belong to the same reading.
			ret = PInvokeTLPM.getPositionAnalogOutputVoltage(_handle, Attribute, out Voltage_X, out Voltage_Y, Channel);
			
			TestForError(_handle, ret);
            
            return ret;
        }

        /// <summary>
        /// Returns the current status for the pass fail result
        /// </summary>
        /// <param name="State">Pass/Fail Result state</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPassFailState(out bool State, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getPassFailState is not supported by PM100D_32.dll");

            UInt16 stateint;
			int ret = PInvokeTLPM.getPassFailState(_handle, out stateint, Channel);
			// Convert the native flag before the status check so the out parameter is already set
			// if TestForError throws; any nonzero value becomes true and only 0 becomes false.
			State = Convert.ToBoolean(stateint);

            TestForError(_handle, ret);
            
            return ret;
        }


        /// <summary>
        /// Gets The Pass/Fail Window
        /// </summary>
        /// <param name="Lower_Power_Limit">Lower power limit in Watt</param>							       
        /// <param name="Upper_Power_Limit">Upper power limit in Watt</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPassFailPowerWindow(out double Lower_Power_Limit, out double Upper_Power_Limit, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getPassFailPowerWindow is not supported by PM100D_32.dll");

            int ret;

			// Both limits are in watts and come back from one query.
			ret = PInvokeTLPM.getPassFailPowerWindow(_handle, out Lower_Power_Limit, out Upper_Power_Limit, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Sets The Pass/Fail Window
        /// </summary>
        /// <param name="Lower_Power_Limit">Lower power limit in Watt</param>							       
        /// <param name="Upper_Power_Limit">Upper power limit in Watt</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setPassFailPowerWindow(double Lower_Power_Limit, double Upper_Power_Limit, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("setPassFailPowerWindow is not supported by PM100D_32.dll");

            int ret;

			// The window is sent as one pair; the lower and upper limits are not compared or
			// swapped here.
			ret = PInvokeTLPM.setPassFailPowerWindow(_handle, Lower_Power_Limit, Upper_Power_Limit, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }                   

        
        /// <summary>
        /// Gets The Pass/Fail Window
        /// </summary>
        /// <param name="Lower_Energy_Limit">Lower energy limit in Joul</param>							       
        /// <param name="Upper_Energy_Limit">Upper energy limit in Joul</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int getPassFailEnergyWindow(out double Lower_Energy_Limit, out double Upper_Energy_Limit, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getPassFailEnergyWindow is not supported by PM100D_32.dll");

            int ret;

			// Both limits are in joules and come back from one query.
			ret = PInvokeTLPM.getPassFailEnergyWindow(_handle, out Lower_Energy_Limit, out Upper_Energy_Limit, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Sets The Pass/Fail Window
        /// </summary>
        /// <param name="Lower_Energy_Limit">Lower energy limit in Joul</param>							       
        /// <param name="Upper_Energy_Limit">Upper energy limit in Joul</param>							       
        /// <param name="Channel">Channel to be set</param>							       
        public int setPassFailEnergyWindow(double Lower_Energy_Limit, double Upper_Energy_Limit, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("setPassFailEnergyWindow is not supported by PM100D_32.dll");

            int ret;

			// The window is sent as one pair; the order of the limits is not checked here.
			ret = PInvokeTLPM.setPassFailEnergyWindow(_handle, Lower_Energy_Limit, Upper_Energy_Limit, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the current on the photodiode and returns the result. 
        /// </summary>
        /// <param name="Current">The sensor current in A</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measCurrent(out double Current, UInt16 Channel)
        {
            int ret;

            // The older driver has no channel parameter, so on that path Channel is ignored and
            // the reading comes from whatever input that driver measures.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measCurrent(_handle, out Current, Channel);
            else
                ret = PInvokePM100D.measCurrent(_handle, out Current);

            TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Measures the voltage on the photodiode and returns the result. 
        /// </summary>
        /// <param name="Voltage">Voltage of sensor in V</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measVoltage(out double Voltage, UInt16 Channel)
        {
            int ret;

            // On the older driver Channel is not passed on, so every channel value gives the same
            // reading.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measVoltage(_handle, out Voltage, Channel);
            else
                ret = PInvokePM100D.measVoltage(_handle, out Voltage);

            TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Measures the power and returns the result. 
        /// </summary>
        /// <param name="Power">The measured power in W</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measPower(out double Power, UInt16 Channel)
        {
            int ret;

            // Channel reaches the native call only with the TLPM driver; with the older driver the
            // argument has no effect.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measPower(_handle, out Power, Channel);
            else
                ret = PInvokePM100D.measPower(_handle, out Power);

            TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Measures the energy and returns the result. 
        /// </summary>
        /// <param name="Energy">The measured energy in Joule</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measEnergy(out double Energy, UInt16 Channel)
        {
            int ret;

            // As with the other single readings, Channel is dropped when the older driver is
            // loaded.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measEnergy(_handle, out Energy, Channel);
            else
                ret = PInvokePM100D.measEnergy(_handle, out Energy);

            TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Measures the power density and returns the result. 
        /// </summary>
        /// <param name="Power_Density">The measured power density in W/m^²</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measPowerDens(out double Power_Density, UInt16 Channel)
        {
            int ret;

            // Channel is only forwarded to the TLPM driver; the older driver call has no channel
            // argument.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measPowerDens(_handle, out Power_Density, Channel);
            else
                ret = PInvokePM100D.measPowerDens(_handle, out Power_Density);

            TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Measures the energy density and returns the result. 
        /// </summary>
        /// <param name="Energy_Density">The measured energy density in J/m^²</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measEnergyDens(out double Energy_Density, UInt16 Channel)
        {
            int ret;

            // Channel is only honoured by the TLPM driver; the older driver measures without it.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measEnergyDens(_handle, out Energy_Density, Channel);
            else
                ret = PInvokePM100D.measEnergyDens(_handle, out Energy_Density);
            
            TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Measures the frequency and returns the result. 
        /// </summary>
        /// <param name="Frequency">The measured frequency in Hz</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measFreq(out double Frequency, UInt16 Channel)
        {
            int ret;

            // With the older driver the frequency is read without a channel, so Channel has no
            // effect there.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measFreq(_handle, out Frequency, Channel);
            else
                ret = PInvokePM100D.measFreq(_handle, out Frequency);

            TestForError(_handle, ret);

            return ret;
        }

 
        /// <summary>
        /// This function reads the dual channel simultaneous measurements based on the measurement setting. 
        /// </summary>
        /// <param name="Measurement">Selects the kind of measurement</param>							       
        /// <param name="Result_Channel_1">The measured power in W</param>							       
        /// <param name="Result_Channel_2">The measured power in W</param>
		public int measDualChannelSimultaneous(UInt16 Measurement, out double Result_Channel_1, out double Result_Channel_2)
        {
            if (!isTLPMdriver) throw new Exception("measDualChannelSimultaneous is not supported by PM100D_32.dll");

            int ret;

			// This call takes no channel because it reads both channels in one measurement;
			// Measurement picks the kind of value returned for both.
			ret = PInvokeTLPM.measDualChannelSimultaneous(_handle, Measurement, out Result_Channel_1, out Result_Channel_2);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the AUX Analog Input(s) and returns the result.
        /// </summary>
        /// <param name="Voltage">The measured voltage in V</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measAuxAnalogInput(out double Voltage, UInt16 Channel)
        {
            // Every branch below assigns ret before use.
            int ret = 0;

            // Only the TLPM driver takes the channel number directly; the else branch has to pick
            // an entry point from it instead.
            if (isTLPMdriver)
            {
                ret = PInvokeTLPM.measAuxAnalogInput(_handle, out Voltage, Channel);
            }
            else
            {
                // The older driver has no channel argument and exposes the two AUX inputs as
                // separate calls, so channel 0 and channel 1 both read AD0 and every other value,
                // including 2 and out-of-range numbers, reads AD1.
                if (Channel == 0 || Channel == 1)
                    ret = PInvokePM100D.measAuxAD0(_handle, out Voltage);
                else
                    ret = PInvokePM100D.measAuxAD1(_handle, out Voltage);

            }

            TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the Environment humidity and returns the result. 
        /// </summary>
        /// <param name="Humidity">The measured Humidity in percent (%)</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measEmmHumidity(out double Humidity, UInt16 Channel)
        {
            int ret;

            // Channel is ignored on the older driver path, which has no per-channel humidity call.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measEmmHumidity(_handle, out Humidity, Channel);
            else
                ret = PInvokePM100D.measEmmHumidity(_handle, out Humidity);

            TestForError(_handle, ret);

            return ret;
        }



        /// <summary>
        /// Measures the Environment temperature and returns the result. 
        /// </summary>
        /// <param name="Temperature">The measured temperature in degree celsius</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measEmmTemperature(out double Temperature, UInt16 Channel)
        {
            int ret;

            // Channel is ignored on the older driver path, which has no per-channel temperature
            // call.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measEmmTemperature(_handle, out Temperature, Channel);
            else
                ret = PInvokePM100D.measEmmTemperature(_handle, out Temperature);
            
            TestForError(_handle, ret);

            return ret;
        }

     
        /// <summary>
        /// Measures the external Thermistor temperature and returns the result. 
        /// </summary>
        /// <param name="Temperature">The measured temperature in degree celsius</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measExtNtcTemperature(out double Temperature, UInt16 Channel)
        {
            int ret;

            // The older driver variant takes no channel, so Channel only matters with the TLPM
            // driver.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measExtNtcTemperature(_handle, out Temperature, Channel);
            else
                ret = PInvokePM100D.measExtNtcTemperature(_handle, out Temperature);
            
            TestForError(_handle, ret);

            return ret;
        }




        /// <summary>
        /// Measures the external Thermistor resistance
        /// </summary>
        /// <param name="Resistance">The measured resistance in Ω</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measExtNtcResistance(out double Resistance, UInt16 Channel)
        {
            int ret;

            // The older driver variant takes no channel, so Channel only matters with the TLPM
            // driver.
            if (isTLPMdriver)
                ret = PInvokeTLPM.measExtNtcResistance(_handle, out Resistance, Channel);
            else
                ret = PInvokePM100D.measExtNtcResistance(_handle, out Resistance);
            
            TestForError(_handle, ret);

            return ret;            
        }


        /// <summary>
        /// Measures the head's internal Thermistor resistance.
        /// </summary>
        /// <param name="Resistance">The measured resistance in Ω</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measHeadResistance(out double Resistance, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measHeadResistance is not supported by PM100D_32.dll");

            int ret;

			// This reading exists only in the TLPM driver, so there is no fallback path.
			ret = PInvokeTLPM.measHeadResistance(_handle, out Resistance, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the head's internal Thermistor temperature.
        /// </summary>
        /// <param name="Temperature">The measured temperature in °C</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measHeadTemperature(out double Temperature, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measHeadTemperature is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.measHeadTemperature(_handle, out Temperature, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the position of the 2D photodiode with Quadrant Cell
        /// </summary>
        /// <param name="X_Position">X-position value (beam position on detector) in %</param>							       
        /// <param name="Y_Position">Y-position value (beam position on detector) in %</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int meas4QPositions(out double X_Position, out double Y_Position, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("meas4QPositions is not supported by PM100D_32.dll");

            int ret;

			// Both positions are in percent of the detector and come from a single measurement.
			ret = PInvokeTLPM.meas4QPositions(_handle, out X_Position, out Y_Position, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the inpidual quadrant voltage values of the 2D photodiode with QC
        /// </summary>
        /// <param name="Voltage_1">Voltage (in V) of PD's quadrant 1 (upper left)</param>							       
        /// <param name="Voltage_2">Voltage (in V) of PD's quadrant 2 (upper right)</param>							       
        /// <param name="Voltage_3">Voltage (in V) of PD's quadrant 3 (lower left)</param>							       
        /// <param name="Voltage_4">Voltage (in V) of PD's quadrant 4 (lower right)</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int meas4QVoltages(out double Voltage_1, out double Voltage_2, out double Voltage_3, out double Voltage_4, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("meas4QVoltages is not supported by PM100D_32.dll");

            int ret;

			// All four quadrant voltages come from one native call, so they are read together.
			ret = PInvokeTLPM.meas4QVoltages(_handle, out Voltage_1, out Voltage_2, out Voltage_3, out Voltage_4, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the width of a negative pulse beam
        /// </summary>
        /// <param name="Negative_Pulse_Width">Negative pulse width value in Seconds</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measNegPulseWidth(out double Negative_Pulse_Width, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measNegPulseWidth is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.measNegPulseWidth(_handle, out Negative_Pulse_Width, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the width of a positive pulse beam
        /// </summary>
        /// <param name="Positive_Pulse_Width">Positive pulse width value in Seconds</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measPosPulseWidth(out double Positive_Pulse_Width, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measPosPulseWidth is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.measPosPulseWidth(_handle, out Positive_Pulse_Width, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the duty cycle of a negative pulse beam
        /// </summary>
        /// <param name="Negative_Duty_Cycle">Negative duty cycle value in Percent</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measNegDutyCycle(out double Negative_Duty_Cycle, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measNegDutyCycle is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.measNegDutyCycle(_handle, out Negative_Duty_Cycle, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Measures the duty cycle of a positive pulse beam
        /// </summary>
        /// <param name="Positive_Duty_Cycle">Positive duty cycle value in Percent</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int measPosDutyCycle(out double Positive_Duty_Cycle, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measPosDutyCycle is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.measPosDutyCycle(_handle, out Positive_Duty_Cycle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Returns the current status for the fetch data information
        /// </summary>
        /// <param name="State">State of resource</param>							       
        /// <param name="Channel">Channel to be set</param>
		public int getFetchState(out bool State, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getFetchState is not supported by PM100D_32.dll");

            UInt16 stateint;
			int ret = PInvokeTLPM.getFetchState(_handle, out stateint, Channel);
			// Convert the native flag before the status check so State is always assigned even
			// when TestForError throws; any nonzero value from the driver reads as true.
			State = Convert.ToBoolean(stateint);

            TestForError(_handle, ret);
            
            return ret;
        }


        /// <summary>
        /// Resets the fast array measurement by stopping the DAC + array clock.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>		
        public int resetFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("resetFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// Stops the fast array clock on this channel; the conf calls below open that mode and
			// this call closes it.
			ret = PInvokeTLPM.resetFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


		/// <summary>
		/// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart power, current, power density or energy density over an extended period of time.
        /// The array mode is closed automatically as soon as resetFastArrayMeasurement () is called.
		/// </summary>
        /// <param name="Measurement">Selects the kind of measurement, refer "TLPM_MEASUREMENT_FAST_ARRAY" constants</param>							       
		/// <param name="Channel">Channel to be set</param>
		public int confFastArrayMeasurement(UInt16 Measurement, UInt16 Channel)
		{
            if (!isTLPMdriver) throw new Exception("resetFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// Measurement selects the kind of value recorded in the fast array.
			ret = PInvokeTLPM.confFastArrayMeasurement(_handle, Measurement, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
		}

        /// <summary>
        /// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart power over an extended period of time.
        /// The array mode is closed automatically as soon as reset_fast_array_measurement () is called.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confPowerFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confPowerFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

            // After this, read the data with getNextFastArrayMeasurement and close the mode with
            // resetFastArrayMeasurement.
            ret = PInvokeTLPM.confPowerFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart current over an extended period of time.
        /// The array mode is closed automatically as soon as reset_fast_array_measurement () is called.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confCurrentFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confCurrentFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// After this, read the data with the getNextFastArrayMeasurement calls and close the
			// mode with the reset call.
			ret = PInvokeTLPM.confCurrentFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart voltage over an extended period of time.
        /// The array mode is closed automatically as soon as reset_fast_array_measurement () is called.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confVoltageFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confVoltageFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// After this, read the data with the getNextFastArrayMeasurement calls and close the
			// mode with the reset call.
			ret = PInvokeTLPM.confVoltageFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart power density over an extended period of time.
        /// The array mode is closed automatically as soon as reset_fast_array_measurement () is called.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confPDensityFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confPDensityFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// After this, read the data with the getNextFastArrayMeasurement calls and close the
			// mode with the reset call.
			ret = PInvokeTLPM.confPDensityFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart energy over an extended period of time.
        /// The array mode is closed automatically as soon as reset_fast_array_measurement () is called.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confEnergyFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confEnergyFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// After this, read the data with the getNextFastArrayMeasurement calls and close the
			// mode with the reset call.
			ret = PInvokeTLPM.confEnergyFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Prepares the measurement device for fast array mode operation, which considerably raises the maximum measurement rate.
        /// The fast array mode is suitable to continuously chart energy density over an extended period of time.
        /// The array mode is closed automatically as soon as reset_fast_array_measurement () is called.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confEDensityFastArrayMeasurement(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confEDensityFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// After this, read the data with the getNextFastArrayMeasurement calls and close the
			// mode with the reset call.
			ret = PInvokeTLPM.confEDensityFastArrayMeasurement(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Yields the oldest measured values from the TLPM instace measurement buffer.
        /// The buffer has a capacity of 18000 Samples.
        /// Getting the parameters of this function required memory allocation for inpidual arrays, [size]: count 
        /// </summary>
        /// <param name="Count">Number of available measurements</param>							       
        /// <param name="Timestamps">Array of timestamps for the returned measurement events</param>							       
        /// <param name="Meas_Data">Data array of measured values e.g. power in Watt or voltage of AI0 in V ...</param>							       
        /// <param name="Channel">Channel to be set</param>
        public int getNextFastArrayMeasurement(out UInt32 Count, UInt32[] Timestamps, float[] Meas_Data, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getNextFastArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// The native side writes into Timestamps and Meas_Data, so the caller must allocate
			// both before the call, large enough for the buffer capacity stated in the summary; no
			// length is passed and none is checked here. Only the first Count entries hold data.
			ret = PInvokeTLPM.getNextFastArrayMeasurement(_handle, out Count, Timestamps, Meas_Data, Channel);

			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
		/// Yields the oldest measured values from the TLPM instace measurement buffer.
		/// The buffer has a capacity of 18000 Samples.
        /// Getting the parameters of this function required memory allocation for inpidual arrays, [size]: count 
		/// </summary>
        /// <param name="Count">Number of available measurements</param>							       
        /// <param name="Timestamps">Relative time stamps for the returned measurement events</param>							       
        /// <param name="Meas_Data">Data array of measured values e.g. power in Watt or voltage of AI0 in V ...</param>							       
        /// <param name="Channel">Channel to be set</param>
        public int getNextFastArrayMeasurementRelativeTime(out UInt32 Count, UInt32[] Timestamps, float[] Meas_Data, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getNextFastArrayMeasurementRelativeTime is not supported by PM100D_32.dll");

            int ret;

			// The caller owns and allocates both arrays; no length is passed to the driver, so
			// they must be big enough for every sample it may return, and only the first Count
			// entries are valid.
			ret = PInvokeTLPM.getNextFastArrayMeasurementRelativeTime(_handle, out Count, Timestamps, Meas_Data, Channel);

			TestForError(_handle, ret);
			
            return ret;
        }

        /// <summary>
        /// Returns the maximum sample rate for the Fast Array Measurement of the underlying device
        /// </summary>
        /// <param name="Max_Samplerate">On return contains the current fast array mode maximum sample rate</param>							       
        /// <param name="Channel">Channel to be set</param>
        public int getFastMaxSamplerate(out UInt32 Max_Samplerate, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("getFastMaxSamplerate is not supported by PM100D_32.dll");

            int ret;

			// Gives the upper rate of the fast array mode on this channel, useful for sizing how
			// often buffers must be drained.
			ret = PInvokeTLPM.getFastMaxSamplerate(_handle, out Max_Samplerate, Channel);

			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for measuring power
        /// This mode template sets the measurement device to its internal trig_level parameter, taking measurement from input port Channel. 
		/// The resulting TLPM instance measurement sequence trigger condition is:
		/// Slope: Positive
		/// Trigger Level: Internal Trig_Level parameter -> configure_trigger_level()
		/// Trigger Source: TLPM_AUTO
        /// </summary>
		/// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>
        public int measPowerMeasurementSequence(UInt32 Averaging, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measPowerMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// Averaging is N in sum(sample_n) / N; for example N = 4 turns four raw samples into
			// one result.
			ret = PInvokeTLPM.measPowerMeasurementSequence(_handle, Averaging, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for measuring power linked with a HW trigger.
        /// This mode template sets the measurement device to its internal trig_level / window parameter, taking measurement from input port Channel. 
        /// The resulting TLPM instance measurement sequence trigger condition is:
        /// Slope: Positive
        /// Trigger Level: Internal Trig_Level parameter -> configure_trigger_level()
        /// Trigger Source: param trigger_source (TLPM_TRIG_INT/EXT_RISING/FALLING_EDGE, TLPM_TRIG_INT/EXT_WINDOW)
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Trigger_Horizontal_Position">Defines the data sample to be assigned to the trigger position</param>							       
        /// <param name="Trigger_Source">Refer "TLPM_TRIGGER_SOURCE" constants</param>							       
        public int measPowerMeasurementSequenceHWTrigger(UInt32 Averaging, UInt32 Trigger_Horizontal_Position, UInt16 Trigger_Source)
        {
            if (!isTLPMdriver) throw new Exception("measPowerMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");

            int ret;

			// This variant takes no channel; Trigger_Source picks the edge or window trigger, and
			// Trigger_Horizontal_Position marks which sample lines up with the trigger.
			ret = PInvokeTLPM.measPowerMeasurementSequenceHWTrigger(_handle, Averaging, Trigger_Horizontal_Position, Trigger_Source);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for measuring current
        /// This mode template sets the measurement device to its internal trig_level parameter, taking measurement from input port Channel. 
        /// The resulting TLPM instance measurement sequence trigger condition is:
        /// Slope: Positive
        /// Trigger Level: Internal Trig_Level parameter -> configure_trigger_level()
        /// Trigger Source: TLPM_AUTO
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>
        public int measureCurrentMeasurementSequence(UInt32 Averaging, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measureCurrentMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// Averaging is N in sum(sample_n) / N, so a larger N yields fewer, smoother results.
			ret = PInvokeTLPM.measureCurrentMeasurementSequence(_handle, Averaging, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for measuring current linked with a HW trigger.
        /// This mode template sets the measurement device to its internal trig_level / window parameter, taking measurement from input port Channel. 
        /// The resulting TLPM instance measurement sequence trigger condition is:
        /// Slope: Positive
        /// Trigger Level: Internal Trig_Level parameter -> configure_trigger_level()
        /// Trigger Source: param trigger_source (TLPM_TRIG_INT/EXT_RISING/FALLING_EDGE, TLPM_TRIG_INT/EXT_WINDOW)
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Trigger_Horizontal_Position">Defines the data sample to be assigned to the trigger position</param>							       
        /// <param name="Trigger_Source">Refer "TLPM_TRIGGER_SOURCE" constants</param>							       
        public int measureCurrentMeasurementSequenceHWTrigger(UInt32 Averaging, UInt32 Trigger_Horizontal_Position, UInt16 Trigger_Source)
        {
            if (!isTLPMdriver) throw new Exception("measureCurrentMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");

            int ret;

			// No channel argument here; trigger source and horizontal position define when the
			// captured window starts.
			ret = PInvokeTLPM.measureCurrentMeasurementSequenceHWTrigger(_handle, Averaging, Trigger_Horizontal_Position, Trigger_Source);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for measuring voltage
        /// This mode template sets the measurement device to its internal trig_level parameter, taking measurement from input port Channel. 
        /// The resulting TLPM instance measurement sequence trigger condition is:
        /// Slope: Positive
        /// Trigger Level: Internal Trig_Level parameter -> configure_trigger_level()
        /// Trigger Source: TLPM_AUTO
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>
        public int measureVoltageMeasurementSequence(UInt32 Averaging, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("measureVoltageMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// Averaging is N in sum(sample_n) / N, so a larger N yields fewer, smoother results.
			ret = PInvokeTLPM.measureVoltageMeasurementSequence(_handle, Averaging, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for measuring voltage linked with a HW trigger.
        /// This mode template sets the measurement device to its internal trig_level / window parameter, taking measurement from input port Channel. 
        /// The resulting TLPM instance measurement sequence trigger condition is:
        /// Slope: Positive
        /// Trigger Level: Internal Trig_Level parameter -> configure_trigger_level()
        /// Trigger Source: param trigger_source (TLPM_TRIG_INT/EXT_RISING/FALLING_EDGE, TLPM_TRIG_INT/EXT_WINDOW)
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Trigger_Horizontal_Position">Defines the data sample to be assigned to the trigger position</param>							       
        /// <param name="Trigger_Source">Refer "TLPM_TRIGGER_SOURCE" constants</param>							       
        public int measureVoltageMeasurementSequenceHWTrigger(UInt32 Averaging, UInt32 Trigger_Horizontal_Position, UInt16 Trigger_Source)
        {
            if (!isTLPMdriver) throw new Exception("measureVoltageMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");

            int ret;

			// No channel argument here; trigger source and horizontal position define when the
			// captured window starts.
			ret = PInvokeTLPM.measureVoltageMeasurementSequenceHWTrigger(_handle, Averaging, Trigger_Horizontal_Position, Trigger_Source);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for power
        /// This function prepares the measurement device for the power measurement of a sequence. 
        /// The resulting TLPM instance meas seq trigger condition is Auto trigger
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>
        public int confPowerMeasurementSequence(UInt32 Averaging, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confPowerMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// Only configures the sequence; it runs after startMeasurementSequence and is read
			// with getMeasurementSequence.
			ret = PInvokeTLPM.confPowerMeasurementSequence(_handle, Averaging, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// This TLPM instance meas sequence is triggered by a HW Trigger tapping input BNC with external trigger channel
        /// This function prepares the measurement device for the power measurement of a sequence. 
        /// </summary>
        /// <param name="Trigger_Source">Refer "TLPM_TRIGGER_SOURCE" constants</param>							       
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Trigger_Horizontal_Position">Defines the number of samples until the trigger event</param>							       
        /// <param name="Channel">Channel to be set</param>					
        public int confPowerMeasurementSequenceHWTrigger(UInt16 Trigger_Source, UInt32 Averaging, UInt32 Trigger_Horizontal_Position, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confPowerMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");

            int ret;

			// Argument order differs from the meas...HWTrigger calls: trigger source comes first
			// here and channel last.
			ret = PInvokeTLPM.confPowerMeasurementSequenceHWTrigger(_handle, Trigger_Source, Averaging, Trigger_Horizontal_Position, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for current
        /// This function prepares the measurement device for the current measurement of a sequence. 
        /// The resulting TLPM instance meas seq trigger condition is Auto trigger
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>					
        public int confCurrentMeasurementSequence(UInt32 Averaging, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confCurrentMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// Only configures the sequence; start and read it with the sequence calls below.
			ret = PInvokeTLPM.confCurrentMeasurementSequence(_handle, Averaging, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for current.
        /// This TLPM instance measurement sequence is triggered by a HW Trigger tapping input BNC with external trigger channel
        /// This function prepares the measurement device for the current measurement of a sequence. 
        /// </summary>
        /// <param name="Trigger_Source">Refer "TLPM_TRIGGER_SOURCE" constants</param>							       
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Trigger_Horizontal_Position">Defines the number of samples until the trigger event</param>							       
        /// <param name="Channel">Channel to be set</param>					
        public int confCurrentMeasurementSequenceHWTrigger(UInt16 Trigger_Source, UInt32 Averaging, UInt32 Trigger_Horizontal_Position, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confCurrentMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");

            int ret;

			// Trigger source comes first in this argument list, unlike the meas...HWTrigger
			// variants.
			ret = PInvokeTLPM.confCurrentMeasurementSequenceHWTrigger(_handle, Trigger_Source, Averaging, Trigger_Horizontal_Position, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for voltage.
        /// This function prepares the measurement device for the voltage measurement of a sequence. 
        /// The resulting TLPM instance meas seq trigger condition is Auto trigger
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>					
        public int confVoltageMeasurementSequence(UInt32 Averaging, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confVoltageMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// Only configures the sequence; start and read it with the sequence calls below.
			ret = PInvokeTLPM.confVoltageMeasurementSequence(_handle, Averaging, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for voltage.
        /// This function prepares the measurement device for the voltage measurement of a sequence.
        /// This TLPM instance measurement sequence is triggered by a HW Trigger tapping input BNC with external trigger channel 
        /// </summary>
        /// <param name="Trigger_Source">Refer "TLPM_TRIGGER_SOURCE" constants</param>							       
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Trigger_Horizontal_Position">Defines the number of samples until the trigger event</param>							       
        /// <param name="Channel">Channel to be set</param>					
        public int confVoltageMeasurementSequenceHWTrigger(UInt16 Trigger_Source, UInt32 Averaging, UInt32 Trigger_Horizontal_Position, UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confVoltageMeasurementSequenceHWTrigger is not supported by PM100D_32.dll");

            int ret;

			// Trigger source comes first in this argument list, unlike the meas...HWTrigger
			// variants.
			ret = PInvokeTLPM.confVoltageMeasurementSequenceHWTrigger(_handle, Trigger_Source, Averaging, Trigger_Horizontal_Position, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Prepares the measurement device for measurement sequence operation for power density
        /// This function prepares the measurement device for the power density measurement of a sequence. 
        /// The resulting TLPM instance meas seq trigger condition is Auto trigger
        /// </summary>
        /// <param name="Averaging">Defines the number of samples for the rolling average. The average is calculated by: result =  sum(sample_n) / N </param>							       
        /// <param name="Channel">Channel to be set</param>
		public int confPDENMeasurementSequence(UInt32 Averaging, UInt16 Channel)
		{
            if (!isTLPMdriver) throw new Exception("confPDENMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// This method checks errors through PInvokeTLPM.TestForError, like the analog config
			// group.
			ret = PInvokeTLPM.confPDENMeasurementSequence(_handle, Averaging, Channel);
			PInvokeTLPM.TestForError(_handle, ret);
			
            return ret;
		}


        /// <summary>
        /// Starts the measurment sequence previously entered into the devices state machine.
        /// </summary>
        /// <param name="AutoTriggerDelay">Only valid in autotrigger configuration. After this timeout a trigger is forced</param>							       
        /// <param name="TriggerForced">A value of true indicates that the operation was initiated artificially and not by an actual trigger event. This will be the case after the AutoTrigger timeout has finished, once the user has issued a software trigger, or if a trigger setting is used that cannot be met</param>
		public int startMeasurementSequence(UInt32 AutoTriggerDelay, out bool TriggerForced)
        {
            if (!isTLPMdriver) throw new Exception("startMeasurementSequence is not supported by PM100D_32.dll");

            UInt16 triggerforcedint;
			// AutoTriggerDelay only matters for auto-trigger setups; after it runs out the driver
			// forces the trigger and reports that through the flag.
			int ret = PInvokeTLPM.startMeasurementSequence(_handle, AutoTriggerDelay, out triggerforcedint);
			// Convert before the status check so TriggerForced is set on every path; any nonzero
			// flag from the driver means the start was forced rather than caused by a real trigger
			// event.
			TriggerForced = Convert.ToBoolean(triggerforcedint);

            TestForError(_handle, ret);
            
            return ret;
        }


        /// <summary>
        /// Gets measurement sequence data. To get the measurement sequence filled array, the procedure has to be called twice, 
        /// inpidually cause for the second function parameter list also memory needs to be allocated.
        /// Call startMeasurementSequence first to start the measurement and check the operation has finished. 
        /// Only then call this function twice to get the data and length.
        /// </summary>
        /// <param name="Base_Time">Base time in s</param>							       
        /// <param name="Time_Stamps">Time stamps for the returned measurement events</param>							       
        /// <param name="Values">Data array value channel 1</param>							       
        /// <param name="Values_2">Data array value  channel 2</param>
		public int getMeasurementSequence(UInt32 Base_Time, float[] Time_Stamps, float[] Values, float[] Values_2)
        {
            if (!isTLPMdriver) throw new Exception("getMeasurementSequence is not supported by PM100D_32.dll");

            int ret;

			// All three arrays are filled by the driver without a length argument, so each must be
			// allocated by the caller at the full sequence length; the summary requires the
			// sequence to have been started and finished first.
			ret = PInvokeTLPM.getMeasurementSequence(_handle, Base_Time, Time_Stamps, Values, Values_2);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Configures the device to be able to read the power array (oscilloscope mode) from the automatic measurment sequence state machine. 
        /// Monitoring time axis: 12.5ms with a sample rate of: 22.7 kHz.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confBurstArrayMeasPowerChannel(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confBurstArrayMeasPowerChannel is not supported by PM100D_32.dll");

            int ret;

			// Selects what the burst array records; set the trigger with
			// confBurstArrayMeasTrigger, then start with startBurstArrayMeasurement.
			ret = PInvokeTLPM.confBurstArrayMeasPowerChannel(_handle, Channel);

			TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Configures the device to be able to read the current array (oscilloscope mode) from the automatic measurment sequence state machine. 
        /// Monitoring time axis: 12.5ms with a sample rate of: 22.7 kHz.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>
        public int confBurstArrayMeasCurrentChannel(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confBurstArrayMeasCurrentChannel is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.confBurstArrayMeasCurrentChannel(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Configures the device to be able to read the voltage array (oscilloscope mode) from the automatic measurment sequence state machine. 
        /// Monitoring time axis: 12.5ms with a sample rate of: 22.7 kHz.
        /// </summary>
        /// <param name="Channel">Channel to be set</param>							       
        public int confBurstArrayMeasVoltageChannel(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("confBurstArrayMeasVoltageChannel is not supported by PM100D_32.dll");

            int ret;

			ret = PInvokeTLPM.confBurstArrayMeasVoltageChannel(_handle, Channel);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Sets the trigger for the Burst Array Operation.
        /// </summary>
        /// <param name="Trigger_Source">The source of the trigger: TLPM_TRIG_INTERN, TLPM_TRIG_EXTERN or TLPM_TRIG_AUTO_FORCE </param>							       
        /// <param name="Init_Delay">initial Value added to the delay until the trigger point</param>							       
        /// <param name="Burst_Count">Number of bursts to take (acquire -> size). The accumulation is done according to the standards</param>							       
        /// <param name="Averaging">The average is calculated by: result =  sum(sample_n) / N, note: The applied average amount defines the final burst array sample rate, the rate is increased by a factor of N</param>
		public int confBurstArrayMeasTrigger(UInt32 Trigger_Source, UInt32 Init_Delay, UInt32 Burst_Count, UInt32 Averaging)
        {
            if (!isTLPMdriver) throw new Exception("confBurstArrayMeasPowerTrigger is not supported by PM100D_32.dll");

            int ret;

			// Averaging divides the burst sample rate by N; for example N = 2 on a 22.7 kHz rate
			// gives about 11.35 kHz.
			ret = PInvokeTLPM.confBurstArrayMeasTrigger(_handle, Trigger_Source, Init_Delay, Burst_Count, Averaging);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Starts the previously defined burst array measurement
        /// </summary>
		public int startBurstArrayMeasurement()
        {
            if (!isTLPMdriver) throw new Exception("startBurstArrayMeasurement is not supported by PM100D_32.dll");

            int ret;

			// Needs the channel and trigger to be configured first; afterwards poll
			// getBurstArraySamplesCount before reading samples.
			ret = PInvokeTLPM.startBurstArrayMeasurement(_handle);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Gets the number of samples in the trigger/burst array that is already acquired. After the burst array capture it gives the number of valid samples in the USB burst array buffer.
        /// </summary>
        /// <param name="Samples_Count">The number of valid samples</param>
		public int getBurstArraySamplesCount(out UInt32 Samples_Count)
        {
            if (!isTLPMdriver) throw new Exception("getBurstArraySamplesCount is not supported by PM100D_32.dll");

            int ret;

			// Poll this after startBurstArrayMeasurement to know how many valid samples can be
			// read back.
			ret = PInvokeTLPM.getBurstArraySamplesCount(_handle, out Samples_Count);
			
			TestForError(_handle, ret);
			
            return ret;
        }


        /// <summary>
        /// Gets the number of samples in the trigger/burst array that is getting copied from the device to the local buffers.
        /// </summary>
        /// <param name="Burst_Buffer_Size">Array size</param>
        public int getBurstArraySize(out UInt32 Burst_Buffer_Size)
        {
            if (!isTLPMdriver) throw new Exception("getBurstArraySize is not supported by PM100D_32.dll");

            // Use this size as the chunk length for getBurstArraySamples and for sizing its
            // arrays.
            int ret = PInvokeTLPM.getBurstArraySize(_handle, out Burst_Buffer_Size);

			PInvokeTLPM.TestForError(_handle, ret);

            return ret;
        }


        /// <summary>
        /// Gets samples from the trigger/burst array that is getting copied from the device to the local buffers.
        /// The acquired burst_array_samples_count valid samples in the burst array be can read in chunks of burst_array_size according to the protocol
        /// </summary>
        /// <param name="Start_Index">The start index</param>							       
        /// <param name="Sample_Count">The number of samples</param>							       
        /// <param name="Timestamps">Holds the time stamps of the samples</param>							       
        /// <param name="Channel_1">Holds the measurement result channel 1</param>							       
        /// <param name="Channel_2">Holds the measurement result channel 2</param>
		public int getBurstArraySamples(UInt32 Start_Index, UInt32 Sample_Count, UInt32[] Timestamps, float[] Channel_1, float[] Channel_2)
        {
            if (!isTLPMdriver) throw new Exception("getBurstArraySamples is not supported by PM100D_32.dll");

            int ret;

			// Timestamps, Channel_1 and Channel_2 must each hold at least Sample_Count elements;
			// the driver gets no array length, and reads are meant to be done in chunks no larger
			// than the size from getBurstArraySize.
			ret = PInvokeTLPM.getBurstArraySamples(_handle, Start_Index, Sample_Count, Timestamps, Channel_1, Channel_2);

			TestForError(_handle, ret);

            return ret;
        }

        /// <summary>
        /// Resets the array meas time frame values inside the instance to 0
        /// </summary>
        /// <param name="Channel">Channel to be set</param>							       
        public int disableArrayMeasurementChannel(UInt16 Channel)
        {
            if (!isTLPMdriver) throw new Exception("disableArrayMeasurementChannel is not supported by PM100D_32.dll");

            int ret;

			// Resets the array time frame values for this channel to 0, ending any array setup on
			// it.
			ret = PInvokeTLPM.disableArrayMeasurementChannel(_handle, Channel);

			TestForError(_handle, ret);
			
            return ret;
        }

        #endregion
    }

}

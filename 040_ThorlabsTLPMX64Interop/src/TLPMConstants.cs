using System;
using System.Diagnostics;

namespace Thorlabs.TLPMX_32.Interop
{
	public class TLPMConstants
	{
		// Registers
		public const short RegSre		= 0x0001;   // Status Request Enable Register
		/// <summary>
		/// Writable enable and transition registers are grouped by event type here, while their
		/// numeric values interleave with the read-only ones below.
		/// </summary>
		public const short RegEse		= 0x0003;   // Event Status Enable

		/// <summary>
		/// Each event group has an enable register plus positive and negative transition filters at
		/// consecutive addresses.
		/// </summary>
		public const short RegMeasEnab	= 0x0010;   // MeasEvent Enable Register
		public const short RegMeasPtr	= 0x0011;   // MeasEvent Positive Transition
		public const short RegMeasNtr	= 0x0012;   // MeasEvent Negative Transition

		public const short RegOperEnab	= 0x0006;   // OperEvent Enable Register
		public const short RegOperPtr	= 0x0007;   // OperEvent Positive Transition
		public const short RegOperNtr	= 0x0008;   // OperEvent Negative Transition

		public const short RegQuesEnab	= 0x000B;   // QuesEvent Enable Register
		public const short RegQuesPtr	= 0x000C;   // QuesEvent Positive Transition
		public const short RegQuesNtr	= 0x000D;   // QuesEvent Negative Transition

		public const short RegAuxEnab	= 0x0015;   // AuxEvent Enable Register
		public const short RegAuxPtr	= 0x0016;   // AuxEvent Positive Transition
		public const short RegAuxNtr	= 0x0017;   // AuxEvent Negative Transition

		// Registers Read Only
		public const short RegStb		= 0x0000;   // Status Byte Register
		/// <summary>
		/// Registers from here on are read-only, so writing to them through the register functions
		/// is not meant to succeed.
		/// </summary>
		public const short RegEsb		= 0x0002;   // Event Status register

		public const short RegMeasCond	= 0x000E;   // Measure Condition Register
		public const short RegMeasEvent	= 0x000F;   // Measure Event State Register

		public const short RegOperCond	= 0x0004;   // Operational Condition Register
		public const short RegOperEvent	= 0x0005;   // Operational Event State Register

		public const short RegQuesCond	= 0x0009;   // Questionable Condition Register
		public const short RegQuesEvent	= 0x000A;   // Questionable Event State Register

		public const short RegAuxCond	= 0x0013;   // Auxiliary Condition Register
		public const short RegAuxEvent	= 0x0014;   // Auxiliary Event Registe


		// Line frequency in Hz
		public const short LineFreq50 = 50;
		/// <summary>
		/// These values are the mains frequency itself, not indices, so 50 means 50 Hz.
		/// </summary>
		public const short LineFreq60 = 60;

		// Attribute
		public const short AttrSetVal		= 0;      // Atribute set value
		/// <summary>
		/// Selects which bound of an attribute a query returns, such as the minimum instead of the
		/// current setting.
		/// </summary>
		public const short AttrMinVal		= 1;      // Atribute min value
		public const short AttrMaxVal		= 2;      // Atribute max value
		public const short AttrDfltVal		= 3;      // Atribute dflt value

		// Sensor Type
		public const short SensorTypePdSingle  = 0x0001;	//from driver dll pd, opo
		/// <summary>
		/// Each sensor type value covers the driver families listed beside it.
		/// </summary>
		public const short SensorTypeThermo =	0x0002;		//from driver dll th, th2
		public const short SensorTypePyro =		0x0003;		//from driver dll pyro
		public const short SensorType4q =		0x0004;		//from driver dll 4q, laq

		//Frequency Mode
		//auto-detection Freq. detection or peak detection mode
		public const ushort FreqModeCw			=0x0000; //cw
		public const ushort FreqModePeak		=0x0001; //peak
		
		// Power Units
		public const short PowerUnitWatt = 0x0000;
		/// <summary>
		/// Selecting dBm makes power readings come back in dBm rather than watts.
		/// </summary>
		public const short PowerUnitDbm  = 0x0001;

		// Indices
		public const ushort Index1		= 0x0001;
		public const ushort Index2		= 0x0002;
		public const ushort Index3		= 0x0003;
		public const ushort Index4		= 0x0004;
		public const ushort Index5		= 0x0005;

		//Sensor Switch
		public const ushort SensorSwitchPos1 = 0x0001;
		public const ushort SensorSwitchPos2 = 0x0002;
		
		//EA Analog Input Route Setting
		public const ushort AnalogRoutePur		= 0x0000;
		public const ushort AnalogRouteCba		= 0x0001;
		public const ushort AnalogRouteCma		= 0x0002;

		//Measurement
		//Measurement identifier for next measurment query
		public const ushort MeasPower		= 0x0000;
		/// <summary>
		/// These identifiers pick which quantity the next measurement query returns.
		/// </summary>
		public const ushort MeasCurrent		= 0x0001;
		public const ushort MeasVoltage		= 0x0002;
		public const ushort MeasPdensity	= 0x0003;
		public const ushort MeasEnergy		= 0x0004;
		public const ushort MeasEdensity	= 0x0005;

		//Trigger Source for next measurment query
		public const ushort TriggerSrcChannel1  = 0x0001;
		public const ushort TriggerSrcChannel2  = 0x0002;
		public const ushort TriggerSrcFrontAux  = 0x0003;
		public const ushort TriggerSrcRear      = 0x0004;

		//Digital IO Pin Mode
		//mode Configuration flag for physical pin
		public const ushort DigitalIoConfigInput				= 0x0000;
		public const ushort DigitalIoConfigOutput				= 0x0001;
		public const ushort DigitalIoConfigInputAlt				= 0x0002;
		public const ushort DigitalIoConfigOutputAlt			= 0x0003;

		//I2c
		public const ushort I2cOperInter		= 0x0000;
		public const ushort I2cOperSlow			= 0x0001;
		public const ushort I2cOperFast			= 0x0002;
		
		/// <summary>
		/// Fan modes are not in numeric order: Off is 0 and Full is 1.
		/// </summary>
		public const ushort FanOperFull			= 0x0001;
		public const ushort FanOperOff			= 0x0000;

		public const ushort FanOperOpenLoop		= 0x0002;
		public const ushort FanOperClosedLoop	= 0x0003;

		public const ushort FanOperTemperCtrl	= 0x0004;
		/// <summary>
		/// Default_Channel is 1, matching the one-based channel and index values above.
		/// </summary>
		public const ushort Default_Channel = 0x0001;
		
		public const ushort FanTemperSrcHead	= 0x0000;
		public const ushort FanTemperSrcExtNtc	= 0x0001;
	}
}

namespace Thorlabs.WAVE_32.Interop {
    
    
    public class TLWAVEConstants {
        
        /// <summary>
        /// STATus REGISTER POSITION: Operation complete.
        /// </summary>
        public const short RegSre = 1;
        
        /// <summary>
        /// STANDARD EVENT REGISTER POSITION: Operation complete.
        /// </summary>
        public const short RegEse = 3;
        
        /// <summary>
        /// STATUS REGISTER POSITION: A bit in the measurement event register 
        /// group is set
        /// </summary>
        public const short RegMeasEnab = 16;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Measurement Event Register.
        /// </summary>
        public const short RegMeasPtr = 17;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Measurement Negavtive Transition.
        /// </summary>
        public const short RegMeasNtr = 18;
        
        /// <summary>
        /// STATUS REGISTER POSITION: A bit in the Operation sumary register 
        /// group is set.
        /// </summary>
        public const short RegOperEnab = 6;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Operation Event Register.
        /// </summary>
        public const short RegOperPtr = 7;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Negative Operation Transition.
        /// </summary>
        public const short RegOperNtr = 8;
        
        /// <summary>
        /// STATUS REGISTER POSITION: A bit in the Questionable sumary register 
        /// group is set.
        /// </summary>
        public const short RegQuesEnab = 11;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Questionable event Register.
        /// </summary>
        public const short RegQuesPtr = 12;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Questionable Negavtive Transition.
        /// </summary>
        public const short RegQuesNtr = 13;
        
        /// <summary>
        /// STATUS REGISTER POSITION: A bit in the Auxillary register ig group 
        /// is set.
        /// </summary>
        public const short RegAuxEnab = 21;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Auxillary Event Register.
        /// </summary>
        public const short RegAuxPtr = 22;
        
        /// <summary>
        /// STATUS REGISTER POSITION: Auxillary Negavtive Transition.
        /// </summary>
        public const short RegAuxNtr = 23;
        
        /// <summary>
        /// STATUS REGISTER POSITION: The TLWAVE instrument event status register
        /// group has a bit to report.
        /// </summary>
        public const short RegStb = 0;
        
        /// <summary>
        /// STATUS REGISTER POSITION: The TLWAVE has a bit to report from the Standard
        /// event status register group.
        /// </summary>
        public const short RegEsb = 2;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Measurment Condition
        /// </summary>
        public const short RegMeasCond = 14;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Measurment Event
        /// </summary>
        public const short RegMeasEvent = 15;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Operation Condition
        /// </summary>
        public const short RegOperCond = 4;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Operation Event
        /// </summary>
        public const short RegOperEvent = 5;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Questionable Condition
        /// </summary>
        public const short RegQuesCond = 9;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Questionable Event
        /// </summary>
        public const short RegQuesEvent = 10;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Auxillary Condition
        /// </summary>
        public const short RegAuxCond = 19;
        
        /// <summary>
        /// STATUS REGISTER POSITINO: Auxillary Event
        /// </summary>
        public const short RegAuxEvent = 20;
        
        /// <summary>
        /// The units which the wavemeter is representing the measurement value
        /// </summary>
        public const byte MeasUnitWavelengthAir = 0;
        
        /// <summary>
        /// The units which the wavemeter is representing the measurement value
        /// </summary>
        public const byte MeasUnitWavelengthVacuum = 1;
        
        /// <summary>
        /// The units which the wavemeter is representing the measurement value
        /// </summary>
        public const byte MeasUnitFreqency = 2;
        
        /// <summary>
        /// The units which the wavemeter is representing the measurement value
        /// </summary>
        public const byte MeasUnitWavenumber = 3;
        
        /// <summary>
        /// The measurement speed of the wavemeter
        /// </summary>
        public const ushort ModeSlow = 0;
        
        /// <summary>
        /// The measurement speed of the wavemeter
        /// </summary>
        public const ushort ModeFast = 1;
        
        /// <summary>
        /// ENUM: Internal Source.
        /// </summary>
        public const byte SourceInternal = 0;
        
        /// <summary>
        /// ENUM: External Source.
        /// </summary>
        public const byte SourceExternal = 1;
        
        /// <summary>
        /// ENUM: The TLWAVE has been set to automatic gain control.
        /// </summary>
        public const byte GainControlAuto = 0;
        
        /// <summary>
        /// ENUM: The TLWAVE has been set to manual gain control.
        /// </summary>
        public const byte GainControlManual = 1;
    }
}

namespace Thorlabs.ERM200_32.Interop
{
    /// <summary>
    /// Class containing Thorlabs.ERM200_32.Interop constants.
    /// </summary>
    public class TLERM200Constants
    {
        /// <summary>
        /// Service Request Enable Register
        /// </summary>
        public const short Erm200RegSre = 1;

        /// <summary>
        /// Event Status Enable Register
        /// </summary>
        public const short Erm200RegEse = 3;

        /// <summary>
        /// Operation Condition Register Measure Poll Enable Register
        /// </summary>
        public const short Erm200RegMeasEnab = 16;

        /// <summary>
        /// Operation Event Register Measure Poll Enable Register
        /// </summary>
        public const short Erm200RegMeasPtr = 17;

        /// <summary>
        /// Operation Condition Register Measure Transition Filter
        /// </summary>
        public const short Erm200RegMeasNtr = 18;

        /// <summary>
        /// Operation Condition Register Oper Poll Enable Register
        /// </summary>
        public const short Erm200RegOperEnab = 6;

        /// <summary>
        /// Operation Event Register Oper Poll Enable Register
        /// </summary>
        public const short Erm200RegOperPtr = 7;

        /// <summary>
        /// Operation Condition Register Oper Transition Filter
        /// </summary>
        public const short Erm200RegOperNtr = 8;

        /// <summary>
        /// Operation Condition Register Ques Poll Enable Register
        /// </summary>
        public const short Erm200RegQuesEnab = 11;

        /// <summary>
        /// Operation Event Register Ques Poll Enable Register
        /// </summary>
        public const short Erm200RegQuesPtr = 12;

        /// <summary>
        /// Operation Condition Register Ques Transition Filter
        /// </summary>
        public const short Erm200RegQuesNtr = 13;

        /// <summary>
        /// Operation Condition Register Aux Poll Enable Register
        /// </summary>
        public const short Erm200RegAuxEnab = 21;

        /// <summary>
        /// Operation Event Register Aux Poll Enable Register
        /// </summary>
        public const short Erm200RegAuxPtr = 22;

        /// <summary>
        /// Operation Condition Register Aux Transition Filter
        /// </summary>
        public const short Erm200RegAuxNtr = 23;

        /// <summary>
        /// Service Request Register/Condition
        /// </summary>
        public const short Erm200RegStb = 0;

        /// <summary>
        /// Event Status Register
        /// </summary>
        public const short Erm200RegEsb = 2;

        /// <summary>
        /// Operation Condition Register Measure Condition
        /// </summary>
        public const short Erm200RegMeasCond = 14;

        /// <summary>
        /// Operation Event Register Measure Event
        /// </summary>
        public const short Erm200RegMeasEvent = 15;

        /// <summary>
        /// Operation Condition Register Oper Condition
        /// </summary>
        public const short Erm200RegOperCond = 4;

        /// <summary>
        /// Operation Event Register Oper Event
        /// </summary>
        public const short Erm200RegOperEvent = 5;

        /// <summary>
        /// Operation Condition Register Questionable Condition
        /// </summary>
        public const short Erm200RegQuesCond = 9;

        /// <summary>
        /// Operation Event Register Questionable Event
        /// </summary>
        public const short Erm200RegQuesEvent = 10;

        /// <summary>
        /// Operation Condition Register Aux Condition
        /// </summary>
        public const short Erm200RegAuxCond = 19;

        /// <summary>
        /// Operation Event Register Aux Event
        /// </summary>
        public const short Erm200RegAuxEvent = 20;

        /// <summary>
        /// Power unit Watt
        /// </summary>
        public const uint PowerUnitWatt = 0x0;

        /// <summary>
        /// Power unit dBm
        /// </summary>
        public const uint PowerUnitDbm = 0x1;
    }
}

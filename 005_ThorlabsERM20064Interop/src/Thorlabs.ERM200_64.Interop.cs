/*
 * Named numeric codes for the instrument's register interface and power units, held in one
 * constants class. The 24 register codes cover 0 through 23 with no duplicates, so each code names
 * exactly one register.
 */
using System;
using System.Security;

namespace Thorlabs.ERM200_64.Interop
{
    //----------------------------------
    // TLERM200 Class Constants
    //----------------------------------
    public class TLERM200Constants
    {
    // Register Interface
    // status
    public const System.Int16 Erm200RegSre = 1;
    public const System.Int16 Erm200RegEse = 3;

    /// <summary>
    /// The measurement, operation, questionable and auxiliary groups each take five consecutive
    /// codes in the order Cond, Event, Enab, Ptr, Ntr, even though they are declared out of that
    /// order; for example, measurement runs from 14 to 18.
    /// </summary>
    public const System.Int16 Erm200RegMeasEnab = 16;
    public const System.Int16 Erm200RegMeasPtr = 17;
    public const System.Int16 Erm200RegMeasNtr = 18;

    public const System.Int16 Erm200RegOperEnab = 6;
    public const System.Int16 Erm200RegOperPtr = 7;
    public const System.Int16 Erm200RegOperNtr = 8;

    public const System.Int16 Erm200RegQuesEnab = 11;
    public const System.Int16 Erm200RegQuesPtr = 12;
    public const System.Int16 Erm200RegQuesNtr = 13;

    public const System.Int16 Erm200RegAuxEnab = 21;
    public const System.Int16 Erm200RegAuxPtr = 22;
    public const System.Int16 Erm200RegAuxNtr = 23;

    /// <summary>
    /// Stb, Sre, Esb and Ese together take codes 0 to 3.
    /// </summary>
    public const System.Int16 Erm200RegStb = 0;
    public const System.Int16 Erm200RegEsb = 2;

    public const System.Int16 Erm200RegMeasCond  = 14;
    public const System.Int16 Erm200RegMeasEvent = 15;

    public const System.Int16 Erm200RegOperCond  = 4;
    public const System.Int16 Erm200RegOperEvent = 5;
    
    public const System.Int16 Erm200RegQuesCond  = 9;
    public const System.Int16 Erm200RegQuesEvent = 10;

    public const System.Int16 Erm200RegAuxCond  = 19;
    public const System.Int16 Erm200RegAuxEvent = 20;

    // PowerUnit Constants  
    public const UInt32 PowerUnitWatt            = 0;   //!< Sets the measurement unit for power measurements.
    /// <summary>
    /// Watt and Dbm are the only two unit codes, 0 and 1. They are typed UInt32, unlike the Int16
    /// register codes.
    /// </summary>
    public const UInt32 PowerUnitDbm             = 1;   //!< Sets the measurement unit for power measurements.
    }
}

/*
 * Register IDs are typed short, like Register_ID in readRegister and writeRegister, and display
 * values are typed ushort, like the Brightness parameter.
 */
namespace Thorlabs.SPCNT_32.Interop
{
    /// TLSPCNT constant declarations	
    public class TLSPCNTConstants
    {
    	/// <summary>
    	/// The IDs are not in declaration order; for example, OperCond is 4 while OperEvent is 5.
    	/// </summary>
    	public const short SpcntRegSre  = 1;
    	public const short SpcntRegEse  = 3;
    	public const short SpcntRegOperEvent  = 5;
    	public const short SpcntRegOperCond  = 4;
    	public const short SpcntRegOperEnab  = 6;
    	public const short SpcntRegOperPtr  = 7;
    	public const short SpcntRegOperNtr  = 8;
    	public const short SpcntRegQuesEvent  = 10;
    	public const short SpcntRegQuesCond  = 9;
    	public const short SpcntRegQuesEnab  = 11;
    	public const short SpcntRegQuesPtr  = 12;
    	public const short SpcntRegQuesNtr  = 13;
    	public const ushort SpcntDispOff  = 0;
    	public const ushort SpcntDispOn  = 1;
    	public const ushort SpcntDispDimmed  = 2;
    }
}

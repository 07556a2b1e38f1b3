/*
 * Holds named integer constants for an instrument I/O layer in the VISA style, grouped into
 * regions by the setting each one selects. No code runs here: callers pass these values to methods
 * that take numeric modes, masks or attribute values. Within each region the values are distinct,
 * so one number maps back to one name.
 */
namespace Thorlabs.PriroRix.Interop
{
    public static class Vi_Definitions
    {
        #region Interface Type

        public const int VI_INTF_ASRL = 4;
        public const int VI_INTF_USB = 7;

        #endregion

        #region Protocol

        public const int VI_PROT_NORMAL = 1;
        public const int VI_PROT_FDC = 2;
        public const int VI_PROT_HS488 = 3;
        public const int VI_PROT_4882_STRS = 4;
        public const int VI_PROT_USBTMC_VENDOR = 5;

        #endregion

        #region Buffer Type

        public const int VI_FDC_NORMAL = 1;
        public const int VI_FDC_STREAM = 2;

        #endregion

        #region Events

        public const int VI_QUEUE = 1;
        public const int VI_HNDLR = 2;
        public const int VI_SUSPEND_HNDLR = 4;
        /// <summary>
        /// The lower 16 bits are all set, so this covers VI_QUEUE, VI_HNDLR and VI_SUSPEND_HNDLR
        /// (1, 2 and 4) at once.
        /// </summary>
        public const int VI_ALL_MECH = 0xffff;
        public const int VI_ANY_HNDLR = 0;

        #endregion

        #region Triggering Protocol

        public const int VI_TRIG_PROT_DEFAULT = 0;
        public const int VI_TRIG_PROT_ON = 1;
        public const int VI_TRIG_PROT_OFF = 2;
        public const int VI_TRIG_PROT_SYNC = 5;
        public const int VI_TRIG_PROT_RESERVE = 6;
        public const int VI_TRIG_PROT_UNRESERVE = 7;

        #endregion

        #region Flush Buffer Mask

        /// <summary>
        /// These are powers of two, so they can be OR'd into one mask and tested one by one, for
        /// example VI_READ_BUF | VI_WRITE_BUF gives 3.
        /// </summary>
        public const int VI_READ_BUF = 1;
        public const int VI_WRITE_BUF = 2;
        public const int VI_READ_BUF_DISCARD = 4;
        public const int VI_WRITE_BUF_DISCARD = 8;
        public const int VI_IO_IN_BUF = 16;
        public const int VI_IO_OUT_BUF = 32;
        public const int VI_IO_IN_BUF_DISCARD = 64;
        public const int VI_IO_OUT_BUF_DISCARD = 128;

        #endregion

        #region Buffer Mode

        public const int VI_FLUSH_ON_ACCESS = 1;
        public const int VI_FLUSH_WHEN_FULL = 2;
        public const int VI_FLUSH_DISABLE = 3;

        #endregion

        #region Address Space

        public const int VI_NMAPPED = 1;
        public const int VI_USE_OPERS = 2;
        public const int VI_DEREF_ADDR = 3;
        public const int VI_DEREF_ADDR_BYTE_SWAP = 4;

        #endregion

        #region StartUp Attributes

        /// <summary>
        /// Typed as long, and the infinite timeout below as ulong, unlike the int constants around
        /// them, so using them where an int is expected needs a cast.
        /// </summary>
        public const long VI_TMO_IMMEDIATE = 0L;
        /// <summary>
        /// This is the largest unsigned 32-bit value.
        /// </summary>
        public const ulong VI_TMO_INFINITE = 0xffffffffUL;  // 4,294,967,295.
        public const int VI_NO_LOCK = 0;
        public const int VI_EXCLUSIVE_LOCK = 1;
        public const int VI_SHARED_LOCK = 2;
        /// <summary>
        /// The bit 4 does not overlap the lock values 1 and 2, so OR-ing it with a lock mode keeps
        /// both parts readable.
        /// </summary>
        public const int VI_LOAD_CONFIG = 4;
        public const int VI_NO_SEC_ADDR = 0xffff;

        #endregion

        #region Serial Parity

        public const int VI_ASRL_PAR_NONE = 0;
        public const int VI_ASRL_PAR_ODD = 1;
        public const int VI_ASRL_PAR_EVEN = 2;
        public const int VI_ASRL_PAR_MARK = 3;
        public const int VI_ASRL_PAR_SPACE = 4;

        #endregion

        #region Serial Stop Bits

        /// <summary>
        /// Stop bits are scaled by ten: 10, 15 and 20 mean one, one and a half and two bits.
        /// </summary>
        public const int VI_ASRL_STOP_ONE = 10;
        public const int VI_ASRL_STOP_ONE5 = 15;
        public const int VI_ASRL_STOP_TWO = 20;

        #endregion

        #region Serial Flow Control

        public const int VI_ASRL_FLOW_NONE = 0;
        public const int VI_ASRL_FLOW_XON_XOFF = 1;
        public const int VI_ASRL_FLOW_RTS_CTS = 2;
        public const int VI_ASRL_FLOW_DTR_DSR = 4;

        #endregion

        #region Serial End Mode for Reads

        public const int VI_ASRL_END_NONE = 0;
        public const int VI_ASRL_END_LAST_BIT = 1;
        public const int VI_ASRL_END_TERMCHAR = 2;
        public const int VI_ASRL_END_BREAK = 3;

        #endregion

        #region Line State

        public const int VI_STATE_ASSERTED = 1;
        public const int VI_STATE_UNASSERTED = 0;
        /// <summary>
        /// Negative, so it can never be confused with the asserted (1) or unasserted (0) states.
        /// </summary>
        public const int VI_STATE_UNKNOWN = -1;

        #endregion

        #region Byte Order

        public const int VI_BIG_ENDIAN = 0;
        public const int VI_LITTLE_ENDIAN = 1;

        #endregion
    }
}

using System.Linq;

namespace Powermeter
{
    /// <summary>
    /// Bit values of SCPI status registers
    /// <para>copied from TLPIN.H</para>
    /// </summary>
    public class OpStatusRegister
    {
        public const short SCPI_STATUS_WAITING_TRIGGER = 32;

		public const short SCPI_STATUS_CONNECTED = 256;

	    /// <summary>
	    /// Set when a triggered measurement result can be fetched; the pyro recording checks this
	    /// bit.
	    /// </summary>
	    public const short SCPI_STATUS_READY_TO_FETCH = 512;

    }
}

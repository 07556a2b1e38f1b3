/*
 * Gives each Intel HEX record kind its numeric record-type field value.
 */
namespace Thorlabs.HexLib_32
{
    public enum IntelHexRecordType
    {
        INTEL_HEX_DATA_RECORD          = 0,
        INTEL_HEX_EOF_RECORD           = 1,
        INTEL_HEX_EXT_SEG_ADDR_RECORD  = 2,
        INTEL_HEX_EXT_LIN_ADDR_RECORD  = 4,
        INTEL_HEX_START_LIN_ADDR_RECORD = 5
    }
}

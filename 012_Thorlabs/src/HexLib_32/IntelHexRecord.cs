/*
 * Holds the decoded header fields and checksum of one Intel HEX record; the data bytes stay in the
 * reader's buffer, not here.
 */
namespace Thorlabs.HexLib_32
{
    public class IntelHexRecord
    {
        public byte Length { get; set; }
        public ushort SubSeqDataAddr { get; set; }
        public IntelHexRecordType Type { get; set; }
        public byte Crc { get; set; }

        public override string ToString()
        {
            // E.g. length 3, type 0, address 0x30 and CRC 0x1E print "Len: 3 Type: 0 Addr: 0x0030
            // CRC: 0x1E".
            return ("Len: " + Length + " Type: " + (int)Type + " Addr: 0x" + SubSeqDataAddr.ToString("X4") + " CRC: 0x" + Crc.ToString("X2"));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var comp = (IntelHexRecord)obj;

            return (comp.Crc == Crc && comp.Type == Type && comp.Length == Length && comp.SubSeqDataAddr == SubSeqDataAddr);
        }

        public override int GetHashCode()
        {
            // Uses only fields that Equals also compares, so equal records get equal hashes.
            return (Crc.GetHashCode() - Type.GetHashCode() - Length.GetHashCode() - Length.GetHashCode());
        }
    }
}

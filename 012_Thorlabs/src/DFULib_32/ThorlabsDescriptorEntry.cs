/*
 * Holds a vendor ID, product ID and BCD version as one immutable three-item tuple, treats two
 * entries as equal when vendor and product match and the other's version is the same or newer, and
 * prints all three as four-digit hex.
 */
using System;
using System.Text;

namespace Thorlabs.DFULib_32
{
    public class ThorlabsDescriptorEntry : Tuple<UInt16, UInt16, UInt16>
    {
        public ThorlabsDescriptorEntry(UInt16 vid, UInt16 pid, UInt16 versBCD) : base(vid, pid, versBCD) { }

        public override bool Equals(Object obj)
        {
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ThorlabsDescriptorEntry tdevObj = (ThorlabsDescriptorEntry)obj;
            // The match depends on direction: with this version 0x0102, an argument at 0x0105
            // matches, but the reverse call returns false.
            return (tdevObj.Item1 == this.Item1) && (tdevObj.Item2 == this.Item2) && !(tdevObj.Item3 < this.Item3); // Versions should be same or newer
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override String ToString()
        {
            StringBuilder s = new StringBuilder(40);
            s.Append("Thorlabs descriptor device <VED, PID, FwVers>: 0x");
            s.Append(Item1.ToString("X4"));
            s.Append(", 0x");
            s.Append(Item2.ToString("X4"));
            s.Append(", 0x");
            s.Append(Item3.ToString("X4"));
            return s.ToString();
        }
    }
}

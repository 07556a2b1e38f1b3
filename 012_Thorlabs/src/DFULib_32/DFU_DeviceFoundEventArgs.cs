using System;
using System.Text;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// The class representing device found event arguments
    /// </summary>
    public class DFU_DeviceFoundEventArgs : EventArgs
    {
        /// <summary>
        /// The device resource string
        /// </summary>
        public string ResStr { get; }

        /// <summary>
        /// The device name string
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The device serial number or - in DFU mode - the alias of DFU serial
        /// </summary>
        public string Serial { get; }

        /// <summary>
        /// The device manufacturer string
        /// </summary>
        public string Manf { get; }

        /// <summary>
        /// The current PID
        /// </summary>
        public ushort PID { get; }

        /// <summary>
        /// The current VID
        /// </summary>
        public ushort VID { get; }

        /// <summary>
        /// TRUE for Runime mode devices, FALSE for DFU mode
        /// </summary>
        public bool RuntimeMode { get; }

        /// <summary>
        /// The current device version
        /// </summary>
        public ushort VersBCD { get; }

        /// <summary>
        /// The constructor called for search DFU mode devices
        /// Only the device PID, VID and Resource string is available at this point
        /// </summary>
        public DFU_DeviceFoundEventArgs(DFU_Device prot)
        {
            if (prot == null)
            {
                throw new ArgumentNullException("Can not read from null device");
            }
            // In DFU mode only the IDs and the resource string are queried. Name, Serial and Manf
            // stay null.
            PID = prot.QueryDeviceProductID();
            VID = prot.QueryDeviceVendorID();
            ResStr = prot.ResourceStr;
            Serial = Manf = Name = null;
            RuntimeMode = false;
        }

        /// <summary>
        /// The constructor called for search Runtime mode devices
        /// The current PID, VID, Name, Manufacturer Serial, VersBCD, and Resource string is available at this point
        /// </summary>
        public DFU_DeviceFoundEventArgs(UInt16 pid, UInt16 vid, DFU_Device prot)
        {
            if (prot == null)
            {
                throw new ArgumentNullException("Can not read from null device");
            }
            // PID and VID come from the caller, not from the device.
            PID = pid;
            VID = vid;
            StringBuilder retString = new StringBuilder();
            prot.QueryDeviceModelName(retString);
            ResStr = prot.ResourceStr;
            Name = retString.ToString();
            // One builder is reused across the queries, so it is cleared after each read to keep
            // values from concatenating.
            retString.Clear();
            prot.QueryDeviceManufacturer(retString);
            Manf = retString.ToString();
            retString.Clear();
            prot.QueryDeviceSerialNumber(retString);
            Serial = retString.ToString();
            retString.Clear();
            VersBCD = prot.QueryDeviceBCDDevice();
            RuntimeMode = true;
        }

        /// <summary>
        /// Overridden method for debug output on console
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuild = new StringBuilder();
            if (RuntimeMode)
            {
                strBuild.Append("DFU Runtime device - ");
            }
            else
            {
                strBuild.Append("DFU mode device - ");
            }
            if (Name != null)
            {
                strBuild.Append(" Name: " + Name);
            }
            if (Serial != null)
            {
                strBuild.Append(" Serial: " + Serial);
            }
            if (Manf != null)
            {
                strBuild.Append(" Manf: " + Manf);
            }
            strBuild.Append(" (PID/VID): 0x");
            strBuild.Append(PID.ToString("X"));
            strBuild.Append("/ 0x");
            strBuild.Append(VID.ToString("X"));
            strBuild.Append(")");
            return strBuild.ToString();
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj == null) || (this.GetType() != obj.GetType()))
            {
                return false;
            }
            DFU_DeviceFoundEventArgs other = (DFU_DeviceFoundEventArgs)obj;
            // PID, VID and VersBCD are not compared. Two events for the same resource and strings
            // are equal even when their IDs differ.
            return (
                ResStr == other.ResStr &&
                RuntimeMode == other.RuntimeMode &&
                Name == other.Name &&
                Manf == other.Manf &&
                Serial == other.Serial
                );
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        public override int GetHashCode()
        {
            // A non-null Manf is taken to mean the runtime constructor ran, so Name and Serial are
            // assumed non-null too. A null ResStr would throw in either branch.
            if (Manf != null)
            {
                return ResStr.GetHashCode() - RuntimeMode.GetHashCode() - Name.GetHashCode() - Manf.GetHashCode() - Serial.GetHashCode();
            }
            return ResStr.GetHashCode() - RuntimeMode.GetHashCode();
        }

        /// <summary>
        /// Convert a packed BCD version into readable format
        /// </summary>
        public static string VersionInfoBCDToString(ushort versBCD)
        {
            // The low byte holds two nibbles and the high byte is the major number. For example,
            // 0x0123 gives "1.2.3" and 0x1A45 gives "26.4.5".
            byte vb1 = (byte)(versBCD & 0x0F);
            byte vb2 = (byte)((versBCD >> 4) & 0x0F);
            byte vb3 = (byte)(versBCD >> 8);
            StringBuilder sb = new StringBuilder(10);
            sb.Append(vb3);
            sb.Append(".");
            sb.Append(vb2);
            sb.Append(".");
            sb.Append(vb1);
            return sb.ToString();
        }
    }
}

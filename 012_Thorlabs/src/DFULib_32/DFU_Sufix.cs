using System;
using System.IO;
using System.Text;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// Class contains fields of DFU Sufix of a DFU file
    /// </summary>
    public class DFU_Sufix
    {
        /// <summary>
        /// Fixed dfu sufix size of 16 bytes, means written 16 extra bytes at end of the file
        /// </summary>
        public const uint SUFIX_SIZE_BYTES = 16;
        /// <summary>
        /// Device release number (BCD) stored in the sufix
        /// </summary>
        public ushort DeviceID { get; internal set; }
        /// <summary>
        /// Product ID stored in the sufix
        /// </summary>
        public ushort ProductID { get; internal set; }
        /// <summary>
        /// Vendor ID stored in the sufix
        /// </summary>
        public ushort VendorID { get; internal set; }
        /// <summary>
        /// Should be always '>= 0x10'
        /// </summary>
        private readonly byte BcdDFULow;
        /// <summary>
        /// Should be always 0x01
        /// </summary>
        private readonly byte BcdDFUHigh;
        /// <summary>
        /// Should be always 'U' or 0x55
        /// </summary>
        private readonly byte BcdSig0;
        /// <summary>
        /// Should be always 'F' or 0x46
        /// </summary>
        private readonly byte BcdSig1;
        /// <summary>
        /// Should be always 'D' or 0x44
        /// </summary>
        private readonly byte BcdSig2;
        /// <summary>
        /// Should be always 0x10
        /// </summary>
        private readonly byte BLength;
        /// <summary>
        /// Contains CRC of DFU payload, calculated as described in 
        /// the USB DFU 1.1 specification
        /// </summary>
        public UInt32 CRC { get; internal set; }
        /// <summary>
        /// Tell user if DFU sufix object is valid and can be used to write an sufix
        /// </summary>
        public bool IsValid { get; internal set; }

        /// <summary>
        /// Constructor to read DFU sufix from open file stream, "stream" is not closed at end
        /// User has to check that "stream" is long enough before with e.g. new DFU_File(path).Length
        /// Advances stream position by 16 bytes
        /// </summary>
        public DFU_Sufix(Stream stream)
        {
            // Stays false until Validate passes, so a suffix read from a file cannot be persisted
            // or printed as valid before it has been checked.
            IsValid = false;
            // Bytes arrive in suffix order: device, product and vendor as little-endian pairs,
            // then the spec number, the signature, the length and the CRC. The order here must
            // match Persist byte for byte.
            byte deviceLow = ReadByteStream(stream);
            byte deviceHigh = ReadByteStream(stream);
            byte productLow = ReadByteStream(stream);
            byte productHigh = ReadByteStream(stream);
            byte vendorLow = ReadByteStream(stream);
            byte vendorHigh = ReadByteStream(stream);
            BcdDFULow = ReadByteStream(stream);
            BcdDFUHigh = ReadByteStream(stream);
            BcdSig0 = ReadByteStream(stream);
            BcdSig1 = ReadByteStream(stream);
            BcdSig2 = ReadByteStream(stream);
            BLength = ReadByteStream(stream);
            byte crc1 = ReadByteStream(stream);
            byte crc2 = ReadByteStream(stream);
            byte crc3 = ReadByteStream(stream);
            byte crc4 = ReadByteStream(stream);
            // Little-endian assembly, so the bytes 0x78, 0x56, 0x34, 0x12 give 0x12345678.
            CRC = crc1 | (((UInt32)crc2) << 8) | (((UInt32)crc3) << 16) | (((UInt32)crc4) << 24);
            DeviceID = (ushort)(deviceLow | (deviceHigh << 8));
            ProductID = (ushort)(productLow | (productHigh << 8));
            VendorID = (ushort)(vendorLow | (vendorHigh << 8));
        }

        /// <summary>
        /// Constructor to create a valid DFU sufix
        /// </summary>
        public DFU_Sufix(ANSI_X366_CRC payloadCRC, ushort vendorId, ushort productID, ushort versionBCD)
        {
            // The payload CRC object is fed the first 12 suffix bytes. That is everything but the
            // CRC itself, which is what ReadSufix covers when it checks all but the last 4 bytes
            // of the file.
            if (payloadCRC == null)
            {
                throw new ArgumentNullException("Can not write sufix with null payload CRC object");
            }
            // The bytes are fed to the CRC in the exact order Persist writes them. A different
            // order here would give a CRC that never matches on read.
            Byte lowerDev = (byte)(versionBCD & 0xFF);
            payloadCRC.CRC(lowerDev);
            Byte upperDev = (byte)((versionBCD >> 8) & 0xFF);
            payloadCRC.CRC(upperDev);
            this.DeviceID = versionBCD;
            Byte lowerProd = (byte)(productID & 0xFF);
            payloadCRC.CRC(lowerProd);
            Byte upperProd = (byte)((productID >> 8) & 0xFF);
            payloadCRC.CRC(upperProd);
            this.ProductID = productID;
            Byte lowerVen = (byte)(vendorId & 0xFF);
            payloadCRC.CRC(lowerVen);
            Byte upperVen = (byte)(((vendorId) >> 8) & 0xFF);
            payloadCRC.CRC(upperVen);
            this.VendorID = vendorId;
            this.BcdDFULow = 0x10;
            payloadCRC.CRC(this.BcdDFULow);
            this.BcdDFUHigh = 0x01;
            payloadCRC.CRC(this.BcdDFUHigh);
            this.BcdSig0 = Convert.ToByte('U');
            payloadCRC.CRC(this.BcdSig0);
            this.BcdSig1 = Convert.ToByte('F');
            payloadCRC.CRC(this.BcdSig1);
            this.BcdSig2 = Convert.ToByte('D');
            payloadCRC.CRC(this.BcdSig2);
            this.BLength = 0x10;
            payloadCRC.CRC(this.BLength);
            // This is taken only after all 12 header bytes are fed. Note that the passed CRC
            // object keeps the updates, so building a second suffix from it would give a different
            // CRC.
            this.CRC = payloadCRC.Crc;
            this.IsValid = true;
        }

        /// <summary>
        /// Method to validate read DFU sufix against expected one
        /// </summary>
        public void Validate(UInt32 dwCRC)
        {
            // The checks run in a fixed order: spec number, signature, length, then CRC. A file
            // with several faults therefore reports only the first one hit.
            if ((BcdDFULow < 0x10) || (BcdDFUHigh != 0x01))
            {
                throw new DFU_SufixException(DFU_SufixException.Code.SPEC_NUM_MISSMATCH);
            }
            if ((BcdSig0 != Convert.ToByte('U')) || (BcdSig1 != Convert.ToByte('F')) || (BcdSig2 != Convert.ToByte('D')))
            {
                throw new DFU_SufixException(DFU_SufixException.Code.SIG_MISSMATCH);
            }
            if (BLength != 0x10)
            {
                throw new DFU_SufixException(DFU_SufixException.Code.LENGH_MISSMATCH);
            }
            if (CRC != dwCRC)
            {
                throw new DFU_SufixException(DFU_SufixException.Code.CRC_MISSMATCH);
            }
            // This is the only place a read suffix becomes valid, so IsValid means every field and
            // the CRC matched.
            IsValid = true;
        }

        /// <summary>
        /// Overridden method for readable class output
        /// </summary>
        public override string ToString()
        {
            if (!IsValid)
            {
                return "Invalid DFU Sufix object";
            }
            StringBuilder strBuild = new StringBuilder(40);
            strBuild.Append("DFU Sufix for device<DEV, PID, VED>: 0x");
            strBuild.Append(DeviceID.ToString("X4"));
            strBuild.Append(", 0x");
            strBuild.Append(ProductID.ToString("X4"));
            strBuild.Append(", 0x");
            strBuild.Append(VendorID.ToString("X4"));
            return strBuild.ToString();
        }

        /// <summary>
        /// Overridden method, just compare both CRCs at the moment
        /// </summary>
        public override bool Equals(object obj)
        {
            // The exact type is compared rather than using "is", so a subclass instance never
            // equals a base instance.
            if ((obj == null) || (this.GetType() != obj.GetType()))
            {
                return false;
            }
            DFU_Sufix other = (DFU_Sufix)obj;
            // Only the CRC is compared, so two suffixes with different IDs but the same CRC count
            // as equal. This stays consistent with GetHashCode.
            return (other.CRC == this.CRC) ? true : false;
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        public override int GetHashCode()
        {
            return this.CRC.GetHashCode();
        }

        /// <summary>
        /// Write current content into the stream
        /// </summary>
        public void Persist(FileStream stream)
        {
            // The stream is written from its current position, so the caller must have placed it
            // at the end of the payload.
            if (stream == null)
            {
                throw new ArgumentNullException("Can not write to null stream");
            }
            if (!IsValid)
            {
                throw new InvalidOperationException("Sufix object is invalid can not write");
            }
            stream.WriteByte((byte)(DeviceID));
            stream.WriteByte((byte)(DeviceID >> 8));
            stream.WriteByte((byte)(ProductID));
            stream.WriteByte((byte)(ProductID >> 8));
            stream.WriteByte((byte)(VendorID));
            stream.WriteByte((byte)(VendorID >> 8));
            stream.WriteByte(this.BcdDFULow);
            stream.WriteByte(this.BcdDFUHigh);
            stream.WriteByte(this.BcdSig0);
            stream.WriteByte(this.BcdSig1);
            stream.WriteByte(this.BcdSig2);
            stream.WriteByte(this.BLength);
            stream.WriteByte((byte)CRC);
            stream.WriteByte((byte)(CRC >> 8));
            stream.WriteByte((byte)(CRC >> 16));
            stream.WriteByte((byte)(CRC >> 24));
        }

        /// <summary>
        /// Read exactly one byte or throw exception at end of file
        /// </summary>
        private byte ReadByteStream(Stream stream)
        {
            // ReadByte returns -1 at the end, which is turned into a suffix error rather than a
            // zero byte being used.
            int byteRead = stream.ReadByte();
            if (byteRead < 0)
            {
                throw new DFU_SufixException(DFU_SufixException.Code.STREAM_END_ERR);
            }
            return Convert.ToByte(byteRead);
        }
    }
}

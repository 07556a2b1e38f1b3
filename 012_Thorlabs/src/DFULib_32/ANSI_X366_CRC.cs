using System;
using System.IO;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// CRC of the DFU suffix (dwCRC, USB DFU 1.1): CRC-32 with the reflected polynomial 0xEDB88320,
    /// initial value 0xFFFFFFFF and no final XOR, taken over the file up to its last four bytes.
    /// </summary>
    public class ANSI_X366_CRC
    {
        /// <summary>
        /// CRC over all bytes passed to CRC(byte) so far
        /// </summary>
        public UInt32 Crc { get; private set; }

        public ANSI_X366_CRC()
        {
            Crc = 0xFFFFFFFF;
        }

        /// <summary>
        /// Adds one byte to the CRC
        /// </summary>
        public void CRC(byte data)
        {
            UInt32 crc = Crc ^ data;
            for (int bit = 0; bit < 8; bit++)
            {
                crc = ((crc & 1) != 0) ? ((crc >> 1) ^ 0xEDB88320) : (crc >> 1);
            }
            Crc = crc;
        }

        /// <summary>
        /// CRC of the stream bytes from start up to (not including) end; moves the stream position
        /// </summary>
        public static UInt32 StreamCRC(Stream stream, long start, long end)
        {
            ANSI_X366_CRC crc = new ANSI_X366_CRC();
            byte[] buffer = new byte[4096];
            stream.Position = start;
            while (start < end)
            {
                int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, end - start));
                if (read <= 0)
                {
                    break;
                }
                for (int i = 0; i < read; i++)
                {
                    crc.CRC(buffer[i]);
                }
                start += read;
            }
            return crc.Crc;
        }
    }
}

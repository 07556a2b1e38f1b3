/*
 * Provides line-by-line hex file reading. The base class wraps the given FileStream in a
 * StreamReader and feeds each line to a format-specific ParseHexRecord until that method reports
 * the requested range complete. HEX_ReaderException reports record-level format errors together
 * with the offending line.
 */
using System;
using System.IO;

namespace Thorlabs.HexLib_32
{
    public class HEX_ReaderException : Exception
    {
        public enum Code { INV_REC_START, INV_TYPE, CRC_MISSMATCH, INV_RECORT_FORMAT }
        public Code ExcCode { get; }
        public string Line { get; }

        /// <summary>
        /// Indexed by (int)code, so the order here must match the Code enumeration.
        /// </summary>
        private static readonly string[] enDescription =
        {
            "Invalid start of intel hex record",
            "Invalid intel hex record type detected",
            "Hex record CRC missmatch",
            "Hex record violates record type structure"
        };

        public HEX_ReaderException(Code code) : base(enDescription[(int)code])
        {
            this.ExcCode = code;
            this.Line = null;
        }

        public HEX_ReaderException(Code code, string line) : base(enDescription[(int)code])
        {
            this.ExcCode = code;
            this.Line = line;
        }
    }

    public abstract class HEX_FileReader : IDisposable
    {
        private StreamReader LineReaderStream;

        public HEX_FileReader(FileStream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("Can not read hex data from null stream");
            }
            LineReaderStream = new StreamReader(stream);
        }

        public void Dispose()
        {
            // Closing the StreamReader also closes the FileStream passed to the constructor.
            LineReaderStream?.Close();
        }

        
        public byte[] ReadHexFile(UInt64 start, UInt64 length)
        {
            string line;
            // Sized to the requested length. The subclass fills it, and it is handed back only
            // when a record reports the range done; if the file ends first, null is returned
            // instead.
            var outputBuf = new byte[length];

            while ((line = LineReaderStream.ReadLine()) != null)
            {
                bool done = ParseHexRecord(line, start, length, outputBuf);
                if (done)
                {
                    return outputBuf;
                }
            }

            return null;
        }

        protected abstract bool ParseHexRecord(string line, UInt64 start, UInt64 length, byte[] result);
    }

}

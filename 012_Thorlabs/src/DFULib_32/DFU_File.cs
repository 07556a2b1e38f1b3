using System;
using System.IO;
using Thorlabs.HexLib_32;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// Class represents an DFU file (intended to carry HEX blocks) including some basic checking routines
    /// </summary>
    public class DFU_File : Stream
    {
        /// <summary>
        /// The source file on disk, can be null (for example when created for write)
        /// </summary>
        private readonly FileInfo FInfo;
        /// <summary>
        /// Opened Stream handle
        /// </summary>
        private FileStream DFU_FileStream;
        /// <summary>
        /// In case of write operation sums up all payload bytes written to create payload CRC later
        /// </summary>
        private readonly ANSI_X366_CRC WriteCRC;

        /// <summary>
        /// The present path (check if path exists with Exists() property)
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Length of the stream
        /// </summary>
        public override long Length
        {
            get
            {
                // A closed or unopened stream reports 0 instead of throwing.
                if (DFU_FileStream == null)
                {
                    return 0;
                }
                else if (DFU_FileStream.Length < DFU_Sufix.SUFIX_SIZE_BYTES)
                {
                    return 0;
                }
                else
                {
                    // The value excludes the suffix. For example, a 1040-byte file reports 1024.
                    return DFU_FileStream.Length - DFU_Sufix.SUFIX_SIZE_BYTES;
                }
            }
        }

        /// <summary>
        /// Current position in the stream or 0 if not set before
        /// </summary>
        public override long Position
        {
            get { return (DFU_FileStream == null) ? 0 : DFU_FileStream.Position;}
            set 
            {
                if (DFU_FileStream == null)
                {
                    return;
                }
                DFU_FileStream.Position = value;
            }
        }

        /// <summary>
        /// Returns always 'true' because Read is implemented in this class
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Returns always 'true' because CanSeek is implemented in this class
        /// </summary>
        public override bool CanSeek
        {
            get { return true; }
        }

        /// <summary>
        /// Returns always 'true' because Write is implemented in this class
        /// </summary>
        public override bool CanWrite
        {
            get { return true;}
        }

        /// <summary>
        /// Create a file wrapper for path, can be read or opened for write (create file if not exists)
        /// </summary>
        /// <param name="path">Path to the file</param>
        /// <param name="forceWrite">If false and file exists, then open it for read only,
        /// set this parameter to true to force opening stream for writing (will overwrite existing file)</param>
        /// <exception cref="DFU_FileException">In case of invalid file path value</exception>
        public DFU_File(string path, bool forceWrite = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new DFU_FileException(DFU_FileException.Code.DFU_PATH_INVALID);
            }
            try
            {
                // GetFullPath is called only to reject malformed paths. Its result is discarded.
                System.IO.Path.GetFullPath(path);
            }
            catch (Exception)
            {
                throw new DFU_FileException(DFU_FileException.Code.DFU_PATH_INVALID);
            }
            // An existing file opens read-only unless forceWrite is set. Otherwise the file is
            // opened for writing and the CRC accumulator is created, which marks write mode for
            // the rest of the class.
            if (File.Exists(path) && (!forceWrite))
            {
                // FInfo is set only in read mode. Other members use FInfo == null to mean write
                // mode.
                DFU_FileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
                FInfo = new FileInfo(path);
            }
            else
            {
                FInfo = null;
                WriteCRC = new ANSI_X366_CRC();
                // Create truncates an existing file, so no old bytes remain past whatever is
                // written.
                DFU_FileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
            }
            Path = path;
        }

        /// <summary>
        /// Read DFU sufix from end of file
        /// </summary>
        /// <returns>null in case of an invalid file of in case of file was openend for write</returns>
        /// <exception cref="DFU_SufixException">In case of sufix read issues like CRC check failed</exception>
        public DFU_Sufix ReadSufix()
        {
            // In write mode FInfo is null, so this returns null and the check below is never
            // reached.
            if (FInfo == null)
            {
                return null;
            }
            if (WriteCRC != null)
            {
                throw new InvalidOperationException("Internal file stream is not opened for writing");
            }
            UInt32 crc = 0;
            // The caller's position is saved because the CRC scan and the suffix read both move
            // the stream.
            long maintainPos = DFU_FileStream.Position;
            if (DFU_FileStream.Length < DFU_Sufix.SUFIX_SIZE_BYTES)
            {
                throw new DFU_SufixException(DFU_SufixException.Code.STREAM_END_ERR);
            }
            DFU_Sufix dfuSufix = null;
            try
            {
                //Determine the CRC of the firmware, skip the last 4 bytes which represent the DFU_CRC
                crc = ANSI_X366_CRC.StreamCRC(DFU_FileStream, 0, (DFU_FileStream.Length - 4));
                //Seek to start of sufix
                DFU_FileStream.Position = DFU_FileStream.Length - DFU_Sufix.SUFIX_SIZE_BYTES;
                // Reading advances exactly 16 bytes from Length - 16, which consumes the whole
                // suffix.
                dfuSufix = new DFU_Sufix(DFU_FileStream);
                dfuSufix.Validate(crc);
            }
            finally
            {
                // This runs even when validation throws, so the caller's position is always
                // restored.
                DFU_FileStream.Seek(maintainPos, SeekOrigin.Begin);
                DFU_FileStream.Position = maintainPos;
            }
            return dfuSufix;
        }

        /// <summary>
        /// Write DFU sufix to end of file
        /// </summary>
        /// <exception cref="DFU_SufixException">In case of sufix write issues</exception>
        public void WriteSufix(ushort vid, ushort pid, ushort fwBCD)
        {
            if (WriteCRC == null)
            {
                throw new InvalidOperationException("Internal file stream is not opened for writing");
            }
            // The suffix is built from the CRC of every byte passed through Write so far. Calling
            // this more than once extends the same CRC and appends another suffix.
            DFU_Sufix dfuSufix = new DFU_Sufix(WriteCRC, vid, pid, fwBCD);
            dfuSufix.Persist(DFU_FileStream);
        }

        /// <summary>
        /// Read the version info from current position + given offset for 32 byte
        /// </summary>
        /// <param name="addr">The address os version info (0 for base address) in file</param>
        /// <param name="signature">Check that signature was found in version info</param>
        /// <returns>VersionInfo class or null in case of file opened for write</returns>
        /// <exception cref="InvalidDataException">If file contaisn no valid hex or VI not found</exception>
        public VersionInfo ReadVersionInfo(uint addr, string signature)
        {
            if (FInfo == null)
            {
                return null;
            }
            // The position is restored on both the failure path and the success path, because the
            // HEX reader consumes the stream.
            long preserve = DFU_FileStream.Position;
            byte[] viBlock;
            try
            {
                IntelHEX_Reader hexReader = new IntelHEX_Reader(DFU_FileStream);
                viBlock = hexReader.ReadHexFile(addr, VersionInfo.VERINFO_SIZE);
            }
            catch (Exception e)
            {
                DFU_FileStream.Position = preserve;
                // The inner exception is folded into the message text rather than kept as
                // InnerException.
                throw new InvalidDataException("Could not find verinfo at given address. Details: " + e);
            }
            VersionInfo vi = null;
            try
            {
                // Validation failures from VersionInfo pass out unchanged. Only the position is
                // restored.
                vi = new VersionInfo(viBlock);
                vi.Validate(signature);
            }
            finally
            {
                DFU_FileStream.Position = preserve;
            }
            return vi;
        }

        /// <summary>
        /// Return length of file, excluding 16 byte DFU payload and crc
        /// </summary>
        public long GetPayloadSize()
        {
            // This uses the file size from when FInfo was created and is 0 in write mode. A file
            // of exactly 16 bytes has no payload.
            if ((FInfo == null) || (FInfo.Length <= DFU_Sufix.SUFIX_SIZE_BYTES))
            {
                return 0;
            }
            return FInfo.Length - DFU_Sufix.SUFIX_SIZE_BYTES;
        }

        /// <summary>
        /// Returns true if file (on disk) exists or false in case of invalid file object or on create new file operation
        /// </summary>
        public bool Exists()
        {
            return (FInfo != null) && FInfo.Exists;
        }

        /// <summary>
        /// Overridden method for show debug output
        /// </summary>
        public override string ToString()
        {
            return "DFU File: " + Path;
        }

        /// <summary>
        /// Overridden method, simply compare paths for equality
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj == null) || (this.GetType() != obj.GetType()))
            {
                return false;
            }
            DFU_File other = (DFU_File)obj;
            // Equality uses the path string as given, so two different spellings of the same file
            // are not equal.
            return String.Equals(other.Path, this.Path) ? true : false;
        }

        /// <summary>
        /// Overridden method
        /// </summary>
        public override int GetHashCode()
        {
            return this.Path.GetHashCode();
        }

        /// <summary>
        /// Clear all buffers for this stream and causes any buffered data to be written to the underlying device. 
        /// </summary>
        public override void Flush()
        {
            if (this.DFU_FileStream == null)
            {
                throw new ObjectDisposedException("Internal file stream closed already");
            }
            this.DFU_FileStream.Flush();
        }

        /// <summary>
        /// Sets the position within the current stream.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (this.DFU_FileStream == null)
            {
                throw new ObjectDisposedException("Internal file stream closed already");
            }
            return this.DFU_FileStream.Seek(offset, origin);
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        public override void SetLength(long value)
        {
            if (this.DFU_FileStream == null)
            {
                throw new ObjectDisposedException("Internal file stream closed already");
            }
            this.DFU_FileStream.SetLength(value);
        }

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read. 
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.DFU_FileStream == null)
            {
                throw new ObjectDisposedException("Internal file stream closed already");
            }
            return this.DFU_FileStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written. 
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The check on the stream comes first, so a closed stream reports as disposed even in
            // read mode.
            if (this.DFU_FileStream == null)
            {
                throw new ObjectDisposedException("Internal file stream closed already");
            }
            if (this.WriteCRC == null)
            {
                throw new InvalidOperationException("Internal file stream is not opened for writing");
            }
            //Update CRC
            for (int i = 0; i < count; i++)
            {
                this.WriteCRC.CRC(buffer[offset + i]);
            }
            this.DFU_FileStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream. 
        /// </summary>
        public override void Close()
        {
            if (this.DFU_FileStream == null)
            {
                return;
            }
            this.DFU_FileStream.Close();
            // Setting the field to null makes later calls throw ObjectDisposedException, and makes
            // a second Close do nothing.
            this.DFU_FileStream = null;
        }
    }
}

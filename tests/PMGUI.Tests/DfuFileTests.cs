/*
 * Round-trips DFU files through their 16-byte suffix and reads ranges out of Intel HEX files
 * across several address records. Each HEX test writes its text to a temporary file that is
 * removed when the stream closes. The tests also check checksum failures, the text of device
 * exception messages, and how a 64-byte version-info block is parsed and validated.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Thorlabs.DFULib_32;
using Thorlabs.HexLib_32;
using Xunit;

namespace PMGUI.Tests
{
    public class DfuFileTests
    {
        [Fact]
        public void SuffixWrittenIsReadBackAndFlippedByteIsDetected()
        {
            // GetTempFileName creates an empty file, so it is deleted here and the writer makes a
            // new one. Writing over an existing file is covered by the next test.
            string path = Path.GetTempFileName();
            File.Delete(path);
            var file = new DFU_File(path, true);
            byte[] payload = Encoding.ASCII.GetBytes(":00000001FF\r\n");
            file.Write(payload, 0, payload.Length);
            file.WriteSufix(0x1313, 0x80FE, 0x0130);
            file.Close();

            var read = new DFU_File(path);
            DFU_Sufix sufix = read.ReadSufix();
            read.Close();
            Assert.True(sufix.IsValid);
            Assert.Equal((ushort)0x1313, sufix.VendorID);
            Assert.Equal((ushort)0x80FE, sufix.ProductID);
            Assert.Equal((ushort)0x0130, sufix.DeviceID);
            // The suffix adds exactly 16 bytes after the payload, which is written unchanged.
            Assert.Equal(payload.Length, (int)new FileInfo(path).Length - 16);

            byte[] bytes = File.ReadAllBytes(path);
            // Flipping the low bit of byte 3, inside the payload, must make the stored CRC
            // disagree, so ReadSufix throws CRC_MISSMATCH rather than returning an invalid suffix.
            bytes[3] ^= 0x01;
            File.WriteAllBytes(path, bytes);
            var broken = new DFU_File(path);
            var ex = Assert.Throws<DFU_SufixException>(() => broken.ReadSufix());
            broken.Close();
            Assert.Equal(DFU_SufixException.Code.CRC_MISSMATCH, ex.ExcCode);
            File.Delete(path);
        }

        [Fact]
        public void ForceWriteOverALongerFileLeavesOnlyTheNewContent()
        {
            string path = Path.GetTempFileName();
            // The 4096 zero bytes are longer than the new content. The length assertion below
            // proves that the force-write truncates the file instead of leaving a tail.
            File.WriteAllBytes(path, new byte[4096]);
            var file = new DFU_File(path, true);
            byte[] payload = Encoding.ASCII.GetBytes(":00000001FF\r\n");
            file.Write(payload, 0, payload.Length);
            file.WriteSufix(0x1313, 0x80FE, 0x0130);
            file.Close();

            Assert.Equal(payload.Length + 16, (int)new FileInfo(path).Length);
            var read = new DFU_File(path);
            Assert.True(read.ReadSufix().IsValid);
            read.Close();
            File.Delete(path);
        }

        [Fact]
        public void DeviceExceptionCarriesTheDescriptionOfItsCode()
        {
            // The message is the code's description with any extra text appended in parentheses.
            // With no extra text it is the description alone.
            Assert.Equal("Could not find any DFU device with given PID/VID (VISA text)",
                new DFU_DeviceException(DFU_DeviceException.Code.NO_SUCH_DEVICE, "VISA text").Message);
            Assert.Equal("Response returned by the device has different length then queried",
                new DFU_DeviceException(DFU_DeviceException.Code.RESPONSE_LENGTH_UNEXPECTED).Message);
        }

        private static FileStream HexFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            // DeleteOnClose removes the temporary file when the test's using block disposes the
            // stream.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
        }

        [Fact]
        public void IntelHexRangeUsesExtendedLinearAddress()
        {
            // The type 04 record sets the upper 16 address bits to 0x0800, so the data records
            // land at 0x08000000 and 0x08000004. Reading 4 bytes from 0x08000002 spans both
            // records and gives 3, 4, 5, 6.
            using (FileStream s = HexFile(":020000040800F2\r\n:0400000001020304F2\r\n:0400040005060708DE\r\n:00000001FF\r\n"))
            using (var reader = new IntelHEX_Reader(s))
                Assert.Equal(new byte[] { 3, 4, 5, 6 }, reader.ReadHexFile(0x08000002, 4));
        }

        [Fact]
        public void IntelHexRangeUsesExtendedSegmentAddress()
        {
            // The type 02 record gives segment 0x1000, which shifted by 4 bits is base 0x10000.
            // The record at offset 0x0010 starts at 0x10010, so 0x10011 gives 2, 3.
            using (FileStream s = HexFile(":020000021000EC\r\n:0400100001020304E2\r\n:00000001FF\r\n"))
            using (var reader = new IntelHEX_Reader(s))
                Assert.Equal(new byte[] { 2, 3 }, reader.ReadHexFile(0x10011, 2));
        }

        [Fact]
        public void IntelHexReadsLongRecordsHighLinearAddressesAndRangesEndingAtTheLastByte()
        {
            using (FileStream s = HexFile(":0400000001020304F2\r\n:00000001FF\r\n"))
            using (var reader = new IntelHEX_Reader(s))
                Assert.Equal(new byte[] { 3, 4 }, reader.ReadHexFile(2, 2));
            // An upper word of 0x8000 puts the data at 0x80000000, an address above int.MaxValue.
            using (FileStream s = HexFile(":0200000480007A\r\n:0400000001020304F2\r\n:00000001FF\r\n"))
            using (var reader = new IntelHEX_Reader(s))
                Assert.Equal(new byte[] { 2, 3 }, reader.ReadHexFile(0x80000001, 2));
            // This builds a 128-byte data record: length 0x80, address 0, type 0, data 0 to 127.
            // The checksum is the two's complement of the byte sum.
            byte[] record = new byte[] { 128, 0, 0, 0 }.Concat(Enumerable.Range(0, 128).Select(i => (byte)i)).ToArray();
            string line = ":" + BitConverter.ToString(record).Replace("-", "") + ((byte)-record.Sum(b => b)).ToString("X2") + "\r\n";
            using (FileStream s = HexFile(line + ":00000001FF\r\n"))
            using (var reader = new IntelHEX_Reader(s))
                Assert.Equal(new byte[] { 120, 121, 122, 123 }, reader.ReadHexFile(120, 4));
        }

        [Fact]
        public void IntelHexWrongChecksumThrows()
        {
            // The correct checksum for these bytes is 0xF2 (the sum is 0x0E), so F3 is off by one.
            using (FileStream s = HexFile(":0400000001020304F3\r\n"))
            using (var reader = new IntelHEX_Reader(s))
            {
                var ex = Assert.Throws<HEX_ReaderException>(() => reader.ReadHexFile(0, 4));
                Assert.Equal(HEX_ReaderException.Code.CRC_MISSMATCH, ex.ExcCode);
            }
        }

        [Fact]
        public void VersionInfoReadsLabelSignatureVersionAndText()
        {
            // Layout: the NUL-terminated label and device signature in bytes 0 to 9, a version
            // byte at 10, a packed byte at 11, and text from 12. The expected string shows 1 from
            // byte 10 and 3 and 5 from the two nibbles of 0x35.
            byte[] block = new byte[64];
            Encoding.ASCII.GetBytes("TLM\0PM103\0").CopyTo(block, 0);
            block[10] = 1;
            block[11] = 0x35;
            Encoding.ASCII.GetBytes("release").CopyTo(block, 12);
            var vi = new VersionInfo(block);
            vi.Validate("PM103");
            Assert.Equal("Version info: PM103, <1,3,5> release", vi.ToString());
            Assert.Equal(VersionInfoException.Code.DEV_SIGNATURE_MISSMATCH,
                Assert.Throws<VersionInfoException>(() => new VersionInfo(block).Validate("PM100")).ExcCode);
            // A block one byte short of 64 is rejected by the constructor itself, before any
            // Validate call.
            Assert.Equal(VersionInfoException.Code.TO_SHORT,
                Assert.Throws<VersionInfoException>(() => new VersionInfo(new byte[63])).ExcCode);
        }
    }
}

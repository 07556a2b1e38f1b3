/*
 * Runs a full DFU cycle through DFU_Process. It wraps a generated Intel HEX payload in a DFU file,
 * finds a device, downloads the file to it, uploads the firmware into a second file and compares
 * the two payloads. DFU_Process works in the background and reports through events. The handlers
 * only store the event arguments, and the test thread polls those fields with Thread.Sleep. The
 * calls must come in this order: a search that yields a device, then the download, then the
 * upload.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Thorlabs.DFULib_32;
using Xunit;

namespace PMGUI.Tests
{
    /// <summary>
    /// 012 DFU_Process against the native stand-in of PriroRix.dll (stubs/PriroRix, one device in DFU mode).
    /// </summary>
    public class DfuProcessStandInTests
    {
        [Fact]
        public void DownloadedFileIsUploadedBackUnchanged()
        {
            // A unique folder holds both files and is deleted with everything in it at the end.
            string dir = Path.Combine(Path.GetTempPath(), "dfu-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string dfuPath = Path.Combine(dir, "firmware.dfu");
            string backPath = Path.Combine(dir, "uploaded.dfu");
            // An Intel HEX payload: extended linear address 0x0800, 2 KiB of data in 16-byte records, end of file.
            var hex = new System.Text.StringBuilder(":020000040800F2\r\n");
            for (int addr = 0; addr < 2048; addr += 16)
            {
                // Each record is length 16, the high and low bytes of the offset, type 0, then 16
                // data bytes of i * 7 truncated to a byte. The loop makes 128 records covering 0
                // to 2047.
                byte[] rec = new byte[] { 16, (byte)(addr >> 8), (byte)addr, 0 }.Concat(Enumerable.Range(addr, 16).Select(i => (byte)(i * 7))).ToArray();
                hex.Append(":" + BitConverter.ToString(rec).Replace("-", "") + ((byte)-rec.Sum(b => b)).ToString("X2") + "\r\n");
            }
            hex.Append(":00000001FF\r\n");
            byte[] payload = System.Text.Encoding.ASCII.GetBytes(hex.ToString());

            DFU_File file = new DFU_File(dfuPath, true);
            file.Write(payload, 0, payload.Length);
            file.WriteSufix(0x1313, 0x80FE, 0x0130);
            file.Close();

            DFU_Process process = new DFU_Process(dfuPath);
            DFU_DeviceFoundEventArgs found = null;
            DFU_DownloadStatusEventArgs download = null;
            DFU_UploadStatusEventArgs upload = null;
            process.SearchDeviceFound += (s, e) => found = e;
            string searchError = null;
            process.SearchStatusChange += (s, e) => { if (e.Ex != null) searchError = e.ToString(); };
            // Only states from COMPLETE on are kept, so a failed download also ends the wait. The
            // assertion then shows which state was reached.
            process.DownloadStatusChange += (s, e) => { if (e.State >= DFU_DownloadStatusEventArgs.DownloadState.COMPLETE) download = e; };
            process.UploadStatusChange += (s, e) => { if (e.State >= DFU_UploadStatusEventArgs.UploadState.COMPLETE) upload = e; };
            // Uploading from a device found in DFU mode asks whether to go on.
            process.UserInteraction += (s, e) => true;

            process.ListDevices(new System.Collections.Generic.List<ThorlabsDescriptorEntry>());
            // The loop stops early if the search ends without reporting a device. The assertion
            // then shows any error the search raised.
            while (found == null && process.DeviceSearchRunning)
                Thread.Sleep(100);
            Assert.True(found != null, searchError);
            Assert.Equal((ushort)0x1313, found.VID);

            process.LoadFileToDevice(found);
            // Waits at most 600 × 100 ms, that is 60 seconds.
            for (int i = 0; download == null && i < 600; i++)
                Thread.Sleep(100);
            Assert.Equal(DFU_DownloadStatusEventArgs.DownloadState.COMPLETE, download?.State);

            process.LoadFirmwareFromDevice(found, new DFU_File(backPath, true));
            for (int i = 0; upload == null && i < 600; i++)
                Thread.Sleep(100);
            Assert.True(upload?.State == DFU_UploadStatusEventArgs.UploadState.COMPLETE, upload?.ToString());

            DFU_File back = new DFU_File(backPath);
            back.ReadSufix();
            // ReadSufix is called before the payload is read. Comparing byte for byte requires the
            // upload to reproduce the exact HEX text that was downloaded.
            byte[] firmware = new byte[back.GetPayloadSize()];
            back.Read(firmware, 0, firmware.Length);
            back.Close();
            Assert.Equal(payload, firmware);
            Directory.Delete(dir, true);
        }
    }
}

/*
 * Runs a console check of the DFU library. It opens one .dfu file, subscribes console-printing
 * handlers to the process's events, starts a device search with two descriptor entries in an
 * exclusion list, and polls until a device is reported or the search stops. The found-device
 * handler stores its event data in a static field that Main reads, and only then is the file
 * loaded onto that device. Failures from opening or transfer are reported according to their
 * exception type.
 */
using System;
using System.Collections.Generic;
using Thorlabs.DFULib_32;

namespace Thorlabs.DFU_Lib
{
    class Program
    {
        /// <summary>
        /// Null until HandleDFU_DeviceSearchDeviceFound runs; Main polls it and passes it to
        /// LoadFileToDevice, and a later report overwrites an earlier one.
        /// </summary>
        static DFU_DeviceFoundEventArgs found;
        static void Main(string[] args)
        {
            string filePath = @"C:\Users\jdoe\Downloads\PM103_CRY_V1.3.0.dfu";
            Console.Out.WriteLine("DFU file test program");
            Console.Out.WriteLine("Try to open " + filePath);
            DFU_Process dfuProcess = null;
            try
            {
                dfuProcess = new DFU_Process(filePath, false);
                dfuProcess.SearchStatusChange += HandleDFU_DeviceSearchStatusChanged;
                dfuProcess.ProcessChange += HandleDFU_DevieSearchProgresUpdate;
                dfuProcess.SearchDeviceFound += HandleDFU_DeviceSearchDeviceFound;
                dfuProcess.DownloadStatusChange += HandleDFU_DeviceDownloadStatusChanged;
                var searchExcludeList = new List<ThorlabsDescriptorEntry>();
                searchExcludeList.Add(new ThorlabsDescriptorEntry(0x1313, 0x807B, 1));
                searchExcludeList.Add(new ThorlabsDescriptorEntry(0x1313, 0x8073, 1));
                dfuProcess.ListDevices(searchExcludeList);
                // Add a wait loop here to simulate e.g. user consent.
                while (found == null && dfuProcess.DeviceSearchRunning)
                {
                    // Checks once per second; the loop has no limit of its own and ends only when
                    // a device was reported or DeviceSearchRunning turns false.
                    System.Threading.Thread.Sleep(1000);
                }


                System.Threading.Thread.Sleep(1000);
                // Runs only after a device was reported; a search that found none ends here.
                if (found != null)
                    dfuProcess.LoadFileToDevice(found);
            } catch (DFU_SufixException e)
            {
                Console.Out.WriteLine("Failed to parse sufix: " + e);
            } catch (DFU_FileException eFile)
            {
                Console.Out.WriteLine("DFU file error: " + eFile);
            } catch (System.IO.FileNotFoundException eNoFile)
            {
                Console.Out.WriteLine("File not found: " + eNoFile);
            } catch (Exception eGeneralEx)
            {
                // Reached for any exception type not matched by the clauses above, which C# tries
                // in order.
                Console.Out.WriteLine("Other exception: " + eGeneralEx);
            }
        }


        private static void HandleDFU_DeviceSearchDeviceFound(object sender, DFU_DeviceFoundEventArgs e)
        {
            Console.WriteLine(e);
            found = e;
        }

        private static void HandleDFU_DevieSearchProgresUpdate(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            Console.WriteLine("Progress: " + e.ProgressPercentage + " %");
        }

        private static void HandleDFU_DeviceSearchStatusChanged(object sender, DFU_SearchStatusEventArgs e)
        {
            Console.WriteLine(e);
        }

        private static void HandleDFU_DeviceDownloadStatusChanged(object sender, DFU_DownloadStatusEventArgs e)
        {
            Console.WriteLine(e);
        }

        private static void HandleDFUFileProgressEvent(Object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // The trailing \r returns the cursor so each percentage overwrites the previous one on
            // the same console line.
            Console.Write("Download " + e.ProgressPercentage + "%\r");
        }
    }
}

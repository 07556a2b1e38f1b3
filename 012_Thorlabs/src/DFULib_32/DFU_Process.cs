/*
 * Runs USB DFU firmware work on background threads: a device search, an upload that copies a
 * device's firmware into a file, and a download that writes a file's payload to a device. Each
 * public start method builds one private worker that owns a Thread, and the worker reports through
 * the outer On... methods, which raise the public events on that worker thread. Search and
 * download read the outer File, Sufix and descriptor list as they stand when the worker runs;
 * upload writes to the file it is given. DFU_LoadHelper holds the steps that upload and download
 * share: detaching a device into DFU mode, polling for it, and bringing it to DFU_IDLE. Progress
 * goes through a per-worker ProgressCounter that only moves forward, and aborting a worker raises
 * ThreadAbortException inside it, which is reported as an ABORT state.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using Thorlabs.PriroRix.Interop;

namespace Thorlabs.DFULib_32
{
    /// <summary>
    /// Keeps one reference each to the latest search, upload and download worker; starting another
    /// one replaces the reference, so the Abort... methods and ...Running properties only reach the
    /// most recent worker.
    /// </summary>
    public class DFU_Process : IDisposable
    {   
        public delegate void DFU_SearchStatusChanged(object source, DFU_SearchStatusEventArgs e);
        public delegate void DFU_UploadStatusChanged(object source, DFU_UploadStatusEventArgs e);
        public delegate void DFU_DownloadStatusChanged(object source, DFU_DownloadStatusEventArgs e);
        public delegate void DFU_ProcessDeviceFound(object source, DFU_DeviceFoundEventArgs e);
        public delegate void DFU_ProcessProcessUpdate(object source, ProgressChangedEventArgs e);
        /// <summary>
        /// Handlers return the answer to a prompt; with several handlers attached, the delegate
        /// call returns the last handler's result.
        /// </summary>
        public delegate Boolean DFU_ProcessUserInteraction(object source, DFU_ProcessUserInteractionEventArgs e);

        /// <summary>
        /// Used as the suffix source for a search and as the download payload; the download worker
        /// closes it and sets it to null when it ends.
        /// </summary>
        private DFU_File File;
        private DFU_DeviceSerarch Search;
        private DFU_FileUpload Upload;
        private DFU_FileDownload Download;
        /// <summary>
        /// Set by both ListDevices overloads and read by the search thread; when it is null every
        /// descriptor lookup returns false.
        /// </summary>
        private List<ThorlabsDescriptorEntry> DevicesWithThorlabsDescriptor;

        /// <summary>
        /// False until a search has been started; after that it follows whether the search thread
        /// is still alive.
        /// </summary>
        public Boolean DeviceSearchRunning { get { return (Search == null) ? false : Search.Active; } }
        public Boolean DownloadRunning { get { return (Download == null) ? false : Download.Active; } }
        public Boolean UploadRunning { get { return (Upload == null) ? false : Upload.Active; } }

        /// <summary>
        /// All events are raised on the worker threads, so handlers run there and not on the thread
        /// that started the work.
        /// </summary>
        public event DFU_SearchStatusChanged SearchStatusChange;
        public event DFU_UploadStatusChanged UploadStatusChange;
        public event DFU_DownloadStatusChanged DownloadStatusChange;
        public event DFU_ProcessProcessUpdate ProcessChange;
        public event DFU_ProcessDeviceFound SearchDeviceFound;
        public event DFU_ProcessUserInteraction UserInteraction;

        /// <summary>
        /// Per-worker progress in percent that only passes increases on to ProcessChange; each
        /// worker builds its own counter, so a new worker starts again at 0.
        /// </summary>
        private class ProgressCounter
        {
            private readonly DFU_Process Issuer;
            public Byte Perc { get; internal set; }

            public ProgressCounter(DFU_Process issuer)
            {
                if (issuer == null)
                    throw new ArgumentNullException("Can not update progress with null issuer");
                this.Perc = 0;
                this.Issuer = issuer;
            }

            /// <summary>
            /// Accepts a value only if it is above the current one or the counter is still at 0, so
            /// a worker's first UpdateAbsolute(0) is reported and later lower values are dropped;
            /// inputs above 100 are clamped. Example: once Perc is 40, UpdateAbsolute(30) is
            /// ignored and UpdateAbsolute(60) reports 60.
            /// </summary>
            public void UpdateAbsolute(Byte newProgress)
            {
                if (newProgress > 100)
                    newProgress = 100;
                if (newProgress > this.Perc || this.Perc == 0)
                {
                    this.Perc = newProgress;
                    this.Issuer.OnProgressChange(this.Perc);
                }
            }

            /// <summary>
            /// The sum is computed as int, so it cannot wrap: Perc 98 plus 5 gives 103, which sets
            /// and reports 100 once, and later calls at 100 report nothing. Any increment that
            /// stays at or below 100 raises an event.
            /// </summary>
            public void UpdateRelative(Byte increment)
            {
                if (this.Perc + increment > 100)
                {
                    if (this.Perc < 100)
                    {
                        this.Perc = 100;
                        this.Issuer.OnProgressChange(this.Perc);
                    }
                }
                else
                {
                    this.Perc += increment;
                    this.Issuer.OnProgressChange(this.Perc);
                }
            }
        }

        /// <summary>
        /// Runs the search on its own thread: it sends DFU-mode devices back to runtime, reports a
        /// single DFU-mode device that is still present, or else enables DFU interfaces through the
        /// descriptor list and reports runtime devices that match the suffix or the VID/PID filter.
        /// </summary>
        private class DFU_DeviceSerarch
        {

            /// <summary>
            /// Time allowed per device for re-enumeration after enabling DFU;
            /// WaitForDeviceToReenumerateWithDFU multiplies it by the device count.
            /// </summary>
            private const int SCAN_DEV_INIT_READOUT_TIME_ms = 10000;
            /// <summary>
            /// Wait after DFU-mode devices are detached, spent in 1000 ms steps.
            /// </summary>
            private const int BOOT_TO_RUNTIME_TIME_ms = 20000;

            /// <summary>
            /// Both constructors set it to true and DFU_Process never changes it, so every search
            /// begins by trying to send DFU-mode devices back to runtime.
            /// </summary>
            public Boolean BringToRuntimeMode { get; set; }
            public Boolean Active { get { return this.SearchThead.IsAlive; } }

            private readonly DFU_Sufix Sufix;

            private readonly DFU_Process Issuer;
            private readonly Thread SearchThead;
            private readonly ProgressCounter Progress;

            private readonly UInt16 VID;
            private readonly UInt16 PID;


            public DFU_DeviceSerarch(DFU_Process outer, DFU_Sufix suf)
            {
                this.Sufix = suf;
                // A VID or PID of 0 means no filter; in a suffix search these fields stay 0 and
                // the suffix IDs are matched instead.
                this.VID = this.PID = 0;
                this.Issuer = outer;
                this.BringToRuntimeMode = true;
                // The thread is created here but not started, and a Thread can be started only
                // once, so each search needs a new worker.
                this.SearchThead = new Thread(PerformDeviceSearch);
                this.Progress = new ProgressCounter(outer);
            }
            public DFU_DeviceSerarch(DFU_Process outer, UInt16 vid, UInt16 pid)
            {
                this.Sufix = null;
                this.PID = pid;
                this.VID = vid;
                this.Issuer = outer;
                this.BringToRuntimeMode = true;
                this.SearchThead = new Thread(PerformDeviceSearch);
                this.Progress = new ProgressCounter(outer);
            }

            public void Start()
            {
                this.SearchThead.Start();
            }

            public void Abort()
            {
                // Thread.Abort raises ThreadAbortException inside PerformDeviceSearch, which
                // catches it and reports ABORT.
                this.SearchThead.Abort();
            }

            /// <summary>
            /// Runs the stages in a fixed order and emits a search state before each. Progress is
            /// set to 0, 30, 32, 60 and 100 along the way, plus 2 per second during the reboot
            /// wait. Any other exception goes to the SearchStatusChange handlers and does not
            /// escape the thread.
            /// </summary>
            private void PerformDeviceSearch()
            {
                try
                {
                    this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.INIT);
                    this.Progress.UpdateAbsolute(0);

                    // Stays true unless a DFU-mode device is still present after the reboot wait;
                    // that device has then already been reported, and the runtime stages are
                    // skipped.
                    Boolean runtimeMode = true;

                    if (this.BringToRuntimeMode)
                    {
                        this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.SEARCH_DFU_MODE);
                        // The check for a DFU-mode device that is still present runs only when at
                        // least one DFU-mode device was detached.
                        if (this.BringToDFU_RuntimeMode())
                        {
                            this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.WAIT_FOR_REENUMERATION_WITH_DFU_RUNTIME);
                            runtimeMode = !this.FindDFU_ModeDevices();
                        }
                    }
                    this.Progress.UpdateAbsolute(30);

                    if (runtimeMode)
                    {
                        this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.TEST_TL_DESCRIPT);
                        // Without a suffix this check is true, so a VID/PID search always runs the
                        // enable step; with a suffix the result depends on the descriptor list.
                        if (this.HasThorlabsInfoDescriptor(Sufix))
                        {
                            this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.ENABLE_DFU_USING_TL_DESCRIPT);
                            this.Progress.UpdateAbsolute(32);

                            // The returned value counts the matching devices present before
                            // enabling, and the wait below uses it as the count to reach again.
                            UInt32 enabled = this.EnableDFU_Interface();
                            this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.WAIT_REENUMERATION_WITH_DFU_INTERFACE);
                            this.WaitForDeviceToReenumerateWithDFU(enabled);
                        }
                        this.Progress.UpdateAbsolute(60);

                        this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.SEARCH_FOR_RUNTIME);
                        this.FindDFU_RuntimeDevices();
                    }

                    // COMPLETE is also reported when no device matched.
                    this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.COMPLETE);

                    this.Progress.UpdateAbsolute(100);

                }
                catch (ThreadAbortException)
                {
                    this.Issuer.OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState.ABORT);
                }
                catch (Exception ex)
                {
                    this.Issuer.OnSearchStateChange(ex);
                }
                return;
            }

            /// <summary>
            /// Returns false when no DFU-mode device is connected and throws OverflowException when
            /// more than one is. Otherwise it opens the single device, clears an error state if
            /// there is one, reports the device through SearchDeviceFound and closes it.
            /// </summary>
            private Boolean FindDFU_ModeDevices()
            {
                UInt32 cnt = 0;
                String res = null;

#region TLVISA
                using (TLVisa prot = new TLVisa())
                {
                    List<String> connDevs = prot.GetConnectedDevices(DFU_Device.DFU_FIND_PATTERN_GENERIC_DFU_MODE);
                    cnt = (UInt32)connDevs.Count;
                    if (cnt > 0)
                        res = connDevs[0];
                }
#endregion

                if (cnt == 0)
                    return false;
                if (cnt > 1)
                    throw new OverflowException("Found more than a single device in DFU mode.");


                DFU_Device dev = null;
                try
                {
                    dev = new DFU_Device(res, DEVICE_TIMEOUT_ms);
                    
                    // A device in DFU_ERROR gets one ClearStatus, and if it is not DFU_IDLE
                    // afterwards the search fails with NotSupportedException; a device in any
                    // other state is reported unchanged.
                    if(dev.QueryState() == DFU_Device.State.DFU_ERROR)
                    {
                        dev.ClearStatus();
                        if(dev.QueryState() != DFU_Device.State.DFU_IDLE)
                            throw new NotSupportedException("Unable to bring device into Idle mode");
                    }

                    // The handler receives a device that is closed as soon as it returns, in the
                    // finally block.
                    this.Issuer.OnFoundDFUModeDevice(dev);
                }
                finally
                {
                    if (dev != null)
                        dev.Close();
                }

                return true;
            }

            /// <summary>
            /// Opens each runtime-mode device in turn, reads its VID and PID, and reports it when
            /// it matches. Devices that fail to open are skipped, but a failed ID query leaves the
            /// loop through the finally block and ends the search with an error.
            /// </summary>
            private void FindDFU_RuntimeDevices()
            {
                DFU_Device device = null;

#region TLVISA
                using (TLVisa visa = new TLVisa())
                {
                    try
                    {
                        foreach (String str in visa.GetConnectedDevices(DFU_Device.DFU_FIND_PATTERN_GENERIC_NML_MODE))
                        {
                            try
                            {
                                device = new DFU_Device(str, DEVICE_TIMEOUT_ms);
                            }
                            catch (Exception)
                            {
                                if (device != null)
                                    device.Close();
                                device = null;
                                continue;
                            }

                            UInt16 device_vid = device.QueryDeviceVendorID();
                            UInt16 device_pid = device.QueryDeviceProductID();

                            if (Sufix == null)
                            {
                                if ((this.VID == 0 || this.VID == device_vid) && (this.PID == 0 || this.PID == device_pid))
                                {
                                    // As in FindDFU_ModeDevices, the handler gets a device that is
                                    // closed once the loop moves on or ends. Each device is closed
                                    // at the end of its iteration, or by the finally block if the
                                    // loop is left early.
                                    this.Issuer.OnFoundDFURuntimeDevice(device_pid, device_vid, device);
                                }
                            }
                            else
                            {
                                // With a suffix, both IDs must match exactly; a 0 in the suffix is
                                // not treated as a wildcard here.
                                if (Sufix.ProductID == device_pid && Sufix.VendorID == device_vid)
                                {
                                    this.Issuer.OnFoundDFURuntimeDevice(device_pid, device_vid, device);
                                }
                            }

                            // Closing and nulling here keeps the finally block from closing the
                            // same device a second time.
                            device.Close();
                            device = null;
                        }
                    }
                    finally
                    {
                        if (device != null)
                            device.Close();
                    }
                }
#endregion
            }

            /// <summary>
            /// Sends ClearStatus and Detach to every DFU-mode device that opens, which sends it
            /// back toward runtime mode, and waits 20 s if at least one was detached. Example: 20
            /// passes of 1000 ms each add 2, taking progress from 0 to 40, so the search's later
            /// UpdateAbsolute(30) is ignored.
            /// </summary>
            private Boolean BringToDFU_RuntimeMode()
            {
                Boolean resetIssued = false;

#region TLVISA
                using (TLVisa prot = new TLVisa())
                {
                    DFU_Device device = null;
                    try
                    {
                        foreach (String str in prot.GetConnectedDevices(DFU_Device.DFU_FIND_PATTERN_GENERIC_DFU_MODE))
                        {
                            try
                            {
                                device = new DFU_Device(str, DEVICE_TIMEOUT_ms);
                            }
                            catch (Exception)
                            {
                                if (device != null)
                                    device.Close();
                                device = null;
                                continue;
                            }

                            device.ClearStatus();
                            device.Detach(0);

                            resetIssued = true;

                            device.Close();
                            device = null;
                        }
                    }
                    finally
                    {
                        if (device != null)
                            device.Close();
                    }
                }
#endregion
                
                // Devices that failed to open do not set resetIssued, so when none opens there is
                // no wait.
                if (resetIssued)
                    for (UInt32 cnt = 0; cnt < BOOT_TO_RUNTIME_TIME_ms; cnt += 1000)
                    {
                        Thread.Sleep(1000);
                        this.Progress.UpdateRelative(2);
                    }

                return resetIssued;
            }

            /// <summary>
            /// Enables the DFU interface on each connected USB_FIND_PATTERN_THORLABS_ALL device
            /// that does not already report DFU support and whose VID, PID and BCD version are in
            /// the descriptor list. It returns the total number of devices listed, including those
            /// that failed to open or needed no change.
            /// </summary>
            private UInt32 EnableDFU_Interface()
            {
                DFU_Device device = null;
                UInt32 devicesConnected = 0;

#region TLVISA
                using (TLVisa visa = new TLVisa())
                {
                    try
                    {
                        List<String> devices = visa.GetConnectedDevices(DFU_Device.USB_FIND_PATTERN_THORLABS_ALL);
                        devicesConnected = (UInt32)devices.Count;

                        foreach (String str in devices)
                        {
                            try
                            {
                                device = new DFU_Device(str, DEVICE_TIMEOUT_ms);
                            }
                            catch (Exception)
                            {
                                if (device != null)
                                    device.Close();
                                device = null;
                                continue;
                            }

                            // The PID passed to the device is the suffix PID in a file search and
                            // the search PID otherwise, which can be 0.
                            UInt16 productId = this.PID;
                            if (this.Sufix != null)
                                productId = this.Sufix.ProductID;

                            if (device.DeviceSupportsDFU() == false && this.HasThorlabsInfoDescriptor(device))
                            {
                                device.EnableDFU_ByThorlabsDescript(productId);
                            }

                            device.Close();
                            device = null;
                        }
                    }
                    finally
                    {
                        if (device != null)
                            device.Close();
                    }
                }
#endregion

                return devicesConnected;
            }

            /// <summary>
            /// Polls the device count every 500 ms, adding 2 to the progress each time, until the
            /// count is back to at least devicesEnabled. The limit grows with the count: with 2
            /// devices it is 2 × 10000 = 20000 ms, which is 40 polls, before TimeoutException. With
            /// devicesEnabled 0 the loop does not run.
            /// </summary>
            private void WaitForDeviceToReenumerateWithDFU(UInt32 devicesEnabled)
            {
                UInt32 cnt = 0;
                UInt32 sleepTime_ms = 0;

                while (devicesEnabled > cnt)
                {
                    Thread.Sleep(500);
                    sleepTime_ms += 500;
                    this.Progress.UpdateRelative(2);
                    cnt = GetAmountOfConnectedThorlabsDevices();

                    if (sleepTime_ms >= (devicesEnabled * SCAN_DEV_INIT_READOUT_TIME_ms))
                        throw new TimeoutException("Enabling DFU interface timed out");
                }
            }

            /// <summary>
            /// Opens a new TLVisa session for every call and reads the count through the out
            /// parameter.
            /// </summary>
            private UInt32 GetAmountOfConnectedThorlabsDevices()
            {
                UInt32 cnt = 0;

                using (TLVisa visa = new TLVisa())
                    visa.GetConnectedDevices(DFU_Device.USB_FIND_PATTERN_THORLABS_ALL, out cnt);

                return cnt;
            }

            /// <summary>
            /// Builds an entry from the device's VID, PID and BCD version and looks it up with
            /// List.Contains, so whether it matches depends on the entry type's Equals; a null list
            /// gives false.
            /// </summary>
            private Boolean HasThorlabsInfoDescriptor(DFU_Device device)
            {
                if (this.Issuer.DevicesWithThorlabsDescriptor == null)
                    return false;


                ThorlabsDescriptorEntry entry = new ThorlabsDescriptorEntry(
                    device.QueryDeviceVendorID(),
                    device.QueryDeviceProductID(),
                    device.QueryDeviceBCDDevice());

                return this.Issuer.DevicesWithThorlabsDescriptor.Contains(entry);
            }

            /// <summary>
            /// A search without a suffix returns true, so it always goes on to the enable step;
            /// otherwise the suffix VID and PID are looked up with 0xFFFF as the third entry value.
            /// </summary>
            private Boolean HasThorlabsInfoDescriptor(DFU_Sufix sufix)
            {

                if (this.Sufix == null)
                    return true;


                if (this.Issuer.DevicesWithThorlabsDescriptor == null)
                    return false;

                return this.Issuer.DevicesWithThorlabsDescriptor.Contains(new ThorlabsDescriptorEntry(sufix.VendorID, sufix.ProductID, 0xFFFF));
            }
        }

        /// <summary>
        /// Static steps used by both upload and download; it keeps no state between calls.
        /// </summary>
        private class DFU_LoadHelper
        {
            /// <summary>
            /// Upper limit for WaitForBootInDFU_Mode, which polls in 1000 ms steps, so it makes at
            /// most 60 polls.
            /// </summary>
            private const UInt32 BOOT_TO_DFU_TIME_ms = 60000;

            /// <summary>
            /// Opens the runtime device by its resource string just long enough to send Detach; the
            /// device must then re-enumerate in DFU mode, and WaitForBootInDFU_Mode waits for that.
            /// </summary>
            public static void BringToDFU_Mode(String resource)
            {
                DFU_Device device = null;
                try
                {
                    device = new DFU_Device(resource, DEVICE_TIMEOUT_ms);
                    device.Detach(0);
                }
                finally
                {
                    if (device != null)
                        device.Close();
                    device = null;
                }
            }

            /// <param name="initWait">Doesn't try to read any devices imediately, but sleeps for 1s to wait for booting</param>
            /// <param name="device">Returns a DFU_Device if only 1 device is connected and booted in DFU mode</param>
            /// <param name="prog">Progress counter to update while waiting</param>
            /// <returns>returns the amount of DFU devices found</returns>
            public static UInt32 WaitForBootInDFU_Mode(Boolean initWait, ref DFU_Device device, ProgressCounter prog)
            {
                UInt32 amount = 0;

                // The loop ends as soon as any DFU-mode device is seen, even if several are, or
                // after 60000 ms. Example: with initWait false the first poll runs at once and
                // later polls come at 1 s, 2 s and so on; each poll adds 1 to prog.
                for (UInt32 sleepSum = 0; amount == 0 && sleepSum < BOOT_TO_DFU_TIME_ms; sleepSum += 1000)
                {
                    if (initWait || sleepSum > 0)
                        Thread.Sleep(1000);

                    using (TLVisa prot = new TLVisa())
                    {
                        List<String> connected = prot.GetConnectedDevices(DFU_Device.DFU_FIND_PATTERN_GENERIC_DFU_MODE);
                        amount = (UInt32)connected.Count;
                        if(prog != null)
                            prog.UpdateRelative(1);
                        // The device is set only when exactly one is found; with 0 or several the
                        // ref value stays as it was, and the returned count tells the caller which
                        // case happened.
                        if (amount == 1)
                        {
                            // The caller owns the opened device and closes it in its own finally
                            // block.
                            device = new DFU_Device(connected[0], DEVICE_TIMEOUT_ms);
                        }
                    }
                }

                return amount;
            }

            /// <summary>
            /// Tries to bring a device into DFU_IDLE mode if possible
            /// </summary>
            /// <param name="device"></param>
            /// <returns>Either null or a string describiong the error condition</returns>
            public static String TryToBringToDFU_IdleState(DFU_Device device)
            {
                // From DFU_ERROR only ClearStatus is sent; from any other state except DFU_IDLE an
                // Abort is sent first and then ClearStatus. The short pauses let the device settle
                // before the final status query.
                DFU_Device.State state = device.QueryState();

                if (state == DFU_Device.State.DFU_ERROR)
                {
                    device.ClearStatus();
                    Thread.Sleep(500);
                }
                else if (state != DFU_Device.State.DFU_IDLE)
                {
                    device.Abort();
                    Thread.Sleep(100);
                    device.ClearStatus();
                    Thread.Sleep(500);
                }

                // The result depends on the final status and not on the state, so a device that
                // reports OK while it is still outside DFU_IDLE gives null.
                DFU_Device.StatusResponse resp = new DFU_Device.StatusResponse();
                device.QueryDFU_StatusAndState(ref resp);
                if (resp.bStatus != DFU_Device.Status.OK)
                {
                    return device.QueryStatusDescriptionString(ref resp);
                }
                return null;
            }

            /// <summary>
            /// Sends Abort and ignores any failure from it, then throws the given exception so that
            /// the caller's catch reports it.
            /// </summary>
            public static void AbortAndThrowEx(DFU_Device prot, Exception ex)
            {
                try
                {
                    prot.Abort();
                }
                catch (Exception) { }
                throw ex;
            }
        }

        /// <summary>
        /// Uploads firmware from one device into the given DFU_File on its own thread. It detaches
        /// a runtime device into DFU mode if needed, waits for exactly one DFU-mode device, reads
        /// blocks until a short one arrives and then writes the suffix.
        /// </summary>
        private class DFU_FileUpload
        {
            public Boolean Active { get { return this.UploadThread.IsAlive; } }

            private readonly DFU_DeviceFoundEventArgs Device;
            private readonly Thread UploadThread;

            private readonly DFU_Process Issuer;
            private readonly ProgressCounter Progress;

            private readonly DFU_File File;
            /// <summary>
            /// Set through the ref parameter of WaitForBootInDFU_Mode and closed in PerformUpload's
            /// finally block.
            /// </summary>
            private DFU_Device UploadDevice;
            /// <summary>
            /// Constructor
            /// </summary>
            public DFU_FileUpload(DFU_Process outer, DFU_DeviceFoundEventArgs device, DFU_File file)
            {
                this.Device = device;
                this.UploadThread = new Thread(this.PerformUpload);
                this.Issuer = outer;
                this.UploadDevice = null;
                this.Progress = new ProgressCounter(outer);
                this.File = file;
            }

            public void Start()
            {
                this.UploadThread.Start();
            }

            public void Abort()
            {
                this.UploadThread.Abort();
            }

            #region THREADFUNCTION
            private void PerformUpload()
            {
                this.Issuer.OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState.INIT);
                this.Progress.UpdateAbsolute(0);
                try
                {
                    // Set after a runtime device has just been detached, so the first poll waits 1
                    // s instead of reading at once; it is also set for every later retry.
                    Boolean waitInit = false;
                    if (this.Device.RuntimeMode)
                    {
                        this.Issuer.OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState.WAIT_FOR_BOOT_TO_BOOTLOADER);
                        DFU_LoadHelper.BringToDFU_Mode(this.Device.ResStr);
                        waitInit = true;
                        this.Progress.UpdateAbsolute(8);
                    }
                    else
                    {
                        // A device that is already in DFU mode may hold broken firmware, so the
                        // user is asked whether to go on. this.Abort() on the worker's own thread
                        // raises ThreadAbortException here, which ends the upload with ABORT.
                        Boolean res = this.Issuer.OnAskTheUser(DFU_ProcessUserInteractionEventArgs.InteractionType.UPLOAD_MAYBE_CORRUPT_FW, false);
                        if (!res)
                            this.Abort();
                    }

                    UInt32 numberDev = 0;
                    // Repeats the wait until exactly one DFU-mode device is found, asking the user
                    // after each failed round whether to keep waiting.
                    do
                    {
                        numberDev = DFU_LoadHelper.WaitForBootInDFU_Mode(waitInit, ref this.UploadDevice, this.Progress);
                        if (numberDev == 0)
                        {
                            Boolean res = this.Issuer.OnAskTheUser(DFU_ProcessUserInteractionEventArgs.InteractionType.UPLOAD_NO_DFU_MODE_DEVICE_FOUND, false);
                            if (!res)
                                this.Abort();
                        }
                        else if (numberDev > 1)
                        {
                            Boolean res = this.Issuer.OnAskTheUser(DFU_ProcessUserInteractionEventArgs.InteractionType.UPLOAD_TO_MANY_DFU_MODE_DEVICE_FOUND, false);
                            if (!res)
                                this.Abort();
                        }
                        waitInit = true;
                    }
                    while (numberDev != 1);

                    //Initialise upload
                    this.Issuer.OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState.PREPARE_UPLOAD);
                    this.Progress.UpdateAbsolute(30);

                    if (!this.UploadDevice.CanUpload())
                        throw new InvalidOperationException("Device does not support uploading the firmware");
                    this.Progress.UpdateAbsolute(31);
                    
                    String errStr = DFU_LoadHelper.TryToBringToDFU_IdleState(this.UploadDevice);
                    if (errStr != null)
                        throw new Exception(errStr);

                    this.Progress.UpdateAbsolute(32);

                    UInt16 reqSize = this.UploadDevice.QueryTransferSize();
                    this.Progress.UpdateAbsolute(33);

                    this.Issuer.OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState.UPLOAD);

                    // A block shorter than the transfer size ends the upload. Example: with a
                    // transfer size of 64 and a 148-byte image, blocks of 64, 64 and 20 bytes are
                    // written and the loop stops; for an exact multiple, a 0-byte reply ends it.
                    UInt16 outsize = reqSize;
                    Byte[] buffer = new Byte[reqSize];
                    UInt32 cnt = 0;
                    while (outsize == reqSize)
                    {
                        this.UploadDevice.Upload(0, reqSize, buffer, out outsize);
                        this.File.Write(buffer, 0, outsize);
                        // Adds 1 per block, and the counter caps it at 100.
                        this.Progress.UpdateRelative(1);
                        cnt += outsize;
                    }

                    // The suffix takes VID, PID and BCD version from the caller's event args and
                    // not from the DFU-mode device.
                    this.File.WriteSufix(this.Device.VID, this.Device.PID, this.Device.VersBCD);

                    this.Issuer.OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState.COMPLETE);
                    this.Progress.UpdateAbsolute(100);
                }
                catch (ThreadAbortException)
                {
                    this.Issuer.OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState.ABORT);
                }
                catch (Exception ex)
                {
                    this.Issuer.OnUploadStateChange(ex);
                }
                finally
                {
                    // A device that started in runtime mode is detached again so it leaves DFU
                    // mode; errors here are swallowed so the device and the file still get closed.
                    try
                    {
                        if (this.Device != null && this.Device.RuntimeMode)
                        {
                            if (this.UploadDevice != null)
                                this.UploadDevice.Detach(0);
                        }
                    }
                    catch (Exception) { }

                    if (this.UploadDevice != null)
                        this.UploadDevice.Close();
                    // This closes the file given to LoadFirmwareFromDevice, not the process File.
                    if (this.File != null)
                        this.File.Close();
                }
                return;
            }
            #endregion
        }

        /// <summary>
        /// Writes the process File's payload to one device on its own thread. It checks the suffix
        /// IDs for runtime devices, brings the device into DFU mode and DFU_IDLE, sends numbered
        /// blocks and then waits for manifestation.
        /// </summary>
        private class DFU_FileDownload
        {
            public Boolean Active { get { return this.DownloadThread.IsAlive; } }

            private readonly DFU_DeviceFoundEventArgs Device;
            private readonly Thread DownloadThread;

            private readonly DFU_Process Issuer;
            private readonly ProgressCounter Progress;
            /// <summary>
            /// Suffix that LoadFileToDevice read from the process File just before building this
            /// worker; it is used only to check a runtime device's IDs.
            /// </summary>
            private readonly DFU_Sufix Sufix;

            private DFU_Device DownloadDevice;

            /// <summary>
            /// Constructor
            /// </summary>
            public DFU_FileDownload(DFU_Process outer, DFU_Sufix suf, DFU_DeviceFoundEventArgs device)
            {
                this.Device = device;
                this.DownloadThread = new Thread(this.PerformDownload);
                this.Issuer = outer;
                this.Sufix = suf;
                this.DownloadDevice = null;
                this.Progress = new ProgressCounter(outer);
            }

            public void Start()
            {
                this.DownloadThread.Start();
            }

            public void Abort()
            {
                this.DownloadThread.Abort();
            }

            #region THREADFUNCTION
            /// <summary>
            /// Limit on the number of waiting polls, shared by the block wait and the manifest
            /// wait.
            /// </summary>
            private const UInt32 MAX_DOWNLOAD_SLEEP_REPETIONS = 10;

            private void PerformDownload()
            {
                this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.INIT);
                this.Progress.UpdateAbsolute(0);

                try
                {
                    Boolean waitInit = false;

                    // Only a runtime device is checked against the suffix; a device that is
                    // already in DFU mode is accepted without a VID/PID check.
                    if (this.Device.RuntimeMode)
                    {
                        if (this.Device.VID != this.Sufix.VendorID || this.Device.PID != this.Sufix.ProductID)
                            throw new Exception("Given DFU file does not belong to the given device");

                        this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.WAIT_FOR_BOOT_TO_BOOTLOADER);
                        DFU_LoadHelper.BringToDFU_Mode(this.Device.ResStr);
                        waitInit = true;
                        this.Progress.UpdateAbsolute(8);
                    }

                    UInt32 numberDev = 0;
                    do
                    {
                        numberDev = DFU_LoadHelper.WaitForBootInDFU_Mode(waitInit, ref this.DownloadDevice, this.Progress);
                        if (numberDev == 0)
                        {
                            // The download reuses the upload prompt types for these two cases.
                            Boolean res = this.Issuer.OnAskTheUser(DFU_ProcessUserInteractionEventArgs.InteractionType.UPLOAD_NO_DFU_MODE_DEVICE_FOUND, false);
                            if (!res)
                                this.Abort();
                        }
                        else if (numberDev > 1)
                        {
                            Boolean res = this.Issuer.OnAskTheUser(DFU_ProcessUserInteractionEventArgs.InteractionType.UPLOAD_TO_MANY_DFU_MODE_DEVICE_FOUND, false);
                            if (!res)
                                this.Abort();
                        }
                        waitInit = true;
                    }
                    while (numberDev != 1);

                    //Initialise download
                    this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.PREPARE_DOWNLOAD);
                    this.Progress.UpdateAbsolute(30);

                    if (!this.DownloadDevice.CanDownload())
                        throw new InvalidOperationException("Device does not support downloading the firmware");
                    this.Progress.UpdateAbsolute(31);

                    String errStr = DFU_LoadHelper.TryToBringToDFU_IdleState(this.DownloadDevice);
                    if (errStr != null)
                        throw new Exception(errStr);

                    UInt16 reqSize = this.DownloadDevice.QueryTransferSize();
                    this.Progress.UpdateAbsolute(32);

                    // The payload size drives both the progress and the shrinking request size
                    // below, and it is read from the outer File, which this worker closes at the
                    // end.
                    Int64 payloadSize = this.Issuer.File.GetPayloadSize();
                    Int64 written = 0;
                    Byte[] buffer = new Byte[reqSize];

                    DFU_Device.StatusResponse resp = new DFU_Device.StatusResponse();

                    this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.DOWNLOAD);

                    UInt16 downloadBlockCnt = 0;
                    int readSize = 0;

                    // Progress at the start of the transfer is 32, or higher if the boot wait
                    // pushed it past that, and the data phase adds up to 50. Example: with a
                    // 1000-byte payload, 500 bytes written gives 32 + round(0.5 × 50) = 57, and
                    // the full payload gives 82.
                    Int32 progStart = this.Progress.Perc;

                    do
                    {
                        // Each block, the first one included, waits until the device is in
                        // DFU_DNLOAD_IDLE, or in DFU_IDLE before block 0; resp keeps the last
                        // status, and the erase wait below uses its poll timeout.
                        WaitForDeviceReadyToReceiveData(ref resp, downloadBlockCnt);
                        readSize = this.Issuer.File.Read(buffer, 0, reqSize);

                        if (readSize < 0) //<0 means reading from f failed
                            throw new Exception("Failed to read from DFU file");

                        // The final pass sends a zero-length block, which in DFU ends the download
                        // phase, and the loop then stops because readSize is 0.
                        DownloadDevice.Download(downloadBlockCnt, buffer, (UInt16)readSize);
                        // After block 0 the device erases; the wait uses bits 16 to 23 of
                        // bwPollTimeout as seconds, so 0x030000 gives 3000 ms, while the other
                        // poll waits use the low 16 bits as milliseconds.
                        if (downloadBlockCnt == 0)
                        {
                            //Wait for erase cycle
                            Thread.Sleep((((Int32)resp.bwPollTimeout >> 16) & 0xFF) * 1000);
                        }
                        written += readSize;

                        this.Progress.UpdateAbsolute((Byte)(progStart + Math.Round((double) written / payloadSize * 50)));

                        // Shrinks the last request to the bytes that are left. Example: with a
                        // 1000-byte payload, a transfer size of 256 and full reads, 768 bytes are
                        // written after three blocks, so the fourth request asks for 232 and the
                        // next one asks for 0.
                        if ((payloadSize - written) < reqSize)
                            reqSize = (UInt16)(payloadSize - written);

                        ++downloadBlockCnt;
                    } while (readSize > 0);

                    this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.MANIFEST);
                    WaitForDataManifested(ref resp);

                    this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.COMPLETE);
                    this.Progress.UpdateAbsolute(100);
                }
                catch (ThreadAbortException)
                {
                    this.Issuer.OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState.ABORT);
                }
                catch (Exception ex)
                {
                    this.Issuer.OnDownloadStateChange(ex);
                }
                finally
                {
                    // The device is detached whenever it was opened, whichever mode it started in,
                    // and errors are ignored so that closing still happens.
                    try
                    {
                        if (this.Device != null)
                        {
                            if (this.DownloadDevice != null)
                                this.DownloadDevice.Detach(0);
                        }
                    }
                    catch (Exception) { }

                    if (this.DownloadDevice != null)
                        this.DownloadDevice.Close();
                    if (this.Issuer.File != null)
                        this.Issuer.File.Close();
                    // Once the file is null, ListDevices(file overload) and LoadFileToDevice throw
                    // until ReloadFileSrc provides a new file.
                    this.Issuer.File = null;
                }
                return;
            }

            /// <summary>
            /// Any non-OK status aborts the device and throws with the status description. Sync and
            /// busy states wait for the low 16 bits of bwPollTimeout in milliseconds and count a
            /// try, DFU_IDLE is accepted only for block 0, and any other state except
            /// DFU_DNLOAD_IDLE aborts and throws.
            /// </summary>
            private void WaitForDeviceReadyToReceiveData(ref DFU_Device.StatusResponse resp, UInt32 blockCnt)
            {
                UInt32 @try = 0;

                do
                {
                    DownloadDevice.QueryDFU_StatusAndState(ref resp);

                    if (resp.bStatus != DFU_Device.Status.OK)
                        DFU_LoadHelper.AbortAndThrowEx(this.DownloadDevice ,new Exception(DownloadDevice.QueryStatusDescriptionString(ref resp)));
                    if (resp.bState == DFU_Device.State.DFU_DNLOAD_SYNC || resp.bState == DFU_Device.State.DFU_DNBUSY)
                    {
                        ++@try;
                        Thread.Sleep((Int32)resp.bwPollTimeout & 0xFFFF);
                    }
                    else if (resp.bState == DFU_Device.State.DFU_IDLE && blockCnt == 0)
                    {
                        // Changing only the local copy ends the loop; the device stays in
                        // DFU_IDLE, which in DFU accepts a first DNLOAD request.
                        resp.bState = DFU_Device.State.DFU_DNLOAD_IDLE;
                    }
                    else if (resp.bState != DFU_Device.State.DFU_DNLOAD_IDLE)
                    {
                        DFU_LoadHelper.AbortAndThrowEx(this.DownloadDevice, new Exception("Unexpected DFU device state"));
                    }
                }
                while (resp.bState != DFU_Device.State.DFU_DNLOAD_IDLE && @try < MAX_DOWNLOAD_SLEEP_REPETIONS);

                // The tenth wait ends the loop without another query, so this throws
                // TimeoutException.
                if (@try >= MAX_DOWNLOAD_SLEEP_REPETIONS)
                    DFU_LoadHelper.AbortAndThrowEx(this.DownloadDevice, new TimeoutException("Waiting for device during download failed"));
            }

            /// <summary>
            /// Polls after the zero-length block. MANIFEST_SYNC and MANIFEST wait and count a try,
            /// DFU_IDLE and DFU_MANIFEST_WAIT_RESET end with success, and a non-OK status or any
            /// other state throws without sending Abort. Each poll adds 1 to the progress.
            /// </summary>
            private void WaitForDataManifested(ref DFU_Device.StatusResponse resp)
            {
                UInt32 @try = 0;

                do
                {
                    this.DownloadDevice.QueryDFU_StatusAndState(ref resp);
                    this.Progress.UpdateRelative(1);

                    if (resp.bStatus != DFU_Device.Status.OK)
                        throw new Exception(this.DownloadDevice.QueryStatusDescriptionString(ref resp));

                    if (resp.bState == DFU_Device.State.DFU_MANIFEST_SYNC || resp.bState == DFU_Device.State.DFU_MANIFEST)
                    {
                        ++@try;
                        Thread.Sleep((Int32)resp.bwPollTimeout & 0xFFFF);
                    }
                    else if (resp.bState == DFU_Device.State.DFU_IDLE || (resp.bState == DFU_Device.State.DFU_MANIFEST_WAIT_RESET))
                    {
                        break;
                    }
                    else
                    {
                        throw new Exception("Unexpected DFU device state");
                    }
                } 
                while (@try < MAX_DOWNLOAD_SLEEP_REPETIONS);

                // A success leaves through break with @try below the limit, so only the tenth wait
                // reaches the throw.
                if (@try >= MAX_DOWNLOAD_SLEEP_REPETIONS)
                    DFU_LoadHelper.AbortAndThrowEx(this.DownloadDevice, new TimeoutException("Waiting for device during download failed"));
            }
            #endregion
        }

        /// <summary>
        /// Set from the file's suffix by ListDevices(file overload) and by LoadFileToDevice.
        /// </summary>
        public DFU_Sufix Sufix { get; internal set; }

        public DFU_Process(string dfuFile, Boolean forceWrite = false)
        {
            this.File = new DFU_File(dfuFile, forceWrite);
        }

        /// <summary>
        /// Without a file, only the VID/PID ListDevices and LoadFirmwareFromDevice can be used
        /// until ReloadFileSrc supplies one.
        /// </summary>
        public DFU_Process()
        {
            this.File = null;
        }

        /// <summary>
        /// List the DFU devices matching the suffix of the DFU file
        /// </summary>
        /// <param name="thorlabsDescriptorList">Products that can enable their DFU interface through the Thorlabs descriptor</param>
        public void ListDevices(List<ThorlabsDescriptorEntry> thorlabsDescriptorList)
        {
            // The file must exist because its suffix supplies the VID and PID that the search
            // matches.
            if (this.File == null)
                throw new InvalidOperationException("Can not search for DFU devices based on a null DFU file");

            if (!this.File.Exists())
                throw new InvalidOperationException("Can not list devices for an non existing DFU file");

            this.Sufix = this.File.ReadSufix();
            this.DevicesWithThorlabsDescriptor = thorlabsDescriptorList;

            // Each call creates a new worker, because a thread can run only once.
            this.Search = new DFU_DeviceSerarch(this, this.Sufix);
            this.Search.Start();
        }
        /// <summary>
        /// List the DFU devices filtered by VID and PID
        /// </summary>
        /// <param name="thorlabsDescriptorList"></param>
        /// <param name="vid">leaf 0 for any VID</param>
        /// <param name="pid">Leaf 0 for any PID</param>
        public void ListDevices(List<ThorlabsDescriptorEntry> thorlabsDescriptorList, UInt16 vid, UInt16 pid)
        {
            // No file or suffix is used, so the search always runs the enable step and filters
            // devices only by vid and pid.
            this.DevicesWithThorlabsDescriptor = thorlabsDescriptorList;

            this.Search = new DFU_DeviceSerarch(this, vid, pid);
            this.Search.Start();
        }

        /// <summary>
        /// Closes the old file before opening the new one; after a download this is how a file is
        /// supplied again.
        /// </summary>
        public void ReloadFileSrc(String dfuFile, Boolean forceWrite = false)
        {
            if (this.File != null)
                this.File.Close();
            this.File = new DFU_File(dfuFile, forceWrite);
        }

        /// <param name="args">The device from which the firmware is uploaded</param>
        /// <param name="file">The file that stores the uploaded firmware; must not be null</param>
        public void LoadFirmwareFromDevice(DFU_DeviceFoundEventArgs args, DFU_File file)
        {
            if(file == null)
                throw new ArgumentNullException("Can not store uploaded firmware in null file");
            // The upload writes into the given file, not the process File, and closes it when it
            // ends.
            this.Upload = new DFU_FileUpload(this, args, file);
            this.Upload.Start();
        }

        public void LoadFileToDevice(DFU_DeviceFoundEventArgs args)
        {
            if (this.File == null)
                throw new InvalidOperationException("Can not download a null DFU file");
            if (!this.File.Exists())
                throw new InvalidOperationException("Can not download a non existing DFU file.");

            // The suffix is read again here, so a file swapped in through ReloadFileSrc is checked
            // against its own IDs.
            this.Sufix = this.File.ReadSufix();
            this.Download = new DFU_FileDownload(this, this.Sufix, args);
            this.Download.Start();
        }

        /// <summary>
        /// Only the file is closed; Dispose does not abort workers that are still running.
        /// </summary>
        public void Dispose()
        {
            if (this.File != null)
                this.File.Close();
        }

        /// <summary>
        /// Static and writable, so a change applies to each DFU_Device opened afterwards by any
        /// DFU_Process; it is passed to every DFU_Device constructor here.
        /// </summary>
        public static UInt32 DEVICE_TIMEOUT_ms = 20000; 

        public void AbortDeviceSearch()
        {
            if (this.Search != null)
                this.Search.Abort();
        }
        public void AbortUpload()
        {
            if (this.Upload != null)
                this.Upload.Abort();
        }
        public void AbortDownload()
        {
            if (this.Download != null)
                this.Download.Abort();
        }
        #region EVENTINVOKE
        /// <summary>
        /// The ProgressChangedEventArgs carries the percentage and null as user state.
        /// </summary>
        private void OnProgressChange(Byte progress)
        {
            if (this.ProcessChange != null)
                this.ProcessChange(this, new ProgressChangedEventArgs(progress, null));
        }

        private void OnSearchStateChange(DFU_SearchStatusEventArgs.SearchState state)
        {
            if (this.SearchStatusChange != null)
                this.SearchStatusChange(this, new DFU_SearchStatusEventArgs(state));
        }
        private void OnSearchStateChange(Exception ex)
        {
            if (this.SearchStatusChange != null)
                this.SearchStatusChange(this, new DFU_SearchStatusEventArgs(ex));
        }

        private void OnDownloadStateChange(DFU_DownloadStatusEventArgs.DownloadState state)
        {
            if (this.DownloadStatusChange != null)
                this.DownloadStatusChange(this, new DFU_DownloadStatusEventArgs(state));
        }
        private void OnDownloadStateChange(Exception ex)
        {
            if (this.DownloadStatusChange != null)
                this.DownloadStatusChange(this, new DFU_DownloadStatusEventArgs(ex));
        }

        private void OnUploadStateChange(DFU_UploadStatusEventArgs.UploadState state)
        {
            if (this.UploadStatusChange != null)
                this.UploadStatusChange(this, new DFU_UploadStatusEventArgs(state));
        }
        private void OnUploadStateChange(Exception ex)
        {
            if (this.UploadStatusChange != null)
                this.UploadStatusChange(this, new DFU_UploadStatusEventArgs(ex));
        }

        /// <summary>
        /// Takes pid before vid, the same order the search passes them in.
        /// </summary>
        private void OnFoundDFURuntimeDevice(UInt16 pid, UInt16 vid, DFU_Device device)
        {
            if (this.SearchDeviceFound != null)
                this.SearchDeviceFound(this, new DFU_DeviceFoundEventArgs(pid, vid, device));
        }
        private void OnFoundDFUModeDevice(DFU_Device device)
        {
            if (this.SearchDeviceFound != null)
                this.SearchDeviceFound(this, new DFU_DeviceFoundEventArgs(device));
        }

        /// <summary>
        /// Every caller passes false as the default, and a false answer makes each caller abort, so
        /// with no handler every prompt ends the transfer with ABORT.
        /// </summary>
        private Boolean OnAskTheUser(DFU_ProcessUserInteractionEventArgs.InteractionType request, Boolean defaultRes)
        {
            if (this.UserInteraction == null)
                return defaultRes;
            return this.UserInteraction(this, new DFU_ProcessUserInteractionEventArgs(request));
        }
        #endregion
    }
}

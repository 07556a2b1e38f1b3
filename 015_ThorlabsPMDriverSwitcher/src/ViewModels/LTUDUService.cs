/*
 * Finds power-meter USB devices through a native library called via PInvoke, classifies each one
 * by the driver currently active on it, and can install a different driver on a chosen device.
 * SearchPowerMeters builds a native search-criteria table and device list, keeps both in fields,
 * and returns tuples of model, serial, driver type and node index. The switch methods look a
 * device up in that same stored list by node index, so a search must run first, and an index
 * refers to the list from the latest search. FreeResources releases the native table and list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Thorlabs.Libtudu.Interop;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices.ComTypes;
using Prism.Logging;


namespace Thorlabs.PMDriverSwitcher.ViewModels
{
    /// <summary>
    /// Classifies a found device by the kind of driver active on it. MultiPowerMeter is set when
    /// the active driver's description contains the visaDriver string; OpticalPowerMonitor is set
    /// when it contains the PM, SPCNT or ERM string.
    /// </summary>
    public enum DriverType
    {
        MultiPowerMeter,
        OpticalPowerMonitor
    }

    public class TLPMService
    {
        private ILoggerFacade logger;

        /// <summary>
        /// These are substrings searched in a driver's description text to pick its DriverType, and
        /// the visaDriver string is tested before the other three.
        /// </summary>
        private const string visaDriver = "Test and Measurement Device";
        private const string thorlabsDriver = "PM";
        private const string thorlabsDriverSPCNT = "SPCNT";
        private const string thorlabsDriverERM = "ERM";
        private const string manufaturer = "Thorlabs";
       

        /// <summary>
        /// Native search table and device list from the latest search. They stay allocated after
        /// SearchPowerMeters returns so the switch methods can reach device nodes, and are released
        /// at the next search or by FreeResources.
        /// </summary>
        IntPtr pDevSrchCrit = IntPtr.Zero;
        IntPtr pDevList = IntPtr.Zero;
        /// <summary>
        /// HandleRef pairs each pointer with this object, keeping it alive for the length of each
        /// native call.
        /// </summary>
        HandleRef pDevSrchCritHandle;
        HandleRef pDevListHandle;

        /// <summary>
        /// Maps a model name to two product IDs. A device matches a model when its product ID
        /// equals either item; models with a single ID repeat it in both slots.
        /// </summary>
        Dictionary<string, Tuple<int, int>> DevicesVIDs = new Dictionary<string, Tuple<int, int>>();


        public TLPMService(ILoggerFacade logger)
        {
            this.logger = logger;

            
            // Dictionary.Add throws on a repeated key, so each model name may appear only once.
            DevicesVIDs.Add("PM400", new Tuple<int, int>(0x8075, 0x807D));
            DevicesVIDs.Add("PM200", new Tuple<int, int>(0x80B0, 0x80B0));
            DevicesVIDs.Add("PM160", new Tuple<int, int>(0x8073, 0x807B));
            DevicesVIDs.Add("PM160T", new Tuple<int, int>(0x8074, 0x807C));
            DevicesVIDs.Add("PM100D", new Tuple<int, int>(0x8078, 0x8070));
            DevicesVIDs.Add("PM100USB", new Tuple<int, int>(0x8072, 0x8072));
            DevicesVIDs.Add("PM100A", new Tuple<int, int>(0x8071, 0x8079));
            DevicesVIDs.Add("PM101", new Tuple<int, int>(0x8076, 0x807E));
            DevicesVIDs.Add("PM102", new Tuple<int, int>(0x8077, 0x807F));
            DevicesVIDs.Add("PM103", new Tuple<int, int>(0x807A, 0x807A));
            DevicesVIDs.Add("PM5020", new Tuple<int, int>(0x80BB, 0x80BB));
            DevicesVIDs.Add("PM60", new Tuple<int, int>(0x80B4, 0x80B4));
            DevicesVIDs.Add("PM100D2/D3", new Tuple<int, int>(0x8099, 0x8099));
            DevicesVIDs.Add("SPCNT", new Tuple<int, int>(32913, 32913));
            DevicesVIDs.Add("ERM200", new Tuple<int, int>(0x8032, 0x8032));
            DevicesVIDs.Add("WM20x", new Tuple<int, int>(0x3001, 0x3001));
            DevicesVIDs.Add("BDK5000", new Tuple<int, int>(0x80FE, 0x80FD));

            // Any exception from the native welcome call, such as the library failing to load, is
            // only logged, so construction still completes.
            try
            {
                string welcome = Marshal.PtrToStringAnsi(PInvoke.libtuduWelcome());
                logger.Log(welcome, Category.Debug, Priority.None);
            }
            catch (Exception ex)
            {
                logger.Log("Error on welcome string " + ex.Message, Category.Debug, Priority.None);
            }
        }


        public List<Tuple<string ,string, DriverType, int>>  SearchPowerMeters()
        {
            // Releases the table and list from an earlier search before new ones are built. This
            // runs only when both pointers are non-zero.
            if (pDevSrchCrit != IntPtr.Zero && pDevList != IntPtr.Zero)
            {
                PInvoke.libtuduCloseTblDevSrchCrit(out pDevSrchCrit);
                PInvoke.libtuduDisposeListOfUSBDevices(out pDevList);
            }

            List<Tuple<string, string,DriverType, int>> PMstaff = new List<Tuple<string, string, DriverType, int> >();
            // Numbers devices that report an empty serial, starting at 1 for each search. This
            // gives them distinct placeholder names so IsDeviceAlreadyFound does not merge them.
            int indexForUnknownDevices = 1;

            PInvoke.libtuduInitTblDevSrchCrit(out pDevSrchCrit, 1);
            pDevSrchCritHandle = new HandleRef(this, pDevSrchCrit);

            // Fills criterion slot 0 of the one-entry table created above, before the device list
            // is requested with that table.
            PInvoke.libtuduSetDevSrchCrit(pDevSrchCritHandle, 0, 0x1313, -1, -1, 0xFE, 3, -1, null);
            PInvoke.libtuduGetListOfUSBDevices(out pDevList, pDevSrchCritHandle);
            pDevListHandle = new HandleRef(this, pDevList);

            int numFoundDevices = 0;
            // If the count call leaves the value at 0, the loop is skipped and an empty list is
            // returned.
            PInvoke.libtuduGetNumFoundDevices(pDevListHandle, out numFoundDevices);
            logger.Log($"libtuduGetNumFoundDevices {numFoundDevices}", Category.Debug, Priority.None);

            for (int nodeIdx = 0; nodeIdx < numFoundDevices; nodeIdx++)
            {
                IntPtr pDevNode = IntPtr.Zero;
                PInvoke.libtuduGetDevNode(pDevListHandle, nodeIdx, out pDevNode);
                HandleRef devNodeHandle = new HandleRef(this, pDevNode);

                int vendorId = 0;
                int productId = 0;
                int deviceRev = 0;

                PInvoke.libtuduDevNodeGetVidPidRev(devNodeHandle, out vendorId, out productId, out deviceRev);


                bool isDeviceFound = false;
                string foundedPMType = "";


                logger.Log($"libtuduDevNodeGetVidPidRev {vendorId} : {productId} : {deviceRev}", Category.Debug, Priority.None);

                // Only the product ID is compared. The first matching entry stops the scan and
                // supplies the model name; a device matching no entry is skipped without reading
                // its serial or drivers.
                foreach (var pair in DevicesVIDs)
                {
                    if (pair.Value.Item1 == productId || pair.Value.Item2 == productId)
                    {
                        foundedPMType = pair.Key;
                        isDeviceFound = true;
                        break;
                    }
                }

                if (isDeviceFound)
                {
                    // Fixed 1024-character buffers that the native call fills with serial,
                    // manufacturer and description text.
                    StringBuilder instrSnString = new StringBuilder(1024);
                    StringBuilder manufNameString = new StringBuilder(1024);
                    StringBuilder descriprionString = new StringBuilder(1024);

                    PInvoke.libtuduDevSnManuDescr(devNodeHandle, instrSnString, manufNameString, descriprionString);

                    string serialNumberStr = instrSnString.ToString();

                    if(string.IsNullOrEmpty(serialNumberStr))
                    {
                        serialNumberStr = $"Unkown Device {indexForUnknownDevices}";
                        indexForUnknownDevices++;
                    }

                    logger.Log($"libtuduDevSnManuDescr {serialNumberStr} : {manufNameString} : {descriprionString}", Category.Debug, Priority.None);

                    // Skips a later node with the same model and serial, so each pair appears only
                    // once in the result.
                    if (!string.IsNullOrEmpty(serialNumberStr) && !IsDeviceAlreadyFound(foundedPMType,serialNumberStr,PMstaff))
                    {
                       
                        int actDrv = 0;
                        int numDrvs = 0;

                        // numDrvs is how many drivers are listed for the node, and actDrv is the
                        // index of the active one.
                        PInvoke.libtuduDevNodeNumDriver(devNodeHandle, out numDrvs, out actDrv);
                        logger.Log($"Driver actDrv: {actDrv}", Category.Debug, Priority.None);


                        logger.Log($"numDrvs: {numDrvs}", Category.Debug, Priority.None);

                        // Walks the node's drivers until the active one is classified. Example:
                        // numDrvs 2, actDrv 1, driver 0 description contains PM, driver 1 contains
                        // the visaDriver string. Driver 0 matches the second branch but is not
                        // active, so the loop goes on, and driver 1 adds MultiPowerMeter. If the
                        // active driver matches neither branch, the device is not added.
                        for (int i = 0; i < numDrvs; i++)
                        {
                            // An exception while reading one driver's details is logged, and the
                            // loop moves on to the next driver index.
                            try
                            {
                                StringBuilder executableDrvStr = new StringBuilder(1024);
                                StringBuilder versionDrvStr = new StringBuilder(1024);
                                StringBuilder descriprionDrvStr = new StringBuilder(1024);

                                System.Runtime.InteropServices.ComTypes.FILETIME drvDate = new System.Runtime.InteropServices.ComTypes.FILETIME();
                                PInvoke.libtuduDevNodeDetDrvInfo(devNodeHandle, i, executableDrvStr, versionDrvStr, descriprionDrvStr, out drvDate);

                                logger.Log($"Driver: {descriprionDrvStr?.ToString()} : {i}:{manufNameString}", Category.Debug, Priority.None);

                                if (descriprionDrvStr.ToString().Contains(visaDriver) && actDrv == i)
                                {
                                    // nodeIdx is stored so it can later be passed to a switch
                                    // method against the same device list. The break keeps at most
                                    // one entry per device.
                                    PMstaff.Add(new Tuple<string, string, DriverType, int>(foundedPMType, serialNumberStr, DriverType.MultiPowerMeter, nodeIdx));
                                    break;
                                }
                                else if (descriprionDrvStr.ToString().Contains(thorlabsDriver) || descriprionDrvStr.ToString().Contains(thorlabsDriverSPCNT) || descriprionDrvStr.ToString().Contains(thorlabsDriverERM))
                                {
                                    if (actDrv == i)
                                    {
                                        logger.Log($"Driver: {descriprionDrvStr?.ToString()} : {i}:Thorlabs", Category.Debug, Priority.None);
                                        PMstaff.Add(new Tuple<string, string, DriverType, int>(foundedPMType, serialNumberStr, DriverType.OpticalPowerMonitor, nodeIdx));
                                        break;
                                    }
                                }


                            }
                            catch (Exception ex)
                            {
                                logger.Log($"Error on search power meter: {ex.ToString()}", Category.Debug, Priority.None);
                            }


                           

                        }
                        



                    }

                }
            }

            return PMstaff;
        }

        /// <summary>
        /// A linear scan over the results gathered so far. Both model and serial must match, using
        /// ordinal, case-sensitive string equality.
        /// </summary>
        private bool IsDeviceAlreadyFound(string powermeterType, string serialNumber, List<Tuple<string, string, DriverType, int>> powermertes)
        {
            foreach (var powermerter in powermertes)
            {
                if(powermerter.Item1.Equals(powermeterType) && powermerter.Item2.Equals(serialNumber))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Looks the node up by index in the list from the last search and installs the driver
        /// named VISA. Any exception is logged and not rethrown.
        /// </summary>
        public void SwitchDriverToMPM(int index)
        {
            try
            {
                IntPtr pDevNode = IntPtr.Zero;
                PInvoke.libtuduGetDevNode(pDevListHandle, index, out pDevNode);
                HandleRef devNodeHandle = new HandleRef(this, pDevNode);

                PInvoke.libtuduInstallDriver(devNodeHandle, "VISA");
            }
            catch (Exception ex)
            {
                logger.Log($"Error on SwitchDriverToMPM : {ex.Message}", Category.Debug, Priority.None);
            }


        }

        /// <summary>
        /// Does the same lookup as SwitchDriverToMPM, but installs the driver named libusb instead.
        /// </summary>
        public void SwitchDriverToOPM(int index)
        {
            try
            {
                IntPtr pDevNode = IntPtr.Zero;
                PInvoke.libtuduGetDevNode(pDevListHandle, index, out pDevNode);
                HandleRef devNodeHandle = new HandleRef(this, pDevNode);

                PInvoke.libtuduInstallDriver(devNodeHandle, "libusb");
            }
            catch (Exception ex)
            {
                logger.Log($"Error on SwitchDriverToOPM : {ex.Message}", Category.Debug, Priority.None);
            }


        }

        /// <summary>
        /// Installs the driver opposite to the given type: MultiPowerMeter gets libusb and
        /// OpticalPowerMonitor gets VISA. Passing the type that SearchPowerMeters reported for a
        /// device therefore moves it to the other driver. The install status is logged, and
        /// exceptions are logged and swallowed.
        /// </summary>
        public void SwitchDriver(int index,DriverType driver)
        {
            try
            {
                
                logger.Log($"SwitchDriver ", Category.Debug, Priority.None);
                int actionStatus = 0;

                IntPtr pDevNode = IntPtr.Zero;
                actionStatus = PInvoke.libtuduGetDevNode(pDevListHandle, index, out pDevNode);
                HandleRef devNodeHandle = new HandleRef(this, pDevNode);

                if (driver == DriverType.MultiPowerMeter)
                {
                    logger.Log($"SwitchDriver libusb", Category.Debug, Priority.None);
                    actionStatus =  PInvoke.libtuduInstallDriver(devNodeHandle, "libusb");
                    logger.Log($"SwitchDriver status {actionStatus}", Category.Debug, Priority.None);
                }
                else if (driver == DriverType.OpticalPowerMonitor)
                {
                    logger.Log($"SwitchDriver VISA", Category.Debug, Priority.None);
                     actionStatus =  PInvoke.libtuduInstallDriver(devNodeHandle, "VISA");
                    logger.Log($"SwitchDriver status {actionStatus}", Category.Debug, Priority.None);
                }
            }
            catch (Exception ex)
            {
                logger.Log($"Error on SwitchDriver : {ex.Message}", Category.Debug, Priority.None);
            }


        }

        /// <summary>
        /// Releases the native search table and device list, doing nothing unless both pointers are
        /// non-zero.
        /// </summary>
        public void FreeResources()
        {
            if (pDevSrchCrit != IntPtr.Zero && pDevList != IntPtr.Zero)
            {
                PInvoke.libtuduCloseTblDevSrchCrit(out pDevSrchCrit);
                PInvoke.libtuduDisposeListOfUSBDevices(out pDevList);
            }
        }

        /// <summary>
        /// Runs an action synchronously at the given priority on the WPF application's dispatcher
        /// when an application exists. Without one, the action runs directly on the calling thread.
        /// </summary>
        public static void FireActionOnUI(Action action, DispatcherPriority priority)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(action, priority);
            }
            else
            {
                action?.Invoke();
            }
        }
    }
}

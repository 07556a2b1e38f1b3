/*
 * Backs the driver-switcher window. It opens a rotating text log under the roaming
 * application-data folder and records the versions of the application, the installed .NET
 * Framework and several native libraries. It also keeps an observable Devices list that the UI
 * binds to. Scans and driver switches run on background tasks through TLPMService, and the rebuilt
 * device list and final flag resets are handed back through TLPMService.FireActionOnUI. A switch
 * asks the named-pipe services numbered 1 to 3 to disconnect the affected devices, waits, switches
 * drivers by device index, then rescans and compares against a snapshot taken beforehand to report
 * devices whose driver did not change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Prism.Logging;
using Prism.Mvvm;
using Thorlabs.PMScriptWriter;
using Thorlabs.PMGUI.Contracts;

namespace Thorlabs.PMDriverSwitcher.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase so the three flag properties can raise change
    /// notifications for binding.
    /// </summary>
    public class ShellManager
           : BindableBase
    {
        /// <summary>
        /// Receives log calls from this class and from TLPMService; its Callback is pointed at Log
        /// once the log file path is final.
        /// </summary>
        private CallbackLogger logger;
        private TLPMService service;
        private bool isAdmin;
        private bool seraching;
        private bool switching;
        /// <summary>
        /// Starts as the log directory, then is extended in the constructor to the full path of
        /// this session's log file; Log appends to whatever it holds.
        /// </summary>
        private string logFilePath = "";

        /// <summary>
        /// Rebuilt from scratch by each rescan; entries are addressed by Index when switching and
        /// matched to earlier snapshots by Serialnumber.
        /// </summary>
        public ObservableCollection<Device> Devices { get; set; }
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; Searching and Switching
        /// follow the same pattern.
        /// </summary>
        public bool IsAdmin
        {
            get => isAdmin;
            set
            {
                if (isAdmin == value)
                    return;
                isAdmin = value;
                RaisePropertyChanged(nameof(IsAdmin));
            }
        }
        public bool Searching
        {
            get => seraching;
            set
            {
                if (seraching == value)
                    return;
                seraching = value;
                RaisePropertyChanged(nameof(Searching));
            }
        }
        /// <summary>
        /// True from the start of a conversion until a continuation resets it on the UI thread;
        /// ReScan clears it before searching.
        /// </summary>
        public bool Switching
        {
            get => switching;
            set
            {
                if (switching == value)
                    return;
                switching = value;
                RaisePropertyChanged(nameof(Switching));
            }
        }
        public ShellManager()
        {
            logger = new CallbackLogger();
            // Resolves to a folder under the current user's roaming application data, ending in a
            // backslash so a file name can be appended directly.
            logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Thorlabs\\Power Meter Switcher\\";
            try
            {
                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }

                // Only files whose extension is exactly .txt count toward the limit, and the
                // comparison is case sensitive.
                var logFiles = Directory.GetFiles(logFilePath, "*.*")
                                        .Where(s => Path.GetExtension(s) == ".txt").ToArray();
                // With five or more logs present, one file is removed before this session's file
                // is added, so five existing files become four plus the new one. Only one file is
                // deleted per start, so a folder holding seven still holds seven afterwards.
                if (logFiles != null && logFiles.Length >= 5)
                {
                    // Sorting newest first and then taking Last picks the file with the earliest
                    // creation time.
                    var filesToDelete = new DirectoryInfo(logFilePath)
                            .GetFileSystemInfos()
                            .Where(s => s.Extension == ".txt")
                            .OrderByDescending(fi => fi.CreationTime)
                            .Last();

                    File.Delete(filesToDelete.FullName);
                }

                // The timestamp uses a 12-hour clock, and tt appends the AM/PM designator so
                // morning and evening runs at the same clock time get different names.
                logFilePath = logFilePath + "PMSwitcherlog" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + ".txt";
                File.Create(logFilePath).Close();
            }
            catch (Exception e)
            {
                // Any failure in the rotation or file creation is logged rather than thrown, and
                // construction continues.
                logger.Log(e.Message, Category.Info, Priority.None);
            }

            // This StreamWriter constructor overwrites the file, so the session log starts empty.
            StreamWriter sw = new StreamWriter(logFilePath);
            sw.Close();

            // Assigned only after logFilePath is final so messages routed through the logger land
            // in this session's file.
            logger.Callback = Log;

            service = new TLPMService(logger);

            Devices = new ObservableCollection<Device>();

            try
            {
                // A failure here is logged and leaves IsAdmin at its default of false.
                IsAdmin = IsAdministrator();
            }
            catch (Exception ex)
            {
                logger.Log("Error on Is admin: " + ex.Message, Category.Info, Priority.None);
            }

            try
            {
                // The version lookups below expect the executable and libraries in the entry
                // assembly's folder. A missing file or any other error ends the remaining lookups
                // and is logged as a single message.
                string appPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string FileVersion = null;
                FileVersion = FileVersionInfo.GetVersionInfo(appPath + @"\Thorlabs.PMDriverSwitcher.exe").FileVersion;
                string message = "Application " + FileVersion;
                logger.Log(message, Category.Info, Priority.None);

                List<string> fullVersion = new List<string>();
                GetVersionFromRegistry(fullVersion);
                Get45or451FromRegistry(fullVersion);
                // The list holds the per-version strings from the NDP key followed by the 4.5+
                // release description. The last non-empty entry therefore reflects the Release
                // value when it is present, and nothing is logged if every entry is empty.
                if (!string.IsNullOrEmpty(fullVersion.ToArray().Where(value => !string.IsNullOrEmpty(value)).ToArray().LastOrDefault()))
                {
                    string FullVersiondotnet = ".Net Framework " + fullVersion.ToArray().Where(value => !string.IsNullOrEmpty(value)).ToArray().LastOrDefault();
                    logger.Log(FullVersiondotnet, Category.Info, Priority.None);
                }

                FileVersion = FileVersionInfo.GetVersionInfo(appPath + @"\libtudu_32.dll").FileVersion;
                message = "libtudu__32 " + FileVersion;
                logger.Log(message, Category.Info, Priority.None);

                FileVersion = FileVersionInfo.GetVersionInfo(appPath + @"\libtudu_64.dll").FileVersion;
                message = "libtudu__64 " + FileVersion;
                logger.Log(message, Category.Info, Priority.None);

                FileVersion = FileVersionInfo.GetVersionInfo(appPath + @"\Thorlabs.Libtudu.Interop.dll").FileVersion;
                message = "Thorlabs.Libtudu.Interop.dll " + FileVersion;
                logger.Log(message, Category.Info, Priority.None);
            }
            catch (Exception e)
            {

                logger.Log("Error getting information : " + e.ToString(), Category.Info, Priority.None);
            }
        }
        private void Get45or451FromRegistry(List<string> dotNetVersions)
        {
            // Reads the 32-bit registry view, where the Release value of the v4 Full key
            // identifies the installed 4.x release.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    // The boxed value is cast directly to int, so a Release value of another
                    // registry type throws here and is caught by the constructor.
                    dotNetVersions.Add(CheckFor45DotVersion((int)ndpKey.GetValue("Release")));
                }
            }
        }

        // Checking the version using >= will enable forward compatibility, 
        // however you should always compile your code on newer versions of
        // the framework to ensure your app works the same.
        private string CheckFor45DotVersion(int releaseKey)
        {
            // Thresholds are tested from highest to lowest, so the first match is the newest
            // release the key reaches; for example 394300 fails the first test and returns 4.6.1.
            if (releaseKey >= 394802)
            {
                return "4.6.2 or later";
            }
            if (releaseKey >= 394254)
            {
                return "4.6.1";
            }
            if (releaseKey >= 393295)
            {
                return "4.6";
            }
            if ((releaseKey >= 379893))
            {
                return "4.5.2";
            }
            if ((releaseKey >= 378758))
            {
                return "4.5.1";
            }
            if ((releaseKey >= 378675))
            {
                return "4.5.1";
            }
            if ((releaseKey >= 378389))
            {
                return "4.5";
            }
            // This line should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return string.Empty;
        }

        /// <summary>
        /// Walks every subkey of NDP whose name starts with v and appends a description for each
        /// installed version, plus the bare key name for child subkeys without Install data.
        /// </summary>
        private void GetVersionFromRegistry(List<string> dotNetVersions)
        {
            // Opens the registry key for the .NET Framework entry.
            using (RegistryKey ndpKey =
                 RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").
                 OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        // Each value falls back to an empty string when missing, so the checks
                        // below treat absent and empty values alike.
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        // A version key with no Install value is listed as key name plus version,
                        // while one with Install equal to 1 is listed only if it also has an SP
                        // value.
                        if (string.IsNullOrEmpty(install)) //No install info, must be later.
                        {
                            dotNetVersions.Add(versionKeyName + "  " + name);
                        }
                        else
                        {
                            if (!(string.IsNullOrEmpty(sp)) && install == "1")
                            {
                                dotNetVersions.Add(versionKeyName + "  " + name + "  SP" + sp);

                            }
                        }

                        // When the version key has no Version value of its own, its children are
                        // inspected, and the parent key name is added once for each child lacking
                        // Install data.
                        if (string.IsNullOrEmpty(name))
                        {
                            foreach (string subKeyName in versionKey.GetSubKeyNames())
                            {
                                RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                                name = (string)subKey.GetValue("Version", "");
                                if (!(string.IsNullOrEmpty(name)))
                                    sp = subKey.GetValue("SP", "").ToString();
                                install = subKey.GetValue("Install", "").ToString();
                                if (string.IsNullOrEmpty(install)) //No install info, must be later.
                                {
                                    dotNetVersions.Add(versionKeyName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the entry to the trace listeners and appends it to the session log. The file is
        /// opened and closed on every call so each entry reaches disk immediately.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            var now = DateTime.Now;
            // The format already ends in CR LF and WriteLine adds another line break, so file
            // entries are separated by a blank line; hh gives a 12-hour time with no AM/PM marker.
            var consoleMessage = string.Format(CultureInfo.CurrentUICulture, "[{0}][{1}][{2}] {3}\r\n", now.ToString("yyyy-MM-dd hh:mm:ss"), category, priority, message);
            Trace.WriteLine(consoleMessage);
            using (StreamWriter sw = File.AppendText(logFilePath))
            {
                sw.WriteLine(consoleMessage);
                sw.Flush();
            }
        }


        /// <summary>
        /// Checks whether the current Windows identity belongs to the built-in Administrators role;
        /// with UAC, a non-elevated process reports false.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Refreshes Devices without switching anything: the search runs on a pool thread and the
        /// list is replaced on the UI thread.
        /// </summary>
        public void ReScan()
        {
            // Clears Switching so the UI shows only the search state while this scan runs.
            Switching = false;
            Searching = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var devsFound = service.SearchPowerMeters();
                    TLPMService.FireActionOnUI(() =>
                    {
                        // Clearing before adding means a search that finds nothing leaves an empty
                        // list rather than stale entries.
                        Devices.Clear();
                        foreach (var dev in devsFound)
                        {
                            // Each found tuple maps, in order, to product, serial number, driver
                            // and index.
                            var deviceFound = new Device { Product = dev.Item1, Serialnumber = dev.Item2, Driver = dev.Item3, Index = dev.Item4 };
                            Devices.Add(deviceFound);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                catch (Exception ex)
                {
                    logger.Log("Error On ReScan: " + ex.ToString(), Category.Info, Priority.None);
                }

            }).ContinueWith(t =>
            {
                // Exceptions from the search are caught inside the task, so this continuation
                // still runs and Searching is reset whether or not the search succeeded.
                TLPMService.FireActionOnUI(() =>
                {
                    Searching = false;
                }, System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Snapshots which devices are expected to change driver, rescans, and reports any device
        /// whose serial number still shows its old driver. With proofJustSelected the snapshot
        /// holds the selected devices and driverToChange is ignored; otherwise it holds every
        /// device not already on driverToChange.
        /// </summary>
        public void ReScanAfterSwitching(DriverType driverToChange, bool proofJustSelected = false)
        {
            Switching = true;
            // Holds pairs of serial number and driver taken before the rescan, because the rescan
            // replaces every Device object.
            var driversToChange = new List<Tuple<string, DriverType>>();
            if (proofJustSelected)
            {
                foreach (var d in Devices)
                    if (d.Selected)
                        driversToChange.Add(new Tuple<string, DriverType>(d.Serialnumber, d.Driver));
            }
            else
            {
                foreach (var d in Devices)
                    if (d.Driver != driverToChange)
                        driversToChange.Add(new Tuple<string, DriverType>(d.Serialnumber, d.Driver));
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var devsFound = service.SearchPowerMeters();
                    TLPMService.FireActionOnUI(() =>
                    {
                        Devices.Clear();
                        foreach (var dev in devsFound)
                        {
                            var deviceFound = new Device { Product = dev.Item1, Serialnumber = dev.Item2, Driver = dev.Item3, Index = dev.Item4 };
                            Devices.Add(deviceFound);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                catch (Exception ex)
                {
                    logger.Log("Error On ReScanAfterSwitching: " + ex.ToString(), Category.Info, Priority.None);
                }

            }).ContinueWith(t =>
            {
                var devicesFailed = new List<string>();
                // Compares against whatever Devices holds when this continuation runs. For
                // example, a device with serial A on OpticalPowerMonitor before a switch to
                // MultiPowerMeter records (A, OpticalPowerMonitor); if the rescan still lists A
                // with that driver, A is reported as failed. A device missing from the new list is
                // never reported.
                foreach (var device in Devices)
                {
                    foreach (var c in driversToChange)
                    {
                        if (c.Item1.Equals(device.Serialnumber) && c.Item2 == device.Driver)
                        {
                            devicesFailed.Add(device.Serialnumber);
                            // Stops at the first matching pair so each device's serial number is
                            // added at most once.
                            break;
                        }
                    }
                }

                TLPMService.FireActionOnUI(() =>
                {
                    Switching = false;

                    if (devicesFailed.Count > 0)
                    {
                        var faildevices = "The following devices couldn't change the driver:\n";
                        foreach (var cf in devicesFailed)
                            faildevices += cf + "\n";
                        faildevices += "Be sure you have installed the PM100D (NI-VISA™) and the TLPM (libusb) drivers.";
                        System.Windows.MessageBox.Show(faildevices, "Power Meter Driver Switcher", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Moves every device not already on MultiPowerMeter to that driver, on a background task.
        /// </summary>
        public void ConvertAllToMPM()
        {
            Switching = true;
            Task.Factory.StartNew(() =>
            {
                // Each pipe service numbered 1 to 3 is asked in turn to disconnect the affected
                // devices; a failure on one endpoint is logged and the loop moves on to the next.
                for (int i = 1; i <= 3; i++)
                {
                    try
                    {
                        EndpointAddress baseAddress = new EndpointAddress("net.pipe://localhost/OPMService" + i.ToString() + "/PipeEndpoint/");
                        IDriverSwitcher pipeProxy =
                          ChannelFactory<IDriverSwitcher>.CreateChannel(new NetNamedPipeBinding(), baseAddress);
                        foreach (var dev in Devices)
                        {
                            if (dev.Driver != DriverType.MultiPowerMeter)
                                pipeProxy.Disconnect(dev.Product, dev.Serialnumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log("Error on send message to OPM: " + ex.ToString(), Category.Info, Priority.None);
                    }
                }

                // Gives the pipe services two seconds to release the devices before their drivers
                // are switched.
                System.Threading.Thread.Sleep(2000);

                try
                {
                    // Devices are addressed by the Index from the last scan; an exception on one
                    // device skips the remaining switches and goes to the log.
                    foreach (var dev in Devices)
                    {
                        if (dev.Driver != DriverType.MultiPowerMeter)
                            service.SwitchDriverToMPM(dev.Index);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log("Error on ConvertAllToMPM: " + ex.ToString(), Category.Info, Priority.None);
                }
                // ReScanAfterSwitching starts its own task and returns at once. This task's
                // continuation can therefore reset Switching before that rescan finishes, and the
                // rescan's own continuation resets it again.
                ReScanAfterSwitching(DriverType.MultiPowerMeter);
            }).ContinueWith(t =>
            {
                TLPMService.FireActionOnUI(() =>
                {
                    Switching = false;
                }, System.Windows.Threading.DispatcherPriority.Normal);

            });
        }

        /// <summary>
        /// Follows the same sequence as ConvertAllToMPM, with OpticalPowerMonitor as the target
        /// driver and SwitchDriverToOPM as the switch call.
        /// </summary>
        public void ConvertAllToOPM()
        {
            Switching = true;
            Task.Factory.StartNew(() =>
            {
                for (int i = 1; i <= 3; i++)
                {
                    try
                    {
                        EndpointAddress baseAddress = new EndpointAddress("net.pipe://localhost/OPMService" + i.ToString() + "/PipeEndpoint/");
                        IDriverSwitcher pipeProxy =
                          ChannelFactory<IDriverSwitcher>.CreateChannel(new NetNamedPipeBinding(), baseAddress);
                        foreach (var dev in Devices)
                        {
                            if (dev.Driver != DriverType.OpticalPowerMonitor)
                                pipeProxy.Disconnect(dev.Product, dev.Serialnumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log("Error on send message to OPM: " + ex.ToString(), Category.Info, Priority.None);
                    }
                }

                System.Threading.Thread.Sleep(2000);
                try
                {
                    foreach (var dev in Devices)
                    {
                        if (dev.Driver != DriverType.OpticalPowerMonitor)
                            service.SwitchDriverToOPM(dev.Index);
                    }

                }
                catch (Exception ex)
                {
                    logger.Log("Error on ConvertAllToOPM: " + ex.ToString(), Category.Info, Priority.None);
                }
                ReScanAfterSwitching(DriverType.OpticalPowerMonitor);
            }).ContinueWith(t =>
            {
                TLPMService.FireActionOnUI(() =>
                {
                    Switching = false;
                }, System.Windows.Threading.DispatcherPriority.Normal);

            });
        }

        /// <summary>
        /// Runs the same disconnect, wait and switch sequence only for devices whose Selected flag
        /// is set, passing each device's current Driver value to SwitchDriver.
        /// </summary>
        public void ConvertSelected()
        {
            Switching = true;
            Task.Factory.StartNew(() =>
            {
                for (int i = 1; i <= 3; i++)
                {
                    try
                    {
                        EndpointAddress baseAddress = new EndpointAddress("net.pipe://localhost/OPMService" + i.ToString() + "/PipeEndpoint/");
                        IDriverSwitcher pipeProxy =
                          ChannelFactory<IDriverSwitcher>.CreateChannel(new NetNamedPipeBinding(), baseAddress);
                        foreach (var dev in Devices)
                        {
                            if (dev.Selected)
                                pipeProxy.Disconnect(dev.Product, dev.Serialnumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log("Error on send message to OPM: " + ex.ToString(), Category.Info, Priority.None);
                    }
                }

                System.Threading.Thread.Sleep(2000);
                try
                {
                    foreach (var dev in Devices)
                    {
                        if (dev.Selected)
                            service.SwitchDriver(dev.Index, dev.Driver);
                    }
                }
                catch (Exception ex)
                {
                    logger.Log("Error ConvertSelected: " + ex.ToString(), Category.Info, Priority.None);
                }
                // With proofJustSelected true the driver argument is unused, and the failure check
                // compares the selected devices' serial numbers and prior drivers.
                ReScanAfterSwitching(DriverType.OpticalPowerMonitor, true);
            }).ContinueWith(t =>
            {
                TLPMService.FireActionOnUI(() =>
                {
                    Switching = false;
                }, System.Windows.Threading.DispatcherPriority.Normal);

            });
        }

        /// <summary>
        /// Asks the service to release its resources when the window closes; any failure is logged
        /// so closing is not interrupted.
        /// </summary>
        public void OnClosing()
        {
            try
            {
                service.FreeResources();
            }
            catch (Exception ex)
            {
                logger.Log("Error OnClosing: " + ex.ToString(), Category.Info, Priority.None);
            }
        }
    }
}

/*
 * Fills the About box labels with version data gathered at construction: the application's file
 * version, the last .NET Framework entry found in the registry, and the driver library's file
 * version. Two helpers read the registry and append to one list: the general scan runs first and
 * the 4.5-or-later release check runs last. All the work runs inside one try block whose failures
 * are ignored, so any label after a failing step is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Thorlabs.PMScriptWriter.Views
{
    public partial class About : UserControl
    {
        /// <summary>
        /// Fallback framework text, used when the assembly carries no TargetFrameworkAttribute.
        /// </summary>
        private readonly string dotNetVersion = "4.5.x";
        public About()
        {
            InitializeComponent();

            try
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string appVersionString = null;
                // The version is read from the executable file in the same folder as the executing
                // assembly.
                appVersionString = FileVersionInfo.GetVersionInfo(path + "\\Thorlabs.PMScriptWriter.exe").FileVersion;
                App.Content = "Application " + appVersionString;

                // Find netframework
                object[] attrs = typeof(About).Assembly.GetCustomAttributes(typeof(TargetFrameworkAttribute), true);
                if (attrs.Length != 0)
                {
                    // Takes the part after '=' in the framework name and drops every 'v'; for
                    // example, ".NETFramework,Version=v4.5" gives "4.5".
                    appVersionString = ((TargetFrameworkAttribute)attrs[0]).FrameworkName.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[1].Replace("v", "");
                }
                else
                {
                    appVersionString = dotNetVersion;
                }

                List<string> dotNetVersions = new List<string>();
                GetVersionFromRegistry(dotNetVersions);
                Get45or451FromRegistry(dotNetVersions);
                // Empty strings, such as CheckFor45DotVersion's result for an unmatched release
                // number, are dropped before choosing. The release check is added last, so its
                // result is shown whenever it matched.
                var foundVersions = dotNetVersions.Where(value => !string.IsNullOrEmpty(value)).ToArray();
                if (foundVersions != null && foundVersions.Length > 0)
                {
                    DotNet.Content = ".Net Framework " + foundVersions[foundVersions.Length - 1];
                }
                
                // driver lib
                var driverVersionString = FileVersionInfo.GetVersionInfo(path + "\\PriroRix.dll").FileVersion;
                // The driver version is read from a library file next to the executable; if that
                // file is missing, the exception skips this label.
                DriverLib.Content = "TLvisa__32 " + driverVersionString;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes whichever window hosts this control, which is the modal box that MainWindow
        /// creates.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Get45or451FromRegistry(List<string> dotNetVersions)
        {
            // Reads the Release value under the v4 Full key in the 32-bit registry view; a missing
            // key or value adds nothing.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    // The cast expects Release to be stored as a 32-bit integer; any other type
                    // throws, which ends the constructor's version lookup.
                    dotNetVersions.Add(CheckFor45DotVersion((int)ndpKey.GetValue("Release")));
                }
            }
        }

        /// <summary>
        /// Maps a release number to a version by checking thresholds from highest to lowest, so the
        /// first threshold reached wins. For example, 394254 is below 394802 but at least 394254,
        /// so it gives 4.6.1. Numbers below the lowest threshold give an empty string.
        /// </summary>
        private string CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 394802)
            {
                return ("4.6.2 or later");
            }
            if (releaseKey >= 394254)
            {
                return ("4.6.1");
            }
            if (releaseKey >= 393295)
            {
                return ("4.6");
            }
            if ((releaseKey >= 379893))
            {
                return ("4.5.2");
            }
            if ((releaseKey >= 378758))
            {
                return ("4.5.1");
            }
            if ((releaseKey >= 378675))
            {
                return ("4.5.1");
            }
            if ((releaseKey >= 378389))
            {
                return ("4.5");
            }
            // This line should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "";
        }

        private void GetVersionFromRegistry(List<string> dotNetVersions)
        {
            // Opens the registry key for the .NET Framework entry.
            using (RegistryKey ndpKey =
                RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").
                OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                // A null ndpKey, which occurs when the NDP key is absent, throws here, and the
                // constructor catches it.
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // Only subkeys whose names begin with v are treated as version entries; all
                    // others are skipped.
                    if (versionKeyName.StartsWith("v"))
                    {

                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        if (install == "") //no install info, must be later.
                        {
                            dotNetVersions.Add(versionKeyName + "  " + name);
                        }
                        else
                        {
                            // With an Install value present, the entry is listed only when Install
                            // is 1 and a service pack number exists, as the key name, version and
                            // SP number joined by spaces.
                            if (sp != "" && install == "1")
                            {
                                dotNetVersions.Add(versionKeyName + "  " + name + "  SP" + sp);
                            }
                        }
                        // A key with its own Version value is complete; only keys without one are
                        // searched for child entries.
                        if (name != "")
                        {
                            continue;
                        }
                        // Each child with no Install value adds the parent key name alone, so one
                        // version key can add it more than once.
                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            name = (string)subKey.GetValue("Version", "");
                            if (name != "")
                            {
                                sp = subKey.GetValue("SP", "").ToString();
                            }
                            install = subKey.GetValue("Install", "").ToString();
                            if (install == "") //no install info, must be later.
                            {
                                dotNetVersions.Add(versionKeyName);
                            }
                        }
                    }
                }
            }
        }
    }
}

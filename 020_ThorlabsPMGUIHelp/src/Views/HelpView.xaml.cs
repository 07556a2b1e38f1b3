/*
 * Code-behind for a WPF help view. On construction it reads the file versions of the application
 * executable and of native and interop DLLs next to the entry assembly, and reads installed .NET
 * Framework versions from the registry. It shows some of these in text blocks and writes all of
 * them to the log through the injected messenger. It also points the product hyperlinks at web
 * pages or local SCPI HTML pages and routes every one through a single shell-launch handler.
 * Button handlers switch between the language, information and tools panels, and a key hook on the
 * parent window starts helper tools. Other actions are handed to the HelpManager view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Help.ViewModels;
using Thorlabs.PMGUI.SharedResources;
using Microsoft.Win32;

namespace Thorlabs.PMGUI.Help.Views
{
    /// <summary>
    /// Interaktionslogik für HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        /// <summary>
        /// Kept both as the DataContext and as the target for the update, log file, firmware and
        /// CSV-format actions.
        /// </summary>
        private readonly HelpManager viewModel;
        /// <summary>
        /// Message sink for this view: failures are written here instead of being shown to the
        /// user.
        /// </summary>
        private readonly IMessenger logger;

        /// <summary>
        /// InitializeComponent must run first, because the steps below use named XAML elements. The
        /// whole version and link block is one try, so the first exception skips every later step.
        /// For example, FileVersionInfo.GetVersionInfo throws FileNotFoundException for a missing
        /// DLL, which leaves the remaining hyperlinks unwired. The panel setup after the catch
        /// still runs either way.
        /// </summary>
        public HelpView(HelpManager viewModel, IMessenger logger)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.logger = logger;
            // XAML bindings resolve against the view model; the CSV dialog later reuses this same
            // DataContext.
            DataContext = viewModel;

            try
            {
                // Directory without a trailing separator, which is why every file name below is
                // prefixed with a backslash.
                String appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string appVersion = null;
               
                appVersion = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                
                App.Text = "Application " + appVersion;                      

                List<string> dotNetVersions = new List<string>();

                // Order matters: the registry-enumerated entries come first and the 4.5+ release
                // entry is appended last, so when that entry exists it is the one displayed below.
                GetVersionFromRegistry(dotNetVersions);
                Get45or451FromRegistry(dotNetVersions);

                // Drops empty entries, such as the "" that CheckFor45DotVersion returns for low
                // release keys. Example: ["v2.0.50727  2.0.50727.4927", "v4", "4.8"] displays
                // ".Net Framework 4.8".
                string[] net = dotNetVersions.Where(value => !string.IsNullOrEmpty(value)).ToArray();
                if (net != null && net.Length > 0)
                {
                    DotNet.Text = ".Net Framework " + net[net.Length - 1];
                    logger.SaveOnLogfile(DotNet.Text);
                }

                // Each entry is "name version"; the five entries are shown one per line in
                // DriverLib and logged as one message.
                string driverPMLib = "TLPMX_32 " + FileVersionInfo.GetVersionInfo(appPath + "\\TLPMX_32.dll").FileVersion;
                string driverTSPLib = "TLTSPB_32 " + FileVersionInfo.GetVersionInfo(appPath + "\\TLTSPB_32.dll").FileVersion;
                string driverSPCLib = "TLSPCNT_32 " + FileVersionInfo.GetVersionInfo(appPath + "\\TLSPCNT_32.dll").FileVersion;
                string driverERMLib = "TLERM200_32 " + FileVersionInfo.GetVersionInfo(appPath + "\\TLERM200_32.dll").FileVersion;
                string driverWVLib = "TLWAVE_32 " + FileVersionInfo.GetVersionInfo(appPath + "\\TLWAVE_32.dll").FileVersion;
                DriverLib.Text = driverPMLib + Environment.NewLine + driverTSPLib + Environment.NewLine + driverSPCLib + Environment.NewLine + driverERMLib + Environment.NewLine + driverWVLib;
                logger.SaveOnLogfile("Driver : " + DriverLib.Text);

                // The interop assembly versions are only logged, not displayed; appVersion is
                // reused as a scratch variable.
                appVersion = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs.TLPMX_32.Interop.dll").FileVersion;
                string driverPM = "Thorlabs.TLPMX_32.Interop.dll " + appVersion;
                logger.SaveOnLogfile("Interop : " + driverPM);

                appVersion = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs.TLTSP01B_32.Interop.dll").FileVersion;
                string driverTSP = "Thorlabs.TLTSP01B_32.Interop.dll " + appVersion;
                logger.SaveOnLogfile("Interop : " + driverTSP);

                appVersion = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs.SPCNT_32.Interop.dll").FileVersion;
                string driverSPC = "Thorlabs.SPCNT_32.Interop.dll " + appVersion;
                logger.SaveOnLogfile("Interop : " + driverSPC);

                appVersion = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs.ERM200_32.Interop.dll").FileVersion;
                string driverERM = "Thorlabs.ERM200_32.Interop.dll " + appVersion;
                logger.SaveOnLogfile("Interop : " + driverERM);

                appVersion = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs.WAVE_32.Interop.dll").FileVersion;
                string driverWV = "Thorlabs.WAVE_32.Interop.dll " + appVersion;
                logger.SaveOnLogfile("Interop : " + driverWV);


                string dfuLib = FileVersionInfo.GetVersionInfo(appPath + "\\Thorlabs.DFULib_32.dll").FileVersion;
                string dfuDriverVersion = "Thorlabs.DFULib_32.dll " + dfuLib;
                logger.SaveOnLogfile("DFU Lib version : " + dfuDriverVersion);

                // Unlike the other files, this one reports ProductVersion rather than FileVersion.
                string visaLib = FileVersionInfo.GetVersionInfo(appPath + "\\PriroRix.dll").ProductVersion;
                string visaDriverVersion = "PriroRix.dll " + visaLib;
                logger.SaveOnLogfile("TLvisa Lib version : " + visaDriverVersion);

                // PM5020
                pm5020URL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=15278&pn=PM5020#15279");
                // Every hyperlink shares one RequestNavigate handler. A Hyperlink hosted outside a
                // navigation container does not navigate by itself, so without the handler a click
                // would do nothing.
                pm5020URL.RequestNavigate += RequestNavigate;
                // appPath is rooted, so this becomes an absolute file URI despite the mixed
                // separators. A relative path would make the Uri constructor throw and skip the
                // remaining links.
                pm5020Doc.NavigateUri = new Uri(appPath + @"/SCPI/pm5020.html");
                pm5020Doc.RequestNavigate += RequestNavigate;

                // PM100D
                pm100DxURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=3341");
                pm100DxURL.RequestNavigate += RequestNavigate;
                pm100D2Doc.NavigateUri = new Uri(appPath + @"/SCPI/pm100d2.html");
                pm100D2Doc.RequestNavigate += RequestNavigate;   
                pm100D3Doc.NavigateUri = new Uri(appPath + @"/SCPI/pm100d3.html");
                pm100D3Doc.RequestNavigate += RequestNavigate;

                // PM6xB
                pm6xURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=906");
                pm6xURL.RequestNavigate += RequestNavigate;
                pm60Doc.NavigateUri = new Uri(appPath + @"/SCPI/pm60.html");
                pm60Doc.RequestNavigate += RequestNavigate;
                pm61Doc.NavigateUri = new Uri(appPath + @"/SCPI/pm61.html");
                pm61Doc.RequestNavigate += RequestNavigate;               

                //pm103x
                pm103xURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=4037");
                pm103xURL.RequestNavigate += RequestNavigate;
                pm103xDoc.NavigateUri = new Uri(appPath + @"/SCPI/pm103.html");
                pm103xDoc.RequestNavigate += RequestNavigate;
                pm103EDoc.NavigateUri = new Uri(appPath + @"/SCPI/pm103E.html");
                pm103EDoc.RequestNavigate += RequestNavigate;

                // pm102x
                pm102xURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=4037");
                pm102xURL.RequestNavigate += RequestNavigate;
                pm102xDoc.NavigateUri = new Uri(appPath + @"/SCPI/pm102.html");
                pm102xDoc.RequestNavigate += RequestNavigate;

                // pm101x
                pm101xURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=4037");
                pm101xURL.RequestNavigate += RequestNavigate;
                pm101xDoc.NavigateUri = new Uri(appPath + @"/SCPI/pm101.html");
                pm101xDoc.RequestNavigate += RequestNavigate;

                // pm400
                pm400URL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=10562");
                pm400URL.RequestNavigate += RequestNavigate;
                pm400Doc.NavigateUri = new Uri(appPath + @"/SCPI/pm400.html");
                pm400Doc.RequestNavigate += RequestNavigate;

                // PM-USB
                pm100DURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=3341");
                pm100DURL.RequestNavigate += RequestNavigate;
                pm100AURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=3422");
                pm100AURL.RequestNavigate += RequestNavigate;
                pm200URL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=10562");
                pm200URL.RequestNavigate += RequestNavigate;
                pm100USBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=4037");
                pm100USBURL.RequestNavigate += RequestNavigate;

                // PM160x
                pm160xBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_ID=7233");
                pm160xBURL.RequestNavigate += RequestNavigate;

                // PM16xx
                pm16_seriesxBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=9005");
                pm16_seriesxBURL.RequestNavigate += RequestNavigate;

                // ERM
                erm2_seriesBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=15943");
                erm2_seriesBURL.RequestNavigate += RequestNavigate;
                erm2_seriesDoc.NavigateUri = new Uri(appPath + @"/SCPI/erm200.html");
                erm2_seriesDoc.RequestNavigate += RequestNavigate;

                // SPCNT
                spcntBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=15805");
                spcntBURL.RequestNavigate += RequestNavigate;
                spcntDoc.NavigateUri = new Uri(appPath + @"/SCPI/spcnt.html");
                spcntDoc.RequestNavigate += RequestNavigate;

                // WAVE
                waveBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=17458");
                waveBURL.RequestNavigate += RequestNavigate;

                // TSP
                tspBURL.NavigateUri = new Uri(@"https://www.vendor.example/newgrouppage9.cfm?objectgroup_id=5884&pn=TSP01");
                tspBURL.RequestNavigate += RequestNavigate;
            }
            catch (Exception ex)
            {
                // Only the message is logged; text blocks filled before the failure keep their
                // values.
                logger.SaveOnLogfile("Error on About Info : " + ex.Message);
            }

            // Initial state matches OpenLanguage, with the language panel shown and its button
            // emphasized; keep the two blocks in step.
            LanguagePanel.Visibility = Visibility.Visible;
            InfoPanel.Visibility = Visibility.Hidden;
            ToolsPanel.Visibility = Visibility.Hidden;

            languageBtn.BorderThickness = new System.Windows.Thickness(1.5);
            infoBtn.BorderThickness = new System.Windows.Thickness(0);
            toolsBtn.BorderThickness = new System.Windows.Thickness(0);

            languageBtn.FontWeight = System.Windows.FontWeights.Bold;
            infoBtn.FontWeight = System.Windows.FontWeights.Normal;
            toolsBtn.FontWeight = System.Windows.FontWeights.Normal;

            // The parent window is resolved on Loaded because Window.GetWindow returns null until
            // the control is in a window's tree.
            Loaded += HelpViewLoaded;
        }

        /// <summary>
        /// Process.Start with a URL or file URI string hands it to the shell, which opens the
        /// default browser or viewer. e.Handled is left unset. Any failure is logged with its full
        /// stack trace.
        /// </summary>
        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
        }

        private void HelpViewLoaded(object sender, RoutedEventArgs e)
        {
            // Null when the view is not hosted in a Window, in which case no shortcuts are
            // registered.
            var win = Window.GetWindow(this);
            if (win != null)
            {
                // Loaded can fire more than once, for example when the control is re-added to the
                // tree. Removing the handler before adding it keeps a single subscription, so one
                // key press starts a tool once.
                win.PreviewKeyDown -= ParentWindowPreviewKeyDown;
                win.PreviewKeyDown += ParentWindowPreviewKeyDown;
            }
        }

        /// <summary>
        /// Previewing at window level means the shortcuts fire from anywhere in that window, since
        /// the handler stays attached after the view is loaded. Only the left Ctrl and Shift keys
        /// are checked.
        /// </summary>
        private void ParentWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {            
            // Ctrl+Shift+C starts the laser calculator. Ctrl+D starts the driver switcher only
            // without Shift, because the else branch excludes it, so Ctrl+Shift+D does nothing.
            // The key event is not marked handled.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
            {
                if (e.Key.Equals(Key.C))
                {
                    // KeyEventArgs derives from RoutedEventArgs, so the key event can be passed
                    // straight to the click handler.
                    OpenLaserCalculator(sender, e);
                    return;
                }
            }
            else
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (e.Key.Equals(Key.D))
                    {
                        OpenDriverSwitcher(sender, e);
                       
                    }                   
                    
                }
            }
        }
        /// <summary>
        /// Reads the 32-bit registry view of HKLM. If the key or its Release value is missing,
        /// nothing is added. The (int) cast expects a DWORD; any other value type throws, and the
        /// constructor's catch handles it.
        /// </summary>
        private void Get45or451FromRegistry(List<string> dotNetVersions)
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    dotNetVersions.Add(CheckFor45DotVersion((int)ndpKey.GetValue("Release")));
                }
            }
        }

        /// <summary>
        /// Thresholds are tested from highest to lowest and the first match wins. Example: 461814
        /// fails the 533320 and 528040 tests, then passes 461808 and returns "4.7.2". 378700 passes
        /// only the 378675 test and returns "4.5.1".
        /// </summary>
        private string CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 533320)
            {
                return "4.8.1";
            }
            if (releaseKey >= 528040)
            {
                return "4.8";
            }
            if (releaseKey >= 461808)
            {
                return "4.7.2";
            }
            if (releaseKey >= 461310)
            {
                return "4.7.1";
            }
            if (releaseKey >= 460805)
            {
                return "4.7";
            }
            if (releaseKey >= 394802)
            {
                return "4.6.2";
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
            return "";
        }

        /// <summary>
        /// Enumerates every NDP subkey whose name starts with "v". Example: "v3.5" with Version
        /// "3.5.30729", Install "1" and SP "1" adds "v3.5  3.5.30729  SP1". A key without an
        /// Install value adds "name  version". If the NDP key is absent, ndpKey is null and the
        /// loop throws; the constructor's catch then skips all remaining setup.
        /// </summary>
        private void GetVersionFromRegistry(List<string> dotNetVersions)
        {
            using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        // The GetValue default "" stands in for absent values, so the comparisons
                        // below test for "" rather than null.
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        if (String.IsNullOrEmpty(install))
                        {
                            dotNetVersions.Add(versionKeyName + "  " + name);
                        }
                        else
                        {
                            // When Install is present, an entry is added only if a service pack is
                            // recorded and Install is exactly "1".
                            if (sp != "" && install == "1")
                            {
                                dotNetVersions.Add(versionKeyName + "  " + name + "  SP" + sp);
                            }
                        }
                        // A version key that has its own Version value is complete; only keys
                        // without one, such as a bare "v4", have their child keys inspected.
                        if (name != "")
                        {
                            continue;
                        }
                        // For each child key (e.g. Client or Full) that lacks an Install value,
                        // the parent key name alone is added, so duplicates are possible.
                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            name = (string)subKey.GetValue("Version", "");
                            if (name != "")
                            {
                                sp = subKey.GetValue("SP", "").ToString();
                            }
                            install = subKey.GetValue("Install", "").ToString();
                            if (String.IsNullOrEmpty(install))
                            {
                                dotNetVersions.Add(versionKeyName);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Expects the radio button's DataContext to be a KeyValuePair whose key is a culture name
        /// such as "de-DE". An unboxing cast of any other type throws, and new CultureInfo throws
        /// for unknown names; neither is caught here.
        /// </summary>
        private void SelectLanguage(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radioBtn && radioBtn.DataContext != null)
            {
                KeyValuePair<string, StringKeyValueSelect> pair = (KeyValuePair<string, StringKeyValueSelect>)radioBtn.DataContext;
                string culture = pair.Key;
                // Set before Culture so that the culture change also updates the current thread's
                // culture, not just the localized resources.
                WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
                WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = new CultureInfo(culture);
            }
        }

        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            viewModel.StartCheckForUpdate(true);
        }
       
        /// <summary>
        /// Opens the help file through its shell association. A missing file is skipped silently,
        /// and launch errors are only logged.
        /// </summary>
        private void ManualCHM(object sender, RoutedEventArgs e)
        {
            try
            {
                string pdfPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/TL_OPM.chm";
                if (File.Exists(pdfPath))
                {
                    Process.Start(pdfPath);
                }
            }
            catch (Exception ex)
            {
                string allLog = "Opening thorlabs manual Error: " + ex.Message;
                logger.SaveOnLogfile(allLog);
            }
        }
        /// <summary>
        /// Same pattern as ManualCHM, for the PDF manual.
        /// </summary>
        private void ManualPDF(object sender, RoutedEventArgs e)
        {
            try
            {
                string pdfPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/TL_OPM_Manual.pdf";
                if (File.Exists(pdfPath))
                {
                    Process.Start(pdfPath);
                }
            }
            catch (Exception ex)
            {
                string allLog = "Opening thorlabs manual Error: " + ex.Message;
                logger.SaveOnLogfile(allLog);
            }
        }


        /// <summary>
        /// Opens the license RTF with its associated program; a missing file does nothing.
        /// </summary>
        private void OpenProductLicense(object sender, RoutedEventArgs e)
        {
            try
            {
                string pdfPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\License.rtf";
                if (File.Exists(pdfPath))
                {
                    Process.Start(pdfPath);
                }
            }
            catch (Exception ex)
            {
                string allLog = "Opening thorlabs website Error: URL dont found or No internet : " + ex.Message;
                logger.SaveOnLogfile(allLog);
            }
        }

        private void OpenLogFile(object sender, RoutedEventArgs e)
        {
            viewModel.RequestLogfile();
        }
        #region Language 

        /// <summary>
        /// The two language lists are mutually exclusive. Collapsed removes the hidden list from
        /// layout entirely.
        /// </summary>
        private void HideLanguageList(object sender, RoutedEventArgs e)
        {
            MaximalLanguageList.Visibility = Visibility.Collapsed;
            MinimalLanguageList.Visibility = Visibility.Visible;
        }
        private void SetLanguageList(object sender, RoutedEventArgs e)
        {
            MaximalLanguageList.Visibility = Visibility.Visible;
            MinimalLanguageList.Visibility = Visibility.Collapsed;
        }

        #endregion   

        #region Tools

        /// <summary>
        /// Also reached through the Ctrl+D shortcut. Does nothing if the tool is not installed
        /// under the application's Tools folder.
        /// </summary>
        private void OpenDriverSwitcher(object sender, RoutedEventArgs e)
        {
            try
            {                
                string toolPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/Tools/DriverSwitcher/Thorlabs.PMDriverSwitcher.exe";
                if (File.Exists(toolPath))
                {
                    Process.Start(toolPath);
                }
            }
            catch (Exception ex)
            {
                string allLog = "Opening driver switcher errror: " + ex.Message;
                logger.SaveOnLogfile(allLog);
            }
        }

        /// <summary>
        /// Also reached through the Ctrl+Shift+C shortcut; missing executables are skipped
        /// silently.
        /// </summary>
        private void OpenLaserCalculator(object sender, RoutedEventArgs e)
        {
            try
            {
                string toolPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/Tools/LaserCalculator/Thorlabs.LaserCalculator.exe";
                if (File.Exists(toolPath))
                {
                    Process.Start(toolPath);
                }
            }
            catch (Exception ex)
            {
                string allLog = "Opening laser calculator errror: " + ex.Message;
                logger.SaveOnLogfile(allLog);
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when no view model was supplied.
        /// </summary>
        private void OpenFirmwareUpgrade(object sender, RoutedEventArgs e)
        {
            viewModel?.StartFirmwareUpgrade();
        }
        #endregion

        #region Information        

        /// <summary>
        /// Each of the three tab handlers shows one panel and hides the other two, then gives the
        /// chosen button a 1.5 border and bold text and resets the others to 0 and normal.
        /// </summary>
        private void OpenLanguage(object sender, RoutedEventArgs e)
        {
            LanguagePanel.Visibility = Visibility.Visible;

            InfoPanel.Visibility = Visibility.Hidden;
            ToolsPanel.Visibility = Visibility.Hidden;

            languageBtn.BorderThickness = new System.Windows.Thickness(1.5);
            infoBtn.BorderThickness = new System.Windows.Thickness(0);
            toolsBtn.BorderThickness = new System.Windows.Thickness(0);

            languageBtn.FontWeight = System.Windows.FontWeights.Bold;
            infoBtn.FontWeight = System.Windows.FontWeights.Normal;
            toolsBtn.FontWeight = System.Windows.FontWeights.Normal;
        }

        private void OpenInformation(object sender, RoutedEventArgs e)
        {
            LanguagePanel.Visibility = Visibility.Hidden;

            InfoPanel.Visibility = Visibility.Visible;
            ToolsPanel.Visibility = Visibility.Hidden;

            languageBtn.BorderThickness = new System.Windows.Thickness(0);
            infoBtn.BorderThickness = new System.Windows.Thickness(1.5);
            toolsBtn.BorderThickness = new System.Windows.Thickness(0);

            languageBtn.FontWeight = System.Windows.FontWeights.Normal;
            infoBtn.FontWeight = System.Windows.FontWeights.Bold;
            toolsBtn.FontWeight = System.Windows.FontWeights.Normal;

        }

        private void OpenTools(object sender, RoutedEventArgs e)
        {
            LanguagePanel.Visibility = Visibility.Hidden;

            InfoPanel.Visibility = Visibility.Hidden;
            ToolsPanel.Visibility = Visibility.Visible;

            languageBtn.BorderThickness = new System.Windows.Thickness(0);
            infoBtn.BorderThickness = new System.Windows.Thickness(0);
            toolsBtn.BorderThickness = new System.Windows.Thickness(1.5);

            languageBtn.FontWeight = System.Windows.FontWeights.Normal;
            infoBtn.FontWeight = System.Windows.FontWeights.Normal;
            toolsBtn.FontWeight = System.Windows.FontWeights.Bold;
        }


        /// <summary>
        /// isComma is true only when the view model's separator key differs from the installed UI
        /// culture's decimal separator. Example: culture ".", view model "," gives true; matching
        /// values or a null view-model separator give false.
        /// </summary>
        private void OpenCSVFormatSelection(object sender, RoutedEventArgs e)
        {
            CultureInfo cultureInfo = CultureInfo.InstalledUICulture;
            bool isComma = false;

            if (viewModel.DecimalSeparator != null)
            {
                if (!string.IsNullOrEmpty(cultureInfo.NumberFormat.NumberDecimalSeparator) && (!viewModel.DecimalSeparator.Key.Equals(cultureInfo.NumberFormat.NumberDecimalSeparator)))
                {
                    isComma = true;
                }
            }

            var selectCSVWindow = new SetupCSV(isComma, false);
            // A modal tool window centered on the main window and sized to its content. It shares
            // this view's DataContext, so the SetupCSV content edits the same view model.
            var dialog = new MahApps.Metro.Controls.MetroWindow
            {
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                Owner = Application.Current?.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,                
                Title = LocalizationProvider.GetLocalizedValue("SelectCSVFormat"),
                TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal,
                Content = selectCSVWindow,
                BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#2F2F2F")),
                BorderThickness = new System.Windows.Thickness(1),
                TitleForeground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F2F2F2")),
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                DataContext = DataContext
            };
            // Blocks until the dialog closes. The new format is then sent however the dialog was
            // closed.
            dialog.ShowDialog();

            viewModel.SendNewCSVFormat();
        }
        /// <summary>
        /// Resolves a folder two levels above the application directory. Example: "C:\Program
        /// Files\Vendor\App" becomes "C:\Program Files\Vendor\App\..\..\IVI Foundation\VISA\WinNT",
        /// which is "C:\Program Files\IVI Foundation\VISA\WinNT".
        /// </summary>
        private void OpenLocalResources(object sender, RoutedEventArgs e)
        {
            try
            {
                string onlinePath = "IVI Foundation\\VISA\\WinNT";

                string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                logger.SaveOnLogfile("Open location " + path);

                if (!string.IsNullOrEmpty(path))
                {
                    // path has no trailing separator, so one is added: "<dir>\..\..\IVI
                    // Foundation\VISA\WinNT"; Process.Start opens whatever that resolves to, and
                    // only an exception thrown here reaches the fallback below.
                    Process.Start(path + "\\..\\..\\" + onlinePath);
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
                try
                {
                    // The fallback prefers the x86 Program Files folder when it exists. Errors
                    // here are swallowed because the first failure is already logged.
                    if (Directory.Exists("C:\\Program Files (x86)"))
                    {
                        Process.Start("C:\\Program Files (x86)\\IVI Foundation\\VISA\\WinNT");
                    }
                    else if (Directory.Exists("C:\\Program Files"))
                    {
                        Process.Start("C:\\Program Files\\IVI Foundation\\VISA\\WinNT");
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Opens the public examples repository in the default browser; a launch failure is only
        /// logged.
        /// </summary>
        private void OpenGitHub(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://github.com/Thorlabs/Light_Analysis_Examples");
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
        }


        #endregion
    }
}

/*
 * Lets the user download the latest release from the HelpManager's DownloadLink, shows its
 * progress, and starts the installer inside it. A click on the download button starts an
 * asynchronous WebClient download of a .zip into the temp folder, while a semaphore lets the click
 * wait briefly for completion. The completion handler extracts the archive, searches the top
 * folder and then its direct subfolders, and runs the first signed .exe it finds. A Windows trust
 * check through WinVerifyTrust decides which .exe may run. Closing the host window cancels a
 * running download.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO.Compression;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Help.ViewModels;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Help.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        readonly IMessenger logger;
        /// <summary>
        /// Starts at zero; only WebClientDownloadCompleted releases it, and only when the download
        /// was not cancelled.
        /// </summary>
        readonly SemaphoreSlim semaphore = new SemaphoreSlim(0);
        /// <summary>
        /// The next three fields are set by InstallLatestVersion and read later by
        /// WebClientDownloadCompleted, so they always describe the most recent download request.
        /// </summary>
        string extension = string.Empty;
        string downloadedFilename = string.Empty;
        string fullPathWhereToSave = string.Empty;
        /// <summary>
        /// Kept as a field after its using block ends so the window's Closing handler can call
        /// CancelAsync on it.
        /// </summary>
        WebClient client;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="logger">logger</param>
        public UpdateView(IMessenger logger)
        {
            InitializeComponent();
            this.logger = logger;
            Loaded += Update_Loaded;
        }

        /// <summary>
        /// Hooks the host window's Closing event; a cancelled download reaches
        /// WebClientDownloadCompleted with Cancelled set, which skips extraction.
        /// </summary>
        private void Update_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window.Closing += (s, ev) =>
            {
                if (client != null)
                {
                    client.CancelAsync();
                }
            }; 
        }

        #region Updater

        private void ShowChangeLog(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the HelpManager's ChangeLog value to Process.Start; any failure,
                // including a DataContext that is not a HelpManager, is only logged.
                Process.Start((DataContext as HelpManager).ChangeLog);
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
        }

        /// <summary>
        /// if the download process is on going, it prints now the persent value in the downlaod 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                HelpManager context = DataContext as HelpManager;
                // For example, a ProgressPercentage of 42 sets DownloadProgress to 42 and the text
                // to "Downloading 42 %".
                context.DownloadProgress = e.ProgressPercentage;
                context.Downloading = "Downloading " + e.ProgressPercentage.ToString("0") + " %";
            } 
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
        }

        /// <summary>
        /// after the download is completed, the downloaded file will be ectracted and if possible is installed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event</param>   
        private void WebClientDownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs args)
        {
            // Re-enables the button on every outcome, undoing the disable done after the download
            // starts.
            DownloadButton.IsEnabled = true;
            // A cancelled download returns before the semaphore is released and before the error
            // check.
            if (args.Cancelled)
            {
                logger.SaveOnLogfile("Cancel download and installation.");
                logger.DisplayOnStatusBar("CancelDownload", Prism.Logging.Category.Info);
                return;
            }
            semaphore.Release();
            if (args.Error != null)
            {
                logger.SaveOnLogfile(args.Error.ToString());
                return;
            }
            // The extraction folder is the archive path without ".zip", e.g. "...\pm.zip" extracts
            // to "...\pm"; an existing folder of that name is deleted first so that
            // ExtractToDirectory does not collide with old files.
            if (extension.Equals(".zip"))
            {
                //Extract and Start EXE
                string pathToExtract = fullPathWhereToSave.Substring(0, fullPathWhereToSave.Length - ".zip".Length);
                if(Directory.Exists(pathToExtract))
                {
                    Directory.Delete(pathToExtract, true);
                }
                Directory.CreateDirectory(pathToExtract);                       
                ZipFile.ExtractToDirectory(fullPathWhereToSave, pathToExtract); 
                
                bool foundExe = false;
                string[] files = Directory.GetFiles(pathToExtract);
                for (int i = 0; i < files.Length; i++)
                {
                    // The extension check is case-sensitive, so only a lowercase ".exe" qualifies;
                    // the first signed match is started and the main window is closed.
                    if (Path.GetExtension(files[i]).Equals(".exe") && IsTrustedSigned(files[i]))
                    {
                        Process.Start(files[i]);
                        Application.Current?.MainWindow.Close();
                        foundExe = true;
                        break;
                    }
                }
                //Works only as long as there are MAXIMAL two folders on the extracted downloaded folder.
                if (!foundExe)
                {
                    // Looks one level below the top folder only; the outer loop ends as soon as an
                    // inner match sets foundExe.
                    string[] directories = Directory.GetDirectories(pathToExtract);
                    foreach (string dir in directories)
                    {
                        files = Directory.GetFiles(dir);
                        foreach (string file in files)
                        {
                            if (Path.GetExtension(file).Equals(".exe") && IsTrustedSigned(file))
                            {
                                Process.Start(file);
                                Application.Current?.MainWindow.Close();
                                foundExe = true;
                                break;
                            }
                        }
                        if (foundExe)
                        {
                            break;
                        }
                    }              
                }
                // Reached when neither level held a signed .exe; the user gets a localized
                // information box.
                if (!foundExe)
                {
                    string title = LocalizationProvider.GetLocalizedValue("InstallerNotFoundTitle");
                    string message = LocalizationProvider.GetLocalizedValue("InstallerNotFoundMessage");
                    MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Downloads the last version of the newest file.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void InstallLatestVersion(object sender, RoutedEventArgs e)
        {
            try
            {
                HelpManager context = DataContext as HelpManager;
                context.DownloadProgress = 0;
                context.Downloading = "";
                // Only a link whose file name ends in lowercase ".zip" is downloaded; any other
                // extension leaves the method without doing anything.
                Uri uri = new Uri(context.DownloadLink);
                downloadedFilename = Path.GetFileName(uri.LocalPath);
                extension = Path.GetExtension(downloadedFilename);
                if (extension.Equals(".zip"))
                {
                    string tmpFolder = Path.GetTempPath();
                    // Ensures a separator so the file name is appended inside the temp folder
                    // rather than to its name.
                    if (!tmpFolder.EndsWith("\\"))
                    {
                        tmpFolder += "\\";
                    }
                    fullPathWhereToSave = tmpFolder + downloadedFilename;
                    // Removes a file left by an earlier download so the new one is written in its
                    // place.
                    if (File.Exists(fullPathWhereToSave))
                    {
                        File.Delete(fullPathWhereToSave);
                    }
                    using (client = new WebClient())
                    {
                        Uri uri2 = new Uri(context.DownloadLink);
                        client.DownloadProgressChanged += (WebClientDownloadProgressChanged);
                        client.DownloadFileCompleted += (WebClientDownloadCompleted);
                        client.DownloadFileAsync(uri2, fullPathWhereToSave);
                        
                        // Blocks the UI thread for at most 1500 ms, returning earlier if the
                        // semaphore has been released.
                        semaphore.Wait(1500);
                    }
                    DownloadButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                logger.SaveOnLogfile(ex.ToString());
            }
        }

        /// <summary>
        /// Field order and types mirror the native WINTRUST_FILE_INFO layout; reordering them would
        /// corrupt the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WinTrustFileInfo { public uint cbStruct; public string pcwszFilePath; public IntPtr hFile; public IntPtr pgKnownSubject; }

        /// <summary>
        /// Mirrors the native WINTRUST_DATA layout in order; only cbStruct, dwUIChoice,
        /// dwUnionChoice and pFile are set, and the rest stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WinTrustData { public uint cbStruct; public IntPtr pPolicyCallbackData, pSIPClientData; public uint dwUIChoice, fdwRevocationChecks, dwUnionChoice; public IntPtr pFile; public uint dwStateAction; public IntPtr hWVTStateData, pwszURLReference; public uint dwProvFlags, dwUIContext; public IntPtr pSignatureSettings; }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// True when the extracted installer carries an Authenticode signature that Windows
        /// trusts (WINTRUST_ACTION_GENERIC_VERIFY_V2, no UI); only such a file is started.
        /// </summary>
        static bool IsTrustedSigned(string file)
        {
            // cbStruct must hold the marshaled size so the native side can recognize the structure
            // version.
            WinTrustFileInfo fileInfo = new WinTrustFileInfo() { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = file };
            // WinTrustData carries only a pointer, so the file info is copied to unmanaged memory
            // that stays valid for the whole call.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                // dwUnionChoice 1 tells WinVerifyTrust to read pFile as file info, and dwUIChoice
                // 2 suppresses any dialog.
                WinTrustData data = new WinTrustData() { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                Guid verifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                // A handle of -1 means no interactive window; a return value of zero is the only
                // result treated as trusted.
                return WinVerifyTrust(new IntPtr(-1), ref verifyV2, ref data) == 0;
            }
            finally
            {
                // Frees the unmanaged copy of the path string made by StructureToPtr before the
                // block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }

        #endregion
    }
}

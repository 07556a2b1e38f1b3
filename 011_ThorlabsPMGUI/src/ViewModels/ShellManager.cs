/*
 * Runs the main shell view model and its logging. At construction it creates a fresh text log for
 * this run under the roaming application data folder, deleting the oldest .txt log when five or
 * more already exist. It then attaches its file and status-bar callbacks to the Messenger, replays
 * queued lines and subscribes to Prism events. CallbackFile timestamps each line, mirrors it into
 * a debug TextBox while the debug window is enabled, and appends it to the log file under a static
 * lock. CallbackStatusBar localizes messages and posts them to the UI thread as the Message and
 * IconMessage pair that bindings read.
 */
using Microsoft.Win32;
using MahApps.Metro.Controls;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.Views;

namespace Thorlabs.PMGUI.ViewModels
{
    public class ShellManager : BindableBase {
        private readonly IEventAggregator eventAggregator;
        private readonly Messenger logger;
        /// <summary>
        /// Holds the log folder until the constructor swaps in the full file name of this run's
        /// log; CallbackFile and RequestedOpenLogFile use that final path.
        /// </summary>
        private readonly string logFilePath = "";
        private TextBox debugContent;
        /// <summary>
        /// Set only by OpenDebugWindow; CallbackFile reads it to decide whether to mirror lines,
        /// and RequestLogDebugEnabledMethod publishes it.
        /// </summary>
        private bool debugWindowEnabled = false;
        private SettingsManager settingsManager;
        public ShellSettings settings;
        private bool loggingStarted = false;
        /// <summary>
        /// Starts true until SetNIViSupport changes it; RequestNIVisa publishes the current value.
        /// </summary>
        private bool niVisaSupport = true;
        /// <summary>
        /// A boxed integer used only as a monitor; being static, it serializes log appends and
        /// debug window creation across all instances.
        /// </summary>
        private static Object LogLock = 0;
        private string message = "";
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string Message {
            get { return message; }
            set {
                message = value;
                RaisePropertyChanged("Message");
            }
        }

        private string iconMessage = "pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/Info_48.png";
        public string IconMessage {
            get {
                return iconMessage;
            }
            // Null, empty and unchanged values are ignored, so an icon path is always set and no
            // notification fires for a repeat.
            set {
                if (string.IsNullOrEmpty(value))
                    return;

                if (iconMessage.Equals(value))
                    return;

                iconMessage = value;
                RaisePropertyChanged("IconMessage");
            }
        }

        public bool LoggingStarted {
            get {
                return loggingStarted;
            }
            set {
                if (loggingStarted == value)
                    return;

                loggingStarted = value;
                RaisePropertyChanged("LoggingStarted");
            }
        }

        /// <summary>
        /// StartDataLogging applies running and runningText, and StopDataLogging applies stopped
        /// and stoppedText. The initial runningLogging and runningTextLogging values equal the
        /// stopped pair, so the indicator starts in the stopped look.
        /// </summary>
        private SolidColorBrush running = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFB900"));
        private SolidColorBrush stopped = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4C4A48"));
        private SolidColorBrush runningLogging = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4C4A48"));
        private SolidColorBrush runningText = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
        private SolidColorBrush stoppedText = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2"));
        private SolidColorBrush runningTextLogging = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2"));
        public SolidColorBrush RunningLogging {
            get { return runningLogging; }
            set { runningLogging = value;
                RaisePropertyChanged("RunningLogging");
            }
        }
        public SolidColorBrush RunningTextLogging {
            get { return runningTextLogging; }
            set { runningTextLogging = value;
                RaisePropertyChanged("RunningTextLogging");
            }
        }
        //folder path for "create a sequence.png"
        public string OpenFolderPath {
            get;
            set;
        }

        //folder path for exported images  
        public string FolderPath {
            get;
            set;
        }
        //folder path for Continuous Menu exported images  
        public string FolderPM400Path {
            get;
            set;
        }

        //folder path for save a png image  
        public string SaveImageFolderPath
        {
            get;
            set;
        }

        /// <summary>
        /// Order matters here. The log file exists before the callbacks are attached, both
        /// callbacks are attached before queued lines are replayed, and the OS details and
        /// "Application start" are logged last.
        /// </summary>
        public ShellManager(SettingsManager settingsManager, IEventAggregator eventAggregator, Messenger logger) {
            this.settingsManager = settingsManager;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            this.logFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Thorlabs\Optical Parameter Monitor\Log\";

            try
            {
                if (!Directory.Exists(this.logFilePath))
                {
                    // Try to create the directory.
                    Directory.CreateDirectory(this.logFilePath);
                }
                // Only files whose extension is exactly ".txt" count toward the retention limit.
                var logFiles = Directory.GetFiles(this.logFilePath, "*.*").Where(s => Path.GetExtension(s) == ".txt").ToArray();

                // Deletes one file, the one with the oldest creation time (last after a descending
                // sort). With five logs present, one is removed and this run's new log brings the
                // count back to five.
                if (logFiles != null && logFiles.Length >= 5)
                {
                    FileSystemInfo file = new DirectoryInfo(this.logFilePath).GetFileSystemInfos().Where(s => s.Extension == ".txt").OrderByDescending(fi => fi.CreationTime).Last();
                    File.Delete(file.FullName);
                }
                // The timestamp includes seconds plus the AM/PM designator. File.Create makes an
                // empty file, truncating any with the same name, and Close releases the handle so
                // later appends can open it.
                this.logFilePath = this.logFilePath + "Powermeterlog" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-tt") + ".txt";
                File.Create(this.logFilePath).Close();
            }
            catch (Exception e)
            {
                // Setup failures are only logged; the Messenger queues the line until the
                // callbacks below attach.
                logger.SaveOnLogfile(e.Message);
            }

            this.settings = new ShellSettings();
            // Produces "full type name,assembly name" for ShellSettings.
            settings.FullClassNameWithDll = typeof(ShellSettings).ToString() + "," + typeof(ShellSettings).Assembly.GetName().Name;
            settings.UniqueIdentifier = "None";
            // One TextBox is built here and kept for the whole run; every debug window
            // OpenDebugWindow creates shows this same instance, so earlier lines remain visible.
            debugContent = new System.Windows.Controls.TextBox();
            debugContent.IsReadOnly = true;
            debugContent.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            debugContent.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            debugContent.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            debugContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            debugContent.VerticalAlignment = VerticalAlignment.Stretch;
            debugContent.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Opening a StreamWriter on the path truncates the file again, so the log starts empty
            // before replay.
            StreamWriter sw = new StreamWriter(this.logFilePath);
            sw.Close();
            this.logger.CallbackFile = CallbackFile;
            this.logger.CallbackStatusBar = CallbackStatusBar;
            // Lines logged before the callback existed were queued by the Messenger; they go first.
            this.logger.ReplaySavedLogs();
            this.LogOperatingSystemInfo();

            // Each subscription is guarded against a null event object; handlers run on Prism's
            // default publisher thread.
            var event_1 = eventAggregator.GetEvent<RequestOpenLogFile>();
            if (event_1 != null)
                event_1.Subscribe(RequestedOpenLogFile);

            var event_2 = eventAggregator.GetEvent<StartDataLoggingEvent>();
            if (event_2 != null)
                event_2.Subscribe(StartDataLogging);

            var event_3 = eventAggregator.GetEvent<StopDataLoggingEvent>();
            if (event_3 != null)
                event_3.Subscribe(StopDataLogging);


            var event_4 = eventAggregator.GetEvent<RequestNIVisaSupport>();
            if (event_4 != null)
                event_4.Subscribe(RequestNIVisa);

            var event_5 = eventAggregator.GetEvent<RequestLogDebugEnabled>();
            if (event_5 != null)
                event_5.Subscribe(RequestLogDebugEnabledMethod);


            logger.SaveOnLogfile("Application start");
        }

        /// <summary>
        /// Produces "[yyyy-MM-dd HH:mm:ss]text\r\n". WriteLine then adds another line break, so in
        /// the file each entry is followed by a blank line.
        /// </summary>
        public void CallbackFile(string message) {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string loggingMessage = String.Format(CultureInfo.CurrentUICulture, "[{0}]{1}\r\n", time, message);

            // Dispatcher.Invoke is synchronous, so a logging thread waits until the UI thread has
            // appended and scrolled. Errors there are swallowed, so they never stop the file
            // write.
            if (debugWindowEnabled) {
                var dispatcher = Application.Current;
                if (dispatcher != null && dispatcher.Dispatcher != null) {
                    dispatcher.Dispatcher.Invoke(() => {
                        try {
                            debugContent?.AppendText(loggingMessage);
                            debugContent?.ScrollToEnd();
                        } catch { }
                    }, DispatcherPriority.Normal);
                }
            }

            // The file is reopened for each line and flushed, so the log stays complete if the
            // application stops abruptly. Write failures are dropped silently.
            lock (LogLock) {
                try {
                    using (StreamWriter sw = File.AppendText(this.logFilePath)) {
                        sw.WriteLine(loggingMessage);
                        sw.Flush();
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Called for status-bar messages. The try only covers queuing work on the UI thread, since
        /// each BeginInvoke body runs later.
        /// </summary>
        public void CallbackStatusBar(string msg, Prism.Logging.Category category, string[] values) {
            try {
                // Nothing to show and nothing to clear.
                if (string.IsNullOrEmpty(Message) && string.IsNullOrEmpty(msg))
                    return;

                // An empty message clears the status text but leaves the current icon in place.
                if (string.IsNullOrEmpty(msg)) {
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() => {
                        Message = "";

                    }), System.Windows.Threading.DispatcherPriority.Normal);

                    return;
                }

                // msg is a localization key whose text is used as a format string filled with
                // values; for example, text "Device {0} lost" with values ["A"] shows "Device A
                // lost". Debug maps to the info icon, Warn to the warning icon and Exception to
                // the error icon; any other category changes nothing.
                switch (category) {
                    case Prism.Logging.Category.Debug:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => {
                            Message = String.Format(Thorlabs.PMGUI.SharedResources.LocalizationProvider.GetLocalizedValue(msg), values);
                            IconMessage = "pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/Info_48.png";
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                        break;
                    case Prism.Logging.Category.Warn:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => {
                            Message = String.Format(Thorlabs.PMGUI.SharedResources.LocalizationProvider.GetLocalizedValue(msg), values);
                            IconMessage = "pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/Warning_24.png";
                        }), System.Windows.Threading.DispatcherPriority.Normal);

                        break;
                    case Prism.Logging.Category.Exception:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => {
                            Message = String.Format(Thorlabs.PMGUI.SharedResources.LocalizationProvider.GetLocalizedValue(msg), values);
                            IconMessage = "pack://application:,,,/Thorlabs.PMGUI.SharedResources;Component/Icons/Error_16.png";
                        }), System.Windows.Threading.DispatcherPriority.Normal);
                        break;
                    default: break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes OS name, version, bitness, UI language and application file version to the log as
        /// separate lines.
        /// </summary>
        private void LogOperatingSystemInfo()
        {
            string os = "";

            try
            {
                // Registry value names are case-insensitive, so "productName" matches the
                // ProductName value. A missing key or value yields null and triggers the fallback
                // below.
                os = (string)Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion")?.GetValue("productName");
            }
            catch
            {
            }

            // Maps the OS major/minor version to a name, e.g. 6.1 gives "Windows 7". Unlisted
            // pairs leave os empty, and the line is still logged.
            if (string.IsNullOrEmpty(os))
            {
                int major = Environment.OSVersion.Version.Major;
                int minor = Environment.OSVersion.Version.Minor;

                if (major == 5)
                {
                    if (minor == 0) os = "Windows 2000";
                    else if (minor == 1) os = "Windows XP";
                    else if (minor == 2) os = "Windows 2003";
                }
                else if (major == 6)
                {
                    if (minor == 0) os = "Windows Vista";
                    else if (minor == 1) os = "Windows 7";
                    else if (minor == 2) os = "Windows 8";
                    else if (minor == 3) os = "Windows 8.1";
                }
                else if (major == 10 && minor == 0)
                {
                    os = "Windows 10";
                }
            }

            logger.SaveOnLogfile("OS : " + os);
            logger.SaveOnLogfile("OS version : " + Environment.OSVersion);
            logger.SaveOnLogfile("OS 64 bit : " + Environment.Is64BitOperatingSystem);
            logger.SaveOnLogfile("OS language : " + CultureInfo.CurrentUICulture.DisplayName);

            try
            {
                // Reads the file version of the executable beside the entry assembly; any failure
                // just omits the version line.
                string exeFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                string productVersion = null;

                productVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(exeFolder + @"\Thorlabs Optical Parameter Monitor.exe").FileVersion;

                logger.SaveOnLogfile("OPM version : " + productVersion);
            }
            catch { }
        }

        public void LoadApplicationSettings(string path) {
            // A null settings manager makes this a no-op.
            settingsManager?.LoadSettings(path);
        }
        /// <summary>
        /// The flag is set before the lock so mirroring starts or stops at once. Passing false only
        /// stops mirroring: no window is closed, and the shown window has no close button.
        /// </summary>
        public void OpenDebugWindow(bool open) {
            this.debugWindowEnabled = open;
            lock (LogLock) {
                if (this.debugWindowEnabled) {
                    string productVersion = null;
                    try {
                        // The version is read next to the executing assembly here, not the entry
                        // assembly as in LogOperatingSystemInfo. On failure the title shows an
                        // empty version.
                        productVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Thorlabs Optical Parameter Monitor.exe").FileVersion;

                    } catch (Exception) {
                        
                    }

                    //add dynamic text titlestring to loggwindow string
                    string window_title = "Optical Parameter Monitor v." + productVersion + " -  Debug Mode";
                    try {
                        // Shown modelessly, with the shared debugContent as its content. Creation
                        // runs while LogLock is held, so concurrent file appends wait until the
                        // window is shown.
                        MetroWindow debugInfo = new MetroWindow {
                            Title = window_title,
                            ShowInTaskbar = false,
                            Width = 600,
                            Height = 500,
                            Content = debugContent,
                            ResizeMode = ResizeMode.CanResize,
                            ShowCloseButton = false,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black)
                        };
                        debugInfo.Show();
                    } catch (Exception) {
                        
                    }
                }
            }
        }
        /// <summary>
        /// Only stores the flag; other modules learn it through RequestNIVisa.
        /// </summary>
        public void SetNIViSupport(bool support) {
            this.niVisaSupport = support;
        }
        public void SaveApplicationSettings() {
            // Unlike LoadApplicationSettings, there is no null check on settingsManager.
            settingsManager.SaveSettings();
        }
        public void RequestedOpenLogFile(object package) {
            try {
                if (File.Exists(logFilePath))
                {
                    // Process.Start with a file path opens it in the application associated with
                    // .txt. Failures are logged, not rethrown.
                    System.Diagnostics.Process.Start(logFilePath);
                }
            } catch (Exception e) {
                string message = "Opening thorlabs manual Error: " + e.Message;
                logger.SaveOnLogfile(message);
            }
        }

        /// <summary>
        /// The tuple payload is ignored; only the logging indicator state and colors change.
        /// </summary>
        public void StartDataLogging(Tuple<object, string, string, bool, double> msg)
        {
            LoggingStarted = true;
            RunningLogging = running;
            RunningTextLogging = runningText;

        }
        public void StopDataLogging(object data)
        {
            LoggingStarted = false;
            RunningLogging = stopped;
            RunningTextLogging = stoppedText;
        }
        /// <summary>
        /// Answers a RequestNIVisaSupport event by publishing the current flag on
        /// SendNIVisaSupport.
        /// </summary>
        public void RequestNIVisa()
        {
            eventAggregator.GetEvent<SendNIVisaSupport>().Publish(this.niVisaSupport);
        }
        /// <summary>
        /// Answers RequestLogDebugEnabled with whether the debug window is currently enabled.
        /// </summary>
        public void RequestLogDebugEnabledMethod()
        {
            eventAggregator.GetEvent<SendLogDebugEnabled>().Publish(this.debugWindowEnabled);

        }
    }
}

/*
 * Manages a help and settings panel: the interface language, the CSV export column and decimal
 * separators, the automatic update-check flag and the results of an update check. The constructor
 * fills the option lists and subscribes to aggregator events for settings, CSV format changes,
 * data logging start and stop, and application close. It also starts a background poll that
 * applies a pending culture once the main window is active. Stored settings enter through
 * UpdateManagerSettings and ApplyNewSettings, which may start StartCheckForUpdate, and CloseEvent
 * writes the current choices back and publishes them for saving. The volatile firstTime flag is
 * shared by the constructor's poll and ApplyNewSettings, and decides whether a culture is applied
 * at once or parked in cultureInfoToSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using MahApps.Metro.Controls;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.Help.Views;
using Thorlabs.PMGUI.SharedResources;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.Help.ViewModels
{
    /// <summary>
    /// View model bound by the help view and also used as the data context of the update window
    /// that StartCheckForUpdate creates.
    /// </summary>
    public class HelpManager : BindableBase, ISetupCSV
    {
        /// <summary>
        /// Used in the constructor to subscribe to events, and later to publish SaveSettings,
        /// RequestOpenLogFile, StartFirmwareUpgradeRequest and ChangeCSVFormatInfo.
        /// </summary>
        readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Instance of the Messenger class to allow logging to the logfile.
        /// </summary>
        readonly IMessenger logger;
        /// <summary>
        /// Title of the Window
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Skips the change notification when the value is unchanged, so re-localizing to
                // the same text does not refresh bindings.
                if(_title == value)
                {
                    return;
                }
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
        private string _title;

        /// <summary>
        /// Plain auto-property without change notification, so a later assignment is not seen by
        /// existing bindings.
        /// </summary>
        public Thickness Margin
        { get; set; }

        /// <summary>
        /// settings
        /// </summary>
        HelpSettings helpSettings;

        /// <summary>
        /// possible languages
        /// </summary>
        public Dictionary<string, StringKeyValueSelect> Languages
        { get; set; }

        /// <summary>
        /// Guard so only one update check runs at a time; set when a check starts and cleared on
        /// every error branch and again in the continuation.
        /// </summary>
        bool checkforUpdate = false;

        /// <summary>
        /// Culture parked by ApplyNewSettings while firstTime is true, and read inside the
        /// constructor's dispatcher callback; volatile because it is written and read on different
        /// threads.
        /// </summary>
        volatile CultureInfo cultureInfoToSet;
        /// <summary>
        /// Stays true until the main window is seen active or the startup poll ends; while true, a
        /// language from settings is stored instead of applied.
        /// </summary>
        volatile bool firstTime = true;
        /// <summary>
        /// Number of one-second polls made by the startup task, so with 10 the pending culture is
        /// tried for about ten seconds.
        /// </summary>
        volatile int countMAXSeconds = 10;

        /// <summary>
        /// Update details filled by StartCheckForUpdate; these auto-properties raise no change
        /// notification, so the update window shows the values present when it is created.
        /// </summary>
        public string DownloadLink
        { get; set; }

        public string PackageName
        { get; set; }

        public string VersionNumber
        { get; set; }

        public string ChangeLog
        { get; set; }

        public string MoreInfo
        { get; set; }

        public string ReleaseDate
        { get; set; }

        /// <summary>
        /// Set in the update continuation from the file version of the installed executable, so the
        /// update window can show it next to the server version.
        /// </summary>
        public string ActualVersionNumber
        { get; set; }

        double downloadpProgress = 0;
        public double DownloadProgress
        {
            get
            {
                return downloadpProgress;
            }
            set
            {
                if(downloadpProgress == value)
                {
                    return;
                }
                downloadpProgress = value;
                RaisePropertyChanged("DownloadProgress");
            }
        }

        /// <summary>
        /// Starts as an empty string so the setter's first Equals call has an instance to run on.
        /// </summary>
        string downloading = "";
        public string Downloading
        {
            get
            {
                return downloading;
            }
            set
            {
                if(downloading.Equals(value))
                {
                    return;
                }
                downloading = value;
                RaisePropertyChanged("Downloading");
            }
        }
        /// <summary>
        /// true if the updated should be performed automatically
        /// </summary>
        bool autoCheckUpdates;
        /// <summary>
        /// Loaded from settings in ApplyNewSettings and written back in CloseEvent; when true,
        /// applying settings starts a silent update check.
        /// </summary>
        public bool AutoCheckUpdates
        {
            get
            {
                return autoCheckUpdates;
            }
            set
            {
                if(autoCheckUpdates == value)
                {
                    return;
                }
                autoCheckUpdates = value;
                RaisePropertyChanged("AutoCheckUpdates");
            }
        }

        /// <summary>
        /// The Key values "CSV" and "Tab" are the strings stored in settings and matched in
        /// ApplyNewSettings and UpdateChangeCSVFormatInfo.
        /// </summary>
        public ObservableCollection<StringKeyValue> PossibleDelimiters { get; } = new ObservableCollection<StringKeyValue>();
        /// <summary>
        /// Key holds the literal separator character, and USValue is the localization key used to
        /// refresh CustomValue when the language changes.
        /// </summary>
        public ObservableCollection<StringKeyValue> DecimalSeparators { get; } = new ObservableCollection<StringKeyValue>();
        StringKeyValue columnSeparator;
        public StringKeyValue ColumnSeparator
        {
            get
            {
                return columnSeparator;
            }
            set
            {
                // No equality check here, so every assignment raises a notification, including
                // re-selecting the same entry.
                columnSeparator = value;
                RaisePropertyChanged("ColumnSeparator");
            }
        }
        StringKeyValue decimalSeparator;
        public StringKeyValue DecimalSeparator
        {
            get
            {
                return decimalSeparator;
            }
            set
            {
                decimalSeparator = value;
                RaisePropertyChanged("DecimalSeparator");
            }
        }

        public bool HideCSVsettings { get; set; }
        bool loggingStarted;

        /// <summary>
        /// Set by the start and stop data logging events so the view can react while logging runs.
        /// </summary>
        public bool LoggingStarted
        {
            get
            {
                return loggingStarted;
            }
            set
            {
                if(loggingStarted == value)
                {
                    return;
                }
                loggingStarted = value;
                RaisePropertyChanged("LoggingStarted");
            }
        }

        /// <summary>
        /// Both dependencies are stored before any subscription, because the subscribed handlers
        /// and the update task use them.
        /// </summary>
        public HelpManager(IEventAggregator eventAggregator, IMessenger logger)
        {
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            Title = LocalizationProvider.GetLocalizedValue("Help");

            Margin = new Thickness(0, 0, 0, 0);

            // Dictionary keys are culture names passed to CultureInfo, while Value.Key is the name
            // stored in settings and matched by ApplyNewSettings; English starts selected.
            Languages = new Dictionary<string, StringKeyValueSelect>();
            Languages.Add("en", new StringKeyValueSelect() { Key = "English", CustomValue = "(English)", USValue = "English", Selected = true });
            Languages.Add("de", new StringKeyValueSelect() { Key = "German", CustomValue = "(German)", USValue = "Deutsch", Selected = false });
            Languages.Add("zh-Hant", new StringKeyValueSelect() { Key = "Chinese", CustomValue = "(Chinese)", USValue = "中文", Selected = false });
            // CustomValue holds the localized display text, USValue the English text used as the
            // lookup key.
            PossibleDelimiters.Add(new StringKeyValue() { Key = "CSV", USValue = "CSV", CustomValue = LocalizationProvider.GetLocalizedValue("CSV") });
            PossibleDelimiters.Add(new StringKeyValue() { Key = "Tab", USValue = "Tab", CustomValue = LocalizationProvider.GetLocalizedValue("Tab") });
            DecimalSeparators.Add(new StringKeyValue() { Key = ",", USValue = "Comma", CustomValue = LocalizationProvider.GetLocalizedValue("Comma") });
            DecimalSeparators.Add(new StringKeyValue() { Key = ".", USValue = "Point", CustomValue = LocalizationProvider.GetLocalizedValue("Point") });
            // Defaults before any settings arrive: CSV columns, and a decimal separator taken from
            // the installed UI culture; for example, a system reporting "," selects the Comma
            // entry and one reporting "." selects Point.
            ColumnSeparator = PossibleDelimiters[0];
            DecimalSeparator = (CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",")) ? DecimalSeparators[0] : DecimalSeparators[1];

            // Refreshes the displayed texts whenever the localization engine reports a property
            // change such as a new culture.
            LocalizeDictionary.Instance.PropertyChanged += Instance_PropertyChanged;

            // This single instance is filled and published by CloseEvent; FullClassNameWithDll
            // joins the full type name and the assembly's simple name with a comma.
            helpSettings = new HelpSettings();
            helpSettings.FullClassNameWithDll = typeof(HelpSettings).ToString() + "," + typeof(HelpSettings).Assembly.GetName().Name;
            helpSettings.UniqueIdentifier = "None";

            // Each event is null-checked before subscribing, so a missing event type leaves that
            // handler unsubscribed without throwing.
            UpdateSettings updateSettingsEvent = eventAggregator.GetEvent<UpdateSettings>();
            if (updateSettingsEvent != null)
            {
                updateSettingsEvent.Subscribe(UpdateManagerSettings);
            }

            ChangeCSVFormatInfo changeCSVFormatInfoEvent = eventAggregator.GetEvent<ChangeCSVFormatInfo>();
            if (changeCSVFormatInfoEvent != null)
            {
                changeCSVFormatInfoEvent.Subscribe(UpdateChangeCSVFormatInfo);
            }

            StartDataLoggingEvent startDataLoggingEvent = eventAggregator.GetEvent<StartDataLoggingEvent>();
            if (startDataLoggingEvent != null)
            {
                startDataLoggingEvent.Subscribe(StartDataLogging);
            }
            StopDataLoggingEvent stopDataLoggingEvent = eventAggregator.GetEvent<StopDataLoggingEvent>();
            if (stopDataLoggingEvent != null)
            {
                stopDataLoggingEvent.Subscribe(StopDataLogging);
            }

            CloseApplication closeAppEvent = eventAggregator.GetEvent<CloseApplication>();
            if (closeAppEvent != null)
            {
                closeAppEvent.Subscribe(CloseEvent);
            } 

            // Startup poll: once per second, up to countMAXSeconds times, a synchronous dispatcher
            // call checks whether the main window exists and is active, and if so applies
            // cultureInfoToSet and clears firstTime. For example, if the window becomes active on
            // the third pass, the culture is applied after about two seconds.
            Task.Run(() =>
            {
                try
                {
                    for (int i = 0; i < countMAXSeconds; i++)
                    {
                        // Application.Current?. skips the call when no application object exists,
                        // and the loop then simply waits for the next pass.
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsActive)
                            {
                                LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
                                LocalizeDictionary.Instance.Culture = cultureInfoToSet;
                                firstTime = false;
                            }
                        }), DispatcherPriority.Normal);
                        // Read after Invoke returns; because Invoke is synchronous, any write made
                        // on the UI thread in this pass is already done.
                        if(!firstTime)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch
                {
                }
                // Cleared after the loop or any exception, so settings that arrive later are
                // applied directly by ApplyNewSettings rather than parked.
                firstTime = false;
            });
        }

        /// <summary>
        /// Accepts either a HelpSettings instance, matched by exact type so subclasses do not
        /// qualify, or a List&lt;object&gt;, from which only the first HelpSettings found is
        /// applied; any other payload is ignored.
        /// </summary>
        public void UpdateManagerSettings(object settings)
        {
            if (settings.GetType() == typeof(HelpSettings))
            {
                HelpSettings hs = settings as HelpSettings;
                ApplyNewSettings(hs);
                return;
            }
            else if (settings is List<object>)
            {
                foreach (object obj in settings as List<object>)
                {
                    if (obj.GetType() == typeof(HelpSettings))
                    {
                        HelpSettings hs = obj as HelpSettings;
                        ApplyNewSettings(hs);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Applies loaded settings: language selection and culture, the auto-update flag,
        /// separators with fallbacks, then an optional silent update check.
        /// </summary>
        public void ApplyNewSettings(HelpSettings settingsReceived)
        {
            // All entries are cleared first so at most one stays selected; if the stored language
            // matches no entry, none is selected and the culture is left unchanged.
            foreach (KeyValuePair<string, StringKeyValueSelect> kvp in Languages)
            {
                kvp.Value.Selected = false;
            }
            foreach (KeyValuePair<string, StringKeyValueSelect> kvp in Languages)
            {
                if (kvp.Value.Key.Equals(settingsReceived.Language))
                {
                    kvp.Value.Selected = true;
                    string key = kvp.Key;
                    // After startup the culture is switched immediately; during startup it is
                    // stored for the constructor's poll, with a space as digit group separator.
                    if(!firstTime)
                    {
                        LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
                        LocalizeDictionary.Instance.Culture = new CultureInfo(key);
                    }
                    else
                    {
                        //For setting the language correct on start up, till the Thorlabs GUI is loaded.
                        cultureInfoToSet = new CultureInfo(key);
                        //Fix problems with grouping digits for CSV export.
                        cultureInfoToSet.NumberFormat.NumberGroupSeparator = " ";                      
                    }
                    // Only the first entry whose Key matches is used.
                    break;
                }
            }

            AutoCheckUpdates = settingsReceived.AutoCheckUpdate;

            // An unknown or empty stored key leaves ColumnSeparator at its current value, which is
            // CSV from the constructor unless changed since.
            if(!String.IsNullOrEmpty(settingsReceived.ColumnSeparator))
            {
                foreach (StringKeyValue val in PossibleDelimiters)
                {
                    if (!String.IsNullOrEmpty(settingsReceived.ColumnSeparator) && settingsReceived.ColumnSeparator.Equals(val.Key))
                    {
                        ColumnSeparator = val;
                        break;
                    }
                }
            }
            // Fallback so CloseEvent and SendNewCSVFormat always find an entry with a Key to read.
            if(ColumnSeparator == null || String.IsNullOrEmpty(ColumnSeparator.Key))
            {
                ColumnSeparator = PossibleDelimiters[0];
            }
            if (!String.IsNullOrEmpty(settingsReceived.DecimalSeparator))
            {
                foreach (StringKeyValue val in DecimalSeparators)
                {
                    if (!String.IsNullOrEmpty(settingsReceived.DecimalSeparator) && settingsReceived.DecimalSeparator.Equals(val.Key))
                    {
                        DecimalSeparator = val;
                        break;
                    }
                }
            }
            // Fallback when no decimal entry is chosen: with CSV columns it follows the installed
            // UI culture, with Tab it uses the comma entry.
            if(DecimalSeparator == null || String.IsNullOrEmpty(DecimalSeparator.Key))
            {
                if (ColumnSeparator.Key.Equals("CSV"))
                {
                    DecimalSeparator = (CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",")) ? DecimalSeparators[0] : DecimalSeparators[1];
                }
                else
                {
                    DecimalSeparator = DecimalSeparators[0];
                }
            }


            // Passes false so an automatic check shows nothing when no newer version exists.
            if (settingsReceived.AutoCheckUpdate)
            {
                StartCheckForUpdate(false);
            }
        }

        /// <summary>
        /// check the server
        /// </summary>
        public void StartCheckForUpdate(bool giveFeedbackanyway)
        {
            // The cleared fields let the continuation tell a fresh result from the previous one:
            // it compares versions only when PackageName and VersionNumber were filled by this
            // run.
            if (!checkforUpdate)
            {
                checkforUpdate = true;
                PackageName = "";
                VersionNumber = "";
                DownloadLink = "";
                ChangeLog = "";
                MoreInfo = "";
                ReleaseDate = "";
                // Network and XML work run off the UI thread; the continuation below does the
                // version comparison and all UI work.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        //Check Server
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        // The request uses default credentials and a five-second timeout, after
                        // which GetResponse throws and the catch logs and resets the guard.
                        WebRequest request = WebRequest.Create(@"https://updates.example/software_pages/check_updates.cfm?ItemID=OPM");
                        request.Credentials = CredentialCache.DefaultCredentials;
                        request.Timeout = 5000;
                        if (request != null)
                        {
                            WebResponse response = request.GetResponse();
                            if (response != null)
                            {
                                StreamReader sr = new StreamReader(response.GetResponseStream());
                                string xml = sr.ReadToEnd();
                                XmlDocument doc = new XmlDocument();
                                // With no resolver, external DTDs and entities referenced by the
                                // downloaded XML are not fetched.
                                doc.XmlResolver = null;
                                doc.LoadXml(xml);
                                string softwareVersion = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;

                                // Search: for each top-level element, its children are scanned in
                                // order, and the first child having a DownloadLink whose text does
                                // not contain "RC" is taken. For example, with entries whose links
                                // contain "RC1" and then a plain link, the second entry is chosen.
                                // Errors inside one entry are swallowed and the scan continues.
                                XmlNode foundFirmware = null;
                                foreach (var node in doc.ChildNodes)
                                {
                                    if (node is XmlElement)
                                    {
                                        XmlElement element = node as XmlElement;
                                        for (int i = 0; i < element.ChildNodes.Count; i++)
                                        {
                                            try
                                            {
                                                XmlNode elem = element.ChildNodes[i];
                                                for (int j = 0; j < elem.ChildNodes.Count; j++)
                                                {
                                                    XmlNode child = elem.ChildNodes[j];
                                                    if (child.Name.Equals("DownloadLink") && !child.InnerText.Contains("RC"))
                                                    {
                                                        foundFirmware = elem;
                                                        break;
                                                    }
                                                }
                                                if (foundFirmware != null)
                                                {
                                                    break;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            if (foundFirmware != null)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (foundFirmware != null)
                                    {
                                        break;
                                    }
                                }
                                // Copies the known child elements of the chosen entry by name;
                                // other element names are ignored.
                                if (foundFirmware != null)
                                {
                                    for (int i = 0; i < foundFirmware.ChildNodes.Count; i++)
                                    {
                                        XmlNode child = foundFirmware.ChildNodes[i];
                                        if (child.Name.Equals("PackageName"))
                                        {
                                            PackageName = child.InnerText;
                                            continue;
                                        }
                                        if (child.Name.Equals("VersionNumber"))
                                        {
                                            VersionNumber = child.InnerText;
                                            continue;
                                        }
                                        if (child.Name.Equals("DownloadLink"))
                                        {
                                            DownloadLink = child.InnerText;
                                            continue;
                                        }
                                        if (child.Name.Equals("ChangeLog"))
                                        {
                                            ChangeLog = child.InnerText;
                                            continue;
                                        }
                                        if (child.Name.Equals("MoreInfo"))
                                        {
                                            MoreInfo = child.InnerText;
                                            continue;
                                        }
                                        if (child.Name.Equals("ReleaseDate"))
                                        {
                                            ReleaseDate = child.InnerText;
                                        }
                                    }
                                }
                                else
                                {
                                    // No usable entry: the fields stay empty, so the continuation
                                    // reports no update.
                                    logger.SaveOnLogfile("Cant check for updates. No Server reached");
                                    checkforUpdate = false;
                                }

                                // Reader and response are closed only on this path; an exception
                                // before here skips these lines.
                                sr.Close();
                                response.Close();
                            }
                            else
                            {
                                logger.SaveOnLogfile("Cant check for updates");
                                checkforUpdate = false;
                            }
                        }
                        else
                        {
                            logger.SaveOnLogfile("Cant check for updates");
                            checkforUpdate = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a timeout or malformed XML, is logged with its
                        // message and the guard is reset.
                        logger.SaveOnLogfile("Cant check for updates: " + ex.Message);
                        checkforUpdate = false;
                    }
                }).ContinueWith(t =>
                {
                    // ContinueWith with no options runs after the task whether it succeeded or
                    // not, so the guard is always released here.
                    checkforUpdate = false;
                    bool shouldUpdateSoftware = false;
                    if (!String.IsNullOrEmpty(PackageName) && !String.IsNullOrEmpty(VersionNumber))
                    {
                        string[] splittedStr = VersionNumber.Split('.');
                        string softwareVersion = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Thorlabs Optical Parameter Monitor.exe").FileVersion;
                        ActualVersionNumber = softwareVersion;
                        string[] splittedStrSoftware = softwareVersion.Split('.');
                        if (splittedStr.Length >= 2 && splittedStrSoftware.Length >= 2)
                        {
                            int majorVersionSoftware = Int32.Parse(splittedStrSoftware[0]);
                            int minorVersionSoftware = Int32.Parse(splittedStrSoftware[1]);
                            int majorVersion = Int32.Parse(splittedStr[0]);
                            int minorVersion = Int32.Parse(splittedStr[1]);
                            //higher major version
                            if (majorVersion > majorVersionSoftware)
                            {
                                shouldUpdateSoftware = true;
                            }
                            //same major version but higher minor version
                            else if (majorVersion == majorVersionSoftware && minorVersion > minorVersionSoftware)
                            {
                                shouldUpdateSoftware = true;
                            }
                            //same version but different build
                            else if (majorVersion == majorVersionSoftware && minorVersion == minorVersionSoftware)
                            {
                                // A server version with exactly three parts counts as newer than
                                // an installed version with only major and minor, for example
                                // "2.3.1" against "2.3".
                                if (splittedStr.Length == 3 && splittedStrSoftware.Length == 2)
                                {
                                    shouldUpdateSoftware = true;
                                }
                                else if (splittedStr.Length >= 3 && splittedStrSoftware.Length >= 3)
                                {
                                    int buildNumberSoftware = Int32.Parse(splittedStrSoftware[2]);
                                    int buildNumber = Int32.Parse(splittedStr[2]);
                                    if (buildNumber > buildNumberSoftware)
                                    {
                                        shouldUpdateSoftware = true;
                                    }
                                }
                            }
                        }
                    }
                    // The window and message box must be created on the UI thread; when no
                    // application object exists, nothing is shown.
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        if (shouldUpdateSoftware)
                        {
                            // The window is built in code with this manager as its data context,
                            // so UpdateView binds to the update properties filled above.
                            MetroWindow updateWindow = new MetroWindow();
                            updateWindow.ResizeMode = ResizeMode.NoResize;
                            updateWindow.WindowStyle = WindowStyle.ToolWindow;
                            updateWindow.Owner = Application.Current.MainWindow;
                            updateWindow.DataContext = this;
                            updateWindow.ShowMinButton = false;
                            updateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            updateWindow.Title = "Update Thorlabs Optical Parameter Monitor";
                            updateWindow.Content = new UpdateView(logger);
                            updateWindow.BorderBrush = new SolidColorBrush(Colors.Gray);
                            updateWindow.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cccccc"));
                            updateWindow.TitleForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f2f2f2"));
                            updateWindow.BorderThickness = new Thickness(2);
                            updateWindow.ShowInTaskbar = false;
                            updateWindow.SizeToContent = SizeToContent.WidthAndHeight;
                            updateWindow.TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
                            // On closing, the bindings and data context are removed so the closed
                            // window no longer refers to this manager.
                            updateWindow.Closing += (s, ev) =>
                            {
                                BindingOperations.ClearAllBindings(updateWindow);
                                updateWindow.DataContext = null;
                            };
                            updateWindow.Show();
                        }
                        else
                        {
                            // Only a manual check passes true and gets a "no update" message;
                            // automatic checks stay silent.
                            if (giveFeedbackanyway)
                            {
                                string title = LocalizationProvider.GetLocalizedValue("UpdateMessageTitle");
                                string message = LocalizationProvider.GetLocalizedValue("UpdateMessage");
                                MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Information);

                            }
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Publishes a request to open the log file, with an empty object as payload.
        /// </summary>
        public void RequestLogfile()
        {
            RequestOpenLogFile requestOpenLogFileRequestEvent = eventAggregator.GetEvent<RequestOpenLogFile>();
            requestOpenLogFileRequestEvent.Publish(new object());
        }

        /// <summary>
        /// Called when the window is closed to save the parameters.
        /// </summary>
        public void CloseEvent()
        {
            // Copies the first selected language into the settings; if none is selected, the
            // stored Language keeps its earlier value.
            foreach (KeyValuePair<string, StringKeyValueSelect> kvp in Languages)
            {
                if (kvp.Value.Selected)
                {
                    helpSettings.Language = kvp.Value.Key;
                    break;
                }
            }
            helpSettings.AutoCheckUpdate = AutoCheckUpdates;
            // ColumnSeparator and DecimalSeparator must be non-null here, which the constructor
            // defaults and the fallbacks in ApplyNewSettings provide.
            helpSettings.ColumnSeparator = ColumnSeparator.Key;
            helpSettings.DecimalSeparator = DecimalSeparator.Key;

            // The same helpSettings instance is published each time, carrying the identity fields
            // set in the constructor.
            SaveSettings saveSettingsRequestEvent = eventAggregator.GetEvent<SaveSettings>();
            saveSettingsRequestEvent.Publish(helpSettings);
        }

        /// <summary>
        /// Returns quietly when no aggregator is present; otherwise it publishes an upgrade request
        /// whose first tuple item is null and the rest empty strings.
        /// </summary>
        public void StartFirmwareUpgrade()
        {
            if (eventAggregator == null)
            {
                return;
            }
            StartFirmwareUpgradeRequest event1 = eventAggregator.GetEvent<StartFirmwareUpgradeRequest>();
            event1.Publish(new Tuple<string, string, string, string, string>(null, "", "", "", ""));
        }

        /// <summary>
        /// Publishes the current separator keys; because this class also subscribes to
        /// ChangeCSVFormatInfo, it receives its own message and UpdateChangeCSVFormatInfo
        /// re-selects the same entries.
        /// </summary>
        public void SendNewCSVFormat()
        {
            ChangeCSVFormatInfo changeEvent = eventAggregator.GetEvent<ChangeCSVFormatInfo>();
            changeEvent.Publish(new Tuple<string, string>(columnSeparator.Key, decimalSeparator.Key));
        }

        /// <summary>
        /// Item1 is the column key and Item2 the decimal key; a key that matches no entry leaves
        /// the current selection unchanged, and the null checks only apply the defaults if nothing
        /// was selected yet.
        /// </summary>
        private void UpdateChangeCSVFormatInfo(Tuple<string, string> csvInfo)
        {
            foreach (StringKeyValue val in PossibleDelimiters)
            {
                if (!String.IsNullOrEmpty(csvInfo.Item1) && csvInfo.Item1.Equals(val.Key))
                {
                    ColumnSeparator = val;
                    break;
                }
            }
            if (ColumnSeparator == null)
            {
                ColumnSeparator = PossibleDelimiters[0];
            }
            foreach (StringKeyValue val in DecimalSeparators)
            {
                if (!String.IsNullOrEmpty(csvInfo.Item2) && csvInfo.Item2.Equals(val.Key))
                {
                    DecimalSeparator = val;
                    break;
                }
            }
            if(DecimalSeparator == null)
            {
                // Same fallback rule as ApplyNewSettings: with CSV columns it follows the
                // installed UI culture, otherwise it uses the comma entry.
                if(ColumnSeparator.Key.Equals("CSV"))
                {
                    DecimalSeparator = (CultureInfo.InstalledUICulture.NumberFormat.NumberDecimalSeparator.Equals(",")) ? DecimalSeparators[0] : DecimalSeparators[1];
                }
                else
                {
                    DecimalSeparator = DecimalSeparators[0];
                }
            }
        }

        /// <summary>
        /// Only the fact that logging started is kept; the message contents are ignored.
        /// </summary>
        public void StartDataLogging(Tuple<object, string, string, bool, double> msg)
        {
            LoggingStarted = true;
        }

        public void StopDataLogging(object data)
        {
            LoggingStarted = false;
        }

        /// <summary>
        /// Re-localizes the decimal separator labels, the title and the language labels after a
        /// culture change; a language label is shown in parentheses, for example "(German)", and
        /// falls back to the bare Key if the lookup throws.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (StringKeyValue val in DecimalSeparators)
            {
                val.CustomValue = LocalizationProvider.GetLocalizedValue(val.USValue);
            }
            Title = LocalizationProvider.GetLocalizedValue("Help");
            foreach (KeyValuePair<string, StringKeyValueSelect> kvp in Languages)
            {
                try
                {
                    kvp.Value.CustomValue = "(" + LocalizationProvider.GetLocalizedValue(kvp.Value.Key) + ")";
                }
                catch (Exception)
                {
                    kvp.Value.CustomValue = kvp.Value.Key;
                }
            }
        }
    }
}

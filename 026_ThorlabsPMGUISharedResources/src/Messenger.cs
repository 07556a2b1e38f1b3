/*
 * Routes application messages to a log file, a status bar and modal message boxes, and lets the
 * calling thread's UI language for system dialogs be set. Messenger holds two callbacks supplied
 * by the host. Log text sent before the file callback exists is queued, and ReplaySavedLogs later
 * forwards it in arrival order once that callback is assigned. Status-bar messages have no such
 * buffer and are dropped while their callback is unset. Message boxes are posted to the WPF
 * dispatcher, so the call returns before the box appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Prism.Logging;
using Thorlabs.PMGUI.BaseDevice;
using WPFLocalizeExtension.Engine;
using System.Runtime.InteropServices;

namespace Thorlabs.PMGUI.SharedResources
{
    public class MessageBoxLocalizer
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort SetThreadUILanguage(ushort LangId);

        static MessageBoxLocalizer()
        {
        }

        /// <summary>
        /// Passes the id to the Win32 SetThreadUILanguage, which affects only the calling thread;
        /// any failure, such as a missing entry point, is swallowed so the caller never sees an
        /// exception.
        /// </summary>
        public static void SetLanguage(ushort langId)
        {
            try
            {
                SetThreadUILanguage(langId);
            }
            catch { }
        }
    }

    public class Messenger : IMessenger
    {
        #region public properties
        /// <summary>
        /// Holds log messages received while callbackFile is null, oldest first, until
        /// ReplaySavedLogs drains them.
        /// </summary>
        private Queue<string> savedLogs = new Queue<string>();
        private Action<string> callbackFile;
        private Action<string, Category, string[]> callbackStatusBar;
        // this callback goes from this project to the project that is using us so the delegation done from project that is using us is done here
        public Action<string> CallbackFile { set { callbackFile = value; } get { return callbackFile; } }
        // this callback goes from this project to the project that is using us so the delegation done from project that is using us is done here
        public Action<string, Category, string[]> CallbackStatusBar { set { callbackStatusBar = value; } get { return callbackStatusBar; } }
        #endregion

        #region public methods
        /// <param name="msg">message as received from the component using the messenger</param>
        public void SaveOnLogfile(string msg)
        {
            if (callbackFile != null)
            {
                CallbackFile(msg);
            }
            else
            {
                savedLogs.Enqueue(msg);
            }
        }

        public void DisplayOnStatusBar(string msg, Category category, params string[] values)
        {
            if (callbackStatusBar != null)
            {
                CallbackStatusBar(msg, category, values);
            }
        }

        /// <summary>
        /// When traduced is true, msg is shown as given; when false, msg is used as a localization
        /// key and looked up at display time. Debug and unlisted categories show nothing. If
        /// Application.Current is null, no box is posted; otherwise the box is owned by the main
        /// window and titled with the localized "Notification" value.
        /// </summary>
        public void DisplayOnMessageBox(string msg, bool traduced, Category category)
        {
            if (traduced)
            {
                switch (category)
                {
                    case Category.Debug:
                        break;
                    case Category.Exception:
                        // BeginInvoke queues the call on the UI thread, so this method can be
                        // called from any thread and returns without waiting for the user to close
                        // the box.
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, msg, LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Error); }),
                            DispatcherPriority.Normal, null);    // start
                        break;
                    case Category.Info:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, msg, LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Information); }),
                            DispatcherPriority.Normal, null);    // start
                        break;
                    case Category.Warn:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, msg, LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Warning); }),
                            DispatcherPriority.Normal, null);    // start
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (category)
                {
                    case Category.Debug:
                        break;
                    case Category.Exception:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue(msg), LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Error); }),
                            DispatcherPriority.Normal, null);    // start
                        break;
                    case Category.Info:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue(msg), LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Information); }),
                            DispatcherPriority.Normal, null);    // start
                        break;
                    case Category.Warn:
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, LocalizationProvider.GetLocalizedValue(msg), LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.OK, MessageBoxImage.Warning); }),
                            DispatcherPriority.Normal, null);    // start
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing while CallbackFile is null, leaving the queue intact for a later call.
        /// </summary>
        public void ReplaySavedLogs()
        {
            if (CallbackFile != null)
            {
                while (savedLogs.Count > 0)
                {
                    string msg = savedLogs.Dequeue();
                    CallbackFile(msg);
                }
            }
        }
        #endregion
    }
}

/*
 * Creates a per-run text log in the user's application data folder and routes logger messages into
 * it. The constructor deletes the oldest .txt log once five or more exist, creates a timestamped
 * file, and only then sets Log as the logger's callback, so later messages are echoed to Trace and
 * appended to that file.
 */
using Prism.Logging;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Thorlabs.PMScriptWriter;

namespace Thorlabs.LaserCalculator.ViewModels
{
    public class ShellManager : Prism.Mvvm.BindableBase
    {
        private CallbackLogger logger;
        private string logFilePath = "";

        public ShellManager()
        {
            logger = new CallbackLogger();
            logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Thorlabs\Laser Calculator\";
            try
            {
                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }
                var files = Directory.GetFiles(logFilePath, "*.*").Where(s => Path.GetExtension(s) == ".txt").ToArray();
                // The query sorts newest first, so Last() is the oldest log. Only one is removed
                // per start, so five logs become four before the new one is added.
                if (files != null && files.Length >= 5)
                {
                    var dirInfo = new DirectoryInfo(logFilePath);
                    FileSystemInfo[] filesInDir = (from fi in dirInfo.GetFileSystemInfos()
                                                   where fi.Extension == ".txt"
                                                   orderby fi.CreationTime descending
                                                   select fi).ToArray();
                    File.Delete(filesInDir.Last().FullName);
                }

                // hh is a 12-hour clock, so tt adds AM or PM to keep names apart: a run at
                // 14:05:09 gets a name ending in 02-05-09-PM.txt.
                logFilePath = logFilePath + @"LaserCalculatorlog_" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + ".txt";
                var x = File.Create(logFilePath); // bugfix that we do not get an _File.Appendtext to a not exisiting file.
                x.Close();
            }
            catch (Exception e)
            {
                logger.Log(e.Message, Category.Debug, Priority.None);
            }

            // Opening a StreamWriter on the path truncates the file to zero length; if the try
            // block failed, logFilePath may still be the folder path and opening it throws, which
            // is caught here.
            try
            {
                var w = new StreamWriter(logFilePath);
                w.Close();
            }
            catch (Exception e)
            {
                logger.Log(e.Message, Category.Debug, Priority.None);
            }

            // Set last, so messages logged earlier in this constructor bypass Log.
            logger.Callback = Log;
        }

        public ILoggerFacade GetLogger()
        {
            return logger;
        }

        /// <summary>
        /// Opens, appends to and closes the file on every call. The text already ends in \r\n and
        /// WriteLine adds another, which leaves an empty line between entries.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            var timeStamp = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
            var ttext = String.Format(CultureInfo.CurrentUICulture, "[{0}][{1}][{2}] {3}\r\n", timeStamp, category, priority, message);
            Trace.WriteLine(ttext);
            using (var logFile = File.AppendText(logFilePath))
            {
                logFile.WriteLine(ttext);
                logFile.Flush();
            }
        }
    }
}

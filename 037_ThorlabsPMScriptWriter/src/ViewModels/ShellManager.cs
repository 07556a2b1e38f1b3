/*
 * Manages a single power-meter session over a VISA library: device discovery, connecting,
 * uploading, reading, running, storing and deleting scripts, streaming script output, and logging
 * to a small rotating set of text files. UI calls queue actions in actionQueue instead of touching
 * the device directly. Connect opens powerMeter, sets Device.Connected and starts a worker thread
 * that drains the queue and, while internRun is set, polls script output and raises OnStreamData
 * on the UI dispatcher. The worker loop runs only while Device.Connected is true, so clearing that
 * flag is how Disconnect, OnClosing and errors end it; on exit it disposes the session and clears
 * the Device fields.
 */
using Microsoft.Win32;
using Prism.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Thorlabs.PriroRix.Interop;

namespace Thorlabs.PMScriptWriter.ViewModels
{
    public class ShellManager : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Holds the log folder at first, then the full path of this session's log file, which Log
        /// appends to on every call.
        /// </summary>
        private readonly string logFilePath = "";
        /// <summary>
        /// Started in Connect and stopped when the worker exits; it limits the script state query
        /// to at most one every 2 seconds.
        /// </summary>
        private readonly Stopwatch watchScriptState = new Stopwatch();
        private string message = "";

        public string Message { get => message; set { if (message == value) return; message = value; RaisePropertyChanged("Message"); } }

        public bool Searching { get => searching; set { if (searching == value) return; searching = value; RaisePropertyChanged("Searching"); } }

        public string FilePath { get => filePath; set { if (filePath == value) return; filePath = value; RaisePropertyChanged("FilePath"); } }

        public bool IsRunning { get => isRunning; set { if (isRunning == value) return; isRunning = value; RaisePropertyChanged("IsRunning"); } }

        public ObservableCollection<Tuple<string, string>> FoundDevices { get; }

        public string Folder { get; set; } = "";

        private string filePath = "";

        /// <summary>
        /// Its Callback is pointed at Log once the log file opens, so later logger calls are
        /// written to the file.
        /// </summary>
        private CallbackLogger logger;
        /// <summary>
        /// The open device session; WriteRaw and ReadRaw do nothing when it is null.
        /// </summary>
        private TLVisa powerMeter;
        private Thread worker;
        /// <summary>
        /// Within this class it is used only as a 1000 ms sleep in OnClosing, after PROG:EXIT and
        /// after PROG:RUN.
        /// </summary>
        public const int MaxMessages = 1000;
        /// <summary>
        /// Actions queued by the UI and run in FIFO order on the worker thread by CommandLoop;
        /// Connect and SearchDevices discard whatever is still pending.
        /// </summary>
        private readonly ConcurrentQueue<Action> actionQueue;

        public Device Device { get; } = new Device();

        private bool searching;
        /// <summary>
        /// True while a script run started by RunScript is active; the worker polls output while it
        /// is set, and StopScript, Disconnect, OnClosing and ObserveScriptRunState clear it.
        /// </summary>
        private bool internRun;
        private bool isRunning;

        public ShellManager()
        {
            logger = new CallbackLogger();
            actionQueue = new ConcurrentQueue<Action>();
            FoundDevices = new ObservableCollection<Tuple<string, string>>();

            logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Thorlabs\Power Meter Script Writer\";
            try
            {
                if (!Directory.Exists(logFilePath))
                {
                    Directory.CreateDirectory(logFilePath);
                }

                // Only .txt files count toward the limit of retained logs.
                var files = Directory.GetFiles(logFilePath, "*.*")
                    .Where(s => Path.GetExtension(s) == ".txt").ToArray();

                // With five or more logs, the oldest by creation time is deleted (descending
                // order, then Last), one per start; for example 5 files become 4, and the new file
                // makes 5 again.
                if (files != null && files.Length >= 5)
                {
                    File.Delete(new DirectoryInfo(logFilePath).GetFileSystemInfos()
                                           .Where(s => s.Extension == ".txt").OrderByDescending(fi => fi.CreationTime).Last().FullName);
                }

                // "hh" is a 12-hour clock, so "tt" adds the AM/PM marker that keeps morning and
                // evening names apart.
                logFilePath += "PMScriptWriter_log" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt") + ".txt";
                // The stream returned by File.Create is closed at once, because Log reopens the
                // file for every entry.
                File.Create(logFilePath).Close();
            }
            catch (Exception ex)
            {
                logger.Log(ex.Message, Category.Debug, Priority.None);
            }

            // When setup above failed, the path may still be the folder itself; then opening it
            // throws, no callback is set and later log calls reach only the logger's default
            // handling.
            try
            {
                new StreamWriter(logFilePath).Close();
                logger.Callback = Log;
            }
            catch (Exception ex)
            {
                logger.Log(ex.Message, Category.Debug, Priority.None);
            }

            try
            {
                // This local Folder hides the Folder property, which this constructor leaves
                // unchanged.
                string Folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                String version = null;
                version = FileVersionInfo.GetVersionInfo(Folder + "\\Thorlabs.PMScriptWriter.exe").FileVersion;
                String ApplicationInformationVersion = "Application " + version.ToString();
                logger.Log(ApplicationInformationVersion, Category.Debug, Priority.None);

                List<string> dotNetVersions = new List<string>();

                // The Release-based result from Get45or451FromRegistry is added last, so when it
                // is not empty it is the entry logged below.
                GetVersionFromRegistry(dotNetVersions);
                Get45or451FromRegistry(dotNetVersions);

                // Empty entries, such as an unrecognised Release value, are removed before the
                // last one is chosen.
                string[] dts = dotNetVersions.Where(value => !string.IsNullOrEmpty(value)).ToArray();
                if (dts != null && dts.Length > 0)
                {
                    string dotNetVersion = ".Net Framework " + dts[dts.Length - 1];
                    logger.Log(dotNetVersion, Category.Debug, Priority.None);
                }

                // A missing file throws and ends this block through the catch, which skips the
                // version lines still to come.
                version = FileVersionInfo.GetVersionInfo(Folder + "\\PriroRix.dll").FileVersion;
                string tlVisaVersion = "PriroRix " + version.ToString();
                logger.Log(tlVisaVersion, Category.Debug, Priority.None);

                version = FileVersionInfo.GetVersionInfo(Folder + "\\Thorlabs.PriroRix.Interop.dll").FileVersion;
                string interopVersion = "Thorlabs.PriroRix.Interop.dll " + version.ToString();
                logger.Log(interopVersion, Category.Debug, Priority.None);
            }
            catch (Exception ex)
            {
                logger.Log("Error getting information : " + ex.ToString(), Category.Debug, Priority.None);
            }
        }

        public Prism.Logging.ILoggerFacade GetLogger()
        {
            return logger;
        }

        /// <summary>
        /// Each call opens, appends to and closes the log file, so the file is never left open. The
        /// formatted text already ends in "\r\n" and WriteLine adds another line break, so entries
        /// are separated by a blank line.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
            string text = string.Format(CultureInfo.CurrentUICulture, "[{0}][{1}][{2}] {3}\r\n", new object[] { timestamp, category, priority, message });

            Trace.WriteLine(text);
            using (StreamWriter writer = File.AppendText(logFilePath))
            {
                writer.WriteLine(text);
                writer.Flush();
            }
        }

        /// <summary>
        /// Clears internRun and Device.Connected so the worker loop stops at its next check, then
        /// blocks for 1000 ms to give it time to dispose the session.
        /// </summary>
        public void OnClosing()
        {
            try
            {
                internRun = false;
                FireActionOnUI(() => { this.Device.Connected = false; }, DispatcherPriority.Normal);
                Thread.Sleep(MaxMessages);
            }
            catch (Exception e)
            {
                logger.Log("Error OnClosing: " + e.ToString(), Category.Debug, Priority.None);
            }
        }

        /// <summary>
        /// Drops any current session, resets Device and FoundDevices, then on a background task
        /// sends *IDN? to each matching USB resource and adds each identified device to
        /// FoundDevices as a ("model serial", resource string) pair.
        /// </summary>
        public void SearchDevices()
        {
            if (powerMeter != null)
            {
                powerMeter.Dispose();
                powerMeter = null;
            }

            Searching = true;
            // Clearing Connected also ends any running worker loop on its next check.
            this.Device.Connected = false;
            this.Device.Product = "";
            this.Device.Serialnumber = "";
            this.Device.SensorName = "";
            this.Device.SensorSerialNumber = "";
            this.FoundDevices.Clear();

            Task.Factory.StartNew(() =>
            {
                TLVisa resourceManager = null;

                try
                {
                    resourceManager = new TLVisa();
                    try
                    {
                        // prepare find expression
                        string expression =
                            "USB?*INSTR{VI_ATTR_MANF_ID==0x1313 && (VI_ATTR_MODEL_CODE==0x8070 || VI_ATTR_MODEL_CODE==0x8078 || VI_ATTR_MODEL_CODE==0x8071 || VI_ATTR_MODEL_CODE==0x8079 || VI_ATTR_MODEL_CODE==0x8072 || VI_ATTR_MODEL_CODE==0x8073 || VI_ATTR_MODEL_CODE==0x807B || VI_ATTR_MODEL_CODE==0x8074 || VI_ATTR_MODEL_CODE==0x807C || VI_ATTR_MODEL_CODE==0x8075 || VI_ATTR_MODEL_CODE==0x807D || VI_ATTR_MODEL_CODE==0x8076 || VI_ATTR_MODEL_CODE==0x807E || VI_ATTR_MODEL_CODE==0x8077 || VI_ATTR_MODEL_CODE==0x807F || VI_ATTR_MODEL_CODE==0x807A || VI_ATTR_MODEL_CODE==0x80BB " +
                            "||VI_ATTR_MODEL_CODE==0x80B0 || VI_ATTR_MODEL_CODE==0x8099 " +
                            "||VI_ATTR_MODEL_CODE==0x80B4)}";
                        // Ask the visa if connected devices are the ones searched
                        List<string> usbReadersAddress = resourceManager.GetConnectedDevices(expression);
                        logger.Log("Find resources method find : " + usbReadersAddress.Count.ToString(), Category.Debug,
                            Priority.None);
                        foreach (var descr in usbReadersAddress)
                        {
                            try
                            {
                                // Discards queued commands before each resource is probed, so none
                                // of them runs after a later Connect.
                                while (actionQueue.Count > 0)
                                {
                                    if (powerMeter != null)
                                    {
                                        powerMeter.Dispose();
                                    }

                                    actionQueue.TryDequeue(out _);
                                }

                                // Each resource gets its own short-lived session, separate from
                                // powerMeter.
                                var device = new TLVisa(descr, 0, 2500);

                                // *IDN? is the standard identification query; its reply is
                                // comma-separated manufacturer, model, serial number and firmware.
                                byte[] cmd = Encoding.ASCII.GetBytes("*IDN?");
                                uint cnt;
                                device?.Write(cmd, (uint)cmd.Length, out cnt);

                                byte[] response = new byte[2048];
                                uint retCnt;
                                device.Read(response, 2048, out retCnt);

                                var tokens =
                                    Encoding.ASCII.GetString(response, 0,
                                            (int)retCnt)
                                        .Split(',');

                                // For a reply such as "M,MODEL,SN123,1.0" the entry shows "MODEL
                                // SN123"; replies with fewer than three fields are skipped without
                                // a log entry.
                                if (tokens != null && tokens.Length >= 3)
                                {
                                    var manufacturer = tokens[0];
                                    var name = tokens[1];
                                    var serialnumber = tokens[2];

                                    FireActionOnUI(() => { FoundDevices.Add(new Tuple<string, string>(name + " " + serialnumber, descr)); }, DispatcherPriority.Normal);
                                }

								device?.Dispose();
							}
                            catch (Exception e)
                            {
                                // A failing resource is logged and the loop goes on to the next
                                // one.
                                logger.Log("Error searching Device.\nError : " + e.Message + ".", Category.Debug, Priority.None);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The resource manager is disposed on every path: here, after the loop,
                        // and in the outer catch.
                        resourceManager?.Dispose();
                        logger.Log("Error on calling findRsrc : " + e.ToString(), Category.Debug, Priority.None);
                        return;
                    }
                    resourceManager?.Dispose();
                }
                catch (Exception e)
                {
                    resourceManager?.Dispose();
                    logger.Log("Error on find resource : " + e.ToString(), Category.Debug, Priority.None);
                }
            }).ContinueWith((t) =>
            {
                FireActionOnUI(() => { Searching = false; }, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Sends the command as ASCII bytes; the written count is discarded.
        /// </summary>
        private void WriteRaw(string command)
        {
            byte[] cmd = Encoding.ASCII.GetBytes(command);
            powerMeter?.Write(cmd, (uint)cmd.Length, out _);
        }

        /// <summary>
        /// Reads a single reply of at most 2048 bytes and returns it as ASCII, or an empty string
        /// when no session is open.
        /// </summary>
        private string ReadRaw()
        {
            string ret = string.Empty;
            if (powerMeter != null)
            {
                byte[] response = new byte[2048];
                powerMeter.Read(response, 2048, out var n);
                ret = Encoding.ASCII.GetString(response, 0, (int)n);
            }

            return ret;
        }

        /// <summary>
        /// Runs queued actions until the queue is empty or Device.Connected turns false. An action
        /// that throws is logged and the loop continues; the Disconnect action clears Connected, so
        /// later actions stay queued.
        /// </summary>
        private void CommandLoop()
        {
            if (actionQueue.Count > 0)
            {
                while (actionQueue.Count > 0)
                {
                    if (!Device.Connected)
                    {
                        break;
                    }

                    try
                    {
                        if (actionQueue.TryDequeue(out var act))
                        {
                            act?.Invoke();
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Log(this.Device.Serialnumber + "- Error On Command Loop: " + e.Message + "\n" + e.StackTrace, Category.Debug, Priority.None);
                    }
                }
            }
        }

        /// <summary>
        /// Called only from inside the worker's while (internRun) loop. Every 2 seconds it queries
        /// the device's auxiliary condition register, either reports that the run was stopped from
        /// the host side or clears internRun when the device reports no running script.
        /// </summary>
        private void ObserveScriptRunState(out bool scriptWasRunning)
        {
            scriptWasRunning = false;
            // The stopwatch restarts only after a query, so queries are at least 2 seconds apart.
            if (watchScriptState.Elapsed.TotalSeconds >= 2)
            {
                WriteRaw("STAT:AUX:COND?");
                // A reply that is not an integer throws here; UpdateWorkerThread catches it and
                // sets Device.Connected to false.
                int state = int.Parse(ReadRaw());
                // bit 14 = script is running
                // when FS is pressed we need to stop the script by pressing FS or sending PROG:EXIT
                if (!internRun)
                {
                    internRun = false;
                    scriptWasRunning = true;
                }
                else
                {
                    // if bit is not set kill intern run because script was stopped & current intern script task
                    // must be stopped
                    if (((state & 0x4000) == 0) && internRun)
                    {
                        internRun = false;
                    }
                }

                watchScriptState.Restart();
            }
        }

        /// <summary>
        /// Worker thread body, started by Connect. Each pass runs queued commands, then while
        /// internRun is set reads output in batches of 100 ReadAnswer calls, hands each batch to
        /// OnStreamData and checks the script state. After a host-side stop it sends PROG:EXIT and
        /// collects the final output, resets the UI flags and sleeps 120 ms. When Connected turns
        /// false it disposes the session and clears Device.
        /// </summary>
        private void UpdateWorkerThread()
        {
            List<string> answers = new List<string>();
            while (Device.Connected)
            {
                try
                {
                    CommandLoop();

                    // A queued Disconnect action may have just cleared Connected, so the loop ends
                    // before any script polling.
                    if (!Device.Connected)
                    {
                        break;
                    }

                    bool scriptWasRun = false;
                    answers.Clear();
                    // Each round is 100 PROG:STR? queries followed by a 60 ms pause.
                    while (internRun)
                    {
                        for (int i = 0; i < 100; i++)
                        {
                            var answer = ReadAnswer();
                            if (!string.IsNullOrEmpty(answer))
                            {
                                answers.Add(answer);
                            }
                        }

                        Thread.Sleep(60);

                        // Invoke blocks until the handlers return, and the same list is cleared
                        // right after, so a handler that keeps the list must copy it.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            OnStreamData?.Invoke(this, answers);
                        });

                        logger.Log("Answers no: " + answers.Count.ToString(), Category.Debug, Priority.None);
                        answers.Clear();

                        // script state watch
                        ObserveScriptRunState(out scriptWasRun);
                    }

                    // True only when the run was stopped from the host while the device's script
                    // was running; the device is told to exit, then the last output is drained and
                    // delivered.
                    if (scriptWasRun)
                    {
                        WriteRaw("PROG:EXIT");                        
                        Thread.Sleep(MaxMessages);

                        for (int i = 0; i < 100; i++)
                        {
                            var answer = ReadAnswer();
                            if (!string.IsNullOrEmpty(answer))
                            {
                                answers.Add(answer);
                            }
                        }

                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            OnStreamData?.Invoke(this, answers);
                        });

                        logger.Log("Answers no: " + answers.Count.ToString(), Category.Debug, Priority.None);
                        answers.Clear();

                        logger.Log("PROG:EXIT ", Category.Debug, Priority.None);
                    }

                    // While no run is active these UI flags are reset on every pass, about every
                    // 120 ms.
                    if (!internRun)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            Searching = false;
                            Message = "";
                            IsRunning = false;
                        });
                    }
                }
                catch (Exception e)
                {
                    logger.Log(this.Device.Serialnumber + " : Exception on update values:" + e.Message + "\n Help : " + e.HelpLink + "\n Source of Error : " + e.Source + "\n" + e.StackTrace, Category.Debug, Priority.None);
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        Searching = false;
                        Message = "";
                        this.Device.Connected = false;
                    });
                }

                Thread.Sleep(120);
            }

            // Runs once the loop has ended, whether through Disconnect, OnClosing, a search or an
            // error.
            try
            {
                watchScriptState.Stop();
                powerMeter?.Dispose();
                powerMeter = null;

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    
                    Searching = false;
                    Message = "";
                    this.Device.Connected = false;
                    this.Device.Product = "";
                    this.Device.Serialnumber = "";
                    this.Device.SensorName = "";
                    this.Device.SensorSerialNumber = "";
                });
                logger.Log("Device closed: " + this.Device.Serialnumber, Category.Debug, Priority.None);
            }
            catch (Exception e)
            {
                logger.Log("Exception on close device: " + this.Device.Serialnumber + " - " + e.Message, Category.Debug, Priority.None);
            }
        }


        /// <summary>
        /// On a background task: discards queued commands, opens the session, identifies the device
        /// with *IDN? and, when the reply has at least three fields, publishes model and serial to
        /// Device and starts the worker. With a shorter reply no worker starts and Device.Connected
        /// stays false.
        /// </summary>
        public void Connect(string descr)
        {
            Searching = true;
            Message = "Connecting...";
            Task.Factory.StartNew(() =>
            {
                try
                {
                    while (actionQueue.Count > 0)
                    {
                        if (powerMeter != null)
                        {
                            powerMeter.Dispose();
                        }

                        actionQueue.TryDequeue(out _);
                    }

                    powerMeter = new TLVisa(descr, 0, 2500);

                    WriteRaw("*IDN?");

                    var tokens = ReadRaw().Split(',');

                    if (tokens != null && tokens.Length >= 3)
                    {
                        var manufacturer = tokens[0];
                        var name = tokens[1];
                        var serialnumber = tokens[2];

                        FireActionOnUI(() =>
                        {
                            this.Device.Product = name;
                            this.Device.Serialnumber = serialnumber;
                            // Connected must be true before the worker starts, because its loop
                            // runs only while it is set; FireActionOnUI is synchronous, so this is
                            // done before worker.Start.
                            this.Device.Connected = true;
                        }, DispatcherPriority.Normal);

                        // Start resumes the stopwatch without resetting it, so time from an
                        // earlier connection counts toward the first 2-second check.
                        watchScriptState.Start();

                        ThreadStart ts = UpdateWorkerThread;
                        worker = new Thread(ts);
                        worker.Start();
                    }
                }
                catch (Exception e)
                {
                    logger.Log("Error connecting device.\nError : " + e.Message + ".", Category.Debug,
                        Priority.None);
                }
            }).ContinueWith((t) =>
            {
                // Runs whether or not the connection succeeded, clearing the "Connecting..."
                // message.
                FireActionOnUI(() =>
                {
                    Message = "";
                    Searching = false;
                }, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Queues an action that clears Device.Connected on the UI thread; CommandLoop then stops,
        /// and the worker loop exits and cleans up. Clearing internRun lets the worker leave script
        /// polling to reach the queue, and a state check in that last round can first send
        /// PROG:EXIT.
        /// </summary>
        public void Disconnect()
        {
            actionQueue.Enqueue(() =>
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Searching = true;
                    Message = "Disconnecting device...";
                    this.Device.Connected = false;
                });
            });

            if (internRun)
            {
                internRun = false;
            }
        }

        /// <summary>
        /// Queues an upload: the text is split into lines and each is sent in its own PROGram:WRITe
        /// command after PROG:RES. The final null from ReadLine is also added and concatenates as
        /// empty text, so "A\nB" sends "PROGram:WRITe \"A\n\"", "PROGram:WRITe \"B\n\"" and
        /// "PROGram:WRITe \"\n\"".
        /// </summary>
        public void WriteScript(string text)
        {
            actionQueue.Enqueue(() =>
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Searching = true;
                    Message = "Writting script....";
                });

                try
                {
                    var lines = new List<string>();

                    using (var sr = new StringReader(text))
                    {
                        var line = "";
                        while (line != null)
                        {
                            line = sr.ReadLine();
                            lines.Add(line);
                        }
                    }

                    if (powerMeter != null && this.Device.Connected)
                    {
                        WriteRaw("PROG:RES");
                        foreach (var line in lines)
                        {
                            WriteRaw("PROGram:WRITe \"" + line + "\n" + "\"");
                        }
                    }
                }
                catch
                {
                }

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Searching = false;
                    Message = "";
                });
            });
        }

        /// <summary>
        /// Queues a read of the device's script: sends PROG:READ? 0, then reads block after block,
        /// strips each reply, splits it into lines and requests the next block with the raw length
        /// of the reply just read. Reading stops on an empty reply, a payload of 3 characters or
        /// fewer, or any exception, and the lines gathered so far go to OnReadScript.
        /// </summary>
        public void ReadScript()
        {
            actionQueue.Enqueue(() =>
            {
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Searching = true;
                    Message = "Reading script....";
                });

                try
                {
                    if (powerMeter != null && this.Device.Connected)
                    {
                        WriteRaw("PROG:READ? 0");

                        List<string> resultList = new List<string>();

                        bool readingNewBlock = true;
                        while (readingNewBlock)
                        {
                            try
                            {
                                var answer = ReadRaw();
                                if (string.IsNullOrEmpty(answer))
                                {
                                    break;
                                }

                                // Drops the leading character and the trailing terminator, plus a
                                // closing quote if one is there: "\"HELLO\"\n" (length 8) gives
                                // index 5 and "HELLO", and "\"HELLO\n" (length 7) also gives
                                // "HELLO".
                                int index = answer.Length - 2;
                                if (answer[answer.Length - 2] == '\"')
                                {
                                    index = answer.Length - 3;
                                }

                                // A payload of 3 characters or fewer marks the end of the script;
                                // a one-character reply makes the index negative and the indexing
                                // above throws, which also ends reading.
                                if (index <= 3)
                                {
                                    break;
                                }

                                string script = answer.Substring(1, index);

                                using (var sr = new StringReader(script))
                                {
                                    var line = "";
                                    while (line != null)
                                    {
                                        line = sr.ReadLine();
                                        // Each block ends with the null returned by ReadLine, so
                                        // the delivered list contains a null after every block.
                                        resultList.Add(line);
                                    }
                                }

                                WriteRaw("PROG:READ? " + answer.Length.ToString());
                            }
                            catch
                            {
                                readingNewBlock = false;
                            }
                        }

                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            OnReadScript?.Invoke(this, resultList);
                        });
                    }
                }
                catch
                {
                }

                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Searching = false;
                    Message = "";
                });
            });

        }

        /// <summary>
        /// Queues a run that starts only when a session is open and no run is active. internRun is
        /// set after PROG:RUN, so the worker starts polling once this action and the rest of the
        /// queue have finished, about 1000 ms later because of the sleep.
        /// </summary>
        public void RunScript()
        {
            actionQueue.Enqueue(() =>
            {
                if (powerMeter != null && this.Device.Connected && !internRun)
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        IsRunning = true;
                    });

                    WriteRaw("PROG:STR:RST");
                    WriteRaw("PROG:RUN");
                    internRun = true;

                    Thread.Sleep(MaxMessages);
                }
            });
        }

        /// <summary>
        /// Like DeleteScript, this is ignored while a run is active or no session is open.
        /// </summary>
        public void StoreScript()
        {
            actionQueue.Enqueue(() =>
            {
                if (powerMeter != null && this.Device.Connected && !internRun)
                {
                    WriteRaw("PROG:STOR");
                }
            });
        }
        
        public void DeleteScript()
        {
            actionQueue.Enqueue(() =>
            {
                if (powerMeter != null && this.Device.Connected && !internRun)
                {
                    WriteRaw("PROG:CLEAR");
                    WriteRaw("PROG:STOR");
                }
            });
        }

        /// <summary>
        /// Only clears the flag; the device receives PROG:EXIT from the worker when a state check
        /// catches the stop.
        /// </summary>
        public void StopScript()
        {
            internRun = false;
        }

        public bool IsScriptRunning()
        {
            return internRun;
        }

        /// <summary>
        /// Sends one PROG:STR? query and returns its payload with the wrapping removed as in
        /// ReadScript. It returns empty when there is no open session, Device.Connected is false,
        /// the reply is empty or the payload is 3 characters or fewer; raw replies longer than 3
        /// characters are also logged.
        /// </summary>
        public string ReadAnswer()
        {
            if (powerMeter != null && this.Device.Connected)
            {
                WriteRaw("PROG:STR?");

                var answer = ReadRaw();
                if (!string.IsNullOrEmpty(answer) && answer.Length > 3)
                {
                    logger.Log(answer, Category.Debug, Priority.None);
                }
                if (string.IsNullOrEmpty(answer))
                {
                    return answer;
                }

                int index = answer.Length - 2;
                if (answer[answer.Length - 2] == '\"')
                {
                    index = answer.Length - 3;
                }

                if (index <= 3)
                {
                    return string.Empty; //cut off echos if script is not running anymore
                }

                return answer.Substring(1, index);
            }
            return string.Empty;
        }

        /// <summary>
        /// The worker raises both events through the UI dispatcher, so handlers run on the UI
        /// thread.
        /// </summary>
        public event EventHandler<List<string>> OnStreamData;
        public event EventHandler<List<string>> OnReadScript;

        #region Class Methods

        /// <summary>
        /// Runs the action synchronously on the UI dispatcher, or directly on the calling thread
        /// when there is no Application or dispatcher.
        /// </summary>
        private void FireActionOnUI(Action action, DispatcherPriority priority)
        {
            Application application = Application.Current;
            if (application != null && application.Dispatcher != null)
            {
                application.Dispatcher.Invoke(action, priority);
            }
            else
            {
                action?.Invoke();
            }
        }

        #region Methods which get the .NET Framework Information

        /// <summary>
        /// Get framework version 4.5 or 4.5.1
        /// </summary>
        /// <param name="dotNetVersions"></param>
        private void Get45or451FromRegistry(List<string> dotNetVersions)
        {
            // Uses the 32-bit registry view; when the key or its Release value is missing, nothing
            // is added.
            using (var ndpKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    dotNetVersions.Add(CheckFor45DotVersion((int)ndpKey.GetValue("Release")));
                }
            }
        }

        /// <summary>
        /// Maps the Release DWORD to the highest threshold it reaches, checked from the top down:
        /// for example 394300 is at least 394254 but below 394802, so it gives "4.6.1". Both 378675
        /// and 378758 give "4.5.1", and a value below 378389 gives an empty string that the
        /// constructor filters out.
        /// </summary>
        private string CheckFor45DotVersion(int releaseKey)
        {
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
            if (releaseKey >= 379893)
            {
                return "4.5.2";
            }
            if (releaseKey >= 378758)
            {
                return "4.5.1";
            }
            if (releaseKey >= 378675)
            {
                return "4.5.1";
            }
            if (releaseKey >= 378389)
            {
                return "4.5";
            }

            return string.Empty;
        }

        /// <summary>
        /// An empty machine name opens the local machine's hive. When the NDP key is missing,
        /// ndpKey is null and the loop throws into the constructor's catch.
        /// </summary>
        private void GetVersionFromRegistry(List<string> dotNetVersions)
        {
            using (var ndpKey = RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        // With no Install value the version is listed as is; with Install "1" it
                        // is listed only when a service pack number is present.
                        if (string.IsNullOrEmpty(install))
                        {
                            dotNetVersions.Add(versionKeyName + "  " + name);
                        }
                        else if (!string.IsNullOrEmpty(sp) && install == "1")
                        {
                            dotNetVersions.Add(versionKeyName + "  " + name + "  SP" + sp);
                        }
                        // Versions whose details sit in subkeys have no top-level Version; the key
                        // name is added once for each subkey without an Install value.
                        if (string.IsNullOrEmpty(name))
                        {
                            foreach (string subKeyName in versionKey.GetSubKeyNames())
                            {
                                RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                                name = (string)subKey.GetValue("Version", "");
                                if (!string.IsNullOrEmpty(name))
                                    sp = subKey.GetValue("SP", "").ToString();
                                install = subKey.GetValue("Install", "").ToString();
                                if (string.IsNullOrEmpty(install))
                                {
                                    dotNetVersions.Add(versionKeyName); //No install info; it must exist.
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}

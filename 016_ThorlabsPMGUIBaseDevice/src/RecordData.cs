/*
 * Writes time-stamped measurement lines to a file on a dedicated thread and reports progress
 * through events. StartRecord marks IsRecording through the UI dispatcher and puts its setup into
 * actionQueue. This class only fills that queue, so the setup, the data-collection switches and
 * StopRecording take effect when the owner runs the queue. The setup deletes any old file, calls
 * AquireRecord, starts watchRecord and launches UpdateRecordThread. That thread writes the header
 * and then the writes that SaveRecordData queued, until watchRecord stops or connected turns
 * false; this class never does either itself.
 */
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// This class is important while recording power measurements collected
    /// from the device. It writes time stamped data to a file with user settings
    /// such as: recording by seconds or by number of samples, and total recording
    /// duration or sample count, and reports the recording progress.
    /// </summary>
    public class RecordData : BindableBase 
    {
        public readonly ConcurrentQueue<Action> actionQueue;

        public PassFailCalculator PassFailCalculator = new PassFailCalculator();

        /// <summary>
        /// Volatile so that the loops on the record thread see writes made from other threads.
        /// </summary>
        protected volatile bool connected;

        // used to record data
        protected const int helperSizeListRecord = 1000;
        protected int counterRecord = 0;
        protected int helperCounterRecord = 0;
        protected StringBuilder helperListRecord;
        protected int secondsForLogging;
        protected int samplesForRecord;
        protected bool isHighSampling = false;
        protected StreamWriter fileRecord;
        protected Stopwatch watchRecord;
        protected Stopwatch watchOnUpdateFeedbackRecord;
        /// <summary>
        /// Holds the writes queued by SaveRecordData; only UpdateRecordThread takes from it, after
        /// fileRecord is open.
        /// </summary>
        protected readonly ConcurrentQueue<Action> actionQueueRecord;
        protected string pathForRecord = string.Empty;
        protected string delimiterForRecord = string.Empty;
        protected bool useSecondsForRecord = true;

        /// <summary>
        /// Pass one or multiple event arguments during a recording to allow for gui recording feedback.
        /// </summary>
        public event EventHandler<Tuple<string, double>> UpdateRecord;
        public event EventHandler<String> FinishRecord;

        public bool CollectData { get; set; }

        private bool isRecording = false;
        public bool IsRecording
        {
            get
            {
                return isRecording;
            }
            set
            {
                if(isRecording == value)
                {
                    return;
                }
                isRecording = value;
                RaisePropertyChanged("IsRecording");
            }
        }

        public bool AddPassFailMeasurement { get; set; }
        public readonly object LockHelperList = new object();

        public TimeSpan RecordElapsedTime = TimeSpan.Zero; // Used when trying to record data. Allows for properties bindings.

        public RecordData()
        {
            actionQueue = new ConcurrentQueue<Action>();
            watchRecord = new Stopwatch();
            watchOnUpdateFeedbackRecord = new Stopwatch();
            helperListRecord = new StringBuilder();
            actionQueueRecord = new ConcurrentQueue<Action>();
        }

        public string GetLastRecordFilepath()
        {
            return pathForRecord;
        }

        public void SetLastRecordFilepath(string path)
        {
            pathForRecord = path;
        }

        public void EnableDataCollection()
        {
            actionQueue.Enqueue(() =>
            {
                CollectData = true;
            });
        }

        public void DisableDataCollection()
        {
            actionQueue.Enqueue(() =>
            {
                CollectData = false;
            });
        }

        public void StartRecord(string path, string delimiter, bool useHighSpeed, bool useSeconds, int secondsToRecord, int samplesToRecord)
        {
            // A call made while IsRecording is already true is ignored.
            if (IsRecording)
                return;
            Common.FireActionOnUI(() => IsRecording = true, DispatcherPriority.Normal);

            ChangeWorkerThreadPriority(ThreadPriority.Highest);

            // The reset and the file handling run later, when actionQueue is processed, not during
            // this call.
            actionQueue.Enqueue(new Action(() =>
            {
                counterRecord = 0;
                helperListRecord.Clear();
                helperCounterRecord = 0;
                pathForRecord = path;
                delimiterForRecord = delimiter;

                useSecondsForRecord = useSeconds;
                secondsForLogging = secondsToRecord;
                samplesForRecord = samplesToRecord;
                isHighSampling = useHighSpeed;
                CollectData = false;

                // A writer left from an earlier run is closed and the file is deleted. The new
                // recording therefore starts empty, even though UpdateRecordThread opens the file
                // in append mode.
                if (fileRecord != null)
                {
                    fileRecord.Close();
                }

                if (File.Exists(pathForRecord))
                {
                    File.Delete(pathForRecord);
                }

                AquireRecord();
                watchRecord.Start();
                Thread updateRecordThread = new Thread(UpdateRecordThread);
                updateRecordThread.Start();
            }));
        }

        public virtual void ChangeWorkerThreadPriority(ThreadPriority threadPriority)
        {
        }

        public virtual void AquireRecord()
        {
        }

        // write file header
        public virtual void WriteRecordHeader()
        {
        }

        /// <summary>
        /// Returns at once while the feedback stopwatch of a previous run is still running, so only
        /// one loop writes the file at a time.
        /// </summary>
        private void UpdateRecordThread()
        {
            // make sure a process with elapsed time doesn't get restarted
            if (watchOnUpdateFeedbackRecord.IsRunning)
            {
                return;
            }
            double progress = 0;

            // reset data and start stopwatch
            watchOnUpdateFeedbackRecord.Restart();

            // create new file stream
            fileRecord = new StreamWriter(pathForRecord, true);

            // store header within file
            WriteRecordHeader();

            // trigger loading...
            OnUpdateRecord(new Tuple<string, double>("Recording", progress));

            // This loop waits for data and processes them at the right sampling rate.
            while (watchRecord.IsRunning && connected)
            {
                RecordElapsedTime = watchRecord.Elapsed;

                // Progress is a percentage reported about once per second: 15 s of a 60 s target
                // gives 25, and so do 250 of 1000 samples. This class only resets counterRecord. A
                // target of zero is divided as a double and gives Infinity or NaN instead of
                // throwing.
                if (watchOnUpdateFeedbackRecord.Elapsed.TotalSeconds >= 1)
                {
                    // sets progress as a value between 0 and 100
                    if (useSecondsForRecord)
                    {
                        progress = (watchRecord.Elapsed.TotalSeconds / secondsForLogging) * 100;
                    }
                    else
                    {
                        progress = (((double)counterRecord) / ((double)samplesForRecord)) * 100;
                    }

                    // trigger loading...
                    OnUpdateRecord(new Tuple<string, double>("Recording", progress));

                    // reset stopwatch
                    watchOnUpdateFeedbackRecord.Restart();
                }
                // empty action queue
                while (actionQueueRecord.Count > 0)
                {
                    try
                    {
                        // An exception from one action is logged through LogErrorMessage, and the
                        // loop carries on with the next action.
                        if (actionQueueRecord.TryDequeue(out Action action) && action != null)
                        {
                            action();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogErrorMessage("- Error On Logging Command Loop: " + ex.Message + "\n" + ex.StackTrace);
                    }
                    // Once connected is false, the drain stops after the current action and leaves
                    // the rest in the queue.
                    if (!connected)
                    {
                        break;
                    }
                }

                if (!connected)
                {
                    break;
                }
            }
            // Writes that were queued after the last pass of the loop run here, before the file is
            // closed.
            if (actionQueueRecord.Count > 0)
            {
                while (actionQueueRecord.Count > 0)
                {
                    try
                    {

                        if (actionQueueRecord.TryDequeue(out Action action) && action != null)
                            action();
                    }
                    catch (Exception ex)
                    {
                        LogErrorMessage("- Error On Logging Command Loop: " + ex.Message + "\n" + ex.StackTrace);
                    }
                    if (!connected)
                    {
                        break;
                    }
                }
            }

            // trigger record finished command
            if ((useSecondsForRecord && watchRecord.Elapsed.TotalSeconds >= secondsForLogging) || (!useSecondsForRecord && counterRecord >= samplesForRecord))
            {
                // RecordingReady is sent only when the time or sample target was reached; a run
                // that ends early gets only FinishRecord.
                OnUpdateRecord(new Tuple<string, double>("RecordingReady", 100));
            }

            // close file and stop stopwatch
            if (fileRecord != null)
            {
                fileRecord.Close();
                watchOnUpdateFeedbackRecord.Stop();
            }

            // call finished record
            OnFinishRecord(pathForRecord);
            // FinishRecord has already been raised on this thread with the path; IsRecording is
            // cleared last, through the dispatcher.
            Common.FireActionOnUI(() => IsRecording = false, DispatcherPriority.Normal);
        }

        public virtual void LogErrorMessage(string message)
        {
        }

        protected void OnUpdateRecord(Tuple<string, double> e)
        {
            UpdateRecord?.Invoke(this, e);
        }

        protected void OnFinishRecord(string e)
        {
            FinishRecord?.Invoke(this, e);
        }

        /// <summary>
        /// Lowers the worker priority and queues IsRecording = false; it does not stop watchRecord
        /// itself.
        /// </summary>
        public void StopRecording()
        {
            try
            {
                ChangeWorkerThreadPriority(ThreadPriority.Normal);
            }
            catch
            {
                // do nothing because we're shutting down...
            }

            actionQueue.Enqueue(() =>
            {
                Common.FireActionOnUI(() => IsRecording = false, DispatcherPriority.Normal);
            });
        }

        /// <summary>
        /// Example: 1.23456 with ";" and "0.001" gives "1.235;0.001\n", or "1.235;0.001;Passed\n"
        /// when AddPassFailMeasurement is set.
        /// </summary>
        public string FormatData(double elapsedTime, string data)
        {
            string formatedData = elapsedTime.ToString("F3", CultureInfo.InvariantCulture) + delimiterForRecord + data;
            if (AddPassFailMeasurement)
                formatedData = formatedData + delimiterForRecord + PassFailCalculator.PassFailResult;
            formatedData += "\n";
            return formatedData;
        }

        /// <summary>
        /// Write record data
        /// </summary>
        public void SaveRecordData(string data)
        {
            // Deferred to the record thread, so only that thread uses the StreamWriter. The data
            // is written as given, without a newline being added.
            actionQueueRecord.Enqueue(() =>
            {
                fileRecord.Write(data);
            });
        }
    }
}

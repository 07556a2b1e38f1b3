/*
 * Buffers log entries until a receiver is attached, then forwards them. Log passes each entry
 * straight to Callback when one is set and queues it otherwise. ReplaySavedLogs drains the queue
 * in arrival order once Callback is set.
 */
using System;
using System.Collections.Generic;
using Prism.Logging;

namespace Thorlabs.PMScriptWriter
{
    public class CallbackLogger : ILoggerFacade
    {
        readonly Queue<Tuple<string, Category, Priority>> savedLogs = new Queue<Tuple<string, Category, Priority>>();

        private Action<string, Category, Priority> callback;
        public Action<string, Category, Priority> Callback
        {
            get
            {
                return callback;
            }
            set
            {
                callback = value;
            }
        }

        public void Log(string message, Category category, Priority priority)
        {
            if (Callback != null)
            {
                Callback(message, category, priority);
                return;
            }

            // Save the logs in case the callback is set later.
            savedLogs.Enqueue(new Tuple<string, Category, Priority>(message, category, priority));
        }

        /// <summary>
        /// Does nothing while Callback is null, so queued entries wait for a later call after the
        /// callback is assigned; entries logged after assignment never reach the queue.
        /// </summary>
        public void ReplaySavedLogs()
        {
            if (Callback == null)
                return;

            while (savedLogs.Count > 0)
            {
                var log = savedLogs.Dequeue();
                Callback(log.Item1, log.Item2, log.Item3);
            }
        }
    }
}

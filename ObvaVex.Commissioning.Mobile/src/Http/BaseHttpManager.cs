/*
 * Runs a background polling loop for an HTTP-backed manager: derived classes supply the actual
 * section reads and writes and the batch limits, while this base class keeps two lists, sections
 * to poll repeatedly and sections queued for a one-off write. Each loop cycle first flushes every
 * queued write in bounded concurrent batches, then reads the polled sections in chunks, resuming
 * where the previous cycle stopped, and pads the cycle to a minimum duration. StartMonitoring and
 * StopMonitoring own the loop's task and cancellation token. Subscribing to
 * FirstMonitoringCompleted arms a one-shot notification that is raised when the next cycle ends.
 */
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Http
{
    public abstract class BaseHttpManager : DisposableEntity
    {
        /// <summary>
        /// Upper bound on writes started together in one batch; the loop waits for the whole batch
        /// to finish before starting the next.
        /// </summary>
        protected abstract int MaxWriteCount { get; }

        /// <summary>
        /// Upper bound on sections passed to a single ReadSections call.
        /// </summary>
        protected abstract int MaxReadCount { get; }

        /// <summary>
        /// Minimum length of one monitoring cycle, compared against the cycle's elapsed time in
        /// milliseconds.
        /// </summary>
        protected abstract int MinPollingDelay { get; }

        public abstract Task<(bool success, string message)> ReadSections(IEnumerable<HttpSection> sections);

        public abstract Task<(bool success, string message)> ReadSection(HttpSection section);

        public abstract Task<(bool success, string message)> WriteSection(HttpSection section);

        /// <summary>
        /// Raised from the monitoring loop with the failure message once three consecutive chunk
        /// reads fail, and again on each further failure until a read succeeds.
        /// </summary>
        public event EventHandler<string> ConnectionLost;

        /// <summary>
        /// Gets the parameters the API describes; a manager whose parameters come from elsewhere gives none
        /// </summary>
        /// <returns>False when the API could not be read (parameters then empty)</returns>
        public virtual bool GetAllParameters(out ParameterInfo[] parameters)
        {
            parameters = new ParameterInfo[0];
            return true;
        }

        /// <summary>
        /// Gets the texts of the parameters the API gives by language; a manager whose texts come from elsewhere gives none
        /// </summary>
        /// <returns>False when the API could not be read (languages then empty)</returns>
        public virtual bool GetAllLanguages(out LanguageData[] languages)
        {
            languages = new LanguageData[0];
            return true;
        }

        private Task monitoringTask;
        private CancellationTokenSource monitoringToken;
        /// <summary>
        /// Created on first access; each list also serves as the lock object guarding it.
        /// </summary>
        private IList<HttpSection> memorySections;
        private IList<HttpSection> writeSections;
        private IList<HttpSection> MemorySections => memorySections ?? (memorySections = new List<HttpSection>());
        private IList<HttpSection> WriteSections => writeSections ?? (writeSections = new List<HttpSection>());
        /// <summary>
        /// Static, so it pauses the read phase of every manager's loop at once; queued writes are
        /// still flushed while it is false.
        /// </summary>
        public static bool MonitoringEnabled { get; set; }

        public Action OnStartMonitoring { get; set; }

        public Action OnStopMonitoring { get; set; }

        public bool IsDoingFirstMonitoring { get; set; }

        private event EventHandler firstMonitoringCompleted;

        public event EventHandler FirstMonitoringCompleted
        {
            add
            {
                // Subscribing arms the notification, so the next cycle that finishes raises it,
                // even if the handler was added mid-cycle.
                IsDoingFirstMonitoring = true;
                firstMonitoringCompleted += value;
            }
            remove
            {
                firstMonitoringCompleted -= value;
            }
        }

        public void AddSection(HttpSection section)
        {
            lock (MemorySections)
            {
                // Duplicate adds are ignored, so a section is read once per pass however often it
                // is registered.
                if (MemorySections.Contains(section))
                {
                    return;
                }

                MemorySections.Add(section);
            }
        }

        public void RemoveSection(HttpSection section)
        {
            lock (MemorySections)
            {
                if (!MemorySections.Contains(section))
                {
                    return;
                }

                MemorySections.Remove(section);
            }
        }

        public void AddWriteSection(HttpSection section)
        {
            lock (WriteSections)
            {
                // A section already waiting is queued only once; the list is emptied after each
                // flush, after which the section can be queued again.
                if (WriteSections.Contains(section))
                {
                    return;
                }

                WriteSections.Add(section);
            }
        }

        public void DoMonitoring()
        {
            var sectionIndex = 0;
            // Taken once so this loop keeps watching its own token even after StartMonitoring
            // replaces the field for a new loop.
            var token = monitoringToken;
            int count;

            // Counts consecutive failed chunk reads; it lives for the whole loop, so failures
            // accumulate across cycles.
            var parametersRefreshCount = 0;

            while (!IsDisposed && !token.IsCancellationRequested)
            {
                var monitoringStartTime = DateTime.UtcNow;

                // Holding the lock for the whole flush blocks AddWriteSection until the queue has
                // been written and cleared.
                lock (WriteSections)
                {
                    count = 0;
                    for (int i = 0; i < WriteSections.Count;)
                    {
                        var completed = new ManualResetEvent(false);
                        // Starts at 1 as a guard so early completions cannot bring the count to
                        // zero before all writes in the batch are started; the guard is dropped
                        // after the inner loop. Example with MaxWriteCount 4 and 10 queued
                        // sections: batches of 4, 4 and 2, each awaited before the next.
                        var waitCount = 1;

                        count = 0;
                        for (; (i + count) < WriteSections.Count && count < MaxWriteCount; count++)
                        {
                            Interlocked.Increment(ref waitCount);
                            WriteSection(WriteSections[i + count]).ContinueWith(t =>
                            {
                                if (Interlocked.Decrement(ref waitCount) == 0)
                                {
                                    completed.Set();
                                }
                            });
                        }

                        if (Interlocked.Decrement(ref waitCount) == 0)
                        {
                            completed.Set();
                        }

                        completed.WaitOne();
                        completed.Dispose();
                        i += count;
                    }

                    WriteSections.Clear();
                }

                // Resets the resume position when the previous pass finished or the list has since
                // shrunk.
                if (sectionIndex >= MemorySections.Count)
                {
                    sectionIndex = 0;
                }

                count = 0;
                while (sectionIndex < MemorySections.Count && MonitoringEnabled)
                {
                    // Queued writes take priority: the read pass stops here, the next cycle
                    // flushes them first and then resumes from sectionIndex.
                    if (WriteSections.Count > 0 || token.IsCancellationRequested)
                    {
                        break;
                    }

                    var sections = new List<HttpSection>();

                    count = 0;
                    lock (MemorySections)
                    {
                        // Copies one chunk under the lock; for example 7 sections with
                        // MaxReadCount 3 give chunks 0-2, 3-5 and 6.
                        for (; (sectionIndex + count) < MemorySections.Count && count < MaxReadCount; count++)
                        {
                            sections.Add(MemorySections[sectionIndex + count]);
                        }
                    }

                    var result = ReadSections(sections.ToArray()).GetAwaiter().GetResult();
                    var success = result.success;
                    var message = result.message;
                    if (success)
                    {
                        parametersRefreshCount = 0;
                    }
                    else
                    {
                        if (++parametersRefreshCount >= 3)
                        {
                            ConnectionLost?.Invoke(this, message);
                        }
                    }

                    sectionIndex += count;
                }

                // Example: with MinPollingDelay 500 and a 120 ms cycle, 380 is passed to
                // TaskUtils.Delay; a cycle longer than the minimum gets no padding.
                var monitoringDuration = (int)(DateTime.UtcNow - monitoringStartTime).TotalMilliseconds;
                if (monitoringDuration <= MinPollingDelay)
                {
                    TaskUtils.Delay(MinPollingDelay - monitoringDuration);
                }

                // Called every cycle, but it only raises the event when a subscription has armed
                // it.
                OnFirstMonitoringCompleted();
            }
        }

        public void StartMonitoring()
        {
            // Cancels any loop already running before a new token and task are created.
            StopMonitoring();

            OnStartMonitoring?.Invoke();

            if (monitoringTask == null)
            {
                monitoringToken = new CancellationTokenSource();
                monitoringTask = TaskUtils.DoAction(DoMonitoring, monitoringToken.Token, "StartMonitoring");
            }
        }

        public void StopMonitoring()
        {
            // Does nothing, including not calling OnStopMonitoring, when no loop was started.
            if (monitoringTask != null)
            {
                monitoringToken?.Cancel();
                monitoringTask = null;
                OnStopMonitoring?.Invoke();
            }
        }

        protected void OnFirstMonitoringCompleted()
        {
            // Clearing the flag before invoking makes the notification fire once per arming.
            if (!IsDoingFirstMonitoring)
            {
                return;
            }

            IsDoingFirstMonitoring = false;
            firstMonitoringCompleted?.Invoke(this, new EventArgs());
        }
    }
}

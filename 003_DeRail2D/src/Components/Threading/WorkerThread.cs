using System.Threading;
using System.Collections.Generic;
using DeRail_2D.Components;
using DeRail_2D.Components.Debug;
using System;
using System.Linq;

namespace DeRail_2D.Components.Threading
{
    /// <summary>
    /// Wraps a thread and a Workmanager into a multithreading component
    /// </summary>
    public class WorkerThread
    {
        /// <summary>
        /// Thread currently running on
        /// </summary>
        protected Thread Thread { get; set; }
        /// <summary>
        /// The WorkManager
        /// </summary>
        protected WorkManager Manager;

        /// <summary>
        /// Gets or sets the thread is stopping
        /// </summary>
        public volatile bool Stopping = false;
        /// <summary>
        /// Gets or sets the thread is stopped
        /// </summary>
        public volatile bool Stopped = false;

        /// <summary>
        /// Gets or sets the time to wait between work
        /// </summary>
        protected int SleepTime { get; set; }
        /// <summary>
        /// Gets or sets the last time a task was executed
        /// </summary>
        protected ulong LastTask { get; set; }
        /// <summary>
        /// Gets or sets the threshold to wait before switching to long sleep mode
        /// </summary>
        protected ulong LongSleepThreshold { get; set; }
        /// <summary>
        /// Gets or sets if the thread is in longsleep mode, e.g. the thread is waiting for more work before taking on CPU time
        /// </summary>
        protected bool LongSleep { get; set; }

        /// <summary>
        /// Lock threads to specific cores
        /// </summary>
        protected void SetSuitableAffinity()
        {
            //Lock this Thread to its suitable core
            int minCore = AvailableCores[0];
            // The table is shared by all workers, so it is built and counted under a lock.
            lock (AvailableCores)
            {
                if (CoreThreads == null)
                {
                    CoreThreads = new Dictionary<int, int>(0);
                    for (int i = 0; i < AvailableCores.Length; i++)
                        CoreThreads.Add(AvailableCores[i], 0);
                }
                int min = Int32.MaxValue;
                // The core with the lowest count is picked, and ties go to the earliest one in the
                // list. Its count goes up, so the next worker picks another core.
                for (int i = 0; i < AvailableCores.Length; i++)
                {
                    if (CoreThreads[AvailableCores[i]] < min)
                    {
                        min = CoreThreads[AvailableCores[i]];
                        minCore = AvailableCores[i];
                    }
                }
                CoreThreads[minCore]++;
            }
#if XBOX
            Thread.CurrentThread.SetProcessorAffinity(new int[] { minCore });
#endif
        }

        /// <summary>
        /// Available cpu cores
        /// </summary>
        private static int[] AvailableCores = { 3 , 4 , 5 };

        /// <summary>
        /// Cpu core usage
        /// </summary>
        private static Dictionary<int, int> CoreThreads { get; set; }

        /// <summary>
        /// Constructs a new WorkerThread
        /// </summary>
        /// <param name="manager">The workmanager of the thread</param>
        public WorkerThread(WorkManager manager)
        {
            Manager = manager;

            SleepTime = 0;
            LongSleepThreshold = 10;
            LastTask = 0;

            Stopped = false;
            Thread = new Thread(Work);
            // A worker that does not stop in time must not keep the process alive.
            Thread.IsBackground = true;
            Thread.Start();
        }

        /// <summary>
        /// Loop for the thread
        /// </summary>
        protected void Work()
        {
            //Lock this Thread to its suitable core
            SetSuitableAffinity();
            // Stopping is volatile, so a Stop from another thread is seen on the next pass of the
            // loop.
            while (!Stopping)
            {
                if (Stopping)
                {
                    Stopping = true;
                }
                if (Tasks > 0)
                {
                    // Now counts loop passes, not time, so the long-sleep threshold is a number of
                    // passes.
                    LastTask = Now;
                    //Do work!
                    item = Manager.GetTask();
                    if (item != null)
                    {
                        item.Invoke();
                    }
                }
                else
                {
                    //No Works to do - wait a bit...
                    if (Now < LastTask)
                    {
                        LastTask = 0;
                    }
                    // After 10 idle passes the sleep goes from 0 (only yielding) to 1 ms, which
                    // frees the core while idle.
                    if (!LongSleep && Now - LastTask > LongSleepThreshold)
                    {
                        //longer sleep mode
                        SleepTime = 1;
                        LongSleep = true;
                    }
                    else if (LongSleep && Now - LastTask < LongSleepThreshold)
                    {
                        LongSleep = false;
                    }
                    Thread.Sleep(SleepTime);
                }
                Now++;
            }
            Stopped = true;
            Debugger.WriteLine("Worker closing gracefully");
        }

        /// <summary>
        /// Gets the number of pending tasks
        /// </summary>
        public int Tasks { get { return WorkManager.Tasks; } }
        /// <summary>
        /// Gets if the thread is sleeping or not
        /// </summary>
        public bool Sleeping { get { return this.LongSleep; } }

        protected AutoResetEvent WorkerThreadMutex = new AutoResetEvent(true);
        private ulong Now;
        private WorkItem item;

        /// <summary>
        /// The thread is awaken with fast sleep
        /// </summary>
        public void WakeUp()
        {
            if (LongSleep)
            {
                SleepTime = 0;
                LongSleep = false;
                this.LastTask = Now;
            }
        }

        /// <summary>
        /// Stops the thread
        /// </summary>
        public void Stop()
        {
            this.Stopping = true;
            // Gives the loop 5 seconds to notice Stopping; after that the thread is left to end
            // with the process, as a background thread.
            if (!Thread.Join(5000))
            {
                Stopped = true;
                Debugger.WriteLine("Worker was forcibly put to sleep");
            }
        }

        /// <summary>
        /// Kills the thread: it stops after its current task, without waiting for it
        /// </summary>
        public void Kill()
        {
            Stopping = true;
        }
    }
}

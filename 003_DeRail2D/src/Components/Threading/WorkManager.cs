/*
 * Lazily created singleton that holds a high-priority and a normal task queue plus a pool of
 * WorkerThread objects, which pull work through GetTask. Each queue is guarded by its own
 * AutoResetEvent used as a lock: WaitOne enters and Set leaves. A static event guards instance
 * creation and the worker list. AddTask enqueues and then wakes sleeping workers up to the number
 * of queued tasks. GetTask drains the high-priority queue before the normal one, and Stop waits,
 * polling, until every worker reports stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DeRail_2D.Components.Debug;

namespace DeRail_2D.Components.Threading
{
    public class WorkManager
    {
        private static WorkManager instance { get; set; }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static WorkManager Instance
        {
            get 
            {
                // Serializes creation. The constructor assigns Instance itself, so the new object
                // is not kept here. Because the event is not reentrant, nothing called while it is
                // held may read Instance.
                WorkManagerMutex.WaitOne();
                if (instance == null)
                    new WorkManager();
                WorkManagerMutex.Set();
                return instance;
            }
            protected set { instance = value; }
        }

        /// <summary>
        /// How many hardware threads were detected. NOT the number that are being used.
        /// </summary>
        public int HardwareThreads { get; protected set; }

        /// <summary>
        /// List to keep track of all available threads.
        /// </summary>
        protected List<WorkerThread> Workers { get; set; }

        /// <summary>
        /// Queue to keep track of which tasks are waiting to run.
        /// </summary>
        public Queue<WorkItem> WorkItems { get; set; }
        public Queue<WorkItem> HighPriority { get; set; }

        /// <summary>
        /// Created signaled, so the first WaitOne passes; each Set admits one waiter.
        /// </summary>
        public AutoResetEvent WorkItemsMutex = new AutoResetEvent(true);
        public AutoResetEvent HighPriorityMutex = new AutoResetEvent(true);

        protected WorkManager()
        {
            if (instance != null)
                throw new Exception("WorkManager already has an instance.");

            WorkItems = new Queue<WorkItem>();
            HighPriority = new Queue<WorkItem>();

            AllocateThreads();
            Instance = this;
        }

        protected void AllocateThreads()
        {
            // Leaves three processors free, with a minimum of one worker. For example, 8
            // processors give 8 − 1 − 2 = 5 workers, and 2 processors give −1, clamped to 1.
            HardwareThreads = Environment.ProcessorCount - 1;
            HardwareThreads -= 2;

            if (HardwareThreads < 1)
                HardwareThreads = 1;

            Workers = new List<WorkerThread>(HardwareThreads);
            for (int i = 0; i < HardwareThreads; i++)
            {
                Workers.Add(new WorkerThread(this));
            }
        }

        public static void NewTask(WorkItem task, bool priority)
        {
            Instance.AddTask(task, priority);
        }

        public void AddTask(WorkItem task, bool priority)
        {
            if (priority)
            {
                // Waits at most one second for the queue lock and throws if it cannot get it.
                if (HighPriorityMutex.WaitOne(1000))
                {
                    HighPriority.Enqueue(task);
                    HighPriorityMutex.Set();
                }
                else
                    throw new Exception("HighPriorityMutex is stuck");
            }
            else
            {
                if (WorkItemsMutex.WaitOne(1000))
                {
                    WorkItems.Enqueue(task);
                    WorkItemsMutex.Set();
                }
                else
                    throw new Exception("WorkItemsMutex is stuck");
            }

            // Tasks is read before WorkManagerMutex is taken, because Tasks goes through Instance,
            // which takes that same non-reentrant lock. Only the first tasks workers are examined.
            // For example, with 2 queued tasks and 5 workers, only workers 0 and 1 are woken if
            // sleeping.
            int tasks = WorkManager.Tasks;

            WorkManagerMutex.WaitOne();
            for (int i = 0; i < tasks && i < Workers.Count; i++)
            {
                if (Workers[i].Sleeping)
                    Workers[i].WakeUp();
            }
            WorkManagerMutex.Set();
        }

        public static void KillAll()
        {
            Instance.Kill();
        }

        //Kills all workerthreads.
        public void Kill()
        {
            // Kills each worker under the list lock without waiting for them to end.
            WorkManagerMutex.WaitOne();
            foreach (WorkerThread worker in Workers)
            {
                worker.Kill();
            }
            WorkManagerMutex.Set();
        }

        public static void StopAll()
        {
            Instance.Stop();
        }

        //Stops all workerthreads.
        public void Stop()
        {
            WorkManagerMutex.WaitOne();
            foreach (WorkerThread worker in Workers)
            {
                // The lock is released during each worker.Stop call, so that call runs while
                // Instance and AddTask can still take WorkManagerMutex.
                WorkManagerMutex.Set();
                worker.Stop();
                WorkManagerMutex.WaitOne();
            }
            WorkManagerMutex.Set();

            bool finished = false;
            // Polls every 5 ms with no time limit until all workers report Stopped.
            while (!finished)
            {
                finished = true;
                WorkManagerMutex.WaitOne();
                foreach (WorkerThread worker in Workers)
                {
                    if (worker.Stopped == false)
                    {
                        finished = false;
                        break;
                    }
                }
                WorkManagerMutex.Set();
                Thread.Sleep(5);
            }
            Debugger.WriteLine("All threads stopped");
        }

        /// <summary>
        /// The two queues are locked one after the other, so the sum is not one atomic snapshot.
        /// </summary>
        public static int Tasks
        {
            get
            {
                int count = 0;
                Instance.WorkItemsMutex.WaitOne();
                count = Instance.WorkItems.Count;
                Instance.WorkItemsMutex.Set();

                Instance.HighPriorityMutex.WaitOne();
                count += Instance.HighPriority.Count;
                Instance.HighPriorityMutex.Set();

                return count;
            }
        }

        /// <summary>
        /// Returns null when both queues are empty. A high-priority task is always taken before any
        /// normal one.
        /// </summary>
        public WorkItem GetTask()
        {
            WorkItem workItem = null;

            HighPriorityMutex.WaitOne();
            if (HighPriority.Count > 0)
            {
                workItem = HighPriority.Dequeue();
            }
            HighPriorityMutex.Set();

            if (workItem == null)
            {
                WorkItemsMutex.WaitOne();
                if (WorkItems.Count > 0)
                {
                    workItem = WorkItems.Dequeue();
                }
                WorkItemsMutex.Set();
            }

            return workItem;
        }

        /// <summary>
        /// Static and created signaled; it guards instance creation and every pass over Workers.
        /// </summary>
        protected static AutoResetEvent WorkManagerMutex = new AutoResetEvent(true);
    }
}

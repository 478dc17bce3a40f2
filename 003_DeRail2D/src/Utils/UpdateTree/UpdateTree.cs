#region Includes
using System;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Threading;
using DeRail_2D.Components.Objects.Particles;
using System.Threading;
#endregion

namespace DeRail_2D.Utils.UpdateTree
{
    /// <summary>
    /// Root of the update tree; it has no parent and no owner, and its Update blocks until every
    /// node started in the batch has finished.
    /// </summary>
    public class UpdateTree : UpdateTreeNode
    {
        /// <summary>
        /// Gets whether this UpdateTree is currently updating in a batch
        /// </summary>
        public bool Updating { get; protected set; }
        /// <summary>
        /// Gets the maximum number of nodes this UpdateTree can use
        /// </summary>
        public int MaxNodes { get; protected set; }

        /// <summary>
        /// Counts how many updating nodes there currently are
        /// </summary>
        public volatile int UpdatingNodes;
        /// <summary>
        /// Taken when a batch starts so UpdateTime covers the whole batch, including the time spent
        /// waiting on worker nodes.
        /// </summary>
        private DateTime UpdateStart;
        /// <summary>
        /// Starts signalled so the first WaitOne passes; every WaitOne here must be followed by Set
        /// or later readers block forever.
        /// </summary>
        public AutoResetEvent UpdatingMutex = new AutoResetEvent(true);

        /// <summary>
        /// Gets the amount of time it took to update this batch of nodes (in ms)
        /// </summary>
        public float UpdateTime;
        /// <summary>
        /// Returns the number of total nodes
        /// </summary>
        public int NumberOfNodes;

        /// <summary>
        /// Constructs a new UpdateTree with 5 * the number of Hardware Threads.
        /// </summary>
        /// <param name="createChildrenThreshold">The number of units before children are spawned</param>
        public UpdateTree(float createChildrenThreshold, int mode) :
            this(createChildrenThreshold, mode, WorkManager.Instance.HardwareThreads * 5) { }

        /// <summary>
        /// Constructs a new UpdateTree with the specified number of nodes
        /// </summary>
        /// <param name="createChildrenThreshold">The number of units before children are spawned</param>
        /// <param name="maxnodes">The number of nodes to spawn</param>
        public UpdateTree(float createChildrenThreshold, int mode, int maxnodes) :
            base(null, null, createChildrenThreshold, mode)
        {
            // Only stored here; the default constructor makes this five times the hardware thread
            // count, e.g. 4 threads give 20.
            this.MaxNodes = maxnodes;
        }

        /// <summary>
        /// Updates each node and its children in a depth-first pattern,
        /// so that each child is updated before its' parent.
        /// </summary>
        /// <param name="deltaTime">Time (in seconds) it took to render the last frame</param>
        public override void Update(float deltaTime)
        {
            Updating = true;
            UpdateStart = DateTime.Now;
            // Starts the node updates, which may still be running on other threads when this
            // returns.
            base.Update(deltaTime);
            // The count is read under the mutex so the read does not interleave with nodes
            // changing it.
            UpdatingMutex.WaitOne();
            int stillUpdating = UpdatingNodes;
            UpdatingMutex.Set();
            while (stillUpdating > 0)
            {
                // Sleep(0) gives up the rest of the time slice while waiting for UpdatingNodes to
                // reach zero.
                Thread.Sleep(0); // yield
                UpdatingMutex.WaitOne();
                stillUpdating = UpdatingNodes;
                UpdatingMutex.Set();
            }
            // Only measured after the wait loop, so it includes worker time rather than just the
            // time to start the nodes.
            UpdateTime = (float)(DateTime.Now - UpdateStart).TotalMilliseconds;
            Updating = false;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Debug;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;
using System.Threading;

namespace DeRail_2D.Utils.UpdateTree
{
    /// <summary>
    /// Represents a node in the tree
    /// </summary>
    public class UpdateTreeNode
    {
        /// <summary>
        /// Guards the children of the node
        /// </summary>
        protected AutoResetEvent ChildrenMutex = new AutoResetEvent(true);

        /// <summary>
        /// threshold of the mode's value before children are created
        /// </summary>
        private float CreateChildrenThreshold = 500f;
        
        /// <summary>
        /// if the node holds objects instead of children, the root node is never a leaf
        /// </summary>
        public bool Leaf = true;

        protected AutoResetEvent ObjectsMutex = new AutoResetEvent(true);

        /// <summary>
        /// The mode for the updatetree
        /// </summary>
        public int Mode
        {
            get;
            protected set;
        }
        /// <summary>
        /// The parent of the node
        /// </summary>
        public UpdateTreeNode Parent
        {
            get;
            protected set;
        }
        /// <summary>
        /// The UpdateTree the node is in
        /// </summary>
        public UpdateTree Tree
        {
            get;
            protected set;
        }

        /// <summary>
        /// Children of this node
        /// </summary>
        public List<UpdateTreeNode> Children
        {
            get;
            protected set;
        }
        /// <summary>
        /// the objects of a leafnode
        /// </summary>
        public List<DeRailObject> Objects
        {
            get;
            protected set;
        }
        /// <summary>
        /// object id to node hashmap
        /// </summary>
        protected Dictionary<int, UpdateTreeNode> NodesForOID
        {
            get;
            set;
        }

        /// <summary>
        /// The number of objects in this node or recursively below
        /// </summary>
        public int NumberOfObjects
        {
            get
            {
                if (Leaf)
                {
                    int numObjects = 0;
                    // AutoResetEvent is used as a lock: WaitOne takes it and Set releases it. A
                    // path that skips Set leaves every later caller blocked.
                    ObjectsMutex.WaitOne();
                    if (Objects != null) numObjects = Objects.Count;
                    ObjectsMutex.Set();
                    return numObjects;
                }
                int total = 0;
                ChildrenMutex.WaitOne();
                if (Children != null) foreach (UpdateTreeNode child in Children) total += child.NumberOfObjects;
                ChildrenMutex.Set();
                return total;
            }
        }

        /// <summary>
        /// Gets the average updatetime of the node
        /// </summary>
        public float AverageUpdateTime
        {
            get
            {
                // A leaf reports its own smoothed time. An inner node reports the mean over its
                // children; Children.Count cannot be zero once the total is positive.
                if (Leaf) return AvgUpdateTime;
                float time = 0f;
                ChildrenMutex.WaitOne();
                if (Children != null) foreach (UpdateTreeNode child in Children) time += child.AverageUpdateTime;
                ChildrenMutex.Set();
                if (time > 0) return (time / Children.Count);
                return 0f;
            }
        }
        
        /// <summary>
        /// Constructs a new UpdateTreenode
        /// </summary>
        /// <param name="tree">The tree the node is in</param>
        /// <param name="parent">The parent the node is under</param>
        /// <param name="createChildrenThreshold">The threshold for creating childs</param>
        /// <param name="mode">The mode that the updatetree childs should be sorted by</param>
        public UpdateTreeNode(UpdateTree tree, UpdateTreeNode parent, float createChildrenThreshold, int mode)
        {
            Tree = tree;
            Parent = parent;

            // set up root node for hashmapping
            if (Parent == null)
            {
                // The root is never a leaf; only it holds the map from object id to the node
                // holding that object.
                this.Root = true;
                Leaf = false;
                this.NodesForOID = new Dictionary<int, UpdateTreeNode>();
            }
            // set up quad tree
            if (Tree == null && this is UpdateTree) Tree = this as UpdateTree;

            Mode = mode;
            CreateChildrenThreshold = createChildrenThreshold;
            Objects = new List<DeRailObject>();
            
            // create children immediately
            if (Root)
                CreateChildren();
            else
                Interlocked.Increment(ref Tree.NumberOfNodes);
        }

        /// <summary>
        /// Create five subnodes
        /// </summary>
        protected virtual void CreateChildren()
        {
            if (Children == null)
                Children = new List<UpdateTreeNode>();
            ChildrenMutex.WaitOne();
            // The node stops being a leaf and stops counting, and its five new children count
            // instead, so the net change is +4.
            Interlocked.Decrement(ref Tree.NumberOfNodes);
            Leaf = false;
            for (int i = 0; i < 5; i++)
            {
                UpdateTreeNode node = new UpdateTreeNode(Tree, this, CreateChildrenThreshold, Mode);
                Children.Add(node);
            }
            ChildrenMutex.Set();
            // Objects are handed out while this node is already marked as an inner node; then its
            // own list is dropped, which is what NumberOfObjects and RemoveObject rely on.
            DistributeObjectsToChildren();
            Objects.Clear();
            Objects = null;
        }

        /// <summary>
        /// Order the children after the mode, the caller holds the children mutex
        /// </summary>
        protected virtual void SortChildren()
        {
            switch(Mode)
            {            
            case UpdateTreeMode.ObjectNumberMode:
			    // Sorting in place changes which child sits at index 0, the child AddObject sends
			    // to.
			    Children.Sort(UpdateTreeMode.ObjectNumberComparer);
                break;
            case UpdateTreeMode.UpdateTimeMode:
                Children.Sort(UpdateTreeMode.UpdateTimeComparer);
                break;            
            }
        }

        /// <summary>
        /// Should the node create children after the mode
        /// </summary>
        /// <returns>if the node should create children</returns>
        protected virtual bool ShouldCreateChildren()
        {
            // When the tree already has more nodes than MaxNodes, no more splits happen.
            if (Tree.NumberOfNodes > Tree.MaxNodes) return false;
            switch (Mode)
            {
                case UpdateTreeMode.ObjectNumberMode:
                    return NumberOfObjects > CreateChildrenThreshold;
                case UpdateTreeMode.UpdateTimeMode:
                    return AverageUpdateTime > CreateChildrenThreshold;
            }
            return false;
        }

        /// <summary>
        /// Used when creating children to assign the to the right childnode
        /// </summary>
        protected virtual void DistributeObjectsToChildren()
        {
            // Both this node's objects lock and each child's children lock are held while objects
            // are handed out.
            ObjectsMutex.WaitOne();
            foreach (DeRailObject go in Objects)
            {
                ChildrenMutex.WaitOne();
                SortChildren();
                // The children are sorted again after each object, so a batch spreads over the
                // children instead of all landing in one.
                Children[0].AddObject(go);
                ChildrenMutex.Set();
            }
            ObjectsMutex.Set();
        }

        /// <summary>
        /// Add an object to the tree
        /// </summary>
        /// <param name="go">The DeRailObject that was added</param>
        public void AddObject(DeRailObject go)
        {
            // Spins until this leaf's worker task finishes, so the list is not changed while it is
            // being iterated, and a split made by that task is seen by the check below.
            while (Updating)
                Thread.Sleep(0);
           if(Leaf)
           {
                ObjectsMutex.WaitOne();
                Objects.Add(go);
                // The root maps the object to this leaf, so RemoveObject through the root finds it.
                RegisterObjectNode(go.OID, this);
                ObjectsMutex.Set();
               if (ShouldCreateChildren())
			   {
                    CreateChildren();
				    Debugger.WriteLine("UpdateTreeNode Created Children");
			   } 
       		}
		    else
		    {
                ChildrenMutex.WaitOne();
                SortChildren();
                Children[0].AddObject(go);
                ChildrenMutex.Set();
            }
        }

        /// <summary>
        /// Contains a timestamp, when the update started
        /// </summary>
        private DateTime UpdateStart;

        /// <summary>
        /// Updates all nodes and the subnodes
        /// </summary>
        protected virtual void UpdateObjects() 
        {
            Updating = true;
            UpdateStart = DateTime.Now;
            ObjectsMutex.WaitOne();
            if (Objects != null)
            {
                foreach (DeRailObject obj in Objects)
                {
                    if (obj != null)
                        obj.Update(DeltaTime);
                }
            }
            ObjectsMutex.Set();
            // An exponential average with weight 0.5: an old value of 8 ms and a run of 12 ms give
            // 10 ms.
            AvgUpdateTime = (float)(AvgUpdateTime * 0.5f + (((DateTime.Now - UpdateStart).TotalMilliseconds)*0.5));

            // A split here runs on the worker thread while the Updating flag is still set.
            if (ShouldCreateChildren())
            {
                CreateChildren();
                Debugger.WriteLine("UpdateTreeNode Created Children");
            }
            Tree.UpdatingMutex.WaitOne();
            // UpdatingNodes is raised when the task is queued and lowered here, so a count of zero
            // means every leaf task has finished.
            Tree.UpdatingNodes--;
            Tree.UpdatingMutex.Set();
            Updating = false;
        }

        /// <summary>
        /// Starts the update for subnodes and nodes
        /// </summary>
        /// <param name="deltaTime">The time since the last update</param>
        public virtual void Update(float deltaTime) 
        {
            // A node whose previous task is still running is waited on, so no leaf is updated
            // twice at the same time.
            while (Updating)
                Thread.Sleep(0);
            DeltaTime = deltaTime;
           if(Leaf)
           {
               ObjectsMutex.WaitOne();
               if (Objects != null && Objects.Count > 0)
               {
                   Tree.UpdatingMutex.WaitOne();
                   Tree.UpdatingNodes++;
                   Tree.UpdatingMutex.Set();
                   // Each non-empty leaf becomes one work item; empty leaves queue nothing and do
                   // not count as updating.
                   WorkManager.NewTask(new WorkItem(UpdateObjects), false);
               }
               ObjectsMutex.Set();
                   return;
           }
           ChildrenMutex.WaitOne();
           if(Children != null)
           {
               // update objects as we move down the tree
               foreach(UpdateTreeNode node in Children)
               {
                   // Children are visited while the children lock is held, so adding objects to
                   // this subtree blocks until every task below has been queued.
                   node.Update(deltaTime);
               }
           }
           ChildrenMutex.Set();
        }


        /// <summary>
        /// Register a node for an object in the rootnode
        /// </summary>
        /// <param name="oid">The objects id</param>
        /// <param name="node">The node the object is in</param>
        protected virtual void RegisterObjectNode(int oid, UpdateTreeNode node) 
        {
            if (!Root)
            {
                if (Parent != null)
                    Parent.RegisterObjectNode(oid, node);
            }
            else
            {
                // Entries are overwritten, so an object id maps to the last node that registered
                // it. Leaves split on worker threads register too, so the map is locked.
                lock (NodesForOID)
                {
                    if (NodesForOID.ContainsKey(oid))
                        NodesForOID[oid] = node;
                    else
                        NodesForOID.Add(oid, node);
                }
            }
        }
        
        /// <summary>
        /// Deregisters a node for an object in the rootnode
        /// </summary>
        /// <param name="oid">The objects id</param>
        /// <param name="node">The node the object is in</param>
        protected virtual void DeRegisterObjectNode(int oid, UpdateTreeNode node) 
        {
            if (!Root)
            {
                if (Parent != null)
                    Parent.DeRegisterObjectNode(oid, node);
            }
            else
            {
                // An entry is removed only if it still points at this node, so a stale removal
                // cannot drop a newer mapping.
                lock (NodesForOID)
                    if (NodesForOID.ContainsKey(oid) && NodesForOID[oid] == node)
                        NodesForOID.Remove(oid);
            }
        }
        
        /// <summary>
        /// Removes an object from the updatetree
        /// </summary>
        /// <param name="go"></param>
        public virtual void RemoveObject(DeRailObject go) 
        {
            if (Leaf)
            {
                ObjectsMutex.WaitOne();
                Objects.Remove(go);
                DeRegisterObjectNode(go.OID, this);
                ObjectsMutex.Set();
            }
            else if (Root)
            {
                if (NodesForOID.ContainsKey(go.OID))
                    NodesForOID[go.OID].RemoveObject(go);
            }
        }

        /// <summary>
        /// Gets or sets the deltatime since the last update
        /// </summary>
        private float DeltaTime;

        /// <summary>
        /// Gets or sets if this node is a root node
        /// </summary>
        public bool Root;
        /// <summary>
        /// Contains the average updatetime
        /// </summary>
        private float AvgUpdateTime;

        /// <summary>
        /// Gets or sets if the node is updating
        /// </summary>
        private bool Updating;
    }
}

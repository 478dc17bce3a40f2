using System;
using System.Linq;
using DeRail_2D.Components.Objects;
using DeRail_2D.Utils.UpdateTree;

namespace DeRail_2D.Components.Update
{
    /// <summary>
    /// An updatemanager that uses a QuadTree to efficiently distribute the objects into multiple threads
    /// </summary>
    public class QuadTreeUpdateManager : UpdateManager
    {
        /// <summary>
        /// The tree that stores the objects
        /// </summary>
        private UpdateTree SceneTree { get; set; }
        /// <summary>
        /// The total and average updatetime of the tree
        /// </summary>
        public float UpdateTime { get { return this.SceneTree.UpdateTime; } }
        /// <summary>
        /// The number of nodes in the tree
        /// </summary>
        public int NumberOfNodes { get { return this.SceneTree.NumberOfNodes; } }
        /// <summary>
        /// Constructs a new QUadTreeUpdateManager
        /// </summary>
        /// <param name="game">The Game to render on</param>
        /// <param name="name">The name of the component</param>
        public QuadTreeUpdateManager(DeRailGame game, string name)
            : base(game, name)
        {
            // Nodes split once their average update time goes above 10 milliseconds.
            SceneTree = new UpdateTree(10f, UpdateTreeMode.UpdateTimeMode);
        }
        /// <summary>
        /// Constructs a new QUadTreeUpdateManager
        /// </summary>
        /// <param name="game">The Game to render on</param>
        public QuadTreeUpdateManager(DeRailGame game) : this(game, "QuadTreeUpdateManager") {}

        /// <summary>
        /// Updates the tree
        /// </summary>
        /// <param name="deltaTime">The time since the last update</param>
        protected override void UpdateLogic(float deltaTime)
        {
            // This only queues the leaf updates on the worker threads; objects may still be
            // updating when the method returns.
            SceneTree.Update(deltaTime);
        }


        /// <summary>
        /// Subscribes a DeRailObject to the UpdateManager
        /// </summary>
        /// <param name="go">The DeRailObject to subscribe</param>
        /// <returns>if subscribing was successful</returns>
        public override bool Subscribe(DeRailObject go)
        {
            // The tree is only touched when the base accepts the object, so it cannot hold an
            // object the manager rejected, such as a duplicate.
            if (base.Subscribe(go))
            {
                SceneTree.AddObject(go);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unsubscribes a DeRailObject from the UpdateManager
        /// </summary>
        /// <param name="go">The DeRailObject to Unsubscribe</param>
        /// <returns>if Unsubscribing was successful</returns>
        public override bool Unsubscribe(DeRailObject go)
        {
            // The object leaves the tree only if the base really held it, keeping the tree and the
            // subscriber list in step.
            if (base.Unsubscribe(go))
            {
                SceneTree.RemoveObject(go);
                return true;
            }
            return false;
        }
    }
}

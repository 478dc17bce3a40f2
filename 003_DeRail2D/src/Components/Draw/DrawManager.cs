using System;
using System.Collections.Generic;
using DeRail_2D.Components.Objects;

namespace DeRail_2D.Components.Draw
{
    /// <summary>
    /// Draws the objects subscribed to it; a game state draws its managers in rising Priority.
    /// </summary>
    public class DrawManager : DeRailDrawableComponent, IComparable<DrawManager>
    {
        public string Name { get; protected set; }

        public int Priority { get; set; }

        public DrawManager(DeRailGame game, string name, int priority) : base(game)
        {
            Name = name;
            Priority = priority;

            Subscribers = new List<DeRailObject>();
            InQueue = new List<DeRailObject>();
            OutQueue = new List<DeRailObject>();
        }

        protected List<DeRailObject> Subscribers { get; set; }

        protected List<DeRailObject> InQueue { get; set; }
        protected List<DeRailObject> OutQueue { get; set; }

        public bool Drawing { get; protected set; }

        /// <summary>
        /// Subscribes an object; while drawing the call is queued and applied after the draw.
        /// </summary>
        /// <returns>True if subscription succeeded, false if queued or already subscribed</returns>
        public virtual bool Subscribe(DeRailObject go)
        {
            if (Drawing)
            {
                InQueue.Add(go);
                return false;
            }
            if (Subscribers.Contains(go))
                return false;
            Subscribers.Add(go);
            go.DrawManager = this;
            return true;
        }

        /// <summary>
        /// Unsubscribes an object; while drawing the call is queued and applied after the draw.
        /// </summary>
        /// <returns>True if unsubscription succeeded, false if queued</returns>
        public virtual bool Unsubscribe(DeRailObject go)
        {
            if (Drawing)
            {
                OutQueue.Add(go);
                return false;
            }
            Subscribers.Remove(go);
            if (go != null && go.DrawManager == this)
                go.DrawManager = null;
            return true;
        }

        public virtual void DrawLogic(float deltaTime) { }

        public virtual void DrawLogic(float deltaTime, string technique) { }

        public override void Draw(float deltaTime)
        {
            Drawing = true;
            DrawLogic(deltaTime);
            Drawing = false;

            ProcessInOutQueues();

            base.Draw(deltaTime);
        }

        /// <summary>
        /// Processes the subscriptions and unsubscriptions queued while drawing
        /// </summary>
        protected virtual void ProcessInOutQueues()
        {
            // Not drawing any more, so these calls apply at once and queue nothing.
            foreach (DeRailObject go in InQueue)
                Subscribe(go);
            InQueue.Clear();

            foreach (DeRailObject go in OutQueue)
                Unsubscribe(go);
            OutQueue.Clear();
        }

        /// <summary>
        /// Orders managers by rising Priority.
        /// </summary>
        public int CompareTo(DrawManager other)
        {
            return Priority.CompareTo(other.Priority);
        }
    }
}

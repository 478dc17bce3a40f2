using System;
using System.Collections.Generic;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Update
{
    public class UpdateManager : DeRailComponent, IComparable<UpdateManager>
    {
        public string Name { get; protected set; }

        public int Priority { get; set; }

        public UpdateManager(DeRailGame game) : this(game, "UpdateManager") { }
        public UpdateManager(DeRailGame game, string name) : base(game)
        {
            Name = name;

            Subscribers = new List<DeRailObject>();
            InQueue = new List<DeRailObject>();
            OutQueue = new List<DeRailObject>();
        }

        protected List<DeRailObject> Subscribers { get;  set; }

        protected List<DeRailObject> InQueue { get; set; }
        protected List<DeRailObject> OutQueue { get; set; }

        public void Flush()
        {
            foreach(var obj in Subscribers.ToArray())
            {
                Unsubscribe(obj);
            }
        }

        /// <summary>
        /// Override this func to change adding behavior per manager
        /// Preferably before calling the super tho
        /// </summary>
        /// <param name="go">The DeRailObject to subscribe</param>
        /// <returns>True if subscribtion succeded, false if subscription failed or is already subscribed</returns>
        public virtual bool Subscribe(DeRailObject go)
        {
            // The subscriber list must not change while UpdateLogic may be walking through it, so
            // changes made during an update are queued and applied afterwards.
            if (!Updating)
            {
                if (Subscribers.Contains(go))
                    return false;
                Subscribers.Add(go);
                // Will contain UpdateManager to which its subbed
                go.UpdateManager = this;
                return true;
            }
            else
            {
                // Queue it
                InQueue.Add(go);
                // Returns false when the call is only queued, even though it will take effect
                // later.
                return false;
            }
        }

        /// <summary>
        /// Override this func to change adding behavior per manager
        /// Preferably before calling the super tho
        /// </summary>
        /// <param name="go">The DeRailObject to unsubscribe</param>
        /// <returns>True if unsubscription succeded, false if unsubscription failed</returns>
        public virtual bool Unsubscribe(DeRailObject go)
        {
            if (!Updating)
            {
                // An object subscribed to another manager keeps its UpdateManager.
                if (!Subscribers.Remove(go))
                    return false;
                go.UpdateManager = null;
                return true;
            }
            else
            {
                //Queue it
                OutQueue.Add(go);
                return false;
            }
        }

        public bool Updating { get; protected set; }

        protected virtual void UpdateLogic(float deltaTime) { }

        public override void Update(float deltaTime)
        {
            Updating = true;
            UpdateLogic(deltaTime);
            Updating = false;

            // Runs after Updating is cleared, because the queued Subscribe and Unsubscribe calls
            // only take effect when it is false.
            ProcessInOutQueues();

            base.Update(deltaTime);
        }

        /// <summary>
        /// Processes the act of subscribing or unsubscribing queued objects
        /// </summary>
        protected virtual void ProcessInOutQueues()
        {
            if (Updating) return;

            int count = InQueue.Count;
            for (int i = 0; i < count; i++)
            {
                // A duplicate subscribe returns false, but the object is subscribed all the same,
                // so the entry leaves InQueue either way.
                if (Subscribe(InQueue[i]) || Subscribers.Contains(InQueue[i]))
                {
                    InQueue.RemoveAt(i);
                    i--;
                    count--;
                }
            }

            count = OutQueue.Count;
            for (int i = 0; i < count; i++)
            {
                if (Unsubscribe(OutQueue[i]) || !Subscribers.Contains(OutQueue[i]))
                {
                    OutQueue.RemoveAt(i);
                    i--;
                    count--;
                }
            }
        }

        /// <summary>
        /// Orders managers by rising Priority. It throws when other is null.
        /// </summary>
        public int CompareTo(UpdateManager other)
        {
            return Priority.CompareTo(other.Priority);
        }
    }
}

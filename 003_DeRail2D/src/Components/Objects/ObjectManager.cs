using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Utils;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Draw;

namespace DeRail_2D.Components.Objects
{
    /// <summary>
    /// Stores all DeRailObjects, checks collisions between them and takes care of their deletion and creation
    /// </summary>
    public class ObjectManager : DeRailDrawableComponent, IUpdateable, IDrawable
    {
        /// <summary>
        /// Set while a collision check runs; registering or removing objects then is deferred to
        /// the queues so the tree is not changed while it is being read.
        /// </summary>
        private bool CheckingCollision;

        /// <summary>
        /// All DeRailObjects
        /// </summary>
        public List<DeRailObject> Objects
        {
            get;
            set;
        }
        /// <summary>
        /// Stores all DeRailObject in a Tree for efficient usage
        /// </summary>
        public OctTree ObjectTree
        {
            get;
            set;
        }

        /// <summary>
        /// Construct a new ObjectManager
        /// </summary>
        /// <param name="game">The DeRailGame to work on</param>
        public ObjectManager(DeRailGame game)
            : base(game)
        {
            // This component updates after order 0 but draws first.
            UpdateOrder = 1;
            DrawOrder = 0;
            Objects = new List<DeRailObject>();
        }

        /// <summary>
        /// Registers an object into the ObjectManager and put it into the tree
        /// </summary>
        /// <param name="go">The DeRailObject to register</param>
        public void RegisterObject(DeRailObject go)
        {
            if (CheckingCollision)
            {
                // Objects added during a collision check are registered only after the check ends,
                // through ProcessInOutQueue.
                InQueue.Add(go);
                return;
            }
            // Registering an object twice does nothing. The contains check is linear in the number
            // of objects.
            if (Objects.Contains(go)) return;
            Objects.Add(go);
            if (ObjectTree != null)
                this.ObjectTree.UpdateObjectPos(go);
            go.Register(this);
        }
        /// <summary>
        /// Removes an object from the ObjectManager and its managers
        /// </summary>
        /// <param name="go">The DeRailObject to remove</param>
        public void RemoveObject(DeRailObject go)
        {
            if (CheckingCollision)
            {
                OutQueue.Add(go);
                return;
            }
            if (!Objects.Contains(go)) return;
            // The object is taken out of the list before its managers are told, so re-entrant
            // calls see it as already removed.
            Objects.Remove(go);
            UnsubscribeFromDraw(go);
            UnsubscribeFromUpdate(go);
            go.UnRegister();
        }
        /// <summary>
        /// Resets the ObjectManager
        /// </summary>
        public void Flush()
        {
            // The objects are unregistered through their managers directly, not through
            // RemoveObject, so the list is not changed while it is being enumerated.
            foreach (DeRailObject go in Objects)
            {
                if (go.UpdateManager != null)
                    go.UpdateManager.Unsubscribe(go);
                if (go.DrawManager != null)
                    go.DrawManager.Unsubscribe(go);

                go.UnRegister();
            }
            Objects.Clear();
            if (ObjectTree != null)
                ObjectTree.Flush();
        }

        /// <summary>
        /// Subscribe an object to the Update by the UpdateManager
        /// </summary>
        /// <param name="go">The DeRailObject to subscribe</param>
        /// <param name="manager">The UpdateManager subscribe to by</param>
        /// <returns>If the subscribtion was successful</returns>
        public bool SubscribeToUpdate(DeRailObject go, DeRail_2D.Components.Update.UpdateManager manager)
        {
            // An object belongs to at most one update manager, so the old one is detached first.
            if (go.UpdateManager != null)
                go.UpdateManager.Unsubscribe(go);
            go.UpdateManager = manager;
            manager.Subscribe(go);
            return true;
        }
        /// <summary>
        /// Subscribe an object to the Draw by the DrawManager
        /// </summary>
        /// <param name="go">The DeRailObject to subscribe</param>
        /// <param name="manager">The DrawManager subscribe to by</param>
        /// <returns>If the subscribtion was successful</returns>
        public bool SubscribeToDraw(DeRailObject go, DeRail_2D.Components.Draw.DrawManager manager)
        {
            // The same single-owner rule applies to draw managers.
            if (go.DrawManager != null)
                go.DrawManager.Unsubscribe(go);
            go.DrawManager = manager;
            manager.Subscribe(go);
            return true;
        }
        /// <summary>
        /// Unsubscribe an object from the Update by the UpdateManager
        /// </summary>
        /// <param name="go">The DeRailObject to unsubscribe</param>
        /// <returns>If the subscribtion was successful</returns>
        public bool UnsubscribeFromUpdate(DeRailObject go)
        {
            if (go.UpdateManager != null)
                go.UpdateManager.Unsubscribe(go);
            return true;
        }
        /// <summary>
        /// Unsubscribe an object from the Draw by the DrawManager
        /// </summary>
        /// <param name="go">The DeRailObject to unsubscribe</param>
        /// <returns>If the subscribtion was successful</returns>
        public bool UnsubscribeFromDraw(DeRailObject go)
        {
            if (go.DrawManager != null)
                go.DrawManager.Unsubscribe(go);
            return true;
        }

        /// <summary>
        /// Check for collisions and updates the new positions
        /// </summary>
        /// <param name="gameObject">The DeRailObject to check</param>
        /// <param name="newPos">The new position</param>
        /// <param name="velocity">The new velocity</param>
        public void CollisionCheck(DeRailObject gameObject, ref Vector2 newPos, ref Vector2 velocity)
        {
            // Not re-entrant: a nested check resets this flag to false early, and calls made
            // during the outer check are then applied at once.
            CheckingCollision = true;
            //Get Old And New BoundingRectangles
            Rectangle myNewRect = gameObject.CalculateTransformedBoundingRectangle(newPos);
            // The old rectangle is read before any move so the tree can find where the object
            // currently sits.
            Rectangle myOldRect = gameObject.TransformedBoundingRectangle;
            
            //If a tree was initialized, use them
            if (ObjectTree != null)
            {
                ObjectTree.CollisionCheck(gameObject, ref newPos, ref velocity, ref myOldRect, ref myNewRect);
            }
            //Process Objects that were in or removed from the queue while checking for collision
            CheckingCollision = false;
            // Additions run before removals, so an object queued for both ends up removed.
            ProcessInOutQueue();
        }

        /// <summary>
        /// Add or remove objects that couldn't be added or remeoved while checking collisions
        /// </summary>
        protected void ProcessInOutQueue()
        {
            if (InQueue.Count > 0)
            {
                for (int i = 0; i < InQueue.Count; i++)
                {
                    this.RegisterObject(InQueue[i]);
                }
                InQueue.Clear();
            }
            if (OutQueue.Count > 0)
            {
                for (int i = 0; i < OutQueue.Count; i++)
                {
                    this.RemoveObject(OutQueue[i]);
                }
                OutQueue.Clear();
            }
        }

        private List<DeRailObject> InQueue = new List<DeRailObject>();
        private List<DeRailObject> OutQueue = new List<DeRailObject>();
    }
}

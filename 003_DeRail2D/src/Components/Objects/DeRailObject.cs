/*
 * Defines a base 2D game object that carries position, velocity, mass, bounds, attached
 * components, and lists of collision and physics flags. Update brackets one step between
 * StartUpdate and EndUpdate and runs the object's own logic and its components in the order set by
 * UpdateOrder. UpdateLogic turns forces into a new velocity and position, passes both by ref to
 * the registered ObjectManager's CollisionCheck, then commits them and refreshes the object's
 * spatial tree entry. Collide resolves contact against world objects, testing slopes first and
 * then box sides, and reports each contact to both objects through OnCollide. Object IDs come from
 * one static counter shared by every instance.
 */
using System;
using DeRail_2D.Utils.Collections;
using System.Collections.Generic;
using DeRail_2D.Utils;
using DeRail_2D.Components.Objects.ObjectComponents;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DeRail_2D.Components.Objects
{
    /// <summary>
    /// UniqueKey satisfies IHasKey by returning OID, so the key changes whenever AssignOID runs
    /// again.
    /// </summary>
    public class DeRailObject : IHasKey
    {
        /// <summary>
        /// Read from DeRailGame.Instance in the constructor, so the game instance must exist before
        /// any object is created.
        /// </summary>
        protected DeRailViewPort ViewPort;
        /// <summary>
        /// Random.Next(255) returns 0 to 254, so the seed never reaches 255. Each object builds its
        /// own Random, seeded from the clock ticks cast to int.
        /// </summary>
        public System.Byte seed = (System.Byte)(new System.Random((int)DateTime.Now.Ticks).Next(255));

        //The List of components attached to this component
        public List<ObjectComponent> Components { get; protected set; }

        //The object identifier
        public int OID { get; protected set; }

        //The OID, used as the unique key
        public int UniqueKey
        {
            get { return OID; }
        }

        /// <summary>
        /// ContainsCollisionType reads these flags and Collide pairs them between two objects, such
        /// as this object's CT_UP with the other's CT_DOWN. Duplicates are allowed, and
        /// RemoveCollisionType takes out only the first match.
        /// </summary>
        public List<CollisionTypes> collisionTypes = new List<CollisionTypes>();
        /// <summary>
        /// ApplyPhysics adds gravity only when this list holds both PHYSICS_MOVEABLE and
        /// PHYSICS_GRAVITY.
        /// </summary>
        public List<PhysicsTypes> physicsTypes = new List<PhysicsTypes>();

        /// <summary>
        /// Collide returns at once, with no response and no OnCollide, if either object lists the
        /// other here or lists its exact runtime type in ignoredTypes. A subclass of a listed type
        /// is not matched.
        /// </summary>
        public List<DeRailObject> ignoredObjects = new List<DeRailObject>();
        public List<Type> ignoredTypes = new List<Type>();

        //The last time this object was updated
        public DateTime LastUpdate { get; protected set; }

        //The ID for the next object that will be loaded into the application
        public static int NextOID = 0;

        //If the object already has been modified by the update method and the draw method hasn't been called already.
        public bool Updating { get; protected set; }

        //Order in which the object and the components get updated
        public ObjectUpdateOrder UpdateOrder { get; set; }
        /// <summary>
        /// Reset copies this back into Position. Velocity and the other state are left unchanged.
        /// </summary>
        public Vector2 OriginalPosition = Vector2.Zero;
        public Vector2 Position = Vector2.Zero;
        /// <summary>
        /// Compared with Position by exact equality in EndUpdate to decide whether the transformed
        /// bounds must be rebuilt.
        /// </summary>
        private Vector2 LastPosition { get; set; }
        /// <summary>
        /// Written by EndUpdate on every step: true only when Position differs from its value at
        /// the previous EndUpdate.
        /// </summary>
        public bool Moved { get; set; }
        public Vector2 Velocity = Vector2.Zero;
        /// <summary>
        /// Passed to the gravity force and to the acceleration calculation in UpdateLogic and in
        /// the slope response.
        /// </summary>
        public float Mass = 1f;

        /// <summary>
        /// LastDrawnOnFrame starts at 0, so while PerformanceTracker.CurrentFrame is 0 the object
        /// already counts as drawn.
        /// </summary>
        public bool DrawnThisFrame { get { return LastDrawnOnFrame == PerformanceTracker.CurrentFrame; } }
        protected uint LastDrawnOnFrame;

        /// <summary>
        /// The untransformed rectangle and sphere are relative to Position. Their transformed
        /// copies are recomputed only in EndUpdate, and only after a move.
        /// </summary>
        public Rectangle BoundingRectangle = new Rectangle(0, 0, 0, 0);
        public Rectangle TransformedBoundingRectangle = new Rectangle(0, 0, 0, 0);
        public BoundingSphere BoundingSphere = new BoundingSphere(Vector3.Zero, 0);
        public BoundingSphere TransformedBoundingSphere = new BoundingSphere(Vector3.Zero, 0);
        /// <summary>
        /// When null, UpdateNode reports position changes to the ObjectManager's ObjectTree
        /// instead.
        /// </summary>
        public TreeNode Node;

        /// <summary>
        /// Offsets the local rectangle by the position, cast to int, which truncates toward zero.
        /// Example: rectangle (-8,-8,16,16) at position (10.7, 3.2) gives (2,-5,16,16).
        /// </summary>
        public virtual Rectangle CalculateTransformedBoundingRectangle(Vector2 position)
        {
            Rectangle transformed = BoundingRectangle;
            transformed.X += (int)position.X;
            transformed.Y += (int)position.Y;
            return transformed;
        }
        /// <summary>
        /// Keeps the radius and moves the center by the given position. EndUpdate passes Position
        /// with Z set to 0.
        /// </summary>
        public virtual BoundingSphere CalculateTransformedBoundingSphere(Vector3 position)
        {
            return new BoundingSphere(position + BoundingSphere.Center, BoundingSphere.Radius);
        }

        /// <summary>
        /// Empty hook for subclasses. Collide calls it on both objects, passing each its
        /// counterpart, its own old and new velocity, and the counterpart's old and new velocity.
        /// For the other object, both "old" and "new" are its current Velocity, because only this
        /// object's motion is resolved.
        /// </summary>
        public virtual void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {

        }

        /// <summary>
        /// Runs at the end of UpdateLogic after Position is committed. With no Node, ObjectManager
        /// must be set, or the fallback call fails.
        /// </summary>
        public virtual void UpdateNode()
        {
            if (Node != null)
            {
                Node.UpdateObjectPos(this);
            }
            else
            {
                ObjectManager.ObjectTree.UpdateObjectPos(this);
            }
        }

        /// <summary>
        /// Set by Register and cleared by UnRegister. UpdateLogic calls
        /// ObjectManager.CollisionCheck, so an object must be registered before its first Update.
        /// </summary>
        public ObjectManager ObjectManager;
        public UpdateManager UpdateManager;
        public DrawManager DrawManager;


        /// <summary>
        /// Adds to the caller's running force total by ref, so overrides can add their own forces
        /// before or after calling this base version. Gravity is added only for objects flagged
        /// both movable and gravity-bound.
        /// </summary>
        public virtual void ApplyPhysics(ref Vector2 forces)
        {
            if (ContainsPhysicsType(PhysicsTypes.PHYSICS_MOVEABLE))
            {
                if (ContainsPhysicsType(PhysicsTypes.PHYSICS_GRAVITY))
                {
                    forces += Physics.Physics.GravityForce2D(Mass);
                }
            }
        }

        public DeRailObject()
        {
            ViewPort = DeRailGame.Instance.ViewPort;
            AssignOID(); //Assign this object a ID (can be overwritten, if loaded from file)
            // No real Position equals (MaxValue, MaxValue), so the first EndUpdate always sees a
            // move and computes the transformed bounds.
            LastPosition = Vector2.One * float.MaxValue; //Because Last update-position haven't been calculated yet
            UpdateOrder = ObjectUpdateOrder.ObjectFirst; //Update this object before updating the components
        }

        /// <summary>
        /// Only stores the manager. UnRegister clears it again.
        /// </summary>
        public virtual void Register(ObjectManager objectmanager)
        {
            ObjectManager = objectmanager;
        }

        public virtual void UnRegister()
        {
            ObjectManager = null;
        }

        /// <summary>
        /// IDs are handed out in sequence from 0 across every instance, because NextOID is static.
        /// </summary>
        public void AssignOID()
        {
            OID = NextOID;
            NextOID++;
        }

        /// <summary>
        /// Sets an ID given from outside, such as one loaded from a file. NextOID is advanced past
        /// it, so AssignOID never hands the same ID out again.
        /// </summary>
        public bool AssignOID(int oid)
        {
            // Example: with NextOID at 5, AssignOID(9) sets NextOID to 10, while AssignOID(3)
            // leaves it at 5. No check is made for an ID that another object already holds, and
            // the result is always true.
            OID = oid;
            if (OID >= NextOID)
                NextOID = OID + 1;
            return true;
        }

        public void UpdateLastUpdated()
        {
            // Uses local wall-clock time. Nothing in Update calls this, so LastUpdate changes only
            // when a caller does.
            LastUpdate = DateTime.Now;
        }

        /*
         * Returns component with searched name from this object
         */
        public ObjectComponent GetComponent(string name)
        {
            // Linear search that returns the first component whose Name matches. Returns null when
            // the list is null or nothing matches.
            if (Components != null)
                foreach (ObjectComponent comp in Components)
                    if (comp.Name == name)
                        return comp;
            return null;
        }

        /*
         * Method which indicates to this object that the update process have started
         */
        public virtual void StartUpdate()
        {
            // Updating stays true until EndUpdate, so it is true during UpdateLogic,
            // UpdateComponents and any collision callbacks they trigger.
            Updating = true;
        }

        /*
         * Calls after the update has taken part.
         * Will calculate the new Bounding Sphere if a change in position
         */
        public virtual void EndUpdate()
        {
            Updating = false;
            // Runs after logic and components, so Moved and the transformed bounds reflect the
            // final Position of this step, including any collision correction.
            if (Position != LastPosition)
            {
                Moved = true;
                LastPosition = Position;
                TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(Position);
                TransformedBoundingSphere = CalculateTransformedBoundingSphere(new Vector3(Position, 0));
            }
            else
            {
                Moved = false;
            }
        }

        /*
         * "Virtual" (Overridable) method, which should handle the update of this object
         */
        public virtual void UpdateComponents(float deltaTime)
        {
            // Components update in list order, and nothing happens when the list is null.
            if (Components != null)
                foreach (ObjectComponent comp in Components)
                    comp.Update(deltaTime);
        }

        /// <summary>
        /// Only the two listed orders run anything. Any other UpdateOrder value skips both logic
        /// and components but still calls StartUpdate and EndUpdate.
        /// </summary>
        public virtual void Update(float deltaTime)
        {
            StartUpdate();
            switch (UpdateOrder)
            {
                case ObjectUpdateOrder.ComponentsFirst:
                    UpdateComponents(deltaTime);
                    UpdateLogic(deltaTime);
                    break;
                case ObjectUpdateOrder.ObjectFirst:
                    UpdateLogic(deltaTime);
                    UpdateComponents(deltaTime);
                    break;
            }
            EndUpdate();
        }
        /// <summary>
        /// onGround is set by Collide on landing on a top surface and cleared in UpdateLogic
        /// whenever vertical velocity is nonzero after collision. It decides which axis Collide
        /// tests first. onSlope and slopeDirection are set together by the slope cases in Collide.
        /// </summary>
        public bool onGround;
        public bool onSlope;
        /// <summary>
        /// The order matters: forces, then velocity, then the tentative position, then collision
        /// correction, then commit. CollisionCheck must see the tentative values before Position
        /// and Velocity are overwritten.
        /// </summary>
        public virtual void UpdateLogic(float deltaTime)
        {
            //The future position
            Vector2 newPos = Position;
            Vector2 newVelocity = Velocity;
            Vector2 acc = Vector2.Zero;
            Vector2 forces = Vector2.Zero;
            float dt = deltaTime;

            ApplyPhysics(ref forces);

            // The acceleration result is multiplied by dt here, and CalcVelocity combines that
            // change with the current Velocity.
            acc = Physics.Physics.CalcAcceleration(forces, Mass) * dt;
            newVelocity = Physics.Physics.CalcVelocity(Velocity, acc);
            // Positive vertical speed is capped at 15. Any positive value below 1 is raised to 1,
            // for example 0.3 becomes 1, so a positive vertical velocity never drops below one
            // unit per second. Negative vertical velocity is not clamped.
            if (newVelocity.Y > 15) newVelocity.Y = 15;
            if (newVelocity.Y > 0 && newVelocity.Y < 1) newVelocity.Y = 1;

            // The tentative move uses the clamped velocity. CollisionCheck may rewrite both newPos
            // and newVelocity through ref.
            newPos = newPos + newVelocity * dt;
            ObjectManager.CollisionCheck(this, ref newPos, ref newVelocity);


            // A landing sets vertical velocity to exactly 0, which keeps onGround true. Any other
            // vertical motion clears it.
            if (newVelocity.Y != 0)
                onGround = false;
            if (onSlope)
            {
                // The object stays on the slope only while its velocity is almost parallel to the
                // saved slope direction, in either sense. The absolute dot product of the two
                // directions is below 0.95 once the angle is past about 18 degrees. A zero velocity
                // gives a dot of 0 and also leaves the slope.
                float dot = newVelocity == Vector2.Zero ? 0 : Vector2.Dot(slopeDirection, Vector2.Normalize(newVelocity));
                // The absolute value lets motion in either direction along the slope count as
                // parallel.
                if (dot < 0) dot *= -1;
                if (dot < 0.95f)
                {
                    onSlope = false;
                }
            }
            // Commits the values only after collision and slope checks, then moves the object in
            // its spatial tree.
            Position = newPos;
            Velocity = newVelocity;
            UpdateNode();
        }

        /*
        * Virtual method, which should handles the drawing of all the objects components
        */
        public virtual void DrawComponents(float deltaTime)
        {
            // Components draw in list order, and nothing happens when the list is null.
            if (Components != null)
            {
                foreach (ObjectComponent comp in Components)
                {
                    comp.Draw(deltaTime);
                }
            }
        }

        /*
         * Virtual method, which handles the Drawing of this object
         */
        public virtual void Draw(float deltaTime)
        {
            DrawComponents(deltaTime);
        }

        /// <summary>
        /// With onlyOnce, a second call in the same frame returns false without drawing. Without
        /// it, the object draws every time and the frame is not recorded, so a later onlyOnce call
        /// in that frame still draws.
        /// </summary>
        public virtual bool Draw(float deltaTime, bool onlyOnce)
        {
            //Onlyonce and already draw this frame
            if (onlyOnce && DrawnThisFrame) return false;

            this.Draw(deltaTime);
            if (onlyOnce)
                LastDrawnOnFrame = PerformanceTracker.CurrentFrame;
            return true;
        }
        /// <summary>
        /// The technique argument is ignored, and the call behaves like Draw(deltaTime, onlyOnce).
        /// </summary>
        public virtual bool Draw(float deltaTime, bool onlyOnce, string technique)
        {
            return Draw(deltaTime, onlyOnce);
        }

        /// <summary>
        /// Linear scan. Returns false for an empty list.
        /// </summary>
        public bool ContainsCollisionType(CollisionTypes type)
        {
            for (int i = 0; i < collisionTypes.Count; i++)
            {
                if (collisionTypes[i] == type)
                    return true;
            }
            return false;
        }

        public bool ContainsPhysicsType(PhysicsTypes type)
        {
            for (int i = 0; i < physicsTypes.Count; i++)
            {
                if (physicsTypes[i] == type)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the first matching entry. Returns false and leaves the list unchanged when
        /// the type is absent.
        /// </summary>
        public bool RemoveCollisionType(CollisionTypes type)
        {
            bool found = false;
            int i;
            for (i = 0; i < collisionTypes.Count; i++)
            {
                if (collisionTypes[i] == type)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                collisionTypes.RemoveAt(i);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same first-match removal as RemoveCollisionType, applied to the physics flags.
        /// </summary>
        public bool RemovePhysicsType(PhysicsTypes type)
        {
            bool found = false;
            int i;
            for (i = 0; i < physicsTypes.Count; i++)
            {
                if (physicsTypes[i] == type)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                physicsTypes.RemoveAt(i);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unit direction of the last slope this object landed on. UpdateLogic compares the new
        /// velocity against it to decide whether the object stays on the slope.
        /// </summary>
        public Vector2 slopeDirection = Vector2.Zero;
        /// <summary>
        /// currBounds are this object's bounds before the move, and newBounds are its tentative
        /// bounds, which are corrected by ref alongside newPos and newVelocity. objBounds belong to
        /// the other object. Resolution runs in this order: ignore lists, world check, the two
        /// slope shapes, then box sides. The first case that fully separates the objects returns.
        /// </summary>
        public virtual void Collide(DeRailObject obj, ref Vector2 newPos, ref Vector2 newVelocity, Rectangle currBounds, ref Rectangle newBounds, Rectangle objBounds)
        {
            if (ignoredObjects.Contains(obj) || ignoredTypes.Contains(obj.GetType()))
                return;
            if (obj.ignoredObjects.Contains(this) || obj.ignoredTypes.Contains(GetType()))
                return;

            // Objects without the world flag get no position or velocity correction, only the
            // OnCollide calls at the end.
            if (obj.ContainsCollisionType(StaticCollisionTypes.CT_WORLD))
            {
                // Applies when the world tile has the CT_TRIDOWNRIGHT flag and this object has
                // both CT_UP and CT_LEFT. The surface is a line from the tile's top-right corner
                // down to a point 32 units above its bottom-left corner.
                if (obj.ContainsCollisionType(CollisionTypes.CT_TRIDOWNRIGHT)
                && ContainsCollisionType(CollisionTypes.CT_UP)
                && ContainsCollisionType(CollisionTypes.CT_LEFT))
                {
                    Vector2 P1 = new Vector2(objBounds.Right, objBounds.Top);
                    Vector2 SlopeDir = new Vector2(objBounds.Left, objBounds.Bottom - 32) - P1;
                    SlopeDir.Normalize();
                    // proj is newPos projected onto that line. Example: tile (0,0,64,64) gives P1
                    // = (64,0), far point (0,32), and SlopeDir ≈ (-0.894, 0.447).
                    Vector2 proj = P1 + Vector2.Dot((newPos - P1), SlopeDir) * SlopeDir;
                    float distance = (proj - newPos).Length();
                    bool changed = false;
                    float gravity = Physics.Physics.CalcAcceleration(Physics.Physics.GravityForce2D(Mass), Mass).Y;
                    Vector2 gravvel = SlopeDir * gravity * (0.016f);
                    // A larger Y than the projected point means newPos is past the line, so the
                    // object is placed one bounding-sphere radius above the projection.
                    if (newPos.Y > proj.Y) //Straight Up
                    {
                        newPos = proj - new Vector2(0, BoundingSphere.Radius);
                        // Keeps the speed but turns the velocity along the slope. With this
                        // SlopeDir, rightward motion is reversed and scaled by 0.9, which keeps it
                        // heading right. gravvel, gravity's Y acceleration times 0.016 along
                        // SlopeDir, is then added.
                        if (newVelocity.X > 0)
                            newVelocity = SlopeDir * newVelocity.Length() * -0.9f + gravvel;
                        else
                            newVelocity = SlopeDir * newVelocity.Length() + gravvel;
                        changed = true;
                    }
                    else if (distance < BoundingSphere.Radius)
                    {
                        // When the sphere overlaps the line from the near side, it is pushed
                        // straight away from the line until the gap equals the radius. For
                        // example, radius 10 and distance 4 move it 6 units.
                        newPos += (BoundingSphere.Radius - distance) * Vector2.Normalize(newPos - proj);

                        if (newVelocity.X > 0)
                            newVelocity = SlopeDir * newVelocity.Length() * -0.9f + gravvel;
                        else
                            newVelocity = SlopeDir * newVelocity.Length() + gravvel;
                        changed = true;
                    }
                    // A slope hit records the slope direction, notifies both objects, and returns,
                    // so the box-side tests are skipped for this pair.
                    if (changed)
                    {
                        if (newVelocity.X == 0)
                            Console.WriteLine("Fuck!");
                        onSlope = true; slopeDirection = SlopeDir;
                        this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                        obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                        return;
                    }
                }

                // Mirror of the case above: a CT_TRIDOWNLEFT tile and this object with CT_UP and
                // CT_RIGHT. The line runs from the top-left corner toward the right side, so
                // SlopeDir points toward +X and leftward motion is the one reversed and scaled by
                // 0.9.
                if (obj.ContainsCollisionType(CollisionTypes.CT_TRIDOWNLEFT)
                && ContainsCollisionType(CollisionTypes.CT_UP)
                && ContainsCollisionType(CollisionTypes.CT_RIGHT))
                {
                    Vector2 P1 = new Vector2(objBounds.Left, objBounds.Top);
                    Vector2 SlopeDir = new Vector2(objBounds.Right, objBounds.Bottom - 32) - P1;
                    SlopeDir.Normalize();
                    float gravity = Physics.Physics.CalcAcceleration(Physics.Physics.GravityForce2D(Mass), Mass).Y;
                    Vector2 gravvel = SlopeDir * gravity * (0.016f);
                    Vector2 proj = P1 + Vector2.Dot((newPos - P1), SlopeDir) * SlopeDir;
                    float distance = (proj - newPos).Length();
                    bool changed = false;
                    if (newPos.Y > proj.Y) //Straight Up
                    {
                        newPos = proj - new Vector2(0, BoundingSphere.Radius);
                        if (newVelocity.X < 0)
                            newVelocity = SlopeDir * newVelocity.Length() * -0.9f + gravvel;
                        else
                            newVelocity = SlopeDir * newVelocity.Length() * 1f + gravvel;
                        changed = true;
                    }
                    else if (distance < BoundingSphere.Radius)
                    {
                        newPos += (BoundingSphere.Radius - distance) * Vector2.Normalize(newPos - proj);

                        if (newVelocity.X < 0)
                            newVelocity = SlopeDir * newVelocity.Length() * -0.9f + gravvel;
                        else
                            newVelocity = SlopeDir * newVelocity.Length() * 1f + gravvel;
                        changed = true;
                    }
                    if (changed)
                    {
                        if (newVelocity.X == 0)
                            Console.WriteLine("Fuck!");
                        onSlope = true; slopeDirection = SlopeDir;
                        this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                        obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                        return;
                    }
                }

                // Each side test is a sweep test: the gap before the move is zero or more and the
                // gap after it is negative. A grounded object resolves vertical sides first. An
                // airborne one resolves horizontal sides first.
                if (onGround)
                {
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_DOWN) && ContainsCollisionType(StaticCollisionTypes.CT_UP))
                    {
                        {
                            // Example: block top at Y = 100, current bottom at 98, new bottom at
                            // 104. currDist is 2 and newDist is -4, so newPos and newBounds move
                            // up 4 and the object rests exactly on Y = 100.
                            int newDist = objBounds.Y - (newBounds.Y + newBounds.Height);
                            int currDist = objBounds.Y - (currBounds.Y + currBounds.Height);

                            if (currDist >= 0 && newDist < 0)
                            {
                                // We will hit the top surface of the block
                                newVelocity.Y = 0;
                                newPos.Y = newPos.Y + newDist;
                                newBounds.Y = newBounds.Y + newDist;

                                // Flag that we are now on the ground.
                                onGround = true;
                                // Returns only when the corrected bounds no longer overlap the
                                // block. Otherwise the following tests run on the corrected
                                // newBounds, so a second axis can be resolved in the same call.
                                if (!newBounds.Intersects(objBounds))
                                {
                                    this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                    obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                    return;
                                }
                            }
                        }
                    }
                    // Mirror of the landing test for the block's lower surface. Vertical velocity
                    // is zeroed but onGround is left unchanged.
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_UP) && ContainsCollisionType(StaticCollisionTypes.CT_DOWN))
                    {
                        int newDist = newBounds.Y - (objBounds.Y + objBounds.Height);
                        int currDist = currBounds.Y - (objBounds.Y + objBounds.Height);

                        if (currDist >= 0 && newDist < 0)
                        {
                            // We will hit the bottom surface of the block
                            newVelocity.Y = 0;
                            newPos.Y = newPos.Y - newDist;
                            newBounds.Y = newBounds.Y - newDist;
                            if (!newBounds.Intersects(objBounds))
                            {
                                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                return;
                            }
                        }

                    }
                    // Sweep test against the block's left edge. Horizontal velocity is zeroed and
                    // the object is moved back by the overlap.
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_RIGHT) && ContainsCollisionType(StaticCollisionTypes.CT_LEFT))
                    {
                        int newX = objBounds.X - (newBounds.X + newBounds.Width);
                        int currX = objBounds.X - (currBounds.X + currBounds.Width);
                        if (currX >= 0 && newX < 0)
                        {
                            // We will hit the left side of the block
                            newVelocity.X = 0;
                            newPos.X = newPos.X + newX;
                            newBounds.X = newBounds.X + newX;
                            if (!newBounds.Intersects(objBounds))
                            {
                                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    // Sweep test against the block's right edge. The overlap is subtracted from
                    // newPos and newBounds.
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_LEFT) && ContainsCollisionType(StaticCollisionTypes.CT_RIGHT))
                    {
                        int newX = newBounds.X - (objBounds.X + objBounds.Width);
                        int currX = currBounds.X - (objBounds.X + objBounds.Width);
                        if (currX >= 0 && newX < 0)
                        {
                            // We will hit the right side of the block
                            newVelocity.X = 0;
                            newPos.X = newPos.X - newX;
                            newBounds.X = newBounds.X - newX;
                            if (!newBounds.Intersects(objBounds))
                            {
                                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Same four tests as the grounded branch, but horizontal sides come before
                    // vertical ones.
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_RIGHT) && ContainsCollisionType(StaticCollisionTypes.CT_LEFT))
                    {
                        int newX = objBounds.X - (newBounds.X + newBounds.Width);
                        int currX = objBounds.X - (currBounds.X + currBounds.Width);
                        if (currX >= 0 && newX < 0)
                        {
                            // We will hit the left side of the block
                            newVelocity.X = 0;
                            newPos.X = newPos.X + newX;
                            newBounds.X = newBounds.X + newX;
                            if (!newBounds.Intersects(objBounds))
                            {
                                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                return;
                            }
                        }
                    }
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_LEFT) && ContainsCollisionType(StaticCollisionTypes.CT_RIGHT))
                    {
                        int newX = newBounds.X - (objBounds.X + objBounds.Width);
                        int currX = currBounds.X - (objBounds.X + objBounds.Width);
                        if (currX >= 0 && newX < 0)
                        {
                            // We will hit the right side of the block
                            newVelocity.X = 0;
                            newPos.X = newPos.X - newX;
                            newBounds.X = newBounds.X - newX;
                            if (!newBounds.Intersects(objBounds))
                            {
                                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                return;
                            }
                        }
                    }

                    // Landing from the air: the only branch here that sets onGround, and it is
                    // checked after the horizontal sides.
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_DOWN) && ContainsCollisionType(StaticCollisionTypes.CT_UP))
                    {
                        {
                            int newDist = objBounds.Y - (newBounds.Y + newBounds.Height);
                            int currDist = objBounds.Y - (currBounds.Y + currBounds.Height);

                            if (currDist >= 0 && newDist < 0)
                            {
                                // We will hit the top surface of the block
                                newVelocity.Y = 0;
                                newPos.Y = newPos.Y + newDist;
                                newBounds.Y = newBounds.Y + newDist;

                                // Flag that we are now on the ground.
                                onGround = true;
                                if (!newBounds.Intersects(objBounds))
                                {
                                    this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                    obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                    return;
                                }
                            }
                        }
                    }
                    if (obj.ContainsCollisionType(StaticCollisionTypes.CT_UP) && ContainsCollisionType(StaticCollisionTypes.CT_DOWN))
                    {
                        int newDist = newBounds.Y - (objBounds.Y + objBounds.Height);
                        int currDist = currBounds.Y - (objBounds.Y + objBounds.Height);

                        if (currDist >= 0 && newDist < 0)
                        {
                            // We will hit the bottom surface of the block
                            newVelocity.Y = 0;
                            newPos.Y = newPos.Y - newDist;
                            newBounds.Y = newBounds.Y - newDist;
                            if (!newBounds.Intersects(objBounds))
                            {
                                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                                return;
                            }
                        }

                    }
                }
                // Reached when a world object was hit but no test fully separated the two. Both
                // objects are still notified, with whatever partial corrections were made.
                this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
                obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
                return;
            }
            // Notification for objects without the world flag. No correction is applied to the new
            // position or velocity.
            this.OnCollide(obj, Velocity, newVelocity, obj.Velocity, obj.Velocity);
            obj.OnCollide(this, obj.Velocity, obj.Velocity, Velocity, newVelocity);
        }

        /// <summary>
        /// Restores only the position. Moved and the transformed bounds catch up at the next
        /// EndUpdate.
        /// </summary>
        public virtual void Reset()
        {
            Position = OriginalPosition;
        }
    }
}

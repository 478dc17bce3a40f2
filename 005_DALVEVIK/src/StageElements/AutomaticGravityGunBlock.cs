/*
 * A pickup that falls under gravity, collides through the sweep-and-prune system, and, when the
 * cat touches it, switches the cat to the automatic weapon for Duration seconds. The constructor
 * registers each instance by id and name in static tables. Load then adds its collision rectangle
 * and enables update and draw, and Register subscribes it to the basic draw and update managers.
 * Each Update counts Life down, integrates gravity, lets the collision pass adjust position and
 * speed, and calls Break once life runs out or after a pickup.
 */
using System.Collections.Generic;
using DALVEVIK.Objects;
using DALVEVIK.Session;
using DeRail_2D;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework;
using Sprites;
using Sprites.Objects;
using DALVEVIK.Interfaces;
using DeRail_2D.Components;
using Microsoft.Xna.Framework.Input;
using System;
using DeRail_2D.Components.Content;
using Microsoft.Xna.Framework.Graphics;
using DALVEVIK.Settings;

namespace DALVEVIK.StageElements
{
    class AutomaticGravityGunBlock : AnimatedObject
    {
        /// <summary>
        /// Shared by all instances until Clear. The constructor throws on a repeated id or name,
        /// since Dictionary.Add rejects duplicate keys.
        /// </summary>
        private static Dictionary<int, AutomaticGravityGunBlock> PowerUps = new Dictionary<int, AutomaticGravityGunBlock>(20);
        private static Dictionary<string, int> PowerUpIdByName = new Dictionary<string, int>();
        public int Id = -1;

        public bool CollisionEnabled = true;
        public bool UpdateEnabled;
        public bool DrawEnabled = false;

        protected int sapindex = -1;
        protected SAPRectangle SapRectangle;

        /// <summary>
        /// Set by the collision callback, so the block breaks at the end of Update, after the
        /// collision pass, rather than inside it.
        /// </summary>
        private bool DestroyAtEndofUpdate = false;

        private float _duration;
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        private float _life;
        public float Life
        {
            get { return _life; }
            set { _life = value; }
        }

        public static void Clear()
        {
            PowerUps.Clear();
            PowerUpIdByName.Clear();
        }

        public static AutomaticGravityGunBlock Get(int Id)
        {
            if (PowerUps.ContainsKey(Id))
            {
                return PowerUps[Id];
            }
            else
            {
                return null;
            }
        }

        public static int GetId(string name)
        {
            if (PowerUpIdByName.ContainsKey(name))
            {
                return PowerUpIdByName[name];
            }
            else
            {
                return -1;
            }
        }

        public AutomaticGravityGunBlock(Vector2 position, Sprite sprite, int id, string name)
            : base(position, sprite, "Idle")
        {
            // Set the ID, store the power-up
            Id = id;
            PowerUps.Add(Id, this);
            PowerUpIdByName.Add(name, Id);
            // A 32x32 bounding box. The SAP rectangle below is built at its centre.
            BoundingRectangle = new Rectangle(0, 0, 32, 32);
            TransformedBoundingRectangle = this.CalculateTransformedBoundingRectangle(position);
            //Doing the collision detection stuff
            SapRectangle = new SAPRectangle(new Vector2(TransformedBoundingRectangle.Center.X, TransformedBoundingRectangle.Center.Y), 16, 16);
            SapRectangle.Type = typeof(AutomaticGravityGunBlock);
            SapRectangle.justCollided += new SAPRectangle.collided(SapOnCollide);
            SapRectangle.Collidable = Collidable.NONE;
            SapRectangle.CollideWithEverything = true;
            SapRectangle.Static = false;
            SapRectangle.Friction = 1;
            SapRectangle.Bounce = 0;
            SapRectangle.Owner = this;
            // Pickups do not collide with each other or with enemies.
            SapRectangle.ignoreCollitionTypes.Add(typeof(AutomaticGravityGunBlock));
            SapRectangle.ignoreCollitionTypes.Add(typeof(DALVEVIK.Enemies.EnemyBase));

        }
        public void Load(float Life, float Duration)
        {
            // This is not done in the constructor, so a constructed block takes no part in
            // collision until Load. The returned index is kept so Break can remove the line.
            sapindex = CollitionDetSAP.addLine(SapRectangle);
            DrawEnabled = true;
            UpdateEnabled = true;
            DestroyAtEndofUpdate = false;
            this.Life = Life;
            this.Duration = Duration;
        }
        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            DeRail_2D.Components.GameStates.GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            DeRail_2D.Components.GameStates.GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            this.UpdateNode();
        }
        //Collision with the cat
        public void SapOnCollide(SAPRectangle rec, Vector2 movement, Vector2 othersmov)
        {
            if (rec.Owner is Cat)
            {
                // Several contacts can arrive before Update breaks the block. The flag makes the
                // weapon switch and the sound happen only once.
                if(DestroyAtEndofUpdate != true)
                {
                    Cat.Current.changeToAutomaticWeapon(Duration);
                    SoundManager.PlayCue("PowerUp", this);
                }
                DestroyAtEndofUpdate = true;
            }
        }
        public override void Update(float deltaTime)
        {
            if (!UpdateEnabled) return;

            Life -= deltaTime;
            // When life runs out the block breaks before any physics, so it does not move on that
            // frame.
            if (Life < 0)
            {
                Break();
                return;
            }

            base.Update(deltaTime);
            //physics
            Vector2 newPos = Position;
            Vector2 newVelocity = Velocity;
            Vector2 acceleration = Vector2.Zero;
            Vector2 newForce = Vector2.Zero;

            this.ApplyPhysics(ref newForce);
            Vector2 gravForce = Physics.GravityForce2D(Mass);
            newForce += gravForce;
            acceleration = Physics.CalcAcceleration(newForce, Mass);
            // Only the vertical velocity goes through the acceleration step. The horizontal speed
            // is carried over unchanged and added back on the next line.
            newVelocity = Physics.CalcVelocity(new Vector2(0, Velocity.Y), acceleration);
            newVelocity.X = newVelocity.X + Velocity.X;
            // Position advances by velocity times deltaTime. For example, velocity (0, 200) over
            // 0.016 s moves Y by 3.2.
            newPos = newPos + newVelocity * deltaTime;

            //do the collition and position alterations
            Vector2 oldpos = Position;
            Position = newPos;
                
            SapRectangle.Center = Position;
            SapRectangle.Oldpos = oldpos;
            SapRectangle.speed = newVelocity;

            // The collision pass may move the rectangle and change its speed. The results are
            // copied back so the object follows the resolved position.
            CollitionDetSAP.collide(ref SapRectangle);
            // Take the position and velocity back from the collision rectangle
            Position = SapRectangle.Center;
            Velocity = SapRectangle.speed;

            this.UpdateNode();
            if (DestroyAtEndofUpdate)
            {
                Break();
            }
        }

        public override void Draw(float deltaTime)
        {
            if (DrawEnabled)
            {
                // Shifted up 16 only for the draw and restored afterwards, so physics and
                // collision keep the unshifted position.
                Position -= new Vector2(0, 16);
                base.Draw(deltaTime);
                Position += new Vector2(0, 16);
            }
        }

        /// <summary>
        /// Removal from the collision system is guarded by sapindex, so later calls skip it. Here
        /// only drawing and collision are turned off; UpdateEnabled is left as it is.
        /// </summary>
        public void Break()
        {
            this.CollisionEnabled = false;
            SapRectangle.Collidable = Collidable.ALL;
            collisionTypes.Clear();
            if (sapindex >= 0)
            {
                CollitionDetSAP.removeLine(sapindex);
                sapindex = -1;
            }
            DrawEnabled = false;
        }
    }
}

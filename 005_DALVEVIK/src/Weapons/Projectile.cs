/*
 * Pooled bullets: each Projectile is created idle by its owning WeaponBase, brought to life by
 * Fire, moved each frame in UpdateLogic through the SAP collision solver, and switched off again
 * by its timer, by leaving the view or by a hit. Hits arrive through the collided callback, which
 * the solver calls from inside UpdateLogic. The callback damages and pushes enemies and may set
 * DoDeactivate. That flag is acted on at the start of the next update, where explosion effects are
 * also spawned. Collide and OnCollide handle a second collision path from the object framework.
 * The owner's hitSoundtimer is shared by all of its bullets, so the hit sound is throttled per
 * weapon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sprites.Objects;
using Sprites;
using DeRail_2D.Components.Objects;
using DALVEVIK.Objects;
using DeRailInput;
using DALVEVIK.Enemies;
using Microsoft.Xna.Framework.Input;
using DALVEVIK.StageElements;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DALVEVIK.Settings;
using DeRail_2D;
using DeRail_2D.Components.GameStates;
using DALVEVIK.ParticleSystems;
using DeRail_2D.Components.Sound;

namespace DALVEVIK.Weapons
{
    public class Projectile : AnimatedObject
    {
        //Name to be used with particles, sprites, sounds, etc
        private string Name = "";
        /// <summary>
        /// Read and written by collided to throttle the hit sound across all bullets of this
        /// weapon.
        /// </summary>
        public WeaponBase owner;
        //An indicator if the bullet is affected by gravity or not
        public bool AffectedByGravity;
        /// <summary>
        /// When true, every collision also pushes all enemies close to the bullet, not just the one
        /// that was touched.
        /// </summary>
        public bool IsGravityBullet = true;
        public bool Timed;
        public bool Active;
        /// <summary>
        /// Set from collision callbacks and handled at the top of the next UpdateLogic, where the
        /// bullet is switched off.
        /// </summary>
        public bool DoDeactivate;

        //Attraction and Reverse Gravity settings
        public float Radius=25000;
        /// <summary>
        /// Multiplied component-wise with the unit velocity of the bullet to give the push on an
        /// enemy.
        /// </summary>
        public Vector2 Force = new Vector2(200, 400);
        /// <summary>
        /// Added to the push whatever the flight direction; the default points up, since it has a
        /// negative Y.
        /// </summary>
        public Vector2 IgnoreDirectionForce = new Vector2(0, -150);
        private bool _bouncing=false;
        /// <summary>
        /// Keeps the collision box's Bounce factor in step with this flag, 1 or 0. The constructor
        /// sets Bounce to 1 directly, so a bullet built without settings bounces while Bouncing
        /// still reads false.
        /// </summary>
        public bool Bouncing
        {
            get
            {
                return _bouncing;
            }
            set
            {
                _bouncing = value;
                if (value)
                {
                    this._collitionBox.Bounce = 1;
                }
                else
                {
                    this._collitionBox.Bounce = 0;
                }
            }
        }
        //The lvl of force added forexample to the giant.
        public int ForceLevel;
        //Projecites can push more than one enemy.
        public bool OneEnemyHit=true;
        public bool DestroyAtContactWithEnemy;
        /// <summary>
        /// True until the first active update has finished, and set true again on every deferred
        /// deactivation.
        /// </summary>
        public bool firstFrame=true;
        //Damage
        public float Damage = 1;
        //The collitionbox.
        private StageElements.SAPRectangle _collitionBox;

        /// <summary>
        /// Lifetime handed to each Fire, in the same units as deltaTime. Setting it while the
        /// bullet is in flight only changes originalTime, so the new value takes effect at the next
        /// Fire.
        /// </summary>
        public float Time
        {
            get
            {
                return originalTime;
            }
            set
            {
                if (!this.Active)
                {
                    timeLeft = value;
                }
                originalTime = value;
                
            }
        }

        public float TimeLeft
        {
            get
            {
                return timeLeft;
            }
        }

        /// <summary>
        /// Bouncing goes through its property, so the collision box's bounce is updated too. Time
        /// also sets timeLeft here because a new bullet is still inactive.
        /// </summary>
        public void SetSettings(DALVEVIK.Settings.WeaponSettings settings)
        {
            //Copying to self variables.
            this.AffectedByGravity = settings.AffectedByGravity;
            this.IsGravityBullet = settings.GravityWeapon;
            this.Radius = settings.Radius;
            this.Force = settings.Force;
            this.IgnoreDirectionForce = settings.IgnoreDirectionForce;
            this.ForceLevel = settings.ForceLevel;
            this.Bouncing = settings.Bouncing;
            this.Time = settings.BulletTime;
            this.Timed = settings.TimedBullet;
            this.Mass = settings.Mass;
            this.Damage = settings.Damage;
            this.Name = settings.Name;
            this.OneEnemyHit = settings.OneEnemyHit;
        }


        /// <summary>
        /// Both start at float.MinValue. A bullet whose Time is never set therefore always has a
        /// negative timeLeft: if Timed, it switches off on its first update, and any OnCollide
        /// marks it for deactivation.
        /// </summary>
        protected float timeLeft = float.MinValue, originalTime = float.MinValue;
        public StageElements.SAPRectangle CollitionBox
        {
            get { return this._collitionBox; }
            set { this._collitionBox = value; }
        }

        public Projectile(Sprite sprite, String animation, Rectangle boundingRectangle, DALVEVIK.Settings.WeaponSettings settings, WeaponBase owner)
            : base(Vector2.Zero, sprite, animation)
        {
            this.owner = owner;
            // The box is centred on the rectangle's centre, with half-extents from integer
            // halving. A 15x8 rectangle at the origin gives centre (7,4) and half-sizes 7 and 4.
            this._collitionBox = new SAPRectangle(new Vector2(boundingRectangle.Center.X, boundingRectangle.Center.Y), boundingRectangle.Width / 2, boundingRectangle.Height / 2);
            this._collitionBox.Type = typeof(Projectile);

            // The SAP solver skips contacts with these types, so bullets pass through the player,
            // climbable blocks, gravity-gun blocks and each other.
            this._collitionBox.ignoreCollitionTypes.Add(typeof(Cat));
            this._collitionBox.ignoreCollitionTypes.Add(typeof(ClimbableBlock));
            this._collitionBox.ignoreCollitionTypes.Add(typeof(Projectile));
            this._collitionBox.ignoreCollitionTypes.Add(typeof(AutomaticGravityGunBlock));
            this._collitionBox.Bounce = 1;
            this._collitionBox.Friction=1;
            // Called by CollitionDetSAP.collide while UpdateLogic is resolving the move.
            this._collitionBox.justCollided += new SAPRectangle.collided(collided);

            if (settings != null)
            {
                SetSettings(settings);
            }
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            //Only register to draw and update once, all weapons and bullets are registered.
            //To other managers in common in the weaponbase since weaponbase is a base class
            GameState.Current.GetDrawManager("FrontLayer").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);

            // Refreshes this.Node, which collided later uses to query for nearby objects.
            this.UpdateNode();
        }
        /// <summary>
        /// Moves the bullet with gravity and collision
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void UpdateLogic(float deltaTime)
        {
            // MegaBlaster and Grenade spawn an explosion and a shockwave where the bullet stopped.
            // Other names, including BouncingGrenade, just switch off.
            if (DoDeactivate)
            {
                this.Active = false;
                this.DoDeactivate = false;
                this.firstFrame = true;
                if (Name.Equals("MegaBlaster"))
                {
                    MegaExplosion.AddInstance(Position, 0.1f, false);
                    MegaShockwave.AddInstance(Position, 1f, true);
                }
                if (Name.Equals("Grenade"))
                {
                    BouncingExplosion.AddInstance(Position, 0.1f, false);
                    BouncingShockwave.AddInstance(Position, 1f, true);
                }
            }
            //In case the bullet should only be active for a certain duration
            //Drawing isn't done if not active
            if (Timed)
            {
                // Only timed bullets count down. Once below zero the bullet is switched off and
                // returns before it moves.
                timeLeft -= deltaTime;
                if (timeLeft < 0)
                {
                    this.Active = false;
                }
            }
            if (!this.Active)
            {
                return;
            }

            // A rectangle inside the view also intersects it, so this switches the bullet off once
            // it no longer overlaps the view at all. It still moves for the rest of this frame.
            if (!DeRailGame.Instance.ViewPort.View.Contains(this.TransformedBoundingRectangle)
                && !DeRailGame.Instance.ViewPort.View.Intersects(this.TransformedBoundingRectangle))
            {
                this.Active = false;
            }
            //Add gravity
            if (AffectedByGravity)
            {
                this.Velocity += new Vector2(0, Physics.gravity*Mass) * deltaTime;
            }

            Vector2 newPos = this.Position;
            
            newPos += this.Velocity * deltaTime;
            onGround = false;

            // The solver needs the target centre, the previous position and the speed. It may
            // change both and fire collided, and the results are copied back afterwards, so this
            // order matters.
            _collitionBox.Center = newPos;
            _collitionBox.CollideWithEverything = true;
            _collitionBox.Oldpos = this.Position;
            _collitionBox.speed = this.Velocity;

            _collitionBox.Static = false;
            CollitionDetSAP.collide(ref this._collitionBox);
            this.Velocity = _collitionBox.speed;
            this.Position = _collitionBox.Center;

            this.UpdateNode();

            if (firstFrame)
            {
                firstFrame = false;
            }
            return;
        }

        public virtual void collided(SAPRectangle collider, Vector2 movement, Vector2 othersmov)
        {
            // Reset on every contact, so that only a BouncingGrenade touching an enemy keeps its
            // speed frozen.
            _collitionBox.DoNotChangeSpeedAtCollition = false;
            bool hit = false;
            if (collider.Type == typeof(EnemyBase))
            {

                if (Name.Equals("BouncingGrenade"))
                {
                    //This causes the grenade to "stick" on the enemy
                    _collitionBox.Center -= movement;
                    _collitionBox.DoNotChangeSpeedAtCollition = true;

                }
                else if (Name.Equals("Grenade"))
                {
                    //Different sound for just the granade
                    SoundManager.PlayCue("GrenadeImpact_1", this);
                }
                // Single-hit bullets end on their first enemy, while others fly on after pushing
                // it.
                if (OneEnemyHit)
                {
                    DoDeactivate = true;

                }
            }
            else if ((OneEnemyHit && _bouncing))
            {
                // A single-hit bouncing bullet that touches anything but an enemy just bounces: no
                // damage, no push, no sound.
                return;
            }
            // Non-bouncing bullets end on any contact that gets this far.
            if (!Bouncing)
            {
                DoDeactivate = true;
            }
            // The enemy is taken from the box's Owner, separately from the Type check above.
            EnemyBase enemy = collider.Owner as EnemyBase;
            if (enemy != null)
            {
                enemy.TakeDamage(this.Damage, Name);
                enemy.HasControl = false;
                // With a flight direction of (1,0), Force (200,400) and IgnoreDirectionForce
                // (0,-150), the push is (200,0)+(0,-150) = (200,-150). It is then scaled by the
                // enemy's adjustment for ForceLevel.
                enemy.ExternalForces = Vector2.Normalize(Velocity)*Force + IgnoreDirectionForce;
            
                // A ForceLevel past the end of the array takes its last entry.
                enemy.ExternalForces *= enemy.ForceAdjustment[(int)MathHelper.Clamp(ForceLevel, 0, enemy.ForceAdjustment.Count() - 1)];

                if (!enemy.FadeOut)
                {
                    hit = true;
                }
            }
            //attract and magnetize bullet.
            if (IsGravityBullet)
            {
                if (Name.Equals("MegaBlaster"))
                {
                    SoundManager.PlayCue("MegaBlasterImpact", this);
                }
                List<TreeNode> nodes = new List<TreeNode>();
                // explosionrec is relative, so it is shifted onto the bullet: at position
                // (300,100) it covers x 220..380 and y 20..180.
                Rectangle transformedExpRec = explosionrec;
                transformedExpRec.X += (int)Position.X;
                transformedExpRec.Y += (int)Position.Y;

                this.Node.GetIntersecting(ref transformedExpRec, ref transformedExpRec, ref nodes, true);

                for (int j = 0; j < nodes.Count; j++)
                {
                    foreach (DeRailObject enemyObj in nodes[j].Objects)
                    {
                        Vector2 distance = enemyObj.Position - Position;                     
                        // Radius is compared with the squared distance, so the default 25000 means
                        // a reach of about 158 units.
                        if (distance.LengthSquared() > Radius)
                        {
                            continue;
                        }
                        EnemyBase nearbyEnemy = enemyObj as EnemyBase;
                        if (nearbyEnemy != null)
                        {
                            nearbyEnemy.HasControl = false;
                            nearbyEnemy.ExternalForces = Vector2.Normalize(Velocity) * Force + IgnoreDirectionForce;
                            nearbyEnemy.ExternalForces *= nearbyEnemy.ForceAdjustment[(int)MathHelper.Clamp(ForceLevel, 
                                                                     0, nearbyEnemy.ForceAdjustment.Count() - 1)];
                            // Zero damage, but the weapon name is still passed along with the
                            // call.
                            nearbyEnemy.TakeDamage(0, Name);

                            // Only when ForceLevel is positive does a granny enemy that is not
                            // dying switch to the spinning animation.
                            if (ForceLevel > 0 && nearbyEnemy.Sprite.Name.Equals("granny_base") && !nearbyEnemy.Dying())
                            {
                                nearbyEnemy.Animation = "DollSpin";
                            }

                            if (!nearbyEnemy.FadeOut)
                            {
                                hit = true;
                            }
                        }
                    }

                }
            }
            //if we havn't hit recently we can play a "hitsound" without playing it to much.
            if (hit && owner.hitSoundtimer <= 0)
            {

                // With hitSoundTime 0.1, hits from any bullet of one weapon play this cue at most
                // once per 0.1 time units.
                SoundManager.PlayCue("GrannyHit", GameState.Current, false, true);
                owner.hitSoundtimer = owner.hitSoundTime;
            }
        }
        /// <summary>
        /// Shared by all bullets, and relative to the bullet's position: a 160x160 square centred
        /// on it.
        /// </summary>
        static Rectangle explosionrec = new Rectangle(-80, -80, 160, 160);
        public override void Collide(DeRailObject obj, ref Vector2 newPos, ref Vector2 newVelocity, Rectangle currBounds, ref Rectangle newBounds, Rectangle objBounds)
        {
            // Inactive bullets, other projectiles, weapons and the aim take no part in this path.
            if (!this.Active || (obj as Projectile) != null || (obj as WeaponBase) != null || (obj as Aim) != null)
            { return; }
            bool addedSolidSides = false;
            // While time remains, a world object is treated as solid from all four sides for this
            // single call. collisionTypes is cleared afterwards, which leaves it empty rather than
            // restoring it.
            if (timeLeft > 0 && (obj as WorldObject) != null)
            {
                addedSolidSides = true;
                this.collisionTypes.Add(StaticCollisionTypes.CT_UP);
                this.collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
                this.collisionTypes.Add(StaticCollisionTypes.CT_LEFT);
                this.collisionTypes.Add(StaticCollisionTypes.CT_RIGHT);
            }

            base.Collide(obj, ref newPos, ref newVelocity, currBounds, ref newBounds, objBounds);

            if (addedSolidSides)
            {
                this.collisionTypes.Clear();
            }
        }
        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Contact after the timer has run out ends the bullet at the next update.
            if (this.timeLeft < 0)
            {
                this.DoDeactivate = true;
            }
            if (obj as EnemyBase != null)
            {
                ((EnemyBase)obj).TakeDamage(Damage);
            }

            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }
        public override void Draw(float deltaTime)
        {
            // Idle pooled bullets stay subscribed, so this keeps them invisible.
            if (this.Active)
            {
                base.Draw(deltaTime);
            }
        }

        /// <summary>
        /// Fires a bullet on the owners position with a given velocity and a given time to live
        /// </summary>
        /// <param name="position"></param>
        /// <param name="velocity"></param>
        public void Fire(Vector2 position, Vector2 velocity)
        {
            // Reuses a pooled bullet: sets its motion, moves its bounds and collision box to the
            // start point, and restarts timeLeft from originalTime.
            this.Velocity = velocity;
            this.Position = position;
            this.TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(position);
            _collitionBox.Center = position;
            this.Active = true;
            this.timeLeft = originalTime;
        }
    }
}

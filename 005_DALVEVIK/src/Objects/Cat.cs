/*
 * Controls the player cat. Each update it turns directional input into velocity, applies gravity
 * unless climbing, then hands its collision box to the SAP collision detector and copies the
 * resolved position and speed back. The constructor creates the cat's Aim and loads speed,
 * invincibility and freeze times from a params file; Register then adds that Aim to the object
 * manager. Damage lowers health, grants timed invincibility and briefly freezes the game state. At
 * zero health it instead sets game over, freezes, fades out and starts the death animation.
 * changeToAutomaticWeapon swaps the right-shoulder gun for a timed variant whose indicator blinks
 * as the time runs out.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components;
using Sprites;
using Sprites.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Physics;
using DeRailInput;
using DALVEVIK.StageElements;
using DALVEVIK.Weapons;
using DALVEVIK.Settings;
using DeRail_2D.Utils.Settings;
using DALVEVIK.ParticleSystems;
using DeRail_2D.Components.Sound;

namespace DALVEVIK.Objects
{
    public class Cat : AnimatedObject
    {
        public float Speed { get; set; }
        /// <summary>
        /// CanClimb is recomputed each update by the ladder checks; Climbing is the state that
        /// switches gravity off.
        /// </summary>
        public bool CanClimb = false, Climbing = false;
        private bool _automatic;
        public static Cat Current;

        private float MaxSpeed = 500f;

        /// <summary>
        /// True while the right-shoulder weapon is the automatic variant; it stops both swap
        /// methods from swapping twice.
        /// </summary>
        public bool Automatic
        {
            get { return _automatic; }
            set { _automatic = value; }
        }

        /// <summary>
        /// Remaining seconds of automatic fire; each changeToAutomaticWeapon call adds its Duration
        /// instead of resetting it.
        /// </summary>
        private float rapidFireTime = 0;
        /// <summary>
        /// When false, input handling is skipped, but gravity and collision still run.
        /// </summary>
        public bool update = true;
        /// <summary>
        /// flickCounter cycles through 0..3, so flickDraw is true on one update in four.
        /// </summary>
        private int counterFlickering = 4;
        private int flickCounter;
        public bool flickDraw { get { return flickCounter == 0; } }
        protected float autoflickertime = 0;
        /// <summary>
        /// Set on a swap to automatic, cleared on return to standard, and toggled to blink during
        /// the last five seconds of automatic fire.
        /// </summary>
        protected bool autotexton = false;

        public bool AutoText { get { return autotexton; } }

        SAPRectangle _collitionBox;
        public SAPRectangle CollitionBox { get { return _collitionBox; } }

        /// <summary>
        /// Starts at 9 and is not read from the params file; the two times below are overwritten by
        /// it in the constructor.
        /// </summary>
        float Health = 9;
        float invincibleTime = 5;
        float freezeTime = 0.2f;
        Aim aim;
        public Aim Aim { get { return aim; } }

        /// <summary>
        /// Counts down in seconds; damage returns early while it is above zero.
        /// </summary>
        float invincibleTimer = 0;

        /// <summary>
        /// Position from the last step with zero vertical velocity; it is used to decide when the
        /// cat has left the ground.
        /// </summary>
        private Vector2 floorpos = Vector2.Zero;

        private Vector2 originalPos;
        List<WeaponBase> weapons = new List<WeaponBase>();

        public override void UnRegister()
        {
            _collitionBox = null;
            aim.UnRegister();
            weapons.Clear();
            base.UnRegister();
        }

        public void addWeapon(WeaponBase weapon)
        {
            weapons.Add(weapon);
        }

        public void removeWeapon(WeaponBase weapon)
        {
            weapons.Remove(weapon);
        }
        int index;

        public Cat()
            : base(new Vector2(340, 500), SpriteManager.Instance.GetSprite("CatDamage"), "Idle")
        {
            Current = this;
            // Current is set first because Aim reads Cat.Current when it updates and draws.
            aim = new Aim(this);
            this.originalPos = new Vector2(640, 500);
            this.Mass = 10f;
            _collitionBox = new SAPRectangle(Position, 24, 38);
            _collitionBox.Collidable = CollitionTypes.SOLID;
            _collitionBox.Friction = 1f;
            _collitionBox.Type = typeof(Cat);
            _collitionBox.ignoreCollitionTypes.Add(typeof(Enemies.EnemyBase));
            _collitionBox.ignoreCollitionTypes.Add(typeof(Cat));
            _collitionBox.ignoreCollitionTypes.Add(typeof(StageElements.AutomaticGravityGunBlock));
            _collitionBox.Owner = this;
            _collitionBox.justCollided += new SAPRectangle.collided(_collitionBox_justCollided);
            _collitionBox.Static = false;
            index = CollitionDetSAP.addLine(_collitionBox);
            Sprite.Offset = new Vector2(45, 33);

            // Read again on every construction, unlike Aim's cached params.
            CatParams catParams = (CatParams)ObjectAnalyzer.FillObjectWithSettings(typeof(CatParams), "Content/Params/cat.txt");
            this.Speed = catParams.Speed;
            this.invincibleTime = catParams.invincibleTime;
            this.freezeTime = catParams.freezingTime;
        }
        /// <summary>
        /// Set by the collided callback during the ladder check to skip this step's solid collision
        /// pass.
        /// </summary>
        bool notCollide = false;
        private float vely;
        void _collitionBox_justCollided(SAPRectangle collider, Vector2 movement, Vector2 othersmov)
        {
            // The box keeps its speed through a collision by default; only world objects and
            // breakable blocks switch this back so they can change it.
            _collitionBox.DoNotChangeSpeedAtCollition = true;
            if (collider.Type == typeof(ClimbableBlock))
            {
                CanClimb = true;
                // The condition reduces to Down held with the ladder top within 48 pixels of the
                // cat's centre Y; then the solid collision pass is skipped for this step.
                if ((this.Climbing || InputHelper.Instance.IsDown() || InputHelper.Instance.IsUp()) && (Math.Abs(Math.Abs(collider.Top) - Math.Abs(_collitionBox.Center.Y)) <= 48 && InputHelper.Instance.IsDown()))
                {
                    notCollide = true;
                }
            }
            else
            {
                // While climbing down without Up, touching any non-ladder box whose absolute
                // Bottom exceeds the cat's ends the climb.
                if (this.Climbing && InputHelper.Instance.IsDown() && Math.Abs(collider.Bottom) > Math.Abs(_collitionBox.Bottom) && !InputHelper.Instance.IsUp())
                {
                    Climbing = false;
                }
            }
            if (collider.Type == typeof(WorldObject) || collider.Type == typeof(BreakableBlock))
            {
                _collitionBox.DoNotChangeSpeedAtCollition = false;
            }
            if (collider.Type == typeof(Enemies.EnemyBase))
            {
                ((Cat)collider.Owner).damage(1);
            }
        }
        public override void Register(ObjectManager objectmanager)
        {
            // The Aim is registered through the same manager, where it subscribes itself to the
            // basic draw and update managers.
            base.Register(objectmanager);
            ObjectManager.RegisterObject(aim);
        }

        public float GetHealth()
        {
            return Health;
        }

        /// <summary>
        /// Each call adds Duration and restarts the blink. If already automatic, only the timer
        /// changes; otherwise the first RightShoulder weapon is replaced by one built with
        /// AGravityGun settings. With no such weapon, Automatic stays false and the timer is never
        /// counted down.
        /// </summary>
        public void changeToAutomaticWeapon(float Duration)
        {
            autotexton = true;
            autoflickertime = 0;
            rapidFireTime += Duration;
            if (Automatic) return;
            for (int i = 0; i < weapons.Count; i++)
            {
                if (weapons[i].FireButton == Buttons.RightShoulder)
                {
                    this.Automatic = true;
                    ObjectManager.RemoveObject(weapons[i]);
                    removeWeapon(weapons[i]);
                    WeaponBase.resetCurrentActive();
                    Sprite bulletSprite = SpriteManager.Instance.GetSprite("GravityBullet");
                    Rectangle bulletBounds = new Rectangle(-25, -25, 50, 50);
                    WeaponBase weapon = new WeaponBase(bulletSprite, bulletSprite, "GravityBullet", bulletBounds, 10, Cat.Current, WeaponSettings.Get("AGravityGun"));
                    ObjectManager.RegisterObject(weapon);
                    this.addWeapon(weapon);

                    return;
                }
            }
        }
        /// <summary>
        /// Reverse swap, called from UpdateLogic when the timer runs out; the new weapon uses
        /// GravityGun settings, and autotexton is cleared even when nothing is swapped.
        /// </summary>
        public void changeToStandardWeapon()
        {
            autotexton = false;
            if (!Automatic) return;
            for (int i = 0; i < weapons.Count; i++)
            {
                if (weapons[i].FireButton == Buttons.RightShoulder)
                {
                    this.Automatic = false;
                    ObjectManager.RemoveObject(weapons[i]);
                    removeWeapon(weapons[i]);
                    WeaponBase.resetCurrentActive();
                    Sprite bulletSprite = SpriteManager.Instance.GetSprite("GravityBullet");
                    Rectangle bulletBounds = new Rectangle(-25, -25, 50, 50);
                    WeaponBase weapon = new WeaponBase(bulletSprite, bulletSprite, "GravityBullet", bulletBounds, 10, Cat.Current,WeaponSettings.Get("GravityGun"));
                    ObjectManager.RegisterObject(weapon);
                    this.addWeapon(weapon);
                    return;
                }
            }
        }

        public void damage(float amount)
        {
            if (invincibleTimer > 0) return;
            // invincibleTimer is still zero here, so changeAnimNoRepeat does not block the hit's
            // own Damage animation.
            changeAnimNoRepeat("Damage");
            if (Climbing)
            {
                Climbing = false;
            }
            // Example: Health 3 and amount 1 leave 2, which survives and also plays the low-health
            // cue.
            Health -= amount;
            if (DALVEVIK.SaveGame.LevelProgress.Current != null)
            {
                DALVEVIK.SaveGame.LevelProgress.Current.ResetBonus();
            }
            if (Health > 0)
            {
                // Surviving hit: freeze for freezeTime seconds, then invincibility starts and
                // every weapon's charge is stopped.
                if (GameState.Current is IFreeze)
                {
                    (GameState.Current as IFreeze).Freeze(freezeTime);
                }
                invincibleTimer = invincibleTime;
                for (int i = 0; i < weapons.Count; i++)
                {
                    weapons[i].stopCharge();
                }
                if (Health <= 2)
                {
                    SoundManager.PlayCue("OneLife_1", this);
                }
                SoundManager.PlayCue("Lost", this);
                CatBlood.AddInstance(Position, 0.08f, false);
            }
            else
            {
                // For the next 20 seconds further hits return early, so the death steps below are
                // not repeated in that time.
                invincibleTimer = 20;
                CatBlood.AddInstance(Position, 0.16f,false);
                if (GameState.Current is IFreeze)
                {
                    (GameState.Current as IFreeze).Freeze(freezeTime);
                }
                SoundManager.PlayCue("Death_3", this, false, true);
                if (GameState.Current is InGameState)
                { (GameState.Current as InGameState).GameOver = true; }
                if (GameState.Current is IFreeze)
                {
                    (GameState.Current as IFreeze).Freeze();
                }
                if (GameState.Current is InGameState)
                {
                    (GameState.Current as InGameState).FadeSt = FadeState.FadeOut;
                }
                (DeRail_2D.Components.GameStates.GameState.Current as DALVEVIK.GameStates.AdventureState).DeathSprite.GetAnimation("Death").Start();
                Pacing.PaceMaker.Instance.RemoveAllFromDraw();
            }
        }

        public override void UpdateLogic (float dt)
        {
            flickCounter = (flickCounter + 1) % counterFlickering;
            if (Automatic)
            {
                // Example: with 3 seconds left the indicator toggles every 0.5 s, under 2 seconds
                // every 0.2 s, and below zero the standard gun returns.
                rapidFireTime -= dt;
                if (rapidFireTime < 0)
                {
                    changeToStandardWeapon();
                    rapidFireTime = 0;
                }
                else if (rapidFireTime < 5)
                {
                    autoflickertime += dt;
                    if (autoflickertime > (rapidFireTime>2?0.5f:0.2f))
                    {
                        autotexton = !autotexton;
                        autoflickertime = 0;
                    }
                }
            }
            // CanClimb is cleared and then set again by the ladder check, so it reflects only this
            // step's contact; losing it mid-climb drops the cat with zero vertical speed.
            CanClimb = false;
            CollitionDetSAP.collideLadder(_collitionBox);
            if (!CanClimb)
            {
                if (Climbing)
                {
                    Velocity.Y = 0;
                    Climbing = false;
                    changeAnimNoRepeat("Idle");
                }
            }
            // Horizontal input ends a climb before movement is set.
            if (Climbing && (InputHelper.Instance.IsLeft() || InputHelper.Instance.IsRight()))
            {
                Climbing = false;
            }
            // Once the timer reaches zero or below, the next update resets it to exactly 0.
            if (invincibleTimer > 0)
            {
                invincibleTimer -= dt;
            }
            else
            {
                invincibleTimer = 0;
            }
            if (update)
            {
                // Left takes priority when Left and Right are both held.
                if (InputHelper.Instance.IsLeft())
                {
                    changeAnimNoRepeat("Run");
                    Velocity.X = -Speed;
                }
                else if (InputHelper.Instance.IsRight())
                {
                    changeAnimNoRepeat("Run");
                    Velocity.X = Speed;
                }
                else
                {
                    if (!Climbing)
                    {
                        changeAnimNoRepeat("Idle");
                    }
                    else
                    {
                        changeAnimNoRepeat("ClimbIdle");
                        Velocity.Y = 0;
                    }
                    Velocity.X = 0;
                }
                // Climbing cancels the horizontal speed set just above.
                if (Climbing)
                {
                    Velocity.X = 0;
                    changeAnimNoRepeat("ClimbIdle");
                }
                if (CanClimb)
                {
                    if (InputHelper.Instance.IsDown() || InputHelper.Instance.IsUp())
                    {
                        // A playing Damage animation blocks starting a climb.
                        if (Animation != "Damage")
                            Climbing = true;
                    }
                }
                if (Climbing)
                {
                    if (InputHelper.Instance.IsDown())
                    {
                        // Climbing uses the run speed; positive Y moves down the screen.
                        Velocity.Y = Speed;
                        changeAnimNoRepeat("Climb");
                    }
                    else if (InputHelper.Instance.IsUp())
                    {
                        Velocity.Y = -Speed;
                        changeAnimNoRepeat("Climb");
                    }
                    else
                    {
                        Velocity.Y = 0;
                        changeAnimNoRepeat("ClimbIdle");
                    }
                }
            }

            Vector2 newpos = Position, newvel = Velocity;

            Vector2 appliedAcc = Vector2.Zero;
            Vector2 appliedForce = Vector2.Zero;
            Vector2 fallVelocity;
            Vector2 grav;
            // Off the ladder, the extra physics force plus gravity becomes an acceleration that
            // updates the vertical speed, and the input X speed is added back; climbing keeps the
            // input velocity unchanged.
            if (!Climbing)
            {
                this.ApplyPhysics(ref appliedForce);

                fallVelocity = new Vector2(0, Velocity.Y);
                grav = Physics.GravityForce2D(Mass);

                appliedForce += grav;
                appliedAcc = Physics.CalcAcceleration(appliedForce, Mass);
                fallVelocity = Physics.CalcVelocity(fallVelocity, appliedAcc);
                fallVelocity.X = fallVelocity.X + Velocity.X;
                newvel = fallVelocity;
            }
            newpos = newpos + newvel * dt;
            // Zero vertical velocity means standing and records floorpos; otherwise the cat is
            // airborne once more than 1 pixel from it, e.g. floor Y 500 and new Y 500.6 still
            // counts as grounded.
            if (newvel.Y != 0)
            {
                double dist = Math.Abs(newpos.Y - floorpos.Y);
                if (dist > 1)
                {
                    onGround = false;
                }
            }
            else
            {
                onGround = true;
                floorpos = newpos;
                if (onGround)
                {
                    // Pressing Down while standing ends any climb.
                    if (InputHelper.Instance.IsDown())
                    {
                        Climbing = false;
                        changeAnimNoRepeat("Idle");
                    }
                }
            }
            // The box gets the new centre, previous position and speed so the detector can resolve
            // the move; the resolved centre and speed are copied back afterwards.
            Vector2 old = Position;
            Position = newpos;
            _collitionBox.Center = Position;
            _collitionBox.Oldpos = old;
            _collitionBox.speed = newvel;
            // The ladder check runs again at the new position; its callback may set notCollide to
            // skip the solid pass.
            CanClimb = false;
            notCollide = false;
            CollitionDetSAP.collideLadder(_collitionBox);
            if (!notCollide)
            {
                CollitionDetSAP.collide(ref _collitionBox);
            }
            Position = _collitionBox.Center;
            Velocity = _collitionBox.speed;
            if (newvel.Y >= -3f) vely = 0;
            UpdateNode();
        }

        public bool invincible()
        {
            return invincibleTimer > 0;
        }
        /// <summary>
        /// Returns false without switching while an unfinished Damage animation plays, when Damage
        /// is requested during invincibility, or when anim is already current. Otherwise it sets
        /// the animation, makes Damage non-looping, and calls Start on it.
        /// </summary>
        private bool changeAnimNoRepeat(string anim)
        {
            if (Animation.Equals("Damage") && !Sprite.GetAnimation("Damage").Ended)
            {
                return false;
            }
            if (anim.Equals("Damage") && invincible())
            {
                return false;
            }
            if (Animation.Equals(anim)) return false;
            Animation = anim;
            if (anim.Equals("Damage"))
            {
                Sprite.GetAnimation("Damage").Looped = false;
            }
            Sprite.GetAnimation(anim).Start();
            return true;
        }
        public override void Draw(float deltaTime)
        {
            base.Draw(deltaTime);
        }
    }
}

/*
 * Runs one enemy actor that walks toward or away from the cat, jumps, attacks, takes damage and
 * dies, moving through its own collision box in CollitionDetSAP. Instances are pooled. NewEnemy
 * pops an instance from a static stack or builds a new one, then applies settings, calls Reset and
 * registers it. Once an enemy is marked for deletion, EndUpdate removes it from its manager and
 * pushes it back onto the stack. Each frame UpdateLogic handles fading, bonus decay, facing the
 * cat, hug-cannon shots, gravity, collision resolution, auto-jumping and screen clamping, then
 * picks an animation. The collision callback damages the cat, advances the attack stage, detects
 * landing and turns the enemy at walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Physics;
using DeRail_2D.Utils;
using DeRail_2D.Utils.Settings;
using DALVEVIK.Interfaces;
using DALVEVIK.Objects;
using DALVEVIK.Settings;
using DALVEVIK.StageElements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using Sprites.Objects;
using DeRail_2D.Components.Sound;

namespace DALVEVIK.Enemies
{
    class EnemyBase : AnimatedObject,IBreakBreakables
    {
        /// <summary>
        /// Score for killing the enemy. BonusPoints shrinks while the enemy stands on ground, so
        /// with bonus 10, base 5 and decay 2 per second, three seconds on ground give 4 + 5 = 9.
        /// </summary>
        public float Points { get { return BonusPoints+BasePoints; } }

        /// <summary>
        /// The sign of Speed is the walking direction. The code flips the sign to face the cat or
        /// to turn at walls and screen edges, and keeps the magnitude.
        /// </summary>
        public float Speed = 200;
        public float GravityMultiplyer = 10;
        public bool Bounce = true;
        /// <summary>
        /// When false, movement comes only from ExternalForces and the spin animation plays.
        /// Landing sets it back to true.
        /// </summary>
        public bool HasControl = true;
        public bool Seeking = true;
        public Vector2 BounceAbility = Vector2.One;
        /// <summary>
        /// Impulse read by UpdateLogic when the enemy has no control, then cleared in that same
        /// frame.
        /// </summary>
        public Vector2 ExternalForces = Vector2.Zero;
        public float[] ForceAdjustment = new float[3] { 1, 1, 1 };
        public bool IBreakBreakables { get; set; }
        public string EnemyType;
        public float Reach;
        public float JumpAbility;

          public Attack AttackType = Attack.Bite;
        public float AttackMovmentDelay = 2;
        public float Damage = 1;
        /// <summary>
        /// Wait times indexed by AttackStage. UpdateLogic wraps the stage back to 0 when it runs
        /// past the end, so the delays repeat in a cycle.
        /// </summary>
        public float[] AttackDelay = new float[1]{2};
        /// <summary>
        /// One offset per attack stage, built by SetSettings from the X list and a single shared Y
        /// value.
        /// </summary>
        public List<Vector2> AttackOffsets = new List<Vector2>();
        public bool AutoJump;
        public float Health = 2;
        /// <summary>
        /// Countdown in seconds for the fade-out. A positive value at death makes the enemy fade,
        /// otherwise it is deleted at once. FadeOutTimeOriginal keeps the start value so Reset can
        /// restore it.
        /// </summary>
        public float FadeOutTime = -1;
        public bool FadeOut;
        public float FadeOutTimeOriginal = -1;
        public bool OnStage;
        /// <summary>
        /// Seconds since the last bite or hug shot. It drives both the standstill window and the
        /// attack delays.
        /// </summary>
        public float TimeAfterBiting = 0;
        public int AttackStage = 0;
        string SpinAnimation = "Spin";
        string FadeOutAnimation = "Fade";
        string MoveAnimation = "Move";
        /// <summary>
        /// Copy of the configured bonus that Reset restores, because BonusPoints decays during
        /// play.
        /// </summary>
        protected float OriginalBonusPoints;
        public float BonusPoints;
        public float BasePoints = 5;
        public float PointsDecay;
        SAPRectangle collitionBox;
        /// <summary>
        /// Slot in CollitionDetSAP, or -1 while the box is not registered there.
        /// </summary>
        int index=-1;
        /// <summary>
        /// Set by Die or by the end of a fade. EndUpdate acts on it, and Reset clears it.
        /// </summary>
        bool todelete;
        /// <summary>
        /// Pool shared by every enemy. Instances are pushed in EndUpdate and popped in NewEnemy.
        /// </summary>
        protected static Stack<EnemyBase> AvailableEnemies = new Stack<EnemyBase>(30);

        /// <summary>
        /// Number of particles emitted on each death.
        /// </summary>
        static int Multiplier = 200;
        public static ParticleSystem particleSystem=null;
        public static ParticleSystem hugparticleSystem= null;

        static Vector2 Offset = new Vector2(16, 16);

        /// <summary>
        /// The base position is shifted by the bounds origin, and the collision box half-extents
        /// are 2 smaller than half the bounds (32 wide gives 14). Position is then taken from the
        /// box center.
        /// </summary>
        public EnemyBase(Vector2 position, Sprite sprite, string animation, Rectangle bounds) : base(position - new Vector2(bounds.X, bounds.Y), sprite, animation)
        {
            BoundingRectangle = bounds;
            TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(position);
            collitionBox = new SAPRectangle(Position - new Vector2(bounds.X, bounds.Y), bounds.Width / 2 - 2, bounds.Height / 2 - 2);
            

            Position = collitionBox.Center;

            collitionBox.Friction = 1;
            collitionBox.Bounce = 1;
            collitionBox.Type = typeof(EnemyBase);
            // Enemies pass through each other and through gravity gun blocks.
            collitionBox.ignoreCollitionTypes.Add(typeof(EnemyBase));
            collitionBox.ignoreCollitionTypes.Add(typeof(AutomaticGravityGunBlock));

            collitionBox.justCollided += collitionBox_justCollided;


            collitionBox.Static = false;

            // The returned slot is kept so UnRegister and the fade path can remove this exact
            // line.
            index = CollitionDetSAP.addLine(collitionBox);
            collitionBox.Owner = this;
        }
        /// <summary>
        /// Factory used for all spawns, including hugs fired by hug cannons. A reused instance
        /// keeps its old field values until SetSettings overwrites them.
        /// </summary>
        public static EnemyBase NewEnemy(Vector2 position, Sprite sprite, string animation, Rectangle bounds, EnemySettings settings, ObjectManager objectmanager)
        {
            EnemyBase newEnemy;
            if (AvailableEnemies.Count > 0)
            {
                newEnemy = AvailableEnemies.Pop();
                // Cleared because SetSettings appends offsets rather than replacing them.
                newEnemy.AttackOffsets.Clear();
                newEnemy.OriginalPosition = position;
                newEnemy.Sprite = sprite;
                newEnemy.OriginalAnimation = animation;
                // Unlike the constructor, this path uses the full half-width with no 2-pixel
                // shrink.
                newEnemy.collitionBox.HalfWidth = bounds.Width/2;
                newEnemy.collitionBox.HalfHeight = bounds.Height/2;
                newEnemy.collitionBox.Center = position;

                // The slot was released by UnRegister or a fade, so the box must rejoin collision
                // detection.
                if (newEnemy.index == -1)
                {
                    newEnemy.index = CollitionDetSAP.addLine(newEnemy.collitionBox);
                }
                
            }
            else
            {
                newEnemy = new EnemyBase(position,sprite,animation,bounds);
            }
            
            newEnemy.SetSettings(settings);
            // Runs after SetSettings so that Reset restores the fade time and bonus that were just
            // stored.
            newEnemy.Reset();

            // Without a manager the enemy is neither registered nor counted by EnemyCounter.
            if (objectmanager != null)
            {
                objectmanager.RegisterObject(newEnemy);
            }
            return newEnemy;
        }
        /// <summary>
        /// Called by the SAP box on each contact. It decides whether the contact may change the box
        /// speed, and reacts to the cat, floors and walls.
        /// </summary>
        void collitionBox_justCollided(SAPRectangle collider, Vector2 movement, Vector2 othersmov)
        { 
            
        
                // By default contacts leave the speed alone. Only the world and breakable blocks
                // stop the enemy, and a TruckGranny is not stopped by breakable blocks.
                collitionBox.DoNotChangeSpeedAtCollition = true;
                if (collider.Type == typeof(WorldObject) || collider.Type == typeof(BreakableBlock))
                {
                    collitionBox.DoNotChangeSpeedAtCollition = false;
                }
                if (collider.Type == typeof(BreakableBlock) && EnemyType.Equals("TruckGranny"))
                {
                    collitionBox.DoNotChangeSpeedAtCollition = true;
                }
                if (collider.Type != null && collider.Type == typeof(Cat))
                {
                    // A suicide enemy starts fading on touching the cat unless the cat is
                    // invincible. The cat is damaged in either case.
                    if (AttackType == Attack.Suicide && !Cat.Current.invincible())
                    {
                        FadeOut = true;
                        collisionTypes.Clear();
                        // Prevents the death sound from stacking when several hugs hit at once.
                        if (SoundManager.NumberPlaying("Hug_Death") < 1)
                        {
                            SoundManager.PlayCue("Hug_Death", this);
                        }

                    }
                    ((Cat)collider.Owner).damage(Damage);
                    if (onGround)
                    {
                        Velocity.X = 0;
                    }
                    // A grounded bite restarts the timer and moves to the next stage. UpdateLogic
                    // then holds the enemy still for AttackMovmentDelay seconds.
                    if (AttackType == Attack.Bite && onGround && !EnemyType.Equals("RascalGranny"))
                    {
                        TimeAfterBiting = 0;
                        AttackStage += 1;
                    }
                }
                else
                {
                    // An upward push (negative Y) from anything other than the cat counts as
                    // landing.
                    if (movement.Y < 0)
                    {
                        onGround = true;
                        collitionBox.speed.Y = 0;
                    }
                }
                // A purely horizontal push from a wall or breakable block reverses direction. The
                // push must be at least 0.25 for a TruckGranny or 0.33 for other types, and
                // smaller pushes leave the direction unchanged.
                if (movement.X != 0 && movement.Y == 0 && collider.Type != null)
                {
                    if (collider.Type == typeof(WorldObject) || collider.Type == typeof(BreakableBlock))
                    {
                        if ((EnemyType.Equals("TruckGranny") && collider.Type == typeof(BreakableBlock))||(EnemyType.Equals("RascalGranny")&&collider.Type == typeof(Cat)))
                        {
                        return;
                    }
                        if ((EnemyType.Equals("TruckGranny") && Math.Abs(movement.X) >= 0.25) || (!EnemyType.Equals("TruckGranny") && Math.Abs(movement.X) >= 0.33))
                        {
                        Speed = -Speed;
                    }
                }
                    }
    }

        
        

      

        /// <summary>
        /// Copies every tunable from the settings. With null settings the enemy keeps its current
        /// values, and on the pooled path its attack offsets stay empty.
        /// </summary>
        public void SetSettings(EnemySettings settings)
        {
            if (settings == null)
                return;
            EnemyType = settings.EnemyType;
            Reach = settings.Reach;
            JumpAbility = settings.JumpAbility;
            Speed = settings.Speed;
            GravityMultiplyer = settings.GravityMultiplier;
            AutoJump = settings.AutoJump;
            Bounce = settings.Bounce;
            Seeking = settings.Seeking;
            BounceAbility = settings.BounceAbility;
            IBreakBreakables = settings.DestroyBreakables;
            ForceAdjustment = settings.ForceAdjustment;
            AttackType = settings.AttackType;
            AttackMovmentDelay = settings.AttackMovementDelay;
            AttackDelay = settings.AttackDelay;
            Damage = settings.Damage;
            Health = settings.Health;
            Mass = settings.Mass;
            FadeOutAnimation = settings.FadeOutAnimation;
            FadeOutTime = settings.FadeOutTime;
            FadeOutTimeOriginal = FadeOutTime;
            OriginalBonusPoints = settings.BonusPoints;
            BonusPoints = settings.BonusPoints;
            BasePoints = settings.BasePoints;
            PointsDecay = settings.PointsDecay;
            MoveAnimation = settings.MoveAnimation;
            SpinAnimation = settings.InAirAnimation;
            FadeOutAnimation = settings.FadeAnimation;

            // Appends one offset per X entry, all sharing AttackOffsetY. X values of {10, 20} with
            // Y 5 give (10,5) and (20,5).
            for (int i = 0; i < settings.AttackOffsetX.Count(); i++)
            {
                AttackOffsets.Add(new Vector2(settings.AttackOffsetX[i], settings.AttackOffsetY));
            }

            switch (AttackType)
            {
                // A hug cannon loads the hug settings once into the EnemySettings cache, keyed by
                // path. UpdateLogic later reads that entry when firing. A failed load caches
                // nothing.
                case Attack.HugCannon:
            if (!EnemySettings.Contains("Content/Params/hug.txt"))
            {
                EnemySettings hugSettings = (EnemySettings)ObjectAnalyzer.FillObjectWithSettings(typeof(EnemySettings), "Content/Params/hug.txt");
                if (hugSettings != null)
                {
                    EnemySettings.Add("Content/Params/hug.txt", hugSettings);
                }
            }
            break;
        }


        }
        /// <summary>
        /// Hooks the enemy into the update and draw managers and the object tree, and counts it as
        /// a live enemy.
        /// </summary>
        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            GameState.Current.GetDrawManager("CatDrawManager").Subscribe(this);
            UpdateNode();
            EnemyCounter.NewEnemy();
        }
        /// <summary>
        /// Detaches the enemy from the tree, the managers, the type filters and collision
        /// detection, and resets the index so a later reuse re-adds the box.
        /// </summary>
        public override void UnRegister()
        {
            Node.RemoveObject(this);
            ObjectManager.ObjectTree.Root.RemoveObject(this);

            if (DrawManager != null)
            {
                DrawManager.Unsubscribe(this);
            }

            if (UpdateManager != null)
            {
                UpdateManager.Unsubscribe(this);
            }

            physicsTypes.Clear();
            collisionTypes.Clear();
            ignoredObjects.Clear();
            ignoredTypes.Clear();



            if (index != -1)
            {
                CollitionDetSAP.removeLine(index);
                index = -1;
            }
            base.UnRegister();
        }
        /// <summary>
        /// True from the moment the fade starts or deletion is pending, so callers can skip enemies
        /// that are already dying.
        /// </summary>
        public bool Dying()
        {
            return FadeOut || todelete;
        }
        /// <summary>
        /// Emits death particles, then either starts the fade or marks the enemy for deletion at
        /// the end of the update.
        /// </summary>
        public void Die()
        {
            // Caps this sound at four overlapping plays.
            if(this.EnemyType=="HugCannon" && SoundManager.NumberPlaying("Granny_Death")<4)
            {
                SoundManager.PlayCue("Granny_Death", GameState.Current);
            }
            if (EnemyType == "Hug")
            {
                if (hugparticleSystem != null)
                {
                    for (int i = 0; i < Multiplier; i++)
                    {

                        // The same random value is used for X and Y, so the particles fall on the
                        // diagonal from Position to Position + (32, 32). A value of 10 gives (10,
                        // 10).
                        float scatter = (float)DeRailGame.Instance.Random.NextDouble() * 32f;
                        Vector2 addition = new Vector2(scatter, scatter);

                        hugparticleSystem.AddParticle(Position + addition, Vector2.Zero);
                    }
                }
            }
            else if (particleSystem != null)
            {
                for (int i = 0; i < Multiplier; i++)
                {

                    float scatter = (float)DeRailGame.Instance.Random.NextDouble() * 32f;
                    Vector2 addition = new Vector2(scatter, scatter);

                    particleSystem.AddParticle(Position + addition, Vector2.Zero);
                }
            }



            
            if (FadeOutTime > 0)
            {
                FadeOut = true;
            }
            else
            {
                // Only registered enemies are flagged, because EndUpdate removes the enemy through
                // ObjectManager.
                if (ObjectManager != null)
                {
                    todelete = true;
                }
            }
            
        }
        /// <summary>
        /// Health 2 hit for 1.5 leaves 0.5, and a further hit of 1 reaches -0.5 and calls Die.
        /// Further hits after death call Die again.
        /// </summary>
        public void TakeDamage(float amount)
        {
            Health -= amount;
            if (Health <= 0)
            {
                Die();
            }
        }

        /// <summary>
        /// Same health bookkeeping as the one-argument overload.
        /// </summary>
        public void TakeDamage(float amount, string weaponName)
        {
            Health -= amount;
            if (Health <= 0)
            {
                this.Die();
            }
        }


        /// <summary>
        /// Returns a deleted enemy to the pool and decrements the live count. It stays flagged
        /// until NewEnemy calls Reset.
        /// </summary>
        public override void EndUpdate()
        {
            if (todelete)
            {
                this.ObjectManager.RemoveObject(this);
                AvailableEnemies.Push(this);
                EnemyCounter.EnemyDeath();
            }
            
            base.EndUpdate();
        }
        /// <summary>
        /// Order matters. Fading, attack logic, integration and collision resolution run first,
        /// then landing, jumping, screen clamping, bounds and animation.
        /// </summary>
        public override void UpdateLogic(float dt)
        {


            SpriteAnimation fadeAnimation;

            // A fading enemy only counts down. On the first such frame its collision line is
            // removed and the fade animation starts, and all movement logic is skipped.
            if (FadeOut)
            {
                FadeOutTime -= dt;
                if (index != -1)
                {
                    CollitionDetSAP.removeLine(index);
                    index = -1;
                    fadeAnimation = Sprite.GetAnimation(FadeOutAnimation);

                    if (fadeAnimation != null)
                    {
                        fadeAnimation.Start();
                        base.Animation = FadeOutAnimation;
                        seed = 0;
                    }

                }
                // With FadeOutTime 1 and dt 0.016, deletion comes after about 63 frames.
                if (FadeOutTime < 0)
                {
                    todelete = true;
                }
                return;
            }

            if (BonusPoints > 0 && onGround)
            {
                BonusPoints -= PointsDecay * dt;
            
            }
            
            // With three delays, stage 3 wraps to 0.
            if (AttackStage < 0 || AttackStage >= AttackDelay.Count())
            {
                AttackStage = 0;
                
            }

            TimeAfterBiting += dt;
            if (HasControl)
            {
                if (Seeking)
                {
                    // During the standstill after an attack the enemy does not walk but turns
                    // toward the cat. If the enemy is at x 500 and the cat at 300, Speed 200
                    // becomes -200.
                    if (TimeAfterBiting < AttackMovmentDelay)
                    {
                        Velocity.X = 0;
                        Speed = Position.X > Cat.Current.Position.X ? Speed > 0 ? -Speed : Speed : Speed < 0 ? -Speed : Speed;
                    }
                    else if (onGround)
                    {
                        Velocity.X = Speed;
                        
                    }
                    else
                    {
                        Velocity.X = 0;
                    }
                    
                    
                }
                switch (AttackType)
                {
                    case Attack.HugCannon:
                        // Fires once the current stage's delay has passed, and only while fewer
                        // than 60 enemies are alive. If there are more stages than offsets, the
                        // last offset is used.
                        if (TimeAfterBiting > AttackDelay[AttackStage])
                        {
                            if (EnemyCounter.NumLiveEnemies < 60)
                            {
                                Vector2 offset = AttackOffsets[Math.Min(AttackStage, AttackOffsets.Count()-1)];
                                if (Position.X < Cat.Current.Position.X)
                                {
                                    // Mirrors the muzzle offset when the cat is to the right.
                                    offset.X = offset.X * -1.0f;
                                }
                                EnemyBase hug = NewEnemy(
                                    this.Position + offset,
                                    SpriteManager.Instance.GetSprite("Sprite"), "Right",
                                    new Rectangle(-16, -16, 32, 32),
                                    EnemySettings.Get("Content/Params/hug.txt"),
                                    ObjectManager);

                                // Launches the hug toward the cat at 400 horizontally and 100
                                // upward.
                                hug.Velocity = new Vector2(Position.X > Cat.Current.Position.X ? -400 : 400, -100);
                                if (SoundManager.NumberPlaying("Hug_Canon") < 1)
                                {
                                    SoundManager.PlayCue("Hug_Canon", this);
                                }
                                // Restarting the timer also starts the standstill window for
                                // AttackMovmentDelay.
                                TimeAfterBiting = 0;
                                AttackStage += 1;
                            }
                        }
                        break;
                   

                }
            }
            Vector2 position = Position;
            Vector2 velocity = Velocity;
            Vector2 acceleration = Vector2.Zero;
            Vector2 gravityForce = Physics.GravityForce2D(Mass);
            // With control, or with no pending impulse, gravity scaled by GravityMultiplyer is
            // added to Velocity. Otherwise gravity is added to ExternalForces, which replaces the
            // velocity outright and is then cleared, and the enemy is made airborne.
            if (HasControl || ExternalForces == Vector2.Zero)
            {
                

                 acceleration = Physics.CalcAcceleration(gravityForce * GravityMultiplyer, Mass) * dt;
                velocity = Physics.CalcVelocity(Velocity, acceleration);


            }
            else if(!HasControl)
            {
                ExternalForces += Physics.CalcAcceleration(gravityForce * GravityMultiplyer, Mass) * dt;
                velocity = Physics.CalcVelocity(ExternalForces, acceleration);
                ExternalForces = Vector2.Zero;
                if (onGround)
                {
                    velocity.X = 0;
                }
                onGround = false;
            }
            

            position += velocity * dt;
            // Compares the velocity from before this step with twice this frame's gravity step, so
            // any larger vertical speed means the enemy has left the ground.
            if (Velocity.Y > acceleration.Y * 2 || Velocity.Y < -acceleration.Y * 2)
            {
                onGround = false;
            }
            // The box gets the old and new positions and the speed. After collide, the corrected
            // center becomes Position, and the collision callback may have changed onGround or
            // Speed.
            Vector2 oldpos = Position;
            Position = position;
            collitionBox.speed = velocity;
            collitionBox.Oldpos = oldpos;
            collitionBox.Center = Position;
            CollitionDetSAP.collide(ref collitionBox);
            Position = collitionBox.Center;
            if (onGround)
            {
                HasControl = true;
                if (AutoJump)
                {
                    
                    // Jumps with at least JumpAbility, or with 80% of the landing speed if that is
                    // larger. With JumpAbility 300 and a landing Velocity.Y of 500, speed.Y
                    // becomes min(-300, -400) = -400.
                    collitionBox.speed.Y = Math.Min(-JumpAbility, -Velocity.Y * 0.8f);
                    // Ensures the jump carries at least walking speed, in the current Speed
                    // direction.
                    if ((Math.Abs(collitionBox.speed.X) < Math.Abs(Speed)))
                    {
                        collitionBox.speed.X = Speed;
                    }
                    onGround = false;
                    if (SoundManager.NumberPlaying("Bounce_1") < 1)
                    {
                        SoundManager.PlayCue("Bounce_1", this);
                    }
                }
            }
            else if (Seeking)
            {
                Speed = Position.X > Cat.Current.Position.X ? Speed > 0 ? -Speed : Speed : Speed < 0 ? -Speed : Speed;
            }
            // The velocity for the next frame comes from the box after collision resolution.
            Velocity = collitionBox.speed;

            Rectangle viewrect = DeRailGame.Instance.GraphicsDevice.Viewport.TitleSafeArea;
            
            // Once the center enters the title-safe area, the enemy is kept inside it
            // horizontally.
            if (!OnStage && viewrect.Contains(new Point((int)collitionBox.Center.X, (int)collitionBox.Center.Y)))
            {
                OnStage = true;
            }
            if (OnStage)
            {
                float x = collitionBox.Center.X;
                x = MathHelper.Clamp(x, viewrect.Left, viewrect.Right);

                // Reaching an edge while moving outward reverses Speed. At Left 0 with x -5 moving
                // left, Speed turns positive and Position.X is clamped to 0.
                if (Position.X < x && Velocity.X < 0)
                {
                    if (Speed < 0)
                    { Speed = -Speed; }
                    Velocity.X = Speed;
                }
                else if (Position.X > x && Velocity.X > 0)
                {
                    if (Speed > 0)
                    { Speed = -Speed; }
                    Velocity.X = Speed;
                }
                Position = new Vector2(x, Position.Y);

            }
            // Falling below this height kills the enemy.
            if (Position.Y > 1500)
            {
                Die();
            }

            TransformedBoundingRectangle = this.CalculateTransformedBoundingRectangle(Position);
            UpdateNode();
            this.UpdateAnimation(dt);
        }
        /// <summary>
        /// Priority is fade, then spin while without control, then move while walking, then Idle. A
        /// running "DollSpin" is not replaced by the spin animation.
        /// </summary>
        public void UpdateAnimation(float dt)
        {
            if (FadeOut)
            {
                Animation = FadeOutAnimation;
                return;
            }
            if (!HasControl)
            {
                if(Animation!="DollSpin")
                Animation = SpinAnimation;
                return;
            }
            else if (Velocity.X != 0)
            {
                Animation = MoveAnimation;
                return;
            }
            Animation = "Idle";


        }

        /// <summary>
        /// True when the gaps between the enemy and cat boxes, shifted by the current stage's
        /// offset, are within Reach both horizontally and vertically. With Reach 10, an enemy left
        /// edge of 120 and a cat right edge of 100 give a gap of 20, which is out of range.
        /// </summary>
        public bool inRange()
        {
            bool result = true;
            // Clamps the stage index into 0..Count-1.
            Vector2 offset = AttackOffsets[Math.Max(Math.Min(AttackStage, AttackOffsets.Count()-1),0)];
            if (Position.X > Cat.Current.Position.X)
            {
                if ((collitionBox.Left + offset.X) - Cat.Current.CollitionBox.Right > Reach)
                {
                    result = false;
                }
            }
            else
            {
                if (Cat.Current.CollitionBox.Left - collitionBox.Right - offset.X > Reach)
                {
                    result = false;
                }
            }

            if (Position.Y > Cat.Current.Position.Y)//from bottom of player
            {
                if ((collitionBox.Top + offset.Y) - Cat.Current.CollitionBox.Bottom > Reach)
                {
                    result = false;
                }
            }
            else
            {
                if (Cat.Current.CollitionBox.Top + offset.Y - collitionBox.Bottom > Reach)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Faces the sprite along the horizontal velocity. A zero velocity keeps the last facing.
        /// </summary>
        public override void Draw(float deltaTime)
        {
            
            if (Velocity.X < 0)
            {
                effect = SpriteEffects.FlipHorizontally;
            }
            else if (Velocity.X > 0)
            {
                effect = SpriteEffects.None;
            }
            base.Draw(deltaTime);
        }

        /// <summary>
        /// Restores per-life state for a pooled instance. Health, AttackStage and TimeAfterBiting
        /// are not touched here.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            todelete = false;
            BonusPoints = OriginalBonusPoints;
            FadeOut = false;
            FadeOutTime = FadeOutTimeOriginal;
            ExternalForces = Vector2.Zero;
            HasControl = true;
            OnStage = false;
            Velocity = Vector2.Zero;
            
        }
        /// <summary>
        /// Builds a solid magenta texture of the given size.
        /// </summary>
        Texture2D CreateRectangle(int width, int height)
        {
            Texture2D rectangleTexture = new Texture2D(((DeRailDrawableComponent)GameState.Current).Game.GraphicsDevice,
                                                       width, height, false,
                                                       SurfaceFormat.Color);// create the rectangle texture
            
            Color[] data = new Color[width * height];
            for (int pixel = 0; pixel < data.Length; pixel++)
            {

                data[pixel] = new Color(255, 0, 255, 255);
            }
            rectangleTexture.SetData(data);
            return rectangleTexture;
        }


    }
}

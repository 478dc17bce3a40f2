/*
 * Weapons held by the player cat: each owns a fixed pool of Projectile objects and, every update,
 * reads the fire button to charge or shoot. A charge weapon builds CurrentCharge while the button
 * is held and fires when it is released. Other weapons fire while the button is held (automatic)
 * or when it is pressed. A static CurrentActive slot lets only one weapon act at a time.
 * BecomeActive takes the slot, and the current holder gives it up through RequestActive once its
 * own button no longer claims it. Shoot picks the first idle bullet, calls Fire on it, and starts
 * the cooldown. Register must follow AddBullets so that the bullets are registered too.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sprites.Objects;
using Sprites;
using DeRail_2D.Components.Objects;
using DALVEVIK.Objects;
using DALVEVIK.Enemies;
using DeRailInput;
using DALVEVIK.StageElements;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.GameStates;
using DeRail_2D;
using Microsoft.Xna.Framework.Audio;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DALVEVIK.ParticleSystems;
using DeRail_2D.Components.Sound;

namespace DALVEVIK.Weapons
{
    /// <summary>
    /// A base class for the weapons
    /// It should have a managed list of projectiles
    /// </summary>
    public class WeaponBase : AnimatedObject
    {
        /// <summary>
        /// Minimum gap between GrannyHit cues; Projectile.collided checks hitSoundtimer and resets
        /// it to this value.
        /// </summary>
        public float hitSoundTime = 0.1f;
        public float hitSoundtimer=0.0f;
        public string Name="";
        public bool Active;
        public float CoolDown = 2;
        /// <summary>
        /// Fixed pool of bullets. Shoot reuses the first inactive one and never grows the list.
        /// </summary>
        public List<Projectile> Projectiles;
        /// <summary>
        /// Counts down in UpdateLogic. Shoot needs it at zero or below, while starting a charge
        /// needs it below zero.
        /// </summary>
        public float CurrentCoolDown;
        public float BulletSpeed=100;
        /// <summary>
        /// The owner (cat or whoever)
        /// </summary>
        public Cat Owner;
        /// <summary>
        /// The owner aimingthing
        /// </summary>
        public Aim OwnerAim;
        /// <summary>
        /// The fire button for this weapon
        /// </summary>
        public Buttons FireButton = Buttons.LeftTrigger;
        /// <summary>
        /// If it is an automatic weapon you can hold (rapidfire)
        /// </summary>
        public bool Automatic = true;
        public bool BulletAffectedByGravity;
        public Sprite BulletSprite;
        public bool IsChargeWeapon;
        /// <summary>
        /// Charge parameters: charging starts at StartCharge and rises by ChargeIncrease per time
        /// unit up to MaxCharge, and a shot needs more than MinCharge. Bullet speed is multiplied
        /// by the charge.
        /// </summary>
        public float MaxCharge = 80;
        public float MinCharge = 50;
        public float StartCharge = 10;
        public float ChargeIncrease = 30;
        public bool IsGravityWeapon = true;
        public float CurrentCharge;
        /// <summary>
        /// True while charging is under way; it lets charging go on during cooldown and drives the
        /// scaling in Draw.
        /// </summary>
        private bool Charging = false;

        /// <summary>
        /// Shared by all weapons: the single weapon that currently holds the right to charge or
        /// fire.
        /// </summary>
        protected static WeaponBase CurrentActive = null;

        public static void resetCurrentActive()
        {
            CurrentActive = null;
        }

        /// <summary>
        /// Stops every cue started with the active weapon as owner.
        /// </summary>
        public static void StopCurrentActiveSounds()
        {
            if (CurrentActive != null)
            {
                SoundManager.StopMine(CurrentActive, AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Making a weapon with a projectile manager
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="projectileCapacity"></param>
        /// <param name="damage"></param>
        /// <param name="owner"></param>
        public WeaponBase(Sprite sprite, int projectileCapacity,float damage, Cat owner)
            : base(Vector2.Zero, sprite, "")
        {
            // Creates no bullets; a caller of this constructor must fill Projectiles before
            // Register.
            Projectiles = new List<Projectile>(projectileCapacity);
            // Emptied so the weapon object itself takes no part in physics or collision.
            physicsTypes.Clear();
            collisionTypes.Clear();
            Owner = owner;
            OwnerAim = owner.Aim;
            seed = 0;
        }

        public WeaponBase(Sprite sprite, Sprite projectileSprite,String ProjectileAnimation,Rectangle projectileRectangle, int projectileCapacity, Cat owner,
            Settings.WeaponSettings settings)
            : base(Vector2.Zero, sprite, "")
        {            
            Projectiles = new List<Projectile>(projectileCapacity);
            physicsTypes.Clear();
            collisionTypes.Clear();
            Owner = owner;
            OwnerAim = owner.Aim;
            seed = 0;

            // Settings come first; every bullet is then built with the same settings object.
            this.SetSettings(settings);
            AddBullets(projectileCapacity,projectileSprite, ProjectileAnimation, projectileRectangle,settings);
        }

        /// <summary>
        /// Adds bullets for the weapon.
        /// </summary>
        /// <param name="bulletCount"></param>
        /// <param name="bulletSprite"></param>
        /// <param name="bulletAnimation"></param>
        /// <param name="bulletRectangle"></param>
        protected virtual void AddBullets(int bulletCount, Sprite bulletSprite, string bulletAnimation, Rectangle bulletRectangle, Settings.WeaponSettings settings)
        {
            // Replaces the whole pool; the old bullets are not unregistered here.
            Projectiles.Clear();
            for (int i = 0; i < bulletCount; i++)
            {
                Projectiles.Add(new Projectile(bulletSprite, bulletAnimation, bulletRectangle,settings, this));
            }
        }

        /// <summary>
        /// Register to the gamestate
        /// </summary>
        /// <param name="objectmanager"></param>
        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            //So that it is updated and drawn.
            GameState.Current.GetDrawManager("FrontLayer").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            //We also need to register to the objectmanager
            foreach (Projectile bullet in Projectiles)
            {
                // Bullets join the same object manager. Any added to the pool after this call are
                // not registered.
                objectmanager.RegisterObject((bullet));
            }

        }
        public override void UnRegister()
        {
            base.UnRegister();
            //No active weapon
            if (CurrentActive != null)
            {
                //switching weapon. This one is not active
                if (this.Active || CurrentActive.Equals(this))
                {
                    // Frees the shared slot so another weapon can become active.
                    CurrentActive = null;
                }
            }

            if (DrawManager != null)
            {
                DrawManager.Unsubscribe(this);
            }
            if (UpdateManager != null)
            {
                UpdateManager.Unsubscribe(this);
            }
        }
        
        /// <summary>
        /// Changes the weapon only; existing bullets keep the settings they were built with.
        /// </summary>
        public void SetSettings(Settings.WeaponSettings settings)
        {
            this.Name = settings.Name;
            CoolDown = settings.CoolDown;
            BulletSpeed = settings.BulletSpeed;
            FireButton = settings.FireButton;
            Automatic = settings.Automatic;
            IsChargeWeapon = settings.ChargeWeapon;
            MaxCharge = settings.MaxCharge;
            MinCharge = settings.MinCharge;
            StartCharge = settings.StartCharge;
            ChargeIncrease = settings.ChargeIncrease;
            IsGravityWeapon = settings.GravityWeapon;
        }

        /// <summary>
        /// Check if the weapon is supposed to fire yet
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void UpdateLogic(float deltaTime)
        {
            if (this.hitSoundtimer > 0)
            {
                this.hitSoundtimer -= deltaTime;
            }
            // Letting go of the fire button gives up the shared slot at once.
            if (Active && !InputHelper.Instance.IsButtonDown(FireButton))
            {
                Active = false;
                WeaponBase.CurrentActive = null;
            }

            // Stops counting once it reaches -1 or below, so a long idle spell never leaves a
            // large negative value.
            if (CurrentCoolDown > -1)
                CurrentCoolDown -= deltaTime;

            //Set my position to the owners
            this.Position = Owner.Position;
            
            // Holding charges, the release frame fires and resets, and an idle button only resets.
            // IsButtonDown is tested first, so release is only seen when the button is no longer
            // down.
            if (IsChargeWeapon)
            {
                if (InputHelper.Instance.IsButtonDown(FireButton))
                {
                    Charge(deltaTime);
                }
                else if (InputHelper.Instance.IsButtonReleased(FireButton))
                {
                    // Shoot runs before the cleanup, because the shot uses CurrentCharge.
                    Shoot(deltaTime);
                    SoundManager.StopMine(this, AudioStopOptions.Immediate);
                    this.Animation = "";
                    this.Charging = false;
                }
                else if (InputHelper.Instance.IsButtonUp(FireButton))
                {
                    SoundManager.StopMine(this, AudioStopOptions.Immediate);
                    this.Animation = "";
                    this.Charging = false;
                }

            }
            else //Automatic weapons
            {
                //automatic weapons work if you hold the button
                //non automatic weapons work if you press the button
                if ((Automatic && InputHelper.Instance.IsButtonDown(FireButton)) ||
                   (!Automatic && InputHelper.Instance.IsButtonPressed(FireButton)))
                    Shoot(deltaTime);
            }
            
        }

        /// <summary>
        /// Draw the weapon.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Draw(float deltaTime)
        {
            if (this.Charging)
            {
                // Scale shows charge progress: with StartCharge 10, MaxCharge 80 and CurrentCharge
                // 45, the scale is 35/70 = 0.5.
                this.Scale = (CurrentCharge - StartCharge) / (MaxCharge - StartCharge);
            }
            else
            {
                Scale = 1;
            }
            // Places the weapon 50 units from the current cat along the current aim angle. Y is
            // subtracted so that a positive angle points up on screen; angle 0 puts it 50 units to
            // the right.
            this.Position = new Vector2((float)(DALVEVIK.Objects.Cat.Current.Position.X + 50d * Math.Cos(DALVEVIK.Objects.Aim.Current.Angle)),
                                        (float)(DALVEVIK.Objects.Cat.Current.Position.Y - 50d * Math.Sin(DALVEVIK.Objects.Aim.Current.Angle)));
            base.Draw(deltaTime);
        }

        public void stopChargeSounds()
        {
            SoundManager.StopMine(this, AudioStopOptions.Immediate);
        }

        /// <summary>
        /// Full reset of a charge: animation, charge value and charge sounds.
        /// </summary>
        public void stopCharge()
        {
            this.Charging = false;
            this.Animation = "";
            this.CurrentCharge = 0;
            stopChargeSounds();
        }

        public virtual void Charge(float dt)
        {

            // Charging needs the shared slot, just like firing.
            if (!BecomeActive())
            {
                return;
            }

            // Plays one looping charge cue, picked by button or name, only while the charge is
            // still below the maximum.
            if (CurrentCharge < MaxCharge)
            {
                if (this.FireButton == Buttons.RightTrigger)
                {
                    if (!SoundManager.IsPlaying("ChargeBounce", this, true))
                    {
                        SoundManager.PlayCue("ChargeBounce", this);
                    }
                }
                else if (this.FireButton == Buttons.LeftShoulder)
                {
                    if (!SoundManager.IsPlaying("ChargeGrenade", this, true))
                    {
                        SoundManager.PlayCue("ChargeGrenade", this);
                    }
                }
                else if (Name == "MegaBlaster")
                {
                    if (!SoundManager.IsPlaying("BlasterCharge_1", this, true))
                    {
                        SoundManager.PlayCue("BlasterCharge_1", this);
                    }
                }
            }
            // A new charge can only start once the cooldown is below zero, but a charge already
            // under way goes on during cooldown.
            if (CurrentCoolDown < 0 || Charging)//We will allow weapons to be charged when on cooldown
            {
                // Overshoot is clamped back to MaxCharge, and the charge cues give way to the
                // full-charge sound.
                if (CurrentCharge > MaxCharge)
                {
                    CurrentCharge = MaxCharge;
                    if (Name == "MegaBlaster"|| Name == "BouncingGrenade")
                    {
                        SoundManager.PlayIfNotPlaying("FullBlaster", this,true,false);
                    }
                    if (SoundManager.IsPlaying("ChargeBounce", this, true))
                    {
                        SoundManager.StopCue("ChargeBounce", this, AudioStopOptions.Immediate, false);
                    }
                    if (SoundManager.IsPlaying("ChargeGrenade", this, true))
                    {
                        SoundManager.StopCue("ChargeGrenade", this, AudioStopOptions.Immediate, false);
                    }
                }
                else if(CurrentCharge < MaxCharge)
                {
                    if (CurrentCharge<StartCharge)
                    {
                        CurrentCharge = StartCharge;
                    }
                    // With StartCharge 10, ChargeIncrease 30 and dt 0.5, a charge of 0 is first
                    // raised to 10 and then becomes 25.
                    CurrentCharge += ChargeIncrease*dt;
                }
                
                // Below MinCharge a shot would not fire, and the animation shows which state the
                // charge is in.
                if (CurrentCharge < MinCharge)
                    this.Animation = "Charge";
                else
                    this.Animation = "Charged";
                Charging = true;
                
            }
        }

        /// <summary>
        /// Tries to shoot a bullet based on the aim of the owner
        /// </summary>
        public virtual void Shoot(float dt)
        {
            // Charge sounds stop on every attempt, even one that does not fire.
            SoundManager.StopMine(this, AudioStopOptions.Immediate);
            // Early exits leave CurrentCharge untouched; the reset at the end only runs when these
            // checks pass.
            if (CurrentCoolDown > 0 || OwnerAim == null || !BecomeActive() || Cat.Current.Climbing)
            {
                return;
            }

            // A charge weapon released at or below MinCharge fires nothing, but its charge is
            // still reset below.
            if ((!IsChargeWeapon) || this.CurrentCharge > MinCharge)
            {
                //Finding a free projectile
                Projectile bullet = null;
                for (int i = 0; i < Projectiles.Count; i++)
                {
                    if (!Projectiles[i].Active)
                    {
                        bullet = Projectiles[i];
                        break;
                    }
                }
                //shooting if we found a free projectile
                if (bullet != null)
                {
                    // The bullet starts 10 units to the side the cat faces. A charge weapon's
                    // speed is direction x BulletSpeed x charge; for example 100 x 50 gives 5000
                    // times the direction.
                    if (Cat.Current.effect == SpriteEffects.FlipHorizontally)
                    {
                        bullet.Fire(Owner.Position - new Vector2(10,0), OwnerAim.getDirection() * BulletSpeed
                            * (IsChargeWeapon ? CurrentCharge : 1));
                    }
                    else
                    {
                        bullet.Fire(Owner.Position + new Vector2(10,0), OwnerAim.getDirection() * BulletSpeed
                            * (IsChargeWeapon ? CurrentCharge : 1));
                    }
                    // The cooldown restarts only when a bullet is actually fired.
                    CurrentCoolDown = CoolDown;
                    // Launch sound chosen by fire button, owned by the bullet so that it follows
                    // the bullet.
                    if (this.FireButton == Buttons.LeftTrigger)
                    {
                        SoundManager.PlayCue("MegaBlaster", bullet);
                    }
                    else if (this.FireButton == Buttons.RightTrigger)
                    {
                        SoundManager.PlayCue("BounceBlaster", bullet);
                    }
                    else if(this.FireButton == Buttons.RightShoulder)
                    {
                        SoundManager.PlayCue("GravityBullet", bullet);
                    }
                    else if (this.FireButton == Buttons.LeftShoulder)
                    {
                        SoundManager.PlayCue("GrenadeLaunched", bullet);
                    }
                    
                }
                else//to show if we try to add to much bullets in total
                {
                    // Reached when every bullet in the pool is still in flight.
                    Console.WriteLine("Not enough bullets");
                }
            }
            // Every shot attempt that passes the checks above brings the charge back to its
            // starting value.
            this.CurrentCharge = StartCharge;
        }

        protected bool BecomeActive()
        {
            if (!Active)
            {
                // The slot is taken when it is empty, when the holder gives it up, or when this
                // weapon already holds it.
                if (CurrentActive == null || CurrentActive.RequestActive() || CurrentActive.Equals(this))
                {
                    Active = true;
                    WeaponBase.CurrentActive = this;
                }
            }

            return Active; 
        }

        protected bool RequestActive()
        {
            // The holder keeps the slot only while its button claims it: held down for a charge
            // weapon, or freshly pressed for the others. A non-charge holder therefore yields on
            // any frame after the one where its button was first pressed.
            if (!(IsChargeWeapon? InputHelper.Instance.IsButtonDown(FireButton):InputHelper.Instance.IsButtonPressed(FireButton)))
            {
                Active = false;
                this.Charging = false;
                return true;
            }
            return false;
        }
        
    }
}

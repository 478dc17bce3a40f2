using System;
using System.Collections.Generic;
using System.Linq;
using DALVEVIK.Objects;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.GameStates;
using DALVEVIK.Enemies;
using Sprites;
using DALVEVIK.Settings;
using DeRailInput;
using DeRail_2D;

namespace DALVEVIK.StageElements
{
    class EnemySpawnPoint : SpawnPoint
    {
        private static float OutVelocity=40;
        private static int Multiplier = 1;

        public Vector2 Position = Vector2.Zero;
        public Vector2 OutForce = Vector2.Zero;
        public string EnemySpriteName = "";
        public string EnemyAnimation = "";
        public Rectangle EnemyBounds = new Rectangle();
        public DALVEVIK.Settings.EnemySettings EnemySetting;
        /// <summary>
        /// A ring buffer of 20 pending spawn delays; more than 20 pending requests overwrite the
        /// oldest. Slots start empty (-3).
        /// </summary>
        public float[] TimeToSpawn = Enumerable.Repeat(-3f, 20).ToArray();
        public int NextIndex;
        public float SprayTime;
        private int QueueSize;
        
        public static DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems.ParticleSystem particleSystem = null;

        private Vector2 Offset = new Vector2(16,16);
        public EnemySpawnPoint(int spawnID,
            Vector2 position, 
            String spriteName,
            String animation,
            Rectangle bounds,
            DALVEVIK.Settings.EnemySettings settings, 
            List<float> values) : base(spawnID, ""+spawnID)
        {
            this.Position = position;
            if (values.Count >= 2)
            {
                OutForce = new Vector2(values[0], values[1]);
            }

            this.EnemySpriteName = spriteName;
            this.EnemyAnimation = animation;
            this.EnemyBounds = bounds;
            this.EnemySetting = settings;
           
            //So that the spawnpoint is updated so that a spawnpoint behind the viewpoint
            //makes an enemy come.
            if (DeRailGame.Instance.ViewPort.TransformedView.Contains((int)this.Position.X,(int)this.Position.Y))
            {
                this.UpdateMe = true;
            }
        }

        public override void Spawn()
        {
            //If not on screen spawn enemy immediatly
            if (!this.UpdateMe)
            {
                EnemyBase enemy = EnemyBase.NewEnemy(Position, SpriteManager.Instance.GetSprite(EnemySpriteName), EnemyAnimation,
                    EnemyBounds, this.EnemySetting, null);
                enemy.Velocity = OutForce;
                
                if (this.EnemySetting.EnemyType.Equals("Hug"))
                {
                    DeRail_2D.Components.Sound.SoundManager.PlayCue("Hug_Spawn", this);
                }
                
                GameState.Current.ObjectManager.RegisterObject(enemy);
                return;
            }
            if (DeRail_2D.Components.Sound.SoundManager.NumberPlaying("Forecast") == 0)
            {
                DeRail_2D.Components.Sound.SoundManager.PlayCue("Forecast", GameState.Current, false, true);
            }
            //Sets the time to spawn and adds to the queue
            TimeToSpawn[NextIndex++] = this.EnemySetting.SpawnDelay;

            //go to start if at end
            if (NextIndex >= TimeToSpawn.Length)
            {
                NextIndex = 0;
            }
            // Warning spray lasts for the sum of all queued delays, e.g. two 1.5 s spawns give 3
            // s.
            SprayTime += this.EnemySetting.SpawnDelay;
            QueueSize++;
        }

        public override void UpdateLogic(float deltaTime)
        {
            if (SprayTime > 0)
            {
                if (particleSystem != null)
                {
                    if (DeRail_2D.Components.Sound.SoundManager.NumberPlaying("Forecast") < 2)
                    {
                        DeRail_2D.Components.Sound.SoundManager.PlayCue("Forecast", this);
                    }
                    
                    // The same random value is used for X and Y, so particles fall on the diagonal
                    // 0..32 from Position.
                    float rand =(float) DeRailGame.Instance.Random.NextDouble() * 32;
                    Vector2 offset = new Vector2(rand, rand);
                    //One particle in the outgoing direction of the spawnpoint
                    //The other one stays in place
                    for (int i = 0; i < Multiplier; i++)
                    {
                        // A zero OutForce has no direction, so that particle stays in place too.
                        particleSystem.AddParticle(Position + offset, this.OutForce == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(this.OutForce) * EnemySpawnPoint.OutVelocity);
                        particleSystem.AddParticle(Position + offset, Vector2.Zero);
                    }
                }
                SprayTime -= deltaTime;
            }
            //Check the queque if we have any requests
            if (QueueSize > 0)
            {
                // The whole ring, since pending slots can lie past NextIndex once it has wrapped.
                for (int i = 0; i < TimeToSpawn.Length; i++)
                {
                    //-2 is the marker for empty querelements
                    if (TimeToSpawn[i] > -2)
                    {
                        TimeToSpawn[i] -= deltaTime;
                        //time to spawn?
                        if (TimeToSpawn[i] <= 0)
                        {
                            EnemyBase enemy = EnemyBase.NewEnemy(Position, SpriteManager.Instance.GetSprite(EnemySpriteName), EnemyAnimation,
                                EnemyBounds, this.EnemySetting, null);
                            // At most four Hug spawn sounds play at the same time.
                            if (this.EnemySetting.EnemyType.Equals("Hug") && DeRail_2D.Components.Sound.SoundManager.NumberPlaying("Hug_Spawn") < 4)
                            {
                                DeRail_2D.Components.Sound.SoundManager.PlayCue("Hug_Spawn", enemy);
                            }
                            enemy.Velocity = OutForce;
                            
                            //And of course register it to the gamestate
                            GameState.Current.ObjectManager.RegisterObject(enemy);
                            // Marking the slot used and shrinking the count stops the same slot
                            // from spawning twice.
                            TimeToSpawn[i] = -3f;
                            QueueSize--;
                        }
                    }
                }
            }
        }
    }
}

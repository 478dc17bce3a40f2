using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;

namespace DALVEVIK.ParticleSystems
{
    /// <summary>
    /// A special particle that works on a timer, it creates series of explosions
    /// </summary>
    public class MegaExplosion : ParticleSystem
    {
        //dynamic list to deal with the fact that large explosion can exist at the same time.
        private static System.Collections.Generic.List<ParticleInstance> Instances = new List<ParticleInstance>(100);
        
        //The next instance to process (saves time -> since we don't know which are the oldest ones)
        private static int NextInstance = 0;

        //The constructor
        public MegaExplosion()
        {
            // Add explosions for the particle system
            for (int i = 0; i < 500; i++)
            {
                // Every construction adds 500 more shared instances to the static list.
                Instances.Add(new ParticleInstance());
            }
        }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = @"Shaders\Resources\explosion";
            // Each active instance emits 50 particles per update, so the particle cap bounds how
            // many explosions show at once.
            settings.MaxParticles = 5000;
            
            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 15;
            settings.MaxHorizontalVelocity = 150;

            settings.MinVerticalVelocity = 150;
            settings.MaxVerticalVelocity = 300;

            settings.EndVelocity = 0;

            settings.Gravity = new Vector3(0, -50, 0);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 45;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 15;
        }

        /// <summary>
        /// Reset all instances
        /// </summary>
        public static void Clear()
        {
            
            //clear instances
            foreach (ParticleInstance instance in Instances)
            {
                // Instances are zeroed before removal in case other code still holds them.
                instance.TimeLeft = 0;
            }

            //clear list itself
            Instances.Clear();

            //set to start
            NextInstance = 0;
        }

        /// <summary>
        /// Sets the time a explosions should happen
        /// </summary>
        /// <param name="position">The position of the explosions.</param>
        /// <param name="time">The amount of seconds the explosions should happen.</param>
        /// <param name="once">Whether there should be one large explosion, instead of many small ones</param>
        public static void AddInstance(Vector2 position, float time, bool once)
        {
            // Clear empties the pool until a new system fills it again; nothing is added then.
            if (Instances.Count == 0)
                return;
            //set the values to the explosion instance
            Instances[NextInstance].Position = position;
            Instances[NextInstance].Once = once;
            // Ring buffer: once full, the oldest slot is overwritten with no check whether it is
            // still active.
            Instances[NextInstance++].TimeLeft = time; //get the current index, add one afterwards

            //if thei bigger then the list count, start from the beginning
            if (NextInstance >= Instances.Count)
            {
                NextInstance = 0;
            }
        }
        public override void Update(float deltaTime)
        {
            for (int i = 0; i < Instances.Count; i++)
            {
                if (Instances[i].TimeLeft > 0)
                {
                    for (int v = 0; v < 50; v++)
                        AddParticle(Instances[i].Position, Vector2.Zero);

                    // A single explosion emits one burst of 50 particles and is then switched off,
                    // whatever time was given.
                    if (Instances[i].Once)
                    {
                        Instances[i].Once = false;
                        Instances[i].TimeLeft = 0;
                    }
                    else
                    {
                        // Repeating explosions emit every update until the time runs out, so the
                        // particle count depends on frame rate.
                        Instances[i].TimeLeft -= deltaTime; //update
                    }
                }
            }

            base.Update(deltaTime);
        }
    }
}

/*
 * Blood-splat particle system fed by a static pool of emitters that every instance shares.
 * AddInstance writes a position, a duration and a once flag into the next pool slot in ring order.
 * Each Update emits particles at every live emitter and then either counts down its time or, for a
 * one-shot emitter, zeroes it after a single burst. Clear zeroes the emitters and empties the
 * pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;

using Microsoft.Xna.Framework;

namespace DALVEVIK.ParticleSystems
{
    class CatBlood : ParticleSystem
    {
        /// <summary>
        /// Static, so every CatBlood shares this pool; each constructor adds 500 more slots, which
        /// grows the list past its initial capacity of 100.
        /// </summary>
        private static List<ParticleInstance> Instances = new List<ParticleInstance>(100);
        /// <summary>
        /// Index of the slot that AddInstance writes next; it wraps to 0 at the end of the pool.
        /// </summary>
        private static int NextInstance = 0;

        public CatBlood()  : base()
        {
            for (int i = 0; i < 500; i++)
            {
                Instances.Add(new ParticleInstance());
            }
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\BlodSplat";

            settings.MaxParticles = 5000;

            settings.Duration = TimeSpan.FromSeconds(.8f);
            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 40;
            settings.MaxHorizontalVelocity = 60;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 100;

            settings.EndVelocity = 2;

            settings.Gravity = new Vector3(0, -50, 0);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 3;
            settings.MaxStartSize = 11;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 6;
        }

        /// <summary>
        /// Zeroes every emitter, then empties the pool. AddInstance has no slot to use, and adds
        /// nothing, until another CatBlood is constructed.
        /// </summary>
        public static void Clear()
        {
            foreach (ParticleInstance instance in Instances)
            {
                instance.TimeLeft = 0;
            }

            CatBlood.Instances.Clear();

            NextInstance = 0;
        }

        public static void AddInstance(Vector2 position, float time, bool once)
        {
            // Clear empties the pool until a new system fills it again; nothing is added then.
            if (Instances.Count == 0)
                return;
            // With a pool of 500, the 501st call overwrites slot 0, so the oldest emitter is
            // replaced once more than 500 have been added.
            Instances[NextInstance].Position = position;
            Instances[NextInstance].Once = once;
            Instances[NextInstance++].TimeLeft = time;
            if (NextInstance >= Instances.Count)
            {
                NextInstance = 0;
            }
        }

        public override void Update(float deltaTime)
        {
            for(int i = 0; i < Instances.Count; i++)
            {
                if (Instances[i].TimeLeft > 0)
                {
                    // Fifty particles per live emitter per update, all from the emitter's position
                    // with a zero velocity passed in; an emitter that lives two updates adds 100.
                    for (int j = 0; j < 50; j++)
                    {
                        this.AddParticle(Instances[i].Position, Vector2.Zero);
                    }

                    // A one-shot emitter bursts once, whatever time it was given, and is then
                    // zeroed.
                    if (Instances[i].Once)
                    {
                        Instances[i].Once = false;
                        Instances[i].TimeLeft = 0;
                    }
                    else
                    {
                        // Example: a time of 0.1 with updates of 0.05 emits on two updates, after
                        // which TimeLeft reaches 0 and emission stops.
                        Instances[i].TimeLeft -= deltaTime;
                    }
                }
            }

            base.Update(deltaTime);
        }
    }
}

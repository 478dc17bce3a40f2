/*
 * Emits expanding shockwave particles at positions taken from a static pool of instances shared by
 * every MegaShockwave. AddInstance writes into the pool in a ring; Update emits one particle per
 * live instance each frame until its time runs out, or a single one for a one-shot instance, and
 * then lets the base system advance. Clear stops and empties the pool.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;

namespace DALVEVIK.ParticleSystems
{
    public class MegaShockwave : ParticleSystem
    {
        public MegaShockwave()
        {
            // Each construction appends 100 instances to the static pool shared by all systems.
            for (int i = 0; i < 100; i++)
                Instances.Add(new ParticleInstance());
        }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\Shockwave";
            settings.MaxParticles = 10;
            settings.Duration = TimeSpan.FromSeconds(0.5);
            settings.DurationRandomness = 1;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.EndVelocity = 0;
            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;
            settings.MinStartSize = 7;
            settings.MaxStartSize = 7;
            // Particles grow from size 7 to 720 over the half-second duration.
            settings.MinEndSize = 40 * 18;
            settings.MaxEndSize = 40 * 18;
        }

        private static List<ParticleInstance> Instances = new List<ParticleInstance>(100);
        private static int NextInstance = 0;

        public static void Clear()
        {
            foreach (ParticleInstance instance in Instances)
                instance.TimeLeft = 0;
            // Empties the pool, so AddInstance adds nothing until a new MegaShockwave refills it.
            Instances.Clear();
            NextInstance = 0;
        }

        public static void AddInstance(Vector2 position, float time, bool once)
        {
            // Clear empties the pool until a new system fills it again; nothing is added then.
            if (Instances.Count == 0)
                return;
            Instances[NextInstance].Position = position;
            Instances[NextInstance].Once = once;
            Instances[NextInstance++].TimeLeft = time;
            // Wraps the cursor: with 100 instances, the call that writes index 99 sets it back to
            // 0, so the 101st call overwrites the oldest slot.
            NextInstance = NextInstance >= Instances.Count ? 0 : NextInstance;
        }

        public override void Update(float deltaTime)
        {
            for (int i = 0; i < Instances.Count; i++)
            {
                if (Instances[i].TimeLeft > 0)
                {
                    base.AddParticle(Instances[i].Position, Vector2.Zero);
                    // A one-shot instance emits once and is then switched off; the others emit
                    // every frame while TimeLeft counts down by deltaTime.
                    if (Instances[i].Once)
                    {
                        Instances[i].Once = false;
                        Instances[i].TimeLeft = 0;
                    }
                    else
                        Instances[i].TimeLeft -= deltaTime;
                }
            }
            // The base update advances the particles that were already emitted.
            base.Update(deltaTime);
        }
    }
}

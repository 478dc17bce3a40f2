/*
 * A shockwave particle effect driven by a static pool of emitter slots shared by all instances of
 * the class, 100 added per constructed system. AddInstance fills slots round robin, overwriting
 * the oldest. Each Update emits one stationary particle per slot with time left, then the base
 * system advances them. Clear empties the pool until a system is constructed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using Microsoft.Xna.Framework;

namespace DALVEVIK.ParticleSystems
{
    public class BouncingShockwave : ParticleSystem
    {
        public BouncingShockwave()
            : base()
        {
            for (int i = 0; i < 100; i++)
                Instances.Add(new ParticleInstance());
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\Shockwave";
            // Only ten particles may exist at once while every active slot adds one per frame, so
            // ten active slots fill it in a single frame.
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
            // Start and end sizes are fixed rather than ranged, and all velocities are zero, so
            // each wave grows from 7 to 192 in place.
            settings.MinStartSize = 7;
            settings.MaxStartSize = 7;
            settings.MinEndSize = 192;
            settings.MaxEndSize = 192;
        }

        static List<ParticleInstance> Instances = new List<ParticleInstance>(100);

        static int NextInstance = 0;

        public static void Clear()
        {
            foreach (ParticleInstance instance in Instances)
                instance.TimeLeft = 0f;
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
            // With 100 slots, the 101st call wraps round and overwrites the first slot.
            Instances[NextInstance++].TimeLeft = time;
            if (NextInstance >= Instances.Count)
                NextInstance = 0;
        }

        public override void Update(float deltaTime)
        {
            
                for (int i = 0; i < Instances.Count; i++)
                    if (Instances[i].TimeLeft > 0)
                    {
                        AddParticle(Instances[i].Position, Vector2.Zero);
                        // A once slot emits a single particle and is switched off. Other slots
                        // emit one per frame, e.g. time 0.5 at deltaTime 0.125 gives four
                        // particles.
                        if (Instances[i].Once)
                        {
                            Instances[i].Once = false;
                            Instances[i].TimeLeft = 0;
                        }
                        else Instances[i].TimeLeft -= deltaTime;
                    }
            
            base.Update(deltaTime);
        }
    }
}

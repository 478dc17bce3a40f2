/*
 * An explosion particle effect fed by a static pool of emitter slots shared by the whole class.
 * AddInstance writes a position and lifetime into the next slot in round-robin order, overwriting
 * whatever was there. Each Update makes every slot with time left emit a burst before the base
 * system advances the particles. Clear stops and drops all slots, and the pool stays empty until
 * another system is constructed.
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
    public class BouncingExplosion : ParticleSystem
    {
        public BouncingExplosion()
            : base()
        {
            // Each construction appends 500 more slots to the static list, so two constructed
            // systems share 1000.
            for (int i = 0; i < 500; i++)
                Instances.Add(new ParticleInstance());
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\explosion";
            // At fifty particles per active slot per frame, 100 slots active together already ask
            // for 5000 in one frame.
            settings.MaxParticles = 5000;

            settings.Duration = TimeSpan.FromSeconds(2);
            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 3;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = 30;
            settings.MaxVerticalVelocity = 80;
            settings.EndVelocity = 0;

            settings.Gravity = new Vector3(0, -50, 0);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 3;
            settings.MaxStartSize = 11;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 6;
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
            // The index advances after writing and wraps to 0, so with 500 slots the 501st call
            // reuses the first slot.
            Instances[NextInstance++].TimeLeft = time;
            if (NextInstance >= Instances.Count)
                NextInstance = 0;
        }

        public override void Update(float deltaTime)
        {
            for (int i = 0; i < Instances.Count; i++)
                if (Instances[i].TimeLeft > 0)
                {
                    // A once slot emits its 50 particles on a single frame. Other slots emit every
                    // frame until TimeLeft drops to zero or below, e.g. time 1 at deltaTime 0.25
                    // emits on four frames, 200 particles.
                    for (int j = 0; j < 50; j++)
                        AddParticle(Instances[i].Position, Vector2.Zero);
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

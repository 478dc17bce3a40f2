using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating a giant plume of long-lasting smoke.
    /// </summary>
    public class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem()
        {

        }

        /// <summary>
        /// Ten-second particles that drift up while a constant pull to the left and slightly down
        /// acts as wind.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = @"Shaders\Resources\smoke";
            settings.MaxParticles = 600;

            settings.Duration = TimeSpan.FromSeconds(10);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = 10;
            settings.MaxVerticalVelocity = 20;

            // Create a wind-like effect by tugging the particles to the left.
            settings.Gravity = new Vector3(-20, -5, 0);

            // The end velocity is a fraction of the start velocity, so particles slow by a quarter
            // over their life.
            settings.EndVelocity = 0.75f;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 4;
            settings.MaxStartSize = 7;

            // Particles grow from 4..7 up to 35..140 as they age.
            settings.MinEndSize = 35;
            settings.MaxEndSize = 140;
        }
    }
}

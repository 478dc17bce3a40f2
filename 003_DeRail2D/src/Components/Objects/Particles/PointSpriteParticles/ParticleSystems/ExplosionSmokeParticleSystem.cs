/*
 * Defines a smoke particle system by overriding InitializeSettings to overwrite ParticleSettings
 * defaults with fixed values.
 */
#region Includes
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems
{
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem() {}

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            // Caps the live particle count at 200, double the ParticleSettings default of 100.
            settings.MaxParticles = 200;

            // Four seconds, against the default of one.
            settings.Duration = TimeSpan.FromSeconds(4);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 50;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 50;

            // Set gravity upside down, so the smoke will 'fall' upward.
            settings.Gravity = new Vector3(0, -20, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            // Min equals max, so every particle starts at size 7.
            settings.MinStartSize = 7;
            settings.MaxStartSize = 7;

            // End sizes are 10 to 20 times the start size of 7, that is 70 to 140.
            settings.MinEndSize = 10 * 7;
            settings.MaxEndSize = 20 * 7;

        }
    }
}

/*
 * Configures a flame effect for the ParticleSystem base by filling the settings object in
 * InitializeSettings. It adds no behavior of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating a flame effect.
    /// </summary>
    public class FireParticleSystem : ParticleSystem
    {
        public FireParticleSystem()
            : base() { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = @"Shaders\Resources\fire";

            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            // Vertical start speed is symmetric around 0, so particles begin moving either way
            // before the upward Gravity takes over.
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            // Set gravity upside down, so the flames will 'fall' upward.
            settings.Gravity = new Vector3(0, 15, 0);

            // The colors differ only in alpha, 10 to 44 out of 255, so particles keep the
            // texture's color and stay faint, and overlapping particles build up brightness.
            settings.MinColor = new Color(255, 255, 255, 10);
            settings.MaxColor = new Color(255, 255, 255, 44);

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            // End sizes of 10 to 40 exceed start sizes of 5 to 10, so each flame particle grows
            // over its life.
            settings.MinEndSize = 10;
            settings.MaxEndSize = 40;

            // Use alpha blending.
            settings.BlendState = BlendState.AlphaBlend;
        }
    }
}

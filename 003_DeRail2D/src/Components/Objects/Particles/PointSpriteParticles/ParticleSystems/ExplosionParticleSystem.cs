/*
 * Configures an explosion preset by filling a shared ParticleSettings object in
 * InitializeSettings: up to 100 particles lasting about two seconds, randomised horizontal and
 * vertical speeds, gray tints and slow spin. The sprites grow from a start size of 7 to between 70
 * and 140 and are blended additively.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating an explosion.
    /// </summary>
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem()
        {

        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = @"Shaders\Resources\explosion";
            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 20;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 7;
            // Equal minimum and maximum start sizes give every particle the same starting size of
            // 7.
            settings.MaxStartSize = 7;

            settings.MinEndSize = 70;
            settings.MaxEndSize = 140;

            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }
    }
}

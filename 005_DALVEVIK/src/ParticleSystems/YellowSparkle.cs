/*
 * Configures a yellow sparkle particle system. Only InitializeSettings is overridden, so emitting,
 * updating and drawing come from the ParticleSystem base and are driven by the values set here.
 */
using System;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using Microsoft.Xna.Framework;

namespace DALVEVIK.ParticleSystems
{
    public class YellowSparkle : ParticleSystem
    {
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\YellowSparkle";

            settings.MaxParticles = 12000;

            settings.Duration = TimeSpan.FromSeconds(0.5);

            // Equal negative and positive limits on both axes send sparkles out in every direction
            // before the -30 vertical gravity acts on them.
            settings.MinHorizontalVelocity = -100;
            settings.MaxHorizontalVelocity = 100;

            settings.MinVerticalVelocity = -100;
            settings.MaxVerticalVelocity = 100;

            // Constant acceleration will make out particles look slightly more interesting than
            // just having them all float off in a straight line.
            settings.Gravity = new Vector3(0, -30, 0);
            settings.EndVelocity = 2;
            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 20;
            settings.MaxStartSize = 30;

            // End sizes above the start sizes: each sparkle starts at 20–30 and ends at 50–100
            // over its 0.5-second duration.
            settings.MinEndSize = 50;
            settings.MaxEndSize = 100;
        }
    }
}

/*
 * Plain data for one particle: a 2D position, the lifetime left and a once flag, each set by the
 * constructor or left at its default.
 */
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles
{
    public class ParticleInstance
    {
        public Vector2 Position = Vector2.Zero;
        public float TimeLeft;
        public bool Once;

        public ParticleInstance()
        {
        }

        public ParticleInstance(Vector2 position, float time, bool once)
        {
            this.Position = position;
            this.TimeLeft = time;
            this.Once = once;
        }
    }
}

using System.Linq;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles
{
    /// <summary>
    /// Creates particles from a movable emitter point.
    /// </summary>
    public class ParticleEmitter
    {
        /// <summary>
        /// The particlesystem to emit
        /// </summary>
        private ParticleSystems.ParticleSystem particleSystem;
        /// <summary>
        /// The particles per seconds to emitt
        /// </summary>
        private float timeBetweenParticles;
        /// <summary>
        /// The last position
        /// </summary>
        private Vector2 previousPosition;
        /// <summary>
        /// The time left over for the particle creation
        /// </summary>
        private float timeLeftOver;

        /// <summary>
        /// Constructs a new Particle Emitter
        /// </summary>
        /// <param name="particleSystem">The system to emit</param>
        /// <param name="particlesPerSecond">The particles to emit per second</param>
        /// <param name="initialPosition">The initial position</param>
        public ParticleEmitter(ParticleSystems.ParticleSystem particleSystem, 
                               float particlesPerSecond, Vector2 initialPosition)
        {
            this.particleSystem = particleSystem;
            // A particlesPerSecond of zero makes this interval infinite, so no particle is ever
            // emitted; 20 per second gives 0.05 seconds.
            timeBetweenParticles = 1.0f / particlesPerSecond;
            previousPosition = initialPosition;
        }
        /// <summary>
        /// Updates the position of the emitter and emitts the particles depending on the time
        /// </summary>
        /// <param name="elapsedTime">The time since the last update</param>
        /// <param name="newPosition">The new position</param>
        public void Update(float elapsedTime, Vector2 newPosition)
        {
            // A zero elapsed time would divide by zero below; the position is still stored so the
            // next frame lerps from the right place.
            if (elapsedTime > 0)
            {
                Vector2 velocity = (newPosition - previousPosition) / elapsedTime;
                float timeToSpend = timeLeftOver + elapsedTime;
                // Starting at minus the carried-over time keeps the spacing even across frames.
                // With 0.03 left over, an interval of 0.05 and a 0.1 frame, particles are placed
                // at 0.02 and 0.07.
                float currentTime = -timeLeftOver;
                // The strict comparison leaves an exactly full interval in timeLeftOver until the
                // next frame.
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;
                    // mu is the fraction of the frame at which this particle spawns, used to place
                    // it along the path the emitter moved this frame.
                    float mu = currentTime / elapsedTime;
                    Vector2 position = Vector2.Lerp(previousPosition, newPosition, mu);
                    particleSystem.AddParticle(position, velocity);
                }
                timeLeftOver = timeToSpend;
            }
            previousPosition = newPosition;
        }
    }
}

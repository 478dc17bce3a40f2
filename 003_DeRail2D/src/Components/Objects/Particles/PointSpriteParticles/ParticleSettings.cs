#region Includes
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
#endregion

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles
{
    /// <summary>
    /// Per-system tuning values; each range is a Min/Max pair, and Min should not exceed Max.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>
        /// Name of the texture to use.
        /// </summary>
        public string TextureName;
        /// <summary>
        /// The maximum number of particles that can not be exceeded.
        /// </summary>
        public int MaxParticles = 100;   
        /// <summary>
        /// How long the particle should live.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        /// <summary>
        /// If greater than zero, some particles will last a shorter time than others.
        /// </summary>
        public float DurationRandomness;

        /// <summary>
        /// Controls how much particles are influenced by the
        /// velocity of the object which is moving the emitter.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;
        /// <summary>
        /// Constrains the horizontal velocity.
        /// </summary>
        public float MinHorizontalVelocity;
        /// <summary>
        /// Max pairs with MinHorizontalVelocity above.
        /// </summary>
        public float MaxHorizontalVelocity;
        /// <summary>
        /// Constrains the vertical velocity.
        /// </summary>
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;

        /// <summary>
        /// Range of values controlling the particle rotation speed.
        /// </summary>
        public float MinRotateSpeed;
        /// <summary>
        /// Rotation speed range; a negative Min lets particles spin either way.
        /// </summary>
        public float MaxRotateSpeed;

        /// <summary>
        /// Constrains the gravity setting. 
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;

        /// <summary>
        /// Controls how much particles are affected over time. 
        /// </summary>
        public float EndVelocity = 1;

        /// <summary>
        /// Range of values controlling the particle color tint.
        /// </summary>
        public Color MinColor = Color.White;
        /// <summary>
        /// Both default to White, so particles are untinted unless a system sets these.
        /// </summary>
        public Color MaxColor = Color.White;

        /// <summary>
        /// Range of values controlling how the particle sizes
        /// change over their lifetimes.
        /// </summary>
        public float MinStartSize = 100;
        /// <summary>
        /// The defaults keep all four sizes at 100, so particles do not change size unless a system
        /// sets them.
        /// </summary>
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        /// <summary>
        /// BlendState.NonPremultiplied by default
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}

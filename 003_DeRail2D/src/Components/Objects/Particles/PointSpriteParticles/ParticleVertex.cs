using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles
{
    /// <summary>
    /// Particle structure whith all vertex data for the shader
    /// </summary>
    public struct ParticleVertex
    {
        /// <summary>
        /// The size in bytes of the structure
        /// </summary>
        public const int SizeInBytes = 36;
        /// <summary>
        /// The corner to draw
        /// </summary>
        public Short2 Corner;
        /// <summary>
        /// Position of the particle
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Velocity of the particle
        /// </summary>
        public Vector3 Velocity;
        /// <summary>
        /// A random value to distribute the particles over the screen
        /// </summary>
        public Color Random;
        /// <summary>
        /// The time since the creation of the particle
        /// </summary>
        public float Time;
        /// <summary>
        /// The structure of the vertexdeclaration
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4 , VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement( 16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement( 28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );
    }
}

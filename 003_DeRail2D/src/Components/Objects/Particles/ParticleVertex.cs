/*
 * Describes one particle vertex for the GPU: a position, a texture coordinate and a float instance
 * index packed into 20 bytes. The vertex layout matches those byte offsets, and a shared vertex
 * declaration is built on first use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.Particles
{
    public struct ParticleVertex
    {
        /// <summary>
        /// Five 4-byte floats: two for each Vector2 and one for InstanceIndex.
        /// </summary>
        public const int SizeInBytes = 5 * 4;

        public Vector2 Position;
        public Vector2 Texcoord;
        public float InstanceIndex;

        /// <summary>
        /// The instance index is passed as a second texture coordinate channel (usage index 1) at
        /// byte 16, after the two 8-byte vectors.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
                new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
                new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(16, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1)
            };

        public ParticleVertex(Vector2 position, Vector2 texcoord, float instanceIndex)
        {
            Position = position;
            Texcoord = texcoord;
            InstanceIndex = instanceIndex;
        }

        public static void VertexDeclarationDispose()
        {
            vertex_declaration.Dispose();
        }

        static VertexDeclaration vertex_declaration = null;
        /// <summary>
        /// The setter replaces the cached declaration, so the getter returns that one instead of
        /// building its own.
        /// </summary>
        public static VertexDeclaration VertexDeclaration
        {
            get
            {
                if(vertex_declaration == null)
                    vertex_declaration = new VertexDeclaration(VertexElements);
                return vertex_declaration;
            }
            set
            {
                vertex_declaration = value;
            }
        }
    }
}

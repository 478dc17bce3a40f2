#region Includes
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace DeRail_2D.Components.Objects.Particles
{
    /// <summary>
    /// Holds one shared quad vertex buffer and index buffer, sized for BatchSize particles, for
    /// every particle system.
    /// </summary>
    public class ParticleFactory
    {
        /// <summary>
        /// 16384 particles times 4 vertices is 65536, the most a 16-bit index can address (0 to
        /// 65535); raising it makes the ushort casts wrap around.
        /// </summary>
        public const short BatchSize = 16384;
        private static VertexBuffer vertex_buffer;
        private static IndexBuffer index_buffer;

        public ParticleFactory() { }
        /// <summary>
        /// Throws until the overload taking a GraphicsDevice has run, for example through
        /// Initialize.
        /// </summary>
        public static VertexBuffer VertexBuffer() 
        {
            if (vertex_buffer == null)
                throw new Exception("VertexBuffer has not been defined by a " +
                    "call to 'VertexBuffer(GraphicsDevice GD)' yet!");

            return vertex_buffer;
        }
        public static VertexBuffer VertexBuffer(GraphicsDevice GD)
        {
            // Created once; later calls ignore GD and return the first buffer, even for a
            // different device.
            if (vertex_buffer == null)
            {
                vertex_buffer = new VertexBuffer(GD,
                    ParticleVertex.VertexDeclaration, BatchSize * 4,
                    BufferUsage.WriteOnly);

                List<ParticleVertex> particles =
                    new List<ParticleVertex>(BatchSize * 4);
                // four vertices per particle
                for (int i = 0; i < BatchSize; i++)
                {
                    // Each particle gets a unit quad centred on the origin with corner UVs, tagged
                    // with its index i so the shader can find its data.
                    particles.Add(new ParticleVertex(new Vector2(-0.5f, 0.5f), 
                        new Vector2(0, 0), i));
                    particles.Add(new ParticleVertex(new Vector2(0.5f, 0.5f), 
                        new Vector2(1, 0), i));
                    particles.Add(new ParticleVertex(new Vector2(-0.5f, -0.5f),
                        new Vector2(0, 1), i));
                    particles.Add(new ParticleVertex(new Vector2(0.5f, -0.5f), 
                        new Vector2(1, 1), i));
                }

                vertex_buffer.SetData<ParticleVertex>(particles.ToArray());
            }

            return vertex_buffer;
        }

        public static IndexBuffer IndexBuffer()
        {
            if (index_buffer == null)
                throw new Exception("IndexBuffer has not been defined by a " +
                    "call to 'IndexBuffer(GraphicsDevice GD)' yet!");

            return index_buffer;
        }

        /// <summary>
        /// Created once; later calls ignore GD and return the buffer already made.
        /// </summary>
        public static IndexBuffer IndexBuffer(GraphicsDevice GD)
        {
            if (index_buffer == null)
            {
                index_buffer = new IndexBuffer(GD, IndexElementSize.SixteenBits,
                BatchSize * 2 * 3, BufferUsage.WriteOnly);

                // Create and populate the index buffer.
                List<ushort> indices = new List<ushort>(BatchSize * 2 * 3);

                // Two triangles per quad: (2,0,1) and (1,3,2), offset by 4 per particle; for i = 1
                // that is 6,4,5 and 5,7,6.
                for (int i = 0; i < BatchSize; i++)
                {
                    // two triangles per particle
                    indices.Add((ushort)(4 * i + 2));
                    indices.Add((ushort)(4 * i));
                    indices.Add((ushort)(4 * i + 1));
                    indices.Add((ushort)(4 * i + 1));
                    indices.Add((ushort)(4 * i + 3));
                    indices.Add((ushort)(4 * i + 2));
                }

                index_buffer.SetData(indices.ToArray());
            }

            return index_buffer;
        }

        /// <summary>
        /// Must run before the parameterless VertexBuffer or IndexBuffer are called, or they throw.
        /// </summary>
        public static void Initialize(GraphicsDevice GD)
        {
            VertexDeclaration declaration = ParticleVertex.VertexDeclaration;
            IndexBuffer(GD);
            VertexBuffer(GD);
        }

        /// <summary>
        /// Creates a texture to store many shader constants for many instances of a shader
        /// </summary>
        /// <param name="gd">The graphics device</param>
        /// <param name="format">The surface format</param>
        /// <param name="instances">The maximum number of instances</param>
        /// <param name="valuesperinstance">The number of unique (x,y,z,w) constants per instance</param>
        /// <param name="valuesperpixel">The number of unique (x,y,z,w) constants per individual pixel(SurfaceFormat.Single = 1, SurfaceFormat.Vector2 = 2, SurfaceFormat.Vector4 = 4)</param>
        /// <param name="size">The number of pixels in the returned texture</param>
        /// <param name="Instances">The total number of instances this texture can support(should be same or greater than the instances variable)</param>
        /// <param name="InstanceDeltas">How far apart each instance is sources for texture sampling
        /// example: </br>
        ///        sourceX = (instanceX + 0.5) * instanceDeltaX;</br>
        ///        sourceY = (instanceY + 0.5) * instanceDeltaY;
        /// </param>
        /// <param name="ValueDelta">Offsets from the source to other constants</param>
        /// <returns>A storage texture object</returns>
        public static Texture2D CreateStorageTexture(GraphicsDevice gd, SurfaceFormat format, int instances, int valuesperinstance, int valuesperpixel,
            out int size, out Vector2 Instances, out Vector2 InstanceDeltas, out float ValueDelta)
        {
            //trim unnecessary instances
            if (instances > BatchSize)
                instances = BatchSize;

            // Rounded up; e.g. 4 values per instance and 4 per pixel gives 1 texel per instance, and
            // 6 values at 4 per pixel give 2.
            int valuespertexel = (int)Math.Ceiling((float)valuesperinstance / (float)valuesperpixel);
            // Rounded up below, e.g. 100 instances with 1 texel each give 100 clusters.
            float clusters = (float)instances / (float)valuespertexel;

            int clusterCount = (int)clusters;
            if (clusters - clusterCount > 0.0f)
                clusterCount++;

            // Side length is the ceiling of the square root of the cluster count, e.g. 100 gives
            // 10 and 101 gives 11.
            float exactSide = (float)Math.Sqrt(clusterCount);
            int side = (int)exactSide;
            if (exactSide - side > 0.0f)
                side++;

            // Example: side 10 and 2 texels per instance give Instances (10, 20), a 20x20 texture,
            // and size 400.
            Instances = new Vector2(side, side * valuespertexel);
            InstanceDeltas = new Vector2(1.0f / Instances.X, 1 / Instances.Y);
            ValueDelta = 1.0f / (side * valuespertexel);

            size = side * valuespertexel * (side * valuespertexel);
            return new Texture2D(gd,
                side * valuespertexel,
                side * valuespertexel,
                false, format);
        }
    }
}

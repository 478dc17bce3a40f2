/*
 * Renders a pool of particles on the GPU in batches. Each frame Draw asks every particle to write
 * its position data and alpha into two CPU-side arrays, uploads those arrays into float storage
 * textures that the effect samples, and issues one indexed draw per batch. The constructor sizes
 * those textures through ParticleFactory and passes their layout values, plus a fixed 1280x720
 * orthographic view-projection, to the effect, so the effect must expose every parameter named
 * there. HasActiveParticles gates both Update and Draw: ActivatedParticles sets it, and Flush or a
 * Draw that finds no particle to add clears it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DeRail_2D.Components.Objects.Particles
{
    public class ParticleSystem : DeRailObject
    {
        protected GraphicsDevice GraphicsDevice;
        protected Texture2D Texture;
        protected Effect Effect;
        protected Matrix ViewProjection;
        /// <summary>
        /// Index (0 or 1) of the storage texture pair the next batch is uploaded into;
        /// DrawCurrentBatch flips it after every batch.
        /// </summary>
        protected int bufferinuse = 0;
        protected List<Particle> Particles = new List<Particle>();
        /// <summary>
        /// Two textures of each kind let consecutive batches upload into different textures rather
        /// than overwriting the one bound for the batch just drawn.
        /// </summary>
        protected Texture2D[] WorldsTexture = new Texture2D[2];
        protected Texture2D[] AlphasTexture = new Texture2D[2];
        /// <summary>
        /// Staging arrays sized by ParticleFactory to the texel counts of the storage textures;
        /// particles write into them by batch slot, and the whole array is uploaded once per batch.
        /// </summary>
        protected Vector2[] WorldsData;
        protected float[] AlphasData;
        public Vector3 ScaleFactor = Vector3.One;
        protected bool HasActiveParticles = false;

        public ParticleSystem(GraphicsDevice gd, Effect effect, Texture2D texture, Vector2 position, int maxParticles)
        {
            Particles = new List<Particle>(maxParticles);
            GraphicsDevice = gd;

            Effect = effect;
            Vector2 WorldInstances;
            Vector2 WorldInstanceDeltas;
            int worldTexels;
            float valueDelta;
            // Both textures of a pair are created with the same arguments, so the out values from
            // the second call match the first and only one set is kept.
            WorldsTexture[0] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Vector2, maxParticles, 16, 2, out worldTexels, out WorldInstances, out WorldInstanceDeltas, out valueDelta);
            WorldsTexture[1] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Vector2, maxParticles, 16, 2, out worldTexels, out WorldInstances, out WorldInstanceDeltas, out valueDelta);
            WorldsData = new Vector2[worldTexels];

            Vector2 AlphaInstances;
            Vector2 AlphaInstanceDeltas;
            int alphaTexels;
            float alphaValueDelta;
            AlphasTexture[0] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Single, maxParticles, 1, 1, out alphaTexels, out AlphaInstances, out AlphaInstanceDeltas, out alphaValueDelta);
            AlphasTexture[1] = ParticleFactory.CreateStorageTexture(gd, SurfaceFormat.Single, maxParticles, 1, 1, out alphaTexels, out AlphaInstances, out AlphaInstanceDeltas, out alphaValueDelta);
            AlphasData = new float[alphaTexels];

            SetTexture(texture);

            Position = position;

            //initialize the view and projection matrices
            Matrix view = Matrix.CreateLookAt(new Vector3(640, -360, 1), new Vector3(640, -360, 0), Vector3.Up);
            // The camera sits one unit in front of (640, -360) looking down -Z, so the 1280x720
            // orthographic volume spans x 0 to 1280 and y -720 to 0, with near 0 and far 10.
            Matrix proj = Matrix.CreateOrthographic(1280, 720, 0, 10);
            
            //precalculate the viewprojection
            ViewProjection = view * proj;

            Effect.Parameters["ViewProjection"].SetValue(ViewProjection);

            Effect.Parameters["WorldInstances"].SetValue(WorldInstances);
            Effect.Parameters["WorldInstanceDeltas"].SetValue(WorldInstanceDeltas);
            Effect.Parameters["WorldValueDelta"].SetValue(valueDelta);
            // W_HP and A_HP receive half of the value step reported for the world and alpha
            // textures respectively.
            Effect.Parameters["W_HP"].SetValue(valueDelta * 0.5f);
            Effect.Parameters["A_HP"].SetValue(alphaValueDelta * 0.5f);

            Effect.Parameters["AlphaInstances"].SetValue(AlphaInstances);
            Effect.Parameters["AlphaInstanceDeltas"].SetValue(AlphaInstanceDeltas);
        }

        /// <summary>
        /// Releases the four storage textures when the system is collected; nothing else in this
        /// class disposes them.
        /// </summary>
        ~ParticleSystem()
        {
            WorldsTexture[0].Dispose();
            WorldsTexture[1].Dispose();
            AlphasTexture[0].Dispose();
            AlphasTexture[1].Dispose();
        }

        public void SetTexture(Texture2D texture)
        {
            Texture = texture;
            Effect.Parameters["Texture"].SetValue(Texture);
            // The scale comes from the texture size in pixels, so a 64x32 texture gives (64, 32,
            // 1).
            ScaleFactor = new Vector3(Texture.Width, Texture.Height, 1f);
        }

        public override void Update(float deltaTime)
        {

            // While the system is marked inactive, particles are not advanced even if some are
            // still alive.
            if (!HasActiveParticles)
                return;

            for (int i = 0; i < Particles.Count; i++)
            {
                Particles[i].Update(deltaTime);
            }
        }

        /// <summary>
        /// Kills every particle and marks the system inactive, so Update and Draw return at once
        /// until ActivatedParticles is called.
        /// </summary>
        public virtual void Flush()
        {
            for (int i = 0; i < Particles.Count; i++)
            {
                Particles[i].Kill();
            }

            HasActiveParticles = false;
        }

        public void ActivatedParticles()
        {
            HasActiveParticles = true;
        }

        protected void ClearDataArrays()
        {
            // Walks the world array and zeroes the alpha array only for the indices it has.
            for (int i = 0; i < WorldsData.Length; i++)
            {
                WorldsData[i] = Vector2.Zero;

                if (i < AlphasData.Length)
                {
                    AlphasData[i] = 0f;
                }
            }
        }

        public override void Draw(float deltaTime)
        {
            // This early return also skips base.Draw.
            if (!HasActiveParticles)
                return;

            int countParticles = 0;
            int numInBatch = 0;
            // Walks the list backwards. Each particle that AddToMatrices accepts takes the next
            // slot numInBatch; once a batch reaches ParticleFactory.BatchSize it is drawn and the
            // slot counter restarts at 0.
            for (int i = Particles.Count - 1; i >= 0; i--)
            {
                if (Particles[i].AddToMatrices(ref WorldsData, ref AlphasData, numInBatch))
                {
                    numInBatch++;
                    countParticles++;

                    if ((numInBatch) == ParticleFactory.BatchSize)
                    {
                        DrawCurrentBatch(numInBatch);
                        numInBatch = 0;
                    }
                }
            }

            // Draws the remaining partial batch. With a BatchSize of 100 and 250 accepted
            // particles, that means two full batches and this final one of 50; a count of 0 is
            // ignored by DrawCurrentBatch.
            DrawCurrentBatch(numInBatch);

            // If no particle was accepted, nothing is alive to show, so the system goes inactive.
            if (countParticles == 0)
            {
                HasActiveParticles = false;
            }

            base.Draw(deltaTime);
        }

        protected virtual void DrawCurrentBatch(int count)
        {
            if (count < 1 || count > ParticleFactory.BatchSize)
                return;

            // Uploads the whole staging arrays, though only the first count quads are drawn from
            // them.
            WorldsTexture[bufferinuse].SetData(WorldsData);
            AlphasTexture[bufferinuse].SetData(AlphasData);
            Effect.Parameters["ParticleWorlds"].SetValue(WorldsTexture[bufferinuse]);
            Effect.Parameters["ParticleAlphas"].SetValue(AlphasTexture[bufferinuse]);
            bufferinuse++;
            if (bufferinuse > 1) bufferinuse = 0;

            Effect.CurrentTechnique.Passes[0].Apply();

            // Each particle is one quad of 4 vertices and 2 triangles, so a count of 3 draws 12
            // vertices and 6 triangles.
            GraphicsDevice.DrawIndexedPrimitives(
                PrimitiveType.TriangleList, 0, 0,
                4 * count, 0, 2 * count);

        }
    }
}

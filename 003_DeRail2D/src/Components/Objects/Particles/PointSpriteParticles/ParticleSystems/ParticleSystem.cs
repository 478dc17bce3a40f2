using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems
{
    /// <summary>
    /// Base of the point-sprite particle systems. Each particle is a quad of four vertices in a
    /// dynamic vertex buffer used as a ring: particles are added at the end and retired from the
    /// front once older than the settings' duration. The effect moves and fades them by the time
    /// they were added, so only new particles are ever written to the buffer.
    /// </summary>
    public abstract class ParticleSystem : DeRailObject
    {
        protected ParticleSettings settings = new ParticleSettings();
        protected ContentManager content;

        protected Effect particleEffect;
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectViewportScaleParameter;
        protected EffectParameter effectTimeParameter;

        protected DynamicVertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;

        private ParticleVertex[] particles;

        // The ring of particles, in quads: [firstActive, firstNew) are in the vertex buffer and
        // alive, [firstNew, firstFree) wait to be copied there, [firstFree, firstRetired) are free,
        // [firstRetired, firstActive) are dead but may still be read by the GPU.
        private int firstActiveParticle;
        private int firstNewParticle;
        private int firstFreeParticle;
        private int firstRetiredParticle;

        private float currentTime;
        private int drawCounter;

        private static Random random = new Random();

        protected ParticleSystem()
        {
            content = DeRailGame.Instance.Content;

            InitializeSettings(settings);
            particles = new ParticleVertex[settings.MaxParticles * 4];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }

            LoadContent();
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        /// <summary>
        /// Loads the effect and builds the vertex buffer (four vertices a particle) and the index
        /// buffer (two triangles a particle).
        /// </summary>
        protected virtual void LoadContent()
        {
            LoadParticleEffect();

            GraphicsDevice device = DeRailGame.Instance.GraphicsDevice;
            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration, settings.MaxParticles * 4, BufferUsage.WriteOnly);

            ushort[] indices = new ushort[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            indexBuffer = new IndexBuffer(device, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// Loads a private copy of the particle effect and sets the parameters that come from the
        /// settings.
        /// </summary>
        protected virtual void LoadParticleEffect()
        {
            particleEffect = content.Load<Effect>("Shaders\\ParticleEffect").Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            parameters["Texture"].SetValue(content.Load<Texture2D>(settings.TextureName));
        }

        /// <summary>
        /// Ages the particles and retires those past their duration.
        /// </summary>
        public override void Update(float deltaTime)
        {
            currentTime += deltaTime;

            RetireActiveParticles();
            FreeRetiredParticles();

            // With nothing alive the clock restarts, which keeps the times small and exact.
            if (firstActiveParticle == firstFreeParticle)
                currentTime = 0;
            if (firstRetiredParticle == firstActiveParticle)
                drawCounter = 0;
        }

        private void RetireActiveParticles()
        {
            float particleDuration = (float)settings.Duration.TotalSeconds;

            while (firstActiveParticle != firstNewParticle)
            {
                float particleAge = currentTime - particles[firstActiveParticle * 4].Time;
                if (particleAge < particleDuration)
                    break;

                // The frame count tells FreeRetiredParticles when the GPU is done with it.
                particles[firstActiveParticle * 4].Time = drawCounter;

                firstActiveParticle++;
                if (firstActiveParticle >= settings.MaxParticles)
                    firstActiveParticle = 0;
            }
        }

        private void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                // A particle retired less than three draws ago may still be in use by the GPU.
                int age = drawCounter - (int)particles[firstRetiredParticle * 4].Time;
                if (age < 3)
                    break;

                firstRetiredParticle++;
                if (firstRetiredParticle >= settings.MaxParticles)
                    firstRetiredParticle = 0;
            }
        }

        /// <summary>
        /// Adds one particle, moving with the given velocity plus the settings' random spread. A
        /// full ring drops it.
        /// </summary>
        public void AddParticle(Vector2 position, Vector2 velocity)
        {
            int nextFreeParticle = firstFreeParticle + 1;
            if (nextFreeParticle >= settings.MaxParticles)
                nextFreeParticle = 0;
            if (nextFreeParticle == firstRetiredParticle)
                return;

            Vector3 velocity3 = new Vector3(velocity, 0) * settings.EmitterVelocitySensitivity;

            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity3.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity3.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity3.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            Color randomValues = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));

            for (int i = 0; i < 4; i++)
            {
                particles[firstFreeParticle * 4 + i].Position = new Vector3(position, 0);
                particles[firstFreeParticle * 4 + i].Velocity = velocity3;
                particles[firstFreeParticle * 4 + i].Random = randomValues;
                particles[firstFreeParticle * 4 + i].Time = currentTime;
            }

            firstFreeParticle = nextFreeParticle;
        }

        /// <summary>
        /// Drops every particle at once.
        /// </summary>
        public void ClearParticles()
        {
            firstActiveParticle = 0;
            firstNewParticle = 0;
            firstFreeParticle = 0;
            firstRetiredParticle = 0;
            currentTime = 0;
            drawCounter = 0;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            effectViewParameter.SetValue(view);
            effectProjectionParameter.SetValue(projection);
        }

        public override void Draw(float deltaTime)
        {
            GraphicsDevice device = DeRailGame.Instance.GraphicsDevice;

            if (vertexBuffer.IsContentLost)
                vertexBuffer.SetData(particles);

            if (firstNewParticle != firstFreeParticle)
                AddNewParticlesToVertexBuffer();

            if (firstActiveParticle != firstFreeParticle)
            {
                device.BlendState = settings.BlendState;
                device.DepthStencilState = DepthStencilState.DepthRead;

                effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                effectTimeParameter.SetValue(currentTime);

                device.SetVertexBuffer(vertexBuffer);
                device.Indices = indexBuffer;

                foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    if (firstActiveParticle < firstFreeParticle)
                    {
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
                    }
                    else
                    {
                        // The live range wraps round the end of the ring: two draws.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);
                        if (firstFreeParticle > 0)
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFreeParticle * 2);
                    }
                }

                device.DepthStencilState = DepthStencilState.Default;
            }

            drawCounter++;
        }

        private void AddNewParticlesToVertexBuffer()
        {
            int stride = ParticleVertex.SizeInBytes;

            if (firstNewParticle < firstFreeParticle)
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles, firstNewParticle * 4, (firstFreeParticle - firstNewParticle) * 4, stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles, firstNewParticle * 4, (settings.MaxParticles - firstNewParticle) * 4, stride, SetDataOptions.NoOverwrite);
                if (firstFreeParticle > 0)
                    vertexBuffer.SetData(0, particles, 0, firstFreeParticle * 4, stride, SetDataOptions.NoOverwrite);
            }

            firstNewParticle = firstFreeParticle;
        }
    }
}

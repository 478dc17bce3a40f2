/*
 * Configures and builds a point-sprite particle system whose particles are drawn by a gravity-hole
 * shader. InitializeSettings fixes the spawn ranges, lifetime, rotation and sizes. LoadContent
 * then loads the shader and allocates GPU buffers sized from MaxParticles, so the settings must be
 * in place before it runs. GravityHoles and NumHoles are exposed so other code can set hole data
 * on the shader, and Clear releases the buffers and shader and unregisters the system.
 */
using System;

using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using DeRail_2D;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;

using DALVEVIK.StageElements;

namespace DALVEVIK.ParticleSystems
{
    public class HugGravityHole : ParticleSystem
    {
        /// <summary>
        /// Handles to the shader's hole parameters, cached by LoadParticleEffect; they stay null
        /// until it has run.
        /// </summary>
        public EffectParameter GravityHoles;
        public EffectParameter NumHoles;

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\HugSplat";

            // Sizes both GPU buffers: 12000 particles need 48000 vertices and 72000 indices.
            settings.MaxParticles = 12000;

            settings.Duration = TimeSpan.FromSeconds(1);


            settings.MinHorizontalVelocity = -340;
            settings.MaxHorizontalVelocity = 340;
            settings.MinVerticalVelocity = -340;
            settings.MaxVerticalVelocity = 340;
            settings.Gravity = new Vector3(480, 720, 0);
            settings.EndVelocity = 0;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 10;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 20;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 10;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;
        }
        
        protected override void LoadContent()
        {
            LoadParticleEffect();

            // Four vertices per particle, one for each corner of its quad.
            vertexBuffer = new DynamicVertexBuffer(DeRailGame.Instance.GraphicsDevice, ParticleVertex.VertexDeclaration,
                                                   settings.MaxParticles * 4, BufferUsage.WriteOnly);

            // Each quad is two triangles, corners 0-1-2 and 0-2-3, sharing the 0-2 diagonal; the
            // pattern never changes, so it is filled once here.
            ushort[] indices = new ushort[settings.MaxParticles * 6];

            for (int i = 0; i < settings.MaxParticles; i++)
            {
                // The ushort cast needs MaxParticles * 4 - 1 to stay within 65535, so MaxParticles
                // can be at most 16384; at 12000 the largest index is 47999.
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);

                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(DeRailGame.Instance.GraphicsDevice, typeof(ushort),
                                          indices.Length, BufferUsage.WriteOnly);

            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// After this the system holds only disposed resources, so it should not be drawn again
        /// unless LoadContent runs anew.
        /// </summary>
        public void Clear()
        {
            vertexBuffer.Dispose();
            indexBuffer.Dispose();
            particleEffect.Dispose();
            this.UnRegister();
        }

        protected override void LoadParticleEffect()
        {

            // The loaded effect is cloned so the parameter values set below belong to this system
            // alone, not to the instance the content manager shares.
            Effect effect = content.Load<Effect>("Shaders\\GravityHoleParticleEffect");
            particleEffect = effect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            // These four are only cached as handles here, unlike the constant settings below,
            // which are written once.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());

            parameters["RotateSpeed"].SetValue(
                new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));

            parameters["StartSize"].SetValue(
                new Vector2(settings.MinStartSize, settings.MaxStartSize));

            parameters["EndSize"].SetValue(
                new Vector2(settings.MinEndSize, settings.MaxEndSize));

            GravityHoles = parameters["GravityHoles"];
            NumHoles = parameters["NumHoles"];

            // Set the particle texture.
            Texture2D texture = content.Load<Texture2D>(settings.TextureName);

            parameters["Texture"].SetValue(texture);
        }


    }
}

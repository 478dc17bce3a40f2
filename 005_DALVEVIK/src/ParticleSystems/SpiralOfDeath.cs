/*
 * Configures a particle system of up to 12000 white particles that stay where they are emitted,
 * rotate, and shrink over 1.5 seconds. LoadContent builds the vertex and index buffers, and
 * LoadParticleEffect loads the spiral particle shader in place of the default one and fills its
 * parameters. Both the buffer sizes and the shader values are read from the settings object filled
 * in InitializeSettings.
 */
using System;
using System.Linq;
using DeRail_2D;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;

namespace DALVEVIK.ParticleSystems
{
    public class SpiralOfDeath: DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems.ParticleSystem
    {
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\Starry";
            // MaxParticles sizes both buffers: 12000 particles need 48000 vertices and 72000
            // indices, and the largest vertex index, 47999, still fits in a ushort.
            settings.MaxParticles = 12000;
            settings.Duration = TimeSpan.FromSeconds(1.5);
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.Gravity = new Vector3(0, 0, 0);
            settings.EndVelocity = 0;
            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 10;
            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;
            settings.MinEndSize = 1;
            settings.MaxEndSize = 5;
            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;
        }

        protected override void LoadContent()
        {
            LoadParticleEffect();
            // Four vertices per particle, one for each corner of its quad.
            vertexBuffer = new DynamicVertexBuffer(DeRailGame.Instance.GraphicsDevice,
                ParticleVertex.VertexDeclaration,
                settings.MaxParticles * 4, BufferUsage.WriteOnly);

            // Create and populate the index buffer.
            ushort[] indices = new ushort[settings.MaxParticles * 6];

            // Each quad is drawn as two triangles that share the 0–2 diagonal; particle 1 uses
            // vertices 4 to 7, giving indices 4, 5, 6 and 4, 6, 7.
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);

                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            // With ushort indices, vertex numbers are limited to 65535, which holds only while
            // MaxParticles is at most 16384.
            indexBuffer = new IndexBuffer(DeRailGame.Instance.GraphicsDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        protected override void LoadParticleEffect()
        {
            // Create a new Effect object, loaded from our Resources content list.
            // We clone it because each particle system needs an individual Effect
            // object: they are used slightly differently
            Effect loadedEffect = content.Load<Effect>("Shaders\\SpiralParticleEffect");
            particleEffect = loadedEffect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            // Look up standard parameters.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            // Set the values of parameters defined by this ParticleSettings class.
            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            // These values come from the settings object, so a change in InitializeSettings
            // reaches the shader when the effect is loaded.
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());

            // Each range is passed as a Vector2 holding its minimum and its maximum.
            parameters["RotateSpeed"].SetValue(
                new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));

            parameters["StartSize"].SetValue(
                new Vector2(settings.MinStartSize, settings.MaxStartSize));

            parameters["EndSize"].SetValue(
                new Vector2(settings.MinEndSize, settings.MaxEndSize));

            // Load the particle texture, and set it onto the effect.
            Texture2D texture = content.Load<Texture2D>(settings.TextureName);

            // The texture is loaded by the name given in TextureName and bound to the effect's
            // Texture parameter.
            parameters["Texture"].SetValue(texture);
        }
    }
}

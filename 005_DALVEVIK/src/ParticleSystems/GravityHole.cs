using DeRail_2D;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace DALVEVIK.ParticleSystems
{
    /// <summary>
    /// Particle system whose shader bends particles toward gravity holes that callers set through
    /// the exposed parameters.
    /// </summary>
    public class GravityHole : ParticleSystem
    {
        /// <summary>
        /// Handles to shader parameters that callers fill each frame with hole data and the hole
        /// count.
        /// </summary>
        public EffectParameter GravityHoles;
        public EffectParameter NumHoles;

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Shaders\\Resources\\BlodSplat";
            settings.MaxParticles = 12000;
            settings.Duration = TimeSpan.FromSeconds(1);
            settings.MinHorizontalVelocity = -340;
            settings.MaxHorizontalVelocity = 340;
            settings.MinVerticalVelocity = -340;
            settings.MaxVerticalVelocity = 340;

            // Constant acceleration will make out particles look slightly more interesting than
            // just having them all float off in a straight line.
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

        /// <summary>
        /// Builds buffers here instead of in the base so this system uses its own effect.
        /// </summary>
        protected override void LoadContent()
        {
            LoadParticleEffect();

            // Four vertices per particle: 12000 × 4 = 48000.
            vertexBuffer = new DynamicVertexBuffer((DeRail_2D.DeRailGame.Instance).GraphicsDevice, ParticleVertex.VertexDeclaration, settings.MaxParticles * 4, BufferUsage.WriteOnly);

            // Index buffer can be created just once, and never written to.
            ushort[] indices = new ushort[settings.MaxParticles * 6];

            // Each particle is a quad drawn as two triangles, (0,1,2) and (0,2,3).
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            indexBuffer = new IndexBuffer((DeRail_2D.DeRailGame.Instance).GraphicsDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// Every parameter name must exist in the shader. A missing name gives null and the
        /// SetValue call throws.
        /// </summary>
        protected override void LoadParticleEffect()
        {
            Effect effect = content.Load<Effect>("Shaders\\GravityHoleParticleEffect");

            // If we have several particle systems, the content manager will return
            // a single shared effect instance to them all. But we want to preconfigure
            // the effect with parameters that are specific to this particular
            // particle system. By cloning the effect, we prevent one particle system
            // from stomping over the parameter settings of another.
            particleEffect = effect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            // Look up shader parameters.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            // Set the values of parameters that do not change.
            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));

            //External Values.
            GravityHoles = parameters["GravityHoles"];
            NumHoles = parameters["NumHoles"];

            // Uses the same splat texture as the blood effect.
            Texture2D texture = content.Load<Texture2D>(settings.TextureName);
            parameters["Texture"].SetValue(texture);
        }
    }
}

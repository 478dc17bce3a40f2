using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.Particles
{
    /// <summary>
    /// A Simple Particle
    /// </summary>
    public class Particle : IComparable<Particle>
    {
        /// <summary>
        /// One generator shared by every particle type; System.Random is not thread-safe, so it
        /// should only be drawn from on one thread.
        /// </summary>
        protected static Random Random = new Random();

        protected ParticleSystem System;

        /// <summary>
        /// Position of the particle
        /// </summary>
        public Vector2 Position = Vector2.Zero;
        /// <summary>
        /// Velocity of the particle
        /// </summary>
        public Vector2 Velocity = Vector2.Zero;
        /// <summary>
        /// Friction of the particle
        /// </summary>
        public Vector2 Friction = Vector2.Zero;
        /// <summary>
        /// The alpha value of the particle
        /// </summary>
        public float Alpha = 1f;
        /// <summary>
        /// The scale of the particle
        /// </summary>
        public float Scale = 1f;

        /// <summary>
        /// The time since the creation of the particle
        /// </summary>
        public float Time;
        /// <summary>
        /// The rotation of the particle
        /// </summary>
        public float Rotation;

        /// <summary>
        /// Describes if the particle is alive or death
        /// </summary>
        public bool Alive;
        /// <summary>
        /// Tells the particle to age or not
        /// </summary>
        public bool Age;

        /// <summary>
        /// Particles made with age false start with Time at -1 and never advance it, so a negative
        /// Time marks a non-ageing particle.
        /// </summary>
        public Particle(ParticleSystem system, Vector2 position, bool age)
        {
            Age = age;
            if(!Age)
                Time = -1f;
            Position = position;
            System = system;
            Alive = true;
        }

        /// <summary>
        /// Create the matrix
        /// </summary>
        /// <returns>Matrix</returns>
        public Matrix CreateMatrix()
        {
            // Y is negated because world Y grows upward while the viewport offset is applied in
            // screen space; the result is the particle's position relative to the camera.
            Vector2 newpos = Position - new Vector2( DeRailGame.Instance.ViewPort.Position.X , -DeRailGame.Instance.ViewPort.Position.Y);
            // Order matters: scale, then rotate about the particle's own origin, then translate.
            // Swapping rotation and translation would swing the particle around the camera origin.
            return
                Matrix.CreateScale(System.ScaleFactor * new Vector3(Scale, Scale, 1)) *
                Matrix.CreateRotationZ(Rotation) *
                Matrix.CreateTranslation(new Vector3(newpos, 0));
        }

        /// <summary>
        /// Kills the particle
        /// </summary>
        public void Kill()
        {
            Alive = false;
            // Parking dead particles far off screen with zero alpha hides them even if a shader
            // still reads their old slot.
            Position = new Vector2(-10000f, -10000f);
            Alpha = 0f;
        }

        /// <summary>
        /// Update the particle
        /// </summary>
        /// <param name="deltaT">the time since the last update</param>
        public virtual void Update(float deltaT)
        {
            // Time advances before the Alive check, so dead ageing particles keep counting time.
            if(Age)
                Time += deltaT;
            if (!Alive) return;
            Position += Velocity * deltaT;
            // Friction is applied per axis and scales with deltaT; for example Friction 0.5 and
            // deltaT 0.1 removes 5% of the velocity this step. A Friction times deltaT above 1
            // reverses the velocity.
            Velocity -= Velocity * Friction * deltaT;
        }
        /// <summary>
        /// Put the matrix of the particle in the vertexshader matrixarray and sets the alpha
        /// </summary>
        /// <param name="ParticleMatrices">Matrix array for the shader</param>
        /// <param name="ParticleAlphas">Alpha array for the shader</param>
        /// <param name="index">The index to save the settings in the array</param>
        /// <returns>Returns if the data was saved</returns>
        public virtual bool AddToMatrices(ref Matrix[] ParticleMatrices, ref float[] ParticleAlphas, int index)
        {
            if (!Alive) return false;
            ParticleMatrices[index] = CreateMatrix();
            ParticleAlphas[index] = Alpha;
            return true;
        }
        /// <summary>
        /// Put the matrix of the particle in the vertexshader matrixarray and sets the alpha
        /// </summary>
        /// <param name="ParticleMatrices">Matrix array for the shader</param>
        /// <param name="ParticleAlphas">Alpha array for the shader</param>
        /// <param name="index">The index to save the settings in the array</param>
        /// <returns>Returns if the data was saved</returns>
        public virtual bool AddToMatrices(ref Vector2[] ParticleMatrices, ref float[] ParticleAlphas, int index)
        {
            // Each particle takes eight Vector2 slots, so the array needs at least index*8+8
            // entries; index 3 writes slots 24 to 31.
            if (!Alive) return false;
            Matrix m = CreateMatrix();
            // The 16 matrix values are packed row by row, two per Vector2; the shader has to
            // unpack them in the same order.
            ParticleMatrices[index * 8 + 0].X = m.M11; ParticleMatrices[index * 8 + 0].Y = m.M12;
            ParticleMatrices[index * 8 + 1].X = m.M13; ParticleMatrices[index * 8 + 1].Y = m.M14;
            ParticleMatrices[index * 8 + 2].X = m.M21; ParticleMatrices[index * 8 + 2].Y = m.M22;
            ParticleMatrices[index * 8 + 3].X = m.M23; ParticleMatrices[index * 8 + 3].Y = m.M24;
            ParticleMatrices[index * 8 + 4].X = m.M31; ParticleMatrices[index * 8 + 4].Y = m.M32;
            ParticleMatrices[index * 8 + 5].X = m.M33; ParticleMatrices[index * 8 + 5].Y = m.M34;
            ParticleMatrices[index * 8 + 6].X = m.M41; ParticleMatrices[index * 8 + 6].Y = m.M42;
            ParticleMatrices[index * 8 + 7].X = m.M43; ParticleMatrices[index * 8 + 7].Y = m.M44;
            ParticleAlphas[index] = Alpha;
            return true;
        }

        /// <summary>
        /// Interface Comparable function
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Particle other)
        {

            // Dead particles sort before living ones, so an ascending sort moves the living ones
            // to the end of the list. Two living or two dead particles compare as equal.
            if (this.Alive && !other.Alive) return 1;
            if (!this.Alive && other.Alive) return -1;
            return 0;   
        }
    }
}

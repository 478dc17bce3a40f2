using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Objects.ObjectComponents
{
    /// <summary>
    /// A component for a <see cref="DeRailObject"/>
    /// </summary>
    public class ObjectComponent
    {
        /// <summary>
        /// The name of the component
        /// </summary>
        public string Name
        {
            // The name and owner are set only by the constructor or by subclasses.
            get;
            protected set;
        }
        /// <summary>
        /// the object that owns the component
        /// </summary>
        public DeRailObject Owner
        {
            get;
            protected set;
        }

        /// <summary>
        /// Constructs a new ObjectComponent
        /// </summary>
        /// <param name="owner">The DeRailObject that owns the component</param>
        /// <param name="name">The name of the object</param>
        public ObjectComponent(DeRailObject owner, string name)
        {
            this.Owner = owner;
            this.Name = name;
        }

        /// <summary>
        /// Update function of the component
        /// </summary>
        /// <param name="deltaTime">The time since the last update</param>
        public virtual void Update(float deltaTime)
        {

        }
        /// <summary>
        /// Draw function of the component
        /// </summary>
        /// <param name="deltaTime">The time since the last update</param>
        public virtual void Draw(float deltaTime)
        {

        }
    }
}

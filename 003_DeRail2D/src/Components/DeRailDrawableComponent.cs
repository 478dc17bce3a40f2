using Microsoft.Xna.Framework;

namespace DeRail_2D.Components
{
    /// <summary>
    /// The drawable twin of DeRailComponent: a DrawableGameComponent that knows its DeRailGame and
    /// takes float-based Update and Draw calls from the engine.
    /// </summary>
    public class DeRailDrawableComponent : DrawableGameComponent
    {
        public new DeRailGame Game { get; set; }

        public DeRailDrawableComponent(DeRailGame game) : base(game)
        {
            Game = game;
        }

        /// <summary>
        /// Float update entry point that the engine calls. It is separate from the GameTime based
        /// GameComponent.Update.
        /// </summary>
        public virtual void Update(float deltaTime) { }

        /// <summary>
        /// Float draw entry point that the engine calls. It is separate from the GameTime based
        /// DrawableGameComponent.Draw.
        /// </summary>
        public virtual void Draw(float deltaTime) { }
    }
}

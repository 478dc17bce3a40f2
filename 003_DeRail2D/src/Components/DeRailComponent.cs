/*
 * A game component base class that keeps its owning DeRailGame and offers an overridable Update
 * taking a float delta time.
 */
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components
{
    public class DeRailComponent : GameComponent
    {
        public DeRailGame Game { get; set; }

        public DeRailComponent(DeRailGame game) : base(game)
        {
            Game = game;
        }

        public virtual void Update(float deltaTime) { }
    }
}

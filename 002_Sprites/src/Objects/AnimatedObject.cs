/*
 * Draws a game object through a shared Sprite by animation name and restores its starting
 * animation on reset; Draw converts the object's position to viewport-relative coordinates and
 * hands it, with the scale, rotation, flip and tint fields, to Sprite.Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Components.Objects;
using DeRail_2D;

namespace Sprites.Objects
{
    public class AnimatedObject : DeRailObject
    {
        protected SpriteBatch SpriteBatch;

        public Sprite Sprite;
        public string Animation = "";
        public string OriginalAnimation = "";
        public bool Idle = false;
        public float Scale = 1f;
        public float rotation;
        public Vector2 rotationPoint = Vector2.Zero;
        public SpriteEffects effect;
        public Color Color = Color.White;

        public AnimatedObject(Vector2 position, Sprite sprite, string animation)
        {
            this.Position = position;
            this.Sprite = sprite;
            this.Animation = animation;
            this.SpriteBatch = DeRailGame.Instance.SpriteBatch;
            this.OriginalPosition = Position;
            this.OriginalAnimation = animation;
        }

        public override void Draw(float deltaTime)
        {
            // An object with no sprite or an empty animation name skips drawing entirely,
            // including the base Draw call.
            if (Sprite == null || Animation == "")
                return;
            Sprite.Draw(Position - ViewPort.Position, Animation, Idle, seed, ViewPort.View, SpriteBatch, Scale, rotation, rotationPoint, effect, Color);
            base.Draw(deltaTime);
        }

        public override void Reset()
        {
            base.Reset();
            // Idle is cleared too, so after a reset the animation plays instead of holding its
            // idle frame.
            Animation = OriginalAnimation;
            Idle = false;
        }
    }
}

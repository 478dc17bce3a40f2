/*
 * Positions and draws the cat's arms, head, weapon and paw around Cat.Current, pointing them along
 * Aim.Current's angle. Each update first runs Cat.Current.Update. It then turns the aim angle into
 * part rotations and places the parts with offsets chosen by the cat's facing. Last, it flips the
 * cat to face left once the angle passes PI/2. Register and UnRegister add and remove this object
 * from the "CatDrawManager" and "BasicUpdateManager" managers. Draw renders the cat body as well
 * as the parts, in a layer order that depends on facing. Parts are hidden while climbing, and the
 * whole set is skipped on invincibility flicker frames.
 */
using System;
using Microsoft.Xna.Framework;
using Sprites;
using Sprites.Objects;
using DeRail_2D;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Tilesets;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;


namespace DALVEVIK.Objects
{
    public class CatHands : AnimatedObject
    {
        float PI = (float)Math.PI;

        /// <summary>
        /// Offsets added to Cat.Current.Position; names ending in L apply when the cat faces left,
        /// and names ending in R when it faces right.
        /// </summary>
        Vector2 _arms_Loffset = new Vector2(27, 21);
        Vector2 _head_Roffset = new Vector2(10, -5);
        Vector2 _head_Loffset = new Vector2(0, -5);
        Vector2 _weapon_Roffset = new Vector2(28, 15);
        Vector2 _weapon_Loffset = new Vector2(30, 15);
        /// <summary>
        /// Pivots for the weapon sprite: the right-facing art turns about (14,13), and the
        /// left-facing art turns about its other end at (58,13).
        /// </summary>
        Vector2 _weapon_RrotPoint = new Vector2(14, 13);
        Vector2 _weapon_LrotPoint = new Vector2(58, 13);
        Vector2 _paw_Loffset = new Vector2(27, 21);

        private float angle;
        Aim aim;
        Cat cat;
        protected SpriteFont font;
        protected Sprite autoSprite;
        private bool flicker;
        private bool flicker2;
        public float Angle
        {
            get { return angle; }
        }

        AnimatedObject _head; // So it looks like the cat is making hand gesture while shooting
        AnimatedObject _weapon; // Weapon graphic, obviously
        AnimatedObject _paw; // So it looks like the cat is making hand gesture while shooting

        /// <summary>
        /// Removes this object from the same two managers Register subscribed it to, then
        /// unregisters the three part objects before the base.
        /// </summary>
        public override void UnRegister()
        {
            GameState.Current.GetDrawManager("CatDrawManager").Unsubscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Unsubscribe(this);

            font = null;

            _head.UnRegister();
            _weapon.UnRegister();
            _paw.UnRegister();

            base.UnRegister();
        }

        public CatHands()
            : base(new Vector2(640, 600), SpriteManager.Instance.GetSprite("cat_arms"), "Idle")
        {
            font = DeRailGame.Instance.Content.Load<SpriteFont>("Fonts\\Arial");
            // Uses the same pivot as the paw, which shares the arms' rotation of -angle - PI, so
            // the two turn together.
            this.rotationPoint = new Vector2(52, 54);

            _head = new AnimatedObject(Vector2.Zero, SpriteManager.Instance.GetSprite("cat_head"), "Idle");
            _weapon = new AnimatedObject(Vector2.Zero, SpriteManager.Instance.GetSprite("cat_weapon"), "Right");
            _weapon.rotationPoint = new Vector2(14, 13);

            _paw = new AnimatedObject(Vector2.Zero, SpriteManager.Instance.GetSprite("cat_paw"), "Idle");
            _paw.rotationPoint = new Vector2(52, 54);

            _head.rotationPoint = new Vector2(13, 19);

            this.Sprite.Offset = new Vector2(25, 10);
            _weapon.Sprite.Offset = new Vector2(25, 10);
            _paw.Sprite.Offset = new Vector2(25, 10);


            // Icon drawn above the cat together with the "Rapid Fire" label.
            autoSprite = SpriteManager.Instance.GetSprite("pickup");
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("CatDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);

            this.UpdateNode();
        }

        public override void UpdateLogic(float deltaTime)
        {
            // The cat itself is updated from here, so its position for this frame is the one the
            // offsets below use.
            Cat.Current.Update(deltaTime);
            angle = Aim.Current.Angle;
            // Example: an aim angle of 0 gives the weapon rotation 0 and the arms and paw -PI; an
            // angle of PI/4 gives the weapon -PI/4 and the arms -5PI/4.
            rotation = -angle - PI;
            _weapon.rotation = -angle;
            _paw.rotation = -angle - PI;

            // The facing tested here was last set at the end of the previous call, unless
            // Cat.Current.Update changed it, so placement follows the facing decision one update
            // later.
            if (Cat.Current.effect == SpriteEffects.FlipHorizontally) // Facing left
            {
                Position = new Vector2(Cat.Current.Position.X, Cat.Current.Position.Y) + _arms_Loffset;
                _head.Position = new Vector2(Cat.Current.Position.X, Cat.Current.Position.Y) + _head_Loffset;
                _weapon.Position = new Vector2(Cat.Current.Position.X, Cat.Current.Position.Y) + _weapon_Loffset;
                // Gives -angle - PI for the left-facing weapon art, which pivots at its far end,
                // so it still points along the aim.
                _weapon.rotation -= PI;
                _weapon.Animation = "Left";
                _weapon.rotationPoint = _weapon_LrotPoint;
                _paw.Position = new Vector2(Cat.Current.Position.X, Cat.Current.Position.Y) + _arms_Loffset;
            }
            else
            {
                _head.Position = new Vector2(Cat.Current.Position.X, Cat.Current.Position.Y) + _head_Roffset;
                _weapon.Position = new Vector2(Cat.Current.Position.X, Cat.Current.Position.Y) + _weapon_Roffset;
                _weapon.rotationPoint = _weapon_RrotPoint;
                _weapon.Animation = "Right";
            }

            // Update the head's rotation
            if (angle > (Math.PI / 2)) // Gun is pointing behind the horizontal line
            {
                // Angles above PI/2 turn the cat left. For example, angle 3PI/4 gives the head
                // -7PI/4, copied from the paw, so the mirrored head lines up with the aim.
                Cat.Current.effect = SpriteEffects.FlipHorizontally;
                // Head should be pointing left
                // Make the head's angle so it's pointing left with the right angle
                _head.rotation = _paw.rotation;
            }
            else // Gun is pointing in front of the horizontal line
            {
                Cat.Current.effect = SpriteEffects.None;
                // Facing right, the head takes the weapon's rotation of -angle.
                _head.rotation = _weapon.rotation;
            }
            // Mirrors the head whenever the cat body is mirrored.
            _head.effect = Cat.Current.effect;
        }

        public override void EndUpdate()
        {
            base.EndUpdate();
        }

        /// <summary>
        /// Returns the unit vector from the cat's position to this object's position; if the two
        /// coincide, XNA's Normalize divides by a zero length and gives NaN components.
        /// </summary>
        public Vector2 getDirection()
        {
            Vector2 direction = (Position - Cat.Current.Position);
            direction.Normalize();
            return direction;
        }

        public override void Draw(float deltaTime)
        {
            if (Cat.Current.AutoText)
            {
                SpriteBatch.DrawString(font, "Rapid Fire", Cat.Current.Position + new Vector2(-50, -150), Color.White);
                autoSprite.Draw(Cat.Current.Position + new Vector2(-16, -180), "Idle", false, 0, Demo.Current.ViewPort.TransformedView, SpriteBatch);
            }

            // Facing right, the order is body, then head, then weapon on top. Facing left, the
            // weapon goes behind the body, and the arms, paw and head go in front.
            if (Cat.Current.effect == SpriteEffects.None)
            {
                // Draws when not invincible, on flicker-on frames while invincible, or at any time
                // during the "Damage" animation.
                if ((Cat.Current.invincible() && Cat.Current.flickDraw) || !Cat.Current.invincible() || Cat.Current.Animation.Equals("Damage"))
                {
                    Cat.Current.Draw(deltaTime);

                    // While climbing, only the body is drawn.
                    if (!Cat.Current.Climbing)
                        _head.Draw(deltaTime);
                    if (!Cat.Current.Climbing)
                        _weapon.Draw(deltaTime);
                }
            }
            else
            {
                if ((Cat.Current.invincible() && Cat.Current.flickDraw) || !Cat.Current.invincible() || Cat.Current.Animation.Equals("Damage"))
                {
                    if (!Cat.Current.Climbing)
                        _weapon.Draw(deltaTime);

                    Cat.Current.Draw(deltaTime);

                    if (!Cat.Current.Climbing)
                    {
                        base.Draw(deltaTime);
                        _paw.Draw(deltaTime);
                        _head.Draw(deltaTime);
                    }
                }
            }
        }
    }
}

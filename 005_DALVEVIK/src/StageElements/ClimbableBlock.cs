/*
 * Animated object that starts in its "Idle" animation and uses the "ladder" sprite unless another
 * sprite is passed in. Registering it also subscribes it to the "BasicDrawManager".
 */
using System;
using DeRail_2D.Components.Objects;
using Sprites.Objects;
using Microsoft.Xna.Framework;
using Sprites;
using DeRail_2D.Components.GameStates;


namespace DALVEVIK.StageElements
{
    class ClimbableBlock : AnimatedObject
    {
        private SAPRectangle collitionBox;

        private int index;

        public ClimbableBlock(Vector2 position, Sprite sprite)
            : base(position, sprite, "Idle")
        {
            this.Position = position;
        }

        public ClimbableBlock(Vector2 position)
            : base(position, SpriteManager.Instance.GetSprite("ladder"), "Idle")
        {

        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);

            // Uses whichever state is current at registration time, so the block must be
            // registered while its own state is current.
            GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
        }
    }
}

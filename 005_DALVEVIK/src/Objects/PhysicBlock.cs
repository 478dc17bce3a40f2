/*
 * Defines a 32-by-32 block with mass 1, registered as a static physics object that takes
 * collisions from every side. Registering it subscribes it to the current game state's
 * "BasicUpdateManager" and refreshes its node, while its per-frame logic does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Sprites;
using Sprites.Objects;
using Microsoft.Xna.Framework.Input;

using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Sound;

namespace DALVEVIK.Objects
{
    public class PhysicBlock : AnimatedObject
    {
        public float Speed { get; set; }

        public PhysicBlock(Vector2 position)
            : base(position, SpriteManager.Instance.GetSprite(10), "Left")
        {
             BoundingRectangle = new Rectangle(0, 0, 32, 32);
             // The sphere is centred on the block's position with radius 32, the full side length
             // rather than half of it.
             BoundingSphere = new BoundingSphere(new Vector3(Position.X, Position.Y, 0), 32);

            this.Mass = 1;
            this.physicsTypes.Add(StaticPhysicsTypes.PHYSICS_STATIC);
            collisionTypes.Add(StaticCollisionTypes.CT_WORLD);
            collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
            collisionTypes.Add(StaticCollisionTypes.CT_OBJECT); 
            collisionTypes.Add(StaticCollisionTypes.CT_LEFT);
            collisionTypes.Add(StaticCollisionTypes.CT_RIGHT);
            collisionTypes.Add(StaticCollisionTypes.CT_UP);
            
            TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(Position);
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);

            // The subscription goes to whichever state is current when Register runs, so the block
            // must be registered while its level's state is active.
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);

            UpdateNode();
        }

        public override void UpdateLogic(float deltaTime)
        {
        }
    }
}

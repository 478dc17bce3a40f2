/*
 * A level object with a bounding box, physics types and collision types, filled by WOTileLayer
 * from tileset data. Both constructors give it a 16x16 box, bounce physics, and down and world
 * collisions. Register subscribes it to drawing only when it has a sprite, and to updates only
 * when PT_BOUNCE is absent. Registrations are counted in WOCount.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Sprites;
using Sprites.Objects;
using DeRail_2D.Components.Physics;
using System.Collections.Generic;
using System;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;

namespace DALVEVIK
{
    public class WorldObject : Sprites.Objects.AnimatedObject    
    {
        public WOType woType;
        public String PlayCue;

        public int SpriteID = -1;

        /// <summary>
        /// Increased on each Register and never decreased here.
        /// </summary>
        public static int WOCount = 0;

        private int numupdates;

        public bool Enabled { get; set; }

        public int ObjID = -1;

        private bool active = true;

        public Cue Cue;
        public SoundBank sounds;

        public float Value = 0;

        public List<CollisionTypes> ThrowQueue;

        public WorldObject(Vector2 position)
            : base(position, null, "")
        {
            Enabled = true;

            // Spans (-8,-16) to (8,0), so the position sits at the bottom centre of the box.
            this.BoundingRectangle = new Rectangle(-8, -16, 16, 16);
            this.physicsTypes.Add(PhysicsTypes.PT_BOUNCE);
            this.collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
            this.collisionTypes.Add(StaticCollisionTypes.CT_WORLD);

            this.ThrowQueue = new List<CollisionTypes>();
        }

        public WorldObject(Sprite sprite, string animation, Vector2 aPosition)
            : base(aPosition, sprite, animation)
        {
            Enabled = true;
            this.BoundingRectangle = new Rectangle(-8, -16, 16, 16);
            this.physicsTypes.Add(PhysicsTypes.PT_BOUNCE);
            this.collisionTypes.Add(StaticCollisionTypes.CT_DOWN);
            this.collisionTypes.Add(StaticCollisionTypes.CT_WORLD);

            this.ThrowQueue = new List<CollisionTypes>();
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);

            // The constructors add PT_BOUNCE, so only objects whose physics list was replaced
            // after construction, as WOTileLayer does, get update calls.
            if (!ContainsPhysicsType(PhysicsTypes.PT_BOUNCE))
                GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);

            if (Sprite != null)
                GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);

            // Computed once here, so the box is correct even for objects that never receive
            // updates.
            this.TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(Position);
            this.UpdateNode();

            WOCount++;
        }

        public override void UpdateLogic(float dt)
        {
            // If PT_BOUNCE is present at update time, the object leaves the update manager on its
            // first update.
            if (ContainsPhysicsType(PhysicsTypes.PT_BOUNCE))
            {
                UpdateManager.Unsubscribe(this);
                return;
            }
            base.Update(dt);
        }

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Deadly objects skip the base collision response.
            if (woType== WOType.WO_DEADLY)
                return;
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }
    }
}

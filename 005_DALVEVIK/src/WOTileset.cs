/*
 * Data classes for world objects. WOSerializable holds one object's collision, physics, bounds,
 * ids, sprite and settings data, with defaults of -1 or empty. WOTile places an id at a position.
 * WOTileset is a named list of object definitions whose constructor always adds a static world
 * block first.
 */
using System.Collections.Generic;
using DeRail_2D;
using DeRail_2D.Components.Physics;
using Microsoft.Xna.Framework;
using Tilesets;

namespace DALVEVIK
{
    public class WOSerializable
    {
        public List<CollisionTypes> Collisions;
        public List<PhysicsTypes> Physics;
        public Rectangle BoundingRectangle;
        public List<int> ID;
        public int ObjID;
        public float Interval;
        public WOType ObjectType;
        public List<float> Value;
        public int SpriteID;
        public string SpriteName;
        public string Animation;
        public string Settings;

        public WOSerializable()
        {
            this.Collisions = new List<CollisionTypes>();
            this.Physics = new List<PhysicsTypes>();
            this.BoundingRectangle = new Rectangle(0, 0, 16, 16);
            // ID starts as a one-element list holding -1, so ID[0] can be assigned directly, as
            // WOTileset does for its first block.
            this.ID = new List<int> { -1 };
            this.ObjID = -1;
            this.Interval = -1;
            this.Value = new List<float>();
            this.SpriteID = -1;
            this.SpriteName = "";
            this.Animation = "";
            this.Settings = "";
        }
    }

    public class WOTile
    {
        public Vector2 Position = Vector2.Zero;
        public int ID = -1;
        public WOTile() { }

        public WOTile(Vector2 Position, int ID)
        {
            this.Position = Position;
            this.ID = ID;
        }
    }

    public class WOTileset
    {
        public List<WOSerializable> Objects = new List<WOSerializable>();
        public string Name = "WorldObjects";
        public WOTileset()
        {
            // The default entry is a static block that collides as world and from below.
            WOSerializable worldBlock = new WOSerializable();
            worldBlock.Physics.Add(PhysicsTypes.PHYSICS_STATIC);
            worldBlock.Collisions.Add(StaticCollisionTypes.CT_WORLD);
            worldBlock.Collisions.Add(StaticCollisionTypes.CT_DOWN);
            worldBlock.ObjectType = WOType.WO_BLOCK;
            this.Objects.Add(worldBlock);
            // worldBlock is a reference, so setting it after adding to the list still changes the stored
            // entry.
            worldBlock.ID[0] = 0;
        }
    }

}

/*
 * Exposes each CollisionTypes value as a static field of the same name, reachable through this
 * class. The fields are writable, so each holds whatever was last assigned to it.
 */
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Physics
{
    public class StaticCollisionTypes
    {
        public static CollisionTypes CT_UP = CollisionTypes.CT_UP;
        public static CollisionTypes CT_DOWN = CollisionTypes.CT_DOWN;
        public static CollisionTypes CT_LEFT = CollisionTypes.CT_LEFT;
        public static CollisionTypes CT_RIGHT = CollisionTypes.CT_RIGHT;
        public static CollisionTypes CT_WORLD = CollisionTypes.CT_WORLD;
        public static CollisionTypes CT_OBJECT = CollisionTypes.CT_OBJECT;
    }
}

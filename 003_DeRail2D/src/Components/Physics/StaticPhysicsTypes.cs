/*
 * Mirrors the three PhysicsTypes values as static fields named after them, reachable through this
 * class.
 */
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Physics
{
    public class StaticPhysicsTypes
    {
        public static PhysicsTypes PHYSICS_GRAVITY = PhysicsTypes.PHYSICS_GRAVITY;
        public static PhysicsTypes PHYSICS_MOVEABLE = PhysicsTypes.PHYSICS_MOVEABLE;
        public static PhysicsTypes PHYSICS_STATIC = PhysicsTypes.PHYSICS_STATIC;
    }
}

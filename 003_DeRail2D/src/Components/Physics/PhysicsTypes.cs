/*
 * Lists four physics kinds, numbered 0 to 3 in declaration order.
 */
#region Includes
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.GameStates;
#endregion

namespace DeRail_2D.Components.Physics
{
    public enum PhysicsTypes
    {
        PHYSICS_GRAVITY = 0,
        PHYSICS_MOVEABLE,
        PHYSICS_STATIC,
        PT_BOUNCE,
    }
}

#region Includes
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Physics.Objects;
#endregion
namespace DeRail_2D.Components.Physics
{
    /// <summary>
    /// Direction or kind of a collision; only CT_UP has an explicit value, and the rest count up
    /// from 0.
    /// </summary>
    public enum CollisionTypes
    {
        CT_UP = 0,
        CT_DOWN,
        CT_LEFT,
        CT_RIGHT,
        CT_WORLD,
        CT_OBJECT,
        CT_TRIDOWNLEFT,
        CT_TRIDOWNRIGHT
    }
}

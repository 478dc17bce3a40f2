#region Includes
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
        CT_TRIDOWNRIGHT,

        // The sides of a block that each type makes solid: its top stops what moves down onto it
        // (CT_DOWN), its left side what moves right (CT_RIGHT), and so on.
        Top = CT_DOWN,
        Bottom = CT_UP,
        Left = CT_RIGHT,
        Right = CT_LEFT
    }
}

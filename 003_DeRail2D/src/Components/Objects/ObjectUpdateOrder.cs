/*
 * Enum with two explicitly numbered values, ObjectFirst as 0 and ComponentsFirst as 1, naming
 * which updates first.
 */
#region Includes
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D;
using DeRail_2D.Utils;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Physics;
using DeRail_2D.Utils.Collections;
#endregion
namespace DeRail_2D.Components.Objects
{
    public enum ObjectUpdateOrder
    {
        ObjectFirst = 0,
        ComponentsFirst = 1
    }
}

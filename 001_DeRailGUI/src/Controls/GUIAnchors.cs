/*
 * Turns a position given relative to one of nine anchor points of a rectangle into an absolute
 * position by adding that anchor point's coordinates. StaticGUIAnchor only re-exposes each
 * GUIAnchor value as a constant of the same name. Both static entry points of GUIAnchors go
 * through one shared instance. CalculatePosition caches the anchor point per rectangle and anchor
 * and never clears that cache, while CalculatePositionParent computes the point again on each
 * call. Horizontal offsets are X, X + Width/2 or X + Width, and vertical ones are Y, Y + Height/2
 * or Y + Height.
 */
using System.Collections.Generic;
using DeRail_2D.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using DeRail_2D;

namespace DeRailGUI.Controls
{
    #region HelperClass
    /// <summary>
    /// A helper class for usage in the .INITs instead of having to use <c>GUIAnchor.TopLeft</c> for example, which works as well, this allows you to just use <c>StaticGUIAnchor.TopLeft</c>, which will get converted.
    /// <para>This is case insensitive. This requires the namespace of <c>DeRailGUI.Controls</c> on the top, like "<c>using DeRailGUI.Controls;</c>" for example.</para>
    /// </summary>
    public class StaticGUIAnchor
    {
        /// <summary>
        /// Corresponds to <c>GUIAnchor.TopLeft</c>.
        /// </summary>
        public const GUIAnchor TopLeft = GUIAnchor.TopLeft;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.TopCenter</c>.
        /// </summary>
        public const GUIAnchor TopCenter = GUIAnchor.TopCenter;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.TopRight</c>.
        /// </summary>
        public const GUIAnchor TopRight = GUIAnchor.TopRight;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.MiddleLeft</c>.
        /// </summary>
        public const GUIAnchor MiddleLeft = GUIAnchor.MiddleLeft;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.Center</c>.
        /// </summary>
        public const GUIAnchor Center = GUIAnchor.Center;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.MiddleRight</c>.
        /// </summary>
        public const GUIAnchor MiddleRight = GUIAnchor.MiddleRight;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.BottomLeft</c>.
        /// </summary>
        public const GUIAnchor BottomLeft = GUIAnchor.BottomLeft;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.BottomCenter</c>.
        /// </summary>
        public const GUIAnchor BottomCenter = GUIAnchor.BottomCenter;
        /// <summary>
        /// Corresponds to <c>GUIAnchor.BottomRight</c>.
        /// </summary>
        public const GUIAnchor BottomRight = GUIAnchor.BottomRight;
    }
    #endregion

    /// <summary>
    /// A helper class for <see cref="GUIControl"/>.
    /// </summary>
    public class GUIAnchors
    {
        /// <summary>
        /// The single instance behind both static methods, so the anchor cache it holds is shared
        /// by every caller for the life of the program.
        /// </summary>
        static GUIAnchors Instance = new GUIAnchors();

        /// <summary>
        /// Calculates the position the <see cref="GUIControl"/> needs to draw at with the given parameters.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="anchor"></param>
        /// <param name="viewport"></param>
        /// <returns></returns>
        public static Vector2 CalculatePosition(Vector2 position, GUIAnchor anchor, Rectangle viewport)
        {
            // Forwards to the instance, so repeated calls with the same rectangle and anchor are
            // answered from the cache.
            return Instance.pCalculatePosition(position, anchor, viewport);
        }
        /// <summary>
        /// calculates the position the <see cref="GUIControl"/>s children Anchored to Parent position need to draw at with the given parameters.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="anchor"></param>
        /// <param name="viewport"></param>
        /// <returns></returns>
        public static Vector2 CalculatePositionParent(Vector2 position, GUIAnchor anchor, Rectangle viewport)
        {
            // This path stores nothing, so rectangles that change every frame do not grow the
            // cache.
            return Instance.pCalculatePositionParent(position, anchor, viewport);
        }

        /// <summary>
        /// Keyed first by the Rectangle value, which compares by X, Y, Width and Height, then by
        /// anchor. Entries are only ever added, so each distinct rectangle seen adds one inner
        /// dictionary that stays.
        /// </summary>
        Dictionary<Rectangle, Dictionary<GUIAnchor, Vector2>> Anchors = new Dictionary<Rectangle, Dictionary<GUIAnchor, Vector2>>();

        protected Vector2 pCalculatePosition(Vector2 position, GUIAnchor anchor, Rectangle viewport)
        {
            // Both levels must hold the key before indexing, because the outer entry can exist
            // with only some anchors filled in.
            if (Anchors.ContainsKey(viewport) && Anchors[viewport].ContainsKey(anchor))
            {
                // Cached offsets are absolute anchor coordinates, so the result is simply position
                // plus offset.
                return position + Anchors[viewport][anchor];
            }
            // Worked case: a viewport at (10, 20) sized 200 by 100 with TopLeft stores (10, 20),
            // and a position of (5, 5) becomes (15, 25).
            if (anchor == GUIAnchor.TopLeft)
            {
                // The inner dictionary is created lazily by whichever anchor first meets a new
                // rectangle. Every branch below repeats this check for that reason.
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                // Add cannot hit a duplicate key here, because the cache check above already
                // returned for an existing rectangle and anchor pair.
                Anchors[viewport].Add(anchor, new Vector2(viewport.X, viewport.Y));
            }
            else if (anchor == GUIAnchor.TopCenter)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                // Half the width is taken as a float, so an odd width such as 201 at X = 0 gives a
                // centre of 100.5 and not a rounded whole number.
                Anchors[viewport].Add(anchor, new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y));
            }
            else if (anchor == GUIAnchor.TopRight)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                Anchors[viewport].Add(anchor, new Vector2(viewport.X + viewport.Width, viewport.Y));
            }
            else if (anchor == GUIAnchor.MiddleLeft)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                Anchors[viewport].Add(anchor, new Vector2(viewport.X, viewport.Y + (viewport.Height * 0.5f)));
            }
            else if (anchor == GUIAnchor.Center)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                // For the viewport at (10, 20) sized 200 by 100, Center stores (110, 70).
                Anchors[viewport].Add(anchor, new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y + (viewport.Height * 0.5f)));
            }
            else if (anchor == GUIAnchor.MiddleRight)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                Anchors[viewport].Add(anchor, new Vector2(viewport.X + viewport.Width, viewport.Y + (viewport.Height * 0.5f)));
            }
            else if (anchor == GUIAnchor.BottomLeft)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                Anchors[viewport].Add(anchor, new Vector2(viewport.X, viewport.Y + viewport.Height));
            }
            else if (anchor == GUIAnchor.BottomCenter)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                Anchors[viewport].Add(anchor, new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y + viewport.Height));
            }
            else if (anchor == GUIAnchor.BottomRight)
            {
                if (!Anchors.ContainsKey(viewport))
                {
                    Anchors.Add(viewport, new Dictionary<GUIAnchor, Vector2>());
                }
                // With the same viewport, BottomRight stores (210, 120): the right and bottom
                // edges themselves, one past the last pixel inside.
                Anchors[viewport].Add(anchor, new Vector2(viewport.X + viewport.Width, viewport.Y + viewport.Height));
            }
            // If the anchor matched none of the nine branches, nothing was stored, and this lookup
            // throws KeyNotFoundException instead of returning a value.
            return position + Anchors[viewport][anchor];
        }
        /// <summary>
        /// Gives the same sums as pCalculatePosition, but without the cache and without the
        /// missing-key case, because the final else handles every remaining value.
        /// </summary>
        protected Vector2 pCalculatePositionParent(Vector2 position, GUIAnchor anchor, Rectangle viewport)
        {
            if (anchor == GUIAnchor.TopLeft)
            {
                // TopLeft adds the rectangle's origin only. A rectangle at (0, 0) leaves the
                // position unchanged.
                return position + new Vector2(viewport.X, viewport.Y);
            }
            else if (anchor == GUIAnchor.TopCenter)
            {
                return position +(new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y));
            }
            else if (anchor == GUIAnchor.TopRight)
            {
                return position +(new Vector2(viewport.X + viewport.Width, viewport.Y));
            }
            else if (anchor == GUIAnchor.MiddleLeft)
            {
                return position +(new Vector2(viewport.X, viewport.Y + (viewport.Height * 0.5f)));
            }
            else if (anchor == GUIAnchor.Center)
            {
                // For a parent rectangle at (40, 40) sized 100 by 50, a child at (0, 0) is placed
                // at (90, 65).
                return position +(new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y + (viewport.Height * 0.5f)));
            }
            else if (anchor == GUIAnchor.MiddleRight)
            {
                return position +(new Vector2(viewport.X + viewport.Width, viewport.Y + (viewport.Height * 0.5f)));
            }
            else if (anchor == GUIAnchor.BottomLeft)
            {
                return position +(new Vector2(viewport.X, viewport.Y + viewport.Height));
            }
            else if (anchor == GUIAnchor.BottomCenter)
            {
                return position +(new Vector2(viewport.X + (viewport.Width * 0.5f), viewport.Y + viewport.Height));
            }
            else
            {
                // Reached by BottomRight and by any value not matched above, so an unnamed anchor
                // value falls back to the bottom-right corner.
                return position+(new Vector2(viewport.X + viewport.Width, viewport.Y + viewport.Height));
            }
        }
    }
}

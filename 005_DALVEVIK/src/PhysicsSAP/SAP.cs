/*
 * Resolves overlap between pairs of axis-aligned rectangles and applies the response. collition
 * first filters the pair (both static, ignored type, one-way sides). It then asks collideAxis for
 * the signed penetration on each axis and pushes rect1 out along the shallower axis plus a small
 * epsilon. Both rectangles are notified, and rect1's speed is reflected and damped using the rule
 * in collFunc. The vector helpers at the end work on plain Vector2 values and share no state with
 * the collision code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using DALVEVIK.StageElements;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;

namespace DALVEVIK.PhysicsSAP
{
    /// <summary>
    /// Classname: SAP
    /// Usage: Carries out the collision computations.
    /// </summary>
    public class SAP
    {
        private List<Vector2> axis = new List<Vector2>();

        /// <summary>
        /// Chooses how the two rectangles' Bounce and Friction are combined into rect1's new speed:
        /// their average, the larger, or the smaller (the default).
        /// </summary>
        public CollitionFunc collFunc = CollitionFunc.MIN;

        /// <summary>
        /// Extra distance added past the penetration when pushing rect1 out, so the pair ends up
        /// apart rather than exactly touching.
        /// </summary>
        private float epsilon = 0.2f;


        public SAP()
        {
            this.axis.Add(Vector2.UnitY);
            this.axis.Add(Vector2.UnitX);
        }

        /// <summary>
        /// Returns true only after rect1 has been pushed out and its speed changed; it returns
        /// false after the callbacks when rect2's Collidable is Nothing or rect1 has
        /// DoNotChangeSpeedAtCollition.
        /// </summary>
        public bool collition(ref SAPRectangle rect1, SAPRectangle rect2)
        {
            if (rect1.Static && rect2.Static)
                return false;
            if (rect2.Type != null && rect1.ignoreCollitionTypes.Contains(rect2.Type))
                return false;
            // One-way sides: the pair counts only if rect1 crossed rect2's collidable side during
            // this step, judged by comparing its edge at Oldpos with its edge at Center. With
            // Collidable Top, a bottom edge moving from 95 to 103 across a Top of 100 gives
            // downCase, so the collision goes on.
            if ((rect2.Collidable != CollidableSides.None) && !rect1.CollideWithEverything)
            {
                if (rect1.JustSolid)
                {
                    return false;
                }

                bool leftCase = rect1.Oldpos.X + rect1.HalfWidth <= rect2.Left &&
                                rect1.Center.X + rect1.HalfWidth >= rect2.Left;
                bool rightCase = rect1.Oldpos.X - rect1.HalfWidth >= rect2.Right &&
                                rect1.Center.X - rect1.HalfWidth <= rect2.Right;
                bool upCase = rect1.Oldpos.Y - rect1.HalfHeight >= rect2.Bottom &&
                                rect1.Center.Y - rect1.HalfHeight <= rect2.Bottom;
                bool downCase = rect1.Oldpos.Y + rect1.HalfHeight <= rect2.Top &&
                                rect1.Center.Y + rect1.HalfHeight >= rect2.Top;


                if (!leftCase && rect2.Collidable == CollidableSides.Left)
                    return false;
                if (!rightCase && rect2.Collidable == CollidableSides.Right)
                    return false;
                if (!downCase && rect2.Collidable == CollidableSides.Top)
                    return false;
                if (!upCase && rect2.Collidable == CollidableSides.Bottom)
                    return false;

            }
            float horizontalBump = -1;
            float verticalBump = -1;
            horizontalBump = this.collideAxis(rect1, rect2, Axis.HORIZONTAL);
            verticalBump = this.collideAxis(rect1, rect2, Axis.VERTICAL);
            // float.MinValue from collideAxis means the rectangles are apart on that axis, so they
            // cannot overlap.
            if (horizontalBump == float.MinValue || verticalBump == float.MinValue)
            {
                return false;
            }
            else
            {
                // Resolve along the axis with the smaller penetration; equal depths fall to the
                // vertical branch. Bumps of 2 and -7 move rect1 horizontally by -(2 + 0.2) = -2.2.
                if (Math.Abs(horizontalBump) < Math.Abs(verticalBump))
                {
                    float signEpsilon = epsilon;

                    if (horizontalBump < 0)
                    {
                        signEpsilon = -epsilon;
                    }
                    else
                    {
                        signEpsilon = epsilon;
                    }
                    // With Collidable Nothing, rect1 is not moved and the bump is zeroed, so the
                    // overlap is only reported.
                    if (rect2.Collidable != CollidableSides.Nothing)
                    {
                        rect1.Center = new Vector2(rect1.Center.X - horizontalBump - signEpsilon, rect1.Center.Y);
                    }
                    else
                    {
                        horizontalBump = 0;
                    }

                    // rect1 is told the offset it was moved by; rect2 is told only if rect1 has a
                    // type that rect2 does not ignore.
                    rect1.collition(rect2, new Vector2(-horizontalBump - signEpsilon, 0), Vector2.Zero);
                    if (rect1.Type != null && !rect2.ignoreCollitionTypes.Contains(rect1.Type))
                        rect2.collition(rect1, Vector2.Zero, new Vector2(-horizontalBump - signEpsilon, 0));

                    if (rect2.Collidable == CollidableSides.Nothing || rect1.DoNotChangeSpeedAtCollition)
                        return false;

                    // Horizontal contact reverses X, scaled by bounce, and scales Y by friction.
                    // With MIN, a speed of (100, 50), Bounce 0.5 and 0.8, and Friction 0.9 and 1
                    // give (-50, 45).
                    switch (this.collFunc)
                    {
                        case CollitionFunc.AVERAGE:
                            {
                                rect1.speed = new Vector2(-rect1.speed.X * ((rect2.Bounce + rect1.Bounce) / 2),
                                    rect1.speed.Y * ((rect2.Friction + rect1.Friction) / 2));
                                break;
                            }
                        case CollitionFunc.MAX:
                            {
                                rect1.speed = new Vector2(-rect1.speed.X * Math.Max(rect1.Bounce, rect2.Bounce),
                                    rect1.speed.Y * Math.Max(rect1.Friction, rect2.Friction));
                                break;
                            }
                        case CollitionFunc.MIN:
                            {
                                rect1.speed = new Vector2(-rect1.speed.X * Math.Min(rect1.Bounce, rect2.Bounce),
                                    rect1.speed.Y * Math.Min(rect1.Friction, rect2.Friction));
                                break;
                            }
                    }

                }
                else
                {
                    float signEpsilon = epsilon;

                    if (verticalBump < 0)
                        signEpsilon = -epsilon;
                    else
                    {
                        signEpsilon = epsilon;
                    }

                    if (rect2.Collidable != CollidableSides.Nothing)
                    {
                        rect1.Center = new Vector2(rect1.Center.X, rect1.Center.Y - (verticalBump + signEpsilon));
                    }

                    else
                    {
                        verticalBump = 0;
                    }
                    rect1.collition(rect2, new Vector2(0, -verticalBump - signEpsilon), Vector2.Zero);
                    if (rect1.Type != null && !rect2.ignoreCollitionTypes.Contains(rect1.Type))
                        rect2.collition(rect1, Vector2.Zero, new Vector2(0, -verticalBump - signEpsilon));

                    if (rect2.Collidable == CollidableSides.Nothing || rect1.DoNotChangeSpeedAtCollition)
                        return false;

                    // Mirrors the horizontal case: Y is reversed and scaled by bounce, and X is
                    // scaled by friction.
                    switch (this.collFunc)
                    {
                        case CollitionFunc.AVERAGE:
                            {
                                rect1.speed = new Vector2(rect1.speed.X * ((rect2.Friction + rect1.Friction) / 2),
                                    -rect1.speed.Y * ((rect2.Bounce + rect1.Bounce) / 2));
                                break;
                            }
                        case CollitionFunc.MAX:
                            {
                                rect1.speed = new Vector2(rect1.speed.X * Math.Max(rect1.Friction, rect2.Friction),
                                    -rect1.speed.Y * Math.Max(rect1.Bounce, rect2.Bounce));
                                break;
                            }
                        case CollitionFunc.MIN:
                            {
                                rect1.speed = new Vector2(rect1.speed.X * Math.Min(rect1.Friction, rect2.Friction),
                                    -rect1.speed.Y * Math.Min(rect1.Bounce, rect2.Bounce));
                                break;
                            }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Returns the signed depth by which a must move back along ax to leave b. It is positive
        /// when a lies toward smaller coordinates and negative when a lies toward larger ones. It
        /// is float.MinValue when they are apart, and edges that only touch count as apart.
        /// </summary>
        public float collideAxis(SAPRectangle a, SAPRectangle b, Axis ax)
        {
            switch (ax)
            {
                case Axis.HORIZONTAL:
                    {
                        if ((a.Right <= b.Left && a.Left < b.Left) || (b.Right <= a.Left && b.Left < a.Left))
                        {
                            return float.MinValue;
                        }
                        else
                        {
                            // For a [0,10] against b [8,20] this gives 10 - 8 = 2; with the two
                            // swapped, -(10 - 8) = -2.
                            if (a.Left < b.Left)
                            {
                                return a.Right - b.Left;
                            }
                            else
                            {
                                if (b.Left < a.Left)
                                {
                                    return -(b.Right - a.Left);
                                }
                                else
                                {
                                    // With equal left edges and positive sizes this is minus b's
                                    // width: a [0,10] and b [0,6] give -6, pushing a past b's
                                    // right edge.
                                    return Math.Min(a.Right - a.Left, -(b.Right - b.Left));
                                }
                            }
                        }
                    }
                case Axis.VERTICAL:
                    {
                        if ((a.Bottom <= b.Top && a.Bottom < b.Bottom) || (b.Bottom <= a.Top && b.Bottom < a.Bottom))
                        {
                            return float.MinValue;
                        }
                        else
                        {
                            // The vertical cases compare bottom edges, where the horizontal ones
                            // compare left edges.
                            if (a.Bottom < b.Bottom)
                            {
                                return a.Bottom - b.Top;
                            }
                            else
                            {
                                if (b.Bottom < a.Bottom)
                                {
                                    return -(b.Bottom - a.Top);
                                }
                                else
                                {
                                    return Math.Min(a.Bottom - a.Top, -(b.Bottom - b.Top));
                                }
                            }
                        }
                    }
            }
            // Any other Axis value is reported as no overlap.
            return Single.MinValue;
        }

        /// <summary>
        /// Projects a onto b as (a·b / |b|²) b: a (3,4) onto b (2,0) gives 6/4 * (2,0) = (3,0). A
        /// zero b divides by zero.
        /// </summary>
        public Vector2 projection(Vector2 a, Vector2 b)
        {
            // a * b / b^2 * b
            float top = this.dotProduct(a, b);
            float bottom = b.X * b.X + b.Y * b.Y;
            return new Vector2((top / bottom) * b.X,
                               (top / bottom) * b.Y);
        }

        /// <summary>
        /// Skips the division by assuming b has length 1; for any other b the result is scaled by
        /// |b|².
        /// </summary>
        public Vector2 projectionIntoUnitVector(Vector2 a, Vector2 b)
        {
            // a*b*b, with L(b) == 1
            float dotProduct = this.dotProduct(a, b);
            return new Vector2(dotProduct * b.X,
                                dotProduct * b.Y);
        }

        public float dotProduct(Vector2 a, Vector2 b)
        {
            // a.X*b.X + a.Y*b.Y
            return ((a.X * b.X) + (a.Y * b.Y));
        }
    }
}

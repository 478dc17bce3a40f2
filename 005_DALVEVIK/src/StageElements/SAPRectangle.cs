using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DeRail_2D.Components.Objects;

namespace DALVEVIK.StageElements
{
    /// <summary>
    /// Axis-aligned box stored as a center plus half extents; it holds collision settings and
    /// passes hits on to subscribers.
    /// </summary>
    public class SAPRectangle
    {
        /// <summary>
        /// Collidable values of the map's collision strips, by the strip's tile ID: corners and
        /// no-bounce strips block from every side, single-sided ones only what falls onto them, and
        /// no-collision strips and ladders report contact without blocking.
        /// </summary>
        public static class CollType
        {
            public const byte INNER = CollidableSides.None;
            public const byte OUTER = CollidableSides.None;
            public const byte NOBOUNCE = CollidableSides.None;
            public const byte SINGLE = CollidableSides.Top;
            public const byte NOCOLL = CollidableSides.Nothing;
            public const byte LADDER = CollidableSides.Nothing;
        }

        /// <summary>
        /// The first argument is the other box in the collision; the two vectors are this box's
        /// movement and the other box's movement.
        /// </summary>
        public delegate void collided(SAPRectangle collider, Vector2 movement, Vector2 othersmov);
        /// <summary>
        /// This event fires when the SAP object is colliding. This object is what the collition event will return as well.
        /// The other object involved in the collision is SAPManager.Reciever
        /// </summary>
        public event collided justCollided;
        private Vector2 center = Vector2.Zero;
        private Vector2 oldpos = Vector2.Zero;
        public Vector2 speed = Vector2.Zero;
        private bool _static = true;
        public List<Type> ignoreCollitionTypes = new List<Type>();
        private float _friction = 1;
        private bool changeSpeedAtCollition;
        public bool DoNotChangeSpeedAtCollition
        {
            get { return changeSpeedAtCollition; }
            set { changeSpeedAtCollition = value; }
        }

        ///<summary>The Type of the owner object</summary>
        public Type Type 
        {
            get { return _type; }
            set { _type = value; }
        }
        private Type _type;
        ///<summary>If this is set to false, even when moved it thinks it is a static object</summary>
        public bool Static
        {
            get { return _static; }
            set { _static = value; }
        }

        ///<summary>The object this is attached to.</summary>
        public object Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        private object _owner;

        ///<summary>The position of this object the last frame.</summary>
        public Vector2 Oldpos
        {
            get { return oldpos; }
            set { oldpos = value; }
        }
        
        ///<summary> Is this object a solid object, or can it let other objects in.</summary>
        public bool JustSolid
        {
            get { return _justSolid; }
            set { _justSolid = value; }
        }
        private bool _justSolid = false;

        
        public bool CollideWithEverything
        {
            get { return _collideWithEverything; }
            set { _collideWithEverything = value; }
        }
        private bool _collideWithEverything = false;

        /// <summary>
        /// Raises justCollided with the other box. Nothing happens when there are no subscribers,
        /// so it can be called for every hit.
        /// </summary>
        public void collition(SAPRectangle another, Vector2 movement, Vector2 othersmov)
        {
            if (justCollided != null) justCollided(another, movement, othersmov);
        }

        /// <summary>
        /// How much this object will tend to lose speed. (0f - 1f) 1 for no friction
        /// </summary>
        public float Friction
        {
            get { return _friction; }
            set { _friction = value; }
        }

        public float Bounce
        {
            get { return _bounce; }
            set { _bounce = value; }
        }
        private float _bounce = 0f;


        /// <summary>
        /// The sides that this object collides on.
        /// 0 -> Nothing
        /// 
        /// 1 -> Left
        /// 2 -> Right
        /// 4 -> Top
        /// 8 -> Bottom
        /// 
        /// To collide on left and right, for example, you need Collidable = 1 + 2;
        /// 
        /// </summary>
        public byte Collidable
        {
            get { return collidableSides; }
            set { collidableSides = value; }
        }
        /// <summary>
        /// Defaults to 0, so a new box collides on no side until Collidable is set.
        /// </summary>
        private byte collidableSides = CollidableSides.None;

        public Vector2 Center
        {
            get { return center; }
            set { center = value; }
        }

        public float Left
        {
            // With Center.X = 10 and HalfWidth = 4, Left is 6 and Right is 14.
            get { return Center.X - halfWidth; }
        }

        public float Right
        {
            get { return Center.X + halfWidth; }
        }

        public float Bottom
        {
            // Bottom adds HalfHeight and Top subtracts it, so Y grows downward: with Center.Y = 20
            // and HalfHeight = 5, Top is 15 and Bottom is 25.
            get { return Center.Y + halfHeight; }
        }

        public float Top
        {
            get { return Center.Y - halfHeight; }
        }

        public float HalfWidth
        {
            get { return halfWidth; }
            set { halfWidth = value; }
        }
        private float halfWidth;

        public float HalfHeight
        {
            get { return halfHeight; }
            set { halfHeight = value; }
        }
        private float halfHeight;

        /// <summary>
        /// The position becomes the center, not a corner, so the box spans position ± (halfWidth,
        /// halfHeight).
        /// </summary>
        public SAPRectangle(Vector2 position, float halfWidth, float halfHeight)
        {
            this.halfHeight = halfHeight;
            this.halfWidth = halfWidth;
            this.center = position;
        }
    }
}

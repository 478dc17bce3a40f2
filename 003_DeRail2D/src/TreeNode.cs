using System.Collections.Generic;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework;

namespace DeRail_2D
{
    /// <summary>
    /// Spatial tree node. A node is either a leaf that holds Objects or an inner node with exactly
    /// eight SubNodes laid out as four columns by two rows.
    /// </summary>
    public class TreeNode
    {
        public List<TreeNode> SubNodes { get; set; }
        public List<DeRailObject> Objects { get; set; }
        public TreeNode ParentNode { get; set; }
        public Vector2 Min { get; protected set; }
        public Vector2 Max { get; protected set; }
        public Vector2 Center { get; set; }
        public Vector2 SubDimensions { get; protected set; }
        private Vector2 MinimumSize = Vector2.One;
        public Vector2 Dimensions { get; protected set; }
        public bool Root { get; protected set; }

        public int ID;
        public Rectangle Bounds;
        private int remove_it;
        public static int NextID = 0;

        public TreeNode(Vector2 min, Vector2 max, Vector2 minimumsize)
        {
            ID = NextID++;

            MinimumSize = minimumsize;

            Min = min;

            Max = max;

            Dimensions = Max - Min;

            Center = Min + (Dimensions * 0.5f);

            // Each child is a quarter of the width and half of the height, so a 400x200 node gives
            // 100x100 children, eight of them.
            SubDimensions = new Vector2(Dimensions.X * 0.25f, Dimensions.Y * 0.5f);

            // Integer copy of the float extents, used for all rectangle tests. Fractions are
            // truncated, so a 0.5 unit sized node has a zero size Bounds.
            Bounds = new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));

            Root = true;

            ParentNode = null;

            Objects = new List<DeRailObject>();

            SubNodes = new List<TreeNode>();


        }

        public TreeNode(TreeNode parentnode, Vector2 min, Vector2 max, Vector2 minimumsize)
        {
            ID = NextID++;

            MinimumSize = minimumsize;

            Min = min;

            Max = max;

            Dimensions = Max - Min;

            Center = Min + (Dimensions * 0.5f);

            SubDimensions = new Vector2(Dimensions.X * 0.25f, Dimensions.Y * 0.5f);

            Bounds = new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));

            Root = false;

            ParentNode = parentnode;

            Objects = new List<DeRailObject>();

            SubNodes = new List<TreeNode>();
        }

        public void CreateSubs(Vector2 minimumSize)
        {
            // Splitting stops once a child would be smaller than minimumSize, so a leaf can keep
            // more than 20 objects.
            if(SubDimensions.X < minimumSize.X || SubDimensions.Y < minimumSize.Y)
            {
                return;
            }


            // Top row of four children, left to right. The order matters because GetNode and
            // GetSurrounding return the first child that matches.
            for (int i = 0; i < 4; i++)
            {
                var pos = new Vector2(Min.X + (i * SubDimensions.X), Min.Y);

                SubNodes.Add(new TreeNode(this, pos, pos + SubDimensions, minimumSize));
            }

            // Bottom row, which starts half a node height below Min.
            for (int i = 0; i < 4; i++)
            {
                var pos = new Vector2(Min.X + (i * SubDimensions.X), Min.Y + SubDimensions.Y);

                SubNodes.Add(new TreeNode(this, pos, pos + SubDimensions, minimumSize));
            }

            // Objects stay in this node's list after the split. Later queries only look at the
            // children once there are eight of them, so those entries are no longer reached.
            DistributeObjectsToChildren();
        }

        public void Flush()
        {
            Objects.Clear();

            foreach(var node in SubNodes)
            {
                node.Flush();
            }
        }

        protected void DistributeObjectsToChildren()
        {
            if (SubNodes.Count == 0) return;

            // Calls UpdateObjectPos on this node, which now has eight children and so passes the
            // object down to every child its bounds touch. The inner loop runs only once because
            // of the break.
            foreach(var obj in Objects)
            {
                if(ContainsPosition(obj.Position))
                {
                    foreach(var node in SubNodes)
                    {
                        UpdateObjectPos(obj);
                        break;
                    }
                }
                else
                {
                    // The root has no ParentNode and passes the object to its own children.
                    (ParentNode ?? this).UpdateObjectPos(obj);
                }
            }
        }

        public bool ContainsPosition(Vector2 pos)
        {
            // Both edges are inclusive, so a point on a shared edge matches two siblings. The
            // first one in SubNodes order wins.
            return (pos.X >= Min.X && pos.X <= Max.X && pos.Y >= Min.Y && pos.Y <= Max.Y);
        }

        public bool ContainsBounds(ref Rectangle bounds)
        {
            return (Bounds.Contains(bounds));
        }

        public bool IntersectsBounds(ref Rectangle bounds)
        {
            return (Bounds.Intersects(bounds));
        }

        /// <summary>
        /// With findparent set, the call first climbs up to the nearest ancestor that fully
        /// contains the bounds, then goes down. The root takes objects even if they lie partly
        /// outside it.
        /// </summary>
        protected void UpdateObjectPos(DeRailObject obj, bool findparent)
        {
            if(findparent)
            {
                if (!ContainsBounds(ref obj.TransformedBoundingRectangle) && ParentNode != null)
                {
                    ParentNode.UpdateObjectPos(obj, true);
                    return;
                }
            }
            // If they bounds are contained in this node, or they intersect, we need to do some things
            if (ContainsBounds(ref obj.TransformedBoundingRectangle) || IntersectsBounds(ref obj.TransformedBoundingRectangle))
            {
                // If this node is a "node" as opposed to a leaf, we need to call this function again on all the subnodes
                if (SubNodes.Count == 8)
                {
                    // The loop counter is local, so a child that splits and hands an object back up
                    // to this node does not cut this loop short.
                    int update_it = 0;
                    while (update_it < SubNodes.Count)
                    {
                        SubNodes[update_it].UpdateObjectPos(obj, false);
                        update_it++;
                    }
                }
                else
                {
                    // If we don't already contain it, add it
                    if (!Objects.Contains(obj))
                    {
                        Objects.Add(obj);
                        // An object can sit in several leaves, but Node keeps only the last one it
                        // was added to.
                        obj.Node = this;
                        // I chose 20 after testing with particles (unable to stress test ragdoll stuff yet)
                        // its kind of arbitrary, but it seems to be the sweet spot. it can change though
                        if (Objects.Count > 20)
                        {
                            // Split off into 8 new sub nodes with their own pools
                            CreateSubs(MinimumSize);
                        }
                    }
                }
            }
        }

        public void UpdateObjectPos(DeRailObject obj)
        {
            UpdateObjectPos(obj, true);
        }

        /// <summary>
        /// Goes down to every leaf under this node, because an object that straddles leaves can be
        /// listed in any of them.
        /// </summary>
        public void RemoveObject(DeRailObject obj)
        {
            // This is important, we need to make sure it removes the object from its current node, because its in motion
            if (SubNodes.Count == 8)
            {
                // Uses a shared field counter, so this method must not be entered
                // again on the same node while it runs.
                remove_it = 0;
                while(remove_it < SubNodes.Count)
                {
                    SubNodes[remove_it].RemoveObject(obj);
                    remove_it++;
                }
            }
            else
            {
                Objects.Remove(obj);
            }
        }


        public TreeNode GetNode(Vector2 position)
        {
            // Points outside the whole tree resolve to the root itself.
            if(!ContainsPosition(position))
            {
                if (ParentNode != null)
                    return ParentNode.GetNode(position);
                return this;
            }
            else if(SubNodes.Count == 8)
            {
                foreach(TreeNode node in SubNodes)
                {
                    if(node.ContainsPosition(position))
                        return node.GetNode(position);
                }
            }

            return this;
        }

        public List<TreeNode> GetSurrounding(Vector2 pos)
        {
            if (ContainsPosition(pos))
            {
                if (SubNodes.Count > 0)
                {
                    foreach (var node in SubNodes)
                    {
                        if (node.ContainsPosition(pos))
                            return node.GetSurrounding(pos);
                    }

                    //Search around
                    return GetSurrounding();
                }
                else
                {
                    return GetSurrounding();
                }
                
            }
            else if (ParentNode != null)
            {
                return ParentNode.GetSurrounding(pos);
            }
            else
            {
                // Only the root returns an empty list, for a point outside the whole tree.
                return new List<TreeNode>(0);
            }
        }

        /// <summary>
        /// Returns this node and the eight cells one node size away in each direction. Near the
        /// tree edge, or where neighbours are bigger, the same node can appear more than once.
        /// </summary>
        public List<TreeNode> GetSurrounding()
        {
            var nodes = new List<TreeNode>();

            nodes.Capacity = 9;

            nodes.Add(this);

            nodes.Add(GetNode(Center + Dimensions));
            nodes.Add(GetNode(Center - Dimensions));
            nodes.Add(GetNode(Center + new Vector2(Dimensions.X, 0)));
            nodes.Add(GetNode(Center + new Vector2(-Dimensions.X, 0)));
            nodes.Add(GetNode(Center + new Vector2(Dimensions.X, -Dimensions.Y)));
            nodes.Add(GetNode(Center + new Vector2(-Dimensions.X, Dimensions.Y)));
            nodes.Add(GetNode(Center + new Vector2(0, -Dimensions.Y)));
            nodes.Add(GetNode(Center + new Vector2(0, Dimensions.Y)));

            return nodes;
        }

        public void GetIntersecting(ref Rectangle newBounds, ref Rectangle currBounds, ref List<TreeNode> nodes, bool findparent)
        {
            if (findparent)
            {
                // Climbs until one ancestor holds both the old and the new bounds. The root is
                // used when no ancestor does.
                if (!Bounds.Contains(newBounds) || !Bounds.Contains(currBounds))
                {
                    if (ParentNode != null)
                    {
                        ParentNode.GetIntersecting(ref newBounds, ref currBounds, ref nodes, true);
                        // This is main optimization
                        return;
                    }
                }
            }

            if (Bounds.Contains(newBounds) || Bounds.Contains(currBounds) || Bounds.Intersects(newBounds) || Bounds.Intersects(currBounds))
            {
                if (SubNodes.Count == 8)
                {
                    for (int i = 0; i < SubNodes.Count; i++)
                    {
                        SubNodes[i].GetIntersecting(ref newBounds, ref currBounds, ref nodes, false);
                    }
                }

                else
                {
                    // Nothin else is here, so we add child node
                    nodes.Add(this);
                }
            }
        }

        public void AddAll(ref List<DeRailObject> objects)
        {
            // Only objects with a DrawManager are returned, because this feeds the draw list.
            for (var i = 0; i < Objects.Count; i++)
            {
                if (Objects[i].DrawManager != null)
                    objects.Add(Objects[i]);
            }
        }

        public void GetObjects(ref Rectangle View, ref List<DeRailObject> objects)
        {
            // A leaf fully inside the view adds its Objects; a split node leaves that to its
            // children.
            if (View.Contains(Bounds) && SubNodes.Count == 0)
            {
                AddAll(ref objects);
                return;
            }

            if (View.Intersects(Bounds))
            {
                if(SubNodes.Count > 0)
                    foreach(TreeNode node in SubNodes)
                    {
                        node.GetObjects(ref View, ref objects);
                    }
                else
                {
                    AddAll(ref objects);
                }

            }
        }

        public List<TreeNode> GetInRadius(Vector2 center, float radius)
        {
            var nodes = new List<TreeNode>();

            // Any radius up to one node width falls back to the 3x3 neighbourhood.
            if (radius <= Dimensions.X) return GetSurrounding();

            // For example, radius 250 on a 100 wide node gives totalsize 2. The scan starts two
            // node sizes up and left of Center and samples a 5x5 grid around it.
            var totalsize = (int)(radius / Dimensions.X);
            var min = Center - (Dimensions * totalsize);

            for(var y = 0; y <= totalsize * 2; y++)
            {
                for(var x = 0; x <= totalsize * 2; x++)
                {
                    nodes.Add(GetNode(min + new Vector2(x * Dimensions.X, y * Dimensions.Y)));
                }
            }

            return nodes;

        }

        // The idea here is hold references to all these variables instead of copying them.
        // This greatly increases performance at the cost of making context slightly harder to understand,
        // Since anyone could edit your variables
        public void CollisionCheck(DeRailObject obj, ref Vector2 newPos, ref Vector2 velocity, Rectangle currBounds, ref Rectangle newBounds, ref List<DeRailObject> collidedwith)
        {
            foreach (DeRailObject other in Objects)
            {
                // collidedwith is shared across nodes, so an object that sits in several leaves is
                // handled once per check.
                if (other != obj && !collidedwith.Contains(other))
                {
                    var otherBounds = other.CalculateTransformedBoundingRectangle(other.Position);
                    if (newBounds.Intersects(otherBounds))
                    {
                        collidedwith.Add(other);
                        obj.Collide(other, ref newPos, ref velocity, currBounds, ref newBounds, otherBounds);
                    }
                }
            }
        }
    }
}

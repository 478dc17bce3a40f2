using System.Collections.Generic;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework;

namespace DeRail_2D
{
    /// <summary>
    /// The object tree of a level: a root TreeNode spanning the map's edges.
    /// </summary>
    public class OctTree
    {
        /// <summary>
        /// Nodes are not split below this size.
        /// </summary>
        public static Vector2 MinimumNodeSize = new Vector2(64, 64);

        public TreeNode Root { get; protected set; }

        /// <param name="edges">W = min X, X = min Y, Y = max X, Z = max Y, as Tilemap.GetEdges gives them</param>
        public OctTree(Vector4 edges)
        {
            Root = new TreeNode(new Vector2(edges.W, edges.X), new Vector2(edges.Y, edges.Z), MinimumNodeSize);
        }

        /// <summary>
        /// Gets the drawable objects in the leaves that the view touches.
        /// </summary>
        public List<DeRailObject> GetObjects(ref Rectangle view)
        {
            List<DeRailObject> objects = new List<DeRailObject>();
            Root.GetObjects(ref view, ref objects);
            return objects;
        }

        /// <summary>
        /// Takes the object out of the leaves it was in and puts it in those its bounds touch now.
        /// </summary>
        public void UpdateObjectPos(DeRailObject obj)
        {
            Root.RemoveObject(obj);
            Root.UpdateObjectPos(obj);
        }

        public void Flush()
        {
            Root.Flush();
        }

        /// <summary>
        /// Collides the object with every other object in the leaves its old or new bounds touch,
        /// each once.
        /// </summary>
        public void CollisionCheck(DeRailObject obj, ref Vector2 newPos, ref Vector2 velocity, ref Rectangle oldRect, ref Rectangle newRect)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            Root.GetIntersecting(ref newRect, ref oldRect, ref nodes, false);

            List<DeRailObject> collidedWith = new List<DeRailObject>();
            foreach (TreeNode node in nodes)
                node.CollisionCheck(obj, ref newPos, ref velocity, oldRect, ref newRect, ref collidedWith);
        }
    }
}

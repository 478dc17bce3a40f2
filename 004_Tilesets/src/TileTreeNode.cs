/*
 * Quad-tree node that stores tiles by the rectangle each covers and answers which tiles overlap a
 * view. Tiles arrive in batches; once a leaf holds more than Treshold tiles it splits into two or
 * four children, each re-inserting from the parent's full list and keeping those overlapping its
 * own rectangle. Interior nodes keep every tile of their subtree, so a query can take a whole
 * node's list when the view covers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Tilesets
{
    public class TileTreeNode
    {
        /// <summary>
        /// Shared by all nodes, so IDs keep counting across trees; PathById joins ancestor IDs root
        /// first, such as "1/3/7".
        /// </summary>
        private static int nextID = 1;
        private int ID;
        private List<TileTreeNode> Children;

        private int Treshold;
        private int MinimumNodeSize;
        private TileTreeNode Parent;
        string PathById = "";
        private List<Tile> Tiles = new List<Tile>();
        private Rectangle Rectangle = new Rectangle();
        private bool Leaf = true;

        /// <summary>
        /// Used for children: InsertRange here resolves to the two-argument version with expand
        /// off, so tiles outside rect are dropped rather than growing the child.
        /// </summary>
        public TileTreeNode(Rectangle rect, List<Tile> tiles, int treshold, int minsize, TileTreeNode parent)
            : this(rect, treshold, minsize, parent)
        {
            InsertRange(tiles);
        }
        public TileTreeNode(Rectangle rect, int treshold, int minsize, TileTreeNode parent)
        {
            Rectangle = rect;
            Treshold = treshold;
            MinimumNodeSize = minsize;
            Parent = parent;

            ID = nextID++;
            PathById = ID.ToString();
            if (Parent != null)
            {
                TileTreeNode ancestor = Parent;
                while (ancestor != null)
                {
                    PathById = ancestor.ID + "/" + PathById;
                    ancestor = ancestor.Parent;
                }
            }
            Console.WriteLine("Node: "+PathById);
        }

        public bool Insert(Tile tile)
        {
            return Insert(tile, true, false);
        }
        public bool Insert(Tile tile, bool considerbirth, bool expand)
        {
            // Tile size comes from tile.Tileset, so SetLayer must have run first; a tile at (40,8)
            // with 16x16 tiles covers (40,8,16,16).
            Rectangle rect = tile.Tileset.TileRectangle;
            rect.X = (int)tile.Position.X;
            rect.Y = (int)tile.Position.Y;

            if (!expand)
            {
                if (Leaf)
                {
                    // A tile that straddles a boundary is stored in every node it overlaps.
                    if (Rectangle.Contains(rect) || Rectangle.Intersects(rect))
                    {
                        Tiles.Add(tile);

                        if(considerbirth)
                            ConsiderBirth();

                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    bool added = false;
                    if (Rectangle.Contains(rect) || Rectangle.Intersects(rect))
                    {
                        // Interior nodes store the tile themselves too, and report success even
                        // when no child takes it.
                        Tiles.Add(tile);
                        foreach (TileTreeNode node in Children)
                        {
                            if (node.Insert(tile, considerbirth, false))
                                added = true;
                        }
                        added = true;
                    }

                    return added;
                }
            }
            else
            {
                // Only this node's bounds grow. Existing children keep their old rectangles, so a
                // tile outside them is stored here but not below; a node that has children hands
                // the tile to those it touches, as an insert without expand does.
                Rectangle = Rectangle.Union(Rectangle, rect);
                if (!Leaf)
                    return Insert(tile, considerbirth, false);
                Tiles.Add(tile);
                if (considerbirth)
                    ConsiderBirth();
                return true;
            }
        }
        public virtual int InsertRange(List<Tile> tiles)
        {
            return InsertRange(tiles, false);
        }
        /// <summary>
        /// Splitting is deferred to one ConsiderBirth after the batch, so a leaf splits once with
        /// all tiles present. Returns how many tiles overlapped this node.
        /// </summary>
        public int InsertRange(List<Tile> tiles, bool expand)
        {
            int counter = 0;
            foreach(Tile tile in tiles)
            {
                if(Insert(tile, false, expand))
                    counter++;
            }
            ConsiderBirth();
            return counter;
        }
      
        protected void ConsiderBirth()
        {
            if (Leaf)
            {
                // With a threshold of 32, the 33rd tile triggers a split. If CreateChildren
                // declines, the node stays a leaf and retries on each later call.
                if (Tiles.Count > Treshold)
                {
                    CreateChildren();                    
                }
            }
        }

        protected void CreateChildren()
        {
            int height = Rectangle.Height / 2;
            int width = Rectangle.Width / 2;

            // A split needs at least one half of MinimumNodeSize or more; otherwise the node stays
            // a leaf.
            if (width < MinimumNodeSize && height < MinimumNodeSize)
                return;

            Leaf = false;

            int numchildren = 4;           
            // Too short to halve vertically: keep full height and cut four columns if a quarter
            // width exceeds the minimum, else two. With minimum 128, 1024x200 gives four 256x200
            // columns and 300x200 gives two 150x200 columns.
            if (height < MinimumNodeSize)
            {
                height = Rectangle.Height;
                if (width / 2 > MinimumNodeSize)
                {
                    width /= 2;
                }
                else
                {
                    numchildren = 2;
                }

                Children = new List<TileTreeNode>(numchildren);
                for (int i = 0; i < numchildren; i++)
                {
                    Rectangle rect = new Rectangle(Rectangle.X + (i * width), Rectangle.Y, width, height);
                    Children.Add(new TileTreeNode(rect, Tiles, Treshold, MinimumNodeSize, this));
                }
                return;
            }
            else if (width < MinimumNodeSize)
            {
                width = Rectangle.Width;
                if (height / 2 > MinimumNodeSize)
                {
                    height /= 2;
                }
                else
                {
                    numchildren = 2;
                }

                Children = new List<TileTreeNode>(numchildren);
                for (int i = 0; i < numchildren; i++)
                {
                    Rectangle rect = new Rectangle(Rectangle.X, Rectangle.Y + (i * height), width, height);
                    Children.Add(new TileTreeNode(rect, Tiles, Treshold, MinimumNodeSize, this));
                }
                return;
            }



            // Four quadrants in row-major order: top-left, top-right, bottom-left, bottom-right.
            Children = new List<TileTreeNode>(4);
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                {
                    Rectangle rect = new Rectangle(Rectangle.X + (j * width), Rectangle.Y + (i * height), width, height);
                    Children.Add(new TileTreeNode(rect, Tiles, Treshold, MinimumNodeSize, this));
                }

        }
        public void GetTiles(ref Rectangle view, ref List<Tile> tiles)
        {
            // A covering view takes this node's whole list without descending, which relies on
            // interior nodes keeping their subtree's tiles.
            if (view.Contains(Rectangle))
            {
                tiles.AddRange(Tiles);
                return;
            }

            if (Rectangle.Contains(view) || Rectangle.Intersects(view))
            {
                if (Leaf)
                {
                    tiles.AddRange(Tiles);
                }
                else
                {
                    // A tile stored in two children that both overlap the view is appended once
                    // for each.
                    foreach (TileTreeNode node in Children)
                    {
                        node.GetTiles(ref view, ref tiles);
                    }
                }
            }
        }

        /// <summary>
        /// Groups tiles by Layer, creating a list the first time a layer appears; existing lists
        /// are appended to, not cleared.
        /// </summary>
        public void AddAll(ref Dictionary<int, List<Tile>> tiles)
        {
            for (int i = 0; i < Tiles.Count; i++)
            {
                if (!tiles.ContainsKey(Tiles[i].Layer))
                    tiles.Add(Tiles[i].Layer, new List<Tile>());

                tiles[Tiles[i].Layer].Add(Tiles[i]);
            }
        }
        public void GetTiles(ref Rectangle view, ref Dictionary<int, List<Tile>> tiles)
        {
            // An empty node means an empty subtree, since each node holds all tiles of its
            // children.
            if (Tiles.Count == 0)
                return;

            if (view.Contains(Rectangle))
            {
                AddAll(ref tiles);
                return;
            }

            if (Rectangle.Contains(view) || Rectangle.Intersects(view))
            {
                if (Leaf)
                {
                    AddAll(ref tiles);
                }
                else
                {
                    foreach (TileTreeNode node in Children)
                    {
                        node.GetTiles(ref view, ref tiles);
                    }
                }
            }
        }
    }
}

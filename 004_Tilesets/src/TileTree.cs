/*
 * Root quad-tree node with no parent; its one-argument InsertRange turns expand on, so the root's
 * bounds grow to cover every tile.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Tilesets
{
    public class TileTree : TileTreeNode
    {
        public TileTree(Rectangle rect, int treshold, int minsize)
            : base(rect, treshold, minsize, null)
        {

        }

        public override int InsertRange(List<Tile> tiles)
        {
            return InsertRange(tiles, true);

        }
    }
}

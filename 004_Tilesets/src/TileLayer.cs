/*
 * Holds one layer's tiles with the tileset they draw from and the grid they snap to. Tiles
 * round-trip through a binary stream in matching order and are edited one cell at a time by
 * SetTile, which finds cells by exact position. SetLayer must run after Tileset is assigned and
 * before the tiles go into a TileTreeNode, whose Insert reads each tile's Tileset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Tilesets
{
    /// <summary>
    /// This class contains all the tiles, the tileset these tiles represent,
    /// as well as the grid that these tiles map to.
    /// </summary>
    public class TileLayer
    {
        public Tileset Tileset;
        public List<Tile> Tiles = new List<Tile>();
        public Vector2 Grid = new Vector2(16,16);
        public string TilesetName = "PostTown01";

        public TileLayer()
        {
            Grid = Vector2.One*32;
        }
        public TileLayer(string tilesetname, Vector2 grid)
        {
            TilesetName = tilesetname;
            Grid = grid;
        }

        /// <summary>
        /// Reads fields in the order AppendToStream writes them; Tileset stays null until assigned
        /// from outside.
        /// </summary>
        public TileLayer(System.IO.BinaryReader reader)
        {
            TilesetName = reader.ReadString();
            Grid.X = reader.ReadSingle();
            Grid.Y = reader.ReadSingle();
            int numTiles = reader.ReadInt32();
            for (int i = 0; i < numTiles; i++)
            {
                Tiles.Add(new Tile(reader));
            }
        }
        /// <summary>
        /// Tiles added later through SetTile keep Layer 0 and a null Tileset until this runs again.
        /// </summary>
        public void SetLayer(int layer)
        {
            foreach (Tile tile in Tiles)
            {
                tile.Layer = layer;
                tile.Tileset = this.Tileset;
            }
        }
        /// <summary>
        /// Draws a single tile onto a spritebatch already in a .Begin (does not .Begin/.End itself).
        /// </summary>
        /// <param name="tile">The tile itself.</param>
        /// <param name="view">The view.</param>
        /// <param name="position">The offset.</param>
        /// <param name="spritebatch">The spritebatch.</param>
        /// <returns>True or False if the tile was drawn. The tile is not drawn if it was drawn already this frame or off-screen.</returns>
        public bool DrawTile(Tile tile, Rectangle view, Vector2 position, SpriteBatch spritebatch)
        {
            // Flagged before the visibility test, so an off-screen tile also counts as handled and
            // a repeat call this frame returns false.
            if (tile.DrawnThisFrame == true)
                return false;
            else
                tile.DrawnThisFrame = true;

            Vector2 pos = new Vector2(view.X, view.Y) + position + tile.Position;

            // Any partial overlap counts: with view (0,0,1280,720) and 16-pixel tiles, pos.X = -10
            // is drawn clipped while -16 is skipped.
            if (pos.X < view.X + view.Width && pos.Y < view.Y + view.Height &&
                pos.X > view.X - Tileset.TileSize.X && pos.Y > view.Y - Tileset.TileSize.Y)
            {
                Tileset.DrawTile(view, pos, tile.TileID, spritebatch);                
                return true;
            }

            return false;
        }
        /// <summary>
        /// A miss returns a new Tile with ID -1, not added to Tiles, which SetTile treats as an
        /// empty cell.
        /// </summary>
        public Tile getTileatPos(Vector2 position)
        {
            foreach (Tile tile in Tiles)
            {
                if (tile.Position == position)
                    return tile;
            }
            return new Tile(-1, position);

        }


        public void SetTile(int tile, Vector2 tilecoords)
        {
            Tile existing = getTileatPos(tilecoords);
            // A non-negative ID fills or overwrites the cell; a negative ID removes it, and
            // removing from an empty cell does nothing.
            if (tile >= 0)
            {
                if (existing.TileID == -1)
                {
                    Tiles.Add(new Tile(tile, tilecoords));
                }
                else
                    existing.TileID = tile;
            }
            else
            {
                if (existing.TileID != -1)
                    Tiles.Remove(existing);
            }
        }

        /// <summary>
        /// Packs W = min X, X = min Y, Y = max X, Z = max Y of tile top-left corners. Tiles at
        /// (0,0) and (32,16) give W=0, X=0, Y=32, Z=16; an empty layer returns the starting
        /// sentinels.
        /// </summary>
        public Vector4 GetEdges()
        {
            Vector4 edges = Vector4.Zero;
            edges.W = float.MaxValue; //minx
            edges.X = float.MaxValue;  //miny                  
            edges.Y = float.MinValue;  //maxx
            edges.Z = float.MinValue;  //maxy

            foreach (Tile tile in Tiles)
            {
                if (tile.Position.X < edges.W)
                {
                    edges.W = tile.Position.X;
                }
                if (tile.Position.X > edges.Y)
                {
                    edges.Y = tile.Position.X;
                }

                if (tile.Position.Y < edges.X)
                {
                    edges.X = tile.Position.Y;
                }
                if (tile.Position.Y > edges.Z)
                {
                    edges.Z = tile.Position.Y;
                }

            }
            return edges;
        }
        public void AppendToStream(System.IO.BinaryWriter writer)
        {
            writer.Write(TilesetName);
            writer.Write(Grid.X);
            writer.Write(Grid.Y);
            writer.Write(Tiles.Count);
            foreach (Tile tile in Tiles)
            {
                tile.AppendToStream(writer);
            }
        }
    }

}

using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Tilesets
{
    /// <summary>
    /// A single tile, containing a tile ID that'll map to a 
    /// position in a tileset, as well as the position of the tile
    /// in block space. Also tracks whether it was drawn this frame,
    /// for performance reasons.
    /// </summary>
    public class Tile : IComparable<Tile>
    {
        /// <summary>
        /// -1 is used by TileLayer.getTileatPos to mean no tile at that position.
        /// </summary>
        public int TileID = 0;
        public Vector2 Position = Vector2.Zero;
        public bool DrawnThisFrame = false;
        /// <summary>
        /// Layer and Tileset are not stored in the stream. SetLayer fills them in from the tile's
        /// index in the map's layer list.
        /// </summary>
        public int Layer = 0;

        public Tileset Tileset;

        public Tile()
        {
            TileID = 0;
            Position = Vector2.Zero;
            DrawnThisFrame = false;
        }

        public Tile(int id, Vector2 pos)
        {
            TileID = id;
            Position = pos;
            DrawnThisFrame = false;
        }
        /// <summary>
        /// Reads the fields in the same order AppendToStream writes them: ID as Int32, then X and Y
        /// as Single.
        /// </summary>
        public Tile(System.IO.BinaryReader reader)
        {
            TileID = reader.ReadInt32();
            Position = Vector2.Zero;
            Position.X = reader.ReadSingle();
            Position.Y = reader.ReadSingle();
            DrawnThisFrame = false;
        }
        public Tile(int id, Vector2 pos, bool drawnthisframe)
        {
            TileID = id;
            Position = pos;
            DrawnThisFrame = drawnthisframe;
        }
        public void AppendToStream(System.IO.BinaryWriter writer)
        {
            writer.Write(TileID);            
            writer.Write(Position.X);
            writer.Write(Position.Y);
        }

        /// <summary>
        /// Orders tiles by layer only. Tiles on the same layer compare as equal.
        /// </summary>
        public int CompareTo(Tile other)
        {
            return Layer.CompareTo(other.Layer);
        }
    }
}

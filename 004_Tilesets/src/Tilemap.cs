using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Tilesets
{
    /// <summary>
    /// This class contains the tilemap, the hub that ties all the classes from
    /// Tileset, TileLayer, and Tile together. Holds info on which mapping this
    /// Game Editor (or screen) is currently looking at and info like the position
    /// of the tilemap and its view over the tilemap.
    /// </summary> 
    public class Tilemap
    {
        /// <summary>
        /// Number of tiles drawn last frame.
        /// </summary>
        public int DrawnTiles = 0;
        /// <summary>
        /// The number of layers in this tilemap.
        /// </summary>
        public int NumLayers { get { return TileLayers.Count; } }

        /// <summary>
        /// A layer's index in this list becomes the Layer value on its tiles and the key in
        /// DrawBuffer.
        /// </summary>
        public List<TileLayer> TileLayers = new List<TileLayer>();
        /// <summary>
        /// The grid all tiles in this map must be placed on.
        /// </summary>
        public Vector2 Grid = new Vector2(16, 16);

        /// <summary>
        /// The view the tilemap is currently displaying.
        /// </summary>
        public Rectangle View = new Rectangle(0, 0, 1280, 720);

        private TileTree TileTree;

        /// <summary>
        /// How much this tilemap is offset from its local origin (0,0).
        /// </summary>
        public Vector2 Position = Vector2.Zero;
        /// <summary>
        /// Reused every frame. Per-layer lists are cleared after drawing so no memory is allocated
        /// per frame.
        /// </summary>
        private Dictionary<int, List<Tile>> DrawBuffer = new Dictionary<int, List<Tile>>();
        private Tile tile;

        /// <summary>
        /// -1 forces SetLayers on the first Draw. After that it runs again only when the layer
        /// count changes.
        /// </summary>
        private int numLayersAtSetting = -1;
        public Tilemap() { }
        public Tilemap(Vector2 grid, Rectangle view)
        {
            Grid = grid;
            View = view;
        }

        /// <summary>
        /// The field order here must match SaveMap exactly. Layers get no tilesets until
        /// InitializeLayers is called.
        /// </summary>
        public Tilemap(System.IO.BinaryReader reader)
        {
            Grid.X = reader.ReadSingle();
            Grid.Y = reader.ReadSingle();
            View.X = reader.ReadInt32();
            View.Y = reader.ReadInt32();
            View.Width = reader.ReadInt32();
            View.Height = reader.ReadInt32();
            Position.X = reader.ReadSingle();
            Position.Y = reader.ReadSingle();

            int numLayers = reader.ReadInt32();
            for (int i = 0; i < numLayers; i++)
            {
                TileLayers.Add(new TileLayer(reader));
            }
        }
        /// <summary>
        /// Tilesets must be matched to layers before SetLayers, because SetLayers copies each
        /// layer's Tileset onto its tiles.
        /// </summary>
        public void InitializeLayers(List<Tileset> tilesets)
        {
            InitTilesets(tilesets);
            SetLayers();            
        }

        public void SetLayers()
        {
            for (int i = 0; i < TileLayers.Count; i++)
            {
                TileLayers[i].SetLayer(i);
            }
            numLayersAtSetting = TileLayers.Count;
        }
        /// <summary>
        /// Saves this tilemap to a files stream.
        /// </summary>
        /// <param name="filename">The name of the Content\Maps\??.compmap project.</param>
        /// <returns>Boolean of whether the save was successful.</returns>
        public bool SaveMap(string filename)
        {
            bool success = false;
            if (filename != "")
            {
                System.IO.Stream fileStream = null;
                System.IO.BinaryWriter writer = null;
                try
                {
                    
                    // The path is relative to the working directory, and an existing file is
                    // overwritten. Any exception is swallowed and reported only as a false return.
                    fileStream = new System.IO.FileStream("Content/Maps/" + filename + ".compmap", System.IO.FileMode.Create,
                                                          System.IO.FileAccess.Write, System.IO.FileShare.None);
                    writer = new System.IO.BinaryWriter(fileStream);
                    writer.Write(Grid.X);
                    writer.Write(Grid.Y);
                    writer.Write(View.X);
                    writer.Write(View.Y);
                    writer.Write(View.Width);
                    writer.Write(View.Height);
                    writer.Write(Position.X);
                    writer.Write(Position.Y);

                    writer.Write(NumLayers);
                    foreach (TileLayer layer in TileLayers)
                    {
                        layer.AppendToStream(writer);
                    }

                    success = true;
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                    // The writer is closed before the stream. Closing a BinaryWriter also closes
                    // its stream, so the second Close is harmless.
                    if (writer != null)
                        writer.Close();
                    if (fileStream != null)
                        fileStream.Close();
                }
            }
            return success;
        }
        /// <summary>
        /// This is the loader for our binary .compmap files. Returns a tilemap and all its contents 
        /// by reading straight off the stream.
        /// </summary>
        /// <param name="filename">The name of the Content\Maps\??.compmap project.</param>
        /// <returns>A fully loaded tilemap.</returns>
        public static Tilemap LoadMap(string filename)
        {
            Tilemap newTilemap = null;

            if (filename != "")
            {
                System.IO.Stream fileStream = null;
                System.IO.BinaryReader reader = null;

                try
                {
                    fileStream = new System.IO.FileStream("Content/Maps/" + filename + ".compmap", System.IO.FileMode.Open,
                                                          System.IO.FileAccess.Read, System.IO.FileShare.None);
                    reader = new System.IO.BinaryReader(fileStream);
                    newTilemap = new Tilemap(reader);
                      
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    if (fileStream != null)
                        fileStream.Close();
                }
            }

            return newTilemap;
        }
        /// <summary>
        /// Uses the same component layout as TileLayer.GetEdges (W=minX, X=minY, Y=maxX, Z=maxY).
        /// Empty layers leave the sentinels unchanged.
        /// </summary>
        public Vector4 GetEdges()
        {
            Vector4 edges = Vector4.Zero;
            edges.W = float.MaxValue; //minx
            edges.X = float.MaxValue;  //miny                  
            edges.Y = float.MinValue;  //maxx
            edges.Z = float.MinValue;  //maxy

            Vector4 layerEdges;
            foreach (TileLayer layer in TileLayers)
            {
                layerEdges = layer.GetEdges();
                if (layerEdges.W < edges.W)
                {
                    edges.W = layerEdges.W;
                }
                if (layerEdges.X < edges.X)
                {
                    edges.X = layerEdges.X;
                }
                if (layerEdges.Y > edges.Y)
                {
                    edges.Y = layerEdges.Y;
                }

                if (layerEdges.Z > edges.Z)
                {
                    edges.Z = layerEdges.Z;
                }
            }
            return edges;
        }

        /// <summary>
        /// Gets the layer.
        /// </summary>
        /// <param name="layer">The layer ID.</param>
        /// <returns>The layer, null if no layer exists at that ID.</returns>
        public TileLayer GetLayer(int layer)
        {
            if (layer < TileLayers.Count && layer >= 0)
            {
                return TileLayers[layer];
            }

            return null;
        }
        /// <summary>
        /// Adds a new TileLayer to the end of the TileLayers stack, to which new Tiles can be added.
        /// </summary>
        /// <param name="tileset">The tileset.</param>
        public void AddLayer(Tileset tileset)
        {
            // The new layer takes the map's current grid. Its Tileset stays unset until
            // InitTilesets or a direct assignment.
            TileLayers.Add(new TileLayer(tileset.Name, Grid));
        }

        /// <summary>
        /// Initialize the tilesets.
        /// </summary>
        /// <param name="tilesets">The tilesets.</param>
        public void InitTilesets(List<Tileset> tilesets)
        {
            foreach (Tileset tileset in tilesets)
            {
                foreach (TileLayer layer in TileLayers)
                {
                    if (layer.TilesetName == tileset.Name)
                        layer.Tileset = tileset;
                }
            }
        }
        /// <summary>
        /// Converts a world position to the layer's grid cell by snapping down. Negative
        /// coordinates are floored, since the int cast truncates toward zero. With a grid of 16,
        /// x = -5 gives -16, and an exact multiple such as -16 stays -16. The layer index is not
        /// checked.
        /// </summary>
        public void setTile(int layer, int tile, Vector2 tileposition)
        {
            tileposition -= Position;

            if (tileposition.X < 0)
            {
                tileposition.X = (int)Math.Floor(tileposition.X / TileLayers[layer].Grid.X) * (int)TileLayers[layer].Grid.X;
            }
            else
            {
                tileposition.X = (int)(tileposition.X / TileLayers[layer].Grid.X) * (int)TileLayers[layer].Grid.X;
            }
            if (tileposition.Y < 0)
            {
                tileposition.Y = (int)Math.Floor(tileposition.Y / TileLayers[layer].Grid.Y) * (int)TileLayers[layer].Grid.Y;
            }
            else
            {
                tileposition.Y = (int)(tileposition.Y / TileLayers[layer].Grid.Y) * (int)TileLayers[layer].Grid.Y;
            }
            TileLayers[layer].SetTile(tile, tileposition);
        }

        /// <summary>
        /// Sets multiple tiles on the layer, transforming them properly to the placement position.
        /// </summary>
        /// <param name="layer">The layer.s</param>
        /// <param name="tiles">The tiles ID's</param>
        /// <param name="placeposition">Where the tiles will be placed.</param>
        /// <param name="tileset">The tileset.</param>
        public void setTiles(int layer, List<int> tiles, Vector2 placeposition, Tileset tileset)
        {
            if (tiles == null || tiles.Count < 1 || tileset == null)
                return;

            placeposition -= Position;

            if (placeposition.X < 0)
            {
                placeposition.X = (int)Math.Floor(placeposition.X / TileLayers[layer].Grid.X) * (int)TileLayers[layer].Grid.X;
            }
            else
            {
                placeposition.X = (int)(placeposition.X / TileLayers[layer].Grid.X) * (int)TileLayers[layer].Grid.X;
            }
            if (placeposition.Y < 0)
            {
                placeposition.Y = (int)Math.Floor(placeposition.Y / TileLayers[layer].Grid.Y) * (int)TileLayers[layer].Grid.Y;
            }
            else
            {
                placeposition.Y = (int)(placeposition.Y / TileLayers[layer].Grid.Y) * (int)TileLayers[layer].Grid.Y;
            }
                                                                       
            
            Vector2 tilesetdimensions = tileset.Dimensions;
            
            // The first ID sets the anchor cell. Each other tile is placed at its sheet row and
            // column offset from that cell, so a block picked from the sheet keeps its shape. For
            // example, on an 8-wide sheet, IDs 9 and 18 give offsets (0,0) and (1,1).
            int firstrow = (int)(tiles[0] / tilesetdimensions.X);
            int firstcolumn = (int)(tiles[0] - firstrow * tilesetdimensions.X);
            foreach (int tileID in tiles)
            {
                int row = (int)(tileID / tilesetdimensions.X);
                int column = (int)(tileID - row * tilesetdimensions.X);

                column -= firstcolumn;
                row -= firstrow;

                // Offsets are measured in the tileset's tile size, not the layer grid. The two
                // should match for tiles to land on grid cells.
                Vector2 tilepos = new Vector2(column * tileset.TileSize.X, row * tileset.TileSize.Y);
                Vector2 tileplacepos = placeposition + tilepos;
                    
                TileLayers[layer].SetTile(tileID, tileplacepos);
            }
        }
        
        /// <summary>
        /// Initializes the tile tree. Takes all the current layers and inserts it into a quad-tree,
        /// which can quickly determine which tiles are visible on the current view in this tilemap.
        /// </summary>
        public void InitializeTileTree()
        {
            Vector4 edges = GetEdges();
            // Adds a two-cell margin on every side. Because the maxima are tile corners, this also
            // leaves room for the last tile's own width and height.
            edges.Y += Grid.X*2;
            edges.Z += Grid.Y*2;
            edges.W -= Grid.X*2;
            edges.X -= Grid.Y*2;
            Rectangle bounds = new Rectangle((int)edges.W, (int)edges.X, (int)(edges.Y - edges.W), (int)(edges.Z - edges.X));
            // The split threshold is 32 tiles and the minimum node size is 128 pixels. Passing
            // false below keeps the root bounds fixed, so tiles outside them are rejected. Rebuild
            // the tree after edits, or the new tiles will not be drawn.
            TileTree = new TileTree(bounds, 32, 128);
            for (int i = 0; i < TileLayers.Count; i++)
                Console.WriteLine("Layer " + i + ": " + TileTree.InsertRange(TileLayers[i].Tiles, false));
        }

        /// <summary>
        /// Draws this tilemap.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        /// <returns>Returns the number of tiles drawn.</returns>
        public int Draw(SpriteBatch spriteBatch)
        {
            // Draw needs InitializeTileTree to have run first, or TileTree is null. SetLayers must
            // also have run, which happens here when the layer count changes.
            if (numLayersAtSetting != NumLayers)
                SetLayers();

            DrawnTiles = 0;
            
            {
                // The query rectangle is in map space, starting at Position. Tiles are then drawn
                // shifted by -Position, so they land relative to the screen origin.
                Rectangle tileViewport = new Rectangle((int)Position.X, (int)Position.Y, View.Width, View.Height);
                TileTree.GetTiles(ref tileViewport, ref this.DrawBuffer);
                
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                // Layers are drawn in index order. SpriteSortMode.BackToFront with the default
                // depth of 0 does not reorder them by layer. Tiles that overlap several tree nodes
                // can be drawn more than once and are counted each time.
                for (int i = 0; i < TileLayers.Count; i++)
                {
                    if (DrawBuffer.ContainsKey(i) && DrawBuffer[i].Count != 0)
                    {
                        for (int j = 0; j < DrawBuffer[i].Count; j++)
                        {
                            tile = DrawBuffer[i][j];
                            tile.Tileset.DrawTile(View, tile.Position - Position, tile.TileID, spriteBatch);
                            DrawnTiles++;
                        }
                        DrawBuffer[i].Clear();
                    }
                }
                spriteBatch.End();
            }

            
            return DrawnTiles;
        }
    }
}

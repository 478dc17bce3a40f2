using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Tilesets
{
    /// <summary>
    /// This class holds the tileset texture to be drawn, and also 
    /// contains methods that convert integer IDs into tiles to be
    /// drawn within the tileset. These IDs are the Tile IDs, that go
    /// left to right ... top to bottom in point of origin at top-left.
    /// Also contains the size of the tiles in this tileset.
    /// </summary>
    public class Tileset
    {
        private Vector2 tilesize = new Vector2(16, 16);
        /// <summary>
        /// The size of the tiles in this tileset, grid space should correspond to these sizes.
        /// </summary>
        public Vector2 TileSize
        {
            get { return tilesize; }
            set 
            { 
                tilesize = value;
                // Keeps TileRectangle's size in step with TileSize. The tile tree takes tile
                // bounds from TileRectangle.
                TileRectangle.Width = (int)tilesize.X;
                TileRectangle.Height = (int)tilesize.Y;
            }
        }
        /// <summary>
        /// The name of this tileset. Should correspond to your spritesheet's
        /// name.
        /// </summary>
        public string Name = "Unnamed Tileset";
        /// <summary>
        /// The texture this tileset represents. Png probably works best.
        /// </summary>
        public Texture2D Texture;

        public Rectangle TileRectangle = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// This value represents the dimension of the tileset, which
        /// doesn't have to be a whole number. In other words, how many
        /// tiles fit in this tileset.
        /// </summary>
        public Vector2 Dimensions         
        {
            // Computed from the current texture and TileSize on every read. The result can be
            // fractional, for example 200/16 = 12.5.
            get
            {
                if(Texture != null)
                {
                    dimensions = new Vector2(Texture.Width, Texture.Height) / TileSize;                    
                }
                return dimensions;
            }
        }
        private Vector2 dimensions = Vector2.Zero;       
        private int maxTileID = 0;
        /// <summary>
        /// The highest Tile ID within this tileset. This assumes the tiles
        /// begin in the top-left of the texture, and move horizontal and 
        /// vertically throughout the texture with point of origin on this 
        /// upper-left corner.
        /// </summary>
        public int MaxTileID
        {
            get
            {
                // Both dimensions are truncated first, so partial rows and columns do not count. A
                // 200x100 texture with 16-pixel tiles gives 12 * 6 = 72.
                if (Dimensions.X > 0)
                {
                    maxTileID = (int)Dimensions.X * (int)Dimensions.Y;
                }
                return maxTileID;
            }
        }

        public Tileset()
        {

        }

        public Tileset(string name, Texture2D texture)
        {
            Name = name;
            Texture = texture;
        }
        public Tileset(string name, Texture2D texture, Vector2 tilesize)
        {
            Name = name;
            Texture = texture;
            TileSize = tilesize;
        }
        /// <summary>
        /// Loads the list of tilesets, found in the txt file with the names.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>A list of tilesets prepared for the Tilemap class.</returns>
        public static List<Tileset> LoadTilesets(ContentManager content)
        {
            List<Tileset> tilesets = new List<Tileset>();
            TilesetList list = null;
            if (File.Exists("Content/Tilesets.txt"))
            {
                // If the file is missing, an empty list is returned. Each name is loaded as the
                // content asset Tilesets\<name> with the default 16x16 tile size.
                Stream stream = File.OpenRead("Content/Tilesets.txt");
                list = new TilesetList(new StreamReader(stream));
                stream.Close();
            }

            if (list != null)
            {
                foreach (string tileset in list.Tilesets)
                {
                    tilesets.Add(new Tileset(tileset, content.Load<Texture2D>("Tilesets\\" + tileset)));
                }
            }

            return tilesets;
        }
        /// <summary>
        /// Selects the tile ID found on the position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The tile id, 0 if there is no tile at that position (out of range)</returns>
        public int SelectTile(Vector2 position)
        {            
            Vector2 tileposition = position;
            Vector2 dimensions = Dimensions;
            tileposition.X = (int)(tileposition.X / TileSize.X);
            tileposition.Y = (int)(tileposition.Y / TileSize.Y);
            // Only whole columns and rows count, as in MaxTileID and TilePosition.
            if (tileposition.X >= (int)dimensions.X || tileposition.Y >= (int)dimensions.Y)
                return 0;

            return (int)((tileposition.Y * (int)dimensions.X) + tileposition.X);
        }
        /// <summary>
        /// Gets the position of the tileset texture with the specified tile ID.
        /// </summary>
        /// <param name="tile">The tile id.</param>
        /// <returns>The position.</returns>
        public Vector2 TilePosition(int tile)
        {
            Vector2 position = Vector2.Zero;
            if (tile >= Dimensions.X)
            {
                position.Y = (tile / (int)Dimensions.X) * (int)TileSize.Y;
                tile -= tile / (int)Dimensions.X * (int)Dimensions.X;
            }
            position.X = tile * (int)TileSize.X;
            return position ;
        }
        /// <summary>
        /// Draws the specified tile within a set view onto the viewed space (given by the view.x,view.y offset).
        /// Does not spritebatch.Begin nor spritebatch.End, see TileLayer.DrawTile for that.
        /// </summary>
        /// <param name="view">The view to draw over.</param>
        /// <param name="position">The position we wish to draw the tile at.</param>
        /// <param name="tile">The tile id.</param>
        /// <param name="spritebatch">The spritebatch.</param>
        public void DrawTile(Rectangle view, Vector2 position, int tile, SpriteBatch spritebatch)
        {
            Vector2 dimensions = Dimensions;
            // MaxTileID is one past the last cell: on a 10x10 sheet, ID 100 would map to row 10,
            // which is off the texture. Rows and columns count whole tiles, as in TilePosition.
            if (tile >= MaxTileID)
                return;
            int row = tile / (int)dimensions.X;
            int column = tile - row * (int)dimensions.X;
            Vector2 tileposition = new Vector2(column, row) * TileSize;
            Vector2 difference = Vector2.Zero;
            // The destination is exactly one tile at the given position. No culling happens
            // against the view here, and the view is not used.
            Rectangle drawRectangle = new Rectangle((int)position.X, (int)position.Y, (int)TileSize.X - (int)difference.X, (int)TileSize.Y - (int)difference.Y);
            Rectangle texRectangle = new Rectangle((int)tileposition.X, (int)tileposition.Y, (int)TileSize.X - (int)difference.X, (int)TileSize.Y - (int)difference.Y);

            
            spritebatch.Draw(Texture, 
                                       drawRectangle,
                                       texRectangle,
                                       Color.White);
            
         
        }

        /// <summary>
        /// Draws the entire tilesets texture at position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="spritebatch">The spritebatch.</param>
        public void Draw(Vector2 position, SpriteBatch spritebatch)
        {
            spritebatch.Draw(Texture, position, Color.White);
        }
        /// <summary>
        /// Draws the viewed portion of the tileset at the position given.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="position">The position.</param>
        /// <param name="spritebatch">The spritebatch.</param>
        public void Draw(Rectangle view, Vector2 position, SpriteBatch spritebatch)
        {
            Vector2 destPos = new Vector2(view.X,view.Y);
            Vector2 difference = Vector2.Zero;
            // A negative source offset moves the destination by the same amount, so the sheet's
            // top-left edge appears inset inside the view.
            if (position.X < 0)
            {
                destPos.X -= position.X;
                position.X = 0;
            }
            if (position.Y < 0)
            {
                destPos.Y -= position.Y;
                position.Y = 0;
            }

            if (position.X + view.Width >= Texture.Width)
            {
                difference.X = position.X + view.Width - Texture.Width;
            }
            if (position.Y + view.Height >= Texture.Height)
            {
                difference.Y = position.Y + view.Height - Texture.Height;
            }

            Rectangle drawRectangle = new Rectangle((int)position.X, (int)position.Y, view.Width - (int)difference.X, view.Height - (int)difference.Y);
            if ((int)destPos.X + drawRectangle.Width > (view.X + view.Width))
            {
                drawRectangle.Width -= ((int)destPos.X + drawRectangle.Width - (view.X + view.Width));
            }
            if ((int)destPos.Y + drawRectangle.Height > (view.Y + view.Height))
            {
                drawRectangle.Height -= ((int)destPos.Y + drawRectangle.Height - (view.Y + view.Height));
            }

            Rectangle destinationRectangle = new Rectangle((int)destPos.X, (int)destPos.Y, drawRectangle.Width, drawRectangle.Height);
            // Draws nothing once clipping leaves no area, which happens when the position is past
            // the texture edge.
            if (destinationRectangle.Width < 1 || destinationRectangle.Height < 1)
                return;
            spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            spritebatch.Draw(Texture,
                                       destinationRectangle,
                                       drawRectangle,
                                       Color.White);
            spritebatch.End();
           
        }
    }
}

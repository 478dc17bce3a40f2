using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Tilesets
{
    /// <summary>
    /// This is the list of tilesets found in the .txt file, Content\Tilesets.txt, and 
    /// are just a list of the Tilesets you have in your Content folder, named after each tileset
    /// on a different line.
    /// </summary>
    public class TilesetList
    {
        /// <summary>
        /// The tilesets strings are loaded here, turned into Tilesets in the Tileset class.
        /// </summary>
        public List<string> Tilesets = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TilesetList"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public TilesetList(StreamReader reader)
        {
            // Reads until the end of the stream. Each line, blank lines included, becomes a
            // tileset name.
            while (reader.Peek() > -1)
            {
                Tilesets.Add(reader.ReadLine());
            }

        }
    }
}

using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Content
{
    /// <summary>
    /// Get a font
    /// </summary>
    public class FontProvider
    {
        private static Dictionary<string, SpriteFont> Fonts = new Dictionary<string, SpriteFont>();
        private static Dictionary<SpriteFont, string> Names = new Dictionary<SpriteFont, string>();

        /// <summary>
        /// Get a font
        /// </summary>
        /// <param name="name">registered name of font</param>
        /// <returns>font</returns>
        public static SpriteFont Get(string name)
        {
            // Unknown names give null instead of throwing, so callers must check the result.
            if (Fonts.ContainsKey(name))
                return Fonts[name];
            return null;
        }
        /// <summary>
        /// Get a name of a font
        /// </summary>
        /// <param name="font">font</param>
        /// <returns>font name</returns>
        public static string GetName(SpriteFont font)
        {
            // A null font or an unregistered font gives an empty string rather than null.
            if(font == null)
                return "";
            if(Names.ContainsKey(font))
                return Names[font];
            return "";
        }

        /// <summary>
        /// Add a font
        /// </summary>
        /// <param name="name">font name</param>
        /// <param name="font">font</param>
        public static void Add(string name, SpriteFont font)
        {
            // The first registration of a name wins and later ones are ignored. Adding an already
            // registered font under a second name throws in Names.Add after Fonts has taken the
            // entry, which leaves the two maps out of step.
            if(!Fonts.ContainsKey(name))
            {
                Fonts.Add(name, font);
                Names.Add(font, name);
            }
        }
    }
}

/*
 * Contract for controls whose font is set by name and read back as a SpriteFont.
 */
using Microsoft.Xna.Framework.Graphics;

namespace DeRailGUI.Interfaces
{
    public interface IHasFont
    {
        string FontName { get; set; }
        SpriteFont Font { get; }
    }
}

/*
 * Contract for controls whose texture is set by name and read back as a Texture2D.
 */
using Microsoft.Xna.Framework.Graphics;

namespace DeRailGUI.Interfaces
{
    public interface IHasTexture
    {
        string TextureName { get; set; }
        Texture2D Texture { get; }
    }
}

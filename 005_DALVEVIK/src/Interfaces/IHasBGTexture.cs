/*
 * Internal contract exposing one read-write XNA Texture2D property named BGTexture.
 */
using Microsoft.Xna.Framework.Graphics;

namespace DALVEVIK.Interfaces
{
    interface IHasBGTexture
    {
        Texture2D BGTexture { get; set; }
    }
}

/*
 * Contract exposing one read-write XNA Color property named BGColor.
 */
using Microsoft.Xna.Framework;

namespace DALVEVIK.Interfaces
{
    public interface IHasBGColor
    {
        Color BGColor { get; set; }
    }
}

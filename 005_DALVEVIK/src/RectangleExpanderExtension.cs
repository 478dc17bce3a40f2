/*
 * Grows a rectangle to the union of itself and another and returns the result; Rectangle is a
 * struct, so the caller's copy is unchanged.
 */
using Microsoft.Xna.Framework;

namespace DALVEVIK
{
    public static class RectangleExpanderExtension
   {
       public static Rectangle Expand(this Rectangle rec, Rectangle add)
       {
           if (add.Left < rec.Left)
           {
               // dif is negative here; for rec X=10, Width=20 and add.Left=4, dif is -6, giving
               // X=4 and Width=26, so Right stays at 30.
               int dif = add.Left - rec.Left;
               rec.X += dif;
               rec.Width -= dif;
           }

           if (add.Top < rec.Top)
           {
               int dif = add.Top - rec.Top;
               rec.Y += dif;
               rec.Height -= dif;
           }

           if (add.Right > rec.Right)
           {
               int dif = add.Right - rec.Right;
               rec.Width += dif;
           }

           if (add.Bottom > rec.Bottom)
           {
               int dif = add.Bottom - rec.Bottom;
               rec.Height += dif;
           }

           return rec;
       }
   }
}

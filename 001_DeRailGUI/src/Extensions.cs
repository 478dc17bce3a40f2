/*
 * Binary write and read helpers for XNA vectors and colors, used by the controls' Serialize
 * methods and reader constructors; each reader consumes fields in the same order its writer emits
 * them. The file also declares the callback type used for control events and the anchor positions.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace DeRailGUI
{
    /// <summary>
    /// The callback receives the control that raised it; for example, GUIButton passes itself.
    /// </summary>
    public delegate void GUIDelegate(Controls.GUIControl control);

    public static class Extensions
    {
        /// <summary>
        /// Writes two 4-byte floats, X then Y, for 8 bytes in total.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector2 vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
        }

        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            Vector2 vector = Vector2.Zero;
            vector.X = reader.ReadSingle();
            vector.Y = reader.ReadSingle();
            return vector;
        }

        /// <summary>
        /// Writes three floats, X, Y, Z, for 12 bytes.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector3 vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
            writer.Write(vector.Z);
        }

        public static Vector3 ReadVector3(this BinaryReader reader)
        {
            Vector3 vector = Vector3.Zero;
            vector.X = reader.ReadSingle();
            vector.Y = reader.ReadSingle();
            vector.Z = reader.ReadSingle();
            return vector;
        }
        /// <summary>
        /// Writes four floats, X, Y, Z, W, for 16 bytes.
        /// </summary>
        public static void Write(this BinaryWriter writer, Vector4 vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
            writer.Write(vector.Z);
            writer.Write(vector.W);
        }

        public static Vector4 ReadVector4(this BinaryReader reader)
        {
            Vector4 vector = Vector4.Zero;
            vector.X = reader.ReadSingle();
            vector.Y = reader.ReadSingle();
            vector.Z = reader.ReadSingle();
            vector.W = reader.ReadSingle();
            return vector;
        }

        public static void Write(this BinaryWriter writer, Color color)
        {
            // Each channel is a byte, so a color takes exactly four bytes, in the order R, G, B,
            // A.
            writer.Write(color.R);
            writer.Write(color.G);
            writer.Write(color.B);
            writer.Write(color.A);
        }

        public static Color ReadColor(this BinaryReader reader)
        {
            // The starting value does not matter, because all four channels are overwritten.
            Color color = Color.Transparent;
            color.R = reader.ReadByte();
            color.G = reader.ReadByte();
            color.B = reader.ReadByte();
            color.A = reader.ReadByte();
            return color;
        }
    }
}

namespace DeRailGUI.Controls
{
    /// <summary>
    /// The nine positions are listed row by row from the top, so their integer values run from 0 to
    /// 8.
    /// </summary>
    public enum GUIAnchor
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, Center, MiddleRight,
        BottomLeft, BottomCenter, BottomRight
    }
}

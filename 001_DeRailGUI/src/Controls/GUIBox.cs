/*
 * A texture control that adds nothing of its own. Initialization and binary serialization pass
 * straight through to GUITexture, and the reader constructor restores only what GUITexture wrote.
 */
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRailGUI;
using Sprites;

namespace DeRailGUI.Controls
{
    public class GUIBox : GUITexture
    {
        public override void Initialize()
        {
            base.Initialize();
        }


        public override bool Serialize(BinaryWriter writer)
        {
            if (!base.Serialize(writer))
                return false;
            return true;
        }

        public GUIBox()
        {
        }

        public GUIBox(BinaryReader reader) :
            base(reader)
        {
        }
    }
}

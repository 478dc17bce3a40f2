using System.Linq;
using DeRailGUI.Controls;
using DeRail_2D.Components.Content;
using Sprites;
using System.Xml.Serialization;
using DeRailGUI.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using System.IO;

namespace DeRailGUI.Controls
{
	/// <summary>
	/// A GUI Control thats a text label...
	/// </summary>
	public class GUILabel : GUIControl, IHasFont
	{
		/// <summary>
		/// All your font are belong to me or no one...
		/// </summary>
		[XmlIgnore] public SpriteFont Font { get; set; }

		/// <summary>
		/// Font id <=> Font Name...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")]
		public string FontName
		{
			get { return FontProvider.GetName(Font); }
			set { Font = FontProvider.Get(value); }
		}

		/// <summary>
		/// The caption of the label...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")] public string Caption { get; set; }

		/// <summary>
		/// Allows a user to offset the positioning of the text without moving the label itself...
		/// </summary>
		[CategoryAttribute("Appearance")]
		public Vector2 TextOffset { get; set; }

		[XmlAttribute(), CategoryAttribute("Appearance")] public bool CenteredText { get; set; }

		[CategoryAttribute("Appearance")]
		public Color Color { get; set; }

		#region Constructor/Deconstructor
		/// <summary>
		/// Initializes the GUILabel with sane settings..
		/// </summary>
		public GUILabel()
		{
			Caption = "noCaption";
			TextOffset = Vector2.Zero;
			CenteredText = true;
			Color = Color.Black;

			CanHaveFocus = false;
		}

		/// <summary>
		/// Initalizes a new GUILabel...
		/// </summary>
		/// <param name="parent">Its parent</param>
		/// <param name="position">its screen position</param>
		/// <param name="name">its name</param>
		/// <param name="spriteID">its texture ID out of the libary</param>
		/// <param name="caption">its caption</param>
		/// <param name="font">the used font</param>
		public GUILabel(GUI parent, Vector2 position, string name, int spriteID, string caption, SpriteFont font) : 
			this(parent, position, name, spriteID > 0 ? SpriteManager.Instance.GetSprite(spriteID) : null, caption, font)
		{ }

		public GUILabel(GUI parent, Vector2 position, string name, Sprite sprite, string caption, SpriteFont font)
			: base(parent, position, name, sprite, "Idle")
		{
			Seed = 0;
			Caption = caption;
			Font = font;
			TextOffset = Vector2.Zero;
			CenteredText = true;
			CanHaveFocus = false;

			Color = Color.Black;
		}


		public override void Initialize()
		{
			base.Initialize();
		}
		#endregion

		#region Update/Draw
		public override bool Draw()
		{
			if (base.Draw())
			{
				if (Font == null)
				{
					return true;
				}


				// TextOffset moves only the text, not the control itself.
				Vector2 textPosition = DrawPosition + TextOffset;

				if (Sprite != null)
				{
					textPosition -= Sprite.Offset;

					if (CenteredText)
					{
						// Centers the text on the sprite, e.g. a 100x40 sprite and 60x20 text puts
						// the text 20,10 in from the sprite's top-left.
						textPosition += Sprite.SpriteSize / 2 - Font.MeasureString(Caption)/2;
					}
				}
				else if (CenteredText)
				{
					// Without a sprite the text is centered on DrawPosition itself.
					textPosition -= Font.MeasureString(Caption)/2;
				}

				GUI.SpriteBatch.DrawString(Font, Caption, textPosition, Color);

				return true;
			}

			

			return false;
		}
		#endregion

		#region Utility Functions
		protected override Rectangle MakeBounds()
		{
			if (Font != null)
			{
				Vector2 dim = Font.MeasureString(Caption);

				// Mirrors Draw's centering without a sprite, so the text rectangle is centered on
				// the draw position.
				Vector2 pos = DrawPosition + TextOffset - (CenteredText ? dim * 0.5f : Vector2.Zero);

				Rectangle textBounds = new Rectangle((int)pos.X, (int)pos.Y, (int)dim.X, (int)dim.Y);

				// The bounds grow to cover both the sprite area and the caption.
				return Rectangle.Union(base.MakeBounds(), textBounds);
			}

			return base.MakeBounds();
		}
		#endregion

		#region Serialization
		public override bool Serialize(BinaryWriter writer)
		{
			if (!base.Serialize(writer))
				return false;

			// Written after the base fields and children; the reader constructor reads in the same
			// order.
			writer.Write(Caption);
			writer.Write(CenteredText);
			writer.Write(TextOffset);
			writer.Write(FontName);
			writer.Write(Color);

			return true;
		}

		public GUILabel(BinaryReader reader)
			: base(reader)
		{
			Caption = reader.ReadString();
			CenteredText = reader.ReadBoolean();
			TextOffset = reader.ReadVector2();
			// The font is looked up by name on load, so it must be available from FontProvider
			// under that name.
			FontName = reader.ReadString();
			Color = reader.ReadColor();
		}
		#endregion
	}
}

using System;
using System.Linq;
using DeRail_2D.Components;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using DeRailGUI.Interfaces;
using DeRail_2D;

namespace DeRailGUI.Controls
{
    /// <summary>
    /// A <see cref="GUIControl"/> that is just a texture. Can be scaled.
    /// </summary>
    public class GUITexture : GUIControl, IHasTexture, IAmScaleable
    {
        #region Implemented Properties
        public float Scale
        {
            get
            {
                return this._Scale;
            }
            set
            {
                // Bounds are rebuilt only when the value really changes; the else branch only
                // assigns the same value again.
                if (this._Scale != value)
                {
                    this._Scale = value;
                    this.RemakeBounds();
                }
                else
                {
                    this._Scale = value;
                }
            }
        }
        /// <summary>
        /// Set to the texture width in pixels whenever a texture loads; it is left unchanged when
        /// loading fails.
        /// </summary>
        public float FullSize
        {
            get;
            set;
        }
        /// <summary>
        /// The texture that will be displayed. This is <see cref="XmlIgnore"/>, so don't have it serialized.
        /// </summary>
        [XmlIgnore]
        public Texture2D Texture
        {
            get;
            set;
        }
        #region SerializationMembers
        [XmlAttribute("Texture")]
        [Category("Appearance")]
        public string TextureName
        {
            get
            {
                return this.textureName;
            }
            set
            {
                this.textureName = value;
                if (!string.IsNullOrEmpty(this.textureName))
                {
                    try
                    {
                        // The name is relative to the content folder "GUI"; for example, "Logo"
                        // loads "GUI\Logo".
                        this.Texture = DeRailGame.Instance.Content.Load<Texture2D>("GUI\\" + this.textureName);
                    }
                    catch (Exception)
                    {
                        // Any load failure leaves the control without a texture instead of
                        // throwing, so a missing asset shows nothing.
                        this.Texture = null;
                    }
                }
                else
                {
                    this.Texture = null;
                }
                if (this.Texture != null)
                {
                    this.FullSize = this.Texture.Width;
                }
                // Bounds are rebuilt even when the texture is null, so they fall back to the base
                // bounds.
                this.RemakeBounds();
            }
        }
       
        #endregion

        #endregion

        /// <summary>
        /// If true, this <see cref="GUITexture"/> will be aligned to the <see cref="GraphicsDevice.Viewport.TitleSafeArea"/>, meaning it won't be moved by the users <see cref="DrawPosition"/>.
        /// </summary>
        [XmlAttribute]
        [Category("Appearance")]
        public bool AlignToSafeArea { get; set; }
        /// <summary>
        /// The Scale used to <see cref="Draw"/> this <see cref="GUITexture"/>. This scales based on the <see cref="Texture"/>'s bounds and position.
        /// </summary>
        private float _Scale = 1.0f;

        private string textureName = "";


        /// <summary>
        /// This constructor sets <see cref="Scale"/> to 1.0f and <see cref="CanHaveFocus"/> to false, as a texture usually doesn't need focus.
        /// </summary>
        public GUITexture()
        {
            // Assigning 1.0 over the default 1.0 triggers no RemakeBounds.
            Scale = 1.0f;
            CanHaveFocus = false;
            AlignToSafeArea = false;
        }
        /// <summary>
        /// Creates a new instance of a <see cref="GUITexture"/> with the given parameters. The ID 
        /// of the <see cref="GUITexture"/> will be -1, because we're not a full sprite including one.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="position"></param>
        /// <param name="name"></param>
        /// <param name="texture"></param>
        public GUITexture(GUI parent, Vector2 position, string name, string texture)
            : base(parent, position, name, -1, "")
        {
            Scale = 1.0f;
            AlignToSafeArea = false;
            this.TextureName = texture;
        }
        /// <summary>
        /// Creates a new instance of a <see cref="GUITexture"/> with the given parameters. Can be a complete sprite including animation(s).
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="position"></param>
        /// <param name="name"></param>
        /// <param name="sprite_id"></param>
        /// <param name="animation"></param>
        public GUITexture(GUI parent, Vector2 position, string name, int sprite_id, string animation)
            : base(parent, position, name, sprite_id, animation)
        {
            Scale = 1.0f;
            AlignToSafeArea = false;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override bool Draw()
        {
            if (base.Draw())
            {
                if (Texture != null)
                {
                    Rectangle source;
                    Rectangle dest;

                    // Safe-area drawing stretches the texture over the whole TitleSafeArea and
                    // ignores Scale and DrawPosition.
                    if (AlignToSafeArea)
                    {
                        GUI.SpriteBatch.Draw(this.Texture, GUI.GraphicsDevice.Viewport.TitleSafeArea, Color.White);
                    }
                    else if (Scale != 1.0f)
                    {
                        source = Texture.Bounds;
                        dest = Texture.Bounds;
                        // The destination rectangle is scaled and truncated toward zero: a 64x32
                        // texture at Scale 1.5 becomes 96x48 at DrawPosition.
                        dest.Height = (int)(source.Height * Scale);
                        dest.Width = (int)(source.Width * Scale);
                        dest.X = (int)this.DrawPosition.X;
                        dest.Y = (int)this.DrawPosition.Y;
                        GUI.SpriteBatch.Draw(this.Texture, dest, source, Color.White);
                    }
                    else
                    {
                        GUI.SpriteBatch.Draw(this.Texture, DrawPosition, Color.White);
                    }
                }
                return true;
            }
            return false;
        }

        protected override Rectangle MakeBounds()
        {
            if (Texture == null)
            {
                return base.MakeBounds();
            }
            if (AlignToSafeArea)
            {
                return GUI.GraphicsDevice.Viewport.TitleSafeArea;
            }
            else
            {
                // Matches the size used in Draw, so the bounds cover the drawn area; the union
                // with the base bounds keeps anything the base class adds.
                Rectangle rect = new Rectangle((int)DrawPosition.X, (int)DrawPosition.Y, (int)(Texture.Width * Scale), (int)(Texture.Height * Scale));
                return Rectangle.Union(base.MakeBounds(), rect);
            }
        }

        #region SerializationMethods
        /// <summary>
        /// Appended after the base fields. The reading constructor must read AlignToSafeArea,
        /// TextureName and Scale in this same order.
        /// </summary>
        public override bool Serialize(System.IO.BinaryWriter writer)
        {
            if (!base.Serialize(writer))
            {
                return false;
            }
            writer.Write(this.AlignToSafeArea);
            writer.Write(TextureName);
            writer.Write(Scale);
            return true;
        }
        public GUITexture(System.IO.BinaryReader reader)
            : base(reader)
        {
            AlignToSafeArea = reader.ReadBoolean();
            // Setting TextureName loads the texture immediately, so content must be available
            // while loading.
            this.TextureName = reader.ReadString();
            this.Scale = reader.ReadSingle();
        }
        #endregion
    }

}

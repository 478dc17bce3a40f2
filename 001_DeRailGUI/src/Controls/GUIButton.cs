/*
 * A focusable label that calls a click handler when the A gamepad button is pressed, and draws its
 * caption and animation according to its state. CanHaveFocus also serves as the enabled flag: when
 * it is false the button draws the "Disabled" animation, the DisabledColor caption and, if one is
 * set, an overlay sprite. The overlay and the handler are held as objects but exposed as IDs and
 * names so that XML and binary serialization can carry them. The setters resolve those names back
 * through SpriteManager and GUIDelegateManager.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Sprites;
using DeRailInput;
using System.Xml.Serialization;

namespace DeRailGUI.Controls
{
    public class GUIButton : GUILabel
    {
        /// <summary>
        /// Called with this button as its argument. It is persisted through OnClickName rather than
        /// directly.
        /// </summary>
        [XmlIgnore]
        public GUIDelegate OnClick;

        [XmlIgnore()]
        public Sprite DisabledOverlay;
        [CategoryAttribute("Appearance")]
        public Color FocusColor { get; set; }
        [CategoryAttribute("Appearance")]
        public Color DisabledColor { get; set; }

        [CategoryAttribute("Appearance"), XmlAttribute("DisabledOverlayID")]
        public int DisabledOverlayID
        {
            // Returns -1 when there is no overlay. The setter clears the overlay for any value of
            // 0 or below, and only looks the sprite up again when the SID differs.
            get { return (DisabledOverlay == null) ? -1 : DisabledOverlay.SID; }

            set
            {
                if (value > 0)
                {
                    if (DisabledOverlay == null || DisabledOverlay.SID != value)
                        DisabledOverlay = SpriteManager.Instance.GetSprite(value);
                }
                else
                    DisabledOverlay = null;
                RemakeBounds();
            }

        }
        [CategoryAttribute("Appearance"), XmlAttribute("DisabledOverlay")]
        public string DisabledOverlayName
        {
            // With no overlay the getter returns "", and the setter clears the overlay on an empty
            // string, so an absent overlay survives a save and reload as null.
            get { return (DisabledOverlay == null) ? "" : DisabledOverlay.Name; }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (DisabledOverlay == null || DisabledOverlay.Name != value)
                        DisabledOverlay = SpriteManager.Instance.GetSprite(value);
                }
                else
                    DisabledOverlay = null;
                RemakeBounds();
            }

        }
        [CategoryAttribute("Appearance")]
        public Vector2 DisabledOverlayOffset { get; set; }

        [CategoryAttribute("Events"), XmlAttribute("OnClick")]
        public string OnClickName
        {
            // A name starting with "goto:" needs no registered delegate. For example,
            // "goto:MainMenu" loses its five-character prefix through Substring(5) and becomes a
            // handler that calls GUI.ActivateGUI("MainMenu"). A null or empty value leaves the
            // current OnClick unchanged rather than clearing it.
            get { return (OnClick == null) ? "" : GUIDelegateManager.GetName(OnClick); }
            set 
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.StartsWith("goto:"))
                        OnClick = delegate(GUIControl c) { GUI.ActivateGUI(value.Substring(5)); };
                    else
                        OnClick = GUIDelegateManager.Get(value);
                }
            }

        }

        /// <summary>
        /// Uses the same appearance defaults as the full constructor, and makes the button
        /// focusable.
        /// </summary>
        public GUIButton()
        {
            FocusColor = Color.White;
            DisabledColor = Color.Gray;
            DisabledOverlayOffset = Vector2.Zero;
            CanHaveFocus = true;
        }

        /// <summary>
        /// A spriteID of 0 or below passes a null sprite to the other constructor.
        /// </summary>
        public GUIButton(GUI parent, Vector2 position, string name, int spriteID, string caption, SpriteFont font) :
            this(parent, position, name, (spriteID > 0) ? SpriteManager.Instance.GetSprite(spriteID) : null, caption, font)
        {
           
        }

        public GUIButton(GUI parent, Vector2 position, string name, Sprite sprite, string caption, SpriteFont font) :
            base(parent, position, name, sprite, caption, font)
        {
            Seed = 0;
            // Starts in the same animation that Draw picks for an enabled button without focus.
            Animation = "Inactive";
            CanHaveFocus = true;
            FocusColor = Color.White;
            DisabledColor = Color.Gray;
            DisabledOverlayOffset = Vector2.Zero;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void UpdateFocus(float deltaTime)
        {
            // If no handler is assigned, the press is ignored.
            if (InputHelper.Instance.IsButtonPressed(Buttons.A))
            {
                if (OnClick != null)
                    OnClick(this);
            }
        }

        /// <summary>
        /// The animation has a priority order: disabled wins over focus, and focus wins over
        /// inactive. It is set before base.Draw is called.
        /// </summary>
        public override bool Draw()
        {
            // set focus animation
            if (!CanHaveFocus)
                Animation = "Disabled";
            else if (HasFocus)
                Animation = "Focus";
            else
                Animation = "Inactive";

            // draw
            if (base.Draw())
            {
                // With no font there is no caption to draw, but the base drawing succeeded, so the
                // method still reports true.
                if (Font == null)
                    return true;

                Vector2 pos = DrawPosition;

                // sprite backdrop
                if (Sprite != null)
                {
                    // The caption is placed relative to the sprite. For example, a 100x40 sprite
                    // with text measuring 60x20 adds (20,10) when centered. TextOffset is applied
                    // only when a sprite exists.
                    pos = DrawPosition - Sprite.Offset;
                    if (CenteredText)
                        pos += Sprite.SpriteSize * 0.5f - Font.MeasureString(Caption) * 0.5f;
                    pos += TextOffset;
                }

                // draw caption
                GUI.SpriteBatch.DrawString(Font, Caption, pos, (CanHaveFocus) ? (HasFocus ? FocusColor : Color) : DisabledColor);

                // draw disabled overlay
                if (!CanHaveFocus)
                if (DisabledOverlay != null)
                if (GUI.GraphicsDevice != null)
                    DisabledOverlay.Draw(DrawPosition + DisabledOverlayOffset, "Inactive", false, Seed, GUI.ViewPort.View, GUI.SpriteBatch);

                // The overlay is drawn only when the button is disabled, an overlay is set and a
                // graphics device exists. It sits at DrawPosition plus its own offset, without the
                // sprite offset.
                return true;
            }
            // When base.Draw fails, neither the caption nor the overlay is drawn.
            return false;
        }

        public override bool Serialize(BinaryWriter writer)
        {
            // Writes the base data first and then five fields. The reader constructor must read
            // them back in exactly this order.
            if (!base.Serialize(writer))
                return false;

            writer.Write(DisabledColor);
            writer.Write(DisabledOverlayName);
            writer.Write(DisabledOverlayOffset);
            writer.Write(FocusColor);
            writer.Write(OnClickName);

            return true;
        }

        public GUIButton(BinaryReader reader)
            : base(reader)
        {
            CanHaveFocus = true;
            DisabledColor = reader.ReadColor();
            // This setter fetches the sprite from SpriteManager, so that manager must be available
            // while the button is being loaded.
            DisabledOverlayName = reader.ReadString();
            DisabledOverlayOffset = reader.ReadVector2();
            FocusColor = reader.ReadColor();
            OnClickName = reader.ReadString();
        }
    }
}

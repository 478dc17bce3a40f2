using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using System.Xml.Serialization;
using System.IO;

namespace DeRailGUI.Controls
{
	/// <summary>
	/// The main GUI control class. All controls derive from this one.
	/// </summary>
	public class GUIControl: IComparable<GUIControl>
	{
		protected bool Initialized = false;
		/// <summary>
		/// A reference to the GUI this control belongs to
		/// </summary>
		[XmlIgnore] public GUI GUI;
		
		/// <summary>
		/// If null, this control is a root control. If not, it is the controls parent.
		/// </summary>
		[XmlIgnore] public GUIControl Parent;

		/// <summary>
		/// Whether the control (or its parent) moved during the last update.
		/// </summary>
		[XmlIgnore] public bool Moved;

		/// <summary>
		/// Cached; recomputed when not yet calculated or the control moved.
		/// </summary>
		private Rectangle bounds;
		private bool calculatedbounds;
		[XmlIgnore] private bool calculatedDrawPosition;

		#region Variables
		/// <summary>
		/// A control t has a name
		/// </summary>
		[CategoryAttribute("Identification"), XmlAttribute()] public string Name { get; set; }


		/// <summary>
		/// The controls position
		/// </summary>
		[CategoryAttribute("Location")] public Vector2 Position { get; set; }

		[XmlIgnore, CategoryAttribute("Appearance")]
		public Rectangle Bounds
		{
			get
			{
				if (!calculatedbounds || Moved)
				{
					bounds = MakeBounds();
				}

				return bounds;
			}
		}

		/// <summary>
		/// This remakes the bounds. Useful when adding controls during an initialize.
		/// </summary>
		public virtual void RemakeBounds()
		{
			bounds = MakeBounds();
		}

		/// <summary>
		/// Just to make sure the bounds never get to small.
		/// </summary>
		[CategoryAttribute("Appearance")]
		public Vector2 MinimumBoundSize { get; set; }

		[CategoryAttribute("Appearance"), XmlIgnore]
		public Vector2 DrawPosition
		{
			get
			{
				// Children are placed relative to the parent's bounds, root controls relative to
				// the title safe area of the viewport.
				if (!calculatedDrawPosition || Moved)
				{
					if (Parent != null)
						drawPosition = GUIAnchors.CalculatePositionParent(Position, Anchor, Parent.Bounds);
					else
						drawPosition = GUIAnchors.CalculatePosition(Position, Anchor, GUI.GraphicsDevice.Viewport.TitleSafeArea);
					calculatedDrawPosition = true;
				}

				return drawPosition;
			}
		}


		/// <summary>
		/// The anchor that stuffs the control into place.
		/// </summary>
		[CategoryAttribute("Location"), XmlAttribute()] public GUIAnchor Anchor { get; set; }
		

		/// <summary>
		/// A control can have focus. This is mainly used for keyboard stuffs...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Focus")] public bool CanHaveFocus { get; set; }

		
		/// <summary>
		/// Controls can be layered. Higher order, more in front...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Focus")] public int Order { get; set; }
		#endregion

		#region Sprites and Animations

		#region SriteStuff
		/// <summary>
		/// The controls sprite that is being drawn...
		/// </summary>
		protected Sprite Sprite;

		/// <summary>
		/// By setting the sprite id to a positive number, it grabs that sprite out of the library...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")] public int SpriteID
		{
			get
			{
				if(Sprite != null)
					return Sprite.SID;
				return -1;
			}
			set
			{
				// Zero and negative IDs clear the sprite; the getter reports -1 when there is
				// none.
				if (value > 0)
				{
					if (Sprite == null || Sprite.SID != value)
						Sprite = SpriteManager.Instance.GetSprite(value);
				}
				else
				{
					Sprite = null;
				}

				// Bounds depend on sprite size, so they are rebuilt on every change, even with the
				// same ID.
				RemakeBounds();
			}
		}

		/// <summary>
		/// As an alternative to the SpriteID, you can specify a string that indicated the sprite it gets out of the library...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")] public string SpriteName
		{
			get
			{
				if (Sprite != null)
					return Sprite.Name;
				return "";
			}
			// Like SpriteID, a change makes the bounds be rebuilt, here on their next read.
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					if (Sprite == null || Sprite.Name != value)
						Sprite = SpriteManager.Instance.GetSprite(value);
				}
				else
				{
					Sprite = null;
				}
				calculatedbounds = false;
			}
		}
		#endregion

		/// <summary>
		/// By givin this a Sprite Animation string, we can animate a control...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")]public string Animation{get; set;}

		/// <summary>
		/// A seed is meant to make micro managing more easy. If you just ++ the seed everytime there is stuff to animate, all is good...
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")] public byte Seed { get; set; }

		#endregion


		[XmlIgnore][CategoryAttribute("Focus")] public bool HasFocus
		{ get { return GUI != null && GUI.InFocus == this; } }

		#region Events
		/// <summary>
		/// An event that is called when the control is finished updating...
		/// </summary>
		[XmlIgnore] public GUIDelegate OnUpdate;

		/// <summary>
		/// An event that is called when the control is updating and it has focus...
		/// </summary>
		[XmlIgnore] public GUIDelegate OnUpdateFocus;

		/// <summary>
		/// A OnUpdate Getter/Setter for serializing purposes...
		/// </summary>
		[XmlAttribute("OnUpdate"), CategoryAttribute("Events")]
		public string OnUpdateString
		{
			get
			{
				if(OnUpdate != null)
					return GUIDelegateManager.GetName(OnUpdate);
				return "";
			}
			set
			{
				// An empty name keeps the current handler rather than clearing it.
				if(!String.IsNullOrEmpty(value))
					OnUpdate = GUIDelegateManager.Get(value);
			}
		}

		/// <summary>
		/// A OnUpdateFocus Getter/Setter for serializing purposes...
		/// </summary>
		[XmlAttribute("OnUpdateFocus"), CategoryAttribute("Events")]
		public string OnUpdateFocusString
		{
			get
			{
				if (OnUpdateFocus != null)
					return GUIDelegateManager.GetName(OnUpdateFocus);
				return "";
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
					OnUpdateFocus = GUIDelegateManager.Get(value);
			}
		}
		#endregion

		/// <summary>
		/// Indicated whether or not the control should be visible
		/// </summary>
		[XmlAttribute(), CategoryAttribute("Appearance")] public bool Visible { get; set; }

		/// <summary>
		/// Returns whether the control is visible. Controls with parents take the parents visibilty into account and return false if their parent is invisible...
		/// </summary>
		[CategoryAttribute("Appearance")]
		public bool IsVisible
		{
			get
			{
				if(Parent != null)
					return Visible && Parent.IsVisible;
				return Visible;
			}
		}

		/// <summary>
		/// Halp me help you!
		/// </summary>
		public List<GUIControl> Controls = new List<GUIControl>();

		/// <summary>
		/// The position of the control. Used to determine if a control moved...
		/// </summary>
		[XmlIgnore] protected Vector2 PreviousPosition = Vector2.One * float.MinValue;

		[XmlIgnore] private Vector2 drawPosition = Vector2.Zero;

		#region Constructor/Initialization/Deconstructors
		/// <summary>
		/// Initializes a control with sane default values
		/// </summary>
		public GUIControl()
		{
			Animation = "Inactive";
			Anchor = GUIAnchor.TopLeft;
			Order = 0;
			Position = Vector2.Zero;
			// Overrides the initializer so the first update still sees a move from zero.
			PreviousPosition = Position - Vector2.One;
			Seed = 0;
			Visible = true;
			CanHaveFocus = false;
			MinimumBoundSize = Vector2.One * 10;
			Name = "";
		}

		public GUIControl(GUI parent, Vector2 position, string name, int spriteid, string animation)
			: this(parent, position, name, spriteid > 0 ? SpriteManager.Instance.GetSprite(spriteid) : null, animation)
		{ }

		public GUIControl(GUI parent, Vector2 position, string name, Sprite sprite, string animation)
			: this()
		{
			Position = position;

			// Shares the game's SpriteBatch and GraphicsDevice through the GUI type whenever a
			// game instance exists.
			if (DeRail_2D.DeRailGame.Instance != null)
			{
				GUI.SpriteBatch = DeRail_2D.DeRailGame.Instance.SpriteBatch;
				GUI.GraphicsDevice = DeRail_2D.DeRailGame.Instance.GraphicsDevice;
			}

			Name = name;
			Sprite = sprite;
			Animation = animation;
			GUI = parent;
		}

		public virtual void Initialize()
		{
			// Child controls loaded from a file get their parent and GUI registration only here,
			// so Initialize must run before they are used.
			foreach (GUIControl control in Controls)
			{
				control.Parent = this;
				GUI.AddControl(control);
			}

			if (GUI.SpriteBatch == null || GUI.GraphicsDevice == null)
			{
				if (DeRail_2D.DeRailGame.Instance != null)
				{
					GUI.SpriteBatch = DeRail_2D.DeRailGame.Instance.SpriteBatch;
					GUI.GraphicsDevice = DeRail_2D.DeRailGame.Instance.GraphicsDevice;
				}
			}

			Initialized = true;
		}

		/// <summary>
		/// Removes a control from this control. If the control does not exist, this does nothing...
		/// </summary>
		/// <param name="control">The control to remove</param>
		public virtual void RemoveControl(GUIControl control)
		{
			if (Controls.Contains(control))
				Controls.Remove(control);
		}

		/// <summary>
		/// Adds a control. (if it is not already added)
		/// </summary>
		/// <param name="control">The control to add</param>
		public virtual void AddControl(GUIControl control)
		{
			if (!Controls.Contains(control))
			{
				Controls.Add(control);
				control.Parent = this;
			}
		}
		#endregion

		#region Update/Draw
		/// <summary>
		/// Updates the control. Please call this once every update tick...
		/// </summary>
		/// <param name="deltaTime">The delta time since the last update tick. (~milliseconds)</param>
		public virtual void Update(float deltaTime)
		{
			// Lazy initialization; a control loaded from a file gets set up on its first update or
			// draw.
			if (!Initialized)
			{
				Initialize();
			}

			if (OnUpdate != null)
			{
				OnUpdate(this);
			}

			if (CanHaveFocus && HasFocus)
			{
				UpdateFocus(deltaTime);
			}

			if (Parent == null)
			{
				Moved = Position != PreviousPosition;
			}
			else
			{
				// A child counts as moved when its parent moved, since its draw position depends
				// on the parent's bounds; parents must update before children.
				Moved = Position != PreviousPosition || Parent.Moved;
			}

			if (Moved)
			{
				bounds = MakeBounds();
				// Reading the property recomputes and caches the draw position because Moved is
				// true.
				drawPosition = DrawPosition;
			}

			PreviousPosition = Position;
		}

		public virtual void UpdateFocus(float deltaTime)
		{
			if (OnUpdateFocus != null)
				OnUpdateFocus(this);
		}

		public virtual bool Draw()
		{
			if (!Initialized)
			{
				Initialize();
			}

			if (!IsVisible)
			{
				// Keeps the position in step while hidden so showing the control again is not
				// taken as a move.
				PreviousPosition = Position;
				return false;
			}

			if (GUI.DrawBounds)
			{
				DrawBounds();
			}

			if (Sprite != null && GUI.GraphicsDevice != null)
			{
				Sprite.Draw(DrawPosition, Animation, false, Seed, GUI.ViewPort.View, GUI.SpriteBatch);
			}

			return true;
		}

		public virtual void DrawBounds()
		{
			GUI.SpriteBatch.Draw(GUI.BoundsTexture, Bounds, new Color(1f, 1f, 1f, 0.5f));
		}
		#endregion

		#region Utility Functions
		/// <summary>
		/// Compares controls so they can be sorted by their orders...
		/// </summary>
		/// <param name="other">The control to compare it with</param>
		/// <returns>the compare result (smaller than/equal too/greater than)</returns>
		public int CompareTo(GUIControl other)
		{
			// Higher Order sorts later, so it is drawn later and appears in front.
			return Order.CompareTo(other.Order);
		}

		protected virtual Rectangle MakeBounds()
		{
			Rectangle bounds = new Rectangle();

			if (Sprite != null)
			{
				// The sprite offset is treated as the sprite's origin, so the rectangle's corner
				// is shifted back by it.
				bounds.X = (int)(DrawPosition.X - Sprite.Offset.X);
				bounds.Y = (int)(DrawPosition.Y - Sprite.Offset.Y);
				bounds.Width = (int)Sprite.SpriteSize.X;
				bounds.Height = (int)Sprite.SpriteSize.Y;
			}
			else
			{
				bounds.X = (int)DrawPosition.X;
				bounds.Y = (int)DrawPosition.Y;
			}

			// Rectangles smaller than MinimumBoundSize are grown; a control without a sprite
			// starts at 0x0 and so gets exactly the minimum, 10x10 by default.
			if (bounds.Width < MinimumBoundSize.X)
				bounds.Width = (int)MinimumBoundSize.X;
			if (bounds.Height < MinimumBoundSize.Y)
				bounds.Height = (int)MinimumBoundSize.Y;

			calculatedbounds = true;

			return bounds;
		}
		#endregion

		#region Serialization
		/// <summary>
		/// The field order here must match the BinaryReader constructor exactly; subclasses append
		/// their fields after the children.
		/// </summary>
		public virtual bool Serialize(BinaryWriter writer)
		{
			writer.Write(this.GetType().FullName);
			writer.Write(Name);
			writer.Write(Position);
			writer.Write((int) Anchor);
			writer.Write(SpriteName);
			writer.Write(Animation);
			writer.Write(Visible);
			writer.Write(Seed);
			writer.Write(MinimumBoundSize);
			writer.Write(CanHaveFocus);
			writer.Write(Order);
			writer.Write(OnUpdateString);
			writer.Write(OnUpdateFocusString);

			// Children are written recursively after the count; one failed child stops the whole
			// write.
			writer.Write(Controls.Count);
			foreach (GUIControl control in Controls)
			{
				if (!control.Serialize(writer))
					return false;
			}

			return true;
		}

		public GUIControl(BinaryReader reader)
			: this()
		{
			Name = reader.ReadString();
			Position = reader.ReadVector2();
			Anchor = (GUIAnchor)reader.ReadInt32();
			SpriteName = reader.ReadString();
			Animation = reader.ReadString();
			Visible = reader.ReadBoolean();
			Seed = reader.ReadByte();
			MinimumBoundSize = reader.ReadVector2();
			CanHaveFocus = reader.ReadBoolean();
			Order = reader.ReadInt32();
			OnUpdateString = reader.ReadString();
			OnUpdateFocusString = reader.ReadString();

			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				// A child that fails to load is left out.
				GUIControl control = Serializer.DeserializeControl(reader);
				if (control != null)
					AddControl(control);
			}
		}
		#endregion
	}
}

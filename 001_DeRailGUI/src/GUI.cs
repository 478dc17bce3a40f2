using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRailGUI.Controls;
using DeRailInput;
using DeRail_2D.Components;
using System.Xml;
using System.Xml.Serialization;
using DeRail_2D;
using System.IO;
using System.ComponentModel;
using DeRail_2D.Components.Sound;
using DeRailGUI.Interfaces;

namespace DeRailGUI
{
    public delegate void GUIGUIDelegate(GUI gui);

    /// <summary>
    /// A GUI that can be made visible by being "Active". It displays anything from buttons to images.
    /// </summary>
    public class GUI
    {
        #region Statics
        /// <summary>The <see cref="SpriteBatch"/> all GUIs need to be drawed with. </summary>
        [XmlIgnore]
        public static SpriteBatch SpriteBatch = null;
        /// <summary>The <see cref="GraphicsDevice"/> all GUIs should use.</summary>
        [XmlIgnore]
        public static GraphicsDevice GraphicsDevice = null;
        /// <summary>The <see cref="DeRailViewPort"/> all GUIs should use.</summary>
        [XmlIgnore]
        public static DeRailViewPort ViewPort = null;

        /// <summary>
        /// The currently Active GUI.
        /// </summary>
        [XmlIgnore]
        public static GUI Current = null;

        /// <summary>
        /// Lookup by name for activation; a GUI whose Name is already a key here is refused by
        /// AddGUI, so names are unique among registered GUIs.
        /// </summary>
        private static Dictionary<string, GUI> GUIsByName = new Dictionary<string,GUI>();
        /// <summary>
        /// Registration order is kept here, next to the name lookup; AddGUI and RemoveGUI update
        /// both collections together.
        /// </summary>
        private static List<GUI> GUIs = new List<GUI>();

        /// <summary>
        /// Each concrete GUI and control type is recorded once, in the order first seen by AddGUI
        /// or AddControl.
        /// </summary>
        private static List<Type> UsedTypes = new List<Type> ();

        /// <summary>
        /// Gets a 1x1 px white texture. Can be used for anything you want, but don't mess it up as it won't restore. It doesn't save well, so no need to save it.
        /// </summary>
        public static Texture2D BoundsTexture
        {
            get 
            {
                // Created lazily because GraphicsDevice may still be null when first asked; in
                // that case null is returned and creation is tried again on the next call.
                if (boundstexture == null && GraphicsDevice != null)
                {
                    boundstexture = new Texture2D(GraphicsDevice, 1, 1);
                    boundstexture.SetData(new Color[] { Color.White });
                }
                return GUI.boundstexture;
            }
        }
        private static Texture2D boundstexture = null;

        /// <summary>
        /// Gets all types the <see cref="GUI"/> has registered. Everytime a new <see cref="GUI"/>, <see cref="GUIControl"/> type or register the same type will simply not be added again.
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetTypes()
        {
            return UsedTypes;
        }

        /// <summary>
        /// Gets the GUIs that were registered by <see cref="AddGUI"/>.
        /// </summary>
        /// <returns></returns>
        public static List<GUI> GetGUIs()
        {
            return GUIs;
        }

        /// <summary>
        /// Makes a specific GUI the Current one.
        /// </summary>
        /// <param name="GUIName"></param>
        public static void ActivateGUI(string GUIName)
        {
            // An unknown name leaves Current unchanged instead of clearing it.
            if (!GUIsByName.ContainsKey(GUIName))
            {
                return;
            }
            Current = GUIsByName[GUIName];
            //This will refresh the Pressing of keys, so that they are not pressed now - otherwise the keys would actually accepted if they were still presed from the previous GUI.
            InputHelper.Instance.Refresh();
            // Re-applies the stored focus name, so a GUI shown again gets back the control it last
            // had focused.
            if (!string.IsNullOrEmpty(Current.InFocusName))
            {
                Current.SetFocus(Current.InFocusName);
            }
            // OnActivate runs last, after input is refreshed and focus is restored, so the handler
            // sees the final state.
            if (Current.OnActivate != null)
            {
                Current.OnActivate(Current);
            }
        }

        /// <summary>
        /// Check whether or not a GUI has been registered by <see cref="AddGUI"/>.
        /// </summary>
        /// <param name="GUIName"></param>
        /// <returns></returns>
        public static bool GUIExists(string GUIName)
        {
            return GUIsByName.ContainsKey(GUIName);
        }

        /// <summary>
        /// Adds a <see cref="GUI"/> to be processed and made usable. This doesn't have to be called but needed to Activate or Deactivate a GUI by name.
        /// </summary>
        /// <param name="gui"></param>
        /// <returns>If it exists already, this will return false.</returns>
        public static bool AddGUI(GUI gui)
        {
            // A second GUI with the same Name is refused even if it is a different instance.
            if (GUIExists(gui.Name))
            {
                return false;
            }
            GUIsByName.Add(gui.Name, gui);
            GUIs.Add(gui);
            if (!UsedTypes.Contains(gui.GetType()))
            {
                UsedTypes.Add(gui.GetType());
            }
            return true;
        }

        /// <summary>
        /// Removes a GUI from being processed. If it is current, then it deactivates it.
        /// </summary>
        /// <param name="gui"></param>
        /// <returns></returns>
        public static bool RemoveGUI(GUI gui)
        {
            if (!GUIExists(gui.Name))
            {
                return false;
            }
            // GUIs are known by name, so the GUI registered under this name is the one removed.
            gui = GUIsByName[gui.Name];
            // Clears Current first if this GUI is the one shown, so Current never points at a GUI
            // that is no longer registered.
            DeactivateGUI(gui);
            GUIsByName.Remove(gui.Name);
            GUIs.Remove(gui);
            return true;
        }


        /// <summary>
        /// Activates the given GUI by first registering it with <see cref="AddGUI"/> and then calling <see cref="ActivateGUI(string)"/> with the given GUIs Name.
        /// </summary>
        /// <param name="gui"></param>
        public static void ActivateGUI(GUI gui)
        {
            // The return value is ignored: if a GUI of this name is already registered, the
            // registered one is activated, not the instance passed in.
            GUI.AddGUI(gui);
            ActivateGUI(gui.Name);
        }
        /// <summary>
        /// Deactivates the <see cref="GUI"/> by name, this also un/register it to be not processed until another call to <see cref="AddGUI"/> or <see cref="ActivateGUI(string)"/>.
        /// </summary>
        /// <param name="GUIName"></param>
        public static void DeactivateGUI(string GUIName)
        {
            if (GUIExists(GUIName))
            {
                // Only clears Current when it is the GUI registered under this name; the GUI stays
                // registered, despite what the summary says.
                if (Current == GUIsByName[GUIName])
                {
                    Current = null;
                }
            }
        }
        /// <summary>
        /// Deactivates the <see cref="GUI"/>, this also un/register it to be not processed until another call to <see cref="AddGUI"/> or <see cref="ActivateGUI(string)"/>.
        /// </summary>
        /// <param name="gui"></param>
        public static void DeactivateGUI(GUI gui)
        {
            // Compares by reference and does not check registration; the GUI is never unregistered
            // here.
            if (Current == gui)
            {
                Current = null;
            }
        }
        /// <summary>
        /// Deactivates the <see cref="Current"/> <see cref="GUI"/>, this also un/register it to be not processed until another call to <see cref="AddGUI"/> or <see cref="ActivateGUI(string)"/>.
        /// </summary>
        public static void DeactivateCurrent()
        {
            Current = null;
        }

        /// <summary>
        /// If true, all <see cref="GUIControl"/> will draw their bounds with the <see cref="BoundsTexture"/>.
        /// </summary>
        public static bool DrawBounds = false;

        #endregion

        /// <summary>
        /// The Name of the <see cref="GUI"/>, needed in order to find and de/activate it.
        /// </summary>
        [Category("Identification")]
        [XmlAttribute]
        public string Name { get; set; }


        /// <summary>
        /// All controls that are saved/loaded into the GUI file. Can also just be added in here instead of manually having to call <see cref="AddControl"/> etc.
        /// </summary>
        public List<GUIControl> Controls = new List<GUIControl>();
        /// <summary>
        /// Every control, including children added through AddControl, which Controls holds only
        /// when they have no parent; Update, Draw and ControlAtPoint walk this list.
        /// </summary>
        List<GUIControl> AllControls = new List<GUIControl>();
        /// <summary>
        /// Names must be unique within a GUI; AddControl refuses a duplicate and Initialize keeps
        /// the first control with a given name.
        /// </summary>
        Dictionary<string, GUIControl> ControlsByName = new Dictionary<string,GUIControl>();

        #region Focus


        /// <summary>
        /// If true, the user can move around the focus with its up/right and down/left keys.
        /// </summary>
        [Category("Focus")]
        [XmlIgnore]
        public bool CanChangeFocus { get; set; }

        /// <summary>
        /// The <see cref="GUIControl"/> which is being focused, choose this by <see cref="SetFocus(string)"/>.
        /// </summary>
        [Category("Focus")]
        [XmlIgnore]
        public GUIControl InFocus
        {
            get
            {
                // FocusIndex can be past the end after the list shrinks, or when it is empty, or -1
                // when the saved focus name is not in FocusList; null is returned instead of throwing.
                if (FocusIndex >= 0 && FocusList.Count > FocusIndex)
                {
                    return FocusList[FocusIndex];
                }
                return null;
            }
        }
        /// <summary>
        /// Stored by name so focus survives saving and loading, and is mapped back to a control in
        /// Initialize.
        /// </summary>
        [Category("Focus")]
        [XmlAttribute("InFocus")]
        public string InFocusName { get; set; }

        List<GUIControl> FocusList = new List<GUIControl>();
        /// <summary>
        /// Index into FocusList, not into Controls; it becomes stale whenever FocusList is sorted
        /// or changed and is not adjusted then.
        /// </summary>
        int FocusIndex = 0;

        /// <summary>
        /// Gives the focus to the given <see cref="GUIControl"/>, if it can have focus.
        /// </summary>
        /// <param name="control"></param>
        public void SetFocus(GUIControl control)
        {
            // Controls that are hidden or cannot take focus are not in FocusList, so this call
            // silently leaves focus unchanged for them.
            if (FocusList.Contains(control))
            {
                FocusIndex = FocusList.IndexOf(control);
                InFocusName = control.Name;
            }
        }
        /// <summary>
        /// Gives the focus to the <see cref="GUIControl"/> with the given name, if it exists.
        /// </summary>
        /// <param name="name"></param>
        public void SetFocus(string name)
        {
            if (!ControlsByName.ContainsKey(name))
            {
                return;
            }
            SetFocus(ControlsByName[name]);
        }
        #endregion

        



        /// <summary>
        /// This is true after calling <see cref="Initialize"/>. This is <see cref="XmlIgnore"/>, so don't have it saved.
        /// </summary>
        [XmlIgnore]
        public bool Initialized = false;




        #region Events

        /// <summary>
        /// The delegate to call when the GUI is being activated with either <see cref="ActivateGUI(GUI)"/> or <see cref="ActivateGUI(string)"/>. This is <see cref="XmlIgnore"/>, so don't have it saved.
        /// </summary>
        [XmlIgnore]
        public GUIGUIDelegate OnActivate;
        #region SerializationEvents
        /// <summary>
        /// Serialized form of OnActivate; setting it replaces the delegate with whatever
        /// GUIDelegateManager returns for that name.
        /// </summary>
        [XmlAttribute("OnActivate")]
        [Category("Events")]
        public string OnActivateString
        {
            get
            {
                if (OnActivate != null)
                {
                    return GUIDelegateManager.GUIGetName(OnActivate);
                }
                return "";
            }
            set
            {
                OnActivate = GUIDelegateManager.GUIGet(value);
            }
        }
        #endregion
        #endregion




        #region Appearance
        /// <summary>
        /// The background of the entire <see cref="GUI"/> that gets cleared. If this is <see cref="Color.Transparent"/>, nothing will get cleared.
        /// </summary>
        [Category("Appearance")]
        public Color BackgroundColor { get; set; }

        #endregion

        #region SoundCues
        /// <summary>
        /// An optional cue to play everytime <see cref="InFocus"/> changes.
        /// </summary>
        [Category("Events")]
        [XmlAttribute]
        public string ToggleFocusCue { get; set; }
        #endregion


        /// <summary>
        /// Cerates a new instance of a <see cref="GUI"/>, this also sets the Static variables of <see cref="GUI"/> such as <see cref="SpriteBatch"/>, <see cref="GraphicsDevice"/> and <see cref="ViewPort"/>.
        /// </summary>
        public GUI()
        {
            Name = "";
            InFocusName = "";
            BackgroundColor = Color.Transparent;
            CanChangeFocus = true;
            ToggleFocusCue = "";
            // The shared statics are filled only when still null, so the first GUI created after
            // the game instance exists decides them for all GUIs.
            if (DeRailGame.Instance != null)
            {
                if (GUI.SpriteBatch == null)
                {
                    GUI.SpriteBatch = DeRailGame.Instance.SpriteBatch;
                }
                if (GUI.GraphicsDevice == null)
                {
                    GUI.GraphicsDevice = DeRailGame.Instance.GraphicsDevice;
                }
                if (GUI.ViewPort == null)
                {
                    GUI.ViewPort = DeRailGame.Instance.ViewPort;
                }
            }
        }
        /// <summary>
        /// Creates a new instance of a <see cref="GUI"/> and assigns it the given name.
        /// </summary>
        /// <param name="name"></param>
        public GUI(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>
        /// Initializes the <see cref="GUI"/>, adds all <see cref="Controls"/> to be processed by changing focus, updating and drawing etc.
        /// </summary>
        public virtual void Initialize()
        {
            // Only top-level Controls are walked here; children reach AllControls only through
            // AddControl.
            foreach (GUIControl c in this.Controls)
            {
                // Sets the owner first so each control can reach this GUI when it is initialized
                // below.
                if (c.GUI != this)
                {
                    c.GUI = this;
                }
                if (!ControlsByName.ContainsKey(c.Name))
                {
                    ControlsByName.Add(c.Name, c);
                }
                if (!AllControls.Contains(c))
                {
                    AllControls.Add(c);
                }
                if (c.CanHaveFocus && !FocusList.Contains(c) && c.IsVisible)
                {
                    FocusList.Add(c);
                }
            }
            // Iterates over a copy because a control's Initialize may add controls, which would
            // change AllControls during the loop.
            System.Collections.Generic.List<GUIControl> controls = new List<GUIControl>();
            controls.AddRange(AllControls);
            foreach (GUIControl c in controls)
            {
                c.Initialize();
            }
            // Sorted by the controls' own ordering; this order decides how the arrow keys step
            // through them.
            FocusList.Sort();
            if (!string.IsNullOrEmpty(InFocusName) && ControlsByName.ContainsKey(InFocusName))
            {
                // Resolved after sorting, so the index points at the right control. If that
                // control is not in FocusList, IndexOf gives -1 and InFocus returns null.
                FocusIndex = FocusList.IndexOf(ControlsByName[InFocusName]);
            }
            Initialized = true;
        }
        /// <summary>
        /// Adds a child <see cref="GUIControl"/> to the <see cref="GUI"/>. If the <see cref="GUI"/> is already <see cref="Initialize"/>, the <see cref="GUIControl"/> will also get initialized.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool AddControl(GUIControl control)
        {
            if (ControlsByName.ContainsKey(control.Name))
            {
                return false;
            }
            control.GUI = this;
            // Children with a parent are reachable through AllControls but are kept out of
            // Controls, so Serialize writes them only through their parent.
            if (control.Parent == null)
            {
                this.Controls.Add(control);
            }
            if (!AllControls.Contains(control))
            {
                AllControls.Add(control);
            }
            ControlsByName.Add(control.Name, control);
            if (control.CanHaveFocus && control.IsVisible)
            {
                // Re-sorting after each add keeps the focus order, but FocusIndex is not adjusted,
                // so the focused control may change.
                FocusList.Add(control);
                FocusList.Sort();
            }
            if (!UsedTypes.Contains(control.GetType()))
            {
                UsedTypes.Add(control.GetType());
            }
            // A control added after Initialize has run must be initialized here, because
            // Initialize is not called again.
            if (Initialized)
            {
                control.Initialize();
            }
            return true;
        }
        /// <summary>
        /// Removes a child <see cref="GUIControl"/> from the <see cref="GUI"/>. This will also remove any children of the <see cref="GUIControl"/>.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool RemoveControl(GUIControl control)
        {
            if (!ControlsByName.ContainsKey(control.Name))
            {
                return false;
            }
            // Removed from all lookups before the parent is told, so any call back into this GUI
            // finds the name gone and returns false.
            this.Controls.Remove(control);
            AllControls.Remove(control);
            ControlsByName.Remove(control.Name);
            if (control.Parent != null)
            {
                control.Parent.RemoveControl(control);
            }
            if (control.CanHaveFocus && FocusList.Contains(control))
            {
                FocusList.Remove(control);
                FocusList.Sort();
            }
            // Works on a copy, since removing each child may change control.Controls during the
            // loop.
            System.Collections.Generic.List<GUIControl> children = control.Controls.ToList();
            foreach (GUIControl c in children)
            {
                this.RemoveControl(c);
            }
            return true;
        }
        /// <summary>
        /// Removes a child <see cref="GUIControl"/> from the <see cref="GUI"/> with the given name, this will also remove the <see cref="GUIControl"/>s child <see cref="GUIControl"/>s.
        /// </summary>
        /// <param name="controlname"></param>
        /// <returns></returns>
        public bool RemoveControl(string controlname)
        {
            if (!ControlsByName.ContainsKey(controlname))
            {
                return false;
            }
            return this.RemoveControl(ControlsByName[controlname]);
        }
        /// <summary>
        /// Gets a child <see cref="GUIControl"/> by it's name. false Null if none exists, this is also the case if the parent is not the <see cref="GUI"/> as only <see cref="RemoveControl(GUIControl)"/> is taking care of the children.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public GUIControl GetControl(string name)
        {
            if (ControlsByName.ContainsKey(name))
            {
                return ControlsByName[name];
            }
            return null;
        }

        /// <summary>
        /// Makes sure the <see cref="GUI"/> gets <see cref="Initialize"/>, finds the next <see cref="InFocus"/> if <see cref="CanChangeFocus"/> is true and then calls <see cref="GUIControl.Update(float)"/> on all <see cref="AllControls"/>.
        /// </summary>
        /// <param name="deltaTime"></param>
        public virtual void Update(float deltaTime)
        {
            // Initialized lazily on the first frame, so a GUI built only from the Controls list
            // still works without an explicit call.
            if (!Initialized)
            {
                this.Initialize();
            }
            if (CanChangeFocus)
            {
                if (InputHelper.Instance.IsUpPressed() || InputHelper.Instance.IsLeftPressed())
                {
                    // Up or Left steps backward and wraps: with 4 focusable controls, index 0 goes
                    // to 3. An empty list stays at 0.
                    if (FocusIndex > 0)
                    {
                        FocusIndex--;
                    }
                    else
                    {
                        FocusIndex = (FocusList.Count > 0) ? FocusList.Count - 1 : 0;
                    }
                    if (InFocus != null)
                    {
                        InFocusName = InFocus.Name;
                    }
                    // The cue plays on every key press, even when the list has one or zero entries
                    // and focus does not really change.
                    if (!string.IsNullOrEmpty(ToggleFocusCue))
                    {
                        SoundManager.PlayCue(ToggleFocusCue, this);
                    }
                }
                else if (InputHelper.Instance.IsDownPressed() || InputHelper.Instance.IsRightPressed())
                {
                    // Down or Right steps forward and wraps to 0 after the last entry: with 4
                    // controls, index 3 goes to 0.
                    if (FocusIndex < FocusList.Count - 1)
                    {
                        FocusIndex++;
                    }
                    else
                    {
                        FocusIndex = 0;
                    }
                    if (InFocus != null)
                    {
                        InFocusName = InFocus.Name;
                    }
                    if (!string.IsNullOrEmpty(ToggleFocusCue))
                    {
                        SoundManager.PlayCue(ToggleFocusCue, this);
                    }
                }
            }
            // Visibility and focus rules are checked every frame, so a control that is hidden or
            // shown joins or leaves FocusList without an explicit call.
            bool sort = false;
            foreach (GUIControl c in AllControls)
            {
                if (c.CanHaveFocus && c.IsVisible)
                {
                    if (!FocusList.Contains(c))
                    {
                        FocusList.Add(c);
                        sort = true;
                    }
                }
                else if (FocusList.Contains(c))
                {
                    FocusList.Remove(c);
                    sort = true;
                }
                if (InFocus == c)
                {
                    // If the focused control has become hidden or cannot take focus, focus moves
                    // to the first entry. With no entries left, the stored name is cleared.
                    if (!c.CanHaveFocus || !c.IsVisible)
                    {
                        if (FocusList.Count > 0)
                        {
                            this.SetFocus(FocusList[0]);
                        }
                        else
                        {
                            FocusIndex = 0;
                            InFocusName = "";
                        }
                    }
                }
                c.Update(deltaTime);
            }
            // Sorted once after the loop, because sorting inside the foreach would reorder the
            // list that is still being checked.
            if (sort)
            {
                FocusList.Sort();
            }

        }
        /// <summary>
        /// This is not using the <see cref="SpriteBatch"/> for me, it begins it and ends it itself, which means that anything you want to display on the GUI will have to be within <see cref="GUIControl.Draw"/>.
        /// </summary>
        /// <param name="deltaTime"></param>
        public virtual void Draw(float deltaTime)
        {
            // Transparent means the screen is not cleared, so whatever was drawn earlier in the
            // frame shows through.
            if (BackgroundColor != Color.Transparent)
            {
                GraphicsDevice.Clear(BackgroundColor);
            }
            // Immediate mode draws each control as it is called, in AllControls order, so later
            // controls cover earlier ones.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            foreach (GUIControl c in AllControls)
            {
                c.Draw();
            }
            SpriteBatch.End();
        }

        /// <summary>
        /// Gets a list containing all <see cref="GUIControl"/>s whose <see cref="GUIControl.Bounds"/> contain the given point.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<GUIControl> ControlAtPoint(Point point)
        {
            List<GUIControl> found = new List<GUIControl>();
            foreach (GUIControl c in this.AllControls)
            {
                // All matching controls are returned in AllControls order, overlapping ones
                // included; the list is empty when nothing contains the point.
                if (c.Bounds.Contains(point))
                {
                    found.Add(c);
                }
            }
            return found;
        }

        #region SerializationDeserializationMethods

        /// <summary>
        /// The field order written here must match the reading constructor exactly; the type name
        /// is written first so the loader can choose which class to build.
        /// </summary>
        public virtual bool Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(this.GetType().FullName);
            writer.Write(Name);
            writer.Write(this.BackgroundColor);
            writer.Write(this.CanChangeFocus);
            writer.Write(InFocusName);
            writer.Write(this.ToggleFocusCue);
            writer.Write(this.OnActivateString);
            writer.Write(Controls.Count);
            foreach (GUIControl c in Controls)
            {
                if (!c.Serialize(writer))
                {
                    // Stops at the first control that fails, leaving the stream partly written.
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Expects the type name to have been read already by whoever chose this constructor.
        /// Fields are read in the same order Serialize wrote them.
        /// </summary>
        public GUI(System.IO.BinaryReader reader)
            : this()
        {
            Name = reader.ReadString();
            BackgroundColor = reader.ReadColor();
            this.CanChangeFocus = reader.ReadBoolean();
            InFocusName = reader.ReadString();
            ToggleFocusCue = reader.ReadString();
            OnActivateString = reader.ReadString();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Added through AddControl, so a control whose name is already used by an earlier
                // control is dropped, as is one that fails to load.
                GUIControl control = Serializer.DeserializeControl(reader);
                if (control != null)
                    this.AddControl(control);
            }
        }
        #endregion
    }
}

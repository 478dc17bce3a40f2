/*
 * Holds one named game screen: its object manager, its ordered update and draw managers, and a
 * background load. All screens sit in a static registry keyed by name, and at most one is Current.
 * Activate switches Current to this state, then PreLoad queues DoLoad as a high-priority
 * WorkManager task unless loading already finished. Until DoneLoading is set and the loading
 * screen has faded out, Update and Draw run the loading fade and the loading image instead of the
 * managers. Managers are kept twice: in priority-sorted lists for iteration and in name-keyed
 * dictionaries for lookup, and the add/remove methods keep both in step.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Update;
namespace DeRail_2D.Components.GameStates
{
    public class GameState : DeRailDrawableComponent
    {
        /// <summary>
        /// Volatile because DoLoad runs on a worker thread while the game thread may read these.
        /// PreLoad resets both to 0 on every activation.
        /// </summary>
        public volatile int LoadProgress;
        public volatile int TotalLoadAmount;

        /// <summary>
        /// Shared by all states and loaded once, by the first PreLoad that finds it null.
        /// </summary>
        protected static Texture2D StandardLoadingScreen { get; set; }

        #region Static Properties

        public static GameState Current { get; protected set; }
        public static bool AnyoneActive
        {
            get { return Current != null; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting true on an inactive state activates it, and setting false on the active state
        /// deactivates it. Every other combination does nothing.
        /// </summary>
        public bool Active
        {
            get { return Current == this; }
            set
            {
                if (value)
                {
                    if (!Active) Activate();
                }
                else if (Active) Deactivate();
            }
        }

        public string Name { get; set; }
        public ObjectManager ObjectManager { get; protected set; }
        public bool Updating { get; protected set; }
        public bool Drawing { get; protected set; }
        public bool DoneLoading { get; protected set; }
        public int DrawManagerCount
        {
            get
            {
                if (DrawManagers != null)
                    return DrawManagers.Count;
                return 0;
            }
        }
        public int UpdateManagerCount
        {
            get
            {
                if (UpdateManagers != null)
                    return UpdateManagers.Count;
                return 0;
            }
        }

        protected SpriteBatch SpriteBatch { get; set; }
        private List<UpdateManager> UpdateManagers { get; set; }
        private List<DrawManager> DrawManagers { get; set; }

        private Dictionary<String, UpdateManager> QuickUpdateManagers { get; set; }
        private Dictionary<String, DrawManager> QuickDrawManagers { get; set; }

        #endregion

        #region Protected Attributes

        #endregion

        #region Private Attributes
        /// <summary>
        /// Name-to-state registry. The constructor adds to it, DeleteState removes from it, and the
        /// static Activate looks states up in it.
        /// </summary>
        private static Dictionary<string, GameState> GameStates = new Dictionary<string, GameState>();

        /// <summary>
        /// Every state starts in the fade-in phase with alpha just above 0. Neither field is reset
        /// on activation, so after one full fade-out a reactivated, already-loaded state skips the
        /// loading screen.
        /// </summary>
        protected float LoadingScreenAlpha = 0.01f;
        protected bool LoadingFadeIn = true;

        #endregion

        #region Constructor
        public GameState(DeRailGame game, String name, ObjectManager objectmanager, List<UpdateManager> updatemanagers, List<DrawManager> drawmanagers, bool activate)
			: base(game)
        {
            SpriteBatch = game.SpriteBatch;

            Name = name;
            // Name is assigned before this check. A duplicate name throws before any other field
            // is set or the state is registered.
            if (GameStates.ContainsKey(name))
                throw new Exception("GameState with this name (\"" + name + "\") already exists.");

            DoneLoading = false;
            UpdateManagers = updatemanagers;
            DrawManagers = drawmanagers;
            ObjectManager = objectmanager;
            QuickDrawManagers = new Dictionary<string, DrawManager>();
            QuickUpdateManagers = new Dictionary<string, UpdateManager>();
            // Managers with duplicate names in the given lists make Dictionary.Add throw here,
            // midway through construction, before the state is registered.
            foreach (DrawManager manager in DrawManagers)
                QuickDrawManagers.Add(manager.Name, manager);
            foreach (UpdateManager manager in UpdateManagers)
                QuickUpdateManagers.Add(manager.Name, manager);
            GameStates.Add(Name, this);

            // List.Sort uses the managers' default comparer, so UpdateManager and DrawManager must
            // be comparable or this throws.
            UpdateManagers.Sort();
            DrawManagers.Sort();

            // Activation comes last, after the state is registered and its lists are sorted.
            if (activate)
                Activate();
        }

        /// <summary>
        /// Convenience overload that starts with a new ObjectManager and no managers.
        /// </summary>
        public GameState(DeRailGame game, String name, bool activate)
            : this(game, name, new ObjectManager(game), new List<UpdateManager>(), new List<DrawManager>(), activate)
        {
        } 

        public GameState(DeRailGame game, String name, ObjectManager objectmanager, bool activate)
            : this(game, name, objectmanager, new List<UpdateManager>(), new List<DrawManager>(), activate)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The previous state's DoDeactivate runs before Current changes, but its public Deactivate
        /// is bypassed. PreLoad then queues loading before DoActivate unpauses the game.
        /// </summary>
        public virtual void Activate()
        {
            if (!Active)
            {
                if (AnyoneActive) Current.DoDeactivate();
                GameState.Current = this;
                PreLoad();
                DoActivate();
            }
        }

        /// <summary>
        /// Leaves no state current, so AnyoneActive becomes false.
        /// </summary>
        public void Deactivate()
        {
            if (Active)
            {
                DoDeactivate();
                GameState.Current = null;
            }
        }

        /// <summary>
        /// Throws for an unknown name. Otherwise the call does nothing if that state is already
        /// active.
        /// </summary>
        public static void Activate(String statename)
        {
            if(!GameStates.ContainsKey(statename))
                throw new Exception(String.Format("Cannot activate state \"{0}\". State does not exist", statename));

            GameStates[statename].Activate();
        }

        public static bool GameStateExists(string gamestate)
        {
            return GameStates.ContainsKey(gamestate);
        }

        /// <summary>
        /// An unknown name is ignored. The current state is deactivated before removal, so Current
        /// never points at a deleted name.
        /// </summary>
        public static void DeleteState(string statename)
        {
            if (!GameStateExists(statename))
                return;

            if (Current != null && Current.Name == statename)
                Current.Deactivate();
            GameStates.Remove(statename);
        }

        #endregion

        #region Protected Methods

        protected virtual void DoActivate()
        {
            Game.Paused = false;
        }
        protected virtual void DoDeactivate()
        {
        }

        protected virtual void PreLoad()
        {
            // A failed load is swallowed and leaves the texture null; LoadingDraw then only clears
            // the screen to black.
            if(StandardLoadingScreen == null)
                try { StandardLoadingScreen = Game.Content.Load<Texture2D>(@"GUI\LoadingScreens\Standard"); } catch (Exception) { }
            LoadProgress = 0;
            TotalLoadAmount = 0;
            // The counters are reset even when loading already finished, but DoLoad is queued only
            // once per successful load.
            if (DoneLoading) return;
            WorkManager.NewTask(new WorkItem(DoLoad), true);
        }
        /// <summary>
        /// Runs on a worker thread. An override that neither calls this base nor sets DoneLoading
        /// keeps the state on the loading screen forever.
        /// </summary>
        protected virtual void DoLoad()
        {
            DoneLoading = true;
        }

        public bool AddUpdateManager(UpdateManager manager, int priority)
        {
            if (UpdateManagers == null)
                throw new Exception("UpdateManager-list has not been properly initialized.");
            // A manager is rejected, with false, if its name or the same instance is already
            // registered. On success the priority is overwritten before the list is re-sorted.
            if (QuickUpdateManagers.ContainsKey(manager.Name))
                return false;
            if (UpdateManagers.Contains(manager))
                return false;
            manager.Priority = priority;
            UpdateManagers.Add(manager);
            UpdateManagers.Sort();
            QuickUpdateManagers.Add(manager.Name, manager);
            return true;
        }
        /// <summary>
        /// Keeps the manager's existing Priority.
        /// </summary>
        public bool AddUpdateManager(UpdateManager manager)
        {
            return AddUpdateManager(manager, manager.Priority);
        }

        public bool AddDrawManager(DrawManager manager, int priority)
        {
            if (DrawManagers == null)
                throw new Exception("DrawManager-list has not been properly initialized.");

            if (QuickDrawManagers.ContainsKey(manager.Name))
                return false;
            if (DrawManagers.Contains(manager))
                return false;

            manager.Priority = priority;
            DrawManagers.Add(manager);
            DrawManagers.Sort();
            QuickDrawManagers.Add(manager.Name, manager);
            return true;
        }
        public bool AddDrawManager(DrawManager manager)
        {
            return AddDrawManager(manager, manager.Priority);
        }

        /// <summary>
        /// Presence is decided by name. Returns false when no manager with that name is registered.
        /// </summary>
        public bool RemoveDrawManager(DrawManager manager)
        {
            if (DrawManagers == null)
                throw new Exception("DrawManager-list has not been properly initialized.");
            if (QuickDrawManagers.ContainsKey(manager.Name))
            {
                DrawManagers.Remove(manager);
                DrawManagers.Sort();
                QuickDrawManagers.Remove(manager.Name);
                return true;
            }
            return false;
        }
        public bool RemoveUpdateManager(UpdateManager manager)
        {
            if (UpdateManagers == null)
                throw new Exception("UpdateManager-list has not been properly initialized.");
            if (QuickUpdateManagers.ContainsKey(manager.Name))
            {
                UpdateManagers.Remove(manager);
                UpdateManagers.Sort();
                QuickUpdateManagers.Remove(manager.Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws rather than returning null for an unknown name.
        /// </summary>
        public DrawManager GetDrawManager(string name)
        {
            if(!QuickDrawManagers.ContainsKey(name))
                throw new Exception(String.Format("DrawManager \"{0}\" does not exist in GameState \"{1}\"", name, Name));

            return QuickDrawManagers[name];
        }
        public UpdateManager GetUpdateManager(string name)
        {
            if (!QuickUpdateManagers.ContainsKey(name))
                throw new Exception(String.Format("UpdateManager \"{0}\" does not exist in GameState \"{1}\"", name, Name));

            return QuickUpdateManagers[name];
        }
        #endregion

        #region Update and Draw
        public override void Update(float deltaTime)
        {
            Updating = true;
            // The loading branch runs until both loading is done and the fade-out has taken alpha
            // to 0 or below. For example, DoneLoading true with alpha 0.4 still shows the loading
            // screen.
            if (!DoneLoading || LoadingScreenAlpha > 0)
            {
                LoadingLogic(deltaTime);
            }
            else
            {
                PreUpdateLogic(deltaTime);
                UpdateLogic(deltaTime);
                PostUpdateLogic(deltaTime);
            }
            base.Update(deltaTime);
            Updating = false;
        }
        /// <summary>
        /// Update managers run first, then the draw managers' Update, each in sorted priority
        /// order.
        /// </summary>
        public virtual void UpdateLogic(float deltaTime)
        {
            // Update all managers
            foreach (UpdateManager manager in UpdateManagers)
            {
                manager.Update(deltaTime);
            }

            foreach (DrawManager manager in DrawManagers)
            {
                manager.Update(deltaTime);
            }
        }
        public override void Draw(float deltaTime)
        {
            Drawing = true;
            if (!DoneLoading || LoadingScreenAlpha > 0)
            {
                LoadingDraw(deltaTime);
            }
            else
            {
                PreDrawLogic(deltaTime);
                DrawLogic(deltaTime);
                PostDrawLogic(deltaTime);
            }
            base.Draw(deltaTime);
            Drawing = false;
        }

        protected virtual void PreUpdateLogic(float deltaTime)
        { }
        protected virtual void PostUpdateLogic(float deltaTime)
        { }
        /// <summary>
        /// Alpha rises by 2 per second. From 0.01 at 60 fps it reaches 1 after about 30 frames and
        /// clamps there, which ends the fade-in. It falls only once DoneLoading is true and may go
        /// below 0, which the &gt; 0 test in Update and Draw tolerates.
        /// </summary>
        protected virtual void LoadingLogic(float deltaTime)
        {
            if (LoadingFadeIn)
            {
                LoadingScreenAlpha += deltaTime * 2;
                if (LoadingScreenAlpha > 1)
                {
                    LoadingScreenAlpha = 1;
                    LoadingFadeIn = false;
                }
            }
            else if (DoneLoading)
            {
                LoadingScreenAlpha -= deltaTime * 2;
            }
        }

        protected virtual void PreDrawLogic(float deltaTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
        }
        protected virtual void DrawLogic(float deltaTime)
        {
            // Draw all managers
            foreach (DrawManager manager in DrawManagers)
            {
                manager.Draw(deltaTime);
            }
        }
        protected virtual void PostDrawLogic(float deltaTime)
        { }

        /// <summary>
        /// The image is centred with integer division. For example, a 1280×720 viewport and a
        /// 400×200 texture give (440, 260). The float overload of Color tints it white with
        /// LoadingScreenAlpha as its alpha.
        /// </summary>
        protected virtual void LoadingDraw(float deltaTime)
        {
            GraphicsDevice.Clear(Color.Black);

            if(StandardLoadingScreen != null)
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                SpriteBatch.Draw(StandardLoadingScreen,
                    new Vector2(Game.GraphicsDevice.Viewport.Width / 2 - StandardLoadingScreen.Width / 2, Game.GraphicsDevice.Viewport.Height / 2 - StandardLoadingScreen.Height / 2), new Color(1, 1, 1, LoadingScreenAlpha));
                SpriteBatch.End();
            }
        }


        #endregion
    }
}

/*
 * Hosts the game loop. Each frame Update runs the pre-update components, the current GameState and
 * the post-update components, then pauses or resumes sounds when the Guide opens or closes and
 * runs at most one queued guide action. Draw mirrors this with pre-draw components, the GameState
 * and post-draw components, and both pass PerformanceTracker.DeltaTime. The constructor publishes
 * the instance through the static Instance property and sets a 1280x720 back buffer, vertical sync
 * and fullscreen. The four component lists are filled at run time through their add and remove
 * methods.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Components;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Utils;
using System.Collections.Generic;
using DeRail_2D.Components.Sound;
using DeRail_2D.Utils.Collections;
using DeRail_2D.Components.Threading;

namespace DeRail_2D
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
    public class DeRailGame : Microsoft.Xna.Framework.Game
    {
        #region Properties
        /// <summary>
        /// Set in the constructor, so it holds the most recently constructed game.
        /// </summary>
        public static DeRailGame Instance { get; private set; }

        /// <summary>
        /// Stops GameState updates only; pre and post components still run and are handed this
        /// flag.
        /// </summary>
        public bool Paused;

        public Random Random { get; private set; }

        public GraphicsDeviceManager Graphics { get; protected set; }

        public SpriteBatch SpriteBatch { get; protected set; }

        public DeRailViewPort ViewPort { get; set; }

        private bool isVerticalSync;
        /// <summary>
        /// Vertical sync also turns on fixed time steps, so both follow one flag; the setter writes
        /// to Graphics, so Graphics must exist first.
        /// </summary>
        public bool VerticalSync
        {
            get { return isVerticalSync; }
            set
            {
                this.IsFixedTimeStep = value;
                this.Graphics.SynchronizeWithVerticalRetrace = value;
                this.isVerticalSync = value;
            }
        }

        private bool isFullScreen;
        public bool Fullscreen
        {
            get { return isFullScreen; }
            set
            {
                Graphics.IsFullScreen = value;
                isFullScreen = value;
            }
        }

        #endregion

        #region PreUpdateComponents
        /// <summary>
        /// Adding a component that is already listed returns false; components run in the order
        /// they were added.
        /// </summary>
        public bool AddPreUpdateComponent(SystemComponent component)
        {
            if (PreUpdateComponents.Contains(component)) return false;

            PreUpdateComponents.Add(component);
            return true;
        }

        /// <summary>
        /// Returns false when the component is not listed.
        /// </summary>
        public bool RemovePreUpdateComponent(SystemComponent component)
        {
            if (!PreUpdateComponents.Contains(component)) return false;

            PreUpdateComponents.Remove(component);
            return true;
        }
        #endregion

        #region PostUpdateComponents
        public bool AddPostUpdateComponent(SystemComponent component)
        {
            if (PostUpdateComponents.Contains(component)) return false;

            PostUpdateComponents.Add(component);
            return true;
        }

        public bool RemovePostUpdateComponent(SystemComponent component)
        {
            if (!PostUpdateComponents.Contains(component)) return false;

            PostUpdateComponents.Remove(component);
            return true;
        }
        #endregion

        #region PreDrawComponents
        public bool AddPreDrawComponent(SystemComponent component)
        {
            if (PreDrawComponents.Contains(component)) return false;

            PreDrawComponents.Add(component);
            return true;
        }

        public bool RemovePreDrawComponent(SystemComponent component)
        {
            if (!PreDrawComponents.Contains(component)) return false;

            PreDrawComponents.Remove(component);
            return true;
        }
        #endregion

        #region PostDrawComponents
        public bool AddPostDrawComponent(SystemComponent component)
        {
            if (PostDrawComponents.Contains(component)) return false;

            PostDrawComponents.Add(component);
            return true;
        }

        public bool RemovePostDrawComponent(SystemComponent component)
        {
            if (!PostDrawComponents.Contains(component)) return false;

            PostDrawComponents.Remove(component);
            return true;
        }
        #endregion

        #region Guide
        /// <summary>
        /// GuideCame and GuideWent compare against PrevGuideVisible, which Update refreshes after
        /// reading them, so each is true for only the one frame where the change happens.
        /// </summary>
        protected bool GuideCame
        {
            get { return Guide.IsVisible && !PrevGuideVisible; }
        }

        protected bool GuideWent
        {
            get { return !Guide.IsVisible && PrevGuideVisible; }
        }
        #endregion

        public Rectangle SafeArea720p = new Rectangle(130, 74, 1021, 573);

        public PerformanceTracker PerformanceTracker = new PerformanceTracker();

        public Queue<GuideDelegate> GuideActions = new Queue<GuideDelegate>();

        protected List<SystemComponent> PreUpdateComponents = new List<SystemComponent>();
        protected List<SystemComponent> PostUpdateComponents = new List<SystemComponent>();
        protected List<SystemComponent> PreDrawComponents = new List<SystemComponent>();
        protected List<SystemComponent> PostDrawComponents = new List<SystemComponent>();

        protected bool PrevGuideVisible;

        /// <summary>
        /// Shared loop indices for the component passes. The loops re-read Count on each step, so a
        /// component appended during a pass also runs in that pass.
        /// </summary>
        protected int UpdateIterator;
        protected int DrawIterator;
        
        public DeRailGame(bool verticalSync, bool fullscreen)
        {
            DeRailGame.Instance = this;

            // A fixed seed makes Random yield the same sequence on every run.
            Random = new Random(2345);

            Content.RootDirectory = "Content";

            // Graphics is created before VerticalSync and Fullscreen are set because their setters
            // write to it.
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferHeight = 720;
            Graphics.PreferredBackBufferWidth = 1280;

            this.ViewPort = new DeRailViewPort();
            this.ViewPort.View = new Rectangle(0, 0, 1280, 720);

            this.VerticalSync = verticalSync;
            
            this.Fullscreen = fullscreen;
            // Gamer services back the Guide that Update checks every frame.
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Picks the first adapter whose description contains the given marker text; when none
        /// matches, the adapter already chosen stays.
        /// </summary>
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
            {
                if (adapter.Description.Contains("PerfHUD"))
                {
                    e.GraphicsDeviceInformation.Adapter = adapter;
                    break;
                }
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            SpriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected virtual void UpdateLogic(float deltaTime)
        {
            // GameState work stops while the Guide is open, while the game is paused or when no
            // state is current.
            if (!Guide.IsVisible && !this.Paused && GameState.Current != null)
            {
                GameState.Current.Update(deltaTime);
            }
        }

        protected virtual void PreUpdateLogic(float deltaTime)
        {
            if (PreUpdateComponents.Count > 0)
            {
                UpdateIterator = 0;
                while (UpdateIterator < PreUpdateComponents.Count)
                {
                    PreUpdateComponents[UpdateIterator].Update(deltaTime, Guide.IsVisible, Paused);
                    UpdateIterator++;
                }
            } //if
        }

        protected virtual void PostUpdateLogic(float deltaTime)
        {
            if (PostUpdateComponents.Count > 0)
            {
                UpdateIterator = 0;
                while (UpdateIterator < PostUpdateComponents.Count)
                {
                    PostUpdateComponents[UpdateIterator].Update(deltaTime, Guide.IsVisible, Paused);
                    UpdateIterator++;
                }
            } //if
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The tracker must start before the passes so that they all read this frame's
            // DeltaTime.
            PerformanceTracker.DebugWatch.Reset();
            PerformanceTracker.UpdateStart(gameTime);
            PreUpdateLogic(PerformanceTracker.DeltaTime);
            UpdateLogic(PerformanceTracker.DeltaTime);
            PostUpdateLogic(PerformanceTracker.DeltaTime);

            // Passes the game itself as pauser; DeRailSound.Resume only resumes a cue paused by
            // the same object.
            if (GuideCame) SoundManager.PauseAllPlaying(this);
            else if (GuideWent) SoundManager.ResumeAllPaused(this);

            PrevGuideVisible = Guide.IsVisible;

            // Dequeued before it runs, so an action that throws is reported and does not block the
            // ones after it.
            if (!Guide.IsVisible && GuideActions.Count > 0)
            {
                // At most one action runs per frame, and only while the Guide is hidden.
                try
                {
                    GuideActions.Dequeue().Invoke();
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            } //if

            base.Update(gameTime);
            PerformanceTracker.UpdateEnd(PerformanceTracker.DeltaTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            PerformanceTracker.DrawStart();
            PreDrawLogic(PerformanceTracker.DeltaTime);

            // Draw skips the state when none is current but, unlike Update, still draws it while
            // paused or while the Guide is visible.
            if (GameState.Current != null) GameState.Current.Draw(PerformanceTracker.DeltaTime);

            PostDrawLogic(PerformanceTracker.DeltaTime);

            base.Draw(gameTime);
            PerformanceTracker.DrawEnd();
        }

        protected virtual void PreDrawLogic(float deltaTime)
        {
            if (PreDrawComponents.Count > 0)
            {
                DrawIterator = 0;
                while (DrawIterator < PreDrawComponents.Count)
                {
                    // Each component receives Guide visibility and the pause flag and decides for
                    // itself whether to draw.
                    PreDrawComponents[DrawIterator].Draw(deltaTime, Guide.IsVisible, Paused);
                    DrawIterator++;
                }
            } //if
        }

        protected virtual void PostDrawLogic(float deltaTime)
        {
            if (PostDrawComponents.Count > 0)
            {
                DrawIterator = 0;
                while (DrawIterator < PostDrawComponents.Count)
                {
                    PostDrawComponents[DrawIterator].Draw(deltaTime, Guide.IsVisible, Paused);
                    DrawIterator++;
                }
            } //if
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            // Work threads are stopped before the base exit handling runs.
            WorkManager.StopAll();
            base.OnExiting(sender, args);
        }
    }
}

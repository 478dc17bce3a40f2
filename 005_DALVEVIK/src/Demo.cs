using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Audio;

using Sprites;

using DeRail_2D;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.GameStates;
using DeRailInput;
using DeRailGUI;
using DALVEVIK.Pacing;
using DALVEVIK.Objects;
using DALVEVIK.ParticleSystems;
using DALVEVIK.Settings;
using DALVEVIK.StageElements;
using DALVEVIK.GameStates;

namespace DALVEVIK
{
	/// <summary>
	/// Contains the Draw, Update and Particulair methods. These are methods that make the game actually run.
	/// </summary>
	public class Demo : DeRailGame
	{
        #region Private Members

        /// <summary>
        /// Set by the constructor so static code can reach the running game instance.
        /// </summary>
        public static Demo Current = null;
        /// <summary>
        /// A sprite preloaded for the view.
        /// </summary>
        protected static Sprites.Sprite BuyButtonHack = null;

        //Used when clicking on a link, and having to close the game and start it again.
        private static bool canChangeLevel = false;
        /// <summary>
        /// -1 means no level switch requested; it is compared to the session's current level each
        /// pre-update.
        /// </summary>
        private static int nextLevel = -1;

        private SoundManager SoundManager;

        #endregion
        #region Public methods

        /// <summary>
        /// Creates a new instance of the game
        /// </summary>
        public Demo() :
            base(true, false)
		{ 
            // Components are initialised before the save manager and sound manager are created.
            Current = this;

            GUIComponent.Instance.InitializeGame();
            SpritesComponent.Instance.InitializeGame();
            InputComponent.Instance.InitializeGame();

            // The save manager is created for its side effect; only its static Instance is used
            // afterwards.
            new SaveGame.SaveManager();
            SaveGame.SaveManager.AllowDeviceSelection = true;

           SoundManager = new SoundManager(this, "Xbox\\DALVEVIK", "Xbox\\Sound Bank", "Xbox\\Wave Bank");
		}

        /// <summary>
        /// Initializes the game.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }


        /// <summary>
        /// Allows the game to load the content
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            FontProvider.Add("Arial", Content.Load<SpriteFont>(@"Fonts\Arial"));
            FontProvider.Add("D3Globalism_15", Content.Load<SpriteFont>(@"Fonts//D3Globalism_15"));
            FontProvider.Add("D3Globalism_36", Content.Load<SpriteFont>(@"Fonts//D3Globalism_36"));

            Sprite.LoadAllCompressedInFolder(@"Content/Sprites/Import", Content);

            BuyButtonHack = SpriteManager.Instance.GetSprite("BuyButton");

            PaceMaker.Instance.LoadAll();
            LevelSettings.LoadSettings();

            ViewPort.Position = Vector2.Zero;

            GUIFactory.SetupGUIs();

            // not using it at the momment
            PreUpdateComponents.Remove(SpritesComponent.Instance);

            // Creating the intro state registers it so that Activate can find it by name.
            new Intro(this);
            GameState.Activate("Intro");
        }

        /// <summary>
        /// It unload all the content.
        /// </summary>
        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Changes the level
        /// </summary>
        /// <param name="level">The level to change too.</param>
        public static void ChangeLevel(int level)
        {
            // The switch is deferred to PreUpdateLogic; setting the current level to -1 makes it
            // differ from nextLevel so the switch always fires, even for the same level. A level
            // without a settings entry leaves the current level as it is.
            nextLevel = level;
            if (!String.IsNullOrEmpty(LevelSettings.GetLevel(level)))
                Session.PlaySession.Current.CurrentLevel = -1;
            canChangeLevel = true;
        }


        #region keyboard and mouse update
        /// <summary>
        /// PreUpdate method
        /// </summary>
        /// <param name="deltaTime">The time elapsed since last update.</param>
        protected override void PreUpdateLogic(float deltaTime)
        {
            // While a freezable state is frozen, only the preloaded buy button sprite keeps
            // animating.
            if (GameState.Current is IFreeze)
            {
                if (!(GameState.Current as IFreeze).Frozen)
                    SpritesComponent.Instance.Update(deltaTime, Guide.IsVisible, Paused);
                else if (BuyButtonHack != null)
                    BuyButtonHack.Update(deltaTime);
            }
            else
                SpritesComponent.Instance.Update(deltaTime, Guide.IsVisible, Paused);

            // A level without a settings entry cancels the request and restores nextLevel to the
            // current level.
            if (nextLevel != Session.PlaySession.Current.CurrentLevel && canChangeLevel)
            {
                if (!String.IsNullOrEmpty(LevelSettings.GetLevel(nextLevel)))
                {
                    deleteGame();
                    startGame();
                }
                else
                    nextLevel = Session.PlaySession.Current.CurrentLevel;

                // Cleared in both branches, so each ChangeLevel call triggers at most one switch.
                canChangeLevel = false;
            }

            base.PreUpdateLogic(deltaTime);
        }

        /// <summary>
        /// Starts the game in the current level (at this moment DALVEVIK.Session.PlaySession.Current.CurrentLevel)
        /// </summary>
        public void startGame()
        {
            // Sound is stopped before the new state is built so audio from the old level does not
            // carry over.
            SoundManager.StopMine(this, AudioStopOptions.Immediate);

            // The session level must be set before the state is created, since the state and the
            // activation both read it.
            DALVEVIK.Session.PlaySession.Current.CurrentLevel = nextLevel;

            new AdventureState(this, Session.PlaySession.Current.CurrentLevel);
            GameState.Activate(LevelSettings.GetLevel(DALVEVIK.Session.PlaySession.Current.CurrentLevel));
        }

        /// <summary>
        /// delete the current in the the game
        /// </summary>
        public void deleteGame()
        {
            // Only in-game states are deleted; menu or intro states stay registered.
            if (GameState.Current != null && GameState.Current is InGameState)
            {
                GameState.DeleteState(GameState.Current.Name);
            }
        }
        
        #endregion

        /// <summary>
        /// The Update method
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        protected override void Update(GameTime gameTime)
        {
            SaveGame.SaveManager.Instance.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            if (!SaveGame.SaveManager.Instance.Loaded)
                SaveGame.SaveManager.Instance.Load();

            if (SoundManager != null)
            {
                SoundManager.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Triggered when the game is shutted down. Saves the game.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">The arguments.</param>
        protected override void OnExiting(object sender, EventArgs args)
        {
            // Blocks shutdown in 100 ms steps until the current save's Saving flag is false.
            SaveGame.SaveManager.Instance.Save();

            while (DALVEVIK.SaveGame.SaveGame.Current.Saving)
                System.Threading.Thread.Sleep(100); //wait till save gets done

            base.OnExiting(sender, args);
        }

        #endregion
    }
}

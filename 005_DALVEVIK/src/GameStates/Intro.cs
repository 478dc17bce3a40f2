/*
 * Plays a two-part intro animation with its sound, then hands over to the "ControllerSelect" GUI.
 * While the state loads, PreLoad fetches the "loading" and "intro" sprites and LoadingDraw shows
 * the loading sprite in the middle of the view. Once running, PostUpdateLogic starts animation
 * "1", switches to animation "2" when it ends, and plays the "Intro_1" cue after a short delay.
 * PostDrawLogic draws whichever animation SecondStage selects. The Done, SecondStage and
 * introStarted flags are the state that update and draw share, and setting Done stops the intro
 * work in both.
 */
using DeRail_2D.Components.GameStates;
using DeRail_2D;
using Microsoft.Xna.Framework.Input;
using Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.Content;
using DALVEVIK.SaveGame;
using Microsoft.Xna.Framework.Audio;
using DeRailGUI;

namespace DALVEVIK.GameStates
{
    class Intro : GameState
    {
        Sprite              IntroSprite;
        Sprite              LoadingSprite;
        /// <summary>
        /// Centre of the view, computed once in the constructor; the intro sprite is drawn at this
        /// point every frame.
        /// </summary>
        Vector2             ScreenMiddle;

        /// <summary>
        /// Set once animation "2" and the cue have both finished; after that, neither update nor
        /// draw does any intro work.
        /// </summary>
        bool                Done;
        bool                preloaded;
        bool                SecondStage;
        bool                introStarted; //Intro sounds
        bool                introspritestarted;

        /// <summary>
        /// Countdown, in deltaTime units, before the "Intro_1" cue is played for the first time.
        /// </summary>
        float soundDelay = 0.2f;
        
        public Intro(DeRailGame game)
            : base(game, "Intro", false)
        {
            this.ScreenMiddle = new Vector2(game.ViewPort.View.Center.X,
                                            game.ViewPort.View.Center.Y);
        }

        protected override void PreLoad()
        {
            // Initialize all things here that you need to load while the Loading sprite is being displayed

            LoadingSprite = SpriteManager.Instance.GetSprite("loading");
            IntroSprite   = SpriteManager.Instance.GetSprite("intro");

            base.PreLoad();
            preloaded = true;
        }

        protected override void LoadingLogic(float deltaTime)
        {
            base.LoadingLogic(deltaTime);

            if (preloaded && SaveManager.Instance.Loaded)
            {
            }
        }

        protected override void LoadingDraw(float deltaTime)
        {
            // Draw something here that tells the user that it is loading
            base.LoadingDraw(deltaTime);

            SpriteBatch.Begin();
            {
                // Skipped when no "loading" sprite was set, so nothing of it is drawn then.
                if (LoadingSprite != null)
                    LoadingSprite.Draw(new Vector2(Game.ViewPort.View.Width / 2, 
                                               Game.ViewPort.View.Height / 2), 
                                               "loading", false, 0, Game.ViewPort.TransformedView, SpriteBatch);
            }
            SpriteBatch.End();

        }

        protected override void PostUpdateLogic(float deltaTime)
        {
            if (Done)
                return;

            // When the sprite is done, change gamestate to the controller selection
            if (SecondStage)
            {
                // Both the animation and the cue must be over, so a cue that runs longer than the
                // animation keeps the intro on screen past its last frame.
                if (IntroSprite.GetAnimation("2").Ended && !SoundManager.IsPlaying("Intro_1", this, true))
                {
                    Done = true;
                    GUI.ActivateGUI("ControllerSelect");
                    // Stops the sounds registered to this state immediately, so nothing from the
                    // intro plays on into the controller selection.
                    SoundManager.StopMine(this, AudioStopOptions.Immediate);
                }
            }
            else
            {
                // Stage one ends when animation "1" ends; animation "2" is started at once, and
                // drawing switches to it through SecondStage.
                if (IntroSprite.GetAnimation("1").Ended)
                {
                    SecondStage = true;
                    IntroSprite.GetAnimation("2").Start();
                }
            }

            // Do sounds
            if (!introStarted)
            {
                // The first update only starts animation "1"; the sound countdown begins on the
                // updates that follow.
                IntroSprite.GetAnimation("1").Start();
                introStarted = true;
            }
            else
            {
                soundDelay -= deltaTime;
                if (soundDelay <= 0)
                {
                    // With soundDelay at 0.2 and steps of 0.016, this fires on the 13th update
                    // after the first one; resetting soundDelay to 50 keeps the cue from starting
                    // again until 50 more units have passed.
                    SoundManager.PlayCue("Intro_1", this, false, true);
                    soundDelay = 50;
                }
            }

            base.PostUpdateLogic(deltaTime);
        }

        protected override void PreDrawLogic(float deltaTime)
        {
            GraphicsDevice.Clear(Color.Black);
        }

        protected override void PostDrawLogic(float deltaTime)
        {
            if (!Done)
            {
                if (IntroSprite != null)
                {
                    // Nothing is drawn until the first update has started animation "1".
                    if (introStarted)
                    {
                        SpriteBatch.Begin();
                        {
                            GraphicsDevice.Clear(Color.Black);
                            // Uses the plain View, whereas the loading sprite is drawn with
                            // TransformedView.
                            IntroSprite.Draw(ScreenMiddle,
                                             SecondStage ? "2" : "1",
                                             false,
                                             0,
                                             Game.ViewPort.View,
                                             SpriteBatch);
                        }

                        SpriteBatch.End();
                    }
                }
            }

            base.PostDrawLogic(deltaTime);
        }
    }
}

/*
 * Connects the game's menu, pause, level-end, highscore and HUD screens to behaviour. SetupGUIs
 * loads three fonts and registers every static handler below under a string name with
 * GUIDelegateManager. It then prepares the serializer and loads the GUI library. Activate handlers
 * receive the screen being shown and set focus or redirect elsewhere. Update and button handlers
 * receive a control, poll InputHelper, play sound cues and switch screens with GUI.ActivateGUI.
 * Static fields carry state across screens: whether a controller has been chosen, whether the
 * highscore screen offers a retry, which row to highlight, and whether a save was still running
 * when it opened.
 */
#region usings
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DALVEVIK.Objects;
using DALVEVIK.Weapons;
using DALVEVIK.GameStates;
using DeRailGUI.Controls;
using DeRailGUI;
using Microsoft.Xna.Framework.GamerServices;
using DeRailInput;
using DALVEVIK.Session;
using DALVEVIK.SaveGame;
#endregion

namespace DALVEVIK
{
    public class GUIFactory
    {
        /// <summary>
        /// Set to true on the ControllerSelect screen and never cleared in this class. While it is
        /// false, Main_Activate sends the player to ControllerSelect. Once it is true,
        /// ControllerSelect_Activate passes straight through to MainMenu.
        /// </summary>
        static bool controllerSelected = false;
        /// <summary>
        /// Buttons that count as claiming a controller on the selection screen; they are handed to
        /// InputHelper.SelectPlayerIndex.
        /// </summary>
        static List<Buttons> selectionButtons = new List<Buttons>(new Buttons[] { Buttons.A, Buttons.Start });
        /// <summary>
        /// When true, the Highscore screen shows and focuses Retry and Exit, and its A/B shortcut
        /// back to the main menu is disabled. Main_Scoretable clears it before opening the table
        /// from the menu.
        /// </summary>
        public static bool HighscoreCanRetry = false;
        /// <summary>
        /// Index of the highscore row drawn in red; -1 matches no row. Highscore_Activate resets it
        /// to -1, so only a value set after activation reaches a later repaint.
        /// </summary>
        public static int HighscoreNewEntryNum = -1;
        /// <summary>
        /// True while the Highscore screen waits for a save that was running when it opened.
        /// Highscore_Update clears it and repaints once PlaySession.Saving turns false.
        /// </summary>
        static bool savinglastround = false;

        /// <summary>
        /// Fonts are added and every handler name is registered before the serializer and GUI
        /// library calls at the end. This means the names already exist when the library loads.
        /// </summary>
        public static void SetupGUIs()
        {
            // Each font is registered under the same key as its asset name in the Fonts content
            // folder.
            DeRail_2D.Components.Content.FontProvider.Add("Impact_24", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//Impact_24"));
            DeRail_2D.Components.Content.FontProvider.Add("D3Globalism_36", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//D3Globalism_36"));
            DeRail_2D.Components.Content.FontProvider.Add("D3Globalism_18", DeRailGame.Instance.Content.Load<SpriteFont>("Fonts//D3Globalism_18"));

            // GUIAdd takes activation handlers that receive the whole GUI. Add takes handlers that
            // receive a single GUIControl.
            GUIDelegateManager.GUIAdd("Main_Activate", Main_Activate);
            GUIDelegateManager.Add("Main_SurvivalMode", Main_SurvivalMode);
            GUIDelegateManager.Add("Main_Scoretable", Main_Scoretable);
            GUIDelegateManager.Add("Main_Exit", Main_Exit);
            GUIDelegateManager.Add("MainMenu_Update", MainMenu_Update);


            GUIDelegateManager.GUIAdd("Main_StoryModeContinue_Activate", Main_StoryModeContinue_Activate);
            GUIDelegateManager.Add("Main_StoryModeContinue_No", Main_StoryModeContinue_No);
            GUIDelegateManager.Add("Main_StoryModeContinue_Yes", Main_StoryModeContinue_Yes);
            GUIDelegateManager.Add("Main_StoryModeContinue_Update", Main_StoryModeContinue_Update);

            GUIDelegateManager.GUIAdd("Pause_Activate", Pause_Activate);
            GUIDelegateManager.Add("Pause_MainMenu", Pause_MainMenu);
            GUIDelegateManager.Add("Pause_Continue", Pause_Continue);
            GUIDelegateManager.Add("Pause_Restart", Pause_Restart);
            GUIDelegateManager.Add("Pause_Update", Pause_Update);

            GUIDelegateManager.Add("HUD_Score", HUD_Score);
            GUIDelegateManager.Add("HUD_Bonus", HUD_Bonus);
            GUIDelegateManager.Add("HUD_CatLives", HUD_CatLives);

            GUIDelegateManager.GUIAdd("LevelEnd_Activate", LevelEnd_Activate);
            GUIDelegateManager.Add("LevelEnd_Restart", LevelEnd_Restart);
            GUIDelegateManager.Add("LevelEnd_NextLevel", LevelEnd_NextLevel);

            GUIDelegateManager.GUIAdd("LevelEnd_ConfirmExit_Activate", LevelEnd_ConfirmExit_Activate);
            GUIDelegateManager.Add("LevelEnd_ConfirmExit_No", LevelEnd_ConfirmExit_No);
            GUIDelegateManager.Add("LevelEnd_ConfirmExit_Update", LevelEnd_ConfirmExit_Update);
            GUIDelegateManager.Add("LevelEnd_ConfirmExit_Yes", LevelEnd_ConfirmExit_Yes);

            GUIDelegateManager.GUIAdd("Pause_ConfirmExit_Activate", Pause_ConfirmExit_Activate);
            GUIDelegateManager.Add("Pause_ConfirmExit_No", Pause_ConfirmExit_No);
            GUIDelegateManager.Add("Pause_ConfirmExit_Update", Pause_ConfirmExit_Update);
            GUIDelegateManager.Add("Pause_ConfirmExit_Yes", Pause_ConfirmExit_Yes);

            GUIDelegateManager.GUIAdd("MainMenu_ConfirmExit_Activate", MainMenu_ConfirmExit_Activate);
            GUIDelegateManager.Add("MainMenu_ConfirmExit_No", MainMenu_ConfirmExit_No);
            GUIDelegateManager.Add("MainMenu_ConfirmExit_Update", MainMenu_ConfirmExit_Update);
            GUIDelegateManager.Add("MainMenu_ConfirmExit_Yes", MainMenu_ConfirmExit_Yes);

            GUIDelegateManager.GUIAdd("Highscore_Activate", Highscore_Activate);
            GUIDelegateManager.Add("Highscore_Update", Highscore_Update);

            GUIDelegateManager.GUIAdd("ControllerSelect_Activate", ControllerSelect_Activate);
            GUIDelegateManager.Add("ControllerSelect_Update", ControllerSelect_Update);

            GUIDelegateManager.Add("BuyGame_Update", BuyGame_Update);
            GUIDelegateManager.Add("Credits_Update", Credits_Update);


            Serializer.SetupDefaultTypes();
            Serializer.LoadGUILibrary();
        }

        #region Credits GUI
        /// <summary>
        /// Returns to the main menu on A pressed or B held. B uses IsButtonDown, so a B still held
        /// from the previous screen also triggers it.
        /// </summary>
        protected static void Credits_Update(GUIControl control)
        {
            if (InputHelper.Instance.IsButtonDown(Buttons.B) || InputHelper.Instance.IsButtonPressed(Buttons.A))
            {
                SoundManager.PlayCue("MenuConfirm_1", GUI.Current);
                GUI.ActivateGUI("MainMenu");
            }
        }

        #endregion

        #region BuyGame GUI
        /// <summary>
        /// The control is visible only while the game runs in trial mode. Pressing X then queues a
        /// marketplace request onto GuideActions instead of calling the guide directly. Any
        /// exception from ShowMarketplace is caught and dropped inside the queued delegate.
        /// </summary>
        protected static void BuyGame_Update(GUIControl control)
        {
            if (Guide.IsTrialMode)
            {
                control.Visible = true;
                if (InputHelper.Instance.IsButtonPressed(Buttons.X))
                {
                    DeRailGame.Instance.GuideActions.Enqueue(
                            delegate()
                            {
                                try
                                {
                                    Guide.ShowMarketplace(InputHelper.Instance.PlayerIndex);
                                }
                                catch (System.Exception) { }
                            });
                }
            }
            else
            {
                control.Visible = false;
            }
        }
        #endregion

        #region ControllerSelect GUI
        /// <summary>
        /// Once a controller has been picked, this screen only redirects to MainMenu and never asks
        /// again.
        /// </summary>
        public static void ControllerSelect_Activate(GUI gui)
        {
            if (controllerSelected)
                GUI.ActivateGUI("MainMenu");
        }

        /// <summary>
        /// Polls every frame until SelectPlayerIndex reports a selection made with A or Start. It
        /// then records the choice and opens the main menu.
        /// </summary>
        public static void ControllerSelect_Update(GUIControl control)
        {
            if (InputHelper.Instance.SelectPlayerIndex(selectionButtons))
            {
                GUIFactory.controllerSelected = true;
                GUI.ActivateGUI("MainMenu");
            }
        }
        #endregion

        #region Highscore GUI
        /// <summary>
        /// With retry offered, it clears the pacing draw list, stops weapon sounds, focuses Retry
        /// and marks the adventure's end animation as finished. It then resets the highlighted row
        /// and records whether a save is in progress. If one is, painting is deferred to
        /// Highscore_Update; otherwise the table is painted at once.
        /// </summary>
        public static void Highscore_Activate(GUI gui)
        {
            if(HighscoreCanRetry)
            {
                Pacing.PaceMaker.Instance.RemoveAllFromDraw();
                WeaponBase.StopCurrentActiveSounds();
                gui.SetFocus("btnRetry");
                AdventureState.Current.EndAnimationFinished = true;
            }
            HighscoreNewEntryNum = -1;
            savinglastround = Session.PlaySession.Saving;
            if (!savinglastround)
            {
                Highscore_Repaint(gui);
            }
        }

        /// <summary>
        /// Writes score, name and combo into labels lblPoints0..9, lblName0..9 and lblCombo0..9 for
        /// at most ten entries. With three entries, rows 0 to 2 are filled and rows 3 to 9 keep
        /// their previous captions. Nothing changes when there is no current save game.
        /// </summary>
        protected static void Highscore_Repaint(GUI gui)
        {
            if (SaveGame.SaveGame.Current != null)
            {
                List<SaveGame.SaveGame.HighScoreEntry> highScores = SaveGame.SaveGame.Current.GetHighscore();
                for (int i = 0; i < 10 && i < highScores.Count; i++)
                {
                    ((GUILabel)gui.GetControl("lblPoints" + i)).Caption = highScores[i].Score.ToString();
                    ((GUILabel)gui.GetControl("lblName" + i)).Caption = highScores[i].Name;
                    ((GUILabel)gui.GetControl("lblCombo" + i)).Caption = highScores[i].Combo.ToString();

                    // Only the row equal to HighscoreNewEntryNum turns red; every other filled row
                    // is reset to white. For example, a value of 2 colours row 2 red and rows 0, 1
                    // and 3 onward white.
                    if (HighscoreNewEntryNum == i)
                    {
                        ((GUILabel)GUI.Current.GetControl("lblPoints" + i)).Color = Color.Red;
                        ((GUILabel)GUI.Current.GetControl("lblName" + i)).Color = Color.Red;
                        ((GUILabel)GUI.Current.GetControl("lblCombo" + i)).Color = Color.Red;
                    }
                    else
                    {
                        ((GUILabel)GUI.Current.GetControl("lblPoints" + i)).Color = Color.White;
                        ((GUILabel)GUI.Current.GetControl("lblName" + i)).Color = Color.White;
                        ((GUILabel)GUI.Current.GetControl("lblCombo" + i)).Color = Color.White;
                    }

                }

                // Retry and Exit are shown and focusable only when a retry is offered, and Retry
                // then gets the focus. Without a retry both buttons are hidden and unfocusable.
                if (HighscoreCanRetry)
                {
                    gui.GetControl("btnRetry").CanHaveFocus = true;
                    gui.GetControl("btnRetry").Visible = true;
                    gui.GetControl("btnExit").CanHaveFocus = true;
                    gui.GetControl("btnExit").Visible = true;
                    gui.Update(0);
                    gui.SetFocus("btnRetry");
                }
                else
                {
                    gui.GetControl("btnRetry").CanHaveFocus = false;
                    gui.GetControl("btnRetry").Visible = false;
                    gui.GetControl("btnExit").CanHaveFocus = false;
                    gui.GetControl("btnExit").Visible = false;
                    gui.Update(0);
                }
            }
        }

        /// <summary>
        /// When a save was pending at activation, this repaints exactly once after Saving goes
        /// false and then clears the flag.
        /// </summary>
        public static void Highscore_Update(GUIControl control)
        {
            if (savinglastround)
            {
                if (!Session.PlaySession.Saving)
                {
                    savinglastround = false;
                    Highscore_Repaint(GUI.Current);
                }
            }

            // A or B returns to the main menu only when no retry is offered; with a retry on
            // screen these buttons do nothing here.
            if (InputHelper.Instance.IsButtonPressed(Buttons.B) || InputHelper.Instance.IsButtonPressed(Buttons.A))
            {
                if (!HighscoreCanRetry)
                {
                    SoundManager.PlayIfNotPlaying("MenuConfirm_1", GUI.Current, true);
                    GUI.ActivateGUI("MainMenu");
                }
            }
        }
        #endregion

        #region LevelEnd GUI

        #region LevelEnd_Start

        /// <summary>
        /// Immediately stops cues owned by the game state and by the pace maker, stops weapon
        /// sounds and clears the pacing draw list. It then fills the result labels. Each label is
        /// checked for null, so a layout may leave any of them out.
        /// </summary>
        public static void LevelEnd_Activate(GUI gui)
        {
            SoundManager.StopMine(GameState.Current, AudioStopOptions.Immediate);
            SoundManager.StopMine(Pacing.PaceMaker.Instance, AudioStopOptions.Immediate);
            WeaponBase.StopCurrentActiveSounds();
            Pacing.PaceMaker.Instance.RemoveAllFromDraw();
            

            GUILabel lblPoints = (GUILabel)gui.GetControl("lblPoints");
            GUILabel lblMaxCombo = (GUILabel)gui.GetControl("lblMaxCombo");

            GUILabel lblTotalPoints = ((GUILabel)gui.GetControl("lblTotalPoints"));

            GUILabel txtNoName = (GUILabel)gui.GetControl("noname");

            if (lblPoints != null)
                lblPoints.Caption = "Points: " + LevelProgress.Current.GetPoints().ToString();
            if (lblMaxCombo != null)
                lblMaxCombo.Caption = "Max Combo: " + LevelProgress.Current.BestCombo;

            if (lblTotalPoints != null)
                lblTotalPoints.Caption = "Total Points: " + PlaySession.Current.TotalPoints;

            // Next Level is the default focus on this screen.
            gui.SetFocus("btnNextLevel");
        }
        #endregion

        #region LevelEnd_Restart

        /// <summary>
        /// On the level-end screen, finishing level 3 leaves CurrentLevel at 4, so ChangeLevel(3)
        /// is called. From any other screen, CurrentLevel is used unchanged.
        /// </summary>
        public static void LevelEnd_Restart(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("NewGame_1", GUI.Current, true);
            // The level is taken from the current session before NewSession replaces it. Swapping
            // these two lines would restart from the new session's level instead. On the level-end
            // screen the session already points at the next level, so the finished one is one less.
            Demo.ChangeLevel(PlaySession.Current.CurrentLevel - (GUI.Current.Name == "LevelEnd" ? 1 : 0));

            PlaySession.NewSession();
        }
        #endregion

        #region LevelEnd_NextLevel

        /// <summary>
        /// Uses CurrentLevel unchanged, since it already names the level after the one just
        /// finished, and keeps the current session.
        /// </summary>
        public static void LevelEnd_NextLevel(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("NewGame_1", GUI.Current, true);
            Demo.ChangeLevel(PlaySession.Current.CurrentLevel);
        }
        #endregion

        #endregion

        #region Pause GUI
        public static void Pause_Activate(GUI gui)
        {
            gui.SetFocus("btnContinue");
        }

        /// <summary>
        /// Start resumes play the same way the Continue button does.
        /// </summary>
        public static void Pause_Update(GUIControl control)
        {
            if (InputHelper.Instance.IsButtonPressed(Buttons.Start))
            {
                Pause_Continue(control);
                // Pause_Continue may already have started MenuConfirm_1; this check plays the cue
                // only if the count still reads below one.
                if (SoundManager.NumberPlaying("MenuConfirm_1") < 1)
                    SoundManager.PlayCue("MenuConfirm_1", GameState.Current);
            }
        }

        /// <summary>
        /// Only game states that implement IFreeze are unfrozen and have their paused sounds
        /// resumed. Any other state just gets the HUD back.
        /// </summary>
        public static void Pause_Continue(GUIControl control)
        {
            if (GameState.Current is IFreeze)
            {
                ((IFreeze)GameState.Current).UnFreeze();
                SoundManager.ResumeAllPaused(GameState.Current);
            }
            if (SoundManager.NumberPlaying("MenuConfirm_1") < 1)
                SoundManager.PlayCue("MenuConfirm_1", GameState.Current);

            GUI.ActivateGUI("HUD");
        }

        /// <summary>
        /// Calls deleteGame on Demo.Current before the main menu opens.
        /// </summary>
        public static void Pause_MainMenu(GUIControl control)
        {
            Demo.Current.deleteGame();
            SoundManager.PlayIfNotPlaying("MenuConfirm_1", GUI.Current, true);
            GUI.ActivateGUI("MainMenu");
        }

        /// <summary>
        /// Restarts at CurrentLevel and keeps the session. During play the session has not
        /// advanced, so this is the level being played.
        /// </summary>
        public static void Pause_Restart(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("NewGame_1", GUI.Current, true);
            Demo.ChangeLevel(PlaySession.Current.CurrentLevel);
        }

        #endregion

        #region Main GUI
        
        /// <summary>
        /// A CurrentLevel below 1 means there is nothing to continue. In that case it starts a new
        /// session at level 0, closes this dialog and plays the new-game cue without asking.
        /// Otherwise Yes gets the focus.
        /// </summary>
        public static void Main_StoryModeContinue_Activate(GUI gui)
        {
            if (PlaySession.Current.CurrentLevel < 1)
            {
                PlaySession.NewSession();
                Demo.ChangeLevel(0);
                GUI.DeactivateGUI(gui);
                if (SoundManager.NumberPlaying("NewGame_1") < 1)
                    SoundManager.PlayCue("NewGame_1", gui);
            }
            else
            {
                gui.SetFocus("btnYes");
            }
        }

        /// <summary>
        /// Resumes at the level the session points to and keeps the existing session.
        /// </summary>
        public static void Main_StoryModeContinue_Yes(GUIControl control)
        {
            Demo.ChangeLevel(PlaySession.Current.CurrentLevel);
            if (SoundManager.NumberPlaying("NewGame_1") < 1)
                SoundManager.PlayCue("NewGame_1", GUI.Current);
        }

        /// <summary>
        /// Replaces the session before changing to level 0, so the fresh session is in place when
        /// the first level loads.
        /// </summary>
        public static void Main_StoryModeContinue_No(GUIControl control)
        {
            PlaySession.NewSession();
            Demo.ChangeLevel(0);

            if (SoundManager.NumberPlaying("NewGame_1") < 1)
                SoundManager.PlayCue("NewGame_1", GUI.Current);
        }

        public static void MainMenu_Update(GUIControl control)
        {
            
        }

        /// <summary>
        /// B backs out to the main menu and plays the cancel cue, owned by Demo.Current.
        /// </summary>
        public static void Main_StoryModeContinue_Update(GUIControl control)
        {
            if (InputHelper.Instance.IsButtonPressed(Buttons.B))
            {
                GUI.ActivateGUI("MainMenu");
                if (SoundManager.NumberPlaying("MenuCancel_1") < 1)
                    SoundManager.PlayCue("MenuCancel_1", Demo.Current);
            }
        }

        /// <summary>
        /// Without a chosen controller the menu immediately hands over to ControllerSelect.
        /// Otherwise Theme_1 starts only when no copy is playing, so returning to the menu does not
        /// layer a second theme.
        /// </summary>
        public static void Main_Activate(GUI gui)
        {
            if (!controllerSelected)
                GUI.ActivateGUI("ControllerSelect");
            else
            {
                if (SoundManager.NumberPlaying("Theme_1") == 0)
                    SoundManager.PlayCue("Theme_1", Demo.Current, true, true);
                gui.SetFocus("btnStoryMode");
            }
        }

        /// <summary>
        /// Only plays the confirm cue; the handler itself changes no screen or state.
        /// </summary>
        public static void Main_SurvivalMode(GUIControl control)
        {
            if (SoundManager.NumberPlaying("MenuConfirm_1") < 1)
                SoundManager.PlayCue("MenuConfirm_1", Demo.Current);
        }

        /// <summary>
        /// Clears HighscoreCanRetry before activation, so the table opened from the menu hides
        /// Retry and Exit and lets A or B return.
        /// </summary>
        public static void Main_Scoretable(GUIControl control)
        {
            if (SoundManager.NumberPlaying("MenuConfirm_1") < 1)
                SoundManager.PlayCue("MenuConfirm_1", Demo.Current);
            HighscoreCanRetry = false;
            GUI.ActivateGUI("Highscore");
        }

        public static void Main_Exit(GUIControl control)
        {
            DeRailGame.Instance.Exit();
        }
        #endregion

        #region HUD GUI

        /// <summary>
        /// Shows the session total plus the current level's points; for example, 1200 plus 350
        /// gives "Score: 1550". The caption keeps its last text while no level is in progress.
        /// </summary>
        public static void HUD_Score(GUIControl control)
        {
            if (LevelProgress.Current != null)
                ((GUILabel)control).Caption = "Score: " + (PlaySession.Current.TotalPoints + LevelProgress.Current.GetPoints());
        }

        /// <summary>
        /// The caption reads "Bonus: &lt;bonus&gt; x&lt;multiplier&gt;"; a bonus of 40 with
        /// multiplier 3 shows "Bonus: 40 x3".
        /// </summary>
        public static void HUD_Bonus(GUIControl control)
        {
            ((GUILabel)control).Caption = "Bonus: " + LevelProgress.Current.GetBonus() + " x" + LevelProgress.Current.GetBonusMultiplyer();
        }

        /// <summary>
        /// The caption keeps its last value whenever no cat exists.
        /// </summary>
        public static void HUD_CatLives(GUIControl control)
        {
            if (Cat.Current != null)
                ((GUILabel)control).Caption = "Lives: " + Cat.Current.GetHealth();
        }

        #endregion

        #region LevelEnd_ConfirmExit GUI
        /// <summary>
        /// No is the default focus, so a stray confirm press does not leave the level-end screen.
        /// </summary>
        public static void LevelEnd_ConfirmExit_Activate(GUI gui)
        {
            gui.SetFocus("btnNo");
        }

        /// <summary>
        /// Holding B acts like pressing No, using IsButtonDown rather than a single press.
        /// </summary>
        public static void LevelEnd_ConfirmExit_Update(GUIControl control)
        {
            if (InputHelper.Instance.IsButtonDown(Buttons.B))
                LevelEnd_ConfirmExit_No(control);
        }

        public static void LevelEnd_ConfirmExit_No(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("MenuCancel_1", GUI.Current, true);
            GUI.ActivateGUI("LevelEnd");
        }

        public static void LevelEnd_ConfirmExit_Yes(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("MenuConfirm_1", GUI.Current, true);
            // Finishing the level already advanced the session to the next level, so a later
            // Continue from the main menu resumes there.
            GUI.ActivateGUI("MainMenu");
        }
        #endregion

        #region Pause_ConfirmExit GUI
        /// <summary>
        /// Plays the confirm cue owned by GUI.Current, then puts the focus on No.
        /// </summary>
        public static void Pause_ConfirmExit_Activate(GUI gui)
        {
            SoundManager.PlayIfNotPlaying("MenuConfirm_1", GUI.Current, true);
            gui.SetFocus("btnNo");
        }

        /// <summary>
        /// Holding B returns to the pause screen through the No handler.
        /// </summary>
        public static void Pause_ConfirmExit_Update(GUIControl control)
        {
            if (InputHelper.Instance.IsButtonDown(Buttons.B))
                Pause_ConfirmExit_No(control);
        }

        public static void Pause_ConfirmExit_No(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("MenuCancel_1", GUI.Current, true);
            GUI.ActivateGUI("Pause");
        }

        /// <summary>
        /// Goes to the main menu without calling deleteGame, unlike Pause_MainMenu.
        /// </summary>
        public static void Pause_ConfirmExit_Yes(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("MenuConfirm_1", GUI.Current, true);
            GUI.ActivateGUI("MainMenu");
        }
        #endregion

        #region MainMenu_ConfirmExit GUI
        /// <summary>
        /// Same as the pause dialog, except the confirm cue is owned by the dialog passed in.
        /// </summary>
        public static void MainMenu_ConfirmExit_Activate(GUI gui)
        {
            SoundManager.PlayIfNotPlaying("MenuConfirm_1", gui, true);
            gui.SetFocus("btnNo");
        }

        /// <summary>
        /// Holding B cancels back to the main menu through the No handler.
        /// </summary>
        public static void MainMenu_ConfirmExit_Update(GUIControl control)
        {
            if (InputHelper.Instance.IsButtonDown(Buttons.B))
                MainMenu_ConfirmExit_No(control);
        }

        public static void MainMenu_ConfirmExit_No(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("MenuCancel_1", GUI.Current, true);
            GUI.ActivateGUI("MainMenu");
        }

        /// <summary>
        /// Plays the confirm cue, then exits through Demo.Current. Main_Exit instead calls
        /// DeRailGame.Instance.Exit directly.
        /// </summary>
        public static void MainMenu_ConfirmExit_Yes(GUIControl control)
        {
            SoundManager.PlayIfNotPlaying("MenuConfirm_1", GUI.Current, true);

            Demo.Current.Exit();
        }
        #endregion
    }
}

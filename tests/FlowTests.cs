/*
 * End-to-end tests that drive the running game through its menus with a virtual gamepad, as a
 * player would. They cover pausing, the level-end and high-score screens, saving and reloading
 * progress, the trial and bought game, and exiting. Click sets the focus on the game thread and
 * then taps A. LeaveTheLevel keeps the old AdventureState only in a WeakReference, so a test can
 * wait for it to be collected and finalised. One game is shared by the whole class, and the exit
 * test gets RunOrder(100) so it sorts after all the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DALVEVIK.GameStates;
using DALVEVIK.Objects;
using DALVEVIK.ParticleSystems;
using DALVEVIK.SaveGame;
using DALVEVIK.Session;
using DALVEVIK.Weapons;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.Threading;
using DeRailGUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALVEVIK.Tests
{
    /// <summary>
    /// The screens and saves around the levels.
    /// </summary>
    public partial class GameTests
    {
        private void Click(string button)
        {
            // The focus is set on the game thread. Tap then holds A for four frames and waits four
            // more after the release, so the GUI sees both edges.
            fixture.On(() => GUI.Current.SetFocus(button));
            fixture.Tap(Buttons.A);
        }

        /// <summary>
        /// Leaves the level through the button, then waits until the garbage collector has taken the
        /// level left and its finaliser has unloaded its content.
        /// </summary>
        private void LeaveTheLevelUntilItIsCollected(string button)
        {
            WeakReference left = LeaveTheLevel(button);
            // GC.Collect runs inside the polled condition, so each poll gives the collector
            // another try. WaitForPendingFinalizers then lets the finaliser finish before the
            // caller goes on.
            fixture.Until(() => { GC.Collect(); return !left.IsAlive; });
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Only this frame holds the level left, so the garbage collector can take it once this returns.
        /// </summary>
        private WeakReference LeaveTheLevel(string button)
        {
            AdventureState level = fixture.On(() => AdventureState.Current);
            Click(button);
            WaitForLevel(level);
            return new WeakReference(level);
        }

        private bool AmbiencePaused()
        {
            // True only if every playing instance of Ambience_1 is paused; All also returns true
            // on an empty list. The dictionary lookup fails if the cue is not listed at all.
            return fixture.On(() => TestGame.PlayingByName()["Ambience_1"].All(s => s.Cue.IsPaused));
        }

        [Fact]
        public void PauseFreezesTheLevelAndItsMenuResumesRestartsOrLeaves()
        {
            StartLevel(0);
            // Waits for the ambience to start, so the pause checks have a sound to look at.
            fixture.Until(() => SoundManager.NumberPlaying("Ambience_1") > 0);

            // Start opens Pause, freezes the level and pauses the ambience. A on the focused
            // Continue undoes all three.
            fixture.Tap(Buttons.Start);
            Assert.Equal("Pause", fixture.Gui);
            Assert.True(fixture.On(() => AdventureState.Current.Frozen));
            Assert.True(AmbiencePaused());
            fixture.Tap(Buttons.A); // Continue
            Assert.Equal("HUD", fixture.Gui);
            Assert.False(fixture.On(() => AdventureState.Current.Frozen));
            Assert.False(AmbiencePaused());

            fixture.Tap(Buttons.Start);
            fixture.Tap(Buttons.Start); // Start again resumes too
            Assert.Equal("HUD", fixture.Gui);

            fixture.Tap(Buttons.Start);
            // Restart replaces the level with a new Level1 state.
            LeaveTheLevel("btnRestart");
            Assert.Equal("Level1", fixture.On(() => GameState.Current.Name));

            fixture.Tap(Buttons.Start);
            Click("btnMainMenu");
            Assert.Equal("Pause_ConfirmExit", fixture.Gui);
            fixture.Tap(Buttons.A); // No has the focus
            Assert.Equal("Pause", fixture.Gui);
            Click("btnMainMenu");
            Click("btnYes");
            Assert.Equal("MainMenu", fixture.Gui);
            // After Yes, the Level1 state is gone from the game state list, not just hidden.
            Assert.False(fixture.On(() => GameState.GameStateExists("Level1")));
            // Leaving emptied the explosion pools; an explosion now adds nothing.
            fixture.On(() => { BouncingExplosion.AddInstance(Vector2.Zero, 0.1f, false); BouncingShockwave.AddInstance(Vector2.Zero, 0.1f, false); });
        }

        [Fact]
        public void LevelEndShowsTheScoresAndGoesOnRestartsOrLeaves()
        {
            StartLevel(0);
            // The level runs to its end screen with no input; the wait is bounded at 90 seconds.
            fixture.Until(() => GUI.Current.Name == "LevelEnd", 90);
            int points = fixture.On(() => LevelProgress.Current.GetPoints());
            // Points and Total Points show the same value, since the total holds only this level.
            Assert.Equal("Points: " + points, Caption("lblPoints"));
            Assert.StartsWith("Max Combo: ", Caption("lblMaxCombo"));
            Assert.Equal("Total Points: " + points, Caption("lblTotalPoints"));

            Click("btnExit");
            Assert.Equal("LevelEnd_ConfirmExit", fixture.Gui);
            fixture.Tap(Buttons.A); // No
            Assert.Equal("LevelEnd", fixture.Gui);

            LeaveTheLevel("btnRestart");
            Assert.Equal("Level1", fixture.On(() => GameState.Current.Name));
            // Restarting from the end screen begins a new session, so the total is back to zero.
            Assert.Equal(0, fixture.On(() => PlaySession.Current.TotalPoints)); // a new session

            fixture.Until(() => GUI.Current.Name == "LevelEnd", 90); // (Next level: see the bought game's test)
            Click("btnExit");
            Click("btnYes");
            Assert.Equal("MainMenu", fixture.Gui);
            Assert.Equal(1, fixture.On(() => PlaySession.Current.CurrentLevel)); // Continue goes on at Level2
        }

        [Fact]
        public void ALostRunAsksForANameAndFillsTheHighScores()
        {
            StartLevel(1);
            // damage(8) is dealt to the cat, so the run ends in a loss and the game moves on to
            // the high-score screen.
            fixture.On(() => Cat.Current.damage(8));
            fixture.Until(() => GUI.Current.Name == "Highscore", 90);
            fixture.Frames(3);

            int score = fixture.On(() => PlaySession.Current.TotalPoints);
            // The new entry's row comes from HighscoreNewEntryNum when that is set. Otherwise it
            // is the entry with this score and a name that is still empty.
            int row = fixture.On(() => GUIFactory.HighscoreNewEntryNum >= 0 ? GUIFactory.HighscoreNewEntryNum
                : DALVEVIK.SaveGame.SaveGame.Current.NormalHighScore.FindIndex(e => e.Score == score && e.Name == ""));
            Assert.True(row >= 0);
            Assert.Equal(score.ToString(), Caption("lblPoints" + row));
            // Retry and Exit show when the table follows a lost run. Opened later from the main
            // menu, the same table hides Retry.
            Assert.True(fixture.On(() => GUI.Current.GetControl("btnRetry").Visible && GUI.Current.GetControl("btnExit").Visible));

            Click("btnExit");
            Assert.Equal("MainMenu", fixture.Gui);
            Click("btnScoretable");
            Assert.Equal("Highscore", fixture.Gui);
            Assert.Equal(score.ToString(), Caption("lblPoints" + row));
            Assert.False(fixture.On(() => GUI.Current.GetControl("btnRetry").Visible));
            fixture.Tap(Buttons.B);
        }

        [Fact]
        public void SavedProgressIsReadBackOnTheNextStartAndStoryModeOffersToContinue()
        {
            ToMainMenu();
            fixture.On(() =>
            {
                // A session at level index 3 with points and a best combo is added to a new save
                // under SAVED and written to storage.
                PlaySession session = PlaySession.NewSession();
                session.CurrentLevel = 3;
                session.TotalPoints = 4321;
                session.BestCombo = 5;
                DALVEVIK.SaveGame.SaveGame.NewSave().AddScore("SAVED", session);
                SaveManager.Instance.Save();

                // The next start: nothing in memory, the save manager opens storage and loads.
                PlaySession.NewSession();
                DALVEVIK.SaveGame.SaveGame.NewSave();
                new SaveManager();
            });
            // Waits for Loaded before reading anything back.
            fixture.Until(() => SaveManager.Instance.Loaded);
            Assert.Equal(new[] { 3, 4321, 5 }, fixture.On(() => new[] { PlaySession.Current.CurrentLevel, PlaySession.Current.TotalPoints, PlaySession.Current.BestCombo }));
            Assert.Equal("SAVED", fixture.On(() => DALVEVIK.SaveGame.SaveGame.Current.NormalHighScore[0].Name));

            Click("btnStoryMode");
            Assert.Equal("StoryModeContinue", fixture.Gui);
            // With saved progress, Story Mode asks whether to continue; Yes resumes at index 3,
            // which is Level4.
            Click("btnYes");
            WaitForLevel(null);
            Assert.Equal("Level4", fixture.On(() => GameState.Current.Name));

            ToMainMenu();
            AdventureState level = fixture.On(() => AdventureState.Current);
            Click("btnStoryMode");
            // No starts over at Level1 with a new session.
            Click("btnNo");
            WaitForLevel(level);
            Assert.Equal("Level1", fixture.On(() => GameState.Current.Name));
            Assert.Equal(0, fixture.On(() => PlaySession.Current.TotalPoints));
        }

        [Fact]
        public void TrialModeEndsTheStoryAfterTheSeventhLevelWithTheBuyPrompt()
        {
            // Index 6 is the seventh level, after which the trial ends.
            StartLevel(6);
            fixture.Until(() => AdventureState.Current.BGTexture != null); // the pace's BGTexture(Dusk)
            fixture.Tap(Buttons.Start);
            // The old level is left, collected and finalised before the check, so its content
            // unload has already run when the new level's background is tested.
            LeaveTheLevelUntilItIsCollected("btnRestart");
            fixture.Until(() => AdventureState.Current.BGTexture != null);
            Assert.False(fixture.On(() => AdventureState.Current.BGTexture.IsDisposed));
            fixture.Until(() => GUI.Current.Name == "Highscore", 90);
            // In trial mode the story ends here, with the buy label shown.
            Assert.True(fixture.On(() => GUI.Current.GetControl("lblBuy").Visible));
            fixture.Tap(Buttons.B);
        }

        [Fact]
        public void TheBoughtGameHasTheBouncingGrenadeAndPlaysToTheLastLevel()
        {
            // The bought game is used for this test only; finally restores trial mode for the
            // tests after it.
            Guide.SetTrialModeForTest(false);
            try
            {
                StartLevel(6);
                // Reads the cat's private weapons list: four weapons in the bought game.
                Assert.Equal(4, fixture.On(() => GameFixture.Field<List<WeaponBase>>(Cat.Current, "weapons").Count));
                // Holding the right trigger for 0.8 seconds must charge the bouncing grenade,
                // heard as its ChargeBounce cue.
                Hold(Buttons.RightTrigger, 0.8);
                Assert.True(Heard("ChargeBounce"));

                fixture.Until(() => GUI.Current.Name == "LevelEnd", 90);
                // After the old level is collected, all three of Level8's progress bar textures
                // must still be usable.
                LeaveTheLevelUntilItIsCollected("btnNextLevel");
                Assert.Equal("Level8", fixture.On(() => GameState.Current.Name));
                foreach (string bar in new[] { "ProgressBG", "Progress", "ProgressOverlay" })
                    Assert.False(fixture.On(() => GameFixture.Field<Texture2D>(AdventureState.Current, bar).IsDisposed));
                fixture.Until(() => GUI.Current.Name == "Highscore", 90);
                Assert.False(fixture.On(() => GUI.Current.GetControl("lblBuy").Visible));
                fixture.Tap(Buttons.B);
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
            }
        }

        [Fact, RunOrder(100)]
        public void LeavingTheGameSavesAndStopsTheWorkers()
        {
            ToMainMenu();
            // The save file sits under the folder that the fixture points XDG_DATA_HOME at. It is
            // deleted first, so finding it later shows that this exit wrote it.
            string save = Path.Combine(GameFixture.StorageFolder, "Sample Studio", "DALVEVIK", "SaveGame.compsav");
            File.Delete(save);
            fixture.On(() => PlaySession.Current.CurrentLevel = 5);

            Click("btnExit");
            fixture.On(() => GUI.Current.SetFocus("btnYes"));
            // A is pressed and held instead of tapped because the game exits on it. Tap's Frames
            // call would then wait for updates that never come and fail.
            VirtualGamePad.Press(Buttons.A);
            Assert.True(fixture.WaitForExit(60));
            VirtualGamePad.Release(Buttons.A);

            Assert.True(File.Exists(save));
            Assert.False(DALVEVIK.SaveGame.SaveGame.Current.Saving);
            using (BinaryReader reader = new BinaryReader(File.OpenRead(save)))
            {
                // The first two Int32 values are skipped; the third must hold the level set above,
                // 5.
                reader.ReadInt32();
                reader.ReadInt32();
                Assert.Equal(5, reader.ReadInt32());
            }
            // Reads WorkManager's private Workers list and checks that every worker has stopped.
            List<WorkerThread> workers = (List<WorkerThread>)typeof(WorkManager).GetProperty("Workers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WorkManager.Instance);
            Assert.All(workers, w => Assert.True(w.Stopped));
        }
    }
}

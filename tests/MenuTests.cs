/*
 * Drives the live game's menus with pad input and checks which GUI is active, which control has
 * focus and which sounds play. The two startup tests carry negative RunOrder values and depend on
 * the game still being at its first screens: the intro, then controller select. The other tests
 * reach the main menu through ToMainMenu, which also picks a pad if none has been chosen yet. The
 * last tests build GUIs of their own and check how the GUI library saves, loads and restores
 * focus.
 */
using System.IO;
using System.Linq;
using DALVEVIK.Session;
using DeRail_2D.Components.Sound;
using DeRailGUI;
using DeRailGUI.Controls;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALVEVIK.Tests
{
    public partial class GameTests
    {
        private string Focus
        {
            // Reads the name of the focused control on the game thread.
            get { return fixture.On(() => GUI.Current.InFocusName); }
        }

        private bool Playing(string cue)
        {
            // True while at least one instance of the cue is playing.
            return fixture.On(() => SoundManager.NumberPlaying(cue) > 0);
        }

        private void ToMainMenu()
        {
            // The two frames let the activation take effect before the current GUI is checked. If
            // no pad has been picked yet, the game shows ControllerSelect instead, and A picks the
            // pad, as the startup test shows.
            fixture.On(() => GUI.ActivateGUI("MainMenu"));
            fixture.Frames(2);
            if (fixture.Gui == "ControllerSelect") // no pad picked yet
                fixture.Tap(Buttons.A);
        }

        [Fact, RunOrder(-20)]
        public void StartUpPlaysTheIntroThenShowsControllerSelect()
        {
            // Waits for controller select using Until's default limit.
            fixture.Until(() => GUI.Current != null && GUI.Current.Name == "ControllerSelect");
            string[] timeline;
            // The timeline is copied under its lock, so the array can be searched while the game
            // keeps running.
            lock (fixture.Game.Timeline) timeline = fixture.Game.Timeline.ToArray();

            // FindIndex returns -1 for a missing entry. The first >= 0 check catches that, and the
            // comparisons require step 1, then step 2, then the ControllerSelect entry. On failure
            // the message prints the whole timeline.
            int first = System.Array.FindIndex(timeline, e => e.StartsWith("Intro||1|"));
            int second = System.Array.FindIndex(timeline, e => e.StartsWith("Intro||2|"));
            int select = System.Array.FindIndex(timeline, e => e.StartsWith("Intro|ControllerSelect|"));
            Assert.True(first >= 0 && first < second && second < select, string.Join("\n", timeline));
            // The intro's Intro_1 cue must appear before controller select comes up.
            Assert.Contains(timeline.Take(select), e => e.Contains("|Intro_1"));
        }

        [Fact, RunOrder(-10)]
        public void PressingAOnAPadPicksItAndOpensTheMainMenu()
        {
            fixture.Tap(Buttons.A);
            Assert.Equal("MainMenu", fixture.Gui);
            Assert.Equal("btnStoryMode", Focus);
            // The main menu's theme is already playing.
            Assert.True(Playing("Theme_1"));
        }

        [Fact]
        public void MainMenuMovesFocusAndOpensItsScreens()
        {
            ToMainMenu();
            // Moving down one step from story mode lands on survival mode and plays the toggle
            // sound.
            fixture.Tap(Buttons.DPadDown);
            Assert.Equal("btnSurvivalMode", Focus);
            Assert.True(Playing("MenuToggle_1"));
            fixture.Seconds(0.5);
            fixture.Tap(Buttons.A);
            Assert.True(Playing("MenuConfirm_1")); // all survival mode does

            // A stick pushed down for four frames and then released moves focus one step, from
            // survival mode to the score table.
            VirtualGamePad.SetLeftStick(new Microsoft.Xna.Framework.Vector2(0, -1));
            fixture.Frames(4);
            VirtualGamePad.SetLeftStick(Microsoft.Xna.Framework.Vector2.Zero);
            fixture.Frames(4);
            Assert.Equal("btnScoretable", Focus);
            fixture.Tap(Buttons.A);
            Assert.Equal("Highscore", fixture.Gui);
            // B backs out of the high-score screen to the main menu.
            fixture.Tap(Buttons.B);
            Assert.Equal("MainMenu", fixture.Gui);

            fixture.On(() => GUI.Current.SetFocus("btnCredits"));
            fixture.Tap(Buttons.A);
            Assert.Equal("Credits", fixture.Gui);
            fixture.Tap(Buttons.A);
            Assert.Equal("MainMenu", fixture.Gui);

            fixture.On(() => GUI.Current.SetFocus("btnExit"));
            fixture.Tap(Buttons.A);
            // The exit prompt opens with No focused, so A on it returns to the main menu without
            // exiting.
            Assert.Equal("MainMenu_ConfirmExit", fixture.Gui);
            Assert.Equal("btnNo", Focus);
            fixture.Tap(Buttons.A);
            Assert.Equal("MainMenu", fixture.Gui);
        }

        [Fact]
        public void TheBuyPromptShowsInTrialModeAndTheMarketplaceBuysNothing()
        {
            ToMainMenu();
            Assert.True(fixture.On(() => GUI.Current.GetControl("lblBuy").Visible));
            // X opens the marketplace. The game stays in trial mode, so the buy prompt remains
            // visible.
            fixture.Tap(Buttons.X);
            Assert.True(Guide.IsTrialMode);
            Assert.True(fixture.On(() => GUI.Current.GetControl("lblBuy").Visible));
        }

        [Fact]
        public void StoryModeWithSavedProgressAsksToContinueAndBReturns()
        {
            ToMainMenu();
            // Setting CurrentLevel on the new session is what makes story mode treat it as saved
            // progress.
            fixture.On(() => { PlaySession.NewSession().CurrentLevel = 2; GUI.Current.SetFocus("btnStoryMode"); });
            fixture.Tap(Buttons.A);
            Assert.Equal("StoryModeContinue", fixture.Gui);
            // The continue prompt focuses Yes, and B leaves it without starting a level.
            Assert.Equal("btnYes", Focus);
            fixture.Tap(Buttons.B);
            Assert.Equal("MainMenu", fixture.Gui);
        }

        /// <summary>A control of the game's own, which the GUI library's loader cannot build.</summary>
        private class GameControl : GUIControl { }

        /// <summary>
        /// A subclass used to reach Serializer's SupportedTypes, so the registered control types
        /// can be emptied.
        /// </summary>
        private class SerializerTypes : Serializer
        {
            public static void Clear() { SupportedTypes.Clear(); }
        }

        [Fact]
        public void GuisLoadFromTheirFilesWithoutTheControlsTheyCannotRead()
        {
            // One temporary file is reused for both round trips and deleted at the end.
            string file = Path.GetTempFileName();
            fixture.On(() =>
            {
                // The control it cannot read comes last in a control's children, then in a GUI's.
                GUIControl panel = new GUIControl { Name = "panel" };
                // The unreadable GameControl comes after the kept control, so the loader has to
                // skip it and still finish reading.
                panel.Controls.AddRange(new[] { new GUIControl { Name = "kept" }, new GameControl { Name = "lost" } });
                GUI inPanel = new GUI("TestsInPanel") { Controls = { panel } };
                GUI inGui = new GUI("TestsInGui") { Controls = { new GUIControl { Name = "kept" }, new GameControl { Name = "lost" } } };
                foreach (GUI gui in new[] { inPanel, inGui })
                {
                    // Each GUI is written and read back. RemoveGUI takes the loaded copy out of
                    // the GUI list again.
                    Serializer.SaveGUIToCompressedFile(gui, file);
                    GUI loaded = Serializer.LoadGUIFromCompressedFile(file);
                    Assert.NotNull(loaded);
                    GUI.RemoveGUI(loaded);
                    // Only the plain control survives, whether it sat inside a panel or directly
                    // in the GUI.
                    Assert.Equal(new[] { "kept" }, (gui == inPanel ? loaded.Controls[0].Controls : loaded.Controls).Select(c => c.Name));
                }

                // The screens' file loads with the built-in control types when none are registered.
                GUI.RemoveGUI(GUI.GetGUIs().First(g => g.Name == "Credits"));
                // With the registered types emptied, reloading the screens' file must still
                // rebuild Credits from the built-in control types.
                SerializerTypes.Clear();
                Serializer.LoadGUILibrary();
                Assert.True(GUI.GUIExists("Credits"));
            });
            File.Delete(file);
        }

        [Fact]
        public void ASavedFocusOnAHiddenControlGivesNoFocus()
        {
            fixture.On(() =>
            {
                // The saved focus names a hidden control, and Initialize must leave InFocus null
                // rather than fall back to the visible one.
                GUI gui = new GUI("TestsHiddenFocus") { InFocusName = "hidden" };
                gui.Controls.Add(new GUIControl { Name = "shown", CanHaveFocus = true });
                gui.Controls.Add(new GUIControl { Name = "hidden", CanHaveFocus = true, Visible = false });
                gui.Initialize();
                Assert.Null(gui.InFocus);
            });
        }
    }
}

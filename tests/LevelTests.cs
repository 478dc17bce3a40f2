/*
 * Runs the live game through the story levels from xUnit and checks what the player would see and
 * hear. Every read or write of game state goes through fixture.On, which runs it on the game
 * thread, while fixture.Frames, Seconds and Until let the game advance between checks. Starting a
 * level means waiting for a new, fully loaded AdventureState with the HUD GUI active, then
 * clearing the record of heard cues so Heard sees only what happened after the load. Input goes
 * through VirtualGamePad, and private fields are read with GameFixture.Field or reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALVEVIK.Enemies;
using DALVEVIK.GameStates;
using DALVEVIK.Objects;
using DALVEVIK.SaveGame;
using DALVEVIK.Session;
using DALVEVIK.Settings;
using DALVEVIK.StageElements;
using DALVEVIK.Weapons;
using DeRail_2D.Components.GameStates;
using DeRailGUI;
using DeRailGUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DALVEVIK.Tests
{
    /// <summary>
    /// The story levels (Content/Maps/Settings.txt): Level1..Level8 at indexes 0..7.
    /// </summary>
    public partial class GameTests
    {
        /// <summary>
        /// Asks the game for a level, as the menus do, and waits until it is loaded and playing.
        /// </summary>
        private void StartLevel(int index, bool newSession = true)
        {
            // The state from before the change is kept so WaitForLevel can tell it apart from the
            // new level's; without it, the previous level could satisfy the wait.
            AdventureState old = fixture.On(() => AdventureState.Current);
            // Both calls run in one game-thread step, so the level change always sees the fresh
            // session. With newSession false, the current PlaySession and its progress carry on
            // into the level.
            fixture.On(() => { if (newSession) PlaySession.NewSession(); Demo.ChangeLevel(index); });
            WaitForLevel(old);
        }

        private void WaitForLevel(AdventureState old)
        {
            // The wait holds out for a current state that differs from old, has finished loading
            // and shows the HUD GUI; a null old accepts any loaded state. The 90 is the limit
            // handed to Until.
            fixture.Until(() => AdventureState.Current != null && AdventureState.Current != old && AdventureState.Current.DoneLoading
                && GUI.Current != null && GUI.Current.Name == "HUD", 90);
            // Cues heard during loading are dropped, so later Heard checks only see cues from
            // play.
            ClearHeard();
        }

        private void ClearHeard()
        {
            fixture.On(() => fixture.Game.Heard.Clear());
        }

        private bool Heard(string cue)
        {
            return fixture.On(() => fixture.Game.Heard.Contains(cue));
        }

        /// <summary>
        /// Holds the buttons for the given time, then releases them. The four extra frames let
        /// anything the game does on release, such as launching a charged shot, happen before the
        /// caller checks.
        /// </summary>
        private void Hold(Buttons buttons, double seconds)
        {
            VirtualGamePad.Press(buttons);
            fixture.Seconds(seconds);
            VirtualGamePad.Release(buttons);
            fixture.Frames(4);
        }

        private string Caption(string control)
        {
            // The control is cast to GUILabel, so naming a control that is not a label throws
            // instead of returning a caption.
            return fixture.On(() => ((GUILabel)GUI.Current.GetControl(control)).Caption);
        }

        [Fact]
        public void StoryModeWithoutProgressLoadsTheFirstLevelWithItsHud()
        {
            ToMainMenu();
            // A new session has no saved level, so story mode goes straight to Level1 rather than
            // to the StoryModeContinue prompt (see the MenuTests case with CurrentLevel 2).
            fixture.On(() => { PlaySession.NewSession(); GUI.Current.SetFocus("btnStoryMode"); });
            fixture.Tap(Buttons.A);
            // No level was running before, so null lets any loaded state count.
            WaitForLevel(null);

            Assert.Equal("Level1", fixture.On(() => GameState.Current.Name));
            // The timeline is searched while holding its lock. Entries are pipe-separated, and the
            // one wanted starts with the level name and ends with a loading step.
            lock (fixture.Game.Timeline)
                Assert.Contains(fixture.Game.Timeline, e => e.StartsWith("Level1|") && e.EndsWith("|loading"));
            // A few frames let the HUD labels receive their first captions before they are read.
            fixture.Frames(3);
            Assert.StartsWith("Score: ", Caption("lblScore"));
            Assert.StartsWith("Bonus: ", Caption("lblBonus"));
            // A new session starts with nine lives.
            Assert.Equal("Lives: 9", Caption("lblLives"));
        }

        [Fact]
        public void TheCatRunsFallsOntoTheFloorAndClimbsTheLadderAndTheAimFollowsTheRightStick()
        {
            StartLevel(0);
            Vector2 start;
            do // falls until it rests on the floor strip
            {
                // The position is sampled every ten frames, and the loop ends once Y has moved by
                // half a unit or less between two samples.
                start = fixture.On(() => Cat.Current.Position);
                fixture.Frames(10);
            } while (System.Math.Abs(fixture.On(() => Cat.Current.Position.Y) - start.Y) > 0.5f);

            VirtualGamePad.SetLeftStick(new Vector2(1, 0));
            // Running full right for 0.6 seconds must carry the cat more than 20 units right while
            // Y stays within 2 of the floor height.
            fixture.Seconds(0.6);
            VirtualGamePad.SetLeftStick(Vector2.Zero);
            fixture.Frames(4);
            Vector2 ran = fixture.On(() => Cat.Current.Position);
            Assert.True(ran.X > start.X + 20, start + " -> " + ran);
            Assert.InRange(ran.Y, start.Y - 2, start.Y + 2); // still on the floor strip

            // At the foot of the ladder, up climbs.
            fixture.On(() => Cat.Current.Position = new Vector2(656, start.Y));
            // After the cat is placed at X 656 on the floor height, four frames let it settle
            // before the stick points up.
            fixture.Frames(4);
            VirtualGamePad.SetLeftStick(new Vector2(0, 1));
            fixture.Seconds(0.5);
            Assert.True(fixture.On(() => Cat.Current.Climbing));
            VirtualGamePad.SetLeftStick(Vector2.Zero);
            // Y grows downward, so a Y more than 10 below the start means the cat has climbed at
            // least 10 units.
            Assert.True(fixture.On(() => Cat.Current.Position.Y) < start.Y - 10);

            VirtualGamePad.SetRightStick(new Vector2(1, 0));
            fixture.Seconds(0.5);
            // The aim is measured relative to the cat, so only the sign of X has to follow the
            // stick.
            Vector2 right = fixture.On(() => Aim.Current.Position - Cat.Current.Position);
            VirtualGamePad.SetRightStick(new Vector2(-1, 0));
            fixture.Seconds(0.5);
            Vector2 left = fixture.On(() => Aim.Current.Position - Cat.Current.Position);
            VirtualGamePad.SetRightStick(Vector2.Zero);
            Assert.True(right.X > 0 && left.X < 0, right + " " + left);
            // The hands' direction must be a unit vector, within 0.01.
            float hands = fixture.On(() => GameFixture.Field<CatHands>(AdventureState.Current, "cathands").getDirection().Length());
            Assert.InRange(hands, 0.99f, 1.01f);
        }

        [Fact]
        public void EachWeaponFiresOnItsButtonInTrialMode()
        {
            // Index 2 is Level3. In trial mode the cat carries three weapons.
            StartLevel(2);
            Assert.Equal(3, fixture.On(() => GameFixture.Field<List<WeaponBase>>(Cat.Current, "weapons").Count));

            fixture.Tap(Buttons.RightShoulder);
            Assert.True(Heard("GravityBullet"));

            // The grenade needs a held button: charging is heard during the 0.9 seconds and the
            // launch comes afterwards.
            Hold(Buttons.LeftShoulder, 0.9);
            Assert.True(Heard("ChargeGrenade") && Heard("GrenadeLaunched"));

            // A 1.5-second hold must pass through the first charge stage, the full blaster and the
            // mega blaster.
            Hold(Buttons.LeftTrigger, 1.5);
            Assert.True(Heard("BlasterCharge_1") && Heard("FullBlaster") && Heard("MegaBlaster"));
            // The impact is heard only after the shot has had a second to reach something.
            fixture.Seconds(1);
            Assert.True(Heard("MegaBlasterImpact"));

            // No bouncing grenade while the game is not bought.
            Hold(Buttons.RightTrigger, 0.8);
            Assert.False(Heard("ChargeBounce") || Heard("BounceBlaster"));
        }

        [Fact]
        public void EnemiesSpawnAttackAndDieInGravityHolesForPointsAndCombos()
        {
            StartLevel(0);
            // The first points mean an enemy has died, so both its spawn and death cues must have
            // played by then.
            fixture.Until(() => LevelProgress.Current.GetPoints() > 0, 60);
            Assert.True(Heard("Hug_Spawn") && Heard("Hug_Death"));
            // A combo counts as shown when ComboTextDrawer's private texts list holds an entry, or
            // when the level's best combo is above one.
            fixture.Until(() => GameFixture.Field<System.Collections.IList>(ComboTextDrawer.Instance, "texts").Count > 0 || LevelProgress.Current.BestCombo > 1, 30);
            // The cat starts with 9 health, so any lower value means a hug has hit it.
            fixture.Until(() => Cat.Current.GetHealth() < 9, 60); // a hug reaches the cat

            // Twenty requests fill a spawn point's ring and take it back to its start; all of them
            // still spawn.
            StartLevel(0);
            // The static, non-public Spawns list is read by reflection. The first EnemySpawnPoint
            // with UpdateMe set is used.
            EnemySpawnPoint point = fixture.On(() => ((List<SpawnPoint>)typeof(SpawnPoint).GetField("Spawns", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                .OfType<EnemySpawnPoint>().First(s => s.UpdateMe));
            // All twenty requests are made in one game-thread step, before any of them can spawn.
            fixture.On(() => { for (int i = 0; i < 20; i++) point.Spawn(); });
            // The test takes every TimeToSpawn slot being at -2 or below as the sign that each
            // queued request has spawned.
            fixture.Until(() => point.TimeToSpawn.All(t => t <= -2), 10);

            // A gravity shot whose force level is past an enemy's force adjustments pushes with
            // the last one, on a hit and in its pull.
            fixture.Until(() => GameState.Current.ObjectManager.Objects.OfType<EnemyBase>().Any(e => e.Node != null && !e.FadeOut), 10);
            fixture.On(() =>
            {
                EnemyBase enemy = GameState.Current.ObjectManager.Objects.OfType<EnemyBase>().First(e => e.Node != null && !e.FadeOut);
                Projectile shot = GameFixture.Field<List<WeaponBase>>(Cat.Current, "weapons")[0].Projectiles[0];
                // ForceAdjustment has Length entries, so this force level is one past its last
                // index.
                shot.ForceLevel = enemy.ForceAdjustment.Length;
                shot.IsGravityBullet = true;
                shot.Position = enemy.Position;
                shot.Node = enemy.Node;
                shot.Velocity = new Vector2(1, 0);
                // The hit is driven by calling collided directly with the enemy's private
                // collitionBox and zero movements. Losing HasControl shows that the enemy was
                // pushed.
                shot.collided(GameFixture.Field<SAPRectangle>(enemy, "collitionBox"), Vector2.Zero, Vector2.Zero);
                Assert.False(enemy.HasControl);
            });
        }

        [Fact]
        public void HugCannonsShootHugsUntilThePaceDestroysThem()
        {
            // Index 4 is Level5.
            StartLevel(4);
            fixture.Until(() => fixture.Game.Heard.Contains("Hug_Canon"), 60);
            Assert.True(fixture.On(() => GameState.Current.ObjectManager.Objects.OfType<EnemyBase>().Any(e => e.EnemyType == "HugCannon")));
            // The level passes only once no enemy of type HugCannon is left among the objects.
            fixture.Until(() => !GameState.Current.ObjectManager.Objects.OfType<EnemyBase>().Any(e => e.EnemyType == "HugCannon"), 60);
        }

        [Fact]
        public void BlocksBreakAndThePowerUpGivesTheAutomaticGravityGun()
        {
            StartLevel(2);
            fixture.Until(() => fixture.Game.Heard.Contains("Break_1"), 60); // the truck breaks crates
            // Every BreakableBlock having collision turned off marks the blocks as destroyed.
            fixture.Until(() => !GameState.Current.ObjectManager.Objects.OfType<BreakableBlock>().Any(b => b.CollisionEnabled), 60); // DestroyBlocks

            // Index 3 is Level4, whose power-up makes the cat's gun automatic.
            StartLevel(3);
            fixture.Until(() => Cat.Current.Automatic, 60);
            Assert.True(Heard("PowerUp"));
        }

        [Fact]
        public void ThePaceRunsItsLinesAndItsEndCompletesTheLevel()
        {
            StartLevel(0);
            // NumLevels is one past the last index.
            fixture.On(() => Demo.ChangeLevel(LevelSettings.NumLevels)); // no such level: nothing changes
            fixture.Frames(3);
            Assert.Equal(0, fixture.On(() => PlaySession.Current.CurrentLevel));
            // The pace of Level1 runs to its end, which brings up the LevelEnd screen.
            fixture.Until(() => GUI.Current.Name == "LevelEnd", 90);
            Assert.True(Heard("Ambience_1")); // its Sound line
            Assert.True(Heard("Level_Complete"));
            // Completing index 0 moves the session on to level 1.
            Assert.Equal(1, fixture.On(() => PlaySession.Current.CurrentLevel));
        }

        [Fact]
        public void LosingAllLivesPlaysTheCatsDeathAndEndsTheRun()
        {
            // Index 1 is Level2. Eight damage from the starting nine leaves one, which the
            // grannies then take.
            StartLevel(1);
            fixture.On(() => Cat.Current.damage(8));
            fixture.Until(() => AdventureState.Current.GameOver, 60); // the grannies finish it
            Assert.True(Heard("Death_3"));
            fixture.Until(() => GUI.Current.Name == "Highscore", 30);
            // The high-score screen that ends the run offers a retry.
            Assert.True(fixture.On(() => GUI.Current.GetControl("btnRetry").Visible));
        }
    }
}

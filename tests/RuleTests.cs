/*
 * Tests game rules at two levels. RuleTests needs no running game: it builds paces from in-memory
 * lines and checks their parsing and timing, and it drives SAP.collition with hand-built
 * rectangles. The second part of GameTests runs on the game thread and covers the PaceMaker stack,
 * level settings, object extraction from tile layers, the high-score table and save streams.
 * Shared static state (the PaceMaker's paces and stack, GameState.Current, WOCount, the current
 * save, the session and the new-entry row) is recorded before each body and put back in a finally
 * block afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DALVEVIK.Pacing;
using DALVEVIK.PhysicsSAP;
using DALVEVIK.Session;
using DALVEVIK.Settings;
using DALVEVIK.StageElements;
using DeRail_2D;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Update;
using Microsoft.Xna.Framework;
using Tilesets;
using Xunit;
using Save = DALVEVIK.SaveGame.SaveGame;

namespace DALVEVIK.Tests
{
    /// <summary>
    /// Rules that need no running game: pace lines and timing, and the SAP collision response.
    /// </summary>
    public class RuleTests
    {
        public static Pace NewPace(string name, params string[] lines)
        {
            // The lines are joined with newlines into a UTF-8 memory stream, so a pace can be
            // built without a file.
            return new Pace(name, new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines))));
        }

        [Fact]
        public void APaceLineBecomesTheQueItNames()
        {
            // A cue line is a timing, a colon, the cue name and its comma-separated arguments.
            GotoQue jump = Assert.IsType<GotoQue>(PaceQue.Instanciate("1.5:Goto(top,3)"));
            Assert.Equal(1.5f, jump.Timing);
            Assert.Equal("top", jump.Destination);
            Assert.Equal(3, jump.TargetCount);
            Assert.Equal("Level6b", Assert.IsType<StartPaceQue>(PaceQue.Instanciate("0:StartPace(Level6b)")).PaceName);
            // A space after the colon is accepted.
            Assert.Equal("a", Assert.IsType<LabelQue>(PaceQue.Instanciate("1.00: Label(a)")).Label); // as the usage comment writes it

            // An unknown cue name, or a line without a timing, yields null rather than a cue.
            Assert.Null(PaceQue.Instanciate("0:NoSuch(1)"));
            Assert.Null(PaceQue.Instanciate("Goto(top)"));
            // A label twice makes the pace throw, which is how PaceMaker.LoadAll drops the file.
            Assert.Throws<ArgumentException>(() => NewPace("twice", "0:Label(a)", "1:Label(a)"));

            // A line that is no cue, such as a blank one, is left out of the pace.
            Pace blank = NewPace("blank", "0:Label(a)", "", "0:Label(b)");
            // Length counts only the two labels; the blank line in between is dropped.
            Assert.Equal(2, blank.Length);
            // Both labels have timing 0, so a single zero-length update runs them and reaches the
            // end.
            blank.Update(0);
            Assert.True(blank.EndOfPace);
        }

        [Fact]
        public void SkippedQuesRunAtOnceButADelayStillWaits()
        {
            Pace pace = NewPace("skip", "5:Label(a)", "5:Label(b)", "5:Delay()", "0:Label(c)");
            // Skip(3) covers the two labels and the delay. The labels run at once, so position 2
            // is the delay.
            pace.Skip(3);
            pace.Update(0);
            Assert.Equal(2, pace.Position);
            // After 4 of the delay's 5 seconds it still holds. The fifth second lets it pass, and
            // the 0-timed last label ends the pace.
            pace.Update(4);
            Assert.Equal(2, pace.Position);
            pace.Update(1);
            Assert.True(pace.EndOfPace);
        }

        /// <summary>A moving 10×10 box; bounce 0.5, friction 1.</summary>
        private static SAPRectangle Mover(Vector2 center, Vector2 oldpos, Vector2 speed)
        {
            // The half-extents of 5 make the box 10 by 10.
            return new SAPRectangle(center, 5, 5) { Static = false, Oldpos = oldpos, speed = speed, Bounce = 0.5f, Friction = 1 };
        }

        /// <summary>A floor spanning X 0..100 and Y 0..20 (Y grows downward); bounce 1, friction 0.5.</summary>
        private static SAPRectangle Floor(byte sides)
        {
            // Center (50, 10) with half-extents 50 and 10 gives X 0..100 and Y 0..20.
            return new SAPRectangle(new Vector2(50, 10), 50, 10) { Collidable = sides, Bounce = 1, Friction = 0.5f };
        }

        private static void AssertNear(Vector2 expected, Vector2 actual)
        {
            // Vectors count as equal within 0.001.
            Assert.True(Vector2.Distance(expected, actual) < 0.001f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void ASolidBoxPushesAMoverOutAlongTheShallowerAxisAndReflectsItsSpeed()
        {
            SAP sap = new SAP();
            // 2 deep from above, across the whole width: pushed up 2 and the 0.2 margin, which the
            // floor is told as the lander's move.
            SAPRectangle landing = Mover(new Vector2(50, -3), new Vector2(50, -10), new Vector2(4, 10));
            landing.Type = typeof(RuleTests);
            SAPRectangle floor = Floor(CollidableSides.None);
            Vector2 told = Vector2.Zero;
            floor.justCollided += (other, movement, othersmov) => told = othersmov;
            // The lander spans Y -8..2, which is 2 deep into the floor's top at 0 but 50 deep
            // across X, so Y is the shallower axis. It moves up by 2 + 0.2, from -3 to -5.2. Speed
            // X 4 × friction 0.5 gives 2, and speed Y 10, reflected with bounce 0.5, gives -5. The
            // floor is told the move (0, -2.2).
            Assert.True(sap.collition(ref landing, floor));
            AssertNear(new Vector2(50, -5.2f), landing.Center);
            AssertNear(new Vector2(2, -5), landing.speed); // X by the lesser friction, Y back by the lesser bounce
            AssertNear(new Vector2(0, -2.2f), told);

            // 2 deep from the left, 15 deep from above: pushed left.
            SAPRectangle side = Mover(new Vector2(-3, 10), new Vector2(-10, 10), new Vector2(10, 4));
            // X -8..2 overlaps the floor by 2 on the left against 15 in Y, so the box is pushed to
            // X -5.2. Speed becomes (-10 × 0.5, 4 × 0.5), which is (-5, 2).
            Assert.True(sap.collition(ref side, Floor(CollidableSides.None)));
            AssertNear(new Vector2(-5.2f, 10), side.Center);
            AssertNear(new Vector2(-5, 2), side.speed);
        }

        [Fact]
        public void ASingleSidedBoxStopsWhatFallsOntoItButNotWhatRisesThroughIt()
        {
            SAP sap = new SAP();
            SAPRectangle falling = Mover(new Vector2(50, -3), new Vector2(50, -10), new Vector2(0, 10));
            // A single-sided floor pushes out a box that was above it before the move, just as a
            // solid one does.
            Assert.True(sap.collition(ref falling, Floor(SAPRectangle.CollType.SINGLE)));
            AssertNear(new Vector2(50, -5.2f), falling.Center);

            SAPRectangle rising = Mover(new Vector2(50, 17), new Vector2(50, 25), new Vector2(0, -10));
            // The riser came from below (old Y 25), so no collision is reported and both its
            // position and its speed stay as they were.
            Assert.False(sap.collition(ref rising, Floor(SAPRectangle.CollType.SINGLE)));
            AssertNear(new Vector2(50, 17), rising.Center);
            AssertNear(new Vector2(0, -10), rising.speed);

            // A box that collides on its left side stops what comes from the left only.
            SAPRectangle fromLeft = Mover(new Vector2(-3, 10), new Vector2(-10, 10), new Vector2(10, 0));
            Assert.True(sap.collition(ref fromLeft, Floor(CollidableSides.Left)));
            AssertNear(new Vector2(-5.2f, 10), fromLeft.Center);
            SAPRectangle fromRight = Mover(new Vector2(103, 10), new Vector2(110, 10), new Vector2(-10, 0));
            // A box entering from the right is let through by a left-only floor.
            Assert.False(sap.collition(ref fromRight, Floor(CollidableSides.Left)));
        }

        [Fact]
        public void ALadderReportsTheContactWithoutMovingAndIgnoredTypesAreSkipped()
        {
            SAP sap = new SAP();
            int hits = 0;
            SAPRectangle climber = Mover(new Vector2(50, -3), new Vector2(50, -10), new Vector2(4, 10));
            climber.justCollided += (other, movement, othersmov) => hits++;
            // The ladder returns false, so nothing is moved or reflected, yet justCollided fires
            // once so the climber learns of the contact.
            Assert.False(sap.collition(ref climber, Floor(SAPRectangle.CollType.LADDER)));
            Assert.Equal(1, hits);
            AssertNear(new Vector2(50, -3), climber.Center);
            AssertNear(new Vector2(4, 10), climber.speed);

            SAPRectangle wall = Floor(CollidableSides.None);
            wall.Type = typeof(BreakableBlock);
            climber.ignoreCollitionTypes.Add(typeof(BreakableBlock));
            // With the wall's Type in ignoreCollitionTypes, the check returns false and fires no
            // event; hits stays 1.
            Assert.False(sap.collition(ref climber, wall));
            Assert.Equal(1, hits);
            AssertNear(new Vector2(50, -3), climber.Center);
        }
    }

    public partial class GameTests
    {
        /// <summary>
        /// Runs the body with the paces known to the PaceMaker and the first one pushed, then takes
        /// them away again.
        /// </summary>
        private static void WithPaces(Action body, params Pace[] paces)
        {
            PaceMaker maker = PaceMaker.Instance;
            // The stack height and the private Paces dictionary are captured first, so the finally
            // can pop back to this height and drop the added paces even if the body fails.
            int height = maker.StackHeight;
            Dictionary<string, Pace> known = (Dictionary<string, Pace>)typeof(PaceMaker).GetField("Paces", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(maker);
            try
            {
                foreach (Pace pace in paces)
                    Assert.True(maker.AddPace(pace));
                maker.Push(paces[0].Name);
                body();
            }
            finally
            {
                while (maker.StackHeight > height)
                    maker.Pop();
                foreach (Pace pace in paces)
                    known.Remove(pace.Name);
            }
        }

        [Fact]
        public void AGotoWithACountJumpsBackUntilItsLastVisitWhileADelayHolds()
        {
            // The pace has four cues: Label(top) at 0, a one-second Delay at 1, Goto(top,3) at 2
            // and Label(end) at 3.
            Pace pace = RuleTests.NewPace("RuleTestsGoto", "0:Label(top)", "1:Delay()", "0:Goto(top,3)", "0:Label(end)");
            fixture.On(() => WithPaces(() =>
            {
                // Update(0) passes the label, and the delay still holds after half a second.
                pace.Update(0);
                pace.Update(0.5f);
                Assert.Equal(1, pace.Position); // the delay waits for its second

                List<int> positions = new List<int>();
                for (int i = 0; i < 3; i++)
                {
                    // Each full second releases the delay and reaches the Goto, which jumps back
                    // to top and runs on to the delay at position 1. On the third visit the count
                    // is spent, so the pace runs past Label(end) to position 4.
                    pace.Update(1);
                    positions.Add(pace.Position);
                }
                Assert.Equal(new[] { 1, 1, 4 }, positions); // back to the label twice, then on
                // Once the pace has ended, Update returns false.
                Assert.False(pace.Update(1));
            }, pace));
        }

        [Fact]
        public void StartPacePushesTheNamedPaceFromItsStart()
        {
            // The outer pace's second cue names a pace that was never added.
            Pace outer = RuleTests.NewPace("RuleTestsOuter", "0:StartPace(RuleTestsInner)", "0:StartPace(NoSuchPace)", "1:Delay()");
            Pace inner = RuleTests.NewPace("RuleTestsInner", "0:Label(a)");
            // The inner pace is started away from its beginning to show that StartPace resets it.
            inner.Position = 1;
            fixture.On(() => WithPaces(() =>
            {
                int height = PaceMaker.Instance.StackHeight;
                outer.Update(0);
                Assert.Same(inner, PaceMaker.Instance.Current);
                // Only the inner pace was pushed, because the unknown name adds nothing to the
                // stack.
                Assert.Equal(height + 1, PaceMaker.Instance.StackHeight); // an unknown name pushes nothing
                Assert.Equal(0, inner.Position);
            }, outer, inner));
        }

        [Fact]
        public void LevelSettingsHoldTheShippedLevelsPacesAndColours()
        {
            Assert.Equal(8, LevelSettings.NumLevels);
            Assert.Equal("Level1", LevelSettings.GetLevel(0));
            Assert.Equal("Level8", LevelSettings.GetPace(7));
            Assert.Equal(new Color(40, 60, 90), LevelSettings.GetBGColor(0));
            Assert.Equal(new Color(30, 30, 60), LevelSettings.GetBGColor(7));

            // An out-of-range index, above or below, gives an empty name, and for the colour gives
            // black.
            Assert.Equal("", LevelSettings.GetLevel(8));
            Assert.Equal("", LevelSettings.GetLevel(-1));
            Assert.Equal("", LevelSettings.GetPace(8));
            Assert.Equal(Color.Black, LevelSettings.GetBGColor(8));
        }

        private static WorldObject Block(float x, float y, params CollisionTypes[] sides)
        {
            return new WorldObject(new Vector2(x, y)) { collisionTypes = sides.ToList() };
        }

        [Fact]
        public void WorldObjectLayersBecomeObjectsAndJoinedBlocksLoseTheirInnerSides()
        {
            fixture.On(() =>
            {
                // ExtractObjects works on GameState.Current: a state of its own stands in for the
                // game's during this one call, without being activated.
                GameState game = GameState.Current;
                // Swapping Current while a level loads would disturb that level, so the test
                // requires none to be loading.
                Assert.True(game == null || game.DoneLoading, "a level is loading");
                // WOCount is a static counter; it is saved so the finally can put it back after
                // this test's blocks.
                int woCount = WorldObject.WOCount;
                GameState state = new GameState(DeRailGame.Instance, "RuleTestsExtraction", new ObjectManager(DeRailGame.Instance),
                    new List<UpdateManager> { new BasicUpdateManager(DeRailGame.Instance) }, new List<DrawManager> { new BasicDrawManager(DeRailGame.Instance) }, false);
                // The octree bounds cover the blocks and tiles placed below.
                state.ObjectManager.ObjectTree = new OctTree(new Vector4(0, 1024, 512, 0));
                PropertyInfo current = typeof(GameState).GetProperty("Current");
                // Current is set by reflection and put back in the finally.
                current.SetValue(null, state);
                try
                {
                    // A row of three all-sided 16-wide blocks, one under the first, and one beside
                    // the row that is open below. The sides as the tileset names them:
                    // Top = CT_DOWN, Bottom = CT_UP, Left = CT_RIGHT, Right = CT_LEFT.
                    CollisionTypes[] all = { CollisionTypes.CT_DOWN, CollisionTypes.CT_UP, CollisionTypes.CT_RIGHT, CollisionTypes.CT_LEFT };
                    // The first block has middle to its right and under below it, so it loses
                    // CT_UP and CT_LEFT and keeps DOWN and RIGHT. Middle loses both side faces.
                    // Last loses only the face toward middle. Under loses its top. Last and ledge
                    // keep the sides they turn to each other.
                    WorldObject first = Block(0, 0, all), middle = Block(16, 0, all), last = Block(32, 0, all), under = Block(0, 16, all),
                        ledge = Block(48, 0, CollisionTypes.CT_DOWN, CollisionTypes.CT_RIGHT, CollisionTypes.CT_LEFT);
                    foreach (WorldObject block in new[] { first, middle, last, under, ledge })
                        state.ObjectManager.RegisterObject(block);

                    TileLayer ground = new TileLayer("Ground", new Vector2(32, 32)), things = new TileLayer("Things", new Vector2(32, 32));
                    things.Tiles.Add(new Tile(5, new Vector2(64, 0)));
                    things.Tiles.Add(new Tile(9, new Vector2(96, 0)));
                    Tilemap map = new Tilemap();
                    map.TileLayers.Add(ground);
                    map.TileLayers.Add(things);
                    List<Tileset> tilesets = new List<Tileset> { new Tileset("Ground", null) };
                    WOTileset definitions = new WOTileset { Name = "Things" };
                    definitions.Objects.Add(new WOSerializable { ID = new List<int> { 5 }, ObjectType = WOType.WO_BLOCK });
                    definitions.Objects.Add(new WOSerializable { ID = new List<int> { 5, 6 }, ObjectType = WOType.WO_LADDER });
                    List<WOTileset> wots = new List<WOTileset> { definitions };
                    int total = 0, progress = 0;
                    string status = "";

                    // ExtractObjects takes the object layer out of the map, leaving only Ground,
                    // and returns it as a WOTileLayer.
                    List<WOTileLayer> layers = ObjectExtractor.ExtractObjects(ref map, ref tilesets, ref wots, ref total, ref progress, ref status);

                    Assert.Equal(new[] { ground }, map.TileLayers);
                    Assert.Equal("Things", Assert.Single(layers).Tilesetname);
                    // Tile 5: the later definition, a ladder; tile 9 has none.
                    Assert.Equal(6, state.ObjectManager.Objects.Count);
                    Assert.Equal(new Vector2(64, 0), Assert.Single(state.ObjectManager.Objects.OfType<ClimbableBlock>()).Position);

                    Assert.Equal(new[] { CollisionTypes.CT_DOWN, CollisionTypes.CT_RIGHT }, first.collisionTypes);
                    Assert.Equal(new[] { CollisionTypes.CT_DOWN, CollisionTypes.CT_UP }, middle.collisionTypes);
                    Assert.Equal(new[] { CollisionTypes.CT_DOWN, CollisionTypes.CT_UP, CollisionTypes.CT_LEFT }, last.collisionTypes);
                    Assert.Equal(new[] { CollisionTypes.CT_UP, CollisionTypes.CT_RIGHT, CollisionTypes.CT_LEFT }, under.collisionTypes);
                    Assert.Equal(new[] { CollisionTypes.CT_DOWN, CollisionTypes.CT_RIGHT, CollisionTypes.CT_LEFT }, ledge.collisionTypes);
                }
                finally
                {
                    current.SetValue(null, game);
                    GameState.DeleteState("RuleTestsExtraction");
                    WorldObject.WOCount = woCount;
                }
            });
        }

        /// <summary>Runs the body on the game thread and puts the save, the session and the new-entry row back.</summary>
        private void KeepingTheSave(Action body)
        {
            // The private static field behind PlaySession.Current is found by reflection, so it
            // can be restored directly.
            FieldInfo session = typeof(PlaySession).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
            fixture.On(() =>
            {
                Save save = Save.current;
                object played = session.GetValue(null);
                // The save, the session and the new-entry row are recorded on the game thread
                // before the body changes them.
                int row = GUIFactory.HighscoreNewEntryNum;
                try { body(); }
                finally
                {
                    Save.current = save;
                    session.SetValue(null, played);
                    GUIFactory.HighscoreNewEntryNum = row;
                }
            });
        }

        private static PlaySession Played(int points, int combo, int level = 1)
        {
            // The new session becomes PlaySession.Current, which the save test below relies on
            // when it writes the session.
            PlaySession session = PlaySession.NewSession();
            session.TotalPoints = points;
            session.BestCombo = combo;
            session.CurrentLevel = level;
            return session;
        }

        [Fact]
        public void TheHighScoreTableKeepsTheBestTenHighestFirst()
        {
            KeepingTheSave(() =>
            {
                Save save = Save.NewSave();
                for (int i = 1; i <= 10; i++)
                    Assert.True(save.AddScore("P" + i, Played(100 * i, i)));
                // Ten scores of 100 to 1000 fill the table, highest first.
                Assert.Equal(new[] { 1000, 900, 800, 700, 600, 500, 400, 300, 200, 100 }, save.NormalHighScore.Select(e => e.Score));

                // Equal to the tenth is not enough, whatever the combo.
                Assert.False(Played(100, 99).IsHighscore);
                // A tie with the tenth score (100) neither counts as a high score nor enters, even
                // with combo 99.
                Assert.False(save.AddScore("TIE", Played(100, 99)));
                Assert.True(Played(101, 0).IsHighscore);

                // The tenth goes; an equal score ranks by combo.
                Assert.True(save.AddScore("NEW", Played(500, 9)));
                Assert.Equal(new[] { 1000, 900, 800, 700, 600, 500, 500, 400, 300, 200 }, save.NormalHighScore.Select(e => e.Score));
                Assert.Equal(new[] { "NEW", "P5" }, save.NormalHighScore.Skip(5).Take(2).Select(e => e.Name));
                Assert.Equal(5, GUIFactory.HighscoreNewEntryNum);
            });
        }

        [Fact]
        public void ASaveReadsBackAndAShortOneKeepsThePreviousSave()
        {
            KeepingTheSave(() =>
            {
                Save save = Save.NewSave();
                save.AddScore("LOW", Played(100, 2, 0));
                save.AddScore("HIGH", Played(300, 1, 2));
                // This becomes the current session, which the save writes along with its table.
                Played(1234, 7, 3);
                MemoryStream written = new MemoryStream();
                save.Save(written);
                byte[] bytes = written.ToArray();

                PlaySession.NewSession();
                // Loading replaces Save.Current and the session with what the bytes hold.
                Assert.True(Save.Load(new MemoryStream(bytes)));
                Save loaded = Save.Current;
                Assert.NotSame(save, loaded);
                Assert.Equal((7, 1234, 3), (PlaySession.Current.BestCombo, PlaySession.Current.TotalPoints, PlaySession.Current.CurrentLevel));
                // Entries come back highest score first, each keeping its level and combo.
                Assert.Equal(new[] { ("HIGH", 2, 300, 1), ("LOW", 0, 100, 2) }, loaded.NormalHighScore.Select(e => (e.Name, e.Level, e.Score, e.Combo)));

                // A stream one byte short fails to load and leaves the previous save current.
                Assert.False(Save.Load(new MemoryStream(bytes, 0, bytes.Length - 1)));
                Assert.Same(loaded, Save.Current);
            });
        }
    }
}

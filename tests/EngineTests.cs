/*
 * Tests of the engine parts the game is built on, in the shared GameTests class so they run beside
 * the running game. Small recording subclasses of the update and draw managers write their names
 * into one static order list or keep what they drew. A 10x10 Box subclass of DeRailObject records
 * what it collides with, so each test can drive an engine part directly and check the result.
 * Tests that need the graphics device or the game's content run their body through fixture.On,
 * which executes it on the game thread; the others run on the test thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DALVEVIK.Settings;
using DeRail_2D;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Threading;
using DeRail_2D.Components.Update;
using DeRail_2D.Utils.Settings;
using DeRail_2D.Utils.UpdateTree;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using Tilesets;
using Xunit;

namespace DALVEVIK.Tests
{
    public partial class GameTests
    {

        /// <summary>
        /// Static and shared by every recording manager, so any test that reads it must clear it
        /// first; xUnit runs the tests of one class one after another, so two tests never write to
        /// it at once.
        /// </summary>
        private static readonly List<string> order = new List<string>();

        /// <summary>
        /// Update manager whose Update only appends its name to order. The priority is set after
        /// the base constructor, because that constructor takes none.
        /// </summary>
        private class RecordingUpdateManager : UpdateManager
        {
            public RecordingUpdateManager(string name, int priority) : base(DeRailGame.Instance, name) { Priority = priority; }
            public override void Update(float deltaTime) { order.Add(Name); }
        }

        /// <summary>
        /// Draw manager that records its name on Update and copies the current Subscribers into
        /// Drawn during DrawLogic. If SubscribeWhileDrawing is set, it also tries to subscribe that
        /// object in the middle of drawing and asserts that Subscribe returns false then.
        /// </summary>
        private class RecordingDrawManager : DrawManager
        {
            public readonly List<DeRailObject> Drawn = new List<DeRailObject>();
            public DeRailObject SubscribeWhileDrawing;
            public RecordingDrawManager(string name, int priority) : base(DeRailGame.Instance, name, priority) { }
            public override void Update(float deltaTime) { order.Add(Name); }
            public override void DrawLogic(float deltaTime)
            {
                foreach (DeRailObject o in Subscribers) Drawn.Add(o);
                if (SubscribeWhileDrawing != null) Assert.False(Subscribe(SubscribeWhileDrawing));
            }
        }

        /// <summary>
        /// DeRailObject with a 10x10 bounding rectangle placed at (x, y). The transformed rectangle
        /// is computed up front because the tests put boxes into trees and collide them without
        /// ever updating them. OnCollide only records the other object.
        /// </summary>
        private class Box : DeRailObject
        {
            public readonly List<DeRailObject> Hits = new List<DeRailObject>();
            public Box(int x, int y)
            {
                BoundingRectangle = new Rectangle(0, 0, 10, 10);
                Position = new Vector2(x, y);
                TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(Position);
            }
            public override void OnCollide(DeRailObject obj, Vector2 a, Vector2 b, Vector2 c, Vector2 d) { Hits.Add(obj); }
        }

        [Fact]
        public void GameStateRunsItsManagersByPriority()
        {
            // order is static, so names left by an earlier test would end up in the comparison.
            order.Clear();
            // Managers are passed in out of order, and d1 is added afterwards through
            // AddDrawManager, to check that both lists are sorted by ascending priority, including
            // late additions.
            GameState state = new GameState(DeRailGame.Instance, "ManagerOrder", new ObjectManager(DeRailGame.Instance),
                new List<UpdateManager> { new RecordingUpdateManager("u3", 3), new RecordingUpdateManager("u1", 1) },
                new List<DrawManager> { new RecordingDrawManager("d2", 2), new RecordingDrawManager("d0", 0) }, false);
            state.AddDrawManager(new RecordingDrawManager("d1", 1));

            state.UpdateLogic(0.016f);

            // One UpdateLogic call runs the update managers by priority (1, then 3), then the draw
            // managers' Update (0, 1, 2).
            Assert.Equal(new[] { "u1", "u3", "d0", "d1", "d2" }, order);
        }

        [Fact]
        public void DrawManagerDrawsSubscribersAndQueuesSubscriptionsMadeWhileDrawing()
        {
            RecordingDrawManager manager = new RecordingDrawManager("draw", 0);
            Box first = new Box(0, 0), second = new Box(20, 0);

            Assert.True(manager.Subscribe(first));
            // Subscribing the same object a second time returns false, and the first Subscribe
            // already set the object's DrawManager back-reference.
            Assert.False(manager.Subscribe(first));
            Assert.Same(manager, first.DrawManager);

            manager.SubscribeWhileDrawing = second;
            // During this Draw, DrawLogic tries to subscribe second. Drawn shows only first, so
            // the list being drawn is not changed mid-loop, yet second.DrawManager is already set.
            manager.Draw(0.016f);
            Assert.Equal(new[] { first }, manager.Drawn);
            Assert.Same(manager, second.DrawManager);

            manager.SubscribeWhileDrawing = null;
            manager.Unsubscribe(first);
            manager.Drawn.Clear();
            // first has been unsubscribed and its DrawManager cleared; the subscription queued
            // during the last draw now shows, because second is drawn.
            manager.Draw(0.016f);
            Assert.Equal(new[] { second }, manager.Drawn);
            Assert.Null(first.DrawManager);
        }

        [Fact]
        public void OctTreeFindsMovesAndCollidesObjects()
        {
            // Edges as Tilemap.GetEdges gives them: X = min Y, Y = max X, Z = max Y, W = min X.
            OctTree tree = new OctTree(new Vector4(0, 1024, 512, 0));
            RecordingDrawManager manager = new RecordingDrawManager("tree", 0);
            List<Box> boxes = new List<Box>();
            // More than twenty objects in one place split the nodes.
            for (int i = 0; i < 30; i++)
            {
                // Thirty boxes at x = 0, 10, ..., 290 and y = 10, all in the left part of the
                // 1024x512 world, so one node goes past twenty and splits.
                Box box = new Box(10 * i, 10);
                manager.Subscribe(box);
                tree.UpdateObjectPos(box);
                boxes.Add(box);
            }
            Assert.Equal(8, tree.Root.SubNodes.Count);

            // left covers box 0 at (0, 0). farRight covers x 900..1000 and y 400..500, which stays
            // empty until a box is moved there.
            Rectangle left = new Rectangle(0, 0, 100, 100), farRight = new Rectangle(900, 400, 100, 100);
            Assert.Contains(boxes[0], tree.GetObjects(ref left));
            Assert.DoesNotContain(boxes[0], tree.GetObjects(ref farRight));
            Rectangle all = new Rectangle(0, 0, 1024, 512); // holds the split root: its children answer
            Assert.Contains(boxes[29], tree.GetObjects(ref all));

            Box moved = boxes[0];
            // Position and the transformed rectangle must both be set before UpdateObjectPos,
            // which then moves the box into another node: it is found in farRight and no longer in
            // left.
            moved.Position = new Vector2(950, 450);
            moved.TransformedBoundingRectangle = moved.CalculateTransformedBoundingRectangle(moved.Position);
            tree.UpdateObjectPos(moved);
            Assert.Contains(moved, tree.GetObjects(ref farRight));
            Assert.DoesNotContain(moved, tree.GetObjects(ref left));

            // boxes[2] moves onto boxes[3]: both are told, once.
            Box mover = boxes[2];
            // boxes[2] spans x 20..30 and boxes[3] spans x 30..40. Moving to x = 25 gives a
            // newRect of 25..35, which overlaps boxes[3] by five pixels. The asserts expect
            // exactly one OnCollide on each side.
            Vector2 newPos = new Vector2(25, 10), velocity = new Vector2(5, 0);
            Rectangle oldRect = mover.TransformedBoundingRectangle, newRect = mover.CalculateTransformedBoundingRectangle(newPos);
            tree.CollisionCheck(mover, ref newPos, ref velocity, ref oldRect, ref newRect);
            Assert.Equal(new DeRailObject[] { boxes[3] }, mover.Hits);
            Assert.Equal(new DeRailObject[] { mover }, boxes[3].Hits);
        }

        /// <summary>
        /// Particle system with a ring of four slots and particles that live one second, used to
        /// check the ring arithmetic through Live.
        /// </summary>
        private class Sparks : ParticleSystem
        {
            protected override void InitializeSettings(ParticleSettings settings)
            {
                settings.MaxParticles = 4;
                settings.Duration = System.TimeSpan.FromSeconds(1);
                settings.TextureName = "Shaders\\Resources\\YellowSparkle";
            }

            /// <summary>Particles alive: the ring from the first active to the first free one.</summary>
            public int Live
            {
                get
                {
                    // Reads the two private ring indices by reflection; Field searches base
                    // classes until it finds the field.
                    int active = GameFixture.Field<int>(this, "firstActiveParticle"), free = GameFixture.Field<int>(this, "firstFreeParticle");
                    // Adding 4 before the modulo keeps the count from going negative when free has
                    // wrapped below active. For example, active 3 and free 1 give (1 - 3 + 4) % 4
                    // = 2.
                    return (free - active + 4) % 4;
                }
            }
        }

        [Fact]
        public void ParticleSystemAddsAgesAndClearsParticles()
        {
            fixture.On(() =>
            {
                Sparks sparks = new Sparks();
                // Five adds into four slots: the count stops at three however many are added.
                for (int i = 0; i < 5; i++)
                    sparks.AddParticle(new Vector2(100, 100), Vector2.Zero);
                Assert.Equal(3, sparks.Live); // a ring of four holds three

                // Draw, then Update by 0.5 s, leaves the particles at half their one-second
                // Duration. The further 0.6 s takes them to 1.1 s, so all of them retire.
                sparks.Draw(0.5f);
                sparks.Update(0.5f);
                Assert.Equal(3, sparks.Live);
                sparks.Update(0.6f);
                Assert.Equal(0, sparks.Live); // older than their duration

                sparks.AddParticle(Vector2.Zero, Vector2.Zero);
                Assert.Equal(0, sparks.Live); // retired ones wait three draws before reuse

                // ClearParticles resets the ring, including retired slots waiting for reuse, so
                // the next add is live at once.
                sparks.ClearParticles();
                sparks.AddParticle(Vector2.Zero, Vector2.Zero);
                Assert.Equal(1, sparks.Live);
            });
        }

        [Fact]
        public void WorkManagerRunsWorkAndItsWorkersStop()
        {
            ManualResetEventSlim ran = new ManualResetEventSlim();
            // The work item only sets the event; the test waits up to five seconds for a worker to
            // run it.
            WorkManager.NewTask(new WorkItem(ran.Set), false);
            Assert.True(ran.Wait(5000));

            WorkerThread worker = new WorkerThread(WorkManager.Instance);
            // The assert right after it expects Stopped to be true as soon as Stop returns.
            worker.Stop();
            Assert.True(worker.Stopped);
            // Each worker takes the core with the fewest workers.
            Dictionary<int, int> cores = (Dictionary<int, int>)typeof(WorkerThread).GetProperty("CoreThreads", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // CoreThreads maps a core to its number of workers. The test expects more workers in
            // total than HardwareThreads, and no two cores differing by more than one; the counts
            // go into the failure message.
            Assert.True(cores.Values.Sum() > WorkManager.Instance.HardwareThreads && cores.Values.Max() - cores.Values.Min() <= 1, string.Join(",", cores.Values));
        }

        [Fact]
        public void TreeNodesHandOnObjectsAtTheirEdgesAndLookAroundOnAllSides()
        {
            RecordingDrawManager manager = new RecordingDrawManager("edges", 0);
            OctTree tree = new OctTree(new Vector4(0, 1024, 512, 0));
            // Makes a box, subscribes it and inserts it into the tree, then returns it.
            System.Func<int, int, Box> add = (x, y) => { Box box = new Box(x, y); manager.Subscribe(box); tree.UpdateObjectPos(box); return box; };

            // The root splits while it holds a box whose position lies left of it.
            Box edge = add(-5, 10);
            for (int i = 0; i < 20; i++)
                add(20 + 10 * i, 10);
            Rectangle left = new Rectangle(0, 0, 20, 20);
            // After the split, the box is still found in the leftmost area, so the split passed it
            // on to a child and did not drop it.
            Assert.Contains(edge, tree.GetObjects(ref left));

            // A radius of two and a half node widths reaches the node itself and its right neighbour.
            TreeNode node = tree.Root.SubNodes[5];
            List<TreeNode> around = node.GetInRadius(node.Center, node.Dimensions.X * 2.5f);
            // GetInRadius includes the node itself, not only the nodes around it.
            Assert.Contains(node, around);
            Assert.Contains(tree.Root.SubNodes[6], around);
        }

        /// <summary>A box that stays where it is when updated.</summary>
        private class StillBox : Box
        {
            public StillBox() : base(0, 0) { }
            public override void UpdateLogic(float deltaTime) { }
        }

        [Fact]
        public void TheUpdateTreeFinishesItsBatchAndRemovesWhatItHolds()
        {
            // Update tree with arguments 1000f, ObjectNumberMode and 20. One update over one
            // object must finish within the call and leave Updating false.
            UpdateTree tree = new UpdateTree(1000f, UpdateTreeMode.ObjectNumberMode, 20);
            StillBox box = new StillBox();
            tree.AddObject(box);
            tree.Update(0.016f);
            Assert.False(tree.Updating);
            Assert.Equal(1, tree.NumberOfObjects);
            // RemoveObject brings the count back to zero.
            tree.RemoveObject(box);
            Assert.Equal(0, tree.NumberOfObjects);
        }

        [Fact]
        public void AnObjectThatSinksIntoADownRightSlopeSlidesOnDownIt()
        {
            fixture.On(() =>
            {
                // The slope runs from the block's top-right corner (64, 0) down to (0, 32).
                Box ball = new Box(32, 40) { BoundingSphere = new BoundingSphere(Vector3.Zero, 8) };
                ball.collisionTypes.AddRange(new[] { CollisionTypes.CT_UP, CollisionTypes.CT_LEFT });
                Box slope = new Box(0, 0);
                slope.collisionTypes.AddRange(new[] { CollisionTypes.CT_WORLD, CollisionTypes.CT_TRIDOWNRIGHT });
                // The ball starts at (32, 40) and moves left and down at (-10, 5). Old and new
                // bounds are the same rectangle, and the block's rectangle spans 0..64.
                Vector2 position = ball.Position, velocity = new Vector2(-10, 5);
                Rectangle bounds = ball.TransformedBoundingRectangle;
                ball.Collide(slope, ref position, ref velocity, bounds, ref bounds, new Rectangle(0, 0, 64, 64));
                // The ball must be pushed up (Y below 40) and keep moving left and down, so it
                // slides along the slope instead of stopping.
                Assert.True(position.Y < 40 && velocity.X < 0 && velocity.Y > 0, position + " " + velocity);
            });
        }

        [Fact]
        public void AManagerWithoutATreeTakesObjectsAndALoadedIdIsNotHandedOutAgain()
        {
            fixture.On(() =>
            {
                ObjectManager objects = new ObjectManager(DeRailGame.Instance);
                Box box = new Box(0, 0);
                // RegisterObject sets the object's back-reference even without a tree, and Flush
                // leaves Objects empty.
                objects.RegisterObject(box);
                Assert.Same(objects, box.ObjectManager);
                objects.Flush();
                Assert.Empty(objects.Objects);

                // Assigning an OID above the next one to be handed out moves the counter past it,
                // so a new Box gets a larger id.
                int loaded = DeRailObject.NextOID + 1;
                box.AssignOID(loaded);
                Assert.True(new Box(0, 0).OID > loaded);
            });
        }

        [Fact]
        public void ASettingsFileThatStartsWithAnIndentedLineStillFillsTheObject()
        {
            string file = Path.GetTempFileName();
            // The first line is indented by two spaces, and both values must still be read. The
            // file is deleted before the asserts run, so a failing assert does not leave it
            // behind.
            File.WriteAllLines(file, new[] { "  Damage = 4", "SpawnDelay = 2.5" });
            EnemySettings settings = (EnemySettings)ObjectAnalyzer.FillObjectWithSettings(typeof(EnemySettings), file);
            File.Delete(file);
            Assert.Equal(4f, settings.Damage);
            Assert.Equal(2.5f, settings.SpawnDelay);
        }

        [Fact]
        public void TilesAddedAfterTheTreeSplitAreFoundAndNegativeCellsSnapDown()
        {
            Tileset tiles = new Tileset("Tiles", null);
            // 256x256 tile tree with arguments 4 and 64. Five tiles at x 0..80, y 20 go in first;
            // the tile at (200, 200) comes in a second InsertRange, after the tree has been built.
            TileTree tree = new TileTree(new Rectangle(0, 0, 256, 256), 4, 64);
            tree.InsertRange(Enumerable.Range(0, 5).Select(i => new Tile(0, new Vector2(20 * i, 20)) { Tileset = tiles }).ToList());
            Tile late = new Tile(0, new Vector2(200, 200)) { Tileset = tiles };
            tree.InsertRange(new List<Tile> { late });
            Rectangle corner = new Rectangle(190, 190, 20, 20);
            List<Tile> found = new List<Tile>();
            tree.GetTiles(ref corner, ref found);
            Assert.Contains(late, found);

            // This part runs on the game thread because it makes a Texture2D from the graphics
            // device.
            fixture.On(() =>
            {
                Tilemap map = new Tilemap();
                map.TileLayers.Add(new TileLayer("Tiles", new Vector2(16, 16)));
                // Places tile 3 at (-16, 5) on a 16x16 grid. Y 5 snaps down to 0 and x -16 stays
                // at -16; the setTiles position (-32, -16) is already on the grid.
                map.setTile(0, 3, new Vector2(-16, 5));
                map.setTiles(0, new List<int> { 0 }, new Vector2(-32, -16), new Tileset("Tiles", new Texture2D(DeRailGame.Instance.GraphicsDevice, 32, 32)));
                Assert.Equal(new[] { new Vector2(-16, 0), new Vector2(-32, -16) }, map.TileLayers[0].Tiles.Select(t => t.Position));
            });
        }

        [Fact]
        public void ASpriteAtTheViewEdgeAndAPreviewDrawOnlyTheirFrameWhereAsked()
        {
            // Renders into an 8x8 target on the game thread and hands the pixels back for checking
            // on the test thread.
            Color[] pixels = fixture.On(() =>
            {
                GraphicsDevice device = DeRailGame.Instance.GraphicsDevice;
                // Two 4x2 frames side by side, red then green, anchored at (2, 1).
                Texture2D sheet = new Texture2D(device, 8, 2);
                // i % 8 is the column, so columns 0..3 are red and columns 4..7 are lime in both
                // rows.
                sheet.SetData(Enumerable.Range(0, 16).Select(i => i % 8 < 4 ? Color.Red : Color.Lime).ToArray());
                Sprite sprite = new Sprite { Texture = sheet, SpriteSize = new Vector2(4, 2), Offset = new Vector2(2, 1) };
                sprite.AddAnimation(new SpriteAnimation { Name = "Idle" });
                RenderTarget2D target = new RenderTarget2D(device, 8, 8);
                SpriteBatch batch = new SpriteBatch(device);
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                // Opaque blending and point sampling keep every drawn pixel at the exact texture
                // colour, so Color equality can be used.
                batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null);
                sprite.Draw(new Vector2(1, 1), "Idle", false, 0, new Rectangle(0, 0, 8, 8), batch); // one column inside the left edge
                sprite.DrawPreview("Idle", new Rectangle(4, 4, 4, 4), batch);
                batch.End();
                device.SetRenderTarget(null);
                Color[] data = new Color[64];
                target.GetData(data);
                return data;
            });
            // No lime pixel appears anywhere, so both draws used only the first frame.
            Assert.DoesNotContain(Color.Lime, pixels);
            // Position (1, 1) minus offset (2, 1) puts the 4x2 frame at x -1..2, y 0..1. Clipped
            // at the left edge, pixels 0..2 of row 0 are red and pixel 3 stays clear.
            Assert.Equal(new[] { Color.Red, Color.Red, Color.Red, Color.Transparent }, pixels.Take(4));
            Assert.Equal(Color.Red, pixels[5 * 8 + 4]); // the preview, centred in its target
            // Row 1, column 4 is outside both draws: the sprite stops at column 2, and the
            // preview's 4x2 frame, centred in a 4x4 target, covers rows 5..6.
            Assert.Equal(Color.Transparent, pixels[1 * 8 + 4]);
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using DeRail_2D;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Threading;
using DeRail_2D.Components.Update;
using Microsoft.Xna.Framework;
using Xunit;

namespace DALVEVIK.Tests
{
    public partial class GameTests
    {

        private static readonly List<string> order = new List<string>();

        private class RecordingUpdateManager : UpdateManager
        {
            public RecordingUpdateManager(string name, int priority) : base(DeRailGame.Instance, name) { Priority = priority; }
            public override void Update(float deltaTime) { order.Add(Name); }
        }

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
            order.Clear();
            GameState state = new GameState(DeRailGame.Instance, "ManagerOrder", new ObjectManager(DeRailGame.Instance),
                new List<UpdateManager> { new RecordingUpdateManager("u3", 3), new RecordingUpdateManager("u1", 1) },
                new List<DrawManager> { new RecordingDrawManager("d2", 2), new RecordingDrawManager("d0", 0) }, false);
            state.AddDrawManager(new RecordingDrawManager("d1", 1));

            state.UpdateLogic(0.016f);

            Assert.Equal(new[] { "u1", "u3", "d0", "d1", "d2" }, order);
        }

        [Fact]
        public void DrawManagerDrawsSubscribersAndQueuesSubscriptionsMadeWhileDrawing()
        {
            RecordingDrawManager manager = new RecordingDrawManager("draw", 0);
            Box first = new Box(0, 0), second = new Box(20, 0);

            Assert.True(manager.Subscribe(first));
            Assert.False(manager.Subscribe(first));
            Assert.Same(manager, first.DrawManager);

            manager.SubscribeWhileDrawing = second;
            manager.Draw(0.016f);
            Assert.Equal(new[] { first }, manager.Drawn);
            Assert.Same(manager, second.DrawManager);

            manager.SubscribeWhileDrawing = null;
            manager.Unsubscribe(first);
            manager.Drawn.Clear();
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
                Box box = new Box(10 * i, 10);
                manager.Subscribe(box);
                tree.UpdateObjectPos(box);
                boxes.Add(box);
            }
            Assert.Equal(8, tree.Root.SubNodes.Count);

            Rectangle left = new Rectangle(0, 0, 100, 100), farRight = new Rectangle(900, 400, 100, 100);
            Assert.Contains(boxes[0], tree.GetObjects(ref left));
            Assert.DoesNotContain(boxes[0], tree.GetObjects(ref farRight));

            Box moved = boxes[0];
            moved.Position = new Vector2(950, 450);
            moved.TransformedBoundingRectangle = moved.CalculateTransformedBoundingRectangle(moved.Position);
            tree.UpdateObjectPos(moved);
            Assert.Contains(moved, tree.GetObjects(ref farRight));
            Assert.DoesNotContain(moved, tree.GetObjects(ref left));

            // boxes[2] moves onto boxes[3]: both are told, once.
            Box mover = boxes[2];
            Vector2 newPos = new Vector2(25, 10), velocity = new Vector2(5, 0);
            Rectangle oldRect = mover.TransformedBoundingRectangle, newRect = mover.CalculateTransformedBoundingRectangle(newPos);
            tree.CollisionCheck(mover, ref newPos, ref velocity, ref oldRect, ref newRect);
            Assert.Equal(new DeRailObject[] { boxes[3] }, mover.Hits);
            Assert.Equal(new DeRailObject[] { mover }, boxes[3].Hits);
        }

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
                    int active = GameFixture.Field<int>(this, "firstActiveParticle"), free = GameFixture.Field<int>(this, "firstFreeParticle");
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
                for (int i = 0; i < 5; i++)
                    sparks.AddParticle(new Vector2(100, 100), Vector2.Zero);
                Assert.Equal(3, sparks.Live); // a ring of four holds three

                sparks.Draw(0.5f);
                sparks.Update(0.5f);
                Assert.Equal(3, sparks.Live);
                sparks.Update(0.6f);
                Assert.Equal(0, sparks.Live); // older than their duration

                sparks.AddParticle(Vector2.Zero, Vector2.Zero);
                Assert.Equal(0, sparks.Live); // retired ones wait three draws before reuse

                sparks.ClearParticles();
                sparks.AddParticle(Vector2.Zero, Vector2.Zero);
                Assert.Equal(1, sparks.Live);
            });
        }

        [Fact]
        public void WorkManagerRunsWorkAndItsWorkersStop()
        {
            ManualResetEventSlim ran = new ManualResetEventSlim();
            WorkManager.NewTask(new WorkItem(ran.Set), false);
            Assert.True(ran.Wait(5000));

            WorkerThread worker = new WorkerThread(WorkManager.Instance);
            worker.Stop();
            Assert.True(worker.Stopped);
        }
    }
}

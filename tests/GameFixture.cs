using System;
using System.Collections.Concurrent;
using System.Threading;
using DeRail_2D;
using Microsoft.Xna.Framework;
using Xunit;

namespace DALVEVIK.Tests
{
    /// <summary>
    /// The game under test, run by its own thread as the program runs it; test code is handed to
    /// that thread and run between its updates.
    /// </summary>
    public class TestGame : DeRailGame
    {
        public readonly ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();
        public volatile int Updates;

        public TestGame() : base(false, false)
        {
            new DeRail_2D.Components.Sound.SoundManager(this, "Xbox\\DALVEVIK", "Xbox\\Sound Bank", "Xbox\\Wave Bank");
        }

        protected override void Update(GameTime gameTime)
        {
            Action action;
            while (Actions.TryDequeue(out action))
                action();
            base.Update(gameTime);
            Updates++;
        }
    }

    public class GameFixture : IDisposable
    {
        public TestGame Game { get; private set; }
        private readonly Thread thread;
        private Exception failure;

        /// <summary>
        /// The storage stand-in keeps the saves of a test run here.
        /// </summary>
        public static readonly string StorageFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dalvevik-tests-" + Environment.ProcessId);

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", StorageFolder);
            ManualResetEventSlim started = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                try
                {
                    Game = new TestGame();
                    Game.Actions.Enqueue(started.Set);
                    Game.Run();
                }
                catch (Exception e) { failure = e; started.Set(); }
            });
            thread.IsBackground = true;
            thread.Start();
            started.Wait(TimeSpan.FromSeconds(60));
            if (failure != null) throw failure;
        }

        /// <summary>
        /// Runs the action on the game thread before the next update and waits for it.
        /// </summary>
        public T On<T>(Func<T> action)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            Game.Actions.Enqueue(() => { try { result = action(); } catch (Exception e) { error = e; } done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game thread did not answer");
            if (error != null) throw new Exception("on the game thread", error);
            return result;
        }

        public void On(Action action)
        {
            On(() => { action(); return 0; });
        }

        /// <summary>
        /// Waits for the game to run the given number of updates.
        /// </summary>
        public void Seconds(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Frames(2);
        }

        public void Frames(int count)
        {
            int until = Game.Updates + count;
            DateTime end = DateTime.Now.AddSeconds(120);
            while (Game.Updates < until && DateTime.Now < end)
                Thread.Sleep(5);
            Assert.True(Game.Updates >= until, "the game stopped updating");
        }

        public void Dispose()
        {
            Game.Actions.Enqueue(Game.Exit);
            thread.Join(TimeSpan.FromSeconds(30));
            try { System.IO.Directory.Delete(StorageFolder, true); } catch (System.IO.IOException) { }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}

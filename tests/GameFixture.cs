using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Sound;
using DeRailGUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace DALVEVIK.Tests
{
    /// <summary>
    /// The game under test: the real Demo, run by its own thread as Program.Main runs it. Test code
    /// is handed to that thread and run between its updates; what the screen shows from frame to
    /// frame is written down.
    /// </summary>
    public class TestGame : Demo
    {
        public readonly ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();
        public volatile int Updates;
        public readonly List<string> Timeline = new List<string>();
        /// <summary>
        /// Every cue that has played since a test last cleared it.
        /// </summary>
        public readonly HashSet<string> Heard = new HashSet<string>();

        protected override void Update(GameTime gameTime)
        {
            Action action;
            while (Actions.TryDequeue(out action))
                action();
            base.Update(gameTime);
            Record();
            Updates++;
        }

        /// <summary>
        /// Notes the state, the GUI, the intro's stage (the animation it draws) and whether Intro_1
        /// plays.
        /// </summary>
        private void Record()
        {
            string stage = "";
            if (GameState.Current is DALVEVIK.GameStates.Intro)
            {
                Func<string, bool> flag = name => GameFixture.Field<bool>(GameState.Current, name);
                if (flag("introStarted") && !flag("Done"))
                    stage = flag("SecondStage") ? "2" : "1";
            }
            string entry = (GameState.Current == null ? "" : GameState.Current.Name) + "|" + (GUI.Current == null ? "" : GUI.Current.Name)
                + "|" + stage + "|" + (SoundManager.IsPlaying("Intro_1", null, false) ? "Intro_1" : "")
                + "|" + (GameState.Current != null && !GameState.Current.DoneLoading ? "loading" : "");
            lock (Timeline)
                if (Timeline.Count == 0 || Timeline[Timeline.Count - 1] != entry)
                    Timeline.Add(entry);

            foreach (string cue in PlayingByName().Keys)
                Heard.Add(cue);
        }

        /// <summary>
        /// The sounds SoundManager plays, by cue name.
        /// </summary>
        public static Dictionary<string, List<DeRailSound>> PlayingByName()
        {
            object sounds = typeof(SoundManager).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return GameFixture.Field<Dictionary<string, List<DeRailSound>>>(sounds, "PlayingByName");
        }

        public void ExitGame()
        {
            OnExiting(this, EventArgs.Empty);
        }
    }

    public class GameFixture : IDisposable
    {
        /// <summary>
        /// The storage stand-in keeps the saves of a test run here.
        /// </summary>
        public static readonly string StorageFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dalvevik-tests-" + Environment.ProcessId);

        public TestGame Game { get; private set; }
        private readonly Thread thread;
        private Exception failure;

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
            Until(() => DeRailGUI.GUI.Current != null); // the intro is over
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

        public void Seconds(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Frames(2);
        }

        /// <summary>
        /// Waits for the game to run the given number of updates.
        /// </summary>
        public void Frames(int count)
        {
            int until = Game.Updates + count;
            DateTime end = DateTime.Now.AddSeconds(120);
            while (Game.Updates < until && DateTime.Now < end)
                Thread.Sleep(5);
            Assert.True(Game.Updates >= until, "the game stopped updating");
        }

        /// <summary>
        /// Waits, up to the given seconds, for the condition to hold on the game thread.
        /// </summary>
        public void Until(Func<bool> condition, double seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!On(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Presses and releases pad buttons, held for a few frames as a player would.
        /// </summary>
        public void Tap(Buttons buttons)
        {
            VirtualGamePad.Press(buttons);
            Frames(4);
            VirtualGamePad.Release(buttons);
            Frames(4);
        }

        /// <summary>
        /// Reads a private field of a game object, declared in its class or a base class.
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            Type type = target.GetType();
            while (type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
                type = type.BaseType;
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Waits for the game's Run to return, as it does when the game exits.
        /// </summary>
        public bool WaitForExit(double seconds)
        {
            return thread.Join(TimeSpan.FromSeconds(seconds));
        }

        public string Gui
        {
            get { return On(() => GUI.Current == null ? null : GUI.Current.Name); }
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

    /// <summary>
    /// Tests of the running game, in the order RunOrder gives (then by name): start-up first,
    /// leaving the game last.
    /// </summary>
    [Collection("Game")]
    [TestCaseOrderer("DALVEVIK.Tests.RunOrderer", "DALVEVIK.Tests")]
    public partial class GameTests
    {
        private readonly GameFixture fixture;
        public GameTests(GameFixture fixture) { this.fixture = fixture; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RunOrderAttribute : Attribute
    {
        public int Order { get; private set; }
        public RunOrderAttribute(int order) { Order = order; }
    }

    public class RunOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.GetCustomAttributes(typeof(RunOrderAttribute).AssemblyQualifiedName)
                    .Select(a => (int)a.GetConstructorArguments().First()).FirstOrDefault())
                .ThenBy(t => t.TestMethod.Method.Name);
        }
    }
}

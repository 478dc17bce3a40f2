/*
 * Gathers timing figures for the game loop in static state shared by the whole program.
 * UpdateStart and UpdateEnd bracket each update, and DrawStart and DrawEnd bracket each draw. Each
 * end call folds the bracketed time, in milliseconds, into a running average. UpdateEnd also
 * counts updates and draws over windows of just over one second to produce UPS and FPS.
 */
using Microsoft.Xna.Framework;

using System.Diagnostics;

namespace DeRail_2D.Components
{
    /// <summary>
    /// FPS UPS Logging
    /// </summary>
    public class PerformanceTracker
    {
        public static Stopwatch UpdateWatch = new Stopwatch();
        public static Stopwatch DrawWatch = new Stopwatch();
        public static Stopwatch CollisionWatch = new Stopwatch();
        public static Stopwatch NodeUpdateWatch = new Stopwatch();
        public static Stopwatch DebugWatch = new Stopwatch();

        public static int CollisionChecks = 0;
        public static float CollisionCheck = 0;
        public static int NodeUpdates = 0;
        public static float NodeUpdate = 0;
        public static int DrawnParticles = 0;
        public static int ParticleDrawCalls = 0;
        public static int FailedNodeBirths = 0;

        public static float DebugTime = 0;
        public static float DebugTotalTime = 0;

        public static int FPS { get; protected set; }
        public static int UPS { get; protected set; }
        public static uint CurrentFrame { get; protected set; }
        public static float DeltaTime { get; protected set; }
        public static float AverageUpdate { get; protected set; }
        public static float AverageDraw { get; protected set; }

        private static double Time;
        private static int Updates;
        private static int Draws;

        /// <summary>
        /// Must run before UpdateEnd in each update, since it restarts the watch that UpdateEnd
        /// reads.
        /// </summary>
        public static void UpdateStart(GameTime gameTime)
        {
            DeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateWatch.Reset();
            UpdateWatch.Start();
        }

        public static void UpdateEnd(float deltaTime)
        {
            UpdateWatch.Stop();

            // Moves the average halfway toward the latest time: with 4 ms before and 2 ms now,
            // AverageUpdate becomes 3 ms.
            AverageUpdate = MathHelper.Lerp(AverageUpdate, 1000.0f * ((float)UpdateWatch.ElapsedTicks / Stopwatch.Frequency), 0.5f);

            Time += deltaTime;
            if (Time > 1)
            {
                FPS = Draws;
                UPS = Updates;
                Draws = 0;
                Updates = 0;
                Time = 0.0;
            }
            // Counted after the reset, so each new window starts with one update.
            Updates++;
        }

        public static void DrawStart()
        {
            DrawWatch.Reset();
            DrawWatch.Start();
        }

        public static void DrawEnd()
        {
            // Measures from DrawStart to now, because the watch is not stopped here, and uses the
            // same halfway averaging as updates.
            AverageDraw = MathHelper.Lerp(AverageDraw, 1000.0f * ((float)DrawWatch.ElapsedTicks / Stopwatch.Frequency), 0.5f);
            Draws++;

            CurrentFrame++;
        }
    }
}

/*
 * Tests SoundManager's cue lifetimes: a one-shot cue stops once its wave ends, looped cues restart
 * for each owner until stopped, and paused cues resume only for the object that paused them. Each
 * test uses plain objects as owner and pauser keys, runs SoundManager calls through fixture.On,
 * and lets 0.6 s pass with fixture.Seconds before checking state. That is three times the 0.2 s
 * wave.
 */
using System.Linq;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace DALVEVIK.Tests
{
    /// <summary>
    /// SoundManager through the game's XACT files; every cue there is a 0.2 s silent wave.
    /// </summary>
    public partial class GameTests
    {

        [Fact]
        public void ACuePlaysOnceAndEnds()
        {
            object owner = new object();
            Assert.True(fixture.On(() => SoundManager.PlayCue("Break_1", owner)));
            Assert.True(fixture.On(() => SoundManager.IsPlaying("Break_1", owner, true)));
            // At three wave lengths, a non-looping cue must already have finished.
            fixture.Seconds(0.6);
            Assert.False(fixture.On(() => SoundManager.IsPlaying("Break_1", owner, true)));
        }

        [Fact]
        public void ALoopedCueRestartsUntilItsOwnerStopsIt()
        {
            object owner = new object(), other = new object();
            fixture.On(() => { SoundManager.PlayCue("Hug_Spawn", owner, true); SoundManager.PlayCue("Hug_Spawn", other, true); });
            // Captured before any restart, so its disposal can be checked after the loop comes
            // round.
            Cue first = fixture.On(() => TestGame.PlayingByName()["Hug_Spawn"].First(s => s.Owner == owner).Cue);
            fixture.Seconds(0.6);
            // Both loops still count after three wave lengths, so each has restarted rather than
            // ended.
            Assert.Equal(2, fixture.On(() => SoundManager.NumberPlaying("Hug_Spawn")));
            Assert.True(first.IsDisposed); // the cue that ended was let go when the loop restarted

            // Stopping by owner leaves the other owner's loop of the same cue running, as the
            // later count of one confirms.
            fixture.On(() => SoundManager.StopMine(owner, AudioStopOptions.Immediate));
            fixture.Seconds(0.6);
            Assert.False(fixture.On(() => SoundManager.IsPlaying("Hug_Spawn", owner, true)));
            Assert.Equal(1, fixture.On(() => SoundManager.NumberPlaying("Hug_Spawn", other, true)));

            // Stopping by name and owner with AsAuthored still ends the last loop, leaving no copy
            // of this cue.
            fixture.On(() => SoundManager.StopCue("Hug_Spawn", other, AudioStopOptions.AsAuthored, true));
            fixture.Seconds(0.6);
            Assert.Equal(0, fixture.On(() => SoundManager.NumberPlaying("Hug_Spawn")));
        }

        [Fact]
        public void PausedCuesWaitForTheirPauserToResume()
        {
            object owner = new object(), pauser = new object();
            fixture.On(() => { SoundManager.PlayCue("Forecast", owner); SoundManager.PauseAllPlaying(pauser); });
            fixture.Seconds(0.6);
            // Still playing after 0.6 s because the paused cue's 0.2 s wave has not advanced.
            Assert.True(fixture.On(() => SoundManager.IsPlaying("Forecast", owner, true)));

            // A different object resuming does not unpause cues paused by pauser.
            fixture.On(() => SoundManager.ResumeAllPaused(new object()));
            fixture.Seconds(0.6);
            Assert.True(fixture.On(() => SoundManager.IsPlaying("Forecast", owner, true)));

            // Once its own pauser resumes, the 0.2 s wave plays out well within the next 0.6 s.
            fixture.On(() => SoundManager.ResumeAllPaused(pauser));
            fixture.Seconds(0.6);
            Assert.False(fixture.On(() => SoundManager.IsPlaying("Forecast", owner, true)));
        }
    }
}

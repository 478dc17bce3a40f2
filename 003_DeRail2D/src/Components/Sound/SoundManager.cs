/*
 * Plays XACT cues through one shared instance and tracks every started cue three ways: a flat
 * list, lists grouped by cue name, and lists grouped by owner object. The static methods forward
 * to that instance and return false, return 0, or do nothing when none exists. Update runs as a
 * game component each frame: it restarts stopped looped cues, drops finished ones from all three
 * collections, disposes their cues, and returns the DeRailSound wrappers to a pool. Stop and pause
 * only change cue state; entries leave the collections on a later Update once their cues report
 * stopped.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace DeRail_2D.Components.Sound
{
    /// <summary>
    /// Manages sound
    /// </summary>
    public class SoundManager : GameComponent
    {
        #region STATIC
        /// <summary>
        /// Set by each constructor, so the most recently constructed manager receives all static
        /// calls.
        /// </summary>
        private static SoundManager Instance;
        #endregion

        #region ATTRIBUTES
        private AudioEngine AudioEngine;
        private WaveBank WaveBank;
        private SoundBank SoundBank;
        /// <summary>
        /// Scratch fields reused by pPlayCue; they carry no meaning outside that call.
        /// </summary>
        private Cue TempCue;
        private DeRailSound TempSound;

        private List<DeRailSound> Playing = new List<DeRailSound>();
        /// <summary>
        /// Each sound in Playing is also in PlayingByName under its Name and in PlayingByOwner
        /// under its Owner. Update deletes lists that become empty, so a present key means at least
        /// one tracked sound.
        /// </summary>
        private Dictionary<String, List<DeRailSound>> PlayingByName = new Dictionary<String, List<DeRailSound>>();
        private Dictionary<Object, List<DeRailSound>> PlayingByOwner = new Dictionary<Object, List<DeRailSound>>();
        /// <summary>
        /// Finished sounds are collected here during the indexed scan and removed afterwards, so
        /// Playing is not modified while it is being walked.
        /// </summary>
        private List<DeRailSound> RemoveQueue = new List<DeRailSound>();
        #endregion

        public SoundManager(Game game, String audioengine, String soundbank, String wavebank) : base(game)
        {
            // File names are resolved under Content\Sound with the .xgs, .xsb and .xwb extensions.
            // The sound and wave banks both need the engine created first.
            AudioEngine = new AudioEngine(@"Content\Sound\" + audioengine + ".xgs");
            SoundBank = new SoundBank(AudioEngine, @"Content\Sound\" + soundbank + ".xsb");
            WaveBank = new WaveBank(AudioEngine, @"Content\Sound\" + wavebank + ".xwb");

            SoundManager.Instance = this;
            // Registering as a game component is what makes Update run each frame.
            game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            // The scan is skipped when nothing is tracked, but the audio engine is still updated
            // below.
            if (Playing.Count > 0)
            {
                //Check for stops
                for (int i = 0; i < Playing.Count; i++)
                {
                    if (Playing[i].Cue.IsStopped)
                    {
                        if (Playing[i].Looped)
                        {
                            // A stopped cue cannot be played again, so looping takes a new cue
                            // from the sound bank; the stopped one is disposed.
                            Playing[i].Cue.Dispose();
                            Playing[i].Cue = SoundBank.GetCue(Playing[i].Name);
                            Playing[i].Cue.Play();
                        }
                        else
                        {
                            RemoveQueue.Add(Playing[i]);
                        }
                    }
                }

                //Remove dead sounds
                for (int i = 0; i < RemoveQueue.Count; i++)
                {
                    // All three collections must be updated together, or later name or owner
                    // lookups would find disposed sounds.
                    Playing.Remove(RemoveQueue[i]);
                    //Getting these synched will be a pain
                    PlayingByName[RemoveQueue[i].Name].Remove(RemoveQueue[i]);
                    //If we got the last one...
                    if (PlayingByName[RemoveQueue[i].Name].Count == 0)
                    {
                        PlayingByName.Remove(RemoveQueue[i].Name);
                    }
                    //Repeat...
                    PlayingByOwner[RemoveQueue[i].Owner].Remove(RemoveQueue[i]);
                    if (PlayingByOwner[RemoveQueue[i].Owner].Count == 0)
                    {
                        PlayingByOwner.Remove(RemoveQueue[i].Owner);
                    }
                    //Cue's need to be disposed.
                    RemoveQueue[i].Cue.Dispose();

                    //Put back in pool
                    DeRailSound.ReturnToPool(RemoveQueue[i]);
                }
                RemoveQueue.Clear();
            }

            AudioEngine.Update();
        }

        #region Class Methods
        /// <summary>
        /// Creates a throwaway cue just to test the name and disposes it at once; the answer is
        /// whether GetCue gave a non-null cue.
        /// </summary>
        protected bool pExists(String name)
        {
            using (Cue cue = SoundBank.GetCue(name))
                return cue != null;
        }

        /// <summary>
        /// The cue starts before it is tracked. Because owner becomes a dictionary key, it must not
        /// be null. Returns false only when GetCue gives null.
        /// </summary>
        protected bool pPlayCue(String name, Object owner, bool looped, bool pausable)
        {
            TempCue = SoundBank.GetCue(name);
            if (TempCue != null)
            {
                TempCue.Play();
                TempSound = DeRailSound.GetSound(TempCue, owner, looped, pausable);
                if (!PlayingByName.ContainsKey(name))
                {
                    PlayingByName.Add(name, new List<DeRailSound>(10));
                }
                if (!PlayingByOwner.ContainsKey(owner))
                {
                    PlayingByOwner.Add(owner, new List<DeRailSound>());
                }

                Playing.Add(TempSound);
                PlayingByName[name].Add(TempSound);
                PlayingByOwner[owner].Add(TempSound);

                return true;
            }

            return false;
        }

        /// <summary>
        /// With needstoown, owners are matched by reference. Without it, any tracked sound of that
        /// name counts, including paused ones and stopped ones not yet collected by Update.
        /// </summary>
        protected bool pIsPlaying(String name, Object owner, bool needstoown)
        {
            if (PlayingByName.ContainsKey(name))
            {
                if (needstoown)
                {
                    for (int i = 0; i < PlayingByName[name].Count; i++)
                    {
                        if (PlayingByName[name][i].Owner == owner)
                            return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }
        protected bool pPlayIfNotPlaying(String name, Object owner, bool needstoown, bool looped, bool pausable)
        {
            // Short-circuit: a play is attempted only when nothing matching is tracked. False
            // means either it is already playing or the cue was not found.
            return (!pIsPlaying(name, owner, needstoown) && pPlayCue(name, owner, looped, pausable));
        }

        /// <summary>
        /// Clearing Looped stops Update from restarting the cue. The entries themselves are removed
        /// on the next Update.
        /// </summary>
        protected void pStopMine(Object owner, AudioStopOptions stopoptions)
        {
            if(!PlayingByOwner.ContainsKey(owner))
                return;
            
            for (int i = 0; i < PlayingByOwner[owner].Count; i++)
            {
                PlayingByOwner[owner][i].Cue.Stop(stopoptions);
                PlayingByOwner[owner][i].Looped = false;
            }
        }
        /// <summary>
        /// With needstoown, a sound is stopped only if it is also in the owner's list, which is
        /// searched linearly for each sound of that name.
        /// </summary>
        protected void pStopCue(String name, Object owner, AudioStopOptions stopoptions, bool needstoown)
        {
            if (!PlayingByName.ContainsKey(name))
                return;
            if (needstoown && !PlayingByOwner.ContainsKey(owner))
                return;

            for (int i = 0; i < PlayingByName[name].Count; i++)
            {
                if (needstoown)
                {
                    if (PlayingByOwner[owner].Contains(PlayingByName[name][i]))
                    {
                        PlayingByName[name][i].Cue.Stop(stopoptions);
                        PlayingByName[name][i].Looped = false;
                    }
                }
                else
                {
                    PlayingByName[name][i].Cue.Stop(stopoptions);
                    PlayingByName[name][i].Looped = false;
                }
            }
        }

        /// <summary>
        /// Returns true if any matching sound's Pause(pauser) returned true. With needstoown, the
        /// owner's list is filtered by name; otherwise every sound of that name is tried.
        /// </summary>
        protected bool pPauseCue(String name, Object owner, Object pauser, bool needstoown)
        {
            bool paused = false;
            if (needstoown)
            {
                if (PlayingByOwner.ContainsKey(owner))
                {
                    for (int i = 0; i < PlayingByOwner[owner].Count; i++)
                    {
                        if (PlayingByOwner[owner][i].Name == name)
                        {
                            if (PlayingByOwner[owner][i].Pause(pauser))
                                paused = true;
                        }
                    }
                }
            }
            else
            {
                if (PlayingByName.ContainsKey(name))
                {
                    for (int i = 0; i < PlayingByName[name].Count; i++)
                    {
                        if (PlayingByName[name][i].Pause(pauser))
                            paused = true;
                    }
                }
            }
            return paused;
        }
        /// <summary>
        /// Mirrors pPauseCue, calling Resume(pauser) and returning true if any call succeeded.
        /// </summary>
        protected bool pResumeCue(String name, Object owner, Object pauser, bool needstoown)
        {
            bool resumed = false;
            if (needstoown)
            {
                if (PlayingByOwner.ContainsKey(owner))
                {
                    for (int i = 0; i < PlayingByOwner[owner].Count; i++)
                    {
                        if (PlayingByOwner[owner][i].Name == name)
                        {
                            if (PlayingByOwner[owner][i].Resume(pauser))
                                resumed = true;
                        }
                    }
                }
            }
            else
            {
                if (PlayingByName.ContainsKey(name))
                {
                    for (int i = 0; i < PlayingByName[name].Count; i++)
                    {
                        if (PlayingByName[name][i].Resume(pauser))
                            resumed = true;
                    }
                }
            }
            return resumed;
        }

        /// <summary>
        /// Applies to every tracked sound regardless of name or owner and ignores the results.
        /// </summary>
        protected void pPauseAllPlaying(Object pauser)
        {
            foreach (DeRailSound sound in Playing)
            {
                sound.Pause(pauser);
            }
        }
        protected void pResumeAllPaused(Object pauser)
        {
            foreach (DeRailSound sound in Playing)
            {
                sound.Resume(pauser);
            }
        }

        /// <summary>
        /// For example, with three tracked "engine" sounds of which two belong to owner, needstoown
        /// true gives 2 and false gives 3.
        /// </summary>
        protected int pNumberPlaying(String name, Object owner, bool needstoown)
        {
            int amount = 0;
            if (PlayingByName.ContainsKey(name))
            {
                if (needstoown)
                {
                    for (int i = 0; i < PlayingByName[name].Count; i++)
                    {
                        if (PlayingByName[name][i].Owner == owner)
                            amount += 1;
                    }
                }
                else
                    amount = PlayingByName[name].Count;
            }
            return amount;
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// Each static wrapper returns false, returns 0, or does nothing while no instance exists.
        /// </summary>
        public static bool Exists(String name)
        {
            return Instance != null && Instance.pExists(name);
        }

        public static bool IsPlaying(String name, Object owner, bool needstoown)
        {
            return Instance != null && Instance.pIsPlaying(name, owner, needstoown);
        }

        /// <summary>
        /// Defaults to a pausable sound.
        /// </summary>
        public static bool PlayCue(String name, Object owner, bool looped)
        {
            return PlayCue(name, owner, looped, true);
        }
        public static bool PlayCue(String name, Object owner, bool looped, bool pausable)
        {
            return Instance != null && Instance.pPlayCue(name, owner, looped, pausable);
        }

        public static bool PlayIfNotPlaying(String name, Object owner, bool needstoown, bool looped)
        {
            return PlayIfNotPlaying(name, owner, needstoown, looped, true);
        }
        public static bool PlayIfNotPlaying(String name, Object owner, bool needstoown, bool looped, bool pausable)
        {
            return Instance != null && Instance.pPlayIfNotPlaying(name, owner, needstoown, looped, pausable);
        }
        
        /// <summary>
        /// Plays once, not looped, and pausable.
        /// </summary>
        public static bool PlayCue(String name, Object owner)
        {
            return PlayCue(name, owner, false, true);
        }

        public static bool PlayIfNotPlaying(String name, Object owner, bool needstoown)
        {
            return PlayIfNotPlaying(name, owner, needstoown, false, true);
        }


        public static void StopMine(Object owner, AudioStopOptions stopoptions)
        {
            if(Instance != null)
                Instance.pStopMine(owner, stopoptions);
        }
        public static void StopCue(String name, Object owner, AudioStopOptions stopoptions, bool needstoown)
        {
			if (Instance != null)
				Instance.pStopCue(name, owner, stopoptions, needstoown);
        }

        public static bool PauseCue(String name, Object owner, Object pauser, bool needstoown)
        {
            return Instance != null && Instance.pPauseCue(name, owner, pauser, needstoown);
        }
        public static bool ResumeCue(String name, Object owner, Object pauser, bool needstoown)
        {
            return Instance != null && Instance.pResumeCue(name, owner, pauser, needstoown);
        }

        public static void PauseAllPlaying(Object pauser)
        {
            if (Instance != null)
                Instance.pPauseAllPlaying(pauser);
        }
        public static void ResumeAllPaused(Object pauser)
        {
			if (Instance != null)
				Instance.pResumeAllPaused(pauser);
        }

        public static int NumberPlaying(String name, Object owner, bool needstoown)
        {
            if (Instance != null)
                return Instance.pNumberPlaying(name, owner, needstoown);
            return 0;
        }

        /// <summary>
        /// A null owner is harmless here because needstoown false never compares or looks up the
        /// owner.
        /// </summary>
        public static int NumberPlaying(String name)
        {
            return NumberPlaying(name, null, false);
        }
        #endregion
    }
}

/*
 * Wraps an XACT Cue with its owner, loop flag and pause bookkeeping, and recycles wrappers through
 * a static stack. GetSound pops and reinitialises a pooled instance or builds a new one, and
 * ReturnToPool pushes one back for later reuse. Pause and Resume pair up by pauser object, so only
 * whoever paused a cue can resume it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace DeRail_2D.Components.Sound
{
    public class DeRailSound
    {
        #region Static Things
        public static void ReturnToPool(DeRailSound sound)
        {
            SoundPool.Push(sound);
        }

        public static DeRailSound GetSound(Cue cue, object owner, bool looped, bool pausable)
        {
            if (SoundPool.Count == 0)
            {
                return new DeRailSound(cue, owner, looped, pausable);
            }
            else
            {
                return SoundPool.Pop().Initialize(cue, owner, looped, pausable);
            } //if
        }

        /// <summary>
        /// 100 is only the initial capacity; the stack grows past it.
        /// </summary>
        private static Stack<DeRailSound> SoundPool = new Stack<DeRailSound>(100);

        #endregion

        public Cue Cue;

        public bool Looped;
        public bool Pausable = true;

        protected DeRailSound(Cue cue, object owner, bool looped, bool pausable)
        {
            Cue = cue;
            Owner = owner;
            Looped = looped;
            Pausable = pausable;
        }

        /// <summary>
        /// Overwrites every field, including the pauser left from the instance's previous use.
        /// </summary>
        protected DeRailSound Initialize(Cue cue, object owner, bool looped, bool pausable)
        {
            Cue = cue;
            Owner = owner;
            Looped = looped;
            Pausable = pausable;
            Paused = false;

            return this;
        }

        public string Name
        {
            get { return Cue.Name; }
        }

        public object Owner { get; protected set; }
        public object Paused { get; protected set; }

        public bool Pause(object pauser)
        {
            // A sound that is not pausable always refuses, and so does one that is already paused
            // or not playing.
            if (!Pausable) return false;

            if (!Cue.IsPaused && Cue.IsPlaying)
            {
                Cue.Pause();

                Paused = pauser;

                return true;
            }
            return false;
        }

        public bool Resume(object pauser)
        {
            // Reference comparison: passing a different object from the one given to Pause leaves
            // the cue paused.
            if ((Paused == pauser) && Cue.IsPaused)
            {
                Paused = null;
                Cue.Resume();

                return true;
            }

            return false;
        }
    }
}

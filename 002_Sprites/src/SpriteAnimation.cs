/*
 * Holds one animation's frame range and timing and advances CurrentFrame from elapsed time.
 * Duration is spread evenly over NumFrames to give FrameInterval, which Update uses to step
 * frames, wrapping when Looped and setting Ended otherwise. The binary constructor and
 * AppendToStream share one field order, nested inside Sprite's .compsprite layout.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Sprites
{
    public class SpriteAnimation
    {
        public string Name = "Unnamed Animation";
        /// <summary>
        /// Sheet row holding the animation's first frame.
        /// </summary>
        public int Origin = 0;
        private int numFrames = 1;
        private int idleFrame = 0;
        private float duration = 1;
        [XmlIgnore]
        public float FrameInterval = 1.0f;
        [XmlIgnore]
        public float PassedTime = 0;
        [XmlIgnore]
        public int CurrentFrame = 0;
        [XmlIgnore]
        public bool Paused = false;
        [XmlIgnore]
        public bool Ended = false;
        public bool Looped = true;

        public SpriteAnimation() { }
        public SpriteAnimation(BinaryReader reader)
        {
            Name = reader.ReadString();
            Origin = reader.ReadInt32();
            // NumFrames must be read before IdleFrame because the IdleFrame setter checks against
            // the frame count; the other way round, any idle frame above 0 would reset to 0
            // against the default count of 1.
            NumFrames = reader.ReadInt32();
            IdleFrame = reader.ReadInt32();
            Duration = reader.ReadSingle();
            Looped = reader.ReadBoolean();
        }

        public void Start()
        {
            Ended = false;
            CurrentFrame = 0;
            PassedTime = 0;
        }

        public int NumFrames
        {
            get { return numFrames; }
            set{
                numFrames = value; 
                RecalculateFrameInterval();
            }
        }
        public int IdleFrame{
            get { return idleFrame; }
            set{
                // Values outside 0 to NumFrames-1 fall back to 0 rather than being clamped.
                if (value < numFrames && value >=0)
                {
                    idleFrame = value;
                }
                else
                {
                    idleFrame = 0;
                }
            }
        }
        public float Duration {
            get {return duration;}
            set {
                // Zero or negative durations are ignored and the previous value is kept.
                if (value > 0)
                {
                    duration = value; RecalculateFrameInterval();
                }
            }
        }

        /// <summary>
        /// Pausing parks the animation on IdleFrame and discards accumulated time.
        /// </summary>
        public void Pause()
        {
            Paused = true;
            PassedTime = 0;
            CurrentFrame = IdleFrame;

        }

        public void Resume()
        {
            Paused = false;
        }

        private void RecalculateFrameInterval()
        {
            FrameInterval = duration / numFrames;
        }

        /// <summary>
        /// Steps as many frames as the elapsed time covers: with FrameInterval 0.25 and 0.6
        /// seconds, two frames pass and 0.1 carries over. A non-looped animation stays on its last
        /// frame with Ended set.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (Paused)
                return;
            PassedTime += deltaTime;
            while (PassedTime >= FrameInterval)
            {
                if (CurrentFrame < numFrames - 1)
                {
                    ++CurrentFrame;                    
                }
                else
                {
                    if (Looped)
                        CurrentFrame = 0;
                    else
                        Ended = true;
                }
                PassedTime -= FrameInterval;
            }
        }

        /// <summary>
        /// Copies private fields directly, skipping the setters' checks; Ended is not copied, so
        /// the copy starts with Ended false.
        /// </summary>
        public SpriteAnimation Duplicate()
        {
            SpriteAnimation copy = new SpriteAnimation();
            copy.Name = this.Name;
            copy.CurrentFrame = this.CurrentFrame;
            copy.duration = duration;
            copy.FrameInterval = this.FrameInterval;
            copy.idleFrame = this.idleFrame;
            copy.numFrames = this.numFrames;
            copy.Origin = this.Origin;
            copy.PassedTime = this.PassedTime;
            copy.Paused = this.Paused;
            copy.Looped = this.Looped;
            return copy;
        }

        public bool AppendToStream(BinaryWriter writer)
        {
            try
            {
                writer.Write(Name);
                writer.Write(Origin);
                writer.Write(NumFrames);
                writer.Write(IdleFrame);
                writer.Write(Duration);
                writer.Write(Looped);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}

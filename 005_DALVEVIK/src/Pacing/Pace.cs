/*
 * Reads a script of timed cues from a stream, one cue per line, and plays them back as Update is
 * fed elapsed time. Label cues are indexed by name while loading, so Goto can jump to them by name
 * or by index. Skip makes the next cues run early, and Reset rewinds playback. Position and the
 * time since the last cue are the playback state that these methods share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DALVEVIK.Pacing
{
    public class Pace
    {
        private List<PaceQue> Ques = new List<PaceQue>();
        /// <summary>
        /// Maps each label name to the index of its cue; Dictionary.Add throws if two label cues
        /// share a name, which ends construction.
        /// </summary>
        private Dictionary<string, int> Labels = new Dictionary<string, int>();

        public string Name = "NameLessPace";
        public int Position;
        private float TimeSinceLast;
        public int Length;
        private int SkipNum = 0;

        public bool EndOfPace
        {
            get
            {
                return Position >= Ques.Count;
            }
        }

        public Pace(string name, Stream stream)
        {
            Name = name;
            StreamReader reader = new StreamReader(stream);
            int i = 0;
            while (!reader.EndOfStream)
            {
                // A line that does not read as a cue, such as a blank one, is reported and left out.
                string line = reader.ReadLine();
                PaceQue que = PaceQue.Instanciate(line);
                if (que == null)
                {
                    Console.WriteLine("Pace " + name + ": skipped line \"" + line + "\"");
                    continue;
                }
                Ques.Add(que);
                // i counts only the cues that were added, so it is the new cue's index in Ques
                // even after skipped lines.
                if (Ques[i] is LabelQue)
                {
                    Labels.Add((Ques[i] as LabelQue).Label, i);
                }
                i++;
            }
            reader.Close();
            Length = Ques.Count;
        }

        public bool Update(float dt)
        {
            // Returns false once every cue has run, so a caller can tell that playback is over.
            if (Ques.Count <= Position)
                return false;

            TimeSinceLast += dt;
            // Each cue's Timing counts from when the previous cue ran, since the timer restarts at
            // zero per cue; a dt of 1.2 runs a cue with Timing 1 and drops the extra 0.2. Pending
            // skips run cues at once but stop at a DelayQue, which must still wait out its time.
            while (Position < Ques.Count && (TimeSinceLast >= Ques[Position].Timing || (SkipNum > 0 && !(Ques[Position] is DelayQue))))
            {
                TimeSinceLast = 0;
                if (SkipNum > 0)
                    SkipNum--;
                Ques[Position++].Execute();
            }
            return true;
        }

        public bool Goto(string label)
        {
            if (Labels.ContainsKey(label))
                return Goto(Labels[label]);
            else
                return false;
        }

        public bool Goto(int position)
        {
            // An out-of-range index leaves Position unchanged and reports false.
            if (position < 0 || position >= Ques.Count)
                return false;

            Position = position;
            return true;
        }

        public void Skip(int num)
        {
            // Skips add up; each cue that runs while skips are pending uses one.
            SkipNum += num;
        }

        public void Skip()
        {
            SkipNum += 1;
        }

        public void Reset()
        {
            // SkipNum is left as it is, so pending skips carry over into the replay.
            TimeSinceLast = 0;
            Position = 0;
        }
    }
}

/*
 * A pacing cue that writes its parameter string to the console, prefixed with "Pacing: ", when
 * executed.
 */
using System;

namespace DALVEVIK.Pacing
{
    public class DebugQue : PaceQue
    {
        public String Text = "";
        public DebugQue(float timing, string parameters)
            : base(timing)
        {
            Text = parameters;
        }

        public override void Execute()
        {
            Console.WriteLine("Pacing: "+Text);
        }
    }
}

using System;

namespace DALVEVIK.Pacing
{
    /// <summary>
    /// Named jump target; Pace records its line index so Goto can jump to it.
    /// </summary>
    public class LabelQue: PaceQue
    {
        public string Label = "";

        public LabelQue(float timing, String parameters)
            : base(timing)
        {
            Label = parameters;
        }

        public override void Execute()
        {
            //doesn't need to do anything... just a label
        }
    }
}

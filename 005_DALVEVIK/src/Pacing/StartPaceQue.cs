using System;
using System.Collections.Generic;
using DALVEVIK.Pacing;

namespace DALVEVIK.Pacing
{
    /// <summary>
    /// Pushes another named sequence onto the pace maker when this entry fires.
    /// </summary>
    public class StartPaceQue : PaceQue
    {
        public string   PaceName = "";
        public bool     Stack    = true;

        public StartPaceQue(float timing, string parameters) : base(timing)
        {
            string[] split  = parameters.Split(',');
            PaceName        = split[0];
            if (split.Length > 1)
                bool.TryParse(split[1], out Stack);
        }

        /// <summary>
        /// With Stack false, the named sequence replaces the running one instead of going on top.
        /// </summary>
        public override void Execute()
        {
            if (!Stack)
                PaceMaker.Instance.Pop();
            PaceMaker.Instance.Push(PaceName);
        }
    }
}

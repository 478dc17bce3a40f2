/*
 * A pacing cue that jumps to a named destination, and can count its runs so that some of them pass
 * without jumping.
 */
using System;
using DeRail_2D.Components.GameStates;

namespace DALVEVIK.Pacing
{
    public class GotoQue : PaceQue
    {
        public int VisitedCount = 0;
        public string Destination = "";
        public int TargetCount = 1;
        public GotoQue(float timing, string parameters) : base(timing) {
            string[] args = parameters.Split(',');
            Destination = args[0];
            // A count that fails to parse leaves TargetCount at 0, so every Execute jumps.
            if (args.Length > 1)
                int.TryParse(args[1], out TargetCount);
        }

        public override void Execute() {
            if (TargetCount > 0) {
                VisitedCount++;
                // With TargetCount 2 the runs jump, skip, jump (count reset to 1), skip; the run
                // that reaches the target exactly does not jump.
                if (VisitedCount < TargetCount)
                    PaceMaker.Instance.Current.Goto(Destination);
                else if (VisitedCount > TargetCount) {
                    PaceMaker.Instance.Current.Goto(Destination);
                    VisitedCount = 1;
                }
            }
            else {
                PaceMaker.Instance.Current.Goto(Destination);
            }
        }
    }
}

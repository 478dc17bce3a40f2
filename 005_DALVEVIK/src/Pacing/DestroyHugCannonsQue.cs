/*
 * A pacing cue that ignores its parameters and calls HugCannonSpawnPoint.KillAll when executed.
 */
using DALVEVIK.StageElements;

namespace DALVEVIK.Pacing
{
    class DestroyHugCannonsQue : PaceQue
    {
        public DestroyHugCannonsQue(float timing, string parameters)
            : base(timing)
        {
        }
        public override void Execute()
        {
            HugCannonSpawnPoint.KillAll();
        }
    }
}

/*
 * Pacing cue that starts or stops a sound cue at its scheduled time, using PaceMaker.Instance as
 * the owner. Parameters are comma-separated: "Theme" plays once, "Theme,play,loop" plays looping,
 * and any second word other than "play" stops the cue.
 */
using System;
using DeRail_2D;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework.Audio;

namespace DALVEVIK.Pacing
{
    public class SoundQue : PaceQue
    {
        public string SoundCue = "";
        public Boolean StartSound = true;
        public Boolean Loop = false;

        public SoundQue(float timing, string parameters)
            : base(timing)
        {
            string[] par = parameters.Split(',');
            SoundCue = par[0];
            if (par.Length > 1)
            {
                if (par[1] == "play")
                {
                    StartSound = true;
                    // Loop is set only when there are exactly three parts. Otherwise it stays
                    // false.
                    if (par.Length == 3)
                    {
                        if (par[2] == "loop")
                        {   
                            Loop = true; 
                        }
                        else
                        {
                            Loop = false;
                        }
                    }
                }
                else
                    
                {
                    StartSound = false;
                }
            }
        }

        public override void Execute()
        {
            if (StartSound)
            {
                SoundManager.PlayCue(SoundCue, PaceMaker.Instance, Loop, true);
            }
            else{
                SoundManager.StopCue(SoundCue, PaceMaker.Instance, AudioStopOptions.Immediate, true);
            }
        }
    }
}

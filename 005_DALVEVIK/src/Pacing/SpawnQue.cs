/*
 * Pacing cue that spawns from one spawn point picked at random from a comma-separated list of
 * names. Names are resolved to ids when the cue is built. If none resolve then, Execute resolves
 * them again and keeps the result for later runs. Names whose id is negative are skipped.
 */
using System;
using System.Collections.Generic;
using DeRail_2D;
using DALVEVIK.StageElements;

namespace DALVEVIK.Pacing
{
    public class SpawnQue : PaceQue
    {
        List<int> Spawns = new List<int>();
        List<String> SpawnNames = new List<string>();

        public SpawnQue(float timing, string parameters)
            : base(timing)
        {
            string[] par = parameters.Split(',');
            foreach (string name in par)
            {
                SpawnNames.Add(name);
            }
            foreach (string param in par)
            {
                int id = SpawnPoint.GetId(param);
                if (id >= 0)
                {
                    Spawns.Add(id);
                }
            }
        }

        public override void Execute()
        {
            if (Spawns.Count > 0)
            {
                if (Spawns.Count > 1)
                {
                    // NextDouble is in [0,1), so the index is 0..Count-1. With 3 ids and 0.7, the
                    // product 2.1 truncates to 2.
                    SpawnPoint.Get(Spawns[(int)(DeRailGame.Instance.Random.NextDouble() * Spawns.Count)]).Spawn();
                }
                else
                {
                    SpawnPoint.Get(Spawns[0]).Spawn();
                }
            }
            else
            {
              // Retries resolution at run time. The ids found stay in Spawns, so later runs take
              // the first branch.
              if(SpawnNames.Count >0)
              {
                  foreach (string name in SpawnNames)
                  {
                      int id = SpawnPoint.GetId(name);
                      if (id >= 0)
                      {
                          Spawns.Add(id);
                      }
                  }

                  if (Spawns.Count > 1)
                  {
                      SpawnPoint.Get(Spawns[(int)(DeRailGame.Instance.Random.NextDouble() * Spawns.Count)]).Spawn();
                  }

                  else
                  {
                      if (Spawns.Count == 1)
                      {
                          SpawnPoint.Get(Spawns[0]).Spawn();
                      }
                  }
                  
              }
            }
        }
    }
}

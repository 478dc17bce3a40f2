/*
 * Holds timed pacing entries parsed from text lines of the form "time: Name(params)". Instanciate
 * builds the matching subclass by reflection as DALVEVIK.Pacing.<Name>Que through its (float,
 * string) constructor, passing the timing and the raw parameter text. It returns null if any step
 * throws. Execute runs the entry's action: PowerUpQue loads a power-up block, and DestroyBlocksQue
 * destroys every breakable block.
 */
using System;
using System.Collections.Generic;
using DeRail_2D;

namespace DALVEVIK.Pacing
{
    public abstract class PaceQue
    {
        public float Timing;

        public abstract void Execute();

        public PaceQue(float timing)
        {
            this.Timing = timing;
        }

        /// <summary>
        /// usage: 1.00: SpawnTazer(10,0,0) or 1.00: SpawnAlien()
        /// </summary>
        public static PaceQue Instanciate(string line)
        {
            string typeName = "";

            try
            {
                // Trace of "1.00: SpawnAlien()": the colon is at index 4 and "(" at 16, so
                // timeText is "1.00", queName is " SpawnAlien" (11 characters from index 5), and
                // line becomes "()".
                string timeText = line.Substring(0, line.IndexOf(":"));

                // Uses the invariant culture, so "1.00" parses with a dot whatever the system
                // locale is.
                float timing = float.Parse(timeText, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                string queName = line.Substring(line.IndexOf(":") + 1, line.IndexOf("(") - 1 - line.IndexOf(":"));
                line = line.Substring(line.IndexOf(":") + queName.Length + 1);

                // Strips parentheses and spaces from the ends only; "(10,0,0)" becomes "10,0,0",
                // and "()" becomes empty.
                line = line.Trim(new char[3] { '(', ')', ' ' });

                // The name may follow the colon after a space, as in the usage above.
                typeName = "DALVEVIK.Pacing." + queName.Trim() + "Que";

                // If the type is missing, this is null and the next call throws. A line without
                // ":" or "(" already makes Substring throw. Both cases end in the catch and return
                // null.
                Type queType = Type.GetType(typeName);

                System.Reflection.ConstructorInfo constructor = queType.GetConstructor(
                                    new Type[2] { typeof(float), typeof (string)});
                return (PaceQue)constructor.Invoke(new object[2] { timing, line }); // Constructor called
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class PowerUpQue : PaceQue
    {
        private float Duration = 0;
        private float Life = 0;
        private List<int> PowerUps = new List<int>();
        private List<string> PowerUpNames = new List<string>();

        /// <summary>
        /// Parameters read "name,duration,life", and both numbers default to 3; for example,
        /// "Rapid,5" gives Duration 5 and Life 3. These floats parse with the current culture,
        /// unlike the timing. Split never returns null, so pars[0] always exists, even if empty.
        /// </summary>
        public PowerUpQue(float timing, string parameters)
            : base(timing)
        {
            Life = Duration = 0;

            string[] pars = parameters.Split(new char[1] { ',' });
            if (pars != null)
            {
                PowerUpNames.Add(pars[0]);
                if (pars.Length > 1)
                    Duration = float.Parse(pars[1]);
                else
                    Duration = 3;

                if (pars.Length > 2)
                    Life = float.Parse(pars[2]);
                else
                    Life = 3;
            }
        }

        /// <summary>
        /// The first call resolves names to ids and caches them in PowerUps; later calls reuse the
        /// cache. Names whose id is below zero are skipped. If none resolve, nothing loads, and the
        /// lookup runs again on the next call.
        /// </summary>
        public override void Execute()
        {
            if (PowerUps.Count > 0)
            {
                // With several ids, a randomly indexed one is loaded with life and duration fixed
                // at 3; a single id uses the parsed Life and Duration.
                if (PowerUps.Count > 1)
                    StageElements.AutomaticGravityGunBlock.Get(PowerUps[(int)(DeRailGame.Instance.Random.NextDouble() * (PowerUps.Count - 1))]).Load(3, 3);
                else
                    StageElements.AutomaticGravityGunBlock.Get(PowerUps[0]).Load(Life, Duration);
            }
            else if (PowerUpNames.Count > 0)
            {
                int id;
                foreach (string name in PowerUpNames)
                {
                    id = StageElements.AutomaticGravityGunBlock.GetId(name);
                    if (id >= 0)
                        PowerUps.Add(id);
                }

                if (PowerUps.Count > 1)
                    StageElements.AutomaticGravityGunBlock.Get(PowerUps[(int)(DeRailGame.Instance.Random.NextDouble() * (PowerUps.Count - 1))]).Load(3, 3);
                else if (PowerUps.Count == 1)
                    StageElements.AutomaticGravityGunBlock.Get(PowerUps[0]).Load(Life, Duration);
            }
        }
    }

    public class DestroyBlocksQue : PaceQue
    {
        public string Label = "";

        public DestroyBlocksQue(float timing, string parameters)
            : base(timing)
        {
            this.Label = parameters;
        }

        /// <summary>
        /// Removes every breakable block through BreakableBlock.DestroyAllBlocks; the parameter
        /// text is kept as Label.
        /// </summary>
        public override void Execute()
        {
            StageElements.BreakableBlock.DestroyAllBlocks();
        }
    }
}

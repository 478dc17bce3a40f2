using System;
using System.Collections.Generic;
using DeRail_2D;

namespace DALVEVIK.Pacing
{
    /// <summary>
    /// A timed pacing event. Timing is the time read from the text before the colon.
    /// </summary>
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
        public static PaceQue Instanciate(string s)
        {
            string instr = "";

            try
            {
                string st = s.Substring(0, s.IndexOf(":"));

                // The invariant culture makes the time always use '.' as the decimal separator.
                float f = float.Parse(st, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                string Ques = s.Substring(s.IndexOf(":") + 1, s.IndexOf("(") - 1 - s.IndexOf(":"));
                s = s.Substring(s.IndexOf(":") + Ques.Length + 1);

                // Leaves only the argument text, with the parentheses and outer spaces removed.
                s = s.Trim(new char[3] { '(', ')', ' ' });

                // The name may follow the colon after a space, as in the usage above.
                instr = "DALVEVIK.Pacing." + Ques.Trim() + "Que";

                Type t = Type.GetType(instr);

                System.Reflection.ConstructorInfo constructorInfoObj = t.GetConstructor(
                                    new Type[2] { typeof(float), typeof (string)});
                return (PaceQue)constructorInfoObj.Invoke(new object[2] { f, s }); // Constructor called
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
        /// Parameters are "name[,duration[,life]]". Duration and life default to 3.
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

        public override void Execute()
        {
            // Block IDs are resolved on the first Execute and reused afterwards.
            if (PowerUps.Count > 0)
            {
                // With several blocks, one is picked at random and loaded with fixed values of 3
                // and 3.
                if (PowerUps.Count > 1)
                    StageElements.AutomaticGravityGunBlock.Get(PowerUps[(int)(DeRailGame.Instance.Random.NextDouble() * (PowerUps.Count - 1))]).Load(3, 3);
                else
                    StageElements.AutomaticGravityGunBlock.Get(PowerUps[0]).Load(Life, Duration);
            }
            else if (PowerUpNames.Count > 0)
            {
                int n;
                foreach (string s in PowerUpNames)
                {
                    // Names that do not resolve (a negative ID) are dropped.
                    n = StageElements.AutomaticGravityGunBlock.GetId(s);
                    if (n >= 0)
                        PowerUps.Add(n);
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

        public override void Execute()
        {
            StageElements.BreakableBlock.DestroyAllBlocks();
        }
    }
}

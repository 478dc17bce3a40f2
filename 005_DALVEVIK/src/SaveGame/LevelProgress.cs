/*
 * Tracks score for one level with a combo system. Each positive AddPoints call adds to a bonus
 * pool, raises the multiplier and restarts a countdown. When the countdown runs out, the pool
 * times the multiplier is banked into the points total. The most recently constructed instance is
 * reachable through Current.
 */
using DALVEVIK.StageElements;
using DALVEVIK.Session;
using Microsoft.Xna.Framework;
using Sprites;
using System.Xml.Serialization;
using DALVEVIK.Settings;
using DALVEVIK.Enemies;


namespace DALVEVIK.SaveGame
{
    public class LevelProgress
    {
        protected static LevelProgress current;
        public static LevelProgress Current
        {
            get
            {
                // The constructor assigns itself to current, so this discarded new expression is
                // what fills the field.
                if (current == null)
                    new LevelProgress(PlaySession.Current.CurrentLevel);
                return current;
            }
        }
                
        public int BestCombo = 0;
        public float BonusTimeTotal = 2f;
        public int Level
        {
            get { return level; }
        }

        protected int level = -1;

        protected float CurrentBonusTime = 3;
        protected int BonusPoints = 0;
        protected int CurrentPoints = 0;
        protected int BonusMultiplier = 0;

        public LevelProgress(int level)
        {
            LevelProgress.current = this;
            this.level = level;
        }
    
        public void Update(float dt)
        {
            // A negative timer means no combo is active. ResetBonus sets it to -1, so the
            // countdown stays stopped until the next AddPoints.
            if (CurrentBonusTime < 0)
                return;
            CurrentBonusTime -= dt;
            if (CurrentBonusTime <= 0)
            {
                ResetBonus();
            }
        }

        public void AddPoints(float points, Vector2 position)
        {
            if (points > 0 )
            {
                BonusPoints += (int)points;
                BonusMultiplier ++;
                if (BonusMultiplier > BestCombo)
                    BestCombo = BonusMultiplier;

                DALVEVIK.StageElements.ComboTextDrawer.Instance.AddText("x" + BonusMultiplier, 2, 1 + BonusMultiplier/10, position);
            }
                // The countdown restarts even for zero or negative points, which keeps an open
                // combo alive without raising it.
                CurrentBonusTime = BonusTimeTotal;
        }
       
        public int GetPoints()
        {
            return CurrentPoints;
        }
        public int GetBonus()
        {
            return BonusPoints;
        }
        public int GetBonusMultiplyer()
        {
            return BonusMultiplier;
        }
        public void ResetBonus()
        {
            // Example: three hits of 100 give BonusPoints 300 and multiplier 3, so 900 is banked.
            CurrentPoints += BonusPoints * BonusMultiplier;
            BonusPoints = 0;
            BonusMultiplier = 0;
            CurrentBonusTime = -1;
        }
    }
}

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DALVEVIK.Enemies;

namespace DALVEVIK.Settings
{
    /// <summary>
    /// Tuning values for one enemy kind, kept in a static table keyed by enemy type name.
    /// </summary>
    public class EnemySettings
    {
        /// <summary>
        /// the key is the typename of the enemy
        /// </summary>
        protected static Dictionary<string, EnemySettings> settings = new Dictionary<string, EnemySettings>();


        /// <summary>
        /// some overall variables. Should be mostly used in the constructor or update. Not often in seperate functions
        /// </summary>
        public string EnemyType = "";
        public float Reach = 200;
        public float Speed = 200;
        public float GravityMultiplier = 10;
        public bool Bounce = true;
        public bool Seeking = true;
        public Vector2 BounceAbility = Vector2.One;
        public float JumpAbility = 0;
        /// <summary>
        /// Three scale factors that default to 1, leaving forces unchanged.
        /// </summary>
        public float[] ForceAdjustment = new float[] { 1.0f, 1.0f, 1.0f };
        public bool AutoJump = false;
        public bool CollideWithEnemies = false;
        public bool DestroyBreakables = false;

        /// <summary>
        /// the variables for the logic
        /// </summary>
        public Attack AttackType = Attack.Bite;
        public float AttackMovementDelay = 2;
        public float Damage = 1;
        /// <summary>
        /// One delay per attack; AttackOffsetX also starts with a single zeroed entry.
        /// </summary>
        public float[] AttackDelay = new float[] { 2 };
        public float[] AttackOffsetX = new float[1];
        public float AttackOffsetY = 0;

        /// <summary>
        /// for the element hit logic
        /// </summary>
        public float Health = 2;
        public float Mass = 1;
        public float BonusPoints = 100;
        public float BasePoints = 5;
        /// <summary>
        /// Along with BonusPoints and BasePoints, this feeds the enemy's point value; defaults are
        /// 100 bonus, 5 base and decay 3.
        /// </summary>
        public float PointsDecay = 3;

        /// <summary>
        /// for the fade out logic
        /// </summary>
        public string FadeOutAnimation = "";
        public float FadeOutTime = 1;

        /// <summary>
        /// sprite animation names
        /// </summary>
        public string MoveAnimation = "Move";
        public string FadeAnimation = "Fade";
        public string InAirAnimation = "Spin";
        public float SpawnDelay = 1;

        /// <summary>
        /// the constructor
        /// </summary>
        public EnemySettings()
        {
        }

        /// <summary>
        /// this function will return the key pair which is the EnemySettings object
        /// </summary>
        /// <param name="key"> the typename of the settings wanted </param>
        /// <returns> returns a pointer to that settings </returns>
        public static EnemySettings Get(string key)
        {
            // A missing key returns null instead of throwing, so callers must check the result.
            if (settings.ContainsKey(key))
                return settings[key];
            else
                return null;
        }

        /// <summary>
        /// return if a settings is contained in the library
        /// </summary>
        /// <param name="key">the type of the enemy </param>
        /// <returns> boolean </returns>
        public static bool Contains(string key)
        {
            return settings.ContainsKey(key);
        }

        /// <summary>
        /// add an EnemySettings
        /// </summary>
        /// <param name="key"> the type of the enemy</param>
        /// <param name="setting"> the settings </param>
        /// <returns> boolean </returns>
        public static bool Add(string key, EnemySettings setting)
        {
            // The first registration for a key wins; a later duplicate is ignored and reported by
            // returning false.
            if (!settings.ContainsKey(key))
            {
                settings.Add(key, setting);
                return true;
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
namespace DALVEVIK.Settings
{
    public class WeaponSettings
    {
        public float Damage;
        public bool Automatic;
        public bool ChargeWeapon;
        public bool AffectedByGravity;
        public bool Bouncing;

        public int ForceLevel;
        public float BulletTime;
        public bool TimedBullet;

        /// <summary>
        /// Retrieves the settings for the weapon with the given name.
        /// Returns null if the weapon name does not exist or no setting has been added with this name.
        /// </summary>
        /// <param name="key">The weaponname to retrieve the setting for.</param>
        /// <returns>The settings, or null when no such setting exists.</returns>
        public static WeaponSettings Get(string key)
        {
            // Returns the shared instance, so changing it changes the setting for every user.
            if (settings.ContainsKey(key)) return settings[key];

            return null;
        }

        /// <summary>
        /// Whether a setting exists for the given weapon name.
        /// </summary>
        /// <param name="key">The weaponname to retrieve the setting for.</param>
        public static bool Contains(string key)
        {
            return settings.ContainsKey(key);
        }

        /// <summary>
        /// Adds a new weapon setting.
        /// </summary>
        /// <param name="setting">The new setting to add to the manager.</param>
        /// <returns>True when setting has been added, false otherwise (already exists).</returns>
        public static bool Add(WeaponSettings setting)
        {
            // Nameless settings are keyed by the current count as text; e.g. with 3 entries the
            // key is "3", which can clash with a weapon named "3" and then throw.
            if (setting.Name == "")
            {
                settings.Add("" + settings.Count, setting);
                return true;
            }
            else if (!settings.ContainsKey(setting.Name))
            {
                settings.Add(setting.Name, setting);
                return true;
            }

            // A duplicate name is rejected and the existing setting is kept.
            return false;
        }

        public string Name = "";

        public float CoolDown = 2f;
        public float BulletSpeed = 100f;

        public Buttons FireButton = Buttons.LeftTrigger;

        public float MaxCharge = 80f;
        public float MinCharge = 50f;
        public float StartCharge = 10f;
        public float ChargeIncrease = 30f;
        
        public bool GravityWeapon = true;
        /// <summary>
        /// Default values used when a loader does not override them.
        /// </summary>
        public float Radius = 25000f;
        public Vector2 Force = new Vector2(200f, 400f);
        public Vector2 IgnoreDirectionForce = new Vector2(0f, -150f);
        public bool OneEnemyHit = true;

        public float Mass = 1.0f; 


        /// <summary>
        /// Static singleton collection of weapons.
        /// </summary>
        protected static Dictionary<string, WeaponSettings> settings = new Dictionary<string, WeaponSettings>();
    }
}

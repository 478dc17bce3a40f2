/*
 * A spawn point that owns one stationary cannon enemy. On each Spawn it launches a new enemy from
 * the cannon's position with the OutForce velocity. While the cannon lives, UpdateLogic turns it
 * to face the cat and remembers that facing, so launches go toward the cat. Spawn point ids are
 * kept in a static list so KillAll can kill every cannon.
 */
using System.Collections.Generic;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sprites;

namespace DALVEVIK.StageElements
{
    class HugCannonSpawnPoint : SpawnPoint
    {
        /// <summary>
        /// These ids must still resolve through SpawnPoint.Get when KillAll runs, because each
        /// result is cast and dereferenced.
        /// </summary>
        protected static List<int> hugcannonIDs = new List<int>();
        
        public DALVEVIK.Settings.EnemySettings EnemySetting;
        protected DALVEVIK.Enemies.EnemyBase myenemy;
        private bool flipped;
        public static void KillAll()
        {
            for (int i = 0; i < hugcannonIDs.Count; i++)
            {
                DALVEVIK.Enemies.EnemyBase enemy = ((HugCannonSpawnPoint) Get(hugcannonIDs[i])).myenemy;
                if (enemy != null)
                    enemy.Die();
            }
        }
        public static void ClearKillList()
        {
            hugcannonIDs.Clear();
        }
        // This is where it goes:
        public Vector2 Position = Vector2.Zero;
        public Vector2 OutForce = Vector2.Zero;
        public string EnemySpriteName = "";
        public string EnemyAnimation = "";
        public Rectangle EnemyBounds = new Rectangle();

        /// <summary>
        /// values holds optional numbers. The first two set OutForce, and six or more give
        /// EnemyBounds from values 2 to 5 as x, y, width and height; with fewer, EnemyBounds falls
        /// back to bounds. Example: {150, -300} launches enemies at (150, -300) using the given
        /// bounds.
        /// </summary>
        public HugCannonSpawnPoint(int spawnID, Vector2 position, string spriteName, string animation, Rectangle bounds, DALVEVIK.Settings.EnemySettings settings, List<float> values)
            : base(spawnID, spawnID + "")
        {
            // Set its position
            HugCannonSpawnPoint.hugcannonIDs.Add(spawnID);
            Position = position;
            if (values.Count >= 2)
            {
                OutForce = new Vector2(values[0], values[1]);
            }
            // Load the sprite
            EnemySpriteName = spriteName;
            // Load the animation
            EnemyAnimation = animation;

            if (values.Count >= 6)
            {
                EnemyBounds = new Rectangle((int)values[2], (int)values[3], (int)values[4], (int)values[5]);
            }
            else
            {
                EnemyBounds = bounds;
            }
            EnemySetting = settings;
            myenemy = DALVEVIK.Enemies.EnemyBase.NewEnemy(position, SpriteManager.Instance.GetSprite(EnemySpriteName), animation, bounds, settings, GameState.Current.ObjectManager);
            UpdateMe = true;
        }

        public override void UpdateLogic(float deltaTime)
        {
            if (myenemy == null)
                return;
            // A null ObjectManager is taken to mean the cannon has been removed. The link is
            // dropped and updates stop.
            if (myenemy.ObjectManager == null)
            {
                myenemy = null;
                UpdateMe = false;
                return;
            }
            // When the cat is to the left, the cannon is flipped and flipped is set; Spawn uses it
            // to mirror the launch.
            if (DALVEVIK.Objects.Cat.Current.Position.X < myenemy.Position.X)
            {
                myenemy.effect = SpriteEffects.FlipHorizontally;
                flipped = true;
            }
            else{
                flipped = false;
                myenemy.effect = SpriteEffects.None;
            }
            
            base.UpdateLogic(deltaTime);
        }

        public override void Spawn()
        {
            if (myenemy == null)
                return;
            if (myenemy.ObjectManager == null)
            {
                myenemy = null;
                UpdateMe = false;
                return;
            }
            // Nothing is launched while the cannon lacks control.
            if (!myenemy.HasControl)
            {
                return;
            }
            DALVEVIK.Enemies.EnemyBase launchedEnemy = DALVEVIK.Enemies.EnemyBase.NewEnemy(myenemy.Position, SpriteManager.Instance.GetSprite("Sprite"), EnemyAnimation, EnemyBounds, DALVEVIK.Settings.EnemySettings.Get(@"Content/Params/hug.txt"), GameState.Current.ObjectManager);

            // Make the new enemy go
            if (SoundManager.NumberPlaying("Hug_Canon") < 2)
                SoundManager.PlayCue("Hug_Canon", this);
            launchedEnemy.Velocity = OutForce;
            if (flipped)
            {
                // Example: OutForce (200, -150) becomes (-200, -150) when the cat is to the left.
                launchedEnemy.Velocity.X *= -1;
            }
        }
    }
}

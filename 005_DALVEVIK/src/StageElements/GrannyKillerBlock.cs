/*
 * A block that kills any enemy that touches it, by two routes: the sweep-and-prune collision box
 * added at construction, and the object manager's OnCollide callback. Both routes award the
 * enemy's points through LevelProgress, and the collision-box route also plays a death sound that
 * depends on the enemy type. Register subscribes the block for drawing and updating and records
 * its position in a static list. Each update emits particles into a static particle system if one
 * is set, and UnRegister removes the collision box by the index that was kept when it was added.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Objects.Particles.PointSpriteParticles.ParticleSystems;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using Sprites.Objects;
using DALVEVIK.Enemies;

namespace DALVEVIK.StageElements
{
    class GrannyKillerBlock : AnimatedObject
    {

        private static int indexes = 0;
        private SAPRectangle collitionBox;
        private int index;
        /// <summary>
        /// Shared by all blocks and filled by Register with Y measured down from 720; nothing in
        /// this class removes entries.
        /// </summary>
        public static List<Vector3> Positions = new List<Vector3>();
        public static ParticleSystem particleSystem = null;
        private static int Multiplier = 2;

        private static Vector2 Offset = new Vector2(16, 16);

        public GrannyKillerBlock(Vector2 position, Sprite sprite, Rectangle boundingRectangle)
            : base(position, sprite, "Idle")
        {
            BoundingRectangle = boundingRectangle;
            TransformedBoundingRectangle = CalculateTransformedBoundingRectangle(position);

            // Collition Code
            collitionBox = new SAPRectangle(position, boundingRectangle.Width / 2, boundingRectangle.Height / 2);
            collitionBox.Friction = 1;
            collitionBox.Bounce = 1;
            collitionBox.Type = typeof(GrannyKillerBlock);
            collitionBox.justCollided += new SAPRectangle.collided(collitionBox_justCollided);
            // The returned index is kept so that UnRegister can remove this box.
            index = CollitionDetSAP.addLine(collitionBox);
            collitionBox.Owner = this;
            // End of Collition Code
        }

        private void collitionBox_justCollided(SAPRectangle collider, Vector2 movement, Vector2 othersmov)
        {
            // The match is on the exact Type tag EnemyBase, after which Owner is cast to
            // EnemyBase.
            if(collider.Type == typeof(EnemyBase))
            {
                ((EnemyBase)collider.Owner).Die();
                DALVEVIK.SaveGame.LevelProgress.Current.AddPoints(((EnemyBase)collider.Owner).Points, ((EnemyBase)collider.Owner).Position);
                if (((EnemyBase)collider.Owner).EnemyType.Equals("Hug"))
                {
                    // Each death cue is held to four copies playing at once, so many kills
                    // together don't stack more. Enemy types not named here die without a sound.
                    if(SoundManager.NumberPlaying("Hug_Death") < 4)
                        SoundManager.PlayCue("Hug_Death", this);
                }
                else if (((EnemyBase)collider.Owner).EnemyType.Equals("WalkingGranny"))
                {
                    if (SoundManager.NumberPlaying("Granny_Death") < 4)
                        SoundManager.PlayCue("Granny_Death", this);
                }
                else if (((EnemyBase)collider.Owner).EnemyType.Equals("RascalGranny"))
                {
                    if (SoundManager.NumberPlaying("Rascal_Death") < 4)
                        SoundManager.PlayCue("Rascal_Death", this);
                }
                else if (((EnemyBase)collider.Owner).EnemyType.Equals("TruckGranny"))
                {
                    if (SoundManager.NumberPlaying("Boss_Death") < 4)
                        SoundManager.PlayCue("Boss_Death", this);
                }
            }
        }

        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            GameState.Current.GetUpdateManager("BasicUpdateManager").Subscribe(this);
            Vector3 pos = new Vector3(Position, 0.0f);
            // Flips Y against 720: a block at Y 100 is stored as 620.
            pos.Y = 720 - Position.Y;
            Positions.Add(pos);
            UpdateNode();
        }

        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            // Unlike the collision-box handler, this one checks LevelProgress.Current before
            // awarding points and plays no sound.
            if (obj is DALVEVIK.Enemies.EnemyBase)
            {
                ((DALVEVIK.Enemies.EnemyBase)obj).Die();
                if (DALVEVIK.SaveGame.LevelProgress.Current != null)
                {
                    DALVEVIK.SaveGame.LevelProgress.Current.AddPoints(((DALVEVIK.Enemies.EnemyBase)obj).Points, ((DALVEVIK.Enemies.EnemyBase)obj).Position);
                }
            }
        }

        public override void Draw(float deltaTime)
        {
            base.Draw(deltaTime);
        }

        public override void UnRegister()
        {
            // The collision box is removed before the base unregisters the object.
            CollitionDetSAP.removeLine(index);
            base.UnRegister();
        }

        public override void Update(float deltaTime)
        {
            // With Multiplier at 2, each update adds two motionless particles at the block's
            // position; no particles are added while particleSystem is null.
            if (particleSystem != null)
            {
                for (int i = 0; i < Multiplier; i++)
                    particleSystem.AddParticle(Position, Vector2.Zero);
            }
        }
    }
}

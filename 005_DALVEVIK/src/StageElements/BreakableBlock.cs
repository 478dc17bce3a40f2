/*
 * A static world block that is registered with both the tree-based collision (collisionTypes) and
 * the sweep-and-prune block list. It breaks when touched by an object that implements
 * IBreakBreakables with that flag set. Breaking removes it from collision and switches it to the
 * "Break" animation; Draw then finishes the job by unregistering the block once that animation has
 * played through. Reset restores everything Break removed so the block can be reused, and
 * DestroyAllBlocks breaks every block in the current state.
 */
using System.Collections.Generic;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework;
using Sprites;
using Sprites.Objects;

namespace DALVEVIK.StageElements
{
    class BreakableBlock : AnimatedObject
    {
        protected SpriteAnimation Anim;
        protected SAPRectangle SapRectangle;

        public bool CollisionEnabled = true;
        public bool DrawEnabled = true;

        protected int sapindex = -1;
        private int lastframe = -1;
        
        public BreakableBlock(Vector2 position, Sprite sprite)
            : base(position, sprite, "Idle")
        {
            
            //Doing the collision detection stuff
            BoundingRectangle = new Rectangle(0, 0, 32, 32);
            TransformedBoundingRectangle = this.CalculateTransformedBoundingRectangle(position);
            // seed later holds the number of frames the break animation has left to play; Break
            // sets it, and Draw compares the current frame against NumFrames - seed.
            seed = 0;
            physicsTypes.Add(DeRail_2D.Components.Physics.StaticPhysicsTypes.PHYSICS_STATIC);
            collisionTypes.Add(CollisionTypes.CT_WORLD);
            collisionTypes.Add(CollisionTypes.CT_RIGHT);
            collisionTypes.Add(CollisionTypes.CT_LEFT);
            collisionTypes.Add(CollisionTypes.CT_UP);
            collisionTypes.Add(CollisionTypes.CT_DOWN);

            SapRectangle = new SAPRectangle(new Vector2(TransformedBoundingRectangle.Center.X, TransformedBoundingRectangle.Center.Y), 16, 16);
            SapRectangle.Type = typeof(BreakableBlock);
            SapRectangle.justCollided += new SAPRectangle.collided(SapOnCollide);
            SapRectangle.Collidable = Collidable.NONE;
            SapRectangle.Friction = 1;
            SapRectangle.Bounce = 1;
            SapRectangle.Owner = this;
            // sapindex stays -1 whenever the block is not in the SAP list, and both Break and
            // Reset rely on that.
            sapindex = CollitionDetSAP.addBlock(SapRectangle);
            Anim = sprite.GetAnimation(Animation);

        }
        /// <summary>
        /// Break returns true only for blocks still in the SAP list, so blocks that are already
        /// broken make no sound. The sound is capped at four playing copies.
        /// </summary>
        public static void DestroyAllBlocks()
        {
            for (int i = 0; i < GameState.Current.ObjectManager.Objects.Count; i++)
			{ 
                
				if( GameState.Current.ObjectManager.Objects[i] is BreakableBlock)
                {
                   if((GameState.Current.ObjectManager.Objects[i] as BreakableBlock).Break())
                   {
                       if (SoundManager.NumberPlaying("Break_1") < 4)
                           SoundManager.PlayCue("Break_1", GameState.Current);
                   }
                }
			}
        }
        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            DeRail_2D.Components.GameStates.GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            this.UpdateNode();
        }
        public void SapOnCollide(SAPRectangle rec, Vector2 movement, Vector2 othersmov)
        {
            List<TreeNode> possible = new List<TreeNode>();
            Node.GetIntersecting(ref TransformedBoundingRectangle, ref TransformedBoundingRectangle, ref possible, true);
            // The SAP callback only clears CollisionEnabled. The actual Break happens in the next
            // Draw, which finds sapindex still set.
            if (rec.Owner is DALVEVIK.Interfaces.IBreakBreakables && ((DALVEVIK.Interfaces.IBreakBreakables)rec.Owner).IBreakBreakables)
            {
                CollisionEnabled = false;
                if (SoundManager.NumberPlaying("Break_1") < 4)
                    SoundManager.PlayCue("Break_1", this);
            }
        }
        public override void OnCollide(DeRailObject obj, Vector2 me_v1, Vector2 me_v2, Vector2 other_v1, Vector2 other_v2)
        {
            if (!CollisionEnabled)
                return;
            // Tree-based collision breaks the block at once, without waiting for Draw.
            if (obj is DALVEVIK.Interfaces.IBreakBreakables && ((DALVEVIK.Interfaces.IBreakBreakables)obj).IBreakBreakables)
            {
                Break();
            }
            base.OnCollide(obj, me_v1, me_v2, other_v1, other_v2);
        }


        public override void Draw(float deltaTime)
        {
            // A disabled block goes through the break sequence here. First it runs a pending Break
            // if the SAP entry remains; on later frames it checks for the end of the animation.
            if(!CollisionEnabled)
            {
                if(sapindex != -1)
                {
                    Break();
                }
                else if(lastframe != Anim.CurrentFrame && Anim.CurrentFrame == Anim.NumFrames - seed)
                {
                    // The end frame NumFrames - seed equals the frame f the animation was on when
                    // Break ran. It is reached when the frame changes back to f, after one full
                    // cycle; for example, 6 frames broken at frame 2 give seed 4 and a target of
                    // 2.
                    this.UnRegister();
                    this.DrawEnabled = false;
                }
                // Removed from its tree node on every frame while disabled, so the tree no longer
                // holds it.
                Node.ParentNode.RemoveObject(this);
                lastframe = Anim.CurrentFrame;
            }
            if(DrawEnabled)
                base.Draw(deltaTime);

        }

        public override void UnRegister()
        {
            if (DrawManager != null)
            {
                DrawManager.Unsubscribe(this);
            }
            base.UnRegister();
        }

        /// <summary>
        /// Returns true only when this call removed the SAP entry, so a second Break returns false.
        /// </summary>
        public bool Break()
        {
            bool removed = false;
            this.CollisionEnabled = false;
            collisionTypes.Clear();
            if (sapindex >= 0)
            {
                CollitionDetSAP.removeBlock(sapindex);
                sapindex = -1;
                removed = true;
            }
            Animation = "Break";
            Anim = this.Sprite.GetAnimation(Animation);
            // Records the current frame f as NumFrames - f, which lets Draw recognise when the
            // animation has looped back to f.
            seed = (byte)(Anim.NumFrames - Anim.CurrentFrame);
            lastframe = Anim.CurrentFrame;
            return removed;
        }

        /// <summary>
        /// Re-adds what Break removed. The SAP entry and the draw subscription are added only if
        /// missing, so calling Reset on an unbroken block does not duplicate them.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            collisionTypes.Clear();
            collisionTypes.Add(CollisionTypes.CT_WORLD);
            collisionTypes.Add(CollisionTypes.CT_RIGHT);
            collisionTypes.Add(CollisionTypes.CT_LEFT);
            collisionTypes.Add(CollisionTypes.CT_UP);
            collisionTypes.Add(CollisionTypes.CT_DOWN);
            if (sapindex == -1)
            {
                sapindex = CollitionDetSAP.addBlock(SapRectangle);
            }
            if (DrawManager == null)
            {
                DeRail_2D.Components.GameStates.GameState.Current.GetDrawManager("BasicDrawManager").Subscribe(this);
            }
            this.DrawEnabled = true;
            this.CollisionEnabled = true;
        }
    }
}

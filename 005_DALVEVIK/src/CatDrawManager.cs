/*
 * Draws every subscribed object through the game's shared SpriteBatch and removes null subscribers
 * it meets on the way. The plain DrawLogic sorts back to front with alpha blending and restarts
 * the batch in chunks. The technique overload opens no batch of its own and passes the technique
 * on to each object. Both overloads then hand over to the base DrawLogic.
 */
using DeRail_2D;
using DeRail_2D.Components.Draw;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using Microsoft.Xna.Framework;
using Tilesets;
using DALVEVIK.Pacing;

namespace DALVEVIK
{
    public class CatDrawManager : DrawManager
    {
        public CatDrawManager (DeRailGame game, string name, int priority) : base (game, name, priority) {
        }

        public CatDrawManager(DeRailGame game)
            : base(game, "CatDrawManager", 1)
        {
        }

        public override void Update(float deltaTime)
        { 
            base.Update(deltaTime); 
        }
        public override void DrawLogic(float deltaTime)
        {
            // Counts objects drawn in the current batch. After 301 draws the batch is ended and
            // begun again with the same settings, so back-to-front sorting only holds within each
            // chunk.
            int count = 0;
            Game.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            foreach (DeRailObject obj in Subscribers) {
                if (count > 300) {
                    Game.SpriteBatch.End();
                    Game.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                    count = 0;
                }
                if (obj != null) obj.Draw(deltaTime, true);
                else
                {
                    // A null entry is first offered to the active state's ObjectManager; it is
                    // removed here directly only when that call reports false.
                    if (GameState.AnyoneActive)
                    { if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj)) Unsubscribe(obj); } // it is unsubscribed while drawing, because doing it while updating disturbs the subscribers
                    else Unsubscribe(obj);
                }
                count++;
            }
            Game.SpriteBatch.End();


            base.DrawLogic(deltaTime);
        }

        public override void DrawLogic(float deltaTime, string technique)
        {
            foreach (DeRailObject obj in Subscribers) 
            {
                if (obj != null) obj.Draw(deltaTime,false, technique);
                else
                {
                    if (GameState.AnyoneActive)
                    { if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj)) Unsubscribe(obj); } // it is unsubscribed while drawing, because doing it while updating disturbs the subscribers
                    else Unsubscribe(obj);
                }
            }
            base.DrawLogic(deltaTime, technique);
        }
    }
}

#region Includes
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
#endregion

namespace DeRail_2D.Components.Draw
{
    public class BasicDrawManager : DrawManager
    {
        #region Constructors
        public BasicDrawManager(DeRailGame game, string name, int priority) :
            base(game, name, priority) { }
        public BasicDrawManager(DeRailGame game) :
            base(game, "BasicDrawManager", 1) { }
        #endregion

        /// <summary>
        /// Calls base.DrawLogic, then continuously restarts the SpriteBatch
        /// to prevent texture thrashing.
        /// </summary>
        /// <param name="deltaTime">Time (in seconds) taken to render the last frame</param>
        public override void DrawLogic(float deltaTime)
        {
            // PERF: Start and end the sprite batch as few times as possible. This results in the
            // fewest amount of draw calls possible.  
            int i = 0; // since using foreach
            // Texture sort mode groups draws by texture within each Begin/End block.
            Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
            foreach (DeRailObject obj in Subscribers)
            {
                // The check runs before drawing, so each block holds 301 objects (i counts 0
                // through 300).
                if (i > 300) // change 300 to any number you want as the # to draw at the same time
                {
                    Game.SpriteBatch.End();
                    Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
                    i = 0;
                }
                

                if (obj != null)
                    obj.Draw(deltaTime, true);
                else
                {
                    if (GameState.AnyoneActive)
                    {
                        // Unsubscribe here is only called if the current state's object manager
                        // did not remove the entry.
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                            Unsubscribe(obj);
                    }
                    else Unsubscribe(obj);
                }

                i++;
            }
            // Closes the last block, so every Begin has a matching End.
            Game.SpriteBatch.End();

            base.DrawLogic(deltaTime);
        }

        /// <summary>
        /// Draws without a SpriteBatch block, passing false and the technique; nulls are removed
        /// the same way as above.
        /// </summary>
        public override void DrawLogic(float deltaTime, string technique)
        {
            foreach (DeRailObject obj in Subscribers)
            {
                if (obj != null)
                    obj.Draw(deltaTime, false, technique);
                else
                {
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                            Unsubscribe(obj);
                    }
                    else Unsubscribe(obj);
                }
            }

            base.DrawLogic(deltaTime, technique);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Draw
{
    /// <summary>
    /// A drawmanager that uses a octree to draw the scene
    /// </summary>
    public class OctreeDrawManager : DrawManager
    {
        /// <summary>
        /// The objects fetched from the tree for the current frame
        /// </summary>
        private List<DeRailObject> drawBuffer;

        /// <summary>
        /// Constructs a new OctreedrawManager
        /// </summary>
        /// <param name="game">The game to render with</param>
        /// <param name="name">THe name of the Component</param>
        /// <param name="priority">The rendering priority</param>
        public OctreeDrawManager(DeRailGame game, string name, int priority) : base(game, name, priority)
        {
        }

        /// <summary>
        /// Constructs a new OctreedrawManager
        /// </summary>
        /// <param name="game">The game to render with</param>
        public OctreeDrawManager(DeRailGame game) : base(game, "OctreeDrawManager", 1)
        {
        }

        /// <summary>
        /// Draw objects
        /// </summary>
        /// <param name="deltaTime">the time since the last update</param>
        public override void DrawLogic(float deltaTime)
        {

            // Counts objects drawn in the current batch; it drives the batch restart below.
            int drawnInBatch = 0;
            Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
            //Get the visible rect transformed from the camera view
            Rectangle visibleArea = DeRailGame.Instance.ViewPort.TransformedView;
            //Get all objects to draw from the objecttree
            drawBuffer = GameState.Current.ObjectManager.ObjectTree.GetObjects(ref visibleArea);
            foreach (DeRailObject obj in drawBuffer)
            {
                //If the object was registered with this drawmanager
                if (obj.DrawManager == this)
                {
                    //End the spritebatch to render the texture
                    if (drawnInBatch > 300)
                    {
                        Game.SpriteBatch.End();
                        Game.SpriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend);
                        drawnInBatch = 0;
                    }
                    // obj was already read through obj.DrawManager above, so a null entry has
                    // failed before this point.
                    if (obj != null)
                        obj.Draw(deltaTime, true);
                    else
                        //If the game is playing unsubscribe object to avoid errors
                        //otherwise don't be subscribed by this manager anymore
                        if (GameState.AnyoneActive)
                        {
                            if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                                Unsubscribe(obj);
                        }
                        else
                            Unsubscribe(obj);
                    drawnInBatch++;
                }
            }
            Game.SpriteBatch.End();

            base.DrawLogic(deltaTime);
        }

        /// <summary>
        /// Draw objects with a specified technique
        /// </summary>
        /// <param name="deltaTime">the time since the last update</param>
        /// <param name="technique">the name of the technique to use</param>
        public override void DrawLogic(float deltaTime, string technique)
        {
            // This technique path draws every subscriber with no culling and no batch, so the
            // objects must set up their own drawing.
            foreach (DeRailObject obj in Subscribers)
            {
                if (obj != null)
                    obj.Draw(deltaTime, false ,technique);
                else
                    //If the game is playing unsubscribe object to avoid errors
                    //otherwise don't be subscribed by this manager anymore
                    if (GameState.AnyoneActive)
                    {
                        if (!GameState.Current.ObjectManager.UnsubscribeFromDraw(obj))
                            Unsubscribe(obj);
                    }
                    else
                        Unsubscribe(obj);
            }

            base.DrawLogic(deltaTime, technique);
        }
    }
}

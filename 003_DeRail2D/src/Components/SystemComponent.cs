using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components
{
    /// <summary>
    /// The Base class for all Components
    /// </summary>
    public class SystemComponent
    {
        /// <summary>
        /// Should the component be ignored when the guide is active
        /// </summary>
        public bool IgnoreGuideOnUpdate = false;
        /// <summary>
        /// Should the component be ignored when the game is paused
        /// </summary>
        public bool IgnorePauseOnUpdate = false;
        /// <summary>
        /// Should the component be ignored when the guide is active
        /// </summary>
        public bool IgnoreGuideOnDraw = true;
        /// <summary>
        /// Should the component be ignored when the game is paused
        /// </summary>
        public bool IgnorePauseOnDraw = true;

        /// <summary>
        /// Update the component
        /// </summary>
        /// <param name="deltaTime">the time since the last update</param>
        /// <param name="guide">if the guide is active</param>
        /// <param name="paused">if the game is paused</param>
        public void Update(float deltaTime, bool guide, bool paused)
        {
            // The guide and pause gates are checked before the logic runs. By default updates are
            // skipped while the guide is open or the game is paused, while drawing goes on.
            if (guide && !IgnoreGuideOnUpdate)
                return;
            if (paused && !IgnorePauseOnUpdate)
                return;
            UpdateLogic(deltaTime, guide, paused);
        }
        /// <summary>
        /// Actual Update code
        /// </summary>
        /// <param name="deltaTime">the time since the last update</param>
        /// <param name="guide">if the guide is active</param>
        /// <param name="paused">if the game is paused</param>
        protected virtual void UpdateLogic(float deltaTime, bool guide, bool paused)
        {
            
        }
        /// <summary>
        /// Draw the component
        /// </summary>
        /// <param name="deltaTime">the time since the last update</param>
        /// <param name="guide">if the guide is active</param>
        /// <param name="paused">if the game is paused</param>
        public void Draw(float deltaTime, bool guide, bool paused)
        {
            // Both draw flags default to true, so drawing carries on under the guide and while
            // paused unless a subclass clears them.
            if (guide && !IgnoreGuideOnDraw)
                return;
            if (paused && !IgnorePauseOnDraw)
                return;
            DrawLogic(deltaTime, guide, paused);
        }
        /// <summary>
        /// Actual Draw code
        /// </summary>
        /// <param name="deltaTime">the time since the last update</param>
        /// <param name="guide">if the guide is active</param>
        /// <param name="paused">if the game is paused</param>
        protected virtual void DrawLogic(float deltaTime, bool guide, bool paused)
        {

        }
        /// <summary>
        /// Initialize should be used to preload components when the game gets started 
        /// </summary>
        public virtual void InitializeGame()
        {

        }
    }
}

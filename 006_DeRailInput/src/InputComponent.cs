/*
 * Hooks gamepad polling into the game loop: a lazily created singleton registers itself as a
 * pre-update component in InitializeGame, and each logic update refreshes the shared InputHelper.
 */
using DeRail_2D;
using DeRail_2D.Components;

namespace DeRailInput
{
    public class InputComponent : SystemComponent
    {

        #region Variables

        private static InputComponent instance;
        #endregion

        #region Get/Set
        public static InputComponent Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new InputComponent();
                }
                return instance;
            }
        }
        #endregion

        #region Constructors
        protected InputComponent()
            : base()
        {
        }
        #endregion 

        protected override void UpdateLogic(float deltaTime, bool guide, bool paused)
        {
            // Refresh moves each pad's current state into the previous slot, so press and release
            // checks compare against the last update.
            InputHelper.Instance.Refresh();
        }

        public override void InitializeGame()
        {
            DeRailGame.Instance.AddPreUpdateComponent(this);
            
        }
    }
}

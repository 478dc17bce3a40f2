/*
 * Singleton system component that, once InitializeGame registers it through AddPreUpdateComponent,
 * advances all sprites by calling SpriteManager.Update from UpdateLogic.
 */
using DeRail_2D.Components;
using Sprites;

namespace Sprites
{
    public class SpritesComponent : SystemComponent
    {
        private static SpritesComponent instance;
        public static SpritesComponent Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SpritesComponent();
                }
                return instance;
            }
        }

        protected SpritesComponent() : base() { }

        protected override void UpdateLogic(float deltaTime, bool guide, bool paused)
        {
            // The guide and paused flags are not checked, so sprites advance regardless of them.
            SpriteManager.Update(deltaTime);
        }
        
        public override void InitializeGame()
        {
            DeRail_2D.DeRailGame.Instance.AddPreUpdateComponent(this);
        }

    }
}

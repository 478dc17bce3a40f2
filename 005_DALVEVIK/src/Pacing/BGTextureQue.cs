/*
 * Loads a background texture by name from the "GUI\InGame\" content folder when the entry is
 * built. Execute hands that texture to the current state only if the state implements
 * IHasBGTexture.
 */
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.GameStates;
using DALVEVIK.Interfaces;



namespace DALVEVIK.Pacing
{
    public class BGTextureQue : PaceQue
    {
        public Texture2D Background;

        public BGTextureQue(float timing, string parameters) : base(timing)
        {
            // load a background texture with name
            Background = Demo.Current.Content.Load<Texture2D>("GUI\\InGame\\" + parameters);
        }

        public override void Execute()
        {
            if (GameState.Current is IHasBGTexture)
                (GameState.Current as IHasBGTexture).BGTexture = Background;  
        }
    }
}

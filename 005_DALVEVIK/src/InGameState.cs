/*
 * Shared game-state contract: game over, deletion flag, sound manager and fade phase; Cat sets
 * GameOver and FadeOut on death.
 */
using DeRail_2D.Components.Sound;

namespace DALVEVIK
{
    public enum FadeState { FadeIn, NoFade, FadeOut }
    public interface InGameState
    {
        bool GameOver { get; set; }
        bool ToDelete { get; set; }
        SoundManager SoundM { get; set; }
        FadeState FadeSt { get; set; }
    }
}

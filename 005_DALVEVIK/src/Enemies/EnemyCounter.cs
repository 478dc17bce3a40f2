/*
 * Keeps a static count of live enemies, which callers raise with NewEnemy and lower with
 * EnemyDeath, and fires a single registered callback when a death empties the count.
 */
namespace DALVEVIK.Enemies
{
    public class EnemyCounter
    {
        public static int NumLiveEnemies { get; protected set; }
        private static NoMoreEnemies onNoMoreEnemies;

        public static void OnNoMoreEnemies(NoMoreEnemies noMoreDelegate)
        {
            // Holds only one callback, and each call replaces the one set before.
            onNoMoreEnemies = noMoreDelegate;
        }

        public static void NewEnemy()
        {
            NumLiveEnemies++;
        }

        public static void EnemyDeath()
        {
            NumLiveEnemies--;
            // Clear sets the count to zero without firing the callback.
            if (NumLiveEnemies <= 0 && onNoMoreEnemies != null)
                onNoMoreEnemies();
        }

        public static void Clear()
        {
            NumLiveEnemies = 0;
        }

    }
}

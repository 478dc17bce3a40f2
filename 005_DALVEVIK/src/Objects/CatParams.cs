/*
 * Holds a cat's speed and its freezing and invincibility durations.
 */
namespace DALVEVIK.Objects
{
    public class CatParams
    {
        public float Speed;
        public float freezingTime;
        public float invincibleTime;
    }
}

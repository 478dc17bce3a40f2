/*
 * Contract for objects drawn with a float elapsed-time argument each call.
 */
namespace DALVEVIK.Interfaces
{
    public interface IDraw
    {
        void Draw(float deltaTime);
    }
}

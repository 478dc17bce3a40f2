/*
 * Declares a parameterless void delegate type named EmptyStack.
 */
namespace DALVEVIK.Pacing
{
    public delegate void EmptyStack();
}

/*
 * Declares a parameterless void delegate type named NoMoreEnemies.
 */
namespace DALVEVIK.Enemies
{
    public delegate void NoMoreEnemies();
}

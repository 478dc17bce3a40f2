/*
 * Names the attack kinds an enemy can have, with None first.
 */
namespace DALVEVIK.Enemies
{
    public enum Attack { None, Bite, Suicide, HugCannon}
}

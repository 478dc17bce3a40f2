/*
 * Enumerates ten world-object kinds, including blocks, ladders, spawns and player start.
 */
namespace DALVEVIK
{
    public enum WOType { WO_BLOCK, WO_LADDER, WO_ENEMYSPAWN, WO_ENEMYKILLER, WO_ANIMATED, WO_POWERUP, WO_BREAKABLE, WO_PLAYERSTART, WO_HUGCANNON, WO_DEADLY }
}

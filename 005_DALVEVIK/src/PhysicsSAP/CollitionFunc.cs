/*
 * Enumerates three options, MAX, MIN and AVERAGE, for PhysicsSAP.
 */
namespace DALVEVIK.PhysicsSAP
{
    public enum CollitionFunc { MAX, MIN, AVERAGE }
}

/*
 * Enumerates the HORIZONTAL and VERTICAL axes in the PhysicsSAP namespace.
 */
namespace DALVEVIK.PhysicsSAP
{
    public enum Axis { HORIZONTAL, VERTICAL }
}

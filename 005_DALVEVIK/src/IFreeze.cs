/*
 * Contract to freeze for a set time or indefinitely, unfreeze, and report state.
 */
using DeRail_2D.Components.Objects;

namespace DALVEVIK
{
    public interface IFreeze
    {
        void Freeze(float freezeTime);
        void Freeze();
        void UnFreeze();
        bool Frozen { get; }
    }
}

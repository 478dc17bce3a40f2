/*
 * Requires implementers to expose a read-only integer UniqueKey property.
 */
#region Includes
#endregion

namespace DeRail_2D.Utils.Collections
{
    public interface IHasKey
    {
        int UniqueKey { get; }
    }
}

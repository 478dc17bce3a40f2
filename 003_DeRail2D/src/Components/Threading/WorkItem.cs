/*
 * Declares a parameterless, void delegate type for units of work.
 */
#region Includes
#endregion

namespace DeRail_2D.Components.Threading
{
    public delegate void WorkItem();
}

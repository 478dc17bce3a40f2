/*
 * Declares a parameterless, void delegate in the root DeRail_2D namespace.
 */
namespace DeRail_2D
{
    public delegate void GuideDelegate();
}

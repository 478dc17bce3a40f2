/*
 * Internal contract with one read-write boolean property named like the interface itself.
 */
namespace DALVEVIK.Interfaces
{
    interface IBreakBreakables
    {
        bool IBreakBreakables { get;set;}
    }
}

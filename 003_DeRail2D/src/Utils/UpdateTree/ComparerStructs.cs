using System;
using System.Collections.Generic;
using DeRail_2D.Components.Update;

namespace DeRail_2D.Utils.UpdateTree
{
    /// <summary>
    /// Used to order the children of the updatetree after the object count
    /// </summary>
    public class ObjectNumberComparer : IComparer<UpdateTreeNode>
    {	
	    /// <summary>
	    /// Ascending order puts the child with the fewest objects first, and that child receives
	    /// new objects.
	    /// </summary>
	    public int Compare(UpdateTreeNode x , UpdateTreeNode y)
	    {
		    return x.NumberOfObjects.CompareTo(y.NumberOfObjects);
	    }
    }

    /// <summary>
    /// Used to order the children of the updatetree after the updatetime
    /// </summary>
    public class UpdateTimeComparer : IComparer<UpdateTreeNode>
    {	
        /// <summary>
        /// Ascending order puts the child with the smallest average update time first, so new work
        /// goes to the least loaded branch.
        /// </summary>
        public int Compare(UpdateTreeNode x, UpdateTreeNode y)
        {
            return x.AverageUpdateTime.CompareTo(y.AverageUpdateTime);
        }
    }

    /// <summary>
    /// Contains all modes and its properties
    /// </summary>
    public class UpdateTreeMode
    {
        /// <summary>
        /// Let nodes split up after object number
        /// </summary>
        public const int ObjectNumberMode = 0;
        /// <summary>
        /// Let nodes split up after updatetime
        /// </summary>
        public const int UpdateTimeMode = 1;

        /// <summary>
        /// OrderDistributor for child distribution after objectnumber
        /// </summary>
        public static ObjectNumberComparer ObjectNumberComparer = new ObjectNumberComparer();
        /// <summary>
        /// OrderDistributor for child distribution after updatetime
        /// </summary>
        public static UpdateTimeComparer UpdateTimeComparer = new UpdateTimeComparer();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace elmeTia.Utilities.DynamicQueryCreator
{
    public static class Cl_EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item at once (not deferred) and returns the items.
        /// </summary>
        public static IEnumerable<T> Foreach<T>(this IEnumerable<T> vrpItems, Action<T> vrpAction)
        {
            List<T> vrlItems = vrpItems.ToList();
            vrlItems.ForEach(vrpAction);
            return vrlItems;
        }
    }
}

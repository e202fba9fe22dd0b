/*
 * Holds a fixed list of items, each with an Id and a Symbol, enumerates them in stored order and
 * looks them up by either key; nothing can be added or removed after construction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace elmeTia.SystemInterfaces.Collection
{
    /// <summary>
    /// Klasa bazowa dla wszystkich list
    /// </summary>
    public class Cl_BaseCollection<T> : IEnumerable<T>
        where T: I_CollectionObject
    {
        private ICollection<T> vrcCollection;

        public Cl_BaseCollection()
        {
            vrcCollection = new List<T>();
        }

        public Cl_BaseCollection(IEnumerable<T> vrpEnumerable)
        {
            vrcCollection = vrpEnumerable.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return vrcCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return vrcCollection.GetEnumerator();
        }

        public T this[int vrpId]
        {
            // Returns default(T) when no item has this Id and throws InvalidOperationException
            // when two or more do.
            get { return vrcCollection.Where(x => x.Id == vrpId).SingleOrDefault(); }
        }

        public IEnumerable<T> this[string vrpSymbol]
        {
            // Filtering is deferred, so each enumeration rescans the list; no match gives an empty
            // sequence.
            get { return vrcCollection.Where(x => x.Symbol == vrpSymbol); }
        }
    }
}

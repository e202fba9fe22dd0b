namespace elmeTia.SystemInterfaces.Collection
{
    /// <summary>
    /// Key members used by the Cl_BaseCollection indexers: Id for a single lookup, Symbol for a
    /// filtered set.
    /// </summary>
    public interface I_CollectionObject
    {
        /// <summary>
        /// Identyfikator wewnętrzny
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Symbol
        /// </summary>
        string Symbol { get; }
    }
}

using System.Collections.Generic;

namespace elmeTia.Utilities.DynamicQueryCreator
{
    /// <summary>
    /// Table description handed by Cl_DynamicQueryCreator to the query objects.
    /// </summary>
    public interface I_QueryCreatorProperties
    {
        IEnumerable<Cl_Column> Columns { get; }
        string TableName { get; }
        string ColumnPrefix { get; }
        bool GenerateInsertColumns { get; }
        bool GenerateUpdateColumns { get; }
    }
}

/*
 * Holds one mapped column: its column name, the bound entity property, and identity and
 * primary-key flags.
 */
using System.Reflection;

namespace elmeTia.Utilities.DynamicQueryCreator
{
    public class Cl_Column
    {
        public string Name { get; set; }
        public PropertyInfo Property { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsPrimaryKey { get; set; }
    }
}

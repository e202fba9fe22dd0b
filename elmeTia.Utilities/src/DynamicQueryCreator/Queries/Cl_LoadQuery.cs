/*
 * Fixes the column list in the constructor, then lets callers chain Where calls that each store a
 * condition string and push their values into one numbered parameter list. CreateQuery joins
 * columns and conditions into the SELECT text on every call, and ExecuteScript binds the stored
 * parameters and maps each row onto a new T through the column properties, converting types as
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace elmeTia.Utilities.DynamicQueryCreator.Queries
{
    /// <summary>
    /// Builds and runs a SELECT of the mapped columns (and the audit columns when the creator asks
    /// for them); each Where adds an AND condition whose values are sent as parameters.
    /// </summary>
    public class Cl_LoadQuery<T>
    {
        private readonly I_QueryCreatorProperties vrcQueryCreatorProperties;
        private readonly List<Cl_Column> vrcColumns;
        private readonly List<string> vrcConditions = new List<string>();
        private readonly List<KeyValuePair<string, object>> vrcParameters = new List<KeyValuePair<string, object>>();

        public Cl_LoadQuery(I_QueryCreatorProperties vrpQueryCreatorProperties)
        {
            vrcQueryCreatorProperties = vrpQueryCreatorProperties;
            vrcColumns = vrpQueryCreatorProperties.Columns.ToList();

            var vrlColumnManager = new Cl_TypicalColumnManager<T>(vrpQueryCreatorProperties.ColumnPrefix);
            if (vrpQueryCreatorProperties.GenerateInsertColumns)
                vrcColumns.AddRange(vrlColumnManager.CreateUserInsertColumns());
            if (vrpQueryCreatorProperties.GenerateUpdateColumns)
                vrcColumns.AddRange(vrlColumnManager.CreateUserUpdateColumns());
        }

        public Cl_LoadQuery<T> Where<U>(Expression<Func<T, U>> vrpFieldSelector, U vrpValue)
        {
            // Example: Where(x => x.Id, 5) as the first condition adds "(id = @p0)" with @p0 bound
            // to 5, where id is the column mapped to Id.
            vrcConditions.Add(string.Format("({0} = {1})", GetColumn(vrpFieldSelector).Name, AddParameter(vrpValue)));
            return this;
        }

        public Cl_LoadQuery<T> Where<U>(Expression<Func<T, U>> vrpFieldSelector, IEnumerable<U> vrpValues)
        {
            // Each value gets its own parameter, so three values after one earlier condition give
            // "(col IN (@p1, @p2, @p3))".
            vrcConditions.Add(string.Format("({0} IN ({1}))", GetColumn(vrpFieldSelector).Name,
                string.Join(", ", vrpValues.Select(v => AddParameter(v)).ToList())));
            return this;
        }

        public string CreateQuery()
        {
            var vrlSelect = new StringBuilder();
            // With columns a and b, table t and no Where calls this yields "SELECT a,\r\nb\r\nFROM
            // t"; conditions follow joined by AND on separate lines.
            vrlSelect.AppendFormat("SELECT {0}\r\nFROM {1}", string.Join(",\r\n", vrcColumns.Select(c => c.Name)), vrcQueryCreatorProperties.TableName);
            if (vrcConditions.Any())
                vrlSelect.Append("\r\nWHERE ").Append(string.Join(" AND\r\n", vrcConditions));
            return vrlSelect.ToString();
        }

        /// <summary>
        /// Runs the query on an open connection and returns the rows read into new objects.
        /// </summary>
        public IEnumerable<T> ExecuteScript(SqlConnection vrpConnection)
        {
            var vrlResult = new List<T>();

            using (var vrlCommand = new SqlCommand(CreateQuery(), vrpConnection) { CommandType = CommandType.Text })
            {
                // Null values are bound as DBNull.Value; a parameter holding plain null counts as
                // not supplied.
                foreach (var vrlParameter in vrcParameters)
                    vrlCommand.Parameters.AddWithValue(vrlParameter.Key, vrlParameter.Value ?? DBNull.Value);

                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    while (vrlReader.Read())
                    {
                        // T needs a public parameterless constructor, or CreateInstance throws.
                        T vrlObject = Activator.CreateInstance<T>();
                        // Columns without a writable property are selected but not read back; each
                        // remaining column must be in the result set by name, or the reader
                        // throws.
                        foreach (var vrlColumn in vrcColumns.Where(c => c.Property != null && c.Property.CanWrite))
                        {
                            object vrlValue = vrlReader[vrlColumn.Name];
                            // A database NULL leaves the property at whatever value the
                            // constructor gave it.
                            if (vrlValue != DBNull.Value)
                                vrlColumn.Property.SetValue(vrlObject, ConvertValue(vrlValue, vrlColumn.Property.PropertyType), null);
                        }
                        vrlResult.Add(vrlObject);
                    }
                }
            }

            return vrlResult;
        }

        private string AddParameter(object vrpValue)
        {
            // Names come from the list's count, so they stay unique across all Where calls on this
            // query: @p0, @p1, and so on.
            string vrlName = "@p" + vrcParameters.Count;
            vrcParameters.Add(new KeyValuePair<string, object>(vrlName, vrpValue));
            return vrlName;
        }

        private Cl_Column GetColumn<U>(Expression<Func<T, U>> vrpFieldSelector)
        {
            // Only a direct member access such as x => x.Name is accepted; a selector the compiler
            // wraps in a conversion arrives as a UnaryExpression and throws here.
            var vrlMember = vrpFieldSelector.Body as MemberExpression;
            if (vrlMember == null)
                throw new InvalidOperationException();

            Cl_Column vrlColumn = vrcColumns.FirstOrDefault(c => c.Property != null && c.Property.Name == vrlMember.Member.Name);
            if (vrlColumn == null)
                throw new ArgumentException(string.Format("Właściwość {0} nie ma kolumny w tabeli {1}.", vrlMember.Member.Name, vrcQueryCreatorProperties.TableName));
            return vrlColumn;
        }

        private static object ConvertValue(object vrpValue, Type vrpPropertyType)
        {
            // Examples: a SQL int read into a long property goes through ChangeType, a tinyint
            // into an enum through Enum.ToObject, a string into a Guid through Guid.Parse.
            Type vrlType = Nullable.GetUnderlyingType(vrpPropertyType) ?? vrpPropertyType;
            if (vrlType.IsInstanceOfType(vrpValue))
                return vrpValue;
            if (vrlType.IsEnum)
                return Enum.ToObject(vrlType, vrpValue);
            if (vrlType == typeof(Guid))
                return Guid.Parse(Convert.ToString(vrpValue));
            return Convert.ChangeType(vrpValue, vrlType);
        }
    }
}

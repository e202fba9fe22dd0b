/*
 * Deletes one row by its primary key. CreateQuery builds a DELETE statement whose WHERE clause
 * ANDs one "(name = @name)" test for each primary-key column. ExecuteScript binds each of those
 * parameters from the matching property of the given object and runs the statement on the
 * connection, which must already be open.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace elmeTia.Utilities.DynamicQueryCreator.Queries
{
    public class Cl_DeleteByPrimaryQuery<T>
    {
        private readonly I_QueryCreatorProperties vrcQueryCreatorProperties;
        private readonly IEnumerable<Cl_Column> vrcColumns;

        public Cl_DeleteByPrimaryQuery( I_QueryCreatorProperties vrpQueryCreatorProperties )
        {
            vrcQueryCreatorProperties = vrpQueryCreatorProperties;
            vrcColumns = vrcQueryCreatorProperties.Columns;
        }





        public IEnumerable<T> ExecuteScript( SqlConnection vrpConnection, T vrpObject )
        {
            var obj = new List<T>();

            using ( var cmd = new SqlCommand( ) )
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = vrpConnection;

                cmd.CommandText = CreateQuery();


                var typeChecker = new Cl_NumericTypeChecker();

                // Uses the same IsPrimaryKey filter as CreateQuery, so each "@" + Name parameter
                // matches a placeholder in the command text.
                foreach ( var vrlColumn in vrcColumns.Where( c => c.IsPrimaryKey ) )
                {
                    // Numeric key values are passed as they are. Other values are formatted to
                    // strings, and a null value becomes an empty string.
                    if ( typeChecker.IsNumericType( vrlColumn.Property.PropertyType ) )
                        cmd.Parameters.AddWithValue( "@" + vrlColumn.Name, vrlColumn.Property.GetValue( vrpObject, null ) );
                    else
                        cmd.Parameters.AddWithValue( "@" + vrlColumn.Name, string.Format( "{0}", vrlColumn.Property.GetValue( vrpObject, null ) ) );
                }

                cmd.ExecuteNonQuery();
            }


            return obj;
        }




        public string CreateQuery()
        {
            var DELETEStatement = new StringBuilder();

            DELETEStatement.AppendFormat( "DELETE FROM {0} WHERE ", vrcQueryCreatorProperties.TableName );

            // For key columns Id and Code on table T this gives "DELETE FROM T WHERE (Id = @Id)
            // AND\r\n(Code = @Code)".
            DELETEStatement.Append( string.Join( " AND\r\n",
                vrcColumns.Where( c => c.IsPrimaryKey ).Select( c => string.Format( "({0} = @{0})", c.Name ) ) ) );

            return DELETEStatement.ToString();
        }

    }
}

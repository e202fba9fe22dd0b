/*
 * Answers count questions about a SQL Server database: whether a table name is listed in
 * INFORMATION_SCHEMA.TABLES, and how many rows of a table have a column equal to an int. Both
 * public methods go through the instance ExecuteScalar, which picks the connection, then the
 * static overload, which runs one parameterised command and turns DBNull into null.
 */
using System;
using System.Data.SqlClient;

namespace elmeTia.Utilities
{
    /// <summary>
    /// Questions about the database schema and content. Without a connection string it works on
    /// the shared Cl_Connection.Connection, otherwise on a connection of its own for each call.
    /// </summary>
    public class Cl_DatabaseManager
    {
        private readonly string vrcConnectionString;

        public Cl_DatabaseManager()
        {
        }

        public Cl_DatabaseManager(string vrpConnectionString)
        {
            vrcConnectionString = vrpConnectionString;
        }

        public bool IsTableExists(string vrpTableName)
        {
            return Convert.ToInt32(ExecuteScalar("select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_NAME = @name",
                new SqlParameter("@name", vrpTableName))) > 0;
        }

        /// <summary>
        /// Counts the rows of the table whose column holds the value.
        /// </summary>
        public int CheckValueExistsInDatabase(string vrpTableName, string vrpColumnName, int vrpValue)
        {
            // Table and column names cannot be SQL parameters, so they are bracket-quoted into the
            // text while the value stays a parameter.
            string vrlQuery = string.Format("select count(*) from {0} where {1} = @value", QuoteName(vrpTableName), QuoteName(vrpColumnName));
            return Convert.ToInt32(ExecuteScalar(vrlQuery, new SqlParameter("@value", vrpValue)));
        }

        private static string QuoteName(string vrpName)
        {
            // Doubling a closing bracket keeps the name inside one identifier: Order]x becomes
            // [Order]]x].
            return "[" + vrpName.Replace("]", "]]") + "]";
        }

        private object ExecuteScalar(string vrpQuery, SqlParameter vrpParameter)
        {
            // The shared connection is used as it is, neither opened nor closed here, so it must
            // already be open.
            if (vrcConnectionString == null)
                return ExecuteScalar(Cl_Connection.Connection, vrpQuery, vrpParameter);

            using (SqlConnection vrlConnection = new SqlConnection(vrcConnectionString))
            {
                vrlConnection.Open();
                return ExecuteScalar(vrlConnection, vrpQuery, vrpParameter);
            }
        }

        private static object ExecuteScalar(SqlConnection vrpConnection, string vrpQuery, SqlParameter vrpParameter)
        {
            using (SqlCommand vrlCommand = new SqlCommand(vrpQuery, vrpConnection))
            {
                vrlCommand.Parameters.Add(vrpParameter);
                object vrlResult = vrlCommand.ExecuteScalar();
                return vrlResult == DBNull.Value ? null : vrlResult;
            }
        }
    }
}

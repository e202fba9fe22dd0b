/*
 * Runs one SQL text command against the stored connection string, using a new connection for each
 * call.
 */
using System.Data;
using System.Data.SqlClient;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_ScriptExecutor
    {
        /// <summary>
        /// Protected so derived executors can open their own connections to the same database.
        /// </summary>
        protected readonly string vrcConnectionString;

        public Cl_ScriptExecutor(string vrpConnectionString)
        {
            vrcConnectionString = vrpConnectionString;
        }

        public void ExecuteCommand(string vrpCommandText)
        {
            using (SqlConnection _SqlConnection = new SqlConnection(vrcConnectionString))
            {
                _SqlConnection.Open();

                SqlCommand _SqlCommand = _SqlConnection.CreateCommand();

                // The timeout is 900 seconds, that is fifteen minutes, to allow long-running
                // scripts.
                _SqlCommand.CommandTimeout = 900;
                _SqlCommand.CommandType = CommandType.Text;
                _SqlCommand.CommandText = vrpCommandText;
                // The affected-row count is ignored; SQL errors propagate to the caller, and the
                // using block still closes the connection.
                _SqlCommand.ExecuteNonQuery();
            }
        }
    }
}

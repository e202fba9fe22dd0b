using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using SqlServerStandIn;

namespace Modules.Tests
{
    /// <summary>
    /// The SQL Server stand-in over a fresh data folder: one file per stored procedure that answers
    /// with rows, and an open connection to it, as the server hands one to every module call.
    /// </summary>
    internal sealed class Database : IDisposable
    {
        private readonly string lcs_Folder;
        private readonly TdsServer lcs_Server;

        /// <summary>vrpResults: procedure name, then its file text (a "name:type" header line, then rows; tab-separated).</summary>
        public Database(params string[] vrpResults)
        {
            lcs_Folder = Path.Combine(Path.GetTempPath(), "modules-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcs_Folder);
            for (int i = 0; i < vrpResults.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(lcs_Folder, vrpResults[i] + ".txt"), vrpResults[i + 1], new UTF8Encoding(false));
            }

            lcs_Server = new TdsServer(lcs_Folder);
            lcs_Server.Start();
            Connection = new SqlConnection(lcs_Server.ConnectionString);
            Connection.Open();
        }

        public SqlConnection Connection { get; }

        /// <summary>The logged calls of one procedure.</summary>
        public List<string> Calls(string vrpProcedure)
        {
            return lcs_Server.Calls.Where(c => c.StartsWith(vrpProcedure + " ") || c == vrpProcedure).ToList();
        }

        public void Dispose()
        {
            Connection.Dispose();
            lcs_Server.Dispose();
            Directory.Delete(lcs_Folder, true);
        }
    }
}

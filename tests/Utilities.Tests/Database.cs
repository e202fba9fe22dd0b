using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using elmeTia.Utilities;
using SqlServerStandIn;
using Xunit;

// The library keeps one shared connection (Cl_Connection), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Utilities.Tests
{
    /// <summary>
    /// The SQL Server stand-in over a fresh data folder, set as the library's shared connection
    /// the way the host program sets it at start.
    /// </summary>
    internal sealed class Database : IDisposable
    {
        private readonly string lcs_Folder;
        private readonly TdsServer lcs_Server;

        /// <summary>vrpResults: procedure name, then its file text (a "name:type" header line, then rows; tab-separated).</summary>
        public Database(params string[] vrpResults)
        {
            lcs_Folder = Path.Combine(Path.GetTempPath(), "utilities-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcs_Folder);
            for (int i = 0; i < vrpResults.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(lcs_Folder, vrpResults[i] + ".txt"), vrpResults[i + 1], new UTF8Encoding(false));
            }

            lcs_Server = new TdsServer(lcs_Folder);
            lcs_Server.Start();
            Cl_Connection.ConnectionString = lcs_Server.ConnectionString;
            Cl_Connection.Connection = new SqlConnection(lcs_Server.ConnectionString);
            Cl_Connection.Connection.Open();
        }

        public IReadOnlyList<string> AllCalls
        {
            get { return lcs_Server.Calls; }
        }

        /// <summary>The logged calls of one procedure.</summary>
        public List<string> Calls(string vrpProcedure)
        {
            return lcs_Server.Calls.Where(c => c.StartsWith(vrpProcedure + " ") || c == vrpProcedure).ToList();
        }

        public void Dispose()
        {
            Cl_Connection.Connection.Dispose();
            Cl_Connection.Connection = null;
            Cl_Connection.ConnectionString = null;
            lcs_Server.Dispose();
            Directory.Delete(lcs_Folder, true);
        }
    }
}

/*
 * Runs ClM_Object's count, change-count and confirmation calls over a real SqlConnection to the
 * TDS test server. The server answers from text files named after each procedure and logs each
 * call with its parameter values. The test then compares that log, in call order, with the exact
 * parameters sent, including NULL for missing object names and for a negative resume value.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using MobileBase.Buisness;
using MobileBase.Entity;
using SqlServerStandIn;
using Xunit;

namespace MobileBase.Tests
{
    /// <summary>ClM_Object's procedure calls against the SQL Server stand-in, with the database content in a data folder.</summary>
    public class ObjectProcedureTests
    {
        /// <summary>
        /// Takes procedure names and file texts in pairs and writes name.txt for each into a new
        /// folder under the temp path; the GUID keeps separate runs apart.
        /// </summary>
        private static string DataFolder(params string[] vrpFiles)
        {
            string lcs_Folder = Path.Combine(Path.GetTempPath(), "sqldata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcs_Folder);
            for (int i = 0; i < vrpFiles.Length; i += 2)
                File.WriteAllText(Path.Combine(lcs_Folder, vrpFiles[i] + ".txt"), vrpFiles[i + 1]);
            return lcs_Folder;
        }

        [Fact]
        public void CountChangesAndRecordingProceduresRun()
        {
            // Each file has a header of name:type columns, then tab-separated rows; a procedure
            // with no file returns no rows, as the customer count below does.
            string lcs_Folder = DataFolder("zzs_mob_CustomPricesCount", "count:int\n250\n",
                                           "sp_mob_ChangesCount", "count:int\ttimestamp:bigint\n12\t1700000000\n",
                                           "zzs_mob_PromotionsCount", "count:int\nNULL\n");
            using (TdsServer lcs_Server = new TdsServer(lcs_Folder))
            {
                lcs_Server.Start();
                using (SqlConnection lcc_Connection = new SqlConnection(lcs_Server.ConnectionString))
                {
                    lcc_Connection.Open();
                    Assert.Equal(250, ClM_Object.GetCount(lcc_Connection, "dev1", "zzs_mob_CustomPricesCount", 0));
                    // No rows: ExecuteScalar gives null, which counts as 0; a negative count sends @resume without a value.
                    Assert.Equal(0, ClM_Object.GetCount(lcc_Connection, "dev1", "zzs_mob_CustomPricesCustomerCount", -1));
                    // A NULL count counts as 0 as well.
                    Assert.Equal(0, ClM_Object.GetCount(lcc_Connection, "dev1", "zzs_mob_PromotionsCount", 1));
                    // A null third object name is passed as SQL NULL, and the single row gives
                    // Count 12 and Timestamp 1700000000.
                    ClE_ChangesCount lce_Changes = ClM_Object.GetChangesCount(lcc_Connection, "pr_id", "pk_id", null, "dev1");
                    Assert.Equal(12, lce_Changes.Count);
                    Assert.Equal(1700000000L, lce_Changes.Timestamp);
                    ClM_Object.ProcedureOK(lcc_Connection, 100, "dev1", "pr_id");
                    ClM_Object.ProcedureEND(lcc_Connection, "dev1", "pr_id", "");
                }
                Assert.Equal(new[]
                {
                    "zzs_mob_CustomPricesCount @device_id=dev1, @resume=0",
                    "zzs_mob_CustomPricesCustomerCount @device_id=dev1, @resume=NULL",
                    "zzs_mob_PromotionsCount @device_id=dev1, @resume=1",
                    "sp_mob_ChangesCount @objectname0=pr_id, @objectname1=pk_id, @objectname2=NULL, @dev_id=dev1",
                    "sp_mob_ProcedureOK @numberofrecords=100, @device_id=dev1, @objectname0=pr_id, @objectname1=NULL, @objectname2=NULL",
                    "sp_mob_ProcedureEND @device_id=dev1, @objectname0=pr_id, @objectname1=NULL, @objectname2=NULL",
                }, lcs_Server.Calls);
            }
            // The folder is deleted only after the using block has disposed the server that reads
            // it.
            Directory.Delete(lcs_Folder, true);
        }
    }
}

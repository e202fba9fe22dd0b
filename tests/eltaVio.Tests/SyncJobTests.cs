using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using eltaVio;
using eltaVio.Entity;
using SqlServerStandIn;
using Xunit;

namespace eltaVio.Tests
{
    /// <summary>
    /// The 006 sync jobs as 010 calls them (Cl_eltaVio), against the SQL Server stand-in whose data
    /// folder holds the rows each procedure returns.
    /// </summary>
    public class SyncJobTests : IDisposable
    {
        private readonly string mstr_Folder = Path.Combine(Path.GetTempPath(), "eltaVioTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null in tests that never call Open, hence the null check in Dispose.
        /// </summary>
        private TdsServer mcl_Server;

        public SyncJobTests()
        {
            Directory.CreateDirectory(mstr_Folder);
        }

        public void Dispose()
        {
            if (mcl_Server != null)
                mcl_Server.Dispose();
            Directory.Delete(mstr_Folder, true);
        }

        /// <summary>
        /// The first line is the column header as name:type pairs separated by tabs, and each
        /// further line is one row.
        /// </summary>
        private void Data(string vrpProcedure, params string[] vrpLines)
        {
            File.WriteAllLines(Path.Combine(mstr_Folder, vrpProcedure + ".txt"), vrpLines);
        }

        /// <summary>
        /// The caller disposes the connection, while the server is disposed in Dispose.
        /// </summary>
        private SqlConnection Open()
        {
            mcl_Server = new TdsServer(mstr_Folder);
            mcl_Server.Start();
            SqlConnection lcl_Connection = new SqlConnection(mcl_Server.ConnectionString);
            lcl_Connection.Open();
            return lcl_Connection;
        }

        /// <summary>A stream that hands out at most one byte a read, as a pipe may split a message.</summary>
        private sealed class OneByteAReadStream : MemoryStream
        {
            public OneByteAReadStream(byte[] vrpBuffer) : base(vrpBuffer) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Caps every read at one byte, so a reader that expects one Read to fill its
                // buffer would get a cut-off message.
                return base.Read(buffer, offset, Math.Min(count, 1));
            }
        }

        [Fact]
        public void PipeMessagesSplitAcrossReadsAreReadWhole()
        {
            MemoryStream lcl_Written = new MemoryStream();
            dalnoTiaServer.Utilities.StringStreamHelper lcl_Writer = new dalnoTiaServer.Utilities.StringStreamHelper(lcl_Written);
            lcl_Writer.WriteString("{\"io_dotyp\":2}");
            // Two messages go back to back into one stream, so the reader must find each boundary.
            lcl_Writer.WriteString("ok");

            dalnoTiaServer.Utilities.StringStreamHelper lcl_Reader = new dalnoTiaServer.Utilities.StringStreamHelper(new OneByteAReadStream(lcl_Written.ToArray()));
            Assert.Equal("{\"io_dotyp\":2}", lcl_Reader.ReadString());
            // Both messages come back whole and in order, even though each Read returns a single
            // byte.
            Assert.Equal("ok", lcl_Reader.ReadString());
        }

        [Fact]
        public void DeviceParametersTellStatusAndDiscountSettings()
        {
            // The markup is stored as text with a dot; the server runs under the Polish culture.
            Data("sp_mob_UserParametersList", "table:varchar\tname:varchar\tvalue:varchar",
                "tb_mob_user\tstatus\t2",
                "tb_mob_parameters\tpa_markup\t12.5",
                "LEO_SystemRabatowy_Ustawienia\tus_Ustawienie1\t7",
                "LEO_SystemRabatowy_Ustawienia\tus_Ustawienie2\tNULL");
            CultureInfo lcc_Culture = Thread.CurrentThread.CurrentCulture;
            // In pl-PL the decimal separator is a comma, so this checks that the stored "12.5" is
            // parsed regardless of culture. The culture belongs to the thread, hence the restore
            // in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                using (SqlConnection lcl_Connection = Open())
                {
                    Hashtable lht_Result = (Hashtable)JSON.JSON.JsonDecode(Cl_eltaVio.UserParametersGet(lcl_Connection, "DEV1", 2, "1.0"));
                    Assert.Equal("wait", lht_Result["status"]);
                    Hashtable lht_Params = (Hashtable)lht_Result["params"];
                    Assert.Equal(7, Convert.ToInt32(lht_Params["leoPricesConf1"]));
                    // The NULL setting comes out as 0.
                    Assert.Equal(0, Convert.ToInt32(lht_Params["leoPricesConf2"]));
                    Assert.Equal(12.5m, Convert.ToDecimal(lht_Params["markupValue"]));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = lcc_Culture;
            }
        }

        [Fact]
        public void FiscalStatusUpdateGoesOnToTheNextDocument()
        {
            // Builds a receipt row; for example, id 2 gives io_id 2 and io_idsys 102.
            Func<int, Hashtable> lcf_Receipt = id => new Hashtable { { "io_id", id }, { "io_idsys", 100 + id }, { "io_dotyp", 21 }, { "io_registerstatus", 1 } };
            Hashtable lht_Request = new Hashtable { { "deviceID", "DEV1" }, { "data", new ArrayList { lcf_Receipt(1), lcf_Receipt(2) } } };
            using (SqlConnection lcl_Connection = Open())
            using (SqlConnection lcl_Shared = new SqlConnection(mcl_Server.ConnectionString))
            {
                // The host program opens the connection the settings (Cl_Diagnostics) are read on.
                lcl_Shared.Open();
                // Cl_Connection.Connection is static and remains set after this test.
                elmeTia.Utilities.Cl_Connection.Connection = lcl_Shared;
                ArrayList lal_Result = (ArrayList)JSON.JSON.JsonDecode(Cl_eltaVio.OrderAdd(lcl_Connection, lht_Request, "", "", "Subiekt", mcl_Server.ConnectionString));
                // One result per receipt.
                Assert.Equal(2, lal_Result.Count);
            }
            // Counted after the connections close. Two procedure calls show that the second
            // receipt was reached after the first.
            Assert.Equal(2, mcl_Server.Calls.Count(c => c.StartsWith("sp_mob_FiscalStatusUpdate")));
        }

        [Fact]
        public void LicenceElementWithoutTermHasNoDueDate()
        {
            Hashtable lht_Row = new Hashtable { { "mce_id", 1 }, { "mce_me_id", 3 }, { "mce_licencetype", 3 }, { "mce_count", 2 },
                { "mce_licencenotermin", 1 }, { "mce_licencetermin", "2030-01-31" }, { "status", 1 }, { "us_id", 5 } };
            // When the no-term flag is 1, Due is null even though a term date is present.
            Assert.Null(new ClE_LicenceElement(lht_Row).Due);
            lht_Row["mce_licencenotermin"] = 0;
            // With the flag at 0, Due is the term date parsed from the text.
            Assert.Equal(new DateTime(2030, 1, 31), new ClE_LicenceElement(lht_Row).Due);
        }

        [Fact]
        public void PriceChangeWithZeroLevelOneIsSentAsDeletion()
        {
            // The eleven level suffixes "0" to "10".
            string[] lca_Levels = Enumerable.Range(0, 11).Select(i => i.ToString()).ToArray();
            // Header with two id columns, then 11 net-price, 11 gross-price and 11 currency
            // columns.
            string lcs_Header = "tc_Id:int\ttc_IdTowar:int\t" + string.Join("\t", lca_Levels.Select(i => "tc_CenaNetto" + i + ":decimal"))
                + "\t" + string.Join("\t", lca_Levels.Select(i => "tc_CenaBrutto" + i + ":decimal"))
                + "\t" + string.Join("\t", lca_Levels.Select(i => "tc_IdWaluta" + i + ":varchar"));
            // Puts the same price and currency in every level of a row.
            Func<int, string, string, string> lcf_Row = (id, price, currency) => id + "\t40\t" + string.Join("\t", lca_Levels.Select(i => price))
                + "\t" + string.Join("\t", lca_Levels.Select(i => price)) + "\t" + string.Join("\t", lca_Levels.Select(i => currency));
            // Row 8 has 12.50 PLN at every level, and row 9 has zeros everywhere.
            Data("sp_mob_PricesChangesList", lcs_Header, lcf_Row(8, "12.50", "PLN"), lcf_Row(9, "0", "0"));
            using (SqlConnection lcl_Connection = Open())
            {
                ArrayList lal_Result = (ArrayList)JSON.JSON.JsonDecode(Cl_eltaVio.ListPricesChanges(lcl_Connection, 100, 1000, 1, "DEV1"));
                // Each price goes out once per level 0..10.
                Assert.Equal(22, lal_Result.Count);
                // Entries 0 to 10 come from row 8 and 11 to 21 from row 9, so index 1 is row 8 at
                // level 1, sent as a kept price.
                Hashtable lht_Kept = (Hashtable)lal_Result[1];
                Assert.Equal(8, Convert.ToInt32(lht_Kept["pp_id"]));
                Assert.Equal(1, Convert.ToInt32(lht_Kept["syncType"]));
                Assert.Equal(12.5m, Convert.ToDecimal(lht_Kept["pp_pricenet"]));
                // Index 12 is row 9 at level 1. Its zero price goes out as a deletion with
                // syncType 0, keyed by "id" instead of "pp_id".
                Hashtable lht_Deleted = (Hashtable)lal_Result[12];
                Assert.Equal(9, Convert.ToInt32(lht_Deleted["id"]));
                Assert.Equal(0, Convert.ToInt32(lht_Deleted["syncType"]));
            }
            // The third numeric argument of ListPricesChanges reaches the procedure as
            // @packetnumber.
            Assert.Contains(mcl_Server.Calls, c => c.Contains("sp_mob_PricesChangesList") && c.Contains("@packetnumber=1"));
        }

        [Fact]
        public void RemovedImageChangeCarriesOnlyItsId()
        {
            // One image row with operation type 0 and every other column NULL.
            Data("sp_mob_ImagesChangesListNew", "zd_Id:int\tzd_IdTowar:int\tzd_Zdjecie:varbinary\tzd_Glowne:bit\tdb_operationtype:tinyint", "6\tNULL\tNULL\tNULL\t0");
            using (SqlConnection lcl_Connection = Open())
            {
                Hashtable lht_Image = (Hashtable)Assert.Single((ArrayList)JSON.JSON.JsonDecode(Cl_eltaVio.ListBinaryChangesNew(lcl_Connection, 1000, "DEV1", 2)));
                Assert.Equal(6, Convert.ToInt32(lht_Image["id"]));
                Assert.Equal(0, Convert.ToInt32(lht_Image["syncType"]));
                // A deletion carries only the id and syncType, with no photo field.
                Assert.False(lht_Image.ContainsKey("im_photo"));
            }
        }
    }
}

/*
 * Calls each module's list method directly with the open test connection and the procedure rows
 * written for that test, then parses the returned JSON into a list of tables. The checks cover how
 * rows become device fields: renamed keys, changed rows sent in full with syncType 1 against
 * deleted rows reduced to an id with syncType 0, decimal fractions, datetimes as epoch seconds,
 * and extra reads made while a list is still being read.
 */
using System;
using System.Collections;
using Xunit;

namespace Modules.Tests
{
    /// <summary>
    /// Each module builds its device packet from the rows its stored procedure returns.
    /// </summary>
    public class ModuleListTests
    {
        /// <summary>
        /// A JSON array of row objects decodes to an ArrayList of Hashtables; anything else fails
        /// the cast.
        /// </summary>
        internal static ArrayList Rows(string vrpJson)
        {
            return (ArrayList)JSON.JSON.JsonDecode(vrpJson);
        }

        /// <summary>
        /// Asserting the key first makes a missing field fail with its name instead of comparing
        /// against null.
        /// </summary>
        internal static object Field(object vrpRow, string vrpKey)
        {
            Hashtable lht_Row = (Hashtable)vrpRow;
            Assert.True(lht_Row.ContainsKey(vrpKey), "missing key " + vrpKey);
            return lht_Row[vrpKey];
        }

        [Fact]
        public void CustomPricesPriorityChangesComeFromThePriorityProcedure()
        {
            // The header gives each column's name and SQL type; rows follow, one per line,
            // tab-separated.
            using (Database db = new Database("zzs_mob_CustomPricesPriorityModifiedList",
                "xor_id:int\txor_obtyp:int\txor_obtyppow:int\txor_priorytet:int\n5\t2\t3\t1\n6\t0\t0\t0\n"))
            {
                ArrayList rows = Rows(CustomPrices.Cl_CustomPrices.ListPriorityModified(db.Connection, 50, 1, 1700000000L, "dev1"));

                Assert.Equal(2, rows.Count);
                // xor_id and xor_priorytet come out as cpr_id and cpr_priority.
                Assert.Equal(5, Convert.ToInt32(Field(rows[0], "cpr_id")));
                Assert.Equal(1, Convert.ToInt32(Field(rows[0], "cpr_priority")));
                Assert.Equal(1, Convert.ToInt32(Field(rows[0], "syncType")));
                // The second row goes out as a deletion: only its id 6 under id, with syncType 0.
                Assert.Equal(6, Convert.ToInt32(Field(rows[1], "id")));
                Assert.Equal(0, Convert.ToInt32(Field(rows[1], "syncType")));
            }
        }

        [Fact]
        public void CustomPricesNewValueKeepsItsFraction()
        {
            using (Database db = new Database("zzs_mob_CustomPricesNewValueList",
                "pw_id:int\tpw_pr_id:int\tpw_lp:int\tpw_iloscod:decimal\tpw_iloscdo:decimal\tpw_wartosc:decimal\tpw_xv_id:smallint\tpw_aktywny:smallint\tpw_opis:nvarchar\n" +
                "7\t3\t1\t1.5\t10\t12.75\t2\t1\tRabat\n"))
            {
                ArrayList rows = Rows(CustomPricesNew.Buisness.ClM_CustomPrice.ValuesList(db.Connection, "dev1", 50));

                Assert.Single(rows);
                Assert.Equal(7, Convert.ToInt32(Field(rows[0], "pw_id")));
                // Both 12.75 and 1.5 must keep their fractions through the JSON.
                Assert.Equal(12.75m, Convert.ToDecimal(Field(rows[0], "pw_wartosc")));
                Assert.Equal(1.5m, Convert.ToDecimal(Field(rows[0], "pw_iloscod")));
                Assert.Equal("Rabat", Field(rows[0], "pw_opis"));
            }
        }

        [Fact]
        public void DraroLioWeightingUoMChangesComeFromTheirOwnProcedure()
        {
            // NULL in a row file stands for a database NULL.
            using (Database db = new Database("sp_mob_CakeWeightinUomChangesList",
                "cwu_id:int\tcwu_UoM:nvarchar\tcwu_Selected:smallint\tcwu_Active:smallint\tcwu_UomType:int\tcwu_Timestamp:datetime\tdb_operationtype:smallint\n" +
                "4\tkg\t1\t1\t3\t1970-01-02 00:00:00\t1\n9\tg\t0\t0\t0\tNULL\t0\n"))
            {
                ArrayList rows = Rows(draroLio.Buisness.ClM_WeightingUoM.CakeWeightingUoMChangesList(db.Connection, 50, 1700000000L, "dev1"));

                Assert.Equal(2, rows.Count);
                Assert.Equal(4, Convert.ToInt32(Field(rows[0], "cwu_id")));
                Assert.Equal("kg", Field(rows[0], "cwu_UoM"));
                // 1970-01-02 00:00:00 becomes 86400 epoch seconds.
                Assert.Equal(86400L, Convert.ToInt64(Field(rows[0], "cwu_Timestamp")));
                // Row 9, with operation type 0 and a NULL timestamp, is sent as a deletion under
                // id.
                Assert.Equal(9, Convert.ToInt32(Field(rows[1], "id")));
            }
        }

        [Fact]
        public void DraroLioUserChangesComeFromTheUserProcedure()
        {
            using (Database db = new Database("sp_mob_BUserChangesList",
                "us_Id:int\tus_Login:nvarchar\tus_password:nvarchar\tus_FirstName:nvarchar\tus_LastName:nvarchar\tsyncType:smallint\n" +
                "12\tanna\tNULL\tAnna\tNowak\t1\n"))
            {
                ArrayList rows = Rows(draroLio.Buisness.ClM_Users.UsersChangesList(db.Connection, "dev1", 50, 1, 1700000000L));

                Assert.Single(rows);
                // us_Id and us_Login come out under tau_ names, and a NULL password does not drop
                // the row.
                Assert.Equal(12, Convert.ToInt32(Field(rows[0], "tau_id")));
                Assert.Equal("anna", Field(rows[0], "tau_login"));
                // AN matches the first letters of the first-name and last-name columns.
                Assert.Equal("AN", Field(rows[0], "tau_initials"));
            }
        }

        [Fact]
        public void CalbeNoDebtCollectionReadsTheSettlementWhileItsListIsOpen()
        {
            // The list reader stays open while 006 reads the settlement of a row not yet on the device
            // (dc_id0 NULL) on the same connection; the next row is then read on.
            using (Database db = new Database("sp_mob_DebtCollectionList",
                "zdr_id:int\tzdr_IdRozrachunku:int\tzdr_IdZadania:int\tdc_id0:int\n1\t70\t5\tNULL\n2\t71\t5\t9\n",
                "sp_mob_DocumentsSettlementGet",
                "dok_Id:int\tdok_Typ:int\tdok_MagId:int\tdok_NrPelny:nvarchar\tdok_DataWyst:datetime\tdok_DataMag:datetime\tdok_TerminRealizacji:datetime\t" +
                "dok_PlatnikId:int\tdok_OdbiorcaId:int\tdok_PlatTermin:datetime\tdok_Waluta:nvarchar\tdok_WartNetto:decimal\tdok_WartBrutto:decimal\t" +
                "dok_KwDoZaplaty:decimal\tdok_Tytul:nvarchar\tdok_Status:smallint\tdok_DoDokId:int\tnzf_IdKategorii:int\n" +
                "70\t2\tNULL\tFS 7/2024\tNULL\tNULL\tNULL\t11\t11\tNULL\tPLN\t100\t123\t23.5\tNULL\tNULL\tNULL\tNULL\n"))
            {
                // While reading row 1, whose dc_id0 is NULL, the module fetches its settlement on
                // the same connection; row 2 already has dc_id0 9 and gets no document.
                ArrayList rows = Rows(calbeNo.Buisness.ClM_DebtCollection.DebtCollectionList(db.Connection, "dev1", 50));

                Assert.Equal(2, rows.Count);
                Hashtable document = (Hashtable)Field(rows[0], "mvd_document");
                Assert.Equal("FS 7/2024", document["do_nrful"]);
                // do_nrful takes dok_NrPelny, and do_valrest takes the amount due 23.5, not the
                // net 100 or the gross 123.
                Assert.Equal(23.5m, Convert.ToDecimal(document["do_valrest"]));
                Assert.Equal(2, Convert.ToInt32(Field(rows[1], "mvd_id")));
                Assert.False(((Hashtable)rows[1]).ContainsKey("mvd_document"));
                // The settlement is requested once, by the row's zdr_IdRozrachunku 70.
                Assert.Contains("@nzf_Id=70", Assert.Single(db.Calls("sp_mob_DocumentsSettlementGet")));
            }
        }

        [Fact]
        public void MimeRoReportListAsksForEachReportsFilters()
        {
            using (Database db = new Database("sp_mob_ReportsList",
                "rp_id:int\trp_name:nvarchar\trp_x:nvarchar\trp_xname:nvarchar\trp_type:smallint\trp_due:bigint\n" +
                "21\tSprzedaz\tmonth\tMiesiac\t2\t86400\n"))
            {
                // For each report the module also calls sp_mob_FiltersList; with no file for it
                // the server returns no rows, so filters and values stay empty lists.
                ArrayList rows = Rows(mimeRo.Buisness.ClM_ReportsSynchronization.GetReports(db.Connection, "dev1", 50));

                Assert.Single(rows);
                Assert.Equal(21, Convert.ToInt32(Field(rows[0], "rp_id")));
                Assert.Equal("Sprzedaz", Field(rows[0], "rp_name"));
                Assert.Empty((ArrayList)Field(rows[0], "filters"));
                Assert.Empty((ArrayList)Field(rows[0], "values"));
                Assert.Contains("@report_id=21", Assert.Single(db.Calls("sp_mob_FiltersList")));
            }
        }

        [Fact]
        public void PackagesInventorySendsAddsWithTheirKeyAndDeletesWithId()
        {
            using (Database db = new Database("zzs_mob_PackageInventoryList",
                "in_id:int\tin_cu_id:int\tin_pd_id:int\tin_quantityplus:decimal\tin_quantityminus:decimal\tin_timestamp:datetime\n" +
                "1\t40\t2\t5\t1\t1970-01-02 00:00:00\n2\t0\t0\t0\t0\tNULL\n"))
            {
                ArrayList rows = Rows(Packages.Cl_Packages.ListInventory(db.Connection, 50, "dev1"));

                Assert.Equal(2, rows.Count);
                // Row 1 is a change sent with its in_ key and syncType 1; row 2 is a deletion sent
                // under id with syncType 0.
                Assert.Equal(1, Convert.ToInt32(Field(rows[0], "in_id")));
                Assert.Equal(1, Convert.ToInt32(Field(rows[0], "syncType")));
                // The quantity 5 comes back as a decimal.
                Assert.Equal(5m, Convert.ToDecimal(Field(rows[0], "in_quantityplus")));
                Assert.Equal(2, Convert.ToInt32(Field(rows[1], "id")));
                Assert.Equal(0, Convert.ToInt32(Field(rows[1], "syncType")));
            }
        }
    }
}

/*
 * Each test hands a device's packet of rows to a module's save or send method over the shared
 * connection that Database sets up, then checks the rows handed back and the parameter text logged
 * for the procedure call. The result files passed to Database decide what a procedure returns.
 * When none are passed, only the logged call is checked.
 */
using System;
using System.Collections;
using Xunit;

namespace Modules.Tests
{
    /// <summary>
    /// What a device sends back is written through the module's save procedure.
    /// </summary>
    public class SaveTests
    {
        /// <summary>
        /// The procedure's result file holds one int column with the value 1. The reply is expected
        /// to give back the same csnp_Id with csnp_Sync set to 1.
        /// </summary>
        [Fact]
        public void CakeSerialNumberPositionIsSaved()
        {
            // One row from the procedure stands for one row saved.
            using (Database db = new Database("sp_mob_CakeSerialNumberSave", "done:int\n1\n"))
            {
                Hashtable position = new Hashtable { { "csnp_Id", 3 }, { "csnp_ActualNumber", "A/15" }, { "csnp_ActualValue", 15 }, { "csnp_Timestamp", 86400L } };

                string reply = draroLio.Buisness.ClM_CakeSerialNumber.CakeSerialNumberSave(db.Connection, "dev1", new ArrayList { position });

                Hashtable saved = (Hashtable)Assert.Single(ModuleListTests.Rows(reply));
                Assert.Equal(3, Convert.ToInt32(saved["csnp_Id"]));
                Assert.Equal(1, Convert.ToInt32(saved["csnp_Sync"]));
                // One position must give exactly one save call, and its logged text must carry the
                // id, the number text and the value as parameters.
                string save = Assert.Single(db.Calls("sp_mob_CakeSerialNumberSave"));
                Assert.Contains("@csnp_id=3", save);
                Assert.Contains("A/15", save);
                Assert.Contains("@actualValue=15", save);
            }
        }

        [Fact]
        public void VisitNoteMissingItsSectionsGetsThemInFieldsets()
        {
            using (Database db = new Database())
            {
                // The html description has neither a desc nor a result section. The send must add
                // the mv_desc text inside a fieldset with a legend, and the mv_resulttext inside a
                // result element, before it calls the save procedure.
                Hashtable visit = new Hashtable
                {
                    { "mv_id", 1 }, { "mv_sysid", 40 }, { "mv_mv_id", 0 }, { "mv_name", "Wizyta" }, { "mv_date", 86400L }, { "mv_duration", 30 },
                    { "mv_htmldesc", "<html><body><dalnotia></dalnotia></body></html>" }, { "mv_desc", "Opis wizyty" }, { "mv_resulttext", "Zamowienie" },
                    { "events", new ArrayList() }
                };

                calbeNo.Buisness.ClM_Visit.VisitPacketSend(db.Connection, new ArrayList { visit }, "dev1");

                string save = Assert.Single(db.Calls("sp_mob_VisitPacketSave"));
                Assert.Contains("<fieldset><legend style=\"color:blue;\">&nbsp;Opis&nbsp;</legend><desc>Opis wizyty</desc></fieldset>", save);
                Assert.Contains("<result>Zamowienie</result>", save);
            }
        }

        [Fact]
        public void DebtCollectionRowSendsTheDeviceIdToTheProcedure()
        {
            using (Database db = new Database())
            {
                // The row's mvd_sysid of 9, not its mvd_id, is what must reach the procedure's
                // @zdr_id parameter.
                calbeNo.Buisness.ClM_DebtCollection.DebtCollectionPacketSend(db.Connection, new ArrayList { new Hashtable { { "mvd_id", 1 }, { "mvd_mv_sysid", 40 }, { "mvd_do_sysid", 70 }, { "mvd_sysid", 9 } } }, "dev1");

                Assert.Contains("@zdr_id=9", Assert.Single(db.Calls("sp_mob_DebtCollectionAdd")));
            }
        }
    }
}

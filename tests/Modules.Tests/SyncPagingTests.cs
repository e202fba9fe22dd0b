using System;
using System.Collections;
using Xunit;

namespace Modules.Tests
{
    /// <summary>
    /// The paging rules every module shares: the packet count, the empty packet and the OK/END
    /// confirmations the server sends on between packets.
    /// </summary>
    public class SyncPagingTests
    {
        [Fact]
        public void NoRowsGiveAnEmptyPacket()
        {
            using (Database db = new Database())
            {
                Assert.Empty(ModuleListTests.Rows(LorneRia.Buisness.ClM_Warehouses.WarehousesList(db.Connection, "dev1", 50)));
            }
        }

        [Fact]
        public void NothingPendingEndsTheTransferAtOnce()
        {
            using (Database db = new Database())
            {
                Hashtable count = (Hashtable)JSON.JSON.JsonDecode(Packages.Cl_Packages.InventoryCount(db.Connection, 50, "dev1", 0));

                Assert.Equal(0, Convert.ToInt32(count["packetCount"]));
                string end = Assert.Single(db.Calls("sp_mob_ProcedureEND"));
                Assert.Contains("in_id", end);
                Assert.Contains("@objectname1=NULL", end);
            }
        }

        [Fact]
        public void ResumedCountAddsThePacketsAlreadyHeld()
        {
            using (Database db = new Database("zzs_mob_CustomPricesCount", "count:int\n30\n"))
            {
                Hashtable count = (Hashtable)JSON.JSON.JsonDecode(CustomPrices.Cl_CustomPrices.CustomPricesCount(db.Connection, 100, "dev1", 2));

                Assert.Equal(230, Convert.ToInt32(count["count"]));
                Assert.Equal(3, Convert.ToInt32(count["packetCount"]));
                Assert.Empty(db.Calls("sp_mob_ProcedureEND"));
            }
        }

        [Fact]
        public void PacketConfirmationNamesTheModulesObjectsAndLeavesTheRestNull()
        {
            using (Database db = new Database())
            {
                LorneRia.Buisness.ClM_Customers.CustomerListOK(db.Connection, 50, "dev1");

                string ok = Assert.Single(db.Calls("sp_mob_ProcedureOK"));
                Assert.Contains("@numberofrecords=50", ok);
                Assert.Contains("leocp", ok);
                Assert.Contains("customers", ok);
                Assert.Contains("@objectname2=NULL", ok);
            }
        }
    }
}

/*
 * Both tests call a module's count method with a packet size and the number of packets the device
 * already holds. They then read the decoded JSON and check whether the transfer-end procedure was
 * called.
 */
using System;
using System.Collections;
using Xunit;

namespace Modules.Tests
{
    /// <summary>
    /// The paging rules every module shares: the packet count, and the END confirmation sent when
    /// nothing is pending.
    /// </summary>
    public class SyncPagingTests
    {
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

                // Expected values: 30 pending rows at 100 per packet make one packet, and with 2
                // already held that gives 3. The count is 30 plus 2 × 100 = 230. Because rows are
                // pending, no END call may be made.
                Assert.Equal(230, Convert.ToInt32(count["count"]));
                Assert.Equal(3, Convert.ToInt32(count["packetCount"]));
                Assert.Empty(db.Calls("sp_mob_ProcedureEND"));
            }
        }
    }
}

/*
 * Drives Cl_Session through its life. It answers IsObjectBlocked by querying tb_sys_Blockade and
 * refuses block and unblock before StartSession. It takes its guid from the row that StartSession
 * inserts and deletes that session row when disposed.
 */
using System;
using elmeTia.Utilities.Session;
using Xunit;

namespace Utilities.Tests
{
    public class SessionTests
    {
        [Fact]
        public void An_object_with_no_recent_blockade_row_is_free_and_blocking_needs_a_started_session()
        {
            const string lcs_Guid = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            using (var lcd_Database = new Database("session", "-- insert into tb_sys_Session\nse_guid:varchar\n" + lcs_Guid))
            {
                using (var lcs_Session = new Cl_Session(28, 7, "Jan Nowak"))
                {
                    // No blockade row comes back, so object 15 counts as free.
                    Assert.False(lcs_Session.IsObjectBlocked(15, 2));
                    Assert.Contains(lcd_Database.AllCalls, c => c.StartsWith("select * from tb_sys_Blockade") && c.Contains("@bl_obid=15") && c.Contains("@bl_prid=28"));

                    // Blocking and unblocking both need a started session, so both calls throw
                    // here.
                    Assert.Throws<ArgumentException>(() => lcs_Session.BlockObject(15, 2));
                    Assert.Throws<ArgumentException>(() => lcs_Session.UnblockObject(15, 2));

                    // The session's guid is the one the database returns for the inserted row.
                    lcs_Session.StartSession();
                    Assert.True(lcs_Session.IsSessionStarted);
                }
                // This is checked after the using block: disposing deletes the session by the guid
                // it received.
                Assert.Contains(lcd_Database.AllCalls, c => c.StartsWith("delete from tb_sys_Session where se_guid") && c.EndsWith("@se_guid=" + lcs_Guid));
            }
        }
    }
}

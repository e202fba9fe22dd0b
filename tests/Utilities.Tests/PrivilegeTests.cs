/*
 * Tests Cl_PrivilegeBase through a subclass whose Init declares the privileges. Building the
 * object writes each declared privilege under the number passed to the base constructor, which is
 * 28. It also reads the user, role and user-role grant tables. HasPrivilege then answers for a
 * user id from those grants, and only for declared symbols.
 */
using System;
using System.Linq;
using elmeTia.Utilities.Privilege.Utilities;
using Xunit;

namespace Utilities.Tests
{
    public class PrivilegeTests
    {
        private class TestPrivileges : Cl_PrivilegeBase
        {
            /// <summary>
            /// Init reads this field, so setting it only affects the next ReloadPrivileges.
            /// </summary>
            public bool Duplicate;

            public TestPrivileges() : base(28)
            {
            }

            protected override void Init()
            {
                var lcg_Group = CreateGroup("Dokumenty");
                // The trailing space in "DOC_EDIT " is trimmed: the stored symbol and the later
                // lookups both use "DOC_EDIT".
                InitPrivilege(lcg_Group, "DOC_EDIT ", "Edycja", "Edycja dokumentów");
                // A privilege may be placed in the default group instead of a named one.
                InitPrivilege(CreateDefaultGroup(), "DOC_PRINT", "Wydruk", "");
                // Declaring the same trimmed symbol a second time makes the reload throw
                // ArgumentException.
                if (Duplicate)
                    InitPrivilege(lcg_Group, "DOC_EDIT", "Edycja", "");
            }
        }

        [Fact]
        public void Declared_privileges_are_stored_for_the_program_and_checked_against_the_grants()
        {
            using (var lcd_Database = new Database())
            {
                var lcp_Privileges = new TestPrivileges();

                // No grant rows: the user has no privilege, and only declared symbols may be asked for.
                Assert.False(lcp_Privileges.HasPrivilege("DOC_EDIT", 7));
                // DOC_DELETE was never declared in Init, so asking for it throws.
                Assert.Throws<ArgumentException>(() => lcp_Privileges.HasPrivilege("DOC_DELETE", 7));
                Assert.False(lcp_Privileges.IsAdvanced());

                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("FROM tb_usr_Privilege") && c.EndsWith("@p0=28"));
                // Exactly two inserts run, one for each declared privilege, because no stored
                // privilege rows came back.
                Assert.Equal(2, lcd_Database.AllCalls.Count(c => c.Contains("INSERT INTO tb_usr_Privilege") && c.Contains("@prv_prid=28")));
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("@prv_symbol=DOC_EDIT,") && c.Contains("@prv_groupname=Dokumenty"));
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("FROM tb_usr_UserPrivilege"));
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("FROM tb_usr_RolePrivilege"));
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("FROM tb_usr_UserRole"));

                lcp_Privileges.Duplicate = true;
                Assert.Throws<ArgumentException>(() => lcp_Privileges.ReloadPrivileges());
            }

            // With the ids the database gives the inserted privileges, the user's grant is found.
            using (new Database("insert", "-- INSERT INTO tb_usr_Privilege\nID:decimal\n3",
                "grant", "-- FROM tb_usr_UserPrivilege\nup_id:int\tup_prid:int\tup_us_id:int\tup_prv_id:int\tup_active:bit\n1\t28\t7\t3\t1"))
            {
                // The inserted privilege gets id 3, and the grant row links user 7 to privilege 3
                // as active, so DOC_EDIT is found for user 7.
                Assert.True(new TestPrivileges().HasPrivilege("DOC_EDIT", 7));
            }
        }
    }
}

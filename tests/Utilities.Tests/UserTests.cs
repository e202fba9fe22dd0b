/*
 * Checks that Cl_MultiSystemFactory.GetUserSynchronizer runs a different stored procedure for each
 * E_SystemType. It also checks the user feature and attribute value managers: their reads filter
 * on active assignments, and the assignment lookup is skipped when an attribute has no values.
 */
using System;
using System.Linq;
using elmeTia.Utilities.MultiSystem.Utilities;
using elmeTia.Utilities.User.Business;
using Xunit;

namespace Utilities.Tests
{
    public class UserTests
    {
        [Fact]
        public void Navireo_users_are_synchronised_through_the_shared_procedure_with_the_system_number()
        {
            using (var lcd_Database = new Database())
            {
                new Cl_MultiSystemFactory(E_SystemType.Navireo).GetUserSynchronizer().SynchronizeUsers();

                // Calls filters the recorded calls by procedure name, and the shared procedure is
                // given the system type number as @systemtype.
                Assert.Equal(new[] { "sp_usr_SyncSubiektNavireo @systemtype=1" }, lcd_Database.Calls("sp_usr_SyncSubiektNavireo"));
            }
        }

        [Fact]
        public void Nexo_users_are_synchronised_through_their_own_procedure_and_other_systems_are_refused()
        {
            using (var lcd_Database = new Database())
            {
                new Cl_MultiSystemFactory(E_SystemType.Nexo).GetUserSynchronizer().SynchronizeUsers();

                // This procedure receives no system type argument.
                Assert.Equal(new[] { "sp_usr_SyncNexo" }, lcd_Database.Calls("sp_usr_SyncNexo"));
                // An unmapped system type throws in GetUserSynchronizer itself, before any
                // procedure is called.
                Assert.Throws<InvalidOperationException>(() => new Cl_MultiSystemFactory(E_SystemType.del_SYS).GetUserSynchronizer());
            }
        }

        [Fact]
        public void Features_and_attribute_values_of_a_user_are_read_from_active_assignments_only()
        {
            using (var lcd_Database = new Database())
            {
                Assert.Empty(new ClM_UserFeature().GetFullUserFeatureData(7));
                string lcs_Features = lcd_Database.AllCalls.Single(c => c.Contains("FROM tb_usr_UserFeature"));
                // The parameter values follow the SQL: @p0=1 is the active flag and @p1 is the
                // user id.
                Assert.Contains("(uf_active = @p0) AND\r\n(uf_us_id = @p1) @p0=1, @p1=7", lcs_Features);

                // An attribute without values cannot be in use: its assignments are not even looked up.
                Assert.False(new ClM_UserAttributeValue().IsAttributeInUse(9));
                // The attribute's values are read first, filtered by attribute id 9.
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("FROM tb_usr_AttributeValue") && c.EndsWith("@p0=9"));
                Assert.DoesNotContain(lcd_Database.AllCalls, c => c.Contains("FROM tb_usr_UserAttributeValue"));
            }
        }
    }
}

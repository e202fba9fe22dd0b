/*
 * Checks the SQL built by two managers. The first is a feature lookup with numbered parameters.
 * The second is ClM_ParameterValue.UpdateParameter, which inserts when the entity has no Id and
 * updates once the Id is set. Its audit columns and fields are filled from
 * Cl_ProgramProperties.User.
 */
using System;
using System.Linq;
using elmeTia.Utilities;
using elmeTia.Utilities.Parameter.Business;
using elmeTia.Utilities.Parameter.Entity;
using elmeTia.Utilities.User.Business;
using elmeTia.Utilities.User.Interface;
using Xunit;

namespace Utilities.Tests
{
    public class QueryBuilderTests
    {
        /// <summary>
        /// A fixed user gives the audit fields known values, and id 7 ends up in UserIdInsert and
        /// UserIdUpdate.
        /// </summary>
        private class TestUser : I_User
        {
            public int Id { get { return 7; } }
            public string FullName { get { return "Jan Nowak"; } }
            public string FirstName { get { return "Jan"; } }
            public string LastName { get { return "Nowak"; } }
        }

        [Fact]
        public void Managers_load_with_parameterised_filters_insert_new_rows_and_update_stored_ones()
        {
            // This is static state shared across tests, so the finally block clears it again.
            Cl_ProgramProperties.User = new TestUser();
            try
            {
                // The canned insert result supplies the new row's ID (41) and its insert date,
                // which UpdateParameter copies back into the entity.
                using (var lcd_Database = new Database("insert", "-- INSERT INTO tb_par_ParameterValue\nID:decimal\tDate:datetime\n41\t2026-12-14 10:30:00"))
                {
                    Assert.False(new ClM_UserFeature().IsFeatureInUse(4));
                    string lcs_Select = lcd_Database.AllCalls.Single(c => c.Contains("FROM tb_usr_UserFeature"));
                    Assert.StartsWith("SELECT uf_id,", lcs_Select);
                    Assert.Contains("uf_us_idins", lcs_Select);
                    // Parameters are numbered in the order of the filter clauses, and their values
                    // are appended after the SQL text.
                    Assert.Contains("WHERE (uf_active = @p0) AND\r\n(uf_fe_id = @p1) @p0=", lcs_Select);
                    Assert.EndsWith("@p1=4", lcs_Select);

                    var lcm_Manager = new ClM_ParameterValue();
                    var lce_Value = new ClE_ParameterValue { ParameterId = 3, Value = "x", Workstation = "" };
                    lcm_Manager.UpdateParameter(lce_Value);
                    string lcs_Insert = lcd_Database.AllCalls.Last();
                    Assert.Contains("INSERT INTO tb_par_ParameterValue", lcs_Insert);
                    // Only the text before SELECT SCOPE_IDENTITY() is checked, because the insert
                    // must not write the identity column pv_id.
                    Assert.DoesNotContain("pv_id", lcs_Insert.Substring(0, lcs_Insert.IndexOf("SELECT SCOPE_IDENTITY()")));
                    Assert.Contains("@pv_pa_id=3", lcs_Insert);
                    Assert.Contains("@pv_usnameins=Jan Nowak", lcs_Insert);
                    // An insert fills only the "ins" audit columns, while the update below fills
                    // only the "upd" ones.
                    Assert.DoesNotContain("pv_us_idupd", lcs_Insert);
                    Assert.Equal(7, lce_Value.UserIdInsert);
                    Assert.Equal(41, lce_Value.Id);
                    Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), lce_Value.DateInsert);

                    // A set Id switches UpdateParameter to an UPDATE keyed by pv_id.
                    lce_Value.Id = 12;
                    lcm_Manager.UpdateParameter(lce_Value);
                    string lcs_Update = lcd_Database.AllCalls.Last();
                    Assert.Contains("UPDATE tb_par_ParameterValue", lcs_Update);
                    Assert.Contains("pv_dateupd = @date", lcs_Update);
                    Assert.Contains("WHERE (pv_id = @pv_id)", lcs_Update);
                    Assert.Contains("@pv_id=12", lcs_Update);
                    Assert.DoesNotContain("pv_us_idins", lcs_Update);
                    Assert.Equal(7, lce_Value.UserIdUpdate);
                }
            }
            finally
            {
                Cl_ProgramProperties.User = null;
            }
        }
    }
}

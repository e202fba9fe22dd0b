/*
 * Exercises inMobilusParameters against a Database that starts with no parameter rows. It covers
 * typed reads through property selectors, SetValue updating both the value held in memory and
 * tb_prm_Parametr, and ReloadParameters replacing the held values with those from a fresh select.
 */
using System.Linq;
using elmeTia.Utilities.Exceptions;
using inMobilus.Common.License;
using inMobilus.Common.Parameter;
using Xunit;

namespace Utilities.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void Parameters_are_read_set_and_reloaded_from_the_program_parameter_table()
        {
            using (var lcd_Database = new Database())
            {
                var lcp_Parameters = new inMobilusParameters(new inMobilusLicence());

                // With no stored row, a nullable int reads as null and a bool reads as false.
                Assert.Null(lcp_Parameters.GetParameterValue<int?>(x => x.DocumentStatusOnSalesDocument));
                Assert.False(lcp_Parameters.GetParameterValue<bool>(x => x.LogDiagnostic));

                lcp_Parameters.SetValue(x => x.DocumentStatusOnSalesDocument, 3);
                lcp_Parameters.SetValue(x => x.LogDiagnostic, true);

                Assert.Equal(3, lcp_Parameters.GetParameterValue<int?>(x => x.DocumentStatusOnSalesDocument));
                Assert.True(lcp_Parameters.GetParameterValue<bool>(x => x.LogDiagnostic));
                // The update identifies the row by @prid=28 and by the property's name with the
                // pa_ prefix.
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("update tb_prm_Parametr") && c.Contains("@value=3") && c.Contains("@prid=28") && c.Contains("@name=pa_DocumentStatusOnSalesDocument"));

                // The database holds no parameter rows, so reading it again drops the values set above.
                lcp_Parameters.ReloadParameters();

                Assert.Null(lcp_Parameters.GetParameterValue<int?>(x => x.DocumentStatusOnSalesDocument));
                // Two selects run: the first load and the one issued by ReloadParameters.
                Assert.Equal(2, lcd_Database.AllCalls.Count(c => c.Contains("select pa_nazwa, pa_wartosc from tb_prm_Parametr")));
                // The indexer takes a raw parameter name and throws Cl_ParameterException for a
                // name it does not know.
                Assert.Throws<Cl_ParameterException>(() => lcp_Parameters["pa_NotDeclared"]);
            }
        }
    }
}

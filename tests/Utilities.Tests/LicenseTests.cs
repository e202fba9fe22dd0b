/*
 * The tests build the licence checker and the program registration logic over the Database
 * helper's server, then check the error codes and SQL each produces. The registration tests pass
 * an old and a new registration entity that differ only in version. They check what is written to
 * the database and what is copied from old to new.
 */
using System.IO;
using System.Linq;
using elmeTia.Utilities.License;
using elmeTia.Utilities.ProgramRegistration;
using elmeTia.Utilities.ProgramRegistration.Business;
using elmeTia.Utilities.ProgramRegistration.Entity;
using elmeTia.Utilities.Utilities;
using inMobilus.Common.Common;
using inMobilus.Common.License;
using Xunit;

namespace Utilities.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The checker is given null as its first argument, the common settings object and one
        /// licence-details type.
        /// </summary>
        private static Cl_LicenseChecker CreateChecker()
        {
            return new Cl_LicenseChecker(null, inMobilusCommon.Common, new I_LicenseDetails[] { new inMobilusLicence() });
        }

        [Fact]
        public void Licence_checker_refuses_when_no_licence_is_registered_or_the_file_is_not_a_licence()
        {
            using (new Database())
            {
                // With no result files given to Database, both program id 28 and id 0 are expected
                // to give NoLicenseFile.
                Assert.Equal(E_LicenseError.NoLicenseFile, CreateChecker().GetSavedLicenseInfo(28).ErrorCode);
                Assert.Equal(E_LicenseError.NoLicenseFile, CreateChecker().GetSavedLicenseInfo(0).ErrorCode);
            }

            string lcs_File = Path.GetTempFileName();
            File.WriteAllText(lcs_File, "not a licence");
            try
            {
                // A plain text file read as a licence must give EmptyOrNotValid rather than
                // NoLicenseFile.
                Assert.Equal(E_LicenseError.EmptyOrNotValid, CreateChecker().GetFileLicenseInfo(lcs_File).ErrorCode);
            }
            finally
            {
                File.Delete(lcs_File);
            }
        }

        /// <summary>
        /// Builds a registration for program id 28 with a fixed frame version and licence text, so
        /// two calls differ only in the version passed.
        /// </summary>
        private static ClE_ProgramRegistration Registration(string vrpVersion)
        {
            return new ClE_ProgramRegistration
            {
                ProgramId = 28, ProgramName = "inMobilus", ProgramVersion = vrpVersion,
                ApplicationFrameVersion = "2.0.0", License = "L"
            };
        }

        [Fact]
        public void Registering_the_same_program_again_writes_nothing()
        {
            using (var lcd_Database = new Database())
            {
                var lcr_Old = Registration("1.25.3.2");
                lcr_Old.Id = 5;
                lcr_Old.ProgramScriptsVersion = "1.0";

                new Cl_ProgramRegistration().VerifyProgramAndCommitToDatabase(new ClM_ProgramRegistration(), lcr_Old, Registration("1.25.3.2"));

                // Only SET statements may reach the database: the same version must cause neither
                // an update nor a history row.
                Assert.DoesNotContain(lcd_Database.AllCalls, c => !c.StartsWith("SET "));
            }
        }

        [Fact]
        public void Registering_a_new_version_updates_the_stored_row_and_adds_it_to_history()
        {
            using (var lcd_Database = new Database())
            {
                var lcr_Old = Registration("1.25.3.1");
                lcr_Old.Id = 5;
                lcr_Old.ProgramScriptsVersion = "1.0";
                var lcr_New = Registration("1.25.3.2");

                new Cl_ProgramRegistration().VerifyProgramAndCommitToDatabase(new ClM_ProgramRegistration(), lcr_Old, lcr_New);

                // The new entity must take the stored row's Id 5 and scripts version "1.0" from
                // the old one. One history save must point at row 5 with the new version.
                Assert.Equal(5, lcr_New.Id);
                Assert.Equal("1.0", lcr_New.ProgramScriptsVersion);
                string lcs_History = Assert.Single(lcd_Database.Calls("sp_pre_HistorySave"));
                Assert.Contains("@prh_pre_id=5", lcs_History);
                Assert.Contains("@prh_programver=1.25.3.2", lcs_History);
            }
        }
    }
}

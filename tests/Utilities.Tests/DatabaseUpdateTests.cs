/*
 * Both tests run schema-update code against the Database helper's server and check the progress
 * events it raises along with the SQL it sends. The first runs the migration runner to its latest
 * version. The second drives the frame script launcher for chosen system types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities;
using elmeTia.Utilities.DatabaseUpdate;
using elmeTia.Utilities.DatabaseUpdate.FluentMigrator;
using elmeTia.Utilities.MultiSystem.Utilities;
using elmeTia.Utilities.Scripts;
using Xunit;

namespace Utilities.Tests
{
    public class DatabaseUpdateTests
    {
        [Fact]
        public void Migrations_run_by_version_namespace_and_are_recorded_in_the_frame_version_table()
        {
            using (var lcd_Database = new Database())
            {
                // The before and after events are subscribed through I_MigratorRunner and append
                // their ScriptInfo text in order. So the expected list shows one migration, 2.0.0,
                // both starting and finishing.
                var lcr_Runner = new Cl_ApplicationFrameMigratorRunner();
                var lcl_Events = new List<string>();
                ((I_MigratorRunner)lcr_Runner).BeforeExecutedMigration += (s, e) => lcl_Events.Add(e.ScriptInfo);
                ((I_MigratorRunner)lcr_Runner).AfterExecutedMigration += (s, e) => lcl_Events.Add(e.ScriptInfo);

                lcr_Runner.MigrateToLatestVersion(Cl_Connection.ConnectionString);

                Assert.Equal(new[] { "Aktualizacja bazy danych do wersji: 2.0.0", "Zaktualizowano bazę danych do wersji: 2.0.0" }, lcl_Events);
                // The migration must alter the registration table to add pre_scriptsver, and then
                // insert its version row into the frame version table.
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("tb_pre_ProgramRegistration") && c.Contains("pre_scriptsver") && c.StartsWith("ALTER TABLE"));
                Assert.Contains(lcd_Database.AllCalls, c => c.Contains("INSERT INTO [dbo].[tb_ver_AppFrameVersionInfo]") && c.Contains("201501260200"));
            }
        }

        [Fact]
        public void Frame_scripts_are_taken_from_the_list_of_the_system_and_stop_at_a_script_without_text()
        {
            // Cl_AppFrameScriptsExecuter, which starts the launcher, reads Control.ModifierKeys,
            // which needs a display under Mono; the launcher is run directly here.
            using (var lcd_Database = new Database())
            {
                var lcl_Launcher = new Cl_AppFrameScriptLauncher(E_SystemType.Nexo, Cl_Connection.ConnectionString);
                var lcl_Events = new List<string>();
                lcl_Launcher.BeforeExecutedScript += (s, e) => lcl_Events.Add(e.ScriptInfo);

                // The script list is chosen by system type: Nexo gives Cl_NexoScriptList and
                // Navireo gives Cl_InsERTScriptList. The second launcher is built with an empty
                // connection string, since only the list is asked for.
                Assert.IsType<Cl_NexoScriptList>(lcl_Launcher.GetCurrentLicenseScripts());
                Assert.IsType<Cl_InsERTScriptList>(new Cl_AppFrameScriptLauncher(E_SystemType.Navireo, "").GetCurrentLicenseScripts());

                // The script texts are not in the repository, so the first script cannot run.
                Assert.Throws<InvalidOperationException>(() => lcl_Launcher.ExecuteAppFrameScripts());
                // Only the start event of the first script is raised before the exception, so the
                // run stops at that script.
                Assert.Equal(new[] { "Uruchamianie skryptu: Szkielet Aplikacji" }, lcl_Events);

                // Executing scripts for del_SYS is expected to be refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => new Cl_AppFrameScriptLauncher(E_SystemType.del_SYS, Cl_Connection.ConnectionString).ExecuteAppFrameScripts());
            }
        }
    }
}

/*
 * Decides whether the database needs its scripts and migrations. If so, it runs the script
 * launcher, then the migrator, then records the latest version. Events from both steps are
 * re-raised from this object with itself as sender, so a caller subscribes in one place.
 */
using System;
using elmeTia.Utilities.DatabaseUpdate;
using elmeTia.Utilities.Utilities;
using System.Windows.Forms;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_AppFrameScriptsExecuter : I_AppFrameScriptsExecuter
    {
        private readonly I_AppFrameVersionHelper vrcAppFrameVersionHelper;
        private readonly I_AppFrameScriptLauncher vrcAppFrameScriptLauncher;
        private readonly I_MigratorRunner vrcMigratorRunner;

        public event EventHandler<Cl_ScriptEventArgs> AfterExecutedScript;
        public event EventHandler<Cl_ScriptEventArgs> BeforeExecutedScript;

        public Cl_AppFrameScriptsExecuter(I_AppFrameVersionHelper vrpAppFrameVersionHelper, I_AppFrameScriptLauncher vrpAppFrameScriptLauncher, I_MigratorRunner vrpMigratorRunner)
        {
            vrcAppFrameVersionHelper = vrpAppFrameVersionHelper;
            vrcAppFrameScriptLauncher = vrpAppFrameScriptLauncher;
            vrcMigratorRunner = vrpMigratorRunner;
        }

        public void ExecuteAppFrameScripts()
        {
            // Holding exactly Shift and Alt, with no other modifier, forces the run; when they are
            // held, the version check is skipped by short-circuit.
            if (Control.ModifierKeys == (Keys.Shift | Keys.Alt) || vrcAppFrameVersionHelper.IsOldAppFrameVersionInDatabase(false))
            {
                vrcAppFrameScriptLauncher.AfterExecutedScript += AfterExecutedScriptMethod;
                vrcAppFrameScriptLauncher.BeforeExecutedScript += BeforeExecutedScriptMethod;

                vrcAppFrameScriptLauncher.ExecuteAppFrameScripts();

                // The migrator's events are forwarded through the same two events as the scripts'
                // events.
                vrcMigratorRunner.AfterExecutedMigration += AfterExecutedScriptMethod;
                vrcMigratorRunner.BeforeExecutedMigration += BeforeExecutedScriptMethod;

                // The migrator gets Cl_Connection.ConnectionString rather than a value passed to
                // this class.
                vrcMigratorRunner.MigrateToLatestVersion(Cl_Connection.ConnectionString);
                // Reached only if scripts and migrations both finish without throwing, so a
                // failure leaves the version info unsaved.
                vrcAppFrameVersionHelper.SaveLatestVersionInfo();
            }
        }

        private void AfterExecutedScriptMethod(object vrpSender, Cl_ScriptEventArgs vrpEventArgs)
        {
            if (AfterExecutedScript != null)
                AfterExecutedScript(this, vrpEventArgs);
        }

        private void BeforeExecutedScriptMethod(object vrpSender, Cl_ScriptEventArgs vrpEventArgs)
        {
            if (BeforeExecutedScript != null)
                BeforeExecutedScript(this, vrpEventArgs);
        }
    }
}

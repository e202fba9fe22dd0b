using System;
using elmeTia.Utilities.Scripts;

namespace elmeTia.Utilities.DatabaseUpdate
{
    /// <summary>
    /// Brings the database schema to the latest migration, reporting each step.
    /// </summary>
    public interface I_MigratorRunner
    {
        event EventHandler<Cl_ScriptEventArgs> AfterExecutedMigration;
        event EventHandler<Cl_ScriptEventArgs> BeforeExecutedMigration;

        void MigrateToLatestVersion(string vrpConnectionString);
    }
}

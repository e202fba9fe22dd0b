using FluentMigrator.Runner;
using elmeTia.SystemInterfaces.DatabaseUpdate;
using elmeTia.Utilities.Log.AppFrameLogger;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator
{
    /// <summary>
    ///     Runner aktualizacji bazy bazujący na FluentMigrator i ogólnie dostępnych algorytmach aktualizacji<para/>
    ///     Database update runner based on FluentMigrator and generally available update algoriths
    /// </summary>
    public class Cl_ApplicationFrameMigratorRunner : Cl_BaseMigrationRunner
    {
        /// <summary>
        /// The logger is set in the constructor so that the base runner logs through the shared
        /// application-frame logger.
        /// </summary>
        public Cl_ApplicationFrameMigratorRunner()
        {
            //Sets logger
            Logger = Cl_AppFrameLogger.Logger;
        }

        /// <summary>
        /// Only migrations whose namespace falls under this root are run by this runner.
        /// </summary>
        protected override string RootNamespace
        {
            get { return "elmeTia.Utilities.DatabaseUpdate.FluentMigrator.Migrations"; }
        }
    }
}

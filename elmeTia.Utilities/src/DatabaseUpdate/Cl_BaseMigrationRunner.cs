/*
 * Finds the version namespaces under RootNamespace, sorts them, and migrates each in turn with a
 * fresh FluentMigrator service provider whose type filter admits only that one namespace.
 * BeforeExecutedMigration, the optional Logger and AfterExecutedMigration report each version
 * inside the same loop. Every provider shares Cl_VersionTable, which FluentMigrator reads to skip
 * migrations already applied. A subclass supplies RootNamespace, and migrations are scanned in
 * both the subclass's assembly and this one.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Generators.SqlServer;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors;
using FluentMigrator.Runner.Processors.SqlServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NLog;
using elmeTia.Utilities.DatabaseUpdate;
using elmeTia.Utilities.DatabaseUpdate.FluentMigrator;
using elmeTia.Utilities.DatabaseUpdate.FluentMigrator.Migrations;
using elmeTia.Utilities.Scripts;

namespace elmeTia.SystemInterfaces.DatabaseUpdate
{
    /// <summary>
    /// Runs the FluentMigrator migrations found under RootNamespace, one version namespace at a
    /// time (e.g. "Migrations._2._0._0" is version 2.0.0), in ascending version order.
    /// </summary>
    public abstract class Cl_BaseMigrationRunner : I_MigratorRunner
    {
        public event EventHandler<Cl_ScriptEventArgs> AfterExecutedMigration;
        public event EventHandler<Cl_ScriptEventArgs> BeforeExecutedMigration;

        protected Logger Logger { get; set; }

        protected abstract string RootNamespace { get; }

        public void MigrateToLatestVersion(string vrpConnectionString)
        {
            // The root namespace holds the version table only; each child namespace is a version.
            var vrlVersions = new Cl_NamespaceGetter().GetNamespaces(RootNamespace)
                .Where(n => n.StartsWith(RootNamespace + "."))
                .Select(n => n.Substring(RootNamespace.Length + 1).Replace("_", ""))
                .Distinct();

            // A migration that throws ends the loop: later versions are not run, and
            // AfterExecutedMigration is not raised for the failing one.
            foreach (string vrlVersion in new Cl_VersionSorter().SortVersions(vrlVersions))
            {
                if (BeforeExecutedMigration != null)
                    BeforeExecutedMigration(this, new Cl_ScriptEventArgs(String.Format("Aktualizacja bazy danych do wersji: {0}", vrlVersion)));

                // Rebuilds the namespace from the version: the child "_2._0._0" became "2.0.0"
                // above, and here "2.0.0" turns back into RootNamespace + "._2._0._0".
                string vrlNamespace = RootNamespace + "._" + vrlVersion.Replace(".", "._");
                MigrateNamespace(vrpConnectionString, vrlNamespace);
                if (Logger != null)
                    Logger.Info("Zaktualizowano bazę danych do wersji {0}", vrlVersion);

                if (AfterExecutedMigration != null)
                    AfterExecutedMigration(this, new Cl_ScriptEventArgs(String.Format("Zaktualizowano bazę danych do wersji: {0}", vrlVersion)));
            }
        }

        private void MigrateNamespace(string vrpConnectionString, string vrpNamespace)
        {
            var vrlServices = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(r => r.AddSqlServer()
                    .WithGlobalConnectionString(vrpConnectionString)
                    .WithVersionTable(new Cl_VersionTable())
                    .ScanIn(GetType().Assembly, typeof(Cl_BaseMigrationRunner).Assembly).For.Migrations())
                .AddScoped<SqlServer2016Processor, Cl_SqlServerProcessor>()
                .Configure<TypeFilterOptions>(o =>
                {
                    // With NestedNamespaces off, the filter on one version's namespace does not
                    // also take migrations from namespaces nested below it.
                    o.Namespace = vrpNamespace;
                    o.NestedNamespaces = false;
                })
                .BuildServiceProvider(false);

            // Disposing the scope and the provider after each version releases the runner and its
            // processor before the next version builds its own.
            using (vrlServices)
            using (IServiceScope vrlScope = vrlServices.CreateScope())
            {
                vrlScope.ServiceProvider.GetRequiredService<IMigrationRunner>().MigrateUp();
            }
        }

        /// <summary>
        /// The SQL Server processor on System.Data.SqlClient, the client the rest of the program
        /// uses: FluentMigrator's own Microsoft.Data.SqlClient needs a native Windows library.
        /// </summary>
        private class Cl_SqlServerProcessor : SqlServer2016Processor
        {
            /// <summary>
            /// Hands SqlClientFactory.Instance to the base as the connection factory; the other
            /// arguments are resolved from the service provider, which registers this class for
            /// SqlServer2016Processor.
            /// </summary>
            public Cl_SqlServerProcessor(ILogger<SqlServer2016Processor> vrpLogger, SqlServer2008Quoter vrpQuoter, SqlServer2016Generator vrpGenerator,
                IOptionsSnapshot<ProcessorOptions> vrpOptions, IConnectionStringAccessor vrpConnectionStringAccessor, IServiceProvider vrpServiceProvider)
                : base(SqlClientFactory.Instance, vrpLogger, vrpQuoter, vrpGenerator, vrpOptions, vrpConnectionStringAccessor, vrpServiceProvider)
            {
            }
        }
    }
}

using FluentMigrator.Runner.VersionTableInfo;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator.Migrations
{
    /// <summary>
    ///     Klasa do ustawienia niestandardowej definicji tablicy wersji bazy<para />
    ///     Class for defining custom database version table
    /// </summary>
    [VersionTableMetaData]
    public class Cl_VersionTable : DefaultVersionTableMetaData
    {
        /// <summary>
        /// This replaces FluentMigrator's default version table name, so applied versions are
        /// recorded in this table. Renaming it makes every migration look unapplied.
        /// </summary>
        public override string TableName
        {
            get { return "tb_ver_AppFrameVersionInfo"; }
        }
    }
}

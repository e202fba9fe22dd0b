/*
 * Migration 201501071208 adds a nullable string column pre_scriptsver of length 10 to
 * tb_pre_ProgramRegistration, and Down drops it again.
 */
using FluentMigrator;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator.Migrations._2._0._0
{
    /// <summary>
    /// The runner orders and records migrations by this number, so it must stay unique and
    /// unchanged once applied.
    /// </summary>
    [Migration(201501071208)]
    public class M201501071208_AddProgramRegistrationCurrentScriptsColumn : Migration
    {
        public override void Up()
        {
            Alter.Table("tb_pre_ProgramRegistration").AddColumn("pre_scriptsver").AsString(10).WithColumnDescription("Wersja skryptów programu, która jako ostatnie zostały wykonane").Nullable();
        }

        public override void Down()
        {
            Delete.Column("pre_scriptsver").FromTable("tb_pre_ProgramRegistration");
        }
    }
}

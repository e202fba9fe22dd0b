/*
 * Widens three version columns of tb_pre_ProgramRegistration from 10 to 30 characters, and Down
 * narrows them back to 10.
 */
using FluentMigrator;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator.Migrations._2._0._0
{
    [Migration(201501260200)]
    public class M201501260200_ProgramRegistrationColumnsExpand : Migration
    {
        public override void Up()
        {
            Alter.Column("pre_appframver").OnTable("tb_pre_ProgramRegistration").AsString(30);
            Alter.Column("pre_programver").OnTable("tb_pre_ProgramRegistration").AsString(30);
            // Nullable is stated again because the altered definition replaces the old one, and
            // this column was added nullable by migration 201501071208.
            Alter.Column("pre_scriptsver").OnTable("tb_pre_ProgramRegistration").AsString(30).Nullable();
        }

        public override void Down()
        {
            // Any value longer than 10 characters stored after Up no longer fits the narrower
            // column on rollback.
            Alter.Column("pre_scriptsver").OnTable("tb_pre_ProgramRegistration").AsString(10).Nullable();
            Alter.Column("pre_programver").OnTable("tb_pre_ProgramRegistration").AsString(10);
            Alter.Column("pre_appframver").OnTable("tb_pre_ProgramRegistration").AsString(10);
        }
    }
}

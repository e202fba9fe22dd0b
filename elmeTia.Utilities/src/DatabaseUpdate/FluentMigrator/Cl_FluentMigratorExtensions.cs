using System.Linq;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;

namespace elmeTia.Utilities.DatabaseUpdate.FluentMigrator
{
    /// <summary>
    ///     Kontener na metody rozszerzajace syntax FluentMigratora<para/>
    ///     Extends FluentMigrator syntax
    /// </summary>
    public static class Cl_FluentMigratorExtensions
    {
        #region Helper methods
        /// <summary>
        /// Appends '_' only when the prefix does not already end with it, so "pre" and "pre_" both
        /// give "pre_". An empty string makes Last() throw, and a null prefix throws before
        /// anything is added.
        /// </summary>
        private static string CorrectPrefix(string vrpPrefix)
        {
            // Only the last character is checked, so "pre__" is kept as it is and no second
            // underscore is added.
            if (vrpPrefix.Last() != '_')
                vrpPrefix += '_';
            return vrpPrefix;
        }
        #endregion

        /// <summary>
        ///     Dodaje kolumne identyfikatora<para/>
        ///     Adds id column
        /// </summary>
        /// <param name="tableWithColumnSyntax">
        ///     Syntax miejsca wywolania<para/>
        ///     Call site syntax
        /// </param>
        /// <param name="vrpPrefix">
        ///     Prefix, ktory bedzie uzyty dla nazw kolumn identyfikatora dodawany na poczatek also (dlatego nie jest potrzebny '_' na koncu)<para/>
        ///     Prefix used for records id column names additionally added at beginning (this is the reason why '_' char is not needed at the end)
        /// </param>
        /// <returns></returns>
        public static ICreateTableColumnOptionOrWithColumnSyntax WithIdColumn(this ICreateTableWithColumnSyntax tableWithColumnSyntax, string vrpPrefix)
        {
            //Corrects prefix
            vrpPrefix = CorrectPrefix(vrpPrefix);

            // With prefix "pre" this creates a "pre_id" column of type int that is non-null, the
            // primary key and an identity.
            return tableWithColumnSyntax.WithColumn(vrpPrefix + "id").AsInt32().NotNullable()
                       .PrimaryKey().Identity().WithColumnDescription("Identyfikator");
        }

        /// <summary>
        ///     Dodaje standardowe kolumny wkladania wiersza (kolejno): idins, usnameins, dateins<para/>
        ///     Adds user insert standard columns in following order: idins, usnameins, dateins
        /// </summary>
        /// <param name="tableWithColumnSyntax">
        ///     Syntax miejsca wywolania<para/>
        ///     Call site syntax
        /// </param>
        /// <param name="vrpPrefix">
        ///     Prefix, ktory bedzie uzyty dla nazw kolumn identyfikatora dodawany na poczatek also (dlatego nie jest potrzebny '_' na koncu)<para/>
        ///     Prefix used for records id column names additionally added at beginning (this is the reason why '_' char is not needed at the end)
        /// </param>
        /// <returns></returns>
        public static ICreateTableColumnOptionOrWithColumnSyntax WithUserInsertColumns(this ICreateTableWithColumnSyntax tableWithColumnSyntax, string vrpPrefix)
        {
            //Corrects prefix
            vrpPrefix = CorrectPrefix(vrpPrefix);

            // These three columns are NotNullable, so every insert must supply the user id, user
            // name and date. With prefix "pre" the names are "pre_us_idins", "pre_usnameins" and
            // "pre_dateins".
            return tableWithColumnSyntax.WithColumn(vrpPrefix + "us_idins").AsInt32().NotNullable().WithColumnDescription("Identyfikator użytkownika wstawiającego wiersz")
                                        .WithColumn(vrpPrefix + "usnameins").AsString(100).NotNullable().WithColumnDescription("Nazwa użytkownika wstawiającego wiersz")
                                        .WithColumn(vrpPrefix + "dateins").AsDateTime().NotNullable().WithColumnDescription("Data wstawienia wiersza");
        }

        /// <summary>
        ///     Dodaje standardowe kolumny  modyfikacji wiersza (kolejno): idupd, usnameupd, dateupd<para/>
        ///     Adds user update standard columns in following order:  idupd, usnameupd, dateupd
        /// </summary>
        /// <param name="tableWithColumnSyntax">
        ///     Syntax miejsca wywolania<para/>
        ///     Call site syntax
        /// </param>
        /// <param name="vrpPrefix">
        ///     Prefix, ktory bedzie uzyty dla nazw kolumn identyfikatora dodawany na poczatek also (dlatego nie jest potrzebny '_' na koncu)<para/>
        ///     Prefix used for records id column names additionally added at beginning (this is the reason why '_' char is not needed at the end)
        /// </param>
        /// <returns></returns>
        public static ICreateTableColumnOptionOrWithColumnSyntax WithUserUpdateColumns(this ICreateTableWithColumnSyntax tableWithColumnSyntax, string vrpPrefix)
        {
            //Corrects prefix
            vrpPrefix = CorrectPrefix(vrpPrefix);

            // Unlike the insert columns these are Nullable, because a row that has never been
            // updated has no values here.
            return tableWithColumnSyntax.WithColumn(vrpPrefix + "us_idupd").AsInt32().Nullable().WithColumnDescription("Identyfikator użytkownika aktualizującego wiersz")
                                        .WithColumn(vrpPrefix + "usnameupd").AsString(100).Nullable().WithColumnDescription("Nazwa użytkownika aktualizującego wiersz")
                                        .WithColumn(vrpPrefix + "dateupd").AsDateTime().Nullable().WithColumnDescription("Data aktualizacji wiersza");
        }

        /// <summary>
        ///     Dodaje kolumne znacznika czasu<para/>
        ///     Adds timestamp column
        /// </summary>
        /// <param name="tableWithColumnSyntax">
        ///     Syntax miejsca wywolania<para/>
        ///     Call site syntax
        /// </param>
        /// <param name="vrpPrefix">
        ///     Prefix, ktory bedzie uzyty dla nazw kolumn identyfikatora dodawany na poczatek also (dlatego nie jest potrzebny '_' na koncu)<para/>
        ///     Prefix used for records id column names additionally added at beginning (this is the reason why '_' char is not needed at the end)
        /// </param>
        /// <returns></returns>
        public static ICreateTableColumnOptionOrWithColumnSyntax WithTimestampColumn(this ICreateTableWithColumnSyntax tableWithColumnSyntax, string vrpPrefix)
        {
            //Corrects prefix
            vrpPrefix = CorrectPrefix(vrpPrefix);

            // No nullability is set on this column, so the result depends on the FluentMigrator
            // and database default for this type.
            return tableWithColumnSyntax.WithColumn(vrpPrefix + "timestamp").AsDateTime().WithColumnDescription("Data modyfikacji wiersza");
        }
    }
}

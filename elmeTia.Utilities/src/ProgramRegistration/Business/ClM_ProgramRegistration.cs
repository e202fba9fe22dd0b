using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.ProgramRegistration.Entity;
using elmeTia.Utilities.DynamicQueryCreator;
using elmeTia.Utilities.DynamicQueryCreator.BaseManager;
using elmeTia.Utilities.MigrationTool;

namespace elmeTia.Utilities.ProgramRegistration.Business
{
    /// <summary>
    /// Manager for registration rows; loads go through the dynamic query builder, while history
    /// reads and writes go through stored procedures.
    /// </summary>
    public class ClM_ProgramRegistration : ClM_DynamicQueryBaseManager<ClE_ProgramRegistration>
    {

        #region Metody publiczne.

        /// <summary>
        /// Ładuje dane rejestracji programu, podając połączenie z bazą danych. 
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych.</param>
        /// <param name="vrpProgramId">[parametr opcjonalny] Id programu w tabeli ze wszystkimi programami w firmie.</param>
        /// <returns>Wszystkie dane dotyczące rejestracji programu włącznie z podaną licencją.</returns>
        public IEnumerable<ClE_ProgramRegistration> ProgramRegistrationLoad(SqlConnection vrpConnection, Int32 vrpProgramId = 0)
        {
            // A program id of 0 is passed to the filter like any other value; what 0 selects
            // depends on the query builder.
            return DynamicQueryBuilder.CreateLoadQuery()
                .Where(c => c.ProgramId, vrpProgramId)
                .ExecuteScript(vrpConnection);
        }
        /// <summary>
        /// Ładuje dane rejestracji programu, korzystając ze zdefiniowanej w rodowsiku deweloperskim ConnectionSetup'u. 
        /// </summary>
        /// <param name="vrpProgramId">[parametr opcjonalny] Id programu w tabeli ze wszystkimi programami w firmie.</param>
        /// <returns>Wszystkie dane dotyczące rejestracji programu włącznie z podaną licencją.</returns>
        public IEnumerable<ClE_ProgramRegistration> ProgramRegistrationLoad(Int32 vrpProgramId = 0)
        {
            // Checks the table first so a database without the registration table yields an empty
            // list instead of a query failure.
            Cl_DatabaseManager databaseManager = new Cl_DatabaseManager();

            // Only this overload checks for the table; the overload taking a connection queries
            // directly.
            return databaseManager.IsTableExists("tb_pre_ProgramRegistration") ? ProgramRegistrationLoad(Cl_Connection.Connection, vrpProgramId) : new List<ClE_ProgramRegistration>();
        }

        /// <summary>
        /// Ładuje historyczne dane rejestracji programu, podając połączenie z bazą danych. 
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych.</param>
        /// <param name="vrpProgramRegistrationHistoryId">[parametr opcjonalny] Id rekordu z listy historii w tabeli z ustawieniami rejestracji, służącej za osobnik referencyjny, od którego będą ładowane dane z tabeli historii.</param>
        /// <param name="vrpApplicationFrameVersion">[parametr opcjonalny] Wersja frameworku, którego zaczniemy ładować wersje programów dla wszystkich klas korzystających z ClE_ProgramProperties.</param>
        /// <returns>Wszystkie historyczne dane dotyczące rejestracji programu włącznie z podaną licencją od frameworka w wersji podanej jako parametry wejściowe.</returns>
        public IEnumerable<ClE_ProgramRegistrationHistory> HistoryLoad(SqlConnection vrpConnection, int vrpProgramRegistrationHistoryId = 0, string vrpApplicationFrameVersion = "")
        {
            // An empty list is returned when the procedure yields no rows.
            List<ClE_ProgramRegistrationHistory> result = new List<ClE_ProgramRegistrationHistory>();

            SqlCommand select = new SqlCommand("sp_pre_HistoryLoad") { CommandType = CommandType.StoredProcedure };

            SqlParameter parProgramRegistrationHistoryId = new SqlParameter("@prh_prid", SqlDbType.Int) { Direction = ParameterDirection.Input };
            // The framework version is sent as varchar(10), so a longer value is cut to the
            // parameter size.
            SqlParameter parApplicationFrameVersion = new SqlParameter("@prh_appframver", SqlDbType.VarChar, 10) { Direction = ParameterDirection.Input };

            select.Parameters.Add(parProgramRegistrationHistoryId);
            select.Parameters.Add(parApplicationFrameVersion);
            
            // The connection must already be open; this method neither opens nor closes it.
            select.Connection = vrpConnection;

            parProgramRegistrationHistoryId.Value = vrpProgramRegistrationHistoryId;
            parApplicationFrameVersion.Value = vrpApplicationFrameVersion;

            // Wykonaj kwerendę.
            using(SqlDataReader sqlDataReader = select.ExecuteReader())
            {
                while(sqlDataReader.Read())
                {
                    var pregistrationHistory = new ClE_ProgramRegistrationHistory();

                    // Each column is checked for DBNull so missing values keep the property
                    // default (0 or null) instead of failing the conversion.
                    if(sqlDataReader["prh_id"] != DBNull.Value)
                    {
                        pregistrationHistory.Id = Convert.ToInt32(sqlDataReader["prh_id"]);
                    }
                    // The prh_prid column fills ProgramId here, while ProgramRegistrationId is
                    // never set and stays 0.
                    if(sqlDataReader["prh_prid"] != DBNull.Value)
                    {
                        pregistrationHistory.ProgramId = Convert.ToInt32(sqlDataReader["prh_prid"]);
                    }
                    if(sqlDataReader["prh_appframver"] != DBNull.Value)
                    {
                        pregistrationHistory.ApplicationFrameVersion = Convert.ToString(sqlDataReader["prh_appframver"]);
                    }
                    if(sqlDataReader["prh_programname"] != DBNull.Value)
                    {
                        pregistrationHistory.ProgramName = Convert.ToString(sqlDataReader["prh_programname"]);
                    }
                    if(sqlDataReader["prh_programver"] != DBNull.Value)
                    {
                        pregistrationHistory.ProgramVersion = Convert.ToString(sqlDataReader["prh_programver"]);
                    }
                    if(sqlDataReader["prh_license"] != DBNull.Value)
                    {
                        pregistrationHistory.License = Convert.ToString(sqlDataReader["prh_license"]);
                    }
                    result.Add(pregistrationHistory);
                }
                // Closing inside the using block is redundant with Dispose but harmless.
                sqlDataReader.Close(); // Zamknij DataReader.
            }

            return result;
        }
        /// <summary>
        /// Ładuje historyczne dane rejestracji programu, korzystając ze zdefiniowanej w rodowsiku deweloperskim ConnectionSetup'u. 
        /// </summary>
        /// <param name="vrpProgramRegistrationHistoryId">[parametr opcjonalny] Id rekordu z listy historii w tabeli z ustawieniami rejestracji, służącej za osobnik referencyjny, od którego będą ładowane dane z tabeli historii.</param>
        /// <param name="vrpApplicationFrameVersion">[parametr opcjonalny] Wersja frameworku, którego zaczniemy ładować wersje programów dla wszystkich klas korzystających z ClE_ProgramProperties.</param>
        /// <returns>Wszystkie historyczne dane dotyczące rejestracji programu włącznie z podaną licencją od frameworka w wersji podanej jako parametry wejściowe.</returns>
        public IEnumerable<ClE_ProgramRegistrationHistory> HistoryLoad(int vrpProgramRegistrationHistoryId = 0, string vrpApplicationFrameVersion = "")
        {
            return HistoryLoad(Cl_Connection.Connection, vrpProgramRegistrationHistoryId, vrpApplicationFrameVersion);
        }
        /// <summary>
        /// Tworzy historyczny zapis danych rejestracji programu, podając połączenie z bazą danych. 
        /// </summary>
        /// <param name="vrpConnection">Połączenie z bazą danych.</param>
        /// <param name="vrpProgramRegistration">Obiekt z danymi z tabeli rejestracji, który chcemy zapisać do tabeli historii.</param>
        public void AddToHistory(SqlConnection vrpConnection, ClE_ProgramRegistration vrpProgramRegistration)
        {
            // The command is not disposed and runs on the caller's connection, which must be open.
            IDbCommand insert = new SqlCommand("sp_pre_HistorySave");

            insert.CommandType = CommandType.StoredProcedure;

            SqlParameter parProgramRegistrationId = new SqlParameter("@prh_pre_id", SqlDbType.Int) { Direction = ParameterDirection.Input };
            SqlParameter parProgramId = new SqlParameter("@prh_prid", SqlDbType.Int) { Direction = ParameterDirection.Input };
            // The varchar parameters have no size, so the size is inferred from each value.
            SqlParameter parApplicationFrameVersion = new SqlParameter("@prh_appframver", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
            SqlParameter parProgramName = new SqlParameter("@prh_programname", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
            SqlParameter parProgramVersion = new SqlParameter("@prh_programver", SqlDbType.VarChar) { Direction = ParameterDirection.Input };
            SqlParameter parLicense = new SqlParameter("@prh_license", SqlDbType.VarChar) { Direction = ParameterDirection.Input };

            insert.Parameters.Add(parProgramRegistrationId);
            insert.Parameters.Add(parProgramId);
            insert.Parameters.Add(parApplicationFrameVersion);
            insert.Parameters.Add(parProgramName);
            insert.Parameters.Add(parProgramVersion);
            insert.Parameters.Add(parLicense);

            insert.Connection = vrpConnection;

            // The registration's Id goes into @prh_pre_id, linking the history row to its source
            // row.
            parProgramRegistrationId.Value = vrpProgramRegistration.Id;
            parProgramId.Value = vrpProgramRegistration.ProgramId;
            parApplicationFrameVersion.Value = vrpProgramRegistration.ApplicationFrameVersion;
            parProgramName.Value = vrpProgramRegistration.ProgramName;
            parProgramVersion.Value = vrpProgramRegistration.ProgramVersion;
            // A null string property is passed as a CLR null, which ADO.NET does not send as a
            // database NULL; callers should fill all fields.
            parLicense.Value = vrpProgramRegistration.License;

            insert.ExecuteNonQuery();
        }
        /// <summary>
        /// Tworzy historyczny zapis danych rejestracji programu, korzystając ze zdefiniowanej w rodowsiku deweloperskim ConnectionSetup'u. 
        /// </summary>
        /// <param name="vroProgramRegistration">Obiekt z danymi z tabeli rejestracji, który chcemy zapisać do tabeli historii.</param>
        public void AddToHistory(ClE_ProgramRegistration vroProgramRegistration)
        {
            AddToHistory(Cl_Connection.Connection, vroProgramRegistration);
        }

        #endregion

        #region Metody przeciążone.

        /// <summary>
        /// Maps entity properties to tb_pre_ProgramRegistration columns with the "pre" prefix;
        /// column names must match the table and the procedures.
        /// </summary>
        protected override DynamicQueryCreator.Cl_DynamicQueryBuilder<ClE_ProgramRegistration> GetDynamicQueryBuilder()
        {
            Cl_DynamicQueryCreator<ClE_ProgramRegistration> vrlClDynamicQueryCreator = new Cl_DynamicQueryCreator<ClE_ProgramRegistration>("tb_pre_ProgramRegistration", "pre", false);

            // Id is the identity primary key, so its value comes from the database on insert.
            vrlClDynamicQueryCreator.AddColumn(c => c.Id).AsIdentity().AsPrimaryKey().EndCreateColumn()
                .AddColumn(c => c.ProgramId, "pre_prid").EndCreateColumn()
                .AddColumn(c => c.ApplicationFrameVersion, "pre_appframver").EndCreateColumn()
                .AddColumn(c => c.ProgramName, "pre_programname").EndCreateColumn()
                .AddColumn(c => c.ProgramVersion, "pre_programver").EndCreateColumn()
                .AddColumn(c => c.License, "pre_license").EndCreateColumn()
                .AddColumn(c => c.ProgramScriptsVersion, "pre_scriptsver").EndCreateColumn();

            return vrlClDynamicQueryCreator.GetDynamicQuery();
        }

        #endregion
    }
}

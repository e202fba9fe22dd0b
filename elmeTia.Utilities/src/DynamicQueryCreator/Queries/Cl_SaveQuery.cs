/*
 * Builds the insert's column list from the creator's columns plus, when GenerateInsertColumns is
 * set, the insert audit columns, and hands it to Cl_SaveUpdateQueryManager, which writes the SQL
 * and binds the values. Insert date columns are registered separately with AddDateColumn.
 * ExecuteScript binds values from the object and the user given to the constructor, then passes
 * the first returned row to UpdateColumns.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using elmeTia.Utilities.User.Interface;

namespace elmeTia.Utilities.DynamicQueryCreator.Queries
{
    /// <summary>
    /// Inserts an object; the new identity and the server date are written back into it.
    /// </summary>
    public class Cl_SaveQuery<T>
    {
        private readonly I_QueryCreatorProperties vrcQueryCreatorProperties;
        private readonly I_User vrcUser;
        private readonly Cl_SaveUpdateQueryManager<T> vrcQueryManager;

        public Cl_SaveQuery(I_QueryCreatorProperties vrpQueryCreatorProperties, I_User vrpUser)
        {
            vrcQueryCreatorProperties = vrpQueryCreatorProperties;
            vrcUser = vrpUser;

            // Only the insert audit columns are written by an insert; the update ones stay empty.
            var vrlColumnManager = new Cl_TypicalColumnManager<T>(vrpQueryCreatorProperties.ColumnPrefix);
            List<Cl_Column> vrlColumns = vrpQueryCreatorProperties.Columns.ToList();
            List<Cl_Column> vrlUserColumns = vrpQueryCreatorProperties.GenerateInsertColumns
                ? vrlColumnManager.CreateUserInsertColumns().ToList() : new List<Cl_Column>();
            vrlColumns.AddRange(vrlUserColumns);

            vrcQueryManager = new Cl_SaveUpdateQueryManager<T>(vrpQueryCreatorProperties.ColumnPrefix, vrlColumns);
            // Date registration covers only the audit columns added above; the creator's own
            // columns are never registered here, even if they hold dates.
            foreach (Cl_Column vrlColumn in vrlUserColumns.Where(c => vrlColumnManager.IsDateInsertColumn(c)))
                vrcQueryManager.AddDateColumn(vrlColumn);
        }

        public string CreateQuery()
        {
            return vrcQueryManager.CreateSaveQuery(vrcQueryCreatorProperties.TableName);
        }

        public T ExecuteScript(SqlConnection vrpConnection, T vrpObject)
        {
            using (var vrlCommand = new SqlCommand(CreateQuery(), vrpConnection) { CommandType = CommandType.Text })
            {
                vrcQueryManager.AddCommandParameters(vrlCommand, vrpObject, vrcUser);
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    // If the command returns no row, the object is returned as it was passed in.
                    if (vrlReader.Read())
                        vrcQueryManager.UpdateColumns(vrlReader, vrpObject);
                }
            }
            return vrpObject;
        }
    }
}

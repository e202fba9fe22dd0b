/*
 * Mirrors the insert query with the update audit columns: the creator's columns plus, when
 * GenerateUpdateColumns is set, the update audit columns go to Cl_SaveUpdateQueryManager, which
 * writes the UPDATE text and binds values from the object and the user. Update date columns are
 * registered with AddDateColumn, and the first row the command returns is passed to UpdateColumns.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using elmeTia.Utilities.User.Interface;

namespace elmeTia.Utilities.DynamicQueryCreator.Queries
{
    /// <summary>
    /// Updates the row matched by the primary key columns; the server date is written back into the object.
    /// </summary>
    public class Cl_UpdateByPrimaryQuery<T>
    {
        private readonly I_QueryCreatorProperties vrcQueryCreatorProperties;
        private readonly I_User vrcUser;
        private readonly Cl_SaveUpdateQueryManager<T> vrcQueryManager;

        public Cl_UpdateByPrimaryQuery(I_QueryCreatorProperties vrpQueryCreatorProperties, I_User vrpUser)
        {
            vrcQueryCreatorProperties = vrpQueryCreatorProperties;
            vrcUser = vrpUser;

            // Only the update audit columns are written, so the insert ones keep their stored values.
            var vrlColumnManager = new Cl_TypicalColumnManager<T>(vrpQueryCreatorProperties.ColumnPrefix);
            List<Cl_Column> vrlColumns = vrpQueryCreatorProperties.Columns.ToList();
            // With GenerateUpdateColumns off the list is empty, so no audit column is added and
            // none is registered as a date column below.
            List<Cl_Column> vrlUserColumns = vrpQueryCreatorProperties.GenerateUpdateColumns
                ? vrlColumnManager.CreateUserUpdateColumns().ToList() : new List<Cl_Column>();
            vrlColumns.AddRange(vrlUserColumns);

            vrcQueryManager = new Cl_SaveUpdateQueryManager<T>(vrpQueryCreatorProperties.ColumnPrefix, vrlColumns);
            foreach (Cl_Column vrlColumn in vrlUserColumns.Where(c => vrlColumnManager.IsDateUpdateColumn(c)))
                vrcQueryManager.AddDateColumn(vrlColumn);
        }

        public string CreateQuery()
        {
            return vrcQueryManager.CreateUpdateQuery(vrcQueryCreatorProperties.TableName);
        }

        /// <summary>
        /// The connection must already be open, as SqlCommand does not open it.
        /// </summary>
        public T ExecuteScript(SqlConnection vrpConnection, T vrpObject)
        {
            using (var vrlCommand = new SqlCommand(CreateQuery(), vrpConnection) { CommandType = CommandType.Text })
            {
                vrcQueryManager.AddCommandParameters(vrlCommand, vrpObject, vrcUser);
                using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                {
                    // No returned row leaves the object as it was; the same object is returned
                    // either way.
                    if (vrlReader.Read())
                        vrcQueryManager.UpdateColumns(vrlReader, vrpObject);
                }
            }
            return vrpObject;
        }
    }
}

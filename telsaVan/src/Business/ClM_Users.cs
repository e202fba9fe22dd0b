/*
 * Reads and deletes users through two stored procedures. GetUsersList maps each returned row to a
 * ClE_User, and RemoveUser deletes one user by id. Each call opens its own connection, passes any
 * failure on to the caller and closes the connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using telsaVan.Entity;
using System.Data;
using telsaVan.Utilities;

namespace telsaVan.Business
{
    class ClM_Users : Cl_Common
    {
        /// <summary>
        /// Get all inMobilus users list.
        /// </summary>
        /// <returns>inMobilus users list</returns>
        internal static List<ClE_User> GetUsersList()
        {
            // Rows are appended in the order the procedure returns them; an empty result gives an
            // empty list, not null.
            List<ClE_User> res = new List<ClE_User>();
            using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    sqlConn.Open();
                    SqlCommand sqlCom = new SqlCommand("sp_mob_ConfUsersList");
                    sqlCom.Connection = sqlConn;
                    sqlCom.CommandType = CommandType.StoredProcedure;
                    // Wrapping the already configured command in using disposes it once reading
                    // ends.
                    using (SqlCommand sqlCommand = sqlCom)
                    {
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                ClE_User newEl = new ClE_User();
                                // Each column is copied only when it is not null, so a null device
                                // id, name or id leaves that property as ClE_User set it on
                                // construction.
                                if (dataReader["de_deviceid"] != DBNull.Value)
                                {
                                    newEl.DeviceId = Convert.ToString(dataReader["de_deviceid"]);
                                }
                                if (dataReader["us_name"] != DBNull.Value)
                                {
                                    newEl.UserName = Convert.ToString(dataReader["us_name"]);
                                }
                                if (dataReader["us_id"] != DBNull.Value)
                                {
                                    newEl.UserId = Convert.ToInt32(dataReader["us_id"]);
                                }
                                res.Add(newEl);
                            }
                        }
                    }
                    return res;
                }
                catch (Exception exc)
                {
                    // Rethrows the caught exception object to the caller.
                    throw exc;
                }
                finally
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
        }

        /// <summary>
        /// User removal.
        /// </summary>
        internal static void RemoveUser(int vrpUserId)
        {
            using (SqlConnection sqlConn = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    sqlConn.Open();
                    SqlCommand sqlCom = new SqlCommand("sp_mob_ConfUserDelete");
                    sqlCom.Connection = sqlConn;
                    sqlCom.CommandType = CommandType.StoredProcedure;

                    using (SqlCommand sqlCommand = sqlCom)
                    {
                        // The user id reaches the procedure as the integer input parameter @uid.
                        SqlParameter Param0 = new SqlParameter("@uid", SqlDbType.Int);
                        Param0.Direction = ParameterDirection.Input;
                        Param0.Value = vrpUserId;

                        sqlCommand.Parameters.Add(Param0);

                        // The method returns nothing, and the affected-row count from
                        // ExecuteNonQuery is ignored.
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception exc)
                {
                    throw exc;
                }
                finally
                {
                    // The connection is closed whether the delete succeeded or threw.
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
        }
    }
}

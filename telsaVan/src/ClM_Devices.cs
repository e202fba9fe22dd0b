/*
 * Reads and deletes device records through two stored procedures, with each call opening its own
 * SqlConnection from the inherited GetConnectionString. GetDevicesList turns every row of
 * sp_mob_ConfDevicesList into a ClE_DeviceUser, and RemoveDevice passes one integer id to
 * sp_mob_ConfDeviceDelete. The two methods share no state. In both, an exception is thrown on to
 * the caller only after the finally block has closed the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace telsaVan
{
    class ClM_Devices : telsaVan.Utilities.Cl_Common
    {
        /// <summary>
        /// Pobiera listę urządzeń
        /// </summary>
        /// <returns></returns>
        internal static List<Entity.ClE_DeviceUser> GetDevicesList()
        {
            // The list starts empty, so a procedure that returns no rows yields an empty list
            // rather than null.
            List<Entity.ClE_DeviceUser> vrlRetVal = new List<Entity.ClE_DeviceUser>();


            using (SqlConnection l_cnn = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    l_cnn.Open();

                    string l_sql = "sp_mob_ConfDevicesList";
                    SqlCommand l_cmd = new SqlCommand(l_sql);

                    l_cmd.Connection = l_cnn;
                    l_cmd.CommandType = CommandType.StoredProcedure;

                    using (l_cmd)
                    {
                        using (SqlDataReader l_dr = l_cmd.ExecuteReader())
                        {
                            while (l_dr.Read())
                            {
                                Entity.ClE_DeviceUser l_us = new Entity.ClE_DeviceUser();
                                // Each column is checked for DBNull on its own, so a null column
                                // leaves only that property at whatever value ClE_DeviceUser gives
                                // it. The non-null id columns still go through Convert.ToInt32,
                                // which throws if the value is not numeric.
                                if (l_dr["de_deviceid"] != DBNull.Value)
                                    l_us.DeviceGUID = Convert.ToString(l_dr["de_deviceid"]);

                                if (l_dr["us_name"] != DBNull.Value)
                                    l_us.DeviceName = Convert.ToString(l_dr["us_name"]);

                                if (l_dr["de_id"] != DBNull.Value)
                                    l_us.DeviceId = Convert.ToInt32(l_dr["de_id"]);

                                if (l_dr["de_us_id"] != DBNull.Value)
                                    l_us.inMobUserId = Convert.ToInt32(l_dr["de_us_id"]);

                                vrlRetVal.Add(l_us);
                            }
                        }
                    }
                    // The return sits inside try, but the finally block still runs and closes the
                    // connection before the caller receives the list.
                    return vrlRetVal;
                }
                catch (Exception l_ex)
                {
                    throw l_ex;
                }
                finally
                {
                    // This runs on success and on failure alike, so the connection is released
                    // even when Open, ExecuteReader or a column conversion throws.
                    l_cnn.Close();
                    l_cnn.Dispose();
                }

            }

        }
        
        /// <summary>
        /// Usuwa wybrane urządzenie
        /// </summary>
        /// <param name="vrpDeviceId"></param>
        internal static void RemoveDevice(int vrpDeviceId)
        {
            using (SqlConnection l_cnn = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    l_cnn.Open();

                     string l_sql = "sp_mob_ConfDeviceDelete";
                     SqlCommand l_cmd = new SqlCommand(l_sql);

                     l_cmd.Connection = l_cnn;
                     l_cmd.CommandType = CommandType.StoredProcedure;

                     using (l_cmd)
                     {
                         // The device id is sent as a typed Int input parameter rather than being
                         // built into the command text.
                         SqlParameter l_prid_de_id = new SqlParameter("@de_id", SqlDbType.Int);
                         l_prid_de_id.Direction = ParameterDirection.Input;
                         l_prid_de_id.Value = vrpDeviceId;

                         l_cmd.Parameters.Add(l_prid_de_id);

                         // The affected-row count is discarded, so the method does not report
                         // whether any row matched the id.
                         l_cmd.ExecuteNonQuery();
                     }
                }
                catch (Exception l_ex)
                {
                    throw l_ex;
                }
                finally
                {
                    l_cnn.Close();
                    l_cnn.Dispose();
                }

            }
        }
    }
}

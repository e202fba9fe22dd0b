/*
 * Manages which users are assigned to which reports. Assignments are read with a parameterized
 * join of tb_mob_reportuser and tb_mob_user and written through sp_mob_ReportUserEdit. AddReports
 * and DeleteReports send the same procedure and parameters and differ only in the @delete bit, 0
 * or 1. Each loops over its list with one command whose parameter values change per item. UsersGet
 * hands off to ClM_DeviceUserItem, and each method opens and disposes its own connection, so no
 * state links the calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telsaVan.Utilities;
using telsaVan.Entity;

using System.Data.SqlClient;
using System.Data;

namespace telsaVan.Business
{
    class ClM_Report : Cl_Common
    {
        internal static void SaveReport()
        {

        }

        /// <summary>
        /// Returns one ClE_ReportUser per assignment row for report vrpRpId, copying ru_id,
        /// ru_us_id, ru_rp_id and us_name and leaving NULL columns at their defaults. Because the
        /// query uses an inner join, an assignment whose user row is missing is not returned. An
        /// unknown report id gives an empty list, not null.
        /// </summary>
        internal static List<ClE_ReportUser> ReportUsersGet(int vrpRpId)
        {
            using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("select * from tb_mob_reportuser join tb_mob_user on ru_us_id = us_id where ru_rp_id = @rp_id");
                    // The report id goes in as a typed Int parameter and is never concatenated
                    // into the SQL text.
                    lvpSqlCommand.Parameters.Add(new SqlParameter("@rp_id", SqlDbType.Int) { Value = vrpRpId });
                    lvpSqlCommand.CommandType = CommandType.Text;
                    lvpSqlCommand.Connection = lvpDbConnection;
                    using (lvpSqlCommand)
                    {
                        List<ClE_ReportUser> lpReportUsers = new List<ClE_ReportUser>();
                        using (SqlDataReader dr = lvpSqlCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ClE_ReportUser ctUser = new ClE_ReportUser();
                                if (dr["ru_id"] != DBNull.Value) ctUser.Id = Convert.ToInt32(dr["ru_id"]);
                                if (dr["ru_us_id"] != DBNull.Value) ctUser.UserId = Convert.ToInt32(dr["ru_us_id"]);
                                if (dr["ru_rp_id"] != DBNull.Value) ctUser.ReportId = Convert.ToInt32(dr["ru_rp_id"]);
                                if (dr["us_name"] != DBNull.Value) ctUser.UserName = Convert.ToString(dr["us_name"]);
                                lpReportUsers.Add(ctUser);
                            }
                        }

                        return lpReportUsers;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static List<ClE_DictionaryObject> UsersGet()
        {
            // Delegates entirely to ClM_DeviceUserItem.GetinMobilusUsers; no database work happens
            // in this method.
            return ClM_DeviceUserItem.GetinMobilusUsers();
        }

        internal static void AddReports(List<ClE_ReportUser> vrpUsers)
        {
            using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_ReportUserEdit");
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    lvpSqlCommand.Connection = lvpDbConnection;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_USER = new SqlParameter("@us_id", SqlDbType.Int);
                        SqlParameter PARAM_REPORT = new SqlParameter("rp_id", SqlDbType.Int);
                        SqlParameter PARAM_ID = new SqlParameter("@ru_id", SqlDbType.Int);
                        SqlParameter PARAM_DELETE = new SqlParameter("@delete", SqlDbType.Bit);

                        PARAM_DELETE.Value = 0;

                        // Parameters are attached once and the loop only changes their Value, so
                        // every execution sends the same four parameters carrying the current
                        // item's values.
                        lvpSqlCommand.Parameters.Add(PARAM_USER);
                        lvpSqlCommand.Parameters.Add(PARAM_REPORT);
                        lvpSqlCommand.Parameters.Add(PARAM_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_DELETE);
                        
                        foreach (ClE_ReportUser ctUser in vrpUsers)
                        {
                            PARAM_USER.Value = ctUser.UserId;
                            PARAM_REPORT.Value = ctUser.ReportId;
                            PARAM_ID.Value = ctUser.Id;
                            lvpSqlCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static void DeleteReports(List<ClE_ReportUser> vrpUsers)
        {
            using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_ReportUserEdit");
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    lvpSqlCommand.Connection = lvpDbConnection;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_USER = new SqlParameter("@us_id", SqlDbType.Int);
                        SqlParameter PARAM_REPORT = new SqlParameter("rp_id", SqlDbType.Int);
                        SqlParameter PARAM_ID = new SqlParameter("@ru_id", SqlDbType.Int);
                        SqlParameter PARAM_DELETE = new SqlParameter("@delete", SqlDbType.Bit);

                        PARAM_DELETE.Value = 1;

                        lvpSqlCommand.Parameters.Add(PARAM_USER);
                        lvpSqlCommand.Parameters.Add(PARAM_REPORT);
                        lvpSqlCommand.Parameters.Add(PARAM_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_DELETE);

                        // Each item is sent as its own ExecuteNonQuery on the shared command, so
                        // three items mean three round trips.
                        foreach (ClE_ReportUser ctUser in vrpUsers)
                        {
                            PARAM_USER.Value = ctUser.UserId;
                            PARAM_REPORT.Value = ctUser.ReportId;
                            PARAM_ID.Value = ctUser.Id;
                            lvpSqlCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}

/*
 * Lists and removes surveys and print layouts, and lists reports. Each method opens its own
 * connection, runs one command and disposes both before returning. The list methods read every
 * returned row into a new object and skip NULL columns, except ReportsList; the remove methods
 * send a single id and return nothing. SurveysList shares sp_mob_SurveyList with
 * ClM_Survey.GetSurvey and differs only in the @sv_id value. ReportsList reads tb_mob_report with
 * plain SQL into id and name pairs.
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
    class ClM_ReportsControl : Cl_Common
    {
        internal static List<ClE_Survey> SurveysList()
        {
            try
            {
                List<ClE_Survey> lpSurveys= new List<ClE_Survey>();
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_SurveyList");
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_SURVEY = new SqlParameter("@sv_id", SqlDbType.Int);

                        // Sent as 0 here, whereas GetSurvey sends a caller's id; which rows the
                        // value 0 returns is decided by the procedure.
                        PARAM_SURVEY.Value = 0;
                        lvpSqlCommand.Parameters.Add(PARAM_SURVEY);
                        using (SqlDataReader dr = lvpSqlCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ClE_Survey ctSurvey = new ClE_Survey();
                                if (dr["sv_id"] != DBNull.Value) ctSurvey.Id = Convert.ToInt32(dr["sv_id"]);
                                if (dr["sv_name"] != DBNull.Value) ctSurvey.Name = Convert.ToString(dr["sv_name"]);
                                if (dr["sv_cu_id"] != DBNull.Value) ctSurvey.CustomerId = Convert.ToInt32(dr["sv_cu_id"]);
                                // sv_zd_id maps to VisitId and sv_cu_id to CustomerId, the same
                                // mapping GetSurvey uses, so a column change must be made in both
                                // readers.
                                if (dr["sv_zd_id"] != DBNull.Value) ctSurvey.VisitId = Convert.ToInt32(dr["sv_zd_id"]);
                                if (dr["sv_survey"] != DBNull.Value) ctSurvey.XML = Convert.ToString(dr["sv_survey"]);
                                lpSurveys.Add(ctSurvey);
                            }
                        }
                    }
                }

                return lpSurveys;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Passes the id to sp_mob_SurveyRemove and ignores the affected-row count. Removing an id
        /// that does not exist therefore completes without error, unless the procedure itself
        /// raises one.
        /// </summary>
        internal static void RemoveSurvey(int vrpSurveyId)
        {
            try
            {
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_SurveyRemove");
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_SURVEY = new SqlParameter("@sv_id", SqlDbType.Int);

                        PARAM_SURVEY.Value = vrpSurveyId;
                        lvpSqlCommand.Parameters.Add(PARAM_SURVEY);
                        lvpSqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        internal static List<ClE_PrintLayout> PrintLayoutsList()
        {
            try
            {
                List<ClE_PrintLayout> lpPrintLayouts = new List<ClE_PrintLayout>();
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_PrintLayoutList");
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        // No size is set on this VarChar parameter, so SqlClient takes its size
                        // from the value when the command runs.
                        SqlParameter PARAM_DEVICE = new SqlParameter("@device_id", SqlDbType.VarChar);

                        PARAM_DEVICE.Value = "all";

                        lvpSqlCommand.Parameters.Add(PARAM_DEVICE);
                        using (SqlDataReader dr = lvpSqlCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                ClE_PrintLayout ctPrintLayout = new ClE_PrintLayout();
                                if (dr["pl_id"] != DBNull.Value) ctPrintLayout.Id = Convert.ToInt32(dr["pl_id"]);
                                if (dr["pl_name"] != DBNull.Value) ctPrintLayout.Name = Convert.ToString(dr["pl_name"]);
                                // pl_type goes through Convert.ToInt16, so a value outside the
                                // Int16 range throws OverflowException and ends the whole listing.
                                if (dr["pl_type"] != DBNull.Value) ctPrintLayout.Type = Convert.ToInt16(dr["pl_type"]);
                                lpPrintLayouts.Add(ctPrintLayout);
                            }
                        }
                    }
                }

                return lpPrintLayouts;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes one print layout by id through sp_mob_PrintLayoutRemove. As in RemoveSurvey, the
        /// affected-row count is ignored.
        /// </summary>
        internal static void RemovePrintLayout(int vrpPrintLayoutId)
        {
            try
            {
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_PrintLayoutRemove");
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_LAYOUT = new SqlParameter("@pl_id", SqlDbType.Int);

                        PARAM_LAYOUT.Value = vrpPrintLayoutId;
                        lvpSqlCommand.Parameters.Add(PARAM_LAYOUT);
                        lvpSqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every row of tb_mob_report as an (rp_id, rp_name) pair in whatever order the
        /// server returns them, since the query has no ORDER BY.
        /// </summary>
        internal static List<KeyValuePair<int, string>> ReportsList()
        {
            try
            {
                List<KeyValuePair<int, string>> lpReports = new List<KeyValuePair<int, string>>();
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("select * from tb_mob_report");
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.Text;
                    using (lvpSqlCommand)
                    {
                        using (SqlDataReader dr = lvpSqlCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // This reader has no DBNull checks: a NULL rp_id makes
                                // Convert.ToInt32 throw InvalidCastException, while a NULL rp_name
                                // becomes String.Empty.
                                KeyValuePair<int, string> lpKeyValue = new KeyValuePair<int, string>(Convert.ToInt32(dr["rp_id"]), Convert.ToString(dr["rp_name"]));
                                lpReports.Add(lpKeyValue);
                            }
                        }
                    }
                }

                return lpReports;
            }
            catch
            {
                throw;
            }
        }
    }
}

/*
 * Saves and loads single surveys through stored procedures, each call on its own connection.
 * SaveSurvey sends the five survey fields to sp_mob_SurveySave. GetSurvey reads a survey back
 * through sp_mob_SurveyList, the procedure that ClM_ReportsControl.SurveysList calls with id 0.
 */
using System;
using telsaVan.Utilities;
using telsaVan.Entity;

using System.Data.SqlClient;
using System.Data;

namespace telsaVan.Business
{
    class ClM_Survey : Cl_Common
    {
        /// <summary>
        /// Sends Id, VisitId, CustomerId, XML and Name as parameters, with Id the only key sent;
        /// whether the call inserts or updates is decided by the procedure. Nothing is read back,
        /// so vrpSurvey is not changed by the call, including its Id.
        /// </summary>
        internal static void SaveSurvey(ClE_Survey vrpSurvey)
        {
            try
            {
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_SurveySave");
                    lvpSqlCommand.Connection = lvpDbConnection;
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_ID = new SqlParameter("@survey_id", SqlDbType.Int);
                        SqlParameter PARAM_VISIT_ID = new SqlParameter("@visit_id", SqlDbType.Int);
                        SqlParameter PARAM_USER_ID = new SqlParameter("@customer_id", SqlDbType.Int);
                        // Neither VarChar parameter has a size set, so SqlClient sizes each one
                        // from its string when the command runs.
                        SqlParameter PARAM_XML = new SqlParameter("@xml", SqlDbType.VarChar);
                        SqlParameter PARAM_NAME = new SqlParameter("@name", SqlDbType.VarChar);

                        PARAM_ID.Value = vrpSurvey.Id;
                        PARAM_VISIT_ID.Value = vrpSurvey.VisitId;
                        PARAM_USER_ID.Value =  vrpSurvey.CustomerId;
                        PARAM_XML.Value = vrpSurvey.XML;
                        PARAM_NAME.Value = vrpSurvey.Name;
                        lvpSqlCommand.Parameters.Add(PARAM_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_VISIT_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_USER_ID);
                        lvpSqlCommand.Parameters.Add(PARAM_XML);
                        lvpSqlCommand.Parameters.Add(PARAM_NAME);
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
        /// Loads one survey by id into a ClE_Survey created up front. If no row comes back, that
        /// unfilled instance is returned rather than null. If several rows come back, each one
        /// overwrites the previous row's non-NULL columns, so the last row wins for those fields.
        /// </summary>
        internal static ClE_Survey GetSurvey(int vrpSurveyId)
        {
            try
            {
                ClE_Survey ctSurvey = new ClE_Survey();
                using (SqlConnection lvpDbConnection = new SqlConnection(GetConnectionString()))
                {
                    lvpDbConnection.Open();
                    SqlCommand lvpSqlCommand = new SqlCommand("sp_mob_SurveyList");
                    lvpSqlCommand.CommandType = CommandType.StoredProcedure;
                    lvpSqlCommand.Connection = lvpDbConnection;
                    using (lvpSqlCommand)
                    {
                        SqlParameter PARAM_SURVEY = new SqlParameter("@sv_id", SqlDbType.Int);

                        PARAM_SURVEY.Value = vrpSurveyId;
                        lvpSqlCommand.Parameters.Add(PARAM_SURVEY);
                        using (SqlDataReader dr = lvpSqlCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Each column is copied only when it is not NULL, so a NULL in a
                                // later row keeps the value from an earlier row or the default.
                                if (dr["sv_id"] != DBNull.Value) ctSurvey.Id = Convert.ToInt32(dr["sv_id"]);
                                if (dr["sv_name"] != DBNull.Value) ctSurvey.Name = Convert.ToString(dr["sv_name"]);
                                if (dr["sv_cu_id"] != DBNull.Value) ctSurvey.CustomerId = Convert.ToInt32(dr["sv_cu_id"]);
                                if (dr["sv_zd_id"] != DBNull.Value) ctSurvey.VisitId = Convert.ToInt32(dr["sv_zd_id"]);
                                if (dr["sv_survey"] != DBNull.Value) ctSurvey.XML = Convert.ToString(dr["sv_survey"]);
                            }
                        }
                    }
                }

                return ctSurvey;
            }
            catch
            {
                throw;
            }
        }
    }
}

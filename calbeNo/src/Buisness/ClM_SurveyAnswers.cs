/*
 * Serves survey answers to a mobile device in packets over a caller-supplied SqlConnection,
 * through helpers inherited from ClM_Object. GetSurveyAnswersCount asks how many records are still
 * due, closes the list when none remain, and reports the total and the number of packets as JSON.
 * ListSurveyAnswers reads up to a given number of rows from a stored procedure into
 * ClE_SurveyAnswer objects, and ConvertAnswersToJSON turns them into an array of hashtables keyed
 * with mqa_ names. ListOK and ListEND pass the answer key column to the base class to confirm a
 * received packet or to close the list.
 */
#define D_MOBILUSCRM
namespace calbeNo.Buisness
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;

    using HtmlAgilityPack;

    using calbeNo.Entity;

    using JSON;

    using MobileBase.Buisness;
    using MobileBase.Utilities;

    /// <summary>
    /// Has only static members, so callers use it without an instance and all state lives in the
    /// database behind the connection passed in.
    /// </summary>
    public class ClM_SurveyAnswers: ClM_Object
    {
        #region public static string GetSurveyAnswersCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        public static string GetSurveyAnswersCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                // The count comes from the inherited GetCount, which runs the named packet-count
                // procedure for this device and is also given the number of packets already sent.
                int Count = GetCount(vrpConnection, vrpDeviceId, "sp_mob_SurveyAnswerPacketCount", vrpExistingCount);
                // Zero remaining records means nothing is left to send, so the list is closed at
                // once and the device needs no further ListOK call.
                if(Count == 0)
                    ListEND(vrpConnection, vrpDeviceId);

                // The total adds back what earlier packets carried. With Count 25, 2 packets
                // already sent and a packet size of 10, the total is 25 + 20 = 45.
                return ConvertCountToJSON(Count + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {
                // The catch rethrows unchanged, so any database or conversion error reaches the
                // caller with its original stack trace.
                throw;
            }
        }
        #endregion

        #region internal static string ConvertCountToJSON(int vrpCustomerCategoriesCount, int vrpPacketSize)
        /// <summary>
        ///     Konwersja na JSON ilosci rekordow i ilosci porcji do wyslania
        /// </summary>
        /// <param name="vrpCustomerCategoriesCount">ilosc rekordow</param>
        /// <param name="vrpPacketSize">ilosc rekordow w porcji</param>
        /// <returns>ciag znakow JSON</returns>
        internal static string ConvertCountToJSON(int vrpCustomerCategoriesCount, int vrpPacketSize)
        {
            try
            {
                // The division is done in double so that a part-filled last packet counts: 45
                // records at 10 per packet gives 4.5, rounded up to 5 packets. A packet size of
                // zero gives Infinity, or NaN when the count is zero too, rather than an
                // exception.
                return JSON.JsonEncode(new Hashtable{
                    {"packetCount", Math.Ceiling((double) vrpCustomerCategoriesCount/vrpPacketSize)},
                    {"count", vrpCustomerCategoriesCount}
                                               });
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region  public static void ListEND(SqlConnection vrpConnection, string vrpDeviceID)
        /// <summary>
        ///     Oznaczenie,że wysłano całość
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpDeviceID">Identyfikator urządzenia</param>
        public static void ListEND(SqlConnection vrpConnection, string vrpDeviceID)
        {
            // The column name tells the inherited ProcedureEND which key identifies answer rows
            // for this device.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceID, "sa_id", null, null);
        }
        #endregion

        #region  public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        /// <summary>
        ///     Potwierdzenie odebrania porcji odpowiedzi na ankiety
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpPacketSize">Wielkość porcji danych</param>
        /// <param name="vrpDeviceId">Identyfikator urządzenia</param>
        public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // The base helper takes the packet size as well, so the confirmation covers one
            // packet's worth of answer rows keyed by this column.
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "sa_Id", null, null);
        }
        #endregion

        #region public static string ListSurveyAnswers(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        /// <summary>
        ///     Lista odpowiedzi na ankiety
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpDeviceId">Identyfikator urządzenia</param>
        /// <param name="vrpNumOfRecords">Ilość rekordów</param>
        /// <returns>Lista odpowiedzi na ankiety w JSON</returns>
        public static string ListSurveyAnswers(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            List<ClE_SurveyAnswer> Answers;

            // The command uses the caller's connection as given, so it must already be open before
            // the call; the using block disposes only the command.
            using(SqlCommand vrlCommand = new SqlCommand("sp_mob_SurveyAnswersList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;

                Answers = new List<ClE_SurveyAnswer>();

                SqlParameter vrlSqlParameter = new SqlParameter("@device_id", SqlDbType.VarChar)
                                               {
                                                   Value = vrpDeviceId
                                               };

                SqlParameter vrlSqlParameter2 = new SqlParameter("@numberofrecords", SqlDbType.Int)
                                                {
                                                    Value = vrpNumOfRecords
                                                };

                vrlCommand.Parameters.Add(vrlSqlParameter);
                vrlCommand.Parameters.Add(vrlSqlParameter2);

                using(SqlDataReader vrlSqlDataReader = vrlCommand.ExecuteReader())
                {
                    while(vrlSqlDataReader.Read())
                    {
                        var vrlClE_SurveyAnswer = new ClE_SurveyAnswer();

                        // Each column is checked for DBNull before conversion, so a null column
                        // leaves the entity's default value in place instead of throwing.
                        if(vrlSqlDataReader["sa_id"] != DBNull.Value)
                            vrlClE_SurveyAnswer.Id = Convert.ToInt32(vrlSqlDataReader["sa_id"]);

                        if(vrlSqlDataReader["sa_sv_id"] != DBNull.Value)
                            vrlClE_SurveyAnswer.SurveyId = Convert.ToInt32(vrlSqlDataReader["sa_sv_id"]);

                        if(vrlSqlDataReader["sa_answer"] != DBNull.Value)
                            vrlClE_SurveyAnswer.Answer = Convert.ToString(vrlSqlDataReader["sa_answer"]);

                        if(vrlSqlDataReader["sa_realisationdate"] != DBNull.Value)
                            vrlClE_SurveyAnswer.RealisationDate = Convert.ToDateTime(vrlSqlDataReader["sa_realisationdate"]);

                        if(vrlSqlDataReader["sa_note"] != DBNull.Value)
                            vrlClE_SurveyAnswer.Note = Convert.ToString(vrlSqlDataReader["sa_note"]);

                        if(vrlSqlDataReader["sa_cu_id"] != DBNull.Value)
                            vrlClE_SurveyAnswer.CustomerId = Convert.ToInt32(vrlSqlDataReader["sa_cu_id"]);

                        // The visit id is read into the entity even though the JSON conversion
                        // below does not emit it.
                        if(vrlSqlDataReader["sa_zd_id"] != DBNull.Value)
                            vrlClE_SurveyAnswer.VisitId = Convert.ToInt32(vrlSqlDataReader["sa_zd_id"]);

                        Answers.Add(vrlClE_SurveyAnswer);
                    } // while
                } // using
                // Conversion runs only after the reader's using block has closed it, so the
                // connection is free for other commands by then.
                return ConvertAnswersToJSON(Answers);
            } // using
        }



        #endregion 



        #region internal static string ConvertAnswersToJSON(List<ClE_SurveyAnswer> vrpAnswers)
        /// <summary>
        ///     Konwersja odpowiedzi do JSON
        /// </summary>
        /// <param name="vrpAnswers">Lista odpowiedzi</param>
        /// <returns>JSON</returns>
        internal static string ConvertAnswersToJSON(List<ClE_SurveyAnswer> vrpAnswers)
        {
            try
            {
                ArrayList vrlArrayList = new ArrayList();
                foreach(ClE_SurveyAnswer item in vrpAnswers)
                {
                    Hashtable vrlHashtable = new Hashtable();
                    vrlHashtable.Add("mqa_mvq_id", item.SurveyId);
                    vrlHashtable.Add("mqa_cu_id", item.CustomerId);
                    vrlHashtable.Add("mqa_answers", item.Answer);
                    vrlHashtable.Add("mqa_note", item.Note);
                    // The realisation date is sent as a number produced by
                    // Cl_Converter.ConvertDateTimeToLong, and the device-facing keys are the mqa_
                    // names rather than the sa_ column names.
                    vrlHashtable.Add("mqa_execdate", Cl_Converter.ConvertDateTimeToLong(item.RealisationDate));
                    vrlHashtable.Add("mqa_sysid", item.Id);
                    // Both flags are always 1 for every record in this list.
                    vrlHashtable.Add("mqa_sync", 1);
                    vrlHashtable.Add("syncType", 1);
                    vrlArrayList.Add(vrlHashtable);
                }
                return JSON.JsonEncode(vrlArrayList);
            }
            catch
            {
                throw;
            }
        } // string ConvertAnswersToJSON(List<ClE_SurveyAnswer> vrpAnswers)
        #endregion
    } // ClM_SurveyAnswers
} // namespace calbeNo.Buisness

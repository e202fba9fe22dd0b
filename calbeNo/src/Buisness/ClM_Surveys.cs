/*
 * Sends surveys to a mobile device in packets and stores the answers the device sends back.
 * GetSurveysCount, ListSurveys, ListOK and ListEND follow the same count, list, confirm and close
 * sequence used for answers, keyed on the survey id column, and ConvertSurveysToJSON adds an
 * anonymity flag read from each survey's XML. SurveyAnswersSave stores each incoming answer
 * through one reused stored-procedure command and, when an answer is tied to a visit, first
 * rewrites that visit's HTML description. PrepareHtmlDesc makes sure the description holds a
 * dalnotia block with four fieldsets and fills its survey section with text that
 * PrepareAnswersString builds from the answer XML.
 */
#define D_MOBILUSCRM
namespace calbeNo.Buisness
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Web;
    using System.Xml;
    using System.Xml.Linq;

    using HtmlAgilityPack;

    using calbeNo.Entity;

    using JSON;

    using MobileBase.Buisness;
    using MobileBase.Utilities;

    /// <summary>
    /// All members are static; the only shared state is the database reached through the connection
    /// each method receives.
    /// </summary>
    public class ClM_Surveys: ClM_Object
    {
        #region public static string GetSurveysCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        public static string GetSurveysCount(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                // Same counting rule as for answers, but through the survey packet-count
                // procedure.
                int Count = GetCount(vrpConnection, vrpDeviceId, "sp_mob_SurveyPacketCount", vrpExistingCount);
                // When nothing is left, the survey list is closed straight away.
                if(Count == 0)
                    ListEND(vrpConnection, vrpDeviceId);

                // Worked example: 7 remaining, 3 packets of 5 already sent, so the total is 7 + 15
                // = 22 and the JSON reports 5 packets.
                return ConvertCountToJSON(Count + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {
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
                // packetCount is the ceiling of the double quotient, so 22 records at 5 per packet
                // gives 4.4, reported as 5; a packet size of zero yields Infinity, or NaN with a
                // zero count, instead of an exception.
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

        #region public static string ListSurveys(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        /// <summary>
        ///     Lista ankiet
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpDeviceId">Identyfikator urządzenia</param>
        /// <param name="vrpNumOfRecords">Ilość rekordów</param>
        /// <returns>Lista ankiet w JSON</returns>
        public static string ListSurveys(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            List<ClE_Survey> Surveys;

            // Runs against the caller's connection, which must be open; only the command and
            // reader are disposed here.
            using(SqlCommand vrlCommand = new SqlCommand("sp_mob_SurveysSyncList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;

                Surveys = new List<ClE_Survey>();

                // The device id and the record limit decide which surveys come back and how many;
                // the selection itself happens inside the stored procedure.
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
                        var vrlClE_Survey = new ClE_Survey();

                        // Null columns are skipped, so the entity keeps its defaults, for example
                        // a null XML string, which ConvertSurveysToJSON then treats as having no
                        // anonymity flag.
                        if(vrlSqlDataReader["sv_id"] != DBNull.Value)
                            vrlClE_Survey.Id = Convert.ToInt32(vrlSqlDataReader["sv_id"]);

                        if(vrlSqlDataReader["sv_name"] != DBNull.Value)
                            vrlClE_Survey.Name = Convert.ToString(vrlSqlDataReader["sv_name"]);

                        if(vrlSqlDataReader["sv_cu_id"] != DBNull.Value)
                            vrlClE_Survey.CustomerId = Convert.ToInt32(vrlSqlDataReader["sv_cu_id"]);

                        if(vrlSqlDataReader["sv_zd_id"] != DBNull.Value)
                            vrlClE_Survey.VisitId = Convert.ToInt32(vrlSqlDataReader["sv_zd_id"]);

                        // The raw survey definition is kept as a string; it is not parsed here,
                        // and it is sent to the device unchanged as mvq_questions.
                        if(vrlSqlDataReader["sv_survey"] != DBNull.Value)
                            vrlClE_Survey.XML = Convert.ToString(vrlSqlDataReader["sv_survey"]);

                        Surveys.Add(vrlClE_Survey);
                    } // while
                } // using
                // Conversion happens after the reader is closed, so the connection is not held by
                // an open reader while the JSON is built.
                return ConvertSurveysToJSON(Surveys);
            } // using
        }

        #endregion 

        #region internal static string ConvertSurveysToJSON(List<ClE_Survey> vrpSurveys)
        /// <summary>
        ///     Konwersja ankiet do JSON
        /// </summary>
        /// <param name="vrpSurveys">Lista ankiet</param>
        /// <returns>JSON</returns>
        internal static string ConvertSurveysToJSON(List<ClE_Survey> vrpSurveys)
        {
            try
            {
                ArrayList vrlArrayList = new ArrayList();
                foreach(ClE_Survey item in vrpSurveys)
                {
                    Hashtable vrlHashtable = new Hashtable();
                    // Database ids go out under sysid keys, and the visit id is sent as mvq_mv_id.
                    vrlHashtable.Add("mvq_sysid", item.Id);
                    vrlHashtable.Add("mvq_name", item.Name);
                    vrlHashtable.Add("mvq_cu_id", item.CustomerId);
                    vrlHashtable.Add("mvq_mv_id", item.VisitId);
                    vrlHashtable.Add("mvq_questions", item.XML);
                    // Anonymity is found by plain text search of the XML, not by parsing it. If
                    // XML is null or neither exact attribute text occurs, mvq_anonym is left out
                    // of the JSON entirely.
                    if(item.XML != null && item.XML.Contains("anonymous=\"1\""))
                        vrlHashtable.Add("mvq_anonym", 1);
                    else if(item.XML != null && item.XML.Contains("anonymous=\"0\""))
                        vrlHashtable.Add("mvq_anonym", 0);
                    
                    // Each survey becomes one hashtable, so the JSON array keeps the order in
                    // which the procedure returned the rows.
                    vrlArrayList.Add(vrlHashtable);
                }
                return JSON.JsonEncode(vrlArrayList);
            }
            catch
            {
                throw;
            }
        } // string ConvertSurveysToJSON(List<ClE_Survey> vrpSurveys)
        #endregion




        #region  public static void ListEND(SqlConnection vrpConnection, string vrpDeviceID)
        /// <summary>
        ///     Wysłanie wszystkich ankiet do urządzenia
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpDeviceID">Identyfikator urządzenia</param>
        public static void ListEND(SqlConnection vrpConnection, string vrpDeviceID)
        {
            // Closes the survey list for this device through the inherited ProcedureEND, keyed on
            // the survey id column.
            ClM_Object.ProcedureEND(vrpConnection, vrpDeviceID, "sv_id", null, null);
        }
        #endregion

        #region  public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        /// <summary>
        ///     Potwierdzenie odebrania porcji ankiet
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpPacketSize">Wielkość porcji danych</param>
        /// <param name="vrpDeviceId">Identyfikator urządzenia</param>
        public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // Confirms one received packet of surveys through the inherited ProcedureOK.
            ClM_Object.ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "sv_Id", null, null);
        }
        #endregion

        #region public static string SurveyAnswersSave(SqlConnection vrpConnection, ArrayList vrpData, string vrpDeviceId)
        /// <summary>
        ///     Zapis odpowiedzi na ankietę
        /// </summary>
        /// <param name="vrpConnection">Połączenie</param>
        /// <param name="vrpData">Dane</param>
        /// <param name="vrpDeviceId">Identyfikator urządzenia</param>
        /// <returns>JSON</returns>
        public static string SurveyAnswersSave(SqlConnection vrpConnection, ArrayList vrpData, string vrpDeviceId)
        {
            // One command object serves every incoming record: its parameters are added once below
            // and only their values change on each pass of the loop.
            using(SqlCommand vrlCommand = new SqlCommand("sp_mob_SurveyAnsSave"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;

                // Collects one reply entry per answer that the save procedure reports as stored;
                // answers that store nothing are left out of the reply.
                ArrayList vrlRecords = new ArrayList();

                SqlParameter vrlSqlParameterDeviceId = new SqlParameter("@deviceID", SqlDbType.VarChar)
                                                       {
                                                           Value = vrpDeviceId
                                                       };
                SqlParameter vrlSqlParameterSVId = new SqlParameter("@sv_id", SqlDbType.Int);
                SqlParameter vrlSqlParameterAnswers = new SqlParameter("@answers", SqlDbType.VarChar);
                SqlParameter vrlSqlParameterDate = new SqlParameter("@date", SqlDbType.DateTime);
                SqlParameter vrlSqlParameterNote = new SqlParameter("@note", SqlDbType.VarChar);
                SqlParameter vrlSqlParameterCuId = new SqlParameter("@cu_id", SqlDbType.Int);
                SqlParameter vrlSqlParameterZdId = new SqlParameter("@zd_id", SqlDbType.Int);

                // The save procedure returns the new answer's database id through this output
                // parameter, and it is read back after each execution.
                SqlParameter vrlSqlParameterAnswerId = new SqlParameter("@answerId", SqlDbType.Int)
                                                       {
                                                           Direction = ParameterDirection.Output
                                                       };

                vrlCommand.Parameters.Add(vrlSqlParameterDeviceId);
                vrlCommand.Parameters.Add(vrlSqlParameterSVId);
                vrlCommand.Parameters.Add(vrlSqlParameterAnswers);
                vrlCommand.Parameters.Add(vrlSqlParameterDate);
                vrlCommand.Parameters.Add(vrlSqlParameterNote);
                vrlCommand.Parameters.Add(vrlSqlParameterCuId);
                vrlCommand.Parameters.Add(vrlSqlParameterZdId);
                vrlCommand.Parameters.Add(vrlSqlParameterAnswerId);

                // Each element of the data must be a Hashtable, or the foreach cast throws. A
                // missing key reads as null, which Convert turns into 0 for numbers and an empty
                // string for text.
                foreach(Hashtable vrlHashtable in vrpData)
                {
                    string Html = String.Empty;
                    // The answer text arrives URL-encoded and is decoded once here; the same
                    // decoded string is stored and also parsed as XML for the visit description.
                    string Answers = HttpUtility.UrlDecode(Convert.ToString(vrlHashtable["mqa_answers"]));
                    vrlSqlParameterSVId.Value = Convert.ToInt32(vrlHashtable["mqa_mvq_sysid"]);
                    vrlSqlParameterAnswers.Value = Answers;
                    vrlSqlParameterDate.Value = Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlHashtable["mqa_execdate"]));
                    vrlSqlParameterNote.Value = Convert.ToString(vrlHashtable["mqa_note"]);

                    // A customer id of zero or less, including a missing key, is stored as NULL
                    // instead of a number.
                    if(Convert.ToInt32(vrlHashtable["mqa_cu_id"]) > 0)
                        vrlSqlParameterCuId.Value = Convert.ToInt32(vrlHashtable["mqa_cu_id"]);
                    else
                        vrlSqlParameterCuId.Value = DBNull.Value;


                    // Only a positive visit id triggers the description update; zero or a missing
                    // key stores NULL and leaves every visit untouched.
                    if(Convert.ToInt32(vrlHashtable["mqa_mv_sysid"]) > 0)
                    {
                        vrlSqlParameterZdId.Value = Convert.ToInt32(vrlHashtable["mqa_mv_sysid"]);

                        // The visit's current description is fetched first so that the new survey
                        // summary can be merged into it instead of replacing it.
                        using(SqlCommand vrlSelectCommand = new SqlCommand("sp_mob_VisitDescriptionGet"))
                        {
                            vrlSelectCommand.CommandType = CommandType.StoredProcedure;
                            vrlSelectCommand.Connection = vrpConnection;

                            SqlParameter vrlSqlParameterZdId2 = new SqlParameter("@zd_id", SqlDbType.Int)
                                                                {
                                                                    Value = Convert.ToInt32(vrlSqlParameterZdId.Value)
                                                                };

                            vrlSelectCommand.Parameters.Add(vrlSqlParameterZdId2);

                            // A null or DBNull scalar converts to an empty string, which
                            // PrepareHtmlDesc loads as an empty document.
                            Html = Convert.ToString(vrlSelectCommand.ExecuteScalar());
                        }

                        // Parsing the answers as XML happens here, so malformed answer text throws
                        // before the description or the answer is saved for this record.
                        Html = PrepareHtmlDesc(Html,
                                               Answers,
                                               Cl_Converter.ConvertLongToDateTime(Convert.ToInt64(vrlHashtable["mqa_execdate"])));

                        // The rewritten description is written back before the answer itself is
                        // saved, so the visit text changes even if the answer save then stores no
                        // row.
                        using(SqlCommand vrlSelectCommand = new SqlCommand("sp_mob_VisitDescriptionSave"))
                        {
                            vrlSelectCommand.CommandType = CommandType.StoredProcedure;
                            vrlSelectCommand.Connection = vrpConnection;

                            SqlParameter vrlSqlParameterZdId2 = new SqlParameter("@zd_id", SqlDbType.Int)
                                                                {
                                                                    Value = Convert.ToInt32(vrlSqlParameterZdId.Value)
                                                                };

                            SqlParameter vrlSqlParameterDesc = new SqlParameter("@desc", SqlDbType.VarChar)
                                                               {
                                                                   Value = Html
                                                               };

                            vrlSelectCommand.Parameters.Add(vrlSqlParameterZdId2);
                            vrlSelectCommand.Parameters.Add(vrlSqlParameterDesc);

                            vrlSelectCommand.ExecuteScalar();
                        }
                    }
                    else
                        vrlSqlParameterZdId.Value = DBNull.Value;

                    // A positive row count is needed for a reply entry; zero, or -1 when the
                    // procedure turns row counting off, leaves this answer out of the reply.
                    if(vrlCommand.ExecuteNonQuery() > 0)
                    {
                        Hashtable vrlReturnHashtable = new Hashtable();

                        // mqa_id echoes the key the device sent, so the device can match each
                        // reply to its own record and store the new database id given in
                        // mqa_sysid.
                        vrlReturnHashtable.Add("mqa_id", vrlHashtable["mqa_id"]);
                        vrlReturnHashtable.Add("mqa_sync", 1);
                        vrlReturnHashtable.Add("mqa_sysid", Convert.ToInt32(vrlSqlParameterAnswerId.Value));

                        vrlRecords.Add(vrlReturnHashtable);
                    }
                }
                // Only records that got this far are returned. An exception in a later record ends
                // the method with no reply at all, although earlier records are already stored.
                return JSON.JsonEncode(vrlRecords);
            }
        }
        #endregion

        #region internal static string PrepareHtmlDesc(string vrpCurrentHtml, string vrpAnswer, DateTime vrpExecDate)
        /// <summary>
        ///     Przygotowanie stringa HTML opisu wizyty
        /// </summary>
        /// <param name="vrpCurrentHtml">Obecnie istniejący HTML w opisie</param>
        /// <param name="vrpAnswer">Odpowiedzi w ankiecie</param>
        /// <param name="vrpExecDate">Data wykonania ankiety</param>
        /// <returns>Przygotowany HTML</returns>
        internal static string PrepareHtmlDesc(string vrpCurrentHtml, string vrpAnswer, DateTime vrpExecDate)
        {
            // Parses the current visit description and makes sure a dalnotia block exists with
            // desc, result, survey and photo fieldsets. It then replaces the survey content with a
            // summary of the answers, while the other sections keep their content.
            HtmlDocument vrlHtmlDocument = new HtmlDocument();
            // An empty or malformed description still loads; HtmlAgilityPack builds whatever tree
            // it can instead of throwing.
            vrlHtmlDocument.LoadHtml(vrpCurrentHtml);

            // Only the first dalnotia element in the document is used as the container.
            HtmlNode vrlHtmlNode2 = vrlHtmlDocument.DocumentNode.SelectSingleNode("//dalnotia");
            // A new block is inserted in the description's body. With no dalnotia and no body, a
            // body is added at the end of the document to hold it.
            if(vrlHtmlNode2 == null)
            {
                // If no body node comes back, no block is added, the survey node lookup below
                // finds nothing, and the description is returned without a survey summary.
                HtmlNode vrlHtmlNode = ClM_Visit.BodyNode(vrlHtmlDocument);
                if(vrlHtmlNode != null)
                {
                    // A new block gets all four fieldsets in a fixed order: description, result,
                    // survey, photos, each a legend followed by an empty named element.
                    HtmlNode vrlNodedalnoTia = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 0);
                    vrlNodedalnoTia.Name = "dalnotia";

                    //DESCRIPTION
                    HtmlNode vrlNodeFieldset = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 1);
                    vrlNodeFieldset.Name = "fieldset";

                    HtmlNode vrlNodeLegend = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 2);
                    vrlNodeLegend.Name = "legend";
                    vrlNodeLegend.Attributes.Add("style", "color:blue;");
                    vrlNodeLegend.InnerHtml = "&nbsp;Opis&nbsp;";

                    vrlNodeFieldset.AppendChild(vrlNodeLegend);

                    HtmlNode vrlNodeDesc = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 3);
                    vrlNodeDesc.Name = "desc";

                    vrlNodeFieldset.AppendChild(vrlNodeDesc);

                    vrlNodedalnoTia.AppendChild(vrlNodeFieldset);

                    //RESULT
                    HtmlNode vrlNodeFieldSetResult = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 4);
                    vrlNodeFieldSetResult.Name = "fieldset";

                    HtmlNode vrlNodeLegendResult = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 5);
                    vrlNodeLegendResult.Name = "legend";
                    vrlNodeLegendResult.Attributes.Add("style", "color:blue;");
                    vrlNodeLegendResult.InnerHtml = "&nbsp;Rezultat&nbsp;";

                    vrlNodeFieldSetResult.AppendChild(vrlNodeLegendResult);

                    HtmlNode vrlNodeResult = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 6);
                    vrlNodeResult.Name = "result";

                    vrlNodeFieldSetResult.AppendChild(vrlNodeResult);

                    vrlNodedalnoTia.AppendChild(vrlNodeFieldSetResult);

                    //SURVEY
                    HtmlNode vrlNodeFieldSetSurvey = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 7);
                    vrlNodeFieldSetSurvey.Name = "fieldset";

                    HtmlNode vrlNodeLegendSurvey = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 8);
                    vrlNodeLegendSurvey.Name = "legend";
                    vrlNodeLegendSurvey.Attributes.Add("style", "color:blue;");
                    vrlNodeLegendSurvey.InnerHtml = "&nbsp;Ankieta&nbsp;"; ;

                    vrlNodeFieldSetSurvey.AppendChild(vrlNodeLegendSurvey);

                    HtmlNode vrlNodeSurvey = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 9);
                    vrlNodeSurvey.Name = "survey";

                    vrlNodeFieldSetSurvey.AppendChild(vrlNodeSurvey);

                    vrlNodedalnoTia.AppendChild(vrlNodeFieldSetSurvey);

                    //PHOTO
                    HtmlNode vrlNodeFieldSetPhoto = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 10);
                    vrlNodeFieldSetPhoto.Name = "fieldset";

                    HtmlNode vrlNodeLegendPhoto = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 11);
                    vrlNodeLegendPhoto.Name = "legend";
                    vrlNodeLegendPhoto.Attributes.Add("style", "color:blue;");
                    vrlNodeLegendPhoto.InnerHtml = "&nbsp;Zdjęcia&nbsp;"; ;

                    vrlNodeFieldSetPhoto.AppendChild(vrlNodeLegendPhoto);

                    HtmlNode vrlNodePhoto = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 12);
                    vrlNodePhoto.Name = "photo";

                    vrlNodeFieldSetPhoto.AppendChild(vrlNodePhoto);

                    vrlNodedalnoTia.AppendChild(vrlNodeFieldSetPhoto);

                    // The whole block is built detached and attached to the body in one step at
                    // the end.
                    vrlHtmlNode.AppendChild(vrlNodedalnoTia);
                }
            }
            else
            {
                // When a block already exists, each missing section is added on its own, so
                // sections the description already has, and their content, are kept.
                if(vrlHtmlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/desc") == null)
                {
                    HtmlNode vrlNodeFieldset = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 1);
                    vrlNodeFieldset.Name = "fieldset";

                    HtmlNode vrlNodeLegend = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 2);
                    vrlNodeLegend.Name = "legend";
                    vrlNodeLegend.Attributes.Add("style", "color:blue;");
                    vrlNodeLegend.InnerHtml = "&nbsp;Opis&nbsp;";

                    vrlNodeFieldset.AppendChild(vrlNodeLegend);

                    HtmlNode vrlNodeDesc = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 3);
                    vrlNodeDesc.Name = "desc";

                    vrlNodeFieldset.AppendChild(vrlNodeDesc);

                    // Missing sections are appended at the end of the existing block, so their
                    // order can differ from the order used when the block is built new.
                    vrlHtmlNode2.AppendChild(vrlNodeFieldset);
                }

                if(vrlHtmlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/result") == null)
                {
                    HtmlNode vrlNodeFieldSetResult = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 4);
                    vrlNodeFieldSetResult.Name = "fieldset";

                    HtmlNode vrlNodeLegendResult = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 5);
                    vrlNodeLegendResult.Name = "legend";
                    vrlNodeLegendResult.Attributes.Add("style", "color:blue;");
                    vrlNodeLegendResult.InnerHtml = "&nbsp;Rezultat&nbsp;";

                    vrlNodeFieldSetResult.AppendChild(vrlNodeLegendResult);

                    HtmlNode vrlNodeResult = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 6);
                    vrlNodeResult.Name = "result";

                    vrlNodeFieldSetResult.AppendChild(vrlNodeResult);

                    vrlHtmlNode2.AppendChild(vrlNodeFieldSetResult);
                }

                // The paths search every dalnotia in the document, while additions always go into
                // the first one found above.
                if(vrlHtmlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/survey") == null)
                {
                    HtmlNode vrlNodeFieldSetSurvey = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 7);
                    vrlNodeFieldSetSurvey.Name = "fieldset";

                    HtmlNode vrlNodeLegendSurvey = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 8);
                    vrlNodeLegendSurvey.Name = "legend";
                    vrlNodeLegendSurvey.Attributes.Add("style", "color:blue;");
                    vrlNodeLegendSurvey.InnerHtml = "&nbsp;Ankieta&nbsp;"; ;

                    vrlNodeFieldSetSurvey.AppendChild(vrlNodeLegendSurvey);

                    HtmlNode vrlNodeSurvey = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 9);
                    vrlNodeSurvey.Name = "survey";

                    vrlNodeFieldSetSurvey.AppendChild(vrlNodeSurvey);

                    vrlHtmlNode2.AppendChild(vrlNodeFieldSetSurvey);
                }

                if(vrlHtmlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/photo") == null)
                {
                    HtmlNode vrlNodeFieldSetPhoto = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 10);
                    vrlNodeFieldSetPhoto.Name = "fieldset";

                    HtmlNode vrlNodeLegendPhoto = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 11);
                    vrlNodeLegendPhoto.Name = "legend";
                    vrlNodeLegendPhoto.Attributes.Add("style", "color:blue;");
                    vrlNodeLegendPhoto.InnerHtml = "&nbsp;Zdjęcia&nbsp;"; ;

                    vrlNodeFieldSetPhoto.AppendChild(vrlNodeLegendPhoto);

                    HtmlNode vrlNodePhoto = new HtmlNode(HtmlNodeType.Element, vrlHtmlDocument, 12);
                    vrlNodePhoto.Name = "photo";

                    vrlNodeFieldSetPhoto.AppendChild(vrlNodePhoto);

                    vrlHtmlNode2.AppendChild(vrlNodeFieldSetPhoto);
                }
            }
            // The survey section's content is replaced, not appended to, so after several saves
            // for one visit it holds only the latest answers.
            HtmlNode vrlSurveyNode = vrlHtmlDocument.DocumentNode.SelectSingleNode("//dalnotia/fieldset/survey");
            if(vrlSurveyNode != null)
                vrlSurveyNode.InnerHtml = PrepareAnswersString(vrpAnswer, vrpExecDate);
            // The whole document is returned, including whatever the original description had
            // outside the dalnotia block.
            return vrlHtmlDocument.DocumentNode.OuterHtml;
        }
        #endregion

        #region internal static string PrepareAnswersString(string vrpAnswers, DateTime vrpExecDate)
        /// <summary>
        ///     Przygotowanie string odpowiedzi ankiety
        /// </summary>
        /// <param name="vrpAnswers">Odpowiedzi w XML</param>
        /// <param name="vrpExecDate">Data wykonania ankiety</param>
        /// <returns>Przygotowany string</returns>
        internal static string PrepareAnswersString(string vrpAnswers, DateTime vrpExecDate)
        {
            string vrlReturnString = string.Empty;
            XDocument vrlXDocument;
            // The reader forbids DTDs and has no resolver, so the answer text cannot pull in
            // external content or expand declared entities.
            XmlReaderSettings vrlXmlReaderSettings = new XmlReaderSettings
                                                     {
                                                         DtdProcessing = DtdProcessing.Prohibit,
                                                         XmlResolver = null
                                                     };
            // Malformed, empty or null answer text throws here, and the exception propagates
            // through PrepareHtmlDesc to SurveyAnswersSave.
            using(XmlReader vrlXmlReader = XmlReader.Create(new StringReader(vrpAnswers), vrlXmlReaderSettings))
                vrlXDocument = XDocument.Load(vrlXmlReader);
            // Only direct children of the root become lines; deeper elements show up only as text
            // folded into their parent's value.
            IEnumerable<XElement> vrlEnumerable = vrlXDocument.Root.Elements();

            // The date uses the current culture's default format and is not HTML-encoded, unlike
            // the answer lines.
            vrlReturnString += String.Format("Przeprowadzono dnia: {0}<br/>", Convert.ToString(vrpExecDate));

            foreach(var item in vrlEnumerable)
            {
                // A value attribute takes precedence over the element's text. For example, a root
                // holding q1 with value yes and q2 with text no yields the lines "q1: yes" and
                // "q2: no", each followed by a br tag.
                if(item.Attribute("value") != null)
                    vrlReturnString += string.Format("{0}: {1}<br/>",
                                                     HttpUtility.HtmlEncode(item.Name.ToString()),
                                                     HttpUtility.HtmlEncode(item.Attribute("value").Value));
                else
                    vrlReturnString += string.Format("{0}: {1}<br/>",
                                                     HttpUtility.HtmlEncode(item.Name.ToString()),
                                                     HttpUtility.HtmlEncode(item.Value));
            }
            // Each line ends with a br tag, and this string becomes the inner HTML of the survey
            // element.
            return vrlReturnString;
        }
        #endregion

    }
}

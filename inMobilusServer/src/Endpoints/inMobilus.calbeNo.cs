/*
 * Serves the mobile devices' sync requests for visits, surveys, survey answers, sale chances and
 * their descriptions, sale chance dictionaries, offer documents and debt collection. Each method
 * is a thin wrapper over one static call in the calbeNo.Buisness classes. Every method opens its
 * own SqlConnection from ConnectionString and reads its arguments from the request Hashtable:
 * deviceID always, plus exCount, number, changesTimestamp, tr_id or data as needed. It then hands
 * the connection to the business class and passes the result through response, and any exception
 * inside the try becomes response with the quoted not-ok text and the exception. Downloads follow
 * a count-then-pages order: a count call with PacketSize, then packet calls where number 0 builds
 * the first page, a positive number runs the class's OK step before building the next page, and -1
 * runs the OK step and then the END step and returns an empty packet.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using calbeNo.Buisness;

namespace inMobilusServer
{
    /// <summary>
    /// Module 007 (calbeNo, CRM): visits, surveys, survey answers, sale chances with their
    /// descriptions, dictionaries and offer documents, and debt collection.
    /// </summary>
    public partial class inMobilus
    {
        #region Visit

        /// <summary>
        /// First step of a visit download: GetVisitCount gets the device ID, PacketSize and
        /// exCount, and its result goes back through response. A missing exCount converts to 0,
        /// while a non-numeric one throws FormatException and ends in the not-ok reply.
        /// </summary>
        public string getSyncVisitPacketCount(Hashtable vrlTable)
        {
            // One connection per request, owned by this method alone; the using block disposes it
            // after Close in finally has run, and closing twice, or closing a connection whose
            // Open failed, does not throw.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // response is evaluated inside the try, so an exception thrown while building
                    // the reply also reaches the catch; finally still runs after the return value
                    // has been computed.
                    return response(ClM_Visit.GetVisitCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // The escaped quotes are part of the text, so the reply carries the quoted
                    // words; the exception goes along for response to handle.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Serves one page of the visit download, with number choosing the step. Examples: 0 lists
        /// the first page; 3 runs ListOK and then VisitList; -1 runs ListOK and then ListEND and
        /// returns an empty packet. Any value below -1, such as -2, matches no branch and also
        /// replies with an empty packet after only opening the connection.
        /// </summary>
        public string getVisitPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing number converts to 0 and is served as the first page. The
                    // conversion runs before Open, so a non-numeric value fails without a
                    // connection being opened.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    // Starting empty is what gives the -1 branch and unmatched numbers their empty
                    // reply.
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The three tests are separate ifs, but their conditions cannot overlap, so at
                    // most one branch runs per call.
                    if (number == 0)
                    {
                        packet = ClM_Visit.VisitList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    // The page number itself is not passed on; only its sign chooses the branch,
                    // so 1 and 7 do the same work.
                    if ((number > 0))
                    {
                        // ListOK runs before VisitList on the same connection, device ID and
                        // PacketSize, so the list is built after whatever ListOK has changed.
                        ClM_Visit.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Visit.VisitList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Visit.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // ListEND follows ListOK for the last page, and packet stays empty, so the
                        // final reply carries no rows.
                        ClM_Visit.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Count step for the change feed; unlike the full-list count, VisitChangesCount takes no
        /// exCount, only the device ID and PacketSize.
        /// </summary>
        public string getVisitChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Visit.VisitChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Change pages carry more context than full-list pages: number and changesTimestamp both
        /// reach the business calls, and the one timestamp read here goes to ChangesOK,
        /// VisitChangesList and ChangesEND alike. A missing changesTimestamp converts to 0 through
        /// Convert.ToInt64.
        /// </summary>
        public string getVisitChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // In the first-page branch, VisitChangesList receives number as 0.
                        packet = ClM_Visit.VisitChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // Here number is passed through unchanged, so a request with 2 hands 2 to
                        // ChangesOK first and then to VisitChangesList.
                        ClM_Visit.ChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = ClM_Visit.VisitChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // In this branch ChangesOK is given -1 as its number, then ChangesEND
                        // receives the device ID and timestamp but no number.
                        ClM_Visit.ChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        ClM_Visit.ChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Upload path for visits: the data entry is cast to ArrayList. A missing entry casts to
        /// null and is handed on as null, while a value of any other type throws
        /// InvalidCastException and yields the not-ok reply.
        /// </summary>
        public string sendVisitPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Visit.VisitPacketSend(sqlConn, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// One visit photo: VisitImageSave reads mv_sysid, mp_id, mp_desc and mp_binary from the request table.
        /// </summary>
        public string sendVisitImagePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The whole request table is passed instead of a cast data list, and deviceID
                    // is also passed on its own; no ArrayList cast happens here, so no cast error
                    // can come from this method.
                    return response(ClM_Binary.VisitImageSave(sqlConn, Convert.ToString(vrlTable["deviceID"]), vrlTable));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region Survey

        /// <summary>
        /// Count step for surveys through ClM_Surveys, with the same arguments and failure handling
        /// as the visit count.
        /// </summary>
        public string getSyncSurveyPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Surveys.GetSurveysCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Same paging steps as getVisitPacket, on ClM_Surveys.ListOK, ListSurveys and ListEND;
        /// there is no change feed or upload of surveys in this region.
        /// </summary>
        public string getSurveyPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // A missing or zero number serves the first page without any ListOK call.
                    if (number == 0)
                    {
                        packet = ClM_Surveys.ListSurveys(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // ListOK runs before the next ListSurveys, so every page after the first
                        // follows an OK step.
                        ClM_Surveys.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Surveys.ListSurveys(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Surveys.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // After ListEND the reply is an empty packet.
                        ClM_Surveys.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SurveyAnswer

        /// <summary>
        /// Count step for survey answers through ClM_SurveyAnswers, taking the device ID,
        /// PacketSize and exCount.
        /// </summary>
        public string getSyncSurveyAnswerPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_SurveyAnswers.GetSurveyAnswersCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages survey answers through ClM_SurveyAnswers; number 0 lists, a positive number runs
        /// ListOK and then lists, -1 runs ListOK and ListEND with an empty reply.
        /// </summary>
        public string getSurveyAnswerPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_SurveyAnswers.ListSurveyAnswers(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // For number > 0, ListOK and ListSurveyAnswers share this one connection
                        // and run in this order.
                        ClM_SurveyAnswers.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_SurveyAnswers.ListSurveyAnswers(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_SurveyAnswers.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Values below -1 skip every branch, so only -1 reaches ListEND.
                        ClM_SurveyAnswers.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Uploads survey answers from the data list.
        /// </summary>
        public string sendSurveyAnswerPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Answers are saved through ClM_Surveys.SurveyAnswersSave, while their
                    // download goes through ClM_SurveyAnswers, so changes to the answer format
                    // touch both classes.
                    return response(ClM_Surveys.SurveyAnswersSave(sqlConn, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChance

        /// <summary>
        /// Count step for sale chances, through ClM_SaleChance.SaleChanceCountGet.
        /// </summary>
        public string getSyncSaleChancePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_SaleChance.SaleChanceCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages sale chances through ClM_SaleChance with the usual number steps.
        /// </summary>
        public string getSaleChancePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_SaleChance.SaleChanceList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // The OK step precedes SaleChanceList on every page after the first.
                        ClM_SaleChance.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_SaleChance.SaleChanceList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_SaleChance.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Ending the sale chance download runs ListOK and ListEND and replies with
                        // an empty packet.
                        ClM_SaleChance.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Uploads sale chances; a null data entry is passed on as null, and a non-ArrayList value
        /// fails the cast and gives the not-ok reply.
        /// </summary>
        public string sendSaleChancePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_SaleChance.SaleChanceSave(sqlConn, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// The current state of one sale chance (tr_id) with its order, for the device to update its copy.
        /// </summary>
        public string getSaleChanceChanges(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // tr_id converts with Convert.ToInt32: a missing id becomes 0 and is still
                    // sent to SaleChanceUpdate, while a non-numeric one, or one outside the int
                    // range, throws and gives the not-ok reply.
                    return response(ClM_SaleChance.SaleChanceUpdate(sqlConn, Convert.ToInt32(vrlTable["tr_id"]), Convert.ToString(vrlTable["deviceID"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChanceDescription

        /// <summary>
        /// Count step for sale chance descriptions; they share ClM_SaleChance with the sale chances
        /// but have a count method of their own.
        /// </summary>
        public string getSyncSaleChanceDescriptionPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_SaleChance.SaleChanceDescriptionCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Descriptions page through their own DescListOK and DescListEND steps instead of the sale
        /// chance ListOK and ListEND.
        /// </summary>
        public string getSaleChanceDescriptionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_SaleChance.SaleChanceDescriptionList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // DescListOK before SaleChanceDescriptionList for every page after the
                        // first.
                        ClM_SaleChance.DescListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_SaleChance.SaleChanceDescriptionList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_SaleChance.DescListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // The -1 step ends the description download and returns an empty packet.
                        ClM_SaleChance.DescListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChanceScenario

        /// <summary>
        /// Count step for sale chance scenarios, served by ClM_Dictionaries rather than
        /// ClM_SaleChance.
        /// </summary>
        public string getSyncSaleChanceScenarioPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Dictionaries.SaleChanceScenarioCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages the scenario dictionary with ScenarioListOK and ScenarioListEND around
        /// SaleChanceScenarioList.
        /// </summary>
        public string getSaleChanceScenarioPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_Dictionaries.SaleChanceScenarioList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // The OK step runs first, so a positive number never lists without it.
                        ClM_Dictionaries.ScenarioListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Dictionaries.SaleChanceScenarioList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Dictionaries.ScenarioListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // After ScenarioListEND nothing is listed, so the reply is empty.
                        ClM_Dictionaries.ScenarioListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChanceScenarioState

        /// <summary>
        /// Count step for scenario states, also from ClM_Dictionaries.
        /// </summary>
        public string getSyncSaleChanceScenarioStatePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Dictionaries.SaleChanceScenarioStateCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages scenario states with their own ScenarioStateListOK and ScenarioStateListEND,
        /// separate from the scenario steps.
        /// </summary>
        public string getSaleChanceScenarioStatePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_Dictionaries.SaleChanceScenarioStateList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // ScenarioStateListOK precedes SaleChanceScenarioStateList for every page
                        // after the first.
                        ClM_Dictionaries.ScenarioStateListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Dictionaries.SaleChanceScenarioStateList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Dictionaries.ScenarioStateListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Only -1 reaches ScenarioStateListEND; -2 or lower returns an empty
                        // packet with no business call.
                        ClM_Dictionaries.ScenarioStateListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChanceFailiure

        /// <summary>
        /// Count step for the failure dictionary, spelled Failiure throughout these
        /// ClM_Dictionaries calls.
        /// </summary>
        public string getSyncSaleChanceFailiurePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Dictionaries.SaleChanceFailiureCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages the failure dictionary through FailiureListOK, SaleChanceFailiureList and
        /// FailiureListEND.
        /// </summary>
        public string getSaleChanceFailiurePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_Dictionaries.SaleChanceFailiureList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // The OK step runs before the next page is listed.
                        ClM_Dictionaries.FailiureListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Dictionaries.SaleChanceFailiureList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Dictionaries.FailiureListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Ends the failure download with an empty reply.
                        ClM_Dictionaries.FailiureListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChanceDocument

        /// <summary>
        /// Count step for sale chance offer documents through ClM_OfferDocument.
        /// </summary>
        public string getSyncSaleChanceDocumentPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_OfferDocument.SaleChanceDocumentCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages offer document headers with DocListOK and DocListEND.
        /// </summary>
        public string getSaleChanceDocumentPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_OfferDocument.SaleChanceDocumentList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // DocListOK before SaleChanceDocumentList for every page after the first.
                        ClM_OfferDocument.DocListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_OfferDocument.SaleChanceDocumentList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_OfferDocument.DocListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // The -1 step ends the document download and returns an empty packet.
                        ClM_OfferDocument.DocListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region SaleChanceDocumentLine

        /// <summary>
        /// Count step for offer document lines, counted apart from the document headers.
        /// </summary>
        public string getSyncSaleChanceDocumentLinePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_OfferDocument.SaleChanceDocumentLineCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Document lines page with their own DocLineListOK and DocLineListEND, separate from the
        /// header steps, so ending the header download does not run the line END step.
        /// </summary>
        public string getSaleChanceDocumentLinePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_OfferDocument.SaleChanceDocumentLineList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // DocLineListOK before SaleChanceDocumentLineList for every page after the
                        // first.
                        ClM_OfferDocument.DocLineListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_OfferDocument.SaleChanceDocumentLineList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_OfferDocument.DocLineListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Ends the document line download with an empty reply.
                        ClM_OfferDocument.DocLineListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region DebtCollection

        /// <summary>
        /// Count step for debt collection through ClM_DebtCollection, with exCount converted as in
        /// the other counts.
        /// </summary>
        public string getSyncDebtCollectionPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_DebtCollection.GetDebtCollectionCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Pages debt collection entries through ListOK, DebtCollectionList and ListEND.
        /// </summary>
        public string getDebtCollectionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_DebtCollection.DebtCollectionList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // ListOK runs before the next DebtCollectionList.
                        ClM_DebtCollection.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_DebtCollection.DebtCollectionList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_DebtCollection.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Only -1 ends the debt collection download; the reply is empty.
                        ClM_DebtCollection.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Count step for the debt collection change feed; like the visit change count it takes no
        /// exCount.
        /// </summary>
        public string getDebtCollectionChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_DebtCollection.ChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Mirrors getVisitChangePacket: number and changesTimestamp both reach the business calls,
        /// and a missing changesTimestamp converts to 0.
        /// </summary>
        public string getDebtCollectionChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // DebtCollectionChangesList receives number 0 on the first page.
                        packet = ClM_DebtCollection.DebtCollectionChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // A positive number goes unchanged to ChangesOK and then to
                        // DebtCollectionChangesList.
                        ClM_DebtCollection.ChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = ClM_DebtCollection.DebtCollectionChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // ChangesOK receives -1 itself here, and ChangesEND then gets the device
                        // ID and timestamp without a number.
                        ClM_DebtCollection.ChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        ClM_DebtCollection.ChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Uploads debt collection entries from the data list, with the same cast rules as the
        /// other uploads: null passes on as null, any non-ArrayList value gives the not-ok reply.
        /// </summary>
        public string sendDebtCollectionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_DebtCollection.DebtCollectionPacketSend(sqlConn, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

    }
}

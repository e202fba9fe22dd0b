/*
 * Exposes the 005 sync endpoints as public methods that each take a request Hashtable and return
 * the string built by response. Every method opens its own SqlConnection from ConnectionString,
 * makes one or more calls into a ClM_ helper, and closes the connection in finally. Any exception
 * becomes the JSON string "not ok" passed to response together with the exception. The list
 * endpoints use a paged protocol. A count call first reports how many packets of PacketSize exist.
 * Packet calls then send "number" 0 to fetch the first packet, a positive number to acknowledge
 * the previous packet and fetch the next, and -1 to acknowledge the last packet and finish. The
 * only state shared between calls is whatever the helpers keep per "deviceID" in the database.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using MobileBase.Buisness;
using draroLio.Buisness;

namespace inMobilusServer
{
    /// <summary>
    /// Module 005 (draroLio): cakes, cake sizes and tastes (full and change downloads), the full
    /// weighting-unit list, the document and document-line lists, the document extension upload
    /// and the order-form exchange, beside the 005 endpoints in inMobilus.SettingsAndBakery.cs.
    /// </summary>
    public partial class inMobilus
    {
        #region Cake

        /// <summary>
        /// Returns the packet count for a full cake download by passing the device id, PacketSize
        /// and the client's "exCount" to ClM_Cake.CakeCountGet. A client should call this before
        /// the first getCakePacket call, which is asked for with number 0.
        /// </summary>
        public string getSyncCakePacketCount(Hashtable vrlTable)
        {
            // Every endpoint wraps the connection in using and also calls Close in finally. Both
            // release the connection on success and on failure, and a second close raises no
            // error.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Convert.ToString and Convert.ToInt32 turn a missing key (null) into an empty
                    // string and 0. An absent "exCount" therefore reaches the helper as 0 instead
                    // of failing here.
                    return response(ClM_Cake.CakeCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // Failures in Open, in argument conversion and inside the helper all land
                    // here. The caller always gets a response string and never an exception.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Drives one step of the paged cake download by the value of "number". With 0 it lists the
        /// first packet without acknowledging anything. With a value above 0 it acknowledges and
        /// then lists the next packet. With -1 it acknowledges and then ends the transfer,
        /// returning an empty packet.
        /// </summary>
        public string getCakePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // "number" is parsed before the connection opens. A non-numeric value throws
                    // FormatException and yields "not ok" without touching the database, while a
                    // missing key counts as 0 and restarts from the first packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_Cake.CakeList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // CakeListOK runs before CakeList on the same connection, so the next list is
                    // read only after the acknowledgement step for the device has executed.
                    // Swapping the two calls would list before acknowledging.
                    if ((number > 0))
                    {
                        ClM_Cake.CakeListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Cake.CakeList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // For -1, packet stays string.Empty, so the client receives response(""). Any
                    // value below -1 matches none of the three branches and also returns an empty
                    // packet, with no helper call at all.
                    if ((number == -1))
                    {
                        ClM_Cake.CakeListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Cake.CakeListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Counts pending cake changes through the shared ClM_Object counter, keyed by the column
        /// name "cck_id" with both middle arguments null. ConvertChangesCountToJSON then shapes
        /// that count together with PacketSize into the reply.
        /// </summary>
        public string getCakeChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCountNew(sqlConn, "cck_id", null, null, Convert.ToString(vrlTable["deviceID"])), PacketSize));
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
        /// Follows the same 0, positive and -1 sequence as getCakePacket but pages through changes.
        /// Each helper call also receives "changesTimestamp", so every step of one transfer should
        /// carry the same timestamp.
        /// </summary>
        public string getCakeChangePacket(Hashtable vrlTable)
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
                        // CakeChangesList takes the timestamp before the device id. A missing
                        // "changesTimestamp" converts to 0, and text that is not a number throws
                        // and yields "not ok".
                        packet = ClM_Cake.CakeChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The acknowledgement call takes its arguments in the order device id,
                        // then timestamp. This is the reverse of CakeChangesList, so keep the
                        // order exact when editing either call.
                        ClM_Cake.CakeChangesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = ClM_Cake.CakeChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_Cake.CakeChangesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // CakeChangesListEND takes no PacketSize, only the device id and
                        // timestamp. As in the full list, the response for -1 carries an empty
                        // packet.
                        ClM_Cake.CakeChangesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #region CakeSize

        /// <summary>
        /// Same as getSyncCakePacketCount, for cake sizes through ClM_CakeSize.CakeSizeCountGet
        /// with "deviceID" and "exCount".
        /// </summary>
        public string getSyncCakeSizePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_CakeSize.CakeSizeCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Paged full download of cake sizes. Number 0 lists, a positive number acknowledges then
        /// lists, and -1 acknowledges then ends with an empty packet. Values below -1 return an
        /// empty packet without any helper call.
        /// </summary>
        public string getCakeSizePacket(Hashtable vrlTable)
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
                        packet = ClM_CakeSize.CakeSizeList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The acknowledgement has to come before the next list, as in
                        // getCakePacket.
                        ClM_CakeSize.CakeSizeListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CakeSize.CakeSizeList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_CakeSize.CakeSizeListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_CakeSize.CakeSizeListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Change count for cake sizes through the shared counter, keyed by "ccs_id" instead of the
        /// cake key.
        /// </summary>
        public string getCakeSizeChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCountNew(sqlConn, "ccs_id", null, null, Convert.ToString(vrlTable["deviceID"])), PacketSize));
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
        /// Paged change download of cake sizes, with the same step sequence and the same
        /// argument-order difference between the List and ListOK calls as getCakeChangePacket.
        /// </summary>
        public string getCakeSizeChangePacket(Hashtable vrlTable)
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
                        packet = ClM_CakeSize.CakeSizeChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // Device id comes before the timestamp here, while CakeSizeChangesList
                        // takes the timestamp first.
                        ClM_CakeSize.CakeSizeChangesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = ClM_CakeSize.CakeSizeChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_CakeSize.CakeSizeChangesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // Ending the change transfer returns response("") because packet was never
                        // assigned on this branch.
                        ClM_CakeSize.CakeSizeChangesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #region CakeTaste

        /// <summary>
        /// Same as getSyncCakePacketCount, for cake tastes through ClM_CakeTaste.CakeTasteCountGet.
        /// </summary>
        public string getSyncCakeTastePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_CakeTaste.CakeTasteCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Paged full download of cake tastes, following the 0, positive and -1 step sequence
        /// described at getCakePacket.
        /// </summary>
        public string getCakeTastePacket(Hashtable vrlTable)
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
                        packet = ClM_CakeTaste.CakeTasteList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The acknowledgement precedes the list for the same reason as in
                        // getCakePacket.
                        ClM_CakeTaste.CakeTasteListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CakeTaste.CakeTasteList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_CakeTaste.CakeTasteListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_CakeTaste.CakeTasteListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Change count for cake tastes through the shared counter, keyed by "cct_id".
        /// </summary>
        public string getCakeTasteChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCountNew(sqlConn, "cct_id", null, null, Convert.ToString(vrlTable["deviceID"])), PacketSize));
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
        /// Paged change download of cake tastes. Each step converts "changesTimestamp" again, so a
        /// client that changes the value between steps passes different timestamps to the OK, List
        /// and END calls.
        /// </summary>
        public string getCakeTasteChangePacket(Hashtable vrlTable)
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
                        packet = ClM_CakeTaste.CakeTasteChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The argument order is device id then timestamp for ListOK, and timestamp
                        // then device id for ChangesList.
                        ClM_CakeTaste.CakeTasteChangesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = ClM_CakeTaste.CakeTasteChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_CakeTaste.CakeTasteChangesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        ClM_CakeTaste.CakeTasteChangesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #region WUom

        /// <summary>
        /// Weighting units have only the full-list pair in this region: a count and the paged
        /// packets, with no change-count or change-packet endpoint next to them.
        /// </summary>
        public string getSyncWUomPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_WeightingUoM.WeightingUoMCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Paged full download of weighting units through ClM_WeightingUoM, using the same step
        /// sequence as getCakePacket. Number -1 acknowledges and ends with an empty packet.
        /// </summary>
        public string getWUomPacket(Hashtable vrlTable)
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
                        packet = ClM_WeightingUoM.WeightingUoMList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The acknowledgement must run before WeightingUoMList is read again.
                        ClM_WeightingUoM.WeightingUoMListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_WeightingUoM.WeightingUoMList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_WeightingUoM.WeightingUoMListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_WeightingUoM.WeightingUoMListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region CakeDocument

        /// <summary>
        /// Packet count for the full document download through ClM_Document.DocumentCountGet, with
        /// "exCount" defaulting to 0 when it is absent.
        /// </summary>
        public string getSyncCakeDocumentPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Document.DocumentCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Paged full document download. Number 0 lists, a positive number acknowledges then lists,
        /// and -1 acknowledges then ends. This region offers no change download for documents, only
        /// this full list and the extension upload below.
        /// </summary>
        public string getCakeDocumentPacket(Hashtable vrlTable)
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
                        packet = ClM_Document.DocumentList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // DocumentListOK precedes DocumentList, matching the other paged
                        // endpoints.
                        ClM_Document.DocumentListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Document.DocumentList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_Document.DocumentListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Document.DocumentListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Uploads document extension rows from the device. The "data" entry is handed to
        /// ClM_Document.DocumentExtensionSave as an ArrayList together with the device id, and the
        /// helper's result is returned through response.
        /// </summary>
        public string sendCakeDocumentExtensionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The explicit cast lets a missing "data" pass through as null. A value of any
                    // other type throws InvalidCastException, which is answered with "not ok"
                    // after the connection has already opened.
                    return response(ClM_Document.DocumentExtensionSave(sqlConn, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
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

        #region CakeDocumentLine

        /// <summary>
        /// Packet count for the full document-line download through
        /// ClM_DocumentLine.DocumentLineCountGet, taking the device id and "exCount".
        /// </summary>
        public string getSyncCakeDocumentLinePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_DocumentLine.DocumentLineCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Paged full download of document lines, with the same 0, positive and -1 handling as
        /// getCakePacket and an empty packet on -1.
        /// </summary>
        public string getCakeDocumentLinePacket(Hashtable vrlTable)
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
                        packet = ClM_DocumentLine.DocumentLineList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // The acknowledgement comes before the list, as in every paged endpoint
                        // here.
                        ClM_DocumentLine.DocumentLineListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_DocumentLine.DocumentLineList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_DocumentLine.DocumentLineListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_DocumentLine.DocumentLineListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Document-line changes are counted by a dedicated ClM_DocumentLine method instead of the
        /// shared ClM_Object counter used for cakes, sizes and tastes. Note its argument order of
        /// device id then PacketSize.
        /// </summary>
        public string getCakeDocumentLineChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_DocumentLine.DocumentLineChangesCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Paged change download of document lines. The acknowledgement and end helpers here are
        /// named DocumentLineChangesOK and DocumentLineChangesEND, without "List". Their argument
        /// order matches the other change endpoints: device id then timestamp for OK and END, and
        /// timestamp then device id for the list.
        /// </summary>
        public string getCakeDocumentLineChangePacket(Hashtable vrlTable)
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
                        packet = ClM_DocumentLine.DocumentLineChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // Acknowledge first, then read the next change packet, as in
                        // getCakeChangePacket.
                        ClM_DocumentLine.DocumentLineChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = ClM_DocumentLine.DocumentLineChangesList(sqlConn, PacketSize, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        ClM_DocumentLine.DocumentLineChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // On -1 the transfer is closed for this device and timestamp, and an empty
                        // packet is returned.
                        ClM_DocumentLine.DocumentLineChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #region CakeOrderForm

        /// <summary>
        /// Creates the device's order form of the given type and date with its lines and answers
        /// {"document": {...}, "positions": [...]}, as geoCheckAdd adds from the request table.
        /// </summary>
        public string cakeOrderFormAdd(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // "documentType" is converted to int and "date" to long before the call. A
                    // missing key becomes 0, and a non-numeric value throws and returns "not ok".
                    return response(ClM_OrderForm.OrderFormAdd(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["documentType"]), Convert.ToInt64(vrlTable["date"])));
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
        /// Sends the device's changed order-form headers, taken from "data" as an ArrayList, to
        /// ClM_OrderForm.OrderFormUpdate and returns that helper's result. A "data" value that is
        /// not an ArrayList fails the cast and yields "not ok".
        /// </summary>
        public string sendCakeOrderFormPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_OrderForm.OrderFormUpdate(sqlConn, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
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
        /// Same as sendCakeOrderFormPacket, but for order-form lines through
        /// ClM_OrderForm.OrderFormLinesUpdate. Because each endpoint opens its own connection, a
        /// header upload and a line upload run as two separate calls with no transaction shown
        /// between them.
        /// </summary>
        public string sendCakeOrderFormLinePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_OrderForm.OrderFormLinesUpdate(sqlConn, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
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

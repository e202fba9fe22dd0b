/*
 * Serves the customer and document settlement sync endpoints of the partial inMobilus class. Each
 * method reads its arguments from the request Hashtable, opens a new SqlConnection from
 * ConnectionString, calls one or more Cl_eltaVio methods and wraps the result with response. Full
 * sync is a count call followed by repeated packet calls, where "number" picks the step: 0 lists
 * the first packet, a positive value confirms the previous packet and lists the next, and -1
 * confirms and ends. Change sync works the same way but also passes "changesTimestamp" and
 * "number" on to Cl_eltaVio. Any exception is returned as a "not ok" response that carries the
 * exception.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{
    /// <summary>
    /// Customer settlements and settlement documents (006 eltaVio).
    /// </summary>
    public partial class inMobilus
    {
        public string getSyncCustomerSettlementsPacketCount(Hashtable vrlTable)
        {
            // Only "Navireo" and "Subiekt" go on to the database. "Nexo" gets a JSON object with
            // zero packetCount, timestamp and count, so the client is told there is nothing to
            // sync. Any other value is rejected with a "not ok" response before a connection is
            // created.
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            // Each request gets its own connection. The finally block closes it even when Open or
            // the query throws, and the using block then disposes the closed connection.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // exCount is read with Convert.ToInt32, so a missing key becomes 0 and a
                    // non-numeric value throws into the catch below. A missing deviceID becomes an
                    // empty string through Convert.ToString.
                    return response(Cl_eltaVio.GetCustomerSettlementCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // Failures, including a failed Open, reach the client as a "not ok" response
                    // instead of propagating out of the endpoint.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        public string getCustomerSettlementsPacket(Hashtable vrlTable)
        {
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    // Nexo receives an empty packet, which looks to the client the same as the
                    // empty result of the -1 step.
                    return response(string.Empty);
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing "number" key converts to 0, so that request is handled as a
                    // request for the first packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The three ifs are independent but their ranges do not overlap. Any value
                    // below -1 matches none of them, so no Cl_eltaVio call is made and the empty
                    // packet is returned.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListCustomerSettlement(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The confirm call runs before the list call. For number 3, the device's
                        // previous packet is confirmed and the following packet is listed in the
                        // same request. The number value only picks the branch and is passed to
                        // neither call.
                        Cl_eltaVio.CustomerSettlementOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListCustomerSettlement(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // Final step: the last packet is confirmed and then END runs for the
                        // device. No list call is made, so the response carries an empty string.
                        Cl_eltaVio.CustomerSettlementOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.CustomerSettlementEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getCustomerSettlementsChangePacketCount(Hashtable vrlTable)
        {
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Unlike the full-sync count, no exCount is sent; only PacketSize and the
                    // device id are passed.
                    return response(Cl_eltaVio.GetCustomerSettlementChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// This endpoint has no ERPSystem switch, so its steps also run for "Nexo" and for unknown
        /// values, while the matching count endpoint returns zero for Nexo.
        /// </summary>
        public string getCustomerSettlementsChangePacket(Hashtable vrlTable)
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
                        // Unlike the full-sync list, the change list receives number and
                        // changesTimestamp. The timestamp is read as Int64, so a missing key
                        // becomes 0.
                        packet = Cl_eltaVio.ListCustomerSettlementChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.CustomerSettlementChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListCustomerSettlementChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // On -1 the confirm call receives number itself, that is -1. END then
                        // takes the device id and changesTimestamp but no packet size.
                        Cl_eltaVio.CustomerSettlementChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.CustomerSettlementChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        public string getSyncDocumentSettlementsPacketCount(Hashtable vrlTable)
        {
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Same flow as the customer settlement count, run against the document
                    // settlement methods with the same exCount and deviceID conversions.
                    return response(Cl_eltaVio.GetDocumentSettlementCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getDocumentSettlementsPacket(Hashtable vrlTable)
        {
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    return response(string.Empty);
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // Same step protocol as getCustomerSettlementsPacket. 0 lists, a positive
                    // value confirms and then lists, -1 confirms and then ends, and values below
                    // -1 return an empty packet.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListDocumentSettlement(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.DocumentSettlementOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListDocumentSettlement(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.DocumentSettlementOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.DocumentSettlementEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getDocumentSettlementsChangePacketCount(Hashtable vrlTable)
        {
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.GetDocumentSettlementrChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Like the customer change packet endpoint, this one has no ERPSystem check and passes
        /// number and changesTimestamp to both the confirm and the list calls.
        /// </summary>
        public string getDocumentSettlementsChangePacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.ListDocumentSettlementChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.DocumentSettlementChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListDocumentSettlementChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.DocumentSettlementChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.DocumentSettlementChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// The value of the settlement document "do_id".
        /// </summary>
        public string getValRest(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // do_id is converted with Convert.ToInt32, so a missing key queries id 0 and a
                    // non-numeric value is reported as "not ok". This endpoint has no ERPSystem
                    // check.
                    return response(Cl_eltaVio.GetValRest(sqlConn, Convert.ToInt32(vrlTable["do_id"])));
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
    }
}

/*
 * Serves device sync requests in one shared shape. Every endpoint opens its own SqlConnection from
 * ConnectionString, reads its arguments from the request Hashtable and passes them to static calls
 * of Cl_eltaVio, ClM_Device or ClM_Object. It returns the result through response, or "not ok"
 * with the exception if anything throws. Full downloads come in pairs: a Count endpoint answers
 * with what the count call computes from PacketSize, and the Packet endpoint is then called again
 * and again with a "number" that selects a step. Change downloads add "changesTimestamp" to the
 * same steps. These methods keep no fields of their own between calls.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;
using eltaVio.Buisness;
using MobileBase.Buisness;

namespace inMobilusServer
{
    /// <summary>
    /// Instynkt, users, document categories, messages, CRM visits, document changes, user parameters and
    /// cash state, licence elements (006 eltaVio), and the count of the weighting units changes (005).
    /// </summary>
    public partial class inMobilus
    {
        /// <summary>
        /// Count half of the Instynkt customer full download. The device's exCount and the server's
        /// PacketSize go to one count call, whose result is returned unchanged.
        /// </summary>
        public string getSyncInstynktCustomersPacketCount(Hashtable vrlTable)
        {
            // The connection is closed in finally and disposed again by using, so it is released
            // even when the business call or response throws.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing exCount converts to 0 through Convert.ToInt32(null). A non-numeric
                    // value throws here and is answered by the catch below.
                    return response(Cl_eltaVio.GetInstynktCustomersCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // Every failure ends here, including a bad conversion of a request value. The
                    // error value is passed already in quotes, the same form as the "ok" in
                    // sendMessagesConfirm.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        public string getInstynktCustomersPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // number picks the step: 0 lists the first packet, any positive value confirms
                    // the previous packet and lists the next, and -1 confirms the last packet and
                    // ends the run. A missing key converts to 0 and so starts again at the first
                    // packet. Values below -1 match no branch, so nothing but Open touches the
                    // database and an empty packet is returned.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // The same list call serves the first packet and every later one; only the
                        // OK call before it differs between step 0 and a positive step.
                        packet = Cl_eltaVio.ListInstynktCustomer(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // Confirmation runs before the listing on the same connection, so whatever
                        // InstynktCustomerListOK writes is in place when the next packet is read.
                        // The positive value itself is not passed on: both calls take only
                        // PacketSize and deviceID.
                        Cl_eltaVio.InstynktCustomerListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListInstynktCustomer(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // The end step lists nothing, so the response carries the empty string the
                    // packet started with.
                    if (number == -1)
                    {
                        Cl_eltaVio.InstynktCustomerListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.InstynktCustomerListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Unlike the full count, this takes no exCount, and the count call takes deviceID before
        /// PacketSize.
        /// </summary>
        public string getInstynktCustomersChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.GetInstynktCustomersChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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

        public string getInstynktCustomersChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Same three steps as getInstynktCustomersPacket, but here number goes into
                    // both the list and the OK calls. changesTimestamp, converted to Int64 (0 when
                    // missing), goes to all three calls. Example: number 3 confirms with 3, then
                    // lists with 3.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // At step 0 the list call receives 0 as its packet number.
                        packet = Cl_eltaVio.ListInstynktCustomerChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.InstynktCustomerChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListInstynktCustomerChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // On -1 the OK call is given -1 itself, and then END is given the same
                        // changesTimestamp.
                        Cl_eltaVio.InstynktCustomerChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.InstynktCustomerChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Products follow the customer endpoints call for call, using the Product functions of
        /// Cl_eltaVio.
        /// </summary>
        public string getSyncInstynktProductsPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.GetInstynktProductsCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getInstynktProductsPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Steps as in getInstynktCustomersPacket: 0 lists, a positive value confirms
                    // and then lists, -1 confirms and ends, and anything below -1 returns an empty
                    // packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListInstynktProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.InstynktProductListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListInstynktProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.InstynktProductListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.InstynktProductListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getInstynktProductsChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Argument order matches the customer change count: deviceID, then PacketSize,
                    // with no exCount.
                    return response(Cl_eltaVio.GetInstynktProductsChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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

        public string getInstynktProductsChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // number and changesTimestamp reach the list, OK and END calls exactly as in
                    // getInstynktCustomersChangePacket.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListInstynktProductsChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The OK call must stay before the list call so that the confirmation is
                        // written before the next packet is read.
                        Cl_eltaVio.InstynktProductsChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListInstynktProductsChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.InstynktProductsChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.InstynktProductsChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        public string getSyncUsersPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Same count shape as the other full downloads, using the Users functions.
                    return response(Cl_eltaVio.GetUsersCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getUsersPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Steps as in the other full downloads; number is read only to choose the
                    // branch and is not passed on.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListUsers(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.UsersListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListUsers(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.UsersListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.UsersListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getSyncDocumentCategoriesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.GetDocumentCategoriesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getDocumentCategoriesPacket(Hashtable vrlTable)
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
                        // DocumentCategoriesList serves both step 0 and every positive step; only
                        // the DocumentCategoriesListOK call before it differs.
                        packet = Cl_eltaVio.DocumentCategoriesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.DocumentCategoriesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.DocumentCategoriesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.DocumentCategoriesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // After the -1 step the response holds an empty packet.
                        Cl_eltaVio.DocumentCategoriesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// The device's pending messages.
        /// </summary>
        public string getMessages(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // There is no PacketSize or number here, so whatever ListMessages returns goes
                    // back in one response.
                    return response(Cl_eltaVio.ListMessages(sqlConn, Convert.ToString(vrlTable["deviceID"])));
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
        /// Marks the messages in "data" (each {"msg_id": n}) as received.
        /// </summary>
        public string sendMessagesConfirm(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // data is cast to ArrayList. A missing key passes null on, and any other type
                    // throws InvalidCastException and is answered with "not ok".
                    Cl_eltaVio.ACKMessages(sqlConn, (ArrayList)vrlTable["data"]);
                    // "ok" is sent only after ACKMessages has returned without throwing.
                    return response("\"ok\"");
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
        /// Saves the visits in "data" through 006 (ClM_CRM); 007 visits go through sendVisitPacket.
        /// </summary>
        public string sendCRMVisitPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The visit call's own result is returned rather than a fixed "ok", and
                    // deviceID goes along with the visits.
                    return response(Cl_eltaVio.VisitPacketSend(sqlConn, (ArrayList)vrlTable["data"], Convert.ToString(vrlTable["deviceID"])));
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
        /// The changes of the document "do_id" of the type "do_type".
        /// </summary>
        public string getDocChanges(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // do_id and do_type are converted to Int32, Accuracy is the server's setting,
                    // and version is passed as the device sends it.
                    return response(Cl_eltaVio.DocumentChangesGet(sqlConn, Convert.ToInt32(vrlTable["do_id"]), Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["do_type"]), Accuracy, Convert.ToString(vrlTable["version"])));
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
        /// The parameters of the device's user.
        /// </summary>
        public string getUserParameters(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Takes the same Accuracy and version pair as getDocChanges, but no document
                    // key.
                    return response(Cl_eltaVio.UserParametersGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), Accuracy, Convert.ToString(vrlTable["version"])));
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
        /// The cash box state of the device's user.
        /// </summary>
        public string getUserCashState(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Only deviceID is read from the request.
                    return response(Cl_eltaVio.UserCashState(sqlConn, Convert.ToString(vrlTable["deviceID"])));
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
        /// The licence elements the device may use.
        /// </summary>
        public string getLicenceElements(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Licence elements come from ClM_Device rather than Cl_eltaVio.
                    return response(ClM_Device.LicenceElementsGet(sqlConn, Convert.ToString(vrlTable["deviceID"])));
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
        /// Count half of getWUomChangePacket (005), on its key "cwu_id" with the New change functions it confirms with.
        /// </summary>
        public string getWUomChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // GetChangesCountNew is given the key column "cwu_id", two null arguments and
                    // deviceID. ConvertChangesCountToJSON then turns that count into the reply
                    // using PacketSize, where the other count endpoints in this class get their
                    // reply from a single call.
                    return response(ClM_Object.ConvertChangesCountToJSON(ClM_Object.GetChangesCountNew(sqlConn, "cwu_id", null, null, Convert.ToString(vrlTable["deviceID"])), PacketSize));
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

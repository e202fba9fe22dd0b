/*
 * Serves the promotion sync endpoints for promotions, their customers and their products, each
 * with a full sync and a change sync. Every method opens a private SqlConnection on
 * ConnectionString, reads its parameters from the Hashtable, calls static Cl_eltaVio methods and
 * returns their text through response. The *PacketCount methods report sizes. The *Packet methods
 * page by "number": 0 lists, a positive number runs the *OK call before the next listing, and -1
 * runs *OK and *END and returns an empty reply. The counts and full-sync packets check ERPSystem
 * first; the three change-packet methods do not.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{
    /// <summary>
    /// Promotions, the customers and the products of promotions (006 eltaVio).
    /// </summary>
    public partial class inMobilus
    {
        /// <summary>
        /// Full promotion count through GetPromotionCount with PacketSize, deviceID and exCount.
        /// The first two ERPSystem case values proceed to the database. The third returns the
        /// all-zero JSON body without opening a connection, and any other value returns "not ok"
        /// with an error message.
        /// </summary>
        public string getSyncPromotionsPacketCount(Hashtable vrlTable)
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
                    // exCount must convert to Int32. A missing key gives 0, while text such as
                    // "abc" throws FormatException, which becomes "not ok" in the catch below.
                    return response(Cl_eltaVio.GetPromotionCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Pages through promotions for a device. For the third ERPSystem case value the reply is
        /// an empty packet, not the zero-count JSON of the count endpoint.
        /// </summary>
        public string getPromotionsPacket(Hashtable vrlTable)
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
                    // Each value of number matches at most one of the following blocks. 0 lists, a
                    // positive value calls PromotionOK and then lists, and -1 calls PromotionOK
                    // and then ends. Only the sign reaches Cl_eltaVio, so number 2 and number 9
                    // make the same calls. Other negatives fall through all three blocks and
                    // return an empty packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListPromotion(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.PromotionOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListPromotion(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PromotionOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // PromotionEND runs only after PromotionOK has handled the last packet,
                        // and nothing is listed afterwards.
                        Cl_eltaVio.PromotionEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Reports the size of the pending promotion changes for the device; unlike the full count,
        /// exCount is not read.
        /// </summary>
        public string getPromotionsChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetPromotionChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Change paging for promotions. With no ERPSystem switch it reaches the database for every
        /// ERPSystem value, including the one the other promotion endpoints answer with empty data.
        /// </summary>
        public string getPromotionsChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Both number and changesTimestamp are forwarded. For number 4 and timestamp
                    // T, PromotionChangesOK and ListPromotionChanges each receive 4 and T. For -1,
                    // PromotionChangesOK receives -1 and PromotionChangesEND receives T.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // In this branch number is 0, and that 0 is what ListPromotionChanges
                        // receives.
                        packet = Cl_eltaVio.ListPromotionChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.PromotionChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListPromotionChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PromotionChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.PromotionChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Full count for promotion customers through GetPromotionCustomerCount, with the same
        /// parameters and ERPSystem gating as the promotion count.
        /// </summary>
        public string getSyncPromotionCustomersPacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetPromotionCustomerCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Promotion-customer paging. For positive numbers PromotionCustomerOK runs before
        /// ListPromotionCustomer; on -1 it runs before PromotionCustomerEND and packet stays empty.
        /// </summary>
        public string getPromotionCustomersPacket(Hashtable vrlTable)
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
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListPromotionCustomer(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.PromotionCustomerOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListPromotionCustomer(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PromotionCustomerOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.PromotionCustomerEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Pending change count for promotion customers. Only PacketSize and deviceID are passed.
        /// </summary>
        public string getPromotionCustomersChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetPromotionCustomerChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Change paging for promotion customers, with no ERPSystem gate. The finally block closes
        /// the connection whichever branch ran or failed.
        /// </summary>
        public string getPromotionCustomersChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing changesTimestamp converts to 0 and is passed on as 0. A missing
                    // number also converts to 0 and selects the first listing.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListPromotionCustomerChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The acknowledgement receives the same number and timestamp as the
                        // listing that follows, and it must run first so the listing sees its
                        // effect.
                        Cl_eltaVio.PromotionCustomerChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListPromotionCustomerChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PromotionCustomerChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.PromotionCustomerChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Full count for promotion products through GetPromotionProductCount, reading exCount like
        /// the other full counts.
        /// </summary>
        public string getSyncPromotionProductsPacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetPromotionProductCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Promotion-product paging with PromotionProductOK and PromotionProductEND. For -1, or for
        /// any number that matches no branch, the reply is response(string.Empty).
        /// </summary>
        public string getPromotionProductsPacket(Hashtable vrlTable)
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
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListPromotionProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.PromotionProductOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListPromotionProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PromotionProductOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.PromotionProductEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Pending change count for promotion products, taking PacketSize and deviceID in that
        /// order.
        /// </summary>
        public string getPromotionProductsChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetPromotionProductChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Change paging for promotion products. It forwards number and timestamp the same way as
        /// the promotion changes endpoint, and any exception from the OK, list or END call becomes
        /// "not ok".
        /// </summary>
        public string getPromotionProductsChangePacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.ListPromotionProductChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.PromotionProductChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListPromotionProductChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PromotionProductChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // PromotionProductChangesEND receives the timestamp but not the number,
                        // and it runs only after the -1 acknowledgement.
                        Cl_eltaVio.PromotionProductChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
    }
}

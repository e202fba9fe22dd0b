/*
 * Serves the mobile sync endpoints for products, categories, VAT rates, the attribute dictionary,
 * product order history and measurement units. Each public method reads its parameters from the
 * Hashtable, opens its own SqlConnection on ConnectionString, calls static methods of Cl_eltaVio
 * or ClM_MeasurementUnit, and passes whatever they return to response. Sync works in pairs: a
 * *PacketCount method reports sizes, then repeated *Packet calls page through the data by the
 * "number" parameter. Number 0 lists a packet, a positive number calls the matching *OK method
 * before listing, and -1 calls *OK and then *END with an empty reply. Most methods check ERPSystem
 * first, and every exception is returned as a "not ok" response instead of propagating.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;
using eltaVio.Buisness;

namespace inMobilusServer
{
    /// <summary>
    /// Products, product categories, VAT rates, the product attribute dictionary, flag changes, product order
    /// history and measurement units (006 eltaVio).
    /// </summary>
    public partial class inMobilus
    {
        /// <summary>
        /// Returns the size of a full product sync for the device, computed by
        /// Cl_eltaVio.GetProductsCount from PacketSize, deviceID and exCount. Only the first two
        /// case values of ERPSystem reach the database. The third case value gets a fixed JSON body
        /// with packetCount, timestamp and count all 0, and no connection is opened for it. Any
        /// other value gets "not ok" with an error message.
        /// </summary>
        public string getSyncProductsPacketCount(Hashtable vrlTable)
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

            // This call owns the connection: it is opened inside try, closed in finally and
            // disposed by using, so nothing stays open between the count request and the later
            // packet requests.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A key missing from vrlTable reads as null. Convert.ToString turns that into
                    // an empty string and Convert.ToInt32 turns it into 0. A non-numeric exCount
                    // throws FormatException, which the catch below handles.
                    return response(Cl_eltaVio.GetProductsCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // Any failure, whether from Open or from Cl_eltaVio, reaches the client as
                    // "not ok" with the exception instead of escaping the endpoint.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // Close runs after the return value above has been computed. The using block
                    // then disposes the already closed connection.
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns one packet of the full product list for a device and drives the paging through
        /// "number". For the third ERPSystem case value the reply is an empty packet, not the
        /// zero-count JSON that the count endpoint sends.
        /// </summary>
        public string getProductsPacket(Hashtable vrlTable)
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
                    // The three if blocks are separate tests, and each value of number matches at
                    // most one. 0 only lists, a positive value calls ProductOK and then lists, and
                    // -1 calls ProductOK and then ProductEND and leaves packet empty. A value such
                    // as -2 matches none of them, so an empty packet is returned without touching
                    // the data. A missing key converts to 0 and behaves as the first request.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The acknowledgement runs before the listing, so ListProduct works from
                        // the state ProductOK leaves for this device. The value of number is never
                        // passed on; only its sign picks the branch, so number 1 and number 7 make
                        // the same calls.
                        Cl_eltaVio.ProductOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.ProductOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // On -1 nothing is listed and packet stays empty, so the final reply
                        // carries no data.
                        Cl_eltaVio.ProductEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Reports the size of the pending product changes for the device through
        /// GetProductsChangesCount. Unlike the full-sync count, it does not read exCount.
        /// </summary>
        public string getProductsChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetProductsChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Pages through product changes. This method has no ERPSystem switch, so it reaches the
        /// database for every ERPSystem value. Both number and changesTimestamp are forwarded to
        /// Cl_eltaVio here, unlike the full-list endpoint.
        /// </summary>
        public string getProductsChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // changesTimestamp is read as Int64, and a missing key gives 0. Each branch
                    // reads and converts it again, so a malformed value throws on its first use
                    // inside the chosen branch and is caught below.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // In this branch number is always 0, and it is passed to
                        // ListProductChanges as that value.
                        packet = Cl_eltaVio.ListProductChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // Unlike ProductOK, this acknowledgement receives the packet number and
                        // the timestamp. For example, number 3 with timestamp T passes 3 and T to
                        // ProductChangesOK and then again to ListProductChanges.
                        Cl_eltaVio.ProductChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListProductChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // On -1, ProductChangesOK receives -1 as its number, and then
                        // ProductChangesEND closes the change transfer for the same device and
                        // timestamp.
                        Cl_eltaVio.ProductChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.ProductChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Full-sync count for product categories. It has the same shape and ERPSystem gating as
        /// the product count but is backed by GetProductCategoryCount.
        /// </summary>
        public string getSyncProductsCategoriesPacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetProductCategoryCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Paging for product categories. ProductCategoryOK and ProductCategoryEND replace the
        /// product calls, with the same 0 / positive / -1 branching. The reply is empty on -1 and
        /// on any other negative number.
        /// </summary>
        public string getProductsCategoriesPacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.ListProductCategory(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.ProductCategoryOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListProductCategory(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.ProductCategoryOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.ProductCategoryEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Counts the pending category changes for the device from PacketSize and deviceID; exCount
        /// is not used.
        /// </summary>
        public string getProductsCategoriesChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetProductCategoryChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Category change paging with no ERPSystem check. Number and changesTimestamp go to both
        /// the OK call and the list call, and on -1 ProductCategoryChangesEND receives the same
        /// timestamp.
        /// </summary>
        public string getProductsCategoriesChangePacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.ListProductCategoryChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.ProductCategoryChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListProductCategoryChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.ProductCategoryChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.ProductCategoryChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Full-sync count for VAT rates through GetVatCount, gated by the same ERPSystem switch
        /// and reading exCount.
        /// </summary>
        public string getSyncVatPacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetVatCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// VAT paging uses VATOK and VATEND. As with products, only the sign of number matters, so
        /// every positive number produces the same sequence of calls.
        /// </summary>
        public string getVatPacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.ListVat(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.VATOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListVat(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.VATOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.VATEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Counts pending VAT changes. GetVatChangesCount takes deviceID before PacketSize, the
        /// reverse of the product and category change counts, so keep that argument order when
        /// editing the call.
        /// </summary>
        public string getVatChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.GetVatChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Full-sync count for the product attribute dictionary, taken from
        /// ProductAttrDictionaryCountGet with PacketSize, deviceID and exCount.
        /// </summary>
        public string getSyncProdAttrPacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.ProductAttrDictionaryCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Attribute dictionary paging. ProductAttrDictionaryListOK runs before each later listing.
        /// On -1, ProductAttrDictionaryListEND runs after that acknowledgement and nothing is
        /// listed.
        /// </summary>
        public string getProdAttrPacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.ProductAttrDictionaryList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.ProductAttrDictionaryListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ProductAttrDictionaryList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.ProductAttrDictionaryListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.ProductAttrDictionaryListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Counts attribute dictionary changes. Like the VAT change count,
        /// ProductAttributesDicChangesCount takes deviceID before PacketSize.
        /// </summary>
        public string getProdAttrChangePacketCount(Hashtable vrlTable)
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
                    return response(Cl_eltaVio.ProductAttributesDicChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// The order history of getProdOrderHistory, with the packet confirmation and end of the transfer.
        /// </summary>
        public string getProdOrderHistoryPacket(Hashtable vrlTable)
        {
            // No ERPSystem check runs here. The listing is keyed by cu_id, pr_id and cu_type
            // instead of device and PacketSize, while the OK and END calls use deviceID, so a
            // request must carry the keys that its branch reads.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        // cu_type goes through Convert.ToByte, so a value outside 0 to 255 throws
                        // OverflowException and produces "not ok". Missing ids convert to 0.
                        packet = Cl_eltaVio.ListProductOrdersHistory(sqlConn, Convert.ToInt32(vrlTable["cu_id"]), Convert.ToInt32(vrlTable["pr_id"]), Convert.ToByte(vrlTable["cu_type"]));
                    }
                    if (number > 0)
                    {
                        // Unlike the other paging methods in this file, the listing after the
                        // acknowledgement takes no PacketSize.
                        Cl_eltaVio.ProductOrdersHistoryOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListProductOrdersHistory(sqlConn, Convert.ToInt32(vrlTable["cu_id"]), Convert.ToInt32(vrlTable["pr_id"]), Convert.ToByte(vrlTable["cu_type"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.ProductOrdersHistoryOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.ProductOrdersHistoryEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// The measurement unit count comes from ClM_MeasurementUnit.GetUMCount, with deviceID
        /// before PacketSize and exCount last. There is no ERPSystem check, so every ERPSystem
        /// value reaches the database.
        /// </summary>
        public string getSyncUomPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_MeasurementUnit.GetUMCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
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
        /// Unit paging follows the same 0 / positive / -1 scheme through ClM_MeasurementUnit:
        /// ListOK runs before the next GetUMPacket, and on -1 ListOK runs and then ListEND. No
        /// ERPSystem check runs.
        /// </summary>
        public string getUomPacket(Hashtable vrlTable)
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
                        packet = ClM_MeasurementUnit.GetUMPacket(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if (number > 0)
                    {
                        // The acknowledgement comes first, so GetUMPacket reads the device state
                        // after ListOK has run. Number itself is not forwarded.
                        ClM_MeasurementUnit.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_MeasurementUnit.GetUMPacket(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if (number == -1)
                    {
                        ClM_MeasurementUnit.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_MeasurementUnit.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

/*
 * Exposes service operations that let a device pull stocktaking lines, product barcodes, reports
 * and custom-price data from SQL Server in numbered packets, and push stocktaking data back. Each
 * operation reads its inputs from a Hashtable keyed by names such as "deviceID", "number",
 * "exCount" and "changesTimestamp". The database operations open a fresh SqlConnection, call a
 * static helper and pass its string through response, with any exception turned into a "not ok"
 * response. A device first asks for a packet count, then asks for packets with number 0, then
 * positive numbers, then -1 to finish. Several change-packet operations are fixed replies that
 * always report zero packets.
 */
using System;
using System.ServiceModel;
using System.Data.SqlClient;
using System.Collections;
using JSON;
using eltaVio;
using eltaVio.Buisness;
using inMobilusServer.Synchronization.ClientToServer.Status;
using CustomPrices;
using mimeRo.Buisness;



namespace inMobilusServer
{
    public partial class inMobilus : I_inMobilus, IDisposable
    {
        #region Stocktaking 
        /// <summary>
        /// Fixed reply with packetCount, timestamp and count all 0, so a device asking for
        /// stocktaking changes is told there is nothing to fetch; vrlTable is not read and no
        /// connection is opened.
        /// </summary>
        public string getStocktakingChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        public string getStocktakingChangePacket(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Returns the packet count for the stocktaking-line download, which a device asks for
        /// before requesting packets with getStocktakingLinePacket.
        /// </summary>
        public string getSyncStocktakingLinePacketCount(Hashtable vrlTable)
        {
            // A new connection per call; it is not shared with any other operation, so each
            // request runs on its own connection.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The count depends on the device, the shared PacketSize and the device's
                    // "exCount". A missing key gives 0 for Convert.ToInt32(null) and an empty
                    // string for Convert.ToString(null), so absent keys reach the helper rather
                    // than failing here.
                    return response(ClM_Stocktaking.StocktakingLineCountGet(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                        Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    // Any failure in opening the connection or in the helper becomes a "not ok"
                    // response that also carries the exception, instead of leaving the method as
                    // an exception.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // The return expression in the try is fully evaluated, including response,
                    // before this finally runs, so the helper always finishes its database work
                    // before the connection closes.
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Serves one stocktaking-line packet per call, with the request's "number" choosing the
        /// step: 0 fetches the first packet, a positive number runs StocktakingLineListOK and then
        /// fetches the next packet, and -1 runs OK and then END and returns no data.
        /// </summary>
        public string getStocktakingLinePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Read before the connection opens. A non-numeric value throws inside the try
                    // and yields "not ok"; a missing key gives 0 and so takes the first-packet
                    // branch.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The three conditions do not overlap. A value below -1, such as -2, matches
                    // none of them, so packet stays empty and an empty response is returned
                    // without any database call.
                    if (number == 0)
                    {
                        packet = ClM_Stocktaking.StocktakingLineList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // The OK call runs before the list call on the same connection. Whatever OK
                    // records for this device is therefore in place before the next packet is
                    // read. Example: number 3 runs OK, then List, and returns that list.
                    if ((number > 0))
                    {
                        ClM_Stocktaking.StocktakingLineListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Stocktaking.StocktakingLineList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // The closing step: OK and then END run, packet is never assigned, and the
                    // device receives response(string.Empty).
                    if ((number == -1))
                    {
                        ClM_Stocktaking.StocktakingLineListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Stocktaking.StocktakingLineListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Fixed zero reply like the other change-packet stubs; no stocktaking-line changes are
        /// ever served.
        /// </summary>
        public string getStocktakingLineChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        public string getStocktakingLineChangePacket(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Saves a stocktaking packet sent by the device and releases the client-to-server
        /// synchronization whether the save succeeds or fails.
        /// </summary>
        public string sendStocktakingPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // "data" is cast to ArrayList. A value of another type throws
                    // InvalidCastException inside the try and becomes "not ok"; a missing key
                    // casts to null and is passed on as null.
                    return response(ClM_Stocktaking.StocktakingSave(sqlConn, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();

                    // This runs after the connection closes on every path, including the exception
                    // path. Any synchronization taken for this upload is therefore released even
                    // when the save fails.
                    inMobilusServer.Synchronization.ClientToServer.Status.ClientToServerSynchronizationStatus.ReleaseSynchronization();
                }
            }
        }

        /// <summary>
        /// Same flow as sendStocktakingPacket, but the data goes through StocktakingLineSave.
        /// Synchronization is again released in finally, after the connection closes.
        /// </summary>
        public string sendStocktakingLinePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Stocktaking.StocktakingLineSave(sqlConn, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"]));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();

                    inMobilusServer.Synchronization.ClientToServer.Status.ClientToServerSynchronizationStatus.ReleaseSynchronization();
                }
            }
        }

        #endregion Stocktaking

        #region ProductBarcodes
        
        /// <summary>
        /// Packet count for barcodes, with the branch chosen by the ERPSystem setting. "Navireo"
        /// and "Subiekt" go through Cl_eltaVio and "Nexo" has its own branch. Any other value gets
        /// a "not ok" reply without the connection being opened.
        /// </summary>
        public string getSyncProductBarcodesPacketCount(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                // Navireo and Subiekt share one code path through Cl_eltaVio.
                if ((ERPSystem == "Navireo") || (ERPSystem == "Subiekt"))
                {
                    try
                    {
                        sqlConn.Open();
                        return response(Cl_eltaVio.ProductBarcodesCountGet(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                                                   Convert.ToInt32(vrlTable["exCount"])));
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

                // Reached only when ERPSystem is neither "Navireo" nor "Subiekt", because the
                // earlier branch always returns.
                if (ERPSystem == "Nexo")
                {
                    try
                    {
                        sqlConn.Open();
                        string deviceId = Convert.ToString(vrlTable["deviceID"]);
                        return "";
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

                // Fallback for any other ERPSystem value, including null. The reply carries a
                // fixed message string in place of an exception.
                return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }
        }
        
        /// <summary>
        /// Barcode packets follow the same number protocol as stocktaking lines (0 for first,
        /// positive for OK and next, -1 for OK and END), routed through Cl_eltaVio for "Navireo"
        /// and "Subiekt".
        /// </summary>
        public string getProductBarcodesPacket(Hashtable vrlTable)
        {
            // Parsed before any try block, so a non-numeric "number" throws out of the method
            // instead of producing a "not ok" response. A missing key gives 0.
            int number = Convert.ToInt32(vrlTable["number"]);
            string packet = string.Empty;

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                // The ERPSystem string comparisons are case-sensitive, so "navireo" does not match
                // and falls to the unknown-system reply.
                if ((ERPSystem == "Navireo") || (ERPSystem == "Subiekt"))
                {
                    try
                    {
                        sqlConn.Open();
                        if (number == 0)
                        {
                            packet = Cl_eltaVio.ProductBarcodesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        }
                        if ((number > 0))
                        {
                            Cl_eltaVio.ProductBarcodesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                            packet = Cl_eltaVio.ProductBarcodesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        }
                        // With -1, packet stays string.Empty, so the device receives an empty
                        // response after the OK and END calls.
                        if ((number == -1))
                        {
                            Cl_eltaVio.ProductBarcodesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                            Cl_eltaVio.ProductBarcodesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

                // In this branch the connection is opened but no helper runs, so packet is still
                // the string.Empty set above and an empty response is returned for every number.
                if (ERPSystem == "Nexo")
                {
                    try
                    {
                        string deviceId = Convert.ToString(vrlTable["deviceID"]);
                        sqlConn.Open();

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
                // Any ERPSystem value outside the three names lands here.
                return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }
        }

        /// <summary>
        /// Fixed zero reply; barcode changes are never served as packets.
        /// </summary>
        public string getProductBarcodesChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        public string getProductBarcodesChangePacket(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Returns the in-delivery count for one product, taken from "productId". A missing key
        /// converts to 0, and that 0 is passed to the helper.
        /// </summary>
        public string getProductInDeliveryCount(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Unlike the packet operations, this one does not read deviceID or PacketSize;
                    // only the connection and product id go to the helper.
                    return response(Cl_eltaVio.ProducInDeliveryCntGet(
                        sqlConn,
                        Convert.ToInt32(vrlTable["productId"])));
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

        #region ReportsSynchronization

        #region report

        /// <summary>
        /// Report packet count for a device. The argument order here is device and then PacketSize,
        /// which differs from the count helpers elsewhere in this class that take PacketSize first
        /// and also take "exCount".
        /// </summary>
        public string getSyncReportPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_ReportsSynchronization.GetReportsCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), inMobilus.PacketSize));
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
        /// Returns reports for the device on each call. There is no "number" step here, so this
        /// method makes no separate OK or END calls.
        /// </summary>
        public string getReportPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_ReportsSynchronization.GetReports(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Fetches the data of one report for a device. The report is identified by "rp_id", and
        /// its parameters are taken from "parameters".
        /// </summary>
        public string getReportData(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing "rp_id" converts to 0. A "parameters" value that is not an
                    // ArrayList throws inside the try and becomes "not ok".
                    return response(ClM_ReportDataAquire.ReportDataGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["rp_id"]), (ArrayList)vrlTable["parameters"]));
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
        /// Fixed zero reply like the other change-packet stubs.
        /// </summary>
        public string getReportChangePacketCount(Hashtable vrlTable)
        {
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        public string getReportChangePacket(Hashtable vrlTable)
        { 
            return response("{\"packetCount\":0, \"timestamp\":0, \"count\":0}");
        }

        /// <summary>
        /// Checks a tax identification number given under "tin" through Cl_eltaVio.TinCheck on a
        /// database connection, and returns the helper's string.
        /// </summary>
        public string checkTINOnline(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing "tin" reaches the helper as an empty string, because
                    // Convert.ToString of a null object returns string.Empty.
                    return response(Cl_eltaVio.TinCheck(sqlConn, Convert.ToString(vrlTable["tin"])));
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
        #endregion report

        #endregion 

        #region CustomPrices

        #region PricePromotion

        /// <summary>
        /// Packet count for custom-price promotions. It takes PacketSize, deviceID and "exCount" in
        /// the same way as the stocktaking count, and a device asks for it before
        /// getCPPromotionPacket.
        /// </summary>
        public string getSyncCPPromotionPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                    try
                    {
                        sqlConn.Open();
                        return response(Cl_CustomPrices.CustomPricesCount(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                                                   Convert.ToInt32(vrlTable["exCount"])));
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
        /// Promotion packets under the number protocol: 0 calls ListCustomPrices, a positive number
        /// calls CustomPricesOK then ListCustomPrices, and -1 calls CustomPricesOK then
        /// CustomPricesEND.
        /// </summary>
        public string getCPPromotionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                    try
                    {
                        int number = Convert.ToInt32(vrlTable["number"]);
                        string packet = string.Empty;

                        sqlConn.Open();
                        // Unlike getProductBarcodesPacket, the number is read inside the try, so a
                        // bad value here produces "not ok" rather than an exception.
                        if (number == 0)
                        {
                            packet = Cl_CustomPrices.ListCustomPrices(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        }
                        if ((number > 0))
                        {
                            Cl_CustomPrices.CustomPricesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                            packet = Cl_CustomPrices.ListCustomPrices(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        }
                        // A -1 request returns an empty response, so the device should take no
                        // data from this last call.
                        if ((number == -1))
                        {
                            Cl_CustomPrices.CustomPricesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                            Cl_CustomPrices.CustomPricesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Count of changed promotion packets for a device. No "exCount" or "changesTimestamp" is
        /// passed, only PacketSize and deviceID.
        /// </summary>
        public string getCPPromotionChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                    try
                    {
                        sqlConn.Open();
                        return response(Cl_CustomPrices.CustomPricesModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Changed-promotion packets. Unlike the full download, each helper also receives the
        /// packet number and the device's "changesTimestamp" read as a 64-bit value, so the same
        /// request values control both the OK and the list calls.
        /// </summary>
        public string getCPPromotionChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                    try
                    {
                        int number = Convert.ToInt32(vrlTable["number"]);
                        string packet = string.Empty;

                        sqlConn.Open();
                        // For number 0 no OK call is made; ListCustomPricesModified receives 0 as
                        // the number together with the timestamp.
                        if (number == 0)
                        {
                            packet = Cl_CustomPrices.ListCustomPricesModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                        }
                        if ((number > 0))
                        {
                            // The OK call gets the same number and timestamp as the list call that
                            // follows. Example: number 2 with timestamp T runs
                            // CustomPricesModifiedOK(…, 2, T) and then ListCustomPricesModified(…,
                            // 2, T, …).
                            Cl_CustomPrices.CustomPricesModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            packet = Cl_CustomPrices.ListCustomPricesModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                        }
                        if ((number == -1))
                        {
                            // With -1 the OK call receives -1 as the number, END receives the
                            // timestamp, and the empty packet is returned.
                            Cl_CustomPrices.CustomPricesModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            Cl_CustomPrices.CustomPricesModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #endregion PricePromotion

        #region CustomInices

        #region Customer

        /// <summary>
        /// Packet count for custom-price customers, built from PacketSize, deviceID and "exCount".
        /// </summary>
        public string getSyncCPCustomerPacketCount(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.CustomerCount(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                                               Convert.ToInt32(vrlTable["exCount"])));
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
        /// Customer packets under the number protocol: ListCustomer for 0, CustomerOK then
        /// ListCustomer for a positive number, and CustomerOK then CustomerEND for -1.
        /// </summary>
        public string getCPCustomerPacket(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {


                    // Read inside the try, so a non-numeric value results in "not ok". A value
                    // below -1 matches no branch and returns an empty response with no helper
                    // call.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_CustomPrices.ListCustomer(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.CustomerOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_CustomPrices.ListCustomer(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        Cl_CustomPrices.CustomerOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_CustomPrices.CustomerEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Count of changed customer packets for the device, from PacketSize and deviceID only.
        /// </summary>
        public string getCPCustomerChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.CustomerModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Changed-customer packets. These pass number and "changesTimestamp" into both the OK and
        /// the list helpers, in the same way as getCPPromotionChangePacket.
        /// </summary>
        public string getCPCustomerChangePacket(Hashtable vrlTable)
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
                        // The first request, with number 0, only lists; nothing runs the OK helper
                        // before it.
                        packet = Cl_CustomPrices.ListCustomerModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.CustomerModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_CustomPrices.ListCustomerModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // END receives the device and timestamp but not the number; the empty
                        // packet is returned afterwards.
                        Cl_CustomPrices.CustomerModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_CustomPrices.CustomerModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #region Product

        /// <summary>
        /// Packet count for custom-price products, from PacketSize, deviceID and "exCount".
        /// </summary>
        public string getSyncCPProductPacketCount(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.ProductCount(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                                               Convert.ToInt32(vrlTable["exCount"])));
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
        /// Product packets under the number protocol: ListProduct, ProductOK, and ProductEND in the
        /// same arrangement as the customer and warehouse downloads.
        /// </summary>
        public string getCPProductPacket(System.Collections.Hashtable vrlTable)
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
                        packet = Cl_CustomPrices.ListProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.ProductOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_CustomPrices.ListProduct(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // Ends the product download: ProductOK and then ProductEND run, and an empty
                    // response is returned.
                    if ((number == -1))
                    {
                        Cl_CustomPrices.ProductOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_CustomPrices.ProductEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Count of changed product packets, from PacketSize and deviceID.
        /// </summary>
        public string getCPProductChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.ProductModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Changed-product packets, with number and "changesTimestamp" handed to ProductModifiedOK
        /// and ListProductModified. A missing timestamp converts to 0.
        /// </summary>
        public string getCPProductChangePacket(Hashtable vrlTable)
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
                        // For the first packet only the list helper runs, and it receives number
                        // 0.
                        packet = Cl_CustomPrices.ListProductModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.ProductModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_CustomPrices.ListProductModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // The closing call runs ProductModifiedOK with -1, then ProductModifiedEND
                        // with the timestamp, and returns an empty packet.
                        Cl_CustomPrices.ProductModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_CustomPrices.ProductModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        #region Warehouse

        /// <summary>
        /// Packet count for custom-price warehouses, from PacketSize, deviceID and "exCount".
        /// </summary>
        public string getSyncCPWarehousePacketCount(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.WarehouseCount(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                                               Convert.ToInt32(vrlTable["exCount"])));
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
        /// Warehouse packets under the number protocol through ListWarehouse, WarehouseOK and
        /// WarehouseEND.
        /// </summary>
        public string getCPWarehousePacket(System.Collections.Hashtable vrlTable)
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
                        packet = Cl_CustomPrices.ListWarehouse(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.WarehouseOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_CustomPrices.ListWarehouse(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // A -1 request returns no data. The OK call for the last packet runs here,
                    // before END.
                    if ((number == -1))
                    {
                        Cl_CustomPrices.WarehouseOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_CustomPrices.WarehouseEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Count of changed warehouse packets for the device, from PacketSize and deviceID.
        /// </summary>
        public string getCPWarehouseChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.WarehouseModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Changed-warehouse packets, with number and "changesTimestamp" passed to both
        /// WarehouseModifiedOK and ListWarehouseModified.
        /// </summary>
        public string getCPWarehouseChangePacket(Hashtable vrlTable)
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
                        packet = Cl_CustomPrices.ListWarehouseModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.WarehouseModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_CustomPrices.ListWarehouseModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    // With -1, WarehouseModifiedOK receives -1 and WarehouseModifiedEND receives
                    // the timestamp, and the empty packet is returned.
                    if ((number == -1))
                    {
                        Cl_CustomPrices.WarehouseModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_CustomPrices.WarehouseModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
       
        #region Priority

        /// <summary>
        /// Packet count for price priorities, from PacketSize, deviceID and "exCount".
        /// </summary>
        public string getSyncCPPriorityPacketCount(System.Collections.Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.PriorityCount(sqlConn, inMobilus.PacketSize, Convert.ToString(vrlTable["deviceID"]),
                                               Convert.ToInt32(vrlTable["exCount"])));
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
        /// Priority packets under the number protocol. Here the list step is PricesPriority, with
        /// PriorityOK and PriorityEND for the other steps.
        /// </summary>
        public string getCPPriorityPacket(System.Collections.Hashtable vrlTable)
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
                        // PricesPriority serves both the first packet (number 0) and each later
                        // packet after PriorityOK.
                        packet = Cl_CustomPrices.PricesPriority(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        Cl_CustomPrices.PriorityOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_CustomPrices.PricesPriority(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // Ends the priority download: PriorityOK and then PriorityEND run, and an
                    // empty response is returned.
                    if ((number == -1))
                    {
                        Cl_CustomPrices.PriorityOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_CustomPrices.PriorityEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Count of changed priority packets, from PacketSize and deviceID.
        /// </summary>
        public string getCPPriorityChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_CustomPrices.PriorityModifiedCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
      
        #endregion

        #endregion
    }
}

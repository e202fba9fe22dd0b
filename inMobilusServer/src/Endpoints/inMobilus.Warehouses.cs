/*
 * Serves the warehouse and price sync endpoints of the partial inMobilus class. Each endpoint
 * opens its own SqlConnection from ConnectionString, passes request values from the Hashtable to
 * Cl_eltaVio and wraps the result with response. Warehouses and warehouse prices each have a count
 * call and a packet call for full sync, plus a change count and change packet pair. In each packet
 * call, "number" selects list, confirm-then-list or confirm-then-end. Price levels use the same
 * step protocol, product price changes use a fixed packet size of 25 with two method sets chosen
 * by CompatibilityLevel, and the on-line price calls query per request with an optional customer.
 * Exceptions become a "not ok" response.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{
    /// <summary>
    /// Warehouses, warehouse prices, price levels, price change packets and on-line prices (006 eltaVio).
    /// </summary>
    public partial class inMobilus
    {
        public string getSyncWarehousesPacketCount(Hashtable vrlTable)
        {
            // Navireo and Subiekt continue to the query. Nexo is answered with zero packetCount,
            // timestamp and count, so the client skips warehouse sync. Any other ERPSystem value
            // is rejected before a connection is opened.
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

            // The finally Close runs on every path, including when Open throws; the using block
            // then disposes the closed connection.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing exCount converts to 0 and a missing deviceID to an empty string. A
                    // non-numeric exCount throws and is reported as "not ok".
                    return response(Cl_eltaVio.GetWarehouseCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getWarehousesPacket(Hashtable vrlTable)
        {
            switch (ERPSystem)
            {
                case "Navireo":
                case "Subiekt":
                    break;
                case "Nexo":
                    // Nexo gets an empty packet here, in line with the zero packet count its count
                    // endpoint reports.
                    return response(string.Empty);
                default:
                    return response("\"not ok\"", "Nieznany parametr ERPSystem");
            }

            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing "number" converts to 0 and is treated as the first packet request.
                    // A non-numeric value throws and ends in the catch.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The branches are separate ifs with non-overlapping ranges. Any value below
                    // -1 matches none of them, so no Cl_eltaVio call is made and the packet stays
                    // empty.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListWarehouse(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // For number 2, say, the previous packet is confirmed for the device and
                        // the next one is listed in the same request. The number value itself is
                        // passed to neither call.
                        Cl_eltaVio.WarehouseOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListWarehouse(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // Final step: the last packet is confirmed and then END runs for the
                        // device. Nothing is listed, so the response holds an empty string.
                        Cl_eltaVio.WarehouseOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.WarehouseEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getWarehousesChangePacketCount(Hashtable vrlTable)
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
                    // The change count takes only PacketSize and the device id, with no exCount.
                    return response(Cl_eltaVio.GetWarehouseChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// This endpoint has no ERPSystem switch, so it runs for Nexo and for unknown values too,
        /// unlike its count endpoint.
        /// </summary>
        public string getWarehousesChangePacket(Hashtable vrlTable)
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
                        // changesTimestamp. A missing timestamp converts to 0 through
                        // Convert.ToInt64.
                        packet = Cl_eltaVio.ListWarehouseChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.WarehouseChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListWarehouseChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // With number -1, the confirm call is given -1 as its number. END then
                        // takes the device id and the timestamp.
                        Cl_eltaVio.WarehouseChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.WarehouseChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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

        public string getSyncWarehousePricesPacketCount(Hashtable vrlTable)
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
                    // Same count flow as the warehouse count, using the warehouse price method
                    // with the same exCount and deviceID conversions.
                    return response(Cl_eltaVio.GetWarehousePriceCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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

        public string getWarehousePricesPacket(Hashtable vrlTable)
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
                    // Same step protocol as getWarehousesPacket, using the warehouse price list,
                    // confirm and end methods.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.ListWarehousePrice(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.WarehousePriceOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.ListWarehousePrice(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.WarehousePriceOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.WarehousePriceEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getWarehousePricesChangePacketCount(Hashtable vrlTable)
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
                    // The change count takes only PacketSize and the device id.
                    return response(Cl_eltaVio.GetWarehousePricesChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// No ERPSystem check here either; the change packet steps run for every ERPSystem value.
        /// </summary>
        public string getWarehousePricesChangePacket(Hashtable vrlTable)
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
                        // number and changesTimestamp go to the list call and, in the branches
                        // below, to the confirm call as well, matching the warehouse change packet
                        // flow.
                        packet = Cl_eltaVio.ListWarehousePriceChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.WarehousePriceChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.ListWarehousePriceChanges(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.WarehousePriceChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.WarehousePriceChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// The price level names come as one object, confirmed and ended like a packet.
        /// </summary>
        public string getPriceLevelsPacket(Hashtable vrlTable)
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
                        // GetPriceLevel takes no packet size, while PriceLevelOK below is given
                        // PacketSize. Both the first request and every positive number read the
                        // same levels for the device.
                        packet = Cl_eltaVio.GetPriceLevel(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.PriceLevelOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.GetPriceLevel(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.PriceLevelOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // -1 confirms and ends without reading the levels again, so the response
                        // is an empty string.
                        Cl_eltaVio.PriceLevelEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        public string getPriceLevelsChangePacketCount(Hashtable vrlTable)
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
                    // Returns the price level change count for the device; Nexo and unknown values
                    // are handled by the switch above without a connection.
                    return response(Cl_eltaVio.GetPriceLevelsChangesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"])));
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
        /// Price changes in packets of 25 rows, the size and the CompatibilityLevel choice of getProdPricesChangePacketCount.
        /// </summary>
        public string getProdPricesChangePacket(Hashtable vrlTable)
        {
            // This endpoint has no ERPSystem switch, so it runs for every ERPSystem value.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // A CompatibilityLevel below 100 selects the method set that receives number,
                    // and 100 or above selects the New methods, which take only the device id and
                    // changesTimestamp. For example, level 99 with number 3 calls PriceChangesOK
                    // with 3, while level 100 with number 3 calls PriceChangesOKNew with no
                    // number.
                    if (CompatibilityLevel < 100)
                    {
                        if (number == 0)
                        {
                            // The packet size is the literal 25, not PacketSize. ListPricesChanges
                            // takes the timestamp before number, the reverse of the other change
                            // list calls here.
                            packet = Cl_eltaVio.ListPricesChanges(sqlConn, 25, Convert.ToInt64(vrlTable["changesTimestamp"]), number, Convert.ToString(vrlTable["deviceID"]));
                        }
                        if (number > 0)
                        {
                            Cl_eltaVio.PriceChangesOK(sqlConn, 25, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            packet = Cl_eltaVio.ListPricesChanges(sqlConn, 25, Convert.ToInt64(vrlTable["changesTimestamp"]), number, Convert.ToString(vrlTable["deviceID"]));
                        }
                        if (number == -1)
                        {
                            Cl_eltaVio.PriceChangesOK(sqlConn, 25, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                            Cl_eltaVio.PriceChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        }
                    }
                    else
                    {
                        if (number == 0)
                        {
                            // Same three steps as the branch above. number still chooses the
                            // branch even though the New methods do not receive it.
                            packet = Cl_eltaVio.ListPricesChangesNew(sqlConn, 25, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                        }
                        if (number > 0)
                        {
                            Cl_eltaVio.PriceChangesOKNew(sqlConn, 25, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                            packet = Cl_eltaVio.ListPricesChangesNew(sqlConn, 25, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                        }
                        if (number == -1)
                        {
                            Cl_eltaVio.PriceChangesOKNew(sqlConn, 25, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                            // END receives the device id and the timestamp; for -1 the packet
                            // stays empty.
                            Cl_eltaVio.PriceChangesENDNew(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                        }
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
        /// The on-line prices of one product ("pr_id"), for the customer "cu_id" when it is sent.
        /// </summary>
        public string getOnLinePrices(Hashtable vrlTable)
        {
            // No ERPSystem switch; the price query runs for every ERPSystem value.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // customerId stays null when "cu_id" is absent, because the Hashtable indexer
                    // returns null for a missing key. A present value is converted to int, and a
                    // non-numeric one throws into the catch.
                    int? customerId = null;
                    if (vrlTable["cu_id"] != null)
                    {
                        customerId = Convert.ToInt32(vrlTable["cu_id"]);
                    }

                    sqlConn.Open();
                    // A missing "pr_id" converts to product id 0 instead of throwing.
                    return response(Cl_eltaVio.GetOnLinePrices(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["pr_id"]), customerId));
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
        /// The on-line prices of the product ids in "data", for the customer "cu_id" when it is sent.
        /// </summary>
        public string getOnLinePricesList(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Same optional customer handling as getOnLinePrices: absent means null,
                    // present means converted to int.
                    int? customerId = null;
                    if (vrlTable["cu_id"] != null)
                    {
                        customerId = Convert.ToInt32(vrlTable["cu_id"]);
                    }

                    sqlConn.Open();
                    // The cast requires "data" to be an ArrayList. Any other type throws
                    // InvalidCastException, which is reported as "not ok", while a missing key
                    // passes null to OnLinePricesList.
                    return response(Cl_eltaVio.OnLinePricesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), (ArrayList)vrlTable["data"], customerId));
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

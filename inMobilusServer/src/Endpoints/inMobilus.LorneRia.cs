/*
 * Gives devices six full-download streams for module 013. Each stream is a pair of methods: a
 * count method that returns a packet count for a device, and a packet method that returns one
 * packet by number. Every call opens its own SqlConnection and closes it in finally, and no field
 * of this class is written here; from call to call, only deviceID links a device's count, list, OK
 * and END calls. Packet methods use three cases: 0 lists; a positive number calls the stream's OK
 * method, then lists; -1 calls OK, then END, and returns an empty packet.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using LorneRia.Buisness;

namespace inMobilusServer
{
    /// <summary>
    /// Module 013 (LorneRia): six full-download families, named after their procedures (sp_mob_Brarevel*).
    /// The module has no change lists.
    /// </summary>
    public partial class inMobilus
    {
        #region BrarevelCommonDisc

        /// <summary>
        /// Unlike the image count, the ClM_ count calls in this file take PacketSize before
        /// exCount; keep that order when editing, because a swap of these two arguments may not be
        /// caught at compile time.
        /// </summary>
        public string getSyncBrarevelCommonDiscPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_CommonDiscounts.DiscountsCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // Closed in finally, so a failing ClM_ call does not leave the connection open
                    // until the using block disposes it.
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// number only decides which calls run and is never passed to DiscountsList, so packets 1
        /// and 5 make the same calls: one CommonDiscListOK, then DiscountsList with deviceID and
        /// PacketSize.
        /// </summary>
        public string getBrarevelCommonDiscPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // A missing number key reads as 0 through Convert of null, which gives the
                    // first-packet branch with no OK call.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = ClM_CommonDiscounts.DiscountsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    // Any positive number, e.g. 2, takes this branch; -2 or lower reaches none of
                    // the three branches and returns an empty packet, with no database call beyond
                    // Open.
                    if ((number > 0))
                    {
                        // The OK method takes PacketSize before deviceID, the reverse of
                        // DiscountsList, and runs first, so it has finished when the list is read
                        // on the same connection.
                        ClM_CommonDiscounts.CommonDiscListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_CommonDiscounts.DiscountsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_CommonDiscounts.CommonDiscListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // For -1 no list is read; packet stays string.Empty, so response gets an
                        // empty string after OK and END.
                        ClM_CommonDiscounts.CommonDiscListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    // Conversion errors on number also end up here, because the Convert call is
                    // inside the try.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    sqlConn.Close();
                }
            }
        }

        #endregion

        #region BrarevelCustomers

        /// <summary>
        /// Customer count, through ClM_Customers.CustoemrsCountGet, with the same argument order as
        /// the discount count.
        /// </summary>
        public string getSyncBrarevelCustomersPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Customers.CustoemrsCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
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
        /// Same three cases as the discount packet, with CustomerListOK and CustomerListEND around
        /// CustomersList; number is again not passed on.
        /// </summary>
        public string getBrarevelCustomersPacket(Hashtable vrlTable)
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
                        packet = ClM_Customers.CustomersList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        ClM_Customers.CustomerListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Customers.CustomersList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Customers.CustomerListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Customers.CustomerListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region BrarevelCustomerGroups

        /// <summary>
        /// Customer groups share the ClM_Customers class with customers but call their own count,
        /// list, OK and END methods.
        /// </summary>
        public string getSyncBrarevelCustomerGroupsPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Same argument order as the other counts here: deviceID, PacketSize, exCount.
                    return response(ClM_Customers.CustomerGroupsCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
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

        public string getBrarevelCustomerGroupsPacket(Hashtable vrlTable)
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
                        packet = ClM_Customers.CustomersGroupsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        // This must be CustomerGroupsListOK, not CustomerListOK; both are in
                        // ClM_Customers, so a mix-up between them would still compile.
                        ClM_Customers.CustomerGroupsListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Customers.CustomersGroupsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Customers.CustomerGroupsListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Customers.CustomerGroupsListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region BrarevelPrices

        /// <summary>
        /// Price count from ClM_Prices; the price-connections stream below uses the same class,
        /// through its own PricesConnections methods.
        /// </summary>
        public string getSyncBrarevelPricesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Prices.PricesCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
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
        /// For packet 4 the order is PricesListOK with PacketSize and deviceID, then PricesList
        /// with deviceID and PacketSize, then response of that string.
        /// </summary>
        public string getBrarevelPricesPacket(Hashtable vrlTable)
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
                        packet = ClM_Prices.PricesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        ClM_Prices.PricesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Prices.PricesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        // As in every stream in this file, the -1 case calls OK before END.
                        ClM_Prices.PricesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Prices.PricesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region BrarevelPricesConnections

        /// <summary>
        /// Count for price connections; a missing exCount key converts to 0.
        /// </summary>
        public string getSyncBrarevelPricesConnectionsPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Prices.PricesConnectionsCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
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

        public string getBrarevelPricesConnectionsPacket(Hashtable vrlTable)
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
                        // Number 0 is the only case that lists without calling the OK method
                        // first.
                        packet = ClM_Prices.PricesConnectionsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        ClM_Prices.PricesConnectionsListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Prices.PricesConnectionsList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Prices.PricesConnectionsListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Prices.PricesConnectionsListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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

        #region BrarevelWarehouses

        /// <summary>
        /// Warehouse count from ClM_Warehouses.WarehousesCountGet, same argument order as the other
        /// counts.
        /// </summary>
        public string getSyncBrarevelWarehousesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(ClM_Warehouses.WarehousesCountGet(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize, Convert.ToInt32(vrlTable["exCount"])));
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
        /// Warehouses follow the same three cases, but their OK and END methods are named just
        /// ListOK and ListEND, so search for those names in ClM_Warehouses when tracing this
        /// stream.
        /// </summary>
        public string getBrarevelWarehousesPacket(Hashtable vrlTable)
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
                        packet = ClM_Warehouses.WarehousesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number > 0))
                    {
                        ClM_Warehouses.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = ClM_Warehouses.WarehousesList(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize);
                    }
                    if ((number == -1))
                    {
                        ClM_Warehouses.ListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        ClM_Warehouses.ListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // An empty string still goes through response, so for -1, and for numbers
                    // below -1, the client gets a normal reply rather than the not ok form.
                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // Close may be called more than once on a SqlConnection; the using block then
                    // disposes this one.
                    sqlConn.Close();
                }
            }
        }

        #endregion

    }
}

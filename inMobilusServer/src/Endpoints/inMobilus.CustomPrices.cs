/*
 * Each endpoint opens its own connection, hands the request to one Cl_CustomPrices call and wraps
 * the result with response. Any exception, including one raised while reading the request, is
 * answered with "not ok" and the exception. The priority download walks packets by the number the
 * device sends: 0 lists, a positive number acknowledges and then lists, and -1 acknowledges and
 * ends.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using CustomPrices;

namespace inMobilusServer
{
    /// <summary>
    /// Module 001 (CustomPrices): the uploads of the four *Add saves and the change download of
    /// price priorities, beside the CP families in inMobilus.svc.cs.
    /// </summary>
    public partial class inMobilus
    {
        #region CustomPrices uploads

        /// <summary>
        /// Custom price upload. CustomPriceAdd reads "data" and "deviceID" from the request table itself.
        /// </summary>
        public string sendCPPromotionPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // The whole request table is passed on, so this method checks no keys itself;
                    // whatever CustomPriceAdd returns is what the device receives.
                    return response(Cl_CustomPrices.CustomPriceAdd(sqlConn, vrlTable));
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

        public string sendCPCustomerPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Works like sendCPPromotionPacket, but for customers: the table goes to
                    // CustomerAdd unchanged.
                    return response(Cl_CustomPrices.CustomerAdd(sqlConn, vrlTable));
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

        public string sendCPProductPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Products go to ProductAdd with the table unchanged; the connection is closed
                    // in finally even when ProductAdd throws.
                    return response(Cl_CustomPrices.ProductAdd(sqlConn, vrlTable));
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

        public string sendCPWarehousePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // Warehouses go to WarehouseAdd the same way.
                    return response(Cl_CustomPrices.WarehouseAdd(sqlConn, vrlTable));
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

        #region Priority changes

        /// <summary>
        /// Change download for price priorities, numbered as getCPPromotionChangePacket.
        /// </summary>
        public string getCPPriorityChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Read inside the try, so a non-numeric value is answered with "not ok"; a
                    // missing key converts to 0 and gets the first packet.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    if (number == 0)
                    {
                        packet = Cl_CustomPrices.ListPriorityModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number > 0))
                    {
                        // Unlike module 002, the number, timestamp and device are passed to both
                        // the acknowledgement and the list, so packet 2 and packet 3 make
                        // different calls.
                        Cl_CustomPrices.PriorityModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_CustomPrices.ListPriorityModified(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if ((number == -1))
                    {
                        // -1 passes -1 to PriorityModifiedOK before PriorityModifiedEND and
                        // returns an empty packet; values below -1 skip every branch.
                        Cl_CustomPrices.PriorityModifiedOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_CustomPrices.PriorityModifiedEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    return response(packet);
                }
                catch (Exception ex)
                {
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // Close in finally runs before using disposes the connection, on success and
                    // failure alike.
                    sqlConn.Close();
                }
            }
        }

        #endregion

    }
}

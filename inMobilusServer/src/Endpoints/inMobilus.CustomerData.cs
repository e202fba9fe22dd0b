/*
 * Exposes customer-related sync endpoints on the partial inMobilus class; each takes a Hashtable
 * of request values and returns what response builds from a Cl_eltaVio result. Every method opens
 * its own SqlConnection from ConnectionString, makes one or two Cl_eltaVio calls on it and closes
 * it in finally, so no connection is shared between requests. Most record kinds have a count
 * method, a packet method that picks its Cl_eltaVio calls by the "number" value for a "deviceID",
 * often a change-packet pair that also forwards "changesTimestamp", and a send method that hands
 * the "data" ArrayList to a save call. Any exception, including one raised while reading request
 * values, is caught and answered with the quoted literal "not ok" plus the exception.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using eltaVio;

namespace inMobilusServer
{
    /// <summary>
    /// Customers' extra data (006 eltaVio): one customer, persons, addresses, phones, attributes and their
    /// values, sectors, each with its upload where 006 saves it.
    /// </summary>
    public partial class inMobilus
    {
        /// <summary>
        /// One customer by "cu_id".
        /// </summary>
        public string getCustomer(Hashtable vrlTable)
        {
            // A new connection is built for each request; the using block disposes it after
            // finally has already closed it, and a second Close or Dispose on a closed
            // SqlConnection has no further effect.
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                // Open and every request conversion sit inside try, so a failed connection or a
                // malformed value is answered through the catch below rather than thrown to the
                // caller.
                try
                {
                    sqlConn.Open();
                    // A missing "cu_id" key makes the Hashtable indexer return null, which
                    // Convert.ToInt32 turns into 0, so the lookup runs with id 0; a non-numeric
                    // value such as "abc" throws FormatException and ends in the catch.
                    return response(Cl_eltaVio.GetCustomer(sqlConn, Convert.ToInt32(vrlTable["cu_id"])));
                }
                catch (Exception ex)
                {
                    // The failure reply passes both the quoted literal and the caught exception to
                    // the two-argument response overload.
                    return response("\"not ok\"", ex);
                }
                finally
                {
                    // By the time finally runs, the return value from the try block has already
                    // been computed, so closing here cannot change what the caller receives.
                    sqlConn.Close();
                }
            }
        }

        /// <summary>
        /// Passes PacketSize, the device id and the client's "exCount" to CustomerPersonCount;
        /// absent keys become an empty string and 0, because Convert.ToString(null) and
        /// Convert.ToInt32(null) return those values.
        /// </summary>
        public string getSyncCustomerPersonsPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerPersonCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Chooses its Cl_eltaVio calls by "number": 0 reads a person list only, any positive value
        /// calls CustomerPersonsOK and then reads a list, and -1 calls CustomerPersonsOK and then
        /// CustomerPersonEND and sends back no list.
        /// </summary>
        public string getCustomerPersonsPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    // Converted before Open, so a malformed value never reaches the database;
                    // "99999999999" overflows Int32 and a boxed double 2.5 becomes 2 because
                    // Convert rounds to even.
                    int number = Convert.ToInt32(vrlTable["number"]);
                    // Stays empty on paths that read no list, so -1 and any value below it reply
                    // with response(string.Empty).
                    string packet = string.Empty;

                    sqlConn.Open();
                    // The three tests are separate ifs, not else-if, but 0, above 0 and exactly -1
                    // do not overlap, so at most one runs; number 5 skips this test, runs the next
                    // and fails the third, while -2 matches none and only Open runs.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.CustomerPersonList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    // The positive value itself is not forwarded here, so 1 and 7 produce the same
                    // two calls; only the sign decides the branch.
                    if (number > 0)
                    {
                        // CustomerPersonsOK completes on this open connection before
                        // CustomerPersonList is read, so the list is read after whatever that call
                        // has done.
                        Cl_eltaVio.CustomerPersonsOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.CustomerPersonList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // Same OK call as a positive number, followed by CustomerPersonEND, which
                        // takes no PacketSize; packet remains empty.
                        Cl_eltaVio.CustomerPersonsOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.CustomerPersonEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
                    }

                    // Receives either the list string from Cl_eltaVio or string.Empty when the -1
                    // path or no branch ran.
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
        /// Hands the whole "data" entry to CustomerPersonSave as one ArrayList; no deviceID or
        /// PacketSize is read for uploads.
        /// </summary>
        public string sendCustomerPersonsPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A missing "data" key casts to a null ArrayList without error and is passed
                    // on as null; any other type, such as a string, throws InvalidCastException
                    // and lands in the catch.
                    return response(Cl_eltaVio.CustomerPersonSave(sqlConn, (ArrayList)vrlTable["data"]));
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
        /// Same argument order as the person count: PacketSize, device id, then "exCount".
        /// </summary>
        public string getSyncCustomerAddressesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerAddressCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Same number-driven flow as getCustomerPersonsPacket, with CustomerAddressListOK before
        /// the list and CustomerAddressListEND at -1.
        /// </summary>
        public string getCustomerAddressesPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // number 0 makes exactly one Cl_eltaVio call, CustomerAddressList, with no
                    // prior OK call.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.CustomerAddressList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The OK call must stay ahead of the list call; both use the same
                        // PacketSize and device id.
                        Cl_eltaVio.CustomerAddressListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.CustomerAddressList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.CustomerAddressListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // The END call takes only the connection and device id.
                        Cl_eltaVio.CustomerAddressListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Unlike the full-sync counts, the device id comes before PacketSize here and no "exCount"
        /// is read, so copying arguments between the two kinds of count needs care.
        /// </summary>
        public string getCustomerAddressesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerAddressChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Follows the number-driven pattern, but also forwards "number" and the long
        /// "changesTimestamp", so here the positive value itself reaches the OK and list calls.
        /// </summary>
        public string getCustomerAddressesChangePacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // With number 0 the list call receives 0 as its number argument; a missing
                    // "changesTimestamp" becomes 0 through Convert.ToInt64(null).
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.CustomerAddressChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // OK takes PacketSize, device id, number, timestamp, while the list takes
                        // PacketSize, number, timestamp, device id; changing one call's order does
                        // not change the other's.
                        Cl_eltaVio.CustomerAddressChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // Each argument is converted again from the same Hashtable entry, so both
                        // calls in one request see equal timestamp and device id values.
                        packet = Cl_eltaVio.CustomerAddressChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // number is passed unchanged, so the OK call receives -1; a request with
                        // number -1 and timestamp 1000 leads to CustomerAddressChangesOK(…, -1,
                        // 1000) and then CustomerAddressChangesEND(…, 1000).
                        Cl_eltaVio.CustomerAddressChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.CustomerAddressChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
                    }

                    // The -1 path sets no packet, so that reply is built from string.Empty.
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
        /// Address uploads go to CustomerAddresSave with the same ArrayList cast as person uploads.
        /// </summary>
        public string sendCustomerAddressesPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerAddresSave(sqlConn, (ArrayList)vrlTable["data"]));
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
        /// Phone count, same argument order as the person and address counts.
        /// </summary>
        public string getSyncCustomerPhonesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerPhonesCount(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Phones use CustomerPhonesListOK before CustomerPhonesList, and CustomerPhonesListEND at
        /// -1.
        /// </summary>
        public string getCustomerPhonesPacket(Hashtable vrlTable)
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
                        // Only number 0 reads a phone list without an OK call first.
                        packet = Cl_eltaVio.CustomerPhonesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.CustomerPhonesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.CustomerPhonesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // Both closing calls run in order; if the OK call throws, the END call is
                        // skipped and the client receives "not ok".
                        Cl_eltaVio.CustomerPhonesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.CustomerPhonesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Device id before PacketSize, as in the address change count.
        /// </summary>
        public string getCustomerPhonesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerPhonesChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Mirrors getCustomerAddressesChangePacket with the CustomerPhonesChanges calls,
        /// forwarding "number" and "changesTimestamp".
        /// </summary>
        public string getCustomerPhonesChangePacket(Hashtable vrlTable)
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
                        // number 0 and the timestamp go to the list call, with the device id last.
                        packet = Cl_eltaVio.CustomerPhonesChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // OK argument order differs from the list call on the next line: device id
                        // second, timestamp last.
                        Cl_eltaVio.CustomerPhonesChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.CustomerPhonesChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.CustomerPhonesChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // END takes the device id and timestamp but neither PacketSize nor number.
                        Cl_eltaVio.CustomerPhonesChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Phone uploads pass the "data" ArrayList to CustomerPhonesSave; a null or mistyped entry
        /// behaves as in the person upload.
        /// </summary>
        public string sendCustomerPhonesPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerPhonesSave(sqlConn, (ArrayList)vrlTable["data"]));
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
        /// Calls AttributesCountGet, not the Customer-prefixed CustomerAttributesCountGet used
        /// further down; arguments follow the full-sync count order.
        /// </summary>
        public string getSyncAttributesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.AttributesCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Reads through AttributesList, with AttributesListOK before it for a positive number and
        /// AttributesListEND at -1.
        /// </summary>
        public string getAttributesPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    int number = Convert.ToInt32(vrlTable["number"]);
                    string packet = string.Empty;

                    sqlConn.Open();
                    // number 0 returns the list without any OK call.
                    if (number == 0)
                    {
                        packet = Cl_eltaVio.AttributesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.AttributesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.AttributesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // The OK call runs before END, as in every -1 branch in this class.
                        Cl_eltaVio.AttributesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.AttributesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Attribute change count: device id, then PacketSize.
        /// </summary>
        public string getAttributesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.AttributesChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Attribute change packets use the AttributesChanges calls and forward "number" and
        /// "changesTimestamp" like the other change packets.
        /// </summary>
        public string getAttributesChangePacket(Hashtable vrlTable)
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
                        // Receives number 0 and the converted timestamp.
                        packet = Cl_eltaVio.AttributesChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.AttributesChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.AttributesChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        // Receives -1 as its number argument, since number is passed through
                        // unchanged.
                        Cl_eltaVio.AttributesChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        Cl_eltaVio.AttributesChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Customer attribute count through CustomerAttributesCountGet, with PacketSize, device id
        /// and "exCount".
        /// </summary>
        public string getSyncCustomerAttributesPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerAttributesCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// Uses the CustomerAttributesList family, not the AttributesList calls used by
        /// getAttributesPacket.
        /// </summary>
        public string getCustomerAttributesPacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.CustomerAttributesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // Positive numbers call CustomerAttributesListOK and then read the next
                        // list.
                        Cl_eltaVio.CustomerAttributesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.CustomerAttributesList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.CustomerAttributesListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        Cl_eltaVio.CustomerAttributesListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Customer attribute change count: device id before PacketSize.
        /// </summary>
        public string getCustomerAttributesChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerAttributesChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Forwards "number" and "changesTimestamp" to the CustomerAttributesChanges calls, with
        /// the same argument orders as the other change packets.
        /// </summary>
        public string getCustomerAttributesChangePacket(Hashtable vrlTable)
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
                        packet = Cl_eltaVio.CustomerAttributesChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // The OK call comes before the list call; a failure in either sends back
                        // "not ok" rather than a partial packet.
                        Cl_eltaVio.CustomerAttributesChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.CustomerAttributesChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.CustomerAttributesChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // The END call receives the same timestamp that was forwarded to the OK
                        // call.
                        Cl_eltaVio.CustomerAttributesChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Customer attribute uploads go to CustomerAttributesPacketSend rather than a Save-named
        /// call; the same ArrayList cast applies.
        /// </summary>
        public string sendCustomerAttributesPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerAttributesPacketSend(sqlConn, (ArrayList)vrlTable["data"]));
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
        /// Sector count through CustomerSectorCountGet, with the full-sync argument order.
        /// </summary>
        public string getSyncCustomerSectorsPacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.CustomerSectorCountGet(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt32(vrlTable["exCount"])));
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
        /// The list call is CustomerSectorsList, but the calls around it are SectorsListOK and
        /// SectorsListEND, without the Customer prefix.
        /// </summary>
        public string getCustomerSectorsPacket(Hashtable vrlTable)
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
                        // number 0 reads the sector list only.
                        packet = Cl_eltaVio.CustomerSectorsList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        Cl_eltaVio.SectorsListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        packet = Cl_eltaVio.CustomerSectorsList(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.SectorsListOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]));
                        // Ends the sector sync for the device after the OK call.
                        Cl_eltaVio.SectorsListEND(sqlConn, Convert.ToString(vrlTable["deviceID"]));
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
        /// Calls SectorsChangesCount, with the device id before PacketSize.
        /// </summary>
        public string getCustomerSectorsChangePacketCount(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    return response(Cl_eltaVio.SectorsChangesCount(sqlConn, Convert.ToString(vrlTable["deviceID"]), PacketSize));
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
        /// Sector change packets use the SectorsChanges calls and forward "number" and
        /// "changesTimestamp" like the other change packets.
        /// </summary>
        public string getCustomerSectorsChangePacket(Hashtable vrlTable)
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
                        // Receives number 0, the timestamp and the device id last.
                        packet = Cl_eltaVio.SectorsChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number > 0)
                    {
                        // Gets the positive number itself, unlike SectorsListOK in the full-sync
                        // sector method.
                        Cl_eltaVio.SectorsChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        packet = Cl_eltaVio.SectorsChangesList(sqlConn, PacketSize, number, Convert.ToInt64(vrlTable["changesTimestamp"]), Convert.ToString(vrlTable["deviceID"]));
                    }
                    if (number == -1)
                    {
                        Cl_eltaVio.SectorsChangesOK(sqlConn, PacketSize, Convert.ToString(vrlTable["deviceID"]), number, Convert.ToInt64(vrlTable["changesTimestamp"]));
                        // Takes the device id and timestamp only.
                        Cl_eltaVio.SectorsChangesEND(sqlConn, Convert.ToString(vrlTable["deviceID"]), Convert.ToInt64(vrlTable["changesTimestamp"]));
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
        /// Sector uploads pass the "data" ArrayList to CustomerSectorPacketSend.
        /// </summary>
        public string sendCustomerSectorsPacket(Hashtable vrlTable)
        {
            using (SqlConnection sqlConn = new SqlConnection(ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    // A null "data" entry reaches CustomerSectorPacketSend as null; a wrong type
                    // fails the cast and gets the "not ok" reply.
                    return response(Cl_eltaVio.CustomerSectorPacketSend(sqlConn, (ArrayList)vrlTable["data"]));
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

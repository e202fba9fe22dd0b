/*
 * Reads customer addresses from stored procedures on a connection the caller supplies and opens,
 * turns the rows into ClE_CustomerAddress entities, and encodes them as JSON hashtables keyed
 * ca_*. There are two readers. One returns the full list and uses plain column names. The other
 * returns a paged change set whose columns carry the adr_ prefix, so the two mappings must be kept
 * in step by hand. In the other direction, SaveCustomerAddress takes the hashtables sent by the
 * device, writes them one row at a time through one procedure, and returns JSON acknowledgements.
 * No state is shared between the methods. Each one builds, uses and disposes its own command.
 */
using MobileBase.Buisness;
using MobileBase.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using eltaVio.Utilities;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Reads customer addresses for devices, writes addresses edited on devices back through a
    /// stored procedure, and encodes both directions as JSON.
    /// </summary>
    internal class ClM_CustomerAddress : ClM_Object
    {
        /// <summary>
        /// Full address list for a device. Every row is marked OperationType 1, so ConvertToJSON
        /// emits it under the ca_id key.
        /// </summary>
        internal static List<ClE_CustomerAddress> ListCustomerAddress(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // The command is built before the using block, but l_cmd is the same reference, so it
            // is still disposed at the end of the block. Disposing a SqlCommand leaves the
            // caller's connection open.
            SqlCommand l_sqlCommand = new SqlCommand("sp_mob_CustomerAddressList");
            l_sqlCommand.CommandType = CommandType.StoredProcedure;
            l_sqlCommand.Connection = vrpConnection;

            using (SqlCommand l_cmd = l_sqlCommand)
            {
                // The list starts empty and is always returned, so a result set with no rows gives
                // an empty list rather than null.
                List<ClE_CustomerAddress> l_lstObject = new List<ClE_CustomerAddress>();
                ClE_CustomerAddress l_objObject = null;
                SqlParameter l_sqlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                SqlParameter l_sqlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };

                // Parameters are matched by name, so adding device id before record count is
                // harmless.
                l_cmd.Parameters.Add(l_sqlDeviceId);
                l_cmd.Parameters.Add(l_sqlNumberOfRecords);

                try
                {
                    // ExecuteReader needs the connection to be open already. A closed connection
                    // throws InvalidOperationException here, and that exception reaches the caller
                    // through the rethrow below.
                    using (SqlDataReader l_reader = l_cmd.ExecuteReader())
                    {
                        while (l_reader.Read())
                        {
                            // A fresh entity is made for every row so that list entries never
                            // share field values. Columns that are NULL leave that entity's
                            // property at its default.
                            l_objObject = new ClE_CustomerAddress();

                            // Columns are looked up by name. If the procedure stops returning a
                            // column, the indexer throws IndexOutOfRangeException, which is
                            // different from a NULL value, which is simply skipped.
                            if (l_reader["id"] != DBNull.Value)
                            {
                                l_objObject.Id = Convert.ToInt32(l_reader["id"]);
                            }

                            if (l_reader["cu_id"] != DBNull.Value)
                            {
                                l_objObject.CustomerId = Convert.ToInt32(l_reader["cu_id"]);
                            }

                            if (l_reader["type"] != DBNull.Value)
                            {
                                l_objObject.Type = Convert.ToInt32(l_reader["type"]);
                            }

                            if (l_reader["default"] != DBNull.Value)
                            {
                                // Convert.ToByte throws OverflowException for values outside 0 to
                                // 255. A stored default of 256 would therefore abort the whole
                                // read, not just this row.
                                l_objObject.Default = Convert.ToByte(l_reader["default"]);
                            }

                            if (l_reader["symbol"] != DBNull.Value)
                            {
                                l_objObject.Symbol = Convert.ToString(l_reader["symbol"]);
                            }

                            if (l_reader["name"] != DBNull.Value)
                            {
                                l_objObject.Name = Convert.ToString(l_reader["name"]);
                            }

                            if (l_reader["nameful"] != DBNull.Value)
                            {
                                // The result column nameful fills NameFull, which ConvertToJSON
                                // later sends back under the key ca_nameful.
                                l_objObject.NameFull = Convert.ToString(l_reader["nameful"]);
                            }

                            if (l_reader["street"] != DBNull.Value)
                            {
                                l_objObject.Street = Convert.ToString(l_reader["street"]);
                            }

                            if (l_reader["house"] != DBNull.Value)
                            {
                                l_objObject.House = Convert.ToString(l_reader["house"]);
                            }

                            if (l_reader["appart"] != DBNull.Value)
                            {
                                l_objObject.Appart = Convert.ToString(l_reader["appart"]);
                            }

                            if (l_reader["postalcode"] != DBNull.Value)
                            {
                                l_objObject.PostalCode = Convert.ToString(l_reader["postalcode"]);
                            }

                            if (l_reader["postname"] != DBNull.Value)
                            {
                                l_objObject.PostName = Convert.ToString(l_reader["postname"]);
                            }

                            if (l_reader["city"] != DBNull.Value)
                            {
                                l_objObject.City = Convert.ToString(l_reader["city"]);
                            }

                            if (l_reader["email"] != DBNull.Value)
                            {
                                l_objObject.Email = Convert.ToString(l_reader["email"]);
                            }

                            if (l_reader["phone"] != DBNull.Value)
                            {
                                l_objObject.Phone = Convert.ToString(l_reader["phone"]);
                            }

                            if (l_reader["active"] != DBNull.Value)
                            {
                                l_objObject.Active = Convert.ToByte(l_reader["active"]);
                            }

                            // The column name is spelled timestmap, so it has to match the
                            // procedure's result set exactly.
                            if (l_reader["timestmap"] != DBNull.Value)
                            {
                                l_objObject.Timestmap = Convert.ToDateTime(l_reader["timestmap"]);
                            }

                            l_objObject.OperationType = 1;
                            l_lstObject.Add(l_objObject);
                        }
                        l_reader.Close();
                    }
                    return l_lstObject;
                }
                catch
                {
                    // A bare throw rethrows the original exception with its stack trace intact.
                    // The using block still disposes the reader and the command on the way out.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns one packet of address changes after the given timestamp, where the packet number
        /// and packet size choose the page. Default is never read here, so ca_default is sent with
        /// whatever value ClE_CustomerAddress starts with.
        /// </summary>
        internal static List<ClE_CustomerAddress> ListCustomerAddressChanges(SqlConnection vrpConnection, int vrpPacketSize, int vrpPacketNumber, Int64 vrpTimestamp, string vrpDeviceId)
        {
            SqlCommand l_sqlCommand = new SqlCommand("sp_mob_CustomerAddressChangesList");
            l_sqlCommand.CommandType = CommandType.StoredProcedure;
            l_sqlCommand.Connection = vrpConnection;

            using (SqlCommand l_cmd = l_sqlCommand)
            {
                List<ClE_CustomerAddress> l_lstAddress = new List<ClE_CustomerAddress>();
                ClE_CustomerAddress l_objAddress = null;
                // Input is already the default direction, so setting it explicitly changes
                // nothing. All four parameters are passed by name to the procedure.
                SqlParameter l_sqlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpPacketSize };
                SqlParameter l_sqlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                SqlParameter l_sqlPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpPacketNumber };
                // The timestamp is sent as BigInt to match the Int64 argument, which is the same
                // numeric form ConvertToJSON uses for ca_timestamp.
                SqlParameter l_sqlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = vrpTimestamp };
                l_cmd.Parameters.Add(l_sqlNumberOfRecords);
                l_cmd.Parameters.Add(l_sqlDeviceId);
                l_cmd.Parameters.Add(l_sqlPacketNumber);
                l_cmd.Parameters.Add(l_sqlTimestamp);

                try
                {
                    using (SqlDataReader l_reader = l_cmd.ExecuteReader())
                    {
                        while (l_reader.Read())
                        {
                            l_objAddress = new ClE_CustomerAddress();

                            // These adr_ column names differ from the full list's names, so a new
                            // field has to be mapped in both readers to reach the device from both
                            // paths.
                            if (l_reader["adr_id"] != DBNull.Value)
                            {
                                l_objAddress.Id = Convert.ToInt32(l_reader["adr_id"]);
                            }
                            if (l_reader["adr_IdObiektu"] != DBNull.Value)
                            {
                                // The customer id comes from adr_IdObiektu. It ends up in
                                // CustomerId and is sent as ca_cu_id.
                                l_objAddress.CustomerId = Convert.ToInt32(l_reader["adr_IdObiektu"]);
                            }
                            if (l_reader["adr_TypAdresu"] != DBNull.Value)
                            {
                                l_objAddress.Type = Convert.ToInt32(l_reader["adr_TypAdresu"]);
                            }

                            if (l_reader["adr_Symbol"] != DBNull.Value)
                            {
                                l_objAddress.Symbol = Convert.ToString(l_reader["adr_Symbol"]);
                            }

                            if (l_reader["adr_Nazwa"] != DBNull.Value)
                            {
                                l_objAddress.Name = Convert.ToString(l_reader["adr_Nazwa"]);
                            }

                            if (l_reader["adr_NazwaPelna"] != DBNull.Value)
                            {
                                l_objAddress.NameFull = Convert.ToString(l_reader["adr_NazwaPelna"]);
                            }

                            if (l_reader["adr_Ulica"] != DBNull.Value)
                            {
                                l_objAddress.Street = Convert.ToString(l_reader["adr_Ulica"]);
                            }

                            if (l_reader["adr_NrDomu"] != DBNull.Value)
                            {
                                l_objAddress.House = Convert.ToString(l_reader["adr_NrDomu"]);
                            }

                            if (l_reader["adr_NrLokalu"] != DBNull.Value)
                            {
                                l_objAddress.Appart = Convert.ToString(l_reader["adr_NrLokalu"]);
                            }

                            if (l_reader["adr_Kod"] != DBNull.Value)
                            {
                                l_objAddress.PostalCode = Convert.ToString(l_reader["adr_Kod"]);
                            }

                            if (l_reader["adr_Poczta"] != DBNull.Value)
                            {
                                l_objAddress.PostName = Convert.ToString(l_reader["adr_Poczta"]);
                            }

                            if (l_reader["adr_Miejscowosc"] != DBNull.Value)
                            {
                                l_objAddress.City = Convert.ToString(l_reader["adr_Miejscowosc"]);
                            }

                            if (l_reader["adr_Telefon"] != DBNull.Value)
                            {
                                l_objAddress.Phone = Convert.ToString(l_reader["adr_Telefon"]);
                            }

                            // The change set has no email, active or timestamp columns, so these
                            // are filled with fixed values. The timestamp becomes the server's
                            // read time and every row is reported as active with an empty email.
                            l_objAddress.Timestmap = DateTime.Now;
                            l_objAddress.Email = string.Empty;
                            l_objAddress.OperationType = 1;
                            l_objAddress.Active = 1;
                            l_lstAddress.Add(l_objAddress);
                        }
                        l_reader.Close();
                    }

                    return l_lstAddress;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves each address hashtable sent from the device through one reused command and returns
        /// a JSON array of id and ca_sync 1 pairs, one per input row. The caller owns the
        /// connection.
        /// </summary>
        internal static string SaveCustomerAddress(SqlConnection vrpConnection, ArrayList vrpAddresses)
        {
            try
            {
                // One command and one set of parameter objects serve every row. Only the parameter
                // values change on each pass of the loop.
                SqlCommand l_sqlCommand = new SqlCommand("sp_mob_CustomerAddressSave");
                l_sqlCommand.Connection = vrpConnection;
                l_sqlCommand.CommandType = CommandType.StoredProcedure;

                using (SqlCommand l_cmd = l_sqlCommand)
                {
                    // No sizes are set on the VarChar parameters, so the provider works out a size
                    // from each value as it is assigned.
                    SqlParameter l_sqlAdrId = new SqlParameter("@adr_id", SqlDbType.Int);
                    SqlParameter l_sqlAdrType = new SqlParameter("@adr_type", SqlDbType.SmallInt);
                    SqlParameter l_sqlName = new SqlParameter("@name", SqlDbType.VarChar);
                    SqlParameter l_sqlStreet = new SqlParameter("@street", SqlDbType.VarChar);
                    SqlParameter l_sqlHouse = new SqlParameter("@house", SqlDbType.VarChar);
                    SqlParameter l_sqlApart = new SqlParameter("@apart", SqlDbType.VarChar);
                    SqlParameter l_sqlCity = new SqlParameter("@city", SqlDbType.VarChar);
                    SqlParameter l_sqlPostalCode = new SqlParameter("@postal", SqlDbType.VarChar);
                    SqlParameter l_sqlCuId = new SqlParameter("@cu_id", SqlDbType.Int);
                    SqlParameter l_sqlSyncType = new SqlParameter("@sync_type",SqlDbType.Int);

                    l_cmd.Parameters.Add(l_sqlAdrId);
                    l_cmd.Parameters.Add(l_sqlAdrType);
                    l_cmd.Parameters.Add(l_sqlName);
                    l_cmd.Parameters.Add(l_sqlStreet);
                    l_cmd.Parameters.Add(l_sqlHouse);
                    l_cmd.Parameters.Add(l_sqlApart);
                    l_cmd.Parameters.Add(l_sqlCity);
                    l_cmd.Parameters.Add(l_sqlPostalCode);
                    l_cmd.Parameters.Add(l_sqlCuId);
                    l_cmd.Parameters.Add(l_sqlSyncType);

                    // Holds one acknowledgement hashtable per saved row, in the same order as the
                    // input rows.
                    ArrayList l_altNewAddressId = new ArrayList();

                    // Each element must be a Hashtable, or the foreach cast throws. A missing key
                    // yields null, which Convert turns into 0 or an empty string rather than a
                    // database NULL.
                    foreach(Hashtable l_htAddress in vrpAddresses)
                    {
                        // Convert.ToInt32 parses strings, so a value of "12" gives 12. A null or
                        // missing key gives 0, and text such as "abc" throws FormatException
                        // before that row is written.
                        l_sqlAdrId.Value = Convert.ToInt32(l_htAddress["ca_id"]);
                        // Convert.ToInt16 throws OverflowException for values outside the SmallInt
                        // range, for example 40000.
                        l_sqlAdrType.Value = Convert.ToInt16(l_htAddress["ca_type"]);
                        l_sqlName.Value = Convert.ToString(l_htAddress["ca_name"]);
                        l_sqlStreet.Value = Convert.ToString(l_htAddress["ca_street"]);
                        l_sqlHouse.Value = Convert.ToString(l_htAddress["ca_house"]);
                        // ca_appart takes priority, and ca_apart is used only when ca_appart is
                        // missing or null. If both are present, for example "5" and "7", the value
                        // sent is "5".
                        l_sqlApart.Value = Convert.ToString(l_htAddress["ca_appart"] ?? l_htAddress["ca_apart"]);
                        l_sqlCity.Value = Convert.ToString(l_htAddress["ca_city"]);
                        // The key ca_postcode matches the key ConvertToJSON sends out, so a device
                        // can send back the same keys it received.
                        l_sqlPostalCode.Value = Convert.ToString(l_htAddress["ca_postcode"]);
                        l_sqlCuId.Value = Convert.ToInt32(l_htAddress["ca_cu_id"]);
                        // ca_sync is passed straight to @sync_type. Whatever the device sends, the
                        // reply below always reports ca_sync 1 for that row.
                        l_sqlSyncType.Value = Convert.ToInt32(l_htAddress["ca_sync"]);
                        // Rows are saved one at a time, so an exception stops the loop and leaves
                        // the earlier rows already saved, with no JSON returned.
                        l_cmd.ExecuteNonQuery();

                        // A new hashtable is built for each row so that the acknowledgements do
                        // not share one object.
                        Hashtable ht = new Hashtable();
                        // The reply echoes the device's ca_id, not an id produced by the
                        // procedure, and marks it ca_sync 1.
                        ht.Add("ca_id",Convert.ToInt32(l_htAddress["ca_id"]));
                        ht.Add("ca_sync",1);
                        l_altNewAddressId.Add(ht);

                        
                    }

                    // An empty input list runs no command at all and encodes an empty array. A
                    // null list throws NullReferenceException at the foreach.
                    return JSON.JSON.JsonEncode(l_altNewAddressId);
                    
                }
            }
            catch
            {
                // Rethrows unchanged. Because no transaction is used, rows saved before the
                // failure stay saved.
                throw;
            }
        }

        /// <summary>
        /// OperationType 0 sends the id under the key id with syncType 0, and any other value sends
        /// it under ca_id with syncType 1. Both readers in this class set 1, so they always take
        /// the ca_id form.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_CustomerAddress> vrpAdresses)
        {
            // A null list throws NullReferenceException at the foreach. An empty list produces an
            // array with no entries.
            try
            {
               // The ArrayList keeps the order of the input list, so the devices receive addresses
               // in the order the procedure returned them.
               ArrayList l_altAddress = new ArrayList();

                foreach (ClE_CustomerAddress l_objAddress in vrpAdresses)
                {
                    // Each entity gets its own hashtable. Hashtable.Add throws on a duplicate key,
                    // so every key may appear only once per address.
                    Hashtable l_htAddress = new System.Collections.Hashtable();

                    // The branch changes only the id key name and the syncType value. The
                    // remaining ca_* keys are identical for both branches.
                    if (l_objAddress.OperationType == 0)
                    {
                        l_htAddress.Add("id", l_objAddress.Id);
                        l_htAddress.Add("syncType", 0);
                    }
                    else
                    {
                        l_htAddress.Add("ca_id", l_objAddress.Id);
                        l_htAddress.Add("syncType", 1);
                    }
                    l_htAddress.Add("ca_cu_id", l_objAddress.CustomerId);
                    l_htAddress.Add("ca_type", l_objAddress.Type);
                    // Default and Active are bytes, so their JSON values are small numbers rather
                    // than booleans.
                    l_htAddress.Add("ca_default", l_objAddress.Default);
                    l_htAddress.Add("ca_symbol", l_objAddress.Symbol);
                    l_htAddress.Add("ca_name", l_objAddress.Name);
                    l_htAddress.Add("ca_nameful", l_objAddress.NameFull);
                    l_htAddress.Add("ca_street", l_objAddress.Street);
                    l_htAddress.Add("ca_house", l_objAddress.House);
                    l_htAddress.Add("ca_appart", l_objAddress.Appart);
                    l_htAddress.Add("ca_postcode", l_objAddress.PostalCode);
                    l_htAddress.Add("ca_postname", l_objAddress.PostName);
                    l_htAddress.Add("ca_city", l_objAddress.City);
                    l_htAddress.Add("ca_email", l_objAddress.Email);
                    l_htAddress.Add("ca_phone", l_objAddress.Phone);
                    // Rows from the change reader always carry Active 1, while full-list rows
                    // carry whatever the active column held.
                    l_htAddress.Add("ca_active", l_objAddress.Active);
                    // The timestamp is sent as a long produced by Cl_Converter, not as a date
                    // string.
                    l_htAddress.Add("ca_timestamp", Cl_Converter.ConvertDateTimeToLong(l_objAddress.Timestmap));
                    l_altAddress.Add(l_htAddress);
                }


                // The array of address hashtables is encoded in a single call, so one JSON string
                // holds the whole list.
                return JSON.JSON.JsonEncode(l_altAddress);
            }
            catch
            {
                throw;
            }
        }
    }
}

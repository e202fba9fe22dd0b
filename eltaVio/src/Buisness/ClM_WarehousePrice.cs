/*
 * Reads warehouse price rows from SQL Server stored procedures and turns them into JSON sync
 * records. Both list methods run a procedure on a connection the caller supplies and has already
 * opened, and map each result row to one ClE_WarehousePrice. The changes variant also passes a
 * packet number and a 64-bit timestamp. ConvertToJSON then expands each object into five records,
 * one per price kind. The class keeps no state between calls, and the connection is never closed
 * here.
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
    internal class ClM_WarehousePrice : ClM_Object
    {
        /// <summary>
        /// Runs sp_mob_WarehousesPricesList and returns one entity per row, in reader order. An
        /// empty result set gives an empty list, not null.
        /// </summary>
        internal static List<ClE_WarehousePrice> ListWarehousePrice(SqlConnection vrpConnection,int vrpNumberOfRecords,string vrpDeviceId)
        {
            SqlCommand l_sqlCommand = new SqlCommand("sp_mob_WarehousesPricesList");
            l_sqlCommand.CommandType = CommandType.StoredProcedure;
            // The command only borrows the connection, so disposing the command does not close it.
            // ExecuteReader throws if the caller has not opened the connection.
            l_sqlCommand.Connection = vrpConnection;

            using (SqlCommand l_cmd = l_sqlCommand)
            {
                List<ClE_WarehousePrice> l_lstObject = new List<ClE_WarehousePrice>();
                ClE_WarehousePrice l_objObject = null;
                // The parameter names must match the procedure's declared parameters, or execution
                // fails.
                SqlParameter l_sqlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                SqlParameter l_sqlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };

                l_cmd.Parameters.Add(l_sqlNumberOfRecords);
                l_cmd.Parameters.Add(l_sqlDeviceId);

                try
                {
                    using (SqlDataReader l_reader = l_cmd.ExecuteReader())
                    {
                        while (l_reader.Read())
                        {
                            l_objObject = new ClE_WarehousePrice();

                            // A NULL column skips the assignment and leaves the property at its
                            // ClE_WarehousePrice initial value, which ConvertToJSON later emits
                            // unchanged. A column name missing from the result set makes the
                            // indexer throw.
                            if (l_reader["pr_id"] != DBNull.Value)
                            {
                                l_objObject.ProductId = Convert.ToInt32(l_reader["pr_id"]);
                            }

                            // This full list always reports warehouse 0 for every row.
                            l_objObject.WarehouseId = 0;

                            if (l_reader["kartotekowa1"] != DBNull.Value)
                            {
                                l_objObject.Price1 = Convert.ToDecimal(l_reader["kartotekowa1"]);
                            }

                            if (l_reader["wazona2"] != DBNull.Value)
                            {
                                l_objObject.Price2 = Convert.ToDecimal(l_reader["wazona2"]);
                            }

                            if (l_reader["srednia3"] != DBNull.Value)
                            {
                                l_objObject.Price3 = Convert.ToDecimal(l_reader["srednia3"]);
                            }

                            // The columns map to properties by their numeric suffix, 1, 2, 3, 5
                            // and 6. No fourth price is read.
                            if (l_reader["maxDost5"] != DBNull.Value)
                            {
                                l_objObject.Price5 = Convert.ToDecimal(l_reader["maxDost5"]);
                            }

                            if (l_reader["minDost6"] != DBNull.Value)
                            {
                                l_objObject.Price6 = Convert.ToDecimal(l_reader["minDost6"]);
                            }

                            // Each row gets its own new object, so no two list entries share an
                            // instance. Duplicate pr_id rows produce duplicate entries.
                            l_lstObject.Add(l_objObject);
                        }

                        l_reader.Close();
                    }
                    return l_lstObject;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same row mapping as ListWarehousePrice but calls
        /// sp_mob_WarehousesPricesChangesList, which takes two extra parameters.
        /// </summary>
        internal static List<ClE_WarehousePrice> ListWarehousePriceChanges(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, Int64 vrpTimestamp, string vrpDeviceId)
        {
            SqlCommand l_sqlCommand = new SqlCommand("sp_mob_WarehousesPricesChangesList");
            l_sqlCommand.CommandType = CommandType.StoredProcedure;
            l_sqlCommand.Connection = vrpConnection;

            using (SqlCommand l_cmd = l_sqlCommand)
            {
                List<ClE_WarehousePrice> l_lstObject = new List<ClE_WarehousePrice>();
                ClE_WarehousePrice l_objObject = null;
                SqlParameter l_sqlNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumberOfRecords };
                SqlParameter l_sqlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter l_sqlPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int) { Value = vrpPacketNumber };
                // The timestamp is sent as BigInt so the full Int64 range reaches the procedure
                // without truncation.
                SqlParameter l_sqlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt) { Value = vrpTimestamp };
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
                            // WarehouseId is not assigned in this method, so each entity keeps its
                            // initial value rather than the explicit 0 set by the full list.
                            l_objObject = new ClE_WarehousePrice();

                            if (l_reader["pr_id"] != DBNull.Value)
                            {
                                l_objObject.ProductId = Convert.ToInt32(l_reader["pr_id"]);
                            }

                            if (l_reader["kartotekowa1"] != DBNull.Value)
                            {
                                l_objObject.Price1 = Convert.ToDecimal(l_reader["kartotekowa1"]);
                            }

                            if (l_reader["wazona2"] != DBNull.Value)
                            {
                                l_objObject.Price2 = Convert.ToDecimal(l_reader["wazona2"]);
                            }

                            if (l_reader["srednia3"] != DBNull.Value)
                            {
                                l_objObject.Price3 = Convert.ToDecimal(l_reader["srednia3"]);
                            }

                            if (l_reader["maxDost5"] != DBNull.Value)
                            {
                                l_objObject.Price5 = Convert.ToDecimal(l_reader["maxDost5"]);
                            }

                            if (l_reader["minDost6"] != DBNull.Value)
                            {
                                l_objObject.Price6 = Convert.ToDecimal(l_reader["minDost6"]);
                            }

                            l_lstObject.Add(l_objObject);
                        }

                        l_reader.Close();
                    }
                    return l_lstObject;
                }
                catch
                {
                    // Any SQL or conversion error reaches the caller unchanged, and the list built
                    // so far is discarded.
                    throw;
                }
            }
        }

        /// <summary>
        /// Flattens each price object into five records that share syncType 1, the product id and
        /// the warehouse id, and differ only in price and pwp_type. For example, 2 objects give 10
        /// records. An empty list encodes an empty collection, and a null list throws at the
        /// foreach.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_WarehousePrice> vrpObjectList)
        {
            try
            {
                // All records from all objects go into this one ArrayList, so the output keeps
                // input order with five consecutive records per object.
                ArrayList l_altLines = new ArrayList();
                
                foreach (ClE_WarehousePrice l_objObject in vrpObjectList)
                {
                    Hashtable l_htLine1 = new Hashtable();
                    l_htLine1.Add("syncType", 1);
                    l_htLine1.Add("pwp_pr_id", l_objObject.ProductId);
                    l_htLine1.Add("pwp_xwa_id", l_objObject.WarehouseId);
                    l_htLine1.Add("pwp_pricenet", l_objObject.Price1);
                    // pwp_type repeats the suffix of the price property it carries: 1, 2, 3, 5 and
                    // 6.
                    l_htLine1.Add("pwp_type", 1);
                    l_altLines.Add(l_htLine1);

                    Hashtable l_htLine2 = new Hashtable();
                    l_htLine2.Add("syncType", 1);
                    l_htLine2.Add("pwp_pr_id", l_objObject.ProductId);
                    l_htLine2.Add("pwp_xwa_id", l_objObject.WarehouseId);
                    l_htLine2.Add("pwp_pricenet", l_objObject.Price2);
                    l_htLine2.Add("pwp_type", 2);
                    l_altLines.Add(l_htLine2);

                    Hashtable l_htLine3 = new Hashtable();
                    l_htLine3.Add("syncType", 1);
                    l_htLine3.Add("pwp_pr_id", l_objObject.ProductId);
                    l_htLine3.Add("pwp_xwa_id", l_objObject.WarehouseId);
                    l_htLine3.Add("pwp_pricenet", l_objObject.Price3);
                    l_htLine3.Add("pwp_type", 3);
                    l_altLines.Add(l_htLine3);

                    Hashtable l_htLine4 = new Hashtable();
                    l_htLine4.Add("syncType", 1);
                    l_htLine4.Add("pwp_pr_id", l_objObject.ProductId);
                    l_htLine4.Add("pwp_xwa_id", l_objObject.WarehouseId);
                    l_htLine4.Add("pwp_pricenet", l_objObject.Price5);
                    // Price5 is paired with type 5 and Price6 with type 6, so the type values skip
                    // 4.
                    l_htLine4.Add("pwp_type", 5);
                    l_altLines.Add(l_htLine4);

                    Hashtable l_htLine5 = new Hashtable();
                    l_htLine5.Add("syncType", 1);
                    l_htLine5.Add("pwp_pr_id", l_objObject.ProductId);
                    l_htLine5.Add("pwp_xwa_id", l_objObject.WarehouseId);
                    l_htLine5.Add("pwp_pricenet", l_objObject.Price6);
                    l_htLine5.Add("pwp_type", 6);
                    l_altLines.Add(l_htLine5);
                }
                
                return JSON.JSON.JsonEncode(l_altLines);
            }
            catch
            {
                throw;
            }
        }
    }
}

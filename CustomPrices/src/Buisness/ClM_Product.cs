/*
 * Moves custom-price product links between SQL Server and a device in both directions. ListProduct
 * and ListProductModified read pt_id, pt_pr_id and pt_tw_id from stored procedures into
 * ClE_Product objects, and ConvertToJSON encodes them under cpp_ keys with a syncType. Going the
 * other way, ProductSave(Hashtable) walks the items under the data key. For each item it first
 * calls ProductSave(int) to get an id from zzs_ind_PromocjaTowarZapisz, stores that id in the item
 * as cpp_sysid, and then hands it to ProductBufferSave. That order is required because the buffer
 * call needs the id the first call returns. The connection must be open and stays owned by the
 * caller.
 */
namespace CustomPrices.Buisness
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Entity;
    using JSON;

    /// <summary>
    /// Stateless: every member is static and acts only on the connection and arguments it is given.
    /// </summary>
    class ClM_Product : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Runs zzs_mob_CustomPricesProductList with the device id and record count and returns one
        /// ClE_Product per row, in reader order. An empty result gives an empty list. ExecuteReader
        /// throws InvalidOperationException if the connection is not open.
        /// </summary>
        internal static List<ClE_Product> ListProduct(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand lclcCommand = new SqlCommand("zzs_mob_CustomPricesProductList"))
            {
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                List<ClE_Product> lclwListProduct = new List<ClE_Product>();
                ClE_Product lclListItem = null;

                SqlParameter lclpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                SqlParameter lclpNumberOfRows = new SqlParameter("@numberofrecords", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpNumberOfRecords };

                lclcCommand.Parameters.Add(lclpDeviceId);
                lclcCommand.Parameters.Add(lclpNumberOfRows);

                try
                {
                    using (SqlDataReader lclsQryReader = lclcCommand.ExecuteReader())
                    {
                        while (lclsQryReader.Read())
                        {
                            lclListItem = new ClE_Product();

                            // pt_pr_id becomes CustomPriceId and pt_tw_id becomes ProductId. A
                            // NULL column is skipped, leaving the property at the new entity's
                            // starting value. A non-NULL value outside the Int32 range throws
                            // OverflowException and aborts the call.
                            if (lclsQryReader["pt_id"] != DBNull.Value)
                            {
                                lclListItem.Id = Convert.ToInt32(lclsQryReader["pt_id"]);
                            }

                            if (lclsQryReader["pt_pr_id"] != DBNull.Value)
                            {
                                lclListItem.CustomPriceId = Convert.ToInt32(lclsQryReader["pt_pr_id"]);
                            }

                            if (lclsQryReader["pt_tw_id"] != DBNull.Value)
                            {
                                lclListItem.ProductId = Convert.ToInt32(lclsQryReader["pt_tw_id"]);
                            }

                            lclwListProduct.Add(lclListItem);
                        }

                        lclsQryReader.Close();
                    }

                    return lclwListProduct;
                }
                catch (Exception lclException)
                {
                    // The rethrow passes any failure to the caller, so no partially filled list is
                    // returned.
                    throw lclException;
                }
            }
        }

        internal static List<ClE_Product> ListProductModified(SqlConnection vrpConnection, Int64 vrpTimestamp, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand lclcCommand = new SqlCommand("zzs_mob_CustomPricesProductModifiedList"))
            {
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                List<ClE_Product> lclwListCustomerModified = new List<ClE_Product>();
                ClE_Product lcl = null;

                SqlParameter lclpTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = vrpTimestamp };
                SqlParameter lclpNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpNumberOfRecords };
                SqlParameter lclpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Direction = ParameterDirection.Input, Value = vrpDeviceId };
                SqlParameter lclpPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpPacketNumber };

                lclcCommand.Parameters.Add(lclpTimestamp);
                lclcCommand.Parameters.Add(lclpNumberOfRecords);
                lclcCommand.Parameters.Add(lclpDeviceId);
                lclcCommand.Parameters.Add(lclpPacketNumber);

                try
                {
                    using (SqlDataReader lclsQryReader = lclcCommand.ExecuteReader())
                    {
                        while (lclsQryReader.Read())
                        {
                            lcl = new ClE_Product();

                            // The columns are handled exactly as in ListProduct, so ConvertToJSON
                            // treats lists from both methods alike.
                            if (lclsQryReader["pt_id"] != DBNull.Value)
                            {
                                lcl.Id = Convert.ToInt32(lclsQryReader["pt_id"]);
                            }

                            if (lclsQryReader["pt_pr_id"] != DBNull.Value)
                            {
                                lcl.CustomPriceId = Convert.ToInt32(lclsQryReader["pt_pr_id"]);
                            }

                            if (lclsQryReader["pt_tw_id"] != DBNull.Value)
                            {
                                lcl.ProductId = Convert.ToInt32(lclsQryReader["pt_tw_id"]);
                            }

                            lclwListCustomerModified.Add(lcl);
                        }

                        lclsQryReader.Close();
                    }

                    return lclwListCustomerModified;
                }
                catch (Exception lclException)
                {
                    throw lclException;
                }
            }
        }

        /// <summary>
        /// vrpData["data"] must be an ArrayList whose elements are Hashtables. Another type throws
        /// InvalidCastException, and a missing key yields null, which then fails at the foreach.
        /// The items are changed in place, so the returned list is the same object held in vrpData,
        /// now with cpp_sysid set on every item.
        /// </summary>
        internal static ArrayList ProductSave(SqlConnection vrpConnection, Hashtable vrpData)
        {
            try
            {
                ArrayList lclwProductArrayList = new ArrayList();

                lclwProductArrayList = (ArrayList)vrpData["data"];

                // No transaction is set on these commands, so this method does not undo calls
                // already made for earlier items if a later item throws.
                foreach (Hashtable lclwProductItem in lclwProductArrayList)
                {
                    // Convert.ToInt32 turns a missing key (null) into 0, so an item without
                    // cpp_pr_id is sent with product id 0 rather than rejected. Example: item
                    // {cpp_cp_id: 5, cpp_pr_id: 42} calls ProductSave with 42. If that returns
                    // 900, the item gets cpp_sysid 900 and ProductBufferSave(5, 900, 42) follows.
                    int lclwProductId = ProductSave(vrpConnection, Convert.ToInt32(lclwProductItem["cpp_pr_id"]));
                    // The id is written back before the buffer call, which reads it again from the
                    // item. The caller also sees it in the returned list.
                    lclwProductItem["cpp_sysid"] = lclwProductId;

                    ProductBufferSave(vrpConnection, Convert.ToInt32(lclwProductItem["cpp_cp_id"]), Convert.ToInt32(lclwProductItem["cpp_sysid"]), Convert.ToInt32(lclwProductItem["cpp_pr_id"]));
                }

                return lclwProductArrayList;
            }
            catch (Exception lclException)
            {
                throw lclException;
            }
        }

        /// <summary>
        /// Builds one Hashtable per entity and encodes them together with JSON.JsonEncode. An empty
        /// list encodes an empty ArrayList. A null list throws NullReferenceException at the
        /// foreach, and the catch rethrows it.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Product> vrpObjectList)
        {
            try
            {
                ArrayList lclwProductList = new ArrayList();
                bool lclwIsNandeleted;

                foreach (ClE_Product lclForEachProduct in vrpObjectList)
                {
                    // Only the two link values are tested; Id is not. Example: Id 3 with both 0
                    // gives id=3, syncType=0, cpp_cp_id=0 and cpp_pr_id=0. Id 3 with ProductId 42
                    // gives cpp_id=3 and syncType=1.
                    if (lclForEachProduct.CustomPriceId == 0 && lclForEachProduct.ProductId == 0)
                    {
                        lclwIsNandeleted = true;
                    }
                    else
                    {
                        lclwIsNandeleted = false;
                    }

                    Hashtable lclwProductItem = new Hashtable();

                    // Exactly one of this block and the next runs, so each item has either cpp_id
                    // or id plus one syncType.
                    if (!lclwIsNandeleted)
                    {
                        lclwProductItem.Add("cpp_id", lclForEachProduct.Id);
                        lclwProductItem.Add("syncType", 1);
                    }

                    if (lclwIsNandeleted)
                    {
                        lclwProductItem.Add("id", lclForEachProduct.Id);
                        lclwProductItem.Add("syncType", 0);
                    }

                    // These keys are added in both cases and use the same names that
                    // ProductSave(Hashtable) reads from incoming items.
                    lclwProductItem.Add("cpp_cp_id", lclForEachProduct.CustomPriceId);
                    lclwProductItem.Add("cpp_pr_id", lclForEachProduct.ProductId);

                    lclwProductList.Add(lclwProductItem);
                }

                string lclrtJsonChange = JSON.JsonEncode(lclwProductList);
                return lclrtJsonChange;
            }
            catch (Exception lclException)
            {
                throw lclException;
            }
        }

        /// <summary>
        /// Runs zzs_mob_CustomPriceProductBufferSave with the custom price id, the id returned by
        /// ProductSave(int) and the product id. Nothing is returned, and any rows or return value
        /// from the procedure are ignored. Errors reach the caller.
        /// </summary>
        internal static void ProductBufferSave(SqlConnection vrpConnection, int vrpCustomPriceId, int vrpCustomPriceSysId, int vrpProductId)
        {
            using (SqlCommand lclcCommand = new SqlCommand())
            {
                lclcCommand.CommandText = "zzs_mob_CustomPriceProductBufferSave";
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                SqlParameter lclpCustomPriceId = new SqlParameter("@cp_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpCustomPriceId };
                SqlParameter lclpCustomPriceSysId = new SqlParameter("@sys_id", SqlDbType.Int) { Value = vrpCustomPriceSysId, Direction = ParameterDirection.Input };
                SqlParameter lclpProductId = new SqlParameter("@pr_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpProductId };

                lclcCommand.Parameters.Add(lclpCustomPriceId);
                lclcCommand.Parameters.Add(lclpCustomPriceSysId);
                lclcCommand.Parameters.Add(lclpProductId);

                try
                {
                    lclcCommand.ExecuteNonQuery();
                }
                catch (Exception lclException)
                {
                    throw lclException;
                }
            }
        }

        internal static int ProductSave(SqlConnection vrpConnection, int vrpProductId)
        {
            using (SqlCommand lclcCommand = new SqlCommand())
            {
                lclcCommand.CommandText = "zzs_ind_PromocjaTowarZapisz";
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                SqlParameter lclpSystemId = new SqlParameter("@pt_id", SqlDbType.Int) { Direction = ParameterDirection.InputOutput, Value = 0 };
                SqlParameter lclpSystemOwnerId = new SqlParameter("@pr_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = 0 };
                SqlParameter lclpProductId = new SqlParameter("@tw_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpProductId };
                SqlParameter lclpEdited = new SqlParameter("@edycja", SqlDbType.Bit) { Direction = ParameterDirection.Input, Value = false };
                SqlParameter lclpDeleted = new SqlParameter("@usun", SqlDbType.Bit) { Direction = ParameterDirection.Input, Value = false };

                lclcCommand.Parameters.Add(lclpSystemId);
                lclcCommand.Parameters.Add(lclpSystemOwnerId);
                lclcCommand.Parameters.Add(lclpProductId);
                lclcCommand.Parameters.Add(lclpEdited);
                lclcCommand.Parameters.Add(lclpDeleted);

                try
                {
                    lclcCommand.ExecuteNonQuery();
                    // An output parameter's value is only available after ExecuteNonQuery returns,
                    // which is why it is read here and not before.
                    return Convert.ToInt32(lclpSystemId.Value);
                }
                catch (Exception lclException)
                {
                    throw lclException;
                }
            }
        }
    }
}

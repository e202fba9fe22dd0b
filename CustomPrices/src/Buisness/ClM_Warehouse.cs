/*
 * Moves custom-price warehouse links between SQL Server and a device in both directions.
 * ListWarehouse and ListWarehouseModified read pm_id, pm_pr_id and pm_mag_id from stored
 * procedures into ClE_Warehouse objects, and ConvertToJSON encodes them under cpw_ keys with a
 * syncType. Going the other way, WarehouseSave(Hashtable) walks the items under the data key. For
 * each item it first calls WarehouseSave(int) to get an id from zzs_ind_PromocjaMagazynZapisz,
 * writes that id into the item as cpw_sysid, and then passes it to WarehouseBufferSave. The buffer
 * call depends on that returned id, so the order cannot change. The caller supplies and owns the
 * open connection.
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
    /// Stateless: every member is static and uses only the connection and arguments passed in.
    /// </summary>
    class ClM_Warehouse : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Runs zzs_mob_CustomPricesWarehouseList with the device id and record count and returns
        /// one ClE_Warehouse per row, in reader order. An empty result gives an empty list.
        /// ExecuteReader throws InvalidOperationException on a connection that is not open.
        /// </summary>
        internal static List<ClE_Warehouse> ListWarehouse(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand lclcCommand = new SqlCommand("zzs_mob_CustomPricesWarehouseList"))
            {
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                List<ClE_Warehouse> lclwListWarehouse = new List<ClE_Warehouse>();
                ClE_Warehouse lclListItem = null;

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
                            lclListItem = new ClE_Warehouse();

                            // pm_pr_id becomes CustomPriceId and pm_mag_id becomes WarehouseId. A
                            // NULL column is skipped, leaving the property at the new entity's
                            // starting value. A non-NULL value outside the Int32 range throws
                            // OverflowException and stops the call.
                            if (lclsQryReader["pm_id"] != DBNull.Value)
                            {
                                lclListItem.Id = Convert.ToInt32(lclsQryReader["pm_id"]);
                            }

                            if (lclsQryReader["pm_pr_id"] != DBNull.Value)
                            {
                                lclListItem.CustomPriceId = Convert.ToInt32(lclsQryReader["pm_pr_id"]);
                            }

                            if (lclsQryReader["pm_mag_id"] != DBNull.Value)
                            {
                                lclListItem.WarehouseId = Convert.ToInt32(lclsQryReader["pm_mag_id"]);
                            }

                            lclwListWarehouse.Add(lclListItem);
                        }

                        lclsQryReader.Close();
                    }

                    return lclwListWarehouse;
                }
                catch (Exception lclException)
                {
                    // The rethrow sends any failure to the caller, so no partially read list is
                    // returned.
                    throw lclException;
                }
            }
        }

        internal static List<ClE_Warehouse> ListWarehouseModified(SqlConnection vrpConnection, Int64 vrpTimestamp, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand lclcCommand = new SqlCommand("zzs_mob_CustomPricesWarehouseModifiedList"))
            {
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                List<ClE_Warehouse> lclwListCustomerModified = new List<ClE_Warehouse>();
                ClE_Warehouse lcl = null;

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
                            lcl = new ClE_Warehouse();

                            // The columns are handled exactly as in ListWarehouse, so lists from
                            // both methods encode to JSON alike.
                            if (lclsQryReader["pm_id"] != DBNull.Value)
                            {
                                lcl.Id = Convert.ToInt32(lclsQryReader["pm_id"]);
                            }

                            if (lclsQryReader["pm_pr_id"] != DBNull.Value)
                            {
                                lcl.CustomPriceId = Convert.ToInt32(lclsQryReader["pm_pr_id"]);
                            }

                            if (lclsQryReader["pm_mag_id"] != DBNull.Value)
                            {
                                lcl.WarehouseId = Convert.ToInt32(lclsQryReader["pm_mag_id"]);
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
        /// vrpData["data"] must be an ArrayList of Hashtables. Another type throws
        /// InvalidCastException, and a missing key yields null, which fails at the foreach. The
        /// items are updated in place, so the returned list is the same object held in vrpData,
        /// with cpw_sysid added to every item.
        /// </summary>
        internal static ArrayList WarehouseSave(SqlConnection vrpConnection, Hashtable vrpData)
        {
            try
            {
                ArrayList lclwWarehouseArrayList = new ArrayList();

                lclwWarehouseArrayList = (ArrayList)vrpData["data"];

                // No transaction is set on these commands, so this method does not roll back calls
                // already made for earlier items when a later item throws.
                foreach (Hashtable lclwWarehouseItem in lclwWarehouseArrayList)
                {
                    // A missing cpw_xwa_id becomes 0 through Convert.ToInt32(null). Example: item
                    // {cpw_cp_id: 5, cpw_xwa_id: 2} calls WarehouseSave with 2. If that returns
                    // 310, the item gets cpw_sysid 310 and WarehouseBufferSave(5, 310, 2) follows.
                    int lclwWarehouseId = WarehouseSave(vrpConnection, Convert.ToInt32(lclwWarehouseItem["cpw_xwa_id"]));
                    // The id is stored before the buffer call, which reads it back from the item.
                    // The caller also sees it in the returned list.
                    lclwWarehouseItem["cpw_sysid"] = lclwWarehouseId;

                    WarehouseBufferSave(vrpConnection, Convert.ToInt32(lclwWarehouseItem["cpw_cp_id"]), Convert.ToInt32(lclwWarehouseItem["cpw_sysid"]), Convert.ToInt32(lclwWarehouseItem["cpw_xwa_id"]));
                }

                return lclwWarehouseArrayList;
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
        internal static string ConvertToJSON(List<ClE_Warehouse> vrpObjectList)
        {
            try
            {
                ArrayList lclwWarehouseList = new ArrayList();
                bool lclwIsNandeleted;

                foreach (ClE_Warehouse lclForEachWarehouse in vrpObjectList)
                {
                    // Only WarehouseId and CustomPriceId are tested; Id is not. Example: Id 4 with
                    // both 0 gives id=4 and syncType=0. Id 4 with WarehouseId 2 gives cpw_id=4 and
                    // syncType=1.
                    if (lclForEachWarehouse.WarehouseId == 0 && lclForEachWarehouse.CustomPriceId == 0)
                    {
                        lclwIsNandeleted = true;
                    }
                    else
                    {
                        lclwIsNandeleted = false;
                    }

                    Hashtable lclwWarehouseItem = new Hashtable();

                    // Exactly one of this block and the next runs, so an item carries either
                    // cpw_id or id, never both.
                    if (!lclwIsNandeleted)
                    {
                        lclwWarehouseItem.Add("cpw_id", lclForEachWarehouse.Id);
                        lclwWarehouseItem.Add("syncType", 1);
                    }

                    if (lclwIsNandeleted)
                    {
                        lclwWarehouseItem.Add("id", lclForEachWarehouse.Id);
                        lclwWarehouseItem.Add("syncType", 0);
                    }

                    // These keys are added in both cases. WarehouseId, read from pm_mag_id, goes
                    // out as cpw_xwa_id, the same key WarehouseSave(Hashtable) reads from incoming
                    // items.
                    lclwWarehouseItem.Add("cpw_cp_id", lclForEachWarehouse.CustomPriceId);
                    lclwWarehouseItem.Add("cpw_xwa_id", lclForEachWarehouse.WarehouseId);

                    lclwWarehouseList.Add(lclwWarehouseItem);
                }

                string lclrtJsonChange = JSON.JsonEncode(lclwWarehouseList);
                return lclrtJsonChange;
            }
            catch (Exception lclException)
            {
                throw lclException;
            }
        }

        internal static void WarehouseBufferSave(SqlConnection vrpConnection, int vrpCustomPriceId, int vrpCustomPriceSysId, int vrpWarehouseId)
        {
            using (SqlCommand lclcCommand = new SqlCommand())
            {
                lclcCommand.CommandText = "zzs_mob_CustomPriceWarehouseBufferSave";
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                SqlParameter lclpCustomPriceId = new SqlParameter("@cp_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpCustomPriceId };
                SqlParameter lclpCustomPriceSysId = new SqlParameter("@sys_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpCustomPriceSysId };
                SqlParameter lclpWarehouseId = new SqlParameter("@xwa_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpWarehouseId };

                lclcCommand.Parameters.Add(lclpCustomPriceId);
                lclcCommand.Parameters.Add(lclpCustomPriceSysId);
                lclcCommand.Parameters.Add(lclpWarehouseId);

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

        internal static int WarehouseSave(SqlConnection vrpConnection, int vrpWarehouseId)
        {
            using (SqlCommand lclcCommand = new SqlCommand())
            {
                lclcCommand.CommandText = "zzs_ind_PromocjaMagazynZapisz";
                lclcCommand.CommandType = CommandType.StoredProcedure;
                lclcCommand.Connection = vrpConnection;

                SqlParameter lclpSystemId = new SqlParameter("@pm_id", SqlDbType.Int) { Direction = ParameterDirection.InputOutput, Value = 0 };
                SqlParameter lclpSystemOwnerId = new SqlParameter("@pr_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = 0 };
                SqlParameter lclpWarehouseId = new SqlParameter("@mag_id", SqlDbType.Int) { Direction = ParameterDirection.Input, Value = vrpWarehouseId };
                SqlParameter lclpEdited = new SqlParameter("@edycja", SqlDbType.Bit) { Direction = ParameterDirection.Input, Value = false };
                SqlParameter lclpDeleted = new SqlParameter("@usun", SqlDbType.Bit) { Direction = ParameterDirection.Input, Value = false };

                lclcCommand.Parameters.Add(lclpSystemId);
                lclcCommand.Parameters.Add(lclpSystemOwnerId);
                lclcCommand.Parameters.Add(lclpWarehouseId);
                lclcCommand.Parameters.Add(lclpEdited);
                lclcCommand.Parameters.Add(lclpDeleted);

                try
                {
                    lclcCommand.ExecuteNonQuery();
                    // The output value is only populated once ExecuteNonQuery has returned, so it
                    // has to be read after the call.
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

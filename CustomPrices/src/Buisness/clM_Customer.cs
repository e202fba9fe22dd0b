/*
 * Handles rows that pair a custom price id with a customer id. ListCustomer and
 * ListCustomerModified read pk_id, pk_pr_id and pk_kh_id into ClE_Customer entities through stored
 * procedures. ConvertToJSON and ConvertToJSONChanges encode such lists as items keyed cpc_*.
 * CustomerSave(Hashtable) first creates a record for each incoming customer through the int
 * overload of CustomerSave, then passes the new id to CustomerBufferSave with the item's price and
 * customer ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using JSON;

using MobileBase.Buisness;
using MobileBase.Utilities;

using CustomPrices.Entity;

namespace CustomPrices.Buisness
{
    /// <summary>
    /// Holds only static methods and no fields; all database calls run on the connection passed in.
    /// </summary>
    internal class ClM_Customer : ClM_Object
    {
        /// <summary>
        /// Runs zzs_mob_CustomPricesCustomerList with the device id and record count and returns
        /// one entity per row. If no rows come back, the result is an empty list.
        /// </summary>
        internal static List<ClE_Customer> ListCustomer(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            using (SqlCommand cmdListObject = new SqlCommand("zzs_mob_CustomPricesCustomerList"))
            {
                cmdListObject.CommandType = CommandType.StoredProcedure;
                cmdListObject.Connection = vrpConnection;

                List<ClE_Customer> lCustomer = new List<ClE_Customer>();
                ClE_Customer tmpCustomer = null;

                SqlParameter deviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                deviceId.Direction = System.Data.ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                SqlParameter numberOfRecords = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                numberOfRecords.Direction = System.Data.ParameterDirection.Input;
                numberOfRecords.Value = vrpNumberOfRecords;

                cmdListObject.Parameters.Add(deviceId);
                cmdListObject.Parameters.Add(numberOfRecords);

                try
                {
                    using (SqlDataReader rSqlDataReader = cmdListObject.ExecuteReader())
                    {
                        while (rSqlDataReader.Read())
                        {
                            // A new entity is made for each row, and NULL columns are skipped,
                            // leaving the entity's defaults. pk_pr_id fills CustomPriceId and
                            // pk_kh_id fills CustomerId.
                            tmpCustomer = new ClE_Customer();
                            if (rSqlDataReader["pk_id"] != DBNull.Value)
                            {
                                tmpCustomer.Id = Convert.ToInt32(rSqlDataReader["pk_id"]);
                            }
                            if (rSqlDataReader["pk_pr_id"] != DBNull.Value)
                            {
                                tmpCustomer.CustomPriceId = Convert.ToInt32(rSqlDataReader["pk_pr_id"]);
                            }
                            if (rSqlDataReader["pk_kh_id"] != DBNull.Value)
                            {
                                tmpCustomer.CustomerId = Convert.ToInt32(rSqlDataReader["pk_kh_id"]);
                            }
                            lCustomer.Add(tmpCustomer);
                        }

                        rSqlDataReader.Close();
                    }

                    return lCustomer;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        internal static List<ClE_Customer> ListCustomerModified(SqlConnection vrpConnection, long vrpTimestamp, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand cmdListObject = new SqlCommand("zzs_mob_CustomPricesCustomerModifiedList"))
            {
                cmdListObject.CommandType = CommandType.StoredProcedure;
                cmdListObject.Connection = vrpConnection;

                List<ClE_Customer> lCustomer = new List<ClE_Customer>();
                ClE_Customer tmpCustomer = null;

                SqlParameter timestamp = new SqlParameter("@timestamp", System.Data.SqlDbType.BigInt);
                timestamp.Direction = System.Data.ParameterDirection.Input;
                timestamp.Value = vrpTimestamp;

                SqlParameter numberOfRecords = new SqlParameter("@numberofrecords", System.Data.SqlDbType.Int);
                numberOfRecords.Direction = System.Data.ParameterDirection.Input;
                numberOfRecords.Value = vrpNumberOfRecords;

                SqlParameter deviceId = new SqlParameter("@device_id", System.Data.SqlDbType.VarChar);
                deviceId.Direction = System.Data.ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                SqlParameter packetNumber = new SqlParameter("@packetnumber", System.Data.SqlDbType.Int);
                packetNumber.Direction = System.Data.ParameterDirection.Input;
                packetNumber.Value = vrpPacketNumber;

                cmdListObject.Parameters.Add(timestamp);
                cmdListObject.Parameters.Add(numberOfRecords);
                cmdListObject.Parameters.Add(deviceId);
                cmdListObject.Parameters.Add(packetNumber);

                try
                {
                    using (SqlDataReader rSqlDataReader = cmdListObject.ExecuteReader())
                    {
                        while (rSqlDataReader.Read())
                        {
                            tmpCustomer = new ClE_Customer();
                            if (rSqlDataReader["pk_id"] != DBNull.Value)
                            {
                                tmpCustomer.Id = Convert.ToInt32(rSqlDataReader["pk_id"]);
                            }
                            if (rSqlDataReader["pk_pr_id"] != DBNull.Value)
                            {
                                tmpCustomer.CustomPriceId = Convert.ToInt32(rSqlDataReader["pk_pr_id"]);
                            }
                            if (rSqlDataReader["pk_kh_id"] != DBNull.Value)
                            {
                                tmpCustomer.CustomerId = Convert.ToInt32(rSqlDataReader["pk_kh_id"]);
                            }
                            lCustomer.Add(tmpCustomer);
                        }

                        rSqlDataReader.Close();
                    }

                    return lCustomer;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Changes and returns the same ArrayList found under data, so the caller's decoded input
        /// gains a cpc_sysid key on each item. Missing cpc_cu_id or cpc_cp_id keys convert to 0. An
        /// exception stops the loop, and items already processed keep the cpc_sysid they were
        /// given.
        /// </summary>
        internal static ArrayList CustomerSave(SqlConnection vrpConnection, Hashtable vrpData)
        {
            try
            {
                ArrayList finalList = new ArrayList();

                finalList = (ArrayList)vrpData["data"];

                foreach (Hashtable tmpCustomer in finalList)
                {
                    // This order is needed because the next line reads cpc_sysid back from the
                    // item. The indexer overwrites an existing cpc_sysid instead of throwing as
                    // Add would. For example, with cpc_cp_id 12 and cpc_cu_id 40, a save returning
                    // 305 leads to CustomerBufferSave(12, 305, 40).
                    tmpCustomer["cpc_sysid"] = CustomerSave(vrpConnection, Convert.ToInt32(tmpCustomer["cpc_cu_id"]));
                    CustomerBufferSave(vrpConnection, Convert.ToInt32(tmpCustomer["cpc_cp_id"]), Convert.ToInt32(tmpCustomer["cpc_sysid"]), Convert.ToInt32(tmpCustomer["cpc_cu_id"]));
                }

                return finalList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An entity is new only when both CustomerId and CustomPriceId are 0; Id plays no part.
        /// For example, Id 5 with both at 0 goes out as id 5 with syncType 0. Id 5 with customer 40
        /// goes out as cpc_id 5 with syncType 1.
        /// </summary>
        internal static String ConvertToJSON(List<ClE_Customer> vrpObjectList)
        {
            try
            {
                ArrayList finalObj = new ArrayList();

                Boolean isNew;

                foreach (ClE_Customer tmpCP in vrpObjectList)
                {
                    if (tmpCP.CustomerId == 0 &&
                        tmpCP.CustomPriceId == 0)
                    {
                        isNew = true;
                    }
                    else
                    {
                        isNew = false;
                    }

                    Hashtable customer = new Hashtable();

                    // Exactly one branch runs, so syncType is added once and the id sits under
                    // either cpc_id or id.
                    if (!isNew)
                    {
                        customer.Add("cpc_id", tmpCP.Id);
                        customer.Add("syncType", 1);
                    }

                    if (isNew)
                    {
                        customer.Add("id", tmpCP.Id);
                        customer.Add("syncType", 0);
                    }

                    customer.Add("cpc_cp_id", tmpCP.CustomPriceId);
                    customer.Add("cpc_cu_id", tmpCP.CustomerId);

                    finalObj.Add(customer);
                }

                String json = JSON.JSON.JsonEncode(finalObj);

                return json;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Has the same body as ConvertToJSON, so the same list gives the same JSON. A change to
        /// one output format must be repeated in the other.
        /// </summary>
        internal static String ConvertToJSONChanges(List<ClE_Customer> vrpObjectList)
        {
            try
            {
                ArrayList finalObj = new ArrayList();

                Boolean isNew;

                foreach (ClE_Customer tmpCP in vrpObjectList)
                {
                    if (tmpCP.CustomerId == 0 &&
                        tmpCP.CustomPriceId == 0)
                    {
                        isNew = true;
                    }
                    else
                    {
                        isNew = false;
                    }

                    Hashtable customer = new Hashtable();

                    if (!isNew)
                    {
                        customer.Add("cpc_id", tmpCP.Id);
                        customer.Add("syncType", 1);
                    }

                    if (isNew)
                    {
                        customer.Add("id", tmpCP.Id);
                        customer.Add("syncType", 0);
                    }

                    customer.Add("cpc_cp_id", tmpCP.CustomPriceId);
                    customer.Add("cpc_cu_id", tmpCP.CustomerId);

                    finalObj.Add(customer);
                }

                String json = JSON.JSON.JsonEncode(finalObj);

                return json;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Private and called only from CustomerSave(Hashtable). It sends the price id, the id just
        /// created by CustomerSave(int) and the customer id to
        /// zzs_mob_CustomPriceCustomerBufferSave.
        /// </summary>
        private static void CustomerBufferSave(SqlConnection vrpConnection, int vrpCustomPriceId, int vrpCustomPriceSysId, int vrpCustomerId)
        {
            using (SqlCommand cmdSave = new SqlCommand())
            {
                cmdSave.CommandText = "zzs_mob_CustomPriceCustomerBufferSave";
                cmdSave.CommandType = CommandType.StoredProcedure;
                cmdSave.Connection = vrpConnection;

                SqlParameter idCP = new SqlParameter("@cp_id", System.Data.SqlDbType.Int);
                idCP.Direction = System.Data.ParameterDirection.Input;
                idCP.Value = vrpCustomPriceId;

                SqlParameter idCPSys = new SqlParameter("@sys_id", System.Data.SqlDbType.Int);
                idCPSys.Direction = System.Data.ParameterDirection.Input;
                idCPSys.Value = vrpCustomPriceSysId;

                SqlParameter idC = new SqlParameter("@cu_id", System.Data.SqlDbType.Int);
                idC.Direction = System.Data.ParameterDirection.Input;
                idC.Value = vrpCustomerId;

                cmdSave.Parameters.Add(idCP);
                cmdSave.Parameters.Add(idCPSys);
                cmdSave.Parameters.Add(idC);

                try
                {
                    cmdSave.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        internal static int CustomerSave(SqlConnection vrpConnection, int vrpCustomerId)
        {
            using (SqlCommand cmdSave = new SqlCommand())
            {
                cmdSave.CommandText = "zzs_ind_PromocjaKontrahentZapisz";
                cmdSave.CommandType = CommandType.StoredProcedure;
                cmdSave.Connection = vrpConnection;

                SqlParameter idC = new SqlParameter("@pk_id", SqlDbType.Int);
                idC.Direction = ParameterDirection.InputOutput;
                idC.Value = 0;

                SqlParameter idP = new SqlParameter("@pr_id", SqlDbType.Int);
                idP.Direction = ParameterDirection.Input;
                idP.Value = 0;

                SqlParameter idK = new SqlParameter("@kh_id", SqlDbType.Int);
                idK.Direction = ParameterDirection.Input;
                idK.Value = vrpCustomerId;

                SqlParameter idE = new SqlParameter("@edycja", SqlDbType.Bit);
                idE.Direction = ParameterDirection.Input;
                idE.Value = false;

                SqlParameter idU = new SqlParameter("@usun", SqlDbType.Bit);
                idU.Direction = ParameterDirection.Input;
                idU.Value = false;

                cmdSave.Parameters.Add(idC);
                cmdSave.Parameters.Add(idP);
                cmdSave.Parameters.Add(idK);
                cmdSave.Parameters.Add(idE);
                cmdSave.Parameters.Add(idU);

                try
                {
                    cmdSave.ExecuteNonQuery();
                    // The output is read only after ExecuteNonQuery. If the procedure leaves
                    // @pk_id as DBNull, Convert.ToInt32 throws an InvalidCastException.
                    return Convert.ToInt32(idC.Value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}

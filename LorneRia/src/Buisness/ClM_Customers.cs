/*
 * Serves two link feeds to a device in packet-based sync, each with a count call, a list call, an
 * OK call and an END call. The first feed reads rows pairing zrk_ZestawId with zrk_KontrahentId,
 * and the second pairs zrg_ZestawId with zrg_GrupaId. Both feeds store their rows in ClE_Common
 * using only Id1 and Id2 and encode them with their own JSON converter. Each count call asks the
 * base class for a packet count and runs its own feed's END step when that count is zero. The OK
 * and END steps share the "leocp" name and differ only in the "customers" or "customergroups" tag,
 * which is all that tells the two feeds apart in those base-class calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using MobileBase.Buisness;
using JSON;
using LorneRia.Entity;

namespace LorneRia.Buisness
{
    public class ClM_Customers : ClM_Object
    {
        public static string CustoemrsCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                int vrlPackageCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BrarevelCustomersPacketCount", vrpExistingCount);
                // When no packets are counted, CustomerListEND runs inside the count request
                // itself, before the JSON reply is built.
                if (vrlPackageCount == 0)
                {
                    CustomerListEND(vrpConnection, vrpDeviceId);
                }

                // For example, a count of 0 with 4 existing and a packet size of 50 gives 0 + 200
                // = 200, returned after CustomerListEND has already run.
                return ConvertCountToJSON(vrlPackageCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {

                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        public static string CustomersList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_BrarevelCustomersList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // Only Id1 and Id2 of ClE_Common are filled here; Type and Value stay at 0 and the
                // customer encoder does not send them.
                List<ClE_Common> vrlCustomers = new List<ClE_Common>();

                SqlParameter vrlpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter vrlpNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };

                vrlCommand.Parameters.Add(vrlpDeviceId);
                vrlCommand.Parameters.Add(vrlpNumberOfRecords);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            ClE_Common vrlCommon = new ClE_Common();

                            // A null set id or customer id leaves 0 in the entity, and that 0 is
                            // sent as the link value; a column name missing from the result makes
                            // the reader indexer throw instead.
                            if (vrlReader["zrk_ZestawId"] != DBNull.Value)
                            {
                                vrlCommon.Id1 = Convert.ToInt32(vrlReader["zrk_ZestawId"]);
                            }
                            if (vrlReader["zrk_KontrahentId"] != DBNull.Value)
                            {
                                vrlCommon.Id2 = Convert.ToInt32(vrlReader["zrk_KontrahentId"]);
                            }                            

                            vrlCustomers.Add(vrlCommon);
                        }

                        // Closing the reader frees the caller's connection for the next command;
                        // the connection itself is left open.
                        vrlReader.Close();
                    }

                    return ConvertToJSONCustomers(vrlCustomers);
                }
                catch
                {
                    throw;
                }
            }
        }

        public static void CustomerListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "leocp", "customers");
        }

        public static void CustomerListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "leocp", "customers");
        }

        #region private method
        /// <summary>
        /// It converts a List of ClE_Common into a String that represents a JavaScript array. 
        /// It is related to Customer-PriceList connection.
        /// </summary>
        internal static string ConvertToJSONCustomers(List<ClE_Common> vrpCustomers)
        {
            try
            {
                ArrayList vrlArrayCustomers = new ArrayList();
                foreach (ClE_Common vrlCommon in vrpCustomers)
                {
                    Hashtable vrlCustomer = new Hashtable();
                    // Id1 goes out as lsc_ls_id and Id2 as lsc_cu_id, with syncType fixed at 1 for
                    // every row. Hashtable keeps no insertion order, so nothing should depend on
                    // the order of these keys.
                    vrlCustomer.Add("lsc_ls_id", vrlCommon.Id1);
                    vrlCustomer.Add("syncType", 1);
                    vrlCustomer.Add("lsc_cu_id", vrlCommon.Id2);

                    vrlArrayCustomers.Add(vrlCustomer);
                }

                return JSON.JSON.JsonEncode(vrlArrayCustomers);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region CUSTOMER GROUPS 
        public static string CustomerGroupsCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                // This follows the same pattern as the customer feed, but with its own
                // packet-count procedure and CustomerGroupsListEND on a zero count.
                int vrlPackageCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BrarevelCustomerGroupsPacketCount", vrpExistingCount);
                if (vrlPackageCount == 0)
                {
                    CustomerGroupsListEND(vrpConnection, vrpDeviceId);
                }

                // With 1 returned, 0 existing and a packet size of 100, the total is 1 + 0 = 1.
                return ConvertCountToJSON(vrlPackageCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {

                throw;
            }
        }

        public static string CustomersGroupsList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_BrarevelCustomerGroupsList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // Each row yields a ClE_Common with the set id in Id1 and the group id in Id2; a
                // null in either column leaves 0.
                List<ClE_Common> vrlCustomerGroups = new List<ClE_Common>();

                SqlParameter vrlpDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar) { Value = vrpDeviceId };
                SqlParameter vrlpNumberOfRecords = new SqlParameter("@numberofrecords", SqlDbType.Int) { Value = vrpNumOfRecords };

                vrlCommand.Parameters.Add(vrlpDeviceId);
                vrlCommand.Parameters.Add(vrlpNumberOfRecords);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            ClE_Common vrlCommon = new ClE_Common();

                            if (vrlReader["zrg_ZestawId"] != DBNull.Value)
                            {
                                vrlCommon.Id1 = Convert.ToInt32(vrlReader["zrg_ZestawId"]);
                            }
                            if (vrlReader["zrg_GrupaId"] != DBNull.Value)
                            {
                                vrlCommon.Id2 = Convert.ToInt32(vrlReader["zrg_GrupaId"]);
                            }                            

                            vrlCustomerGroups.Add(vrlCommon);
                        }

                        vrlReader.Close();
                    }

                    // Reader, column and conversion errors are all rethrown unchanged, and the
                    // using block still disposes the command.
                    return ConvertToJSONCustomerGroups(vrlCustomerGroups);
                }
                catch
                {
                    throw;
                }
            }
        }

        public static void CustomerGroupsListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            // This uses the same "customergroups" tag as CustomerGroupsListEND, so both steps
            // address the same feed.
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "leocp", "customergroups");
        }

        public static void CustomerGroupsListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "leocp", "customergroups");
        }

        #region private method
        /// <summary>
        /// It converts a List of ClE_Common into a String that represents a JavaScript array.
        /// It is related to CustomerGroup - PriceList connection.
        /// </summary>
        internal static string ConvertToJSONCustomerGroups(List<ClE_Common> vrpCustomerGroups)
        {
            try
            {
                ArrayList vrlArrayCustomerGroups = new ArrayList();
                foreach (ClE_Common vrlCommon in vrpCustomerGroups)
                {
                    Hashtable vrlCustomerGroup = new Hashtable();
                    // Id1 is sent as lsg_ls_id and Id2 as lsg_cc_id, following the customer link
                    // encoder but with lsg_ keys; syncType is again the constant 1.
                    vrlCustomerGroup.Add("lsg_ls_id", vrlCommon.Id1);
                    vrlCustomerGroup.Add("syncType", 1);
                    vrlCustomerGroup.Add("lsg_cc_id", vrlCommon.Id2);

                    vrlArrayCustomerGroups.Add(vrlCustomerGroup);
                }

                return JSON.JSON.JsonEncode(vrlArrayCustomerGroups);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #endregion
    }
}

/*
 * Serves warehouse link rows to a device in packet-based sync. WarehousesCountGet asks the base
 * class for a packet count, runs ListEND when that count is zero, and returns the adjusted total
 * as JSON. WarehousesList runs a stored procedure for the device id and row count, reads each
 * row's zrm_ZestawId and zrm_MagazynId into ClE_Common, and encodes the rows with ConvertToJSON.
 * ListOK and ListEND pass the "leocp" name with the "warehouses" tag to the shared base-class
 * steps.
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
    public class ClM_Warehouses : ClM_Object
    {
        public static string WarehousesCountGet(SqlConnection vrpConnection, string vrpDeviceId, int vrpPacketSize, int vrpExistingCount)
        {
            try
            {
                int vrlPackageCount = GetCount(vrpConnection, vrpDeviceId, "sp_mob_BrarevelWarehousesPacketCount", vrpExistingCount);
                if (vrlPackageCount == 0)
                {
                    // A zero packet count runs ListEND before the JSON total is built.
                    ListEND(vrpConnection, vrpDeviceId);
                }

                // With 2 returned, 3 existing and a packet size of 10, the total is 2 + 30 = 32.
                return ConvertCountToJSON(vrlPackageCount + (vrpExistingCount * vrpPacketSize), vrpPacketSize);
            }
            catch
            {

                throw;
            }
        }

        public static string WarehousesList(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumOfRecords)
        {
            using (SqlCommand vrlCommand = new SqlCommand("sp_mob_BrarevelWarehousesList"))
            {
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                List<ClE_Common> vrlWarehouses = new List<ClE_Common>();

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

                            // Only Id1 and Id2 are filled; a null column leaves 0 in the entity.
                            if (vrlReader["zrm_ZestawId"] != DBNull.Value)
                            {
                                vrlCommon.Id1 = Convert.ToInt32(vrlReader["zrm_ZestawId"]);
                            }
                            if (vrlReader["zrm_MagazynId"] != DBNull.Value)
                            {
                                vrlCommon.Id2 = Convert.ToInt32(vrlReader["zrm_MagazynId"]);
                            }
                        
                            vrlWarehouses.Add(vrlCommon);
                        }

                        // Closing the reader releases the open connection for the caller's next
                        // command; the connection itself is not closed here.
                        vrlReader.Close();
                    }

                    return ConvertToJSON(vrlWarehouses);
                }
                catch
                {
                    throw;
                }
            }
        }

        public static void ListOK(SqlConnection vrpConnection, int vrpPacketSize, string vrpDeviceId)
        {
            ProcedureOK(vrpConnection, vrpPacketSize, vrpDeviceId, "leocp", "warehouses");
        }

        public static void ListEND(SqlConnection vrpConnection, string vrpDeviceId)
        {
            ProcedureEND(vrpConnection, vrpDeviceId, "leocp", "warehouses");
        }

        #region private method
        /// <summary>
        /// It converts a List of ClE_Common into a String that represents a JavaScript array.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Common> vrpWarehouses)
        {
            try
            {
                ArrayList vrlArrayWarehouses = new ArrayList();
                foreach (ClE_Common vrlCommon in vrpWarehouses)
                {
                    Hashtable vrlWarehouse = new Hashtable();
                    // Id1 is sent as lsw_ls_id and Id2 as lsw_xwa_id, with syncType fixed at 1 for
                    // every row.
                    vrlWarehouse.Add("lsw_ls_id", vrlCommon.Id1);
                    vrlWarehouse.Add("syncType", 1);
                    vrlWarehouse.Add("lsw_xwa_id", vrlCommon.Id2);

                    vrlArrayWarehouses.Add(vrlWarehouse);
                }

                return JSON.JSON.JsonEncode(vrlArrayWarehouses);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}

/*
 * Reads customer balance rows (customer id, have, owe, timestamp) from stored procedures and
 * encodes them as JSON for a device. ListCustomerSettlement fetches a limited set for one device
 * id. ListCustomerSettlementChanges fetches one packet of changes after a timestamp. Both map each
 * row to a ClE_CustomerSettlement, and ConvertToJSON then turns that list into a JSON array. All
 * methods are static, and the caller must pass an opened SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;


using MobileBase.Buisness;
using eltaVio.Buisness;
using JSON;
using System.Data.SqlClient;
using System.Data;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Holds only static helpers and keeps no state between calls.
    /// </summary>
    internal class ClM_CustomerSettlement : ClM_Object
    {
        /// <summary>
        /// Runs sp_mob_CustomersSettlementList with the device id and record limit and returns one
        /// entity per row. No rows gives an empty list.
        /// </summary>
        internal static List<ClE_CustomerSettlement> ListCustomerSettlement(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, String vrpDeviceId)
        {
            SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomersSettlementList");
            vrlCommand.CommandType = CommandType.StoredProcedure;
            vrlCommand.Connection = vrpConnection;

            using (vrlCommand)
            {
                List<ClE_CustomerSettlement> vrlCustomerSettlementList = new List<ClE_CustomerSettlement>();
                // The variable is declared once, but a new entity is made for every row, so list
                // entries never share an object.
                ClE_CustomerSettlement vrlCustomerSettlement = null;

                SqlParameter vrlNumberofRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vrlNumberofRecordsParam.Direction = ParameterDirection.Input;
                vrlNumberofRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vrlDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
                vrlDeviceIdParam.Direction = ParameterDirection.Input;
                vrlDeviceIdParam.Value = vrpDeviceId;


                vrlCommand.Parameters.Add(vrlDeviceIdParam);
                vrlCommand.Parameters.Add(vrlNumberofRecordsParam);
                
                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            vrlCustomerSettlement = new ClE_CustomerSettlement();

                            // When a column is NULL, its property is not assigned and keeps
                            // whatever the new entity starts with.
                            if (vrlReader["cu_id"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.CustomerId = Convert.ToInt32(vrlReader["cu_id"]);
                            }

                            if (vrlReader["have"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.Have = Convert.ToDecimal(vrlReader["have"]);
                            }

                            if (vrlReader["owe"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.Owe = Convert.ToDecimal(vrlReader["owe"]);
                            }


                            if (vrlReader["timestamp"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.Timestamp = Convert.ToInt64(vrlReader["timestamp"]);
                            }

                            vrlCustomerSettlementList.Add(vrlCustomerSettlement);
                        }

                        vrlReader.Close();
                    }

                    return vrlCustomerSettlementList;
                }
                catch (Exception vrpException)
                {
                    // The bare throw passes the original exception on unchanged and is still
                    // inside the using block, so the command is disposed first.
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same row mapping as ListCustomerSettlement, with a packet number and BigInt
        /// timestamp added to select one packet of changes. No CommandTimeout is set, so
        /// SqlCommand's default applies.
        /// </summary>
        internal static List<ClE_CustomerSettlement> ListCustomerSettlementChanges(SqlConnection vrpConnection, Int32 vrpNumberOfRecords, Int32 vrpPacketNumber, Int64 vrpTimestamp, String vrpDeviceId)
        {
            SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomersSettlementChangesList");
            vrlCommand.CommandType = CommandType.StoredProcedure;
            vrlCommand.Connection = vrpConnection;

            using (vrlCommand)
            {
                List<ClE_CustomerSettlement> vrlCustomerSettlementList = new List<ClE_CustomerSettlement>();
                ClE_CustomerSettlement vrlCustomerSettlement = null;

                SqlParameter vrlNumberofRecordsParam = new SqlParameter("@numberofrecords", SqlDbType.Int);
                vrlNumberofRecordsParam.Direction = ParameterDirection.Input;
                vrlNumberofRecordsParam.Value = vrpNumberOfRecords;

                SqlParameter vrlDeviceIdParam = new SqlParameter("@device_id", SqlDbType.VarChar);
                vrlDeviceIdParam.Direction = ParameterDirection.Input;
                vrlDeviceIdParam.Value = vrpDeviceId;
                
                SqlParameter vrlPacketNumberParam = new SqlParameter("@packetnumber", SqlDbType.Int);
                vrlPacketNumberParam.Direction = ParameterDirection.Input;
                vrlPacketNumberParam.Value = vrpPacketNumber;

                SqlParameter vrlTimestampParam = new SqlParameter("@timestamp", SqlDbType.BigInt);
                vrlTimestampParam.Direction = ParameterDirection.Input;
                vrlTimestampParam.Value = vrpTimestamp;

                // These parameters are added in a different order than in the sector methods,
                // which is harmless because parameters are bound by name.
                vrlCommand.Parameters.Add(vrlNumberofRecordsParam);
                vrlCommand.Parameters.Add(vrlDeviceIdParam);
                vrlCommand.Parameters.Add(vrlPacketNumberParam);
                vrlCommand.Parameters.Add(vrlTimestampParam);

                try
                {
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            vrlCustomerSettlement = new ClE_CustomerSettlement();

                            if (vrlReader["cu_id"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.CustomerId = Convert.ToInt32(vrlReader["cu_id"]);
                            }

                            if (vrlReader["have"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.Have = Convert.ToDecimal(vrlReader["have"]);
                            }

                            if (vrlReader["owe"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.Owe = Convert.ToDecimal(vrlReader["owe"]);
                            }


                            if (vrlReader["timestamp"] != DBNull.Value)
                            {
                                vrlCustomerSettlement.Timestamp = Convert.ToInt64(vrlReader["timestamp"]);
                            }

                            vrlCustomerSettlementList.Add(vrlCustomerSettlement);
                        }

                        vrlReader.Close();
                    }


                    return vrlCustomerSettlementList;
                }
                catch (Exception vrpException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps each entity to a hashtable with the keys mcs_cu_id, mcs_owe, mcs_have and
        /// msc_timestamp, spelled as written here. For example, customer 12 owing 150.00 with
        /// nothing held gives mcs_cu_id 12, mcs_owe 150.00, mcs_have 0, its timestamp, and syncType
        /// 1. Renaming a key changes the JSON the receiver gets.
        /// </summary>
        internal static String ConvertToJSON(List<ClE_CustomerSettlement> vrpObjectsList)
        {
            try
            {
                ArrayList vrlDataList = new ArrayList();
                foreach (ClE_CustomerSettlement vrlObj in vrpObjectsList)
                {
                    Hashtable vrlHashtable = new Hashtable();
                    vrlHashtable.Add("mcs_cu_id", vrlObj.CustomerId);
                    vrlHashtable.Add("mcs_owe", vrlObj.Owe);
                    vrlHashtable.Add("mcs_have", vrlObj.Have);
                    vrlHashtable.Add("msc_timestamp", vrlObj.Timestamp);
                    // Unlike the sector JSON, every settlement entry gets syncType 1, whatever its
                    // values.
                    vrlHashtable.Add("syncType", 1);

                    vrlDataList.Add(vrlHashtable);
                }

                return JSON.JSON.JsonEncode(vrlDataList);
            }
            catch(Exception vrpException)
            {
                // Any failure while building or encoding is passed to the caller unchanged.
                throw;
            }
        }
    

    }
}

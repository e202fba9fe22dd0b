/*
 * Reads attribute rows and customer-to-attribute link rows from SQL Server stored procedures and
 * encodes them as JSON arrays for a device. Rows come either as a full list capped by a record
 * count or as numbered packets filtered by a timestamp. It also saves link rows sent by a device
 * and reports the server id assigned to each one. The list methods pair with the ConvertToJSON
 * overloads by type: KeyValuePair lists go to one overload and ClE_Attribute lists to the other.
 * Every database method runs on a connection the caller supplies, and none of them closes it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System;
using MobileBase.Buisness;

namespace eltaVio.Buisness
{
    /// <summary>
    /// All members are static and keep no state between calls, so they can be called in any order;
    /// the only shared resource is the connection each caller passes in.
    /// </summary>
    class ClM_Attributes : ClM_Object
    {
        /// <summary>
        /// Calls sp_mob_CustomerAttributesList and maps each result row to a ClE_Attribute. A
        /// DBNull column is skipped and leaves the matching property as the entity sets it, rather
        /// than failing the conversion. An empty result set gives an empty list.
        /// </summary>
        internal static List<Entity.ClE_Attribute> ListCustomerAttributes(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomerAttributesList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // The using disposes the command on exit, including when an exception is thrown,
                // but leaves the connection open for the caller.
                using (vrlCommand)
                {
                    List<eltaVio.Entity.ClE_Attribute> vrlResult = new List<Entity.ClE_Attribute>();
                    SqlParameter vrlParameter = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlParameter.Direction = ParameterDirection.Input;
                    vrlParameter.Value = vrpNumberOfRecords;
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Direction = ParameterDirection.Input;
                    vrlDeviceId.Value = vrpDeviceId;
                    // Stored procedure parameters are bound by name, so adding @device_id before
                    // @numberofrecords does not have to match the order in which the procedure
                    // declares them.
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlParameter);

                    // ExecuteReader needs the connection to be open already; otherwise it throws
                    // InvalidOperationException, which the catch below passes on.
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            Entity.ClE_Attribute vrlCustomerAttribute = new Entity.ClE_Attribute();
                            if (vrlReader["ck_Id"] != System.DBNull.Value)
                            {
                                vrlCustomerAttribute.Id = Convert.ToInt32(vrlReader["ck_Id"]);
                            }
                            if (vrlReader["ck_IdKhnt"] != System.DBNull.Value)
                            {
                                vrlCustomerAttribute.CuId = Convert.ToInt32(vrlReader["ck_IdKhnt"]);
                            }
                            if (vrlReader["ck_IdCecha"] != System.DBNull.Value)
                            {
                                vrlCustomerAttribute.AttributeId = Convert.ToInt32(vrlReader["ck_IdCecha"]);
                            }
                            vrlResult.Add(vrlCustomerAttribute);
                        }
                        vrlReader.Close();
                    }
                    return vrlResult;
                }
            }
            catch
            {
                // A bare throw rethrows with the original stack trace; nothing is logged here, and
                // the using blocks have already disposed the reader and the command.
                throw;
            }
        }
        /// <summary>
        /// Calls sp_mob_AttributesList and returns each row as an id/name pair. A DBNull column
        /// falls back to id 0 and an empty name, never null, so a row with no name is later encoded
        /// as syncType 0 by ConvertToJSON.
        /// </summary>
        internal static List<KeyValuePair<int, string>> ListAttributes(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRecords)
        {
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_AttributesList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                using (vrlCommand)
                {
                    List<KeyValuePair<int,string>> vrlResult = new List<KeyValuePair<int, string>>();
                    SqlParameter vrlParameter = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlParameter.Direction = ParameterDirection.Input;
                    vrlParameter.Value = vrpNumberOfRecords;
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Direction = ParameterDirection.Input;
                    vrlDeviceId.Value = vrpDeviceId;
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlParameter);

                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            // These are declared inside the loop, so a DBNull in one row cannot
                            // carry forward the previous row's values.
                            int vrlId = 0;
                            string vrlName = string.Empty;
                            if (vrlReader["ckh_id"] != System.DBNull.Value)
                            {
                                vrlId = Convert.ToInt32(vrlReader["ckh_id"]);
                            }
                            if (vrlReader["ckh_Nazwa"] != System.DBNull.Value)
                            {
                                vrlName = Convert.ToString(vrlReader["ckh_Nazwa"]);
                            }
                            KeyValuePair<int, string> vrlAttribute = new KeyValuePair<int, string>(vrlId, vrlName);
                            vrlResult.Add(vrlAttribute);
                        }
                        vrlReader.Close();
                    }
                    return vrlResult;
                }
            }
            catch
            {
                throw;
            }
        }
        internal static List<Entity.ClE_Attribute> ListCustomerAttributesChanges(SqlConnection vrpConnection, int vrpPacketSize, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomerAttributesChangesList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                using (vrlCommand)
                {
                    List<Entity.ClE_Attribute> vrlResult = new List<Entity.ClE_Attribute>();
                    SqlParameter vrlParameter = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlParameter.Direction = ParameterDirection.Input;
                    vrlParameter.Value = vrpPacketSize;
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Direction = ParameterDirection.Input;
                    vrlDeviceId.Value = vrpDeviceId;
                    SqlParameter vrlPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                    vrlPacketNumber.Direction = ParameterDirection.Input;
                    vrlPacketNumber.Value = vrpPacketNumber;
                    SqlParameter vrlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                    vrlTimestamp.Direction = ParameterDirection.Input;
                    vrlTimestamp.Value = vrpTimestamp;
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlParameter);
                    vrlCommand.Parameters.Add(vrlPacketNumber);
                    vrlCommand.Parameters.Add(vrlTimestamp);
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            Entity.ClE_Attribute vrlCustomerAttribute = new Entity.ClE_Attribute();
                            if (vrlReader["ck_Id"] != System.DBNull.Value)
                            {
                                vrlCustomerAttribute.Id = Convert.ToInt32(vrlReader["ck_Id"]);
                            }
                            if (vrlReader["ck_IdKhnt"] != System.DBNull.Value)
                            {
                                vrlCustomerAttribute.CuId = Convert.ToInt32(vrlReader["ck_IdKhnt"]);
                            }
                            if (vrlReader["ck_IdCecha"] != System.DBNull.Value)
                            {
                                vrlCustomerAttribute.AttributeId = Convert.ToInt32(vrlReader["ck_IdCecha"]);
                            }
                            vrlResult.Add(vrlCustomerAttribute);
                        }
                        vrlReader.Close();
                    }
                    return vrlResult;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Paged form of ListAttributes; it takes the same parameters as
        /// ListCustomerAttributesChanges and maps rows the same way as ListAttributes.
        /// </summary>
        internal static List<KeyValuePair<int, string>> ListAttributesChanges(SqlConnection vrpConnection, int vrpPacketSize, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            try
            {
                SqlCommand vrlCommand = new SqlCommand("sp_mob_AttributesChangesList");
                vrlCommand.CommandType = CommandType.StoredProcedure;
                vrlCommand.Connection = vrpConnection;
                // Only this method sets a timeout: 70 seconds instead of the SqlCommand default of
                // 30. A slower call raises a SqlException, which is rethrown to the caller.
                vrlCommand.CommandTimeout = 70;
                using (vrlCommand)
                {
                    List<KeyValuePair<int, string>> vrlResult = new List<KeyValuePair<int, string>>();
                    SqlParameter vrlParameter = new SqlParameter("@numberofrecords", SqlDbType.Int);
                    vrlParameter.Direction = ParameterDirection.Input;
                    vrlParameter.Value = vrpPacketSize;
                    SqlParameter vrlDeviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                    vrlDeviceId.Direction = ParameterDirection.Input;
                    vrlDeviceId.Value = vrpDeviceId;
                    SqlParameter vrlPacketNumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                    vrlPacketNumber.Direction = ParameterDirection.Input;
                    vrlPacketNumber.Value = vrpPacketNumber;
                    SqlParameter vrlTimestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                    vrlTimestamp.Direction = ParameterDirection.Input;
                    vrlTimestamp.Value = vrpTimestamp;
                    vrlCommand.Parameters.Add(vrlDeviceId);
                    vrlCommand.Parameters.Add(vrlParameter);
                    vrlCommand.Parameters.Add(vrlPacketNumber);
                    vrlCommand.Parameters.Add(vrlTimestamp);
                    using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                    {
                        while (vrlReader.Read())
                        {
                            int vrlId = 0;
                            string vrlName = string.Empty;
                            if (vrlReader["ckh_id"] != System.DBNull.Value)
                            {
                                vrlId = Convert.ToInt32(vrlReader["ckh_id"]);
                            }
                            if (vrlReader["ckh_Nazwa"] != System.DBNull.Value)
                            {
                                vrlName = Convert.ToString(vrlReader["ckh_Nazwa"]);
                            }
                            KeyValuePair<int, string> vrlAttribute = new KeyValuePair<int, string>(vrlId, vrlName);
                            vrlResult.Add(vrlAttribute);
                        }
                        vrlReader.Close();
                    }
                    return vrlResult;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Builds one Hashtable per pair and encodes the list. A pair whose name is null, empty or
        /// exactly "0" becomes syncType 0 keyed by id; any other pair becomes syncType 1 keyed by
        /// xca_id. For example, (5, "0") gives syncType 0, id 5 and xca_name "0", while (7, "Red")
        /// gives syncType 1, xca_id 7 and xca_name "Red".
        /// </summary>
        internal static string ConvertToJSON(List<KeyValuePair<int, string>> vrpData)
        {
            try
            {
                ArrayList vrlTableList = new ArrayList();
                foreach (KeyValuePair<int, string> row in vrpData)
                {
                    Hashtable vrlSingleTable = new Hashtable();
                    if (string.IsNullOrEmpty(row.Value) || row.Value == "0")
                    {
                        vrlSingleTable.Add("syncType", 0);
                        vrlSingleTable.Add("id", row.Key);
                    }
                    else
                    {
                        vrlSingleTable.Add("syncType", 1);
                        vrlSingleTable.Add("xca_id", row.Key);
                    }
                    // This is added in both branches, so every object carries xca_name whichever
                    // id key it used.
                    vrlSingleTable.Add("xca_name", row.Value);
                    vrlTableList.Add(vrlSingleTable);
                }
                return JSON.JSON.JsonEncode(vrlTableList);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Link rows follow the same pattern. A row whose CuId and AttributeId are both 0 becomes
        /// syncType 0 keyed by id; any other row becomes syncType 1 keyed by cca_id. For example,
        /// Id 12 with CuId 0 and AttributeId 0 gives syncType 0 and id 12, while Id 12 with CuId 3
        /// and AttributeId 0 gives syncType 1 and cca_id 12. cca_cu_id and cca_xca_id are written
        /// in both cases.
        /// </summary>
        internal static string ConvertToJSON(List<Entity.ClE_Attribute> vrpData)
        {
            try
            {
                ArrayList vrlTableList = new ArrayList();
                foreach (Entity.ClE_Attribute row in vrpData)
                {
                    Hashtable vrlSingleTable = new Hashtable();
                    if (row.CuId == 0 && row.AttributeId == 0)
                    {
                        vrlSingleTable.Add("syncType", 0);
                        vrlSingleTable.Add("id", row.Id);
                    }
                    else
                    {
                        vrlSingleTable.Add("syncType", 1);
                        vrlSingleTable.Add("cca_id", row.Id);
                    }
                    vrlSingleTable.Add("cca_cu_id", row.CuId);
                    vrlSingleTable.Add("cca_xca_id", row.AttributeId);
                    vrlTableList.Add(vrlSingleTable);
                }
                return JSON.JSON.JsonEncode(vrlTableList);
            }
            catch
            {
                throw;
            }
        }
        internal static string CustomerAttributeSave(SqlConnection vrpConnection, ArrayList vrpData)
        {
            try
            {
                ArrayList vrlTableList = new ArrayList();
                SqlCommand vrlCommand = new SqlCommand("sp_mob_CustomerAttributeSave");
                vrlCommand.Connection = vrpConnection;
                vrlCommand.CommandType = CommandType.StoredProcedure;
                using (vrlCommand)
                {
                    // The four parameters are created once and only their values change from row
                    // to row, so the same command runs once per row.
                    SqlParameter vrlCuId = new SqlParameter("@kh_id", System.Data.SqlDbType.Int);
                    SqlParameter vrlAttributeId = new SqlParameter("@attr_id", System.Data.SqlDbType.Int);
                    SqlParameter vrlSYNC = new SqlParameter("@sync", System.Data.SqlDbType.Bit);
                    SqlParameter vrlReturnValues = new SqlParameter("@cca_id", System.Data.SqlDbType.Int);
                    vrlReturnValues.Direction = ParameterDirection.InputOutput;
                    vrlCommand.Parameters.Add(vrlCuId);
                    vrlCommand.Parameters.Add(vrlAttributeId);
                    vrlCommand.Parameters.Add(vrlSYNC);
                    vrlCommand.Parameters.Add(vrlReturnValues);
                    foreach (Hashtable vrlRow in vrpData)
                    {
                        // A missing key gives null from the Hashtable, which Convert.ToInt32 turns
                        // into 0 instead of throwing; a non-numeric string throws FormatException.
                        vrlCuId.Value = Convert.ToInt32(vrlRow["cca_cu_id"]);
                        vrlAttributeId.Value = Convert.ToInt32(vrlRow["cca_xca_id"]);
                        // Only a cca_sync of exactly -1 sends @sync as 0. Every other value sends
                        // 1, including a missing key, which reads as 0. For example, -1 gives 0,
                        // while 0 or 1 gives 1.
                        if (Convert.ToInt16(vrlRow["cca_sync"]) == -1)
                        {
                            vrlSYNC.Value = 0;
                        }
                        else
                        {
                            vrlSYNC.Value = 1;
                        }
                        // @cca_id is an InputOutput parameter, so its Value is sent to the
                        // procedure on input, and the device's own row id reaches the server
                        // alongside the call.
                        vrlReturnValues.Value = Convert.ToInt32(vrlRow["cca_id"]);
                        // Each row is a separate call, and no transaction is opened here. If a
                        // later row throws, earlier rows are already saved and the partly built
                        // result is lost.
                        vrlCommand.ExecuteNonQuery();
                        Hashtable vrlTable = new Hashtable();
                        // The row's original cca_id object is echoed back, not the converted
                        // integer, so the device gets back exactly what it sent.
                        vrlTable.Add("cca_id", vrlRow["cca_id"]);
                        // After the call, Value holds the procedure's output. DBNull means the
                        // procedure set no id, and it is reported as cca_sysid 0.
                        if (vrlReturnValues.Value != System.DBNull.Value)
                        {
                            vrlTable.Add("cca_sysid", Convert.ToInt32(vrlReturnValues.Value));
                        }
                        else
                        {
                            vrlTable.Add("cca_sysid", 0);
                        }
                        vrlTable.Add("cca_sync", vrlRow["cca_sync"]);
                        vrlTableList.Add(vrlTable);
                    }
                }
                return JSON.JSON.JsonEncode(vrlTableList);
            }
            catch
            {
                throw;
            }
        }
    }
}

/*
 * Reads warehouses for a device, either as a full list or as a change list tied to a timestamp,
 * and encodes them as JSON records tagged with a sync type. ListWarehouse and ListWarehouseChanges
 * call different procedures but map the same four columns into ClE_Warehouse. ConvertToJSON then
 * chooses, for each entity, which id key and syncType to emit. An entity whose name and symbol are
 * both the string "0" is handled differently from all others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using eltaVio.Entity;
using System.Data;
using System.Data.SqlClient;
using MobileBase.Utilities;

namespace eltaVio.Buisness
{
    internal class ClM_Warehouse : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Returns one warehouse per row from the full-list procedure, or an empty list. NULL
        /// columns leave the ClE_Warehouse defaults in place.
        /// </summary>
        internal static List<ClE_Warehouse> ListWarehouse(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_WarehousesList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                List<ClE_Warehouse> loObjectList = new List<ClE_Warehouse>();

                ClE_Warehouse loObject = null;

                SqlParameter tOP = new SqlParameter("@numberofrecords", SqlDbType.Int);
                tOP.Direction = ParameterDirection.Input;
                tOP.Value = vrpNumberOfRecords;
                SqlParameter deviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                deviceId.Direction = ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;

                loCommand.Parameters.Add(deviceId);
                loCommand.Parameters.Add(tOP);

                try
                {
                    using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                    {
                        while (loDataReader.Read())
                        {

                            loObject = new ClE_Warehouse();

                            if (loDataReader["mag_Id"] != DBNull.Value)
                            {
                                loObject.Id = Convert.ToInt32(loDataReader["mag_Id"]);
                            }
                            if (loDataReader["mag_Nazwa"] != DBNull.Value)
                            {
                                loObject.Name = Convert.ToString(loDataReader["mag_Nazwa"]);
                            }
                            if (loDataReader["mag_Symbol"] != DBNull.Value)
                            {
                                loObject.Symbol = Convert.ToString(loDataReader["mag_Symbol"]);
                            }
                            if (loDataReader["adr_Miejscowosc"] != DBNull.Value)
                            {
                                loObject.City = Convert.ToString(loDataReader["adr_Miejscowosc"]);
                            }
                            loObjectList.Add(loObject);
                        }
                        loDataReader.Close();
                    }
                    return loObjectList;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same row mapping as ListWarehouse. The change procedure additionally receives
        /// vrpTimestamp as a BIGINT and vrpPacketNumber, and the procedure decides how to use them.
        /// </summary>
        internal static List<ClE_Warehouse> ListWarehouseChanges(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            using (SqlCommand loCommand = new SqlCommand("sp_mob_WarehousesChangesList"))
            {
                loCommand.CommandType = CommandType.StoredProcedure;
                loCommand.Connection = vrpConnection;

                List<ClE_Warehouse> loObjectList = new List<ClE_Warehouse>();

                ClE_Warehouse loObject = null;

                SqlParameter tOP = new SqlParameter("@numberofrecords", SqlDbType.Int);
                tOP.Direction = ParameterDirection.Input;
                tOP.Value = vrpNumberOfRecords;
                SqlParameter deviceId = new SqlParameter("@device_id", SqlDbType.VarChar);
                deviceId.Direction = ParameterDirection.Input;
                deviceId.Value = vrpDeviceId;
                SqlParameter packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                packetnumber.Direction = ParameterDirection.Input;
                packetnumber.Value = vrpPacketNumber;
                SqlParameter timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                timestamp.Direction = ParameterDirection.Input;
                timestamp.Value = vrpTimestamp;

                // The Add order differs from ListWarehouse, which does no harm because stored
                // procedure parameters are matched by name.
                loCommand.Parameters.Add(timestamp);
                loCommand.Parameters.Add(tOP);
                loCommand.Parameters.Add(deviceId);
                loCommand.Parameters.Add(packetnumber);
                try
                {
                    using (SqlDataReader loDataReader = loCommand.ExecuteReader())
                    {
                        while (loDataReader.Read())
                        {

                            loObject = new ClE_Warehouse();

                            if (loDataReader["mag_Id"] != DBNull.Value)
                            {
                                loObject.Id = Convert.ToInt32(loDataReader["mag_Id"]);
                            }
                            if (loDataReader["mag_Nazwa"] != DBNull.Value)
                            {
                                loObject.Name = Convert.ToString(loDataReader["mag_Nazwa"]);
                            }
                            if (loDataReader["mag_Symbol"] != DBNull.Value)
                            {
                                loObject.Symbol = Convert.ToString(loDataReader["mag_Symbol"]);
                            }
                            if (loDataReader["adr_Miejscowosc"] != DBNull.Value)
                            {
                                loObject.City = Convert.ToString(loDataReader["adr_Miejscowosc"]);
                            }
                            loObjectList.Add(loObject);
                        }
                        loDataReader.Close();
                    }
                    return loObjectList;
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static string ConvertToJSON(List<ClE_Warehouse> vrpObjectList)
        {
            try
            {
                ArrayList arrayList = new ArrayList();

                foreach (ClE_Warehouse item in vrpObjectList)
                {
                    bool loIfNewNull;
                    Hashtable objectsTable = new Hashtable();
                    // Both values must be exactly the string "0"; a NULL Name or a Symbol of "00"
                    // goes to the other branch. For example, Id 7 with Name "0" and Symbol "0"
                    // gives {id: 7, syncType: 0, ...}, while Id 7 named "Main" gives {xwa_id: 7,
                    // syncType: 1, ...}.
                    if (item.Name == "0" && item.Symbol == "0")
                    {
                        loIfNewNull = true;
                    }
                    else
                    {
                        loIfNewNull = false;
                    }
                    // The two branches differ in the id key as well as in syncType. Whoever reads
                    // the JSON must look for id or xwa_id depending on syncType.
                    if (loIfNewNull)
                    {
                        objectsTable.Add("id", item.Id);
                        objectsTable.Add("syncType", 0);
                    }
                    if (!loIfNewNull)
                    {
                        objectsTable.Add("xwa_id", item.Id);
                        objectsTable.Add("syncType", 1);
                    }
                    // Name, Symbol and City are written in both cases, so a syncType 0 record
                    // still carries "0" in xwa_name and xwa_symbol. City goes out under
                    // xwa_address.
                    objectsTable.Add("xwa_name", item.Name);
                    objectsTable.Add("xwa_symbol", item.Symbol);
                    objectsTable.Add("xwa_address", item.City);
                    arrayList.Add(objectsTable);
                }
                return JSON.JSON.JsonEncode(arrayList);
            }
            catch
            {
                throw;
            }
        }
    }
}

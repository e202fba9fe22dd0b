/*
 * Reads inventory movement rows for a device through two stored procedures and turns each row into
 * a ClE_Inventory object. One procedure gives a full listing; the other gives changes, filtered by
 * timestamp and packet number. ConvertToJSON then serialises such a list into a JSON array of
 * hashtables, each tagged with a sync type. Both readers use the same column-to-property mapping,
 * so renaming a column in either procedure means changing both loops. Callers pass an
 * SqlConnection that is already open, and Cl_Packages feeds each list method's result straight
 * into ConvertToJSON.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using Packages.Entity;
using JSON;
using Packages.Utilities;
using MobileBase.Utilities;
using MobileBase.Buisness;

namespace Packages.Business
{
    internal class ClM_Inventory : ClM_Object
    {
        #region Listar Registros

        internal static List<ClE_Inventory> ListInventory(SqlConnection vrpConnection, string vrpDeviceId, int vrpNumberOfRows)
        {
            using (SqlCommand tangoCommand = new SqlCommand("zzs_mob_PackageInventoryList"))
            {
                tangoCommand.CommandType = CommandType.StoredProcedure;
                // The connection is neither opened nor closed here. ExecuteReader below needs it
                // to be open already, and the caller keeps ownership of it.
                tangoCommand.Connection = vrpConnection;

                List<ClE_Inventory> tangoObjectList = new List<ClE_Inventory>();
                ClE_Inventory tangoObject = null;

                var parameter = new SqlParameter("@device_id", SqlDbType.VarChar);
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = vrpDeviceId;

                var parameter2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                parameter2.Direction = ParameterDirection.Input;
                parameter2.Value = vrpNumberOfRows;

                //ADD PARAMETERS
                tangoCommand.Parameters.Add(parameter);
                tangoCommand.Parameters.Add(parameter2);

                try
                {
                    using (SqlDataReader tangoDataReader = tangoCommand.ExecuteReader())
                    {
                        while (tangoDataReader.Read())
                        {
                            // A fresh object per row is required; reusing one instance would make
                            // every list entry refer to the last row read.
                            tangoObject = new ClE_Inventory();

                            // A column is copied only when it is not DBNull. A NULL column leaves
                            // its property at the default: 0 for the ids and quantities,
                            // DateTime.MinValue for Timestamp. ConvertToJSON relies on those zeros
                            // to recognise delete markers.
                            if (tangoDataReader["in_id"] != DBNull.Value)
                            {
                                tangoObject.Id = Convert.ToInt32(tangoDataReader["in_id"]);
                            }
                            if (tangoDataReader["in_cu_id"] != DBNull.Value)
                            {
                                tangoObject.CustomerId = Convert.ToInt32(tangoDataReader["in_cu_id"]);
                            }
                            if (tangoDataReader["in_pd_id"] != DBNull.Value)
                            {
                                tangoObject.PackageId = Convert.ToInt32(tangoDataReader["in_pd_id"]);
                            }
                            if (tangoDataReader["in_quantityplus"] != DBNull.Value)
                            {
                                // Quantities are read as decimal, so fractional amounts are kept
                                // as they are.
                                tangoObject.QuantityPlus = Convert.ToDecimal(tangoDataReader["in_quantityplus"]);
                            }
                            if (tangoDataReader["in_quantityminus"] != DBNull.Value)
                            {
                                tangoObject.QuantityMinus = Convert.ToDecimal(tangoDataReader["in_quantityminus"]);
                            }
                            if (tangoDataReader["in_timestamp"] != DBNull.Value)
                            {
                                tangoObject.Timestamp = Convert.ToDateTime(tangoDataReader["in_timestamp"]);
                            }

                            tangoObjectList.Add(tangoObject);
                        }
                        tangoDataReader.Close();
                    }

                    // An empty result set returns an empty list, not null.
                    return tangoObjectList;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        internal static List<ClE_Inventory> ListInventoryModified(SqlConnection vrpConnection, Int64 vrpTimestamp, int vrpNumberOfRecords, string vrpDeviceId, int vrpPacketNumber)
        {
            using (SqlCommand tangoCommand = new SqlCommand("zzs_mob_PackageInventoryModifiedList"))
            {
                tangoCommand.CommandType = CommandType.StoredProcedure;
                tangoCommand.Connection = vrpConnection;

                List<ClE_Inventory> tangoObjectList = new List<ClE_Inventory>();
                ClE_Inventory tangoObject = null;

                // The timestamp goes out as a 64-bit integer, while rows come back with a DateTime
                // in_timestamp; ConvertToJSON turns that DateTime back into a long via
                // Cl_Converter.
                var parameter1 = new SqlParameter("@timestamp", SqlDbType.BigInt);
                parameter1.Direction = ParameterDirection.Input;
                parameter1.Value = vrpTimestamp;

                var parameter2 = new SqlParameter("@numberofrecords", SqlDbType.Int);
                parameter2.Direction = ParameterDirection.Input;
                parameter2.Value = vrpNumberOfRecords;

                var parameter3 = new SqlParameter("@device_id", SqlDbType.VarChar);
                parameter3.Direction = ParameterDirection.Input;
                parameter3.Value = vrpDeviceId;

                var parameter4 = new SqlParameter("@packetnumber", SqlDbType.Int);
                parameter4.Direction = ParameterDirection.Input;
                parameter4.Value = vrpPacketNumber;

                //ADD PARAMETERS
                tangoCommand.Parameters.Add(parameter1);
                tangoCommand.Parameters.Add(parameter2);
                tangoCommand.Parameters.Add(parameter3);
                tangoCommand.Parameters.Add(parameter4);

                try
                {
                    using (SqlDataReader tangoDataReader = tangoCommand.ExecuteReader())
                    {
                        while (tangoDataReader.Read())
                        {
                            tangoObject = new ClE_Inventory();

                            if (tangoDataReader["in_id"] != DBNull.Value)
                            {
                                tangoObject.Id = Convert.ToInt32(tangoDataReader["in_id"]);
                            }
                            if (tangoDataReader["in_cu_id"] != DBNull.Value)
                            {
                                tangoObject.CustomerId = Convert.ToInt32(tangoDataReader["in_cu_id"]);
                            }
                            if (tangoDataReader["in_pd_id"] != DBNull.Value)
                            {
                                tangoObject.PackageId = Convert.ToInt32(tangoDataReader["in_pd_id"]);
                            }
                            if (tangoDataReader["in_quantityplus"] != DBNull.Value)
                            {
                                tangoObject.QuantityPlus = Convert.ToDecimal(tangoDataReader["in_quantityplus"]);
                            }
                            if (tangoDataReader["in_quantityminus"] != DBNull.Value)
                            {
                                tangoObject.QuantityMinus = Convert.ToDecimal(tangoDataReader["in_quantityminus"]);
                            }
                            if (tangoDataReader["in_timestamp"] != DBNull.Value)
                            {
                                tangoObject.Timestamp = Convert.ToDateTime(tangoDataReader["in_timestamp"]);
                            }

                            tangoObjectList.Add(tangoObject);
                        }
                        tangoDataReader.Close();
                    }

                    return tangoObjectList;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        #endregion

        #region Converter para JSON

        /// <summary>
        /// Builds one hashtable per entity and encodes the whole list as a JSON array. An empty
        /// input list yields the encoding of an empty ArrayList.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_Inventory> vrpObjectList)
        {
            try
            {
                ArrayList tangoArrayList = new ArrayList();
                Hashtable tangoObject;
                bool flgDelete;

                foreach (ClE_Inventory tangoItem in vrpObjectList)
                {
                    // A row is treated as a delete marker when its customer, package and both
                    // quantities are all zero, whatever its Id and Timestamp. Example: Id 42 with
                    // CustomerId 0, PackageId 0, QuantityPlus 0 and QuantityMinus 0 becomes
                    // DELETE; the same row with QuantityPlus 0.5 becomes ADD. A row whose four
                    // columns were all NULL also becomes DELETE, because the reader left them at
                    // 0.
                    if ((tangoItem.CustomerId == 0) && (tangoItem.PackageId == 0) && (tangoItem.QuantityMinus == 0) && (tangoItem.QuantityPlus == 0))
                    {
                        flgDelete = true;
                    }
                    else
                    {
                        flgDelete = false;
                    }

                    tangoObject = new Hashtable();

                    // Exactly one of the two branches runs, so syncType is added once;
                    // Hashtable.Add throws on a duplicate key. ADD entries carry the id under
                    // in_id, while DELETE entries carry it under the plain key id.
                    if (!flgDelete)
                    {
                        tangoObject.Add("in_id", tangoItem.Id);
                        tangoObject.Add("syncType", (int)ClE_SyncType.ADD);
                    }

                    if (flgDelete)
                    {
                        tangoObject.Add("id", tangoItem.Id);
                        tangoObject.Add("syncType", (int)ClE_SyncType.DELETE);
                    }

                    // These fields are written for both sync types, so a DELETE entry still
                    // carries zeros for customer, package and quantities.
                    tangoObject.Add("in_cu_id", tangoItem.CustomerId);
                    tangoObject.Add("in_pd_id", tangoItem.PackageId);
                    tangoObject.Add("in_quantityplus", tangoItem.QuantityPlus);
                    tangoObject.Add("in_quantityminus", tangoItem.QuantityMinus);
                    // A row whose in_timestamp was NULL reaches this conversion as
                    // DateTime.MinValue.
                    tangoObject.Add("in_timestamp", Cl_Converter.ConvertDateTimeToLong(tangoItem.Timestamp));

                    tangoArrayList.Add(tangoObject);
                }

                return JSON.JSON.JsonEncode(tangoArrayList);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
    }
}

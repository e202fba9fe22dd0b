/*
 * Reads product-category rows through two stored procedures and maps grt_Id and grt_Nazwa into
 * ClE_ProductCategory objects. One procedure returns the full list for a record count and device
 * id. The other returns changed rows for a packet number and timestamp. ConvertToJSON turns either
 * list into an array of hashtables and encodes it with JSON.JSON.JsonEncode. The readers share the
 * same row mapping but no state, and each binds its command to the caller's connection, which must
 * already be open, while any database or conversion exception propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using eltaVio.Entity;

namespace eltaVio.Buisness
{
    /// <summary>
    /// Reads product categories in full or as changed packets and encodes them for the devices.
    /// </summary>
    class ClM_ProductCategory : MobileBase.Buisness.ClM_Object
    {
        /// <summary>
        /// Unlike the attribute readers, this signature takes the record count before the device
        /// id.
        /// </summary>
        internal static List<ClE_ProductCategory> ListProductCategory(SqlConnection vrpConnection, int vrpNumberOfRecords, string vrpDeviceId)
        {
            // The command uses the caller's connection and never opens or closes it, so
            // ExecuteReader needs vrpConnection open beforehand and the connection stays owned by
            // the caller.
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductCategoriesList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            // The using block disposes the command both on the normal return and when an exception
            // is rethrown.
            using (clSqlCommand)
            {
                List<ClE_ProductCategory> rlClBOM = new List<ClE_ProductCategory>();
                ClE_ProductCategory rlClBOMi=null;

                SqlParameter clSqlParam_numberofrecords = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_numberofrecords.Direction = ParameterDirection.Input;
                clSqlParam_numberofrecords.Value = vrpNumberOfRecords;

                // No size is set for this VarChar parameter, so ADO.NET infers it from the length
                // of the device id string.
                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                // The device id is added before the record count, and the procedure matches
                // parameters by name, so this order has no effect.
                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_numberofrecords);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        // A fresh entity is built for every row, so no value carries over between
                        // rows. Rows keep the order the procedure returns and are not deduplicated
                        // by grt_Id.
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_ProductCategory();

                            // A null grt_Id leaves GroupId at 0, and a null grt_Nazwa leaves
                            // GroupName unset, which ConvertToJSON then encodes as syncType 1.
                            if (rlSqlDataReader["grt_Id"] != DBNull.Value)
                            {
                                // Convert.ToInt32 throws OverflowException for a value outside the
                                // int range, and that exception leaves the method through the
                                // rethrowing catch.
                                rlClBOMi.GroupId = Convert.ToInt32(rlSqlDataReader["grt_Id"]);
                            }
                            if (rlSqlDataReader["grt_Nazwa"] != DBNull.Value)
                            {
                                rlClBOMi.GroupName = Convert.ToString(rlSqlDataReader["grt_Nazwa"]);
                            }
                           
                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    // A result set with no rows returns an empty list, not null.
                    return rlClBOM;
                }
                catch
                {
                    throw;
                }
            }
        }

        internal static List<ClE_ProductCategory> ListProductCategoryChanges(SqlConnection vrpConnection, int vrpNumberOfRecords, int vrpPacketNumber, long vrpTimestamp, string vrpDeviceId)
        {
            // This uses the same command pattern as the full list. How the packet number and
            // timestamp select rows is decided inside the stored procedure.
            SqlCommand clSqlCommand = new SqlCommand("sp_mob_ProductCategoriesChangesList");
            clSqlCommand.CommandType = CommandType.StoredProcedure;
            clSqlCommand.Connection = vrpConnection;

            using (clSqlCommand)
            {
                List<ClE_ProductCategory> rlClBOM = new List<ClE_ProductCategory>();
                ClE_ProductCategory rlClBOMi=null;

                SqlParameter clSqlParam_recordsNumber = new SqlParameter("@numberofrecords", SqlDbType.Int);
                clSqlParam_recordsNumber.Direction = ParameterDirection.Input;
                clSqlParam_recordsNumber.Value = vrpNumberOfRecords;

                SqlParameter clSqlParam_deviceid = new SqlParameter("@device_id", SqlDbType.VarChar);
                clSqlParam_deviceid.Direction = ParameterDirection.Input;
                clSqlParam_deviceid.Value = vrpDeviceId;

                SqlParameter clSqlParam_packetnumber = new SqlParameter("@packetnumber", SqlDbType.Int);
                clSqlParam_packetnumber.Direction = ParameterDirection.Input;
                clSqlParam_packetnumber.Value = vrpPacketNumber;

                // The timestamp travels as BigInt, so the whole 64-bit range of vrpTimestamp
                // reaches the procedure without truncation.
                SqlParameter clSqlParam_timestamp = new SqlParameter("@timestamp", SqlDbType.BigInt);
                clSqlParam_timestamp.Direction = ParameterDirection.Input;
                clSqlParam_timestamp.Value = vrpTimestamp;

                // The order of adding parameters differs from the full-list reader, which does no
                // harm, since stored procedure parameters are matched by name.
                clSqlCommand.Parameters.Add(clSqlParam_timestamp);
                clSqlCommand.Parameters.Add(clSqlParam_recordsNumber);
                clSqlCommand.Parameters.Add(clSqlParam_deviceid);
                clSqlCommand.Parameters.Add(clSqlParam_packetnumber);

                try
                {
                    using (SqlDataReader rlSqlDataReader = clSqlCommand.ExecuteReader())
                    {
                        while (rlSqlDataReader.Read())
                        {
                            rlClBOMi = new ClE_ProductCategory();

                            // A null grt_Id leaves GroupId at 0. A null grt_Nazwa leaves GroupName
                            // unset, so that row is encoded as syncType 1.
                            if (rlSqlDataReader["grt_Id"] != DBNull.Value)
                            {
                                rlClBOMi.GroupId = Convert.ToInt32(rlSqlDataReader["grt_Id"]);
                            }
                            if (rlSqlDataReader["grt_Nazwa"] != DBNull.Value)
                            {
                                rlClBOMi.GroupName = Convert.ToString(rlSqlDataReader["grt_Nazwa"]);
                            }

                            rlClBOM.Add(rlClBOMi);
                        }

                        rlSqlDataReader.Close();
                    }

                    // An empty list means the procedure returned no rows for this packet and
                    // timestamp.
                    return rlClBOM;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Category JSON. A GroupName of exactly "0" marks syncType 0, with the id under "id". Any
        /// other name gives syncType 1, with the id under "pc_id". pc_name is emitted in both
        /// cases.
        /// </summary>
        internal static string ConvertToJSON(List<ClE_ProductCategory> vrpObjectsList)
        {
            try
            {
                // Each record becomes its own Hashtable inside this ArrayList, and the encoder
                // receives the whole collection in one call.
                var rlJSONObjectsList = new ArrayList();
                foreach (ClE_ProductCategory rlJSONObject in vrpObjectsList)
                {
                    var rlHref = new Hashtable();
                    bool rlC;

                    // This is an exact string match, so a null name or "00" does not select
                    // syncType 0.
                    if (rlJSONObject.GroupName == "0")
                    {
                        rlC = true;
                    }
                    else
                    {
                        rlC = false;
                    }

                    // rlC is always true or false, so exactly one of the two branches runs and
                    // each record gets exactly one id key.
                    if (rlC == false)
                    {
                        // For example, GroupId 7 with GroupName "Tools" gives pc_id 7, syncType 1
                        // and pc_name "Tools", while GroupId 5 with GroupName "0" gives id 5,
                        // syncType 0 and pc_name "0".
                        rlHref.Add("pc_id", rlJSONObject.GroupId);
                        rlHref.Add("syncType", 1);
                    }
                    if (rlC== true)
                    {
                        rlHref.Add("id", rlJSONObject.GroupId);
                        rlHref.Add("syncType", 0);
                    }
                    // Hashtable.Add throws on a duplicate key, but each key is added once per
                    // record, so this cannot happen here. A null GroupName is stored as a null
                    // value.
                    rlHref.Add("pc_name", rlJSONObject.GroupName);

                    rlJSONObjectsList.Add(rlHref);
                }

                // An empty input list hands an empty ArrayList to the encoder, while a null input
                // list makes the foreach throw NullReferenceException.
                return JSON.JSON.JsonEncode(rlJSONObjectsList);
            }
            catch
            {
                throw;
            }
        }
    }
}
